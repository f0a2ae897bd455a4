/*
 * Builds a read-only breakdown of a document's item lines and fills per-line and footer totals for
 * amount, discount, taxable value, tax, net, cost, margin and sales. On load, StartGrid first
 * defines the columns and binds the grid to G.MainList. Window_Loaded then overwrites each line's
 * computed Line* fields in place and writes the sums into the column footers, so the rows show
 * values computed after binding. Cost, margin and margin percent need the Margin permission;
 * without it they stay zero. For outward documents cost comes from the batch cost or purchase
 * rate, while for other documents the line's landed net is the cost and the batch RateA gives the
 * sales value.
 */
using System;
using System.Windows;

namespace Dorleno.Documents
{
    public partial class DocTotals : Window
    {
        #region Private Data Members
        /// <summary>
        /// Document box whose MainList, tax panel, Document and Total label feed every figure here;
        /// the caller must set it before the window loads, since both StartGrid and Window_Loaded
        /// read it.
        /// </summary>
        public GenBox G;
        #endregion

        #region Constructor
        public DocTotals()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Windows Events
        /// <summary>
        /// Computes lines and totals in one pass over G.MainList. Any exception, such as a null G
        /// or a zero Conversion in a division, is reported with the window title and stops the
        /// remaining footers from being written, but focus is still pushed to the grid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Columns and data binding must exist before the footers below are assigned; the
                // names passed to GetColumn are the FieldName values set there, not the headers.
                StartGrid();

                // Running sums; only lines whose HasGoods is true contribute, so other lines add
                // nothing, not even to the Amount and Discount totals.
                decimal TotAmount = 0;
                decimal TotDiscount = 0;
                decimal TotTaxable = 0;
                decimal TotLineGST = 0;
                decimal TotBase = 0;
                decimal TotMargin = 0;
                decimal TotNet = 0;
                // Sums cost only for lines whose margin was actually filled, so the footer
                // percentage divides by the same lines whose margins make up TotMargin.
                decimal TotMarginBase = 0;
                decimal TotSales = 0;

                // Gates the cost, margin and percent figures; without this permission those line
                // fields keep the zero set below and their footers show zero.
                bool ShowMargin = AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Margin);

