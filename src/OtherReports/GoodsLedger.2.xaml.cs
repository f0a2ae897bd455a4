/*
 * Builds an inventory ledger for one goods item by filling a scratch SQL Server table in schema
 * ONEX and showing it in a grid. A second, account-based ledger fills another scratch table and
 * passes it to an AccountGoodsLedger dialog. On load, both tables are dropped and recreated. The
 * grid columns are then bound to the goods table. If Params names an item, the filters are preset
 * and the report runs at once. Selection handlers keep the filter fields (location, document,
 * batch) current, and GetSql and GetAccountSql splice these fields, together with the Account and
 * People pickers, into INSERT…SELECT statements. GetTransactionsAsync and
 * GetAccountTransactionsAsync each clear their table, insert fresh rows and compute totals. The
 * Started flag keeps selection events raised while lists are being filled from changing the
 * filters.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using Dorleno.Locations;
using Dorleno.InventoryBatches;

namespace Dorleno.OtherReports
{
    public partial class GoodsLedger : Window, IComponentConnector
    {
        /// <summary>
        /// Batch filter used by GetSql and by the GETSTOCK calls; 0 means every batch.
        /// Batch_Selected sets it, and GetBatches resets it to 0 whenever the item changes.
        /// </summary>
        private int BatchId = 0;
        /// <summary>
        /// ID of the chosen document type; 0 (the "(All)" entry) adds no document filter. It also
        /// decides whether footers are totalled and whether MARGIN is computed (only for 7 to 9).
        /// </summary>
        private int DocumentId = 0;
        /// <summary>
        /// Source of BatchList. After GetBatches, entry 0 is renamed "(All)", so index 0 stands for
        /// no batch filter.
        /// </summary>
        private ObservableCollection<BatchItem> Batches;
        /// <summary>
        /// Source of the Transaction list: documents from Settings with IDs 4 to 11, followed by a
        /// final "(All)" entry with ID 0.
        /// </summary>
        private ObservableCollection<Document> Documents;
        /// <summary>
        /// False during Window_Loaded and while Goods_Selected refills the batch list, so the
        /// selection-changed handlers ignore changes made by code and keep their filter fields at
        /// 0.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// Must be assigned before the window loads. Window_Loaded reads Params.Goods, and a null
        /// Params ends in that method's catch block.
        /// </summary>
        public IOParams Params { get; set; }
        /// <summary>
        /// Location filter for both ledgers and for the stock figures; 0 means every location, as
        /// set by the "Select All Locations" menu item.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Scratch table for the item ledger, in schema ONEX. It is recreated on load, emptied on
        /// every run, and browsed by GLGrid.
        /// </summary>
        private string GoodsTable = Utility.GetReportTableName("G");
        /// <summary>
        /// Scratch table for the account ledger, filled by GetAccountSql and read by the
        /// AccountGoodsLedger dialog through its TableName.
        /// </summary>
        private string AccountTable = Utility.GetReportTableName("T");
        public GoodsLedger()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Setup order matters: the lists are bound first, the scratch tables are created before
        /// StartGrid points the grid at one of them, and the optional preset run comes last.
        /// Started stays false throughout, so the selections made here set no filter.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;
            try
            {
                AddContextMenu();
                Documents = new ObservableCollection<Document>();
                foreach (Document D in Settings.Documents)
                {
                    // Only document IDs 4 through 11 are offered, matching the T.DOCUMENT <= 11
                    // condition in both queries.
                    if (D.ID > 3 && D.ID < 12)
                    {
                        Documents.Add(D);
                    }
                }
                // The "(All)" entry goes last with ID 0, which GetSql reads as no document filter.
                Documents.Add(new Document() { ID = 0, Name = "(All)" });
                Transaction.ItemsSource = Documents;
                // Selecting the last entry shows "(All)". Because Started is still false,
                // Transaction_Selected does not run its update, and DocumentId keeps its initial
                // 0.
                Transaction.SelectedIndex = Documents.Count - 1;
                Batches = [];
                BatchList.ItemsSource = Batches;
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Utility.GetReportDate();
                Connection = ConnectionString.GetConnection();
                // Drop-then-create leaves both tables empty with the schema from BuildTable each
                // time the window opens. Both tables are named in the ONEX schema.
                string Sql = "IF OBJECT_ID('ONEX." + GoodsTable + "','U') IS NOT NULL DROP TABLE ONEX." + GoodsTable + "; ";
                SqlCommand Command = new(Sql, Connection);
                Command.ExecuteNonQuery();
                Command.CommandText = BuildTable(GoodsTable);
                Command.ExecuteNonQuery();
                Sql = "IF OBJECT_ID('ONEX." + AccountTable + "','U') IS NOT NULL DROP TABLE ONEX." + AccountTable + "; ";
                Command.CommandText = Sql;
                Command.ExecuteNonQuery();
                Command.CommandText = BuildTable(AccountTable);
                Command.ExecuteNonQuery();
                // Must follow the table creation, because StartGrid ends by binding the grid to
                // ONEX.GoodsTable and starting it.
                StartGrid();
                // Preset path, taken when the caller passes a goods ID: the dates, item and
                // location come from Params, and the report is run without user action.
                if (Params.Goods > 0)
                {
                    From.OriginalDate = Params.From;
                    To.OriginalDate = Params.To;
                    Goods.ID = Params.Goods;
                    // GetBatches reads Goods.ID and Goods.IsBatch, so the item is filled in first.
                    Goods.ReadData();
                    // Started is still false here, so selecting the "(All)" batch leaves BatchId
                    // at 0.
                    GetBatches();
                    ReturnValue R = new()
                    {
                        ID = Params.Location,
                        Name = Params.LocationName
                    };
                    SetLocation(R);
                    // The task is not awaited. Any failure is caught and shown inside
                    // GetTransactionsAsync itself, and the rest of the run continues after this
                    // handler returns.
                    _ = GetTransactionsAsync();
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // Set even when loading failed, so the filter handlers are active from here on.
            Started = true;
            this.PushFocus();
        }
        private void PushFocus() => GLGrid.Focus();
        private void Window_Close(object sender, MouseButtonEventArgs e) => Close();
        private void Close_Click(object sender, RoutedEventArgs e) => Close();
        private void Change_Location(object sender, MouseButtonEventArgs e) => GetLocation();
        /// <summary>
        /// Hands the current Location to the dialog through Values.ID. The filter changes only when
        /// the dialog is not cancelled, in which case the ID and Name left in Values are applied.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue Values = new();
            LocationSelection Selection = new();
            Values.ID = Location;
            Selection.RetParams = Values;
            Selection.Owner = this;
            Selection.ShowDialog();
            if (!Values.Cancelled)
            {
                SetLocation(Values);
            }
        }
        /// <summary>
        /// Only updates the filter field and its label. Nothing is re-queried; the new location
        /// takes effect on the next Refresh or Account run.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }
        /// <summary>
        /// Both menu items share Menu_Click and are told apart by their Tag strings, "Select" and
        /// "All".
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter Converter = new();
            ContextMenu Menu = new();
            MenuItem Item = new()
            {
                Header = "Select a Location",
                FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "Select"
            };
            Item.Click += Menu_Click;
            Menu.Items.Add(Item);
            Item = new MenuItem()
            {
                Header = "Select All Locations",
                FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "All"
            };
            Item.Click += Menu_Click;
            Menu.Items.Add(Item);
            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        /// <summary>
        /// Any tag other than "Select" (that is, "All") sets Location to 0, which removes the
        /// location filter from the queries and passes 0 to GETSTOCK.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue R = new()
                {
                    ID = 0,
                    Name = "All"
                };
                SetLocation(R);
            }
        }
        /// <summary>
        /// Started is lowered around GetBatches so that setting BatchList.SelectedIndex there does
        /// not pass through Batch_Selected; BatchId has already been reset to 0.
        /// </summary>
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            Started = false;
            GetBatches();
            Started = true;
        }
        /// <summary>
        /// With no item chosen (Goods.ID 0), the batch list is just emptied and its enabled state
        /// is left as it was. For an item without batches, the list is disabled and stays empty.
        /// </summary>
        private void GetBatches()
        {
            BatchId = 0;
            Batches.Clear();
            if (Goods.ID > 0)
            {
                BatchList.IsEnabled = Goods.IsBatch;
                if (Goods.IsBatch)
                {
                    // Expects at least one entry to come back. Entry 0 is relabelled "(All)" and
                    // selected, so by default no batch filter applies.
                    BatchItem.GetBatches(Goods.ID, Batches, true);
                    Batches[0].Name = "(All)";
                    BatchList.SelectedIndex = 0;
                }
            }
        }
        /// <summary>
        /// Index 0 ("(All)") or no selection (-1) leaves BatchId at 0. For example, picking index 2
        /// sets BatchId to Batches[2].ID.
        /// </summary>
        private void Batch_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started && Goods.ID > 0)
            {
                BatchId = 0;
                if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                {
                    BatchId = Batches[BatchList.SelectedIndex].ID;
                }
            }
        }
        /// <summary>
        /// Copies the ID of the chosen entry, so "(All)" gives 0 and any other entry gives its
        /// document ID from 4 to 11.
        /// </summary>
        private void Transaction_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                DocumentId = Documents[Transaction.SelectedIndex].ID;
            }
        }
        /// <summary>
        /// Disables the whole window and shows the wait indicator and message. Both runs pair this
        /// with StopWait in their finally blocks.
        /// </summary>
        private void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            IsEnabled = false;
        }
        private void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;

            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }
        /// <summary>
        /// Both scratch tables share this schema. The goods ledger leaves GOODS and CODE at their
        /// defaults, and the account ledger leaves ACCOUNT and CODE empty. The identity ID serves
        /// as the grid's primary key.
        /// </summary>
        public string BuildTable(string TableName)
        {
            string Sql = "CREATE TABLE ONEX."+ TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, ";
            Sql += "TRANSORT VARCHAR(30) DEFAULT '', DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', DTYPE VARCHAR(3) DEFAULT '', ";
            Sql += "ACCOUNT VARCHAR(50) DEFAULT '', GOODS VARCHAR(50) DEFAULT '', CODE VARCHAR(50) DEFAULT '', ";
            Sql += "BATCH VARCHAR(50) DEFAULT '', UNIT VARCHAR(20) DEFAULT '', ";
            Sql += "QUANTITY DECIMAL(18,4) DEFAULT 0, FREE CHAR(1) DEFAULT 'N', NOSTOCK CHAR(1) DEFAULT 'N', REPLACED CHAR(1) DEFAULT 'N', ";
            Sql += "RATE DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0, ";
            Sql += "TAXABLE DECIMAL(18,4) DEFAULT 0, GST DECIMAL(18,4) DEFAULT 0, NET DECIMAL(18,4) DEFAULT 0, ";
            Sql += "MARGIN DECIMAL(18,4) DEFAULT 0)";
            return Sql;
        }
        private string GetSql()
        {
            string Sql = "INSERT INTO ONEX." + GoodsTable + " ";
            Sql += "(TRANS, DOCUMENT, TRANSORT, DATE, NUMBER, DTYPE, ACCOUNT, BATCH, UNIT, ";
            Sql += "QUANTITY, FREE, NOSTOCK, REPLACED, RATE, AMOUNT, DISCOUNT, TAXABLE, GST, NET, MARGIN) ";
            Sql += "SELECT T.ID AS TRANS, T.DOCUMENT, T.TRANSORT, T.DATE, T.NUMBER, D.DTYPE AS DTYPE, A.NAME AS ACCOUNT, B.NAME AS BATCH, ";
            // If DIVISION is 'N', the unit label is U.UNIT and the quantity is divided by
            // IV.CONVERSION, or by 1 when CONVERSION is not positive. For example, QUANTITY 24
            // with CONVERSION 12 shows as 2. If DIVISION is 'Y', the raw quantity is shown under
            // U.DIVISION.
            Sql += "IIF(I.DIVISION = 'N',U.UNIT,U.DIVISION) AS UNIT, ";
            Sql += "IIF(I.DIVISION = 'Y',I.QUANTITY,I.QUANTITY / IIF(IV.CONVERSION > 0,IV.CONVERSION,1)) AS QUANTITY, I.FREE, I.NOSTOCK, I.REPLACED, ";
            // The rate uses the same converted quantity: AMOUNT 600 over 24 units with CONVERSION
            // 12 and DIVISION 'N' gives 600 / 2 = 300. A zero quantity or amount yields 0 instead
            // of dividing.
            Sql += "IIF(I.QUANTITY > 0 AND I.AMOUNT > 0,I.AMOUNT / IIF(I.DIVISION = 'N',I.QUANTITY / IIF(IV.CONVERSION > 0,IV.CONVERSION,1),I.QUANTITY),0) AS RATE, ";
            // Amount and discount count only when AMDPOSTED is 'Y', taxable only when TAXPOSTED is
            // 'Y', and net when either flag is 'Y'; otherwise the column is 0.
            Sql += "IIF(I.AMDPOSTED = 'Y',I.AMOUNT,0) AS AMOUNT, IIF(I.AMDPOSTED = 'Y',I.DPOSTED,0) AS DISCOUNT, ";
            Sql += "IIF(I.TAXPOSTED = 'Y',I.TAXABLE,0) AS TAXABLE, M.RATE AS GST, ";
            Sql += "IIF(I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y',I.NET,0) AS NET, ";
            // Margin is computed only when DocumentId is 7, 8 or 9; "(All)" and other types get 0.
            // For example, AMOUNT 600, DPOSTED 50, QUANTITY 24, CONVERSION 12 and COSTRATE 200
            // give 550 - 2 × 200 = 150.
            Sql += DocumentId < 7 || DocumentId > 9 ? "0 AS MARGIN " : "IIF(I.AMDPOSTED = 'Y',(I.AMOUNT - I.DPOSTED) - (IIF(IV.CONVERSION > 0,I.QUANTITY / IV.CONVERSION,I.QUANTITY) * I.COSTRATE),0) AS MARGIN ";
            Sql += "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID ";
            Sql += "INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID ";
            // The account is a left join, so transactions without an account still appear, with a
            // null ACCOUNT.
            Sql += "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID LEFT OUTER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID ";
            Sql += "LEFT OUTER JOIN ONEX.MAINTAX AS M ON I.MAINTAX = M.ID ";
            Sql += "WHERE T.TYPE = 'R' AND T.DOCUMENT <= 11 AND T.DATE >= @BEGIN AND T.DATE <= @END AND ";
            // Each filter is added only for a positive ID. A 0 (all) omits the clause entirely.
            Sql += Location > 0 ? "T.LOCATION = " + Location.ToString() + " AND " : "";
            Sql += DocumentId > 0 ? "T.DOCUMENT = " + DocumentId.ToString() + " AND " : "";
            Sql += this.Account.ID > 0 ? "T.ACCOUNT = " + this.Account.ID.ToString() + " AND "  : "";
            Sql += this.People.ID > 0 ? "T.PEOPLE = " + this.People.ID.ToString() + " AND " : "";
            Sql += BatchId > 0 ? "IV.BATCH = " + BatchId.ToString() + " AND " : "";
            Sql += "IV.GOODS = " + this.Goods.ID.ToString() + ";";

            return Sql;
        }
        /// <summary>
        /// Clears the goods table, inserts the filtered rows, sets the footers and, when unfiltered
        /// by account, document or people, shows opening and closing stock. Returns true only when
        /// every step succeeded; callers here discard the result.
        /// </summary>
        public async Task<bool> GetTransactionsAsync()
        {
            bool Result = false;
            StartWait();
            SqlConnection Connection = null;
            try
            {
                // Reading .Value on an empty date box throws inside the try, so the error is shown
                // and StopWait still runs.
                DateTime FromDate = From.Date.Value.Date.GetJustDate();
                DateTime ToDate = To.Date.Value.Date.GetJustDate();
                // Captions and stock amounts are reset before validation, so a failed run does not
                // leave the previous period's figures on screen.
                OStockCaption.Text = "Opening Stock (" + FromDate.ToString(Settings.Global.DateFormatString) + ")";
                OStock.OriginalAmount = decimal.Zero;
                CStockCaption.Text = "Closing Stock (" + ToDate.ToString(Settings.Global.DateFormatString) + ")";
                CStock.OriginalAmount = decimal.Zero;
                if (FromDate > ToDate)
                {
                    throw (new DorlenoException("Invalid Period !"));
                }
                if (Goods.ID == 0)
                {
                    throw (new DorlenoException("Please select an item !"));
                }
                Connection = await ConnectionString.GetConnectionAsync();
                // Removes the previous run's rows. A CommandTimeout of 0 lets these statements run
                // without a time limit.
                SqlCommand Command = new("DELETE FROM ONEX." + GoodsTable, Connection)
                {
                    CommandTimeout = 0
                };
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = GetSql();
                Command.Parameters.AddWithValue("@BEGIN", FromDate);
                Command.Parameters.AddWithValue("@END", ToDate);
                await Command.ExecuteNonQueryAsync();
                // Footer totals are computed only when a single document type is chosen; with
                // "(All)" the footers are blanked.
                if (DocumentId > 0)
                {
                    // The same command object is reused, so the date parameters are cleared before
                    // the totals query, which takes none.
                    Command.Parameters.Clear();
                    string Sql = "SELECT SUM(AMOUNT) AS AMOUNT, SUM(DISCOUNT) AS DISCOUNT, SUM(TAXABLE) AS TAXABLE, SUM(NET) AS NET, ";
                    Sql += "SUM(MARGIN) AS MARGIN FROM ONEX." + GoodsTable;
                    Command.CommandText = Sql;
                    DataTable Table = await new SqlDataAdapter(Command).GetTable();
                    decimal Amount = decimal.Zero;
                    decimal Discount = decimal.Zero;
                    decimal Taxable = decimal.Zero;
                    decimal Net = decimal.Zero;
                    decimal Margin = decimal.Zero;
                    // SUM over an empty table returns one row of NULLs. The DBNull checks then
                    // leave each total at zero.
                    if (Table.Rows.Count == 1)
                    {
                        DataRow TotalsRow = Table.Rows[0];
                        if (TotalsRow["AMOUNT"] != DBNull.Value)
                        {
                            Amount = (decimal)TotalsRow["AMOUNT"];
                        }
                        if (TotalsRow["DISCOUNT"] != DBNull.Value)
                        {
                            Discount = (decimal)TotalsRow["DISCOUNT"];
                        }
                        if (TotalsRow["TAXABLE"] != DBNull.Value)
                        {
                            Taxable = (decimal)TotalsRow["TAXABLE"];
                        }
                        if (TotalsRow["NET"] != DBNull.Value)
                        {
                            Net = (decimal)TotalsRow["NET"];
                        }
                        if (TotalsRow["MARGIN"] != DBNull.Value)
                        {
                            Margin = (decimal)TotalsRow["MARGIN"];
                        }
                    }
                    GLGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
                    GLGrid.GetColumn("DISCOUNT").Footer = Discount.ToString(Settings.Global.NumberFormat);
                    GLGrid.GetColumn("TAXABLE").Footer = Taxable.ToString(Settings.Global.NumberFormat);
                    GLGrid.GetColumn("NET").Footer = Net.ToString(Settings.Global.NumberFormat);
                    // The margin footer is shown only for document types 7 to 9, the same range
                    // for which GetSql computes MARGIN.
                    if (DocumentId >= 7 && DocumentId <= 9)
                    {
                        GLGrid.GetColumn("MARGIN").Footer = Margin.ToString(Settings.Global.NumberFormat);
                    }
                    else
                    {
                        GLGrid.GetColumn("MARGIN").Footer = "";
                    }
                }
                else
                {
                    GLGrid.GetColumn("AMOUNT").Footer = "";
                    GLGrid.GetColumn("DISCOUNT").Footer = "";
                    GLGrid.GetColumn("TAXABLE").Footer = "";
                    GLGrid.GetColumn("NET").Footer = "";
                    GLGrid.GetColumn("MARGIN").Footer = "";
                }
                // Stock figures are fetched only when no account, document or people filter is
                // set; otherwise both stock panels are collapsed.
                if (Account.ID == 0 && DocumentId == 0 && People.ID == 0)
                {
                    OpStockPanel.Visibility = Visibility.Visible;
                    ClStockPanel.Visibility = Visibility.Visible;
                    Command.Parameters.Clear();
                    // ONEX.GETSTOCK takes the item, batch and location as integer text, where 0
                    // means all for batch and location, plus the date parameter. It is called once
                    // with @BEGIN and once with @END.
                    string Sql = "SELECT ONEX.GETSTOCK(" + Goods.ID + ", " + BatchId + ", " + Location + ", @BEGIN) AS OSTOCK, ONEX.GETSTOCK(";
                    Sql += Goods.ID + ", " + BatchId + ", " + Location + ", @END) AS CSTOCK; ";
                    Command.CommandText = Sql;
                    Command.Parameters.AddWithValue("@BEGIN", FromDate);
                    Command.Parameters.AddWithValue("@END", ToDate);
                    DataTable Table = await new SqlDataAdapter(Command).GetTable();
                    if (Table.Rows.Count == 1)
                    {
                        OStock.OriginalAmount = (decimal)Table.Rows[0]["OSTOCK"];
                        CStock.OriginalAmount = (decimal)Table.Rows[0]["CSTOCK"];
                    }
                }
                else
                {
                    OpStockPanel.Visibility = Visibility.Collapsed;
                    ClStockPanel.Visibility = Visibility.Collapsed;
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            if (Result)
            {
                // The grid is reset only after a successful run, and only after StopWait has
                // re-enabled the window.
                GLGrid.Reset();
            }
            this.PushFocus();
            return Result;
        }
        /// <summary>
        /// Defines the grid columns, each bound by FieldName to a column of the goods scratch
        /// table, and then starts the grid over that table. It relies on the table already
        /// existing.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE"
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "ACCOUNT",
                FillGrid = true
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Batch",
                Footer = "",
                FieldName = "BATCH"
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT"
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Quantity",
                FieldName = "QUANTITY",
                Decimals = Settings.Global.QuantityDecimals,
                FormatString = Settings.Global.QuantityFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "F",
                ToolTip = "Free of Cost",
                FieldName = "FREE",
                GetBool = delegate (string g)
                {
                    // Only the exact string "Y" shows as checked; "N", null or anything else is
                    // unchecked.
                    return g=="Y"?true:false;
                },
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "U",
                ToolTip = "Do NOT Update Inventory",
                FieldName = "NOSTOCK",
                GetBool = delegate (string g)
                {
                    return g == "Y" ? true : false;
                },
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "R",
                ToolTip = "Replacement\nof Damaged Goods",
                FieldName = "REPLACED",
                GetBool = delegate (string g)
                {
                    return g == "Y" ? true : false;
                },
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Rate",
                Footer = "",
                FieldName = "RATE",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Discount",
                Footer = "",
                FieldName = "DISCOUNT",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Taxable",
                Footer = "",
                FieldName = "TAXABLE",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            // The header text comes from the tax system setting, and the rate is shown with 3
            // decimals instead of the money format.
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = Settings.Global.TaxSystem,
                Footer = "",
                FieldName = "GST",
                Decimals = 3,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Net",
                Footer = "",
                FieldName = "NET",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Margin",
                Footer = "",
                FieldName = "MARGIN",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            // TRANSORT is hidden and marked as the sort column, so rows follow that value rather
            // than any visible column.
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true
            };
            GLGrid.Columns.Add(Column);
            // The hidden TRANS and DOCUMENT columns are what View_Click reads to open the source
            // document.
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "TRANS",
                Footer = "",
                FieldName = "TRANS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "D",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            // The identity ID from BuildTable is the hidden primary key of the grid rows.
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            GLGrid.Columns.Add(Column);
            GLGrid.BrowseData = new SQLBrowse(GLGrid, ConnectionString.Database, "ONEX." + GoodsTable, null, null);
            GLGrid.Start();
        }
        private void Refresh_Click(object sender, RoutedEventArgs e) => _ = GetTransactionsAsync();
        /// <summary>
        /// This local DocumentId shadows the filter field, so opening a document leaves the report
        /// filter unchanged. A missing TRANS or DOCUMENT value raises DataReadError, and a document
        /// opens only when both IDs are positive.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (GLGrid.HasRows())
            {
                try
                {
                    int TransId = 0, DocumentId = 0;
                    DocumentClass DocClass = DocumentClass.Regular;
                    FieldValue Values = GLGrid.GetCurrentFieldValue("TRANS");
                    if (Values.Present)
                    {
                        TransId = (int)Values.Value;
                    }
                    else
                    {
                        throw (new DorlenoException(ErrorStrings.DataReadError));
                    }
                    Values = GLGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Values.Present)
                    {
                        DocumentId = (int)Values.Value;
                    }
                    else
                    {
                        throw (new DorlenoException(ErrorStrings.DataReadError));
                    }
                    if (TransId > 0 && DocumentId > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentId), DocClass, TransId, this, true);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            this.PushFocus();
        }
        /// <summary>
        /// Same projection and conversion rules as GetSql, but it writes the item name instead of
        /// the account name and applies no item or batch filter. Each optional clause is prefixed
        /// with " AND ", so the WHERE is valid even when no optional filter is set.
        /// </summary>
        private string GetAccountSql()
        {
            string Sql = "INSERT INTO ONEX." + AccountTable + " ";
            Sql += "(TRANS, DOCUMENT, TRANSORT, DATE, NUMBER, DTYPE, GOODS, BATCH, UNIT, ";
            Sql += "QUANTITY, FREE, NOSTOCK, REPLACED, RATE, AMOUNT, DISCOUNT, TAXABLE, GST, NET, MARGIN) ";
            Sql += "SELECT T.ID AS TRANS, T.DOCUMENT, T.TRANSORT, T.DATE, T.NUMBER, D.DTYPE AS DTYPE, G.NAME AS GOODS, B.NAME AS BATCH, ";
            Sql += "IIF(I.DIVISION = 'N',U.UNIT,U.DIVISION) AS UNIT, ";
            Sql += "IIF(I.DIVISION = 'Y',I.QUANTITY,I.QUANTITY / IIF(IV.CONVERSION > 0,IV.CONVERSION,1)) AS QUANTITY, I.FREE, I.NOSTOCK, I.REPLACED, ";
            Sql += "IIF(I.QUANTITY > 0 AND I.AMOUNT > 0,I.AMOUNT / IIF(I.DIVISION = 'N',I.QUANTITY / IIF(IV.CONVERSION > 0,IV.CONVERSION,1),I.QUANTITY),0) AS RATE, ";
            Sql += "IIF(I.AMDPOSTED = 'Y',I.AMOUNT,0) AS AMOUNT, IIF(I.AMDPOSTED = 'Y',I.DPOSTED,0) AS DISCOUNT, ";
            Sql += "IIF(I.TAXPOSTED = 'Y',I.TAXABLE,0) AS TAXABLE, M.RATE AS GST, ";
            Sql += "IIF(I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y',I.NET,0) AS NET, ";
            Sql += DocumentId < 7 || DocumentId > 9 ? "0 AS MARGIN " : "IIF(I.AMDPOSTED = 'Y',(I.AMOUNT - I.DPOSTED) - (IIF(IV.CONVERSION > 0,I.QUANTITY / IV.CONVERSION,I.QUANTITY) * I.COSTRATE),0) AS MARGIN ";
            Sql += "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID ";
            Sql += "INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID ";
            Sql += "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID LEFT OUTER JOIN ONEX.MAINTAX AS M ON I.MAINTAX = M.ID ";
            Sql += "WHERE T.TYPE = 'R' AND T.DOCUMENT <= 11 AND T.DATE >= @BEGIN AND T.DATE <= @END";
            Sql += Location > 0 ? " AND T.LOCATION = " + Location.ToString() : "";
            Sql += DocumentId > 0 ? " AND T.DOCUMENT = " + DocumentId.ToString() : "";
            Sql += this.Account.ID > 0 ? " AND T.ACCOUNT = " + this.Account.ID.ToString() : "";
            Sql += this.People.ID > 0 ? " AND T.PEOPLE = " + this.People.ID.ToString() : "";

            return Sql;
        }
        private void Account_Click(object sender, RoutedEventArgs e) => _ = GetAccountTransactionsAsync();
        /// <summary>
        /// Fills the account table from GetAccountSql and, on success, opens AccountGoodsLedger
        /// over it. An account or a person must be chosen first. The totals are declared outside
        /// the try so the dialog set-up after the finally block can read them.
        /// </summary>
        public async Task<bool> GetAccountTransactionsAsync()
        {
            bool Result = false;
            decimal Amount = decimal.Zero;
            decimal Discount = decimal.Zero;
            decimal Taxable = decimal.Zero;
            decimal Net = decimal.Zero;
            decimal Margin = decimal.Zero;
            StartWait();
            SqlConnection Connection = null;
            // These dates are declared before the try block, because the dialog below uses them,
            // and read inside it, so a date box with no value reaches the error message and StopWait.
            DateTime FromDate = DateTime.MinValue;
            DateTime ToDate = DateTime.MinValue;
            try
            {
                FromDate = From.Date.Value.Date.GetJustDate();
                ToDate = To.Date.Value.Date.GetJustDate();
                if (FromDate > ToDate)
                {
                    throw (new DorlenoException("Invalid Period !"));
                }
                // Either picker is enough. With both set, both filters apply.
                if (Account.ID == 0 && People.ID == 0)
                {
                    throw (new DorlenoException("Please select an Account or\nCustomer or Vendor !"));
                }
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new("DELETE FROM ONEX." + AccountTable, Connection)
                {
                    CommandTimeout = 0
                };
                await Command.ExecuteNonQueryAsync();
                Command.CommandText = GetAccountSql();
                Command.Parameters.AddWithValue("@BEGIN", FromDate);
                Command.Parameters.AddWithValue("@END", ToDate);
                await Command.ExecuteNonQueryAsync();
                // As in GetTransactionsAsync, totals are summed only for a single document type.
                // With "(All)" the dialog's total properties are simply not assigned.
                if (DocumentId > 0)
                {
                    Command.Parameters.Clear();
                    string Sql = "SELECT SUM(AMOUNT) AS AMOUNT, SUM(DISCOUNT) AS DISCOUNT, SUM(TAXABLE) AS TAXABLE, SUM(NET) AS NET, ";
                    Sql += "SUM(MARGIN) AS MARGIN FROM ONEX." + AccountTable;
                    Command.CommandText = Sql;
                    DataTable Table = await new SqlDataAdapter(Command).GetTable();
                    if (Table.Rows.Count == 1)
                    {
                        DataRow TotalsRow = Table.Rows[0];
                        if (TotalsRow["AMOUNT"] != DBNull.Value)
                        {
                            Amount = (decimal)TotalsRow["AMOUNT"];
                        }
                        if (TotalsRow["DISCOUNT"] != DBNull.Value)
                        {
                            Discount = (decimal)TotalsRow["DISCOUNT"];
                        }
                        if (TotalsRow["TAXABLE"] != DBNull.Value)
                        {
                            Taxable = (decimal)TotalsRow["TAXABLE"];
                        }
                        if (TotalsRow["NET"] != DBNull.Value)
                        {
                            Net = (decimal)TotalsRow["NET"];
                        }
                        if (TotalsRow["MARGIN"] != DBNull.Value)
                        {
                            Margin = (decimal)TotalsRow["MARGIN"];
                        }
                    }
                }
                Result = true;
            }
            catch (Exception Ex)
            {
                Result = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The dialog is built only after a successful run, once StopWait has re-enabled the
            // window.
            if (Result)
            {
                AccountGoodsLedger DView = new();
                if (DocumentId > 0)
                {
                    DView.Amount = Amount.ToString(Settings.Global.NumberFormat);
                    DView.Discount = Discount.ToString(Settings.Global.NumberFormat);
                    DView.Taxable = Taxable.ToString(Settings.Global.NumberFormat);
                    DView.Net = Net.ToString(Settings.Global.NumberFormat);
                    // Margin is passed only for document types 7 to 9, matching the MARGIN
                    // expression in GetAccountSql.
                    if (DocumentId >= 7 && DocumentId <= 9)
                    {
                        DView.Margin = Margin.ToString(Settings.Global.NumberFormat);
                    }
                }
                DView.TableName = AccountTable;
                // Joins the two names with " : " only when both are non-empty. Account "A" with
                // person "P" gives "A : P", and only "P" gives "P".
                DView.AccountName = Account.EntityName + (!string.IsNullOrEmpty(People.EntityName) ? (!string.IsNullOrEmpty(Account.EntityName)?" : ":"") + People.EntityName : "");
                // Uses the visible list entry, so "(All)" is shown as the transaction name when no
                // type is chosen.
                DView.TransactionName = Documents[Transaction.SelectedIndex].Name;
                DView.PeriodString = FromDate.ToString(Settings.Global.DateFormatString) + " to " + ToDate.ToString(Settings.Global.DateFormatString);
                DView.Owner = this;
                DView.ShowDialog();
            }
            this.PushFocus();
            return Result;
        }
        /// <summary>
        /// The People picker is cleared first and then tied to the newly chosen account's ID and
        /// name, so a person picked under an earlier account does not carry over.
        /// </summary>
        private void Account_Selected(object sender, RoutedEventArgs e)
        {
            People.ResetData();
            People.Account = Account.ID;
            People.AccountName = Account.EntityName;
        }
    }
}
