/*
 * Spreads a quantity of one item across its batches. GetBatchesAsync reads the item's unit and
 * division, then every batch with its stock at Settings.Location, into the buffer table B. AddRows
 * filters B by the Expired and Negative boxes into the display table T that the grid browses.
 * ProcessData converts each Quantity edit into base units and writes it both to T and back to B,
 * so rebuilding T after a filter change keeps what was typed. Only a confirmed Select turns
 * IsCancelled false, after which the caller reads the QUANTITY values from T.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace Dorleno.Goods
{
    public partial class SelectBatches : Window
    {
        /// <summary>
        /// Unit name of the item and its division name, both read from ONEX.UNIT. They are reset to
        /// empty before each load and shown in the UNIT column and the footer.
        /// </summary>
        string Unit = "";
        string Division = "";
        /// <summary>
        /// Stays true unless Select is confirmed with at least one positive quantity, so closing by
        /// Cancel or the window frame reports a cancel.
        /// </summary>
        public bool IsCancelled = true;

        /// <summary>
        /// Display table built by BuildTable and browsed by the grid. QUANTITY holds base units,
        /// while DQUANTITY holds the figure shown and typed, in the row's unit.
        /// </summary>
        public DataTable T;
        /// <summary>
        /// Batch rows as read from the database, kept unfiltered so AddRows can rebuild T on each
        /// filter change. Its QUANTITY column carries entered amounts across rebuilds. It is null
        /// when no item is chosen or the read failed.
        /// </summary>
        DataTable B;

        /// <summary>
        /// Initial states of the Expired and Negative filters, set by the caller before the window
        /// loads.
        /// </summary>
        public bool IsExpired = false;
        public bool IsNegative = false;

        /// <summary>
        /// Set at the end of Window_Loaded. Until then checkbox events and grid painting are
        /// ignored, because setting IsChecked during loading fires CheckBox_Checked before T
        /// exists.
        /// </summary>
        bool Started = false;

        public SelectBatches()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkboxes are set before BuildTable, so their Checked events arrive while
                // Started is false and do not call AddRows on a null T.
                Expired.IsChecked = IsExpired;
                Negative.IsChecked = IsNegative;
                // A BatchSort of N selects Name order; any other value selects Expiry, which
                // GetBatchesAsync turns into EXPDATE DESC.
                SortOrder.SelectedIndex = (Settings.BatchSort == "N" ? 0 : 1);
                // T must exist before StartGrid, which hands it to the grid's BrowseTable.
                BuildTable();
                StartGrid();
            }
            catch (Exception T)
            {
                this.Invalidate(); ExceptionMessage.ShowError(T, this.Title);
            }
            // Set even after a failure, so the filters and footer work once the window is shown.
            Started = true;
            PushFocus();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            MBSGrid.Focus();
        }

        /// <summary>
        /// Disables the whole window and shows the wait icon and message while a query runs.
        /// StopWait undoes each step and is called from a finally block.
        /// </summary>
        private void StartWait()
        {
            this.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }
        private void StopWait()
        {
            this.IsEnabled = true;
            Wait.StopWait();
            Message.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Column set of T. BATCH links a row to ID in B, CONVERSION is the batch's unit
        /// conversion, and DIVISION is Y when the row is shown in the division unit.
        /// </summary>
        private void BuildTable()
        {
            T = new DataTable();
            DataColumn C;

            C = new DataColumn("SNO", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("GOODS", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("BATCH", typeof(Int32));
            T.Columns.Add(C);

            C = new DataColumn("NAME", typeof(String));
            T.Columns.Add(C);

            C = new DataColumn("EXPIRY", typeof(DateTime));
            T.Columns.Add(C);

            C = new DataColumn("CONVERSION", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("STOCK", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("UNIT", typeof(String));
            T.Columns.Add(C);

            C = new DataColumn("DIVISION", typeof(String));
            T.Columns.Add(C);

            C = new DataColumn("QUANTITY", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("DQUANTITY", typeof(decimal));
            T.Columns.Add(C);
        }

        public void StartGrid()
        {
            DGridColumn MBSNo = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
            MBSNo.DataType = DGridDataType.Integer;
            MBSNo.Header = "No.";
            MBSNo.ToolTip = "Serial Number";
            MBSNo.FieldName = "SNO";
            MBSNo.HorizontalContentAlignment = HorizontalAlignment.Right;
            MBSGrid.Columns.Add(MBSNo);

            DGridColumn Name = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
            Name.DataType = DGridDataType.String;
            Name.Header = "Name";
            Name.Footer = "";
            Name.FieldName = "NAME";
            Name.FillGrid = true;
            MBSGrid.Columns.Add(Name);

            DGridColumn Date = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
            Date.DataType = DGridDataType.DateTime;
            Date.Header = "Exp.Date";
            Date.Footer = "";
            Date.FieldName = "EXPIRY";
            Date.FormatString = Settings.Global.DateFormatString;
            MBSGrid.Columns.Add(Date);

            DGridColumn Stock = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
            Stock.DataType = DGridDataType.Decimal;
            Stock.Header = "Stock";
            Stock.ToolTip = "Current Stock";
            Stock.Footer = "";
            Stock.FieldName = "STOCK";
            Stock.FormatString = Settings.Global.QuantityFormat;
            Stock.CoerceDecimal = Utility.CoerceDecimal;
            Stock.HorizontalContentAlignment = HorizontalAlignment.Right;
            MBSGrid.Columns.Add(Stock);

            DGridColumn Unit = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
            Unit.DataType = DGridDataType.String;
            Unit.Header = "Unit";
            Unit.Footer = "";
            Unit.FieldName = "UNIT";
            MBSGrid.Columns.Add(Unit);

            DGridColumn Quantity = new DGridColumn(DGridColumnType.TextBox, MBSGrid);
            Quantity.DataType = DGridDataType.Decimal;
            Quantity.Header = "Quantity";
            Quantity.Footer = "";
            // Bound to DQUANTITY, the value in the row's shown unit, not to QUANTITY, which holds
            // base units.
            Quantity.FieldName = "DQUANTITY";
            Quantity.FormatString = Settings.Global.QuantityFormat;
            Quantity.CoerceDecimal = Utility.CoerceDecimal;
            Quantity.HorizontalContentAlignment = HorizontalAlignment.Right;
            MBSGrid.Columns.Add(Quantity);

            MBSGrid.BrowseData = new BrowseTable(MBSGrid, T);
            MBSGrid.ProcessKey = ProcessKey;
            MBSGrid.ProcessData = ProcessData;
            MBSGrid.AfterPaintAction = GridAfterPaint;
            MBSGrid.Start();
        }

        /// <summary>
        /// Totals QUANTITY across T in the item unit by dividing each positive base quantity by its
        /// CONVERSION, or by one when CONVERSION is not positive. For example, 2500 with CONVERSION
        /// 1000 plus 500 with CONVERSION 0 gives 2.5 + 500 = 502.5. Rows with zero or negative
        /// QUANTITY are skipped.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (Started == true)
            {
                decimal QT = 0;
                foreach (DataRow R in T.Rows)
                {
                    if ((decimal)R["QUANTITY"] > 0)
                    {
                        QT += (decimal)R["QUANTITY"] / ((decimal)R["CONVERSION"] > 0 ? (decimal)R["CONVERSION"] : decimal.One);
                    }
                }

                MBSGrid.GetColumn("NAME").Footer = "Total in " + Unit;
                MBSGrid.GetColumn("DQUANTITY").Footer = QT.ToString(Settings.Global.QuantityFormat);
            }
        }

        /// <summary>
        /// Opens a number editor only on the Quantity column, for any edit key or Return; other
        /// columns stay read-only. Only Return is reported as handled.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;
            DGridColumn C = Grid.ActiveColumns[Grid.CurrentColumn];
            DataRow R = Grid.BrowseData.GetRow(Grid.CurrentRow);
            bool IsEditKey = DGrid.IsEditKey(Key);

            if (IsEditKey == true || Key == Key.Return)
            {
                if (C.FieldName == "DQUANTITY")
                {
                    // Sets the decimal places allowed. Division rows get none; other rows get the
                    // integer part of log10 of CONVERSION, so 1000 gives 3, 12 gives 1 and 1 gives
                    // 0. Rows whose CONVERSION is not positive get three.
                    int Precision = 3;
                    if ((string)(R["DIVISION"]) == "Y")
                    {
                        Precision = 0;
                    }
                    else
                    {
                        if ((decimal)(R["CONVERSION"]) > decimal.Zero)
                        {
                            Precision = (int)(Math.Log10(Convert.ToDouble((decimal)R["CONVERSION"])));
                        }
                    }
                    MBSGrid.SetEditMode(DGridEditBoxType.NumberBox, null, true, Precision);
                }

                if (Key == Key.Return)
                {
                    Processed = true;
                }
            }

            return Processed;
        }

        /// <summary>
        /// Stores the typed value in DQUANTITY, converts it to base units for QUANTITY, and copies
        /// that into the matching batch of B so the amount survives AddRows. For a non-division row
        /// with CONVERSION 1000, typing 1.5 stores 1500. Division rows and rows with no positive
        /// CONVERSION store the value unchanged.
        /// </summary>
        public bool ProcessData(DGrid Grid, DGridEditBoxType EditType)
        {
            if (Grid.EditColumn.FieldName == "DQUANTITY")
            {
                decimal NV = Grid.NumberBox.Amount;
                Grid.EditRow["DQUANTITY"] = NV;

                if ((string)(Grid.EditRow["DIVISION"]) != "Y")
                {
                    if ((decimal)(Grid.EditRow["CONVERSION"]) > decimal.Zero)
                    {
                        NV = NV * (decimal)Grid.EditRow["CONVERSION"];
                    }
                }
                Grid.EditRow["QUANTITY"] = NV;

                // Matches by batch ID; B holds one row per batch, so the loop stops at the first
                // hit.
                foreach (DataRow R in B.Rows)
                {
                    if ((int)R["ID"] == (int)Grid.EditRow["BATCH"])
                    {
                        R["QUANTITY"] = NV;
                        break;
                    }
                }
            }

            MBSGrid.RefreshGrid();
            return true;
        }

        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            GetBatchesAsync();
        }
        /// <summary>
        /// Reloads the batches of the selected item and always ends by rebuilding T through
        /// AddRows, so a zero ID, a read failure or a missing unit leaves an empty grid. It returns
        /// true only when both queries succeed.
        /// </summary>
        public async Task<bool> GetBatchesAsync()
        {
            bool Return = false;
            // Cleared first so a failed load cannot show the previous item's batches.
            B = null;
            Unit = "";
            Division = "";
            if (Goods.ID > 0)
            {
                StartWait();
                SqlConnection Connection = null;
                try
                {
                    Connection = await ConnectionString.GetConnectionAsync();

                    string cmdString = "SELECT U.UNIT, U.DIVISION FROM ONEX.UNIT AS U INNER JOIN ONEX.GOODS AS G ON G.UNIT = U.ID WHERE G.ID = " + Goods.ID.ToString();
                    SqlCommand Command = new SqlCommand(cmdString, Connection);
                    DataTable R = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Exactly one unit row is required; otherwise the throw is caught below and
                    // shown to the user, and B stays null.
                    if (R.Rows.Count == 1)
                    {
                        Unit = (string)R.Rows[0]["UNIT"];
                        Division = (string)R.Rows[0]["DIVISION"];
                    }
                    else
                    {
                        throw new DorlenoException("Could not read data !");
                    }

                    // QUANTITY is CONVERSION minus itself, giving a zero starting value per batch
                    // that ProcessData later fills. STOCK comes from ONEX.GETGOODSCBAL for the
                    // batch at the current location and may be null. The sort follows the
                    // SortOrder box at the time of the call.
                    cmdString = "SELECT BATCH.*, ONEX.GETGOODSCBAL(@GOODS, ID, @LOCATION) AS STOCK, (CONVERSION - CONVERSION) AS QUANTITY FROM ONEX.BATCH WHERE GOODS = @GOODS ORDER BY "
                        + (SortOrder.SelectedIndex == 1 ? "EXPDATE DESC" : "NAME ASC")
                        + ";";

                    // The command is reused. The first query took no parameters, so the two added
                    // here are its only ones.
                    Command.CommandText = cmdString;
                    Command.Parameters.AddWithValue("@GOODS", Goods.ID);
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    DataTable S = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    B = S;
                    Return = true;
                }
                catch (Exception E)
                {
                    Return = false;
                    ExceptionMessage.ShowError(E, "Batches");
                }
                finally
                {
                    // Runs on success and failure alike, closing the connection and re-enabling
                    // the window before AddRows touches the grid.
                    ConnectionString.CloseConnection(Connection);
                    StopWait();
                }
            }
            AddRows();
            return Return;
        }

        /// <summary>
        /// Rebuilds T from B, numbering the kept rows from 1. Batches with no expiry or an expiry
        /// on or before today are dropped unless Expired is checked. Batches with stock at or below
        /// zero are dropped unless Negative is checked.
        /// </summary>
        private void AddRows()
        {
            T.Rows.Clear();

            int SNO = 0;

            if (B != null)
            {
                DateTime ToDate = DateExtension.GetJustDate(DateTime.Now);
                foreach (DataRow R in B.Rows)
                {
                    bool Include = true;

                    if (R["STOCK"] == System.DBNull.Value)
                    {
                        // Written back into B so the decimal casts here and in later rebuilds see
                        // zero instead of a null.
                        R["STOCK"] = 0;
                    }

                    if (Expired.IsChecked.Value == false)
                    {
                        if (R["EXPDATE"] == System.DBNull.Value || (DateTime)R["EXPDATE"] <= ToDate)
                        {
                            Include = false;
                        }
                    }

                    if (Include == true)
                    {
                        if (Negative.IsChecked.Value == false)
                        {
                            if ((decimal)R["STOCK"] <= decimal.Zero)
                            {
                                Include = false;
                            }
                        }
                    }

                    if (Include == true)
                    {
                        DataRow NR = T.NewRow();

                        NR["SNO"] = ++SNO;
                        NR["GOODS"] = Goods.ID;
                        NR["BATCH"] = R["ID"];
                        NR["NAME"] = R["NAME"];
                        NR["EXPIRY"] = R["EXPDATE"];
                        NR["CONVERSION"] = R["CONVERSION"];
                        NR["STOCK"] = R["STOCK"];
                        NR["UNIT"] = Unit;
                        NR["DIVISION"] = "N";
                        decimal BQT =(decimal)R["QUANTITY"];
                        NR["QUANTITY"] = BQT;

                        // When Utility.IsDual holds for the conversion, the row is shown and
                        // edited in the division unit with DQUANTITY equal to QUANTITY. Otherwise
                        // DQUANTITY is QUANTITY divided by a positive CONVERSION, so 1500 with
                        // CONVERSION 1000 shows 1.5.
                        if (Utility.IsDual((decimal)NR["CONVERSION"]) == true)
                        {
                            NR["UNIT"] = Division;
                            NR["DIVISION"] = "Y";
                            NR["DQUANTITY"] = BQT;
                        }
                        else if ((decimal)NR["CONVERSION"] > decimal.Zero)
                        {
                            NR["DQUANTITY"] = BQT / (decimal)NR["CONVERSION"];
                        }
                        else
                        {
                            NR["DQUANTITY"] = BQT;
                        }

                        T.Rows.Add(NR);
                    }
                }
            }

            // Reset makes the grid reread T after its rows were replaced.
            MBSGrid.Reset();
            MBSGrid.RefreshGrid();
            PushFocus();
        }

        /// <summary>
        /// Shared by both filter boxes for check and uncheck. It only refilters T from the buffered
        /// B, so no query runs.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                AddRows();
            }
        }

        /// <summary>
        /// Requires an item and at least one batch with positive QUANTITY, then asks for
        /// confirmation. Only a Yes marks the dialog as not cancelled before closing.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            if (Goods.ID == 0)
            {
                AlertBox.MessageBoxEx("Please select an item !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information, false);
            }
            else
            {
                bool HasQuantity = false;
                foreach (DataRow R in T.Rows)
                {
                    if ((decimal)R["QUANTITY"] > decimal.Zero)
                    {
                        HasQuantity = true;
                    }
                }

                if (HasQuantity == true)
                {
                    if (AlertBox.MessageBoxEx("Item : " + Goods.EntityName + "\nAdd selected batches ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                    {
                        IsCancelled = false;
                        this.Close();
                    }
                }
                else
                {
                    AlertBox.MessageBoxEx("Please enter quantity !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information, false);
                }
            }

            PushFocus();
        }
    }
}
