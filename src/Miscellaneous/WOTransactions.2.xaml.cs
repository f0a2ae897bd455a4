/*
 * Shows the transactions of one work order in a read-only grid and, for invoices, builds a
 * per-item summary. The caller must set Params before the window loads. Its Type picks the title
 * and the debit and credit headers, its Name fills WOName, and its table T is both the grid's data
 * and the list of transactions the summary totals. View opens the document behind the current row.
 * Summary queries each transaction, merges the results into DS and passes them, with the goods
 * group list, to a WOISummary dialog. StartWait and StopWait bracket that database work.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Miscellaneous {
    public partial class WOTransactions : Window {
        /// <summary>
        /// Summary totals, with one row per distinct TYPE and ID pair. BuildTable recreates it
        /// empty on every summary run, and it is then handed to WOISummary.
        /// </summary>
        private DataTable DS;
        /// <summary>
        /// Must be assigned before the window is shown, because Window_Loaded, StartGrid and
        /// ReadDocumentSummary all read it. Its table T needs TRANS and DOCUMENT columns for View
        /// and TRANS for the summary.
        /// </summary>
        public ReportParams Params;

        public WOTransactions() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        // Event Handlers ...
        private void Window_Loaded(Object sender, RoutedEventArgs e) {
            this.Title += " - ";
            // A Type outside the four handled codes leaves the title ending in " - ". Only
            // invoices ("SUO") make the Summary button visible, so ReadDocumentSummary is reached
            // only for that type.
            switch (Params.Type) {
                case "STO":
                    this.Title += "Issues and Returns";
                    break;
                case "REC":
                    this.Title += "Receipts and Refunds";
                    break;
                case "SUO":
                    this.Title += "Invoices and Returns";
                    Summary.Visibility = Visibility.Visible;
                    break;
                case "ETM":
                    this.Title += "Estimates";
                    break;
            }
            WOName.Text = Params.Name;
            HelpBox.ToolTip = Document.GetVisuals();

            StartGrid();
            PushFocus();
        }

        private void Window_Close(Object sender, MouseButtonEventArgs e) {
            this.Close();
        }

        private void Exit_Click(Object sender, RoutedEventArgs e) {
            this.Close();
        }

        public void PushFocus() {
            this.WOTGrid.Focus();
        }

        public void StartGrid() {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, WOTGrid);
            Col.DataType = DGridDataType.DateTime;
            Col.Header = "Date";
            Col.Footer = "";
            Col.FieldName = "DATE";
            Col.FormatString = Settings.Global.DateFormatString;
            WOTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOTGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Type";
            Col.ToolTip = "Document Type";
            Col.Footer = "";
            Col.FieldName = "DTYPE";
            WOTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOTGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Number";
            Col.Footer = "";
            Col.FieldName = "NUMBER";
            WOTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOTGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Particulars";
            Col.Footer = "";
            Col.FieldName = "PART";
            Col.FillGrid = true;
            WOTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOTGrid);
            Col.DataType = DGridDataType.Decimal;
            // Any Type other than STO, REC or SUO falls through to "Estimates".
            Col.Header = Params.Type == "STO" ? "Issues" : Params.Type == "REC" ? "Receipts" : Params.Type == "SUO" ? "Invoices" : "Estimates";
            Col.Footer = "";
            Col.FieldName = "DEBIT";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOTGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, WOTGrid);
            Col.DataType = DGridDataType.Decimal;
            // SUO and every other type share "Returns"; only REC differs.
            Col.Header = Params.Type == "STO" ? "Returns" : Params.Type == "REC" ? "Refunds" : "Returns";
            Col.Footer = "";
            Col.FieldName = "CREDIT";
            Col.FormatString = Settings.Global.NumberFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOTGrid.Columns.Add(Col);

            // Browses the rows already held in Params.T rather than querying the database.
            WOTGrid.BrowseData = new BrowseTable(this.WOTGrid, Params.T);
            WOTGrid.Start();
        }

        private void View_Click(Object sender, RoutedEventArgs e) {
            // The TRANS and DOCUMENT casts throw when a row holds no integer, and the catch
            // reports that instead of closing the window. A zero or negative value skips the view
            // without any message.
            if (WOTGrid.HasRows()) {
                try {
                    DataRow Row = WOTGrid.GetCurrentDataRow();
                    int Trans = (int)Row["TRANS"];
                    int DocumentID = (int)Row["DOCUMENT"];
                    if (Trans > 0 && DocumentID > 0) {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        private void Summary_Click(Object sender, RoutedEventArgs e) {
            ReadDocumentSummary();
        }

        /// <summary>
        /// Disables the whole window so no second click can start another query while one runs.
        /// </summary>
        public void StartWait() {
            this.IsEnabled = false;
            this.WaitPanel.Visibility = Visibility.Visible;
            this.Wait.StartWait();
        }

        /// <summary>
        /// Called from ReadDocumentSummary's finally block, so the window is enabled again even
        /// after a failed query.
        /// </summary>
        public void StopWait() {
            this.Wait.StopWait();
            this.WaitPanel.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
        }

        /// <summary>
        /// Column types must match the casts in ReadDocumentSummary, which reads DEBIT and CREDIT
        /// back as decimal and TYPE and ID as string and int.
        /// </summary>
        public void BuildTable() {
            DS = new DataTable();
            DataColumn Col = new DataColumn("TYPE", typeof(string));
            DS.Columns.Add(Col);
            Col = new DataColumn("ID", typeof(int));
            DS.Columns.Add(Col);
            Col = new DataColumn("NAME", typeof(string));
            DS.Columns.Add(Col);
            Col = new DataColumn("GOODSGROUP", typeof(int));
            DS.Columns.Add(Col);
            Col = new DataColumn("DEBIT", typeof(decimal));
            DS.Columns.Add(Col);
            Col = new DataColumn("CREDIT", typeof(decimal));
            DS.Columns.Add(Col);
        }

        public void ReadDocumentSummary() {
            bool Done = false;
            DataTable GT = null;
            this.StartWait();
            SqlConnection C = null;
            try {
                BuildTable();

                C = ConnectionString.GetConnection();
                SqlCommand CMD = new SqlCommand(DocumentUtility.DocumentSummary(), C);
                // Each transaction runs the same summary command with only @TRANS replaced.
                // Clearing the parameters first keeps a second @TRANS from being added on the next
                // pass.
                foreach (DataRow Row in Params.T.Rows) {
                    int Trans = (int)Row["TRANS"];
                    CMD.Parameters.Clear();
                    CMD.Parameters.AddWithValue("@TRANS", Trans);

                    SqlDataAdapter DA = new SqlDataAdapter(CMD);
                    DataSet DSet = new DataSet();
                    DA.Fill(DSet, "T");

                    foreach (DataRow R in DSet.Tables["T"].Rows) {
                        string Type = (string)R["TYPE"];
                        int ID = (int)R["ID"];
                        string NAME = (string)R["NAME"];
                        DataRow SR = null;
                        // A linear search merges rows from different transactions by TYPE and ID.
                        // For example, two transactions that each return type T, ID 7, with DEBIT
                        // 10 and 4, give one summary row with DEBIT 14. NAME and GOODSGROUP come
                        // from the first occurrence only.
                        foreach (DataRow SourceRow in DS.Rows) {
                            if ((string)SourceRow["TYPE"] == Type && (int)SourceRow["ID"] == ID) {
                                SR = SourceRow;
                                break;
                            }
                        }
                        if (SR == null) {
                            SR = DS.NewRow();
                            SR["Type"] = Type;
                            SR["ID"] = ID;
                            SR["NAME"] = NAME;
                            SR["GOODSGROUP"] = R["GOODSGROUP"];
                            // Starting the totals at zero lets the two additions below treat the
                            // first result the same way as later ones.
                            SR["DEBIT"] = 0;
                            SR["CREDIT"] = 0;
                            DS.Rows.Add(SR);
                        }
                        SR["DEBIT"] = (decimal)SR["DEBIT"] + (decimal)R["DEBIT"];
                        SR["CREDIT"] = (decimal)SR["CREDIT"] + (decimal)R["CREDIT"];
                    }
                }

                // The same command and connection are reused for the goods group list, ordered by
                // name, which the summary dialog receives as G.
                CMD.CommandText = "SELECT * FROM ONEX.GOODSGROUP ORDER BY NAME;";
                CMD.Parameters.Clear();
                SqlDataAdapter DA1 = new SqlDataAdapter(CMD);
                DataSet DSet1 = new DataSet();
                DA1.Fill(DSet1, "T");
                GT = DSet1.Tables["T"];
                Done = true;

            }
            catch (Exception ex) {
                // A failure anywhere, even after some rows were merged, leaves Done false, so no
                // partial summary is shown.
                Done = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally {
                ConnectionString.CloseConnection(C);
                this.StopWait();
            }
            // The dialog opens only after StopWait, so the wait panel is gone and this window is
            // enabled again before the modal form appears.
            if (Done) {
                try {
                    WOISummary Frm = new WOISummary();
                    Frm.WOName.Text = this.WOName.Text;
                    Frm.T = DS;
                    Frm.G = GT;
                    Frm.Owner = this;
                    Frm.ShowDialog();
                }
                catch (Exception ex) {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
    }
}
