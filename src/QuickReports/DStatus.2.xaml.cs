/*
 * Shows one order transaction as a table with one row per item, holding the quantities for each
 * document type across every transaction that shares its HID, plus a balance column for orders. On
 * load, BuildTable creates the DataTable T, StartGrid binds DOCSGrid's columns to T by field name,
 * and GetOrderStatusAsync fills T from two SQL queries. The first query finds the transaction by
 * ID and writes the caption, and the second sums inventory quantities per item and document. T is
 * shared by all three methods and must exist before StartGrid runs. The queries run between
 * StartWait and StopWait, which disable and then re-enable the window.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.QuickReports
{
    /// <summary>
    /// Interaction logic for DStatus.xaml
    /// </summary>
    public partial class DStatus : Window
    {
        public int ID;
        /// <summary>
        /// Row source for DOCSGrid, with one row per item keyed by GOODS and one decimal column per
        /// document type code, plus BALANCE and BLANK. BuildTable creates it and
        /// GetOrderStatusAsync fills it.
        /// </summary>
        DataTable T;

        public DStatus()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// BuildTable must run before StartGrid, which hands T to the grid's BrowseTable, and the
        /// data load comes last so that it fills the table the grid is bound to.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BuildTable();
            StartGrid();
            await GetOrderStatusAsync();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Shows the wait message and disables the whole window so that no input reaches it while a
        /// query runs; StopWait undoes this.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }
        /// <summary>
        /// GetOrderStatusAsync calls this from its finally block, so the window is re-enabled even
        /// when the load fails.
        /// </summary>
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        void PushFocus()
        {
            DOCSGrid.Focus();
        }

        /// <summary>
        /// The decimal column names must match the DTYPE values returned by the detail query,
        /// because GetOrderStatusAsync writes quantities by that name; they must also match the
        /// FieldName values used in StartGrid.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();
            DataColumn Col = new DataColumn("GOODS", typeof(System.Int32));
            T.Columns.Add(Col);
            Col = new DataColumn("NAME", typeof(System.String));
            T.Columns.Add(Col);
            Col = new DataColumn("CODE", typeof(System.String));
            T.Columns.Add(Col);
            Col = new DataColumn("UNIT", typeof(System.String));
            T.Columns.Add(Col);

            Col = new DataColumn("SAO", typeof(System.Decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("PUO", typeof(System.Decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("DLN", typeof(System.Decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("GRN", typeof(System.Decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("CNO", typeof(System.Decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("DNO", typeof(System.Decimal));
            T.Columns.Add(Col);

            Col = new DataColumn("SUO", typeof(System.Decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("CNI", typeof(System.Decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("DNI", typeof(System.Decimal));
            T.Columns.Add(Col);
            Col = new DataColumn("SUI", typeof(System.Decimal));
            T.Columns.Add(Col);

            Col = new DataColumn("BALANCE", typeof(System.Decimal));
            T.Columns.Add(Col);

            // Empty-string column that is shown as the last grid column.
            Col = new DataColumn("BLANK", typeof(System.String));
            T.Columns.Add(Col);
        }

        /// <summary>
        /// Returns true only when the header row is found and the detail rows load without an
        /// exception. Any failure is shown to the user and yields false instead of propagating.
        /// </summary>
        public async Task<bool> GetOrderStatusAsync()
        {
            bool Success = false;
            Microsoft.Data.SqlClient.SqlConnection TCon = null;
            try
            {
                StartWait();
                // Looks up the transaction by ID, restricted to type 'R' and document IDs below
                // 17, and joins in the document and account names for the caption.
                string SQLString = "SELECT T.*, D.NAME AS DNAME, A.NAME AS ANAME " +
                    "FROM ONEX.TRANS AS T " +
                    "INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                    "INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID WHERE T.ID = @ID AND T.TYPE = 'R' AND T.DOCUMENT < 17;";
                TCon = await ConnectionString.GetConnectionAsync();
                Microsoft.Data.SqlClient.SqlCommand TCmd = new Microsoft.Data.SqlClient.SqlCommand(SQLString, TCon);
                TCmd.Parameters.AddWithValue("@ID", ID);
                // In SqlClient a timeout of 0 means no limit, so a slow query waits instead of
                // timing out.
                TCmd.CommandTimeout = 0;

                DataTable Ti = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(TCmd));
                // Any count other than exactly one matching row, including zero, goes to the
                // exception below, and T is left as it was.
                if (Ti.Rows.Count == 1) {
                    DataRow tab = Ti.Rows[0];
                    // The direct casts throw if a column is NULL, and that exception lands in the
                    // catch block like any other failure.
                    DCaption.Text = string.Concat("Document : ", (string)tab["DNAME"], "\nCustomer or Vendor : ", (string)tab["ANAME"], "\nDate : ", ((DateTime)tab["DATE"]).ToString(Settings.Global.DateFormatString), "\nNumber : ", (string)tab["NUMBER"]);
                    // HID groups the related transactions whose items are summed next, and DID,
                    // the document ID of this transaction, decides below whether a balance is
                    // computed.
                    int HID = (int)tab["HID"];
                    int DID = (int)tab["DOCUMENT"];
                    // The inner query sums per item and document across every type 'R' transaction
                    // with the same HID. Quantities are divided by the batch CONVERSION when it is
                    // positive, so a quantity of 24 in a batch with conversion 12 counts as 2.
                    // AMOUNT and DISCOUNT count only rows with AMDPOSTED = 'Y' and are not read
                    // below.
                    SQLString = "SELECT G.ID AS GOODS, G.NAME, G.CODE, U.UNIT, S.DOCUMENT, D.DTYPE, S.QUANTITY, S.AMOUNT, S.DISCOUNT " +
                        "FROM (SELECT I.GOODS, T.DOCUMENT, SUM(IIF(B.CONVERSION > 0, I.QUANTITY / B.CONVERSION, I.QUANTITY)) AS QUANTITY, SUM(IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0)) AS AMOUNT, SUM(IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0)) AS DISCOUNT FROM ONEX.TRANS AS T " +
                        "INNER JOIN ONEX.INVTRANS AS I ON I.TRANS = T.ID " +
                        "INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID " +
                        "INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID " +
                        "WHERE T.TYPE = 'R' AND T.HID = @HID AND T.DOCUMENT < 17 " +
                        "GROUP BY I.GOODS, T.DOCUMENT) AS S " +
                        "INNER JOIN ONEX.GOODS AS G ON S.GOODS = G.ID " +
                        "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                        "INNER JOIN ONEX.DOCUMENT AS D ON S.DOCUMENT = D.ID;";
                    TCmd.CommandText = SQLString;
                    // The command object is reused, so the old @ID parameter is removed and only
                    // @HID is sent with the second query.
                    TCmd.Parameters.Clear();
                    TCmd.Parameters.AddWithValue("@HID", HID);
                    Ti = await AsyncSQL.GetTable(new Microsoft.Data.SqlClient.SqlDataAdapter(TCmd));
                    // Merges the per-document rows into one row per item. T is not cleared here,
                    // so rows left from an earlier call are matched and reused.
                    foreach (DataRow row in Ti.Rows) {
                        DataRow tabO = null;
                        // Linear search by GOODS, so the merge grows quadratically with the number
                        // of items.
                        foreach (DataRow row0 in T.Rows) {
                            if ((int)row0["GOODS"] == (int)row["GOODS"]) {
                                tabO = row0;
                                break;
                            }
                        }
                        // A new item row starts with every quantity column and BALANCE at 0, so
                        // the balance sums below never cast DBNull to decimal.
                        if (tabO == null) {
                            tabO = T.NewRow();
                            T.Rows.Add(tabO);
                            tabO["GOODS"] = row["GOODS"];
                            tabO["NAME"] = row["NAME"];
                            tabO["CODE"] = row["CODE"];
                            tabO["UNIT"] = row["UNIT"];

                            tabO["SAO"] = 0;
                            tabO["PUO"] = 0;
                            tabO["DLN"] = 0;
                            tabO["GRN"] = 0;
                            tabO["CNO"] = 0;
                            tabO["DNO"] = 0;

                            tabO["SUO"] = 0;
                            tabO["CNI"] = 0;
                            tabO["DNI"] = 0;
                            tabO["SUI"] = 0;

                            tabO["BALANCE"] = 0;

                            tabO["BLANK"] = "";
                        }
                        // Writes the quantity into the column named by the document's DTYPE, and
                        // the value is assigned, not added. A DTYPE that is not a column of T
                        // makes the indexer throw, and the catch block reports it.
                        tabO[(string)row["DTYPE"]] = (decimal)row["QUANTITY"];
                    }
                    // A balance is computed only when this transaction's document ID is 15 or 16;
                    // otherwise BALANCE stays 0.
                    if (DID == 15 || DID == 16)
                    {
                        foreach (DataRow rowt in T.Rows)
                        {
                            decimal B = 0M;
                            foreach (DataColumn ci in T.Columns)
                            {
                                // Columns for which GetDocument returns null are skipped and add
                                // nothing to the balance.
                                Document D = Document.GetDocument(ci.ColumnName);
                                if (D != null) {
                                    // The column of this transaction's own document always adds,
                                    // and the else keeps that column from being counted a second
                                    // time through its Balance flag.
                                    if (D.ID == DID)
                                    {
                                        B += (decimal)rowt[D.DType];
                                    }
                                    else if (D.Balance == "Y")
                                    {
                                        // Other balance documents add or subtract according to
                                        // Movement: for DID 15 an 'O' column adds and any other
                                        // subtracts, and for DID 16 an 'I' column adds. For
                                        // example, with DID 15, an own column of 100, an 'O'
                                        // column of 30 and an 'I' column of 10 give 100 + 30 - 10
                                        // = 120.
                                        if (DID == 15)
                                        {
                                            B += D.Movement == "O" ? (decimal)rowt[D.DType] : -1M * (decimal)rowt[D.DType];
                                        } else
                                        {
                                            B += D.Movement == "I" ? (decimal)rowt[D.DType] : -1M * (decimal)rowt[D.DType];
                                        }
                                    }
                                }  
                            }
                            rowt["BALANCE"] = B;
                        }
                    }
                } else {
                    throw new DorlenoException("Order Status is not available !");
                }
                Success = true;
            }
            catch (Exception Ex)
            {
                Success = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and failure alike, so the connection is closed and the window
                // re-enabled after an error dialog too.
                ConnectionString.CloseConnection(TCon);
                StopWait();
            }
            // The grid is reset and focused only after a successful load.
            if (Success)
            {
                DOCSGrid.Reset();
                PushFocus();
            }
            return Success;
        }

        /// <summary>
        /// Defines the visible columns, each bound to T by FieldName. GOODS is not shown and serves
        /// only as the merge key, and the document columns appear in their own order rather than in
        /// T's order.
        /// </summary>
        void StartGrid()
        {
            DGridColumn G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.String;
            G1.Header = "Item";
            G1.Footer = "";
            G1.FieldName = "NAME";
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.String;
            G1.Header = "Code";
            G1.Footer = "";
            G1.FieldName = "CODE";
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.String;
            G1.Header = "Unit";
            G1.Footer = "";
            G1.FieldName = "UNIT";
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "SAO";
            // The tooltip is the name of the document looked up by the same code as the header.
            G1.ToolTip = Document.GetDocument("SAO").Name;
            G1.Footer = "";
            G1.FieldName = "SAO";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "SUO";
            G1.ToolTip = Document.GetDocument("SUO").Name;
            G1.Footer = "";
            G1.FieldName = "SUO";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "DLN";
            G1.ToolTip = Document.GetDocument("DLN").Name;
            G1.Footer = "";
            G1.FieldName = "DLN";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "CNO";
            G1.ToolTip = Document.GetDocument("CNO").Name;
            G1.Footer = "";
            G1.FieldName = "CNO";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "DNO";
            G1.ToolTip = Document.GetDocument("DNO").Name;
            G1.Footer = "";
            G1.FieldName = "DNO";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "PUO";
            G1.ToolTip = Document.GetDocument("PUO").Name;
            G1.Footer = "";
            G1.FieldName = "PUO";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "GRN";
            G1.ToolTip = Document.GetDocument("GRN").Name;
            G1.Footer = "";
            G1.FieldName = "GRN";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "SUI";
            G1.ToolTip = Document.GetDocument("SUI").Name;
            G1.Footer = "";
            G1.FieldName = "SUI";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "DNI";
            G1.ToolTip = Document.GetDocument("DNI").Name;
            G1.Footer = "";
            G1.FieldName = "DNI";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "CNI";
            G1.ToolTip = Document.GetDocument("CNI").Name;
            G1.Footer = "";
            G1.FieldName = "CNI";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            // BALANCE has no document behind it, so its tooltip is empty.
            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.Decimal;
            G1.Header = "Balance";
            G1.ToolTip = "";
            G1.Footer = "";
            G1.FieldName = "BALANCE";
            G1.FormatString = Settings.Global.NumberFormat;
            G1.CoerceDecimal = Utility.CoerceDecimal;
            G1.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.DOCSGrid.Columns.Add(G1);

            G1 = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
            G1.DataType = DGridDataType.String;
            G1.Header = ".";
            G1.Footer = "";
            G1.FieldName = "BLANK";
            // The blank last column is the only one flagged FillGrid.
            G1.FillGrid = true;
            this.DOCSGrid.Columns.Add(G1);

            // The grid browses T itself, so the rows that GetOrderStatusAsync adds later come from
            // this same table.
            this.DOCSGrid.BrowseData = new BrowseTable(DOCSGrid, T); 
            this.DOCSGrid.Start();
        }

    }
}
