/*
 * Shows a points card summary and its transactions from the Params object that the caller assigns
 * before showing the window. Window_Loaded writes the card details into Info, builds the grid
 * columns and binds the grid to the rows of Params.T. It then sums the POINTS and REDEEMED columns
 * into the grid footers. View_Click takes the current row's ID and DOCUMENT values and opens that
 * document through DocumentView, using GetDocument from the static import of Document. Errors in
 * loading or viewing are shown as messages, and focus goes back to the grid afterwards.
 */
using System;
using System.Data;
using System.Windows;
using static Dorleno.FinancialReports.Document;
using static Dorleno.FinancialReports.EntryForm;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for RedeemPoints.xaml
    /// </summary>
    public partial class RedeemPoints : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because every step of Window_Loaded and
        /// StartGrid reads it.
        /// </summary>
        public ReportParams Params;

        public RedeemPoints()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Earned points use "F4", which matches the four decimals of the Points and
                // Redeemed columns.
                Info.Text = "Name : " + Params.PointsCardName + 
                    "\nCode : " + Params.Code +
                    "\nMobile Phone : " + Params.Mobile +
                    "\nUsing From : " + Params.Date.ToString(Settings.Global.DateFormatString) + 
                    "\nEarned Points : " + Params.Points.ToString("F4") +
                    "\nPeriod : " + Params.From.ToString(Settings.Global.DateFormatString) + 
                    " to " + Params.To.ToString(Settings.Global.DateFormatString);

                // The grid is built before the footers are set, because GetColumn finds the
                // columns that StartGrid adds.
                StartGrid();

                // For POINTS values 1.5, null and 2.25, p becomes 3.75 and the footer reads
                // "3.7500".
                decimal p = 0, r = 0;

                foreach (DataRow d in Params.T.Rows)
                {
                    // A DBNull counts as zero. Any other value is unboxed straight to decimal, so
                    // the data in these columns must be decimal.
                    p += d["POINTS"] == DBNull.Value ? 0 : (decimal)d["POINTS"];
                    r += d["REDEEMED"] == DBNull.Value ? 0 : (decimal)d["REDEEMED"];
                }

                CardTGrid.GetColumn("POINTS").Footer = p.ToString("F4");
                CardTGrid.GetColumn("REDEEMED").Footer = r.ToString("F4");

                // The refresh makes the footers just set visible.
                CardTGrid.RefreshGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // This is outside the try, so the grid gets focus even after a load error.
            PushFocus();
        }

        public void PushFocus()
        {
            CardTGrid.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The field names are the column names read from the rows of Params.T. Particulars has
        /// FillGrid set, and Points and Redeemed use Decimals = 4 rather than a format string.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new (DGridColumnType.TextBox, CardTGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString,
            };
            CardTGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, CardTGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE",
            };
            CardTGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, CardTGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER",
            };
            CardTGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, CardTGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "NAME",
                FillGrid = true,
            };
            CardTGrid.Columns.Add(Col);

            Col = new (DGridColumnType.TextBox, CardTGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CardTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CardTGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Points",
                Footer = "",
                FieldName = "POINTS",
                Decimals = 4,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CardTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, CardTGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Redeemed",
                Footer = "",
                FieldName = "REDEEMED",
                Decimals = 4,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CardTGrid.Columns.Add(Col);

            // BrowseTable is given Params.T itself, and Window_Loaded also sums the footers from
            // Params.T.
            CardTGrid.BrowseData = new BrowseTable(CardTGrid, Params.T);
            CardTGrid.Start();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // With no rows there is nothing to open, so only focus is restored.
            if (CardTGrid.HasRows())
            {
                try
                {
                    DataRow R = CardTGrid.GetCurrentDataRow();
                    if (R != null)
                    {
                        int i = 0, dt = 0;
                        // A null ID or DOCUMENT stays 0. Any other value is unboxed as int.
                        if (R["ID"] != DBNull.Value)
                        {
                            i = (int)R["ID"];
                        }
                        if (R["DOCUMENT"] != DBNull.Value)
                        {
                            dt = (int)R["DOCUMENT"];
                        }
                        // Both values must be positive. For example, a row with a null DOCUMENT
                        // leaves dt at 0, and nothing opens.
                        if (i > 0 && dt > 0)
                        {
                            DocumentView.ViewDocument(GetDocument(dt), DocumentClass.Regular, i, this, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
    }
}
