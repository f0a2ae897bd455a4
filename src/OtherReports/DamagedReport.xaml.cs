/*
 * Shows the goods list in Params.T, loaded earlier by DamagedGoods, as an item and quantity grid,
 * with batch columns when Params.GenBox is set. For a summary of one account, a button panel lets
 * the user trace the transactions for the selected item, pick a batch for rows that require one,
 * and import. Import only checks the rows, sets Params.IsImported and closes, leaving the edited
 * rows in Params.T for whoever holds the same DamParam. GetTransactionsAsync unions damaged-detail
 * rows with return transactions for the account, location and item, then passes the table to
 * DamTransactions.
 */
using System;
using System.CodeDom.Compiler;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno.OtherReports
{
    public partial class DamReport : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because Window_Loaded and StartGrid read its
        /// title, caption, flags and table T.
        /// </summary>
        public DamParam Params;
        public DamReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Title = Params.Title;
                Caption.Text = Params.Caption;
                // The panel appears only for a summary of a single account; Import and Batch
                // additionally need GenBox, the same condition that adds the batch columns.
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
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            DRGrid.Focus();
        }
        public void StartWait()
        {
            this.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
        }

        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, DRGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Item";
            column.Footer = "";
            column.FieldName = "NAME";
            column.FillGrid = true;
            DRGrid.Columns.Add(column);
            if (Params.GenBox != null)
            {
                column = new DGridColumn(DGridColumnType.CheckBox, DRGrid);
                column.Header = "B";
                column.ToolTip = "Maintain " + Settings.BatchesCaption;
                column.Footer = "";
                column.FieldName = "ISBATCH";
                // Maps the ISBATCH text to the check box: "Y" gives true, and any other value
                // gives false.
                column.GetBool = delegate (string Value)
                {
                    if (Value == "Y")
                    {
                        return true;
                    }
                    return false;
                };
                column.HorizontalContentAlignment = HorizontalAlignment.Center;
                DRGrid.Columns.Add(column);
                column = new DGridColumn(DGridColumnType.TextBox, DRGrid);
                column.DataType = DGridDataType.String;
                column.Header = "Batch";
                column.Footer = "";
                column.FieldName = "BNAME";
                DRGrid.Columns.Add(column);
            }
            column = new DGridColumn(DGridColumnType.TextBox, DRGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.Footer = "";
            column.FieldName = "QUANTITY";
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = Utility.CoerceDecimal;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            DRGrid.Columns.Add(column);
            // The grid browses the in-memory table, so row edits made in GetBatch show only after
            // RefreshGrid.
            DRGrid.BrowseData = new BrowseTable(DRGrid, Params.T);
            DRGrid.Start();
        }

        /// <summary>
        /// Each row with ISBATCH "Y" must have a non-zero BATCH. The first row that fails is named
        /// in a warning and the import stops, for example a row flagged "Y" with BATCH 0. An empty
        /// table only warns.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if (Params.T.Rows.Count > 0)
            {
                bool Valid = true;
                foreach (DataRow Row in Params.T.Rows)
                {
                    if ((string)Row["ISBATCH"] == "Y" && (int)Row["BATCH"] == 0)
                    {
                        Valid = false;
                        AlertBox.MessageBoxEx((string)Row["NAME"] + "\n" + "Please select " + Settings.BatchCaption + " !", "Import", MessageBoxButton.OK, MessageBoxImage.Warning, false);
                        break;
                    }
                }
                if (Valid)
                {
                    Params.IsImported = true;
                    this.Close();
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Nothing to import !", "Import", MessageBoxButton.OK, MessageBoxImage.Warning, false);
            }
            PushFocus();
        }

        private void Batch_Click(object sender, RoutedEventArgs e)
        {
            GetBatch();
        }

        /// <summary>
        /// Works only on a current row flagged "Y". It passes that row's batch id, goods id and
        /// name to FastBatch through ReturnValue and writes the chosen ID and Name back unless the
        /// dialog was cancelled. The grid is refreshed either way.
        /// </summary>
        private void GetBatch()
        {
            if (DRGrid.HasRows())
            {
                DataRow Row = DRGrid.GetCurrentDataRow();
                if ((string)Row["ISBATCH"] == "Y")
                {
                    ReturnValue retVal = new ReturnValue();
                    retVal.ID = (int)Row["BATCH"];
                    retVal.Goods = (int)Row["GOODS"];
                    retVal.GoodsName = (string)Row["NAME"];
                    try
                    {
                        new Goods.FastBatch() { RetParams = retVal, Owner = this }.ShowDialog();
                        if (!retVal.Cancelled)
                        {
                            Row["BATCH"] = retVal.ID;
                            Row["BNAME"] = retVal.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            DRGrid.RefreshGrid();
            PushFocus();
        }

        /// <summary>
        /// The first SELECT lists each damaged detail row as INWARDS, with OUTWARDS always zero
        /// (D.QUANTITY - D.QUANTITY), TYPE 'D' and DOCUMENT 0. The second lists return lines marked
        /// replaced on balanced transactions with document ids 4 to 9. Their quantity is divided by
        /// IV.CONVERSION when positive and placed by the document's MOVEMENT: quantity 24,
        /// conversion 12 and movement 'O' give OUTWARDS 2 and INWARDS 0. Ordering by DATESORT then
        /// TYPE puts 'D' rows before 'T' rows on the same date, and UNION ALL keeps every row.
        /// </summary>
        public async Task<bool> GetTransactionsAsync(int Account, int Goods)
        {
            bool valid = false;
            DataTable T = null;
            SqlConnection Connection = null;
            try
            {
    StartWait();
    string Sql = @"SELECT H.ID, 0 AS DOCUMENT, H.DATE, H.NUMBER, 'D' AS TYPE, 'Damaged' AS PART,
D.QUANTITY AS INWARDS, (D.QUANTITY - D.QUANTITY) AS OUTWARDS,
ONEX.GETDATESORT(H.DATE) AS DATESORT FROM ONEX.DAMDETAIL AS D INNER JOIN 
ONEX.DAMHEAD AS H ON D.DAMHEAD = H.ID
WHERE H.ACCOUNT = @ACCOUNT AND H.LOCATION = @LOCATION AND D.GOODS = @GOODS UNION ALL
SELECT T.ID, T.DOCUMENT, T.DATE, T.NUMBER, 'T' AS TYPE, ONEX.GETPARTICULARS (T.ID, 0, T.DOCUMENT) AS PART,
IIF(M.MOVEMENT = 'I', IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY), 0) AS INWARDS,
IIF(M.MOVEMENT = 'O', IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY), 0) AS OUTWARDS,
ONEX.GETDATESORT(T.DATE) AS DATESORT FROM ONEX.INVTRANS AS I INNER JOIN
ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID INNER JOIN
ONEX.DOCUMENT AS M ON T.DOCUMENT = M.ID WHERE T.TYPE = 'R' AND I.REPLACED = 'Y' AND
T.BALANCE = 'Y' AND T.DOCUMENT >= 4 AND T.DOCUMENT <= 9
AND T.ACCOUNT = @ACCOUNT AND T.LOCATION = @LOCATION AND IV.GOODS = @GOODS ORDER BY DATESORT, TYPE;";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand cmd = new SqlCommand(Sql, Connection);
                cmd.Parameters.AddWithValue("@ACCOUNT", Account);
                cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                cmd.Parameters.AddWithValue("@GOODS", Goods);
                T = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
                valid = true;

}
catch (Exception ex)
{
                valid = false;
                ExceptionMessage.ShowError(ex, "Error");
}
finally
{
                ConnectionString.CloseConnection(Connection);
                // Closing and StopWait run before the dialog below, so the window is enabled again
                // before DamTransactions is shown.
                StopWait();
}
            if (valid)
            {
                try
                {
                    // DamTransactions receives the shared Params, whose GoodsName Tran_Click set
                    // before starting the query.
                    new DamTransactions() { T = T, DamParam = Params, Owner=this }.ShowDialog();
                }
                catch (Exception ex)
                {
                    valid = false;
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            return valid;
        }

        /// <summary>
        /// Reads the goods id and name from the current row; GoodsName is stored in Params so the
        /// transactions dialog can show it.
        /// </summary>
        private void Tran_Click(object sender, RoutedEventArgs e)
        {
            if (DRGrid.HasRows())
            {
                DataRow Row = DRGrid.GetCurrentDataRow();
                int Goods = (int)Row["GOODS"];
                Params.GoodsName = (string)Row["NAME"];
                GetTransactionsAsync(Params.Account, Goods);
            }
            PushFocus();
        }
    }
}
