/*
 * Picks one serial-numbered unit of the item given in RetParams from ONEX.ITEM and writes its ID,
 * name and code back into RetParams. The grid browses the table through SQLBrowse, filtered to
 * active units of that item plus an optional stock filter from the three-state In Stock box. F11
 * toggles barcode mode, in which keystrokes are collected into ItemCode until the timer fires; the
 * code is then looked up and the grid moves to the matching unit. Return selects and Escape
 * cancels, except while a scan is being collected.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class SNOSelection : Window
    {
        /// <summary>
        /// Supplied by the caller with GoodsName, Goods and optionally a preselected ID. Select
        /// fills ID, Name and Code and clears Cancelled; Cancel leaves it untouched.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        /// <summary>
        /// One-shot timer started by the first scanned key; when it fires, everything collected
        /// since then is taken as one code. BarcodeStarted is true from that first key until the
        /// tick.
        /// </summary>
        public DispatcherTimer BarcodeTimer;
        public bool BarcodeStarted = false;
        bool isBarcodeEnabled = false; //Status of barcode scanner flag
        bool Started = false;
        /// <summary>
        /// Characters of the scan in progress, emptied on each tick.
        /// </summary>
        public string ItemCode = "";

        /// <summary>
        /// Setting the flag also reconfigures the reader and the grid's type-to-search through
        /// BarcodeReading, so it is changed through this property rather than the field.
        /// </summary>
        public bool IsBarcodeEnabled
        {
            get { return this.isBarcodeEnabled; }
            set { this.isBarcodeEnabled = value; this.BarcodeReading(); }
        }

        public SNOSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = RetParams.GoodsName;

            try
            {
                // Null is the indeterminate state, meaning no stock filter, so no INSTOCK condition
                // is added at load.
                InStock.IsChecked = null;
                StartGrid();

                // Fixed filter under the key GD, limiting rows to active units of this item. The
                // stock filter is kept under its own key so it can be removed without touching
                // this one.
                string V = "ACTIVE = 'Y' AND GOODS  = "+ RetParams.Goods;
                SNOSGrid.AddWhere("GD", V);
                SNOSGrid.Reset();

                // A positive ID from the caller moves the grid to that unit, so the previous
                // choice is shown.
                if (RetParams.ID > 0)
                {
                    SNOSGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception T)
            {
                this.Invalidate(); ExceptionMessage.ShowError(T, this.Title);
            }

            // The timer must exist before any key reaches HandleKey. Started is set only
            // afterwards, so In Stock clicks during loading are ignored.
            BarcodeSetup();
            Started = true;
            PushFocus();
        }

        /// <summary>
        /// Scan mode turns off the grid's type-to-search so typed characters go only to the barcode
        /// buffer. Otherwise Settings.DynFilter chooses prefix search when false and contained
        /// search when true.
        /// </summary>
        public void BarcodeReading()
        {
            BarcodeReader.ScanEnabled = isBarcodeEnabled;
            BarcodeReader.AllScanEnabled = true;
            if (isBarcodeEnabled == true)
            {
                SNOSGrid.AllowDynamicSearch = false;
                SNOSGrid.AllowDynamicSearchContained = false;
            }
            else
            {
                if (Settings.DynFilter == false)
                {
                    SNOSGrid.AllowDynamicSearch = true;
                }
                else
                {
                    SNOSGrid.AllowDynamicSearchContained = true;
                }
            }
        }
        public void BarcodeSetup()
        {
            BarcodeTimer = new DispatcherTimer();
            // Interval is Settings.BarReadDelay in milliseconds, counted from the first key of a
            // scan, so all characters of one code must arrive within that time.
            BarcodeTimer.Interval = new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay);
            BarcodeTimer.Tick += new EventHandler(Timer_Tick);
            IsBarcodeEnabled = false;
        }
        /// <summary>
        /// Ends a scan: stops the timer so it fires once, clears the buffer and looks up the
        /// trimmed code. A blank code is ignored.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            BarcodeTimer.Stop();
            this.BarcodeStarted = false;
            string C = ItemCode.Trim();
            ItemCode = "";

            if (C != "")
            {
                BarcodeRead(C);
            }
        }

        /// <summary>
        /// Defines the columns over ONEX.ITEM. INSTOCK and LOC are computed in the query through
        /// their Function expressions. PICTURE and the primary key ID are hidden but read by
        /// Show_Image, Select and RepositionNew. Settings.UnitSort N sorts by name and C by serial
        /// number.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Name = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            Name.DataType = DGridDataType.String;
            Name.Header = "Name";
            Name.Footer = "";
            Name.FieldName = "NAME";
            if (Settings.UnitSort == "N")
            {
                Name.IsSortColumn = true;
            }
            Name.FillGrid = true;
            SNOSGrid.Columns.Add(Name);

            DGridColumn Code = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            Code.DataType = DGridDataType.String;
            Code.Header = "Serial Number";
            Code.Footer = "";
            Code.FieldName = "CODE";
            if (Settings.UnitSort == "C")
            {
                Code.IsSortColumn = true;
            }
            SNOSGrid.Columns.Add(Code);

            DGridColumn Stock = new DGridColumn(DGridColumnType.CheckBox, SNOSGrid);
            Stock.DataType = DGridDataType.String;
            Stock.Header = "S";
            Stock.Footer = "";
            Stock.ToolTip = "In Stock";
            Stock.FieldName = "INSTOCK";
            // Y only when the unit is at the current location with STOCK 1; GetBool maps Y to a
            // ticked box and anything else to an empty one.
            Stock.Function = "IIF(LOCATION = " + Settings.Location.ToString() + " AND STOCK = 1,'Y','N') AS INSTOCK";
            Stock.GetBool = (S) =>
            {
                return ((S == "Y") ? true : false);
            };
            Stock.HorizontalContentAlignment = HorizontalAlignment.Center;
            SNOSGrid.Columns.Add(Stock);

            DGridColumn SLoc = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            SLoc.DataType = DGridDataType.String;
            SLoc.Header = "Location";
            SLoc.ToolTip = "Available at";
            SLoc.Footer = "";
            SLoc.FieldName = "LOC";
            // The location name is shown only for units with STOCK 1.
            SLoc.Function = "IIF(STOCK = 1, ONEX.GETLOCATION(LOCATION), '') AS LOC";
            SNOSGrid.Columns.Add(SLoc);

            DGridColumn Picture = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            Picture.DataType = DGridDataType.String;
            Picture.Header = "I";
            Picture.Footer = "";
            Picture.FieldName = "PICTURE";
            Picture.Hidden = true;
            SNOSGrid.Columns.Add(Picture);

            DGridColumn ID = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            ID.DataType = DGridDataType.Integer;
            ID.Header = "ID";
            ID.Footer = "";
            ID.FieldName = "ID";
            ID.IsPrimaryKey = true;
            ID.Hidden = true;
            ID.HorizontalContentAlignment = HorizontalAlignment.Right;
            SNOSGrid.Columns.Add(ID);

            SNOSGrid.ProcessKey = ProcessKey;
            SNOSGrid.BrowseData = new SQLBrowse(SNOSGrid, ConnectionString.Database, "ONEX.ITEM");
            SNOSGrid.Start();
        }

        private void InStock_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                IsInStock();
            }
        }

        /// <summary>
        /// Maps the three-state box to the INSTOCK filter. Unchecked shows units with STOCK 0,
        /// checked shows units at the current location with STOCK 1, and indeterminate removes the
        /// filter. Reset reruns the query either way.
        /// </summary>
        private void IsInStock()
        {
            if(InStock.IsChecked != null)
            {
                string IS = "";
                if (InStock.IsChecked == false)
                {
                    IS = "STOCK = 0";
                }
                else
                {
                    IS = "LOCATION = " + Settings.Location.ToString()+ " AND STOCK = 1";
                }
                SNOSGrid.AddWhere("INSTOCK", IS);
            }
            else
            {
                SNOSGrid.RemoveWhere("INSTOCK", true);
            }
            SNOSGrid.Reset();
        }


        /// <summary>
        /// Return and Escape are always reported as handled, but while a scan is collecting they
        /// neither select nor close, so a scanner's closing Enter does not act on the grid. Keys
        /// left unhandled go to HandleKey only in scan mode.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch(Key)
            {
                case Key.Return:
                    {
                        if (IsBarCode() == false)
                        {
                            Select();
                        }
                        Processed = true;
                        break;
                    }
                case Key.Escape:
                    {
                        if (IsBarCode() == false)
                        {
                            Cancel();
                        }
                        Processed = true;
                        break;
                    }
                case Key.F11:
                    {
                        ToggleBarcodeScan(); // Switch to barcode scan mode
                        Processed = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            if (IsBarcodeEnabled && !Processed) // Barcode scan mode - Switch is ON
            {
                Processed = HandleKey(Key);
            }

            return Processed;
        }

        /// <summary>
        /// True only while scan mode is on and characters of a code are being collected.
        /// </summary>
        public bool IsBarCode()
        {
            if (IsBarcodeEnabled == true && BarcodeStarted == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends the key's character to ItemCode, starting the timer on the first key, and
        /// mirrors the buffer in the reader box. It always returns false.
        /// </summary>
        public bool HandleKey(Key key)
        {
            bool Processed = false;
            string C = DGrid.GetKeyChar(key);
            if (BarcodeStarted == false) // Barcode scanning starts with the first key
            {
                BarcodeTimer.Start();
                BarcodeStarted = true;
            }
            ItemCode += C;
            BarcodeReader.Text = ItemCode;
            return Processed;
        }
        public void ToggleBarcodeScan()
        {
            IsBarcodeEnabled = !IsBarcodeEnabled;
        }

        /// <summary>
        /// Utility.GetIdFromCode gives the unit ID for the scanned code; a result of zero or less
        /// leaves the grid where it is.
        /// </summary>
        private void BarcodeRead(string Code)
        {
            int N = Utility.GetIdFromCode("ITEM", Code);
            if(N > 0)
            {
                SNOSGrid.RepositionNew(N.ToString());
                PushFocus();
            }
        }

      /// <summary>
      /// Reads ID, NAME and CODE of the current row into RetParams. Any missing field throws and is
      /// shown, and the dialog stays open. Cancelled is cleared only after all three are read.
      /// Nothing happens when IsValid fails or the grid is empty.
      /// </summary>
      void Select()
      {
          if (this.IsValid() == true)
          {
              if (SNOSGrid.HasRows() == true)
              {
                  try
                  {
                      FieldValue val = SNOSGrid.GetCurrentFieldValue("ID");
                      if (val.Present == true)
                      {
                          RetParams.ID = (int)val.Value;
                      }
                      else
                      {
                          throw new DorlenoException(ErrorStrings.DataReadError);
                      }
                      
                      val = SNOSGrid.GetCurrentFieldValue("NAME");
                      if (val.Present == true)
                      {
                          RetParams.Name = (string)val.Value;
                      }
                      else
                      {
                          throw new DorlenoException(ErrorStrings.DataReadError);
                      }

                      val = SNOSGrid.GetCurrentFieldValue("CODE");
                      if (val.Present == true)
                      {
                          RetParams.Code = (string)val.Value;
                      }
                      else
                      {
                          throw new DorlenoException(ErrorStrings.DataReadError);
                      }

                      RetParams.Cancelled = false;
                      this.Close();
                  }
                  catch (Exception T)
                  {
                      this.Invalidate(); ExceptionMessage.ShowError(T, this.Title);
                  }
              }
          }
      }
      /// <summary>
      /// Closes without touching RetParams.Cancelled, so the caller sees the value it set.
      /// </summary>
      void Cancel()
      {
          this.Close();
      }
      public void PushFocus()
      {
          SNOSGrid.Focus();
      }
      private void Cancel_Click(object sender, RoutedEventArgs e)
      {
          Cancel();
      }

      private void Select_Click(object sender, RoutedEventArgs e)
      {
          Select();
          PushFocus();
      }

        /// <summary>
        /// Opens a WebImage window for the current unit, using its NAME as the caption and PICTURE
        /// as the image address. A missing field is reported as a read error.
        /// </summary>
        private void Show_Image(object sender, RoutedEventArgs e)
        {
            if (SNOSGrid.HasRows() == true)
            {
                try
                {
                    string EN = "", VL = "";
                    FieldValue val = SNOSGrid.GetCurrentFieldValue("NAME");
                    if (val.Present == true)
                    {
                        EN = (string)val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    val = SNOSGrid.GetCurrentFieldValue("PICTURE");
                    if (val.Present == true)
                    {
                        VL = (string)val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Printing.WebImage EI = new Printing.WebImage();
                    EI.EName = EN;
                    EI.Url = VL;
                    EI.ShowDialog();
                }
                catch (Exception T)
                {
                    ExceptionMessage.ShowError(T, this.Title);
                }
            }
            PushFocus();
        }
    }
}
