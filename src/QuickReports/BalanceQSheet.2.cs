/*
 * Builds a two-period balance sheet in a grid. Window_Loaded creates the in-memory table T and
 * binds the grid columns to it. Refresh (DrawReportAsync) then loads a TwoYears set of statements
 * for the chosen date. DrawReport first lays out rows from the group hierarchy in
 * Finalisation.Groups, liabilities then assets, through the recursive ExpandGroup. AddAmounts then
 * fills in amounts, matching each statement group to the table row that carries its ID, so a row's
 * ID decides which amount lands on it. RowColor colours cells as the grid draws, and SCH_Click
 * opens a schedule for the selected group cell.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Dorleno.Accounts;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for BalanceQSheet.xaml
    /// </summary>
    public partial class BalanceQSheet : Window
    {
        // Constructor
        public BalanceQSheet()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Replaced on every DrawReportAsync. DrawReport and SCH_Click read it, so they rely on a
        /// refresh having run.
        /// </summary>
        private TwoYears Years;                     // Collection of Financial Statements
        /// <summary>
        /// Built once in BuildTable and only cleared on refresh, so the BrowseTable created in
        /// StartGrid keeps working on the same table.
        /// </summary>
        private DataTable T;

        // Window Load
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Warn.Text = GlobalStrings.QuickWarn;
                // RowColor changes and returns this one shared instance, so it must exist before
                // the grid starts drawing. Targets gets the name field and both amount fields.
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("NAME");
                GridRowColor.Targets.Add("PYEAR");
                GridRowColor.Targets.Add("CYEAR");
                // BuildTable must run before StartGrid, which hands T to the grid's BrowseTable.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        // Set Focus to Grid
        public void PushFocus()
        {
            QBGrid.Focus();
        }

        // Show Wait Icon
        public void StartWait()
        {
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            this.Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        // Hide Wait Icon
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        // Exit
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        // Confirm Window Closing
        public void ConfirmClosing()
        {
            // A Yes answer closes the window. Any other answer leaves it open and returns focus to
            // the grid.
            if (AlertBox.MessageBoxEx(
                string.Format("Exit\n{0} ?", this.Title), "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
                return;
            }
            PushFocus();
        }

        // Build Table
        public void BuildTable()
        {
            // ID holds the account group whose amount belongs on the row; it is 0 for headings,
            // blanks and the headers of groups that have a separate total row. BOLD and TOTAL are
            // Y/N flags that are not shown as columns but drive RowColor and SCH_Click.
            T = new();
            DataColumn C = new DataColumn("ID", typeof(Int32)); T.Columns.Add(C);
            C = new DataColumn("NAME", typeof(String)); T.Columns.Add(C);
            C = new DataColumn("SCH", typeof(String)); T.Columns.Add(C);
            C = new DataColumn("PYEAR", typeof(Decimal)); T.Columns.Add(C);
            C = new DataColumn("CYEAR", typeof(Decimal)); T.Columns.Add(C);
            C = new DataColumn("BOLD", typeof(String)); T.Columns.Add(C);
            C = new DataColumn("TOTAL", typeof(String)); T.Columns.Add(C);
        }

        // Create New Row in Table
        public DataRow GetNewRow(string Bold = "N")
        {
            // Each row is appended at once, so the order of calls is the display order. ID starts
            // at 0, so a row gets no amount unless the caller sets a group ID.
            DataRow R = T.NewRow();
            R["ID"] = 0;
            R["BOLD"] = Bold;
            R["TOTAL"] = "N";
            T.Rows.Add(R);
            return R;
        }

        // Start Grid
        public void StartGrid()
        {
            // Only NAME, SCH, PYEAR and CYEAR are shown. The two amount headers are overwritten
            // with the period dates on each refresh.
            var C = new DGridColumn(DGridColumnType.TextBox, QBGrid);
            C.DataType = DGridDataType.String; C.Header = "Particulars"; C.FieldName = "NAME"; C.FillGrid = true; QBGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, QBGrid);
            C.DataType = DGridDataType.String; C.Header = "S"; C.ToolTip = "Schedule"; C.FieldName = "SCH"; C.HorizontalContentAlignment = HorizontalAlignment.Center; QBGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, QBGrid);
            C.DataType = DGridDataType.Decimal; C.Header = "Previous"; C.ToolTip = "Previous Period"; C.Footer = ""; C.FieldName = "PYEAR"; C.Width = 108; C.FormatString = Settings.Global.NumberFormat; C.HorizontalContentAlignment = HorizontalAlignment.Right; QBGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, QBGrid);
            C.DataType = DGridDataType.Decimal; C.Header = "Current"; C.ToolTip = "Current Period"; C.Footer = ""; C.FieldName = "CYEAR"; C.Width = 108; C.FormatString = Settings.Global.NumberFormat; C.HorizontalContentAlignment = HorizontalAlignment.Right; QBGrid.Columns.Add(C);

            QBGrid.BrowseData = new BrowseTable(QBGrid, T);
            QBGrid.GetRowColor = RowColor;
            QBGrid.Start();
        }

        // Set Formatting
        private DGridRowColor GridRowColor;
        /// <summary>
        /// Called per cell. Negative amounts are checked first, so a negative figure on a bold row
        /// is still red. Other cells of non-bold rows get the label brush, and bold rows return
        /// null. The same object is returned every time with its Foreground overwritten, so the
        /// result holds only for that call.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;
            // The DBNull check is needed because rows that AddAmounts never matched, and the whole
            // PYEAR column when there is no previous year, hold no amount.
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
            if ((string)R["BOLD"] != "Y")
            {
                GridRowColor.Foreground = AllColors.LabelBrush;
                return GridRowColor;
            }
            return null;
        }

        // Refresh
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = DrawReportAsync();
        }

        // Show Report
        public async Task<bool> DrawReportAsync()
        {
            // Done stays false on any failure, which keeps ScheduleButton disabled. StopWait in
            // finally re-enables the window either way.
            bool Done = false;
            Status.Text = "";
            StartWait();
            try
            {
                // Rows are cleared before the statements load, so a failed refresh leaves an empty
                // grid rather than stale figures.
                T.Rows.Clear();
                Years = new(Date.Date.Value.GetJustDate());
                (QBGrid.GetColumn("PYEAR")).Header = Years.PreviousDate.ToString(Settings.Global.DateFormatString);
                (QBGrid.GetColumn("CYEAR")).Header = Years.CurrentDate.ToString(Settings.Global.DateFormatString);

                this.SetTableSubCaption("as at " + Years.CurrentDate.ToLongDateString());
                Done = await Years.DrawReportAsync();

                if (Done)
                {
                    // Rows are drawn only when the statements were computed successfully.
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
            }
            PushFocus();
            return Done;
        }

        // Display Report
        public void DrawReport()
        {
            // Lays out the liabilities block, a blank row, then the assets block. Each block
            // expands only the first top-level group (PARENT 0) whose REPORTSIDE matches, at level
            // -1, so that root gets no row of its own. The closing T O T A L row carries the
            // root's ID, so AddAmounts writes the root's amount there; if no root matches, GID
            // stays 0.
            int GID;

            DataRow R = GetNewRow("Y"); R["NAME"] = "L I A B I L I T I E S";
            GID = 0;
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "L")
                {
                    GID = (int)G["ID"];
                    ExpandGroup(G, -1);
                    break;
                }
            }
            R = GetNewRow("Y"); R["ID"] = GID; R["NAME"] = "T O T A L"; R["TOTAL"] = "Y";

            GetNewRow("N");

            R = GetNewRow("Y"); R["NAME"] = "A S S E T S";
            GID = 0;
            foreach (DataRow G in Finalisation.Groups.Rows)
            {
                if ((int)G["PARENT"] == 0 && (string)G["REPORTSIDE"] == "A")
                {
                    GID = (int)G["ID"];
                    ExpandGroup(G, -1);
                    break;
                }
            }
            R = GetNewRow("Y"); R["ID"] = GID; R["NAME"] = "T O T A L"; R["TOTAL"] = "Y";

            // Without a previous year, PYEAR stays DBNull on every row and shows blank.
            if (Years.PreviousYear != null)
            {
                AddAmounts(Years.PreviousFS, "P");
            }
            AddAmounts(Years.CurrentFS, "C");

            QBGrid.Reset();
            PushFocus();
        }

        // Update Year Amount in table
        private void AddAmounts(FinancialStatement FS, string Prefix)
        {
            // Prefix P or C selects the PYEAR or CYEAR column. Statement groups that have no row
            // in T are skipped.
            string ColumnName = Prefix + "YEAR";
            foreach (DataRow G in FS.Groups.Rows)
            {
                DataRow R = GetGroupRow((int)G["ID"]);
                if (R != null)
                {
                    R[ColumnName] = G["AMOUNT"];
                }
            }
        }

        // Get Group Row from Table Row
        private DataRow GetGroupRow(int GID)
        {
            // Linear scan that returns the first row with this ID. ExpandGroup gives each group at
            // most one row with its ID, so the first match is the only one. Each call scans all
            // rows.
            foreach (DataRow R in T.Rows)
            {
                if ((int)R["ID"] == GID)
                {
                    return R;
                }
            }
            return null;
        }

        // Get Prefix
        public string GetPrefix(int Level)
        {
            // Five spaces per level: level 2 gives 10 spaces, while 0 and -1 give none.
            if (Level > 0)
            {
                return new string(' ', Level * 5);
            }
            return "";
        }

        // Expand Group
        public void ExpandGroup(DataRow G, int Level)
        {
            // Level -1 marks a root: it gets no row, and its children start at level 0 and are
            // made bold. For a group with TOTAL Y, the heading row gets ID 0, and a later total
            // row carrying the group's ID takes the amount below the detail. Otherwise the heading
            // row carries the ID and shows the amount itself.
            DataRow R;
            int GID = (int)G["ID"];
            Boolean Total = false;
            string Prefix = GetPrefix(Level);
            if (Level > -1)
            {
                Total = ((string)G["TOTAL"] == "Y");
                R = GetNewRow("N");
                R["ID"] = Total ? 0 : G["ID"];
                R["NAME"] = Prefix + G["NAME"];
                R["SCH"] = G["SCHEDULE"];
                if (Level == 0)
                {
                    R["BOLD"] = "Y";
                }
            }
            // Incremented before recursing, so each child is indented five spaces further than its
            // parent.
            Level++;
            // Depth-first: every call scans all groups for children, so children follow their
            // parent in the order of Finalisation.Groups.
            foreach (DataRow S in Finalisation.Groups.Rows)
            {
                if ((int)S["PARENT"] == GID)
                {
                    ExpandGroup(S, Level);
                }
            }
            if (Total)
            {
                // The total row has no NAME; only its amount is shown.
                R = GetNewRow("Y");
                R["ID"] = GID; R["TOTAL"] = "Y";
                if (Level == 0)
                {
                    R["BOLD"] = "Y";
                }
            }
        }

        // Account Groups
        private void AccountGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountGroups A = new AccountGroups();
                A.Owner = this;
                A.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            PushFocus();
        }

        // Show Schedule
        private void SCH_Click(object sender, RoutedEventArgs e)
        {
            // The current column picks the statement: PYEAR only when a previous year exists,
            // CYEAR always, and other columns none. Rows flagged TOTAL Y and rows with ID 0 open
            // nothing, so only group rows that carry their own amount open a schedule.
            if (QBGrid.HasRows())
            {
                try
                {
                    DataRow R = QBGrid.GetCurrentDataRow();
                    DGridColumn Column = QBGrid.GetCurrentCell().Column;
                    FinancialStatement FS = null;
                    if (Column.FieldName == "PYEAR" && Years.PreviousYear != null)
                    {
                        FS = Years.PreviousFS;
                    }
                    if (Column.FieldName == "CYEAR")
                    {
                        FS = Years.CurrentFS;
                    }
                    if (FS != null && (string)R["TOTAL"] == "N" && (int)R["ID"] > 0)
                    {
                        Schedules S = new Schedules();
                        // SCH is copied from the group's SCHEDULE and may be DBNull. The caption
                        // then drops the " - " suffix.
                        string Schedule = R["SCH"] != DBNull.Value ? ((string)R["SCH"]).Trim() : "";
                        S.Caption.Text = "Schedule" + (!string.IsNullOrEmpty(Schedule) ? (" - " + Schedule) : "");
                        S.SubCaption.Text = ((string)R["NAME"]).Trim();
                        S.GID = (int)R["ID"];
                        S.FS = FS;
                        S.Owner = this;
                        S.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Schedule");
                }
            }
            PushFocus();
        }
    }
}
