/*
 * Values stock as of a date, runs the period finalisation on the database, and then serves trial
 * balances, profit and loss, balance sheet and stock statement windows from the results. The flow
 * is: Window_Loaded sets the date and values stock through the Stock panel. Leaving that panel
 * calls Inventory_Exit, which runs FinalAccountsAsync. FinalAccountsAsync fills the stock totals
 * and the Accounts, Adjustments and Groups tables. Every report button then packs that shared
 * state through GetParams. Change_Date re-enables the panel, so the next exit reruns finalisation
 * with a new date.
 */
#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type.
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.

using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    public partial class FinancialStatements : Window
    {
        public bool IsFirstYear;

        /// <summary>
        /// Set by FinalAccountsAsync: OStock and CStock hold the last stock row's opening and
        /// closing values, and DOStock and DCStock hold the summed differences.
        /// </summary>
        public decimal OStock, CStock, DOStock, DCStock;

        /// <summary>
        /// Optional date supplied before showing; when null, the utility report date is used.
        /// </summary>
        public DateTime? NewDate;

        public DataTable? Accounts;

        public DataTable? Adjustments;

        public DataTable? Groups;

        public FinancialStatements()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Report buttons stay disabled until FinalAccountsAsync finishes.
            Buttons.IsEnabled = false;
            if (NewDate.HasValue)
            {
                Stock.SetDate(NewDate.Value.Date);
            }
            else
            {
                Stock.SetDate(Utility.GetReportDate());
            }
            // Not awaited; the window finishes loading while valuation runs, and errors are shown
            // inside the method.
            PrepareFinancialStatementsAsync();
        }

        public async Task<bool> PrepareFinancialStatementsAsync()
        {
            bool Done = false;
            try
            {
                // Valuation runs only when the ClosingStock setting is "A"; otherwise this returns
                // false without doing anything.
                if (Settings.ClosingStock == "A")
                {
                    Done = await Stock.GetValueAsync();
                    if (Done)
                    {
                        Done = Stock.GetStock();
                    }
                }
            }
            catch (Exception Error)
            {
                Done = false;
                ExceptionMessage.ShowError(Error, Title);
            }
            return Done;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Inventory_Exit(object sender, RoutedEventArgs e)
        {
            // A cancelled stock panel closes the whole window instead of finalising.
            if (Stock.IsCancelled == false)
            {
                FinalAccountsAsync();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// SlideIn true hides the stock panel and turns the toggle icon 180 degrees; false restores
        /// both.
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
            {
                SlidePanel();
            }
            else
            {
                SlidePanel(false);
            }
        }

        /// <summary>
        /// Reopens the stock panel and clears IsCancelled so that its next exit reaches
        /// FinalAccountsAsync again; report buttons stay disabled until then.
        /// </summary>
        private void Change_Date(object sender, RoutedEventArgs e)
        {
            SlidePanel(false);
            Buttons.IsEnabled = false;
            Stock.IsCancelled = false;
            Stock.IsEnabled = true;
            Stock.SetControls();
        }

        public async Task<bool> FinalAccountsAsync()
        {
            bool Done = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
            // A single stock row marks the first year, which hides the opening trial balance in
            // SetControls.
            IsFirstYear = Stock.StockTable.Rows.Count == 1;
            DataTable Table = Stock.StockTable;
            int I = Table.Rows.Count;
            DOStock = 0;
            DCStock = 0;
            // OStock and CStock end with the last row's values. DOStock sums opening minus closing
            // over every row but the last, and DCStock sums over all rows. Example: rows (100,80),
            // (50,70), (200,150) give DOStock 20 + (−20) = 0, DCStock 0 + 50 = 50, OStock 200 and
            // CStock 150. With no rows, OStock and CStock keep their previous values.
            for (int R = 0; R < I; R++)
            {
                DataRow Row = Table.Rows[R];
                OStock = (decimal)Row["OVALUE"];
                CStock = (decimal)Row["CVALUE"];
                if (R < I - 1)
                {
                    DOStock += OStock - CStock;
                }
                DCStock += OStock - CStock;
            }
            Microsoft.Data.SqlClient.SqlConnection? Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // All steps reuse one connection and command because the later SELECTs read #
                // temporary tables, which SQL Server keeps only for that connection's session.
                Microsoft.Data.SqlClient.SqlCommand Command = new(FinalisationSQL.AccountTable(), Connection);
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
                // 0 removes the command timeout, so a long finalisation is not cut off.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                // The following SELECTs take no parameters.
                Command.Parameters.Clear();

                Command.CommandText = "SELECT * FROM #ACCOUNTS ORDER BY NAME";
                // Each result set is copied into a DataTable before the connection closes, since
                // the temporary tables disappear with the session.
                Accounts = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(Command));
                Command.CommandText = "SELECT * FROM #ADJUSTMENTS";
                Adjustments = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(Command));
                Command.CommandText = "SELECT * FROM #GROUPS ORDER BY LISTORDER";
                Groups = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(Command));
                Done = true;
            }
            catch (Exception Error)
            {
                Done = false;
                ExceptionMessage.ShowError(Error, Title);
            }
            finally
            {
                // Always runs. It closes the connection, hides the wait indicator and re-enables
                // Buttons. On failure, SetControls(false) still disables the report and date
                // buttons, leaving only Exit usable.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Hidden;
                Buttons.IsEnabled = true;
                if (Done)
                {
                    SetControls();
                    StatusBox.Text = Utility.GetUpdatedTime();
                }
                else
                {
                    SetControls(false);
                }
            }
            return Done;
        }

        /// <summary>
        /// Opening trial balance visibility depends only on IsFirstYear, whichever value IsEnable
        /// has.
        /// </summary>
        public void SetControls(bool IsEnable = true)
        {
            OBal.Visibility = (IsFirstYear ? Visibility.Hidden : Visibility.Visible);
            ButtonPanel.IsEnabled = IsEnable;
            DateButton.IsEnabled = IsEnable;
        }

        /// <summary>
        /// Type is the report code passed by the callers ("O", "C", "P" or "B"). Reading Stock.Date
        /// throws if no date is set, and each caller catches that.
        /// </summary>
        public FSParams GetParams(string Type)
        {
            return new FSParams
            {
                Type = Type,
                Date = Stock.Date.Date.Value.Date,
                OStock = OStock,
                CStock = CStock,
                DOStock = DOStock,
                DCStock = DCStock,
                Accounts = Accounts,
                Adjustments = Adjustments,
                Groups = Groups
            };
        }

        private void OB_Click(object sender, RoutedEventArgs e) { DisplayBalance("O"); }

        private void CB_Click(object sender, RoutedEventArgs e) { DisplayBalance("C"); }

        public void DisplayBalance(string Type)
        {
            try
            {
                FSParams Param = GetParams(Type);
                TrialBalance Query = new()
                {
                    Params = Param,
                    Owner = this
                };
                Query.ShowDialog();
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, Title);
            }
        }

        private void BalanceSheet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FSParams Param = GetParams("B");
                BalanceSheet Query = new()
                {
                    Params = Param,
                    Owner = this
                };
                Query.ShowDialog();
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, Title);
            }
        }

        private void PandL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FSParams Param = GetParams("P");
                // The AccountGrouping value chooses the profit and loss window; it is the same
                // value that was passed as @GROUP during finalisation.
                if (Settings.AccountGrouping == "B")
                {
                    BasicPandL Query = new()
                    {
                        Params = Param,
                        Owner = this
                    };
                    Query.ShowDialog();
                }
                else
                {
                    AdvancedPandL Query = new()
                    {
                        Params = Param,
                        Owner = this
                    };
                    Query.ShowDialog();
                }
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, Title);
            }
        }

        private void Inventory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Takes the stock list straight from the valuation panel, together with the same
                // date as the financial reports.
                InventoryParams StockParam = new()
                {
                    Date = Stock.Date.Date.Value.Date,
                    StockList = Stock.StockList
                };
                StockStatement Query = new()
                {
                    StockParams = StockParam,
                    Owner = this
                };
                Query.ShowDialog();
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, Title);
            }
        }

    }
}
