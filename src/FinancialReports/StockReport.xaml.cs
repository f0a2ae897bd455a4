/*
 * Acts as the hub that values stock at a date and opens the detail stock reports. On load it sets
 * the StockValuation control's date and hands it one connection, which stays open until the window
 * closes (on Exit, a cancelled valuation or the title bar). When Settings.ClosingStock is "A", it
 * asks the control to compute values and then stock. When the control reports it is done
 * (Inventory_Exit), IVListAsync creates the goods-list tables once per window, refills them, and
 * then enables the report buttons. Each button opens a modal report window, passing the control's
 * date, its stock-list table name and, for some windows, the shared connection.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for StockReport.xaml
    /// </summary>
    public partial class StockReport : Window
    {
        /// <summary>
        /// Optional date from the opener. When it is null, Utility.GetReportDate supplies the date
        /// instead, and the time part is dropped in both cases.
        /// </summary>
        public DateTime? NewDate;
        /// <summary>
        /// Becomes true once the goods-list tables exist on this connection, so later runs of
        /// IVListAsync only refill them.
        /// </summary>
        public bool Tables;
        public DataTable GoodsList;
        /// <summary>
        /// Opened in Window_Loaded and shared with the Stock control and some child windows. Only
        /// CloseConnection closes it, called from OnClosed however the window closes.
        /// </summary>
        public SqlConnection Connection;

        public StockReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (NewDate != null)
                {
                    Stock.SetDate(((DateTime)NewDate).Date);
                }
                else
                {
                    Stock.SetDate(Utility.GetReportDate());
                }

                Connection = ConnectionString.GetConnection();
                Stock.SetSqlConnection(Connection);

                // Started without waiting, so the valuation runs while the window is shown.
                _ = PrepareInventoryValueAsync();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // The buttons are disabled even when setup failed, and they stay disabled until
            // IVListAsync finishes.
            Buttons.IsEnabled = false;
        }

        /// <summary>
        /// Does nothing and returns false unless the ClosingStock setting is "A". GetStock runs
        /// only after GetValueAsync succeeds, and any exception is shown and turned into false.
        /// </summary>
        public async Task<bool> PrepareInventoryValueAsync()
        {
            bool Done = false;

            try
            {
                if (Settings.ClosingStock == "A")
                {
                    Done = await Stock.GetValueAsync();
                    if (Done)
                    {
                        Done = Stock.GetStock();
                    }
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            return Done;
        }

        public void CloseConnection()
        {
            ConnectionString.CloseConnection(Connection);
        }

        protected override void OnClosed(EventArgs e)
        {
            CloseConnection();
            base.OnClosed(e);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Called when the valuation control finishes. If it was not cancelled, the goods lists are
        /// built. If it was cancelled, the window shuts, which closes the shared connection.
        /// </summary>
        private void Inventory_Exit(object sender, RoutedEventArgs e)
        {
            if (!Stock.IsCancelled)
            {
                _ = IVListAsync();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Reopens the valuation panel for a new date. The report buttons stay off until the
        /// control finishes again and IVListAsync re-enables them.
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
        /// Sliding in collapses the valuation panel and turns the Slide icon by 180 degrees; false
        /// shows the panel and resets the angle.
        /// </summary>
        public void SlidePanel(bool SlideIn = true)
        {
            if (SlideIn)
            {
                Stock.Visibility = Visibility.Collapsed;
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
        /// The goods-list tables are created before their first fill, and the Tables flag stops
        /// them being created twice. The finally block always re-enables the Buttons grid, but the
        /// report buttons and Change Date are enabled only on success, so after a failure Exit is
        /// still usable.
        /// </summary>
        public async Task<bool> IVListAsync()
        {
            bool Done = false;

            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
            try
            {
                SqlCommand Command = new("", Connection);
                Command.CommandTimeout = 0;

                if (!Tables)
                {
                    Command.CommandText = ValuationSQL.GoodsListTable();
                    await Command.ExecuteNonQueryAsync();

                    Command.CommandText = ValuationSQL.GoodsShortListTable();
                    await Command.ExecuteNonQueryAsync();

                    Tables = true;
                }

                Command.CommandText = ValuationSQL.FillGoodsList();
                await Command.ExecuteNonQueryAsync();

                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Collapsed;
                Buttons.IsEnabled = true;

                if (Done)
                {
                    SetControls();
                }
                else
                {
                    SetControls(false);
                }
            }
            return Done;
        }

        public void SetControls(bool IsEnable = true)
        {
            ButtonPanel.IsEnabled = IsEnable;
            DateButton.IsEnabled = IsEnable;
        }

        /// <summary>
        /// Casting Stock.Date.Date to DateTime throws when no date is set, and the catch shows that
        /// error. StockValue receives the shared connection.
        /// </summary>
        private void Value_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StockValue Value = new()
                {
                    Date = ((DateTime)Stock.Date.Date).Date,
                    Connection = Connection,
                    Owner = this
                };
                Value.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        private void Inventory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InventoryParams P = new();

                P.Date = ((DateTime)Stock.Date.Date).Date;
                P.StockList = Stock.StockList;
                StockStatement SS = new()
                {
                    StockParams = P,
                    Owner = this
                };
                SS.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        /// <summary>
        /// Unlike the other buttons, this one passes the date without stripping its time part. It
        /// also passes the shared connection and the control's error list.
        /// </summary>
        private void Errors_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InventoryParams P = new();

                P.Date = (DateTime)Stock.Date.Date;
                P.Connection = Connection;
                P.StockList = Stock.StockList;
                P.ErrorList = Stock.ErrorList;

                InventoryValue IV = new()
                {
                    Params = P,
                    Owner = this
                };
                IV.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        /// <summary>
        /// StockPrice opens its own connections. It receives only the date and the stock-list table
        /// name, which its refill query reads.
        /// </summary>
        private void Price_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InventoryParams P = new();

                P.Date = ((DateTime)Stock.Date.Date).Date;
                P.StockList = Stock.StockList;
                StockPrice SP = new()
                {
                    StockParams = P,
                    Owner = this
                };
                SP.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }
    }
}
