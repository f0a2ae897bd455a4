/*
 * Charts business figures from the database for a chosen report, period, location, account or
 * goods item, as a bar or pie chart. BuildTable first fills table T with one empty bar per period
 * and sets Begin and End. GetSql then picks the query and the graph kind for the selected report,
 * and GetDataAsync runs the query into Data. ProcessData folds Data into T's YAXIS values, and
 * DrawGraph renders T. The order matters, because each step reads fields set by the one before it;
 * PaintGraph and the Refresh button run the whole chain, while the bar and pie buttons redraw only
 * from T.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorleno.Accounts;
using Dorleno.Goods;
using Dorleno.Locations;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for Graphs.xaml
    /// </summary>
    public partial class Graphs : UserControl
    {
        public Graphs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The report's reference day, taken from the Date control by SetToday; daily periods end
        /// on it and the hourly and balance reports use only this day.
        /// </summary>
        DateTime Today;
        DateTime? Begin;
        DateTime? End;
        /// <summary>
        /// One row per bar or slice: FROM and TO bound a period, HOUR keys the hourly rows, XAXIS
        /// is the label and YAXIS the plotted value.
        /// </summary>
        DataTable T;
        /// <summary>
        /// Raw result of the last query; ProcessData reads it into T, and Show_Full lists it in
        /// full.
        /// </summary>
        DataTable Data;

        /// <summary>
        /// "B" draws a bar chart and "P" a pie chart; Bar_Click and Pie_Click switch it.
        /// </summary>
        string ChartType = "B";
        string StringFormat = Settings.Global.NumberFormat;
        string Caption = "";
        string SubCaption = "";

        /// <summary>
        /// Selected record IDs; zero means nothing is chosen, which GetSql treats as no location
        /// filter or as a missing account or goods item.
        /// </summary>
        int Account = 0;
        int Goods = 0;
        int Location = 0;

        string AccountName = "";
        string GoodsName = "";

        /// <summary>
        /// Set by GetSql and read by ProcessData to decide how Data maps onto T, and by StopWait
        /// and Show_Full to enable the full list for Top reports.
        /// </summary>
        GraphType GraphKind;
        SolidColorBrush DefaultBrush;
        Random Random = new Random(Environment.TickCount);

        ObservableCollection<string> GraphList;
        ObservableCollection<string> PeriodList;
        ObservableCollection<SolidColorBrush> DefaultBrushes;

        /// <summary>
        /// Started keeps Graph_Changed idle while Loaded fills the lists; Initialised makes the
        /// automatic first draw happen once even if Loaded fires again.
        /// </summary>
        bool Initialised = false;
        bool Started = false;

        /// <summary>
        /// Builds the chart table, the report and period lists and the colour list, then draws the
        /// first graph if the user may see reports.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AddContextMenu();

            // Columns are looked up by name in BuildTable, ProcessData and DrawBarPieGraph, so a
            // renamed column must change in all three.
            T = new DataTable();

            DataColumn C = new DataColumn("FROM", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("TO", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("HOUR", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("XAXIS", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("YAXIS", typeof(decimal));
            T.Columns.Add(C);

            // The position of each name is its meaning: Graph_Changed, GetSql, GetDataAsync and
            // ProcessData all switch on GraphNames.SelectedIndex, so adding or reordering entries
            // shifts every numbered case.
            GraphList = new ObservableCollection<string>();

            GraphList.Add("Sales");
            GraphList.Add("Sale Returns");
            GraphList.Add("Purchases");
            GraphList.Add("Purchase Returns");
            GraphList.Add("Expense Account");
            GraphList.Add("Income Account");
            GraphList.Add("Total Expenses");
            GraphList.Add("Total Income");
            GraphList.Add("Hourly Sales");

            GraphList.Add("Item Sales");
            GraphList.Add("Item Sale Returns");
            GraphList.Add("Item Purchases");
            GraphList.Add("Item Purchase Returns");

            GraphList.Add("Top 24 Expenses");
            GraphList.Add("Top Selling 24 Goods");
            GraphList.Add("Top Selling 24 Services");
            GraphList.Add("Top 24 Receivables");
            GraphList.Add("Top 24 Payables");
            GraphList.Add("Top 24 Incomes");
            GraphList.Add("Hourly Customers");
            GraphList.Add("Top 24 +ve Sales Margins");
            GraphList.Add("Top 24 -ve Sales Margins");
            GraphList.Add("Top 24 Customers");
            GraphList.Add("Top 24 Suppliers");

            GraphNames.ItemsSource = GraphList;
            GraphNames.SelectedIndex = 0;

            // Olive, Chocolate, Green, SteelBlue and Brown appear twice, so GetBrush picks them
            // more often than the other colours.
            DefaultBrushes = new ObservableCollection<SolidColorBrush>();

            DefaultBrushes.Add(Brushes.Olive);
            DefaultBrushes.Add(Brushes.Chocolate);
            DefaultBrushes.Add(Brushes.Green);
            DefaultBrushes.Add(Brushes.SaddleBrown);
            DefaultBrushes.Add(Brushes.SteelBlue);
            DefaultBrushes.Add(AllColors.GoldenBrush);
            DefaultBrushes.Add(Brushes.Brown);
            DefaultBrushes.Add(Brushes.DarkKhaki);
            DefaultBrushes.Add(Brushes.DodgerBlue);
            DefaultBrushes.Add(Brushes.DarkGoldenrod);
            DefaultBrushes.Add(Settings.Global.GeneralHighlight);
            DefaultBrushes.Add(Brushes.DarkSlateBlue);
            DefaultBrushes.Add(Brushes.CornflowerBlue);
            DefaultBrushes.Add(Brushes.Green);
            DefaultBrushes.Add(Brushes.Olive);
            DefaultBrushes.Add(Brushes.Orange);
            DefaultBrushes.Add(Brushes.Chocolate);
            DefaultBrushes.Add(Brushes.DarkCyan);
            DefaultBrushes.Add(Brushes.SteelBlue);
            DefaultBrushes.Add(Brushes.Goldenrod);
            DefaultBrushes.Add(Brushes.Brown);
            DefaultBrushes.Add(Brushes.Navy);
            DefaultBrushes.Add(Brushes.DarkOliveGreen);
            DefaultBrushes.Add(Brushes.DarkBlue);

            // The order must match the cases in BuildTable, where index 0 is 12 months and index 7
            // is 8 quarters.
            PeriodList = new ObservableCollection<string>();
            PeriodList.Add("12 Months");
            PeriodList.Add("24 Months");
            PeriodList.Add("7 Days");
            PeriodList.Add("14 Days");
            PeriodList.Add("30 Days");
            PeriodList.Add("60 Days");
            PeriodList.Add("90 Days");
            PeriodList.Add("8 Quarters");

            PeriodNames.ItemsSource = PeriodList;
            PeriodNames.SelectedIndex = 0;

            // Set only after both combo boxes are filled, because setting ItemsSource and
            // SelectedIndex above can raise Graph_Changed before the lists are ready.
            Started = true;

            if (!Initialised && AccessControl.HasPermission(AccessEntity.General, AccessToken.Reports))
            {
                Initialised = true;
                // The first automatic graph is index 19, Hourly Customers, for Today.
                GraphNames.SelectedIndex = 19;
                PaintGraph();
            }
        }

        /// <summary>
        /// Shows the percent option only for reports whose name contains "Top", and hides the
        /// period choice for reports that use only Today.
        /// </summary>
        private void Graph_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                Percent.Visibility = GraphList[GraphNames.SelectedIndex].IndexOf("Top") >= 0 ? Visibility.Visible : Visibility.Collapsed;

                switch (GraphNames.SelectedIndex)
                {
                    // These reports ignore the period: the hourly ones query Today alone and the
                    // receivable and payable ones take a balance as of Today.
                    case 8 /* Hourly Sales */:
                    case 16 /* Top 24 Receivables */:
                    case 17 /* Top 24 Payables */:
                    case 19 /* Hourly Customers*/:
                        PeriodNames.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        PeriodNames.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        /// <summary>
        /// Picks the bar colour for the next bar chart at random from DefaultBrushes; GetSql calls
        /// it once per query.
        /// </summary>
        private SolidColorBrush GetBrush()
        {
            return DefaultBrushes[Random.Next(0, DefaultBrushes.Count - 1)];
        }

        private void Change_Location(object sender, RoutedEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location picker with the current location preselected; a cancelled dialog
        /// leaves Location unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetParams = new ReturnValue();
            LocationSelection Selection = new LocationSelection();

            RetParams.ID = Location;
            Selection.RetParams = RetParams;
            Selection.Owner = Settings.FullModeWindow;
            Selection.ShowDialog();

            if (!RetParams.Cancelled)
            {
                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Stores the chosen location for the next query; it does not redraw, so Refresh must be
        /// clicked to apply it.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Attaches a right-click menu to the ChangeLocation button; each item's Tag tells
        /// Menu_Click which action to take.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FCV = new FontFamilyConverter();

            ContextMenu CM = new ContextMenu();

            MenuItem MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (FontFamily)FCV.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += Menu_Click;
            CM.Items.Add(MI);

            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (FontFamily)FCV.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += Menu_Click;
            CM.Items.Add(MI);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            string S = (string)((MenuItem)sender).Tag;

            if (S == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RetParams = new ReturnValue();

                // ID 0 clears the location filter, since GetSql adds a LOCATION condition only
                // when Location is above zero.
                RetParams.ID = 0;
                RetParams.Name = "All";
                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Disables the whole control while a query runs, so no second request can start until
        /// StopWait.
        /// </summary>
        public void StartWait()
        {
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            // For Top reports the icon becomes a notes button, and Show_Full opens the full list
            // only while this icon is shown.
            Wait.IconType = GraphKind == GraphType.Top ? IconType.Notes : IconType.BarChart;
            Wait.ToolTip = GraphKind == GraphType.Top ? "Show All Values" : null;
            IsEnabled = true;
        }

        /// <summary>
        /// Fills T with one zero-valued row per period that ends the selected span at Today, and
        /// sets Begin to the first kept period's start and End to the last one's end. Periods
        /// before Settings.StartAllDate are skipped, and Begin stays null if none is kept.
        /// </summary>
        private void BuildTable()
        {
            Begin = null;
            End = null;
            T.Rows.Clear();

            DateTime Date = Today;
            // The daily branch leaves End at Today; the monthly and quarterly branches move it to
            // the end of the last period added.
            End = Date;

            int PeriodCount = 0;
            Period PeriodType = Period.Monthly;
            int PeriodIndex = PeriodNames.SelectedIndex;

            // PeriodCount is how many periods to step back from the current one, so the loop
            // covers PeriodCount + 1 periods; for example −6 days gives 7 days.
            switch (PeriodIndex)
            {
                case 0:
                    PeriodType = Period.Monthly;
                    PeriodCount = -11;
                    break;
                case 1:
                    PeriodType = Period.Monthly;
                    PeriodCount = -23;
                    break;
                case 2:
                    PeriodType = Period.Daily;
                    PeriodCount = -6;
                    break;
                case 3:
                    PeriodType = Period.Daily;
                    PeriodCount = -13;
                    break;
                case 4:
                    PeriodType = Period.Daily;
                    PeriodCount = -29;
                    break;
                case 5:
                    PeriodType = Period.Daily;
                    PeriodCount = -59;
                    break;
                case 6:
                    PeriodType = Period.Daily;
                    PeriodCount = -89;
                    break;
                case 7:
                    PeriodType = Period.Quarterly;
                    // The quarterly branch uses a fixed count of 8 in its own loop, so PeriodCount
                    // is not set here.
                    break;
            }

            if (PeriodType == Period.Daily)
            {
                // With 7 Days and Today on the 10th, Date starts on the 4th and the loop adds the
                // 4th to the 10th inclusive, one row each with FROM and TO on the same day.
                Date = Date.AddDays(PeriodCount);

                for (; Date <= Today; Date = Date.AddDays(1))
                {
                    if (Date >= Settings.StartAllDate)
                    {
                        if (Begin == null)
                        {
                            Begin = Date;
                        }

                        DataRow R = T.NewRow();

                        R["FROM"] = Date;
                        R["TO"] = Date;
                        R["XAXIS"] = Date.ToString(Settings.Global.DateFormatString);
                        R["YAXIS"] = 0;
                        T.Rows.Add(R);
                    }
                }
            }

            if (PeriodType == Period.Monthly)
            {
                // Both ends are month starts: for 12 Months with Today on the 15th of a month,
                // Date and D become the 1st of that month, Date then moves back 11 months, and the
                // loop adds 12 monthly rows.
                Date = Date.MonthBegin();
                DateTime D = Date;

                Date = Date.AddMonths(PeriodCount);

                for (; Date <= D; Date = Date.AddMonths(1))
                {
                    if (Date >= Settings.StartAllDate)
                    {
                        if (Begin == null)
                        {
                            Begin = Date;
                        }

                        DataRow R = T.NewRow();

                        R["FROM"] = Date.MonthBegin();
                        R["TO"] = Date.MonthEnd();
                        // Label is the first three letters of the month name and the last two
                        // digits of the year.
                        R["XAXIS"] = Date.GetMonthName().Substring(0, 3) + " " + Date.Year.ToString().Substring(2);
                        R["YAXIS"] = 0;
                        T.Rows.Add(R);
                        // End becomes the end of the current month, which can lie after Today.
                        End = Date.MonthEnd();
                    }
                }
            }

            if (PeriodType == Period.Quarterly)
            {
                DateTime Start = DateTime.Now;
                DateTime Finish = DateTime.Now;
                List<Tuple<DateTime, DateTime>> Quarters = new List<Tuple<DateTime, DateTime>>();

                // Each pass records the FROM and TO that GetQuarter returns for Date, then moves
                // Date to the day before that FROM, so the next call works on an earlier day.
                for (int Counter = 0; Counter < 8; Counter++)
                {
                    Date.GetQuarter(out Start, out Finish);
                    Quarters.Add(new Tuple<DateTime, DateTime>(Start, Finish));
                    Date = Start.AddDays(-1);
                }

                // Quarters was filled newest first, so this loop runs backwards to add rows oldest
                // first, matching the daily and monthly order.
                for (int Counter = Quarters.Count - 1; Counter >= 0; Counter--)
                {
                    // A quarter is kept if it ends on or after Settings.StartAllDate, even when it
                    // starts before it.
                    if (Quarters[Counter].Item2 >= Settings.StartAllDate)
                    {
                        if (Begin == null)
                        {
                            Begin = Quarters[Counter].Item1;
                        }

                        DataRow R = T.NewRow();

                        R["FROM"] = Quarters[Counter].Item1;
                        R["TO"] = Quarters[Counter].Item2;
                        // Label joins the first three letters of the first and last month names,
                        // followed by the last two digits of the first month's year.
                        R["XAXIS"] = Quarters[Counter].Item1.GetMonthName().Substring(0, 3) + " - " + Quarters[Counter].Item2.GetMonthName().Substring(0, 3) + " " + Quarters[Counter].Item1.Year.ToString().Substring(2);
                        R["YAXIS"] = 0;
                        T.Rows.Add(R);
                        End = Quarters[Counter].Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the selected date from the Date control, stores it as Today through GetJustDate,
        /// and returns it so callers such as Account_Click can use it directly.
        /// </summary>
        public DateTime SetToday()
        {
            Today = Date.Date.Value.GetJustDate();
            return Today;
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            SetToday();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            PaintGraph();
        }

        /// <summary>
        /// Starts the chain without awaiting it, so this returns once the query is under way;
        /// StartWait keeps the control disabled until it finishes.
        /// </summary>
        public void PaintGraph()
        {
            SetToday();
            DrawGraphAsync();
        }

        /// <summary>
        /// Runs BuildTable, GetSql, GetDataAsync, ProcessData and DrawGraph in that order, and
        /// returns true only when all of them complete. Any exception, including the messages
        /// GetSql raises for a missing account or goods item, is shown to the user.
        /// </summary>
        private async Task<bool> DrawGraphAsync()
        {
            bool Result = false;

            StartWait();

            try
            {
                // BuildTable must come first: GetSql reads Begin and End for the Top captions and
                // overwrites them for the hourly reports.
                BuildTable();
                string Sql = GetSql();
                Result = await GetDataAsync(Sql);

                if (Result)
                {
                    // Result is false again until ProcessData and DrawGraph have both returned, so
                    // the status time is updated only after a full draw.
                    Result = false;
                    ProcessData();
                    DrawGraph();
                    Result = true;
                }
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                // Runs on success and on failure, so the control is always re-enabled and its icon
                // reset.
                StopWait();
            }

            if (Result)
            {
                Status.Text = Utility.GetUpdatedTime();
            }

            return Result;
        }

        /// <summary>
        /// Opens a connection, binds the range parameters, fills Data from the query, and returns
        /// false with an error message if any step throws. The connection is handed to
        /// CloseConnection in every case.
        /// </summary>
        private async Task<bool> GetDataAsync(string Sql)
        {
            bool Result = false;
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);

                Command.Parameters.AddWithValue("@BEGIN", Begin.Value.GetJustDate());
                Command.Parameters.AddWithValue("@END", End.Value.GetJustDate());

                // The receivable and payable queries use only @DATE, so the range parameters are
                // replaced by Today for them.
                if (GraphNames.SelectedIndex == 16 || GraphNames.SelectedIndex == 17)
                {
                    Command.Parameters.Clear();
                    Command.Parameters.AddWithValue("@DATE", Today);
                }

                Data = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return Result;
        }

        /// <summary>
        /// Replaces the chart in ChartArea with a new bar or pie chart of fixed size and fills it
        /// from T. An empty T raises "No data for display !", which is shown as an error here and
        /// not passed to the caller.
        /// </summary>
        private void DrawGraph()
        {
            try
            {
                if (T.Rows.Count > 0)
                {
                    ChartArea.Children.Clear();

                    if (ChartType == "B")
                    {
                        // DefaultBrush was picked by GetSql; the pie chart does not take it.
                        ChartArea.Children.Add(new BarLineChart() { StringFormat = StringFormat, BoxWidth = 600, BoxHeight = 300, DefaultBrush = DefaultBrush });
                    }
                    else
                    {
                        ChartArea.Children.Add(new PieChart() { StringFormat = StringFormat, BoxWidth = 600, BoxHeight = 300 });
                    }

                    DrawBarPieGraph();
                }
                else
                {
                    throw new DorlenoException("No data for display !");
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        /// <summary>
        /// Adds one item per row of T to the chart that DrawGraph has just put at
        /// ChartArea.Children[0], then draws it with the caption. It depends on that child being
        /// the only one and of the type that ChartType names.
        /// </summary>
        public void DrawBarPieGraph()
        {
            foreach (DataRow Row in T.Rows)
            {
                if (ChartType == "P")
                {
                    ((PieChart)ChartArea.Children[0]).GraphItems.Add(new PieChartItem((string)Row["XAXIS"], (decimal)Row["YAXIS"]));
                }
                else
                {
                    ((BarLineChart)ChartArea.Children[0]).GraphItems.Add(new BarChartItem((string)Row["XAXIS"], new List<decimal>(new decimal[] { (decimal)Row["YAXIS"] })));
                }
            }

            if (ChartType == "P")
            {
                PieChart PieChart = (PieChart)ChartArea.Children[0];

                PieChart.Title = Caption;

                PieChart.ParentWindow = Settings.FullModeWindow;
                PieChart.DrawPieChart();
                // Resizes the control to fit the drawn chart plus a margin and the height of
                // DPanel.
                Width = PieChart.Width + 24;
                Height = PieChart.Height + DPanel.ActualHeight + 36;
            }
            else
            {
                BarLineChart LineChart = (BarLineChart)ChartArea.Children[0];

                LineChart.Title = Caption;
                LineChart.Titles = new List<String>(new string[] { SubCaption });

                LineChart.ParentWindow = Settings.FullModeWindow;
                LineChart.DrawBarLineChart();
                Width = LineChart.Width + 24;
                Height = LineChart.Height + DPanel.ActualHeight + 36;
            }
        }

        /// <summary>
        /// Redraws from the current T without querying again, and only when the chart type actually
        /// changes.
        /// </summary>
        private void Bar_Click(object sender, RoutedEventArgs e)
        {
            if (ChartType != "B")
            {
                ChartType = "B";
                DrawGraph();
            }
        }

        private void Pie_Click(object sender, RoutedEventArgs e)
        {
            if (ChartType != "P")
            {
                ChartType = "P";
                DrawGraph();
            }
        }

        /// <summary>
        /// Lets the user pick the account for the single-account reports, starting from the last
        /// account used this session. The choice is stored for later queries and in
        /// SessionData.Account, but nothing is redrawn.
        /// </summary>
        private void Account_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReturnValue RetParams = new ReturnValue();

                RetParams.ID = Account > 0 ? Account : SessionData.Account;
                RetParams.AllowedTypes = "CPSDRVO";
                RetParams.ReportDate = SetToday();

                AccountSelection Select = new AccountSelection();

                Select.RetParams = RetParams;
                Select.Owner = Settings.FullModeWindow;
                Select.ShowDialog();

                if (!RetParams.Cancelled)
                {
                    Account = RetParams.ID;
                    AccountName = RetParams.Name;
                    SessionData.Account = RetParams.ID;
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
        }

        /// <summary>
        /// Lets the user pick the goods item for the item reports; the choice is used by the next
        /// query and nothing is redrawn.
        /// </summary>
        private void Goods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReturnValue RetParams = new ReturnValue();
                RetParams.ID = Goods;
                RetParams.SubDocument = new SubDocument();
                GoodsSelection Select = new GoodsSelection();
                Select.RetParams = RetParams;
                Select.Owner = Settings.FullModeWindow;
                Select.ShowDialog();

                if (!RetParams.Cancelled)
                {
                    Goods = RetParams.ID;
                    GoodsName = RetParams.Name;
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
        }

        /// <summary>
        /// Opens the full list of Data for a Top report, showing every row and not just the 24
        /// charted. It acts only while StopWait has set the notes icon and a result exists.
        /// </summary>
        private void Show_Full(object sender, MouseButtonEventArgs e)
        {
            if (GraphKind == GraphType.Top && Wait.IconType == IconType.Notes && Data != null)
            {
                try
                {
                    AllRows L = new AllRows();

                    L.Caption.Text = Caption;
                    L.SubCaption = SubCaption;
                    // Data holds percentages instead of amounts here when the percent option was
                    // on, because ProcessData rewrites AMOUNT in place.
                    L.T = Data;
                    L.FormatString = StringFormat;
                    L.Owner = Settings.FullModeWindow;
                    L.ShowDialog();
                }
                catch (Exception E)
                {
                    ExceptionMessage.ShowError(E, "Error");
                }
            }
        }

        /// <summary>
        /// Sets the default caption, for example "Sales (12 Months)", and the "Amount" subtitle;
        /// GetSql changes both for reports that need other wording.
        /// </summary>
        private void SetCaption()
        {
            Caption = GraphList[GraphNames.SelectedIndex] + " (" + PeriodList[PeriodNames.SelectedIndex] + ")";
            SubCaption = "Amount";
        }

        /// <summary>
        /// Moves values from Data into T in the way the current GraphKind needs. Daily reports add
        /// each amount to the period that contains its date; Hourly and Count rebuild T as 24 hour
        /// slots; Top and Breakup replace T with one row per named record.
        /// </summary>
        private void ProcessData()
        {
            if (GraphKind == GraphType.Daily)
            {
                foreach (DataRow Row in Data.Rows)
                {
                    DateTime Date = (DateTime)Row["DATE"];
                    // A null AMOUNT counts as zero.
                    decimal Amount = Row["AMOUNT"] != DBNull.Value ? (decimal)Row["AMOUNT"] : 0;

                    // The Income Account and Total Income queries return DEBIT − CREDIT, so the
                    // sign is flipped to chart income as positive; a credit of 500 with no debit
                    // gives −500, which becomes 500.
                    if (GraphNames.SelectedIndex == 5 || GraphNames.SelectedIndex == 7)
                    {
                        Amount = -1 * Amount;
                    }

                    // Only the first period whose FROM–TO range contains the date receives the
                    // amount, and dates outside every period are dropped.
                    foreach (DataRow R in T.Rows)
                    {
                        if (((DateTime)R["FROM"]) <= Date && ((DateTime)R["TO"]) >= Date)
                        {
                            R["YAXIS"] = ((decimal)R["YAXIS"]) + Amount;
                            break;
                        }
                    }
                }
            }

            if (GraphKind == GraphType.Hourly)
            {
                // The period rows from BuildTable are discarded and replaced by 24 hour slots
                // labelled "01:00" to "24:00".
                T.Rows.Clear();

                for (int Hour = 1; Hour <= 24; Hour++)
                {
                    DataRow R = T.NewRow();
                    R["HOUR"] = Hour;
                    R["XAXIS"] = Hour.ToString().PadLeft(2, '0') + ":00";
                    R["YAXIS"] = 0;
                    T.Rows.Add(R);
                }

                foreach (DataRow Row in Data.Rows)
                {
                    // SQL hours run from 0 to 23, so one is added to reach slots 1 to 24; a sale
                    // at 14:30 has WHOUR 14 and lands in "15:00".
                    int Hour = ((int)Row["WHOUR"]) + 1;

                    decimal Amount = Row["AMOUNT"] != DBNull.Value ? (decimal)Row["AMOUNT"] : 0;

                    foreach (DataRow R in T.Rows)
                    {
                        if ((int)R["HOUR"] == Hour)
                        {
                            R["YAXIS"] = ((decimal)R["YAXIS"]) + Amount;
                        }
                    }
                }
            }

            if (GraphKind == GraphType.Top)
            {
                // Converts each amount to its share of the total across every row of Data, not
                // just the 24 charted. Amounts 300, 100 and 100 give 60, 20 and 20; if the total
                // is not above zero every share is 0.
                if (Percent.IsChecked == true)
                {
                    // Percentages are shown with two decimals; GetSql restores the normal number
                    // format on the next query.
                    StringFormat = "F2";
                    decimal Total = 0;

                    foreach (DataRow Row in Data.Rows)
                    {
                        if (Row["AMOUNT"] != DBNull.Value)
                        {
                            Total = Total + (decimal)Row["AMOUNT"];
                        }
                    }

                    foreach (DataRow Row in Data.Rows)
                    {
                        decimal Percent = 0;

                        if (Total > 0 && Row["AMOUNT"] != DBNull.Value)
                        {
                            Percent = ((decimal)Row["AMOUNT"] * 100) / Total;
                        }

                        Row["AMOUNT"] = Percent;
                    }
                }

                T.Rows.Clear();

                // The queries sort by amount descending, so the rows kept are the largest.
                for (int Counter = 0; Counter < Data.Rows.Count; Counter++)
                {
                    DataRow Row = T.NewRow();

                    Row["XAXIS"] = Data.Rows[Counter]["NAME"];
                    Row["YAXIS"] = Data.Rows[Counter]["AMOUNT"];
                    T.Rows.Add(Row);

                    // The break comes after the row is added, so the row at Counter 23 is the last
                    // one kept, which makes 24 rows.
                    if (Counter >= 23)
                    {
                        break;
                    }
                }
            }

            if (GraphKind == GraphType.Breakup)
            {
                // Unlike Top, this copies every row of Data with no limit.
                T.Rows.Clear();

                for (int Counter = 0; Counter < Data.Rows.Count; Counter++)
                {
                    DataRow Row = T.NewRow();

                    Row["XAXIS"] = Data.Rows[Counter]["NAME"];
                    Row["YAXIS"] = Data.Rows[Counter]["AMOUNT"];
                    T.Rows.Add(Row);
                }
            }

            // Builds the same 24 hour slots as the hourly sales report but adds customer counts
            // instead of amounts.
            if (GraphKind == GraphType.Count)
            {
                T.Rows.Clear();

                for (int Hour = 1; Hour <= 24; Hour++)
                {
                    DataRow R = T.NewRow();
                    R["HOUR"] = Hour;
                    R["XAXIS"] = Hour.ToString().PadLeft(2, '0') + ":00";
                    R["YAXIS"] = 0;
                    T.Rows.Add(R);
                }

                foreach (DataRow Row in Data.Rows)
                {
                    int Hour = ((int)Row["WHOUR"]) + 1;

                    // A null count is taken as zero.
                    int Customers = Row["CUSTOMERS"] != DBNull.Value ? (int)Row["CUSTOMERS"] : 0;

                    foreach (DataRow R in T.Rows)
                    {
                        if ((int)R["HOUR"] == Hour)
                        {
                            R["YAXIS"] = ((decimal)R["YAXIS"]) + Customers;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the SQL for the selected report and sets up what the later steps need: GraphKind,
        /// StringFormat, DefaultBrush, Caption and SubCaption. The default is a daily sum of net
        /// line amounts for trading goods, one query per report index. It throws for the account
        /// and goods reports when nothing has been selected.
        /// </summary>
        private string GetSql()
        {
            string Sql;

            // These are reset on every call so that a format or kind set for an earlier report
            // does not carry over.
            GraphKind = GraphType.Daily;
            StringFormat = Settings.Global.NumberFormat;
            DefaultBrush = GetBrush();
            SetCaption();

            // Only cases 0 to 3 keep this base query and append a document filter and GROUP BY to
            // it; every other case replaces Sql entirely.
            Sql = "SELECT T.DATE, SUM(IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED), 0)) AS AMOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND G.TRADING = 'Y'";

            if (Location > 0)
            {
                // Location is an integer, so its text form holds only digits.
                Sql += " AND T.LOCATION = " + Location.ToString();
            }

            switch (GraphNames.SelectedIndex)
            {
                case 0 /* Sales */:
                    // Document code 7 is what this code pairs with Sales; 9, 4 and 5 are paired
                    // with the other three cases here and in the matching item cases below.
                    Sql = Sql + " AND T.DOCUMENT = 7 GROUP BY T.DATE;";
                    break;
                case 1 /* Sale Returns */:
                    Sql = Sql + " AND T.DOCUMENT = 9 GROUP BY T.DATE;";
                    break;
                case 2 /* Purchases */:
                    Sql = Sql + " AND T.DOCUMENT = 4 GROUP BY T.DATE;";
                    break;
                case 3 /* Purchase Returns */:
                    Sql = Sql + " AND T.DOCUMENT = 5 GROUP BY T.DATE;";
                    break;
                case 4 /* Expense Acccount */:
                case 5 /* Income Account */:
                    // An account of 0 means none has been chosen through Account_Click.
                    if (Account == 0)
                    {
                        throw new DorlenoException("Please select an " + GraphList[GraphNames.SelectedIndex] + "\nfirst by clicking on Select Account button at the bottom !");
                    }
                    else
                    {
                        Caption = Caption + " - " + AccountName;
                        // Sums DEBIT − CREDIT per day for the chosen account over documents with
                        // codes up to 9; ProcessData flips the sign for Income Account.
                        Sql = "SELECT T.DATE, SUM(F.DEBIT - F.CREDIT) AS AMOUNT FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT <= 9 AND F.ACCOUNT = " + Account.ToString();

                        if (Location > 0)
                        {
                            Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                        }

                        Sql = Sql + " GROUP BY T.DATE;";
                    }
                    break;
                case 6 /* Expenses */:
                case 7 /* Income */:
                    Sql = "SELECT T.DATE, SUM(F.DEBIT - F.CREDIT) AS AMOUNT FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID INNER JOIN ONEX." +
                        ((Settings.AccountGrouping == "B") ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " AS G ON A." + ((Settings.AccountGrouping == "B") ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " = G.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT <= 9 AND G.REPORT = 'P' AND G.REPORTSIDE = '" +
                        (GraphNames.SelectedIndex == 6 ? "E" : "I") + "' AND A.NOINCEXP = 'N'";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    Sql = Sql + " GROUP BY T.DATE;";
                    break;
                case 8 /* Hourly Sales */:
                    // Begin and End are narrowed to Today after BuildTable has run, so
                    // GetDataAsync queries that single day whatever period is selected.
                    GraphKind = GraphType.Hourly;
                    Caption = GraphList[GraphNames.SelectedIndex] + " (" + Today.ToLongDateString() + ")";
                    Begin = Today;
                    End = Today;

                    // A transaction without a timestamp is counted in hour 11, which ProcessData
                    // shows in the "12:00" slot.
                    Sql = "SELECT H.WHOUR, SUM(AMOUNT) AS AMOUNT FROM (SELECT IIF(T.TIMESTAMP IS NOT NULL, DATEPART(HOUR, T.TIMESTAMP), 11) AS WHOUR, IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED), 0) AS AMOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND G.TRADING = 'Y' AND T.DOCUMENT = 7";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    Sql = Sql + ") AS H GROUP BY H.WHOUR ORDER BY H.WHOUR;";
                    break;
                case 9 /* Item Sales */:
                case 10 /* Item Sale Returns */:
                case 11 /* Item Purchases */:
                case 12 /* Item Purchase Returns */:
                    // Zero means no item has been chosen through Goods_Click.
                    if (Goods == 0)
                    {
                        throw new DorlenoException("Please select a Goods or Service\nfirst by clicking on Select Goods or Service button at the bottom !");
                    }
                    else
                    {
                        Caption = Caption + " - " + GoodsName;
                        // Unlike the base query, this one has no join to GOODS and so no TRADING
                        // filter; it filters on the single chosen item.
                        Sql = "SELECT T.DATE, SUM(IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED), 0)) AS AMOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND I.GOODS = " + Goods.ToString();

                        if (Location > 0)
                        {
                            Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                        }

                        switch (GraphNames.SelectedIndex)
                        {
                            case 9 /* Item Sales */:
                                Sql = Sql + " AND T.DOCUMENT = 7 GROUP BY T.DATE;";
                                break;
                            case 10 /* Item Sale Returns */:
                                Sql = Sql + " AND T.DOCUMENT = 9 GROUP BY T.DATE;";
                                break;
                            case 11 /* Item Purchase */:
                                Sql = Sql + " AND T.DOCUMENT = 4 GROUP BY T.DATE;";
                                break;
                            case 12 /* Item Purchase Returns */:
                                Sql = Sql + " AND T.DOCUMENT = 5 GROUP BY T.DATE;";
                                break;
                        }
                    }
                    break;
                case 13 /* TopExpense */:
                    GraphKind = GraphType.Top;
                    // The caption shows the range that BuildTable worked out, so it depends on
                    // BuildTable having set Begin and End.
                    Caption = GraphList[GraphNames.SelectedIndex] + " (" + Begin.Value.ToString(Settings.Global.DateFormatString) + "  To  " + End.Value.ToString(Settings.Global.DateFormatString) + ")";
                    SubCaption = (Percent.IsChecked == true) ? "Percent" : "Amount";

                    // Per-account DEBIT − CREDIT over expense-side profit-and-loss groups, keeping
                    // only positive totals, largest first, with the account name added by an outer
                    // join.
                    Sql = "SELECT A.ID AS ACCOUNT, A.NAME AS NAME, R.AMOUNT AS AMOUNT FROM (SELECT F.ACCOUNT AS ACCOUNT, SUM(F.DEBIT - F.CREDIT) AS AMOUNT FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID INNER JOIN ONEX.";

                    if (Settings.AccountGrouping == "B")
                    {
                        Sql = Sql + "ACCOUNTGROUP";
                    }
                    else
                    {
                        Sql = Sql + "ACCOUNTSGROUP";
                    }

                    Sql = Sql + " AS G ON A.";

                    if (Settings.AccountGrouping == "B")
                    {
                        Sql = Sql + "ACCOUNTGROUP";
                    }
                    else
                    {
                        Sql = Sql + "ACCOUNTSGROUP";
                    }

                    Sql = Sql + " = G.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT <= 9 AND G.REPORT = 'P' AND G.REPORTSIDE = 'E' AND A.NOINCEXP = 'N'";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    Sql = Sql + " GROUP BY F.ACCOUNT) AS R INNER JOIN ONEX.ACCOUNT AS A ON R.ACCOUNT = A.ID WHERE R.AMOUNT > 0 ORDER BY R.AMOUNT DESC;";
                    break;
                case 14 /* TopGoods */:
                case 15 /* TopServices */:
                    GraphKind = GraphType.Top;
                    Caption = GraphList[GraphNames.SelectedIndex] + " (" + Begin.Value.ToString(Settings.Global.DateFormatString) + "  To  " + End.Value.ToString(Settings.Global.DateFormatString) + ")";
                    SubCaption = (Percent.IsChecked == true) ? "Percent" : "Amount";

                    // Net sales line amounts per item, joined to GOODS afterwards so that only
                    // trading items of type 'G' for index 14 or 'S' for index 15 remain, largest
                    // first.
                    Sql = "SELECT G.ID AS GOODS, G.NAME AS NAME, R.AMOUNT AS AMOUNT FROM (SELECT I.GOODS AS GOODS, SUM(IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED), 0)) AS AMOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID WHERE T.TYPE = 'R' AND T.DOCUMENT = 7 AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    Sql = Sql + " GROUP BY I.GOODS) AS R INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID WHERE G.TRADING = 'Y' AND G.TYPE = '" + (GraphNames.SelectedIndex == 14 ? "G" : "S") + "' ORDER BY R.AMOUNT DESC;";
                    break;
                case 16 /* TopReceivables */:
                case 17 /* TopPayables */:
                    GraphKind = GraphType.Top;
                    // The caption shows Today because these reports take a balance as of that day
                    // and not a range.
                    Caption = GraphList[GraphNames.SelectedIndex] + " (" + Today.ToLongDateString() + ")";
                    SubCaption = (Percent.IsChecked == true) ? "Percent" : "Amount";

                    // Index 16 and index 17 each keep their own pair of DTYPE codes.
                    string D = "D.BALANCE = 'Y' AND " + (GraphNames.SelectedIndex == 16 ? "(D.DTYPE = 'SUO' OR D.DTYPE = 'DNO')" : "(D.DTYPE = 'SUI' OR D.DTYPE = 'CNI')");

                    // Sums, per account, what ONEX.BILLDATEBALANCE returns for each bill dated up
                    // to @DATE, counting only accounts whose BILLWISE is 'Y'; GetDataAsync binds
                    // @DATE for these two indexes.
                    Sql = "SELECT A.ID AS ACCOUNT, A.NAME AS NAME, R.AMOUNT AS AMOUNT FROM (SELECT T.ACCOUNT AS ACCOUNT, SUM(ONEX.BILLDATEBALANCE(T.ID, @DATE)) AS AMOUNT FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID INNER JOIN ONEX.ACCOUNTINFO AS A ON T.ACCOUNT = A.ACCOUNT WHERE A.BILLWISE = 'Y' AND T.TYPE = 'R' AND T.DATE <= @DATE AND T.BILL = 'Y'";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    Sql = Sql + " AND " + D + " GROUP BY T.ACCOUNT) AS R INNER JOIN ONEX.ACCOUNT AS A ON R.ACCOUNT = A.ID ORDER BY R.AMOUNT DESC;";
                    break;
                case 18 /* TopIncome */:
                    GraphKind = GraphType.Top;
                    Caption = GraphList[GraphNames.SelectedIndex] + " (" + Begin.Value.ToString(Settings.Global.DateFormatString) + "  To  " + End.Value.ToString(Settings.Global.DateFormatString) + ")";
                    SubCaption = (Percent.IsChecked == true) ? "Percent" : "Amount";

                    Sql = "SELECT A.ID AS ACCOUNT, A.NAME AS NAME, R.AMOUNT AS AMOUNT FROM (SELECT F.ACCOUNT AS ACCOUNT, SUM(F.CREDIT - F.DEBIT) AS AMOUNT FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID INNER JOIN ONEX.";

                    if (Settings.AccountGrouping == "B")
                        Sql = Sql + "ACCOUNTGROUP";
                    else
                        Sql = Sql + "ACCOUNTSGROUP";

                    Sql = Sql + " AS G ON A.";

                    if (Settings.AccountGrouping == "B")
                        Sql = Sql + "ACCOUNTGROUP";
                    else
                        Sql = Sql + "ACCOUNTSGROUP";

                    Sql = Sql + " = G.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT <= 9 AND G.REPORT = 'P' AND G.REPORTSIDE = 'I' AND A.NOINCEXP = 'N'";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    Sql = Sql + " GROUP BY F.ACCOUNT) AS R INNER JOIN ONEX.ACCOUNT AS A ON R.ACCOUNT = A.ID WHERE R.AMOUNT > 0 ORDER BY R.AMOUNT DESC;";
                    break;
                case 19 /* HourlyCust */:
                    // Counts one per sales transaction, grouped by hour of its timestamp; the
                    // count is shown with no decimals.
                    GraphKind = GraphType.Count;
                    Caption = GraphList[GraphNames.SelectedIndex] + " (" + Today.ToLongDateString() + ")";
                    SubCaption = "Count";
                    Begin = Today;
                    End = Today;
                    StringFormat = "F0";

                    Sql = "SELECT H.WHOUR, SUM(CUSTOMER) AS CUSTOMERS FROM (SELECT IIF(T.TIMESTAMP IS NOT NULL, DATEPART(HOUR, T.TIMESTAMP), 11) AS WHOUR, 1 AS CUSTOMER FROM ONEX.TRANS AS T WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.DOCUMENT = 7";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    Sql = Sql + ") AS H GROUP BY H.WHOUR ORDER BY H.WHOUR;";
                    break;
                case 20 /* Top1 */:
                case 21 /* Top2 */:
                    GraphKind = GraphType.Top;
                    Caption = GraphList[GraphNames.SelectedIndex] + " (" + Begin.Value.ToString(Settings.Global.DateFormatString) + "  To  " + End.Value.ToString(Settings.Global.DateFormatString) + ")";
                    SubCaption = (Percent.IsChecked == true) ? "Percent" : "Amount";

                    // Margin per item is the net line amount minus quantity times cost. Quantity
                    // is divided by the batch CONVERSION when that is positive, and the cost rate
                    // is the first positive value among COSTRATE, OLDCOSTRATE and the batch
                    // COSTRATE, with batch PRATE used last. For an amount of 120, quantity 10, no
                    // conversion and an OLDCOSTRATE of 9, the margin is 30.
                    Sql = "SELECT G.ID AS GOODS, G.NAME AS NAME, R.AMOUNT FROM (SELECT T.GOODS, ABS(T.MARGIN) AS AMOUNT FROM (SELECT I.GOODS AS GOODS, SUM(IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED) - (IIF(B.CONVERSION > 0, I.QUANTITY / B.CONVERSION, I.QUANTITY) * IIF(IIF(I.COSTRATE > 0, I.COSTRATE, I.OLDCOSTRATE) > 0, IIF(I.COSTRATE > 0, I.COSTRATE, I.OLDCOSTRATE), IIF(B.COSTRATE > 0, B.COSTRATE, B.PRATE))), 0)) AS MARGIN FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID WHERE T.TYPE = 'R' AND T.DOCUMENT = 7 AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    // Index 20 keeps positive margins and index 21 negative ones; ABS above lets
                    // both sort largest first.
                    Sql = Sql + " GROUP BY I.GOODS) AS T WHERE T.MARGIN " + ((GraphNames.SelectedIndex == 20) ? ">" : "<") + " 0) AS R INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID WHERE G.TRADING = 'Y' ORDER BY R.AMOUNT DESC;";
                    break;
                case 22 /* TopCustomer*/:
                case 23 /* TopSupplier*/:
                    GraphKind = GraphType.Top;
                    Caption = GraphList[GraphNames.SelectedIndex] + " (" + Begin.Value.ToString(Settings.Global.DateFormatString) + "  To  " + End.Value.ToString(Settings.Global.DateFormatString) + ")";
                    SubCaption = (Percent.IsChecked == true) ? "Percent" : "Amount";

                    // Totals ONEX.GETDOCAMOUNT per account over documents with code 7 for
                    // customers or code 4 for suppliers, leaving out accounts whose CASH is not
                    // 'N'.
                    Sql = "SELECT A.ID, A.NAME, R.AMOUNT FROM (SELECT T.ACCOUNT AS ACCOUNT, SUM(ONEX.GETDOCAMOUNT(T.ID)) AS AMOUNT FROM ONEX.TRANS AS T WHERE T.TYPE = 'R' AND T.DOCUMENT = " + (GraphNames.SelectedIndex == 23 ? "4" : "7") + " AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END";

                    if (Location > 0)
                    {
                        Sql = Sql + " AND T.LOCATION = " + Location.ToString();
                    }

                    Sql = Sql + " GROUP BY T.ACCOUNT) AS R INNER JOIN ONEX.ACCOUNT AS A ON R.ACCOUNT = A.ID WHERE A.CASH = 'N' ORDER BY R.AMOUNT DESC;";
                    break;
            }

            return Sql;
        }
    }
}
