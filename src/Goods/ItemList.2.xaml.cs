/*
 * Lists the serial-numbered units of one goods record and lets the user maintain them and check
 * physical stock at the current location. Window_Loaded builds a grid over ONEX.ITEM filtered to
 * Params.Goods. A tri-state In Stock checkbox adds, replaces or removes a second stock filter.
 * After each repaint, the count of in-stock units at the location is written into the footer of
 * the NAME column. Enter toggles a unit's stock through a stored procedure, for administrators
 * only. The buttons open modal editor, property, history and delete flows, and each flow ends by
 * repositioning or refreshing the grid and returning focus to it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Dorleno.BankEntry;
using Dorleno.OtherReports;

namespace Dorleno.Goods
{
    public partial class ItemList : Window
    {
        /// <summary>
        /// The caller must set this before showing the window. Goods filters both the grid and the
        /// balance count, Name is displayed and passed to the delete procedure, and Goods, Name and
        /// Type are copied into the editor's parameters.
        /// </summary>
        public IOParams Params;
        public int LastID; /* from Edit Window */
        /// <summary>
        /// Stays false until Window_Loaded has built the grid and its goods filter. Until then,
        /// InStock_Clicked and GridAfterPaint do nothing.
        /// </summary>
        private bool Started;

        #region Constructors

        public ItemList()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region Start_Methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Goods.Text = this.Params.Name;
            this.Location.Text = "Press Enter to Toggle Physical Stock at " + Settings.Global.LocationName;
            // Null is the indeterminate state, meaning no stock filter. This makes the list start
            // with every unit of the goods.
            this.InStock.IsChecked = null;
            try
            {
                StartGrid();

                string Where = "GOODS  = " + this.Params.Goods.ToString();

                // Filters are stored under keys, so this goods filter under GD stays in place
                // while IsInStock adds or removes its own filter under INSTOCK.
                this.ItemGrid.AddWhere("GD", Where);
                this.ItemGrid.Reset();
                this.GetBalance();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Started is set even if setup failed. IsInStock then applies the checkbox filter,
            // which removes it for the initial null state, and resets the grid once more.
            this.Started = true;
            this.IsInStock();
            this.PushFocus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(Object sender, RoutedEventArgs e)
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
            // UnitSort chooses the sort column: "N" sorts by name and "C" sorts by serial code.
            // Any other value marks neither of these columns.
            if (Settings.UnitSort == "N")
                Column.IsSortColumn = true;

            Column.FillGrid = true;
            this.ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Serial Number";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.UnitSort == "C")
                Column.IsSortColumn = true;
            this.ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "S";
            Column.Footer = "";
            Column.ToolTip = "In Stock";
            Column.FieldName = "INSTOCK";
            // The value is 'Y' only when the unit sits at the current location with STOCK equal to
            // 1. For example, a unit with STOCK 1 held at another location shows unchecked.
            Column.Function = "IIF(LOCATION = " + Settings.Location.ToString() + " AND STOCK = 1,'Y','N') AS INSTOCK";
            Column.GetBool = delegate (string DataValue)
            {
                return DataValue == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Expiry";
            Column.ToolTip = "Date of Expiry";
            Column.Footer = "";
            Column.FieldName = "EXPDATE";
            // MonthYear and YearMonth show only month and year, with the month first or the year
            // first. Any other setting uses the country's full date format. The same mapping is
            // repeated for MANDATE.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Column.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Column.FormatString = "yyyy-MM";
                    break;
                default:
                    Column.FormatString = Settings.Country.DateFormat;
                    break;
            }
            this.ItemGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "M. Date";
            Column.ToolTip = "Date of Manufacture";
            Column.Footer = "";
            Column.FieldName = "MANDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    Column.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    Column.FormatString = "yyyy-MM";
                    break;
                default:
                    Column.FormatString = Settings.Country.DateFormat;
                    break;
            }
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


            // The browse source, key handler and paint hook must all be assigned before Start,
            // which then loads the grid.
            this.ItemGrid.BrowseData = new SQLBrowse(this.ItemGrid, ConnectionString.Database, "ONEX.ITEM", null, null);
            this.ItemGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            this.ItemGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            this.ItemGrid.Start();
        }

        #endregion

        #region Event_Methods

        private void InStock_Clicked(Object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                this.IsInStock();
            }
        }

        /// <summary>
        /// Maps the three checkbox states to filters. Null removes the filter, false keeps units
        /// with STOCK 0 at any location, and true keeps units with STOCK 1 at this location. As a
        /// result, a unit with STOCK 1 at another location appears only when the filter is off.
        /// </summary>
        private void IsInStock()
        {
            if (this.InStock.IsChecked != null)
            {
                string Where = "";
                if (this.InStock.IsChecked == false)
                {
                    Where = "STOCK = 0";
                }
                else
                    Where = "LOCATION = " + Settings.Location.ToString() + " AND STOCK = 1";

                this.ItemGrid.AddWhere("INSTOCK", Where);
            }
            else
                this.ItemGrid.RemoveWhere("INSTOCK", true);

            // The grid is reset after every change so the new filter set is queried again.
            this.ItemGrid.Reset();
        }

        /// <summary>
        /// Runs after each paint once started. The balance counts every in-stock unit of the goods
        /// at this location, regardless of the checkbox filter.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (this.Started)
            {
                this.GetBalance();
            }
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool DoneKey = false;
            switch (Key)
            {
                case Key.Enter:
                    // Enter is reported as handled for every user, and non-administrators only see
                    // a denial message.
                    if (Settings.Global.IsAdministrator)
                    {
                        this.ToggleStock();
                    }
                    else
                        AlertBox.MessageBoxEx("Access Denied !", "Stock", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    DoneKey = true;
                    break;

            }
            return DoneKey;
        }

        /// <summary>
        /// Sends the current unit's ID, with the operator, session and location, to
        /// ONEX.SERIALSTOCK. Whatever the outcome, the grid is refreshed afterwards so the INSTOCK
        /// column and the footer reflect the server state.
        /// </summary>
        private void ToggleStock()
        {
            if (this.ItemGrid.HasRows())
            {
                int ID = 0;
                SqlConnection Connection = null;
                try
                {
                    FieldValue Value = this.ItemGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        ID = (int)Value.Value;

                        string SqlText = "EXEC ONEX.SERIALSTOCK @OPERATOR, @SESSION, @ID, @LOCATION;";

                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand(SqlText, Connection);
                        // A CommandTimeout of 0 lets the command wait without any time limit.
                        Command.CommandTimeout = 0;
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", ID);
                        Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                        Command.ExecuteNonQuery();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    // CloseConnection is also called when the connection was never opened, in
                    // which case Connection is still null.
                    ConnectionString.CloseConnection(Connection);
                    this.ItemGrid.RepositionRefresh();
                    this.ItemGrid.RefreshGrid();
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Counts the rows in ONEX.ITEM for this goods and location with STOCK equal to 1, using
        /// parameters, and appends the count to the label.
        /// </summary>
        public void GetBalance()
        {
            string Result = "Physical Stock ( " + Settings.Global.LocationName + " ) : ";
            SqlConnection Connection = null;
            try
            {
                Int32 Balance = 0;
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT COUNT(*) FROM ONEX.ITEM WHERE STOCK = 1 AND GOODS = @GOODS AND LOCATION = @LOCATION", Connection);
                Command.Parameters.AddWithValue("@GOODS", this.Params.Goods);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Balance = (Int32)Command.ExecuteScalar();

                Result += Balance.ToString();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // The footer is set in finally, so on failure it shows the label without a count
                // instead of the previous number.
                this.ItemGrid.GetColumn("NAME").Footer = Result;
            }
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The editor gets a fresh IOParams holding this goods' Goods, Name and Type.
                    // Its Done and ID fields are then read back to learn whether a unit was saved.
                    IOParams Params = new IOParams();
                    Params.Goods = this.Params.Goods;
                    Params.Name = this.Params.Name;
                    Params.Type = this.Params.Type;

                    NewEditItem Edit = new NewEditItem();
                    Edit.Params = Params;
                    Edit.Owner = this;
                    Edit.ShowDialog();

                    if (Params.Done)
                    {
                        // LastID records the saved unit so code holding this window can read it
                        // after it closes.
                        this.LastID = Params.ID;
                        this.ItemGrid.RepositionNew(Params.ID.ToString());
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
            if (this.IsValid() && this.ItemGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    Params.Goods = this.Params.Goods;
                    Params.Name = this.Params.Name;
                    Params.Type = this.Params.Type;

                    FieldValue Value = this.ItemGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        // Unlike the New button, the editor here also receives the current unit's
                        // ID, and a saved edit only refreshes the grid in place.
                        Params.ID = (int)Value.Value;

                        NewEditItem Edit = new NewEditItem();
                        Edit.Params = Params;
                        Edit.Owner = this;
                        Edit.ShowDialog();

                        if (Params.Done)
                        {
                            this.ItemGrid.RepositionRefresh();
                        }
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            this.PushFocus();
        }

        private void PropertySet_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    PropertySystem.BuildEntityPropertySet Item = new PropertySystem.BuildEntityPropertySet();
                    // The property set is built for the goods record itself under entity "U", so
                    // unlike Properties_Click it needs no selected unit.
                    Item.ID = this.Params.Goods;
                    Item.Entity = "U";
                    Item.EntityName = this.Params.Name;
                    Item.Owner = this;
                    Item.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            this.PushFocus();
        }

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.ItemGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string Code = "";

                    FieldValue Value = this.ItemGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        ID = (int)Value.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Value = this.ItemGrid.GetCurrentFieldValue("CODE");
                    if (Value.Present)
                    {
                        Code = (string)Value.Value;
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // The unit's serial code, entity "U", the unit ID and the goods ID are passed
                    // together, so both ID and CODE must be readable first.
                    PropertyParams Params = new PropertyParams(Code, "U", ID, this.Params.Goods, 0);
                    PropertySystem.GetProperty Item = new PropertySystem.GetProperty();
                    Item.IOParams = Params;
                    Item.Owner = this;
                    Item.ShowDialog();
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
            if (this.IsValid() && this.ItemGrid.HasRows())
            {
                FieldValue Value = this.ItemGrid.GetCurrentFieldValue("ID");
                FieldValue Value1 = this.ItemGrid.GetCurrentFieldValue("CODE");
                // Nothing happens unless both ID and CODE are readable. The serial code is shown
                // in the confirmation message.
                if (Value.Present && Value1.Present)
                {
                    if (AlertBox.MessageBoxEx((string)Value1.Value + "\nAre you sure you want to delete this Serial Number ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ErrorReturnResult TransResult = ErrorReturnResult.NoError;

                        int ID = (int)Value.Value;
                        SqlConnection Connection = null;
                        try
                        {
                            Connection = ConnectionString.GetConnection();
                            SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEITEM @OPERATOR, @SESSION, @GOODSNAME, @ITEM; ", Connection);
                            Command.CommandTimeout = 0;
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@GOODSNAME", this.Params.Name);
                            Command.Parameters.AddWithValue("@ITEM", ID);
                            Command.ExecuteNonQuery();
                        }
                        catch (Exception Ex)
                        {
                            TransResult = ExceptionMessage.ShowError(Ex, "Delete Unit");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(Connection);
                        }
                        // The row is removed from the grid only when TransResult is still NoError.
                        // That holds when the procedure ran without an exception, or when
                        // ShowError returned NoError.
                        if (TransResult == ErrorReturnResult.NoError)
                        {
                            this.ItemGrid.RepositionDelete();
                        }
                    }
                }
            }
            this.PushFocus();
        }

        private void Trans_Click(Object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.ItemGrid.HasRows())
            {
                // If ID cannot be read, the history window is not opened and focus simply returns
                // to the grid.
                FieldValue Value = this.ItemGrid.GetCurrentFieldValue("ID");
                if (Value.Present)
                {
                    try
                    {
                        Dorleno.OtherReports.SNOTransactions Item = new Dorleno.OtherReports.SNOTransactions();
                        Item.SNOId = (int)Value.Value;
                        Item.Owner = this;
                        Item.ShowDialog();
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, "Serial Number");
                    }
                }
            }
            this.PushFocus();
        }

        #endregion

    }
}
