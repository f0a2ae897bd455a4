/*
 * Reports goods transactions. On load the window fills the document, document class, batch and
 * supply type pickers and sets a date range inside the configured period. It then drops and
 * recreates a work table and sets up the grid's columns over that table. GetTransactionsAsync
 * empties the work table and refills it from a database table function, chosen by whether one
 * goods item is picked. It then runs one tax update per tax type and sums the money columns into
 * the grid footers. The grid browses the work table through a goods-group condition that SetFilter
 * adds or removes, and View opens the document behind the current row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports;

public partial class GoodsTransactions : Window
{
    public int Location = Settings.Location;
    /// <summary>
    /// Item source of the Batches picker; AddBatches rebuilds it and always ends it with a default
    /// BatchItem, which it selects.
    /// </summary>
    public ObservableCollection<BatchItem> BatchList { get; set; } = [];
    private readonly string[] DocClasses = ["R", "F", "T", "D", "P"];
    /// <summary>
    /// The work table is dropped and recreated on every load and emptied on every refresh, so it
    /// holds only the latest query's rows.
    /// </summary>
    private readonly string TableName = Utility.GetReportTableName("A");
    private List<Document> Documents;
    private List<SupplyType> SupplyTypes;

    public GoodsTransactions()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Without the permission the location control is hidden, so the location stays at the
        // configured one unless SetLocation is called from elsewhere.
        if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
        {
            ChangeLocation.Visibility = Visibility.Hidden;
        }
        HelpBox.ToolTip = Document.GetVisuals();
        AddContextMenu();
        Documents = [];
        // Only documents with ID above 3 are offered; for example IDs 1 to 3 are skipped and ID 4
        // is kept.
        foreach (Document D in Settings.Documents)
        {
            if (D.ID > 3)
            {
                Documents.Add(D);
            }
        }
        // Appended last with ID 0; an ID of 0 goes to @DOCUMENT as the all-documents choice, and
        // GetTransactionsAsync then forces the first document class.
        Documents.Add(new Document
        {
            ID = 0,
            Name = "(All Regular Documents)"
        });
        TTypes.ItemsSource = Documents;
        // Preselects by position, so which document starts selected depends on the order of
        // Settings.Documents.
        TTypes.SelectedIndex = 3;
        // The tooltip names every document with ID 13 or above as excluded from the all-documents
        // entry; the loop only builds the text and filters nothing.
        string ToolTipData = "(All Regular Documents)\nexcludes the following.\n";
        ToolTipService.SetShowDuration(TTypes, CommonProperties.ToolTipDuration);
        foreach (Document D in Settings.Documents)
        {
            if (D.ID >= 13)
            {
                ToolTipData += "\n" + D.Name;
            }
        }
        TTypes.ToolTip = ToolTipData;
        foreach (string DocClassCode in DocClasses)
        {
            // Adds one display text per code, in DocClasses order, which keeps combo index and
            // array index aligned.
            _ = DocClass.Items.Add(Document.GetDocumentClass(DocClassCode).ToString());
        }
        DocClass.SelectedIndex = 0;

        // Run before any goods item is picked, so with Goods.ID not above 0 the picker gets only
        // the default entry.
        AddBatches();
        From.OriginalDate = Settings.StartDate!.Value.Date.GetJustDate();
        DateTime JustToday = DateTime.Now.GetJustDate();
        // To becomes today when today lies inside the period, otherwise the period end; for
        // example, today after EndDate gives To = EndDate.
        if (JustToday >= Settings.StartDate && JustToday <= Settings.EndDate)
        {
            To.OriginalDate = JustToday;
        }
        else
        {
            To.OriginalDate = Settings.EndDate!.Value.Date.GetJustDate();
        }
        SupplyTypes = [];
        foreach (SupplyType S in Settings.TaxSystem.SupplyTypes)
        {
            SupplyTypes.Add(S);
        }

        // Appended last with ID 0 and then selected through Count - 1, so the report starts over
        // all supply types.
        SupplyTypes.Add(new SupplyType
        {
            ID = 0,
            Name = "(All Supply Types)"
        });
        SupplyType.ItemsSource = SupplyTypes;
        SupplyType.SelectedIndex = SupplyTypes.Count - 1;
        // Declared outside the try so the finally block can close it even if GetConnection throws
        // and it is still null.
        SqlConnection Connection = null;
        try
        {
            Connection = ConnectionString.GetConnection();
            // Dropping any existing table before CREATE TABLE lets a table left from an earlier
            // opening be replaced; without it the create would fail.
            DbCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
            _ = Command.ExecuteNonQuery();
            Command.CommandText = BuildTable();
            _ = Command.ExecuteNonQuery();
            // The grid is started only after the table exists, because its browse reads that
            // table.
            StartGrid();
        }
        catch (Exception Ex)
        {
            // On any failure the input panels are disabled, so no refresh can run against a table
            // that may not exist.
            this.Invalidate();
            FirstPanel.IsEnabled = false;
            SecondPanel.IsEnabled = false;
            ThirdPanel.IsEnabled = false;
            ExceptionMessage.ShowError(Ex, Title);
        }
        finally
        {
            ConnectionString.CloseConnection(Connection);
        }
    }

    public void PushFocus()
    {
        // Called after a refresh, a filter change and a view so keyboard focus returns to the
        // grid.
        _ = IVTransGrid.Focus();
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Change_Location(object sender, MouseButtonEventArgs e)
    {
        GetLocation();
    }

    private void GetLocation()
    {
        // The dialog receives the current location through RetValue.ID and writes its choice back
        // into the same object; a cancelled dialog leaves Location and the shown name unchanged.
        ReturnValue RetValue = new();
        Locations.LocationSelection ListWindow = new();
        RetValue.ID = Location;
        ListWindow.RetParams = RetValue;
        ListWindow.Owner = this;
        _ = ListWindow.ShowDialog();
        if (!RetValue.Cancelled)
        {
            SetLocation(RetValue);
        }
    }

    public void SetLocation(ReturnValue R)
    {
        // Changes only the field and the shown name; the new location takes effect at the next
        // refresh.
        Location = R.ID;
        LocationName.Text = R.Name;
    }

    private void AddContextMenu()
    {
        FontFamilyConverter FFConvert = new();
        ContextMenu CMenu = new();
        // Both menu items route to Menu_Click, which tells them apart by their Tag strings.
        MenuItem MItem = new()
        {
            Header = "Select a Location",
            FontFamily = (FontFamily)FFConvert.ConvertFromString(CommonProperties.FontFamily),
            Tag = "Select"
        };
        MItem.Click += new RoutedEventHandler(Menu_Click);
        _ = CMenu.Items.Add(MItem);
        MItem = new MenuItem
        {
            Header = "Select All Locations",
            FontFamily = (FontFamily)FFConvert.ConvertFromString(CommonProperties.FontFamily),
            Tag = "All"
        };
        MItem.Click += new RoutedEventHandler(Menu_Click);
        _ = CMenu.Items.Add(MItem);
        ChangeLocation.ContextMenu = CMenu;
        ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
    }

    private void Menu_Click(object sender, RoutedEventArgs e)
    {
        // Tag "Select" opens the location dialog; any other tag sets location 0 named "All".
        if ((string)((MenuItem)sender).Tag == "Select")
        {
            GetLocation();
        }
        else
        {
            ReturnValue RetValue = new()
            {
                ID = 0,
                Name = "All"
            };
            SetLocation(RetValue);
        }
    }

    private void Goods_Selected(object sender, RoutedEventArgs e)
    {
        AddBatches();
    }

    public void AddBatches()
    {
        // Cleared first so batches of a previously chosen item never remain; when no goods item is
        // chosen the list ends up with just the default entry.
        BatchList.Clear();
        if (Goods.ID > 0)
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // Batches of the chosen item, latest expiry first; a NULL EXPDATE becomes a null
                // Expiry.
                SqlCommand Command = new("SELECT * FROM ONEX.BATCH WHERE GOODS = " + Goods.ID.ToString() + " ORDER BY EXPDATE DESC;", Connection);
                DataSet DS = new();
                SqlDataAdapter DA = new(Command);
                _ = DA.Fill(DS, "T");
                foreach (DataRow R in DS.Tables["T"].Rows)
                {
                    BatchList.Add(new BatchItem
                    {
                        ID = (int)R["ID"],
                        Name = (string)R["NAME"],
                        Expiry = R["EXPDATE"] == DBNull.Value ? null : (DateTime)R["EXPDATE"]
                    });
                }
            }
            catch (Exception Ex)
            {
                // A failed load is reported, and execution still falls through to append the
                // default entry.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }
        // The default entry is appended after any loaded batches and selected, so Batches has a
        // selection when GetTransactionsAsync casts Batches.SelectedValue.
        BatchList.Add(new BatchItem());
        Batches.SelectedIndex = BatchList.Count - 1;
    }

    public string BuildTable()
    {
        // The column list matches the INSERT in GetTransactionsAsync, with the GSTFieldsSql
        // fragment placed before NET; the grid and the footer totals read columns named T plus
        // each tax type ID, so those must come from that fragment.
        return "CREATE TABLE ONEX." + TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, INVTRANS INT DEFAULT 0, INVENTORY INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', MAINTAX INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', ACCOUNT INT DEFAULT 0, GOODS INT DEFAULT 0, DIVISION CHAR(1) DEFAULT 'N', CONVERSION DECIMAL(18,4) DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, FREE CHAR(1) DEFAULT 'N', AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, TAXPOSTED CHAR(1) DEFAULT 'Y', " + FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0)";
    }

    public void StartGrid()
    {
        // Columns without a Function show stored fields; each Function is an SQL expression with
        // an alias equal to FieldName, computed from stored IDs such as ACCOUNT, GOODS or
        // DOCUMENT.
        DGridColumn DateColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.DateTime,
            Header = "Date",
            Footer = "",
            FieldName = "DATE",
            FormatString = Settings.Global!.DateFormatString
        };
        IVTransGrid.Columns.Add(DateColumn);
        DGridColumn TypeColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Type",
            ToolTip = "Document Type",
            Footer = "",
            FieldName = "DTYPE",
            Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE"
        };
        IVTransGrid.Columns.Add(TypeColumn);
        DGridColumn NumberColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Number",
            Footer = "",
            FieldName = "NUMBER"
        };
        IVTransGrid.Columns.Add(NumberColumn);
        DGridColumn PartyColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Particulars",
            Footer = "",
            FieldName = "PARTY",
            Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY",
            FillGrid = true
        };
        IVTransGrid.Columns.Add(PartyColumn);
        DGridColumn DescriptionColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Goods or Service",
            Footer = "",
            FieldName = "GS",
            Function = "ONEX.GETGOODSNAME (GOODS) AS GS"
        };
        IVTransGrid.Columns.Add(DescriptionColumn);
        DGridColumn CodeColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Code",
            Footer = "",
            FieldName = "GCODE",
            Function = "ONEX.GETGOODSCODE(GOODS) AS GCODE"
        };
        IVTransGrid.Columns.Add(CodeColumn);
        DGridColumn UnitColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Unit",
            Footer = "",
            FieldName = "UNIT",
            Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT"
        };
        IVTransGrid.Columns.Add(UnitColumn);
        DGridColumn CategoryColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "Category",
            Footer = "",
            FieldName = "GCAT",
            Function = "ONEX.GETGOODSCATEGORY(GOODS) AS GCAT"
        };
        IVTransGrid.Columns.Add(CategoryColumn);
        // For DIVISION 'N' the stored quantity is divided by CONVERSION, using 1 when CONVERSION
        // is not positive; for example QUANTITY 24 with CONVERSION 12 shows 2, and with CONVERSION
        // 0 it shows 24. Other DIVISION values show QUANTITY as stored.
        DGridColumn QuantityColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Quantity",
            Footer = "",
            FieldName = "QTY",
            Function = "CASE WHEN DIVISION = 'N' THEN QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1) ELSE QUANTITY END AS QTY",
            FormatString = Settings.Global!.QuantityFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        IVTransGrid.Columns.Add(QuantityColumn);
        DGridColumn FreeColumn = new(DGridColumnType.CheckBox, IVTransGrid)
        {
            Header = "F",
            ToolTip = "Free of Cost",
            Footer = "",
            FieldName = "FREE",
            GetBool = b => b == "Y" ? true : false,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        IVTransGrid.Columns.Add(FreeColumn);
        DGridColumn ValueColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Amount",
            Footer = "",
            FieldName = "AMOUNT",
            FormatString = Settings.Global!.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        IVTransGrid.Columns.Add(ValueColumn);
        DGridColumn PostedDColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Discount",
            Footer = "",
            FieldName = "DPOSTED",
            FormatString = Settings.Global!.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        IVTransGrid.Columns.Add(PostedDColumn);
        DGridColumn TaxableColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Taxable",
            Footer = "",
            FieldName = "TAXABLE",
            FormatString = Settings.Global!.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        IVTransGrid.Columns.Add(TaxableColumn);
        // The header is the tax system's name, while the cell shows the main tax name looked up
        // from MAINTAX.
        DGridColumn TaxMethodColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = Settings.Global.TaxSystem,
            Footer = "",
            FieldName = "TNAME",
            HorizontalContentAlignment = HorizontalAlignment.Right,
            Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME"
        };
        IVTransGrid.Columns.Add(TaxMethodColumn);
        // One decimal column per tax type, named T plus its ID (ID 2 gives T2);
        // GetTransactionsAsync uses the same names for the footers.
        foreach (TaxType T in Settings.TaxSystem.TaxTypes)
        {
            string ColumnName = "T" + T.ID.ToString();
            DGridColumn TColumn = new(DGridColumnType.TextBox, IVTransGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = T.ShortName,
                Footer = "",
                FieldName = ColumnName,
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            IVTransGrid.Columns.Add(TColumn);
        }
        DGridColumn NetColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Net",
            Footer = "",
            FieldName = "NET",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        IVTransGrid.Columns.Add(NetColumn);
        // Hidden but marked as the sort column, so rows are ordered by the SORTCOL values that the
        // transaction function supplies.
        DGridColumn SortColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.String,
            Header = "SORT",
            Footer = "",
            FieldName = "SORTCOL",
            IsSortColumn = true,
            Hidden = true
        };
        IVTransGrid.Columns.Add(SortColumn);
        // ID is the work table's identity key and identifies rows for the grid.
        DGridColumn IDColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "ID",
            Footer = "",
            FieldName = "ID",
            IsPrimaryKey = true,
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        IVTransGrid.Columns.Add(IDColumn);
        // TRANS and DOCUMENT are hidden, and View_Click reads them to open the document behind the
        // current row.
        DGridColumn TColumn1 = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "T",
            Footer = "",
            FieldName = "TRANS",
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        IVTransGrid.Columns.Add(TColumn1);
        DGridColumn DColumn = new(DGridColumnType.TextBox, IVTransGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "D",
            Footer = "",
            FieldName = "DOCUMENT",
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        IVTransGrid.Columns.Add(DColumn);
        // Set up only after every column is added; Start then begins browsing the work table.
        IVTransGrid.BrowseData = new SQLBrowse(IVTransGrid, ConnectionString.Database, "ONEX." + TableName);
        IVTransGrid.Start();
    }

    /// <summary>
    /// A chosen group matches goods whose category is that group or any of its child groups; with
    /// no group the "GG" condition is removed. Reset reloads the grid either way.
    /// </summary>
    public void SetFilter()
    {
        if (Groups.ID > 0)
        {
            string Criteria = "(ONEX.GETCATEGORY(GOODS) = " + Groups.ID.ToString() + " OR ONEX.GETCATEGORY(GOODS) IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")))";
            IVTransGrid.AddWhere("GG", Criteria);
        }
        else
        {
            IVTransGrid.RemoveWhere("GG");
        }
        IVTransGrid.Reset();
        PushFocus();
    }

    /// <summary>
    /// Returns true only when clearing, filling, the tax updates and the totals all succeed; the
    /// panels stay disabled and the wait indicator shows until the finally block.
    /// </summary>
    public async Task<bool> GetTransactionsAsync()
    {
        bool WentWell = false;
        FirstPanel.IsEnabled = false;
        SecondPanel.IsEnabled = false;
        ThirdPanel.IsEnabled = false;
        ExitPanel.IsEnabled = false;
        Wait.StartWait();
        Message.Visibility = Visibility.Visible;
        SqlConnection Connection = null;
        try
        {
            Connection = await ConnectionString.GetConnectionAsync();
            // A CommandTimeout of 0 removes the time limit; the same command object is reused for
            // every statement below.
            SqlCommand Command = new("DELETE FROM ONEX." + TableName, Connection)
            {
                CommandTimeout = 0
            };
            _ = await Command.ExecuteNonQueryAsync();
            // Goods.ID above 0 selects GETGITRANSACTIONS, otherwise GETFITRANSACTIONS; both take
            // the same 15 parameters. The tax columns are left out here and filled by the per-tax
            // updates further down.
            string Sql = "INSERT INTO ONEX." + TableName + " (TRANS, INVTRANS, INVENTORY, SORTCOL, MAINTAX, DOCUMENT, DATE, NUMBER, ACCOUNT, GOODS, DIVISION, CONVERSION, QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, TAXPOSTED, NET) SELECT TRANS, INVTRANS, INVENTORY, SORTCOL, MAINTAX, DOCUMENT, DATE, NUMBER, ACCOUNT, GOODS, DIVISION, CONVERSION, QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, TAXPOSTED, NET FROM ONEX." + (Goods.ID > 0 ? "GETGITRANSACTIONS" : "GETFITRANSACTIONS") + "(@GOODS, @BATCH, @LOCATION, @DOCUMENT, @TYPE, @ACCOUNT, @BEGIN, @END, @SUPPLYTYPE, @STATE, @REGISTERED, @COMPOSIT, @ZERORATE, @EXEMPT, @RCM);";
            Command.CommandText = Sql;
            _ = Command.Parameters.AddWithValue("@GOODS", Goods.ID);
            _ = Command.Parameters.AddWithValue("@BATCH", ((BatchItem)Batches.SelectedValue).ID);
            _ = Command.Parameters.AddWithValue("@LOCATION", Location);
            _ = Command.Parameters.AddWithValue("@DOCUMENT", ((Document)TTypes.SelectedValue).ID);
            // The all-documents entry resets the class combo before it is read, so @TYPE becomes
            // "R" and the combo shows that.
            if (((Document)TTypes.SelectedValue).ID == 0)
            {
                DocClass.SelectedIndex = 0;
            }
            _ = Command.Parameters.AddWithValue("@TYPE", DocClasses[DocClass.SelectedIndex]);
            _ = Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
            _ = Command.Parameters.AddWithValue("@BEGIN", From.Date!.Value.Date.GetJustDate());
            _ = Command.Parameters.AddWithValue("@END", To.Date!.Value.Date.GetJustDate());
            _ = Command.Parameters.AddWithValue("@SUPPLYTYPE", ((SupplyType)SupplyType.SelectedValue).ID);
            // Any supply type other than ID 1 resets State before its ID is read for @STATE, so a
            // state picked earlier is not sent.
            if (((SupplyType)SupplyType.SelectedValue).ID != 1)
            {
                State.ResetData();
            }
            _ = Command.Parameters.AddWithValue("@STATE", State.ID);
            // Three-state check boxes map to X for indeterminate, Y for checked and N for
            // unchecked; the same mapping is used for every flag below.
            _ = Command.Parameters.AddWithValue("@REGISTERED", Registered.IsChecked == null ? "X" : Registered.IsChecked == true ? "Y" : "N");
            // Unless Registered is checked, Composition is set to indeterminate and sent as X.
            if (Registered.IsChecked == null || Registered.IsChecked == false)
            {
                Composition.IsChecked = null;
            }
            _ = Command.Parameters.AddWithValue("@COMPOSIT", Composition.IsChecked == null ? "X" : Composition.IsChecked == true ? "Y" : "N");
            _ = Command.Parameters.AddWithValue("@ZERORATE", ZeroRated.IsChecked == null ? "X" : ZeroRated.IsChecked == true ? "Y" : "N");
            _ = Command.Parameters.AddWithValue("@EXEMPT", Exempted.IsChecked == null ? "X" : Exempted.IsChecked == true ? "Y" : "N");
            _ = Command.Parameters.AddWithValue("@RCM", RCM.IsChecked == null ? "X" : RCM.IsChecked == true ? "Y" : "N");
            _ = await Command.ExecuteNonQueryAsync();
            // Cleared because the update and total statements below take no parameters.
            Command.Parameters.Clear();
            foreach (TaxType T in Settings.TaxSystem.TaxTypes)
            {
                // Runs one update per tax type against the work table, after the insert has filled
                // it.
                Command.CommandText = FinancialFunctions.UpdateGSTSql(T, "ONEX." + TableName);
                _ = await Command.ExecuteNonQueryAsync();
            }
            // Builds one totals query; with tax types 1 and 2 it reads "SUM(AMOUNT)…, SUM(T1) AS
            // T1, SUM(T2) AS T2, SUM(NET) AS NET FROM …".
            Sql = "SELECT SUM(AMOUNT) AS AMOUNT, SUM(DPOSTED) AS DPOSTED, SUM(TAXABLE) AS TAXABLE";
            foreach (TaxType T in Settings.TaxSystem.TaxTypes)
            {
                string ColumnName = "T" + T.ID.ToString();
                Sql += ", SUM(" + ColumnName + ") AS " + ColumnName;
                // Tax footers are first set to a formatted zero, so they show zero if no totals
                // row is read.
                IVTransGrid.GetColumn(ColumnName).Footer = 0.ToString(Settings.Global!.NumberFormat);
            }
            Sql += ", SUM(NET) AS NET FROM ONEX." + TableName;
            Command.CommandText = Sql;
            DataTable RecordSet = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
            decimal AmountSum = 0, DiscountSum = 0, TaxableSum = 0, NetSum = 0;
            // An aggregate without GROUP BY returns one row; on an empty table its sums are NULL,
            // which the DBNull checks turn into zeros.
            if (RecordSet.Rows.Count == 1)
            {
                DataRow R = RecordSet.Rows[0];
                if (R["AMOUNT"] != DBNull.Value)
                {
                    AmountSum = (decimal)R["AMOUNT"];
                }
                if (R["DPOSTED"] != DBNull.Value)
                {
                    DiscountSum = (decimal)R["DPOSTED"];
                }
                if (R["TAXABLE"] != DBNull.Value)
                {
                    TaxableSum = (decimal)R["TAXABLE"];
                }
                if (R["NET"] != DBNull.Value)
                {
                    NetSum = (decimal)R["NET"];
                }
                foreach (TaxType T in Settings.TaxSystem.TaxTypes)
                {
                    decimal TSum = 0;
                    string ColumnName = "T" + T.ID.ToString();
                    if (R[ColumnName] != DBNull.Value)
                    {
                        TSum = (decimal)R[ColumnName];
                    }
                    IVTransGrid.GetColumn(ColumnName).Footer = TSum.ToString(Settings.Global!.NumberFormat);
                }
            }
            // Set outside the row check, so these four footers show zero when no totals row is
            // read.
            IVTransGrid.GetColumn("AMOUNT").Footer = AmountSum.ToString(Settings.Global!.NumberFormat);
            IVTransGrid.GetColumn("DPOSTED").Footer = DiscountSum.ToString(Settings.Global!.NumberFormat);
            IVTransGrid.GetColumn("TAXABLE").Footer = TaxableSum.ToString(Settings.Global!.NumberFormat);
            IVTransGrid.GetColumn("NET").Footer = NetSum.ToString(Settings.Global!.NumberFormat);
            WentWell = true;
        }
        catch (Exception Ex)
        {
            WentWell = false;
            ExceptionMessage.ShowError(Ex, Title);
        }
        finally
        {
            // Closes the connection, stops the wait and re-enables the panels whether or not the
            // steps succeeded.
            ConnectionString.CloseConnection(Connection);
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            FirstPanel.IsEnabled = true;
            SecondPanel.IsEnabled = true;
            ThirdPanel.IsEnabled = true;
            ExitPanel.IsEnabled = true;
        }
        if (WentWell)
        {
            // The grid is reloaded only after success; on failure it keeps the rows it already
            // had.
            IVTransGrid.Reset();
            // With a single item chosen, the goods name, code and category columns get a narrow
            // width, because every row would repeat that item; otherwise width 0 sizes them to
            // their content.
            if (Goods.ID > 0)
            {
                IVTransGrid.GetColumn("GS").Width = 3;
                IVTransGrid.GetColumn("GCODE").Width = 3;
                IVTransGrid.GetColumn("GCAT").Width = 3;
            }
            else
            {
                IVTransGrid.GetColumn("GS").Width = 0;
                IVTransGrid.GetColumn("GCODE").Width = 0;
                IVTransGrid.GetColumn("GCAT").Width = 0;
            }
            // Rebuilt so the width changes take effect; SetFilter then reapplies the group
            // condition and resets the grid again.
            IVTransGrid.RebuildGrid();
            StatusBox.Text = Utility.GetUpdatedTime();
            SetFilter();
            PushFocus();
        }
        return WentWell;
    }

    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        // The task is not awaited; GetTransactionsAsync shows its own errors, and its result is
        // discarded here.
        _ = GetTransactionsAsync();
    }

    private void View_Click(object sender, RoutedEventArgs e)
    {
        if (IVTransGrid.HasRows())
        {
            try
            {
                int T = 0, D = 0;
                FieldValue FValue;
                // Both hidden fields must be present or a read error is thrown and shown; the
                // document opens only when both values are positive.
                FValue = IVTransGrid.GetCurrentFieldValue("TRANS");
                if (FValue.Present)
                {
                    T = (int)FValue.Value!;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                FValue = IVTransGrid.GetCurrentFieldValue("DOCUMENT");
                if (FValue.Present)
                {
                    D = (int)FValue.Value!;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                if (T > 0 && D > 0)
                {
                    _ = DocumentView.ViewDocument(Document.GetDocument(D), DocumentClass.Regular, T, this, true);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
        // Focus returns to the grid whether or not a document was opened.
        PushFocus();
    }
}
