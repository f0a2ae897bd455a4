/*
 * Builds a period-by-period report, shown as a grid and a graph. In item mode it lists the
 * customers or suppliers that moved the selected goods; otherwise it lists the goods moved for the
 * selected account. Each period added through Add_Click goes into BuildReportAsync, which rebuilds
 * the whole report. For each period it runs one grouped query from GetSql, gathers the returned
 * IDs into a RowSubSet to fetch names, copies those rows into T, and adds one quantity column and
 * one amount column per period, filled by matching ID. CSGrid browses T, and its after-paint hook
 * redraws the graph for the current row. Location, the checked document option and the tax option
 * feed the query and the Trans_Click drill-down, and Started keeps graph drawing off until
 * Window_Loaded has run.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for CustSup.xaml
    /// </summary>
    public partial class CustSup : Window
    {
        /// <summary>
        /// Holds ID, NAME and BLANK plus, after a successful build, one decimal quantity column and
        /// one decimal amount column per period. StartGrid binds this exact instance to the grid,
        /// so BuildTable must run first.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Stays null until Window_Loaded assigns it after StartGrid. Its order sets the column
        /// order in the grid and the X order in the graph.
        /// </summary>
        public ObservableCollection<ReportPeriod> Periods;
        /// <summary>
        /// True: rows are accounts for the chosen goods. False: rows are goods for the chosen
        /// account. Window_Loaded reads it, so it must be set before the window loads.
        /// </summary>
        public bool IsItem = true;
        /// <summary>
        /// A value of 0 means all locations: GetSql adds the location filter only when this is
        /// above 0, and the "All" menu item sets 0.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Set at the end of Window_Loaded even when setup throws. FillGraphData checks it so that
        /// any paint before then does nothing while Periods is still null.
        /// </summary>
        private bool Started = false;

        public CustSup()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without this permission the location selector is hidden, so Location keeps its
                // default from Settings.Location.
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                {
                    ChangeLocation.Visibility = Visibility.Collapsed;
                }

                AddContextMenu();

                // Each option's label comes from the Document entry looked up by the control's
                // Name; GetDocument uses the same lookup to get the ID.
                SUI.Content = Document.GetDocument(SUI.Name).Name;
                DNI.Content = Document.GetDocument(DNI.Name).Name;
                CNI.Content = Document.GetDocument(CNI.Name).Name;

                SUO.Content = Document.GetDocument(SUO.Name).Name;
                DNO.Content = Document.GetDocument(DNO.Name).Name;
                CNO.Content = Document.GetDocument(CNO.Name).Name;

                IT.Content = "Net Amount [ Inclusive of " + Settings.Global.TaxSystem + " ]";

                // In account mode the account picker replaces the goods picker; StartGrid and
                // GetSql switch on the same flag.
                if (!IsItem)
                {
                    Account.Visibility = Visibility.Visible;
                    Goods.Visibility = Visibility.Collapsed;
                    Title = "Customer or Supplier - Items";
                    Caption.Text = "Customer or Supplier";
                }

                // The order matters: T must exist before StartGrid wraps it in a BrowseTable, and
                // Periods is only created afterwards.
                BuildTable();

                StartGrid();

                Periods = new ObservableCollection<ReportPeriod>();

                PeriodList.ItemsSource = Periods;
            }
            catch (Exception)
            {
                // Any setup failure is handed to Invalidate instead of propagating; Started is
                // still set below.
                this.Invalidate();
            }

            Started = true;
        }

        public int GetDocument()
        {
            int type = 0;

            if ((bool)SUI.IsChecked) { type = Document.GetDocument(SUI.Name).ID; }
            if ((bool)DNI.IsChecked) { type = Document.GetDocument(DNI.Name).ID; }
            if ((bool)CNI.IsChecked) { type = Document.GetDocument(CNI.Name).ID; }

            if ((bool)SUO.IsChecked) { type = Document.GetDocument(SUO.Name).ID; }
            if ((bool)DNO.IsChecked) { type = Document.GetDocument(DNO.Name).ID; }
            if ((bool)CNO.IsChecked) { type = Document.GetDocument(CNO.Name).ID; }

            return type;
        }

        /// <summary>
        /// ID is the key GetRow matches query results against, NAME feeds the first grid column,
        /// and BLANK backs the filler column. Period columns are added later by BuildReportAsync.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            DataColumn C = new DataColumn("ID", typeof(System.Int32));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(System.String));
            T.Columns.Add(C);

            C = new DataColumn("BLANK", typeof(System.String));
            T.Columns.Add(C);
        }

        public void PushFocus()
        {
            CSGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }

        /// <summary>
        /// On No the window stays open and keyboard focus goes back to the grid.
        /// </summary>
        public void ExitWindow()
        {
            MessageBoxResult res = AlertBox.MessageBoxEx(
                Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (res == MessageBoxResult.Yes)
            {
                this.Close();
            }
            else
            {
                PushFocus();
            }
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// R carries the current Location into the modal selector and brings the choice back; a
        /// cancelled selection changes nothing.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue R = new();
            Locations.LocationSelection P = new();
            R.ID = Location;
            P.RetParams = R;
            P.Owner = this;
            P.ShowDialog();

            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        /// <summary>
        /// Does not rebuild the report. The new location applies to the next BuildReportAsync and,
        /// straight away, to Trans_Click.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// The Tag values are what Menu_Click branches on, so they must match its comparison.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter conv = new();
            ContextMenu CM = new();
            MenuItem M = new();
            M.Header = "Select a Location";
            M.FontFamily = (System.Windows.Media.FontFamily)conv.ConvertFromString(CommonProperties.FontFamily);
            M.Tag = "Select";
            M.Click += Menu_Click;
            CM.Items.Add(M);

            M = new MenuItem();
            M.Header = "Select All Locations";
            M.FontFamily = (System.Windows.Media.FontFamily)conv.ConvertFromString(CommonProperties.FontFamily);
            M.Tag = "All";
            M.Click += Menu_Click;
            CM.Items.Add(M);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" is treated as "All": ID 0 makes GetSql drop the location
            // filter.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RV = new();
                RV.ID = 0;
                RV.Name = "All";
                SetLocation(RV);
            }
        }

        private void Hide_Periods(object sender, MouseButtonEventArgs e)
        {
            PExpander.IsExpanded = false;
        }

        /// <summary>
        /// The BLANK filler column stays last, because BuildReportAsync inserts each period column
        /// at Columns.Count - 1, just before it.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, CSGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = IsItem ? "Customer or Supplier" : "Particulars";
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "NAME";
            CSGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CSGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = ""; 
            Col.Footer = "";
            Col.FieldName = "BLANK";
            Col.FillGrid = true;
            CSGrid.Columns.Add(Col);

            CSGrid.BrowseData = new BrowseTable(CSGrid, T);

            // The graph is redrawn after every grid paint, so it follows the current row as the
            // user moves.
            CSGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);

            CSGrid.Start();
        }

        private void GridAfterPaint(DGrid Grid)
        {
            FillGraphData();
        }

        #region Quantity and Amount

        /// <summary>
        /// Adds one graph point per period: X is the period caption and Y is the current row's
        /// quantity or amount for that period. DBNull counts as 0, so with three periods where the
        /// row only has quantity 5 in the second, Y is 0, 5, 0.
        /// </summary>
        public void FillGraphData()
        {
            if (Started && CSGrid.HasRows())
            {
                DataRow CurrentRow = CSGrid.GetCurrentDataRow();

                Graph.CaptionText = (CurrentRow["NAME"] != DBNull.Value ? (string)CurrentRow["NAME"] : "").Trim() + " [ "
                    + (IsItem ? Goods.EntityName : Account.EntityName).Trim() + " ]";
                Graph.T.Rows.Clear();

                foreach (var RP in Periods)
                {
                    DataRow NewRow = Graph.T.NewRow();
                    NewRow["X"] = RP.Caption;
                    if ((bool)Quantity.IsChecked)
                    {
                        NewRow["Y"] = (CurrentRow[RP.QuantityField] != DBNull.Value ? (decimal)CurrentRow[RP.QuantityField] : 0.0M);
                    }
                    else
                    {
                        NewRow["Y"] = (CurrentRow[RP.AmountField] != DBNull.Value ? (decimal)CurrentRow[RP.AmountField] : 0.0M);
                    }
                    Graph.T.Rows.Add(NewRow);
                }

                Graph.FormatString = (bool)Quantity.IsChecked ? Settings.Global.QuantityFormat : Settings.Global.NumberFormat;

                Graph.PaintGraph();
            }
        }

        public string GetSql()
        {
            string SQL = "SELECT T.ACCOUNT AS ID, SUM(I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)) AS QUANTITY, SUM(IIF(@NET = 'Y', I.NET, "
                + "IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0))) AS AMOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID "
                + "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = "
                + "@DOCUMENT AND I.GOODS = @GOODS" + (Location > 0 ? " AND T.LOCATION = @LOCATION" : "")
                + " GROUP BY T.ACCOUNT; ";

            // In account mode the grouping key becomes I.GOODS and the filter becomes @ACCOUNT.
            // BuildReportAsync still supplies every parameter, and the text simply leaves the
            // extra one unreferenced.
            if (!IsItem)
            {
                SQL = "SELECT I.GOODS AS ID, SUM(I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)) AS QUANTITY, SUM(IIF(@NET = 'Y', I.NET, "
                + "IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0))) AS AMOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID "
                + "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.DATE >= @FROM AND T.DATE <= @TO AND T.TYPE = 'R' AND T.DOCUMENT = "
                + "@DOCUMENT AND T.ACCOUNT = @ACCOUNT" + (Location > 0 ? " AND T.LOCATION = @LOCATION" : "")
                + " GROUP BY I.GOODS; ";
            }

            return SQL;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FinancialReports.NewPeriod P = new()
                {
                    AcrossFinYear = true,
                    Owner = this,
                };
                P.ShowDialog();
                if (!P.IsCancelled)
                {
                    ReportPeriod RP = new()
                    {
                        From = P.FromDate,
                        To = P.ToDate,
                        Caption = P.CaptionText
                    };
                    // The new period is only appended inside BuildReportAsync after validation
                    // passes, and every existing period is queried again along with it.
                    BuildReportAsync(RP);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        /// <summary>
        /// Removes the period's grid columns only; nothing is queried again.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (Periods.Count > 0 && PeriodList.SelectedIndex >= 0)
            {
                ReportPeriod RP = Periods[PeriodList.SelectedIndex];

                MessageBoxResult res = AlertBox.MessageBoxEx(
                    "Delete Period\n" + RP.From.ToString(Settings.Global.DateFormatString) + " - " + RP.To.ToString(Settings.Global.DateFormatString) + "\nColumn : " + RP.Caption + " ?", "Delete",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (res == MessageBoxResult.Yes)
                {
                    Periods.Remove(RP);
                    CSGrid.DeleteColumn(RP.QuantityField);
                    CSGrid.DeleteColumn(RP.AmountField);
                }
            }
        }

        /// <summary>
        /// A null RP means refresh the current periods; otherwise RP is appended first. It returns
        /// true only when every query and the name lookup succeed. The panels are disabled for the
        /// duration and restored in finally.
        /// </summary>
        public async Task<bool> BuildReportAsync(ReportPeriod RP = null)
        {
            bool Done = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            FSWait.Visibility = Visibility.Visible;
            FSWait.StartWait();
            FSMessage.Visibility = Visibility.Visible;

            SqlConnection Connection = null;

            try
            {
                // Old rows are cleared before validation, so a validation error leaves an empty
                // report rather than stale figures.
                T.Rows.Clear();
                CSGrid.Reset();

                if (IsItem && Goods.ID == 0)
                {
                    throw new DorlenoException("Item is not selected !");
                }

                if (!IsItem && Account.ID == 0)
                {
                    throw new DorlenoException("Customer or Supplier is not selected !");
                }

                if (Periods.Count == 0 && RP == null)
                {
                    throw new DorlenoException("No periods !");
                }

                // Existing period columns are dropped from both the grid and T so they can be
                // re-added below; DataTable.Columns.Add would throw on a duplicate name.
                foreach (ReportPeriod P in Periods)
                {
                    CSGrid.DeleteColumn(P.QuantityField);
                    CSGrid.DeleteColumn(P.AmountField);

                    if (T.Columns.Contains(P.QuantityField)) { T.Columns.Remove(P.QuantityField); }
                    if (T.Columns.Contains(P.AmountField)) { T.Columns.Remove(P.AmountField); }
                }

                if (RP != null)
                {
                    Periods.Add(RP);
                }

                Connection = await ConnectionString.GetConnectionAsync();

                // Collects IDs across all periods so names are fetched in one pass for every row
                // that appears in any period.
                RowSubSet RS = new RowSubSet(IsItem ? "A" : "G");

                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of 0 removes the time limit for these aggregate queries.
                Command.CommandTimeout = 0;

                foreach (ReportPeriod P in Periods)
                {
                    // The same command is reused for each period. Clearing first stops
                    // AddWithValue from adding a second parameter with the same name.
                    Command.Parameters.Clear();
                    Command.CommandText = GetSql();
                    Command.Parameters.AddWithValue("@FROM", P.From);
                    Command.Parameters.AddWithValue("@TO", P.To);
                    Command.Parameters.AddWithValue("@NET", (bool)IT.IsChecked ? "Y" : "N");
                    Command.Parameters.AddWithValue("@DOCUMENT", GetDocument());
                    Command.Parameters.AddWithValue("@GOODS", Goods.ID);
                    Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                    Command.Parameters.AddWithValue("@LOCATION", Location);

                    SqlDataAdapter DA = new SqlDataAdapter(Command);

                    P.T = await AsyncSQL.GetTable(DA);

                    foreach (DataRow R in P.T.Rows)
                    {
                        RS.AddID((int)R["ID"]);
                    }
                }

                // Names are fetched only after all period queries have run; if this returns false,
                // no rows or columns are added.
                Done = await RS.GetRowsAsync(Connection);

                if(Done)
                {
                    RS.CopyRows(T);

                    foreach (ReportPeriod P in Periods)
                    {
                        DataColumn C = new DataColumn(P.QuantityField, typeof(System.Decimal));
                        T.Columns.Add(C);
                        C = new DataColumn(P.AmountField, typeof(System.Decimal));
                        T.Columns.Add(C);

                        // Each result row is placed by ID into the matching row of T. IDs missing
                        // from a period leave DBNull, which FillGraphData and the grid show as 0
                        // or empty.
                        foreach (DataRow R in P.T.Rows)
                        {
                            DataRow Row = GetRow((int)R["ID"]);
                            Row[P.QuantityField] = R["QUANTITY"];
                            Row[P.AmountField] = R["AMOUNT"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Done = false;

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on success and failure alike, so the connection is closed and the panels
                // re-enabled either way.
                ConnectionString.CloseConnection(Connection);

                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;

                FSWait.StopWait();
                FSMessage.Visibility = Visibility.Hidden;

                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;

                // Columns are inserted before the filler in Periods order. For periods P1 and P2
                // the grid reads NAME, P1-Q, P1-A, P2-Q, P2-A, BLANK.
                if (Done)
                {
                    foreach (ReportPeriod P in Periods)
                    {
                        DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, CSGrid);
                        Col.DataType = DGridDataType.Decimal;
                        Col.Header = P.Caption + "-Q";
                        Col.ToolTip = "Quantity\n" + P.From.ToString(Settings.Global.DateFormatString) + " - "
                            + P.To.ToString(Settings.Global.DateFormatString);
                        Col.Footer = "";
                        Col.FieldName = P.QuantityField;
                        Col.FormatString = Settings.Global.QuantityFormat;
                        Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                        Col.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
                        CSGrid.AddColumn(Col, CSGrid.Columns.Count - 1);

                        Col = new DGridColumn(DGridColumnType.TextBox, CSGrid);
                        Col.DataType = DGridDataType.Decimal;
                        Col.Header = P.Caption + "-A";
                        Col.ToolTip = "Amount\n" + P.From.ToString(Settings.Global.DateFormatString)
                            + " - " + P.To.ToString(Settings.Global.DateFormatString);
                        Col.Footer = "";
                        Col.FieldName = P.AmountField;
                        Col.FormatString = Settings.Global.NumberFormat;
                        Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                        Col.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
                        CSGrid.AddColumn(Col, CSGrid.Columns.Count - 1);
                    }

                    StatusBox.Text = Utility.GetUpdatedTime();
                }

                // Footers are set after Reset for every period whose columns are in the grid,
                // including after a failure;
                // GetTotals is expected to cope with a period whose table was never filled.
                CSGrid.Reset();

                // Totals go into the footers of those period columns that GetColumn finds; a null
                // column is skipped.
                foreach (ReportPeriod P in Periods)
                {
                    P.GetTotals();
                    DGridColumn QCol = CSGrid.GetColumn(P.QuantityField);
                    if (QCol != null) { QCol.Footer = P.QuantityTotal.ToString(Settings.Global.QuantityFormat); }
                    DGridColumn ACol = CSGrid.GetColumn(P.AmountField);
                    if (ACol != null) { ACol.Footer = P.AmountTotal.ToString(Settings.Global.NumberFormat); }
                }

                CSGrid.RefreshGrid();
            }

            PushFocus();

            return Done;
        }

        /// <summary>
        /// Linear scan of T by ID; returns null when no row has that ID.
        /// </summary>
        private DataRow GetRow(int Id)
        {
            foreach (DataRow R in T.Rows)
            {
                if ((int)R["ID"] == Id)
                {
                    return R;
                }
            }

            return null;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds with the existing periods. With none, BuildReportAsync reports "No periods
            // !".
            BuildReportAsync();
        }

        /// <summary>
        /// Switching between quantity and amount only redraws the graph; the grid is unchanged.
        /// </summary>
        private void QAChecked(object sender, RoutedEventArgs e)
        {
            FillGraphData();
        }

        /// <summary>
        /// The period is chosen from the current cell's column. If the cursor is on NAME or BLANK,
        /// no period matches and no dialog opens.
        /// </summary>
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            if (CSGrid.HasRows())
            {
                DataRow R = CSGrid.GetCurrentDataRow();
                DGridColumn C = CSGrid.GetCurrentCell().Column;
                ReportPeriod P = null;

                foreach (ReportPeriod p in Periods)
                {
                    if (p.QuantityField == C.FieldName || p.AmountField == C.FieldName)
                    {
                        P = p;
                        break;
                    }
                }

                if (P != null)
                {
                    try
                    {
                        ReportParams Params = new ReportParams();
                        // The row ID is an account in item mode and goods in account mode, so the
                        // fixed and per-row sides of Params swap.
                        if(IsItem)
                        {
                            Params.Goods = Goods.ID;
                            Params.GoodsName = Goods.EntityName.Trim();
                            Params.Account = (int)R["ID"];
                            Params.AccountName = ((string)R["NAME"]).Trim();
                        }
                        else
                        {
                            Params.Account = Account.ID;
                            Params.AccountName = Account.EntityName.Trim();
                            Params.Goods = (int)R["ID"];
                            Params.GoodsName = ((string)R["NAME"]).Trim();
                        }
                        Params.Location = Location;
                        // Passes the displayed location name, which reads "All" when Location is 0
                        // from the menu.
                        Params.LocationName = LocationName.Text.Trim();
                        Params.From = P.From;
                        Params.To = P.To;
                        Params.Document = GetDocument();
                        Params.IsReady = true;
                        GATransactions GAT = new GATransactions();
                        GAT.Params = Params;
                        GAT.Owner = this;
                        GAT.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }

            PushFocus();
        }
        #endregion  //  Quantity and Amount
    }
}
