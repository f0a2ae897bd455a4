/*
 * Shows a grid of required, produced, issued, stock, committed and variance quantities for each
 * item and batch, read from the ONEX.PRODUCTIONCOMMITTED function for the current location.
 * Window_Loaded builds the in-memory DataTable T and binds it to InvStatusGrid through a
 * BrowseTable. It then calls GetStatus, which clears and refills that same table on every run.
 * When Production is set and the Selected option is checked, GetStatus keeps only the raw
 * materials of that one production order and takes their required and issued figures from that
 * order. The Started flag, set by StopWait and cleared by StartWait, keeps the selection handler
 * from starting a query while a load is running or before the first load ends.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class InvStatus : Window
    {
        /// <summary>
        /// Production order ID set by the opener before the window loads. A value above zero
        /// preselects the single-order option and lets GetStatus apply its filter; zero leaves only
        /// the location-wide list.
        /// </summary>
        public int Production = 0;
        /// <summary>
        /// False until the first GetStatus reaches StopWait, and false again during every later
        /// load. Because of this, Selection_Changed ignores option changes made in code while
        /// loading, such as checking Selected in Window_Loaded or All in GetStatus.
        /// </summary>
        private Boolean Started = false;
        public InvStatus()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        // Window Loaded
        // =============
        private void Window_Loaded(object sender,RoutedEventArgs e)
        {
            try
            {
                // Started is still false here, so checking Selected does not start a query by
                // itself; the GetStatus call below does the first load.
                if (Production > 0) Selected.IsChecked = true;
                // BuildTable must run before StartGrid, because StartGrid hands T to the
                // BrowseTable and GetStatus later refills that same instance.
                BuildTable();
                StartGrid();
            }
            catch(Exception X) { ExceptionMessage.ShowError(X,this.Title); }
            // GetStatus is not awaited. It reports its own errors and re-enables the window in its
            // finally block, so this handler returns while the queries are still running.
            GetStatus();
        }
        // Window Closing
        // ==============
        private void Window_Close(object sender,MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Close_Click(object sender,RoutedEventArgs e)
        {
            this.Close();
        }
        // Set Focus
        // =========
        public void PushFocus()
        {
            InvStatusGrid.Focus();
        }
        // Start/Stop Wait
        // ================
        private void StartWait()
        {
            // Clearing Started and disabling the whole window blocks option changes and button
            // clicks until StopWait, so a second GetStatus cannot start while one is loading.
            Started = false;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            this.IsEnabled = false;
        }
        private void StopWait()
        {
            // Setting Started here is what first lets Selection_Changed react, once the initial
            // load has finished or failed.
            Started = true;
            Message.Visibility = Visibility.Hidden;
            Wait.StopWait();
            this.IsEnabled = true;
        }
        // Selection Changed
        // =================
        private void Selection_Changed(object sender,RoutedEventArgs e)        
        {
            // Any option change the user makes after loading triggers a full reload; GetStatus
            // itself decides whether the single-order filter applies.
            if (Started) GetStatus();
        }
        // Build Invertory Table
        // =====================
        private System.Data.DataTable T;
        /// <summary>
        /// Recreates T with nine columns whose names match the FieldName of each grid column in
        /// StartGrid and the fields copied in GetStatus. Calling it again after StartGrid would
        /// leave the grid bound to the old table.
        /// </summary>
        public void BuildTable()
        {
            T = new System.Data.DataTable();
            DataColumn TColumn;
            // Column           
            TColumn = new DataColumn("NAME",typeof(System.String));
            T.Columns.Add(TColumn);
            TColumn = new DataColumn("BATCHNAME",typeof(System.String));
            T.Columns.Add(TColumn);    
            TColumn = new DataColumn("UNIT",typeof(System.String));
            T.Columns.Add(TColumn);    
            TColumn = new DataColumn("REQUIRED",typeof(System.Decimal));
            T.Columns.Add(TColumn);    
            TColumn = new DataColumn("PRODUCED",typeof(System.Decimal));
            T.Columns.Add(TColumn);    
            TColumn = new DataColumn("ISSUED",typeof(System.Decimal));
            T.Columns.Add(TColumn);    
            TColumn = new DataColumn("STOCK",typeof(System.Decimal));
            T.Columns.Add(TColumn);    
            TColumn = new DataColumn("COMMITTED",typeof(System.Decimal));
            T.Columns.Add(TColumn);    
            TColumn = new DataColumn("VARIANCE",typeof(System.Decimal));
            T.Columns.Add(TColumn);    
        }
        // Start Grid
        // ==========
        public void StartGrid()
        {
            DGridColumn TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.String;
            TColumn.Header = "Item";
            TColumn.Footer = "";
            TColumn.FieldName = "NAME";
            TColumn.FillGrid = true;
            InvStatusGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.String;
            TColumn.Header = Settings.BatchCaption;
            TColumn.ToolTip = "";
            TColumn.Footer = "";
            TColumn.FieldName = "BATCHNAME";
            InvStatusGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.String;
            TColumn.Header = "Unit";
            TColumn.ToolTip = "";
            TColumn.Footer = "";
            TColumn.FieldName = "UNIT";
            InvStatusGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.Decimal;
            TColumn.Header = "Required";
            TColumn.ToolTip = "Required by\nall open Production Orders";
            TColumn.Footer = "";
            TColumn.FieldName = "REQUIRED";
            TColumn.FormatString = Settings.Global.QuantityFormat;
            TColumn.CoerceDecimal = Utility.CoerceDecimal;
            TColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            InvStatusGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.Decimal;
            TColumn.Header = "Produced";
            TColumn.ToolTip = "Produced by\nall open Production Orders";
            TColumn.Footer = "";
            TColumn.FieldName = "PRODUCED";
            TColumn.FormatString = Settings.Global.QuantityFormat;
            TColumn.CoerceDecimal = Utility.CoerceDecimal;
            TColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            InvStatusGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.Decimal;
            TColumn.Header = "Issued";
            TColumn.ToolTip = "Issued to\nall open Production Orders";
            TColumn.Footer = "";
            TColumn.FieldName = "ISSUED";
            TColumn.FormatString = Settings.Global.QuantityFormat;
            TColumn.CoerceDecimal = Utility.CoerceDecimal;
            TColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            InvStatusGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.Decimal;
            TColumn.Header = "Cur. Stock";
            TColumn.ToolTip = "Current Stock";
            TColumn.Footer = "";
            TColumn.FieldName = "STOCK";
            TColumn.FormatString = Settings.Global.QuantityFormat;
            TColumn.CoerceDecimal = Utility.CoerceDecimal;
            TColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            InvStatusGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.Decimal;
            TColumn.Header = "Committed";
            TColumn.ToolTip = "Balance to be issued to\nall open Production Orders";
            TColumn.Footer = "";
            TColumn.FieldName = "COMMITTED";
            TColumn.FormatString = Settings.Global.QuantityFormat;
            TColumn.CoerceDecimal = Utility.CoerceDecimal;
            TColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            InvStatusGrid.Columns.Add(TColumn);
            
            TColumn = new DGridColumn(DGridColumnType.TextBox,InvStatusGrid);
            TColumn.DataType = DGridDataType.Decimal;
            TColumn.Header = "Variance";
            TColumn.ToolTip = "+ve : Excess\n-ve : Shortage";
            TColumn.Footer = "";
            TColumn.FieldName = "VARIANCE";
            TColumn.FormatString = Settings.Global.QuantityFormat;
            TColumn.CoerceDecimal = Utility.CoerceDecimal;
            TColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            InvStatusGrid.Columns.Add(TColumn);
            
            // The grid browses the in-memory table T rather than a SQL source, so its rows change
            // only when GetStatus refills T and calls Reset.
            InvStatusGrid.BrowseData = new BrowseTable(InvStatusGrid, T);            
            InvStatusGrid.Start();
        }
        // Get Status
        // ==========
        public async Task<bool> GetStatus()
        {
            Boolean RetVal = false;
            // T is emptied before any query runs, so after a failure the grid shows an empty list
            // instead of the previous results.
            T.Clear();
            StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string CommText = "SELECT * FROM ONEX.PRODUCTIONCOMMITTED(@LOCATION);";
                SqlCommand Command = new SqlCommand(CommText,Connection);
                Command.Parameters.AddWithValue("@LOCATION",Settings.Location);
                DataTable S = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // If single production order than exclude unrequired Raw Mats
                //
                if (Selected.IsChecked == true && Production > 0)
                {
                    // The same command and connection are reused for the next two queries.
                    // Clearing the parameters first stops @LOCATION from being sent with the new
                    // text.
                    Command.Parameters.Clear();
                    Command.CommandText = "SELECT * FROM ONEX.RAWMATERIALS(@PRODUCTION);";
                    Command.Parameters.AddWithValue("@PRODUCTION",Production);
                    DataTable R = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    Command.Parameters.Clear();
                    Command.CommandText = "SELECT * FROM ONEX.PRODUCTIONUSED(@PRODUCTION);";
                    Command.Parameters.AddWithValue("@PRODUCTION",Production);
                    DataTable U = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Walks S from its last row to its first because rows are removed inside the
                    // loop; walking forward would skip the row after each removal. A row stays
                    // only if its GOODS and BATCH pair appears in R. If that pair is also in U,
                    // REQUIRED and ISSUED take the order's values, while the other quantities keep
                    // the location-wide figures. Example: S holds (1,0), (2,0) and (3,5); R holds
                    // (1,0) and (3,5); U holds (3,5) with REQUIRED 10 and ISSUED 4. Then (2,0) is
                    // removed, (3,5) shows 10 and 4, and (1,0) is unchanged.
                    for (int i=S.Rows.Count-1;i >= 0;i--)
                    {
                        DataRow SR = S.Rows[i];
                        Boolean Used = false;
                        foreach (DataRow RR in R.Rows)
                        {
                            // The int casts expect GOODS and BATCH to be non-null integers; a
                            // DBNull there throws, and the catch below reports it.
                            if ((int)SR["GOODS"] == (int)RR["GOODS"] && (int)SR["BATCH"] == (int)RR["BATCH"])
                            {
                                foreach (DataRow UR in U.Rows)
                                {
                                    if ((int)UR["GOODS"] == (int)SR["GOODS"] && (int)UR["BATCH"] == (int)SR["BATCH"])
                                    {
                                        SR["REQUIRED"] = UR["REQUIRED"];
                                        SR["ISSUED"] = UR["ISSUED"];
                                        break;
                                    }
                                }
                                Used = true;
                                break;
                            }
                        }
                        if (!Used) S.Rows.Remove(SR);
                    }
                }
                else
                {
                    // With no production order, the single-order option cannot apply, so All is
                    // checked to match the rows shown. Started is false at this point, so this
                    // does not start another load.
                    All.IsChecked = true;
                }
                // Copies only the nine display columns into T, turning any NULL quantity into 0 so
                // the grid has a number in every quantity cell.
                foreach (DataRow SR in S.Rows)
                {
                    DataRow TR = T.NewRow();
                    TR["NAME"] = SR["NAME"];
                    TR["BATCHNAME"] = SR["BATCHNAME"];
                    TR["UNIT"] = SR["UNIT"];
                    TR["REQUIRED"] = (SR["REQUIRED"] != DBNull.Value)? (decimal)SR["REQUIRED"] : 0;
                    TR["PRODUCED"] = (SR["PRODUCED"] != DBNull.Value)? (decimal)SR["PRODUCED"] : 0;
                    TR["ISSUED"] = (SR["ISSUED"] != DBNull.Value)? (decimal)SR["ISSUED"] : 0;
                    TR["STOCK"] = (SR["STOCK"] != DBNull.Value)? (decimal)SR["STOCK"] : 0;
                    TR["COMMITTED"] = (SR["COMMITTED"] != DBNull.Value)? (decimal)SR["COMMITTED"] : 0;
                    TR["VARIANCE"] = (SR["VARIANCE"] != DBNull.Value)? (decimal)SR["VARIANCE"] : 0;
                    T.Rows.Add(TR);
                }
                RetVal = true;
            }
            catch (Exception Exc)
            {
                RetVal = false;
                ExceptionMessage.ShowError(Exc,this.Title);
            }
            finally
            {
                // Runs on success and failure alike, so the window is re-enabled and Started set
                // after every load.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // Reset comes after StopWait and reloads the grid from T, whether T was filled or left
            // empty by an error.
            InvStatusGrid.Reset();
            PushFocus();
            // True only when every query and the copy into T finished. Window_Loaded and
            // Selection_Changed ignore this result.
            return RetVal;
        }
    }
}
