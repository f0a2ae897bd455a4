/*
 * Builds a transaction report for goods and services from a working SQL table and shows it in a
 * browse grid. On load the window drops and recreates the table, defines the grid columns over it
 * and fills the filter controls: document type, date range, goods, batch, account, location, the
 * GSA choice and the trading choice. DrawReportAsync empties the table and refills it with one
 * INSERT ... SELECT from GSTSql.TransactionsSql, bounded by @BEGIN and @END. It then runs one
 * update per tax type and totals the columns into the footers before the grid re-reads the table.
 * TableName, Location, BatchList and Params are shared across these steps, so the table must exist
 * and StartGrid must have run before any draw.
 */
using Microsoft.Data.SqlClient;
using Dorleno.FinancialReports;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for GSTransactions.xaml
    /// </summary>
    public partial class GSTransactions : Window
    {
        /// <summary>
        /// When IsReady is set before the window loads, Window_Loaded copies these filter values
        /// into the controls and draws the report at once. The flag is then cleared, so this
        /// happens once.
        /// </summary>
        public ReportParams Params;
        /// <summary>
        /// Location ID passed to TransactionsSql. "Select All Locations" sets it to 0 with the name
        /// "All", and Params can replace it on load.
        /// </summary>
        public int Location = Settings.Location;

        /// <summary>
        /// Document types offered in TTypes: the Settings.Documents entries with ID from 4 to 11,
        /// plus a synthetic entry with ID 0 appended last.
        /// </summary>
        private List<Document> Documents;
        /// <summary>
        /// Batch choices bound to Batches. AddBatches always ends the list with an empty BatchItem
        /// and selects it, so the list holds at least one item after that call.
        /// </summary>
        public ObservableCollection<BatchItem> BatchList { get; set; } = new ObservableCollection<BatchItem>();
        /// <summary>
        /// Working table under the ONEX schema, obtained with the "I" argument. It is recreated on
        /// load, emptied and refilled on every draw, and read by the grid's SQLBrowse.
        /// </summary>
        private String TableName = Utility.GetReportTableName("I");

        public GSTransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Order matters here: controls are filled first, then the working table is created and the
        /// grid started, and only then can a Params-driven draw run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Users without the ChangeLocation permission never see the location picker, so they
            // keep Settings.Location unless Params sets another one.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                ChangeLocation.Visibility = Visibility.Collapsed;
            HelpBox.ToolTip = Document.GetVisuals();
            AddContextMenu();

            Documents = new List<Document>();
            foreach (Document d in Settings.Documents)
            {
                // Both bounds are strict, so only IDs 4 through 11 pass.
                if ((d.ID > 3) && (d.ID < 12))
                    Documents.Add(d);
            }

            // The ID 0 entry comes after the filtered ones, so it is always the last item.
            // DrawReportAsync treats ID 0 as the case with no footer totals.
            Documents.Add(new Document() { ID = 0, Name= "(All Regular Documents)" });

            TTypes.ItemsSource = Documents;
            // Preselects the fourth entry. A matching Params.Document replaces this choice further
            // down.
            TTypes.SelectedIndex = 3;

            // The tooltip lists every document in Settings.Documents with ID 13 or higher, one
            // name per line after the heading.
            String Tooltip = "(All Regular Documents)\nexcludes the following.\n";
            ToolTipService.SetShowDuration(TTypes, CommonProperties.ToolTipDuration);
            foreach (Document d in Settings.Documents)
            {
                if (d.ID >= 13) Tooltip += "\n" + d.Name;
            }

            TTypes.ToolTip = Tooltip;

            // The From date starts at the start date from settings.
            From.OriginalDate = DateExtension.GetJustDate(Settings.StartDate.Value.Date);

            DateTime now = DateExtension.GetJustDate(DateTime.Now);
            // To is today when today falls within StartDate..EndDate inclusive; otherwise it is
            // the end date. For example, with a range from April 1 to March 31 and today in
            // between, To is today.
            if ((Settings.StartDate != null) && (now >= Settings.StartDate) && (now <= Settings.EndDate))
                To.OriginalDate = now;
            else
                To.OriginalDate = DateExtension.GetJustDate(Settings.EndDate.Value.Date);

            GSA.ItemsSource = ListType.GetTypeList(ListTypes.GSATypes);
            // The GSA selector starts at "A"; DrawReportAsync maps only its first two indexes to
            // "G" and "S".
            GSA.SetIndex("A");

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                // OBJECT_ID with 'U' finds a user table of that name. Dropping it if present and
                // then creating it gives every load a fresh, empty table built from the current
                // TableSql definition.
                DbCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
                Command.ExecuteNonQuery();

                Command.CommandText = GSTSql.TableSql(TableName);
                Command.ExecuteNonQuery();

                // StartGrid must run after the table exists, because the SQLBrowse it builds
                // points at ONEX.TableName.
                StartGrid();
            }
            catch (Exception ex)
            {
                // On failure the top panel stays disabled, so no report can be run against a table
                // that may not exist.
                this.Invalidate();
                TopPanel.IsEnabled = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // The connection is closed on both the success and the failure path.
                ConnectionString.CloseConnection(Connection);
            }

            if (Params.IsReady)
            {
                From.OriginalDate = Params.PeriodFrom;
                To.OriginalDate = Params.PeriodTo;
                // Params.Document is matched against Documents by ID. When nothing matches, the
                // earlier selection stays.
                for (int i = 0; i < Documents.Count; i++)
                {
                    if (Documents[i].ID == Params.Document)
                    {
                        TTypes.SelectedIndex = i;
                        break;
                    }
                }
                Goods.ID = Params.Goods;
                Goods.EntityName = Params.Name;
                // The account filter is only applied for a positive ID; otherwise the Account
                // control keeps its state.
                if (Params.Account > 0)
                {
                    Account.ID = Params.Account;
                    Account.EntityName = Params.AccountName;
                }
                Location = Params.Location;
                LocationName.Text = Params.LocationName;
                // The flag is cleared before drawing, so Params is applied only once.
                Params.IsReady = false;
                // Passing true makes the draw load the batches for the goods and select
                // Params.Batch before the data is read. The task is not awaited, so Window_Loaded
                // returns while the draw runs.
                DrawReportAsync(true);
            }
        }

        public void PushFocus() { GSTransGrid.Focus(); }
        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e) { ExitWindow(); }
        private void Exit_Click(object sender, RoutedEventArgs e) { ExitWindow(); }
        /// <summary>
        /// Closes only on an explicit Yes; any other answer returns focus to the grid.
        /// </summary>
        public void ExitWindow()
        {
            if (AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                this.Close();
            else
                PushFocus();
        }

        private void Change_Location(object sender, System.Windows.Input.MouseButtonEventArgs e) { GetLocation(); }
        /// <summary>
        /// RetParams is one shared object: the dialog reads the current ID from it and writes the
        /// choice and the Cancelled flag back into it after ShowDialog returns.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetParams = new ReturnValue();
            Locations.LocationSelection LocationWindow = new Dorleno.Locations.LocationSelection();
            RetParams.ID = Location;
            LocationWindow.RetParams = RetParams;
            LocationWindow.Owner = this;
            LocationWindow.ShowDialog();
            if (!RetParams.Cancelled) SetLocation(RetParams);
        }

        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both items share Menu_Click and are told apart only by their Tag strings.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter Converter = new System.Windows.Media.FontFamilyConverter();

            ContextMenu Menu = new ContextMenu();
            MenuItem MenuItem = new MenuItem();
            MenuItem.Header = "Select a Location";
            MenuItem.FontFamily = (System.Windows.Media.FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "Select";
            MenuItem.Click += Menu_Click;
            Menu.Items.Add(MenuItem);

            MenuItem = new MenuItem();
            MenuItem.Header = "Select All Locations";
            MenuItem.FontFamily = (System.Windows.Media.FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "All";
            MenuItem.Click += Menu_Click;
            Menu.Items.Add(MenuItem);

            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // "Select" opens the location dialog. Any other tag, which here means "All", sets
            // location 0.
            if ((String)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
                return;
            }

            ReturnValue RetParams = new ReturnValue();
            RetParams.ID = 0;
            RetParams.Name = "All";
            SetLocation(RetParams);
        }

        private void Goods_Selected(object sender, RoutedEventArgs e) { AddBatches(true); }
        /// <summary>
        /// Rebuilds BatchList. The database is only queried when Goods.ID is positive. When no
        /// goods is chosen the method returns false without any error, because Success is never
        /// set.
        /// </summary>
        public async Task<bool> AddBatches(bool IsWait = false)
        {
            Boolean Success = false;
            BatchList.Clear();
            if (Goods.ID > 0)
            {
                // Only direct calls pass true. DrawReportAsync calls with false because it has
                // already disabled the panels and started the wait indicator.
                if (IsWait)
                {
                    TopPanel.IsEnabled = false;
                    BottomPanel.IsEnabled = false;
                    Wait.StartWait();
                    Message.Visibility = Visibility.Visible;
                }

                SqlConnection Connection = null;
                try
                {
                    Connection = await ConnectionString.GetConnectionAsync();

                    // Batches for the chosen goods come back newest expiry first, and the goods ID
                    // is passed as a parameter.
                    SqlCommand BatchCommand = new SqlCommand("SELECT * FROM ONEX.BATCH WHERE GOODS = @GOODS ORDER BY EXPDATE DESC;", Connection);
                    BatchCommand.Parameters.AddWithValue("@GOODS", Goods.ID);
                    DataTable Temp = await AsyncSQL.GetTable(new SqlDataAdapter(BatchCommand));

                    foreach (DataRow dr in Temp.Rows)
                    {
                        // A NULL EXPDATE becomes a null Expiry instead of failing the DateTime
                        // cast.
                        BatchList.Add(new BatchItem
                        {
                            ID = (int)dr["ID"],
                            Name = (String)dr["NAME"],
                            Expiry = (dr["EXPDATE"] == DBNull.Value) ? null : (DateTime)dr["EXPDATE"]
                        });
                    }

                    Success = true;
                }
                catch (Exception ex)
                {
                    Success = false;
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                    if (IsWait)
                    {
                        Wait.StopWait();
                        Message.Visibility = Visibility.Collapsed;
                        TopPanel.IsEnabled = true;
                        BottomPanel.IsEnabled = true;
                    }
                }
            }
            // The blank entry is added outside the try, so it exists even after a failed query or
            // when no goods is chosen. Selecting it makes the default batch the last, empty item.
            BatchList.Add(new BatchItem());
            Batches.SelectedIndex = BatchList.Count - 1;
            return Success;
        }

        /// <summary>
        /// Columns that set Function have their value computed by that SQL expression in the browse
        /// query, under the alias given in FieldName. The others read table columns directly.
        /// DrawReportAsync finds footers by these FieldName values, so renaming one breaks the
        /// footer updates.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Document Type";
            Column.Footer = "";
            Column.FieldName = "DTYPE";
            Column.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            GSTransGrid.Columns.Add(Column);
            
            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "PARTY";
            Column.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
            // Particulars is the column marked to fill spare grid width.
            Column.FillGrid = true;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Goods or Service";
            Column.Footer = "";
            Column.FieldName = "GS";
            Column.Function = "ONEX.GETGOODSNAME (GOODS) AS GS";
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            Column.Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT";
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.Footer = "";
            Column.FieldName = "QTY";
            // When DIVISION is 'N', quantity is divided by CONVERSION, and a zero or negative
            // conversion is treated as 1. For example, QUANTITY 24 with CONVERSION 12 shows 2, and
            // with CONVERSION 0 it shows 24.
            Column.Function = "CASE WHEN DIVISION = 'N' THEN QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1) ELSE QUANTITY END AS QTY";
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, GSTransGrid);
            Column.Header = "F";
            Column.ToolTip = "Free of Cost";
            Column.Footer = "";
            Column.FieldName = "FREE";
            // Only the exact string "Y" ticks the box; any other value, including null, shows
            // unticked.
            Column.GetBool = delegate (String b) { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Rate";
            Column.Footer = "";
            Column.FieldName = "RATE";
            // Rate is 0 unless both QUANTITY and AMOUNT are positive; otherwise it is AMOUNT
            // divided by the same quantity shown in QTY. For example, AMOUNT 600 and QUANTITY 24
            // give 300 with DIVISION 'N' and CONVERSION 12, and 25 otherwise.
            Column.Function = "IIF(QUANTITY > 0 AND AMOUNT > 0, AMOUNT / IIF(DIVISION = 'N', QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1), QUANTITY), 0) AS RATE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Discount";
            Column.Footer = "";
            Column.FieldName = "DPOSTED";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Taxable";
            Column.Footer = "";
            Column.FieldName = "TAXABLE";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = Settings.Global.TaxSystem;
            Column.Footer = "";
            Column.FieldName = "TNAME";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            GSTransGrid.Columns.Add(Column);

            // One column per tax type, named "T" plus the type ID (ID 2 gives "T2"). These names
            // must match the columns filled by UpdateGSTSql and summed for the footers.
            foreach (TaxType Type in Settings.TaxSystem.TaxTypes)
            {
                String Field = "T" + Type.ID.ToString();
                Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = Type.ShortName;
                Column.Footer = "";
                Column.FieldName = Field;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.CoerceDecimal = Utility.CoerceDecimal;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                GSTransGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Net";
            Column.Footer = "";
            Column.FieldName = "NET";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "SORTCOL";
            // This hidden column is the one marked as the grid's sort column.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // The hidden row ID is marked as the primary key for the browse.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "T";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            // TRANS and DOCUMENT stay hidden but are read by View_Click to open the source
            // document.
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, GSTransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            GSTransGrid.Columns.Add(Column);

            GSTransGrid.BrowseData = new SQLBrowse(GSTransGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
            // Start is called only after every column has been added and BrowseData assigned.
            GSTransGrid.Start();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            DrawReportAsync();
        }

        /// <summary>
        /// Runs the whole report while both panels are disabled: it rebuilds the table, fills the
        /// tax columns, computes footers and, only on success, resets and rebuilds the grid.
        /// IsReady is true only for the Params-driven call from Window_Loaded.
        /// </summary>
        public async Task<bool> DrawReportAsync(bool IsReady = false)
        {
            Boolean Success = false;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            SqlConnection Connection = null;
            try
            {
                String GSASelection = "A";
                String TradeSelection = "A";
                int Man = 0;
                // With a goods item chosen, the GSA, trading and manufacturer filters are ignored
                // and "A", "A" and 0 are sent. For example, GSA index 1 maps to "S" only when
                // Goods.ID is 0.
                if (Goods.ID == 0)
                {
                    GSASelection = (GSA.SelectedIndex == 0) ? "G" : (GSA.SelectedIndex == 1) ? "S" : "A";
                    TradeSelection = (Trading.SelectedIndex == 0) ? "N" : (Trading.SelectedIndex == 1) ? "Y" : "A";
                    Man = Manufacturer.ID;
                }

                if (IsReady)
                {
                    // Batches have to be loaded before the batch match below, since AddBatches
                    // clears and refills BatchList.
                    Success = await AddBatches();
                    if (Params.Batch > 0)
                    {
                        for (int i = 0; i < BatchList.Count; i++)
                        {
                            if (BatchList[i].ID == Params.Batch)
                            {
                                Batches.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }

                DataTable Results = null;
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
                // A CommandTimeout of 0 lets the delete and the later statements on this command
                // run without a time limit.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // The INSERT column list must line up with the SELECT that TransactionsSql
                // returns. The selected batch is only read when a goods item is chosen; otherwise
                // 0 is passed.
                String Sql = "INSERT INTO ONEX." + TableName + " (TRANS, SORTCOL, DATE, NUMBER, DOCUMENT, ACCOUNT, INVTRANS, GOODS, DIVISION, CONVERSION," + 
                    " QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, MAINTAX, TAXPOSTED, NET) " +
                    GSTSql.TransactionsSql(Goods.ID, Goods.ID > 0 ? ((BatchItem)Batches.SelectedValue).ID : 0, Location, ((Document)TTypes.SelectedValue).ID, Account.ID, GSASelection, TradeSelection, Man);
                                
                Command.CommandText = Sql;

                Command.CommandTimeout = 0;

                // Both bounds are passed as date-only values built from the From and To pickers.
                Command.Parameters.AddWithValue("@BEGIN", DateExtension.GetJustDate(From.Date.Value.Date));
                Command.Parameters.AddWithValue("@END", DateExtension.GetJustDate(To.Date.Value.Date));
                await Command.ExecuteNonQueryAsync();
                // The same command object is reused for the tax updates and the totals query, so
                // the date parameters are removed first.
                Command.Parameters.Clear();

                // Each tax update runs after the insert, since it works on the rows just written
                // to the table.
                foreach (TaxType Type in Settings.TaxSystem.TaxTypes)
                {
                    Command.CommandText = FinancialFunctions.UpdateGSTSql(Type, "ONEX." + TableName);
                    await Command.ExecuteNonQueryAsync();
                }

                // Totals are only computed for a specific document type. The ID 0 entry gets blank
                // footers in the else branch.
                if (((Document)TTypes.SelectedValue).ID > 0)
                {
                    // This footer quantity uses the same expression as the QTY column, so it
                    // matches the sum of the QTY column.
                    Sql = "SELECT SUM(CASE WHEN DIVISION = 'N' THEN QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1) ELSE QUANTITY END) AS QUANTITY, SUM(AMOUNT) AS AMOUNT, SUM(DPOSTED) AS DPOSTED, SUM(TAXABLE) AS TAXABLE";

                    foreach (TaxType Type in Settings.TaxSystem.TaxTypes)
                    {
                        String Field = "T" + Type.ID.ToString();
                        Sql += ", SUM(" + Field + ") AS " + Field;
                        // Each tax footer starts at a formatted zero, so it reads 0 if no result
                        // row comes back.
                        GSTransGrid.GetColumn(Field).Footer = (0).ToString(Settings.Global.NumberFormat);
                    }

                    Sql += ", SUM(NET) AS NET FROM ONEX." + TableName;

                    Command.CommandText = Sql;
                    Results = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    decimal Quantity = 0, Amount = 0, Discount = 0, TotalTaxable = 0, TotalNet = 0;

                    // A SUM without GROUP BY returns one row even for an empty table, with NULL
                    // values. The DBNull checks then leave those totals at zero.
                    if (Results.Rows.Count == 1)
                    {
                        DataRow Row = Results.Rows[0];
                        if (Row["QUANTITY"] != DBNull.Value) Quantity = ((decimal)Row["QUANTITY"]);
                        if (Row["AMOUNT"] != DBNull.Value) Amount = ((decimal)Row["AMOUNT"]);
                        if (Row["DPOSTED"] != DBNull.Value) Discount = ((decimal)Row["DPOSTED"]);
                        if (Row["TAXABLE"] != DBNull.Value) TotalTaxable = ((decimal)Row["TAXABLE"]);
                        if (Row["NET"] != DBNull.Value) TotalNet = ((decimal)Row["NET"]);

                        foreach (TaxType Type in Settings.TaxSystem.TaxTypes)
                        {
                            decimal Result = 0;
                            String Field = "T" + Type.ID.ToString();
                            if (Row[Field] != DBNull.Value) Result = ((decimal)Row[Field]);
                            GSTransGrid.GetColumn(Field).Footer = Result.ToString(Settings.Global.NumberFormat);
                        }
                    }

                    // Quantity uses the quantity format; all other footers use the number format.
                    GSTransGrid.GetColumn("QTY").Footer = Quantity.ToString(Settings.Global.QuantityFormat);
                    GSTransGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
                    GSTransGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
                    GSTransGrid.GetColumn("DPOSTED").Footer = Discount.ToString(Settings.Global.NumberFormat);
                    GSTransGrid.GetColumn("TAXABLE").Footer = TotalTaxable.ToString(Settings.Global.NumberFormat);
                    GSTransGrid.GetColumn("NET").Footer = TotalNet.ToString(Settings.Global.NumberFormat);
                }
                else
                {
                    // Blank footers for the ID 0 entry, including one per tax column.
                    GSTransGrid.GetColumn("QTY").Footer = "";
                    GSTransGrid.GetColumn("AMOUNT").Footer = "";
                    GSTransGrid.GetColumn("DPOSTED").Footer = "";
                    GSTransGrid.GetColumn("TAXABLE").Footer = "";
                    GSTransGrid.GetColumn("NET").Footer = "";

                    foreach (TaxType Type in Settings.TaxSystem.TaxTypes)
                    {
                        String Field = "T" + Type.ID.ToString();
                        GSTransGrid.GetColumn(Field).Footer = "";
                    }
                }
                Success = true;
            }
            catch (Exception ex)
            {
                Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Collapsed;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }

            // The grid is only reset and rebuilt after a successful draw; after a failure it keeps
            // its previous contents.
            if (Success)
            {
                GSTransGrid.Reset();
                // Particulars and Goods or Service get width 3 when an account or a goods filter
                // is set, and 0 otherwise.
                GSTransGrid.GetColumn("PARTY").Width = Account.ID > 0 ? 3 : 0;
                GSTransGrid.GetColumn("GS").Width = Goods.ID > 0 ? 3 : 0;

                GSTransGrid.RebuildGrid();
                StatusBox.Text = Utility.GetUpdatedTime();
                PushFocus();
            }

            return Success;
        }

        /// <summary>
        /// Reads TRANS and DOCUMENT from the current row. If either field is absent, a
        /// DorlenoException is raised and shown through the same catch. The document is opened only
        /// when both values are positive.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (GSTransGrid.HasRows())
            {
                try
                {
                    int Trans = 0;
                    int Doc = 0;

                    FieldValue Item = GSTransGrid.GetCurrentFieldValue("TRANS");
                    if (Item.Present)
                        Trans = (int)Item.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Item = GSTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Item.Present)
                        Doc = (int)Item.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    if ((Trans > 0) && (Doc > 0))
                    {
                        DocumentView.ViewDocument(Document.GetDocument(Doc), DocumentClass.Regular, Trans, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            // Focus returns to the grid whether or not a document was opened.
            PushFocus();
        }

    }
}
