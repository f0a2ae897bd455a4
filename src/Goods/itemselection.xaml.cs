/*
 * Lets the user pick one serial-numbered unit of a goods and returns it to the caller through
 * RetParams, which the caller sets before showing the window. Window_Loaded builds the grid and
 * filters it to active units of that goods. It positions on RetParams.ID when one is given, sets
 * up barcode scanning, and applies the three-state in-stock filter. Grid keystrokes reach
 * ProcessKey: Enter selects, Escape cancels and F11 toggles scanning. While scanning is on, other
 * keys collect into ItemCode until BarcodeTimer fires and the code is looked up. Select copies the
 * ID, name and code into RetParams and clears Cancelled. The other buttons open dialogs for new
 * units and for the current row's properties, picture and transactions.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Documents;
using Dorleno.OtherReports;
using Dorleno.Printing;
using System;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Dorleno.Goods
{
    public partial class ItemSelection : Window
    {
        /// <summary>
        /// Started on the first key of a scan and stopped on its first tick, so each scan ends
        /// after exactly one tick.
        /// </summary>
        public DispatcherTimer BarcodeTimer;
        /// <summary>
        /// True between the first key of a scan and the timer tick; while true, Enter and Escape
        /// are swallowed instead of selecting or cancelling.
        /// </summary>
        public bool BarcodeStarted = false;
        private bool isBarcodeEnabled = false;
        public ReturnValue RetParams { get; set; }
        /// <summary>
        /// Holds the characters collected during the current scan; it is emptied on every tick.
        /// </summary>
        public string ItemCode = "";
        private bool Started = false;
        /// <summary>
        /// Setting it reapplies the reader and grid search settings through BarcodeReading.
        /// </summary>
        public bool IsBarcodeEnabled
        {
            get
            {
                return this.isBarcodeEnabled;
            }
            set
            {
                this.isBarcodeEnabled = value;
                this.BarcodeReading();
            }
        }
        /// <summary>
        /// While scanning, both dynamic grid searches are turned off so typed characters go only to
        /// the barcode buffer. When scanning is off, Settings.DynFilter chooses which of the two
        /// searches is switched on, and the other is left as it was.
        /// </summary>
        public void BarcodeReading()
        {
            this.BarcodeReader.ScanEnabled = this.isBarcodeEnabled;
            this.BarcodeReader.AllScanEnabled = true;
            
            if (this.isBarcodeEnabled)
            {
                this.ItemGrid.AllowDynamicSearch = false;
                this.ItemGrid.AllowDynamicSearchContained = false;
            }
            else
            {
                if (!Settings.DynFilter)
                {
                    this.ItemGrid.AllowDynamicSearch = true;
                }
                else
                {
                    this.ItemGrid.AllowDynamicSearchContained = true;
                }
            }
        }
        public ItemSelection()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Goods.Text = this.RetParams.GoodsName;
            // The box starts checked only when RetParams.InOut is "O" and unchecked otherwise,
            // never indeterminate, so the first IsInStock call always adds a stock filter.
            this.InStock.IsChecked = (this.RetParams.InOut == "O") ? true : false;

            try
            {
                this.StartGrid();

                // Only active units of the given goods are listed; the in-stock condition is added
                // later under its own key.
                string whereValue = "ACTIVE = 'Y' AND GOODS  = " + this.RetParams.Goods.ToString();
                this.ItemGrid.AddWhere("GD", whereValue);

                this.ItemGrid.Reset();

                // Positions on the unit already held in RetParams; with zero or less the grid
                // stays where Reset left it.
                if (this.RetParams.ID > 0)
                {
                    this.ItemGrid.RepositionNew(this.RetParams.ID.ToString());
                }
            }
            catch (Exception error)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(error, this.Title);
            }

            // Runs after the try, so scanning is set up even when grid loading failed. Started is
            // raised before IsInStock so that later checkbox clicks refilter.
            this.BarcodeSetup();
            this.Started = true;
            this.IsInStock();
            this.PushFocus();
        }
        public void BarcodeSetup()
        {
            this.BarcodeTimer = new();
            // Settings.BarReadDelay is taken as milliseconds; for example, 150 gives a 150 ms
            // window after the first key for the rest of the code to arrive.
            this.BarcodeTimer.Interval = new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay); ;
            this.BarcodeTimer.Tick += new EventHandler(this.Timer_Tick);
            // Scanning starts off, and setting it through the property also enables the grid's
            // dynamic search.
            this.IsBarcodeEnabled = false;
        }
        /// <summary>
        /// Fires once per scan: stopping the timer first keeps it from firing again, and clearing
        /// ItemCode before the lookup means the next scan starts empty. A blank or whitespace-only
        /// code is dropped without a lookup.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.BarcodeTimer.Stop();
            this.BarcodeStarted = false;

            string Barcode = this.ItemCode.Trim();
            this.ItemCode = "";

            if (!string.IsNullOrEmpty(Barcode))
            {
                this.BarcodeRead(Barcode);
            }
        }
        /// <summary>
        /// The column order fixes what the grid shows. NAME or CODE becomes the sort column when
        /// Settings.UnitSort is "N" or "C"; with any other value neither is marked.
        /// </summary>
        public void StartGrid()
        {
            // NAME
            DGridColumn Column = new(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            if (Settings.UnitSort == "N") {
                Column.IsSortColumn = true;
            }
            Column.FillGrid = true;
            this.ItemGrid.Columns.Add(Column);
            // CODE
            Column = new(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Serial Number";
            Column.Footer = "";
            Column.FieldName = "CODE";
            if (Settings.UnitSort == "C") {
                Column.IsSortColumn = true;
            }
            this.ItemGrid.Columns.Add(Column);
            // IN STOCK
            Column = new(DGridColumnType.CheckBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "S";
            Column.Footer = "";
            Column.ToolTip = "In Stock";
            Column.FieldName = "INSTOCK";
            // The server computes INSTOCK for each row as 'Y' only when the unit is held at
            // RetParams.Location with STOCK 1, so a unit in stock elsewhere shows unchecked.
            Column.Function =
                "IIF(LOCATION = " + this.RetParams.Location.ToString() + " AND STOCK = 1,'Y','N') AS INSTOCK";
            // Turns the computed 'Y' or 'N' text into the checkbox state; any other value reads as
            // unchecked.
            Column.GetBool = (string s) =>
            {
                return s == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.ItemGrid.Columns.Add(Column);
            // EXPIRY DATE.
            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Expiry";
            Column.ToolTip = "Date of Expiry";
            Column.Footer = "";
            Column.FieldName = "EXPDATE";
            // MonthYear and YearMonth show only the month and four-digit year joined by a hyphen;
            // every other setting falls back to the country's date format.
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
            // MANUFACTURING DATE.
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
            // LOCATION.
            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Location";
            Column.ToolTip = "Available at";
            Column.Footer = "";
            Column.FieldName = "LOC";
            // Shows the location name only for units in stock, at any location; units out of stock
            // get an empty cell.
            Column.Function =
                "IIF(STOCK = 1, ONEX.GETLOCATION(LOCATION), '') AS LOC";
            this.ItemGrid.Columns.Add(Column);
            // PICTURE.
            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "I";
            Column.Footer = "";
            // Kept hidden so Show_Image can read the picture address from the current row.
            Column.FieldName = "PICTURE";
            Column.Hidden = true;
            this.ItemGrid.Columns.Add(Column);
            // ID
            Column = new DGridColumn(DGridColumnType.TextBox, this.ItemGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Select, Properties and Transactions read this hidden key, and RepositionNew locates
            // rows by it.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.ItemGrid.Columns.Add(Column);
            // END
            this.ItemGrid.ProcessKey = this.ProcessKey;
            this.ItemGrid.BrowseData = new SQLBrowse(this.ItemGrid, ConnectionString.Database, "ONEX.ITEM", null, null);
            this.ItemGrid.Start();
        }
        private void InStock_Clicked(object sender, RoutedEventArgs e)
        {
            // Ignores clicks that arrive before loading has built the grid.
            if (this.Started)
            {
                this.IsInStock();
            }
        }
        /// <summary>
        /// Maps the three checkbox states to the "INSTOCK" filter. Unchecked lists units with STOCK
        /// 0, checked lists units held at RetParams.Location with STOCK 1, and indeterminate
        /// removes the filter. The grid is reloaded in every case.
        /// </summary>
        private void IsInStock()
        {
            if (this.InStock.IsChecked != null)
            {

                string whereValue = "";
                if (this.InStock.IsChecked == false)
                {
                    whereValue = "STOCK = 0";
                }
                else
                {
                    whereValue = "LOCATION = " + this.RetParams.Location.ToString() + " AND STOCK = 1";
                }
                this.ItemGrid.AddWhere("INSTOCK", whereValue);
            }
            else
            {
                this.ItemGrid.RemoveWhere("INSTOCK", true);
            }
            this.ItemGrid.Reset();
        }
        /// <summary>
        /// Enter and Escape count as handled even when swallowed mid-scan, so they never reach
        /// HandleKey or the buffer. Any other key goes to HandleKey only while scanning is on.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            Boolean Handled = false;
            switch (Key)
            {
                case Key.Enter:
                    if (!this.IsBarCode())
                    {
                        this.Select();
                    }
                    Handled = true;
                    break;
                case Key.Escape:
                    if (!this.IsBarCode())
                    {
                        this.Cancel();
                    }
                    Handled = true;
                    break;
                case Key.F11:
                    this.ToggleBarcodeScan(); Handled = true;
                    break;
            }
            if (this.IsBarcodeEnabled && !Handled)
            {
                Handled = this.HandleKey(Key);
            }
            return Handled;
        }
        /// <summary>
        /// Returns true only while scanning is on and a scan is in progress.
        /// </summary>
        public bool IsBarCode()
        {
            if (this.IsBarcodeEnabled && this.BarcodeStarted)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The first key of a scan starts the timer. Each key's character is appended to ItemCode
        /// and echoed in the reader box, and the method returns false for every key.
        /// </summary>
        public bool HandleKey(Key key)
        {
            var Handled = false;
            string value = DGrid.GetKeyChar(key);

            if (!this.BarcodeStarted)
            {
                this.BarcodeTimer.Start();
                this.BarcodeStarted = true;
            }
            this.ItemCode += value; this.BarcodeReader.Text = this.ItemCode;

            return Handled;
        }
        public void ToggleBarcodeScan()
        {
            this.IsBarcodeEnabled = !this.IsBarcodeEnabled;
        }
        private void BarcodeRead(string Code)
        {
            // Looks up the unit ID for the scanned code. Zero or less means no match, and then
            // nothing happens and no message is shown.
            int id = Utility.GetIdFromCode("ITEM", Code);
            if (id > 0)
            {
                this.ItemGrid.RepositionNew(id.ToString());
                this.PushFocus();
            }
        }
        /// <summary>
        /// Copies the current row's ID, NAME and CODE into RetParams in that order. If any of them
        /// is missing, the error is shown and the window stays open, possibly with the ID or name
        /// already written. Cancelled is cleared only after all three are read, just before
        /// closing.
        /// </summary>
        private void Select()
        {
            if (this.IsValid() && this.ItemGrid.HasRows())
            {
                try
                {
                    FieldValue data = this.ItemGrid.GetCurrentFieldValue("ID");
                    if (data.Present)
                    {
                        this.RetParams.ID = (int)data.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    data = this.ItemGrid.GetCurrentFieldValue("NAME");
                    if (data.Present)
                    {
                        this.RetParams.Name = (string)data.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    data = this.ItemGrid.GetCurrentFieldValue("CODE");
                    if (data.Present)
                    {
                        this.RetParams.Code = (string)data.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    this.RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception error)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(error, this.Title);
                }
            }
        }
        /// <summary>
        /// Closes without touching RetParams, so Cancelled keeps whatever value the caller's object
        /// holds.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }
        public void PushFocus()
        {
            this.ItemGrid.Focus();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            this.Select();
            this.PushFocus();
        }
        private void New_Item_Click(object sender, RoutedEventArgs e)
        {
            // START ADD ITEM LIST FORM.
            try
            {
                // Passes the goods ID, name and type to ItemList, which reports the last unit it
                // created in LastID.
                IOParams eParams = new();
                eParams.Goods = this.RetParams.Goods;
                eParams.Name = this.RetParams.GoodsName;
                eParams.Type = this.RetParams.Type;
                ItemList form = new();
                form.Params = eParams;
                form.Owner = this;
                form.ShowDialog();

                // A positive LastID moves the grid to the new unit; otherwise the grid is only
                // refreshed in place.
                if (form.LastID > 0)
                {
                    this.ItemGrid.RepositionNew(form.LastID.ToString());
                }
                else
                {
                    this.ItemGrid.RepositionRefresh();
                }
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, this.Title);
            }
            this.PushFocus();
        }
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.ItemGrid.HasRows())
            {
                try
                {
                    int id = 0;
                    string name = "";
                    FieldValue data = this.ItemGrid.GetCurrentFieldValue("ID");
                    if (data.Present)
                    {
                        id = (int)data.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    data = this.ItemGrid.GetCurrentFieldValue("CODE");
                    if (data.Present)
                    {
                        name = (string)data.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // START.
                    PropertyParams Params = new(name, "U", id, this.RetParams.Goods, 0);
                    // The CODE value read above serves as the name given to the property object,
                    // together with the unit ID and the goods ID.
                    Params.Name = name;
                    Params.ReadProperties();
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, "Error");
                }
            }
            this.PushFocus();
        }
        /// <summary>
        /// Reads NAME and PICTURE from the current row; a missing field aborts with a read error
        /// before WebImage opens.
        /// </summary>
        private void Show_Image(object sender, RoutedEventArgs e)
        {
            if (this.ItemGrid.HasRows())
            {
                try
                {
                    string name = "";
                    string url = "";
                    FieldValue data = this.ItemGrid.GetCurrentFieldValue("NAME");
                    if (data.Present)
                    {
                        name = (string)data.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    data = this.ItemGrid.GetCurrentFieldValue("PICTURE");
                    if (data.Present)
                    {
                        url = (string)data.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    WebImage wi = new();
                    wi.EName = name;
                    wi.Url = url;
                    wi.ShowDialog();
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, this.Title);
                }
            }
            this.PushFocus();
        }
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.ItemGrid.HasRows())
            {
                // When the current row has no ID, the click does nothing beyond refocusing the
                // grid.
                FieldValue data = this.ItemGrid.GetCurrentFieldValue("ID");
                if (data.Present)
                {
                    try
                    {
                        SNOTransactions params1 = new();
                        // SNOId receives the ID of the unit whose transaction history is shown.
                        params1.SNOId = (int)data.Value;
                        params1.Owner = this;
                        params1.ShowDialog();
                    }
                    catch (Exception error)
                    {
                        ExceptionMessage.ShowError(error, "Serial Number");
                    }
                }
            }
            this.PushFocus();
        }
    }
}
