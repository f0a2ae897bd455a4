/*
 * Shows a browsable grid of item serial number rows from ONEX.ITEM, narrowed by a chosen item, a
 * location and a three-state in-stock check box, with a count of in-stock rows beside the buttons.
 * Window_Loaded builds the location menu and the grid columns, then SetFilters applies the current
 * choices. Every later change of item, location or check box goes back through SetFilters. The
 * Location field is shared by the in-stock column expression, the filter and the count, and 0
 * there means all locations. Properties and Transactions open dialogs for the current row's ID.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Locations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Dorleno.OtherReports
{
    public partial class SerialNumbers : Window, IComponentConnector
    {
        /// <summary>
        /// Location ID read by GetStock, SetFilters and GetBalance; it starts from
        /// Settings.Location, and 0 drops every LOCATION clause.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Stays false until Window_Loaded has run, so InStock clicks before then leave the grid
        /// alone.
        /// </summary>
        bool Started = false;
        public SerialNumbers()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddContextMenu();
                // Columns and the browse source must exist before SetFilters adds where clauses
                // and resets the grid.
                StartGrid();
                SetFilters();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // From here on InStock clicks rebuild the filters.
            Started = true;
            PushFocus();
        }
        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void PushFocus()
        {
            ItemStockGrid.Focus();
        }
        void Change_Location(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetLocation();
        }
        void GetLocation()
        {
            // R carries the current Location into the selection dialog and brings the chosen ID
            // and name back; a Cancelled value of null or false both count as a choice.
            ReturnValue R = new();
            var Win = new LocationSelection();
            R.ID = Location;
            Win.RetParams = R;
            Win.Owner = this;
            Win.ShowDialog();
            if (R.Cancelled != true)
            {
                SetLocation(R);
            }
        }
        public void SetLocation(ReturnValue R)
        {
            // A new Location changes the in-stock column expression as well as the filters, so
            // SetFilters rebuilds both and refreshes the count.
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilters();
        }
        /// <summary>
        /// Right-click menu on the location icon: Select opens the location dialog, All switches to
        /// every location, and Menu_Click tells the two apart by Tag.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter Font = new();
            ContextMenu Menu = new();
            MenuItem Item;

            Item = new();
            Item.Header = "Select a Location";
            Item.FontFamily = (System.Windows.Media.FontFamily)Font.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "Select";
            Item.Click += Menu_Click;
            Menu.Items.Add(Item);

            Item = new();
            Item.Header = "Select All Locations";
            Item.FontFamily = (System.Windows.Media.FontFamily)Font.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += Menu_Click;
            Menu.Items.Add(Item);

            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any Tag other than Select, here only the All item, sets Location 0 named All, which
            // removes the LOCATION clause from the column, the filter and the count.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
                return;
            }
            ReturnValue R = new();
            R.ID = 0;
            R.Name = "All";
            SetLocation(R);
        }
        public void StartGrid()
        {
            // Columns are added in display order; FieldName is the name read back through
            // GetCurrentFieldValue, and Function, where set, is the SQL expression that yields it.
            var C = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Item";
            C.Footer = "";
            C.FieldName = "GNAME";
            C.Function = "ONEX.GETGOODSNAME(GOODS) AS GNAME";
            C.FillGrid = true;
            ItemStockGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            // Settings.UnitSort picks the sort column: N sorts by name, C by serial number, and
            // any other value marks neither.
            if (Settings.UnitSort == "N")
            { C.IsSortColumn = true; }
            ItemStockGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Serial Number";
            C.Footer = "";
            C.FieldName = "CODE";
            if (Settings.UnitSort == "C")
            { C.IsSortColumn = true; }
            ItemStockGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.CheckBox, ItemStockGrid);
            C.DataType = DGridDataType.String;
            C.Header = "S";
            C.Footer = "";
            C.ToolTip = "In Stock";
            C.FieldName = "INSTOCK";
            C.Function = GetStock();
            C.FunctionDelegate = GetStock;
            C.GetBool = (string boolean) =>
            {
                return boolean == "Y" ? true : false;
            };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            ItemStockGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Expiry";
            C.ToolTip = "Date of Expiry";
            C.Footer = "";
            C.FieldName = "EXPDATE";
            // Expiry shows month and year only under the MonthYear or YearMonth settings,
            // otherwise the country's full date format; the manufacture column below repeats the
            // same choice.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    C.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    C.FormatString = "yyyy-MM";
                    break;
                default:
                    C.FormatString = Settings.Country.DateFormat;
                    break;
            }
            ItemStockGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "M. Date";
            C.ToolTip = "Date of Manufacture";
            C.Footer = "";
            C.FieldName = "MANDATE";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    C.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    C.FormatString = "yyyy-MM";
                    break;
                default:
                    C.FormatString = Settings.Country.DateFormat;
                    break;
            }
            ItemStockGrid.Columns.Add(C);
            //
            C = new DGridColumn(DGridColumnType.TextBox, ItemStockGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // The hidden ID is the row key that Properties_Click and Trans_Click read from the
            // current row.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            ItemStockGrid.Columns.Add(C);
            //
            ItemStockGrid.BrowseData = new SQLBrowse(ItemStockGrid, ConnectionString.Database, "ONEX.ITEM");
            ItemStockGrid.Start();
        }
        public string GetStock()
        {
            // Builds the select expression for INSTOCK. With Location 4 it gives IIF(STOCK = 1 AND
            // LOCATION = 4, 'Y', 'N') AS INSTOCK; with Location 0 the LOCATION part is left out,
            // so any row with STOCK = 1 is Y.
            return "IIF(STOCK = 1" + (Location > 0 ? " AND LOCATION = " + Location.ToString() : "") + ", 'Y', 'N') AS INSTOCK";
        }
        private void InStock_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            { SetFilters(); }
        }
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            SetFilters();
        }
        /// <summary>
        /// Rebuilds both where clauses, each under its own key so RemoveWhere can drop it, then
        /// refreshes the column expressions, the count and the rows, in that order.
        /// </summary>
        private void SetFilters()
        {
            string Filter = "";
            // Item 0 means no item is chosen, so the GOODS clause is removed.
            if (Goods.ID > 0)
            {
                Filter = "GOODS = " + Goods.ID.ToString();
                ItemStockGrid.AddWhere("GOODS", Filter);
            }
            else
            {
                ItemStockGrid.RemoveWhere("GOODS");
            }
            // The check box is three-state: ticked filters STOCK = 1, unticked STOCK = 0, and the
            // indeterminate state (null) removes the clause to show both. With Location 4 and the
            // box unticked the clause is STOCK = 0 AND LOCATION = 4.
            if (InStock.IsChecked != null)
            {
                Filter = ((bool)InStock.IsChecked) ? "STOCK = 1" : "STOCK = 0";
                Filter += Location > 0 ? " AND LOCATION = " + Location.ToString() : "";
                ItemStockGrid.AddWhere("INSTOCK", Filter);
            }
            else
            {
                ItemStockGrid.RemoveWhere("INSTOCK");
            }
            // ResetColumnFields runs before Reset so the rows that Reset reloads use the INSTOCK
            // expression for the current Location.
            ItemStockGrid.ResetColumnFields();
            GetBalance();
            ItemStockGrid.Reset();
            PushFocus();
        }
        public void GetBalance()
        {
            // Counts rows with STOCK = 1 under the same item and location rules as SetFilters but
            // ignoring the check box, so the number stays the stock on hand whatever the grid
            // shows. With location All and 12 such rows the label reads Current Stock [ All ] :
            // 12.
            string Text = "Current Stock [ " + LocationName.Text + " ] : ";
            SqlConnection Connection = null;
            try
            {
                int Balance = 0;
                Connection = ConnectionString.GetConnection();
                Balance = (int)new SqlCommand("SELECT COUNT(*) FROM ONEX.ITEM WHERE STOCK = 1" + (Goods.ID > 0 ? " AND GOODS = " + Goods.ID.ToString() : "") + (Location > 0 ? " AND LOCATION = " + Location.ToString() : ""), Connection).ExecuteScalar();
                Text += Balance.ToString();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Stock.Text = Text;
            }
        }
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            // Needs a current row in which both ID and CODE are present, otherwise a DataReadError
            // is raised and shown.
            if (this.IsValid() == true && ItemStockGrid.HasRows() == true)
            {
                try
                {
                    int Entity = 0;
                    string Code = "";
                    FieldValue F = ItemStockGrid.GetCurrentFieldValue("ID");
                    if (F.Present == true)
                    { Entity = (int)F.Value; }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = ItemStockGrid.GetCurrentFieldValue("CODE");
                    if (F.Present == true)
                    { Code = (string)F.Value; }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // The serial number code, the row ID and the selected item ID go to the
                    // property dialog; Goods.ID is 0 when no item is chosen.
                    var Params = new PropertyParams(Code, "U", Entity, Goods.ID, 0);
                    var Win = new Dorleno.PropertySystem.GetProperty();
                    Win.IOParams = Params;
                    Win.Owner = this;
                    Win.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == true && ItemStockGrid.HasRows() == true)
            {
                // Without a readable ID nothing opens; the transactions window receives the row ID
                // as SNOId.
                FieldValue F = ItemStockGrid.GetCurrentFieldValue("ID");
                if (F.Present == true)
                {
                    try
                    {
                        var Win = new OtherReports.SNOTransactions();
                        Win.SNOId = (int)F.Value;
                        Win.Owner = this;
                        Win.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, "Serial Number");
                    }
                }
            }
            PushFocus();
        }
    }
}
