/*
 * Shows a stores ledger for one item batch over a date range, with the receipts, issues and
 * running balance of each transaction. On load the window builds an in-memory table, binds it to a
 * grid and runs a query for the selected batch. The raw rows go into IT, and one of three pricing
 * passes (FIFO, WAVG or OTHER) turns them into display rows in T between an opening and a closing
 * balance row. The valuation setting and the batch flags choose the pass and also which grid
 * columns show. Pressing Enter or the view button opens the document behind the current row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Dorleno.FinancialReports
{
    public partial class StoresLedger
    {
        /// <summary>
        /// T holds the rows the grid shows and is refilled by each pricing pass; IT holds the raw
        /// rows from the last successful query.
        /// </summary>
        DataTable T, IT;
        /// <summary>
        /// The batch that was selected when the last query started; IsFW and the pricing passes
        /// read its opening stock, value, conversion and flags.
        /// </summary>
        BatchInfo B;
        /// <summary>
        /// Read in Window_Loaded and by the query, so the caller must set it before the window
        /// loads.
        /// </summary>
        public StoresLedgerParams Params;
        /// <summary>
        /// Bound to the batch list on load; the first entry is selected before the first query.
        /// </summary>
        public ObservableCollection<BatchInfo> Batches;
        public StoresLedger()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// BuildTable has to run before StartGrid, because the grid is bound to T there. Selecting
        /// index 0 before the query matters too, since GetTransactionsAsync reads the selected
        /// batch into B. The query is started without being awaited, so the window finishes loading
        /// while it runs.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HelpBox.ToolTip = Document.GetVisuals();

            Goods.Text = Params.Name;
            if (!string.IsNullOrEmpty(Params.Code))
            {
                Code.Text = "Code : " + Params.Code.Trim();
            }

            From.OriginalDate = Params.Begin;
            To.OriginalDate = Params.End;
            Unit.Text = Params.Unit;
            VM.Text = Lists.GetValuationMethodType(Settings.GoodsSetting.Valuation);
            BatchList.ItemsSource = Batches;
            BatchList.SelectedIndex = 0;

            BuildTable();
            StartGrid();
            try
            {
                _ = GetTransactionsAsync();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            this.PushFocus();
        }
        public void PushFocus()
        {
            ITransGrid.Focus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Each column name here matches a grid FieldName in StartGrid and a key written by FillRow
        /// or a pricing pass. A DataColumn accepts DBNull by default, so a receipt row can leave
        /// the issue cells empty and the reverse.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn Column;
            Column = new DataColumn { DataType = typeof(Int32), ColumnName = "TRANS" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(Int32), ColumnName = "DOCUMENT" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(DateTime), ColumnName = "DATE" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(string), ColumnName = "DTYPE" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(string), ColumnName = "NUMBER" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(string), ColumnName = "NAME" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(decimal), ColumnName = "RSTOCK" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(decimal), ColumnName = "RVALUE" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(decimal), ColumnName = "ISTOCK" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(decimal), ColumnName = "IVALUE" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(decimal), ColumnName = "BSTOCK" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(decimal), ColumnName = "RATE" };
            T.Columns.Add(Column);

            Column = new DataColumn { DataType = typeof(decimal), ColumnName = "BVALUE" };
            T.Columns.Add(Column);

        }
        /// <summary>
        /// Each column gets a single-letter ColumnID, A through K, and ResetGrid uses those letters
        /// to choose which columns appear. The grid is bound to T once, at the end, and the pricing
        /// passes later clear and refill that same table instead of replacing it.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid) { DataType = DGridDataType.DateTime, Header = "Date", Footer = "", FieldName = "DATE", FormatString = Settings.Global.DateFormatString, ColumnID = "A" };
            ITransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid)
            { DataType = DGridDataType.String, Header = "Type", ToolTip = "Document Type", Footer = "", FieldName = "DTYPE", ColumnID = "B" };
            ITransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid) { DataType = DGridDataType.String, Header = "Number", Footer = "", FieldName = "NUMBER", ColumnID = "C" };
            ITransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid) { DataType = DGridDataType.String, Header = "Particulars", Footer = "", FieldName = "NAME", FillGrid = true, ColumnID = "D" };
            ITransGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid)
            { DataType = DGridDataType.Decimal, Header = "Receipt", ToolTip = "Receipt - Quantity", Footer = "", FieldName = "RSTOCK", FormatString = Settings.Global.QuantityFormat, HorizontalContentAlignment = HorizontalAlignment.Right, ColumnID = "E" };
            ITransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid)
            { DataType = DGridDataType.Decimal, Header = "Amount", ToolTip = "Receipt - Amount", Footer = "", FieldName = "RVALUE", FormatString = Settings.Global.NumberFormat, HorizontalContentAlignment = HorizontalAlignment.Right, ColumnID = "F" };
            ITransGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid) { DataType = DGridDataType.Decimal, Header = "Issue", ToolTip = "Issue - Quantity", Footer = "", FieldName = "ISTOCK", FormatString = Settings.Global.QuantityFormat, HorizontalContentAlignment = HorizontalAlignment.Right, ColumnID = "G" };
            ITransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid) { DataType = DGridDataType.Decimal, Header = "Amount", ToolTip = "Issue - Amount", Footer = "", FieldName = "IVALUE", FormatString = Settings.Global.NumberFormat, HorizontalContentAlignment = HorizontalAlignment.Right, ColumnID = "H" };
            ITransGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid)
            { DataType = DGridDataType.Decimal, Header = "Balance", ToolTip = "Balance - Quantity", Footer = "", FieldName = "BSTOCK", FormatString = Settings.Global.QuantityFormat, HorizontalContentAlignment = HorizontalAlignment.Right, ColumnID = "I" };
            ITransGrid.Columns.Add(Column);

            // The rate uses a fixed four-decimal format, while the other numeric columns take
            // their formats from the global settings.
            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid) { DataType = DGridDataType.Decimal, Header = "Rate", Footer = "", FieldName = "RATE", FormatString = "F4", HorizontalContentAlignment = HorizontalAlignment.Right, ColumnID = "J" };
            ITransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ITransGrid) { DataType = DGridDataType.Decimal, Header = "Amount", ToolTip = "Balance - Amount", Footer = "", FieldName = "BVALUE", FormatString = Settings.Global.NumberFormat, HorizontalContentAlignment = HorizontalAlignment.Right, ColumnID = "K" };
            ITransGrid.Columns.Add(Column);


            ITransGrid.BrowseData = new BrowseTable(ITransGrid, T);
            ITransGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            ITransGrid.Start();
        }
        /// <summary>
        /// Enter opens the current row's document and Escape closes the window. The return value
        /// tells the grid whether the key was handled here, and any other key returns false.
        /// </summary>
        public Boolean ProcessKey(DGrid Grid, Key Key)
        {
            Boolean Processed = false;
            switch (Key)
            {
                case (Key.Return):
                    this.ViewDocument();
                    Processed = true;
                    break;
                case (Key.Escape):
                    this.Close();
                    Processed = true;
                    break;
            }
            return Processed;
        }
        /// <summary>
        /// The visible columns follow the pricing path. With IsFW true and valuation "W", the order
        /// is "ABCDEFGHIJK", every column. With "F" it is "ABCDEFGHIK", which leaves out the rate
        /// column J. Otherwise it is "ABCDEFGI": date, type, number, particulars, receipt quantity
        /// and amount, issue quantity and balance quantity, with the issue and balance amounts
        /// hidden.
        /// </summary>
        public void ResetGrid()
        {
            String DisplayColumns = "ABCDEFG";

            if (IsFW())
                DisplayColumns = DisplayColumns + "HI" + (Settings.GoodsSetting.Valuation == "W" ? "J" : "") + "K";
            else
                DisplayColumns = DisplayColumns + "I";


            this.ITransGrid.Reset();
            this.ITransGrid.ColumnOrder = DisplayColumns;
            this.ITransGrid.RebuildGrid();
            this.PushFocus();
        }
        /// <summary>
        /// Returns true only for valuation "F" or "W" when the batch is flagged neither Negative
        /// nor ZeroRate. B must already be set, so this is called only after a query has assigned
        /// it.
        /// </summary>
        public Boolean IsFW()
        {
            if ((Settings.GoodsSetting.Valuation == "F" || Settings.GoodsSetting.Valuation == "W") && !B.Negative && !B.ZeroRate)
                return true;
            return false;

        }
        /// <summary>
        /// Works in two phases. The first disables the panels, shows the wait indicator, loads IT
        /// and always restores the UI in finally. The second runs only if the load succeeded: it
        /// sets the status icon, runs one pricing pass and rebuilds the grid. It returns false if
        /// either phase throws, after showing the error.
        /// </summary>
        public async Task<Boolean> GetTransactionsAsync()
        {
            Boolean Valid = false;

            ExitPanel.IsEnabled = false;
            WaitPanel.IsEnabled = false;

            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;
            try
            {
                // The batch is captured here, so Refresh after choosing a different batch in the
                // list queries and prices that batch.
                B = (BatchInfo)BatchList.SelectedValue;

                Connection = await ConnectionString.GetConnectionAsync();

                // A CommandTimeout of 0 lets the command wait without limit. Ordering by DATE and
                // then GOODSINOUT fixes the sequence the pricing passes walk, which decides the
                // running balances and the FIFO layer order.
                SqlCommand Query = new SqlCommand("SELECT * FROM ONEX.GETITRANSACTIONS(@INVENTORY, @BEGIN, @END) AS T ORDER BY DATE, GOODSINOUT;", Connection)
                {
                    CommandTimeout = 0
                };

                Query.Parameters.AddWithValue("@INVENTORY", B.Inventory);
                Query.Parameters.AddWithValue("@BEGIN", Params.Begin);
                Query.Parameters.AddWithValue("@END", Params.End);

                DataTable Result = await AsyncSQL.GetTable(new SqlDataAdapter(Query));
                IT = Result;

                Valid = true;
            }
            catch (Exception Ex)
            {
                Valid = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // Runs whether or not the query threw, so the wait indicator, the panels and the
                // message are always restored.
                ConnectionString.CloseConnection(Connection);


                Wait.StopWait();
                WaitPanel.IsEnabled = true;
                ExitPanel.IsEnabled = true;

                Message.Visibility = Visibility.Collapsed;
            }

            if (Valid)
            {
                try
                {
                    // Any status other than the exact string "Pass" shows the caution icon and the
                    // warning text.
                    Status.IconType = (this.B.Status == "Pass") ? IconType.Pass : IconType.Caution;
                    StatusInfo.Text = (this.B.Status == "Pass") ? "" : "Negative Closing/Running Stock or Rate is Zero.";

                    // "F" runs FIFO and "W" runs WAVG. Any other setting, or a batch flagged
                    // Negative or ZeroRate, gets the quantity-only OTHER pass.
                    if (IsFW())
                    {
                        if (Settings.GoodsSetting.Valuation == "F")
                            this.FIFO();
                        else
                            this.WAVG();
                    }
                    else
                    {
                        this.OTHER();
                    }
                    ResetGrid();
                }
                catch (Exception Ex)
                {
                    Valid = false;
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            return Valid;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = GetTransactionsAsync();
        }

        /// <summary>
        /// The opening and closing balance rows carry TRANS and DOCUMENT 0, so the check below
        /// skips them and only real transaction rows open a document. Focus goes back to the grid
        /// either way.
        /// </summary>
        private void ViewDocument()
        {
            if (ITransGrid.HasRows())
            {
                try
                {
                    DataRow Row = ITransGrid.GetCurrentDataRow();
                    Int32 Trans = (Int32)Row["TRANS"];
                    Int32 Document = (Int32)Row["DOCUMENT"];

                    if (Trans > 0 && Document > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Keeps a running weighted average rate. Each receipt adds its quantity and value and then
        /// resets the rate to value divided by stock. Each issue removes quantity at the current
        /// rate. For example, opening 10 units worth 100 gives a rate of 10. A receipt of 10 units
        /// worth 300 gives 20 units worth 400 at a rate of 20. An issue of 5 is then valued at 100,
        /// leaving 15 units worth 300.
        /// </summary>
        public void WAVG()
        {
            DataRow F = null;
            Decimal OStock = B.OStock;
            Decimal OValue = B.OValue;
            // A conversion of 0 or less is treated as 1. Quantities are divided by this factor for
            // display and rates are multiplied by it. With a factor of 12, a stock of 24 shows as
            // 2 and a rate of 1 shows as 12, while values are left as they are.
            Decimal BuyingConvFactor = B.Conversion > 0 ? B.Conversion : 1;
            Decimal WAvgRate = 0;

            T.Rows.Clear();

            F = T.NewRow();
            F["TRANS"] = 0;
            F["DOCUMENT"] = 0;
            F["NAME"] = "Opening Balance";
            F["BSTOCK"] = OStock / BuyingConvFactor;
            F["BVALUE"] = OValue;
            // With no positive opening stock the rate stays 0, which avoids dividing by zero.
            if (OStock > 0)
                WAvgRate = OValue / OStock;
            F["RATE"] = WAvgRate * BuyingConvFactor;
            T.Rows.Add(F);


            foreach (DataRow S in IT.Rows)
            {
                F = T.NewRow();

                FillRow(S: S, D: F);

                Decimal Quantity = (Decimal)S["QUANTITY"];
                // The value of a row is AMOUNT plus DELTAVALUE minus DPOSTED. All three pricing
                // passes compute it the same way, but OTHER never shows it for issues.
                Decimal Value = (Decimal)S["AMOUNT"] + (Decimal)S["DELTAVALUE"] - (Decimal)S["DPOSTED"];

                // Rows whose GOODSINOUT is "I" are receipts, and every other value is treated as
                // an issue.
                if ((String)S["GOODSINOUT"] == "I")
                {
                    OStock = OStock + Quantity;
                    OValue = OValue + Value;

                    // If a receipt still leaves stock at zero or below, the rate drops to 0.
                    if (OStock > 0)
                        WAvgRate = OValue / OStock;
                    else
                        WAvgRate = 0;

                    F["RSTOCK"] = Quantity / BuyingConvFactor;
                    F["RVALUE"] = Value;
                    F["BSTOCK"] = OStock / BuyingConvFactor;
                    F["BVALUE"] = OValue;
                }
                else
                {
                    OStock = OStock - Quantity;
                    Decimal SaleValue = Quantity * WAvgRate;
                    OValue = OValue - SaleValue;
                    // If an issue would push the value below zero, both the value and the rate are
                    // set to zero, so later issues are valued at 0 until a receipt brings the
                    // stock back above zero.
                    if (OValue < 0)
                    {
                        OValue = 0;
                        WAvgRate = 0;
                    }

                    F["ISTOCK"] = Quantity / BuyingConvFactor;
                    F["IVALUE"] = SaleValue;
                    F["BSTOCK"] = OStock / BuyingConvFactor;
                    F["BVALUE"] = OValue;
                }
                F["RATE"] = WAvgRate * BuyingConvFactor;
                T.Rows.Add(F);
            }

            F = T.NewRow();
            F["TRANS"] = 0;
            F["DOCUMENT"] = 0;
            F["NAME"] = "Closing Balance";
            F["BSTOCK"] = OStock / BuyingConvFactor;
            F["BVALUE"] = OValue;
            F["RATE"] = WAvgRate * BuyingConvFactor;
            T.Rows.Add(F);
        }

        /// <summary>
        /// Copies the identifying fields from a query row into a display row. The document type is
        /// read from the object returned by GetDocument for the row's DOCUMENT number. The
        /// quantity, value and balance cells are left to the caller.
        /// </summary>
        public void FillRow(DataRow S, DataRow D)
        {
            D["TRANS"] = S["TRANS"];
            D["DOCUMENT"] = S["DOCUMENT"];
            D["DATE"] = S["DATE"];

            D["DTYPE"] = ((Int32)S["DOCUMENT"]).GetDocument().DType;
            D["NUMBER"] = S["NUMBER"];
            D["NAME"] = S["NAME"];
        }
        /// <summary>
        /// Works in two steps. First it builds a list of cost layers: the opening stock, if
        /// positive, and then every receipt in the result in query order. It then walks the rows
        /// again, and each issue draws its quantity from the front layers at each layer's own rate,
        /// reducing those layers as it goes. The balance value is the running value minus the cost
        /// drawn so far. No rate column is written in this pass.
        /// </summary>
        public void FIFO()
        {
            DataRow F = null;
            Decimal OStock = B.OStock;
            Decimal OValue = B.OValue;
            Decimal BuyingConvFactor = B.Conversion > 0 ? B.Conversion : 1;
            List<FIFOIn> FIFOInSheet = new List<FIFOIn>();

            // Add Opening Balance for First In First Out Sheet

            if (OStock > 0)
                FIFOInSheet.Add(new FIFOIn(OStock, OValue));

            // Create a FIFO IN sheet to show the stock

            foreach (DataRow S in IT.Rows)
            {
                if ((String)S["GOODSINOUT"] == "I")
                {
                    Decimal Quantity = (Decimal)S["QUANTITY"];
                    Decimal Value = (Decimal)S["AMOUNT"] + (Decimal)S["DELTAVALUE"] - (Decimal)S["DPOSTED"];
                    FIFOInSheet.Add(new FIFOIn(Quantity, Value));
                }
            }

            T.Rows.Clear();

            // Add Opening Balance

            F = T.NewRow();
            F["TRANS"] = 0;
            F["DOCUMENT"] = 0;
            F["NAME"] = "Opening Balance";
            F["BSTOCK"] = OStock / BuyingConvFactor;
            F["BVALUE"] = OValue;
            T.Rows.Add(F);

            // Get Transactions

            foreach (DataRow S in IT.Rows)
            {
                // Create a DataRow to fill the grid.

                F = T.NewRow();

                FillRow(S: S, D: F);

                // Get Transaction Quantity and Value

                Decimal Quantity = (Decimal)S["QUANTITY"];
                Decimal Value = (Decimal)S["AMOUNT"] + (Decimal)S["DELTAVALUE"] - (Decimal)S["DPOSTED"];

                if ((String)S["GOODSINOUT"] == "I")
                {
                    OStock = OStock + Quantity;
                    OValue = OValue + Value;

                    F["RSTOCK"] = Quantity / BuyingConvFactor;
                    F["RVALUE"] = Value;
                    F["BSTOCK"] = OStock / BuyingConvFactor;
                    F["BVALUE"] = OValue;
                }
                else
                {
                    OStock = OStock - Quantity;

                    F["ISTOCK"] = Quantity / BuyingConvFactor;

                    // Calculate FIFO Rate Value
                    // Reduce Quantity from FIFO Sheet and Calculate Value

                    Decimal Amount = 0;
                    // For example, with layers of 10 at rate 10 and 10 at rate 30, an issue of 15
                    // takes all of the first layer for 100. It then takes 5 from the second for
                    // 150, a total of 250, and leaves 5 in that layer. If the layers run out
                    // before Quantity reaches zero, the rest of the issue adds nothing to Amount.
                    foreach (FIFOIn R in FIFOInSheet)
                    {
                        // Layers emptied by earlier issues stay in the list with quantity 0 and
                        // are passed over here.
                        if (R.Quantity > 0)
                        {
                            if (R.Quantity > Quantity)
                            {
                                Amount = Amount + (Quantity * R.Rate);
                                R.Quantity = R.Quantity - Quantity;
                                Quantity = 0;
                            }
                            else
                            {
                                Amount = Amount + (R.Quantity * R.Rate);
                                Quantity = Quantity - R.Quantity;
                                R.Quantity = 0;
                            }
                        }

                        if (Quantity <= 0)
                            break;
                    }
                    OValue = OValue - Amount;
                    F["IVALUE"] = Amount;
                    F["BSTOCK"] = OStock / BuyingConvFactor;
                    F["BVALUE"] = OValue;
                }
                T.Rows.Add(F);
            }

            F = T.NewRow();
            F["TRANS"] = 0;
            F["DOCUMENT"] = 0;
            F["NAME"] = "Closing Balance";
            F["BSTOCK"] = OStock / BuyingConvFactor;
            F["BVALUE"] = OValue;
            T.Rows.Add(F);
        }
        /// <summary>
        /// Tracks quantities only. The opening, receipt, issue and balance stock columns are
        /// filled, and of the values only the receipt amount is written, so balance and issue
        /// values stay empty.
        /// </summary>
        public void OTHER()
        {
            DataRow F = null;
            Decimal OStock = B.OStock;
            Decimal BuyingConvFactor = B.Conversion > 0 ? B.Conversion : 1;

            T.Rows.Clear();

            F = T.NewRow();
            F["TRANS"] = 0;
            F["DOCUMENT"] = 0;
            F["NAME"] = "Opening Balance";
            F["BSTOCK"] = OStock / BuyingConvFactor;
            T.Rows.Add(F);

            foreach (DataRow S in IT.Rows)
            {
                F = T.NewRow();

                FillRow(S: S, D: F);

                Decimal Quantity = (Decimal)S["QUANTITY"];
                Decimal Value = (Decimal)S["AMOUNT"] + (Decimal)S["DELTAVALUE"] - (Decimal)S["DPOSTED"];

                if ((String)S["GOODSINOUT"] == "I")
                {
                    OStock = OStock + Quantity;
                    F["RSTOCK"] = Quantity / BuyingConvFactor;
                    F["RVALUE"] = Value;
                    F["BSTOCK"] = OStock / BuyingConvFactor;
                }
                else
                {
                    OStock = OStock - Quantity;
                    F["ISTOCK"] = Quantity / BuyingConvFactor;
                    F["BSTOCK"] = OStock / BuyingConvFactor;
                }
                T.Rows.Add(F);
            }

            F = T.NewRow();
            F["TRANS"] = 0;
            F["DOCUMENT"] = 0;
            F["NAME"] = "Closing Balance";
            F["BSTOCK"] = OStock / BuyingConvFactor;
            T.Rows.Add(F);
        }

        private void Window_Border_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Escape closes the window and marks the key as handled.
        /// </summary>
        private void SL_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            ViewDocument();
        }
    }
    /// <summary>
    /// A single cost layer for the FIFO pass. It holds the quantity still left in the layer and its
    /// rate per base unit, and the FIFO pass lowers Quantity as issues draw from it.
    /// </summary>
    class FIFOIn
    {
        public Decimal Quantity;
        public Decimal Rate;

        public FIFOIn(Decimal Q, Decimal V)
        {
            // A quantity of 0 or less is replaced by 1 before the rate is computed, which avoids
            // dividing by zero. So FIFOIn(0, 50) becomes a layer of 1 unit at rate 50.
            Q = Q > 0 ? Q : 1;
            Quantity = Q;
            Rate = V / Q;
        }
    }
}
