/*
 * A WPF window that reports stock quantity and value per goods item from the settings start date
 * to the Date field. The rows can be filtered by location, goods type, group, manufacturer, main
 * tax, a positive-only checkbox and a property filter. StockValueAsync runs a valuation batch on
 * the shared Connection, then reads the local temporary table #GOODSSHORTLIST into T, totals it
 * into grid footers and builds the grid on its first success. The pivot, stores-ledger and
 * movements actions reuse the same filters or that temporary table, so they need the same session.
 * Each async action disables both button panels and shows a wait panel until it finishes.
 * Connection and Date are read here but never assigned in this class, so they must be set before
 * the window loads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Microsoft.Data.SqlClient;
using System.Windows.Documents;
using Dorleno.PropertySystem;

namespace Dorleno.FinancialReports
{
    public partial class StockValue : Window
    {
        /// <summary>
        /// Property filter as returned by the property dialog, with the outer Properties tags
        /// stripped. It is passed to the valuation and pivot SQL builders, and it is reset to empty
        /// if the dialog fails.
        /// </summary>
        public string FilterProperties = "";
        /// <summary>
        /// Full XML output of the property dialog, passed back as the dialog's input on the next
        /// use.
        /// </summary>
        public string InputXML = "";

        /// <summary>
        /// Selected location ID, where 0 stands for all locations: Menu_Click sets 0 with the name
        /// "All", and SetControls enables LocButton only while it is 0.
        /// </summary>
        public int Location = 0;
        public string Movement = Utility.GetReportTableName("A");

        /// <summary>
        /// Grid data. It is created on the first successful load and later refilled in place by
        /// Utility.CopyTable, so it stays the same object that StartGrid gave to the grid's
        /// BrowseTable.
        /// </summary>
        public DataTable T;

        /// <summary>
        /// Closing date of the report, used in the closing-column tooltips, as the default To date
        /// and as the stores-ledger end date.
        /// </summary>
        public DateTime Date;
        public SqlConnection Connection;

        /// <summary>
        /// Set to true only after the first successful StockValueAsync builds the grid. It decides
        /// between creating and refilling T, and SetControls does nothing while it is false.
        /// </summary>
        public bool Started = false;
        public StockValue()
        {            
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Goods Sort
            Filter.Content = Settings.GoodsSort == "N" ? "Name" : "Code";

            AddContextMenu();

            // Movement range defaults to the settings start date through the report's closing
            // date.
            From.OriginalDate = Settings.StartDate;
            To.OriginalDate = Date;

            // Goods Type
            foreach (ListType P in ListType.GetTypeList(ListTypes.GoodsTypes))
            {
                TypeGoods.Items.Add(P.Name);
            }
            // "(None)" is appended last and selected, so the last index means no goods-type
            // filter. Other indexes are mapped back into a fresh GetTypeList result, which relies
            // on that list keeping the same order.
            TypeGoods.Items.Add("(None)");
            TypeGoods.SelectedIndex = TypeGoods.Items.Count - 1;

            // Fill Grid
            try
            {
                // Not awaited: control returns at the first await, so PushFocus runs while the
                // query is still in progress. Errors during the query are shown by
                // StockValueAsync's own handler.
                StockValueAsync();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Builds eight columns bound to the #GOODSSHORTLIST field names and then binds the grid to
        /// T, so it must run after T is filled. StockValueAsync calls it only on the first success.
        /// The hidden GOODS column keeps the item ID for SL_Click.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, StockValueGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            StockValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, StockValueGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Code";
            C.Footer = "";
            C.FieldName = "CODE";
            StockValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, StockValueGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Unit";
            C.Footer = "";
            C.FieldName = "UNIT";
            StockValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, StockValueGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Op.Qty";
            // Settings.StartDate is read through .Value, so it must have a value when the grid is
            // built.
            C.ToolTip = "Opening Quantity" + "\n" + Settings.StartDate.Value.ToLongDateString();
            C.Footer = "";
            C.FieldName = "OSTOCK";
            C.FormatString = Settings.Global.QuantityFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            StockValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, StockValueGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Op.Val";
            C.ToolTip = "Opening Value" + "\n" + Settings.StartDate.Value.ToLongDateString();
            C.Footer = "";
            C.FieldName = "OVALUE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            StockValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, StockValueGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Quantity";
            // Closing tooltips show Date as it was when the grid was first built, because later
            // refreshes only reset the grid.
            C.ToolTip = "Closing Quantity" + "\n" + Date.ToLongDateString();
            C.Footer = "";
            C.FieldName = "CSTOCK";
            C.FormatString = Settings.Global.QuantityFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            StockValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, StockValueGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Value";
            C.ToolTip = "Closing Value" + "\n" + Date.ToLongDateString();
            C.Footer = "";
            C.FieldName = "CVALUE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            StockValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, StockValueGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "GOODS";
            C.Footer = "";
            C.FieldName = "GOODS";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            StockValueGrid.Columns.Add(C);

            StockValueGrid.BrowseData = new BrowseTable(StockValueGrid, T);
            StockValueGrid.Start();
        }
        public void PushFocus()
        {
            StockValueGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The dialog receives the current Location as its preselection and writes its choice and
        /// the Cancelled flag back into the same ReturnValue object.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue Params = new ReturnValue();
            Locations.LocationSelection L = new Locations.LocationSelection();

            Params.ID = Location;
            L.RetParams = Params;
            L.Owner = this;
            L.ShowDialog();
            if (Params.Cancelled == false)
            {
                // A new location is only stored here; the grid keeps its old figures until the
                // next refresh.
                SetLocation(Params);
            }
        }

        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;

            // Updates which filter buttons are enabled, since LocButton depends on Location being
            // 0.
            SetControls();
        }

        /// <summary>
        /// Adds two items to the ChangeLocation context menu. Both share Menu_Click and are told
        /// apart by their Tag strings.
        /// </summary>
        private void AddContextMenu()
        {
            #region Menus

            // Font
            System.Windows.Media.FontFamilyConverter converter = new System.Windows.Media.FontFamilyConverter();

            // Context menu
            ContextMenu CM = new ContextMenu();

            // Select
            MenuItem MNUSelect = new MenuItem();
            MNUSelect.Header = "Select a Location";
            // Converts the shared font family name so the menu uses the application font.
            MNUSelect.FontFamily = (System.Windows.Media.FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            MNUSelect.Tag = "Select";
            MNUSelect.Click += new RoutedEventHandler(Menu_Click);
            CM.Items.Add(MNUSelect);

            // All
            MenuItem MNUAll = new MenuItem();
            MNUAll.Header = "Select All Locations";
            MNUAll.FontFamily = (System.Windows.Media.FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            MNUAll.Tag = "All";
            MNUAll.Click += new RoutedEventHandler(Menu_Click);
            CM.Items.Add(MNUAll);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location." + "\n" + "To display a menu of options right click here.";

            #endregion
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any Tag other than "Select" (here only "All") clears the location to ID 0 named
            // "All".
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue Params = new ReturnValue();

                Params.ID = 0;
                Params.Name = "All";
                SetLocation(Params);
            }
        }
        public async Task<bool> StockValueAsync()
        {
            bool Done = false;
            decimal Opening = 0, Closing = 0;
            // Taken before the first await, because Started only changes in the finally block
            // after success. A failed first run leaves Started false, so the next refresh tries to
            // create the grid again.
            bool Starting = !Started;

            ButtonsPanel.IsEnabled = false;
            ExitPanel.IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();

            try
            {
                string GoodsType = "";
                // The last entry, "(None)", leaves GoodsType empty.
                if (TypeGoods.SelectedIndex != TypeGoods.Items.Count - 1)
                {
                    GoodsType = ListType.GetTypeList(ListTypes.GoodsTypes)[TypeGoods.SelectedIndex].Type;
                }

                // Goods Short List
                SqlCommand Command = new SqlCommand(ValuationSQL.FillGoodsShortList(Location, GoodsType, Groups.ID, Manufacturer.ID, MainTax.ID, Positive.IsChecked.Value, FilterProperties), Connection);
                // A timeout of 0 lets the command run without limit. This first batch runs only
                // for its side effect, and the same command object is then reused with the SELECT
                // text.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // Grid
                Command.CommandText = "SELECT * FROM #GOODSSHORTLIST ORDER BY " + (Settings.GoodsSort == "N" ? "NAME" : "CODE");
                // The rows are sorted by NAME or CODE to match Settings.GoodsSort, which is also
                // the column Search_Changed matches against.
                SqlDataAdapter DA = new SqlDataAdapter(Command);

                if (Starting)
                {
                    // Only the first load assigns a new table. Later loads copy the results into
                    // the existing T so the grid binding is kept.
                    T = await AsyncSQL.GetTable(DA);
                }
                else
                {
                    Utility.CopyTable(await AsyncSQL.GetTable(DA), T);
                }

                // Compute Total
                foreach (DataRow dr in T.Rows)
                {
                    // Running totals for the footers: rows with OVALUE 100.50 and 20 give an
                    // Opening footer of 120.50, formatted with NumberFormat. The casts require
                    // non-null decimal values.
                    Opening += (decimal)dr["OVALUE"];
                    Closing += (decimal)dr["CVALUE"];
                }

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Hidden;
                ButtonsPanel.IsEnabled = true;
                ExitPanel.IsEnabled = true;
                // The grid is touched only on success; after a failure T and the grid keep their
                // previous contents.
                if (Done)
                {
                    if (Starting)
                    {
                        StartGrid();
                        // Set only after StartGrid, so SetControls starts working once the grid
                        // exists.
                        Started = true;
                    }
                    else
                    {
                        // Later loads reset the existing grid over the refilled T instead of
                        // building the columns again.
                        StockValueGrid.Reset();
                    }

                    StockValueGrid.GetColumn("OVALUE").Footer = Opening.ToString(Settings.Global.NumberFormat);
                    StockValueGrid.GetColumn("CVALUE").Footer = Closing.ToString(Settings.Global.NumberFormat);

                    StockValueGrid.RefreshGrid();

                }
            }
            // The status time is updated whether or not the load succeeded.
            StatusBox.Text = Utility.GetUpdatedTime();
            return Done;
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
          // Reloads with the current filters. The call is not awaited, and errors are handled
          // inside.
          StockValueAsync();
        }

        private void Entity_Changed(object sender, RoutedEventArgs e)
        {
            SetControls();
        }

        private void Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// Each filter button is enabled only while its selector is at ID 0, or, for TypButton,
        /// while TypeGoods is on the last "(None)" entry.
        /// </summary>
        public void SetControls()
        {
            if (Started == true)
            {
                CatButton.IsEnabled = Groups.ID == 0;
                ManButton.IsEnabled = Manufacturer.ID == 0;
                TypButton.IsEnabled = (TypeGoods.SelectedIndex == TypeGoods.Items.Count - 1);
                LocButton.IsEnabled = Location == 0;
                GSTButton.IsEnabled = MainTax.ID == 0;
            }
        }

        private void Pivot_Table(object sender, RoutedEventArgs e)
        {
            // The button's Content becomes the pivot window title, and its Tag names the column to
            // pivot on.
            string Caption = (string)((Button)sender).Content;
            string Column = (string)((Button)sender).Tag;

            PivotValueAsync(Caption, Column);
        }

        /// <summary>
        /// Runs a separate pivot query with the same filters as the main report and shows the
        /// result in a modal InventoryPivot. It returns false if either the query or the window
        /// fails, and each error is shown once.
        /// </summary>
        public async Task<bool> PivotValueAsync(string Caption, string Column)
        {
            bool Done = false;

            DataTable PT = null;

            ButtonsPanel.IsEnabled = false;
            ExitPanel.IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();

            try
            {
                string GoodsType = "";
                if (TypeGoods.SelectedIndex != TypeGoods.Items.Count - 1)
                {
                    GoodsType = ListType.GetTypeList(ListTypes.GoodsTypes)[TypeGoods.SelectedIndex].Type;
                }

                // Get Table
                SqlDataAdapter DA = new SqlDataAdapter(new SqlCommand(ValuationSQL.PivotInventoryValue(Column, Location, GoodsType, Groups.ID, Manufacturer.ID, MainTax.ID, Positive.IsChecked.Value, FilterProperties), Connection) { CommandTimeout = 0 });
                // PT stays null unless this succeeds, and the display step below runs only when
                // Done is true.
                PT = await AsyncSQL.GetTable(DA);

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Hidden;
                ButtonsPanel.IsEnabled = true;
                ExitPanel.IsEnabled = true;
            }

            // Display Report
            if (Done)
            {
                try
                {
                    InventoryPivot W = new InventoryPivot()
                    {
                        Title = Caption,
                        Column = Column,
                        Date = Date,
                        T = PT,
                        Owner = this
                    };
                    W.ShowDialog();
                }
                catch (Exception ex)
                {
                    Done = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            return Done;
        }

        private void Search_Changed(object sender, TextChangedEventArgs e)
        {
            // Searching runs only while the Filter toggle is checked. Its caption, Name or Code,
            // was set on load from Settings.GoodsSort.
            if (Filter.IsChecked.GetValueOrDefault())
            {
                // Case-insensitive substring match. Text that is empty or whitespace does nothing,
                // so clearing the box never beeps.
                string SearchText = Search.Text.Trim().ToLower();
                if (SearchText.Length > 0)
                {
                    int Start = -1;

                    // The T null check covers typing before the first load; in that case Start
                    // stays -1 and the code beeps.
                    for (int Row = 0; T != null && Row < T.Rows.Count; Row++)
                    {
                        if (Settings.GoodsSort == "N")
                        {
                            // The first row containing the text wins. For example, "bol" matches
                            // "Hex Bolt" if that is the earliest such NAME in sort order.
                            if (T.Rows[Row]["NAME"].ToString().ToLower().Contains(SearchText))
                            {
                                Start = Row;
                                break;
                            }
                        }
                        else
                        {
                            if (T.Rows[Row]["CODE"].ToString().ToLower().Contains(SearchText))
                            {
                                Start = Row;
                                break;
                            }
                        }
                    }

                    if (Start >= 0)
                    {
                        // Start is a row index into T, which follows the sort order of the grid's
                        // SELECT.
                        StockValueGrid.RepositionTableRow(Start);
                    }
                    else
                    {
                        Utility.Beep();
                    }
                }
            }
        }

        private void SL_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the grid has no rows. It opens the batch-level stores ledger for
            // the current row.
            if (StockValueGrid.HasRows())
            {
                try
                {
                    // Get Goods
                    DataRow R = StockValueGrid.GetCurrentDataRow();
                    StoresLedgerParams Params = new StoresLedgerParams();
                    // GOODS comes from the hidden column. The string casts require non-null NAME,
                    // CODE and UNIT values.
                    Params.Goods = (int)R["GOODS"];
                    Params.Name = ((string)R["NAME"]).Trim();
                    Params.Code = ((string)R["CODE"]).Trim();
                    Params.Unit = ((string)R["UNIT"]).Trim();
                    Params.Location = Location;
                    Params.Begin = Settings.StartDate.Value;
                    Params.End = Date;

                    // Not awaited; GetBatchesAsync reports its own errors.
                    GetBatchesAsync(Params);

                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        /// <summary>
        /// Loads the batches of one goods item at the current Location into BatchInfo objects and
        /// opens a modal StoresLedger for them. An empty result is reported as "No transactions !"
        /// and returns false.
        /// </summary>
        public async Task<bool> GetBatchesAsync(StoresLedgerParams Params)
        {
            bool Done = false;

            // Batches
            ObservableCollection<BatchInfo> Batches = new ObservableCollection<BatchInfo>();

            ButtonsPanel.IsEnabled = false;
            ExitPanel.IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();

            try
            {
                // "#INVENTORY" is passed to the builder as the table name to read batches from.
                SqlCommand Command = new SqlCommand(ValuationSQL.GetBatches(Params.Goods, Location, "#INVENTORY"), Connection);
                Command.CommandTimeout = 0;

                // Get Table
                SqlDataAdapter DA = new SqlDataAdapter(Command);
                DataTable BT = await AsyncSQL.GetTable(DA);

                foreach (DataRow R in BT.Rows)
                {
                    BatchInfo B = new BatchInfo();

                    B.Inventory = (int)R["INVENTORY"];
                    B.Batch = (string)R["BATCH"];

                    // Manufacture and expiry dates are formatted only when present; otherwise they
                    // keep the BatchInfo defaults.
                    if (R["MANDATE"] != DBNull.Value)
                    {
                        B.ManDate = ((DateTime)R["MANDATE"]).ToString(Settings.Global.DateFormatString);
                    }

                    if (R["EXPDATE"] != DBNull.Value)
                    {
                        B.ExpDate = ((DateTime)R["EXPDATE"]).ToString(Settings.Global.DateFormatString);
                    }

                    B.Conversion = (decimal)R["CONVERSION"];
                    B.Location = (string)R["LOCATION"];

                    B.OStock = (decimal)R["OSTOCK"];
                    B.OValue = (decimal)R["OVALUE"];

                    B.CStock = (decimal)R["CSTOCK"];
                    B.CValue = (decimal)R["CVALUE"];

                    // The flags are true only for an exact "Y".
                    B.Negative = (string)R["NEGATIVE"] == "Y" ? true : false;
                    B.ZeroRate = (string)R["ZERORATE"] == "Y" ? true : false;

                    Batches.Add(B);
                }

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Hidden;
                ButtonsPanel.IsEnabled = true;
                ExitPanel.IsEnabled = true;
            }

            // Display Batches
            if (Done)
            {
                try
                {
                    if (Batches.Count > 0)
                    {
                        StoresLedger L = new StoresLedger()
                        {
                            Params = Params,
                            Batches = Batches,
                            Owner = this
                        };
                        L.ShowDialog();
                        // Returns focus to the grid after the modal ledger closes.
                        PushFocus();
                    }
                    else
                    {
                        // Thrown so that the handler below shows it like any other error and sets
                        // Done to false.
                        throw new DorlenoException("No transactions !");
                    }
                }
                catch (Exception ex)
                {
                    Done = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            return Done;
        }
        private void Filter_Items(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the property dialog for "Items" with the last output XML, so the previous
                // choice is restored.
                PropertyParams Properties = new PropertyParams("Items", InputXML);
                Dorleno.PropertySystem.GetProperty GP = new Dorleno.PropertySystem.GetProperty
                {
                    IOParams = Properties,
                    Owner = this
                };
                GP.ShowDialog();
                InputXML = Properties.OutputXML;
                // Only the outer element tags are stripped, so "<Properties><P/></Properties>"
                // becomes "<P/>". The grid is not reloaded until the next refresh.
                FilterProperties = Properties.OutputXML;
                FilterProperties = FilterProperties.Replace("<Properties>", "");
                FilterProperties = FilterProperties.Replace("</Properties>", "");
                FilterProperties = FilterProperties.Trim();
            }

            catch (Exception ex)
            {
                // Any failure clears both the dialog state and the active property filter.
                InputXML = "";
                FilterProperties = "";
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        /// <summary>
        /// Builds the movements report. It copies the current #GOODSSHORTLIST rows, joined to
        /// ONEX.GOODS, into a report table, then runs the movement queries for the From to To range
        /// and hands the filled GoodsMovementSQL to a modal StockValueMovements window.
        /// </summary>
        public async Task<bool> GetMovementAsync()
        {
            bool Done = false;

            ButtonsPanel.IsEnabled = false;
            ExitPanel.IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();

            // Created before the try block so the same object, with its table name, can be handed
            // to the movements window afterwards.
            GoodsMovementSQL SQL = new GoodsMovementSQL(Utility.GetReportTableName("A"));

            try
            {
                // Both date pickers are read through .Value, so an empty picker throws here and is
                // shown by the handler below.
                DateTime FromDate = From.Date.Value.Date.GetJustDate();
                DateTime ToDate = To.Date.Value.Date.GetJustDate();

                // The report table must exist before the INSERT below fills it.
                SQL.CreateTable(Connection);

                // Insert
                SqlCommand Command = new SqlCommand("INSERT INTO ONEX." + SQL.Movement + " (GOODS, NAME, CODE, UNIT, TYPE, MAINTAX, OSTOCK, OVALUE, CSTOCK, CVALUE) " +
                     "SELECT G.ID, G.NAME, G.CODE, G.UNIT, G.TYPE, G.MAINTAX, S.OSTOCK, S.OVALUE, S.CSTOCK, S.CVALUE FROM #GOODSSHORTLIST AS S " +
                     "INNER JOIN ONEX.GOODS AS G ON S.GOODS = G.ID;", Connection);

                Command.CommandTimeout = 0;
                // Reads #GOODSSHORTLIST, a local temporary table, so it works only on the same
                // Connection session in which StockValueAsync filled it.
                await Command.ExecuteNonQueryAsync();

                await SQL.GetMovementsAsync(Connection, Location, FromDate, ToDate);

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Hidden;
                ButtonsPanel.IsEnabled = true;
                ExitPanel.IsEnabled = true;
            }

            if (Done)
            {
                try
                {
                    ReportParams Params = new ReportParams();
                    // The window receives the unstripped picker values, while the query above used
                    // the date parts only.
                    Params.From = From.Date.Value;
                    Params.To = To.Date.Value;
                    Params.LocationName = LocationName.Text;

                    StockValueMovements M = new StockValueMovements()
                    {
                        Params = Params,
                        SQL = SQL,
                        Owner = this
                    };
                    M.ShowDialog();
                }
                catch (Exception ex)
                {
                    Done = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            return Done;
        }

        private void Movements_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited; GetMovementAsync shows its own errors.
            GetMovementAsync();
        }
    }
}
