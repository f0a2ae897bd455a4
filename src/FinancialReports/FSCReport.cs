/*
 * Shows a comparison of financial statements across periods the user picks, in one grid plus a
 * graph of the current row. On load it builds the DataTable T and starts the grid over it. It then
 * awaits Finalisation.InitAsync and lays out either a profit-and-loss or a balance-sheet skeleton
 * by walking Finalisation.Groups and Finalisation.Accounts recursively. Each added period gets a
 * decimal column in T and in the grid. FillTable then writes every period's amounts into rows
 * found by account, group or row type. Expanding a group or pressing Refresh rebuilds all rows and
 * refills every period column, and Enter opens the ledger for an account within a period.
 */
using Color = System.Windows.Media.Color;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    public partial class FSCReport: Window
    {
        /// <summary>
        /// Chooses the skeleton BuildReport lays out: true gives income, expenses and profit notes;
        /// false gives liabilities and assets. ReportChecked changes it, but the grid only follows
        /// on the next rebuild.
        /// </summary>
        bool IsPAL = true;
        /// <summary>
        /// The one backing table for the grid, wrapped by BrowseTable in StartGrid. BuildReport
        /// clears and refills its rows, and AddPeriodAsync appends one decimal column per period.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Periods are kept in the order they were added. That order drives FillTable, the graph
        /// points, and the PeriodList index used by Delete_Click.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection <FinancialStatement> Periods ;
        /// <summary>
        /// A single instance that RowColor mutates and returns on every call. Targets lists the
        /// columns it applies to: NAME plus each period's field name.
        /// </summary>
        private DGridRowColor GridRowColor;
        public FSCReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // GridRowColor and Periods must exist before InitAsync, because StartGrid hooks
            // RowColor and the grid binds to T. InitAsync is not awaited and reports its own
            // errors, so this catch only sees failures in the synchronous setup.
            try
            {
                SetWarning();
                GridRowColor = new DGridRowColor();
                GridRowColor.Targets.Add("NAME");
                Periods = new System.Collections.ObjectModel.ObservableCollection <FinancialStatement>();
                PeriodList.ItemsSource = Periods;
                InitAsync();
            }
            catch (System.Exception) { WinExtension.Invalidate(this); }
        }

        public void SetWarning()
        {
            // The calls are nested, so the innermost runs first: the first sentence, then two line
            // breaks, then the second sentence. Each call's result is the target for the next
            // call.
            InlinesBuilder.AddText(
                InlinesBuilder.AddLineBreak(
                      InlinesBuilder.AddLineBreak(
                          InlinesBuilder.AddText(Warn, "Provisions and Appropriations, if any, have to be made for each period.", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11d, "Arial", null)
                          )),
                    "Inventory is valued automatically.", FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11d, "Arial", null);
        }

        public void PushFocus()
        {
            FSCGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }
        public void ExitWindow()
        {
            // Finalisation.Close runs only when the user confirms. Answering No just returns focus
            // to the grid.
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Finalisation.Close();
                Close();
            }
            else
                PushFocus();
        }
        private void ReportChecked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as false and selects
            // the balance sheet.
            IsPAL = PAL.IsChecked.GetValueOrDefault() ? true : false;
        }
        private void Hide_Periods(object sender, MouseButtonEventArgs e)
        {
            PExpander.IsExpanded = false;
        }
        public void BuildTable()
        {
            // ROWTYPE holds XX for plain rows, AA for accounts, GG for groups, and two-letter
            // codes for total and summary rows. BOLD and OUTER hold Y or N, and EXPAND feeds the
            // icon column. GROUP and ACCOUNT hold ids, or 0 when unused.
            T = new DataTable();
            DataColumn C = new DataColumn("ROWTYPE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("BOLD", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("OUTER", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("EXPAND", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("GROUP", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("TYPE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("BLANK", typeof(string));
            T.Columns.Add(C);

        }
        public DataRow GetNewRow(string Outer = "N")
        {
            // Every new row is appended to the end of T, so the order of calls to this method is
            // the display order. Every column gets a default, so later string casts of BOLD,
            // ROWTYPE and OUTER never meet DBNull.
            DataRow R = T.NewRow();
            R["ROWTYPE"] = "XX";
            R["BOLD"] = "N";
            R["OUTER"] = Outer;
            R["EXPAND"] = "None";
            R["GROUP"] = 0;
            R["ACCOUNT"] = 0;
            R["TYPE"] = "";
            R["NAME"] = "";
            R["BLANK"] = "";
            T.Rows.Add(R);
            return R;
        }
        public void StartGrid()
        {
            // The four fixed columns are the expand icon, the account tick, the name, and a filler
            // column. Period columns are later inserted just before the filler. This must run
            // after BuildTable, because BrowseTable is built over T.
            DGridColumn Col;
            Col = new DGridColumn(DGridColumnType.IconBox, FSCGrid)
            {
                Header = "",
                FieldName = "EXPAND",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            FSCGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.CheckBox, FSCGrid)
            {
                Header = "A",
                Footer = "",
                ToolTip = "Account",
                FieldName = "ROWTYPE",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                GetBool = (t) =>
                    t == "AA" ? true : false
            };
            FSCGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, FSCGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "NAME",
            };
            FSCGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, FSCGrid)
            {
                DataType = DGridDataType.String,
                Header = "",
                Footer = "",
                FieldName = "BLANK",
                FillGrid = true
            };
            FSCGrid.Columns.Add(Col);

            // Bold cell properties are paired with IsHighlighted, which picks rows whose BOLD is
            // Y.
            DGridCellProperties P = new DGridCellProperties();
            P.IsBold = true;
            FSCGrid.DGridRowProperties = P;
            FSCGrid.DGridIsDesiredRow = IsHighlighted;
            FSCGrid.BrowseData = new BrowseTable(FSCGrid, T);
            FSCGrid.GetRowColor = RowColor;
            FSCGrid.ProcessKey = ProcessKey;
            FSCGrid.ProcessIconData = ProcessIconData;
            FSCGrid.AfterPaintAction = GridAfterPaint;
            FSCGrid.Start();
        }
        public bool IsHighlighted(object o)
        {
            // The cast is safe here because GetNewRow always sets BOLD to a string.
            if ((string)((DataRow)o)["BOLD"] == "Y")
                return true;
            return false;
        }
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Only Enter is consumed, after opening the ledger. Every other key returns false.
            bool done = false;
            if (Key == Key.Enter)
            {
                ShowLedger();
                done = true;
            }
            return done;
        }
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            DataRow R = (DataRow)o;
            // The shared instance is reset first. Without this, italics from an account name cell
            // would carry over to later group cells.
            GridRowColor.IsItalic = false;
            // On account rows, the name cell is italic in the entity colour and every other cell
            // uses the inner brush.
            if ((string)R["ROWTYPE"] == "AA")
            {
                if (column.FieldName == "NAME")
                {
                    GridRowColor.IsItalic = true;
                    GridRowColor.Foreground = AllColors.EntityNameColor;
                }
                else
                    GridRowColor.Foreground = AllColors.InnerBrush;
                return GridRowColor;
            }
            // Inner group rows, with OUTER N, use the inner brush. Outer groups, headings, totals
            // and blank rows fall through to null.
            if ((string)R["ROWTYPE"] == "GG")
                if ((string)R["OUTER"] == "N")
                {
                    GridRowColor.Foreground = AllColors.InnerBrush;
                    return GridRowColor;
                }

            return null;
        }
        public bool ProcessIconData(DGridColumn column)
        {
            bool done = false;
            // Rows whose EXPAND is None (headings, totals, accounts) ignore icon clicks. Only
            // group rows carry Expand or Contract.
            if ((column.FieldName == "EXPAND") && ((string)column.DataRow["EXPAND"] != "None"))
            {
                int ID = (int)column.DataRow["GROUP"];
                for (int i = 0; i < Finalisation.Groups.Rows.Count; i++)
                {
                    DataRow R = Finalisation.Groups.Rows[i];
                    if ((int)R["ID"] == ID)
                    {
                        // The flag lives in the shared Finalisation.Groups table, so it survives
                        // the T.Rows.Clear in BuildReport. For example, a group with EXPAND 0
                        // becomes 1, and the rebuild then adds its subgroups and accounts.
                        R["EXPAND"] = ((int)R["EXPAND"] == 1 ? 0 : 1);
                        done = true;
                        break;
                    }
                }
            }
            if (done)
                DrawReportAsync();
            return true;
        }
        public async Task<bool> InitAsync()
        {
            bool Done = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            // BuildTable must come before StartGrid, which wraps T.
            BuildTable();

            try
            {
                StartGrid();
                Done = await Finalisation.InitAsync();
                // No FillTable call is needed here because Periods is still empty when the window
                // first loads.
                if (Done)
                    Done = await DrawReport();
            }
            catch (System.Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;
                // TopPanel is re-enabled only on success, but BottomPanel is re-enabled in every
                // case, so after a failed start only the bottom panel's controls stay usable.
                if (Done)
                {
                    TopPanel.IsEnabled = true;
                    FSCGrid.Reset();
                }
                BottomPanel.IsEnabled = true;
            }
            PushFocus();
            return Done;

        }
        public async Task<bool> DrawReportAsync()
        {
            bool Done = false;

            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            try
            {
                // BuildReport clears every row of T, so after each rebuild FillTable must rewrite
                // all period columns. Otherwise those columns would stay empty.
                Done = await DrawReport();
                if (Done)
                    Done = await FillTableAsync();
            }
            catch (System.Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;
                if (Done)
                {
                    FSCGrid.RefreshGrid();
                }
                // Unlike InitAsync, both panels come back on in every case, even after an error.
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            PushFocus();
            return Done;

        }
        public Task<bool> DrawReport()
        {
            // BuildReport runs through Task.Run, off the UI thread. It writes into T, which the
            // grid reads, and the grid is refreshed only after the task finishes.
            return Task.Run(() =>
            {
                return
                BuildReport();
            });
        }
        public bool BuildReport()
        {
            // Each branch takes the first root group (PARENT 0) for its side and expands it at
            // level -1. The root itself gets no row, and its children start at level 0 as outer
            // rows. Because of the break, any further root groups on the same side are not shown.
            T.Rows.Clear();
            if (IsPAL)
            {
                DataRow R;
                R = GetNewRow("Y");
                R["BOLD"] = "Y";
                R["NAME"] = "I N C O M E";
                foreach (DataRow G in Finalisation.Groups.Rows)
                    if ((int)G["PARENT"] == 0)
                        if ((string)G["REPORTSIDE"] == "I")
                        {
                            ExpandGroup(G, -1);
                            break;
                        }
                // Summary rows get ROWTYPE codes such as IT, DI, PP, ET, OB, AP, CB, OI and CI.
                // These codes let FillTable find each row again when it writes amounts.
                R = GetNewRow("Y");
                R["ROWTYPE"] = "IT";
                R["BOLD"] = "Y";
                R["NAME"] = "T O T A L";

                // Called with no arguments, this gives a plain XX spacer row with OUTER N.
                GetNewRow();

                R = GetNewRow("Y");
                R["BOLD"] = "Y";
                R["NAME"] = "E X P E N S E S";
                foreach (DataRow G in Finalisation.Groups.Rows)
                    if ((int)G["PARENT"] == 0)
                        if ((string)G["REPORTSIDE"] == "E")
                        {
                            ExpandGroup(G, -1);
                            break;
                        }
                // Difference in Inventories and Profit for the Period are not bold, while the
                // totals and the carried profit are.
                R = GetNewRow("Y");
                R["ROWTYPE"] = "DI";
                R["NAME"] = "Difference in Inventories";

                R = GetNewRow("Y");
                R["ROWTYPE"] = "PP";
                R["NAME"] = "Profit for the Period";

                R = GetNewRow("Y");
                R["BOLD"] = "Y";
                R["ROWTYPE"] = "ET";
                R["NAME"] = "T O T A L";

                GetNewRow();

                R = GetNewRow("Y");
                R["ROWTYPE"] = "OB";
                R["NAME"] = "Opening Balance";

                R = GetNewRow("Y");
                R["ROWTYPE"] = "AP";
                R["NAME"] = "Appropriations";
             
                R = GetNewRow("Y");
                R["ROWTYPE"] = "CB";
                R["BOLD"] = "Y";
                R["NAME"] = "Profit Carried to Balance Sheet";

                GetNewRow();

                R = GetNewRow("Y");
                R["BOLD"] = "Y";
                R["NAME"] = "Notes";
                R = GetNewRow("Y");
                R["ROWTYPE"] = "OI";
                R["NAME"] = "Opening Stock";

                R = GetNewRow("Y");
                R["ROWTYPE"] = "CI";
                R["NAME"] = "Closing Stock";
     
            }
            else
            {
                DataRow R;

                R = GetNewRow("Y");
                R["BOLD"] = "Y";
                R["NAME"] = "L I A B I L I T I E S";
                foreach (DataRow G in Finalisation.Groups.Rows)
                    if ((int)G["PARENT"] == 0)
                        if ((string)G["REPORTSIDE"] == "L")
                        {
                            ExpandGroup(G, -1);
                            break;
                        }
                R = GetNewRow("Y");
                R["BOLD"] = "Y";
                R["ROWTYPE"] = "LT";
                R["NAME"] = "T O T A L";

                GetNewRow();

                R = GetNewRow("Y");
                R["BOLD"] = "Y";
                R["NAME"] = "A S S E T S";
                foreach (DataRow G in Finalisation.Groups.Rows)
                    if ((int)G["PARENT"] == 0)
                        if ((string)G["REPORTSIDE"] == "A")
                        {
                            ExpandGroup(G, -1);
                            break;
                        }
                R = GetNewRow("Y");
                R["BOLD"] = "Y";
                R["ROWTYPE"] = "AT";
                R["NAME"] = "T O T A L";
            }
            return true;
        }
        public string GetPrefix(int Level)
        {
            // Indentation is five spaces per level. For example, level 2 gives 10 spaces, and
            // levels 0 and -1 give no prefix.
            if (Level > 0)
                return new string(' ', Level * 5);
            return "";
        }
        public void ExpandGroup(DataRow G, int Level)
        {
            // Groups are walked depth-first. A group row gets the Contract icon when EXPAND is 1
            // and the Expand icon otherwise. It is outer only at level 0, and its name is indented
            // by level. Children are added only for the root call (-1) or an expanded group.
            // Subgroups come first, each with its whole visible subtree, then this group's own
            // accounts, all one level deeper. For example, an expanded Sales group at level 0
            // lists its accounts at level 1 with five spaces of indentation.
            int Expand = (int)G["EXPAND"];
            int GroupID = (int)G["ID"];
            string Prefix = GetPrefix(Level);
            if (Level > -1)
            {
                DataRow R;
                R = GetNewRow(Level == 0 ? "Y" : "N");
                R["ROWTYPE"] = "GG";
                R["EXPAND"] = (Expand == 1 ? "Contract" : "Expand");
                R["GROUP"] = G["ID"];
                R["NAME"] = Prefix + G["NAME"]?.ToString();
            }
            if (Level == -1 || Expand == 1)
            {
                // Level is incremented once, before both loops, so subgroups and accounts sit at
                // the same depth.
                Level++;
                foreach (DataRow SG in Finalisation.Groups.Rows)
                    if ((int)SG["PARENT"] == GroupID)
                        ExpandGroup(SG, Level);
                foreach (DataRow A in Finalisation.Accounts.Rows)
                    if ((int)A["AGROUP"] == GroupID)
                        AddAccountRow(A, Level);
            }

        }
        public void AddAccountRow(DataRow R, int Level)
        {
            string Prefix = GetPrefix(Level);
            // TYPE is copied here because ShowLedger later uses it to decide whether a ledger may
            // open for this account.
            DataRow Row = GetNewRow(Level == 0 ? "Y" : "N");
            Row["ROWTYPE"] = "AA";
            Row["ACCOUNT"] = R["ID"];
            Row["TYPE"] = R["TYPE"];
            Row["NAME"] = Prefix + R["NAME"]?.ToString();

        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // This is also how a change of report type takes effect, since ReportChecked only sets
            // IsPAL. The rebuild is not awaited.
            FSCGrid.Reset();
            DrawReportAsync();
        }
        public async Task<bool> AddPeriodAsync(FinancialStatement FS)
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

            try
            {

                // The period's amounts are loaded first. The column is added only if loading
                // succeeds. A FieldName already in T makes DataTable.Columns.Add throw, and the
                // catch below reports it.
                Done = await FS.Get_ValueAsync();
                if (Done)
                {
                    Periods.Add(FS);
                    DataColumn C = new DataColumn(FS.FieldName, typeof(decimal));
                    T.Columns.Add(C);
                    DGridColumn Col;
                    Col = new DGridColumn(DGridColumnType.TextBox, FSCGrid)
                    {
                        DataType = DGridDataType.Decimal,
                        Header = FS.Caption,
                        ToolTip = FS.From.ToString(Settings.Global.DateFormatString) + " - " + FS.To.ToString(Settings.Global.DateFormatString),
                        Footer = "",
                        FieldName = FS.FieldName,
                        FormatString = Settings.Global.NumberFormat,
                        HorizontalContentAlignment = HorizontalAlignment.Right
                    };
                    // The new field is registered so that RowColor's shared instance covers the
                    // period's cells too.
                    GridRowColor.Targets.Add(FS.FieldName);

                    // Count - 1 places the column just before the BLANK filler, so periods appear
                    // in the order they were added. For example, the first period goes to index 3
                    // and the second to index 4.
                    FSCGrid.AddColumn(Col, FSCGrid.Columns.Count - 1);
                    // FillTable rewrites every period, not just the new one.
                    Done = await FillTableAsync();
                }
            }
            catch (System.Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;

                FSWait.StopWait();
                // The period-list indicators are Hidden, which keeps their layout space, while the
                // main wait indicator is Collapsed.
                FSWait.Visibility = Visibility.Hidden; FSMessage.Visibility = Visibility.Hidden;
                if (Done)
                {
                    FSCGrid.RefreshGrid();
                }
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            PushFocus();
            return Done;
        }
        public Task<bool> FillTableAsync()
        {
            return Task.Run(() =>
            {
                return
                FillTable();
            });
        }
        public bool FillTable()
        {
            // Each period column is first set to DBNull in every row, so rows with no matching
            // account or group show blank. Account and group amounts are then written, with zero
            // stored as DBNull. Summary rows are located by row type, and each lookup is
            // null-checked, so a null result skips that write. Totals come from the AMOUNT of each
            // side's topmost row in the statement.
            foreach (FinancialStatement FS in Periods)
            {
                DataRow R = null;
                foreach (DataRow V in T.Rows)
                    V[FS.FieldName] = System.DBNull.Value;

                foreach (DataRow A in FS.Accounts.Rows)
                {
                    R = Finalisation.GetAccountRow(T, (int)A["ID"]);
                    if (R != null)
                        R[FS.FieldName] = ((decimal)A["AMOUNT"] != 0 ? A["AMOUNT"] : System.DBNull.Value);
                }

                foreach (DataRow G in FS.Groups.Rows)
                {
                    R = Finalisation.GetGroupRow(T, (int)G["ID"]);
                    if (R != null)
                        R[FS.FieldName] = ((decimal)G["AMOUNT"] != 0 ? G["AMOUNT"] : System.DBNull.Value);
                }

                // Difference in Inventories is written only when it is non-zero. Otherwise it
                // keeps the DBNull from the clearing pass, while the other summary rows are
                // written even when zero.
                if (FS.CurrentDifference != 0)
                {
                    R = Finalisation.GetRow(T, ReportRowType.DifferenceInInventories);
                    if (R != null)
                        R[FS.FieldName] = FS.CurrentDifference;
                }
                R = Finalisation.GetRow(T, ReportRowType.ProfitForThePeriod);
                if (R != null)
                    R[FS.FieldName] = FS.PANDLCurrent;
                R = Finalisation.GetRow(T, ReportRowType.OpeningBalance);
                if (R != null)
                    R[FS.FieldName] = FS.PANDLOpening;
                R = Finalisation.GetRow(T, ReportRowType.Appropriations);
                if (R != null)
                    R[FS.FieldName] = FS.PANDLAppropriations;
                R = Finalisation.GetRow(T, ReportRowType.ProfitCarriedToBalanceSheet);
                if (R != null)
                    R[FS.FieldName] = FS.PANDLClosing;
                R = Finalisation.GetRow(T, ReportRowType.OpeningStock);
                if (R != null)
                    R[FS.FieldName] = FS.OpeningStock;
                R = Finalisation.GetRow(T, ReportRowType.ClosingStock);
                if (R != null)
                    R[FS.FieldName] = FS.ClosingStock;
                R = Finalisation.GetRow(T, ReportRowType.IncomeTotal);
                if (R != null)
                    R[FS.FieldName] = FS.GetTopMostRow(ReportSide.Income)["AMOUNT"];
                R = Finalisation.GetRow(T, ReportRowType.ExpenseTotal);
                if (R != null)
                    R[FS.FieldName] = FS.GetTopMostRow(ReportSide.Expenditure)["AMOUNT"];
                R = Finalisation.GetRow(T, ReportRowType.AssetTotal);
                if (R != null)
                    R[FS.FieldName] = FS.GetTopMostRow(ReportSide.Asset)["AMOUNT"];
                R = Finalisation.GetRow(T, ReportRowType.LiabilityTotal);
                if (R != null)
                    R[FS.FieldName] = FS.GetTopMostRow(ReportSide.Liability)["AMOUNT"];
            }
            return true;
        }
        private void GridAfterPaint(DGrid Grid)
        {
            // After each paint, the graph reloads from the current row. The caption is the row's
            // NAME, and there is one point per period in Periods order: X is the caption and Y is
            // the cell value, with DBNull plotted as 0.
            if (FSCGrid.HasRows())
            {
                DataRow DR = FSCGrid.GetCurrentDataRow();
                // Leading indentation from GetPrefix stays in the caption, because NAME is used as
                // stored.
                Graph.CaptionText = (DR["NAME"] != System.DBNull.Value ? (string)DR["NAME"] : "");
                Graph.T.Rows.Clear();
                foreach (FinancialStatement FS in Periods)
                {
                    DataRow H = Graph.T.NewRow();
                    H["X"] = FS.Caption;
                    H["Y"] = (DR[FS.FieldName] != System.DBNull.Value ? (decimal)DR[FS.FieldName] : 0);
                    Graph.T.Rows.Add(H);
                }
                Graph.PaintGraph();
            }
        }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog is modal, so its dates and caption are read only after it closes.
                // AddPeriodAsync is not awaited and reports its own errors.
                NewPeriod NP = new NewPeriod();
                NP.Owner = this;
                NP.ShowDialog();
                if (!NP.IsCancelled)
                {
                    FinancialStatement FS = new FinancialStatement();
                    FS.From = NP.FromDate;
                    FS.To = NP.ToDate;
                    FS.Caption = NP.CaptionText;
                    AddPeriodAsync(FS);
                }
            }
            catch (System.Exception x) { ExceptionMessage.ShowError(x, Title); }
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {

            // PeriodList is bound to Periods, so its selected index points straight into Periods.
            if ((Periods.Count > 0) && (PeriodList.SelectedIndex >= 0))
            {
                FinancialStatement FS = Periods[PeriodList.SelectedIndex];
                if (MessageBox.Show("Delete Period\n" + FS.From.ToString(Settings.Global.DateFormatString) + " - " + FS.To.ToString(Settings.Global.DateFormatString) + "\nColumn : " + FS.Caption + " ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The period's field is dropped from the colour targets and from Periods
                    // before the grid column goes. This keeps FillTable and the graph from
                    // touching that field again.
                    GridRowColor.Targets.Remove(FS.FieldName);
                    Periods.Remove(FS);
                    FSCGrid.DeleteColumn(FS.FieldName);
                }
            }

        }
        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            ShowLedger();
            PushFocus();
        }
        public void ShowLedger()
        {
            // A read-only ledger dialog opens only for an account row with a positive ACCOUNT
            // whose TYPE is not found in "AI". That means TYPE values A, I, AI and the empty
            // string are all rejected. The current cell must also be in a period column; on a
            // fixed column FD stays null and nothing happens.
            if (FSCGrid.HasRows())
            {
                DataRow R = FSCGrid.GetCurrentDataRow();
                DGridColumn Col = FSCGrid.GetCurrentCell().Column;
                if ((string)R["ROWTYPE"] == "AA")
                    if (R["ACCOUNT"] != System.DBNull.Value)
                        if ((int)R["ACCOUNT"] > 0)
                            if ("AI".IndexOf((string)R["TYPE"]) < 0)
                            {
                                FinancialStatement FD = null;
                                foreach (FinancialStatement F in Periods)
                                    if (F.FieldName == Col.FieldName)
                                    {
                                        FD = F;
                                        break;
                                    }
                                if (FD != null)
                                    try
                                    {
                                        LedgerParams P = new LedgerParams();
                                        P.Ledger = true;
                                        P.Editable = false;
                                        P.Account = (int)R["ACCOUNT"];
                                        // Trim removes the indentation that GetPrefix added to the
                                        // name.
                                        P.AccountName = ((string)R["NAME"]).Trim();
                                        // The ledger covers exactly the From and To dates of the
                                        // period whose column holds the current cell.
                                        P.Start = FD.From;
                                        P.End = FD.To;
                                        Ledger LG = new Ledger();
                                        LG.Params = P;
                                        LG.Owner = this;
                                        LG.ShowDialog();
                                    }
                                    catch (System.Exception x)
                                    {
                                        ExceptionMessage.ShowError(x, Title);
                                    }
                            }
            }
        }
    }
}
