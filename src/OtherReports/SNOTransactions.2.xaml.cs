/*
 * Lists the transactions recorded against one serial-numbered item, identified by SNOId. On load,
 * BuildTable creates an empty table T and StartGrid binds the grid to it. GetDataAsync then looks
 * up the item's goods name and code and loads the transaction rows into that same table. View
 * opens the document behind the selected row, and both the close gesture and OK ask for
 * confirmation before closing.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.OtherReports;

public partial class SNOTransactions : Window
{
    /// <summary>
    /// Item ID that the caller sets before showing the window. If no item has this ID, the lookup
    /// returns no row and the invalid serial number error is shown.
    /// </summary>
    public int SNOId = 0;
    /// <summary>
    /// Replaced by BuildTable on load, so any table a caller assigns is discarded.
    /// </summary>
    public DataTable T = null;

    public SNOTransactions()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            BuildTable();
            StartGrid();
            // Not awaited, so this catch only sees failures from BuildTable and StartGrid, while
            // GetDataAsync reports its own errors.
            GetDataAsync();
        }
        catch (Exception Ex)
        {
            this.Invalidate();
            ExceptionMessage.ShowError(Ex, Title);
        }
    }

    public void PushFocus()
    {
        SNOGrid.Focus();
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
        ExitWindow();
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        ExitWindow();
    }

    /// <summary>
    /// Answering No keeps the window open and returns focus to the grid.
    /// </summary>
    public void ExitWindow()
    {
        var Result = AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (Result == MessageBoxResult.Yes)
        {
            Close();
        }
        else
        {
            PushFocus();
        }
    }

    /// <summary>
    /// Column names match the grid field names and the TRANS and DOCUMENT keys read by View_Click.
    /// TRANS and DOCUMENT stay in the table but get no grid column.
    /// </summary>
    public void BuildTable()
    {
        T = new DataTable();
        var C1 = new DataColumn("TRANS", typeof(int));
        T.Columns.Add(C1);
        C1 = new DataColumn("DOCUMENT", typeof(int));
        T.Columns.Add(C1);
        C1 = new DataColumn("DATE", typeof(DateTime));
        T.Columns.Add(C1);
        C1 = new DataColumn("NUMBER", typeof(string));
        T.Columns.Add(C1);
        C1 = new DataColumn("DTYPE", typeof(string));
        T.Columns.Add(C1);
        C1 = new DataColumn("NAME", typeof(string));
        T.Columns.Add(C1);
        C1 = new DataColumn("CUSTOMER", typeof(string));
        T.Columns.Add(C1);
        C1 = new DataColumn("QUANTITY", typeof(decimal));
        T.Columns.Add(C1);
        C1 = new DataColumn("AMOUNT", typeof(decimal));
        T.Columns.Add(C1);
        C1 = new DataColumn("DISCOUNT", typeof(decimal));
        T.Columns.Add(C1);
        C1 = new DataColumn("NET", typeof(decimal));
        T.Columns.Add(C1);
    }

    /// <summary>
    /// Must run after BuildTable, because it binds the grid to the table held in T at that moment.
    /// </summary>
    public void StartGrid()
    {
        var C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.DateTime;
        C1.Header = "Date";
        C1.Footer = "";
        C1.FieldName = "DATE";
        C1.FormatString = Settings.Global.DateFormatString;
        SNOGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.String;
        C1.Header = "Type";
        C1.ToolTip = "Document Type";
        C1.Footer = "";
        C1.FieldName = "DTYPE";
        SNOGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.String;
        C1.Header = "Number";
        C1.Footer = "";
        C1.FieldName = "NUMBER";
        SNOGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.String;
        C1.Header = "Particulars";
        C1.Footer = "";
        C1.FieldName = "NAME";
        C1.FillGrid = true;
        SNOGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.String;
        C1.Header = "Customer or Vendor";
        C1.Footer = "";
        C1.FieldName = "CUSTOMER";
        SNOGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.Decimal;
        C1.Header = "Quantity";
        C1.Footer = "";
        C1.FieldName = "QUANTITY";
        // Quantity uses the quantity format, while the money columns below use the number format.
        C1.FormatString = Settings.Global.QuantityFormat;
        C1.CoerceDecimal = Utility.CoerceDecimal;
        C1.HorizontalContentAlignment = HorizontalAlignment.Right;
        SNOGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.Decimal;
        C1.Header = "Amount";
        C1.Footer = "";
        C1.FieldName = "AMOUNT";
        C1.FormatString = Settings.Global.NumberFormat;
        C1.CoerceDecimal = Utility.CoerceDecimal;
        C1.HorizontalContentAlignment = HorizontalAlignment.Right;
        SNOGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.Decimal;
        C1.Header = "Discount";
        C1.Footer = "";
        C1.FieldName = "DISCOUNT";
        C1.FormatString = Settings.Global.NumberFormat;
        C1.CoerceDecimal = Utility.CoerceDecimal;
        C1.HorizontalContentAlignment = HorizontalAlignment.Right;
        SNOGrid.Columns.Add(C1);

        C1 = new DGridColumn(DGridColumnType.TextBox, SNOGrid);
        C1.DataType = DGridDataType.Decimal;
        C1.Header = "Net";
        C1.Footer = "";
        C1.FieldName = "NET";
        C1.FormatString = Settings.Global.NumberFormat;
        C1.CoerceDecimal = Utility.CoerceDecimal;
        C1.HorizontalContentAlignment = HorizontalAlignment.Right;
        SNOGrid.Columns.Add(C1);

        //Final
        SNOGrid.BrowseData = new BrowseTable(SNOGrid, T);
        SNOGrid.Start();
    }

    /// <summary>
    /// Returns true only when the item is found and its transactions are loaded. The window stays
    /// disabled with the wait indicator shown until the finally block restores it and closes the
    /// connection, whether or not the lookups succeed.
    /// </summary>
    public async Task<bool> GetDataAsync()
    {

        var Result = false;
        IsEnabled = false;
        Wait.StartWait();
        Message.Visibility = Visibility.Visible;
        SqlConnection Connection = null;
        try
        {
            Connection = await ConnectionString.GetConnectionAsync();

            var QueryString = "SELECT G.NAME AS GNAME, I.NAME AS INAME, I.CODE AS ICODE FROM ONEX.ITEM AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID WHERE I.ID = " + SNOId.ToString();
            var Command = new SqlCommand(QueryString, Connection);
            // Zero removes the time limit on both queries, since the same command object is reused
            // for the transaction query.
            Command.CommandTimeout = 0;
            var TableTemp = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
            // Exactly one matching item is required; zero or several rows raise the invalid serial
            // number error, which the catch below displays.
            if (TableTemp.Rows.Count == 1)
            {
                // A null name or code in the database would fail this cast, and the catch below
                // would report it.
                Goods.Text = (string)TableTemp.Rows[0]["GNAME"];
                SNO.Text = (string)TableTemp.Rows[0]["ICODE"];
                Command.CommandText = MiscellaneousSQL.SNOTransSQL(SNOId);
                TableTemp = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Rows go into the existing T rather than a new table, so the table bound to the
                // grid in StartGrid stays its data.
                Utility.CopyTable(TableTemp, T);
            }
            else
            {
                throw new DorlenoException("Invalid Serial Number !");
            }
            Result = true;
        }
        catch (Exception Ex)
        {
            Result = false;
            this.Invalidate();
            ExceptionMessage.ShowError(Ex, Title);
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }
        // Runs after the finally on both success and failure, so the grid is refreshed and focus
        // returns either way.
        SNOGrid.Reset();
        PushFocus();
        return Result;
    }

    /// <summary>
    /// Opens the selected transaction's document only when both TRANS and DOCUMENT are positive.
    /// For example, a row with TRANS 15 and DOCUMENT 3 views document 3 at transaction 15. The
    /// local T here shadows the table field.
    /// </summary>
    private void View_Click(object sender, RoutedEventArgs e)
    {
        if (SNOGrid.HasRows())
        {
            try
            {
                var DR1 = SNOGrid.GetCurrentDataRow();
                if (DR1 != null)
                {
                    var T = (int)DR1["TRANS"];
                    var D = (int)DR1["DOCUMENT"];
                    if (T > 0 && D > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(D), DocumentClass.Regular, T, this, true);
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
        // Focus goes back to the grid whether or not a document was opened.
        PushFocus();
    }
}
