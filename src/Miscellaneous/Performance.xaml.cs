/*
 * Shows one month of per-day usage and production for the selected machine, both in a grid and as
 * a line graph. On load, the year and month pickers are filled, the backing table is built and the
 * grid columns are bound to it. GetPerformanceAsync rebuilds the table as one row per day of the
 * month. It reads the machine's start, stop and rate, then spreads each overlapping usage record's
 * time and quantity across the days it covers, and finally derives percentages, rates and
 * variance. RedrawGraph copies whichever column is chosen by the checked option into the graph.
 * StartWait and StopWait bracket the query and toggle the Started flag that gates redraws.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows.Media;
using Dorleno.Miscellaneous;

namespace Dorleno.Miscellaneous
{
    public partial class Performance
    {
        #region MemberData
        /// <summary>
        /// One row per day of the selected month, added in day order, so row index i always belongs
        /// to day i+1; the spreading loop relies on this.
        /// </summary>
        private DataTable T;
        private ObservableCollection<string> Years;
        private ObservableCollection<string> Months;
        /// <summary>
        /// False until the first query finishes, and false again while one runs, so option changes
        /// never redraw from a table that is missing or half filled.
        /// </summary>
        private bool Started = false;
        #endregion
        #region WindowMethods
        public Performance()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Years = new ObservableCollection<string>();
                // The list starts at 2020, so an entry's index equals year minus 2020;
                // GetPerformanceAsync uses the same offset to turn SelectedIndex back into a year.
                for (int i = 2020; i <= 2100; i++) Years.Add(i.ToString());
                Year.ItemsSource = Years;
                Year.SelectedIndex = DateTime.Now.Year - 2020;
                Months = new ObservableCollection<string>();
                Month.ItemsSource = Months;
                // Months are listed in calendar order, so SelectedIndex is month minus one.
                foreach (var s in DateExtension.MonthNames) Months.Add(s);
                Month.SelectedIndex = DateTime.Now.Month - 1;
                // The table must exist before StartGrid, because the grid's BrowseTable is bound
                // to it.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
            }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
        #region BuildTable
        /// <summary>
        /// USAGE is Int32 and the numeric rest are Decimal; the (int) and (decimal) unboxing casts
        /// elsewhere depend on these exact types.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            DataColumn Column = new DataColumn("DATE", Type.GetType("System.String"));
            T.Columns.Add(Column);
            Column = new DataColumn("USAGE", Type.GetType("System.Int32"));
            T.Columns.Add(Column);
            Column = new DataColumn("USAGEP", Type.GetType("System.Decimal"));
            T.Columns.Add(Column);
            Column = new DataColumn("PRODUCTION", Type.GetType("System.Decimal"));
            T.Columns.Add(Column);
            Column = new DataColumn("RATE", Type.GetType("System.Decimal"));
            T.Columns.Add(Column);
            Column = new DataColumn("VARIANCE", Type.GetType("System.Decimal"));
            T.Columns.Add(Column);
            Column = new DataColumn("NODATA", Type.GetType("System.String"));
            T.Columns.Add(Column);
        }
        /// <summary>
        /// Seeds every numeric cell with zero so later code can add to the cells and unbox them
        /// without meeting DBNull. The row is added to T immediately, which keeps rows in day
        /// order.
        /// </summary>
        private DataRow GetNewRow()
        {
            DataRow Row = T.NewRow();
            Row["DATE"] = "";
            Row["USAGE"] = 0;
            Row["USAGEP"] = 0m;
            Row["PRODUCTION"] = 0m;
            Row["RATE"] = 0m;
            Row["VARIANCE"] = 0m;
            Row["NODATA"] = "";
            T.Rows.Add(Row);
            return Row;
        }
        #endregion
        void PushFocus()
        {
            PerfGrid.Focus();
        }
        #region CommonMethods
        /// <summary>
        /// Disabling the whole window stops a second Refresh from starting while a query is still
        /// running.
        /// </summary>
        public void StartWait()
        {
            Started = false;
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            IsEnabled = false;
        }
        public void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Started = true;
        }
        #endregion
        #region GridMethods
        /// <summary>
        /// Each column binds to a table column through FieldName. The two columns both headed "%"
        /// are told apart only by their tooltips.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, PerfGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            PerfGrid.Columns.Add(Column);
            
            Column = new DGridColumn(DGridColumnType.TextBox, PerfGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Usage";
            Column.ToolTip = "In Minutes";
            Column.FieldName = "USAGE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            PerfGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, PerfGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "%";
            Column.ToolTip = "Usage in %";
            Column.Footer = "";
            Column.FieldName = "USAGEP";
            Column.FormatString = "F2";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            PerfGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, PerfGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Production";
            Column.Footer = "";
            Column.FieldName = "PRODUCTION";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            PerfGrid.Columns.Add(Column);
            
            Column = new DGridColumn(DGridColumnType.TextBox, PerfGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Rate";
            Column.ToolTip = "Rate of Production";
            Column.Footer = "";
            Column.FieldName = "RATE";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            PerfGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, PerfGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "%";
            Column.ToolTip = "Variance in %";
            Column.Footer = "";
            Column.FieldName = "VARIANCE";
            Column.FormatString = "F2";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            PerfGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, PerfGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "";
            Column.Footer = "";
            Column.FieldName = "NODATA";
            Column.FillGrid = true;
            PerfGrid.Columns.Add(Column);

            PerfGrid.BrowseData = new BrowseTable(PerfGrid, T);
            PerfGrid.Start();
        }
        #endregion
        #region Operations
        /// <summary>
        /// Returns true only when every step succeeds; any exception is shown and gives false. The
        /// finally block always closes the connection, re-enables the window, resets the grid and
        /// redraws the graph, so after a failure the graph shows whatever day rows were already
        /// added.
        /// </summary>
        public async Task<bool> GetPerformanceAsync()
        {
            bool R = false;
            int WorkMins = 0;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                T.Rows.Clear();
                MLine.Slots.Clear();
                RateText.Text = "";
                // For example, year index 5 and month index 2 give 1 March 2025.
                var D = new DateTime(2020 + Year.SelectedIndex, Month.SelectedIndex + 1, 1);
                var Start = D.DateToMoment();
                // Stop is the moment at which the next month begins, so the month covers Start up
                // to but not including Stop.
                var Stop = D.MonthEnd().AddDays(1).DateToMoment();
                MLine.Date = D;
                // Day rows are created before any validation, so the grid lists the month's dates
                // even when the query later fails.
                for (var C = D; C <= D.MonthEnd(); C = C.AddDays(1)) GetNewRow()["DATE"] = C.ToString(Settings.Global.DateFormatString);
                if (Machine.ID == 0) throw new DorlenoException("Activity is not Selected !");
                Connection = await ConnectionString.GetConnectionAsync();
                var Query = "SELECT * FROM ONEX.MACHINE WHERE ID = @MACHINE";
                var Command = new SqlCommand(Query, Connection);
                // A timeout of zero makes SqlClient wait without limit.
                Command.CommandTimeout = 0;
                Command.Parameters.AddWithValue("@MACHINE", Machine.ID);
                var M = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                decimal ProRate;
                // Exactly one machine row is required; none or several is treated as an error.
                if (M.Rows.Count == 1)
                {
                    var Row = M.Rows[0];
                    this.Start.SetMinutes((int)Row["START"]);
                    this.Stop.SetMinutes((int)Row["STOP"]);
                    // Working minutes per day; for example START 480 and STOP 1020 give 540.
                    // USAGEP is measured against this figure.
                    WorkMins = (int)Row["STOP"] - (int)Row["START"];
                    ProRate = (decimal)Row["RATE"];
                    RateText.Text = "Rate of Production : " + ProRate.ToString(Settings.Global.QuantityFormat) + " per Hour";
                }
                else throw new DorlenoException("Could not read Activity data !");
                // Selects usage records that overlap the month at all (START before month end and
                // STOP after month start). The foreman filter is added only for a positive ID. The
                // command is reused, so @MACHINE is still bound.
                Query = "SELECT * FROM ONEX.MACHINEUSAGE WHERE MACHINE = @MACHINE" + (Foreman.ID <= 0 ? "" : " AND FOREMAN = @FOREMAN") + " AND START < @STOP AND STOP > @START;";
                Command.CommandText = Query;
                Command.Parameters.AddWithValue("@FOREMAN", Foreman.ID);
                Command.Parameters.AddWithValue("@STOP", Stop);
                Command.Parameters.AddWithValue("@START", Start);
                M = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                foreach (DataRow N in M.Rows)
                {
                    var UStart = (int)N["START"];
                    var UStop = (int)N["STOP"];
                    // Measured before clipping, so a record's quantity is prorated over its full
                    // length and only the share inside the month is credited.
                    int MinUsed = UStop - UStart;
                    var UPro = (decimal)N["QUANTITY"];
                    if (UStart < Start) UStart = Start;
                    if (UStop > Stop) UStop = Stop;
                    List<Tuple<int, int, decimal>> Temp = new List<Tuple<int, int, decimal>>();
                    // Splits the clipped record across calendar days. For example, a record
                    // covering the last 120 minutes of day 3 and the first 120 of day 4 yields (3,
                    // 120) and (4, 120).
                    for (var C = D; C <= D.MonthEnd(); C = C.AddDays(1))
                    {
                        var Start1 = C.DateToMoment();
                        var Stop1 = C.AddDays(1).DateToMoment();
                        if (Stop1 > UStart && Start1 < UStop)
                        {
                            var Start2 = Start1 > UStart ? Start1 : UStart;
                            var Stop2 = Stop1 < UStop ? Stop1 : UStop;
                            Temp.Add(new Tuple<int, int, decimal>(C.Day, Stop2 - Start2, 0));
                        }
                    }
                    // Records with zero quantity add neither usage nor production. A record whose
                    // stop is not after its start matches no day, so Temp stays empty and the
                    // division by MinUsed never runs for it.
                    if (UPro > 0m) foreach (var Item in Temp)
                        {
                            T.Rows[Item.Item1 - 1]["USAGE"] = (int)T.Rows[Item.Item1 - 1]["USAGE"] + Item.Item2;
                            // Production is prorated by time: a quantity of 100 over a 240-minute
                            // record with 120 minutes on this day adds 50.
                            T.Rows[Item.Item1 - 1]["PRODUCTION"] = (decimal)T.Rows[Item.Item1 - 1]["PRODUCTION"] + (UPro * Item.Item2 / MinUsed);
                        }
                }
                foreach (DataRow Row in T.Rows)
                {
                    // For example, 270 used of 540 working minutes gives 50; with WorkMins zero
                    // the cell stays 0.
                    if (WorkMins > 0) Row["USAGEP"] = (decimal)((int)Row["USAGE"] * 100) / WorkMins;
                    if ((int)Row["USAGE"] > 0)
                    {
                        // With Hour checked, the rate is per hour (50 in 120 minutes gives 25);
                        // otherwise it is per minute (about 0.4167).
                        if (Hour.IsChecked == true) Row["RATE"] = (decimal)Row["PRODUCTION"] / ((int)Row["USAGE"] / 60m);
                        else Row["RATE"] = (decimal)Row["PRODUCTION"] / (int)Row["USAGE"];
                        if (ProRate > 0m)
                        {
                            // Variance always uses the hourly rate, whatever Hour says, because
                            // ProRate is per hour. For example, 25 against a ProRate of 20 gives
                            // 25 percent.
                            Row["VARIANCE"] = (decimal)Row["PRODUCTION"] / ((int)Row["USAGE"] / 60m);
                            Row["VARIANCE"] = ((decimal)Row["VARIANCE"] - ProRate) * 100 / ProRate;
                        }
                    }
                }
                R = true;
            }
            catch (Exception e)
            {
                R = false;
                this.Invalidate();
                e.ShowError(Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                PerfGrid.Reset();
                PushFocus();
                RedrawGraph();
            }
            return R;
        }
        #endregion
        #region DataEvents
        /// <summary>
        /// The checks run in order and each checked option overwrites the previous one, so the last
        /// checked option in this list decides the field and brush.
        /// </summary>
        private void RedrawGraph()
        {
            string F = "";
            if (Usage.IsChecked == true)
            {
                F = "USAGE";
                MLine.LineBrush = Brushes.DodgerBlue;
            }
            if (UsageP.IsChecked == true)
            {
                F = "USAGEP";
                MLine.LineBrush = Brushes.Chocolate;
            }
            if (Production.IsChecked == true)
            {
                F = "PRODUCTION";
                MLine.LineBrush = Brushes.Green;
            }
            if (Rate.IsChecked == true)
            {
                F = "RATE";
                MLine.LineBrush = Brushes.SaddleBrown;
            }
            if (Variance.IsChecked == true)
            {
                F = "VARIANCE";
                MLine.LineBrush = Brushes.DarkKhaki;
            }
            MLine.Slots.Clear();
            foreach(DataRow Row in T.Rows)
            {
                MonthLineItem Item = new MonthLineItem();
                // USAGE holds boxed Int32 values, so it must be unboxed as int before widening to
                // decimal; the other fields are already decimal.
                Item.Number = F == "USAGE" ? (decimal)(int)Row[F] : (decimal)Row[F];
                MLine.Slots.Add(Item);
            }
            MLine.Counter++;
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited; the method catches and shows its own errors, and the window stays
            // disabled until it ends.
            GetPerformanceAsync();
        }
        private void Field_Checked(object sender, RoutedEventArgs e)
        {
            // Redraws from the rows already loaded without querying again, and only once a load
            // has completed.
            if (Started) RedrawGraph();
        }
        #endregion
    }
}
