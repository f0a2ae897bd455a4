/*
 * Shows a points card's details and its document history for a period, with totals of points
 * earned and redeemed. The caller fills Params, including the DataTable T, before the window
 * loads. Window_Loaded writes the card summary, binds the grid to T, and then sums the POINTS and
 * REDEEMED columns into the footers. View opens the document behind the selected row.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.FinancialReports;

public partial class RedeemPoints : Window
{
    /// <summary>
    /// Must be set before the window is shown. Window_Loaded reads its card fields and the table T,
    /// and StartGrid binds T to the grid directly.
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
            // Each detail sits on its own line of the wrapping TextBlock. Earned points use "F4",
            // so 12.5 is shown as 12.5000.
            Info.Text = "Name : " + Params.PointsCardName + "\nCode : " + Params.Code + "\nMobile Phone : " + Params.Mobile + "\nUsing From : " + Params.Date.ToString(Settings.Global.DateFormatString) + "\nEarned Points : " + Params.Points.ToString("F4") + "\nPeriod : " + Params.From.ToString(Settings.Global.DateFormatString) + " to " + Params.To.ToString(Settings.Global.DateFormatString);
            StartGrid();
            decimal PointsTotal = 0m;
            decimal RedeemedTotal = 0m;
            // Null cells count as zero: a row with POINTS 3.5 and REDEEMED null adds 3.5 to the
            // first total and nothing to the second. Non-null cells are cast straight to decimal.
            foreach (DataRow row in Params.T.Rows)
            {
                PointsTotal += ((row["POINTS"] != DBNull.Value) ? ((decimal)row["POINTS"]) : 0m);
                RedeemedTotal += ((row["REDEEMED"] != DBNull.Value) ? ((decimal)row["REDEEMED"]) : 0m);
            }
            // Footers are set after StartGrid because GetColumn can only find columns once they
            // exist. Both footers use four decimals, matching the Decimals setting on those
            // columns.
            CardTGrid.GetColumn("POINTS").Footer = PointsTotal.ToString("F4");
            CardTGrid.GetColumn("REDEEMED").Footer = RedeemedTotal.ToString("F4");
            CardTGrid.RefreshGrid();
        }
        catch (Exception x)
        {
            ExceptionMessage.ShowError(x, Title);
        }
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
    /// Builds seven columns whose FieldName values are column names in T, so T must supply DATE,
    /// DTYPE, NUMBER, NAME, AMOUNT, POINTS and REDEEMED. View_Click also reads ID and DOCUMENT from
    /// the same rows, even though no column displays them.
    /// </summary>
    public void StartGrid()
    {
        DGridColumn dGridColumn = new DGridColumn(DGridColumnType.TextBox, CardTGrid);
        dGridColumn.DataType = DGridDataType.DateTime;
        dGridColumn.Header = "Date";
        dGridColumn.Footer = "";
        dGridColumn.FieldName = "DATE";
        dGridColumn.FormatString = Settings.Global.DateFormatString;
        CardTGrid.Columns.Add(dGridColumn);
        dGridColumn = new DGridColumn(DGridColumnType.TextBox, CardTGrid);
        dGridColumn.DataType = DGridDataType.String;
        dGridColumn.Header = "Type";
        dGridColumn.ToolTip = "Document Type";
        dGridColumn.Footer = "";
        dGridColumn.FieldName = "DTYPE";
        CardTGrid.Columns.Add(dGridColumn);
        dGridColumn = new DGridColumn(DGridColumnType.TextBox, CardTGrid);
        dGridColumn.DataType = DGridDataType.String;
        dGridColumn.Header = "Number";
        dGridColumn.Footer = "";
        dGridColumn.FieldName = "NUMBER";
        CardTGrid.Columns.Add(dGridColumn);
        dGridColumn = new DGridColumn(DGridColumnType.TextBox, CardTGrid);
        dGridColumn.DataType = DGridDataType.String;
        dGridColumn.Header = "Particulars";
        dGridColumn.Footer = "";
        dGridColumn.FieldName = "NAME";
        // Particulars is the column set to fill the grid's remaining width.
        dGridColumn.FillGrid = true;
        CardTGrid.Columns.Add(dGridColumn);
        dGridColumn = new DGridColumn(DGridColumnType.TextBox, CardTGrid);
        dGridColumn.DataType = DGridDataType.Decimal;
        dGridColumn.Header = "Amount";
        dGridColumn.Footer = "";
        dGridColumn.FieldName = "AMOUNT";
        dGridColumn.FormatString = Settings.Global.NumberFormat;
        dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
        dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
        CardTGrid.Columns.Add(dGridColumn);
        dGridColumn = new DGridColumn(DGridColumnType.TextBox, CardTGrid);
        dGridColumn.DataType = DGridDataType.Decimal;
        dGridColumn.Header = "Points";
        dGridColumn.Footer = "";
        dGridColumn.FieldName = "POINTS";
        // Points and Redeemed use a fixed four decimals, unlike Amount, which uses the global
        // NumberFormat.
        dGridColumn.Decimals = 4;
        dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
        dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
        CardTGrid.Columns.Add(dGridColumn);
        dGridColumn = new DGridColumn(DGridColumnType.TextBox, CardTGrid);
        dGridColumn.DataType = DGridDataType.Decimal;
        dGridColumn.Header = "Redeemed";
        dGridColumn.Footer = "";
        dGridColumn.FieldName = "REDEEMED";
        dGridColumn.Decimals = 4;
        dGridColumn.CoerceDecimal = Utility.CoerceDecimal;
        dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
        CardTGrid.Columns.Add(dGridColumn);
        CardTGrid.BrowseData = new BrowseTable(CardTGrid, Params.T);
        CardTGrid.Start();
    }

    private void View_Click(object sender, RoutedEventArgs e)
    {
        if (CardTGrid.HasRows())
        {
            try
            {
                DataRow currentDataRow = CardTGrid.GetCurrentDataRow();
                // Nothing happens when the grid has no current row, apart from focus returning at
                // the end.
                if (currentDataRow != null)
                {
                    int id = 0;
                    int doc = 0;
                    if (currentDataRow["ID"] != DBNull.Value)
                    {
                        id = (int)currentDataRow["ID"];
                    }
                    if (currentDataRow["DOCUMENT"] != DBNull.Value)
                    {
                        doc = (int)currentDataRow["DOCUMENT"];
                    }
                    // A null ID or DOCUMENT stays zero, and so does any non-positive value, so
                    // such rows open nothing and show no message.
                    if (id > 0 && doc > 0)
                    {
                        // Opens the document as DocumentClass.Regular for the row's ID, with this
                        // window passed as the owner argument.
                        DocumentView.ViewDocument(Document.GetDocument(doc), DocumentClass.Regular, id, this, true);
                    }
                }
            }
            catch (Exception x)
            {
                ExceptionMessage.ShowError(x, Title);
            }
        }
        // Focus returns to the grid whether or not a document was opened or an error was shown.
        PushFocus();
    }
}
