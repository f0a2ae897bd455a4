/*
 * Shows the goods held in a DamParam in a grid. The operator can pick batches for them, mark the
 * list as imported, or open one item's damage and replacement history. The caller sets Params
 * before the window loads. Window_Loaded reads its title, caption and flags, and StartGrid builds
 * the columns and binds the grid to Params.T, so every button works on that one table.
 * Import_Click and GetBatch read and write rows of Params.T directly. GetTransactionsAsync queries
 * between StartWait and StopWait, then hands the result to a DamTransactions dialog.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Goods;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace Dorleno.OtherReports
{
    /// <summary>
    /// Interaction logic for DamReport.xaml
    /// </summary>
    public partial class DamReport : Window
    {
        /// <summary>
        /// Must be set before the window is shown, since Window_Loaded and StartGrid dereference
        /// it. The window also writes IsImported and GoodsName back into it.
        /// </summary>
        public DamParam Params;

        #region Interface
        public DamReport()
        {
            InitializeComponent();
            
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Title = Params.Title;
                Caption.Text = Params.Caption;

                // The account panel appears only for a summary of one account; a summary with
                // Account 0 keeps it hidden. The import and batch buttons also need GenBox, which
                // is the same test StartGrid uses to add the batch columns, so the buttons never
                // show without the columns they rely on.
                if (Params.IsSummary && Params.Account > 0)
                {
                    AccountPanel.Visibility = Visibility.Visible;

                    if (Params.GenBox != null)
                    {
                        IButton.Visibility = Visibility.Visible;
                        BButton.Visibility = Visibility.Visible;
                    }
                }

                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs after the try as well as after a failure, so the grid has focus even when
            // loading failed.
            PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Utilities
        public void PushFocus()
        {
            DRGrid.Focus();
        }

        /// <summary>
        /// Disables the whole window while a query runs so a second click cannot start another.
        /// StopWait must follow, which GetTransactionsAsync ensures in its finally block.
        /// </summary>
        public void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();

            Message.Visibility = Visibility.Visible;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }
        #endregion

        #region Import
        public void StartGrid()
        {
            // NAME fills the spare width. The column order is Item, then B and Batch only when
            // GenBox is set, then Quantity.
            DGridColumn DGC = new DGridColumn(DGridColumnType.TextBox, DRGrid)
            {
                DataType = DGridDataType.String,
                Header = "Item",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true
            };
            DRGrid.Columns.Add(DGC);

            if (Params.GenBox != null)
            {
                // GetBool turns the stored ISBATCH text into the check mark: "Y" is checked and
                // any other value is unchecked.
                DGC = new DGridColumn(DGridColumnType.CheckBox, DRGrid)
                {
                    Header = "B",
                    ToolTip = "Maintain " + Settings.BatchesCaption,
                    Footer = "",
                    FieldName = "ISBATCH",
                    GetBool = (Result) => Result == "Y" ? true : false,
                    HorizontalContentAlignment = HorizontalAlignment.Center
                };
                DRGrid.Columns.Add(DGC);

                DGC = new DGridColumn(DGridColumnType.TextBox, DRGrid)
                {
                    DataType = DGridDataType.String,
                    Header = "Batch",
                    Footer = "",
                    FieldName = "BNAME"
                };
                DRGrid.Columns.Add(DGC);
            }

            // Quantities use the global quantity format and are right aligned, and
            // Utility.CoerceDecimal handles the decimal values of this column.
            DGC = new DGridColumn(DGridColumnType.TextBox, DRGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                Footer = "",
                FieldName = "QUANTITY",
                FormatString = Settings.Global.QuantityFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            DRGrid.Columns.Add(DGC);

            // The grid browses Params.T itself, the same table that Import_Click checks and
            // GetBatch edits.
            DRGrid.BrowseData = new BrowseTable(DRGrid, Params.T);
            DRGrid.Start();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if(Params.T.Rows.Count > 0)
            {
                // Stays true unless some row has ISBATCH 'Y' with BATCH still 0. The first such
                // row is named and the loop stops, so one missing batch is reported at a time. For
                // example, with rows A (ISBATCH 'N') and B (ISBATCH 'Y', BATCH 0), B is named and
                // the window stays open.
                bool IgnoreImport = true;

                foreach (DataRow R in Params.T.Rows)
                {
                    if ((string)R["ISBATCH"] == "Y" && (int)R["BATCH"] == 0)
                    {
                        IgnoreImport = false;
                        AlertBox.MessageBoxEx((string)R["NAME"] + "\nPlease select " + Settings.BatchCaption + " !", "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    }
                }

                if (IgnoreImport)
                {
                    // The import is reported back only through this flag on the shared Params.
                    Params.IsImported = true;
                    Close();
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Nothing to import !", "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            PushFocus();
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            GetBatch();
        }

        private void GetBatch()
        {
            if (DRGrid.HasRows())
            {
                DataRow R = DRGrid.GetCurrentDataRow();
                // Only rows marked as batch items open the batch picker. For other rows the grid
                // is just refreshed.
                if ((string)R["ISBATCH"] == "Y")
                {
                    // The row's current batch, item and name seed the picker. A BATCH of 0 means
                    // no batch has been chosen yet.
                    ReturnValue RetParams = new ReturnValue
                    {
                        ID = (int)R["BATCH"],
                        Goods = (int)R["GOODS"],
                        GoodsName = (string)R["NAME"],
                    };
                    try
                    {
                        FastBatch Batching = new FastBatch
                        {
                            RetParams = RetParams,
                            Owner = this
                        };
                        Batching.ShowDialog();

                        // The row changes only when the picker was not cancelled. Writing a
                        // nonzero BATCH here is what lets Import_Click accept the row.
                        if (!RetParams.Cancelled)
                        {
                            R["BATCH"] = RetParams.ID;
                            R["BNAME"] = RetParams.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }

            // Refreshes in every case so a new BNAME shows in the Batch column.
            DRGrid.RefreshGrid();

            PushFocus();
        }
        #endregion

        #region Transactions
        /// <summary>
        /// Returns true only when both the query and the DamTransactions dialog succeed. The
        /// connection is closed and the wait ended in finally, so the dialog opens with the window
        /// enabled again.
        /// </summary>
        public async Task<bool> GetTransactionsAsync(int Account, int Goods)
        {
            bool Done = false;
            DataTable T = null;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                // The damaged lines count as inwards with zero outwards (QUANTITY - QUANTITY).
                // This is joined by UNION ALL to replaced returns in documents 4 to 9 for the same
                // account, location and item. Quantities are divided by CONVERSION when it is
                // greater than 0; for example, 24 with a conversion of 12 gives 2. Rows sort by
                // DATESORT, and on equal dates 'D' comes before 'T'.
                string Sql = "SELECT H.ID, 0 AS DOCUMENT, H.DATE, H.NUMBER, 'D' AS TYPE, 'Damaged' AS PART, D.QUANTITY AS INWARDS, (D.QUANTITY - D.QUANTITY) AS OUTWARDS, ONEX.GETDATESORT(H.DATE) AS DATESORT FROM ONEX.DAMDETAIL AS D INNER JOIN ONEX.DAMHEAD AS H ON D.DAMHEAD = H.ID WHERE H.ACCOUNT = " + Account.ToString() + " AND H.LOCATION = " + Settings.Location.ToString() + " AND D.GOODS = " + Goods.ToString() + " UNION ALL SELECT T.ID, T.DOCUMENT, T.DATE, T.NUMBER, 'T' AS TYPE, ONEX.GETPARTICULARS(T.ID, 0, T.DOCUMENT) AS PART, IIF(M.MOVEMENT = 'I', IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY), 0) AS INWARDS, IIF(M.MOVEMENT = 'O', IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY), 0) AS OUTWARDS, ONEX.GETDATESORT(T.DATE) AS DATESORT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID INNER JOIN ONEX.DOCUMENT AS M ON T.DOCUMENT = M.ID WHERE T.TYPE = 'R' AND I.REPLACED = 'Y' AND T.BALANCE = 'Y' AND T.DOCUMENT >= 4 AND T.DOCUMENT <= 9 AND T.ACCOUNT = " + Account.ToString() + " AND T.LOCATION = " + Settings.Location.ToString() + " AND IV.GOODS = " + Goods.ToString() + " ORDER BY DATESORT, TYPE;";
                Connection = await ConnectionString.GetConnectionAsync();
                T = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(Sql, Connection)));

                Done = true;                
            }
            catch(Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            if (Done)
            {
                try
                {
                    // The dialog gets the fetched table and the same Params, whose GoodsName
                    // Tran_Click set just before.
                    DamTransactions Win = new DamTransactions
                    {
                        T = T,
                        DamParam = Params,
                        Owner = this
                    };
                    Win.ShowDialog();
                }
                catch(Exception ex)
                {
                    Done = false;
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }

            return Done;
        }

        private void Tran_Click(object sender, RoutedEventArgs e)
        {
            if (DRGrid.HasRows())
            {
                DataRow R = DRGrid.GetCurrentDataRow();
                int Goods = (int)R["GOODS"];
                // GoodsName is stored on the shared Params, which GetTransactionsAsync passes on
                // to DamTransactions.
                Params.GoodsName = (string)R["NAME"];

                // The task is not awaited, so PushFocus runs as soon as the query starts. Errors
                // are shown inside GetTransactionsAsync itself.
                GetTransactionsAsync(Params.Account, Goods);
            }

            PushFocus();
        }
        #endregion
    }
}
