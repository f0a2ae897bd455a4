/*
 * Shows stock against open production orders for the current location in a grid backed by an
 * in-memory DataTable. Window_Loaded builds the table and grid, checks Selected when a Production
 * order was set, then calls GetStatus. GetStatus queries ONEX.PRODUCTIONCOMMITTED; in
 * selected-order mode it narrows the rows to that order's raw materials, using the order's own
 * required and issued figures. The rows are copied into the table with nulls turned into zero, and
 * the grid is reset to show them. StartWait and StopWait disable the window during the query and
 * toggle the Started flag that gates the radio buttons.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno;
using Dorleno.Miscellaneous;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for InvStatus.xaml
    /// </summary>
    public partial class InvStatus : Window
    {
        /// <summary>
        /// Production order ID supplied by the caller; zero or less means no order, and GetStatus
        /// then switches the window to All Orders.
        /// </summary>
        public int Production;
        /// <summary>
        /// Rows shown by the grid; created once by BuildTable, then cleared and refilled by each
        /// GetStatus call.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// False until the first query finishes and again during every later query;
        /// Selection_Changed ignores radio clicks while it is false.
        /// </summary>
        private bool Started;        

        public InvStatus()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
      
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting IsChecked in code marks the mode before the first query; GetStatus reads
                // Selected to choose between one order and all orders.
                if (this.Production > 0)
                    Selected.IsChecked = true;
                BuildTable();
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // GetStatus catches and shows its own errors. Its Task is not awaited, so this handler
            // returns at the first await inside it.
            GetStatus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void PushFocus()
        {
            InvStatusGrid.Focus();
        }

        private void StartWait()
        {
            // Started goes false first so radio clicks cannot start a second query while one runs,
            // and the whole window is disabled as well.
            Started = false;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            this.IsEnabled = false;
        }

        private void StopWait()
        {
            Started = true;
            Message.Visibility = Visibility.Hidden;
            Wait.StopWait();
            this.IsEnabled = true;
        }

        private void Selection_Changed(object sender, RoutedEventArgs e)
        {
            // Both radio buttons share this handler because GetStatus reads Selected itself to
            // pick the mode.
            if (Started)
                GetStatus();
        }

        /// <summary>
        /// The column names here must match those read from the query results in GetStatus and the
        /// FieldName values in StartGrid.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            DataColumn Col = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Col);
            Col = new DataColumn("BATCHNAME", typeof(string));
            T.Columns.Add(Col);
            Col = new DataColumn("UNIT", typeof(string));
            T.Columns.Add(Col);
            Col = new DataColumn("REQUIRED", typeof(decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("PRODUCED", typeof(decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("ISSUED", typeof(decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("STOCK", typeof(decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("COMMITTED", typeof(decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("VARIANCE", typeof(decimal));
            T.Columns.Add(Col);
        }

        /// <summary>
        /// Every quantity column is right-aligned and uses the global quantity format and
        /// Utility.CoerceDecimal; the batch column header comes from Settings.BatchCaption.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Item";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            InvStatusGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = Settings.BatchCaption;
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "BATCHNAME";
            InvStatusGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Unit";
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "UNIT";
            InvStatusGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Required";
            Col.ToolTip = "Required by\nall open Production Orders";
            Col.Footer = "";
            Col.FieldName = "REQUIRED";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            InvStatusGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Produced";
            Col.ToolTip = "Produced by\nall open Production Orders";
            Col.Footer = "";
            Col.FieldName = "PRODUCED";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            InvStatusGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Issued";
            Col.ToolTip = "Issued to\nall open Production Orders";
            Col.Footer = "";
            Col.FieldName = "ISSUED";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            InvStatusGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Cur. Stock";
            Col.ToolTip = "Current Stock";
            Col.Footer = "";
            Col.FieldName = "STOCK";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            InvStatusGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Committed";
            Col.ToolTip = "Balance to be issued to\nall open Production Orders";
            Col.Footer = "";
            Col.FieldName = "COMMITTED";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            InvStatusGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, InvStatusGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Variance";
            Col.ToolTip = "+ve : Excess\n-ve : Shortage";
            Col.Footer = "";
            Col.FieldName = "VARIANCE";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            InvStatusGrid.Columns.Add(Col);

            // The grid browses T itself; GetStatus refills T and then calls Reset on the grid.
            InvStatusGrid.BrowseData = new BrowseTable(InvStatusGrid, T);
            InvStatusGrid.Start();
        }

        /// <summary>
        /// Returns true when all queries and the copy into T succeed, and false when an exception
        /// was caught and shown.
        /// </summary>
        public async Task<bool> GetStatus()
        {
            bool RetVal = false;
            // T is emptied before querying, so after a failure it holds no rows, or only those
            // copied before the error.
            T.Clear();

            StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string CommandText = "SELECT * FROM ONEX.PRODUCTIONCOMMITTED(@LOCATION);";
                SqlCommand Command = new SqlCommand(CommandText, Connection);
                // Location-wide figures for every item and batch in open orders; in All Orders
                // mode this result is used as it is.
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                DataTable TInv = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // Selected-order mode needs both the radio button and a positive Production;
                // otherwise the else branch checks All so the buttons match what is shown.
                if (Selected.IsChecked == true && Production > 0)
                {
                    // The reused command still holds @LOCATION from the first query. The second
                    // Clear keeps @PRODUCTION from being added twice.
                    Command.Parameters.Clear();
                    Command.CommandText = "SELECT * FROM ONEX.RAWMATERIALS(@PRODUCTION);";
                    Command.Parameters.AddWithValue("@PRODUCTION", Production);
                    DataTable Raw = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    Command.Parameters.Clear();
                    Command.CommandText = "SELECT * FROM ONEX.PRODUCTIONUSED(@PRODUCTION);";
                    Command.Parameters.AddWithValue("@PRODUCTION", Production);
                    DataTable Used = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    // Walks backward so that removing row A does not shift rows not yet visited. A
                    // row is kept only if its GOODS and BATCH pair appears in Raw. Its REQUIRED
                    // and ISSUED are then replaced from the first matching Used row, if any, while
                    // the other columns keep their location-wide values. Example: TInv holds pairs
                    // (5,1) and (7,2), Raw holds only (5,1), and Used gives (5,1) REQUIRED 10 and
                    // ISSUED 4. One row remains, showing Required 10 and Issued 4.
                    for (int A = TInv.Rows.Count - 1; A >= 0;--A)
                    {
                        DataRow TInvR = TInv.Rows[A];
                        bool Remove = true;
                        foreach(DataRow RawR in Raw.Rows)
                        {
                            // GOODS and BATCH are unboxed directly as int, so every result set
                            // must return them as non-null int columns; otherwise the cast throws
                            // and the catch reports the error.
                            if ((int)TInvR["GOODS"] == (int)RawR["GOODS"] && (int)TInvR["BATCH"] == (int)RawR["BATCH"])
                            {
                                foreach(DataRow UsedR in Used.Rows)
                                {
                                    if((int)UsedR["GOODS"] == (int)TInvR["GOODS"] && (int)UsedR["BATCH"] == (int)TInvR["BATCH"])
                                    {
                                        TInvR["REQUIRED"] = UsedR["REQUIRED"];
                                        TInvR["ISSUED"] = UsedR["ISSUED"];
                                        break;
                                    }
                                }
                                Remove = false;
                                break;
                            }
                        }
                        // A row whose pair has no match in Raw is dropped from the selected
                        // order's view.
                        if (Remove)
                            TInv.Rows.Remove(TInvR);
                    }
                }
                else
                    All.IsChecked = true;

                // Each quantity that comes back as DBNull is stored as zero, so every decimal cell
                // in T holds a value.
                foreach (DataRow R in TInv.Rows)
                {
                    DataRow Row = T.NewRow();
                    Row["NAME"] = R["NAME"];
                    Row["BATCHNAME"] = R["BATCHNAME"];
                    Row["UNIT"] = R["UNIT"];
                    Row["REQUIRED"] = R["REQUIRED"] != DBNull.Value ? (decimal)R["REQUIRED"] : Decimal.Zero;
                    Row["PRODUCED"] = R["PRODUCED"] != DBNull.Value ? (decimal)R["PRODUCED"] : Decimal.Zero;
                    Row["ISSUED"] = R["ISSUED"] != DBNull.Value ? (decimal)R["ISSUED"] : Decimal.Zero;
                    Row["STOCK"] = R["STOCK"] != DBNull.Value ? (decimal)R["STOCK"] : Decimal.Zero;
                    Row["COMMITTED"] = R["COMMITTED"] != DBNull.Value ? (decimal)R["COMMITTED"] : Decimal.Zero;
                    Row["VARIANCE"] = R["VARIANCE"] != DBNull.Value ? (decimal)R["VARIANCE"] : Decimal.Zero;
                    T.Rows.Add(Row);
                }

                RetVal = true;
            }
            catch (Exception Ex)
            {
                RetVal = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // The connection is closed and the window re-enabled whether or not the queries
                // succeeded.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Runs after finally on both success and failure, so the grid is reset to whatever T
            // now holds.
            InvStatusGrid.Reset();
            PushFocus();
            return RetVal;
        }
    }
}
