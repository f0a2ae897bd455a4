/*
 * Reports sales, cost and margin per good and shows them as a group tree, a company list or a flat
 * item list. A full run empties ONEX.EXTABLE, loads groups, companies, salesmen and inventory
 * goods, and calls ONEX.FIFOISSUE once per good for the chosen location, keeping its STOCK and
 * PRESENT outputs. DrawReportAsync then sums EXTABLE lines per good for the period, PrepareTables
 * rolls those sums into groups, their ancestors and companies, and FillTable writes the rows bound
 * to MarginsGrid. Redraws, expand toggles and the salesman, negative-stock and count panels all
 * reuse the tables loaded by that run.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Locations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for FIFOMargin.xaml
    /// </summary>
    public partial class FIFOMargin : Window
    {
        public int location;
        /// <summary>
        /// Display table bound to MarginsGrid; it is cleared and refilled on every draw, with rows
        /// added in screen order by GetNewRow through ExpandGroup and AddItemRow.
        /// </summary>
        private DataTable t;
        /// <summary>
        /// Inventory goods loaded by InitAsync, with the STOCK and PRESENT values returned by
        /// ONEX.FIFOISSUE written back into each row; it stays null until the first run and feeds
        /// the margin, negative-stock and count views.
        /// </summary>
        private DataTable items;
        /// <summary>
        /// Goods groups with a PARENT link and an int EXPAND flag (0 collapsed, 1 expanded);
        /// AddFields adds COST, SALES and MARGIN columns, which PrepareTables zeroes and
        /// accumulates on each draw.
        /// </summary>
        private DataTable groups;
        /// <summary>
        /// Goods companies, shaped like groups but with no PARENT link, so they form a flat list.
        /// </summary>
        private DataTable companies;
        /// <summary>
        /// Per-good sums from the latest DrawReportAsync query, one row per GOODS id; GetResultRow
        /// searches it linearly.
        /// </summary>
        private DataTable result;
        /// <summary>
        /// Salesmen ordered by name; this order also sets the row order of the salesman summary.
        /// </summary>
        private DataTable salesman;
        /// <summary>
        /// Per-salesman sums from SalesmanReportAsync, matched to names by ShowSMRows.
        /// </summary>
        private DataTable salesmanresult;
        /// <summary>
        /// Rows of the negative stock panel, rebuilt by Negative_Click.
        /// </summary>
        private DataTable negativelist;
        /// <summary>
        /// Rows of the salesman summary panel, rebuilt by ShowSMRows.
        /// </summary>
        private DataTable smt;
        /// <summary>
        /// Rows of the count panel in descending percent order, rebuilt by SortRows.
        /// </summary>
        private DataTable rect;
        /// <summary>
        /// Per-good sums and signed line counts from CountReportAsync.
        /// </summary>
        private DataTable countresult;
        /// <summary>
        /// Count rows joined to goods names by ShowCountRows; SortRows sets their Percent and
        /// reorders them.
        /// </summary>
        private List<GeneralClass> rows;
        /// <summary>
        /// Footer totals shared by all three report methods; each method resets them to zero before
        /// summing its own results.
        /// </summary>
        private decimal stotal = 0, ctotal = 0, mtotal = 0;
        /// <summary>
        /// Single colour object that RowColor overwrites and returns for every coloured cell.
        /// </summary>
        private DGridRowColor GridRowColor;
        /// <summary>
        /// Layout of the main grid: "G" group tree, "C" company list, "I" flat item list;
        /// Mode_Checked sets it from the radio buttons.
        /// </summary>
        private string drawMode = "G";
        /// <summary>
        /// Choices for SCombo; the last entry, ID 0 named "(All)", turns off the salesman filter in
        /// DrawReportAsync.
        /// </summary>
        private ObservableCollection<GeneralClass> saleslist;
        /// <summary>
        /// processing is true while InitAsync runs, stop asks its per-good loop to halt, and
        /// started becomes true after the first run and gates the redraw handlers.
        /// </summary>
        private bool processing = false, stop = false, started = false;
        public FIFOMargin()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The data tables are built before the grids because each Start*Grid method binds its grid
        /// to one of them through BrowseTable, so t, smt, negativelist and rect must already exist.
        /// The three side panels start hidden and are opened by the salesman, negative and count
        /// buttons.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GridRowColor = new DGridRowColor();
                // Columns whose cells RowColor may recolour.
                GridRowColor.Targets.Add("NAME");
                GridRowColor.Targets.Add("CODE");
                GridRowColor.Targets.Add("UNIT");
                GridRowColor.Targets.Add("CODE");
                GridRowColor.Targets.Add("QUANTITY");
                GridRowColor.Targets.Add("SALES");
                GridRowColor.Targets.Add("COST");
                GridRowColor.Targets.Add("MARGIN");
                GridRowColor.Targets.Add("MARGINP");
                GridRowColor.Targets.Add("MARGINPS");
                GridRowColor.Targets.Add("PERCENT");
                AddContextMenu();
                Company.Content = Settings.Global.Manufacturers;
                BuildTable();
                BuildSMTable();
                BuildNegativeTable();
                BuildCountTable();
                StartGrid();
                StartSMGrid();
                StartNGrid();
                StartCGrid();
                SalesmanBorder.Visibility = Visibility.Hidden;
                NegativeBorder.Visibility = Visibility.Hidden;
                CountBorder.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                _ = ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        /// <summary>
        /// Returns keyboard focus to the main grid after dialogs, redraws and cancelled exits.
        /// </summary>
        public void PushFocus()
        {
            MarginsGrid.Focus();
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
        /// Closes only after a Yes answer; any other answer keeps the window open and returns focus
        /// to the grid.
        /// </summary>
        public void ExitWindow()
        {
            if ((AlertBox.MessageBoxEx(this.Title + "\nAre you sure you want to exit !", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question)) == MessageBoxResult.Yes)
                this.Close();
            else
                PushFocus();
        }
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// The dialog receives the current location through RetParams and writes the user's choice
        /// back into the same ReturnValue object; a cancelled dialog leaves location and its label
        /// unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue rval = new ReturnValue();
            LocationSelection locationSelection = new LocationSelection();
            rval.ID = location;
            locationSelection.RetParams = rval;
            locationSelection.Owner = this;
            locationSelection.ShowDialog();
            if (!rval.Cancelled)
            {
                SetLocation(rval);
            }
        }
        public void SetLocation(ReturnValue R)
        {
            location = R.ID;
            LocationName.Text = R.Name;
        }
        /// <summary>
        /// Builds the right-click menu on the location control; both items route to Menu_Click,
        /// which tells them apart by their Tag string.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter fontConverter = new FontFamilyConverter();
            ContextMenu contextMenu = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = "Select a Location";
            mi.FontFamily = (FontFamily)fontConverter.ConvertFromString(CommonProperties.FontFamily);
            mi.Tag = "Select";
            mi.Click += Menu_Click;
            contextMenu.Items.Add(mi);
            mi = new MenuItem();
            mi.Header = "Select All Locations";
            mi.FontFamily = (FontFamily)fontConverter.ConvertFromString(CommonProperties.FontFamily);
            mi.Tag = "All";
            mi.Click += new RoutedEventHandler(Menu_Click);
            contextMenu.Items.Add(mi);
            ChangeLocation.ContextMenu = contextMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // The Tag decides the action: "Select" opens the location dialog, and any other tag
            // sets location 0 with the name "All".
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }
        /// <summary>
        /// ROWTYPE is "GG" for group or company rows and "GO" for item rows, OUTER is "Y" for
        /// top-level rows, EXPAND holds the icon text "Expand", "Contract" or "None", GROUP holds
        /// the group or company id read back when the icon is clicked, and MARGINP and MARGINPS
        /// hold the cost-based and sales-based margin percentages.
        /// </summary>
        public void BuildTable()
        {
            t = new DataTable();
            DataColumn c = new DataColumn("ROWTYPE");
            c.DataType = typeof(string);
            t.Columns.Add(c);
            c = new DataColumn("BOLD");
            c.DataType = typeof(string);
            t.Columns.Add(c);
            c = new DataColumn("OUTER");
            c.DataType = typeof(string);
            t.Columns.Add(c);
            c = new DataColumn("EXPAND");
            c.DataType = typeof(string);
            t.Columns.Add(c);
            c = new DataColumn("GROUP");
            c.DataType = typeof(int);
            t.Columns.Add(c);
            c = new DataColumn("GOODS");
            c.DataType = typeof(int);
            t.Columns.Add(c);
            c = new DataColumn("TYPE");
            c.DataType = typeof(string);
            t.Columns.Add(c);
            c = new DataColumn("NAME");
            c.DataType = typeof(string);
            t.Columns.Add(c);
            c = new DataColumn("CODE");
            c.DataType = typeof(string);
            t.Columns.Add(c);
            c = new DataColumn("UNIT");
            c.DataType = typeof(string);
            t.Columns.Add(c);
            c = new DataColumn("QUANTITY");
            c.DataType = typeof(decimal);
            t.Columns.Add(c);
            c = new DataColumn("COST");
            c.DataType = typeof(decimal);
            t.Columns.Add(c);
            c = new DataColumn("SALES");
            c.DataType = typeof(decimal);
            t.Columns.Add(c);
            c = new DataColumn("MARGIN");
            c.DataType = typeof(decimal);
            t.Columns.Add(c);
            c = new DataColumn("MARGINP");
            c.DataType = typeof(decimal);
            t.Columns.Add(c);
            c = new DataColumn("MARGINPS");
            c.DataType = typeof(decimal);
            t.Columns.Add(c);
            c = new DataColumn("BLANK");
            c.DataType = typeof(string);
            t.Columns.Add(c);
        }
        /// <summary>
        /// Backing table of the salesman summary grid: name plus summed sales, cost and margin.
        /// </summary>
        private void BuildSMTable()
        {
            smt = new DataTable();
            DataColumn c = new DataColumn("NAME");
            c.DataType = typeof(string);
            smt.Columns.Add(c);
            c = new DataColumn("SALES");
            c.DataType = typeof(decimal);
            smt.Columns.Add(c);
            c = new DataColumn("COST");
            c.DataType = typeof(decimal);
            smt.Columns.Add(c);
            c = new DataColumn("MARGIN");
            c.DataType = typeof(decimal);
            smt.Columns.Add(c);
        }
        /// <summary>
        /// Backing table of the negative stock grid, with one row per good whose STOCK came back
        /// below zero.
        /// </summary>
        private void BuildNegativeTable()
        {
            negativelist = new DataTable();
            DataColumn c = new DataColumn("NAME");
            c.DataType = typeof(string);
            negativelist.Columns.Add(c);
            c = new DataColumn("CODE");
            c.DataType = typeof(string);
            negativelist.Columns.Add(c);
            c = new DataColumn("UNIT");
            c.DataType = typeof(string);
            negativelist.Columns.Add(c);
            c = new DataColumn("QUANTITY");
            c.DataType = typeof(decimal);
            negativelist.Columns.Add(c);
        }
        /// <summary>
        /// Backing table of the count grid; SortRows fills it in descending percent order.
        /// </summary>
        private void BuildCountTable()
        {
            rect = new DataTable();
            DataColumn c = new DataColumn("NAME");
            c.DataType = typeof(string);
            rect.Columns.Add(c);
            c = new DataColumn("CODE");
            c.DataType = typeof(string);
            rect.Columns.Add(c);
            c = new DataColumn("UNIT");
            c.DataType = typeof(string);
            rect.Columns.Add(c);
            c = new DataColumn("QUANTITY");
            c.DataType = typeof(decimal);
            rect.Columns.Add(c);
            c = new DataColumn("SALES");
            c.DataType = typeof(decimal);
            rect.Columns.Add(c);
            c = new DataColumn("COST");
            c.DataType = typeof(decimal);
            rect.Columns.Add(c);
            c = new DataColumn("MARGIN");
            c.DataType = typeof(decimal);
            rect.Columns.Add(c);
            c = new DataColumn("RECORDS");
            c.DataType = typeof(int);
            rect.Columns.Add(c);
            c = new DataColumn("PERCENT");
            c.DataType = typeof(decimal);
            rect.Columns.Add(c);
        }
        /// <summary>
        /// Creates a row with neutral defaults and adds it to t at once, so rows appear in the
        /// order callers create them; callers then overwrite only the fields they need. Outer is
        /// "Y" for top-level rows.
        /// </summary>
        public DataRow GetNewRow(string Outer = "N")
        {
            DataRow R = t.NewRow();
            R["ROWTYPE"] = "XX";
            R["BOLD"] = "N";
            R["OUTER"] = Outer;
            R["EXPAND"] = "None";
            R["GROUP"] = 0;
            R["GOODS"] = 0;
            R["TYPE"] = "";
            R["NAME"] = "";
            R["CODE"] = "";
            R["UNIT"] = "";
            R["QUANTITY"] = 0;
            R["COST"] = 0;
            R["SALES"] = 0;
            R["MARGIN"] = 0;
            R["MARGINP"] = 0;
            R["MARGINPS"] = 0;
            R["BLANK"] = "";
            t.Rows.Add(R);
            return R;
        }
        /// <summary>
        /// Disables the grid panel while a query or rebuild runs, so expand icons and panel buttons
        /// cannot fire while t is half filled.
        /// </summary>
        private void StartWait()
        {
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            GridPanel.IsEnabled = false;
        }
        private void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
        }
        /// <summary>
        /// The button is disabled before the run starts, so a second click cannot launch a
        /// concurrent InitAsync.
        /// </summary>
        private void Valuation_Click(object sender, RoutedEventArgs e)
        {
            ProceedButton.IsEnabled = false;
            _ = InitAsync();
        }
        /// <summary>
        /// Full run: clears EXTABLE, reloads lookup tables and goods, runs ONEX.FIFOISSUE per good,
        /// then draws the report on the same connection. It returns true only when that drawing
        /// succeeds. A cancelled run still draws, using the goods processed before the stop.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            int counter = 0;
            bool done = false;
            // Start time for the elapsed-time text shown after a successful run.
            DateTime begintime = DateTime.Now;
            SqlConnection sqlCon = null;
            try
            {
                processing = true;
                stop = false;
                MWait.Visibility = Visibility.Visible;
                MWait.StartWait();
                GName.Text = "";
                // EXTABLE is emptied before the per-good procedure calls; DrawReportAsync,
                // SalesmanReportAsync and CountReportAsync all read it later, joined to
                // ONEX.TRANS.
                string sql = "DELETE FROM ONEX.EXTABLE; ";
                sqlCon = await ConnectionString.GetConnectionAsync();
                SqlCommand cmd = new SqlCommand(sql, sqlCon);
                // A zero timeout lets each command wait without limit, which covers the long
                // per-good loop and the summing queries.
                cmd.CommandTimeout = 0;
                await cmd.ExecuteNonQueryAsync();
                sql = "SELECT 0 AS EXPAND, ID, NAME, PARENT FROM ONEX.GOODSGROUP; ";
                cmd.CommandText = sql;
                groups = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
                sql = "SELECT 0 AS EXPAND, ID, NAME FROM ONEX.GOODSCOMPANY; ";
                cmd.CommandText = sql;
                companies = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
                // Must follow loading groups and companies, because AddFields adds its columns to
                // those newly loaded tables; each run loads fresh tables, so each table gets the
                // columns once.
                AddFields();
                sql = "SELECT ID, NAME FROM ONEX.SALESMAN ORDER BY NAME; ";
                cmd.CommandText = sql;
                salesman = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
                saleslist = new ObservableCollection<GeneralClass>(); ;
                foreach (DataRow R in salesman.Rows)
                {
                    saleslist.Add(new GeneralClass() { ID = (int)R["ID"], Name = (string)R["NAME"] });
                }
                // ID 0 "(All)" is appended last and selected below, so the default report covers
                // every salesman.
                saleslist.Add(new GeneralClass() { ID = 0, Name = "(All)" });
                // Setting the index raises Salesman_Changed, which redraws only once started is
                // true.
                SCombo.ItemsSource = saleslist;
                SCombo.SelectedIndex = saleslist.Count - 1;
                // Subtracting CONVERSION from itself gives zero-valued STOCK, COST, SALES and
                // MARGIN columns with the type of CONVERSION, and PRESENT starts as 'N'. These act
                // as writable slots filled below, and later code reads STOCK as decimal. Only
                // goods with INVENTORY = 'Y' are loaded, ordered by name.
                sql = "SELECT G.ID, G.NAME, G.CODE, G.GOODSGROUP, G.GOODSCOMPANY, U.UNIT, U.CONVERSION - U.CONVERSION AS STOCK, 'N' AS PRESENT, U.CONVERSION - U.CONVERSION AS COST, U.CONVERSION - U.CONVERSION AS SALES, U.CONVERSION - U.CONVERSION AS MARGIN FROM ONEX.GOODS AS G INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID WHERE G.INVENTORY = 'Y' ORDER BY G.NAME; ";
                cmd.CommandText = sql;
                items = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
                if (items.Rows.Count > 0)
                {
                    // The single command object is reused for every good; its parameters are
                    // cleared and re-added on each pass, so no output value from the previous good
                    // carries over.
                    sql = "EXEC ONEX.FIFOISSUE @OPERATOR, @SESSION, @LOCATION, @GOODS, @STOCK OUTPUT, @PRESENT OUTPUT; ";
                    cmd.CommandText = sql;
                    foreach (DataRow R in items.Rows)
                    {
                        // Stop_Click sets this flag. The loop checks it once per good, so the
                        // procedure call in progress finishes before the loop exits.
                        if (stop)
                            break;
                        GName.Text = "Processing " + (string)R["NAME"] + " . . .";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@LOCATION", location);
                        cmd.Parameters.AddWithValue("@GOODS", (int)R["ID"]);
                        // @STOCK is an output of type decimal(18,4) and @PRESENT a one-character
                        // output.
                        cmd.Parameters.Add("@STOCK", SqlDbType.Decimal);
                        cmd.Parameters["@STOCK"].Direction = ParameterDirection.Output;
                        cmd.Parameters["@STOCK"].Precision = 18;
                        cmd.Parameters["@STOCK"].Scale = 4;
                        cmd.Parameters.Add("@PRESENT", SqlDbType.Char, 1);
                        cmd.Parameters["@PRESENT"].Direction = ParameterDirection.Output;
                        await cmd.ExecuteNonQueryAsync();
                        // Both outputs are written back into the goods row. GetResultRow later
                        // shows a good only when PRESENT is "Y" and STOCK is zero or more, and
                        // Negative_Click lists the goods whose STOCK is below zero.
                        R["PRESENT"] = (string)cmd.Parameters["@PRESENT"].Value;
                        R["STOCK"] = (decimal)cmd.Parameters["@STOCK"].Value;
                        counter++;
                        // Integer division truncates before formatting: after 1 of 3 goods, 100 /
                        // 3 = 33, shown as "33.00% complete".
                        Progress.Text = ((counter * 100) / items.Rows.Count).ToString("F2") + "% complete";
                    }
                }
                // The open connection is passed so that DrawReportAsync reuses it and leaves
                // closing to the finally block below.
                done = await DrawReportAsync(sqlCon);
                // StopWait inside DrawReportAsync re-enabled the grid; it is disabled again until
                // OK_Click hides the progress panel.
                GridPanel.IsEnabled=false;
            }
            catch (Exception ex)
            {
                done = false;
                _ = ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(sqlCon);
                MWait.StopWait();
                MWait.Visibility = Visibility.Collapsed;
                CancelButton.Visibility = Visibility.Collapsed;
                OKButton.Visibility = Visibility.Visible;
                // stop is still set here when the loop broke early, so a cancelled run reports
                // cancellation even though a report was drawn.
                if (stop)
                {
                    StatusBox.Text = "Cancelled processing !";
                    GName.Text = "Cancelled processing !";
                }
                else
                {
                    GName.Text = (done ? "Process completed successfully." : "Process failed !");
                    StatusBox.Text = (done ? Utility.GetUpdatedTime() : "");
                    // Refresh is enabled only after a successful run, because it redraws from the
                    // goods data this run loaded.
                    Refresh.IsEnabled = (done ? true : false);
                    if (done)
                    {
                        // TimeSpan.Hours wraps at 24. A run of 3725 seconds shows "01:02:05".
                        TimeSpan timeSpan = (DateTime.Now - begintime);
                        Progress.Text = "Elapsed Time : " + TwoDigit(timeSpan.Hours) + ":" + TwoDigit(timeSpan.Minutes) + ":" + TwoDigit(timeSpan.Seconds);
                    }
                }
                // The flags are reset for the next run. started is set even after a failure, so
                // filter, salesman and mode changes redraw from now on.
                processing = false;
                stop = false;
                started = true;
            }
            MarginsGrid.Reset();
            PushFocus();
            return done;
        }
        /// <summary>
        /// Left-pads single digits with a zero: 7 gives "07", and 12 stays "12".
        /// </summary>
        private string TwoDigit(int number)
        {
            return ((number < 10) ? "0" : "") + number.ToString();
        }
       
        /// <summary>
        /// While InitAsync runs, this only asks its loop to stop. Otherwise it offers to exit. If
        /// the user declines, stop stays true until the next InitAsync clears it at the start.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            stop = true;
            if(!processing)
                ExitWindow();
        }
        /// <summary>
        /// Closes the progress panel shown during InitAsync and hands the main grid back to the
        /// user.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ValueBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
        }
        /// <summary>
        /// Rebuilds the main grid from EXTABLE for the current period, salesman and notes choice,
        /// then runs the group roll-ups and the row filling on a thread-pool thread. A passed
        /// connection is used and left open for its caller; otherwise one is opened here and closed
        /// here. Footers are updated only on success.
        /// </summary>
        public async Task<bool> DrawReportAsync(SqlConnection passedConnection = null)
        {
            bool success = false;
            stotal = 0;
            ctotal = 0;
            mtotal = 0;
            StartWait();
            t.Rows.Clear();
            SqlConnection sqlCon = null;
            try
            {
                // A From date after the To date raises an exception. The catch below shows it, and
                // the method returns false before any query runs.
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw (new DorlenoException("Invalid Period !"));
                }
                if (passedConnection != null)
                {
                    sqlCon = passedConnection;
                }
                else
                {
                    sqlCon = await ConnectionString.GetConnectionAsync();
                }
                // Selected entry of saleslist; ID 0 is "(All)" and adds no salesman clause.
                int salesmanid = saleslist[SCombo.SelectedIndex].ID;
                // Lines on documents 7 and 8 are added and all other included lines subtracted, so
                // a good with 10 units on a document 7 line and 2 on a document 9 line gets
                // QUANTITY 8. With Notes checked, documents 7 through 9 are included, otherwise
                // only 7. The salesman clause and its parameter are added only for a nonzero id.
                SqlCommand cmd = new SqlCommand("SELECT E.GOODS, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.DQUANTITY, -1 * E.DQUANTITY)) AS QUANTITY, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.DAMOUNT, -1 * E.DAMOUNT)) AS SALES, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.COST, -1 * E.COST)) AS COST, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.MARGIN, -1 * E.MARGIN)) AS MARGIN FROM ONEX.EXTABLE AS E INNER JOIN ONEX.TRANS AS T ON E.TRANS = T.ID WHERE T.DATE >= @FROM AND T.DATE <= @TO AND " + (Notes.IsChecked == true ? "T.DOCUMENT >= 7 AND T.DOCUMENT <= 9" : "T.DOCUMENT = 7") + (salesmanid > 0 ? " AND T.SALESMAN = @SALESMAN" : "") + " GROUP BY E.GOODS "
                    , sqlCon);
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
                cmd.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
                if (salesmanid > 0)
                    cmd.Parameters.AddWithValue("@SALESMAN", salesmanid);
                DataTable list = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
                result = list;
                // PrepareTables must finish before FillTable, because FillTable copies the group
                // and company totals that PrepareTables computes.
                success = await PrepareTablesAsync();
                if (success)
                {
                    success = await FillTableAsync();
                }
            }
            catch (Exception ex)
            {
                success = false;
                _ = ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // A connection passed in belongs to the caller, which closes it.
                if (passedConnection == null)
                    ConnectionString.CloseConnection(sqlCon);
                StopWait();
            }
            if (success)
            {
                // The totals add every row of result, whether or not GetResultRow later shows that
                // good in the grid.
                foreach (DataRow R in result.Rows)
                {
                    stotal += (decimal)R["SALES"];
                    ctotal += (decimal)R["COST"];
                    mtotal += (decimal)R["MARGIN"];
                }
                MarginsGrid.SetFooter("SALES", stotal.ToString(Settings.Global.NumberFormat));
                MarginsGrid.SetFooter("COST", ctotal.ToString(Settings.Global.NumberFormat));
                MarginsGrid.SetFooter("MARGIN", mtotal.ToString(Settings.Global.NumberFormat));
            }
            MarginsGrid.Reset();
            PushFocus();
            return success;
        }
        /// <summary>
        /// Runs PrepareTables on a thread-pool thread while StartWait keeps the grid panel
        /// disabled.
        /// </summary>
        public Task<bool> PrepareTablesAsync()
        {
            return Task.Run(() => { return PrepareTables(); });
        }
        /// <summary>
        /// Group and company totals are reset to zero on each draw, so sums do not build up across
        /// redraws. This also replaces the DBNull values that AddFields leaves, which the decimal
        /// casts in UpdateGroupValues need. Then each good with PRESENT "Y" and STOCK of zero or
        /// more is added to its group chain and to its company. Always returns true.
        /// </summary>
        private bool PrepareTables()
        {
            foreach (DataRow R in groups.Rows)
            {
                R["COST"] = 0;
                R["SALES"] = 0;
                R["MARGIN"] = 0;
            }
            foreach (DataRow R in companies.Rows)
            {
                R["COST"] = 0;
                R["SALES"] = 0;
                R["MARGIN"] = 0;
            }
            if (items != null)
            {
                foreach (DataRow R in items.Rows)
                {
                    if ((string)R["PRESENT"] == "Y" && (decimal)R["STOCK"] >= 0)
                    {
                        UpdateGroup(R);
                        UpdateCompany(R);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// A DBNull group becomes 0 in the goods row, and so does a group id not found in groups.
        /// FillTable in group mode lists goods with group 0 at the top level, so these goods still
        /// appear.
        /// </summary>
        private void UpdateGroup(DataRow i)
        {
            if (i["GOODSGROUP"] == DBNull.Value)
            {
                i["GOODSGROUP"] = 0;
            }
            int goodsGroup = (int)i["GOODSGROUP"];
            if (goodsGroup > 0)
            {
                DataRow G = GetGroupRow(goodsGroup);
                if (G != null)
                {
                    UpdateGroupValues(i, G);
                    // After the good's own group has its sums, each ancestor group gets them too.
                    BubbleGroup(i, G);
                }
                else
                {
                    i["GOODSGROUP"] = 0;
                }
            }
        }
        /// <summary>
        /// Linear search by ID; returns null when no group has that id.
        /// </summary>
        private DataRow GetGroupRow(int groupId)
        {
            foreach (DataRow G in groups.Rows)
            {
                if ((int)G["ID"] == groupId)
                {
                    return G;
                }
            }
            return null;
        }
        /// <summary>
        /// Adds a good's result sums to a group or company row; both tables carry COST, SALES and
        /// MARGIN. A good with no EXTABLE lines in the period has no result row and adds nothing.
        /// </summary>
        private void UpdateGroupValues(DataRow i, DataRow g)
        {
            DataRow res = GetResultRow(i);
            if (res != null)
            {
                g["COST"] = (decimal)g["COST"] + (decimal)res["COST"];
                g["SALES"] = (decimal)g["SALES"] + (decimal)res["SALES"];
                g["MARGIN"] = (decimal)g["MARGIN"] + (decimal)res["MARGIN"];
            }
        }
        /// <summary>
        /// Walks PARENT links upward and adds the same good to every ancestor. A good in group 5
        /// whose parent is 2 is added to 5 by UpdateGroup, then to 2 here, and the walk ends when
        /// PARENT is DBNull or names no group. PARENT links must not form a cycle, or the recursion
        /// never ends.
        /// </summary>
        private void BubbleGroup(DataRow i, DataRow g)
        {
            if (g["PARENT"] != DBNull.Value)
            {
                DataRow G = GetGroupRow((int)g["PARENT"]);
                if (G != null)
                {
                    UpdateGroupValues(i, G);
                    BubbleGroup(i, G);
                }
            }
        }
        /// <summary>
        /// Same pattern as UpdateGroup, but companies have no hierarchy, so nothing bubbles upward
        /// and an unknown id resets the good to company 0.
        /// </summary>
        private void UpdateCompany(DataRow i)
        {
            if (i["GOODSCOMPANY"] == DBNull.Value)
            {
                i["GOODSCOMPANY"] = 0;
            }
            int goodsCompany = (int)i["GOODSCOMPANY"];
            if (goodsCompany > 0)
            {
                DataRow G = GetCompanyRow(goodsCompany);
                if (G != null)
                {
                    UpdateGroupValues(i, G);
                }
                else
                {
                    i["GOODSCOMPANY"] = 0;
                }
            }
        }
        /// <summary>
        /// Linear search by ID; returns null when no company has that id.
        /// </summary>
        private DataRow GetCompanyRow(int companyId)
        {
            foreach (DataRow G in companies.Rows)
            {
                if ((int)G["ID"] == companyId)
                {
                    return G;
                }
            }
            return null;
        }
        /// <summary>
        /// Redraws on the UI thread from the existing group, company and result data, without
        /// querying. It runs after an expand or collapse toggle, so the totals from the last
        /// PrepareTables are reused.
        /// </summary>
        public void ReBuildReport()
        {
            t.Rows.Clear();
            FillTable();
            MarginsGrid.RefreshGrid();
        }
        /// <summary>
        /// Thread-pool wrapper for FillTable, used by DrawReportAsync.
        /// </summary>
        public Task<bool> FillTableAsync()
        {
            return Task.Run(() => { return FillTable(); });
        }
        /// <summary>
        /// Returns the result row for a goods row, or null when no row matches or when the good is
        /// excluded because PRESENT is not "Y" or STOCK is negative. Every path that adds item rows
        /// goes through here, so the exclusion holds in every layout.
        /// </summary>
        private DataRow GetResultRow(DataRow ir)
        {
            DataRow Res = null;
            foreach (DataRow R in result.Rows)
            {
                if ((int)R["GOODS"] == (int)ir["ID"] && (string)ir["PRESENT"] == "Y" && (decimal)ir["STOCK"] >= 0)
                {
                    Res = R;
                    break;
                }
            }
            return Res;
        }
        /// <summary>
        /// Writes display rows into t in screen order. Flat mode adds every shown good at level 0.
        /// Group mode starts from groups with PARENT 0, and company mode from every company,
        /// recursing through ExpandGroup. Goods with no group or company (DBNull or 0) follow at
        /// the top level.
        /// </summary>
        public bool FillTable() //synchronous 
        {
            if (drawMode == "I")
            {
                if (items != null)
                {
                    foreach (DataRow R in items.Rows)
                    {
                        DataRow Res = GetResultRow(R);
                        if (Res != null)
                        {
                            AddItemRow(R, Res, 0);
                        }
                    }
                }
            }
            else
            {
                if (drawMode == "C")
                {
                    foreach (DataRow R in companies.Rows)
                    {
                        ExpandGroup(R, 0);
                    }
                }
                else
                {
                    foreach (DataRow R in groups.Rows)
                    {
                        // Only root groups start the recursion; ExpandGroup reaches the child
                        // groups.
                        if ((int)R["PARENT"] == 0)
                        {
                            ExpandGroup(R, 0);
                        }
                    }
                }
                if (items != null)
                {
                    foreach (DataRow R in items.Rows)
                    {
                        // The test follows drawMode: the group id in "G" mode, the company id in
                        // "C" mode.
                        if ((drawMode == "G") ? (R["GOODSGROUP"] == DBNull.Value || (int)R["GOODSGROUP"] == 0) : (R["GOODSCOMPANY"] == DBNull.Value || (int)R["GOODSCOMPANY"] == 0))
                        {
                            DataRow Res = GetResultRow(R);
                            if (Res != null)
                            {
                                AddItemRow(R, Res, 0);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Five spaces per level, so level 2 gives ten spaces before the name.
        /// </summary>
        public string GetPrefix(int Level)
        {
            if (Level > 0)
                return new string(' ', Level * 5);
            return "";
        }
        /// <summary>
        /// Adds a row for the group or company. When its EXPAND flag is 1, it recurses into child
        /// groups (group mode only) and then lists its own goods one level deeper. A collapsed row
        /// still shows totals that PrepareTables rolled up from all descendants.
        /// </summary>
        public void ExpandGroup(DataRow g, int level)
        {
            int expand = (int)g["EXPAND"];
            int Id = (int)g["ID"];
            string prefix = GetPrefix(level);
            // Only level 0 rows are marked OUTER.
            DataRow grow = GetNewRow(level == 0 ? "Y" : "N");
            grow["ROWTYPE"] = "GG";
            // Icon text for the row; ProcessIconData ignores rows whose EXPAND is "None".
            grow["EXPAND"] = (expand == 1 ? "Contract" : "Expand");
            grow["GROUP"] = g["ID"];
            grow["NAME"] = prefix + g["NAME"].ToString();
            grow["COST"] = g["COST"];
            grow["SALES"] = g["SALES"];
            grow["MARGIN"] = g["MARGIN"];
            // Cost-based percent: a margin of 20 on a cost of 80 gives 25. A cost of zero or less
            // leaves the cell DBNull instead of dividing.
            if ((decimal)grow["COST"] > 0)
            {
                grow["MARGINP"] = (decimal)grow["MARGIN"] * 100 / (decimal)grow["COST"];
            }
            else
            {
                grow["MARGINP"] = DBNull.Value;
            }
            // Sales-based percent: a margin of 20 on sales of 100 gives 20. Sales of zero or less
            // leave DBNull.
            if ((decimal)grow["SALES"] > 0)
            {
                grow["MARGINPS"] = (decimal)grow["MARGIN"] * 100 / (decimal)grow["SALES"];
            }
            else
            {
                grow["MARGINPS"] = DBNull.Value;
            }
            if (expand == 1)
            {
                // Children sit one level deeper, which indents their names five more spaces.
                level++;
                if (drawMode == "G")
                {
                    foreach (DataRow R in groups.Rows)
                    {
                        if ((int)R["PARENT"] == Id)
                        {
                            ExpandGroup(R, level);
                        }
                    }
                }
                if (items != null)
                {
                    foreach (DataRow R in items.Rows)
                    {
                        // A GOODSGROUP or GOODSCOMPANY still holding DBNull matches no Id.
                        if (((drawMode == "G") ? R["GOODSGROUP"] : R["GOODSCOMPANY"]) is int gid && gid == Id)
                        {
                            DataRow Res = GetResultRow(R);
                            if (Res != null)
                            {
                                AddItemRow(R, Res, level);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds a "GO" row for a good, with name, code and unit from the goods row and sums from
        /// the result row. EXPAND keeps "None" from GetNewRow, so clicks on an item row's icon cell
        /// do nothing. The percentages follow the same rules as in ExpandGroup.
        /// </summary>
        public void AddItemRow(DataRow i, DataRow r, int level)
        {
            string prefix = GetPrefix(level);
            DataRow trow = GetNewRow(level == 0 ? "Y" : "N");
            trow["ROWTYPE"] = "GO";
            trow["GOODS"] = r["GOODS"];
            trow["NAME"] = prefix + i["NAME"].ToString();
            trow["CODE"] = i["CODE"];
            trow["UNIT"] = i["UNIT"];
            trow["QUANTITY"] = r["QUANTITY"];
            trow["COST"] = r["COST"];
            trow["SALES"] = r["SALES"];
            trow["MARGIN"] = r["MARGIN"];
            if ((decimal)trow["COST"] > 0)
            {
                trow["MARGINP"] = (decimal)trow["MARGIN"] * 100 / (decimal)trow["COST"];
            }
            else
            {
                trow["MARGINP"] = DBNull.Value;
            }
            if ((decimal)trow["SALES"] > 0)
            {
                trow["MARGINPS"] = (decimal)trow["MARGIN"] * 100 / (decimal)trow["SALES"];
            }
            else
            {
                trow["MARGINPS"] = DBNull.Value;
            }
        }
        #region Data-Grid
        /// <summary>
        /// Defines the main grid's columns, each bound by FieldName to a column of t. It then hooks
        /// the bold-row, row-colour and icon-click callbacks and binds t as the data source. Start
        /// is called last, after all columns and callbacks are set.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.IconBox, MarginsGrid);
            column.Header = "";
            column.FieldName = "EXPAND";
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            column.VerticalContentAlignment = VerticalAlignment.Center;
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.CheckBox, MarginsGrid);
            column.Header = "I";
            column.Footer = "";
            column.ToolTip = "Item";
            column.FieldName = "ROWTYPE"; ;
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            // The item column ticks "GO" rows only.
            column.GetBool = delegate (string t)
            {
                if (t == "GO") return true; else return false;
            };
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Particulars";
            column.Footer = "";
            column.FieldName = "NAME";
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "CODE";
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.Footer = "";
            column.FieldName = "UNIT";
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.Footer = "";
            column.FieldName = "QUANTITY";
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Sales";
            column.ToolTip = "Sale Value";
            column.Footer = "";
            column.FieldName = "SALES";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Cost";
            column.Footer = "";
            column.FieldName = "COST";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Margin";
            column.Footer = "";
            column.FieldName = "MARGIN";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "% Cost";
            column.ToolTip = "Cost Based Margin in Percent";
            column.Footer = "";
            column.FieldName = "MARGINP";
            column.FormatString = "F2";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "% Sales";
            column.ToolTip = "Sales Based Margin in Percent";
            column.Footer = "";
            column.FieldName = "MARGINPS";
            column.FormatString = "F2";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            MarginsGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, MarginsGrid);
            column.DataType = DGridDataType.String;
            column.Header = "";
            column.Footer = "";
            column.FieldName = "BLANK";
            column.FillGrid = true;
            MarginsGrid.Columns.Add(column);
            DGridCellProperties cellProps = new DGridCellProperties();
            cellProps.IsBold = true;
            MarginsGrid.DGridRowProperties = cellProps;
            MarginsGrid.DGridIsDesiredRow = new DGridIsDesiredRow(IsHighlighted);
            MarginsGrid.BrowseData = new BrowseTable(this.MarginsGrid, this.t);
            MarginsGrid.GetRowColor = new DGridGetRowColor(RowColor);
            MarginsGrid.ProcessIconData = new DGridProcessIconData(ProcessIconData);
            MarginsGrid.Start();
        }
        /// <summary>
        /// Bold-row callback: rows whose BOLD is "Y" get the bold cell properties set above.
        /// </summary>
        public bool IsHighlighted(object o)
        {
            DataRow r = (DataRow)o;
            if ((string)r["BOLD"] == "Y")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Colour callback shared by MarginsGrid and CountGrid, which it tells apart by the grid's
        /// name. The same GridRowColor object is reset and returned each time, and null means
        /// default colours. Group rows take the highlight text brush in every column, and negative
        /// margin or percentage cells turn white on orange-red.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow currentRow = (DataRow)o;
            GridRowColor.IsItalic = false;
            GridRowColor.BackColor = false;
            GridRowColor.Foreground = AllColors.InnerBrush;
            if (column.Grid.Name == "MarginsGrid")
            {
                if ((string)currentRow["ROWTYPE"] == "GG")
                {
                    GridRowColor.Foreground = Settings.Global.HighlightTextBoxBrush;
                    return GridRowColor;
                }
                if (column.FieldName == "MARGIN" && (decimal)currentRow["MARGIN"] < 0)
                {
                    GridRowColor.Background = Brushes.OrangeRed;
                    GridRowColor.Foreground = Brushes.White;
                    return GridRowColor;
                }
                // The DBNull check must come before the cast, because ExpandGroup and AddItemRow
                // leave these cells DBNull when the divisor is not positive.
                if (column.FieldName == "MARGINP" && currentRow["MARGINP"] != DBNull.Value && (decimal)currentRow["MARGINP"] < 0)
                {
                    GridRowColor.Background = Brushes.OrangeRed;
                    GridRowColor.Foreground = Brushes.White;
                    return GridRowColor;
                }
                if (column.FieldName == "MARGINPS" && currentRow["MARGINPS"] != DBNull.Value && (decimal)currentRow["MARGINPS"] < 0)
                {
                    GridRowColor.Background = Brushes.OrangeRed;
                    GridRowColor.Foreground = Brushes.White;
                    return GridRowColor;
                }
            }
            // In the count grid, only negative PERCENT cells are coloured; SortRows gives a
            // negative percent to any row whose chosen measure is negative.
            if (column.Grid.Name == "CountGrid")
            {
                if (column.FieldName == "PERCENT" && (decimal)currentRow["PERCENT"] < 0)
                {
                    GridRowColor.Background = Brushes.OrangeRed;
                    GridRowColor.Foreground = Brushes.White;
                    return GridRowColor;
                }
            }
            return null;
        }
        /// <summary>
        /// Called on icon-cell clicks. In group or company mode, a row with an icon toggles EXPAND
        /// between 0 and 1 in the matching groups or companies row, found by the id stored in
        /// GROUP, and the report is rebuilt. Always returns true.
        /// </summary>
        public bool ProcessIconData(DGridColumn column)
        {
            bool draw = false;
            if (column.FieldName == "EXPAND" && Item.IsChecked == false && ((string)column.DataRow["EXPAND"] != "None"))
            {
                int Id = (int)column.DataRow["GROUP"];
                // The Company radio button, not drawMode, picks the table that holds the id.
                if (Company.IsChecked == true)
                {
                    for (int i = 0; i < companies.Rows.Count; i++)
                    {
                        DataRow R = companies.Rows[i];
                        if ((int)R["ID"] == Id)
                        {
                            R["EXPAND"] = (int)R["EXPAND"] == 1 ? 0 : 1;
                            draw = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < groups.Rows.Count; i++)
                    {
                        DataRow R = groups.Rows[i];
                        if ((int)R["ID"] == Id)
                        {
                            R["EXPAND"] = (int)R["EXPAND"] == 1 ? 0 : 1;
                            draw = true;
                            break;
                        }
                    }
                }
            }
            if (draw)
            {
                ReBuildReport();
            }
            return true;
        }
        #endregion
        #region Extra Columns
        /// <summary>
        /// Adds total columns to groups and companies; their values stay DBNull until PrepareTables
        /// sets them to zero.
        /// </summary>
        private void AddFields()
        {
            DataColumn c = new DataColumn("COST");
            c.DataType = typeof(decimal);
            groups.Columns.Add(c);
            c = new DataColumn("SALES");
            c.DataType = typeof(decimal);
            groups.Columns.Add(c);
            c = new DataColumn("MARGIN");
            c.DataType = typeof(decimal);
            groups.Columns.Add(c);
            c = new DataColumn("COST");
            c.DataType = typeof(decimal);
            companies.Columns.Add(c);
            c = new DataColumn("SALES");
            c.DataType = typeof(decimal);
            companies.Columns.Add(c);
            c = new DataColumn("MARGIN");
            c.DataType = typeof(decimal);
            companies.Columns.Add(c);
        }
        #endregion
        /// <summary>
        /// Queries again with the current settings, reusing goods STOCK and PRESENT from the last
        /// full run.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = DrawReportAsync();
        }
        /// <summary>
        /// This and the two handlers below redraw only after the first full run, because before it
        /// the lookup tables and goods are not loaded.
        /// </summary>
        private void Notes_Changed(object sender, RoutedEventArgs e)
        {
            if (started)
                _ = DrawReportAsync();
        }
        private void Salesman_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (started)
                _ = DrawReportAsync();
        }
        /// <summary>
        /// drawMode is updated only after the first run; until then it keeps its initial "G".
        /// </summary>
        private void Mode_Checked(object sender, RoutedEventArgs e)
        {
            if (started)
            {
                this.drawMode = (Item.IsChecked == true ? "I" : (Group.IsChecked == true ? "G" : "C"));
                _ = DrawReportAsync();
            }
        }
        /// <summary>
        /// Sums EXTABLE lines per salesman for the period, with the same document sign rules as
        /// DrawReportAsync but no salesman filter, then opens the salesman panel. The footers total
        /// every returned row, including salesman id 0.
        /// </summary>
        public async Task<bool> SalesmanReportAsync()
        {
            stotal = 0;
            ctotal = 0;
            mtotal = 0;
            bool success = false;
            StartWait();
            SqlConnection sqlCon = null;
            try
            {
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw (new DorlenoException("Invalid Period !"));
                }
                sqlCon = await ConnectionString.GetConnectionAsync();
                // Grouping by T.SALESMAN gives one row per salesman id, including id 0 for lines
                // with no salesman.
                SqlCommand cmd = new SqlCommand("SELECT T.SALESMAN, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.DAMOUNT, -1 * E.DAMOUNT)) AS SALES, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.COST, -1 * E.COST)) AS COST, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.MARGIN, -1 * E.MARGIN)) AS MARGIN FROM ONEX.EXTABLE AS E INNER JOIN ONEX.TRANS AS T ON E.TRANS = T.ID WHERE T.DATE >= @FROM AND T.DATE <= @TO AND " + (Notes.IsChecked == true ? "T.DOCUMENT >= 7 AND T.DOCUMENT <= 9" : "T.DOCUMENT = 7") + " GROUP BY T.SALESMAN;"
                    , sqlCon);
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
                cmd.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
                DataTable list = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
                salesmanresult = list;
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                _ = ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(sqlCon);
                StopWait();
            }
            if (success)
            {
                if (success)
                {
                    foreach (DataRow R in salesmanresult.Rows)
                    {
                        stotal += (decimal)R["SALES"];
                        ctotal += (decimal)R["COST"];
                        mtotal += (decimal)R["MARGIN"];
                    }
                    SMFGrid.SetFooter("SALES", stotal.ToString(Settings.Global.NumberFormat));
                    SMFGrid.SetFooter("COST", ctotal.ToString(Settings.Global.NumberFormat));
                    SMFGrid.SetFooter("MARGIN", mtotal.ToString(Settings.Global.NumberFormat));
                }
                ShowSMRows();
            }
            else
            {
                PushFocus();
            }
            return success;
        }
        /// <summary>
        /// Fills smt in the name order of salesman, taking the first result row with a matching id,
        /// then appends rows for salesman id 0 labelled "(none)". Null sums become 0. It also sets
        /// the captions and shows the panel, with the main grid disabled until SOK_Click.
        /// </summary>
        private void ShowSMRows()
        {
            try
            {
                smt.Rows.Clear();
                foreach (DataRow s in salesman.Rows)
                {
                    foreach (DataRow t in salesmanresult.Rows)
                    {
                        if ((int)t["SALESMAN"] == (int)s["ID"])
                        {
                            DataRow r = smt.NewRow();
                            r["NAME"] = s["NAME"];
                            r["SALES"] = (t["SALES"] != DBNull.Value) ? (decimal)t["SALES"] : 0;
                            r["COST"] = (t["COST"] != DBNull.Value) ? (decimal)t["COST"] : 0;
                            r["MARGIN"] = (t["MARGIN"] != DBNull.Value) ? (decimal)t["MARGIN"] : 0;
                            smt.Rows.Add(r);
                            break;
                        }
                    }
                }
                foreach (DataRow t in salesmanresult.Rows)
                {
                    if ((int)t["SALESMAN"] == 0)
                    {
                        DataRow r = smt.NewRow();
                        r["NAME"] = "(none)";
                        r["SALES"] = (t["SALES"] != DBNull.Value) ? (decimal)t["SALES"] : 0;
                        r["COST"] = (t["COST"] != DBNull.Value) ? (decimal)t["COST"] : 0;
                        r["MARGIN"] = (t["MARGIN"] != DBNull.Value) ? (decimal)t["MARGIN"] : 0;
                        smt.Rows.Add(r);
                    }
                }
                DCaption.Text = "Period : " + From.Date.Value.ToString(Settings.Global.DateFormatString) + " to " + To.Date.Value.ToString(Settings.Global.DateFormatString);
                // NCaption belongs to the negative stock panel but is set here.
                NCaption.Text = "Negative value for stock as on " + To.Date.Value.ToString(Settings.Global.DateFormatString);
                GridPanel.IsEnabled = false;
                SalesmanBorder.Visibility = Visibility.Visible;
                SMFGrid.Reset();
                SMFGrid.Focus();
            }
            catch (Exception ex)
            {
                _ = ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        private void Salesman_Click(object sender, RoutedEventArgs e)
        {
            _ = SalesmanReportAsync();
        }
        #region Salesman Data-Grid
        /// <summary>
        /// Columns of the salesman grid, bound to smt.
        /// </summary>
        public void StartSMGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, SMFGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Salesman";
            column.FieldName = "NAME";
            column.FillGrid = true; SMFGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, SMFGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Sales";
            column.FieldName = "SALES";
            column.ToolTip = "Quantity X Rate less Discount";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SMFGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, SMFGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Cost";
            column.FieldName = "COST";
            column.ToolTip = "Quantity X Rate less Discount";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SMFGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, SMFGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Margin";
            column.FieldName = "MARGIN";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SMFGrid.Columns.Add(column);
            SMFGrid.BrowseData = new BrowseTable(SMFGrid, smt);
            SMFGrid.Start();
        }
        #endregion
        /// <summary>
        /// Closes whichever side panel is open and hands control back to the main grid.
        /// </summary>
        private void SOK_Click(object sender, RoutedEventArgs e)
        {
            SalesmanBorder.Visibility = Visibility.Hidden;
            NegativeBorder.Visibility = Visibility.Hidden;
            CountBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }
        /// <summary>
        /// Lists the goods whose STOCK from the last ONEX.FIFOISSUE run is below zero, which are
        /// the goods GetResultRow leaves out of the margin report. It reads no database and needs
        /// items, which InitAsync loads.
        /// </summary>
        private void Negative_Click(object sender, RoutedEventArgs e)
        {
            negativelist.Rows.Clear();
            foreach (DataRow R in items.Rows)
            {
                if ((decimal)R["STOCK"] < 0)
                {
                    DataRow nl = negativelist.NewRow();
                    nl["NAME"] = R["NAME"];
                    nl["CODE"] = R["CODE"];
                    nl["UNIT"] = R["UNIT"];
                    nl["QUANTITY"] = R["STOCK"];
                    negativelist.Rows.Add(nl);
                }
            }
            GridPanel.IsEnabled = false;
            NegativeBorder.Visibility = Visibility.Visible;
            NegativeGrid.Reset();
            NegativeGrid.Focus();
        }
        #region Negative Items Data-Grid
        /// <summary>
        /// Columns of the negative stock grid, bound to negativelist.
        /// </summary>
        public void StartNGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, NegativeGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Item";
            column.FieldName = "NAME";
            column.FillGrid = true; NegativeGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, NegativeGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "CODE";
            NegativeGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, NegativeGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.Footer = "";
            column.FieldName = "UNIT";
            NegativeGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, NegativeGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.Footer = "";
            column.FieldName = "QUANTITY";
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            NegativeGrid.Columns.Add(column);
            NegativeGrid.BrowseData = new BrowseTable(NegativeGrid, negativelist);
            NegativeGrid.Start();
        }
        #endregion
        private void Fast_Click(object sender, RoutedEventArgs e)
        {
            _ = CountReportAsync();
        }
        /// <summary>
        /// Returns per-good sums plus RECORDS, a signed line count: three lines on document 7 and
        /// one on document 9 give 2. It uses the same period and notes rules as DrawReportAsync
        /// with no salesman filter, then opens the count panel ranked by the chosen measure.
        /// </summary>
        public async Task<bool> CountReportAsync()
        {
            stotal = 0;
            ctotal = 0;
            mtotal = 0;
            bool success = false;
            StartWait();
            SqlConnection sqlCon = null;
            try
            {
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw (new DorlenoException("Invalid Period !"));
                }
                sqlCon = await ConnectionString.GetConnectionAsync();
                SqlCommand cmd = new SqlCommand("SELECT E.GOODS, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, 1, -1)) AS RECORDS, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.DQUANTITY, -1 * E.DQUANTITY)) AS QUANTITY, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.DAMOUNT, -1 * E.DAMOUNT)) AS SALES, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.COST, -1 * E.COST)) AS COST, SUM(IIF(T.DOCUMENT = 7 OR T.DOCUMENT = 8, E.MARGIN, -1 * E.MARGIN)) AS MARGIN FROM ONEX.EXTABLE AS E INNER JOIN ONEX.TRANS AS T ON E.TRANS = T.ID WHERE T.DATE >= @FROM AND T.DATE <= @TO AND " + (Notes.IsChecked == true ? "T.DOCUMENT >= 7 AND T.DOCUMENT <= 9" : "T.DOCUMENT = 7") + " GROUP BY E.GOODS;"
                    , sqlCon);
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@FROM", From.Date.Value.Date.GetJustDate());
                cmd.Parameters.AddWithValue("@TO", To.Date.Value.Date.GetJustDate());
                DataTable list = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
                countresult = list;
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                _ = ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(sqlCon);
                StopWait();
            }
            if (success)
            {
                if (success)
                {
                    foreach (DataRow R in countresult.Rows)
                    {
                        stotal += (decimal)R["SALES"];
                        ctotal += (decimal)R["COST"];
                        mtotal += (decimal)R["MARGIN"];
                    }
                    CountGrid.SetFooter("SALES", stotal.ToString(Settings.Global.NumberFormat));
                    CountGrid.SetFooter("COST", ctotal.ToString(Settings.Global.NumberFormat));
                    CountGrid.SetFooter("MARGIN", mtotal.ToString(Settings.Global.NumberFormat));
                }
                ShowCountRows();
            }
            else
            {
                PushFocus();
            }
            return success;
        }
        /// <summary>
        /// Joins each count row to its good in items by id, copying name, code and unit. Goods not
        /// present in items are dropped, and null sums become 0.
        /// </summary>
        private void ShowCountRows()
        {
            try
            {
                rows = new List<GeneralClass>();
                foreach (DataRow r in countresult.Rows)
                {
                    foreach (DataRow i in items.Rows)
                    {
                        if ((int)i["ID"] == (int)r["GOODS"])
                        {
                            GeneralClass item = new GeneralClass();
                            item.Name = (string)i["NAME"];
                            item.Code = (string)i["CODE"];
                            item.Unit = (string)i["UNIT"];
                            item.Quantity = (r["QUANTITY"] != DBNull.Value) ? (decimal)r["QUANTITY"] : 0;
                            item.Sales = (r["SALES"] != DBNull.Value) ? (decimal)r["SALES"] : 0;
                            item.Cost = (r["COST"] != DBNull.Value) ? (decimal)r["COST"] : 0;
                            item.Margin = (r["MARGIN"] != DBNull.Value) ? (decimal)r["MARGIN"] : 0;
                            item.Count = (r["RECORDS"] != DBNull.Value) ? (int)r["RECORDS"] : 0;
                            rows.Add(item);
                            break;
                        }
                    }
                }
                CountCaption.Text = "Period : " + From.Date.Value.ToString(Settings.Global.DateFormatString) + " to " + To.Date.Value.ToString(Settings.Global.DateFormatString);
                GridPanel.IsEnabled = false;
                CountBorder.Visibility = Visibility.Visible;
                SortRows();
            }
            catch (Exception ex)
            {
                _ = ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        #region Fast Moving Data-Grid
        /// <summary>
        /// Columns of the count grid, bound to rect; RowColor colours negative PERCENT cells.
        /// </summary>
        public void StartCGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Item";
            column.FieldName = "NAME";
            column.FillGrid = true; CountGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.Footer = "";
            column.FieldName = "CODE";
            CountGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.Footer = "";
            column.FieldName = "UNIT";
            CountGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.Footer = "";
            column.FieldName = "QUANTITY";
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Sales";
            column.FieldName = "SALES";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Cost";
            column.FieldName = "COST";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Margin";
            column.FieldName = "MARGIN";
            column.FormatString = Settings.Global.NumberFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "Count";
            column.ToolTip = "Count of times an item is selected";
            column.FieldName = "RECORDS";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountGrid.Columns.Add(column);
            column = new DGridColumn(DGridColumnType.TextBox, CountGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "%";
            column.Footer = "";
            column.FieldName = "PERCENT";
            column.FormatString = "F2";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CountGrid.Columns.Add(column);
            CountGrid.BrowseData = new BrowseTable(CountGrid, rect);
            CountGrid.GetRowColor = new DGridGetRowColor(RowColor);
            CountGrid.Start();
        }
        #endregion
        /// <summary>
        /// Ranks rows by the measure chosen in Sort: 0 count, 1 sales, 2 margin, 3 quantity, and
        /// any other index gives 0. Positive values become shares of the positive total and
        /// negative values shares of the absolute negative total, so sales of 60, 40 and -10 give
        /// 60, 40 and -100 percent. Rows are then written to rect by descending percent.
        /// </summary>
        private void SortRows()
        {
            try
            {
                rect.Rows.Clear();
                decimal positives = 0, negatives = 0;
                foreach (GeneralClass row in rows)
                {
                    decimal value = 0;
                    switch (Sort.SelectedIndex)
                    {
                        case 0:
                            value = row.Count;
                            break;
                        case 1:
                            value = row.Sales;
                            break;
                        case 2:
                            value = row.Margin;
                            break;
                        case 3:
                            value = row.Quantity;
                            break;
                    }
                    // Zero values fall into negatives but add nothing to it.
                    if (value > 0)
                    {
                        positives += value;
                    }
                    else
                    {
                        negatives += value;
                    }
                }
                foreach (GeneralClass row in rows)
                {
                    decimal value = 0;
                    row.Percent = 0;
                    switch (Sort.SelectedIndex)
                    {
                        case 0:
                            value = row.Count;
                            break;
                        case 1:
                            value = row.Sales;
                            break;
                        case 2:
                            value = row.Margin;
                            break;
                        case 3:
                            value = row.Quantity;
                            break;
                    }
                    if (value > 0)
                    {
                        if (positives > 0)
                        {
                            row.Percent = value * 100 / positives;
                        }
                    }
                    else if (negatives < 0)
                    {
                        // A zero value gets 0 here; when no value is negative, non-positive rows
                        // keep the 0 set above.
                        row.Percent = value * 100 / Math.Abs(negatives);
                    }
                }
                // Sorting by Percent puts the largest positive shares first and the most negative
                // shares last.
                foreach (GeneralClass row in rows.OrderByDescending(row => row.Percent))
                {
                    DataRow r = rect.NewRow();
                    r["NAME"] = row.Name;
                    r["CODE"] = row.Code;
                    r["UNIT"] = row.Unit;
                    r["QUANTITY"] = row.Quantity;
                    r["SALES"] = row.Sales;
                    r["COST"] = row.Cost;
                    r["MARGIN"] = row.Margin;
                    r["RECORDS"] = row.Count;
                    r["PERCENT"] = row.Percent;
                    rect.Rows.Add(r);
                }
            }
            catch (Exception ex)
            {
                _ = ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs even after an error, so the grid shows whatever rect holds at that point.
                CountGrid.Reset();
                CountGrid.Focus();
            }
        }
        /// <summary>
        /// Ranks again without querying; before the first full run it does nothing.
        /// </summary>
        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (started)
                SortRows();
        }
    }
}
