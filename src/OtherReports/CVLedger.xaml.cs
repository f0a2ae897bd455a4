/*
 * Shows one customer's or vendor's financial transactions between two dates in a grid, with
 * opening and closing balances when the party has a control account. Window_Loaded sets the period
 * from settings and builds the grid columns and browse source. If People was set before the window
 * loaded, it then loads that party and draws the report. DrawReportAsync checks the inputs,
 * converts both dates to sort strings held in FromSQL and ToSQL, and reads the balances. It then
 * replaces the grid's WHERE clause through GetFilter and reloads the grid, so the date bounds in
 * the filter are meaningful only after one successful draw.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Data.SqlClient;
namespace Dorleno.OtherReports
{
    public partial class CVLedger : Window
    {
        /// <summary>
        /// ID of the party to open the window with; it is read only in Window_Loaded, so it must be
        /// set before the window loads, and 0 means nothing is drawn on load.
        /// </summary>
        public int People = 0;
        /// <summary>
        /// Set true at the end of Window_Loaded, whether or not loading raised an error.
        /// </summary>
        public bool Started = false;
        /// <summary>
        /// Date-sort strings returned by ONEX.GETDATESORT in DrawReportAsync; GetFilter embeds them
        /// as they stand, including before the first draw.
        /// </summary>
        public string FromSQL = "";
        public string ToSQL = "";
        /// <summary>
        /// Key under which the WHERE clause is registered with the browse source in StartGrid and
        /// later replaced through AddWhere.
        /// </summary>
        public string FilterString = "CVF";
         
        public CVLedger()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HelpBox.ToolTip = Document.GetVisuals();
            try
            {
                // The period defaults to the global start and end dates from Settings.
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Settings.EndDate;
                // The grid must be built before DrawReportAsync, which calls AddWhere and Reset on
                // it.
                StartGrid();
                if (People > 0)
                {
                    Customer.ID = People;
                    Customer.ReadData();
                    // Not awaited, so loading finishes and focus moves while the query runs;
                    // DrawReportAsync shows its own errors.
                    DrawReportAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            Started = true;
            PushFocus();
        }
        public void PushFocus()
        {
            CVGrid.Focus();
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
        /// Closes only on a Yes answer; on No the window stays open and focus returns to the grid.
        /// </summary>
        public void ExitWindow()
        {
            string msg= "Are you sure you want to exit !";
            if ((AlertBox.MessageBoxEx(Title + "\n" + msg, Title, MessageBoxButton.YesNo, MessageBoxImage.Question)) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }
        public void StartGrid()
        {
            // Columns appear in the order they are added; FieldName names the column read from
            // ONEX.FINTRANS.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            CVGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Document Type";
            Column.Footer = "";
            Column.FieldName = "DTYPE";
            // Function supplies a SQL expression whose alias matches FieldName, here deriving the
            // type text from the DOCUMENT value.
            Column.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
            CVGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            CVGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "PART";
            Column.Function = "ONEX.GETPARTICULARSEX (TRANS, ACCOUNT, OACCOUNT, DOCUMENT) AS PART";
            CVGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Debit";
            Column.Footer = "";
            Column.FieldName = "DEBIT";
            Column.Width = 108;
            Column.FormatString = Settings.Global.NumberFormat;
            // Debit and Credit share the same width, number format, decimal coercion and right
            // alignment.
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Credit";
            Column.Footer = "";
            Column.FieldName = "CREDIT";
            Column.Width = 108;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Narration";
            Column.Footer = "";
            Column.FieldName = "NARRATION";
            CVGrid.Columns.Add(Column);
            // Hidden sort column, so rows are ordered by TRANSORT rather than by any visible
            // column.
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "TRANSORT";
            Column.IsSortColumn = true;
            Column.Hidden = true;
            CVGrid.Columns.Add(Column);
            // DOCUMENT and TRANS are hidden but are read by View_Click to open the selected entry.
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "DOC";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "TRANS";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CVGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden primary key identifying each grid row.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CVGrid.Columns.Add(Column);
            // The filter is registered here with FromSQL and ToSQL as initialised; DrawReportAsync
            // replaces it under the same key once real bounds exist.
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            keyValuePairs.Add(FilterString, GetFilter());
            CVGrid.BrowseData = new SQLBrowse(CVGrid, ConnectionString.Database, "ONEX.FINTRANS", null, keyValuePairs);
            CVGrid.Start();
        }
        public string GetFilter()
        {
            // Keeps rows for the selected party with DOCUMENT up to 9, DATESORT inside both bounds
            // inclusive, and TRANSTYPE 'R'; for example Customer.ID 42 gives "SUBACCOUNT = 42 AND
            // DOCUMENT <= 9 AND ...".
            return "SUBACCOUNT = " + Customer.ID.ToString() + " AND DOCUMENT <= 9 AND DATESORT >= '" + FromSQL + "' AND DATESORT <= '" + ToSQL + "' AND TRANSTYPE = 'R'";
        }
        private void View_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing but refocus when the grid is empty.
            if (CVGrid.HasRows())
            {
                try
                {
                    int TRANS = 0;
                    int DOCUMENT = 0;
                    // A missing TRANS or DOCUMENT value raises DataReadError, which the catch
                    // below shows to the user.
                    FieldValue Field = CVGrid.GetCurrentFieldValue("TRANS");
                    if (Field.Present)
                    {
                        TRANS = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Field = CVGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Field.Present)
                    {
                        DOCUMENT = (int)Field.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Rows where either value is 0 are skipped without a message.
                    if (TRANS > 0 && DOCUMENT > 0)
                    {
                        Document Doc = Document.GetDocument(DOCUMENT);
                        DocumentView.ViewDocument(Doc, DocumentClass.Regular, TRANS, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited; the window stays disabled until the draw finishes.
            DrawReportAsync();
        }
        public async Task<bool> DrawReportAsync()
        {
            bool Result = false;
            // The window is disabled and the wait indicator shown for the whole query; the finally
            // block restores both on every path.
            IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection? Connection = null;
            try
            {
                // Validation failures throw into the catch, so the message is shown, Result stays
                // false and the grid filter is left unchanged.
                if (Customer.ID == 0)
                {
                    throw new DorlenoException("Please select a Customer or Vendor !");
                }
                // Compares calendar dates only, so From equal to To is a valid one-day period.
                if (From.Date.Value.Date.GetJustDate() > To.Date.Value.Date.GetJustDate())
                {
                    throw new DorlenoException("Invalid Period !");
                }
                // The balance panels are shown only for parties with a control account, matching
                // the balance block below.
                OpenPanel.Visibility = Customer.ControlAccount > 0 ? Visibility.Visible : Visibility.Collapsed;
                ClosePanel.Visibility = Customer.ControlAccount > 0 ? Visibility.Visible : Visibility.Collapsed;
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);
                // A timeout of 0 lets the command wait without limit.
                Command.CommandTimeout = 0;
                Command.CommandText = "SELECT ONEX.GETDATESORT(@DATE);";
                Command.Parameters.AddWithValue("@DATE", From.Date.Value.Date.GetJustDate());
                object? Result0 = await Command.ExecuteScalarAsync();
                FromSQL = (string)Result0!;
                // The same command is reused; Parameters[0] is @DATE, so only its value changes
                // for the To date.
                Command.Parameters[0].Value = To.Date.Value.Date.GetJustDate();
                Result0 = await Command.ExecuteScalarAsync();
                ToSQL = (string)Result0!;
                if (Customer.ControlAccount > 0)
                {
                    Command.CommandText = "SELECT ONEX.PEOPLEBALANCE(@ID, @DATE);";
                    // @ID is added after @DATE, so Parameters[0] still refers to @DATE in the two
                    // balance queries.
                    Command.Parameters.AddWithValue("@ID", Customer.ID);
                    // The opening balance is taken at the day before From; for a period starting
                    // on the 10th, it is the balance at the end of the 9th.
                    Command.Parameters[0].Value = From.Date.Value.Date.AddDays(-1).GetJustDate();
                    decimal Open = (decimal)(await Command.ExecuteScalarAsync())!;
                    // Non-negative balances show as Dr.; negative ones show their absolute value
                    // as Cr., so -1500 appears as 1500 Cr.
                    if (Open >= 0)
                    {
                        Opening.Content = Open.ToString(Settings.Global.NumberFormat);
                        OSide.Text = "Dr.";
                    }
                    else
                    {
                        Opening.Content = Math.Abs(Open).ToString(Settings.Global.NumberFormat);
                        OSide.Text = "Cr.";
                    }
                    // The closing balance is taken at the To date itself, inclusive.
                    Command.Parameters[0].Value = To.Date.Value.Date.GetJustDate();
                    decimal Close = (decimal)(await Command.ExecuteScalarAsync())!;
                    if (Close >= 0)
                    {
                        Closing.Content = Close.ToString(Settings.Global.NumberFormat);
                        CSide.Text = "Dr.";
                    }
                    else
                    {
                        Closing.Content = Math.Abs(Close).ToString(Settings.Global.NumberFormat);
                        CSide.Text = "Cr.";
                    }
                }
                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Collapsed;
                IsEnabled = true;
            }
            // The filter is rebuilt only after a successful draw and after the connection is
            // closed, so it carries the new FromSQL and ToSQL.
            if (Result == true)
            {
                string Filter = GetFilter();
                if (!string.IsNullOrEmpty(Filter))
                {
                    CVGrid.AddWhere(FilterString, Filter);
                }
                // Reset reloads the grid with the replaced WHERE clause.
                CVGrid.Reset();
                // Shows when the data was last refreshed.
                Updated.Text = Utility.GetUpdatedTime();
            }
            PushFocus();
            return Result;
        }
    }
}
