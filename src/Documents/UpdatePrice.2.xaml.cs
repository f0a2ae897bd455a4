/*
 * Lets the user push document prices back onto inventory batches. On load it picks the eligible
 * rows from G.MainList, works out each row's variance against the batch's current rate, and ticks
 * the rows whose price differs. It then builds the grid over those rows and starts a background
 * query for each item's last price on earlier documents. Rows are toggled with Enter, and Save
 * writes AppliedRate into PRATE when G.Document.ID is 4, or into SRATEA otherwise, for every
 * ticked row in one serializable transaction. ItemList is the shared state: Window_Loaded fills
 * it, and the grid, the last-price lookup and the save all read the same objects.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Documents
{
    public partial class UpdatePrice : Window
    {
        public GenBox G;
        /// <summary>
        /// Filled in Window_Loaded and handed to the grid's BrowseList, so it must be populated
        /// before StartGrid runs; it holds only InvetoryObject instances, which every later cast
        /// relies on.
        /// </summary>
        public List<object> ItemList { get; set; }

        public UpdatePrice()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ItemList = new List<object>();
                // The same purchase-or-sale choice on G.Document.ID also drives the current-price
                // column, the checkbox tooltip and which batch column Save writes.
                Title = "Update " + (G.Document.ID == 4 ? "Purchase" : Settings.Global.SellingRates.SaleRateA + " Price");

                foreach (InvetoryObject I in G.MainList)
                {
                    // Only rows with goods, a batch whose ID is above zero, Free equal to "N" and
                    // a positive amount are offered; Save updates by Batch.ID, so every listed row
                    // has one.
                    if (I.HasGoods && I.Goods.Batch != null && I.Goods.Batch.ID > 0 && I.Free == "N" && I.amount > 0)
                    {
                        if (G.Document.ID == 4)
                        {
                            I.CurrentPrice = I.Goods.Batch.PRate;
                        }
                        else
                        {
                            I.CurrentPrice = I.Goods.Batch.RateA;
                        }
                        // Example: AppliedRate 120 against a current rate of 100 gives DiffPrice
                        // 20, so the row starts ticked; equal rates give 0 and the row starts
                        // unticked.
                        I.DiffPrice = I.AppliedRate - I.CurrentPrice;
                        I.UpdatePrice = I.DiffPrice != 0 ? "Y" : "N";
                        ItemList.Add(I);
                    }
                }

                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            // Started without awaiting and after the grid exists, so the window shows while last
            // prices load; it runs even when the block above failed.
            _ = GetLastPriceAsync();
        }

        /// <summary>
        /// Runs one TOP(1) query per listed item on a single connection, taking the AppliedRate of
        /// the newest matching transaction by T.DATE for that goods and the current G.Document.ID,
        /// limited to G.Account.ID when that is above zero. The window stays disabled for the whole
        /// loop, and the grid is reset afterwards so the filled-in LastPrice and DiffLastPrice
        /// values show.
        /// </summary>
        private async Task<bool> GetLastPriceAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;

            StartWait();

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);

                foreach (object X in ItemList)
                {
                    InvetoryObject I = (InvetoryObject)X;
                    // The one command object is reused for every item, so the old parameters must
                    // be cleared or the next AddWithValue would add a duplicate name.
                    Command.Parameters.Clear();
                    // The account filter and @ACCOUNT are added under the same G.Account.ID > 0
                    // test, so the SQL text and the parameter list always agree.
                    string CommandString = "SELECT TOP(1) I.APPLIEDRATE FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID WHERE I.FREE = 'N' AND I.AMDPOSTED = 'Y' AND I.AMOUNT > 0 AND I.GOODS = @GOODS AND T.TYPE = 'R' AND T.DOCUMENT = @DOCUMENT" + (G.Account.ID > 0 ? " AND T.ACCOUNT = @ACCOUNT" : "") + " ORDER BY T.DATE DESC;";
                    Command.CommandText = CommandString;
                    Command.Parameters.AddWithValue("@GOODS", I.Goods.ID);
                    Command.Parameters.AddWithValue("@DOCUMENT", G.Document.ID);
                    if (G.Account.ID > 0)
                    {
                        Command.Parameters.AddWithValue("@ACCOUNT", G.Account.ID);
                    }

                    object Result = await Command.ExecuteScalarAsync();
                    // When no earlier matching row exists the result is null and LastPrice and
                    // DiffLastPrice keep their values. Example: AppliedRate 120 and last price 110
                    // give DiffLastPrice 10.
                    if (Result != null)
                    {
                        I.LastPrice = (decimal)Result;
                        I.DiffLastPrice = I.AppliedRate - I.LastPrice;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on success or error, so the window is always re-enabled and the connection
                // is handed back.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Also reached after an error, so rows filled before the failure still appear.
            PUGrid.Reset();
            PushFocus();

            return Done;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            PUGrid.Focus();
        }

        /// <summary>
        /// Disables the whole window and shows the wait indicator and message; StopWait undoes each
        /// step, and each call here is paired with StopWait in a finally block.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }

        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Defines the columns in display order, each FieldName naming the InvetoryObject property
        /// it shows, then binds ItemList and the key handler before starting the grid.
        /// </summary>
        private void StartGrid()
        {
            DGridColumn S = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            S.DataType = DGridDataType.Integer;
            S.Header = "No.";
            S.ToolTip = "Serial Number";
            S.FieldName = "SNO";
            S.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(S);

            DGridColumn N = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            N.DataType = DGridDataType.String;
            N.Header = "Items";
            N.FieldName = "Name";
            N.FillGrid = true;
            PUGrid.Columns.Add(N);

            DGridColumn B = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            B.DataType = DGridDataType.String;
            B.Header = "Batch";
            B.FieldName = "BatchNumber";
            PUGrid.Columns.Add(B);

            DGridColumn U = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            U.DataType = DGridDataType.String;
            U.Header = "Unit";
            U.FieldName = "Unit";
            PUGrid.Columns.Add(U);

            DGridColumn Q = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            Q.DataType = DGridDataType.Decimal;
            Q.Header = "Quantity";
            Q.FieldName = "Quantity";
            Q.MinWidth = 70;
            Q.Decimals = Settings.Global.QuantityDecimals;
            Q.FormatString = Settings.Global.QuantityFormat;
            Q.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(Q);

            DGridColumn P = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            P.DataType = DGridDataType.Decimal;
            P.Header = "Rate";
            P.FieldName = "Rate";
            P.ToolTip = "Document Rate";
            P.MinWidth = 70;
            P.Decimals = Settings.Global.Decimals;
            P.FormatString = Settings.Global.NumberFormat;
            P.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(P);

            DGridColumn CU = new DGridColumn(DGridColumnType.CheckBox, PUGrid);
            CU.DataType = DGridDataType.String;
            CU.Header = "U";
            CU.ToolTip = "Update " + (G.Document.ID == 4 ? "Purchase" : Settings.Global.SellingRates.SaleRateA + " Price");
            CU.FieldName = "UpdatePrice";
            // Maps the stored "Y"/"N" text to the checkbox state; any value other than "Y" shows
            // as unchecked.
            CU.GetBool = (Value) =>
            {
                if (Value == "Y")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            // Mouse clicks on the box are off; ticking goes through the Enter handling in
            // ProcessKey.
            CU.AllowMouseClick = false;
            CU.VerticalContentAlignment = VerticalAlignment.Center;
            CU.HorizontalContentAlignment = HorizontalAlignment.Center;
            PUGrid.Columns.Add(CU);

            DGridColumn A = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            A.DataType = DGridDataType.Decimal;
            A.Header = "Amount";
            A.FieldName = "Amount";
            A.MinWidth = 80;
            A.Decimals = Settings.Global.Decimals;
            A.FormatString = Settings.Global.NumberFormat;
            A.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(A);

            DGridColumn CP = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            CP.DataType = DGridDataType.Decimal;
            CP.Header = "Price";
            CP.FieldName = "AppliedRate";
            CP.ToolTip = "Document Price [ Unit ]";
            CP.MinWidth = 70;
            CP.Decimals = Settings.Global.Decimals;
            CP.FormatString = Settings.Global.NumberFormat;
            CP.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(CP);

            DGridColumn DP = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            DP.DataType = DGridDataType.Decimal;
            DP.Header = "C. Price";
            DP.FieldName = "CurrentPrice";
            DP.ToolTip = "Current Price [ Unit ]";
            DP.MinWidth = 70;
            DP.Decimals = Settings.Global.Decimals;
            DP.FormatString = Settings.Global.NumberFormat;
            DP.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(DP);

            DGridColumn FP = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            FP.DataType = DGridDataType.Decimal;
            FP.Header = "Variance";
            FP.FieldName = "DiffPrice";
            FP.ToolTip = "Document Price - Current Price";
            FP.MinWidth = 70;
            FP.Decimals = Settings.Global.Decimals;
            FP.FormatString = Settings.Global.NumberFormat;
            FP.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(FP);

            DGridColumn DLP = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            DLP.DataType = DGridDataType.Decimal;
            DLP.Header = "L. Price";
            DLP.FieldName = "LastPrice";
            DLP.ToolTip = "Last Price [ Unit ]";
            DLP.MinWidth = 70;
            DLP.Decimals = Settings.Global.Decimals;
            DLP.FormatString = Settings.Global.NumberFormat;
            DLP.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(DLP);

            DGridColumn FLP = new DGridColumn(DGridColumnType.TextBox, PUGrid);
            FLP.DataType = DGridDataType.Decimal;
            FLP.Header = "Variance";
            FLP.FieldName = "DiffLastPrice";
            FLP.ToolTip = "Document Price - Last Price";
            FLP.MinWidth = 70;
            FLP.Decimals = Settings.Global.Decimals;
            FLP.FormatString = Settings.Global.NumberFormat;
            FLP.HorizontalContentAlignment = HorizontalAlignment.Right;
            PUGrid.Columns.Add(FLP);

            PUGrid.BrowseData = new BrowseList(PUGrid, ItemList);
            PUGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            PUGrid.Start();
        }

        /// <summary>
        /// Called by the grid for key presses. Enter flips UpdatePrice on the current row,
        /// refreshes the grid and returns true so the grid treats the key as handled; every other
        /// key returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            if (Key == Key.Enter)
            {
                InvetoryObject I = (InvetoryObject)PUGrid.GetCurrentDataObject();
                I.UpdatePrice = I.UpdatePrice == "Y" ? "N" : "Y";
                PUGrid.RefreshGrid();
                Processed = true;
            }

            return Processed;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            _ = SavePriceAsync();
        }

        /// <summary>
        /// Writes AppliedRate into each ticked row's batch inside one serializable transaction, so
        /// either all the updates commit or, on any error, the rollback discards them. Counter
        /// counts the UPDATE statements issued, which is the number reported after the commit.
        /// </summary>
        public async Task<bool> SavePriceAsync()
        {
            bool Done = false;
            int Counter = 0;
            SqlConnection Connection = null;
            SqlTransaction SaveTransaction = null;

            StartWait();

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SaveTransaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SqlCommand Command = new SqlCommand("", Connection);
                Command.Transaction = SaveTransaction;

                foreach (var X in ItemList)
                {
                    InvetoryObject I = (InvetoryObject)X;
                    if (I.UpdatePrice == "Y")
                    {
                        Command.Parameters.Clear();
                        // Only the column name is concatenated, and it comes from two fixed
                        // literals; the rate and the batch ID go in as parameters.
                        Command.CommandText = "UPDATE ONEX.BATCH SET " + (G.Document.ID == 4 ? "PRATE" : "SRATEA") + " = @RATE WHERE ID = @ID";
                        Command.Parameters.AddWithValue("@RATE", I.AppliedRate);
                        Command.Parameters.AddWithValue("@ID", I.Goods.Batch.ID);
                        await Command.ExecuteNonQueryAsync();
                        Counter++;
                    }
                }
                SaveTransaction.Commit();
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                // A failing rollback is reported on its own, and the original error is still shown
                // after it.
                try
                {
                    SaveTransaction?.Rollback();
                }
                catch (Exception ex1)
                {
                    ExceptionMessage.ShowError(ex1, Title);
                }
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Shown only after a commit; after a rollback none of the issued statements were kept.
            if (Done)
            {
                AlertBox.MessageBoxEx("Saved " + Counter + " row(s).", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();

            return Done;
        }
    }
}
