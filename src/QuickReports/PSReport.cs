/*
 * Builds a per-account summary of sales or purchase postings for a date range and location, split
 * into amount, returns and notes, with a computed total per row and footer totals. On load the
 * window sets up its location menu, builds the in-memory table T, binds the grid to it and then
 * starts DrawPSAsync. DrawPSAsync reads the period, the location and the checked radio button,
 * runs one grouped SQL query, and hands the rows to FillTable, which pivots them into T. FromDate,
 * ToDate and Location are shared fields: the draw sets or reads them, and Transactions_Click
 * reuses them to open a ledger for the selected account.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

namespace Dorleno.QuickReports
{
    public partial class PSReport : Window
    {
        /// <summary>
        /// Backing table for the grid, with one row per account. BuildTable creates it once and
        /// each redraw clears it rather than replacing it, so the same instance handed to
        /// BrowseTable in StartGrid stays in use.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Period of the last draw, copied from the date boxes at the start of DrawPSAsync.
        /// Transactions_Click uses these fields, so a date changed without refreshing does not
        /// reach the ledger.
        /// </summary>
        private DateTime FromDate, ToDate;
        public int Location = Settings.Location;

        public PSReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Users without the change-location permission get no selector, so Location keeps
                // its starting value unless the context menu is reached another way.
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                {
                    ChangeLocation.Visibility = Visibility.Collapsed;
                }

                AddContextMenu();
                // BuildTable must run before StartGrid, because StartGrid binds the grid to T.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // This call is outside the try block and is not awaited, so Loaded returns while the
            // query runs.
            DrawPSAsync();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        public void ConfirmClosing()
        {
            // Only an explicit Yes closes the window; any other answer returns focus to the grid.
            var result = AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning, false);
            if (result == MessageBoxResult.Yes)
            {
                Close();
                return;
            }
            PushFocus();
        }

        public void PushFocus()
        {
            PSGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            // The current location goes in through R.ID, and the dialog answers through the same
            // object. Nothing changes when it reports Cancelled.
            ReturnValue R = new ReturnValue();
            Locations.LocationSelection LL = new Locations.LocationSelection();
            R.ID = Location;
            LL.RetParams = R;
            LL.Owner = this;
            LL.ShowDialog();
            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        public void SetLocation(ReturnValue R)
        {
            // This only updates the field and the label; the grid keeps its rows until the next
            // DrawPSAsync.
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        private void AddContextMenu()
        {
            // Both items share Menu_Click and are told apart by their Tag.
            System.Windows.Media.FontFamilyConverter FC = new System.Windows.Media.FontFamilyConverter();
            ContextMenu CM = new ContextMenu();

            MenuItem MI = new MenuItem();
            MI.Header = "Select a Location";
            MI.FontFamily = (System.Windows.Media.FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "Select";
            MI.Click += new RoutedEventHandler(Menu_Click);
            CM.Items.Add(MI);

            MI = new MenuItem();
            MI.Header = "Select All Locations";
            MI.FontFamily = (System.Windows.Media.FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            MI.Tag = "All";
            MI.Click += new RoutedEventHandler(Menu_Click);
            CM.Items.Add(MI);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // 'Select' opens the location dialog. Any other tag (only 'All' is added) sets ID 0,
            // which the query treats as no location filter.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
                return;
            }

            ReturnValue R = new ReturnValue();
            R.ID = 0;
            R.Name = "All";
            SetLocation(R);
        }

        public void StartWait()
        {
            // Disabling the whole window blocks Refresh and other input while a query runs.
            // StopWait, called from DrawPSAsync's finally block, undoes each step.
            Wait.Visibility = Visibility.Visible;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Collapsed;
            Message.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        public void BuildTable()
        {
            // Column names must match the FieldName values in StartGrid and the names FillTable
            // writes. AMOUNT, RETURNS, NOTES and TOTAL stay DBNull until filled.
            T = new DataTable();
            DataColumn DC = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(DC);
            DC = new DataColumn("NAME", typeof(string));
            T.Columns.Add(DC);
            DC = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(DC);
            DC = new DataColumn("RETURNS", typeof(decimal));
            T.Columns.Add(DC);
            DC = new DataColumn("NOTES", typeof(decimal));
            T.Columns.Add(DC);
            DC = new DataColumn("TOTAL", typeof(decimal));
            T.Columns.Add(DC);
        }

        public void StartGrid()
        {
            DGridColumn GC = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            GC.DataType = DGridDataType.String;
            GC.Header = "Particulars";
            // Only the first column's footer carries a label. The numeric footers start empty and
            // FillTable sets them after each successful draw.
            GC.Footer = "T O T A L";
            GC.FieldName = "NAME";
            GC.FillGrid = true;
            PSGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Amount";
            GC.Footer = "";
            GC.FieldName = "AMOUNT";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            PSGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Returns";
            GC.ToolTip = "Sales or Purchase Returns";
            GC.Footer = "";
            GC.FieldName = "RETURNS";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            PSGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Notes";
            GC.ToolTip = "Debit or Credit Notes";
            GC.Footer = "";
            GC.FieldName = "NOTES";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            PSGrid.Columns.Add(GC);

            GC = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            GC.DataType = DGridDataType.Decimal;
            GC.Header = "Total";
            GC.Footer = "";
            GC.FieldName = "TOTAL";
            GC.FormatString = Settings.Global.NumberFormat;
            GC.CoerceDecimal = Utility.CoerceDecimal;
            GC.HorizontalContentAlignment = HorizontalAlignment.Right;
            PSGrid.Columns.Add(GC);

            // The grid reads its rows from T, which DrawPSAsync refills before calling
            // PSGrid.Reset.
            PSGrid.BrowseData = new BrowseTable(PSGrid, T);
            PSGrid.Start();
        }

        private string GetDocuments()
        {
            // The default is the 7–9 document range, and any purchase option switches to 4–6. The
            // text is inserted into the SQL as is, and FillTable's switch expects codes from one
            // of these two ranges.
            string Condition = "T.DOCUMENT >= 7 AND T.DOCUMENT <= 9";

            if (PAL.IsChecked.GetValueOrDefault() || PCA.IsChecked.GetValueOrDefault() || PCR.IsChecked.GetValueOrDefault())
            {
                Condition = "T.DOCUMENT >= 4 AND T.DOCUMENT <= 6";
            }
            return Condition;
        }

        private string GetCash()
        {
            // This stays empty for the two 'All' options, so no cash filter is added. Otherwise
            // the text starts with WHERE and is appended straight after the outer join on
            // ONEX.ACCOUNT. It filters on that account's CASH flag: 'Y' for the cash options and
            // anything else for the credit options.
            string CashCondition = "";

            if (PCA.IsChecked.GetValueOrDefault() || SCA.IsChecked.GetValueOrDefault())
            {
                CashCondition = " WHERE A.CASH = 'Y'"; // = cash
            }
            if (PCR.IsChecked.GetValueOrDefault() || SCR.IsChecked.GetValueOrDefault())
            {
                CashCondition = " WHERE A.CASH != 'Y'"; // != cash
            }
            return CashCondition;
        }

        public async Task<bool> DrawPSAsync()
        {
            bool Success = false;

            Status.Text = "";
            // The dates are stored before validation, so the fields describe the last attempted
            // draw even when it fails.
            FromDate = From.Date.Value.GetJustDate();
            ToDate = To.Date.Value.GetJustDate();

            StartWait();

            Microsoft.Data.SqlClient.SqlConnection Connection = null;

            try
            {
                // T is emptied before the period check, so an invalid period leaves an empty grid
                // along with the error message.
                T.Rows.Clear();
                PSGrid.GetColumn("AMOUNT").Footer = "";
                PSGrid.GetColumn("RETURNS").Footer = "";
                PSGrid.GetColumn("NOTES").Footer = "";
                PSGrid.GetColumn("TOTAL").Footer = "";
                // This rejects a reversed range and anything outside Settings.StartAllDate to
                // Settings.EndAllDate. The throw lands in the catch below.
                if (FromDate > ToDate || FromDate < Settings.StartAllDate || ToDate > Settings.EndAllDate)
                {
                    throw new DorlenoException("Invalid period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();

                // Per-row sign: documents 4, 6 and 9 use CREDIT - DEBIT, and all others use DEBIT
                // - CREDIT. For example, a document 4 row with credit 500 and debit 0 gives 500,
                // and a document 7 row with debit 500 and credit 0 also gives 500.
                string Expression = "IIF(T.DOCUMENT = 4 OR T.DOCUMENT = 6 OR T.DOCUMENT = 9, CREDIT - DEBIT, DEBIT - CREDIT)";

                // The inner query sums that figure per account and document within the period. It
                // keeps only rows with T.TYPE 'R' and T.BALANCE 'Y' whose F.TYPE is 'P' or whose
                // account has CASH 'Y'. The location test passes every row when @LOCATION is 0.
                // The outer join attaches the account name and applies the optional cash filter,
                // and ordering by name fixes the row order in T.
                string PrimarySQL = "SELECT S.*, A.NAME " +
                    "FROM (SELECT F.ACCOUNT, F.DOCUMENT, SUM(" + Expression + ") AS AMOUNT " +
                    "FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID " +
                    "INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID "+
                    "WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' " +
                    "AND " + GetDocuments() + " " +
                    "AND T.DATE >= @BEGIN AND T.DATE <= @END " +
                    "AND IIF(@LOCATION > 0, IIF(T.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' " +
                    "AND (F.TYPE = 'P' OR A.CASH = 'Y') " +
                    "GROUP BY F.ACCOUNT, F.DOCUMENT) AS S " +
                    "INNER JOIN ONEX.ACCOUNT AS A ON S.ACCOUNT = A.ID" + GetCash() + " " +
                    "ORDER BY A.NAME;";

                var Command = new Microsoft.Data.SqlClient.SqlCommand(PrimarySQL, Connection);
                // A value of 0 removes the command timeout, so a long period waits for the server
                // instead of failing.
                Command.CommandTimeout = 0;
                Command.Parameters.AddWithValue("@BEGIN", FromDate);
                Command.Parameters.AddWithValue("@END", ToDate);
                Command.Parameters.AddWithValue("@LOCATION", Location);

                var ST = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(Command));
                ConnectionString.CloseConnection(Connection);

                FillTable(ST);

                // The refresh time is shown only after a successful fill.
                Status.Text = Utility.GetUpdatedTime();
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // This runs on both paths. It releases the connection when the query fails before
                // the earlier close, and it always re-enables the window.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // Reset runs after both success and failure, so the grid shows T whether it is empty
            // or filled.
            PSGrid.Reset();
            PushFocus();
            return Success;
        }

        private void FillTable(DataTable ST)
        {
            // Fill T from ST (SALES / RETURNS / NOTES)

            foreach (DataRow DR in ST.Rows)
            {
                // First pass: adds one T row per distinct account, in the order the query returned
                // them (by name). Lookups are linear scans of T.
                bool Found = false;
                foreach (DataRow DU in T.Rows)
                {
                    if ((int)DU["ACCOUNT"] == (int)DR["ACCOUNT"])
                    {
                        Found = true;
                        break;
                    }
                }
                if (!Found)
                {
                    DataRow Add = T.NewRow();
                    Add["ACCOUNT"] = DR["ACCOUNT"];
                    Add["NAME"] = DR["NAME"];
                    T.Rows.Add(Add);
                }
            }

            foreach (DataRow DR in ST.Rows)
            {
                // Second pass: the query groups by account and document, so each source row fills
                // one cell. Codes 4 and 7 go to AMOUNT, 5 and 9 go to RETURNS, and the rest (6 and
                // 8 in the two ranges) go to NOTES. CurrentRow is always found, because the first
                // pass added every account.
                DataRow CurrentRow = null;
                foreach (DataRow DR1 in T.Rows)
                {
                    if ((int)DR1["ACCOUNT"] == (int)DR["ACCOUNT"])
                    {
                        CurrentRow = DR1;
                        break;
                    }
                }

                switch ((int)DR["DOCUMENT"])
                {

                    case 4:
                    case 7:

                        CurrentRow["AMOUNT"] = DR["AMOUNT"];
                        break;

                    case 5:
                    case 9:

                        CurrentRow["RETURNS"] = DR["AMOUNT"];
                        break;

                    default:

                        CurrentRow["NOTES"] = DR["AMOUNT"];
                        break;
                }
            }

            // Empty cells count as 0. The row total is AMOUNT - RETURNS + NOTES, so amount 1000,
            // returns 150 and notes 20 give 870. The footer sums accumulate the same values.
            decimal Amount = 0, Returns = 0, Notes = 0, Total = 0;
            foreach (DataRow DR in T.Rows)
            {
                DR["TOTAL"] = ((DR["AMOUNT"] != DBNull.Value ? (decimal)DR["AMOUNT"] : 0) -
                                (DR["RETURNS"] != DBNull.Value ? (decimal)DR["RETURNS"] : 0) +
                                (DR["NOTES"] != DBNull.Value ? (decimal)DR["NOTES"] : 0));

                Amount += DR["AMOUNT"] != DBNull.Value ? (decimal)DR["AMOUNT"] : 0;
                Returns += DR["RETURNS"] != DBNull.Value ? (decimal)DR["RETURNS"] : 0;
                Notes += DR["NOTES"] != DBNull.Value ? (decimal)DR["NOTES"] : 0;
                Total += DR["TOTAL"] != DBNull.Value ? (decimal)DR["TOTAL"] : 0;
            }

            // Footers use the same number format as the cells.
            PSGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
            PSGrid.GetColumn("RETURNS").Footer = Returns.ToString(Settings.Global.NumberFormat);
            PSGrid.GetColumn("NOTES").Footer = Notes.ToString(Settings.Global.NumberFormat);
            PSGrid.GetColumn("TOTAL").Footer = Total.ToString(Settings.Global.NumberFormat);
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // This call is not awaited; StartWait keeps the window disabled until the draw
            // finishes.
            DrawPSAsync();
        }

        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            // With no rows or no current row, this only returns focus to the grid.
            if (PSGrid.HasRows())
            {
                DataRow DR = PSGrid.GetCurrentDataRow();
                if (DR != null)
                {
                    try
                    {
                        // The period comes from the fields set by the last draw rather than from
                        // the date boxes, so the ledger covers the figures on screen. Ledger and
                        // Editable are both passed as false.
                        LedgerParams P = new LedgerParams
                        {
                            Ledger = false,
                            Editable = false,
                            Account = (int)DR["ACCOUNT"],
                            AccountName = ((string)DR["NAME"]).Trim(),
                            Start = FromDate,
                            End = ToDate
                        };

                        FinancialReports.Ledger LD = new FinancialReports.Ledger
                        {
                            Params = P,
                            Owner = this
                        };

                        LD.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
            // Focus returns to the grid whether or not a ledger was opened.
            PushFocus();
        }
    }
}
