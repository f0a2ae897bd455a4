/*
 * Totals balanced transactions of type 'R' per account over a chosen period, splitting each
 * account's sum into Amount, Returns and Notes columns and deriving a Total. Window_Loaded sets up
 * the location menu, the in-memory table T and the grid bound to it, then starts DrawPSAsync.
 * DrawPSAsync queries the database and hands the result to FillTable, which pivots it into T and
 * sets the column footers. The check boxes choose the document range and cash filter spliced into
 * the query text, while Location goes in as a parameter. FromDate and ToDate keep the period of
 * the last draw, and Transactions_Click opens the ledger for the selected account over that
 * period.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Dorleno.Locations;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for PSReport.xaml
    /// </summary>
    public partial class PSReport : Window
    {
        /// <summary>
        /// Holds one row per account with the six columns made in BuildTable; the grid browses this
        /// instance, so each draw clears and refills its rows rather than replacing the table.
        /// </summary>
        private DataTable T;
        /// <summary>
        /// Read from the date pickers at the start of each draw and reused by Transactions_Click,
        /// so the ledger follows the last drawn period rather than the pickers' current values.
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
                // Users without the ChangeLocation permission lose the location control, so their
                // report stays on the starting Location.
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                    ChangeLocation.Visibility = Visibility.Collapsed;
                AddContextMenu();
                // BuildTable must run before StartGrid, which binds the grid to T.
                BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            // Started outside the try so the first draw runs even if setup failed; the task is not
            // awaited, and DrawPSAsync catches and shows its own errors.
            _ = DrawPSAsync();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) => ConfirmClosing();

        private void Exit_Click(object sender, RoutedEventArgs e) => ConfirmClosing();

        public void ConfirmClosing()
        {
            // Any answer but Yes keeps the window open and returns focus to the grid.
            if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Close();
            else
                PushFocus();
        }

        public void PushFocus() => PSGrid.Focus();

        private void Change_Location(object sender, MouseButtonEventArgs e) => GetLocation();

        private void GetLocation()
        {
            // The current Location goes to the selection dialog through R, and the dialog writes
            // the chosen ID, name and Cancelled flag back into the same object.
            ReturnValue R = new ReturnValue();
            LocationSelection s = new LocationSelection();
            R.ID = Location;
            s.RetParams = R;
            s.Owner = this;
            s.ShowDialog();
            if (!R.Cancelled)
                SetLocation(R);
        }

        /// <summary>
        /// Only updates the field and the label; rows already in the grid stay until the next draw
        /// through Refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both items share Menu_Click, which tells them apart by their Tag strings; right-clicking
        /// ChangeLocation shows them.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter fc = new FontFamilyConverter();
            ContextMenu cM = new ContextMenu();
            MenuItem mI = new MenuItem();
            mI.Header = "Select a Location";
            mI.FontFamily = (System.Windows.Media.FontFamily)fc.ConvertFromString(CommonProperties.FontFamily);
            mI.Tag = "Select";
            mI.Click += new RoutedEventHandler(Menu_Click);
            cM.Items.Add(mI);
            mI = new MenuItem();
            mI.Header = "Select All Locations";
            mI.FontFamily = (System.Windows.Media.FontFamily)fc.ConvertFromString(CommonProperties.FontFamily);
            mI.Tag = "All";
            mI.Click += new RoutedEventHandler(Menu_Click);
            cM.Items.Add(mI);
            ChangeLocation.ContextMenu = cM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any other tag, here only "All", sets Location to 0 with the name "All".
            if ((string)((MenuItem)sender).Tag == "Select")
                GetLocation();
            else
            {
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        /// <summary>
        /// Disabling the whole window blocks further clicks, including a second Refresh, until
        /// StopWait runs in DrawPSAsync's finally block.
        /// </summary>
        public void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Collapsed;
            Message.Visibility = Visibility.Collapsed;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Column names must match those used by StartGrid, FillTable and Transactions_Click;
        /// ACCOUNT is kept for lookups but gets no grid column.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            DataColumn D = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(D);
            D = new DataColumn("NAME", typeof(string));
            T.Columns.Add(D);
            D = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(D);
            D = new DataColumn("RETURNS", typeof(decimal));
            T.Columns.Add(D);
            D = new DataColumn("NOTES", typeof(decimal));
            T.Columns.Add(D);
            D = new DataColumn("TOTAL", typeof(decimal));
            T.Columns.Add(D);
        }

        /// <summary>
        /// Only NAME and the four amount columns are shown; their footers start empty and FillTable
        /// fills them with the column sums.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Particulars";
            C.Footer = "T O T A L";
            C.FieldName = "NAME";
            C.FillGrid = true;
            PSGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Amount";
            C.Footer = "";
            C.FieldName = "AMOUNT";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            PSGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Returns";
            C.ToolTip = "Sales or Purchase Returns";
            C.Footer = "";
            C.FieldName = "RETURNS";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            PSGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Notes";
            C.ToolTip = "Debit or Credit Notes";
            C.Footer = "";
            C.FieldName = "NOTES";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            PSGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, PSGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Total";
            C.Footer = "";
            C.FieldName = "TOTAL";
            C.FormatString = Settings.Global.NumberFormat;
            C.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            PSGrid.Columns.Add(C);
            // T must already exist here, since the grid browses this table instance.
            PSGrid.BrowseData = new BrowseTable(PSGrid, T);
            PSGrid.Start();
        }

        /// <summary>
        /// Any of PAL, PCA or PCR checked selects document codes 4 to 6, otherwise codes 7 to 9;
        /// FillTable sends codes 4 and 7 to Amount, 5 and 9 to Returns and any other code to Notes.
        /// </summary>
        private string GetDocuments()
        {
            string Documents = "T.DOCUMENT >= 7 AND T.DOCUMENT <= 9";
            if ((bool)PAL.IsChecked || (bool)PCA.IsChecked || (bool)PCR.IsChecked)
                Documents = "T.DOCUMENT >= 4 AND T.DOCUMENT <= 6";
            return Documents;
        }

        /// <summary>
        /// Returns a WHERE clause on the account's CASH flag, or an empty string to keep all
        /// accounts; when one of PCA/SCA and one of PCR/SCR are both checked, the later test wins
        /// and only non-'Y' accounts remain.
        /// </summary>
        private string GetCash()
        {
            string CashItems = "";
            if ((bool)PCA.IsChecked || (bool)SCA.IsChecked)
                CashItems = " WHERE A.CASH = 'Y'";
            if ((bool)PCR.IsChecked || (bool)SCR.IsChecked)
                CashItems = " WHERE A.CASH != 'Y'";
            return CashItems;
        }

        /// <summary>
        /// Returns true only when the query and FillTable both finish; any failure, including an
        /// invalid period, is shown in a message and yields false.
        /// </summary>
        public async Task<bool> DrawPSAsync()
        {
            bool Complete = false;
            Status.Text = "";
            FromDate = From.Date.Value.GetJustDate();
            ToDate = To.Date.Value.GetJustDate();
            StartWait();
            SqlConnection Connection = null;
            try
            {
                // Clearing rows and footers before validation means a rejected period shows an
                // empty report rather than the previous one.
                T.Rows.Clear();
                PSGrid.GetColumn("AMOUNT").Footer = "";
                PSGrid.GetColumn("RETURNS").Footer = "";
                PSGrid.GetColumn("NOTES").Footer = "";
                PSGrid.GetColumn("TOTAL").Footer = "";
                // The period must run forward and stay within Settings.StartAllDate to
                // Settings.EndAllDate.
                if (FromDate > ToDate || FromDate < Settings.StartAllDate || ToDate > Settings.EndAllDate)
                    throw new DorlenoException("Invalid period !");
                Connection = await ConnectionString.GetConnectionAsync();
                // The inner query sums GETDOCAMOUNT per account and document code for the period.
                // Document range and cash filter come in as text from the check boxes, while dates
                // and location are parameters. With @LOCATION 0 the IIF yields 'Y' for every row,
                // so all locations count. Ordering by account name sets the row order FillTable
                // keeps.
                SqlCommand cmd = new SqlCommand("SELECT S.*, A.NAME FROM (SELECT T.ACCOUNT, T.DOCUMENT, SUM(ONEX.GETDOCAMOUNT(T.ID)) AS [AMOUNT] FROM ONEX.TRANS AS T WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND " + GetDocuments() + " AND T.DATE >= @BEGIN AND T.DATE <= @END AND IIF(@LOCATION > 0, IIF(T.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' GROUP BY T.ACCOUNT, T.DOCUMENT) AS S INNER JOIN ONEX.ACCOUNT AS A ON S.ACCOUNT = A.ID" + GetCash() + " ORDER BY A.NAME;", Connection);
                // A timeout of 0 lets the command run without a time limit, so a long period is
                // not cut off.
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@BEGIN", FromDate); cmd.Parameters.AddWithValue("@END", ToDate); cmd.Parameters.AddWithValue("@LOCATION", Location);
                // The connection is closed here and again in finally, which also covers a failure
                // before this line.
                var Data = await AsyncSQL.GetTable(new SqlDataAdapter(cmd)); ConnectionString.CloseConnection(Connection);
                FillTable(Data);
                Status.Text = Utility.GetUpdatedTime();
                Complete = true;
            }
            catch (Exception Ex) { Complete = false; ExceptionMessage.ShowError(Ex, Title); }
            finally { ConnectionString.CloseConnection(Connection); StopWait(); }
            // Runs after the finally, so the grid is reset and refocused whether or not the draw
            // succeeded.
            PSGrid.Reset();
            PushFocus();
            return Complete;
        }

        /// <summary>
        /// ST has one row per account and document code. The first pass adds one T row per distinct
        /// account in ST order, so every account the second pass looks up already exists and D is
        /// never left null.
        /// </summary>
        private void FillTable(DataTable ST)
        {
            foreach (DataRow Row in ST.Rows)
            {
                var Found = false;
                foreach (DataRow R in T.Rows)
                {
                    if ((int)R["ACCOUNT"] == (int)Row["ACCOUNT"])
                    {
                        Found = true;
                        break;
                    }
                }
                if (!Found)
                {
                    DataRow Rout = T.NewRow();
                    Rout["ACCOUNT"] = Row["ACCOUNT"];
                    Rout["NAME"] = Row["NAME"];
                    T.Rows.Add(Rout);
                }
            }
            foreach (DataRow R in ST.Rows)
            {
                DataRow D = null;
                foreach (DataRow Row in T.Rows)
                {
                    if ((int)Row["ACCOUNT"] == (int)R["ACCOUNT"])
                    {
                        D = Row;
                        break;
                    }
                }
                // ST is grouped by account and document, so each cell is written at most once per
                // draw.
                switch ((int)R["DOCUMENT"])
                {
                    case 4:
                    case 7:
                        {
                            D["AMOUNT"] = R["AMOUNT"];
                            break;
                        }
                    case 5:
                    case 9:
                        {
                            D["RETURNS"] = R["AMOUNT"];
                            break;
                        }
                    default:
                        {
                            D["NOTES"] = R["AMOUNT"];
                            break;
                        }
                }
            }
            // TOTAL is Amount minus Returns plus Notes, with empty cells counted as 0: Amount
            // 1000, Returns 150 and Notes empty give 850. The footers sum each column the same
            // way.
            decimal Amt = 0, Ret = 0, Note = 0, Total = 0;
            foreach (DataRow Row in T.Rows)
            {
                Row["TOTAL"] = ((Row["AMOUNT"] != DBNull.Value ? (decimal)Row["AMOUNT"] : 0) - (Row["RETURNS"] != DBNull.Value ? (decimal)Row["RETURNS"] : 0) + (Row["NOTES"] != DBNull.Value ? (decimal)Row["NOTES"] : 0));
                Amt += Row["AMOUNT"] != DBNull.Value ? (decimal)Row["AMOUNT"] : 0;
                Ret += Row["RETURNS"] != DBNull.Value ? (decimal)Row["RETURNS"] : 0;
                Note += Row["NOTES"] != DBNull.Value ? (decimal)Row["NOTES"] : 0;
                Total += Row["TOTAL"] != DBNull.Value ? (decimal)Row["TOTAL"] : 0;
            }
            PSGrid.GetColumn("AMOUNT").Footer = Amt.ToString(Settings.Global.NumberFormat);
            PSGrid.GetColumn("RETURNS").Footer = Ret.ToString(Settings.Global.NumberFormat);
            PSGrid.GetColumn("NOTES").Footer = Note.ToString(Settings.Global.NumberFormat);
            PSGrid.GetColumn("TOTAL").Footer = Total.ToString(Settings.Global.NumberFormat);
        }

        private void Refresh_Click(object sender, RoutedEventArgs e) => _ = DrawPSAsync();

        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            if (PSGrid.HasRows())
            {
                DataRow Row = PSGrid.GetCurrentDataRow();
                if (Row == null)
                    return;
                try
                {
                    Dorleno.FinancialReports.Ledger LS = new Dorleno.FinancialReports.Ledger();
                    LedgerParams LP = new LedgerParams();
                    LP.Ledger = false;
                    LP.Editable = false;
                    LP.Account = (int)Row["ACCOUNT"];
                    // NAME is trimmed before it becomes the ledger window's account name, and
                    // Ledger and Editable are both false for this view.
                    LP.AccountName = ((string)Row["NAME"]).Trim();
                    LP.Start = FromDate;
                    LP.End = ToDate;
                    LS.Params = LP;
                    LS.Owner = this;
                    LS.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }
    }
}
