/*
 * Lists payment terms from ONEX.PAYMENTTERM and lets the user add, edit or delete them. New and
 * Edit open NewEditPaymentTerm as a modal dialog and share an IOParams object with it. When the
 * dialog sets Done, the grid moves to the new row or refreshes in place. Delete runs the
 * ONEX.DELETEPAYMENTTERM procedure and drops the row from the grid only if no error occurred. New,
 * Edit and Delete run only when IsValid is true, and the load handler calls Invalidate when the
 * grid cannot be started.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Dorleno.PaymentTerm
{
    public partial class PaymentTerm : Window
    {
        public PaymentTerm()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception Ex)
            {
                // Marks the window invalid so that New, Edit and Delete are skipped, then shows
                // the error.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Runs even if loading failed.
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, PaymentTermGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Payment Terms";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.Width = 444;
            Column.IsSortColumn = true;
            PaymentTermGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, PaymentTermGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // The hidden ID column is the primary key that RepositionNew, RepositionRefresh and
            // GetCurrentFieldValue("ID") rely on; removing or renaming it breaks every handler
            // below.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PaymentTermGrid.Columns.Add(Column);

            // The browse source must be attached before Start.
            PaymentTermGrid.BrowseData = new SQLBrowse(PaymentTermGrid, ConnectionString.Database, "ONEX.PAYMENTTERM");
            PaymentTermGrid.Start();
        }

        private void PushFocus()
        {
            PaymentTermGrid.Focus();
        }

        /// <summary>
        /// Passes a fresh IOParams with no ID, so the dialog opens for a new term. After the modal
        /// dialog returns, the ID it wrote is used as a string key to move the grid onto the new
        /// row.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();
                    NewEditPaymentTerm NewWindow = new NewEditPaymentTerm();
                    NewWindow.Params = Params;
                    NewWindow.Owner = this;
                    NewWindow.ShowDialog();

                    // When Done is false, for example after a cancelled dialog, the grid is left
                    // untouched.
                    if (Params.Done)
                        PaymentTermGrid.RepositionNew(Params.ID.ToString());
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Reads the current row's ID into Params so the dialog edits that term. If the ID is
        /// missing, DataReadError is raised and shown.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (PaymentTermGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        FieldValue Return;

                        Return = PaymentTermGrid.GetCurrentFieldValue("ID");

                        if (Return.Present)
                        {
                            Params.ID = (int)Return.Value;
                            NewEditPaymentTerm NewWindow = new NewEditPaymentTerm();
                            NewWindow.Params = Params;
                            NewWindow.Owner = this;
                            NewWindow.ShowDialog();

                            if (Params.Done)
                                PaymentTermGrid.RepositionRefresh();
                        }
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, this.Title);
                    }
                }
            }

            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The user confirms before any connection is opened. If the ID cannot be read, the handler
        /// only refocuses and shows no message.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (PaymentTermGrid.HasRows())
                {
                    FieldValue Return;

                    Return = PaymentTermGrid.GetCurrentFieldValue("ID");

                    if (Return.Present)
                    {
                        if (AlertBox.MessageBoxEx("Delete selected Payment Term ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // Stays NoError unless the catch below replaces it with what ShowError
                            // returns. The grid removes the row only on NoError.
                            ErrorReturnResult Result = ErrorReturnResult.NoError;
                            int ID = (int)Return.Value;
                            SqlConnection Connection = null;

                            try
                            {
                                Connection = ConnectionString.GetConnection();

                                SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEPAYMENTTERM @OPERATOR, @SESSION, @ID; ", Connection);
                                // A timeout of 0 lets the command wait without a time limit.
                                Command.CommandTimeout = 0;
                                // Operator and session are sent with the ID as typed parameters,
                                // not built into the SQL text.
                                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                                Command.Parameters.AddWithValue("@ID", ID);
                                Command.ExecuteNonQuery();
                            }
                            catch (Exception Ex)
                            {
                                Result = ExceptionMessage.ShowError(Ex, "Delete Payment Term");
                            }
                            finally
                            {
                                // Runs on every path, including when GetConnection threw and
                                // Connection is still null.
                                ConnectionString.CloseConnection(Connection);
                            }

                            if (Result == ErrorReturnResult.NoError)
                                PaymentTermGrid.RepositionDelete();
                        }
                    }
                }
            }

            PushFocus();
        }
    }
}
