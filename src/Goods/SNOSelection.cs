/*
 * Shows the active serial-numbered units of one goods item, identified by RetParams.Goods, in a
 * DGrid backed by SQLBrowse over ONEX.ITEM, and writes the chosen unit's ID, name and code back
 * into RetParams. Window_Loaded builds the columns, applies the goods filter, moves to any
 * preselected ID and then prepares the barcode timer. Every grid key goes through ProcessKey. F11
 * switches barcode mode, in which keystrokes collect in ItemCode until the DispatcherTimer fires
 * and the code is looked up. The three-state InStock box adds or removes an "INSTOCK" where
 * clause, and Started keeps it idle until loading has finished.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

using Dorleno.Documents;
using Dorleno.Printing;


#endregion

namespace Dorleno.Goods
{
    public partial class SNOSelection : Window
    {
        #region Public Fields

        /// <summary>
        /// The caller fills Goods, GoodsName and optionally ID before showing the window; Select
        /// writes ID, Name and Code back and sets Cancelled to false.
        /// </summary>
        public ReturnValue RetParams { get; set; }

		/// <summary>
		/// Ends a scan burst; BarcodeStarted stays true from the first key of a scan until the
		/// tick.
		/// </summary>
		public DispatcherTimer BarcodeTimer;
		public bool BarcodeStarted = false;
        private bool isBarcodeEnabled;
        /// <summary>
        /// Set at the end of Window_Loaded so InStock_Clicked ignores clicks raised while the
        /// window is still being set up.
        /// </summary>
        private bool Started;

        #endregion
		
        #region Constructor

        public SNOSelection()
        {
            this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			Goods.Text = RetParams.GoodsName;
			try
			{
				// Null is the indeterminate state, meaning no stock filter; IsInStock removes the
				// clause in that case.
				InStock.IsChecked = null;
				StartGrid();
				// The "GD" clause limits the grid to this goods item, and Reset reloads the rows
				// with it.
				string Where = "ACTIVE = 'Y' AND GOODS  = " + RetParams.Goods.ToString();
				SNOSGrid.AddWhere("GD", Where);
				SNOSGrid.Reset();
				// When the caller passes an existing ID, the grid moves to that row so the current
				// choice is shown.
				if (RetParams.ID > 0)
				{
					SNOSGrid.RepositionNew(RetParams.ID.ToString());
				}
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, Title);
			}
			// Runs even when grid setup threw, so the timer exists before any key can reach
			// HandleKey.
			BarcodeSetup();
			Started = true;
			PushFocus();
        }

		/// <summary>
		/// The setter also calls BarcodeReading, so a toggle changes the reader and the search mode
		/// at once.
		/// </summary>
		public bool IsBarcodeEnabled
		{
			get {return isBarcodeEnabled;}
			set
			{
				isBarcodeEnabled = value;
				BarcodeReading();
			}
		}

		/// <summary>
		/// Characters of the scan in progress; Timer_Tick empties it.
		/// </summary>
		public string ItemCode = "";

		/// <summary>
		/// In barcode mode the grid's dynamic search is turned off, so typed characters feed the
		/// scan buffer instead of searching; otherwise Settings.DynFilter chooses which of the two
		/// dynamic search modes is switched back on.
		/// </summary>
		public void BarcodeReading()
		{
			BarcodeReader.ScanEnabled = isBarcodeEnabled;
			BarcodeReader.AllScanEnabled = true;
			if (isBarcodeEnabled)
			{
				SNOSGrid.AllowDynamicSearch = false;
				SNOSGrid.AllowDynamicSearchContained = false;
			}
			else
			{
				if (!Settings.DynFilter)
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
			// The interval is Settings.BarReadDelay in milliseconds, counted from the first key,
			// so a whole scan must arrive within it, e.g. 200 ms.
			BarcodeTimer.Interval =  new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay);
			BarcodeTimer.Tick += Timer_Tick;
			// Going through the property also runs BarcodeReading, so the window starts in normal
			// search mode.
			IsBarcodeEnabled = false;
		}
		
		private void Timer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the timer fire once per scan, and the buffer is cleared before
			// the lookup so the next scan starts empty; whitespace-only input is dropped.
			BarcodeTimer.Stop();
			BarcodeStarted = false;

			string Code = ItemCode.Trim();
			ItemCode = "";

			if (!string.IsNullOrEmpty(Code))
			{
				BarcodeRead(Code);
			}
		}

        public void StartGrid()
        {
            DGridColumn GridColumn;

            GridColumn = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "Name";
            GridColumn.Footer = "";
            GridColumn.FieldName = "NAME";
            // UnitSort "N" sorts by name and "C" by serial number.
            if (Settings.UnitSort == "N")
            {
				GridColumn.IsSortColumn = true;
			}
            GridColumn.FillGrid = true;
            SNOSGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "Serial Number";
            GridColumn.Footer = "";
            GridColumn.FieldName = "CODE";
            if (Settings.UnitSort == "C")
            {
				GridColumn.IsSortColumn = true;
			}
			SNOSGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.CheckBox, SNOSGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "S";
            GridColumn.Footer = "";
            GridColumn.ToolTip = "In Stock";
            GridColumn.FieldName = "INSTOCK";
            // 'Y' only when the unit is in stock at this Settings.Location; GetBool turns that
            // into the checkbox state.
            GridColumn.Function = "IIF(LOCATION = " + Settings.Location.ToString() + " AND STOCK = 1,'Y','N') AS INSTOCK";
            GridColumn.GetBool = (string Value) => {return ((Value == "Y") ? true : false);};
			GridColumn.HorizontalContentAlignment = HorizontalAlignment.Left;
			SNOSGrid.Columns.Add(GridColumn);
            
			GridColumn = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "Location";
            GridColumn.ToolTip = "Available at";
            GridColumn.Footer = "";
            GridColumn.FieldName = "LOC";
            // The location is shown only for units with STOCK = 1 and is empty otherwise.
            GridColumn.Function = "IIF(STOCK = 1, ONEX.GETLOCATION(LOCATION), '') AS LOC";
            SNOSGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            GridColumn.DataType = DGridDataType.String;
            GridColumn.Header = "I";
            GridColumn.Footer = "";
            // Hidden, but Show_Image reads it as the picture URL.
            GridColumn.FieldName = "PICTURE";
            GridColumn.Hidden = true;
            SNOSGrid.Columns.Add(GridColumn);

            GridColumn = new DGridColumn(DGridColumnType.TextBox, SNOSGrid);
            GridColumn.DataType = DGridDataType.Integer;
            GridColumn.Header = "ID";
            GridColumn.Footer = "";
            GridColumn.FieldName = "ID";
            // RepositionNew matches on this key and Select reads it.
            GridColumn.IsPrimaryKey = true;
            GridColumn.Hidden = true;
			GridColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
			SNOSGrid.Columns.Add(GridColumn);

			// Assigned before Start so the grid routes its keys here.
			SNOSGrid.ProcessKey = ProcessKey;
			SNOSGrid.BrowseData = new SQLBrowse(SNOSGrid, ConnectionString.Database, "ONEX.ITEM", null, null);
			SNOSGrid.Start();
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
			// False keeps units with STOCK = 0, true keeps units in stock at this location (the
			// same test as the INSTOCK column), and null removes the clause; either way Reset
			// reloads.
			if (InStock.IsChecked != null)
			{
				string W = "";
				if (InStock.IsChecked == false)
				{
					W = "STOCK = 0";
				}
				else
				{
					W = "LOCATION = " + Settings.Location.ToString();
					W += " AND STOCK = 1";
				}
				SNOSGrid.AddWhere("INSTOCK", W);
			}
			else
			{
				SNOSGrid.RemoveWhere("INSTOCK", true);
			}
			SNOSGrid.Reset();
		}
		
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

			// Enter and Escape are swallowed while a scan is being collected, so keys arriving
			// mid-scan neither select nor close.
			switch (Key)
			{
				case Key.Enter:
					if (!IsBarCode())
					{
						Select();
					}
					Handled = true;
					break;
					
				case Key.Escape:
					if (!IsBarCode())
					{
						Cancel();
					}
					Handled = true;
					break;

				case Key.F11:
					ToggleBarcodeScan();
					Handled = true;
					break;
			}
			// Other keys reach HandleKey only in barcode mode.
			if (IsBarcodeEnabled && !Handled)
			{
				Handled = HandleKey(Key);
			}
			return Handled;
        }
		
		public bool IsBarCode()
		{
			if (IsBarcodeEnabled && BarcodeStarted)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// The first key of a scan starts the timer and later keys only append; returning false
		/// lets the grid still see the key.
		/// </summary>
		public bool HandleKey(Key key)
		{
			bool Handled = false;
			
			string K = DGrid.GetKeyChar(key);
			if (!BarcodeStarted)
			{
				BarcodeTimer.Start();
				BarcodeStarted = true;
			}
			ItemCode += K;
			BarcodeReader.Text = ItemCode;
			return Handled;
		}

        public void ToggleBarcodeScan()
        {
            IsBarcodeEnabled = !IsBarcodeEnabled;
        }
		
		private void BarcodeRead(string Code)
		{
			// An ID of zero or less means the code was not found, and the grid stays where it is.
			int Id = Utility.GetIdFromCode("ITEM", Code);
			if (Id > 0)
			{
				SNOSGrid.RepositionNew(Id.ToString());
				PushFocus();
			}
		}

		/// <summary>
		/// Failed validation or an empty grid leaves the window open; a missing ID, NAME or CODE
		/// raises DataReadError, which is shown while the window stays open.
		/// </summary>
		private void Select()
		{
			if (!this.IsValid()) return;
			if (!SNOSGrid.HasRows())
			{
				return;
			}
			try
			{
				FieldValue Fv = SNOSGrid.GetCurrentFieldValue("ID");
				if (Fv.Present)
				{
					RetParams.ID = (int)Fv.Value;
				}
				else
				{
					throw(new DorlenoException(ErrorStrings.DataReadError));
				}

				Fv = SNOSGrid.GetCurrentFieldValue("NAME");
				if (Fv.Present)
				{
					RetParams.Name = (string)Fv.Value;
				}
				else
				{
					throw(new DorlenoException(ErrorStrings.DataReadError));
				}

				Fv = SNOSGrid.GetCurrentFieldValue("CODE");
				if (Fv.Present)
				{
					RetParams.Code = (string)Fv.Value;
				}
				else
				{
					throw(new DorlenoException(ErrorStrings.DataReadError));
				}
				RetParams.Cancelled = false;
				Close();
			}
			catch (Exception Ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(Ex, Title);
			}
		}

		private void Cancel()
		{
			Close();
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

		private void Show_Image(object sender, RoutedEventArgs e)
		{
			// Opens the current row's PICTURE in a WebImage dialog titled with its NAME; on an
			// empty grid it only refocuses.
			if (SNOSGrid.HasRows())
			{
				try
				{
					string Name = "";
					string Picture = "";

					FieldValue Fv = SNOSGrid.GetCurrentFieldValue("NAME");
					if (Fv.Present)
					{
						Name = (string)Fv.Value;
					}
					else
					{
						throw(new DorlenoException(ErrorStrings.DataReadError));
					}

					Fv = SNOSGrid.GetCurrentFieldValue("PICTURE");
					if (Fv.Present)
					{
						Picture = (string)Fv.Value;
					}
					else
					{
						throw(new DorlenoException(ErrorStrings.DataReadError));
					}
					var wi = new WebImage() {EName = Name, Url = Picture};
					wi.ShowDialog();
				}
				catch (Exception Ex)
				{
					ExceptionMessage.ShowError(Ex, Title);
				}
			}
			PushFocus();
		}
        #endregion
    }
}
