/*
 * Builds a two-column profit and loss statement in a grid, with previous and current period
 * amounts side by side. On load the window creates an in-memory table and binds grid columns to
 * it. Refresh reads the chosen dates and lets a TwoPeriods object compute both periods. DrawReport
 * then lays out the row skeleton by walking the account group tree, and AddAmounts fills each
 * period's column. Rows are matched to amounts by their ID and ROWTYPE values, so the layout must
 * be finished before amounts are written. The schedule and T buttons read the FinancialStatement
 * objects held in Years and stay disabled until a refresh succeeds.
 */
using Microsoft.Win32;
using Dorleno.Accounts;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for Profit & Loss
    /// </summary>

    public partial class ProfitQLoss : Window
    {
        /// <summary>
        /// Replaced on each refresh and holds both periods and their statements, which the schedule
        /// and T buttons read later. It is null until the first refresh.
        /// </summary>
        private TwoPeriods Years;
        /// <summary>
        /// Report rows for the grid. The table is created once in BuildTable and only cleared on
        /// refresh, so the instance StartGrid handed to BrowseTable stays the same.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// One colour object shared by every RowColor call, whose Foreground is overwritten each
        /// time it is returned.
        /// </summary>
        private DGridRowColor GridRowColor;
        public ProfitQLoss() 
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			try
			{
                Warn.Text = GlobalStrings.QuickWarn;
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("NAME");
                GridRowColor.Targets.Add("PYEAR");
                GridRowColor.Targets.Add("CYEAR");
                // BuildTable must run before StartGrid, because StartGrid hands T to the grid's
                // BrowseTable.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
			{
                this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}
        }

        public void PushFocus()
        {
            QPGrid.Focus();
        }

        /// <summary>
        /// Pairs with StopWait around a refresh. Disabling the whole window blocks a second refresh
        /// or other clicks while the report is computed.
        /// </summary>
        public void StartWait()
        {
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// Closes only on Yes; on No, focus goes back to the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.Close();
            }
            else PushFocus();
        }


        public void BuildTable()
        {
            // ID links a row to an account group and is 0 for headings, blank rows and marker
            // rows. BOLD and TOTAL are Y/N flags, and ROWTYPE tags the special rows. PYEAR and
            // CYEAR hold the two period amounts and stay DBNull where nothing is written.
            T = new DataTable();
            DataColumn C;
            C = new DataColumn("ID", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("SCH", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("PYEAR", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("CYEAR", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("BOLD", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("TOTAL", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("ROWTYPE", typeof(string));
            T.Columns.Add(C);
        }

        /// <summary>
        /// Adds the row to T at once, so rows appear in the order of the calls. Callers then
        /// overwrite the defaults of ID 0, TOTAL N and ROWTYPE NN where needed.
        /// </summary>
        public DataRow GetNewRow(string Bold = "N")
        {
            DataRow R = T.NewRow();
            R["ID"] = 0;
            R["BOLD"] = Bold;
            R["TOTAL"] = "N";
            R["ROWTYPE"] = "NN";
            T.Rows.Add(R);
            return R;
        }


        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, QPGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.FieldName = "NAME";
            C.FillGrid = true;
            QPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, QPGrid);
            C.DataType = DGridDataType.String;
            C.Header = "S";
            C.ToolTip = "Schedule";
            C.FieldName = "SCH";
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            QPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, QPGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Previous";
            C.ToolTip = "Previous Period";
            C.Footer = "";
            C.FieldName = "PYEAR";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            QPGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, QPGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Current";
            C.ToolTip = "Current Period";
            C.Footer = "";
            C.FieldName = "CYEAR";
            C.Width = 108;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            QPGrid.Columns.Add(C);

            // Grid columns are bound to T by FieldName, so these names must match the columns
            // created in BuildTable.
            QPGrid.BrowseData = new BrowseTable(QPGrid, T);
            QPGrid.GetRowColor = RowColor;
            QPGrid.Start();
        }

        /// <summary>
        /// Colours one cell. A negative PYEAR or CYEAR amount turns red, and because that check
        /// comes first it wins even on bold rows. Otherwise any cell of a non-bold row gets the
        /// label brush, and bold rows get null. For example, a CYEAR of -250 on a bold total is
        /// red, while 250 there returns null.
        /// </summary>
        public DGridRowColor RowColor(Object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;
            if (column.FieldName=="PYEAR")
            {
                // The DBNull check guards the cast, since PYEAR stays empty when there is no
                // previous year.
                if (R["PYEAR"]!=DBNull.Value && (decimal)R["PYEAR"]<0)
                {
                    GridRowColor.Foreground = Brushes.Red;
                    return GridRowColor;
                }
            }
            else if (column.FieldName == "CYEAR")
            {
                if (R["CYEAR"] != DBNull.Value && (decimal)R["CYEAR"]<0)
                {
                    GridRowColor.Foreground = Brushes.Red;
                    return GridRowColor;
                }
            }
            if ((string)R["BOLD"] != "Y")
            {
                GridRowColor.Foreground = AllColors.LabelBrush;
                return GridRowColor;
            }
            return null;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is discarded; DrawReportAsync catches and shows exceptions from its own try
            // block.
            _ = DrawReportAsync();
        }

        public async Task<bool> DrawReportAsync()
        {
            // Done decides in finally whether the schedule and T buttons become usable, so any
            // failure leaves them disabled.
            bool Done = false;
            Status.Text = "";
            StartWait();
            try
            {
                T.Rows.Clear();
                Years = new TwoPeriods(From.Date.Value.GetJustDate(), To.Date.Value.GetJustDate());
                // The tooltips on the two amount columns are set to the compared date ranges
                // before the period is validated.
                QPGrid.GetColumn("PYEAR").ToolTip = Years.PreviousFrom.ToString(Settings.Global.DateFormatString) + " To " + Years.PreviousTo.ToString(Settings.Global.DateFormatString);
                QPGrid.GetColumn("CYEAR").ToolTip = Years.CurrentFrom.ToString(Settings.Global.DateFormatString) + " To " + Years.CurrentTo.ToString(Settings.Global.DateFormatString);
                // A null CurrentYear is treated as an invalid period. Throwing sends it to the
                // catch below, which shows the error and leaves Done false.
                if (Years.CurrentYear == null)
                {
                    throw new DorlenoException("Invalid period !");
                }
                this.SetTableSubCaption("for the period " + Years.CurrentFrom.ToLongDateString() + " to " + Years.CurrentTo.ToLongDateString());
                // Rows are laid out and the update time is shown only when the period computation
                // reports success.
                Done = await Years.DrawReportAsync();
                if (Done)
                {
                    DrawReport();
                    Status.Text = Utility.GetUpdatedTime();
                }
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                StopWait();
                ScheduleButton.IsEnabled = Done;
                TButton.IsEnabled = Done;
            }
            PushFocus();
            return Done;
        }

        /// <summary>
        /// Lays out the report skeleton with no amounts: an income section, an expenditure section,
        /// the profit summary and the notes, separated by blank rows. AddAmounts later fills group
        /// rows by ID and the marker rows by their row type.
        /// </summary>
        public void DrawReport()
        {
            DataRow R;
            R = GetNewRow("Y");
            R["NAME"] = "I N C O M E";
            int ParentID = 0;
            // Expands the first root group (PARENT 0) on the income side. Level -1 adds no row for
            // the root itself, so its amount lands on the T O T A L row that carries its ID.
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "I")
                {
                    ParentID = (int)G["ID"];
                    ExpandGroup(G, -1);
                    break;
                }
            }
            R = GetNewRow("Y");
            R["ID"] = ParentID;
            R["NAME"] = "T O T A L";
            R["TOTAL"] = "Y";

            GetNewRow("N");

            R = GetNewRow("Y");
            R["NAME"] = "E X P E N D I T U R E";
            // Reset so that the expenditure total gets ID 0 rather than the income root's ID if no
            // expenditure root is found.
            ParentID = 0;
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "E")
                {
                    ParentID = (int)G["ID"];
                    ExpandGroup(G, -1);
                    break;
                }
            }
            R = GetNewRow("Y");
            R["ROWTYPE"] = "DI";
            R["NAME"] = "Difference in Inventories";
            R = GetNewRow("Y");
            R["ROWTYPE"] = "PP";
            R["NAME"] = "Profit for the Period";

            R = GetNewRow("Y");
            R["ID"] = ParentID;
            R["NAME"] = "T O T A L";
            R["TOTAL"] = "Y";

            GetNewRow("N");

            R = GetNewRow("Y");
            R["ROWTYPE"] = "OB";
            R["NAME"] = "Opening Balance";
            R = GetNewRow("Y");
            R["ROWTYPE"] = "AP";
            R["NAME"] = "Appropriations";
            R = GetNewRow("Y");
            R["ROWTYPE"] = "CB";
            R["NAME"] = "Profit Carried to Balance Sheet";

            GetNewRow("N");
            R = GetNewRow("Y");
            R["NAME"] = "Notes";
            R = GetNewRow("Y");
            R["ROWTYPE"] = "OI";
            R["NAME"] = "Opening Stock";
            R = GetNewRow("Y");
            R["ROWTYPE"] = "CI";
            R["NAME"] = "Closing Stock";

            // Without a previous year, PYEAR is left empty on every row.
            if (Years.PreviousYear != null)
            {
                AddAmounts(Years.PreviousFS, "P");
            }
            AddAmounts(Years.CurrentFS, "C");

            QPGrid.Reset();
            PushFocus();
        }

        private void AddAmounts(FinancialStatement FS, string Prefix)
        {
            // Prefix P selects PYEAR and C selects CYEAR.
            string FieldName = Prefix + "YEAR";
            DataRow R = null;
            foreach (DataRow G in FS.Groups.Rows)
            {
                // GetGroupRow returns the first matching row. For a group with a total line, the
                // heading carries ID 0, so the amount goes to the total line. Groups with no row
                // in T are skipped.
                R = GetGroupRow((int)G["ID"]);
                if (R!=null)
                {
                    R[FieldName] = G["AMOUNT"];
                }
            }
            R = Finalisation.GetRow(T, ReportRowType.DifferenceInInventories);
            if (R != null)
            {
                R[FieldName] = FS.CurrentDifference;
            }
            R = Finalisation.GetRow(T, ReportRowType.ProfitForThePeriod);
            if (R != null)
            {
                R[FieldName] = FS.PANDLCurrent;
            }
            R = Finalisation.GetRow(T, ReportRowType.OpeningBalance);
            if (R != null)
            {
                R[FieldName] = FS.PANDLOpening;
            }
            R = Finalisation.GetRow(T, ReportRowType.Appropriations);
            if (R != null)
            {
                R[FieldName] = FS.PANDLAppropriations;
            }
            R = Finalisation.GetRow(T, ReportRowType.ProfitCarriedToBalanceSheet);
            if (R != null)
            {
                R[FieldName] = FS.PANDLClosing;
            }
            R = Finalisation.GetRow(T, ReportRowType.OpeningStock);
            if (R != null)
            {
                R[FieldName] = FS.OpeningStock;
            }
            R = Finalisation.GetRow(T, ReportRowType.ClosingStock);
            if (R != null)
            {
                R[FieldName] = FS.ClosingStock;
            }
        }

        /// <summary>
        /// Linear scan of T that returns the first row whose ID equals GID, or null.
        /// </summary>
        private DataRow GetGroupRow(int GID)
        {
            foreach (DataRow R in T.Rows)
            {
                if ((int)R["ID"] == GID)
                {
                    return R;
                }
            }
            return null;
        }

        /// <summary>
        /// Five spaces per level, so level 2 gives 10 spaces and levels 0 and -1 give none.
        /// </summary>
        public string GetPrefix(int Level)
        {
            if (Level > 0)
                return new string(' ', (Level * 5));
            return "";
        }

        /// <summary>
        /// Depth-first walk of the group tree. It writes this group's line unless Level is -1,
        /// recurses into each child in Finalisation.Groups with Level one higher, then appends a
        /// total line when the group's TOTAL flag is Y. Children are found by scanning all groups
        /// on every call.
        /// </summary>
        public void ExpandGroup(DataRow G, int Level)
        {
            int GID = (int)G["ID"];
            bool Total = false;
            string Prefix = GetPrefix(Level);
            if (Level > -1)
            {
                DataRow R;
                Total = (string)G["TOTAL"] == "Y" ? true : false;
                R = GetNewRow("N");
                // A group with a total line gives its heading ID 0, so amounts go to the total
                // line. The heading (ID 0) and the total line (TOTAL Y) both fail SCH_Click's
                // test, so such groups open no schedule.
                R["ID"] = Total == false ? G["ID"] : 0;
                R["NAME"] = Prefix + Convert.ToString(G["NAME"]);
                R["SCH"] = G["SCHEDULE"];
                // Level 0 is the first level shown under a root, so those headings are bold.
                if (Level == 0)
                {
                    R["BOLD"] = "Y";
                }
            }
            Level++;
            foreach (DataRow G1 in Finalisation.Groups.Rows)
            {
                if ((int)G1["PARENT"] == GID)
                {
                    ExpandGroup(G1, Level);
                }
            }
            // The total line has no name, carries the group's ID and is flagged TOTAL Y.
            if (Total)
            {
                DataRow R;
                R = GetNewRow("Y");
                R["ID"] = GID;
                R["TOTAL"] = "Y";
                if (Level == 0)
                {
                    R["BOLD"] = "Y";
                }
            }
        }

        /// <summary>
        /// Errors from the dialog are shown rather than passed on, and focus returns to the grid
        /// either way.
        /// </summary>
        private void AccountGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountGroups A = new AccountGroups
                {
                    Owner = this
                };
                A.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Opens a schedule only for the amount cell of a plain group line. The column picks the
        /// statement, with PYEAR used only if a previous year exists. The row must be non-total
        /// with a positive ID, which excludes headings, blank rows, marker rows and total lines.
        /// Clicks in the Particulars or S column do nothing.
        /// </summary>
        private void SCH_Click(object sender, RoutedEventArgs e)
        {
            if (QPGrid.HasRows())
            {
                try
                {
                    DataRow R = QPGrid.GetCurrentDataRow();
                    DGridColumn C = QPGrid.GetCurrentCell().Column;
                    FinancialStatement FS = null;
                    if (C.FieldName == "PYEAR" && Years.PreviousYear != null)
                    {
                        FS = Years.PreviousFS;
                    }
                    if (C.FieldName == "CYEAR")
                    {
                        FS = Years.CurrentFS;
                    }
                    if (FS!=null && (string)R["TOTAL"]=="N" && (int)R["ID"]>0)
                    {
                        Schedules S = new Schedules();
                        // An empty or missing schedule code leaves the caption as just Schedule.
                        string Sch = R["SCH"] != DBNull.Value ? Convert.ToString(R["SCH"]).Trim() : "";
                        S.Caption.Text = "Schedule" + (!string.IsNullOrEmpty(Sch) ? " - " + Sch : "");
                        S.SubCaption.Text = Convert.ToString(R["NAME"]).Trim();
                        S.GID = (int)R["ID"];
                        S.FS = FS;
                        S.Owner = this;
                        S.ShowDialog();
                    }
                }
                catch (Exception  ex)
                {
                    ExceptionMessage.ShowError(ex, "Schedule");
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Passes only the current period's statement. The button is enabled only after a
        /// successful refresh, so Years is already set.
        /// </summary>
        private void T_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PandLQT T = new PandLQT
                {
                    FS = Years.CurrentFS,
                    Owner = this
                };
                T.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Schedule");
            }
            PushFocus();
        }
    }
}
