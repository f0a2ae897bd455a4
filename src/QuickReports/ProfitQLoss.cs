/*
 * Builds a two-column profit and loss table in memory and shows it in a grid, one column for the
 * previous period and one for the current. On load the table schema and grid columns are set up
 * once. Each Refresh clears the rows and computes both periods through TwoPeriods. On success it
 * lays out the rows by walking the group tree in Finalisation.Groups, then writes amounts into
 * them by matching group IDs and row types. Years and T are shared by all handlers, so the
 * Schedule and T buttons stay disabled until a refresh succeeds.
 */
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
    public partial class ProfitQLoss : Window
    {
        /// <summary>
        /// Replaced on every refresh; the Schedule and T handlers read its statements.
        /// </summary>
        private TwoPeriods Years;
        /// <summary>
        /// Created once by BuildTable and only cleared afterwards, so the BrowseTable built in
        /// StartGrid keeps pointing at the same instance.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// One instance is returned by RowColor for every coloured cell, and its Foreground is
        /// overwritten on each call.
        /// </summary>
        DGridRowColor GridRowColor;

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

                // Order matters: StartGrid hands T to the grid, so the table must exist first.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        public void PushFocus()
        {
            QPGrid.Focus();
        }

        /// <summary>
        /// Disabling the whole window keeps the buttons from starting a second refresh while one is
        /// running; StopWait undoes each step.
        /// </summary>
        public void StartWait()
        {
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            // Only a Yes answer closes the window; any other answer returns focus to the grid.
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// ID holds a group ID for rows that take a statement amount and 0 otherwise. BOLD and
        /// TOTAL are "Y"/"N" flags, and ROWTYPE marks the fixed summary rows ("NN" for ordinary
        /// rows). PYEAR and CYEAR stay DBNull until AddAmounts fills them.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn Col;

            Col = new DataColumn("ID", System.Type.GetType("System.Int32"));
            T.Columns.Add(Col);

            Col = new DataColumn("NAME", System.Type.GetType("System.String"));
            T.Columns.Add(Col);

            Col = new DataColumn("SCH", System.Type.GetType("System.String"));
            T.Columns.Add(Col);

            Col = new DataColumn("PYEAR", System.Type.GetType("System.Decimal"));
            T.Columns.Add(Col);

            Col = new DataColumn("CYEAR", System.Type.GetType("System.Decimal"));
            T.Columns.Add(Col);

            Col = new DataColumn("BOLD", System.Type.GetType("System.String"));
            T.Columns.Add(Col);

            Col = new DataColumn("TOTAL", System.Type.GetType("System.String"));
            T.Columns.Add(Col);

            Col = new DataColumn("ROWTYPE", System.Type.GetType("System.String"));
            T.Columns.Add(Col);
        }

        /// <summary>
        /// The row is appended at once, so the grid shows rows in the order of these calls, and
        /// that order is the report's layout.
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
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, QPGrid); ;
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.FieldName = "NAME";
            Column.FillGrid = true;
            QPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, QPGrid); ;
            Column.DataType = DGridDataType.String;
            Column.Header = "S";
            Column.ToolTip = "Schedule";
            Column.FieldName = "SCH";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            QPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, QPGrid); ;
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Previous";
            Column.ToolTip = "Previous Period";
            Column.Footer = "";
            Column.FieldName = "PYEAR";
            Column.Width = 108;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            QPGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, QPGrid); ;
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Current";
            Column.ToolTip = "Current Period";
            Column.Footer = "";
            Column.FieldName = "CYEAR";
            Column.Width = 108;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            QPGrid.Columns.Add(Column);

            // The grid reads T through BrowseTable, and DrawReport calls QPGrid.Reset after
            // refilling it.
            QPGrid.BrowseData = new BrowseTable(QPGrid, T);
            QPGrid.GetRowColor = RowColor;
            QPGrid.Start();
        }

        /// <summary>
        /// A negative amount turns red only in its own column: a row with PYEAR -50 and CYEAR 20
        /// has a red Previous cell, while its Current cell falls through to the BOLD test. Non-bold
        /// rows get the label brush, and bold rows return null. The DBNull checks come before the
        /// casts because heading and blank rows have no amounts.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;

            if (column.FieldName == "PYEAR" && R["PYEAR"] != DBNull.Value && (decimal)R["PYEAR"] < 0)
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }

            if (column.FieldName == "CYEAR" && R["CYEAR"] != DBNull.Value && (decimal)R["CYEAR"] < 0)
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }

            // Every row comes from GetNewRow, which always sets BOLD, so this cast does not meet
            // DBNull.
            if ((string)R["BOLD"] != "Y")
            {
                GridRowColor.Foreground = AllColors.LabelBrush;
                return GridRowColor;
            }

            return null;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is discarded; DrawReportAsync catches and shows its own errors.
            _ = DrawReportAsync();
        }

        /// <summary>
        /// Returns true only when TwoPeriods reports success and the rows were drawn. Errors from
        /// any step, including DrawReport, are shown rather than thrown.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Done = false;
            Status.Text = "";

            StartWait();
            try
            {
                // Rows are cleared before any check, so a failed refresh leaves T empty rather
                // than holding the previous figures.
                T.Rows.Clear();
                Years = new TwoPeriods(From.Date.Value.GetJustDate(), To.Date.Value.GetJustDate());

                QPGrid.GetColumn("PYEAR").ToolTip = Years.PreviousFrom.ToString(Settings.Global.DateFormatString) + " To " + Years.PreviousTo.ToString(Settings.Global.DateFormatString);
                QPGrid.GetColumn("CYEAR").ToolTip = Years.CurrentFrom.ToString(Settings.Global.DateFormatString) + " To " + Years.CurrentTo.ToString(Settings.Global.DateFormatString);

                // The exception goes to the catch below, which shows it and leaves the Schedule
                // and T buttons disabled.
                if (Years.CurrentYear == null)
                    throw new DorlenoException("Invalid period !");

                this.SetTableSubCaption("for the period " + Years.CurrentFrom.ToLongDateString() + " to " + Years.CurrentTo.ToLongDateString());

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
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // The window is re-enabled in every case. The two buttons are enabled only on
                // success because their handlers read the statements in Years.
                StopWait();
                ScheduleButton.IsEnabled = Done;
                TButton.IsEnabled = Done;
            }
            PushFocus();
            return Done;
        }

        /// <summary>
        /// The layout is the income heading and tree with its total, the expenditure heading and
        /// tree, the inventory difference and profit rows, the expenditure total, then the
        /// appropriation rows and the stock notes. Blank rows sit between the sections. Amounts are
        /// written only after the whole layout exists.
        /// </summary>
        public void DrawReport()
        {
            DataRow R = GetNewRow("Y"); R["NAME"] = "I N C O M E";

            int ID = 0;
            // Takes the first root group (PARENT 0) on the income side. ExpandGroup at level -1
            // adds only its descendants, not the root itself; if no such group exists, ID stays 0.
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "I")
                {
                    ID = (int)G["ID"];
                    ExpandGroup(G, -1);
                    break;
                }
            }

            // The total row carries the root group's ID. Because the root adds no row of its own,
            // this row is where AddAmounts writes the root's amount.
            DataRow RI = GetNewRow("Y"); RI["ID"] = ID; RI["NAME"] = "T O T A L"; RI["TOTAL"] = "Y";
            GetNewRow("N");

            R = GetNewRow("Y"); R["NAME"] = "E X P E N D I T U R E";
            ID = 0;

            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "E")
                {
                    ID = (int)G["ID"];
                    ExpandGroup(G, -1);
                    break;
                }
            }

            // These rows have no group ID; AddAmounts finds them through Finalisation.GetRow with
            // a ReportRowType value instead.
            R = GetNewRow("Y"); R["ROWTYPE"] = "DI"; R["NAME"] = "Difference in Inventories";
            R = GetNewRow("Y"); R["ROWTYPE"] = "PP"; R["NAME"] = "Profit for the Period";

            RI = GetNewRow("Y"); RI["ID"] = ID; RI["NAME"] = "T O T A L"; RI["TOTAL"] = "Y";
            GetNewRow("N");

            R = GetNewRow("Y"); R["ROWTYPE"] = "OB"; R["NAME"] = "Opening Balance";
            R = GetNewRow("Y"); R["ROWTYPE"] = "AP"; R["NAME"] = "Appropriations";
            R = GetNewRow("Y"); R["ROWTYPE"] = "CB"; R["NAME"] = "Profit Carried to Balance Sheet";
            GetNewRow("N");

            R = GetNewRow("Y"); R["NAME"] = "Notes";
            R = GetNewRow("Y"); R["ROWTYPE"] = "OI"; R["NAME"] = "Opening Stock";
            R = GetNewRow("Y"); R["ROWTYPE"] = "CI"; R["NAME"] = "Closing Stock";

            // Without a previous period the PYEAR cells stay DBNull and show blank.
            if (Years.PreviousYear != null)
            {
                AddAmounts(Years.PreviousFS, "P");
            }

            AddAmounts(Years.CurrentFS, "C");

            QPGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Prefix "P" or "C" selects PYEAR or CYEAR. Each statement group's AMOUNT goes to the
        /// first table row with a matching ID, and groups with no such row are skipped. The fixed
        /// rows then take the statement's summary figures.
        /// </summary>
        private void AddAmounts(FinancialStatement FS, string Prefix)
        {
            string FieldName = Prefix + "YEAR";
            DataRow Row = null;

            foreach (DataRow G in FS.Groups.Rows)
            {
                Row = GetGroupRow((int)G["ID"]);

                if (Row != null)
                {
                    Row[FieldName] = G["AMOUNT"];
                }
            }

            Row = Finalisation.GetRow(T, ReportRowType.DifferenceInInventories);
            if (Row != null) { Row[FieldName] = FS.CurrentDifference; }

            Row = Finalisation.GetRow(T, ReportRowType.ProfitForThePeriod);
            if (Row != null) { Row[FieldName] = FS.PANDLCurrent; }

            Row = Finalisation.GetRow(T, ReportRowType.OpeningBalance);
            if (Row != null) { Row[FieldName] = FS.PANDLOpening; }

            Row = Finalisation.GetRow(T, ReportRowType.Appropriations);
            if (Row != null) { Row[FieldName] = FS.PANDLAppropriations; }

            Row = Finalisation.GetRow(T, ReportRowType.ProfitCarriedToBalanceSheet);
            if (Row != null) { Row[FieldName] = FS.PANDLClosing; }

            Row = Finalisation.GetRow(T, ReportRowType.OpeningStock);
            if (Row != null) { Row[FieldName] = FS.OpeningStock; }

            Row = Finalisation.GetRow(T, ReportRowType.ClosingStock);
            if (Row != null) { Row[FieldName] = FS.ClosingStock; }
        }

        /// <summary>
        /// Returns the first match by ID. A totalled group's heading has ID 0 and its closing row
        /// carries the group ID, so its amount lands on the total row below its children rather
        /// than on the heading.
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
        /// Level 2 gives ten spaces; level 0 and the root level -1 give no indent.
        /// </summary>
        public string GetPrefix(int Level)
        {
            return Level > 0 ? new String(' ', Level * 5) : "";
        }

        /// <summary>
        /// Depth-first walk of the group tree, adding rows in display order. Level -1 marks a root
        /// that adds no row, so its children start at level 0, bold. A group whose TOTAL is "Y"
        /// gets a heading with ID 0 and, after all its descendants, an unnamed bold total row with
        /// its ID. Any other group's heading carries its ID and so its amount.
        /// </summary>
        public void ExpandGroup(DataRow G, int Level)
        {
            int ID = (int)G["ID"];
            bool Totalise = false;
            string Prefix = GetPrefix(Level);

            if (Level > -1)
            {
                Totalise = (string)G["TOTAL"] == "Y" ? true : false;

                DataRow R = GetNewRow("N");

                R["ID"] = Totalise == false ? G["ID"] : 0;
                R["NAME"] = Prefix + G["NAME"]?.ToString();
                R["SCH"] = G["SCHEDULE"];

                if (Level == 0)
                {
                    R["BOLD"] = "Y";
                }
            };

            Level++;

            foreach (DataRow R in Finalisation.Groups.Rows)
            {
                // Every group table row is scanned at each level. PARENT links must form a tree,
                // because a cycle would recurse without end.
                if ((int)R["PARENT"] == ID)
                {
                    ExpandGroup(R, Level);
                }
            }

            if (Totalise)
            {
                DataRow R = GetNewRow("Y");
                R["ID"] = ID;
                R["TOTAL"] = "Y";

                if (Level == 0)
                {
                    R["BOLD"] = "Y";
                }
            }
        }

        /// <summary>
        /// The report is not redrawn when the dialog closes; group changes show on the next
        /// Refresh.
        /// </summary>
        private void AccountGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountGroups Obj = new()
                {
                    Owner = this
                };
                _ = Obj.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the schedule of the group in the current row. The statement is picked by the
        /// current column: Previous only when a previous period exists, Current always. Any other
        /// column does nothing.
        /// </summary>
        private void SCH_Click(object sender, RoutedEventArgs e)
        {
            if (QPGrid.HasRows())
            {
                try
                {
                    DataRow Row = QPGrid.GetCurrentDataRow();
                    DGridColumn Column = QPGrid.GetCurrentCell().Column;

                    FinancialStatement FS = null;

                    if (Column.FieldName == "PYEAR" && Years.PreviousYear != null)
                    {
                        FS = Years.PreviousFS;
                    }

                    if (Column.FieldName == "CYEAR")
                    {
                        FS = Years.CurrentFS;
                    }

                    // Total rows, headings, fixed summary rows and totalled-group headings have
                    // TOTAL "Y" or ID 0, so only plain group rows open a schedule.
                    if (FS != null && (string)Row["TOTAL"] == "N" && (int)Row["ID"] > 0)
                    {
                        // SCH is DBNull unless ExpandGroup set it, and an empty schedule leaves
                        // the caption as just "Schedule".
                        string Sch = Row["SCH"] == DBNull.Value ? "" : ((string)Row["SCH"]).Trim();

                        Schedules Obj = new()
                        {
                            Caption = { Text = "Schedule" + (string.IsNullOrEmpty(Sch) ? "" : " - " + Sch) },
                            SubCaption = { Text = ((string)Row["NAME"]).Trim() },
                            GID = (int)Row["ID"],
                            FS = FS,
                            Owner = this
                        };
                        _ = Obj.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Schedule");
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Shows the T-form for the current period only; it relies on the statement from the last
        /// successful refresh, since the button stays disabled otherwise.
        /// </summary>
        private void T_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PandLQT Obj = new PandLQT()
                {
                    FS = Years.CurrentFS,
                    Owner = this
                };
                _ = Obj.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Schedule");
            }
            PushFocus();
        }
    }
}