                foreach (InvetoryObject I in G.MainList)
                {
                    // Reset on every line, including lines without goods, so values left on these
                    // shared objects by an earlier calculation never survive for lines that no
                    // longer qualify.
                    I.LineTaxable = 0;
                    I.LineGST = 0;
                    I.LineBase = 0;
                    I.LineMargin = 0;
                    I.LineMarginPercent = 0;
                    I.LineSales = 0;

                    if (I.HasGoods)
                    {
                        decimal net = 0;
                        decimal baseAmount = 0;
                        decimal margin = 0;

                        # region Taxable and GST
                        // Tax figures are filled only when the document posts tax; a free line
                        // (Free not "N") still gets its tax when the TaxFree box is checked.
                        if (G.IsTaxPosted())
                        {
                            if (I.Free == "N" || G.TaxPanel.TaxFree.IsChecked == true)
                            {
                                I.LineTaxable = I.Taxable;

                                // Only GST entries flagged Valid add to the line tax; e.g. two
                                // entries of 9 with one invalid give LineGST 9.
                                foreach (GSTObject GST in I.GSTS)
                                {
                                    if (GST.Valid)
                                    {
                                        I.LineGST += GST.Tax;
                                    }
                                }
                            }
                        }
                        # endregion

                        // Cost and margin are worked out only for chargeable lines and only when
                        // the tax panel's AmountPost box is checked; otherwise LineBase,
                        // LineMargin and LineSales stay zero.
                        if (I.Free == "N")
                        {
                            if (G.TaxPanel.AmountPost.IsChecked == true)
                            {
                                # region Amount & BaseAmount & Margin
                                // A null amount or discount counts as zero; e.g. Amount 1000 and
                                // Discount 100 give net 900.
                                net = (I.Amount ?? 0) - (I.Discount ?? 0);

                                // For inward documents the goods' charges are folded into the
                                // landed net: effect "A" adds, any other effect subtracts, and
                                // charges of zero or less are ignored; e.g. net 500 with charges
                                // 20 (A) and 10 (other) becomes 510.
                                if (G.Document.InOut == "I")
                                {
                                    foreach (ChargeObject C in I.Goods.Charges)
                                    {
                                        if (C.Amount > 0)
                                        {
                                            if (C.Effect == "A")
                                            {
                                                net += C.Amount;
                                            }
                                            else
                                            {
                                                net -= C.Amount;
                                            }
                                        }
                                    }
                                }

                                // With the LandGST setting on, the line's tax joins the inward
                                // landed net; e.g. 510 plus LineGST 25 gives 535.
                                if (G.Document.InOut == "I" && Settings.LandGST)
                                {
                                    net += I.LineGST;
                                }

                                // A zero or negative net leaves the line with no cost, margin or
                                // sales.
                                if (net > 0)
                                {
                                    // Outward line: net is the selling value and the cost comes
                                    // from the batch.
                                    if (G.Document.InOut == "O")
                                    {
                                        // Prefers the batch cost rate, falling back to the
                                        // purchase rate when the cost rate is zero or less.
                                        baseAmount = I.Goods.Batch.CostRate > 0 ? I.Goods.Batch.CostRate : I.Goods.Batch.PRate;

                                        // Scales the rate to the line quantity through the unit
                                        // conversion; e.g. PRate 80, quantity 10 and Conversion 1
                                        // give cost 800, so net 900 yields margin 100. A zero
                                        // Conversion throws here.
                                        baseAmount = baseAmount * I.Quantity.GetValue() / I.Conversion;

                                        margin = net - baseAmount;

                                        // A zero cost would make the percentage divide by zero, so
                                        // such lines show no margin even with permission; cost 800
                                        // and margin 100 give 12.5 percent.
                                        if (ShowMargin && baseAmount > 0)
                                        {
                                            I.LineBase = baseAmount;
                                            I.LineMargin = margin;
                                            I.LineMarginPercent = margin * 100 / baseAmount;
                                            TotMarginBase = TotMarginBase + baseAmount;
                                        }
                                    }
                                    else
                                    {
                                        // Inward line: the landed net just computed becomes the
                                        // cost, and the batch RateA priced at the line quantity
                                        // becomes the sales value.
                                        baseAmount = net;

                                        net = I.Goods.Batch.RateA;

                                        // E.g. RateA 60, quantity 10 and Conversion 1 give sales
                                        // 600; against cost 535 the margin is 65 and the percent
                                        // about 12.15.
                                        net = net * I.Quantity.GetValue() / I.Conversion;

                                        margin = net - baseAmount;

                                        // LineSales is filled whether or not the user may see
                                        // margins.
                                        I.LineSales = net;

                                        if (ShowMargin && baseAmount > 0)
                                        {
                                            I.LineBase = baseAmount;
                                            I.LineMargin = margin;
                                            I.LineMarginPercent = margin * 100 / baseAmount;
                                            TotMarginBase = TotMarginBase + baseAmount;
                                        }
                                    }
                                }
                                # endregion
                            }
                        }

                        // Amount and Discount totals use the raw line fields, and Net uses the
                        // line's own Net property rather than the local net above, so charges and
                        // landed tax do not enter the Net footer.
                        TotAmount += I.Amount ?? 0;
                        TotDiscount += I.Discount ?? 0;
                        TotTaxable += I.LineTaxable;
                        TotLineGST += I.LineGST;
                        // LineBase and LineMargin are nonzero only for lines that passed the
                        // permission and positive-cost check, so these totals cover the same lines
                        // as TotMarginBase.
                        TotBase += I.LineBase;
                        TotMargin += I.LineMargin;
                        TotNet += I.Net;
                        TotSales += I.LineSales;
                    }
                }

                // Footers use the global number format.
                DTotalGrid.GetColumn("Amount").Footer = TotAmount.ToString(Settings.Global.NumberFormat);
                DTotalGrid.GetColumn("Discount").Footer = TotDiscount.ToString(Settings.Global.NumberFormat);
                DTotalGrid.GetColumn("LineTaxable").Footer = TotTaxable.ToString(Settings.Global.NumberFormat);
                DTotalGrid.GetColumn("LineGST").Footer = TotLineGST.ToString(Settings.Global.NumberFormat);
                DTotalGrid.GetColumn("Net").Footer = TotNet.ToString(Settings.Global.NumberFormat);
                DTotalGrid.GetColumn("LineBase").Footer = TotBase.ToString(Settings.Global.NumberFormat);
                DTotalGrid.GetColumn("LineMargin").Footer = TotMargin.ToString(Settings.Global.NumberFormat);
                DTotalGrid.GetColumn("LineSales").Footer = TotSales.ToString(Settings.Global.NumberFormat);

                // The footer percentage is total margin over total cost of the margin lines, not
                // an average of line percentages; e.g. margins 100 and 65 on costs 800 and 535
                // give 165 * 100 / 1335, about 12.36. Without permission or cost this footer is
                // left unset.
                if (ShowMargin && TotMarginBase > 0)
                {
                    decimal marginPercent = TotMargin * 100 / TotMarginBase;
                    DTotalGrid.GetColumn("LineMarginPercent").Footer = marginPercent.ToString("F2");
                }

