/*
 * Manages the list of payment terms in one grid over the ONEX.PAYMENTTERM source, sorted by name,
 * with the integer ID as a hidden primary key. New and Edit pass an IOParams object to the
 * NewEditPaymentTerm dialog. Once that modal dialog closes with Done set, they move the grid to
 * the new row or refresh the current one. Delete asks the user to confirm and then runs the
 * ONEX.DELETEPAYMENTTERM procedure with the operator and session from Settings. It removes the row
 * from the grid only when no error was reported. Every handler ends by returning focus to the
 * grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.PaymentTerm
{
    /// <summary>
    /// Interaction logic for PaymentTerm.xaml
    /// </summary>
    public partial class PaymentTerm : Window
    {
        public PaymentTerm()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// StartGrid adds the columns and the data source, so it must run before any other handler
        /// touches the grid. If it throws, the window is invalidated and the error is shown. Focus
        /// is still pushed, because PushFocus sits outside the try.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError (Ex, this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// NAME is the only visible column and also the sort column. ID is hidden but marked as
        /// primary key, and it is the field the handlers read to identify the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn d;
            d = new DGridColumn(DGridColumnType.TextBox, PaymentTermGrid);
            d.DataType = DGridDataType.String;
            d.Header = "Payment Terms";
            d.Footer = "";
            d.FieldName = "NAME";
            d.Width = 444;
            d.IsSortColumn = true;
            PaymentTermGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, PaymentTermGrid);
            d.DataType = DGridDataType.Integer;
            d.Header = "ID";
            d.Footer = "";
            d.FieldName = "ID";
            d.IsPrimaryKey = true;
            d.Hidden = true;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            PaymentTermGrid.Columns.Add(d);

            PaymentTermGrid.BrowseData = new SQLBrowse(PaymentTermGrid, ConnectionString.Database, "ONEX.PAYMENTTERM", null, null);
            PaymentTermGrid.Start();
        }

        private void PushFocus()
        {
            PaymentTermGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();

                    NewEditPaymentTerm edit = new NewEditPaymentTerm();
                    edit.Params = Params;
                    edit.Owner = this;
                    edit.ShowDialog();

                    // ShowDialog blocks until the dialog closes, so Done is read only after the
                    // user has finished. The new ID is passed as text to place the grid on the
                    // added row: for example, 12 becomes "12".
                    if (Params.Done)
                    {
                        PaymentTermGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // With an empty grid there is no row to edit, so nothing happens apart from
                // refocusing.
                if (PaymentTermGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();

                        // The hidden ID column must hold an integer. A missing value raises
                        // DataReadError and a non-integer value fails the cast; both are shown
                        // through the catch below.
                        FieldValue f = PaymentTermGrid.GetCurrentFieldValue("ID");
                        if (f.Present) {
                            Params.ID = (int) f.Value;

                            NewEditPaymentTerm edit = new NewEditPaymentTerm();
                            edit.Params = Params;
                            edit.Owner = this;
                            edit.ShowDialog();

                            if (Params.Done)
                            {
                                PaymentTermGrid.RepositionRefresh();
                            }
                        } else {
                            throw new DorlenoException (ErrorStrings.DataReadError);
                        }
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

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is read unless the window is valid and the grid has rows. Answering No at
            // the prompt leaves the data untouched.
            if (this.IsValid () && PaymentTermGrid.HasRows())
            {
                FieldValue Field = PaymentTermGrid.GetCurrentFieldValue("ID");
                if (Field.Present)
                {
                    if (AlertBox.MessageBoxEx("Delete selected Payment Term ?",
                        this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        // Ret starts as NoError and changes only when the catch stores the result
                        // of showing the error. It then decides whether the grid drops the row.
                        ErrorReturnResult Ret = ErrorReturnResult.NoError;
                        Int32 ID = (Int32)Field.Value;

                        Microsoft.Data.SqlClient.SqlConnection Con = null;

                        try
                        {
                            Con = ConnectionString.GetConnection();
                            SqlCommand Com = new SqlCommand("EXEC ONEX.DELETEPAYMENTTERM @OPERATOR, @SESSION, @ID; ", Con);
                            // A timeout of 0 lets the delete procedure run without a time limit.
                            Com.CommandTimeout = 0;
                            Com.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Com.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Com.Parameters.AddWithValue("@ID", ID);
                            Com.ExecuteNonQuery();
                        }
                        catch (Exception Ex)
                        {
                            Ret = ExceptionMessage.ShowError(Ex, "Delete Payment Term");
                        }
                        finally
                        {
                            // This runs whether or not the command failed. If GetConnection itself
                            // threw, Con is still null when passed here.
                            ConnectionString.CloseConnection(Con);
                        }
                        
                        if (Ret == ErrorReturnResult.NoError)
                        {
                            PaymentTermGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}
