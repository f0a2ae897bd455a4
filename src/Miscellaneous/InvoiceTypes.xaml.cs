/*
 * Maintains invoice types through a window whose grid browses ONEX.INVOICETYPE and whose buttons
 * add, edit and delete rows. Window_Loaded builds the grid's columns and starts it. New and Edit
 * pass an IOParams object to a modal NewEditInvoiceType dialog; when the dialog marks it Done, the
 * grid moves to the new row or is refreshed. Delete asks the user to confirm, then runs the
 * ONEX.DELETEINVOICETYPE procedure with the operator and session from Settings. It drops the row
 * from the grid only when no error was reported. Every handler ends by returning focus to the
 * grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorleno;
using Dorleno.Miscellaneous;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for InvoiceTypes.xaml
    /// </summary>
    public partial class InvoiceTypes : Window
    {
        /// <summary>
        /// Holds the ID of the last invoice type created through New; it is set only after the
        /// dialog reports Done.
        /// </summary>
        public int LastID;        

        public InvoiceTypes()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If building the grid throws, the window is invalidated before the error is shown,
            // and focus is still pushed to the grid afterwards.
            try
            {
                StartGrid();
            }
            catch(Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        /// <summary>
        /// Defines three columns: Name (sorted, 300 wide), Short Name, and a hidden integer ID
        /// marked as primary key. It then binds the grid to ONEX.INVOICETYPE and starts it. The
        /// handlers below read the current row by these same FieldName strings, so renaming one
        /// here means renaming it there too.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, InvoiceTypeGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 300;
            InvoiceTypeGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, InvoiceTypeGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Short Name";
            Column.Footer = "";
            Column.FieldName = "SHORTNAME";
            InvoiceTypeGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, InvoiceTypeGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            // Kept hidden but present so the handlers can read the current row's ID.
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            InvoiceTypeGrid.Columns.Add(Column);

            InvoiceTypeGrid.BrowseData = new SQLBrowse(InvoiceTypeGrid, ConnectionString.Database, "ONEX.INVOICETYPE", null, null);
            InvoiceTypeGrid.Start();
        }

        private void PushFocus()
        {
            InvoiceTypeGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The same IOParams instance is handed to the dialog and read back after
                    // ShowDialog returns, so the dialog's results arrive through it.
                    IOParams Params = new IOParams();
                    NewEditInvoiceType NEIT = new NewEditInvoiceType();
                    NEIT.Params = Params;
                    NEIT.Owner = this;
                    NEIT.ShowDialog();
                    if(Params.Done)
                    {
                        this.LastID = Params.ID;
                        // The new row's ID is passed as a string, for example ID 12 becomes "12".
                        InvoiceTypeGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch(Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && InvoiceTypeGrid.HasRows())
            {
                try
                {
                    // Copies ID, NAME and SHORTNAME of the current row into Params for the dialog.
                    // If any of them is not present, a DataReadError is thrown before the dialog
                    // opens and is shown by the catch below. The casts need ID to hold an int and
                    // the two names to hold strings.
                    IOParams Params = new IOParams();
                    FieldValue FV = InvoiceTypeGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                        Params.ID = (int)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    FV = InvoiceTypeGrid.GetCurrentFieldValue("NAME");
                    if (FV.Present)
                        Params.Name = (string)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    FV = InvoiceTypeGrid.GetCurrentFieldValue("SHORTNAME");
                    if (FV.Present)
                        Params.ShortName = (string)FV.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    new NewEditInvoiceType() { Params = Params, Owner = this }.ShowDialog();

                    // The grid is refreshed only when the dialog reports Done, so a cancelled edit
                    // leaves it untouched.
                    if (Params.Done)
                        InvoiceTypeGrid.RepositionRefresh();
                }
                catch(Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && InvoiceTypeGrid.HasRows())
            {
                FieldValue IDFV = InvoiceTypeGrid.GetCurrentFieldValue("ID");
                FieldValue NameFV = InvoiceTypeGrid.GetCurrentFieldValue("NAME");
                // The prompt shows the invoice type's name on its own line above the question.
                // Deletion runs only when both ID and NAME are present and the user answers Yes.
                if(IDFV.Present && NameFV.Present && AlertBox.MessageBoxEx(((string)NameFV.Value) + "\nDelete this Invoice Type ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
                {
                    // Starts as NoError so that only a caught exception, through ShowError's
                    // return value, can keep the grid from dropping the row.
                    ErrorReturnResult RetRes = ErrorReturnResult.NoError;
                    int ID = (int)IDFV.Value;
                    SqlConnection Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEINVOICETYPE @OPERATOR, @SESSION, @ID; ", Connection);
                        // A timeout of 0 lets the command wait without limit.
                        Command.CommandTimeout = 0;
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", ID);
                        Command.ExecuteNonQuery();
                    }
                    catch (Exception Ex)
                    {
                        RetRes = ExceptionMessage.ShowError(Ex, "Delete Invoice Type");
                    }
                    finally
                    {
                        // Closing in finally releases the connection whether the procedure
                        // succeeded or threw.
                        ConnectionString.CloseConnection(Connection);
                    }
                    if (RetRes == ErrorReturnResult.NoError)
                        InvoiceTypeGrid.RepositionDelete();
                }
            }
            // Focus returns to the grid even when nothing was deleted.
            PushFocus();
        }
    }
}
