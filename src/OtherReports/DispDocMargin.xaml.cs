/*
 * Shows per-item sales rows from T and computes each row's margin and margin percent against cost,
 * plus column totals. On load StartGrid binds the columns, then SetTotals writes MARGIN and MP
 * into every row and sets the footers. Started keeps the check box handler from running until that
 * first pass is done. Toggling the check box switches the margin base between the taxable amount
 * (AFD) and NET, then recomputes every row and footer.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.OtherReports;

/// <summary>
/// Interaction logic for DispDocMargin.xaml
/// </summary>
public partial class DispDocMargin : Window
{
    /// <summary>
    /// Set by the caller before load. AFD, NET and COST must hold decimals, and MARGIN and MP must
    /// be writable, because SetTotals stores its results back into this table.
    /// </summary>
    public DataTable T;
    /// <summary>
    /// Set only after StartGrid and the first SetTotals have run.
    /// </summary>
    private bool Started;

    public DispDocMargin()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        StartGrid();
        SetTotals();
        Started = true;
    }

    public void PushFocus()
    {
        DMGrid.Focus();
    }

    public void StartGrid()
    {
        DGridColumn C = new(DGridColumnType.TextBox, DMGrid);
        C.DataType = DGridDataType.String;
        C.Header = "Item";
        C.FieldName = "NAME";
        C.FillGrid = true;
        DMGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DMGrid);
        C.DataType = DGridDataType.String;
        C.Header = "Unit";
        C.FieldName = "UNIT";
        DMGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DMGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Quantity",
            FieldName = "QUANTITY",
            FormatString = Settings.Global.QuantityFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        DMGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DMGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Amount",
            FieldName = "AMOUNT",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        DMGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DMGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Discount",
            FieldName = "DISCOUNT",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        DMGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DMGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Taxable",
            ToolTip = "Amount less Discount",
            FieldName = "AFD",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        DMGrid.Columns.Add(C);

        // The tooltip takes the tax system's name from settings.
        C = new DGridColumn(DGridColumnType.TextBox, DMGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Net",
            ToolTip = "Amount After " + Settings.Global.TaxSystem,
            FieldName = "NET",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        DMGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DMGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Cost",
            FieldName = "COST",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        DMGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DMGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Margin",
            FieldName = "MARGIN",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        DMGrid.Columns.Add(C);

        // The percent is always shown with two fixed decimals, unlike the amount columns, which
        // use NumberFormat.
        C = new DGridColumn(DGridColumnType.TextBox, DMGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "%",
            FieldName = "MP",
            FormatString = "F2",
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        DMGrid.Columns.Add(C);

        DMGrid.BrowseData = new BrowseTable(DMGrid, T);
        DMGrid.Start();
    }

    /// <summary>
    /// Walks every row once, summing AFD, NET and COST, computing that row's margin and percent,
    /// and accumulating the margin. It then derives the overall percent from the totals, writes the
    /// footers and refreshes the grid.
    /// </summary>
    public void SetTotals()
    {
        decimal Value = 0, NetValue = 0;
        decimal CostValue = 0, MarginValue = 0, MP = 0;

        bool OnNetValue = (bool)OnNet.IsChecked;

        foreach (DataRow R in T.Rows)
        {
            // These are direct casts, so a DBNull in any of these columns throws
            // InvalidCastException.
            decimal AFD = (decimal)R["AFD"];
            decimal Net = (decimal)R["NET"];
            decimal Cost = (decimal)R["COST"];

            Value += AFD;
            NetValue += Net;
            CostValue += Cost;

            // Example: AFD 100, NET 118 and Cost 80 give a margin of 20 and MP 25 when unchecked,
            // and a margin of 38 and MP 47.5 when checked.
            decimal Margin = (OnNetValue ? Net : AFD) - Cost;
            // Reset for each row so that a zero-cost row gets 0 instead of the previous row's
            // percent.
            MP = 0;

            // A zero cost would divide by zero, so such rows keep a percent of 0.
            if (Cost != 0)
            {
                MP = Margin * 100 / Cost;
            }


            R["MARGIN"] = Margin;
            R["MP"] = MP;

            MarginValue += Margin;
        }

        // The total percent is summed margin over summed cost, not an average of row percents.
        // Rows with margin 20 on cost 80 and margin 10 on cost 20 give 30*100/100 = 30, where
        // averaging 25 and 50 would give 37.5.
        MP = 0;

        if (CostValue != 0)
        {
            MP = MarginValue * 100 / CostValue;
        }

        // Only AFD, NET, COST, MARGIN and MP get totals; quantity, amount and discount footers
        // stay empty.
        DMGrid.GetColumn("AFD").Footer = Value.ToString(Settings.Global.NumberFormat);
        DMGrid.GetColumn("NET").Footer = NetValue.ToString(Settings.Global.NumberFormat);
        DMGrid.GetColumn("COST").Footer = CostValue.ToString(Settings.Global.NumberFormat);
        DMGrid.GetColumn("MARGIN").Footer = MarginValue.ToString(Settings.Global.NumberFormat);
        // A zero overall percent, whether from zero cost or zero margin, shows as a blank footer.
        DMGrid.GetColumn("MP").Footer = MP == 0 ? "" : MP.ToString("F2");

        DMGrid.RefreshGrid();
        PushFocus();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void NetChecked(object sender, RoutedEventArgs e)
    {
        // Before the first SetTotals the grid has no columns for GetColumn to find, so earlier
        // toggles are ignored.
        if (Started)
        {
            SetTotals();
        }
    }
}
