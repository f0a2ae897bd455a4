/*
 * Window that lists the addresses of one account, given by Params.ID and Params.Name, with
 * commands to add, edit and delete them. Window_Loaded builds the grid columns, binds the grid to
 * ONEX.POSADDRESS through SQLBrowse and filters it to the account before Reset loads the rows. New
 * and Edit open NewEditPOS with a fresh IOParams that carries the account ID, name and country,
 * and reposition the grid when that dialog reports Done. Delete calls ONEX.DELETEPOSADDRESS and
 * repositions the grid only on success. Load, new, edit and delete all end by returning focus to
 * the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Accounts
{
    public partial class POSAddress : Window
    {
        /// <summary>
        /// Supplies the account. ID filters the grid and becomes Account for each child dialog,
        /// Name is displayed and passed on, and Country is passed on. It must be set before the
        /// window loads.
        /// </summary>
        public IOParams Params;

        public POSAddress()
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
                // The filter text is built from the integer ID, e.g. ID 42 gives "ACCOUNT = 42".
                string where = "ACCOUNT = " + Params.ID.ToString();
                POSGrid.AddWhere("AA", where);
                POSGrid.Reset();
            }
            catch (Exception er)
            { this.Invalidate(); ExceptionMessage.ShowError(er, Title); }
            PushFocus();
        }

        /// <summary>
        /// Columns and BrowseData have to be in place before Start. The hidden ID column is the
        /// primary key that Edit and Delete read from the current row, and NAME is the visible sort
        /// column whose value also fills the delete prompt.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, POSGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";
            column.IsSortColumn = true;
            column.FillGrid = true;
            POSGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, POSGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            POSGrid.Columns.Add(column);

            POSGrid.BrowseData = new SQLBrowse(POSGrid, ConnectionString.Database, "ONEX.POSADDRESS", null, null);
            POSGrid.Start();
        }

        public void PushFocus()
        { POSGrid.Focus(); }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        { Close(); }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // This local IOParams shadows the field, so whatever the dialog writes never
                    // changes this window's own Params.
                    IOParams Params = new IOParams();
                    Params.Account = this.Params.ID;
                    Params.Name = this.Params.Name;
                    Params.Country = this.Params.Country;
                    NewEditPOS dialog = new NewEditPOS() { Params = Params, Owner = this };
                    dialog.ShowDialog();
                    // The grid is repositioned using Params.ID as it stands after the dialog
                    // returns.
                    if (dialog.Params.Done)
                        POSGrid.RepositionNew(Params.ID.ToString());
                }
                catch (Exception er)
                { ExceptionMessage.ShowError(er, Title); }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && POSGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue key = POSGrid.GetCurrentFieldValue("ID");
                    // A current row without a readable ID throws DataReadError, which the catch
                    // shows, and no dialog opens.
                    if (key.Present) Params.ID = (int)key.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);
                    Params.Account = this.Params.ID;
                    Params.Name = this.Params.Name;
                    Params.Country = this.Params.Country;
                    NewEditPOS dialog = new NewEditPOS() { Params = Params, Owner = this };
                    dialog.ShowDialog();
                    if (dialog.Params.Done)
                        POSGrid.RepositionRefresh();
                }
                catch (Exception er)
                { ExceptionMessage.ShowError(er, Title); }
            }
            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && POSGrid.HasRows())
            {
                FieldValue key = POSGrid.GetCurrentFieldValue("ID");
                FieldValue value = POSGrid.GetCurrentFieldValue("NAME");
                // Nothing happens unless both ID and NAME can be read and the user answers Yes.
                if (key.Present && value.Present && MessageBox.Show((string)value.Value + "\nDelete this billing Address ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    int ID = (int)key.Value;
                    // The grid is left unchanged when the delete fails; proceed is checked only
                    // after finally has closed the connection.
                    bool proceed = false;
                    SqlConnection connection = null;
                    try
                    {
                        connection = ConnectionString.GetConnection();
                        SqlCommand command = new SqlCommand("EXEC ONEX.DELETEPOSADDRESS @OPERATOR, @SESSION, @ID; ", connection);
                        command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        command.Parameters.AddWithValue("@ID", ID);
                        command.ExecuteNonQuery();
                        proceed = true;
                    }
                    catch (Exception er)
                    { ExceptionMessage.ShowError(er, Title); }
                    finally
                    { ConnectionString.CloseConnection(connection); }
                    if (proceed)
                        POSGrid.RepositionDelete();
                }
            }
            PushFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        { Close(); }
    }
}
