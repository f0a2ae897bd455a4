/*
 * Lists one row per item for the party whose EntityId and EntityName GoodsEntity wrote into
 * Params. Each row shows unit, code, goods-or-service type, quantity, free quantity, money totals,
 * main tax name, one column per tax type, net, margin and margin percentage. Window_Loaded fills
 * the header from Params, builds the grid on the report named by Params.SQL.MenuGoods, then fills
 * that report restricted to the party and resets the grid. The Transactions button, enabled once
 * loading ends, writes the selected row's GOODS and NAME into the same Params and opens
 * GDTransactions modally.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    /// <summary> 
    /// Interaction logic for GoodsEntityGoods.xaml 
    /// </summary>
    public partial class GoodsEntityGoods : Window
    {
        /// <summary>
        /// Must be assigned before showing, as GoodsEntity does in its object initializer. EntityId
        /// and EntityName must already be set, because the title and the fill filter use them.
        /// </summary>
        public GDRParams Params;

        public GoodsEntityGoods()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// The grid is built before the unawaited load starts. This catch covers only the
        /// synchronous part, because GetEntityGoodsAsync catches and shows its own errors.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MinWidth = Params.MinWidth;
                this.Title = $"{Params.ReportName} - {Params.Entity} - {Params.EntityName}";

                TType.Text = Params.Transaction;
                From.OriginalDate = Params.From;
                To.OriginalDate = Params.To;
                LocationName.Text = Params.Location;
                GSA.Text = Params.GSA;

                this.StartGrid();

                _ = this.GetEntityGoodsAsync();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void PushFocus()
        {
            GEGGrid.Focus();
        }
        /// <summary>
        /// Fills the goods report for one party and returns true only when FillReport completed
        /// without an exception. Whatever the outcome, the wait indicator stops, the message hides,
        /// the Transactions button is enabled and the grid is reset and focused.
        /// </summary>
        public async Task<bool> GetEntityGoodsAsync()
        {
            bool result = false;

            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            // Null until opened, so CloseConnection in the finally block receives null when
            // opening throws.
            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand cmd = new SqlCommand("", Connection);
                // Zero means SqlClient waits for the command without a time limit.
                cmd.CommandTimeout = 0;

                // The filter is built as text: the name GetTableORField returns for
                // GoodsDocumentReport and "F", then " = ", then the party id, so EntityId 42 gives
                // that name followed by " = 42".
                await Params.SQL.FillReport(cmd, Params.SQL.MenuGoods,
                    Params.SQL.GetTableORField(Params.GoodsDocumentReport, "F") + " = " + Params.EntityId.ToString());

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TButton.IsEnabled = true;
            }
            // Runs after the finally block, so the grid is reset after both a successful and a
            // failed fill.
            GEGGrid.Reset();
            this.PushFocus();
            return result;
        }
        /// <summary>
        /// Column FieldNames must match the columns of the browsed report. Columns with a Function
        /// carry a SQL expression whose AS alias equals their FieldName, so keep the two identical
        /// when editing either.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn gridcolumn;

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.String;
            gridcolumn.Header = "Name";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "NAME";
            // GoodsSort picks the sort column: "N" sorts by name, "C" by code, and any other value
            // flags neither of these two columns.
            if (Settings.GoodsSort == "N")
            {
                gridcolumn.IsSortColumn = true;
            }
            gridcolumn.FillGrid = true;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.String;
            gridcolumn.Header = "Unit";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "UNITNAME";
            // UNITNAME is computed from the UNIT field by ONEX.GETUNIT with the argument 'U'.
            gridcolumn.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.String;
            gridcolumn.Header = "Code";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "CODE";
            if (Settings.GoodsSort == "C")
            {
                gridcolumn.IsSortColumn = true;
            }
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.IconBox, GEGGrid);
            gridcolumn.Header = "T";
            gridcolumn.Footer = "";
            gridcolumn.ToolTip = "Goods or Service";
            gridcolumn.FieldName = "ICON";
            // TYPE 'G' yields 'Goods' and 'S' yields 'Service'. Anything else, including NULL,
            // falls to ELSE and yields 'None', so the icon column always receives one of three
            // texts.
            gridcolumn.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Center;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Quantity";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "QUANTITY";
            // Quantity and Free use the quantity format, while the money columns below use the
            // number format.
            gridcolumn.FormatString = Settings.Global.QuantityFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Free";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "FREE";
            gridcolumn.FormatString = Settings.Global.QuantityFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Amount";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "AMOUNT";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Discount";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "DPOSTED";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Taxable";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "TAXABLE";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.String;
            // The header is the tax system name from settings, and TNAME is the item's main tax as
            // returned by ONEX.GETGOODSMAINTAX for MAINTAX.
            gridcolumn.Header = Settings.Global.TaxSystem;
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "TNAME";
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            gridcolumn.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            GEGGrid.Columns.Add(gridcolumn);

            // Same naming as in GoodsEntity: one column per configured tax type in list order,
            // with field T plus the type's ID, for example T3 for ID 3.
            foreach (TaxType taxtype in Settings.TaxSystem.TaxTypes)
            {
                string fieldname = "T" + taxtype.ID.ToString();

                gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
                gridcolumn.DataType = DGridDataType.Decimal;
                gridcolumn.Header = taxtype.ShortName;
                gridcolumn.Footer = "";
                gridcolumn.FieldName = fieldname;
                gridcolumn.FormatString = Settings.Global.NumberFormat;
                gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
                gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
                GEGGrid.Columns.Add(gridcolumn);
            }

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Net";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "NET";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "Margin";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "MARGIN";
            gridcolumn.FormatString = Settings.Global.NumberFormat;
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Decimal;
            gridcolumn.Header = "%";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "MPERCENT";
            // Fixed two decimals for the margin percentage rather than the global number format.
            gridcolumn.FormatString = "F2";
            gridcolumn.CoerceDecimal = Utility.CoerceDecimal;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            // Hidden; its header reads GID, but Transaction_Click reads it by the field name
            // GOODS.
            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Integer;
            gridcolumn.Header = "GID";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "GOODS";
            gridcolumn.Hidden = true;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            gridcolumn = new DGridColumn(DGridColumnType.TextBox, GEGGrid);
            gridcolumn.DataType = DGridDataType.Integer;
            gridcolumn.Header = "ID";
            gridcolumn.Footer = "";
            gridcolumn.FieldName = "ID";
            gridcolumn.IsPrimaryKey = true;
            gridcolumn.Hidden = true;
            gridcolumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            GEGGrid.Columns.Add(gridcolumn);

            // The grid reads the object named ONEX. plus Params.SQL.MenuGoods, the same name
            // GetEntityGoodsAsync passes to FillReport.
            GEGGrid.BrowseData = new SQLBrowse(GEGGrid, ConnectionString.Database, "ONEX." + Params.SQL.MenuGoods);
            GEGGrid.Start();
        }
        /// <summary>
        /// Opens nothing unless the window is valid and the grid has a row; either way focus
        /// returns to the grid afterwards.
        /// </summary>
        private void Transaction_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && GEGGrid.HasRows())
            {
                try
                {
                    FieldValue fieldvalue;

                    // GOODS and NAME must both be present. A missing one raises DataReadError, and
                    // a value of another type fails the cast; the catch below shows both.
                    fieldvalue = GEGGrid.GetCurrentFieldValue("GOODS");
                    if (fieldvalue.Present)
                        Params.Goods = (int)fieldvalue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    fieldvalue = GEGGrid.GetCurrentFieldValue("NAME");
                    if (fieldvalue.Present)
                        Params.GoodsName = (string)fieldvalue.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    // GDTransactions receives the same Params, now carrying this row's Goods and
                    // GoodsName next to the EntityId set earlier, and ShowDialog blocks until it
                    // closes.
                    GDTransactions gtables = new GDTransactions
                    {
                        Params = this.Params,
                        Owner = this
                    };
                    gtables.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }
    }
}
