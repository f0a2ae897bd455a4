/*
 * Lists the billing addresses of one account and lets the user add, edit or delete them. Params.ID
 * here is the account's ID, not an address ID. Window_Loaded builds the grid over ONEX.POSADDRESS
 * and filters it to that account. New and Edit open a NewEditPOS dialog with a fresh IOParams and
 * move the grid to the new or changed row when the dialog reports Done. Delete confirms with the
 * user, calls ONEX.DELETEPOSADDRESS and removes the row from the grid only if the call succeeded.
 */
using Microsoft.Data.SqlClient;

using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for POSAddress.xaml
    /// </summary>
    public partial class POSAddress : Window
    {
        /// <summary>
        /// Must be set before the window is shown: Name labels the account, ID filters the grid,
        /// and Country is passed on to NewEditPOS.
        /// </summary>
        public IOParams Params;
        public POSAddress()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Account.Text = this.Params.Name;
                // Columns and the data source must exist before the filter is added and Reset
                // loads rows. With Params.ID = 42, the filter text is "ACCOUNT = 42", registered
                // under the key "AA".
                this.StartGrid();
                string Filter = "ACCOUNT = " + this.Params.ID;
                this.POSGrid.AddWhere("AA", Filter);
                this.POSGrid.Reset();
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            this.PushFocus();
        }
        /// <summary>
        /// Defines the visible, sorted NAME column and a hidden ID column marked as primary key.
        /// The Edit and Delete handlers read the current row's values by these field names.
        /// BrowseData is assigned before Start so the grid has its ONEX.POSADDRESS source when it
        /// starts.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, this.POSGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.FillGrid = true;
            this.POSGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, this.POSGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.POSGrid.Columns.Add(Col);
            this.POSGrid.BrowseData = new SQLBrowse(this.POSGrid, ConnectionString.Database, "ONEX.POSADDRESS");
            this.POSGrid.Start();
        }
        public void PushFocus()
        {
            this.POSGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    // PP.ID is left at its default so the dialog treats it as a new record. The
                    // account ID travels in Account, the field that dialog's write uses.
                    IOParams PP = new IOParams();
                    PP.Account = this.Params.ID;
                    PP.Name = this.Params.Name;
                    PP.Country = this.Params.Country;
                    NewEditPOS P = new NewEditPOS();
                    P.Params = PP;
                    P.Owner = this;
                    P.ShowDialog();
                    if (P.Params.Done)
                    {
                        // Positions the grid on the row whose key is PP.ID after the dialog has
                        // finished with it.
                        this.POSGrid.RepositionNew(PP.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            this.PushFocus();
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && this.POSGrid.HasRows())
            {
                try
                {
                    IOParams PP = new IOParams();
                    // Without an ID in the current row there is nothing to edit, so a
                    // DataReadError is raised and shown instead of opening the dialog.
                    FieldValue FV = this.POSGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        PP.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    PP.Account = this.Params.ID;
                    PP.Name = this.Params.Name;
                    PP.Country = this.Params.Country;
                    NewEditPOS P = new NewEditPOS();
                    P.Params = PP;
                    P.Owner = this;
                    P.ShowDialog();
                    if (P.Params.Done)
                    {
                        this.POSGrid.RepositionRefresh();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            this.PushFocus();
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && this.POSGrid.HasRows())
            {
                FieldValue Row = this.POSGrid.GetCurrentFieldValue("ID");
                FieldValue Nam = this.POSGrid.GetCurrentFieldValue("NAME");
                // Both ID and NAME must be present; the prompt shows the name on its own line
                // above the question. Answering No, or missing either field, skips the delete
                // entirely.
                if (Row.Present && Nam.Present && MessageBox.Show((string)Nam.Value + "\nDelete this billing Address ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    int ID = (int)Row.Value;
                    bool Del = false;
                    SqlConnection Cnn = null;
                    try
                    {
                        Cnn = ConnectionString.GetConnection();
                        SqlCommand Cmd = new SqlCommand("EXEC ONEX.DELETEPOSADDRESS @OPERATOR, @SESSION, @ID; ", Cnn);
                        Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Cmd.Parameters.AddWithValue("@ID", ID);
                        Cmd.ExecuteNonQuery();
                        // Del turns true only once ExecuteNonQuery returns, so a failed delete
                        // leaves the grid as it was.
                        Del = true;
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, this.Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Cnn);
                    }
                    if (Del)
                    {
                        this.POSGrid.RepositionDelete();
                    }
                }
            }
            this.PushFocus();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
