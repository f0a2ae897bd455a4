/*
 * Builds a two-period balance sheet for the date the user picks and shows it in a grid. Refresh
 * resets a TwoYears object for that date, awaits its report load and then redraws the table. The
 * redraw first lays out one row per account group by walking Finalisation.Groups depth first from
 * the liabilities root and then the assets root. It then matches each group in the previous and
 * current FinancialStatement to its row by ID to fill the two amount columns. The Schedule button
 * stays disabled until a load succeeds, because SCH_Click reads the statements kept in Years.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Controls;
namespace Dorleno.QuickReports
{
    public partial class BalanceQSheet : Window
    {
        /// <summary>
        /// Rebuilt on every refresh. SCH_Click and DrawReport read the statements from the latest
        /// successful load.
        /// </summary>
        private TwoYears Years;
        /// <summary>
        /// Backing table for QBGrid. It is created once in BuildTable and only has its rows cleared
        /// after that, so the BrowseTable bound in StartGrid stays attached to it.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// A single shared instance that RowColor changes and returns for every cell, so each
        /// branch must set Foreground before returning it.
        /// </summary>
        private DGridRowColor GridRowColor;
        
		public BalanceQSheet()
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
                // BuildTable must run before StartGrid, because StartGrid binds T to the grid.
                BuildTable();
                StartGrid();
            }
            catch (Exception exc)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(exc, Title);
            }
        }

        public void PushFocus()
        {
            QBGrid.Focus();
        }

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
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
                return;
            }
            PushFocus();
        }

        /// <summary>
        /// ID holds a group ID whose amounts go on this row, or 0 for headings, blanks and
        /// totalled-group captions. BOLD and TOTAL hold "Y" or "N".
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            DataColumn Column = new DataColumn() { ColumnName = "ID", DataType = typeof(int) };
            T.Columns.Add(Column);
            Column = new DataColumn() { ColumnName = "NAME", DataType = typeof(string) };
            T.Columns.Add(Column);
            Column = new DataColumn() { ColumnName = "SCH", DataType = typeof(string) };
            T.Columns.Add(Column);
            Column = new DataColumn() { ColumnName = "PYEAR", DataType = typeof(decimal) };
            T.Columns.Add(Column);
            Column = new DataColumn() { ColumnName = "CYEAR", DataType = typeof(decimal) };
            T.Columns.Add(Column);
            Column = new DataColumn() { ColumnName = "BOLD", DataType = typeof(string) };
            T.Columns.Add(Column);
            Column = new DataColumn() { ColumnName = "TOTAL", DataType = typeof(string) };
            T.Columns.Add(Column);
        }

        /// <summary>
        /// The row is added to T at once, so the table order is the order of the calls. The caller
        /// fills NAME, SCH and the amounts afterwards. ID starts at 0, so the row gets no amounts
        /// unless the caller sets an ID.
        /// </summary>
        public DataRow GetNewRow(string Bold = "N")
        {
            DataRow Row = T.NewRow();
            Row["ID"] = 0;
            Row["BOLD"] = Bold;
            Row["TOTAL"] = "N";
            T.Rows.Add(Row);
            return Row;
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, QBGrid) { DataType = DGridDataType.String, Header = "Particulars", FieldName = "NAME", FillGrid = true};
            QBGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, QBGrid) { DataType = DGridDataType.String, Header = "S", ToolTip = "Schedule", FieldName = "SCH", HorizontalContentAlignment = HorizontalAlignment.Center };
            QBGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, QBGrid) { DataType = DGridDataType.Decimal, Header = "Previous", ToolTip = "Previous Period", Footer = "", FieldName = "PYEAR", Width = 108, FormatString = Settings.Global.NumberFormat, HorizontalContentAlignment = HorizontalAlignment.Right};
            QBGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, QBGrid) { DataType = DGridDataType.Decimal, Header = "Current", ToolTip = "Current Period", Footer = "", FieldName = "CYEAR", Width=108, FormatString = Settings.Global.NumberFormat, HorizontalContentAlignment = HorizontalAlignment.Right};
            QBGrid.Columns.Add(Column);
            QBGrid.BrowseData = new BrowseTable(QBGrid, T);
            QBGrid.GetRowColor = RowColor;
            QBGrid.Start();
        }

        /// <summary>
        /// Negative amounts take priority and turn only their own cell red. Other cells on non-bold
        /// rows get the label brush. For bold rows the method returns null.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow Row = (DataRow)o;
            if (column.FieldName == "PYEAR" && Row["PYEAR"] != DBNull.Value && (decimal)Row["PYEAR"] < 0)
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            else if (column.FieldName == "CYEAR" && Row["CYEAR"] != DBNull.Value && (decimal)Row["CYEAR"] < 0)
            {
                GridRowColor.Foreground = Brushes.Red;
                return GridRowColor;
            }
            else if ((string)Row["BOLD"] != "Y")
            {
                GridRowColor.Foreground = AllColors.LabelBrush;
                return GridRowColor;
            }
            else
                return null;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = DrawReportAsync();
        }

        /// <summary>
        /// The Refresh click discards the returned task, so every exception is caught and shown
        /// here rather than left to escape.
        /// </summary>
        public async Task<bool> DrawReportAsync()
        {
            bool Done = false;
            Status.Text = "";
            StartWait();
            try
            {
                // Old rows are cleared before the new load. A failed load therefore leaves an
                // empty grid, not stale figures.
                T.Rows.Clear();
                Years = new TwoYears(DateExtension.GetJustDate(Date.Date.Value));
                QBGrid.GetColumn("PYEAR").Header = Years.PreviousDate.ToString(Settings.Global.DateFormatString);
                QBGrid.GetColumn("CYEAR").Header = Years.CurrentDate.ToString(Settings.Global.DateFormatString);
                this.SetTableSubCaption("as at " + Years.CurrentDate.ToLongDateString());
                Done = await Years.DrawReportAsync();
                if (Done)
                {
                    DrawReport();
                    Status.Text = Utility.GetUpdatedTime();
                }
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                StopWait();
                // Schedules are enabled only when a load succeeded, since SCH_Click relies on
                // Years holding filled statements.
                ScheduleButton.IsEnabled = Done;
            }
            PushFocus();
            return Done;
        }

        /// <summary>
        /// Layout, in order: LIABILITIES heading, the liabilities group tree, its TOTAL row, a
        /// blank row, ASSETS heading, the assets group tree, its TOTAL row, then the amounts.
        /// Amounts are filled last, because AddAmounts can only place values on rows that already
        /// exist.
        /// </summary>
        public void DrawReport()
        {
            DataRow Row = GetNewRow("Y");
            Row["NAME"] = "L I A B I L I T I E S";
            int GID = 0;
            // Only the first top-level group (PARENT 0) on the "L" side is used. If none exists,
            // GID stays 0 and the TOTAL row receives no amount.
            foreach (DataRow FinRow in Finalisation.Groups.Rows)
            {
                if ((int)FinRow["PARENT"] == 0 && (string)FinRow["REPORTSIDE"] == "L")
                {
                    GID = (int)FinRow["ID"];
                    // Level -1 adds no row for the root itself, so its children start at level 0
                    // (bold, no indent).
                    ExpandGroup(FinRow, -1);
                    break;
                }
            }
            Row = GetNewRow("Y");
            // The TOTAL row carries the root's ID, so the root's AMOUNT from each statement lands
            // on this row.
            Row["ID"] = GID;
            Row["NAME"] = "T O T A L";
            Row["TOTAL"] = "Y";
            GetNewRow();
            Row = GetNewRow("Y");
            Row["NAME"] = "A S S E T S";
            GID = 0;
            foreach (DataRow FinRow in Finalisation.Groups.Rows)
            {
                if ((int)FinRow["PARENT"] == 0 && (string)FinRow["REPORTSIDE"] == "A")
                {
                    GID = (int)FinRow["ID"];
                    ExpandGroup(FinRow, -1);
                    break;
                }
            }
            Row = GetNewRow("Y");
            Row["ID"] = GID;
            Row["NAME"] = "T O T A L";
            Row["TOTAL"] = "Y";
            // Without a previous year, the PYEAR cells stay DBNull.
            if (Years.PreviousYear != null)
                AddAmounts(Years.PreviousFS, "P");
            AddAmounts(Years.CurrentFS, "C");
            QBGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Prefix "P" writes to PYEAR and "C" writes to CYEAR. Statement groups with no matching
        /// row in T are skipped.
        /// </summary>
        private void AddAmounts(FinancialStatement FS, string Prefix)
        {
            string YearField = Prefix + "YEAR";
            foreach (DataRow Row in FS.Groups.Rows)
            {
                DataRow GRow = GetGroupRow((int)Row["ID"]);
                if (GRow != null)
                    GRow[YearField] = Row["AMOUNT"];
            }
        }

        /// <summary>
        /// A linear scan that returns the first row with the ID. The layout gives each group ID to
        /// at most one row, so the first match is the only match.
        /// </summary>
        private DataRow GetGroupRow(int GID)
        {
            foreach (DataRow Row in T.Rows)
            {
                if ((int)Row["ID"] == GID)
                    return Row;
            }
            return null;
        }

        /// <summary>
        /// Five spaces per level. For example, level 2 gives 10 spaces, and levels 0 and -1 give
        /// none.
        /// </summary>
        public string GetPrefix(int Level)
        {
            if (Level > 0)
                return new string(' ', Level * 5);
            return "";
        }

        /// <summary>
        /// Recursive and depth first. A group's own row comes before its children's rows, in the
        /// order they appear in Finalisation.Groups, so the indentation follows the tree.
        /// </summary>
        public void ExpandGroup(DataRow G, int Level)
        {
            int GID = (int)G["ID"];
            bool HasTotal = false;
            string Prefix = GetPrefix(Level);
            if (Level > -1)
            {
                HasTotal = (string)G["TOTAL"] == "Y" ? true : false;
                DataRow Row = GetNewRow();
                // A group flagged TOTAL gets ID 0 on its caption row, so its amount skips the
                // caption and goes to the total row added after its children.
                Row["ID"] = HasTotal ? 0 : G["ID"];
                Row["NAME"] = Prefix + G["NAME"];
                Row["SCH"] = G["SCHEDULE"];
                if (Level == 0)
                    Row["BOLD"] = "Y";
            }
            // Level is raised before the recursion, so the children are indented one step deeper
            // than this group.
            Level++;
            foreach (DataRow Fin in Finalisation.Groups.Rows)
            {
                if ((int)Fin["PARENT"] == GID)
                    ExpandGroup(Fin, Level);
            }
            // The closing total row has no NAME. It only carries the group's ID so that AddAmounts
            // can place the subtotal there.
            if (HasTotal)
            {
                DataRow Row = GetNewRow("Y");
                Row["ID"] = GID;
                Row["TOTAL"] = "Y";
                if (Level == 0)
                    Row["BOLD"] = "Y";
            }
        }

        private void AccountGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog is modal, and the sheet is not redrawn afterwards, so changes to the
                // groups appear only after the next Refresh.
                Dorleno.Accounts.AccountGroups AG = new Dorleno.Accounts.AccountGroups() { Owner = this };
                AG.ShowDialog();
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Error");
            }
            PushFocus();
        }

        private void SCH_Click(object sender, RoutedEventArgs e)
        {
            if (QBGrid.HasRows())
            {
                try
                {
                    DataRow Row = QBGrid.GetCurrentDataRow();
                    DGridColumn Column = QBGrid.GetCurrentCell().Column;
                    // The statement is chosen by the selected column. The Particulars and S
                    // columns leave FS null, so nothing opens.
                    FinancialStatement FS = null;
                    if (Column.FieldName == "PYEAR" && Years.PreviousYear != null)
                        FS = Years.PreviousFS;
                    if (Column.FieldName == "CYEAR")
                        FS = Years.CurrentFS;
                    // Only rows that show a group's own amount qualify. Headings, blanks and
                    // totalled-group captions have ID 0, and TOTAL rows are marked "Y".
                    if (FS != null && (string)Row["TOTAL"] == "N" && (int)Row["ID"] > 0)
                    {
                        Schedules Schedule = new Schedules();
                        string Number = Row["SCH"] != DBNull.Value ? ((string)Row["SCH"]).Trim() : "";
                        // For example, SCH " 4 " gives "Schedule - 4", and an empty or missing SCH
                        // gives just "Schedule".
                        Schedule.Caption.Text = "Schedule" + (!string.IsNullOrEmpty(Number) ? " - " + Number : "");
                        // Trimming removes the indent spaces that GetPrefix added to NAME.
                        Schedule.SubCaption.Text = ((string)Row["NAME"]).Trim();
                        Schedule.GID = (int)Row["ID"];
                        Schedule.FS = FS;
                        Schedule.Owner = this;
                        Schedule.ShowDialog();
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Schedule");
                }
            }
            PushFocus();
        }
    }
}
