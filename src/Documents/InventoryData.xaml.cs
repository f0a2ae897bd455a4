/*
 * Shows one document's goods lines in a read-only grid. When the window loads, it writes a header
 * from Params. It then builds the shared DataTable T and binds the grid's columns to it, and only
 * then loads the rows from the database. BuildTable must run before StartGrid, because the grid's
 * BrowseTable wraps T. GetInventoryData fills T afterwards, works out each rate, and resets the
 * grid so the rows appear. OK stays disabled until that load has finished, whether it succeeded or
 * failed.
 */
using System.Windows.Input;
using System.Windows;
using System.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.CodeDom.Compiler;
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for InventoryData.xaml
    /// </summary>
    public partial class InventoryData : System.Windows.Window
    {
        /// <summary>
        /// The one table shared by the grid and the loader. BuildTable creates it, StartGrid binds
        /// the grid to it, and GetInventoryData copies the query result into it.
        /// </summary>
        DataTable T;

        /// <summary>
        /// Must be assigned before the window is shown. Window_Loaded reads DocumentName, Date and
        /// Number for the header, and GetInventoryData reads ID; a null value would throw in the
        /// header code, which sits outside the try.
        /// </summary>
        public ReportParams Params;

        public InventoryData()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SolidColorBrush labelBrush = AllColors.LabelBrush;
            // Each AddText returns something that allows chaining, so the title, two blank lines
            // and the three detail lines are built in one expression. The date uses the global
            // date format string.
            this.Info.AddText("Inventory Data", FontStyles.Normal, FontWeights.ExtraLight, labelBrush, 16.0, "Arial", null).AddLineBreak().AddLineBreak()
              .AddText("Document : " + this.Params.DocumentName, FontStyles.Normal, FontWeights.Normal, labelBrush, 11.0, "Arial", null).AddLineBreak()
              .AddText("Date : " + this.Params.Date.ToString(Settings.Global.DateFormatString), FontStyles.Normal, FontWeights.Normal, labelBrush, 11.0, "Arial", null).AddLineBreak()
              .AddText("Number : " + this.Params.Number, FontStyles.Normal, FontWeights.Normal, labelBrush, 11.0, "Arial", null);
            // Table or grid setup errors are caught here, so Invalidate runs and the message is
            // shown instead of the exception escaping the Loaded handler.
            try
            {
                this.BuildTable();
                this.StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Not awaited, so Loaded returns while the query runs. Its bool result is dropped, and
            // it reports its own errors.
            this.GetInventoryData();
        }

        private void OK_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// The column names match the aliases selected by the query in GetInventoryData and the
        /// FieldName values in StartGrid. QUANTITY and AMOUNT must be decimal, because the rate
        /// loop unboxes them with a direct decimal cast.
        /// </summary>
        public void BuildTable()
        {
            this.T = new DataTable();
            this.T.Columns.Add(new DataColumn("GOODS", typeof(string)));
            this.T.Columns.Add(new DataColumn("BATCH", typeof(string)));
            this.T.Columns.Add(new DataColumn("EXPIRY", typeof(DateTime)));
            this.T.Columns.Add(new DataColumn("UNIT", typeof(string)));
            this.T.Columns.Add(new DataColumn("QUANTITY", typeof(Decimal)));
            this.T.Columns.Add(new DataColumn("FREE", typeof(string)));
            this.T.Columns.Add(new DataColumn("RATE", typeof(Decimal)));
            this.T.Columns.Add(new DataColumn("AMOUNT", typeof(Decimal)));
            this.T.Columns.Add(new DataColumn("DISCOUNT", typeof(Decimal)));
            this.T.Columns.Add(new DataColumn("NET", typeof(Decimal)));
        }

        public void PushFocus() => this.InvDataGrid.Focus();

        /// <summary>
        /// Adds ten columns in the same order as T, each bound through FieldName. It then attaches
        /// T as browse data, routes keys to ProcessKey and starts the grid. T must already exist,
        /// so BuildTable has to come first.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn ItemColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            ItemColumn.DataType = DGridDataType.String;
            ItemColumn.Header = "Item";
            ItemColumn.Footer = "";
            ItemColumn.FieldName = "GOODS";
            ItemColumn.FillGrid = true;
            this.InvDataGrid.Columns.Add(ItemColumn);
          
            DGridColumn BatchColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            BatchColumn.DataType = DGridDataType.String;
            BatchColumn.Header = "Batch";
            BatchColumn.Footer = "";
            BatchColumn.FieldName = "BATCH";
            this.InvDataGrid.Columns.Add(BatchColumn);
           
            DGridColumn ExpiryColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            ExpiryColumn.DataType = DGridDataType.DateTime;
            ExpiryColumn.Header = "Expiry";
            ExpiryColumn.ToolTip = "Date of Expiry";
            ExpiryColumn.Footer = "";
            ExpiryColumn.FieldName = "EXPIRY";
            // The expiry display follows the global date setting. The two month-and-year modes get
            // fixed patterns, and every other setting falls back to the country date format.
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    ExpiryColumn.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    ExpiryColumn.FormatString = "yyyy-MM";
                    break;
                default:
                    ExpiryColumn.FormatString = Settings.Country.DateFormat;
                    break;
            }
            this.InvDataGrid.Columns.Add(ExpiryColumn);

            DGridColumn UnitColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            UnitColumn.DataType = DGridDataType.String;
            UnitColumn.Header = "Unit";
            UnitColumn.Footer = "";
            UnitColumn.FieldName = "UNIT";
            this.InvDataGrid.Columns.Add(UnitColumn);
            
            DGridColumn QuantityColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            QuantityColumn.DataType = DGridDataType.Decimal;
            QuantityColumn.Header = "Quantity";
            QuantityColumn.FieldName = "QUANTITY";
            QuantityColumn.Decimals = Settings.Global.QuantityDecimals;
            QuantityColumn.FormatString = Settings.Global.QuantityFormat;
            QuantityColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.InvDataGrid.Columns.Add(QuantityColumn);
            
            // FREE is stored as text. GetBool ticks the box only for exactly "Y", so "N", a
            // lowercase "y" or a null value all show unticked. Turning off mouse clicks keeps the
            // box display-only.
            DGridColumn FreeColumn = new DGridColumn(DGridColumnType.CheckBox, this.InvDataGrid);
            FreeColumn.DataType = DGridDataType.String;
            FreeColumn.Header = "F";
            FreeColumn.ToolTip = "Free of Cost";
            FreeColumn.FieldName = "FREE";
            FreeColumn.GetBool = g => g == "Y";
            FreeColumn.AllowMouseClick = false;
            FreeColumn.VerticalContentAlignment = VerticalAlignment.Center;
            FreeColumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.InvDataGrid.Columns.Add(FreeColumn);
           
            // The query always returns 0 here; the real rate is filled in later by the loop in
            // GetInventoryData.
            DGridColumn RateColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            RateColumn.DataType = DGridDataType.Decimal;
            RateColumn.Header = "Rate";
            RateColumn.Footer = "";
            RateColumn.FieldName = "RATE";
            RateColumn.FormatString = Settings.Global.NumberFormat;
            RateColumn.CoerceDecimal = Utility.CoerceDecimal;
            RateColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.InvDataGrid.Columns.Add(RateColumn);
            
            DGridColumn AmountColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            AmountColumn.DataType = DGridDataType.Decimal;
            AmountColumn.Header = "Amount";
            AmountColumn.Footer = "";
            AmountColumn.FieldName = "AMOUNT";
            AmountColumn.FormatString = Settings.Global.NumberFormat;
            AmountColumn.CoerceDecimal = Utility.CoerceDecimal;
            AmountColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.InvDataGrid.Columns.Add(AmountColumn);
           
            DGridColumn DiscountColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            DiscountColumn.DataType = DGridDataType.Decimal;
            DiscountColumn.Header = "Discount";
            DiscountColumn.Footer = "";
            DiscountColumn.FieldName = "DISCOUNT";
            DiscountColumn.FormatString = Settings.Global.NumberFormat;
            DiscountColumn.CoerceDecimal = Utility.CoerceDecimal;
            DiscountColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.InvDataGrid.Columns.Add(DiscountColumn);
           
            DGridColumn NetColumn = new DGridColumn(DGridColumnType.TextBox, this.InvDataGrid);
            NetColumn.DataType = DGridDataType.Decimal;
            NetColumn.Header = "Net";
            NetColumn.Footer = "";
            NetColumn.FieldName = "NET";
            NetColumn.FormatString = Settings.Global.NumberFormat;
            NetColumn.CoerceDecimal = Utility.CoerceDecimal;
            NetColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.InvDataGrid.Columns.Add(NetColumn);
            
            this.InvDataGrid.BrowseData = new BrowseTable(this.InvDataGrid, this.T);
            this.InvDataGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            this.InvDataGrid.Start();
        }

        /// <summary>
        /// Escape closes the window, and true tells the grid the key was handled. Any other key
        /// returns false and is left to the grid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            if (Key == Key.Escape)
            {
                this.Close();
                Handled = true;
            }
            return Handled;
        }

        /// <summary>
        /// Shows the wait indicator, then queries the lines for Params.ID, copies them into T and
        /// derives each RATE. The finally block always closes the connection, stops the indicator
        /// and enables OK, so the window can be dismissed even after an error. Returns true only
        /// when the whole load succeeded.
        /// </summary>
        public async Task<bool> GetInventoryData()
        {
            bool R = false;
            this.Message.Visibility = Visibility.Visible;
            this.Wait.StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // The unit is U.UNIT when DIVISION is 'N' and U.DIVISION otherwise. Quantity stays
                // raw when DIVISION is 'Y' and is otherwise divided by CONVERSION unless that is
                // 0; for example, 24 with a conversion of 12 gives 2. Amount and discount come
                // through only when AMDPOSTED is 'Y', and are 0 otherwise. Lines keep their serial
                // order.
                SqlCommand Command = new SqlCommand("SELECT G.NAME AS GOODS, B.NAME AS BATCH, B.EXPDATE AS EXPIRY, IIF(IV.DIVISION = 'N', U.UNIT, U.DIVISION) AS UNIT, IIF(IV.DIVISION = 'Y', IV.QUANTITY, IIF(I.CONVERSION = 0, IV.QUANTITY, IV.QUANTITY / I.CONVERSION)) AS QUANTITY, IV.FREE, 0 AS RATE, IIF(IV.AMDPOSTED = 'Y', IV.AMOUNT, 0) AS AMOUNT, IIF(IV.AMDPOSTED = 'Y', IV.DPOSTED, 0) AS DISCOUNT, IV.NET FROM ONEX.INVTRANS AS IV INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID WHERE IV.TRANS = @TRANS ORDER BY IV.SNO;", Connection);
                // The document ID is passed as a parameter rather than joined into the SQL text.
                Command.Parameters.AddWithValue("@TRANS", this.Params.ID);
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), this.T);
                // Rate is amount divided by quantity, rounded with the global rate round-off; for
                // example, amount 150 over quantity 12 gives 12.5 before rounding. If either value
                // is zero or negative, the rate stays 0, which also avoids dividing by zero. A
                // null in either column makes the cast throw, and that lands in the catch.
                foreach (DataRow dataRow in this.T.Rows)
                {
                    decimal Rate = 0M;
                    Decimal Quantity = (Decimal)dataRow["QUANTITY"];
                    Decimal Amount = (Decimal)dataRow["AMOUNT"];
                    if (Quantity > 0M && Amount > 0M)
                        Rate = Rounding.GetRounded(Amount / Quantity, Settings.Global.RateRoundOff);
                    dataRow["RATE"] = Rate;
                }
                R = true;
            }
            catch (Exception ex)
            {
                R = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                this.Wait.StopWait();
                this.Message.Visibility = Visibility.Hidden;
                this.OKButton.IsEnabled = true;
            }
            // Reset and focus happen only after a successful load, so a failed load leaves the
            // grid as StartGrid left it.
            if (R)
            {
                this.InvDataGrid.Reset();
                this.PushFocus();
            }
            return R;
        }
    }
}
