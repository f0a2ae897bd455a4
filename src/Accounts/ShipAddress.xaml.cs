/*
 * Lists the shipping addresses of one account and lets the user add, edit or delete them. The
 * opener fills Params with the account's ID, name and country before the window loads. Loading
 * builds the grid columns, filters the browse to that account and resets the grid. New and Edit
 * copy the account data into a fresh IOParams for a NewEditShipMethod dialog, and reposition the
 * grid only when the dialog reports Done. Delete runs a stored procedure and repositions after it
 * succeeds. Each handler ends by returning focus to the grid.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    /// <summary>
    /// Interaction logic for ShipAddress.xaml
    /// </summary>
    public partial class ShipAddress : Window
    {
        /// <summary>
        /// Input from the opener: ID filters the grid and becomes the account for new or edited
        /// addresses, Name is shown in the Account box, and Country is passed on to the dialog.
        /// </summary>
        public IOParams Params = new IOParams();
        public ShipAddress()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Account.Text = Params.Name;
                StartGrid();
                // The filter is built from the integer account ID, so an ID of 42 gives "ACCOUNT =
                // 42". It is registered under the key AA before Reset is called.
                string WQ = "ACCOUNT = " + Params.ID.ToString();
                AddressGrid.AddWhere("AA", WQ);
                AddressGrid.Reset();
            }
            catch (Exception ex)
            {
                // Any load failure marks the window invalid and shows the error, and the button
                // handlers test IsValid before they act.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            PushFocus();
        }
        public void StartGrid()
        {
            DGridColumn col;

            // Columns are added first, then the browse source over ONEX.ADDRESS is attached and
            // the grid is started. NAME is the sort column.
            col = new DGridColumn(DGridColumnType.TextBox, AddressGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            col.IsSortColumn = true;
            col.FillGrid = true;
            AddressGrid.Columns.Add(col);

            // The hidden ID column is the primary key, and the Edit and Delete handlers read the
            // current row's ID from it.
            col = new DGridColumn(DGridColumnType.TextBox, AddressGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            col.FieldName = "ID";
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            AddressGrid.Columns.Add(col);

            AddressGrid.BrowseData = new SQLBrowse(AddressGrid, ConnectionString.Database, "ONEX.ADDRESS", null, null);
            AddressGrid.Start();
        }
        public void PushFocus()
        {
            AddressGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // RepositionNew uses P.ID after the dialog returns, so the new address's ID
                    // must be readable from P once Done is set.
                    IOParams P = new IOParams();
                    P.Account = Params.ID;
                    P.Name = Params.Name;
                    P.Country = Params.Country;
                    NewEditShipMethod W = new NewEditShipMethod();
                    W.Params = P;
                    W.Owner = this;
                    W.ShowDialog();

                    if (W.Params.Done)
                    {
                        AddressGrid.RepositionNew(P.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AddressGrid.HasRows())
            {
                try
                {
                    IOParams P = new IOParams();
                    FieldValue Fid = AddressGrid.GetCurrentFieldValue("ID");
                    // A current row with no ID is treated as a read error and reported by the
                    // catch below.
                    if (Fid.Present)
                        P.ID = (int)Fid.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    P.Account = Params.ID;
                    P.Name = Params.Name;
                    P.Country = Params.Country;
                    NewEditShipMethod W = new NewEditShipMethod();
                    W.Params = P;
                    W.Owner = this;
                    W.ShowDialog();

                    if (W.Params.Done)
                    {
                        AddressGrid.RepositionRefresh();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AddressGrid.HasRows())
            {
                // Both the ID and the name must be present. Otherwise nothing happens and focus
                // just returns to the grid.
                FieldValue Fid = AddressGrid.GetCurrentFieldValue("ID");
                FieldValue FName = AddressGrid.GetCurrentFieldValue("NAME");
                if (Fid.Present && FName.Present)
                {
                    if (MessageBox.Show((string)FName.Value + "\nDelete this shipping address ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        int ID = (int)Fid.Value;

                        // Success is set only after ExecuteNonQuery returns, so a failed delete
                        // shows the error and leaves the grid unchanged.
                        bool Success = false;
                        SqlConnection DBC = null;
                        try
                        {
                            DBC = ConnectionString.GetConnection();
                            SqlCommand DBCOM = new SqlCommand("EXEC ONEX.DELETESHIPADDRESS @OPERATOR, @SESSION, @ID; ", DBC);
                            DBCOM.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            DBCOM.Parameters.AddWithValue("@SESSION", Settings.Session);
                            DBCOM.Parameters.AddWithValue("@ID", ID);
                            DBCOM.ExecuteNonQuery();

                            Success = true;
                        }
                        catch (Exception ex)
                        {
                            ExceptionMessage.ShowError(ex, Title);
                        }
                        finally
                        {
                            // The connection is closed in finally whether or not the procedure
                            // threw.
                            ConnectionString.CloseConnection(DBC);
                        }
                        if (Success)
                        {
                            AddressGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
