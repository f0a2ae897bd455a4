/*
 * A WPF window that summarises one work order. It reads the work order, its session user, its
 * contacts, its item movements and its transactions from SQL Server, then folds the item rows into
 * one row per goods and batch. ReadData does the first full load. ReadFilteredData reloads only
 * the item rows for the narration picked in FilterBox. FillTable turns either result into the
 * summary table T, which is bound to WOGrid; it also decides the status message and whether Export
 * is enabled. Export_Click copies the positive net quantities to StickyBoard.WOImport, and the
 * transaction buttons open WOTransactions with subsets of the transaction list TR.
 */
using Microsoft.Data.SqlClient;
using static Dorleno.Settings;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.Miscellaneous
{
    public partial class WoOrReport : Window
    {
        #region WorkACtiveWorkOrderData
        //Fields
        public int Zero = 0; public bool IsNegative = false; public bool IsFinished = false; public bool IsInvoiced = false;
        //Publics
        public int ID, ShortAddress, People;
        /// <summary>
        /// T is the summary table that WOGrid browses, and it is refilled in place. TR holds every
        /// transaction of the work order; ReadData loads it, and both the invoiced check and
        /// GetTransactions read it. GridRowColor is the alert style that RowColor hands back.
        /// </summary>
        DataTable T, TR; public DGridRowColor GridRowColor;
        /// <summary>
        /// Holds the distinct narrations, trimmed and upper-cased, that FillTable gathers on the
        /// first load, followed by a final "(None)" entry that means no filter.
        /// </summary>
        private ObservableCollection<string> FilterStrings;
        /// <summary>
        /// Becomes true at the end of ReadData, whether it succeeded or failed, so later FillTable
        /// calls leave the filter list as it is.
        /// </summary>
        public bool Initialised = false;
        //Constructor
        public WoOrReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        //Event Handlers
        //Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If any grid setup step throws, the window is invalidated and the error is shown, but
            // ReadData still runs afterwards.
            try
            {
                FilterStrings = new ObservableCollection<string>();
                FilterBox.ItemsSource = FilterStrings;

                GridRowColor = new DGridRowColor();
                // Only the NET cell of a row is restyled, and only when RowColor returns this
                // style for it.
                GridRowColor.Targets.Add("NET");
                GridRowColor.ForeColor = true;
                GridRowColor.Foreground = DGridColors.AlertForeground;
                GridRowColor.BackColor = true;
                GridRowColor.Background = DGridColors.AlertBackground;

                T = BuildTable();
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // ReadData is not awaited, so PushFocus runs while the queries are still pending;
            // ReadData catches and shows its own errors.
            ReadData();
            PushFocus();
        }
        //Methods
        private void PushFocus()
        {
            WOGrid.Focus();
        }
        //Window Decal Actions      
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        //Button Actions
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //Wait Methods
        public void StartWait()
        {
            // Zero and IsNegative are reset before every load because FillTable only increments or
            // sets them. IsFinished is not reset here; ReadData sets it from ENDED.
            Zero = 0; IsNegative = false;
            Message.Text = ""; ExportButton.IsEnabled = false;
            // The whole window stays disabled until StopWait, so no button can start a second load
            // while one is running.
            this.IsEnabled = false;
            WaitPanel.Visibility = Visibility.Visible;
            Wait.StartWait();
        }
        public void StopWait()
        {
            Wait.StopWait();
            WaitPanel.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
        }
        //Grid Methods
        public DataTable BuildTable()
        {
            // Builds the schema of the summary table. Window_Loaded stores the result in the field
            // T, and StartGrid binds that one instance to the grid. FillTable therefore clears and
            // refills it rather than replacing it, which keeps the binding.
            DataTable T = new DataTable();
            //First the columns
            DataColumn CL;
            CL = new DataColumn("GOODS", typeof(int));
            T.Columns.Add(CL);
            CL = new DataColumn("TYPE", typeof(string));
            T.Columns.Add(CL);
            CL = new DataColumn("BATCH", typeof(int));
            T.Columns.Add(CL);
            CL = new DataColumn("QUANTITY", typeof(decimal));
            T.Columns.Add(CL);
            CL = new DataColumn("CONVERSION", typeof(decimal));
            T.Columns.Add(CL);
            CL = new DataColumn("GOODSNAME", typeof(string));
            T.Columns.Add(CL);
            CL = new DataColumn("BATCHNAME", typeof(string));
            T.Columns.Add(CL);
            CL = new DataColumn("UNIT", typeof(string));
            T.Columns.Add(CL);
            CL = new DataColumn("INWARDS", typeof(decimal));
            T.Columns.Add(CL);
            CL = new DataColumn("OUTWARDS", typeof(decimal));
            T.Columns.Add(CL);
            // NET is the converted net quantity that is shown, while QUANTITY keeps the
            // unconverted outwards-minus-inwards figure that the checks and Export use.
            CL = new DataColumn("NET", typeof(decimal));
            T.Columns.Add(CL);
            CL = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(CL);
            return T;
        }
        /// <summary>
        /// Adds eight visible columns; GOODS, BATCH, QUANTITY and CONVERSION exist in T but get no
        /// column. The grid must be started after T exists, so this runs after BuildTable.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "GOODSNAME";
            Column.FillGrid = true;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.IconBox, WOGrid);
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Goods or Service";
            Column.FieldName = "TYPE";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Batch";
            Column.Footer = "";
            Column.FieldName = "BATCHNAME";
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Inwards";
            Column.Footer = "";
            Column.FieldName = "INWARDS";
            Column.FormatString = Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Outwards";
            Column.Footer = "";
            Column.FieldName = "OUTWARDS";
            Column.FormatString = Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Net";
            Column.Footer = "";
            Column.FieldName = "NET";
            Column.FormatString = Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, WOGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            WOGrid.Columns.Add(Column);

            // The grid browses the same DataTable instance that FillTable mutates, and
            // WOGrid.Reset is called after each load.
            WOGrid.BrowseData = new BrowseTable(WOGrid, T);
            WOGrid.GetRowColor = RowColor;
            WOGrid.Start();
        }
        public DGridRowColor RowColor(Object o, DGridColumn column)
        {
            // Returns the alert style only for the NET cell of a row whose NET is below zero; a
            // null return leaves the default colours.
            if (column.FieldName == "NET" && (decimal)((DataRow)o)["NET"] < decimal.Zero)
            {
                return GridRowColor;
            }
            return null;
        }
        public void FillTable(DataTable I)
        {
            // Groups the raw item rows by goods and batch. Rows of the "STO" document add to
            // OUTWARDS and add their amount; every other document adds to INWARDS and subtracts
            // its amount. Example: for one goods and batch, STO rows of 10 and 5 with amounts 100
            // and 50, and an STI row of 3 with amount 30, give OUTWARDS 15, INWARDS 3 and AMOUNT
            // 120.
            T.Rows.Clear();
            foreach (DataRow IR in I.Rows)
            {
                string A = ((string)IR["NARRATION"]).Trim().ToUpper();
                // The narration list is built only on the first load, so a filtered reload cannot
                // shrink it to the one narration chosen.
                if (Initialised == false && !string.IsNullOrEmpty(A) && !FilterStrings.Contains(A)) 
                {
                    FilterStrings.Add(A);
                }
                //Basics
                int Goods = (int)IR["GOODS"]; int Batch = (int)IR["BATCH"];
                int DocumentId = (int)IR["DOCUMENT"];
                decimal Quantity = (decimal)IR["QUANTITY"]; decimal Amount = (decimal)IR["AMOUNT"];
                //Find the Summary row with this item & batch
                DataRow TRow = null;
                // A linear search over T, so each input row scans all summary rows made so far.
                foreach (DataRow dr in T.Rows)
                {
                    if ((int)dr["GOODS"] == Goods && (int)dr["BATCH"] == Batch)
                    {
                        TRow = dr; break;
                    }
                }
                if (TRow == null)
                {
                    TRow = T.NewRow();
                    TRow["GOODS"] = IR["GOODS"];
                    TRow["GOODSNAME"] = IR["GOODSNAME"];
                    // Only "G" becomes "Goods"; any other TYPE value is shown as "Service".
                    TRow["TYPE"] = (string)IR["TYPE"] == "G" ? "Goods" : "Service";
                    TRow["BATCH"] = IR["BATCH"];
                    TRow["BATCHNAME"] = IR["BATCHNAME"];
                    TRow["UNIT"] = IR["UNIT"];
                    TRow["CONVERSION"] = IR["CONVERSION"];
                    TRow["QUANTITY"] = decimal.Zero;
                    TRow["INWARDS"] = decimal.Zero;
                    TRow["OUTWARDS"] = decimal.Zero;
                    TRow["NET"] = decimal.Zero;
                    TRow["AMOUNT"] = decimal.Zero;
                    T.Rows.Add(TRow);
                }
                //Calculate the inwards/outwards
                if (DocumentId == Document.GetDocument("STO").ID)
                {
                    // The incoming quantity is added to the running total and written back; the
                    // row stays unconverted until the final pass.
                    Quantity += (decimal)TRow["OUTWARDS"];
                    TRow["OUTWARDS"] = Quantity;
                    TRow["AMOUNT"] = (decimal)TRow["AMOUNT"] + Amount;
                }
                else
                {
                    // Amounts here are subtracted, so AMOUNT ends as outward amounts minus inward
                    // amounts for the goods and batch.
                    Quantity += (decimal)TRow["INWARDS"];
                    TRow["INWARDS"] = Quantity;
                    TRow["AMOUNT"] = (decimal)TRow["AMOUNT"] - Amount;
                }
            }
            // "(None)" goes last and is selected; ReadFilteredData treats the last index as no
            // filter.
            if (Initialised == false) { FilterStrings.Add("(None)"); FilterBox.SelectedIndex = FilterStrings.Count - 1; };
            //Finally the NET figure and check if net is negative and also check if quantity is zero
            foreach (DataRow R in T.Rows)
            {
                // A CONVERSION of zero or less is treated as 1, so the divisions below never
                // divide by zero.
                decimal V = (decimal)R["CONVERSION"];
                V = V > 0 ? V : 1;
                // QUANTITY must be taken before INWARDS and OUTWARDS are divided. Continuing the
                // example with CONVERSION 2: QUANTITY is 12, NET is 6, INWARDS is 1.5 and OUTWARDS
                // is 7.5.
                R["QUANTITY"] = (decimal)R["OUTWARDS"] - (decimal)R["INWARDS"];
                R["NET"] = R["QUANTITY"];
                R["INWARDS"] = (decimal)R["INWARDS"] / V;
                R["OUTWARDS"] = (decimal)R["OUTWARDS"] / V;
                R["NET"] = (decimal)R["NET"] / V;
            }
            foreach (DataRow dr in T.Rows)
            {
                // The unconverted QUANTITY decides these flags: zero rows are counted, and any row
                // below zero marks the whole result negative.
                decimal NET = (decimal)dr["QUANTITY"];
                if (NET == decimal.Zero)
                {
                    Zero++;
                }
                else
                {
                    if (NET < decimal.Zero)
                    {
                        IsNegative = true;
                    }
                }
            }
            //Check if all items have been adjusted
            if (IsFinished == false || ((T.Rows.Count - Zero) == 0 || IsNegative))
            {
                // The bracketed notes are joined in order: not completed, nothing to export,
                // negative net.
                string Mesg = "";
                if (IsFinished == false)
                {
                    Mesg += "[ Not Completed ]";
                }
                if ((T.Rows.Count - Zero) == 0)
                {
                    Mesg += "[ No Row(s) to Export ]";
                }
                if (IsNegative)
                {
                    Mesg += "[ Net Quantity is Negative ]";
                }
                Message.Text = Mesg;
            }
            // Export is allowed only when at least one row has a non-zero quantity and no row is
            // negative; being unfinished alone does not block it.
            if (((T.Rows.Count - Zero)) > 0 && IsNegative == false)
            {
                ExportButton.IsEnabled = true;
            }
        }
        public string GetSql(string Filterstring="")
        {
            // Restricts the rows to the "STI" and "STO" documents, looked up by code each time the
            // SQL is built.
            string STI = "(T.DOCUMENT = " + Document.GetDocument("STI").ID.ToString() + " OR T.DOCUMENT = " + Document.GetDocument("STO").ID.ToString() + ")";
            StringBuilder S = new StringBuilder();
            S.Append("SELECT T.DOCUMENT, I.GOODS, G.NAME AS GOODSNAME, G.TYPE, I.BATCH, B.NAME AS BATCHNAME, U.UNIT AS UNIT, B.CONVERSION, ");
            S.Append("I.QUANTITY, I.AMOUNT, I.NARRATION ");
            S.Append("FROM ONEX.TRANS AS T INNER JOIN ONEX.INVTRANS AS I ON T.ID = I.TRANS ");
            S.Append("INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID ");
            S.Append("INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID ");
            S.Append("INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID ");
            // Filterstring is placed after the work order condition, so it must start with " AND"
            // or be empty. ReadFilteredData passes a clause that uses the @NARRATION parameter.
            S.Append("WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.WORKORDER = " + this.ID.ToString() + Filterstring + " AND " + STI);
            return S.ToString();
        }
        public string GetTransSql()
        {
            // Lists every 'R' transaction of the work order in DATESORT order, with no balance or
            // document restriction. TR stores the result.
            StringBuilder S = new StringBuilder();
            S.Append("SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, ONEX.GETTRANSACCOUNT (T.ACCOUNT, T.MIXED) AS PART, T.AMOUNT ");
            S.Append("FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID ");
            S.Append("WHERE T.TYPE = 'R' AND T.WORKORDER = " + this.ID.ToString() + " ORDER BY T.DATESORT;");
            return S.ToString();
        }
        public string GetSessionSql(int SessionId)
        {
            // Fetches the operator name, login, logout and machine for the session that is stored
            // on the work order row.
            StringBuilder S = new StringBuilder();
            S.Append("SELECT O.NAME, S.LOGIN, S.LOGOUT, S.MACHINE ");
            S.Append("FROM ONEX.SESSION AS S INNER JOIN ONEX.OPERATOR AS O ON S.OPERATOR = O.ID ");
            S.Append("WHERE S.ID = " + SessionId.ToString() + ";");
            return S.ToString();
        }
        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited; ReadFilteredData shows its own errors.
            ReadFilteredData();
        }
        public async Task<bool> ReadData()
        {
            // Runs its queries in sequence on one connection and one reused command: the work
            // order, its session, the item rows, the transactions, and then optionally the
            // person's contacts. It closes the connection before FillTable so that no database
            // work remains during the grid fill. It returns true only if every step succeeded.
            bool Success = false; int Session = 0;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string S = "SELECT W.*, S.EMAIL FROM ONEX.WORKORDER AS W LEFT OUTER JOIN ONEX.SHORTADDRESS S " +
                    "ON W.SHORTADDRESS = S.ID WHERE W.ID = " + this.ID.ToString() + ";";
                SqlCommand Command = new SqlCommand(S, Connection);
                DataTable R = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Exactly one row is required; zero rows (or more) raise the "not available" error
                // below, which the catch shows.
                if (R.Rows.Count == 1)
                {
                    DataRow IR = R.Rows[0];
                    WOName.Text = (string)IR["NAME"];
                    ClientId.Text = (string)IR["CLIENTID"];
                    Mobile.Text = (string)IR["MOBILE"];
                    // A NULL EMAIL from the LEFT JOIN leaves the field empty.
                    eMail.Text = IR["EMAIL"] as string ?? "";
                    // STARTED and PROJECTED set OriginalDate on their date controls. ENDED sets
                    // Date, and its presence alone marks the work order as finished.
                    if (IR["STARTED"] != System.DBNull.Value)
                    {
                        Started.OriginalDate = (DateTime)IR["STARTED"];
                    }
                    if (IR["PROJECTED"] != System.DBNull.Value)
                    {
                        Projected.OriginalDate = (DateTime)IR["PROJECTED"];
                    }
                    if (IR["ENDED"] != System.DBNull.Value)
                    {
                        // IsFinished is only ever set to true here, and FillTable reads it to add
                        // the "Not Completed" note.
                        Ended.Date = (DateTime)IR["ENDED"];
                        this.IsFinished = true;
                    }
                    Description.Text = (string)IR["NOTES"];
                    this.ShortAddress = (int)IR["SHORTADDRESS"];
                    this.People = (int)IR["PEOPLE"];
                    Session = (int)IR["SESSION"];
                    // The command object is reused; only its text changes between queries.
                    Command.CommandText = GetSessionSql(Session);
                    R = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    if (R.Rows.Count == 1)
                    {
                        IR = R.Rows[0];
                        SolidColorBrush X = AllColors.LabelBrush;
                        // Each present field is appended to UserInfo, and every part after the
                        // name is put on a new line. Fields that are DBNull are skipped.
                        if (IR["NAME"] != System.DBNull.Value)
                        {
                            InlinesBuilder.AddText(UserInfo, "User : " + (string)IR["NAME"], FontStyles.Normal,
                                FontWeights.Normal, X, 11, "Arial");
                        }
                        if (IR["LOGIN"] != System.DBNull.Value)
                        {
                            InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(UserInfo), "Login : " +
                                ((DateTime)IR["LOGIN"]).ToString(Global.DateTimeFormatString), FontStyles.Normal,
                                FontWeights.Normal, X, 11, "Arial");
                        }
                        if (IR["LOGOUT"] != System.DBNull.Value)
                        {
                            InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(UserInfo), "Logout : " +
                                ((DateTime)IR["LOGOUT"]).ToString(Global.DateTimeFormatString), FontStyles.Normal,
                                FontWeights.Normal, X, 11, "Arial");
                        }
                        if (IR["MACHINE"] != System.DBNull.Value)
                        {
                            InlinesBuilder.AddText(InlinesBuilder.AddLineBreak(UserInfo), "Computer : " +
                                (string)IR["MACHINE"], FontStyles.Normal, FontWeights.Normal, X, 11, "Arial");
                        }
                    }
                    // The unfiltered item rows are read here, but FillTable runs only after TR and
                    // the contacts are loaded.
                    Command.CommandText = GetSql("");
                    DataTable I = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    Command.CommandText = GetTransSql();
                    TR = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // When a person is linked, that person's mobile and email replace the work
                    // order values, but only if they are not null or empty.
                    if (this.People > 0)
                    {
                        Command.CommandText = "SELECT A.MOBILE, A.EMAIL FROM ONEX.PEOPLE AS P LEFT OUTER JOIN ONEX.POSADDRESS AS A " +
                            "ON P.POSADDRESS = A.ID WHERE P.ID = " + this.People.ToString() + ";";
                        R = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        if (R.Rows.Count == 1)
                        {
                            IR = R.Rows[0];
                            if (IR["EMAIL"] != System.DBNull.Value && !string.IsNullOrEmpty((string)IR["EMAIL"]))
                            {
                                eMail.Text = (string)IR["EMAIL"];
                            }
                            if (IR["MOBILE"] != System.DBNull.Value && !string.IsNullOrEmpty((string)IR["MOBILE"]))
                            {
                                Mobile.Text = (string)IR["MOBILE"];
                            }
                        }
                    }
                    // The finally block closes the connection again on every path, including the
                    // failure paths that skip this line.
                    ConnectionString.CloseConnection(Connection);
                    FillTable(I);
                    Success = true;
                }
                else
                {
                    // Caught just below, so the message appears through ExceptionMessage and the
                    // method returns false.
                    throw new DorlenoException("Selected\nWork Order\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                Success = false;
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // StopWait runs even on failure, so the window is always enabled again.
                ConnectionString.CloseConnection(Connection);
                StopWait();
                // The work order counts as invoiced if any transaction has the "SUO" document; the
                // first match is enough, and it stops the search.
                if (TR != null)
                {
                    foreach (var X in TR.Rows)
                    {
                        if ((int)((DataRow)X)["DOCUMENT"] == Document.GetDocument("SUO").ID)
                        {
                            Status.IconType = IconType.Pass;
                            IsInvoiced = true;
                            break;
                        }
                    }
                }
                // Set even on failure, so a failed first load leaves FilterStrings without the
                // "(None)" entry.
                Initialised = true;
            }
            // Runs after the finally block, on success and failure alike.
            WOGrid.Reset();
            PushFocus();
            return Success;
        }
        public async Task<bool> ReadFilteredData()
        {
            // Reloads only the item rows with an optional narration filter. It does not touch TR,
            // the contacts or the filter list.
            bool Success = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string FilterBy = "";
                string FilterValue = "";
                // The last item is "(None)", so selecting it (or nothing) leaves FilterBy empty
                // and all narrations are loaded.
                if (FilterBox.SelectedIndex >= 0 && FilterBox.SelectedIndex < FilterStrings.Count - 1)
                {
                    FilterBy = " AND I.NARRATION = @NARRATION";
                    FilterValue = (string)FilterBox.SelectedItem ?? "";
                }
                SqlCommand Command = new SqlCommand(GetSql(FilterBy), Connection);
                if (FilterBy.Length > 0)
                {
                    // The narration value goes in as a parameter; only the fixed clause text is
                    // joined into the SQL.
                    Command.Parameters.AddWithValue("@NARRATION", FilterValue);
                }
                DataTable I = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                ConnectionString.CloseConnection(Connection);
                FillTable(I);
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            WOGrid.Reset();
            PushFocus();
            return Success;
        }
        //Action Methods
        private void Properties_Display()
        {
            // Runs only while IsValid() holds; the load paths call Invalidate() when they fail.
            if (this.IsValid())
            {
                try
                {
                    PropertyParams W = new PropertyParams("W", ID);
                    W.Name = WOName.Text.Trim();
                    W.ReadProperties();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            PushFocus();
        }
        private void Address_Display()
        {
            if (this.IsValid())
            {
                try
                {
                    // This follows the same choice as ReadData: a linked person wins; otherwise
                    // the work order's short address is shown read-only.
                    if (this.People > 0)
                    {
                        QuickInfo.PeopleAddress(this.People, this);
                    }
                    else
                    {
                        IOParams R = new IOParams(); R.IsReadOnly = true; R.ID = this.ShortAddress; ;
                        ShortAddress SA = new ShortAddress(); SA.Params = R; SA.Owner = this; SA.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        //Event Handlers
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            Address_Display();
        }
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            Properties_Display();
        }
        private void DExpanded(object sender, RoutedEventArgs e)
        {
            // Opening one expander closes the other, so only one is open at a time.
            UExpander.IsExpanded = false;
        }
        private void UExpanded(object sender, RoutedEventArgs e)
        {
            DExpander.IsExpanded = false;
        }
        //Transactions
        private DataTable GetTransactions(string Type)
        {
            // Builds a ledger-style table from TR for one group of documents. "STO" covers STI and
            // STO; "SUO" covers SUO, CNO and DNO; "REC" covers REC and PAY; "ETM" covers only ETM.
            // Any other Type yields an empty table. TR must have been loaded by ReadData;
            // otherwise reading its rows throws, and Transactions shows the error.
            DataTable T = new DataTable();
            //First the columns
            DataColumn C;
            C = new DataColumn("TRANS");
            C.DataType = typeof(int);
            T.Columns.Add(C);
            C = new DataColumn("DOCUMENT");
            C.DataType = typeof(int);
            T.Columns.Add(C);
            C = new DataColumn("DATE");
            C.DataType = typeof(DateTime);
            T.Columns.Add(C);
            C = new DataColumn("DTYPE");
            C.DataType = typeof(string);
            T.Columns.Add(C);
            C = new DataColumn("NUMBER");
            C.DataType = typeof(string);
            T.Columns.Add(C);
            C = new DataColumn("PART");
            C.DataType = typeof(string);
            T.Columns.Add(C);
            C = new DataColumn("DEBIT");
            C.DataType = typeof(decimal);
            T.Columns.Add(C);
            C = new DataColumn("CREDIT");
            C.DataType = typeof(decimal);
            T.Columns.Add(C);
            // Each Type check compares against IDs that are looked up by document code.
            foreach (DataRow R in TR.Rows)
            {
                bool Add = false;
                if (Type == "STO")
                {
                    int DocumentId = (int)R["DOCUMENT"];
                    if (DocumentId == Document.GetDocument("STI").ID || DocumentId == Document.GetDocument("STO").ID) Add = true;
                }
                if (Type == "SUO")
                {
                    int DocumentId = (int)R["DOCUMENT"];
                    if (DocumentId == Document.GetDocument("SUO").ID ||
                        DocumentId == Document.GetDocument("CNO").ID || DocumentId == Document.GetDocument("DNO").ID) Add = true;
                }
                if (Type == "REC")
                {
                    int DocumentId = (int)R["DOCUMENT"];
                    if (DocumentId == Document.GetDocument("REC").ID || DocumentId == Document.GetDocument("PAY").ID) Add = true;
                }
                if (Type == "ETM")
                {
                    int DocumentId = (int)R["DOCUMENT"];
                    if (DocumentId == Document.GetDocument("ETM").ID) Add = true;
                }
                //Now depending on the document type - assign - either the debit or credit 
                if (Add == true)
                {
                    DataRow NR = T.NewRow();
                    NR["TRANS"] = R["ID"];
                    NR["DOCUMENT"] = R["DOCUMENT"];
                    NR["DATE"] = R["DATE"];
                    NR["DTYPE"] = R["DTYPE"];
                    NR["NUMBER"] = R["NUMBER"];
                    NR["PART"] = R["PART"];
                    int DocumentId = (int)R["DOCUMENT"];
                    // The column is chosen by the raw numeric document ID rather than by the code
                    // lookup above. IDs 3 to 6, and any ID not listed, leave both DEBIT and CREDIT
                    // as DBNull.
                    switch (DocumentId)
                    {
                        case 1:
                            NR["DEBIT"] = R["AMOUNT"];
                            break;
                        case 2:
                            NR["CREDIT"] = R["AMOUNT"];
                            break;
                        case 3:
                            break;
                        case 4:
                            break;
                        case 5:
                            break;
                        case 6:
                            break;
                        case 7:
                        case 17:
                            NR["DEBIT"] = R["AMOUNT"];
                            break;
                        case 8:
                            NR["DEBIT"] = R["AMOUNT"];
                            break;
                        case 9:
                            NR["CREDIT"] = R["AMOUNT"];
                            break;
                        case 10:
                            NR["CREDIT"] = R["AMOUNT"];
                            break;
                        case 11:
                            NR["DEBIT"] = R["AMOUNT"];
                            break;
                    }
                    // Each matching transaction becomes one row, whether or not an amount column
                    // was set.
                    T.Rows.Add(NR);
                }
            }
            return T;
        }
        private void Invoices_Click(object sender, RoutedEventArgs e)
        {
            Transactions("SUO");
        }
        private void Receipts_Click(object sender, RoutedEventArgs e)
        {
            Transactions("REC");
        }
        private void Issues_Click(object sender, RoutedEventArgs e)
        {
            Transactions("STO");
        }
        private void Estimates_Click(object sender, RoutedEventArgs e)
        {
            Transactions("ETM");
        }
        public void Transactions(string Type)
        {
            try
            {
                // Any failure while building or showing the dialog is caught below, and focus
                // returns to the grid either way.
                DataTable T = GetTransactions(Type);
                ReportParams P = new ReportParams();
                P.Name = WOName.Text; P.Type = Type;
                P.T = T;
                WOTransactions Rt = new WOTransactions();
                Rt.Params = P; Rt.Owner = this;
                Rt.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }
        private void SMSeMail_Down(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The mobile and email passed here may be the person's contacts if ReadData
                // replaced the work order values.
                IOParams I = new IOParams();
                I.Mobile = Mobile.Text;
                I.eMail = eMail.Text;
                I.Subject = ClientId.Text;
                I.Name = WOName.Text;
                Dorleno.Communication.SMSeMail SME = new Dorleno.Communication.SMSeMail();
                SME.Params = I;
                SME.Owner = this;
                SME.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            bool Proceed = true;
            // If the work order is already invoiced, a No answer cancels the export entirely.
            if (IsInvoiced == true)
            {
                if (AlertBox.MessageBoxEx("This Work Order has already been Invoiced !!!\nInvoice it again ?",
                    "Invoice", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) Proceed = false;
            }
            if (Proceed == true)
            {
                // StickyBoard.WOImport is replaced each time: the ID is reset to 0 and a new
                // four-column table is created before rows are added.
                StickyBoard.WOImport.ID = 0;
                StickyBoard.WOImport.T = new DataTable();
                DataColumn C;
                C = new DataColumn("GOODS", typeof(int));
                StickyBoard.WOImport.T.Columns.Add(C);
                C = new DataColumn("BATCH", typeof(int));
                StickyBoard.WOImport.T.Columns.Add(C);
                C = new DataColumn("QUANTITY", typeof(decimal));
                StickyBoard.WOImport.T.Columns.Add(C);
                C = new DataColumn("AMOUNT", typeof(decimal));
                StickyBoard.WOImport.T.Columns.Add(C);
                foreach (DataRow R in T.Rows)
                {
                    int GOODS = (int)R["GOODS"]; int BATCH = (int)R["BATCH"];
                    decimal NET = (decimal)R["QUANTITY"]; decimal AMOUNT = (decimal)R["AMOUNT"];
                    // Only rows with an unconverted QUANTITY above zero are exported. They come
                    // from T as currently filled, so an active narration filter limits the export.
                    if (NET > decimal.Zero)
                    {
                        DataRow IR = StickyBoard.WOImport.T.NewRow();
                        IR["GOODS"] = GOODS; IR["BATCH"] = BATCH; IR["QUANTITY"] = NET; IR["AMOUNT"] = AMOUNT;
                        StickyBoard.WOImport.T.Rows.Add(IR);
                    }
                }
                // The ID is set only when something was exported, so an empty export leaves it at
                // 0; the count message is shown either way.
                if (StickyBoard.WOImport.T.Rows.Count > 0)
                {
                    StickyBoard.WOImport.ID = this.ID;
                }
                AlertBox.MessageBoxEx("Exported " + StickyBoard.WOImport.T.Rows.Count.ToString() + " Items(s).",
                    "Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion
    }
}
