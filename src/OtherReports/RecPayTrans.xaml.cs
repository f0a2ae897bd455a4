/*
 * Shows the rows of the public DataTable T in a five-column grid of date, type, number, debit and
 * credit, and opens the selected row's document when View is clicked. Window_Loaded sets the help
 * tooltip and then builds and binds the grid. StartGrid reads T only at that point, so T must be
 * assigned before the window loads. Rows must also carry integer TRANS and DOCUMENT columns, which
 * View_Click reads although they are never displayed.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.OtherReports;

/// <summary>
/// Receivable / Payable Transactions.
/// </summary>
public partial class RecPayTrans : Window
{
	/// <summary>
	/// Transactions table.
	/// </summary>
	public DataTable T;

	#region Constructors and Destructors

	/// <summary>
	/// Construct a Receivable or Payable Sheet.
	/// </summary>
	public RecPayTrans()
    {
		InitializeComponent();
		CommonProperties.SetWindowProperties(this);
    }
	#endregion Constructors and Destructors

	#region Events

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		SetHelp();
		// The grid is configured and bound once per load, after the help tooltip is set.
		StartGrid();
	}

	/// <summary>
	/// Setup the help tooltip.
	/// </summary>
	private void SetHelp()
    {
        HelpBox.ToolTip = Document.GetVisuals();
	}
	
	private void Exit_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}
	
	/// <summary>
	/// Push the focus.
	/// </summary>
	public void PushFocus()
    {
        RecPayTransGrid.Focus();
	}
	
	/// <summary>
	/// Configure RecPayTransGrid.
	/// </summary>
	public void StartGrid()
	{
        var c = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
        {
            DataType = DGridDataType.DateTime,
            Header = "Date",
            Footer = "",
            FieldName = "DATE",
            FormatString = Settings.Global.DateFormatString,
        };
        RecPayTransGrid.Columns.Add(c);
        c = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Type",
            ToolTip = "Document Type",
            Footer = "",
            FieldName = "DTYPE"
        };
        RecPayTransGrid.Columns.Add(c);
        c = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Number",
            Footer = "",
            FieldName = "NUMBER",
            FillGrid = true
        };
        RecPayTransGrid.Columns.Add(c);
        c = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Debit",
            Footer = "",
            FieldName = "DEBIT",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RecPayTransGrid.Columns.Add(c);
        c = new DGridColumn(DGridColumnType.TextBox, RecPayTransGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Credit",
            Footer = "",
            FieldName = "CREDIT",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        RecPayTransGrid.Columns.Add(c);
        // The grid is bound to T only after all five columns exist, and Start is called last, so
        // rows loaded into T later are not picked up here.
        RecPayTransGrid.BrowseData = new BrowseTable(RecPayTransGrid, T);
        RecPayTransGrid.Start();
	}
	
	private void View_Click(object sender, RoutedEventArgs e)
	{
		if (RecPayTransGrid.HasRows())
		{
			try
            {
                // Both ids stay 0 when no current row is found, and the positive test below then
                // skips opening anything.
                int t = 0;
                int d = 0;
                var r = RecPayTransGrid.GetCurrentDataRow();
                if (r is not null)
                {
                    // A DBNull or non-int value in TRANS or DOCUMENT throws here, and the catch
                    // below shows it as an error message.
                    t = (int)r["TRANS"];
                    d = (int)r["DOCUMENT"];
                    // A row with DOCUMENT 0, for example, opens nothing and shows no message.
                    if (t > 0 && d > 0)
                        DocumentView.ViewDocument(Document.GetDocument(d), DocumentClass.Regular, t, this, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
		}
		
		// Focus returns to the grid on every click, even when the grid is empty or an error was
		// shown.
		PushFocus();
	}

    #endregion Events
}
