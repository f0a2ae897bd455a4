/*
 * Lets staff pick an active card holder and returns the chosen row's ID, name, code, short
 * address, people, factor and points through RetParams. Window_Loaded builds the grid, moves to a
 * preselected ID if one is given, then sets up barcode reading. The grid passes keys to
 * ProcessKey: Enter selects, Escape cancels and F11 toggles scanning. While scanning is on, other
 * keys collect in CardCode until BarcodeTimer fires and the code is looked up with
 * Utility.GetIdFromCode. HandleKey and Timer_Tick share BarcodeStarted, CardCode and BarcodeTimer,
 * and each tick resets all three together.
 */
using Dorleno.Documents;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for PointsCardHolderSelection.xaml
    /// </summary>
    /// 

    public partial class PointsCardHolderSelection : System.Windows.Window
    {
        /// <summary>
        /// Must be assigned before the window loads, since Window_Loaded reads RetParams.ID and
        /// Select writes the result back. Only Select sets Cancelled to false; Cancel leaves it
        /// untouched, so the caller's own value stands when the window closes without a selection.
        /// </summary>
        public ReturnValue RetParams;

        /// <summary>
        /// Created in BarcodeSetup and started by HandleKey on the first key of a scan.
        /// BarcodeStarted stays true from that key until the tick.
        /// </summary>
        public DispatcherTimer BarcodeTimer;
        public bool BarcodeStarted = false;

        /// <summary>
        /// The setter calls BarcodeReading on every assignment, even an unchanged one, so the
        /// reader control and the grid search flags always follow this value.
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

        private bool isBarcodeEnabled = false;

        public PointsCardHolderSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        public string CardCode = "";

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                // An ID above zero preselects that card; 0 or a negative value leaves the grid at
                // its starting row.
                if (RetParams.ID > 0)
                {
                    CardGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Sits outside the try, so barcode setup still runs after a failed StartGrid.
            BarcodeSetup();
            PushFocus();
        }

        public void BarcodeSetup()
        {
            BarcodeTimer = new DispatcherTimer();
            // The five-argument TimeSpan is days, hours, minutes, seconds, milliseconds, so
            // BarReadDelay counts milliseconds; 150 gives a 0.15 s window.
            BarcodeTimer.Interval = new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay);
            BarcodeTimer.Tick += Timer_Tick;
            // Set only after the timer exists, because HandleKey starts BarcodeTimer as soon as
            // scanning is enabled.
            IsBarcodeEnabled = Settings.PointsCardBarcode;
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            // Only the first key of a scan starts the timer; later keys don't restart it. A code
            // is therefore whatever arrives within one interval of its first key: with 150 ms,
            // keys at 0, 20 and 40 ms form one code, and a key at 200 ms starts the next. Stopping
            // first makes each scan tick once, and a code that is blank after Trim is dropped.
            BarcodeTimer.Stop();
            BarcodeStarted = false;
            string Bar = CardCode.Trim();
            CardCode = "";
            if (!string.IsNullOrEmpty(Bar))
                BarcodeRead(Bar);
        }

        public void BarcodeReading()
        {
            // Enabling scanning turns both grid search modes off. Disabling turns on only the mode
            // chosen by Settings.DynFilter, where false gives AllowDynamicSearch and true gives
            // AllowDynamicSearchContained, and leaves the other flag as it was. AllScanEnabled is
            // true in both cases.
            BarcodeReader.ScanEnabled = isBarcodeEnabled;
            BarcodeReader.AllScanEnabled = true;

            if (isBarcodeEnabled)
            {
                CardGrid.AllowDynamicSearch = false;
                CardGrid.AllowDynamicSearchContained = false;
            }
            else
            {
                if (Settings.DynFilter == false)
                {
                    CardGrid.AllowDynamicSearch = true;
                }
                else
                {
                    CardGrid.AllowDynamicSearchContained = true;
                }
            }
        }

        public void ToggleBarcodeScan()
        {
            IsBarcodeEnabled = !IsBarcodeEnabled;
        }

        /// <summary>
        /// Unlike the holders list, this adds hidden CHFACTOR, POINTS and PEOPLE columns because
        /// Select reads them. The mobile here always comes from ONEX.CARDMOBILE(0, PEOPLE).
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
            };

            if (Settings.CardSort == "N")
                Column.IsSortColumn = true;

            Column.FillGrid = true;
            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Code",
                Footer = "",
                FieldName = "CODE"
            };

            if (Settings.CardSort == "C")
                Column.IsSortColumn = true;

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.CheckBox, CardGrid)
            {
                Header = "U",
                ToolTip = "In Use",
                Footer = "",
                FieldName = "ACTIVE",
                GetBool = (string s) => { return (s == "Y" ? true : false); },
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
            };

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.String,
                Header = "Mobile",
                Footer = "",
                FieldName = "MOBILE",
                Function = "ONEX.CARDMOBILE(0, PEOPLE) AS MOBILE"
            };

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "F",
                Footer = "",
                FieldName = "CHFACTOR",
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "P",
                Footer = "",
                FieldName = "POINTS",
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "AD",
                Footer = "",
                FieldName = "SHORTADDRESS",
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "PL",
                Footer = "",
                FieldName = "PEOPLE",
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };

            CardGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CardGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };

            CardGrid.Columns.Add(Column);

            CardGrid.ProcessKey = ProcessKey;

            // Handed to SQLBrowse as the CFILTER variable, limiting the list to rows whose ACTIVE
            // is 'Y'.
            string Filter = "ACTIVE = 'Y'";
            Dictionary<string, string> Variable = new()
            {
                { "CFILTER", Filter }
            };
            CardGrid.BrowseData = new SQLBrowse(CardGrid, ConnectionString.Database, "ONEX.CARDHOLDER", null, Variable);

            CardGrid.Start();
        }

        /// <summary>
        /// Enter and Escape act only when no scan is in progress; during a scan they are consumed,
        /// so an Enter arriving mid-scan does not select the highlighted row. F11 always toggles.
        /// Other keys go to HandleKey only while scanning is enabled, and because HandleKey returns
        /// false they are still reported as unhandled.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Done = false;
            switch (Key)
            {
                case Key.Enter:
                    if (IsBarCode() == false)
                        Select();
                    Done = true;
                    break;
                case Key.Escape:
                    if (IsBarCode() == false)
                        Cancel();
                    Done = true;
                    break;
                case Key.F11:
                    ToggleBarcodeScan();
                    Done = true;
                    break;
            }

            if (IsBarcodeEnabled && !Done)
                Done = HandleKey(Key);

            return Done;
        }

        /// <summary>
        /// True only between the first character of a code and the timer tick, and only while
        /// scanning is enabled.
        /// </summary>
        public bool IsBarCode()
        {
            if (IsBarcodeEnabled)
                if (BarcodeStarted)
                    return true;
            return false;
        }

        public bool HandleKey(Key key)
        {
            bool Done = false;

            // Each key is turned into text, appended to CardCode and mirrored in
            // BarcodeReader.Text, so the partial code stays visible until the tick clears it.
            string sKey = DGrid.GetKeyChar(key);

            if (!BarcodeStarted)
            {
                BarcodeTimer.Start();
                BarcodeStarted = true;
            }

            CardCode += sKey;

            BarcodeReader.Text = CardCode;

            return Done;
        }

        private void Select()
        {
            if (this.IsValid())
            {
                if (CardGrid.HasRows())
                {
                    try
                    {
                        // Reads seven fields in a fixed order, and the first missing one throws
                        // DataReadError. Any fields already copied stay in RetParams, while
                        // Cancelled is not set and the window stays open. Each cast is an
                        // unboxing, so a value not boxed exactly as int or decimal raises an
                        // InvalidCastException, which is shown the same way.
                        FieldValue FieldVal = CardGrid.GetCurrentFieldValue("ID");
                        if (FieldVal.Present)
                        {
                            RetParams.ID = (int)FieldVal.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldVal = CardGrid.GetCurrentFieldValue("NAME");
                        if (FieldVal.Present)
                        {
                            RetParams.Name = (string)FieldVal.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldVal = CardGrid.GetCurrentFieldValue("CODE");
                        if (FieldVal.Present)
                        {
                            RetParams.Code = (string)FieldVal.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldVal = CardGrid.GetCurrentFieldValue("SHORTADDRESS");
                        if (FieldVal.Present)
                        {
                            RetParams.ShortAddress = (int)FieldVal.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldVal = CardGrid.GetCurrentFieldValue("PEOPLE");
                        if (FieldVal.Present)
                        {
                            RetParams.People = (int)FieldVal.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldVal = CardGrid.GetCurrentFieldValue("CHFACTOR");
                        if (FieldVal.Present)
                        {
                            RetParams.CHFactor = (decimal)FieldVal.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FieldVal = CardGrid.GetCurrentFieldValue("POINTS");
                        if (FieldVal.Present)
                        {
                            RetParams.Points = (decimal)FieldVal.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // Cancelled becomes false only after all seven fields were read, just
                        // before Close.
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            CardGrid.Focus();
        }

        #region ButtonActions

        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        private void New_Card_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Opens the holders window as an owned dialog. If any card was added there, LastID
                // > 0 moves the grid to the last one added; otherwise RepositionRefresh is called,
                // so edits or deletes made there are reloaded.
                PointsCardHolders Card = new()
                {
                    Owner = this
                };
                Card.ShowDialog();

                if (Card.LastID > 0)
                {
                    CardGrid.RepositionNew(Card.LastID.ToString());
                }
                else
                {
                    CardGrid.RepositionRefresh();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        private void BarcodeRead(string Code)
        {
            // A code that maps to 0 or less leaves the grid where it is and shows no message. A
            // match only moves the cursor to that card, so Enter or Select is still needed to
            // return it.
            int ID = Utility.GetIdFromCode("CARDHOLDER", Code);
            if (ID > 0)
            {
                CardGrid.RepositionNew(ID.ToString());
                PushFocus();
            }
        }

        #endregion

    }
}
