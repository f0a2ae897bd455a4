/*
 * Lists the serial-numbered units (ONEX.ITEM rows) of one goods record given in Params, and counts
 * the units physically in stock at the current location. Window_Loaded builds the grid, filters it
 * by Params.Goods, applies the three-state In Stock filter and only then sets Started. Started
 * keeps clicks and repaints from running filter and count queries too early. Enter toggles a
 * unit's stock through a stored procedure, but only for administrators. The buttons open dialogs
 * for adding, editing, properties and transactions, or delete the current unit. Each action then
 * moves or refreshes the grid and returns focus to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using Dorleno.OtherReports;
using Dorleno.PropertySystem;

namespace Dorleno.Goods
{
    public partial class ItemList : Window
    {
        /// <summary>
        /// Set by the caller before the window loads. Goods, Name and Type are copied into every
        /// New and Edit dialog.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Holds the ID of the last unit created through New_Click.
        /// </summary>
        public int LastID;
        /// <summary>
        /// False until Window_Loaded has finished. InStock_Clicked and GridAfterPaint do nothing
        /// while it is false.
        /// </summary>
        private bool Started;

        public ItemList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = Params.Name;
            Location.Text = "Press Enter to Toggle Physical Stock at " + Settings.Global.LocationName;
            // Starts in the indeterminate state, so at first no stock filter is applied and all
            // units of the goods appear.
            InStock.IsChecked = null;
            try
            {
                StartGrid();
                // The goods ID is put directly into the SQL text, under the where-key "GD", so the
                // grid shows only this goods record's units.
                string SqlWhere = "GOODS  = " + Params.Goods;
                ItemGrid.AddWhere("GD", SqlWhere);
                ItemGrid.Reset();
                GetBalance();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Set even when loading failed, so the stock filter and balance still run afterwards.
            Started = true;
            IsInStock();
            PushFocus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            this.ItemGrid.Focus();
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            // Only "N" sorts by NAME and only "C" sorts by CODE. Any other UnitSort value marks
            // neither column for sorting.
            if (Settings.UnitSort == "N")
            {
                Column.IsSortColumn = true;
            }
            Column.FillGrid = true;
            ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Serial Number";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.UnitSort == "C")
            {
                Column.IsSortColumn = true;
            }
            ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;            
            Column.Header = "S";
            Column.Footer = "";
            Column.ToolTip = "In Stock";
            Column.FieldName = "INSTOCK";
            // The value is 'Y' only when the unit is at the current location and STOCK is 1. A
            // unit in stock at another location shows as unticked.
            Column.Function = "IIF(LOCATION = " + Settings.Location + " AND STOCK = 1,'Y','N') AS INSTOCK";
            Column.GetBool = delegate (string Value)
            {
                return Value == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Expiry";
            Column.ToolTip = "Date of Expiry";
            Column.Footer = "";
            Column.FieldName = "EXPDATE";
            // Example: with DateFormat.MonthYear, an expiry in March 2025 shows as 03-2025. Any
            // format not listed uses the country's date format. MANDATE below uses the same rule.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear: Column.FormatString = "MM-yyyy";break;
                case DateFormat.YearMonth: Column.FormatString = "yyyy-MM"; break;
                default:Column.FormatString = Settings.Country.DateFormat; break;
            }            
            ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "M. Date";
            Column.ToolTip = "Date of Manufacture";
            Column.Footer = "";
            Column.FieldName = "MANDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear: Column.FormatString = "MM-yyyy"; break;
                case DateFormat.YearMonth: Column.FormatString = "yyyy-MM"; break;
                default: Column.FormatString = Settings.Country.DateFormat; break;
            }
            ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            ItemGrid.Columns.Add(Column);

            ItemGrid.BrowseData = new SQLBrowse(ItemGrid, ConnectionString.Database, "ONEX.ITEM", null, null);
            ItemGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ItemGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            ItemGrid.Start();
        }
        private void InStock_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                IsInStock();
            }
        }

        private void IsInStock()
        {
            string SqlWhere = "";
            // The three checkbox states map to three filters. Null clears the filter. False shows
            // only STOCK = 0. True shows only STOCK = 1 at this location. A unit with STOCK = 1 at
            // another location matches neither filter, so it appears only when the filter is
            // cleared.
            if (InStock.IsChecked != null)
            {
                if (InStock.IsChecked == false)
                { SqlWhere = "STOCK = 0"; }
                else { SqlWhere = "LOCATION = " + Settings.Location + " AND STOCK = 1"; }

                ItemGrid.AddWhere("INSTOCK", SqlWhere);
            }
            else
            {
                ItemGrid.RemoveWhere("INSTOCK", true);
            }
            // Reset reloads the grid so the changed where-clause takes effect.
            ItemGrid.Reset();
        }

        public void GridAfterPaint(DGrid Grid)
        {
            if (Started)
            {
                // The count is run again after every repaint, so each repaint sends one COUNT
                // query.
                GetBalance();
            }
        }

        public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
        {
            bool Processed = false;

            // Enter is always reported as handled, even when the user is not an administrator and
            // only sees the alert.
            if (Key == Key.Enter)
            {
                if (Settings.Global.IsAdministrator)
                {
                    ToggleStock();
                }
                else
                {
                    AlertBox.MessageBoxEx("Access Denied !", "Stock", MessageBoxButton.OK, MessageBoxImage.Warning, false);
                }
               
                Processed = true;
            }

            return Processed;
        }

        private void ToggleStock()
        {
            if (ItemGrid.HasRows())
            {
                int ID = 0;
                SqlConnection Conn = null;
                try
                {
                    FieldValue V = ItemGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        ID = (int)V.Value;
                        // ONEX.SERIALSTOCK gets the operator, the session, the unit ID and the
                        // current location, so the change is tied to this location.
                        string Qry = "EXEC ONEX.SERIALSTOCK @OPERATOR, @SESSION, @ID, @LOCATION;";
                        Conn = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand(Qry, Conn);
                        // A CommandTimeout of 0 lets the command run with no time limit.
                        Command.CommandTimeout = 0;
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", ID);
                        Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                        Command.ExecuteNonQuery();
                    }
                    else
                    {
                        throw (new DorlenoException(ErrorStrings.DataReadError));
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    // Runs on success and on failure, so the connection is closed and the grid
                    // re-reads the unit's current state either way.
                    ConnectionString.CloseConnection(Conn);
                    ItemGrid.RepositionRefresh();
                    ItemGrid.RefreshGrid();
                }
            }
            PushFocus();
        }

        public void GetBalance()
        {
            string Text = "Physical Stock ( " + Settings.Global.LocationName + " ) : ";
            SqlConnection Conn = null;
            try
            {
                int Count = 0;

                Conn = ConnectionString.GetConnection();

                // Uses the same condition as the INSTOCK column's 'Y' value, so the count matches
                // the ticked rows.
                SqlCommand Command = new SqlCommand("SELECT COUNT(*) FROM ONEX.ITEM WHERE STOCK = 1 AND GOODS = @GOODS AND LOCATION = @LOCATION", Conn);
                Command.Parameters.AddWithValue("@GOODS", Params.Goods);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                // Example: with four matching units, the footer reads "Physical Stock ( " plus the
                // location name plus " ) : 4".
                Count = (int)Command.ExecuteScalar();
                Text = Text + Count.ToString();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
                // Set in finally. If the query fails, the footer shows the label with no number.
                ItemGrid.GetColumn("NAME").Footer = Text;
            }
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The local Params hides the field. The dialog works on a fresh copy and
                    // reports back through Done and ID.
                    IOParams Params = new IOParams();
                    Params.Goods = this.Params.Goods;
                    Params.Name = this.Params.Name;
                    Params.Type = this.Params.Type;
                    NewEditItem Dialog = new NewEditItem();
                    Dialog.Params = Params;
                    Dialog.Owner = this;
                    Dialog.ShowDialog();
                    if (Params.Done)
                    {
                        // Only a dialog that reports Done updates LastID and moves the grid to the
                        // new unit's key.
                        this.LastID = Params.ID;
                        ItemGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ItemGrid.HasRows())
                {
                    try
                    {
                        IOParams Params = new IOParams();
                        Params.Goods = this.Params.Goods;
                        Params.Name = this.Params.Name;
                        Params.Type = this.Params.Type;
                        FieldValue V = ItemGrid.GetCurrentFieldValue("ID");
                        if (V.Present)
                        {

                            // Passing the unit's ID tells NewEditItem which unit to edit.
                            // New_Click leaves the ID unset.
                            Params.ID = (int)V.Value;
                            NewEditItem Dialog = new NewEditItem();
                            Dialog.Params = Params;
                            Dialog.Owner = this;
                            Dialog.ShowDialog();
                            if (Params.Done)
                            {
                                // The grid is refreshed in place so it shows the edited values.
                                ItemGrid.RepositionRefresh();
                            }

                        }
                        else
                        {
                            throw (new DorlenoException(ErrorStrings.DataReadError));
                        }
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
            PushFocus();
        }

        private void PropertySet_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    BuildEntityPropertySet Window = new BuildEntityPropertySet();
                    // The property set is built for the goods ID under entity "U", not for the
                    // selected unit.
                    Window.ID = Params.Goods;
                    Window.Entity = "U";
                    Window.EntityName = Params.Name;
                    Window.Owner = this;
                    Window.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ItemGrid.HasRows())
                {
                    try
                    {
                        int ID = 0;
                        string Text = "";
                        FieldValue V = ItemGrid.GetCurrentFieldValue("ID");
                        if (V.Present)
                        {
                            ID = (int)V.Value;
                        }
                        else
                        {
                            throw (new DorlenoException(ErrorStrings.DataReadError));
                        }
                        V = ItemGrid.GetCurrentFieldValue("CODE");
                        if (V.Present)
                        {
                            Text = (string)V.Value;
                        }
                        else
                        {
                            throw (new DorlenoException(ErrorStrings.DataReadError));
                        }

                        // The unit's serial code, entity "U", the unit ID and the goods ID are
                        // passed, so these properties belong to one unit.
                        PropertyParams PParams = new PropertyParams(Text, "U", ID, Params.Goods, 0);
                        Dorleno.PropertySystem.GetProperty Prop = new Dorleno.PropertySystem.GetProperty();
                        Prop.IOParams = PParams;
                        Prop.Owner = this;
                        Prop.ShowDialog();

                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, this.Title);
                    }
                }

            }
            PushFocus();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ItemGrid.HasRows())
                {
                    FieldValue Value1 = ItemGrid.GetCurrentFieldValue("ID");
                    FieldValue Value2 = ItemGrid.GetCurrentFieldValue("CODE");
                    // Asks for confirmation only when both ID and CODE were read. If either is
                    // missing, the click does nothing.
                    if (Value1.Present && Value2.Present && AlertBox.MessageBoxEx((string)Value2.Value + "\nAre you sure you want to delete this Serial Number ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult ReturnResult = ErrorReturnResult.NoError;
                        int ID = (int)Value1.Value;
                        SqlConnection CheckConn = null;
                        try
                        {
                            CheckConn = ConnectionString.GetConnection();

                            SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEITEM @OPERATOR, @SESSION, @GOODSNAME, @ITEM; ", CheckConn);
                            Command.CommandTimeout = 0;
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            // The procedure receives the goods name, not the goods ID, together
                            // with the unit's ID.
                            Command.Parameters.AddWithValue("@GOODSNAME", Params.Name);
                            Command.Parameters.AddWithValue("@ITEM", ID);
                            Command.ExecuteNonQuery();

                        }
                        catch (Exception Ex)
                        {
                            ReturnResult = ExceptionMessage.ShowError(Ex, "Delete Unit");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(CheckConn);
                        }
                        // ReturnResult stays NoError whenever the command ran without throwing.
                        // Only then is the current row removed from the grid.
                        if (ReturnResult == ErrorReturnResult.NoError)
                        {
                            ItemGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }

        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (ItemGrid.HasRows())
                {
                    FieldValue V = ItemGrid.GetCurrentFieldValue("ID");
                    if (V.Present)
                    {
                        try
                        {
                            SNOTransactions Report = new SNOTransactions();
                            // The report is given the unit's ID, so it lists the transactions of
                            // that one serial number.
                            Report.SNOId = (int)V.Value;
                            Report.Owner = this;
                            Report.ShowDialog();
                        }
                        catch (Exception Ex)
                        {
                            ExceptionMessage.ShowError(Ex, "Serial Number");
                        }
                    }
                }
            }
            PushFocus();
        }
    }
}
