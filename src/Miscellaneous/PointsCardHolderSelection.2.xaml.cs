/*
 * Shows a grid of active points card holders, lets the user pick one, and writes the chosen row's
 * fields into RetParams. On load it builds the grid columns and starts the browse, moves to
 * RetParams.ID if it is positive, sets up the barcode timer, and then focuses the grid. The grid
 * passes keys to ProcessKey: Enter selects, Escape closes, and F11 toggles barcode mode. In
 * barcode mode, other keys collect in CardCode until the timer fires; the code is then looked up
 * and the grid jumps to the matching row. The New Card button opens the maintenance window and
 * repositions using the LastID it leaves behind.
 */
namespace Dorleno.Miscellaneous
{
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    public partial class PointsCardHolderSelection : Window
    {
        #region Functions

        // Constructor
        public PointsCardHolderSelection()
        {
            // Initialize Components
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // Fields
        public ReturnValue RetParams;
        /// <summary>
        /// Holds the characters of the scan in progress; Timer_Tick clears it before each lookup.
        /// </summary>
        public string CardCode = "";

        // Barcode Timer
        public DispatcherTimer BarcodeTimer;
        /// <summary>
        /// True from the first key of a scan until the timer tick; IsBarCode uses it to stop Enter
        /// and Escape from selecting or closing in the middle of a scan.
        /// </summary>
        public bool BarcodeStarted;

        private bool isBarcodeEnabled;
        /// <summary>
        /// Setting this property reconfigures the reader and the grid search through
        /// BarcodeReading; writing the backing field directly would skip that step.
        /// </summary>
        public bool IsBarcodeEnabled
        {
            get { return isBarcodeEnabled; }
            set
            {
                isBarcodeEnabled = value;
                BarcodeReading();
            }
        }

        // Load Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prepare bundle
                this.StartGrid();

                // A positive ID preselects that row; zero or a negative value leaves the grid at
                // its starting position.
                if (this.RetParams.ID > 0)
                {
                    this.CardGrid.RepositionNew(this.RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                // Set invalid
                this.Invalidate();
                // The window is marked invalid, so Select does nothing afterwards, but barcode
                // setup and focus still run below.
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Runs after StartGrid because setting IsBarcodeEnabled changes the dynamic search
            // flags of the columns already set up on CardGrid.
            this.BarcodeSetup();

            // Push Focus
            this.PushFocus();
        }

        // Setup Barcode Timer
        public void BarcodeSetup()
        {
            // this timer reads and then drops barcode string
            BarcodeTimer = new DispatcherTimer();
            // The delay is in milliseconds and is counted from the first key of a scan. With 200,
            // every key that arrives within 200 ms of the first one becomes part of the same code.
            BarcodeTimer.Interval = new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay);
            BarcodeTimer.Tick += new EventHandler(Timer_Tick);

            // The timer is created first, because HandleKey starts it as soon as scanning is
            // enabled.
            this.IsBarcodeEnabled = Settings.PointsCardBarcode;
        }

        // Save Barcode as is for the moment
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each scan produce exactly one tick; clearing BarcodeStarted
            // lets the next key start a new scan.
            BarcodeTimer.Stop();
            BarcodeStarted = false;
            string dump = CardCode.Trim();
            // The buffer is emptied before the lookup, and a code that is empty or only spaces
            // after Trim is ignored.
            CardCode = "";
            if (!string.IsNullOrEmpty(dump))
            {
                this.BarcodeRead(dump);
            }
        }

        // IsBarcodeEnabled Property
        public void BarcodeReading()
        {
            // ScanEnabled follows the flag, while AllScanEnabled is set to true in both states.
            this.BarcodeReader.ScanEnabled = this.isBarcodeEnabled;
            this.BarcodeReader.AllScanEnabled = true;

            // With barcode on, both dynamic search flags are turned off so scanned characters do
            // not filter the grid.
            if (this.isBarcodeEnabled)
            {
                // no dynamic search with barcode
                this.CardGrid.AllowDynamicSearch = false;
                this.CardGrid.AllowDynamicSearchContained = false;
            }
            else
            {
                // Only one flag is turned back on, chosen by Settings.DynFilter, and the other
                // keeps its value. For example, with DynFilter false, turning barcode off sets
                // AllowDynamicSearch and leaves AllowDynamicSearchContained false.
                if (!Settings.DynFilter)
                {
                    this.CardGrid.AllowDynamicSearch = true;
                }
                else
                {
                    this.CardGrid.AllowDynamicSearchContained = true;
                }
            }
        }

        // Toggle Barcode
        public void ToggleBarcodeScan()
        {
            // Called from F11 in ProcessKey.
            this.IsBarcodeEnabled = !this.IsBarcodeEnabled;
        }

        // Prepares bundle
        public void StartGrid()
        {
            // Initialize the columns
            DGridColumn column;

            // initialize the name column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";
            // sort by this column if the setting is so
            if (Settings.CardSort == "N")
            {
                column.IsSortColumn = true;
            }
            // The name column takes up the remaining width of the grid.
            column.FillGrid = true;
            this.CardGrid.Columns.Add(column);

            // Initialize the code column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "CODE";
            // sort by this column if the setting is so
            if (Settings.CardSort == "C")
            {
                column.IsSortColumn = true;
            }
            this.CardGrid.Columns.Add(column);

            // Initialize the active in use column
            column = new DGridColumn(DGridColumnType.CheckBox, this.CardGrid);
            column.Header = "U";
            column.ToolTip = "In Use";
            column.Footer = "";
            column.FieldName = "ACTIVE";
            // Only "Y" shows as checked; any other value, including null, shows as unchecked.
            column.GetBool = delegate (string param)
            {
                return param == "Y" ? true : false;
            };
            System.Windows.HorizontalAlignment horAlignment = HorizontalAlignment.Center;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            // Initialize the mobile column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Mobile";
            column.Footer = "";
            column.FieldName = "MOBILE";
            // The value comes from a SQL function expression aliased as MOBILE, not from a stored
            // column.
            column.Function = "ONEX.CARDMOBILE(0, PEOPLE) AS MOBILE";
            this.CardGrid.Columns.Add(column);            

            // Initialize the conversion rate column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "F";
            column.Footer = "";
            column.FieldName = "CHFACTOR";
            // CHFACTOR, POINTS, SHORTADDRESS, PEOPLE and ID are hidden but still loaded, because
            // Select reads all of them from the current row.
            column.Hidden = true;
            horAlignment = HorizontalAlignment.Right;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            // Initialize the points column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "P";
            column.Footer = "";
            column.FieldName = "POINTS";
            column.Hidden = true;
            horAlignment = HorizontalAlignment.Right;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            // Initialize the Short Address column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "AD";
            column.Footer = "";
            column.FieldName = "SHORTADDRESS";
            column.Hidden = true;
            horAlignment = HorizontalAlignment.Right;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            // Initialize the people column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "PL";
            column.Footer = "";
            column.FieldName = "PEOPLE";
            column.Hidden = true;
            horAlignment = HorizontalAlignment.Right;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            //Initialize the ID column
            column = new DGridColumn(DGridColumnType.TextBox, this.CardGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // RepositionNew locates rows by this key, passed as a string.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            horAlignment = HorizontalAlignment.Right;
            column.HorizontalContentAlignment = horAlignment;
            this.CardGrid.Columns.Add(column);

            // Hooks ProcessKey into the grid's key handling.
            this.CardGrid.ProcessKey = this.ProcessKey;

            // Set up Browse
            string filter = "ACTIVE = 'Y'";
            // CFILTER limits the browse to rows where ACTIVE is 'Y', so inactive holders cannot be
            // picked here.
            Dictionary<string, string> cfilter = new Dictionary<string, string>()
            {
                { "CFILTER", filter }
            };
            this.CardGrid.BrowseData = new SQLBrowse(this.CardGrid, ConnectionString.Database, "ONEX.CARDHOLDER", null, cfilter);

            // Start the grid
            this.CardGrid.Start();
        }

        // Process Grid Special Key
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Returns true when the key is consumed here. Enter and Escape are consumed even when
            // a scan swallows them.
            bool ret = false;
            switch (Key)
            {
                case Key.Enter:
                    if (!this.IsBarCode())
                    {
                        this.Select();                     
                    }
                    ret = true;
                    break;

                case Key.Escape:
                    if (!this.IsBarCode())
                    {
                        this.Cancel();
                    }
                    ret = true;
                    break;

                case Key.F11:
                    this.ToggleBarcodeScan();
                    ret = true;
                    break;
            }

            // Any other key goes to the barcode buffer only in barcode mode. HandleKey returns
            // false, so the key still counts as not handled.
            if (this.IsBarcodeEnabled && !ret)
            {
                ret = this.HandleKey(Key);
            }

            return ret;
        }

        // IsBarCode
        public bool IsBarCode()
        {
            if (this.IsBarcodeEnabled && BarcodeStarted)
            {
                return true;
            }

            return false;
        }

        // Handle Key
        public bool HandleKey(Key key)
        {
            bool ret = false;

            // The first character starts the timer; later characters do not restart it, so the
            // read window is measured from the first key.
            string chr = DGrid.GetKeyChar(key);
            if (!this.BarcodeStarted)
            {
                this.BarcodeTimer.Start();
                this.BarcodeStarted = true;
            }
            this.CardCode += chr;
            // Shows the partial code in the reader control while it is being typed.
            this.BarcodeReader.Text = this.CardCode;

            return ret;
        }

        // Select
        private void Select()
        {
            // Needs a valid window and at least one row. Fields are copied in order, and a missing
            // one throws, so earlier fields may already be in RetParams when the error appears.
            if (this.IsValid() && this.CardGrid.HasRows())
            {
                try
                {
                    FieldValue field = this.CardGrid.GetCurrentFieldValue("ID");
                    if (field.Present)
                    {
                        // Unboxing casts need the exact stored type; a mismatch throws
                        // InvalidCastException, which the same catch handles.
                        this.RetParams.ID = (int)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    field = this.CardGrid.GetCurrentFieldValue("NAME");
                    if (field.Present)
                    {
                        this.RetParams.Name = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    field = this.CardGrid.GetCurrentFieldValue("CODE");
                    if (field.Present)
                    {
                        this.RetParams.Code = (string)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    field = this.CardGrid.GetCurrentFieldValue("SHORTADDRESS");
                    if (field.Present)
                    {
                        this.RetParams.ShortAddress = (int)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    field = this.CardGrid.GetCurrentFieldValue("PEOPLE");
                    if (field.Present)
                    {
                        this.RetParams.People = (int)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    field = this.CardGrid.GetCurrentFieldValue("CHFACTOR");
                    if (field.Present)
                    {
                        this.RetParams.CHFactor = (decimal)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    field = this.CardGrid.GetCurrentFieldValue("POINTS");
                    if (field.Present)
                    {
                        this.RetParams.Points = (decimal)field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Set only after all seven fields have been read, just before closing.
                    this.RetParams.Cancelled = false;

                    this.Close();
                }
                catch (Exception ex)
                {
                    // On failure the window stays open and is marked invalid, which blocks further
                    // selections.
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        // Cancel
        private void Cancel()
        {
            // Closes without touching RetParams, so Cancelled keeps whatever value it had before.
            this.Close();
        }

        // Push Focus
        public void PushFocus()
        {
            // push focus onto grid first
            this.CardGrid.Focus();
        }

        #endregion Functions

        #region Button Events

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Cancel();
        }

        // Select_Click Click.
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the grid when Select fails and the window stays open.
            this.Select();
            this.PushFocus();
        }

        // *** Creating or Editing PointsCardHolders
        private void New_Card_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the maintenance window modally. Its LastID is positive only if a holder
                // was added there.
                PointsCardHolders dlg = new PointsCardHolders();
                dlg.Owner = this;
                dlg.ShowDialog();

                // if there is last id saved, position on it
                if (dlg.LastID > 0)
                {
                    this.CardGrid.RepositionNew(dlg.LastID.ToString());
                }
                else
                {
                    // Nothing was added, so the grid is refreshed in place to pick up any edits or
                    // deletions.
                    this.CardGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            this.PushFocus();
        }

        #endregion Button Events

        #region Barcode Handling 

        // Handles Barcode
        private void BarcodeRead(string Code)
        {
            // A positive id means the code matched a card holder; otherwise the scan is silently
            // ignored.
            int id = Utility.GetIdFromCode("CARDHOLDER", Code);
            if (id > 0)
            {
                this.CardGrid.RepositionNew(id.ToString());
                this.PushFocus();
            }            
        }

        #endregion Barcode Handling
    }
}
