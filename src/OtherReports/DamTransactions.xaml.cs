/*
 * Lists the movement rows the caller puts in T for the account and item named in DamParam, and
 * opens whatever lies behind the selected row. On load the caption is built from DamParam, then
 * StartGrid binds the columns to T. View reads the current row: when both ID and DOCUMENT are
 * positive it opens that document through DocumentView.ViewDocument. Otherwise it builds a fresh
 * DamParam from the row and fetches goods asynchronously, showing a DamReport only if the fetch
 * succeeds. StartWait and StopWait disable the window around that fetch, and focus goes back to
 * the grid after each action.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.OtherReports;

/// <summary>
/// Interaction logic for DamTransactions.xaml
/// </summary>
public partial class DamTransactions : Window
{
    /// <summary>
    /// Set by the caller before the window loads. Besides the shown DATE, NUMBER, PART, INWARDS and
    /// OUTWARDS columns, View_Click also reads ID and DOCUMENT from it.
    /// </summary>
    public DataTable T;
    /// <summary>
    /// Set by the caller before load; its AccountName is reused for the nested report's parameters.
    /// </summary>
    public DamParam DamParam;

    public DamTransactions()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            // A null DamParam throws here and skips StartGrid, so the grid gets no columns; the
            // catch below reports the error.
            Caption.Text = "Account : " + DamParam.AccountName + "\nItem : " + DamParam.GoodsName;
            StartGrid();
        }
        catch (Exception ex)
        {
            ExceptionMessage.ShowError(ex, Title);
        }

        // Runs even when loading failed.
        PushFocus();
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public void PushFocus()
    {
        DTRGrid.Focus();
    }

    public void StartWait()
    {
        // Disabling the whole window blocks another View click while the fetch is pending.
        this.IsEnabled = false;
        Wait.StartWait();
        Message.Visibility = Visibility.Visible;
    }

    public void StopWait()
    {
        Wait.StopWait();
        Message.Visibility = Visibility.Hidden;
        this.IsEnabled = true;
    }

    public void StartGrid()
    {
        // Each FieldName must match a column name in T, since the grid is bound to T by name.
        DGridColumn C = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
        C.DataType = DGridDataType.DateTime;
        C.Header = "Date";
        C.Footer = "";
        C.FieldName = "DATE";
        C.FormatString = Settings.Global.DateFormatString;
        DTRGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
        C.DataType = DGridDataType.String;
        C.Header = "Number";
        C.Footer = "";
        C.FieldName = "NUMBER";
        DTRGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
        C.DataType = DGridDataType.String;
        C.Header = "Particulars";
        C.Footer = "";
        C.FieldName = "PART";
        C.FillGrid = true;
        DTRGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
        C.DataType = DGridDataType.Decimal;
        C.Header = "Inwards";
        C.Footer = "";
        C.FieldName = "INWARDS";
        C.FormatString = Settings.Global.QuantityFormat;
        C.CoerceDecimal = Utility.CoerceDecimal;
        C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
        DTRGrid.Columns.Add(C);

        C = new DGridColumn(DGridColumnType.TextBox, DTRGrid);
        C.DataType = DGridDataType.Decimal;
        C.Header = "Outwards";
        C.Footer = "";
        C.FieldName = "OUTWARDS";
        C.FormatString = Settings.Global.QuantityFormat;
        C.CoerceDecimal = Utility.CoerceDecimal;
        C.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
        DTRGrid.Columns.Add(C);


        // BrowseData is set and Start called only after all five columns have been added.
        DTRGrid.BrowseData = new BrowseTable(DTRGrid, T);
        DTRGrid.Start();
    }

    private void View_Click(object sender, RoutedEventArgs e)
    {
        // On an empty grid only the focus is restored.
        if (DTRGrid.HasRows())
        {
            try
            {
                DamParam Params = new DamParam();
                int ID = 0, DocumentID = 0;
                DataRow R = DTRGrid.GetCurrentDataRow();
                if (R != null)
                {
                    // These are direct casts, so a DBNull or non-int value throws and is reported
                    // by the catch.
                    ID = (int)R["ID"];
                    DocumentID = (int)R["DOCUMENT"];

                    Params.Date = (DateTime)R["DATE"];
                    Params.Id = ID;
                    Params.Number = (string)R["NUMBER"];
                    Params.AccountName = DamParam.AccountName;


                    // Example: ID 12 with DOCUMENT 40 opens document 40 with 12 passed along; ID
                    // 12 with DOCUMENT 0 falls through to the report path.
                    if (ID > 0 && DocumentID > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass.Regular, ID, this, true);
                    }
                    else
                    {
                        // The task is not awaited, so this handler returns at once; StartWait
                        // inside ReportAsync keeps the window disabled until the fetch ends.
                        ReportAsync(Params);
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

    /// <summary>
    /// Returns true only when GetGoodsAsync returns true without throwing.
    /// </summary>
    private async Task<bool> ReportAsync(DamParam Params)
    {
        bool Done = false;

        try
        {
            StartWait();
            Done = await Params.GetGoodsAsync();
        }
        catch (Exception e)
        {
            Done = false;
            ExceptionMessage.ShowError(e, Title);
        }
        finally
        {
            // Placed in finally so the window is re-enabled even when the fetch throws.
            StopWait();

            // The report opens after the window is re-enabled; on a false or failed fetch nothing
            // further is shown.
            if (Done)
            {
                DamReport TxnWindow = new()
                {
                    Params = Params,
                    Owner = this
                };
                TxnWindow.ShowDialog();
            }
        }

        PushFocus();
        return Done;
    }
}
