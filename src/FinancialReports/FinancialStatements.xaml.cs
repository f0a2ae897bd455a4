/*
 * Computes final accounts for a date and opens the trial balance, balance sheet, profit and loss
 * and stock statement from the results. On load the Stock control gets its date and, when
 * ClosingStock is "A", loads its values. When stock entry ends, FinalAccountsAsync totals the
 * stock rows, runs ONEX.FINALISATION on one connection and reads the #ACCOUNTS, #ADJUSTMENTS and
 * #GROUPS temp tables into shared fields. Each report button packs those fields into an FSParams
 * through GetParams, so the reports reflect the last successful run. Change_Date reopens stock
 * entry to repeat the cycle.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    public partial class FinancialStatements
    {
        /// <summary>
        /// True when the stock table has exactly one row; SetControls then hides the
        /// opening-balance button.
        /// </summary>
        public bool IsFirstYear = false;
        /// <summary>
        /// Opening and closing values of the last stock row from the most recent run.
        /// </summary>
        public decimal OStock;
        public decimal CStock;
        /// <summary>
        /// Differences between opening and closing stock: DOStock covers every row but the last,
        /// DCStock covers every row.
        /// </summary>
        public decimal DOStock;
        public decimal DCStock;
        public DateTime? NewDate = null;
        /// <summary>
        /// Result tables from the last successful run, handed to the reports by GetParams.
        /// </summary>
        public DataTable Accounts = null;
        public DataTable Adjustments = null;
        public DataTable Groups = null;


        public FinancialStatements()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Report buttons stay disabled until FinalAccountsAsync finishes. The returned task is
            // not awaited; its own catch shows any error.
            Buttons.IsEnabled = false;
            if (NewDate.HasValue)
                Stock.SetDate(NewDate.Value.Date);
            else
                Stock.SetDate(Utility.GetReportDate());
            PrepareFinancialStatementsAsync();
        }

        /// <summary>
        /// Loads stock values only when ClosingStock is "A"; any other setting returns false
        /// without touching Stock. GetStock runs only after GetValueAsync succeeds.
        /// </summary>
        public async Task<bool> PrepareFinancialStatementsAsync()
        {
            bool Success = false;
            try
            {
                if (Settings.ClosingStock == "A")
                {
                    Success = await Stock.GetValueAsync();
                    if (Success)
                       Success = Stock.GetStock();
                }
            }
            catch (Exception E)
            {
                Success = false;
                ExceptionMessage.ShowError(E, Title);
            }
            return Success;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// When stock entry ends, a cancelled entry closes the window; otherwise the final accounts
        /// are computed for the date chosen in Stock.
        /// </summary>
        private void Inventory_Exit(object sender, RoutedEventArgs e)
        {
            if (!Stock.IsCancelled)
                FinalAccountsAsync();
            else
                Close();
        }

        /// <summary>
        /// A hidden stock panel pairs with the arrow rotated 180 degrees, a visible one with 0.
        /// </summary>
        public void SlidePanel(bool SlideIn = true)
        {
            if (SlideIn)
            {
                Stock.Visibility = Visibility.Hidden;
                Rotate.Angle = 180;
            }
            else
            {
                Stock.Visibility = Visibility.Visible;
                Rotate.Angle = 0;
            }
        }

        private void Hide_Panel(object sender, MouseButtonEventArgs e)
        {
            if (Stock.Visibility == Visibility.Visible)
                SlidePanel(true);
            else
                SlidePanel(false);
        }

        /// <summary>
        /// Reopens stock entry for a new date with the report buttons disabled; clearing
        /// IsCancelled lets the next exit recompute instead of closing.
        /// </summary>
        private void Change_Date(object sender, RoutedEventArgs e)
        {
            SlidePanel(false);
            Buttons.IsEnabled = false;
            Stock.IsCancelled = false;
            Stock.IsEnabled = true;
            Stock.SetControls();
        }

        /// <summary>
        /// Runs the whole finalisation on one connection, since SQL Server temp tables such as
        /// #ACCOUNTS exist only for the connection that made them. The finally block closes the
        /// connection, hides the wait panel and re-enables Buttons. SetControls then enables the
        /// report buttons only if Done is true, and only a success updates the status time.
        /// </summary>
        public async Task<bool> FinalAccountsAsync()
        {
            bool Done = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
            IsFirstYear = Stock.StockTable.Rows.Count == 1;
            DataTable StockTable = Stock.StockTable;
            int Count = StockTable.Rows.Count;
            DOStock = 0;
            DCStock = 0;
            // Example with rows (O 100, C 80), (50, 70), (200, 150): DOStock = 20 - 20 = 0,
            // DCStock = 0 + 50 = 50, and OStock and CStock end as 200 and 150. With no rows both
            // sums are zero and OStock and CStock keep their previous values.
            for (int J = 0; J < Count; ++J)
            {
                DataRow Row = StockTable.Rows[J];
                OStock = (decimal)Row["OVALUE"];
                CStock = (decimal)Row["CVALUE"];
                if (J < Count - 1)
                    DOStock += OStock - CStock;
                DCStock += OStock - CStock;
            }

            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(FinalisationSQL.AccountTable(), Connection);
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = FinalisationSQL.AdjustmentsTable();
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = FinalisationSQL.AccountGroup();
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = "EXEC ONEX.FINALISATION @OPERATOR, @SESSION, @DATE, @GROUP, @OSTOCK, @CSTOCK, @DOSTOCK, @DCSTOCK; ";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DATE", Stock.Date.Date.Value.Date);
                Command.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
                Command.Parameters.AddWithValue("@OSTOCK", OStock);
                Command.Parameters.AddWithValue("@CSTOCK", CStock);
                Command.Parameters.AddWithValue("@DOSTOCK", DOStock);
                Command.Parameters.AddWithValue("@DCSTOCK", DCStock);
                // A timeout of 0 lets the procedure run with no time limit.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                // Clears the eight procedure parameters before the plain SELECTs reuse the
                // command.
                Command.Parameters.Clear();
                Command.CommandText = "SELECT * FROM #ACCOUNTS ORDER BY NAME";
                Accounts = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Command.CommandText = "SELECT * FROM #ADJUSTMENTS";
                Adjustments = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Command.CommandText = "SELECT * FROM #GROUPS ORDER BY LISTORDER";
                Groups = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Done = true;
            }
            catch (Exception E)
            {
                Done = false;
                ExceptionMessage.ShowError(E, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Hidden;
                Buttons.IsEnabled = true;
                if (Done)
                {
                    SetControls(Done);
                    StatusBox.Text = Utility.GetUpdatedTime();
                }
                else
                    SetControls(Done);
            }
            return Done;
        }

        public void SetControls(bool IsEnable = true)
        {
            // The opening balance stays hidden in a first year, whatever IsEnable is.
            OBal.Visibility = IsFirstYear ? Visibility.Hidden : Visibility.Visible;
            ButtonPanel.IsEnabled = IsEnable;
            DateButton.IsEnabled = IsEnable;
        }

        /// <summary>
        /// Type selects the report: OB_Click passes "O", CB_Click "C", the balance sheet "B" and
        /// profit and loss "P". An unset Stock date makes Value throw, and each caller's catch
        /// shows the error.
        /// </summary>
        public FSParams GetParams(string Type)
        {
            return new FSParams()
            {
                Type = Type,
                Date =  Stock.Date.Date.Value.Date,
                OStock = OStock,
                CStock = CStock,
                DOStock = DOStock,
                DCStock = DCStock,
                Accounts = Accounts,
                Adjustments = Adjustments,
                Groups = Groups
            };
        }

        private void OB_Click(object sender, RoutedEventArgs e)
        {
            DisplayBalance("O");
        }

        private void CB_Click(object sender, RoutedEventArgs e)
        {
            DisplayBalance("C");
        }

        public void DisplayBalance(string Type)
        {
            try
            {
                FSParams Params = GetParams(Type);
                TrialBalance Balance = new TrialBalance();
                Balance.Params = Params;
                Balance.Owner = this;
                Balance.ShowDialog();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
        }

        private void BalanceSheet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FSParams Params = GetParams("B");
                BalanceSheet Sheet = new BalanceSheet();
                Sheet.Params = Params;
                Sheet.Owner = this;
                Sheet.ShowDialog();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
        }

        private void PandL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FSParams Params = GetParams("P");
                // Grouping "B" opens the basic profit and loss window; any other grouping opens
                // the advanced one.
                if (Settings.AccountGrouping == "B")
                {
                    BasicPandL BPandL = new BasicPandL();
                    BPandL.Params = Params;
                    BPandL.Owner = this;
                    BPandL.ShowDialog();
                }
                else
                {
                    AdvancedPandL Pandl = new AdvancedPandL();
                    Pandl.Params = Params;
                    Pandl.Owner = this;
                    Pandl.ShowDialog();
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
        }

        private void Inventory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The stock statement takes its date and stock list directly from Stock, not from
                // FSParams.
                InventoryParams Params = new InventoryParams();
                Params.Date = Stock.Date.Date.Value.Date;
                Params.StockList = Stock.StockList;
                StockStatement Statement = new StockStatement();
                Statement.StockParams = Params;
                Statement.Owner = this;
                Statement.ShowDialog();
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, Title);
            }
        }
    }
}
