/*
 * Builds a day book of ledger postings for a chosen period and document filter. On load it fills
 * the document picker, creates the DataTable T and binds it to grid columns. Refresh rebuilds a
 * work table ONEX.{Transactions} on the server from FINTRANS, numbers each transaction's lines and
 * blanks header fields after the first line, then copies the result into T and sets the totals.
 * The Started flag gates narration display, so GridAfterPaint reads rows only after a load has
 * finished.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Dorleno.QuickReports
{
    public partial class DayBook
    {
        /// <summary>
        /// Name of the work table under the ONEX schema; it is dropped and recreated on every
        /// refresh.
        /// </summary>
        public string Transactions = Utility.GetReportTableName("A");
        public DateTime FromDate;
        public DateTime ToDate;
        /// <summary>
        /// The one table bound to the grid in StartGrid; later loads clear and refill it rather
        /// than replace it, so the grid's binding stays valid.
        /// </summary>
        private DataTable T;
        private ObservableCollection<Document> DocumentList;
        /// <summary>
        /// False while a load runs or after a failed one; GridAfterPaint shows narration only when
        /// this is true.
        /// </summary>
        public bool Started;

        public DayBook()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only documents with ID up to 9 are offered, followed by an "All Documents" entry
                // with ID 0 that is added last and selected by default. DrawDayBookAsync
                // recognises "all" by that last index, not by the ID.
                DocumentList = new ObservableCollection<Document>();
                foreach (Document D in Settings.Documents)
                {
                    if (D.ID <= 9)
                    {
                        DocumentList.Add(D);
                    }
                }
                DocumentList.Add(new Document { ID = 0, Name = "All Documents" });
                Documents.ItemsSource = DocumentList;
                Documents.SelectedIndex = DocumentList.Count - 1;
                HelpBox.ToolTip = Document.GetVisuals();
                // BuildTable must run before StartGrid, because StartGrid binds T to the grid.
                BuildTable();
                StartGrid();

            }
            catch (Exception Ex)
            {
                // On a setup failure the window is invalidated and the error shown, and Started is
                // still set to true below.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            Started = true;
            PushFocus();
        }

        private void PushFocus()
        {
            DayBookGrid.Focus();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disables the whole window during a query, so no second refresh or view can start until
        /// StopWait runs in DrawDayBookAsync's finally block.
        /// </summary>
        public void StartWait()
        {
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            Cursor = System.Windows.Input.Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Column names and types match the final SELECT in DrawDayBookAsync and the grid field
        /// names. DATE, DTYPE, NUMBER and NARRATION hold nulls on continuation lines.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            DataColumn DC = new("TRANS", typeof(int));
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

        /// <summary>
        /// Particulars fills the spare width and carries the total label. The debit and credit
        /// footers start empty and are overwritten with totals after each load.
        /// </summary>
        public void StartGrid()
        {

            DGridColumn Column = new(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            DayBookGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE"
            };
            DayBookGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            DayBookGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "T O T A L",
                FieldName = "NAME",
                FillGrid = true
            };
            DayBookGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Debit",
                Footer = "",
                FieldName = "DEBIT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            DayBookGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, DayBookGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Credit",
                Footer = "",
                FieldName = "CREDIT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            DayBookGrid.Columns.Add(Column);

            DayBookGrid.BrowseData = new BrowseTable(DayBookGrid, T);
            DayBookGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            DayBookGrid.Start();
        }

        /// <summary>
        /// Clears narration first, so no stale text stays when there are no rows or no current row.
        /// Narration is kept only on a transaction's first line, so selecting a later line of the
        /// same voucher shows nothing.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            Narration.Text = "";
            if (Started == true && DayBookGrid.HasRows())
            {
                DataRow DR = DayBookGrid.GetCurrentDataRow();
                if (DR != null)
                {
                    Narration.Text = DR["NARRATION"] != DBNull.Value ? (string)DR["NARRATION"] : "";
                }
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited, because DrawDayBookAsync catches and shows its own
            // errors.
            DrawDayBookAsync();
        }

        public string BuildTransTable()
        {
            // TRANSORT exists in the work table only to order rows and is not read back into T.
            return $"CREATE TABLE ONEX.{Transactions} (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, SNO INT DEFAULT 0, TRANSORT VARCHAR(30) DEFAULT '', DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', DTYPE CHAR(3) DEFAULT '', NAME VARCHAR(50) DEFAULT '', DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0, NARRATION VARCHAR(200) DEFAULT '')";
        }

        public async Task<bool> DrawDayBookAsync()
        {
            // Clearing Started first stops GridAfterPaint from reading rows while T is being
            // cleared and refilled.
            Started = false;
            Narration.Text = "";
            Status.Text = "";
            FromDate = From.Date!.Value.GetJustDate();
            ToDate = To.Date!.Value.GetJustDate();
            StartWait();
            SqlConnection Connection = null;
            try
            {
                T.Rows.Clear();

                // The period must not run backwards and must lie within Settings.StartAllDate and
                // Settings.EndAllDate. A DorlenoException ends the load through the catch below.
                if (FromDate > To.Date || FromDate < Settings.StartAllDate || ToDate > Settings.EndAllDate)
                {
                    throw new DorlenoException("Invalid period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();
                string SQL;

                // Dropping and recreating the work table gives each refresh an empty table and
                // restarts its identity values.
                SQL = "IF OBJECT_ID('ONEX." + Transactions + "','U') IS NOT NULL DROP TABLE ONEX." + Transactions + "; ";
                SqlCommand Command = new(SQL, Connection) { CommandTimeout = 0 };
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = BuildTransTable();
                await Command.ExecuteNonQueryAsync();

                // Only TRANSTYPE 'R' postings within the inclusive date range are taken.
                // ROW_NUMBER numbers each transaction's postings in TRANSORT order, so the first
                // posting of a voucher gets SNO 1. With the last combo entry selected the filter
                // becomes DOCUMENT <= 9, matching the listed documents; otherwise it uses the
                // selected document's ID. The inner joins drop postings that have no DOCUMENT or
                // TRANSINFO row.
                SQL = "DECLARE @FROM DATETIME = " + FromDate.DateFromParts() + "; DECLARE @TO DATETIME = " + ToDate.DateFromParts() +
                      "; INSERT INTO ONEX." + Transactions + " (TRANS, DOCUMENT, SNO, TRANSORT, DATE, NUMBER, DTYPE, NAME, DEBIT, CREDIT, NARRATION) " +
                      "SELECT F.TRANS, F.DOCUMENT, ROW_NUMBER() OVER(PARTITION BY F.TRANS ORDER BY F.TRANSORT) AS SNO, F.TRANSORT, F.DATE, F.NUMBER, D.DTYPE, ONEX.GETACCOUNT(F.ACCOUNT) AS NAME, F.DEBIT, F.CREDIT, T.NARRATION " +
                      "FROM ONEX.FINTRANS AS F INNER JOIN ONEX.DOCUMENT AS D ON F.DOCUMENT = D.ID INNER JOIN ONEX.TRANSINFO AS T ON F.TRANS = T.TRANS " +
                      "WHERE F.TRANSTYPE = 'R' AND F.DATE >= @FROM AND F.DATE <= @TO AND F.DOCUMENT " + (Documents.SelectedIndex == (DocumentList.Count - 1) ? "<= 9" : "= " + ((Document)Documents.SelectedValue).ID) + ";";
                Command.CommandText = SQL;
                await Command.ExecuteNonQueryAsync();
                Command.Parameters.Clear();

                // Blanking the header columns after the first line shows each voucher's date,
                // type, number and narration once. For example, a voucher with three postings
                // shows them only on the SNO 1 row.
                SQL = "UPDATE ONEX." + Transactions + " SET DATE = NULL, DTYPE = NULL, NUMBER = NULL, NARRATION = NULL WHERE SNO > 1;";
                Command.CommandText = SQL;
                await Command.ExecuteNonQueryAsync();

                // Ordering by TRANSORT and then SNO keeps each voucher's lines together, with its
                // first line on top.
                SQL = "SELECT TRANS, DOCUMENT, SNO, DATE, DTYPE, NUMBER, NAME, DEBIT, CREDIT, NARRATION FROM ONEX." + Transactions + " ORDER BY TRANSORT, SNO;";
                Command.CommandText = SQL;
                Utility.CopyTable(await AsyncSQL.GetTable(new SqlDataAdapter(Command)), T);

                // Totals are summed before zeroes are replaced, because a DBNull cell cannot be
                // cast to decimal. A zero amount then shows as an empty cell: debit 500 and credit
                // 0 gives a 500 debit cell and a blank credit cell.
                decimal GrandTotalDebit = 0, GrandTotalCredit = 0;
                foreach (DataRow DR in T.Rows)
                {
                    GrandTotalDebit += (decimal)DR["DEBIT"];
                    GrandTotalCredit += (decimal)DR["CREDIT"];
                    if ((decimal)DR["DEBIT"] == 0) { DR["DEBIT"] = DBNull.Value; }
                    if ((decimal)DR["CREDIT"] == 0) { DR["CREDIT"] = DBNull.Value; }
                }
                DayBookGrid.GetColumn("DEBIT").Footer = GrandTotalDebit.ToString(Settings.Global.NumberFormat);
                DayBookGrid.GetColumn("CREDIT").Footer = GrandTotalCredit.ToString(Settings.Global.NumberFormat);

                // Started is set only after every step succeeded, and the method returns it as the
                // result of the load.
                Status.Text = Utility.GetUpdatedTime();
                Started = true;

            }
            catch (Exception Ex)
            {
                Started = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and on failure, so the connection is always closed and the
                // window re-enabled.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The reset happens after StopWait and after Started reflects the outcome, so the
            // repaint shows the narration only for a successful load.
            DayBookGrid.Reset();
            PushFocus();
            return Started;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            ViewDocument();
        }

        /// <summary>
        /// TRANS and DOCUMENT are kept on every line, continuation lines included, so any posting
        /// of a voucher opens that voucher. Rows with a zero transaction or document ID are
        /// skipped.
        /// </summary>
        private void ViewDocument()
        {
            if (DayBookGrid.HasRows())
            {
                try
                {
                    DataRow DR = DayBookGrid.GetCurrentDataRow();
                    int Trans = (int)DR["TRANS"];
                    int ID = (int)DR["DOCUMENT"];
                    if (Trans > 0 && ID > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(ID), DocumentClass.Regular, Trans, this, true);
                    }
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
