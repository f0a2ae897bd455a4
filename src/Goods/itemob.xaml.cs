/*
 * Lists the serial-numbered units recorded as opening balance for one goods at the current
 * location, and lets the user add or remove them. The caller fills Params before showing the
 * window. Window_Loaded builds the grid through StartGrid, filters it to that goods and location,
 * and loads it. Add opens ItemSelection modally and, when a unit is chosen, saves it through
 * ONEX.SAVEITEMOS and moves the grid to it. Remove deletes the current row's unit through
 * ONEX.DELETEITEMOS. Each database change opens and closes its own connection, and the grid moves
 * only after the command succeeds.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data.Common;
using System.Windows;

namespace Dorleno.Goods
{
    public partial class ItemOB : Window
    {
        /// <summary>
        /// Must be set by the caller before the window loads; Window_Loaded reads it outside its
        /// try block, so a null value throws there.
        /// </summary>
        public GoodsOpeningBalance Params = null;
        /// <summary>
        /// Set at the end of loading even when building the grid failed.
        /// </summary>
        public bool Started = false;

        public ItemOB()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Goods.Text = this.Params.Goods;
            try
            {
                this.StartGrid();

                // Restricts the grid to units of this goods held at the location in Settings, e.g.
                // goods 12 at location 3 gives "GOODS  = 12 AND LOCATION = 3".
                string whereValue = "GOODS  = " + this.Params.GoodsId.ToString() 
                    + " AND LOCATION = " + Settings.Location.ToString();
                // The filter is registered under the key "GD", and Reset then loads rows with it
                // applied.
                this.ItemGrid.AddWhere("GD", whereValue);

                this.ItemGrid.Reset();
            }
            catch (Exception error)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(error, this.Title);
            }

            this.Started = true;
            this.PushFocus();
        }
        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void PushFocus()
        {
            this.ItemGrid.Focus();
        }
        /// <summary>
        /// Defines a visible, sortable NAME column and a hidden ID column marked as primary key,
        /// which Remove reads and the Reposition calls locate rows by. It then binds the grid to
        /// ONEX.ITEM before starting it.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            this.ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.ItemGrid.Columns.Add(Column);


            this.ItemGrid.BrowseData = new SQLBrowse(this.ItemGrid, ConnectionString.Database,
                "ONEX.ITEM", null, null);

            this.ItemGrid.Start();
        }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // When IsValid fails nothing opens, but focus still returns to the grid.
            if (this.IsValid())
            {
                // START ADD ITEM LIST FORM.
                ItemSelection params1 = new();
                // ItemSelection reads the goods ID, name and type from this object and writes the
                // chosen unit's ID back into it.
                ReturnValue eParams = new();
                eParams.Goods = this.Params.GoodsId;
                eParams.GoodsName = this.Params.Goods;
                eParams.Type = this.Params.Type;
                params1.RetParams = eParams;
                params1.Owner = this;
                params1.ShowDialog();

                // Cancelled is cleared only when ItemSelection.Select succeeds, so closing that
                // window any other way leaves it at its initial value and skips the save.
                if (!eParams.Cancelled) // ADD
                {
                    // status stays false if anything in the try throws, so the grid is
                    // repositioned only after the stored procedure ran without error.
                    bool status = false;
                    SqlConnection SQLConn = null;

                    try
                    {
                        SQLConn = ConnectionString.GetConnection();
                        SqlCommand command = new SqlCommand(
                            "EXEC ONEX.SAVEITEMOS @OPERATOR, @SESSION, @ID, @GOODS, @LOCATION; ", SQLConn);
                        command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        command.Parameters.AddWithValue("@ID", eParams.ID);
                        command.Parameters.AddWithValue("@GOODS", this.Params.GoodsId);
                        command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                        command.ExecuteNonQuery();

                        status = true;
                    }
                    catch (Exception error)
                    {
                        ExceptionMessage.ShowError(error, this.Title);
                    }
                    finally
                    {
                        // Runs on both success and failure; SQLConn is still null here when
                        // GetConnection itself threw.
                        ConnectionString.CloseConnection(SQLConn);
                    }

                    if (status)
                    {
                        // Reloads the grid positioned on the row whose primary key is the saved
                        // unit ID.
                        this.ItemGrid.RepositionNew(eParams.ID.ToString());
                    }
                }
            }
            this.PushFocus();
        }
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Needs a current row to delete; with an empty grid the button only refocuses the
            // grid.
            if (this.IsValid() && this.ItemGrid.HasRows())
            {
                bool status = false;
                SqlConnection SQLConn = null;

                try
                {
                    // The hidden ID column of the current row identifies the unit to delete.
                    FieldValue data = this.ItemGrid.GetCurrentFieldValue("ID");
                    if (data.Present)
                    {
                        int id = (int)data.Value;

                        SQLConn = ConnectionString.GetConnection();
                        SqlCommand command = new SqlCommand(
                            "EXEC ONEX.DELETEITEMOS @OPERATOR, @SESSION, @ID, @LOCATION; ", SQLConn);
                        command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        command.Parameters.AddWithValue("@ID", id);
                        command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                        command.ExecuteNonQuery();

                        status = true;
                    }
                    else
                    {
                        // A missing ID is reported as a read error through the catch below, and no
                        // delete runs.
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(SQLConn);
                }

                if (status)
                {
                    // Called only after the delete succeeded, so the grid never moves off a row
                    // that still exists.
                    this.ItemGrid.RepositionDelete();
                }
            }
            this.PushFocus();
        }
    }
}
