/*
 * Builds a stock movement report for one item and shows it in a grid, and also lists movements for
 * a chosen account or trading party in a separate window. On load, the window drops and recreates
 * two working tables with one shared schema. It then binds the grid to the goods table, and may
 * fill it at once from Params. Combo box handlers and the location menu keep the filters in
 * fields: Location, BatchId and DocumentId. The two query builders read those fields together with
 * the Goods, Account and People boxes. Each run clears its working table, inserts matching
 * movements with INSERT ... SELECT, and then adds column totals and opening and closing stock
 * where they apply.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Dorleno.Locations;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#pragma warning disable CS8632
#pragma warning disable CS8619
#pragma warning disable CS8600

namespace Dorleno.OtherReports
{
    public partial class GoodsLedger : Window
    {
        /// <summary>
        /// When Params.Goods is positive at load time, its dates, item and location preset the
        /// filters and the report runs straight away.
        /// </summary>
        public IOParams? Params { get; set; }
        /// <summary>
        /// Location filter used by both queries; 0 means all locations and adds no location
        /// condition to the SQL.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Batch filter; 0 means every batch of the item, and it is also what the "(All)" entry at
        /// index 0 of the batch list maps to.
        /// </summary>
        private int BatchId;
        /// <summary>
        /// Document filter; 0 means all of documents 1 to 11, and it is the ID of the "(All)"
        /// entry.
        /// </summary>
        private int DocumentId;
        private ObservableCollection<BatchItem> Batches;
        private ObservableCollection<Document> Documents;
        /// <summary>
        /// Stays false while the window loads and while the batch list is rebuilt, so the selection
        /// handlers ignore changes made by code and leave BatchId and DocumentId alone.
        /// </summary>
        private bool Started;

        /// <summary>
        /// Name of the working table behind GLGrid; it is rebuilt on every load and emptied on
        /// every refresh.
        /// </summary>
        private string GoodsTable = Utility.GetReportTableName("G");
        /// <summary>
        /// Name of the working table handed to the account window; it has the same columns as
        /// GoodsTable.
        /// </summary>
        private string AccountTable = Utility.GetReportTableName("T");

        public GoodsLedger()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The drop and create steps run before StartGrid, because the grid's SQLBrowse reads the
        /// goods table. The connection is closed in finally whether or not a step fails.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlConnection Connection = null;

            try
            {
                AddContextMenu();
                // Only documents with IDs 4 to 11 are offered, with "(All)" added last; selecting
                // the last index leaves DocumentId at 0, which matches that entry.
                Documents = [];

                foreach (Document doc in Settings.Documents)
                {
                    if (doc.ID > 3 && doc.ID < 12)
                    {
                        Documents.Add(doc);
                    }
                }

                Documents.Add(new Document() { ID = 0, Name = "(All)" });
                Transaction.ItemsSource = Documents;
                Transaction.SelectedIndex = Documents.Count - 1;

                Batches = [];
                BatchList.ItemsSource = Batches;
                From.OriginalDate = Settings.StartDate;
                To.OriginalDate = Utility.GetReportDate();

                Connection = ConnectionString.GetConnection();
                // Drops any table left from an earlier run, so the CREATE below never fails on an
                // existing name and the columns always match BuildTable.
                string sql = "IF OBJECT_ID('ONEX." + GoodsTable + "','U') IS NOT NULL DROP TABLE ONEX." + GoodsTable + "; ";
                SqlCommand Command = new(sql, Connection);
                Command.ExecuteNonQuery();

                Command.CommandText = BuildTable(GoodsTable);
                Command.ExecuteNonQuery();

                sql = "IF OBJECT_ID('ONEX." + AccountTable + "','U') IS NOT NULL DROP TABLE ONEX." + AccountTable + "; ";
                Command.CommandText = sql;
                Command.ExecuteNonQuery();

                Command.CommandText = BuildTable(AccountTable);
                Command.ExecuteNonQuery();

                StartGrid();

                // GetBatches runs before the location is set and the query starts. The query is
                // started without being awaited, so the code below it runs once the first await
                // yields.
                if (Params.Goods > 0)
                {
                    From.OriginalDate = Params.From;
                    To.OriginalDate = Params.To;
                    Goods.ID = Params.Goods;
                    Goods.ReadData();
                    GetBatches();
                    ReturnValue val = new()
                    {
                        ID = Params.Location,
                        Name = Params.LocationName
                    };

                    SetLocation(val);
                    // Started is still false here, so BatchId and DocumentId keep their default of
                    // 0 for this first run.
                    _ = GetTransactionsAsync();
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Set only after the combo boxes have been filled and their initial selections made,
            // so those selections do not count as user choices.
            Started = true;
            PushFocus();
        }

        private void PushFocus()
        {
            GLGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Passes the current Location to the dialog in a ReturnValue, which the dialog writes back
        /// into. The result is applied only when the dialog was not cancelled.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue ret = new();
            LocationSelection loc = new();
            ret.ID = Location;
            loc.RetParams = ret;
            loc.Owner = this;
            loc.ShowDialog();

            if (!ret.Cancelled)
            {
                SetLocation(ret);
            }
        }

        /// <summary>
        /// Sets both the filter value and the label, so the text on screen always matches the
        /// Location used by the next query.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both menu items share one handler, which tells them apart by their string Tag: "Select"
        /// or "All".
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter conv = new();
            ContextMenu menu = new();

            MenuItem lmenu = new()
            {
                Header = "Select a Location",
                FontFamily = (FontFamily)conv.ConvertFromString(CommonProperties.FontFamily),
                Tag = "Select"
            };

            lmenu.Click += Menu_Click;
            menu.Items.Add(lmenu);

            lmenu = new()
            {
                Header = "Select All Locations",
                FontFamily = (FontFamily)conv.ConvertFromString(CommonProperties.FontFamily),
                Tag = "All"
            };

            lmenu.Click += Menu_Click;
            menu.Items.Add(lmenu);

            ChangeLocation.ContextMenu = menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        /// <summary>
        /// Any tag other than "Select" resets the location to ID 0 with the name "All", which drops
        /// the location condition from both queries.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem Source = (MenuItem)sender;
            string tag = (string)Source.Tag;

            if (tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue val = new()
                {
                    ID = 0,
                    Name = "All"
                };

                SetLocation(val);
            }
        }

        /// <summary>
        /// Clears Started while the batch list is rebuilt, so the selection changed by GetBatches
        /// is not handled as a user choice.
        /// </summary>
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            Started = false;
            GetBatches();
            Started = true;
        }

        /// <summary>
        /// Always clears the batch list and resets BatchId first, so a previous item's batch never
        /// filters the new item.
        /// </summary>
        private void GetBatches()
        {
            BatchId = 0;
            Batches.Clear();

            if (Goods.ID > 0)
            {
                // The batch combo box is enabled only for items with batches. For other items it
                // stays empty and BatchId stays 0.
                BatchList.IsEnabled = Goods.IsBatch;

                if (Goods.IsBatch)
                {
                    // The first entry returned is renamed "(All)" and selected; Batch_Selected
                    // treats index 0 as no batch filter.
                    BatchItem.GetBatches(Goods.ID, Batches, true);
                    Batches[0].Name = "(All)";
                    BatchList.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Index 0 ("(All)") and an empty list both leave BatchId at 0; any other index takes the
        /// ID of that batch.
        /// </summary>
        private void Batch_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (Goods.ID > 0)
                {
                    BatchId = 0;

                    if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                    {
                        BatchId = Batches[BatchList.SelectedIndex].ID;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the selected index to a document ID. With the list built in Window_Loaded, the last
        /// index gives 0 (all documents).
        /// </summary>
        private void Transaction_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                DocumentId = Documents[Transaction.SelectedIndex].ID;
            }
        }

        /// <summary>
        /// Disables the whole window while a query runs, so no filter can change and no second
        /// query can start until StopWait.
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
        /// Both working tables use this schema. The identity ID is the grid's primary key, and
        /// TRANSORT is its hidden sort key. The goods query leaves GOODS at its default '' and the
        /// account query leaves ACCOUNT at its default ''.
        /// </summary>
        public string BuildTable(string TableName)
        {
            string sql = "CREATE TABLE ONEX." + TableName + " (" +
                "ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                "TRANS INT DEFAULT 0, " +
                "DOCUMENT INT DEFAULT 0, " +
                "TRANSORT VARCHAR(30) DEFAULT '', " +
                "DATE DATETIME, " +
                "NUMBER VARCHAR(20) DEFAULT '', " +
                "DTYPE VARCHAR(3) DEFAULT '', " +
                "ACCOUNT VARCHAR(50) DEFAULT '', " +
                "GOODS VARCHAR(50) DEFAULT '', " +
                "CODE VARCHAR(50) DEFAULT '', " +
                "BATCH VARCHAR(50) DEFAULT '', " +
                "UNIT VARCHAR(20) DEFAULT '', " +
                "QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                "FREE CHAR(1) DEFAULT 'N', " +
                "NOSTOCK CHAR(1) DEFAULT 'N', " +
                "REPLACED CHAR(1) DEFAULT 'N', " +
                "RATE DECIMAL(18,4) DEFAULT 0, " +
                "AMOUNT DECIMAL(18,4) DEFAULT 0, " +
                "DISCOUNT DECIMAL(18,4) DEFAULT 0, " +
                "TAXABLE DECIMAL(18,4) DEFAULT 0, " +
                "GST DECIMAL(18,4) DEFAULT 0, " +
                "NET DECIMAL(18,4) DEFAULT 0, " +
                "MARGIN DECIMAL(18,4) DEFAULT 0" +
                ")";

            return sql;
        }

        private string GetSql()
        {
            string sql = "INSERT INTO ONEX." + GoodsTable + " " +
                "(TRANS, DOCUMENT, TRANSORT, DATE, NUMBER, DTYPE, ACCOUNT, BATCH, UNIT, QUANTITY, FREE, NOSTOCK, REPLACED, RATE, AMOUNT, DISCOUNT, TAXABLE, GST, NET, " +
                "MARGIN) SELECT " +
                "T.ID AS TRANS, " +
                "T.DOCUMENT, " +
                "T.TRANSORT, " +
                "T.DATE, " +
                "T.NUMBER, " +
                "D.DTYPE AS DTYPE, " +
                "A.NAME AS ACCOUNT, " +
                "B.NAME AS BATCH, " +
                "IIF(I.DIVISION = 'N', U.UNIT, U.DIVISION) AS UNIT, " +
                "IIF(I.DIVISION = 'Y', I.QUANTITY, I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)) AS QUANTITY, " +
                "I.FREE, " +
                "I.NOSTOCK, " +
                "I.REPLACED, " +
                "IIF(I.QUANTITY > 0 AND I.AMOUNT > 0, I.AMOUNT / IIF(I.DIVISION = 'N', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), I.QUANTITY), 0) AS RATE, " +
                "IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT, " +
                "IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0) AS DISCOUNT, " +
                "IIF(I.TAXPOSTED = 'Y', I.TAXABLE, 0) AS TAXABLE, " +
                "M.RATE AS GST, " +
                "IIF(I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y', I.NET, 0) AS NET, ";

            // Margin is computed only when DocumentId is 7, 8 or 9: amount less discount less
            // quantity times COSTRATE. For example, amount 600, discount 50, quantity 24,
            // conversion 12 and cost rate 200 give 550 - 2 * 200 = 150. Every other DocumentId, 0
            // included, gives 0.
            sql += DocumentId < 7 || DocumentId > 9 
                   ? "0 AS MARGIN " 
                   : "IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED) - (IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) * I.COSTRATE), 0) AS MARGIN ";
            
            // Quantity is kept as stored when DIVISION is 'Y'. Otherwise it is divided by
            // CONVERSION, or by 1 if CONVERSION is not positive. With quantity 24 and conversion
            // 12 that gives 2 in U.UNIT, and RATE is the amount over that same quantity: 600 / 2 =
            // 300.
            sql += "FROM ONEX.INVTRANS AS I " +
                   "INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
                   "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                   "INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID " +
                   "INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID " +
                   "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                   "INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                   "LEFT OUTER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID " +
                   "LEFT OUTER JOIN ONEX.MAINTAX AS M ON I.MAINTAX = M.ID " +
                   "WHERE T.TYPE = 'R' AND T.DOCUMENT <= 11 AND T.DATE >= @BEGIN AND T.DATE <= @END AND " +
                   (Location > 0 ? "T.LOCATION = " + Location.ToString() + " AND " : "") +
                   (DocumentId > 0 ? "T.DOCUMENT = " + DocumentId.ToString() + " AND " : "") +
                   (Account.ID > 0 ? "T.ACCOUNT = " + Account.ID.ToString() + " AND " : "") +
                   (People.ID > 0 ? "T.PEOPLE = " + People.ID.ToString() + " AND " : "") +
                   (BatchId > 0 ? "IV.BATCH = " + BatchId.ToString() + " AND " : "") +
                   "IV.GOODS = " + Goods.ID.ToString() + ";";

            return sql;
        }

        /// <summary>
        /// Validates the period and the item, refills GoodsTable, then sets the footers and the
        /// stock panels from the current filters. It returns true only if every step succeeded, and
        /// reloads the grid only in that case.
        /// </summary>
        public async Task<bool> GetTransactionsAsync()
        {
            bool Result = false;
            StartWait();
            SqlConnection Connection = null;

            try
            {
                // The captions and stock boxes are reset before validation, so a rejected run
                // never leaves the figures of the previous run on screen.
                DateTime FromDate = From.Date.Value.Date.GetJustDate();
                DateTime ToDate = To.Date.Value.Date.GetJustDate();
                OStockCaption.Text = "Opening Stock (" + FromDate.ToString(Settings.Global.DateFormatString) + ")";
                OStock.OriginalAmount = 0;
                CStockCaption.Text = "Closing Stock (" + ToDate.ToString(Settings.Global.DateFormatString) + ")";
                CStock.OriginalAmount = 0;

                // Both checks throw inside the try, so the catch reports them and finally still
                // closes the connection and ends the wait.
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                if (Goods.ID==0)
                {
                    throw new DorlenoException("Please select an item !");
                }

                Connection = await ConnectionString.GetConnectionAsync();
                // CommandTimeout 0 lets the delete and the insert run without a time limit. The
                // same command object is reused for every later statement on this connection.
                SqlCommand Command = new("DELETE FROM ONEX." + GoodsTable, Connection)
                {
                    CommandTimeout = 0
                };

                await Command.ExecuteNonQueryAsync();
                Command.CommandText = GetSql();
                Command.Parameters.AddWithValue("@BEGIN", FromDate);
                Command.Parameters.AddWithValue("@END", ToDate);
                await Command.ExecuteNonQueryAsync();

                // Column totals are shown only when a single document type is selected; with all
                // documents the footers are blanked.
                if (DocumentId > 0)
                {
                    Command.Parameters.Clear();
                    string sql = "SELECT " +
                        "SUM(AMOUNT) AS AMOUNT, " +
                        "SUM(DISCOUNT) AS DISCOUNT, " +
                        "SUM(TAXABLE) AS TAXABLE, " +
                        "SUM(NET) AS NET, " +
                        "SUM(MARGIN) AS MARGIN " +
                        "FROM ONEX." + GoodsTable;

                    Command.CommandText = sql;

                    SqlDataAdapter DataAdapter = new(Command);
                    DataTable Table = await DataAdapter.GetTable();
                    decimal Amount = 0;
                    decimal Discount = 0;
                    decimal Taxable = 0;
                    decimal Net = 0;
                    decimal Margin = 0;

                    // SUM over an empty table returns one row of NULLs, so each DBNull check
                    // leaves its total at 0 instead of failing the cast.
                    if (Table.Rows.Count == 1)
                    {
                        DataRow Row = Table.Rows[0];

                        if (Row["AMOUNT"] != DBNull.Value)
                        {
                            Amount = (decimal)Row["AMOUNT"];
                        }

                        if (Row["DISCOUNT"] != DBNull.Value)
                        {
                            Discount = (decimal)Row["DISCOUNT"];
                        }

                        if (Row["TAXABLE"] != DBNull.Value)
                        {
                            Taxable = (decimal)Row["TAXABLE"];
                        }

                        if (Row["NET"] != DBNull.Value)
                        {
                            Net = (decimal)Row["NET"];
                        }

                        if (Row["MARGIN"] != DBNull.Value)
                        {
                            Margin = (decimal)Row["MARGIN"];
                        }
                    }

                    GLGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
                    GLGrid.GetColumn("DISCOUNT").Footer = Discount.ToString(Settings.Global.NumberFormat);
                    GLGrid.GetColumn("TAXABLE").Footer = Taxable.ToString(Settings.Global.NumberFormat);
                    GLGrid.GetColumn("NET").Footer = Net.ToString(Settings.Global.NumberFormat);

                    // The margin footer is filled only for documents 7 to 9, the same range for
                    // which GetSql computes margin.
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

                // Opening and closing stock are shown only when no account, document or party
                // filter is set. GETSTOCK gets the same item, batch and location as the grid, with
                // FromDate for the opening figure and ToDate for the closing one.
                if (Account.ID==0 && DocumentId==0 && People.ID==0)
                {
                    OpStockPanel.Visibility = Visibility.Visible;
                    ClStockPanel.Visibility = Visibility.Visible;
                    // Clears the parameters before adding @BEGIN and @END again, because adding
                    // the same names twice to one command is rejected.
                    Command.Parameters.Clear();
                    string sql = string.Format("SELECT ONEX.GETSTOCK({0}, {1}, {2}, @BEGIN) AS OSTOCK, ONEX.GETSTOCK({0}, {1}, {2}, @END) AS CSTOCK; ", Goods.ID, BatchId, Location);
                    Command.CommandText = sql;
                    Command.Parameters.AddWithValue("@BEGIN", FromDate);
                    Command.Parameters.AddWithValue("@END", ToDate);
                    SqlDataAdapter DataAdapter = new(Command);
                    DataTable Table = await DataAdapter.GetTable();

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
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // The grid reloads from GoodsTable only after the wait has ended, and only on success;
            // after an error it keeps the rows it showed before.
            if (Result)
            {
                GLGrid.Reset();
            }

            PushFocus();
            return Result;
        }

        /// <summary>
        /// Defines the grid columns over GoodsTable. Each FieldName must match a column created by
        /// BuildTable, and SQLBrowse reads its rows from that table, so call this only after the
        /// table exists.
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
                FieldName = "DTYPE",
            };

            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER",
            };

            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "ACCOUNT",
                FillGrid = true,
            };

            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Batch",
                Footer = "",
                FieldName = "BATCH",
            };

            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Unit",
                Footer = "",
                FieldName = "UNIT",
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
            // The three flag columns show a tick when the stored CHAR(1) value is "Y". With
            // AllowMouseClick false they only display the flag and cannot be toggled.
            Column = new DGridColumn(DGridColumnType.CheckBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "F",
                ToolTip = "Free of Cost",
                FieldName = "FREE",
                GetBool = delegate (string g)
                {
                    return g == "Y";
                },
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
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
                    return g == "Y";
                },
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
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
                    return g == "Y";
                },
                AllowMouseClick = false,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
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
            // The header comes from the configured tax system, and the column shows the rate taken
            // from MAINTAX with three decimals.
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

            // TRANSORT is the hidden sort column, so rows follow the stored sort key rather than
            // the visible date or number.
            GLGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, GLGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true
            };

            // TRANS and DOCUMENT are hidden but kept in the grid because View_Click reads them
            // from the current row to open its document.
            GLGrid.Columns.Add(Column);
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
            // The identity ID is the grid's primary key, which keeps two lines of the same
            // transaction distinct.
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

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = GetTransactionsAsync();
        }

        /// <summary>
        /// Opens the transaction behind the current row. A missing TRANS or DOCUMENT value raises a
        /// read error, and a zero ID opens nothing. The document class passed is always Regular.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (GLGrid.HasRows())
            {
                try
                {
                    int TransId = 0;
                    int DocId = 0;
                    DocumentClass DocType = DocumentClass.Regular;
                    FieldValue Val = GLGrid.GetCurrentFieldValue("TRANS");

                    if (Val.Present)
                    {
                        TransId = (int)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Val = GLGrid.GetCurrentFieldValue("DOCUMENT");

                    if (Val.Present)
                    {
                        DocId = (int)Val.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (TransId > 0 && DocId > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocId), DocType, TransId, this, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Uses the same columns and conversions as GetSql, but stores the item name instead of the
        /// account name and has no item or batch condition. It therefore lists every item moved
        /// within the account, party, document and location filters.
        /// </summary>
        private string GetAccountSql()
        {
            string sql = "INSERT INTO ONEX." + AccountTable + " " +
                "(TRANS, DOCUMENT, TRANSORT, DATE, NUMBER, DTYPE, GOODS, BATCH, UNIT, QUANTITY, FREE, NOSTOCK, REPLACED, RATE, AMOUNT, DISCOUNT, TAXABLE, GST, NET, " +
                "MARGIN) SELECT " +
                "T.ID AS TRANS, " +
                "T.DOCUMENT, " +
                "T.TRANSORT, " +
                "T.DATE, " +
                "T.NUMBER, " +
                "D.DTYPE AS DTYPE, " +
                "G.NAME AS GOODS, " +
                "B.NAME AS BATCH, " +
                "IIF(I.DIVISION = 'N', U.UNIT, U.DIVISION) AS UNIT, " +
                "IIF(I.DIVISION = 'Y', I.QUANTITY, I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)) AS QUANTITY, " +
                "I.FREE, " +
                "I.NOSTOCK, " +
                "I.REPLACED, " +
                "IIF(I.QUANTITY > 0 AND I.AMOUNT > 0, I.AMOUNT / IIF(I.DIVISION = 'N', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), I.QUANTITY), 0) AS RATE, " +
                "IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT, " +
                "IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0) AS DISCOUNT, " +
                "IIF(I.TAXPOSTED = 'Y', I.TAXABLE, 0) AS TAXABLE, " +
                "M.RATE AS GST, " +
                "IIF(I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y', I.NET, 0) AS NET, ";

            sql += DocumentId < 7 || DocumentId > 9 
                   ? "0 AS MARGIN " 
                   : "IIF(I.AMDPOSTED = 'Y', (I.AMOUNT - I.DPOSTED) - (IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) * I.COSTRATE), 0) AS MARGIN ";
            
            sql += "FROM ONEX.INVTRANS AS I " +
                   "INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
                   "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                   "INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID " +
                   "INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID " +
                   "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                   "INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                   "LEFT OUTER JOIN ONEX.MAINTAX AS M ON I.MAINTAX = M.ID " +
                   "WHERE T.TYPE = 'R' AND T.DOCUMENT <= 11 AND T.DATE >= @BEGIN AND T.DATE <= @END";
            
            // Here each filter adds a leading " AND ", so the fixed date condition always ends the
            // base clause and any filter can be left out on its own.
            sql += Location > 0 ? " AND T.LOCATION = " + Location.ToString() : "";
            sql += DocumentId > 0 ? " AND T.DOCUMENT = " + DocumentId.ToString() : "";
            sql += Account.ID > 0 ? " AND T.ACCOUNT = " + Account.ID.ToString() : "";
            sql += People.ID > 0 ? " AND T.PEOPLE = " + People.ID.ToString() : "";
            return sql;
        }

        private void Account_Click(object sender, RoutedEventArgs e)
        {
            _ = GetAccountTransactionsAsync();
        }

        /// <summary>
        /// Validates the period and requires an account or a party, refills AccountTable, and
        /// totals it when one document type is selected. On success it opens a modal window that
        /// reads AccountTable.
        /// </summary>
        public async Task<bool> GetAccountTransactionsAsync()
        {
            bool Result = false;
            decimal Amount = 0;
            decimal Discount = 0;
            decimal Taxable = 0;
            decimal Net = 0;
            decimal Margin = 0;
            StartWait();
            SqlConnection Connection = null;
            DateTime FromDate = default;
            DateTime ToDate = default;

            try
            {
                FromDate = From.Date.Value.Date.GetJustDate();
                ToDate = To.Date.Value.Date.GetJustDate();

                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                // Both boxes being 0 would list every item for the period, so the run is refused.
                if (Account.ID==0 && People.ID==0)
                {
                    throw new DorlenoException("Please select an Account or\nCustomer or Vendor !");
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

                if (DocumentId > 0)
                {
                    Command.Parameters.Clear();
                    string sql = "SELECT " +
                        "SUM(AMOUNT) AS AMOUNT, " +
                        "SUM(DISCOUNT) AS DISCOUNT, " +
                        "SUM(TAXABLE) AS TAXABLE, " +
                        "SUM(NET) AS NET, " +
                        "SUM(MARGIN) AS MARGIN " +
                        "FROM ONEX." + AccountTable;

                    Command.CommandText = sql;

                    SqlDataAdapter DataAdapter = new(Command);
                    DataTable Table = await DataAdapter.GetTable();

                    if (Table.Rows.Count == 1)
                    {
                        DataRow Row = Table.Rows[0];

                        if (Row["AMOUNT"] != DBNull.Value)
                        {
                            Amount = (decimal)Row["AMOUNT"];
                        }

                        if (Row["DISCOUNT"] != DBNull.Value)
                        {
                            Discount = (decimal)Row["DISCOUNT"];
                        }

                        if (Row["TAXABLE"] != DBNull.Value)
                        {
                            Taxable = (decimal)Row["TAXABLE"];
                        }

                        if (Row["NET"] != DBNull.Value)
                        {
                            Net = (decimal)Row["NET"];
                        }

                        if (Row["MARGIN"] != DBNull.Value)
                        {
                            Margin = (decimal)Row["MARGIN"];
                        }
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
                StopWait();
            }

            if (Result)
            {
                AccountGoodsLedger Card = new();

                // Totals reach the modal window only when one document type is chosen, and margin
                // only for documents 7 to 9. Otherwise those fields of the window are not set.
                if (DocumentId > 0)
                {
                    Card.Amount = Amount.ToString(Settings.Global.NumberFormat);
                    Card.Discount = Discount.ToString(Settings.Global.NumberFormat);
                    Card.Taxable = Taxable.ToString(Settings.Global.NumberFormat);
                    Card.Net = Net.ToString(Settings.Global.NumberFormat);

                    if (DocumentId >= 7 && DocumentId <= 9)
                    {
                        Card.Margin = Margin.ToString(Settings.Global.NumberFormat);
                    }
                }

                Card.TableName = AccountTable;
                // Joins the two names with " : " only when both are present. For example, account
                // "A1" with party "P1" gives "A1 : P1", and party "P1" alone gives "P1".
                Card.AccountName = Account.EntityName + (!string.IsNullOrEmpty(People.EntityName) ? (!string.IsNullOrEmpty(Account.EntityName) ? " : " : "") + People.EntityName : "");
                Card.TransactionName = Documents[Transaction.SelectedIndex].Name;
                Card.PeriodString = FromDate.ToString(Settings.Global.DateFormatString) + " to " + ToDate.ToString(Settings.Global.DateFormatString);
                Card.Owner = this;
                Card.ShowDialog();
            }

            PushFocus();
            return Result;
        }

        /// <summary>
        /// Clears the People box and passes it the chosen account's ID and name, so a party chosen
        /// earlier under another account does not carry over.
        /// </summary>
        private void Account_Selected(object sender, RoutedEventArgs e)
        {
            People.ResetData();
            People.Account = Account.ID;
            People.AccountName = Account.EntityName;
        }
    }
}
