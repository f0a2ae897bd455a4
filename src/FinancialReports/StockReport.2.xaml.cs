/*
 * Hosts the closing-stock workflow: on load it gives the Stock panel a date and a database
 * connection, and when Settings.ClosingStock is "A" it asks the panel to compute stock values and
 * list them. When the panel is closed without cancelling, IVListAsync creates the goods list
 * tables once, refills them and enables the report buttons. Each button opens a dialog seeded with
 * the panel's date and stock list table, and some also share this window's connection, which stays
 * open until the window closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Dorleno.FinancialReports
{
    public partial class StockReport : Window
    {
        /// <summary>
        /// Report date chosen by the caller; when it is null, Utility.GetReportDate supplies the
        /// date.
        /// </summary>
        public DateTime? NewDate;
        /// <summary>
        /// True once the goods list tables have been created on this window's connection, so later
        /// runs only refill them.
        /// </summary>
        public bool Tables;
        public DataTable GoodsList;
        /// <summary>
        /// Opened on load and shared with the Stock panel and some child dialogs; OnClosed closes
        /// it.
        /// </summary>
        public SqlConnection Connection;

        public StockReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this); // Set Window Properties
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
                // Not awaited, so the load handler finishes while the values are still being
                // computed.
                _ = PrepareInventoryValueAsync();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Buttons stays disabled even if loading threw; only IVListAsync enables it again,
            // whatever its outcome.
            Buttons.IsEnabled = false;
        }

        public async Task<bool> PrepareInventoryValueAsync()
        {
            bool Done = false;
            try
            {
                // Any other setting skips the calculation and returns false without showing an
                // error.
                if (Settings.ClosingStock == "A")
                {
                    Done = await Stock.GetValueAsync();
                    // The stock list is shown only after the values were computed.
                    if (Done)
                    {
                        // Display a List of Stock
                        Done= Stock.GetStock(); 
                    }
                }
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            
            return Done;
        }

        //Function for Closing SqlConnection
        public void CloseConnection()
        {
            ConnectionString.CloseConnection(Connection);
        }

        protected override void OnClosed(EventArgs e)
        {
            CloseConnection();
            base.OnClosed(e);
        }

        //Function for Close Button's Click Event
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //Function for Value PopUp's Close Event
        private void Inventory_Exit(object sender, RoutedEventArgs e)
        {
            // The panel's cancel flag decides between building the goods list and closing the
            // whole window.
            if (Stock.IsCancelled == false)
            {
                _ = IVListAsync();
            }
            else
            {
                Close();
            }
        }

        //Function for Change Date button Click Event
        private void Change_Date(object sender, RoutedEventArgs e)
        {
            // Reopens the panel for a new date and disables the buttons until the list is rebuilt.
            SlidePanel(false);
            Buttons.IsEnabled = false;
            Stock.IsCancelled = false;
            Stock.IsEnabled = true;
            Stock.SetControls();
        }

        //Function for Slide Panel
        public void SlidePanel(bool SlideIn = true)
        {
            // Rotate.Angle is set to 180 when the panel is collapsed and back to 0 when it is
            // shown.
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
                SlidePanel(true);
            }
            else
            {
                SlidePanel(false);
            }
        }

        public async Task<bool> IVListAsync()
        {
            bool Done = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
            try
            {
                DbCommand Command = new SqlCommand("", Connection);
                Command.CommandTimeout = 0; // No TimeOut

                // Tables are created only on the first successful run; if creation fails, Tables
                // stays false and the next run tries again.
                if (Tables == false)
                {
                    Command.CommandText = ValuationSQL.GoodsListTable();
                    _ = await Command.ExecuteNonQueryAsync();


                    Command.CommandText = ValuationSQL.GoodsShortListTable();
                    _ = await Command.ExecuteNonQueryAsync();

                    Tables = true;
                }

                // The fill runs on every call, so the list follows the current stock list.
                Command.CommandText = ValuationSQL.FillGoodsList();
                _ = await Command.ExecuteNonQueryAsync();


                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Collapsed;
                // Buttons is enabled even on failure, but SetControls below enables the report
                // buttons and the date button only on success.
                Buttons.IsEnabled = true;

                //Set Button Enable in Panel
                if (Done)
                {
                    SetControls(true);
                }
                else
                {
                    SetControls(false);
                }
            }

            return Done;
        }

        //Function for Enable and Disable Buttons
        public void SetControls(bool IsEnable = true)
        {
            ButtonPanel.IsEnabled = IsEnable;
            DateButton.IsEnabled = IsEnable;
        }

        //Function for Value Button's Click Event
        private void Value_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The date is read from the Stock panel; if it holds no date the cast throws and
                // the catch shows the error.
                StockValue Value = new()
                {
                    Date = ((DateTime)Stock.Date.Date).Date,
                    Connection = Connection,
                    Owner = this
                };
                _ = Value.ShowDialog();

            }
            catch (Exception ex)
            {
                // Exception; Show Error
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        //Function for Inventory Button's Click Event
        private void Inventory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InventoryParams Params = new();
                Params.Date = ((DateTime)Stock.Date.Date).Date;
                // StockList names the table the child report reads its stock figures from.
                Params.StockList = Stock.StockList;
                StockStatement StockStatement = new()
                {
                    StockParams = Params,
                    Owner = this
                };
                _ = StockStatement.ShowDialog();
            }
            catch (Exception ex)
            {
                // Exception; Show Error
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        //Function for Errors Button's Click
        private void Errors_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the other buttons, the date is passed without dropping its time part, and
                // the panel's error list is passed along.
                InventoryParams Params = new()
                {
                    Date = (DateTime)Stock.Date.Date,
                    Connection = Connection,
                    StockList = Stock.StockList,
                    ErrorList = Stock.ErrorList
                };
                InventoryValue StockForm = new()
                {
                    Params = Params,
                    Owner = this
                };
                _ = StockForm.ShowDialog();
            }
            catch (Exception ex)
            {
                // Exception; Show Error
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Price_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InventoryParams Params = new();
                Params.Date = ((DateTime)Stock.Date.Date).Date;
                Params.StockList = Stock.StockList;
                // StockPrice opens its own connection, so only the date and the stock list table
                // are passed.
                StockPrice SP = new()
                {
                    StockParams = Params,
                    Owner = this
                };
                _ = SP.ShowDialog();
            }
            catch (Exception ex)
            {
                // Exception; Show Error
                ExceptionMessage.ShowError(ex, Title);
            }
        }
    }
}