                DTotalGrid.Reset();

                // The total label's content is cast to string, so content of another type raises
                // an exception that the catch below reports.
                Total.Text = "T O T A L : " + (string)G.Total.Content;
            }
            catch (Exception e1)
            {
                ExceptionMessage.ShowError(e1, Title);
            }

            // Runs after the catch, so the grid gets focus even when the calculation failed.
            PushFocus();
        }
        #endregion

        #region Private Functions
        private void PushFocus()
        {
            DTotalGrid.Focus();
        }
        #endregion

        #region Button Events
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Grid
        /// <summary>
        /// Defines the grid's columns in display order and binds the grid to G.MainList; each
        /// FieldName names the line property the column shows, and the Line* columns are the ones
        /// Window_Loaded fills. It appends columns, so it runs once per window, before the footers
        /// are set.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Integer;
            C.Header = "No.";
            C.ToolTip = "Serial Number";
            C.FieldName = "SNO";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.String;
            C.Header = "Items";
            C.FieldName = "Name";
            C.FillGrid = true;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.String;
            C.Header = "Batch";
            C.FieldName = "BatchNumber";

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.String;
            C.Header = "Unit";
            C.FieldName = "Unit";

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Quantity";
            C.FieldName = "Quantity";
            C.MinWidth = 50;
            C.Decimals = Settings.Global.QuantityDecimals;
            C.FormatString = Settings.Global.QuantityFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Rate";
            C.FieldName = "Rate";
            C.EditField = "EditRate";
            C.MinWidth = 60;
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, DTotalGrid);

            C.DataType = DGridDataType.String;
            C.Header = "F";
            C.ToolTip = "Free of Cost";
            C.FieldName = "Free";
            // The Free flag is stored as text; only "Y" shows as ticked, so "N", null or any other
            // value shows unticked.
            C.GetBool = delegate (string g)
            {
                return g == "Y" ? true : false;
            };
            C.AllowMouseClick = false;
            C.VerticalContentAlignment = VerticalAlignment.Center;
            C.HorizontalContentAlignment = HorizontalAlignment.Center;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.FieldName = "Amount";
            C.MinWidth = 70;
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Discount";
            C.FieldName = "Discount";
            C.EditField = "EditDiscount";
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Taxable";
            C.ToolTip = "Taxable Amount";
            C.FieldName = "LineTaxable";
            C.Decimals = Settings.Global.Decimals;
            C.CoerceDecimal = InvetoryObject.CoerceDecimal;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.String;
            // The tax column headers come from the configured tax system name, with " %" added for
            // the rate column.
            C.Header = Settings.Global.TaxSystem + " %";
            C.FieldName = "MainTax";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = Settings.Global.TaxSystem;
            C.ToolTip = "";
            C.FieldName = "LineGST";
            C.Decimals = Settings.Global.Decimals;
            C.CoerceDecimal = InvetoryObject.CoerceDecimal;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Net";
            C.ToolTip = "Net Amount";
            C.FieldName = "Net";
            C.Decimals = Settings.Global.Decimals;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Cost";
            C.ToolTip = "";
            C.FieldName = "LineBase";
            C.Decimals = Settings.Global.Decimals;
            C.CoerceDecimal = InvetoryObject.CoerceDecimal;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Margin";
            C.ToolTip = "";
            C.FieldName = "LineMargin";
            C.Decimals = Settings.Global.Decimals;
            C.CoerceDecimal = InvetoryObject.CoerceDecimal;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "%";
            C.ToolTip = "Margin in %";
            C.FieldName = "LineMarginPercent";
            C.Decimals = Settings.Global.Decimals;
            C.CoerceDecimal = InvetoryObject.CoerceDecimal;
            // The percentage uses two fixed decimals, the same "F2" format as its footer, rather
            // than the global number format.
            C.FormatString = "F2";
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, DTotalGrid);

            C.DataType = DGridDataType.Decimal;
            C.Header = "Sales";
            C.ToolTip = "";
            C.FieldName = "LineSales";
            C.Decimals = Settings.Global.Decimals;
            C.CoerceDecimal = InvetoryObject.CoerceDecimal;
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;

            DTotalGrid.Columns.Add(C);

            // Binds the grid to the same list objects whose Line* fields Window_Loaded rewrites,
            // so the rows show those computed values.
            DTotalGrid.BrowseData = new BrowseList(DTotalGrid, G.MainList);
            DTotalGrid.Start();
        }
        #endregion
    }
}
