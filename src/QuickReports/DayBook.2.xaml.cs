/*
 * Shows a day book: the user picks a period and either one document or all documents up to ID 9,
 * and each refresh rebuilds a server-side work table from the financial transactions, then reads
 * it back into the local DataTable that the custom grid browses. Window_Loaded must create that
 * table in BuildTable before StartGrid hands it to the grid; later refreshes only clear and refill
 * it and then reset the grid. The Started flag is shared by loading, refreshing and the grid's
 * after-paint callback, so the narration box stays empty while a refresh runs or after one fails.
 * The view action opens the source document of the current row's transaction.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.QuickReports
{
    public partial class DayBook : Window
    {
        #region FIELDS

        public DateTime FromDate, ToDate;

        /// <summary>
        /// Every refresh drops and recreates this table under the ONEX schema, and its name is
        /// concatenated straight into each SQL statement.
        /// </summary>
        public string Transactions = Utility.GetReportTableName("A");
        /// <summary>
        /// Created once in BuildTable and afterwards only cleared and refilled, so the BrowseTable
        /// built in StartGrid keeps pointing at the same object.
        /// </summary>
        private DataTable T;
        private ObservableCollection<Document> DocumentList;
        /// <summary>
        /// False while a refresh is running or after one has failed; GridAfterPaint checks it
        /// before reading the current row.
        /// </summary>
        public bool Started = false;
        #endregion

        #region CONSTRUCTOR

        public DayBook()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region EVENT HANDLERS

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DocumentList = new ObservableCollection<Document>();
                foreach (Document Doc in Settings.Documents)
                {
                    // Only document IDs up to 9 are offered, which matches the "<= 9" filter used
                    // for the all-documents choice in DrawDayBookAsync.
                    if (Doc.ID <= 9)
                    {
                        this.DocumentList.Add(Doc);
                    }
                }
                // The synthetic entry is appended last and selected by default; DrawDayBookAsync
                // recognises it by that last position, not by its ID of 0.
                this.DocumentList.Add(new Document() { ID = 0, Name = "All Documents" });
                this.Documents.ItemsSource = this.DocumentList;
                this.Documents.SelectedIndex = this.DocumentList.Count - 1;

                HelpBox.ToolTip = Document.GetVisuals();
                // Order matters: StartGrid passes T to the grid, so T must exist first.
                this.BuildTable();
                this.StartGrid();
            }
            catch (Exception Ex)
            {
                // After a load failure the error is shown, but Started is still set to true below.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            Started = true;
            PushFocus();
        }

        private void PushFocus()
        {
            DayBookGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void StartWait()
        {
            // The window is disabled until StopWait runs, so a second refresh cannot start while
            // one is in progress.
            Wait.StartWait();
            this.Message.Visibility = Visibility.Visible;
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            this.Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        #endregion

        #region EVENT PROCEDURES

        /// <summary>
        /// The ten columns match, by name and in order, the columns read back by the final SELECT
        /// in DrawDayBookAsync; TRANS and DOCUMENT are never displayed but ViewDocument needs them.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn DC = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(DC);

            DC = new DataColumn("DOCUMENT", typeof(int));
            T.Columns.Add(DC);

            DC = new DataColumn("SNO", typeof(int));
            T.Columns.Add(DC);

            DC = new DataColumn("DATE", typeof(DateTime));
            T.Columns.Add(DC);

            DC = new DataColumn("DTYPE", typeof(string));
            T.Columns.Add(DC);

            DC = new DataColumn("NUMBER", typeof(string));
            T.Columns.Add(DC);

            DC = new DataColumn("NAME", typeof(string));
            T.Columns.Add(DC);

            DC = new DataColumn("DEBIT", typeof(decimal));
            T.Columns.Add(DC);

            DC = new DataColumn("CREDIT", typeof(decimal));
            T.Columns.Add(DC);

            DC = new DataColumn("NARRATION", typeof(string));
            T.Columns.Add(DC);
        }

        public void StartGrid()
        {
            // Only six of T's columns get grid columns; narration is shown separately in the
            // Narration box by GridAfterPaint.
            DGridColumn C = new(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString,
            };
            DayBookGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE",
            };
            DayBookGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER",
            };
            DayBookGrid.Columns.Add(C);

            // The footer label sits beside the Debit and Credit footers, which DrawDayBookAsync
            // fills with totals after each refresh.
            C = new(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "T O T A L",
                FieldName = "NAME",
                FillGrid = true,
            };
            DayBookGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Debit",
                Footer = "",
                FieldName = "DEBIT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            DayBookGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Credit",
                Footer = "",
                FieldName = "CREDIT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            DayBookGrid.Columns.Add(C);

            DayBookGrid.BrowseData = new BrowseTable(DayBookGrid, T);
            DayBookGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);

            DayBookGrid.Start();
        }

        /// <summary>
        /// Runs after each grid paint. Because continuation lines of a transaction have NARRATION
        /// set to NULL, text appears only when the first line of a transaction is current.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            Narration.Text = "";
            if (Started && DayBookGrid.HasRows())
            {
                DataRow Current = DayBookGrid.GetCurrentDataRow();
                if (Current != null)
                {
                    Narration.Text = Current["NARRATION"] != DBNull.Value ? (string)Current["NARRATION"] : "";
                }
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is discarded; DrawDayBookAsync catches and shows its own errors.
            _ = DrawDayBookAsync();
        }

        /// <summary>
        /// TRANSORT is stored only to order rows: it drives the ROW_NUMBER numbering and the final
        /// ORDER BY.
        /// </summary>
        public string BuildTransTable()
        {
            return
            "CREATE TABLE ONEX." + Transactions + " " +
            "(" +
            "ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
            "TRANS INT DEFAULT 0, " +
            "DOCUMENT INT DEFAULT 0, " +
            "SNO INT DEFAULT 0, " +
            "TRANSORT VARCHAR(30) DEFAULT '', " +
            "DATE DATETIME, " +
            "NUMBER VARCHAR(20) DEFAULT '', " +
            "DTYPE CHAR(3) DEFAULT '', " +
            "NAME VARCHAR(50) DEFAULT '', " +
            "DEBIT DECIMAL(18,4) DEFAULT 0, " +
            "CREDIT DECIMAL(18,4) DEFAULT 0, " +
            "NARRATION VARCHAR(200) DEFAULT ''" +
            ")";
        }

        public async Task<bool> DrawDayBookAsync()
        {
            this.Started = false;
            Narration.Text = "";
            Status.Text = "";

            // Both dates are truncated with GetJustDate before validation and before being written
            // into the SQL.
            this.FromDate = From.Date!.Value.GetJustDate();
            this.ToDate = To.Date!.Value.GetJustDate();
            StartWait();

            SqlConnection Connection = null;
            try
            {
                T.Rows.Clear();
                // For example, From 10 March and To 5 March fails the first test; the exception
                // goes to the catch block below, so no table is touched.
                if (this.FromDate > this.To.Date || this.FromDate < Settings.StartAllDate || this.ToDate > Settings.EndAllDate)
                {
                    throw new DorlenoException("Invalid period !");
                }
                Connection = await ConnectionString.GetConnectionAsync();

                string Str = "IF OBJECT_ID('ONEX." + Transactions + "','U') IS NOT NULL DROP TABLE ONEX." + Transactions + "; ";

                SqlCommand Command = new SqlCommand(Str, Connection);
                // A timeout of zero lets the drop, create, insert and update statements run
                // without a time limit.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = BuildTransTable();
                await Command.ExecuteNonQueryAsync();

                // Only rows with TRANSTYPE 'R' inside the period are copied. ROW_NUMBER numbers
                // each transaction's lines by TRANSORT, starting at 1. The document filter becomes
                // "<= 9" when the last entry (All Documents) is selected, otherwise "= ID", for
                // example "= 3" for document 3.
                Str = "DECLARE @FROM DATETIME = " + this.FromDate.DateFromParts() + "; DECLARE @TO DATETIME = " + this.ToDate.DateFromParts() + "; " +
                      "INSERT INTO ONEX." + Transactions + " (TRANS, DOCUMENT, SNO, TRANSORT, DATE, NUMBER, DTYPE, NAME, DEBIT, CREDIT, NARRATION) " +
                      "SELECT F.TRANS, F.DOCUMENT, ROW_NUMBER() OVER(PARTITION BY F.TRANS ORDER BY F.TRANSORT) AS SNO, F.TRANSORT, F.DATE, F.NUMBER, D.DTYPE, ONEX.GETACCOUNT(F.ACCOUNT) AS NAME, F.DEBIT, F.CREDIT, T.NARRATION " +
                      "FROM ONEX.FINTRANS AS F INNER JOIN ONEX.DOCUMENT AS D ON F.DOCUMENT = D.ID INNER JOIN ONEX.TRANSINFO AS T ON F.TRANS = T.TRANS " +
                      "WHERE F.TRANSTYPE = 'R' AND F.DATE >= @FROM AND F.DATE <= @TO AND F.DOCUMENT " + ((this.Documents.SelectedIndex == DocumentList.Count - 1) ? "<= 9" : "= " + ((Document)this.Documents.SelectedValue).ID.ToString()) + ";";

                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();

                // Blanks the header fields on continuation lines: in a three-line transaction, SNO
                // 1 keeps its date, type, number and narration, while SNO 2 and 3 show only
                // account and amounts.
                Str = "UPDATE ONEX." + Transactions + " SET DATE = NULL, DTYPE = NULL, NUMBER = NULL, NARRATION = NULL WHERE SNO > 1;";
                Command.CommandText = Str;
                await Command.ExecuteNonQueryAsync();

                // Rows are returned ordered by TRANSORT, with SNO breaking ties.
                Str = "SELECT TRANS, DOCUMENT, SNO, DATE, DTYPE, NUMBER, NAME, DEBIT, CREDIT, NARRATION FROM ONEX." + Transactions + " ORDER BY TRANSORT, SNO;";
                Command.CommandText = Str;

                // The result is copied into the existing T rather than replacing it, so the grid's
                // BrowseTable still sees the new rows.
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);

                // Totals are added up before zero amounts are blanked. For example, two rows with
                // debit 100/0 and credit 0/100 give footers of 100 and 100, and the zero cells
                // then display as empty.
                decimal Debit = 0, Credit = 0;
                foreach (DataRow DR in T.Rows)
                {
                    Debit += (decimal)DR["DEBIT"];
                    Credit += (decimal)DR["CREDIT"];

                    if ((decimal)DR["DEBIT"] == 0)
                        DR["DEBIT"] = DBNull.Value;

                    if ((decimal)DR["CREDIT"] == 0)
                        DR["CREDIT"] = DBNull.Value;
                }

                this.DayBookGrid.GetColumn("DEBIT").Footer = Debit.ToString(Settings.Global.NumberFormat);
                this.DayBookGrid.GetColumn("CREDIT").Footer = Credit.ToString(Settings.Global.NumberFormat);

                Status.Text = Utility.GetUpdatedTime();
                this.Started = true;
            }
            catch (Exception Ex)
            {
                this.Started = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                // This runs on success and on failure alike, including a period that failed
                // validation before any connection was opened.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // The reset comes after the finally block, so the grid repaints from the refilled T
            // with Started already final, and narration is shown only after a successful refresh.
            DayBookGrid.Reset();
            PushFocus();

            // True only when every step of the refresh completed.
            return Started;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            ViewDocument();
        }

        private void ViewDocument()
        {
            if (DayBookGrid.HasRows())
            {
                try
                {
                    DataRow Current = DayBookGrid.GetCurrentDataRow();

                    int Trans = (int)Current["TRANS"];
                    int DocumentID = (int)Current["DOCUMENT"];

                    // Only rows with positive transaction and document IDs open a view; casting
                    // errors and viewer errors are reported by the catch below.
                    if (Trans > 0 && DocumentID > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            // Focus returns to the grid whether or not a document was opened.
            PushFocus();
        }

        #endregion
    }
}
