/*
 * Displays a caller-supplied table of salesman amounts and margins in a grid. On load the window
 * adds three columns bound by field name to T, attaches T as the grid's data, starts the grid and
 * then moves focus into it.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.OtherReports;

public partial class SMMargins : Window
{
    /// <summary>
    /// Set by the caller before the window loads. StartGrid binds whatever T holds at that moment,
    /// so it should carry NAME, AMOUNT and MARGIN columns.
    /// </summary>
    public DataTable T = null;

    public SMMargins()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        StartGrid();
        PushFocus();
    }

    public void PushFocus()
    {
        SMMGrid.Focus();
    }

    public void StartGrid()
    {
        var C1 = new DGridColumn(DGridColumnType.TextBox, SMMGrid);
        C1.DataType = DGridDataType.String;
        C1.Header = "Salesman";
        C1.FieldName = "NAME";
        C1.FillGrid = true;
        SMMGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SMMGrid);
        C1.DataType = DGridDataType.Decimal;
        C1.Header = "Amount";
        C1.FieldName = "AMOUNT";
        C1.ToolTip = "Quantity X Rate less Discount";
        C1.FormatString = Settings.Global.NumberFormat;
        C1.CoerceDecimal = Utility.CoerceDecimal;
        C1.HorizontalContentAlignment = HorizontalAlignment.Right;
        SMMGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SMMGrid);
        C1.DataType = DGridDataType.Decimal;
        C1.Header = "Margin";
        C1.FieldName = "MARGIN";
        C1.FormatString = Settings.Global.NumberFormat;
        C1.CoerceDecimal = Utility.CoerceDecimal;
        C1.HorizontalContentAlignment = HorizontalAlignment.Right;
        SMMGrid.Columns.Add(C1);

        //Final
        SMMGrid.BrowseData = new BrowseTable(SMMGrid, T);
        // Start comes after every column is added and the data is attached.
        SMMGrid.Start();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
