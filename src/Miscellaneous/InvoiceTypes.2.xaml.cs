/*
 * Maintains the list of invoice types in a grid that browses ONEX.INVOICETYPE, with buttons to
 * add, edit and delete entries. New and Edit both open NewEditInvoiceType as a modal dialog
 * sharing one IOParams object. After the dialog closes, they move or refresh the grid only when it
 * set Done. Edit first fills ID, Name and ShortName from the current row. Delete asks for
 * confirmation, then runs ONEX.DELETEINVOICETYPE with the operator, session and ID, and removes
 * the row from the grid only when no error was reported. Each button handler returns focus to the
 * grid at its end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class InvoiceTypes : Window
    {
        public InvoiceTypes()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// ID of the last invoice type created through New while this window was open, or 0 if
        /// none. Nothing here reads it, but it is public, so the opener can read it after the
        /// window closes.
        /// </summary>
        public int LastID = 0;
        // Window Loaded
        // =============
        private void Window_Loaded(object sender,RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch(Exception X)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(X,this.Title);
            }
            PushFocus();
        }
        // Show Grid and Buttons
        // =====================
        public void StartGrid()
        {
            DGridColumn TColumn = new DGridColumn(DGridColumnType.TextBox,InvoiceTypeGrid);
            TColumn.DataType = DGridDataType.String;
            TColumn.Header = "Name";
            TColumn.Footer = "";
            TColumn.FieldName = "NAME";
            TColumn.IsSortColumn = true;
            TColumn.Width = 300;
            InvoiceTypeGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvoiceTypeGrid);
            TColumn.DataType = DGridDataType.String;
            TColumn.Header = "Short Name";
            TColumn.Footer = "";
            TColumn.FieldName = "SHORTNAME";
            InvoiceTypeGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvoiceTypeGrid);
            TColumn.DataType = DGridDataType.Integer;
            TColumn.Header = "ID";
            TColumn.Footer = "";
            TColumn.FieldName = "ID";
            TColumn.IsPrimaryKey = true;
            TColumn.Hidden = true;
            TColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            InvoiceTypeGrid.Columns.Add(TColumn);
            
            InvoiceTypeGrid.BrowseData = new SQLBrowse(InvoiceTypeGrid, ConnectionString.Database, "ONEX.INVOICETYPE");
            InvoiceTypeGrid.Start();
        }
        // Set Focus
        // =========
        private void PushFocus()
        {
            InvoiceTypeGrid.Focus();
        }
        // New Clicked
        // ===========
        private void New_Click(object sender,RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams P = new IOParams();
                    NewEditInvoiceType Child = new NewEditInvoiceType
                    {
                        Params = P, Owner = this
                    };
                    Child.ShowDialog();
                    // Done is read only after ShowDialog returns. When it is set, P.ID holds the
                    // new entry's ID, which is stored in LastID and used to move the grid onto the
                    // new row.
                    if (P.Done)
                    {
                        LastID = P.ID;
                        InvoiceTypeGrid.RepositionNew(P.ID.ToString());
                    }
                }
                catch (Exception X)
                {
                    ExceptionMessage.ShowError(X,this.Title);
                }
            }
            PushFocus();
        }
        // Edit Clicked
        // ============
        private void Edit_Click(object sender,RoutedEventArgs e)
        {
            if (this.IsValid() && InvoiceTypeGrid.HasRows())
            {
                try
                {
                    IOParams P = new IOParams();
                    // ID, Name and ShortName must all be present in the current row. A missing one
                    // throws DataReadError, the catch shows it, and the dialog never opens.
                    FieldValue V = InvoiceTypeGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                        P.ID = (int)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    
                    V = InvoiceTypeGrid.GetCurrentFieldValue("NAME");
                    if (V.Present)
                        P.Name = (string)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    
                    V = InvoiceTypeGrid.GetCurrentFieldValue("SHORTNAME");
                    if (V.Present)
                        P.ShortName = (string)V.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    NewEditInvoiceType Child = new NewEditInvoiceType
                    {
                        Params = P, Owner = this
                    };
                    Child.ShowDialog();
                    // The grid is refreshed at its current position only when the dialog reports
                    // Done; a cancelled edit leaves the grid as it was.
                    if (P.Done)
                        InvoiceTypeGrid.RepositionRefresh();
                }
                catch (Exception X)
                {
                    ExceptionMessage.ShowError(X,this.Title);
                }
            }
            PushFocus();
        }
        // Close Clicked
        // =============
        private void Close_Click(object sender,RoutedEventArgs e)
        {
            this.Close();
        }
        // Delete Clicked
        // ==============
        private void Delete_Click(object sender,RoutedEventArgs e)
        {
            if (this.IsValid() && InvoiceTypeGrid.HasRows())
            {
                FieldValue V = InvoiceTypeGrid.GetCurrentFieldValue("ID");
                FieldValue N = InvoiceTypeGrid.GetCurrentFieldValue("NAME");
                // Both ID and name must be readable, since the name is shown in the confirmation.
                // If either is missing, the click only returns focus to the grid.
                if (V.Present && N.Present)
                {
                    if (AlertBox.MessageBoxEx((string)N.Value+"\nDelete this Invoice Type ?",this.Title,
                                              MessageBoxButton.YesNo,MessageBoxImage.Stop) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult RetResult = ErrorReturnResult.NoError;
                        int ID = (int)V.Value;
                        SqlConnection Connection = null;
                        try
                        {
                            Connection = ConnectionString.GetConnection();
                            SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEINVOICETYPE @OPERATOR, @SESSION, @ID; ",Connection);
                            // A CommandTimeout of 0 gives the procedure no time limit, and
                            // ExecuteNonQuery blocks the window until the procedure finishes.
                            Command.CommandTimeout = 0;
                            Command.Parameters.AddWithValue("@OPERATOR",Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION",Settings.Session);
                            Command.Parameters.AddWithValue("@ID",ID);
                            Command.ExecuteNonQuery();
                        }
                        catch (Exception Exc)
                        {
                            // The value ShowError returns replaces NoError, so after any exception
                            // the row stays in the grid and RepositionDelete is skipped.
                            RetResult = ExceptionMessage.ShowError(Exc,"Delete Invoice Type");
                        }
                        finally { ConnectionString.CloseConnection(Connection); }
                        if (RetResult == ErrorReturnResult.NoError)
                            InvoiceTypeGrid.RepositionDelete();
                    }
                }
            }
            PushFocus();
        }
    }
}
