/*
 * Summarises transaction volumes (quantity, free quantity and amount) per goods item over a date
 * range, for one document type and one location or all of them, and shows them in a grid. On load
 * it fills the pickers, creates the grid-backing table T and starts the grid. Refresh runs
 * Get_ValueAsync: it keeps one connection open, runs the session-table SQL once on it, and runs
 * the build procedure again only when the period changes. It then loads per-item totals from
 * GetSql into Inventory and passes them to BuildReport, which lists items flat or walks the
 * category tree through ExpandGroup and ListGoods. Enter or the Summary button takes the current
 * row's goods or group id, loads per-date totals into Summary and opens StockBalances with them.
 * The connection and the Initialised flag are shared by every query, and #SUMMARY is a SQL Server
 * local temporary table, so it exists only on that connection.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;
using Dorleno;
using Dorleno.Locations;

namespace Dorleno.FinancialReports;

public partial class VolumeSummary : Window
{
    /// <summary>
    /// Period last loaded into #SUMMARY. Get_ValueAsync compares it with the pickers to decide
    /// whether to run the build procedure again, and ShowSummary passes it on instead of the picker
    /// values.
    /// </summary>
    public System.DateTime    FromDate;
    public System.DateTime    ToDate;
    /// <summary>
    /// Set by List_Options from the Goods picker. BuildReport and RowColor choose between a flat
    /// item list and a category tree from it.
    /// </summary>
    public StockListOptions   StockListOptions;
    /// <summary>
    /// Rows shown in the grid, with the columns created in BuildTable. It is cleared on every
    /// refresh and refilled by BuildReport.
    /// </summary>
    public DataTable          T;
    /// <summary>
    /// Category tree from GOODSGROUPCHILDREN(0), ordered by LEVEL and NAME. ExpandGroup links
    /// parents to children through its ID and PARENT columns.
    /// </summary>
    public DataTable          Groups;
    /// <summary>
    /// One row per goods item with summed QUANTITY, FREE and AMOUNT plus name, code, type, group
    /// and unit, as returned by the main GetSql query.
    /// </summary>
    public DataTable          Inventory;
    /// <summary>
    /// Per-date totals for one item or one group, filled by GetSummary and handed to StockBalances
    /// as its table.
    /// </summary>
    public DataTable          Summary;
    /// <summary>
    /// A single instance shared by every grid cell. RowColor changes it and returns it, so every
    /// path must set each property it relies on.
    /// </summary>
    public DGridRowColor      GridRowColor;

    /// <summary>
    /// Zero means all locations. GetSql adds a location filter only when this is greater than zero,
    /// and it reads the value when the query is built.
    /// </summary>
    public int             Location = Settings.Location;
    public ObservableCollection<Document>
                           Documents;
    /// <summary>
    /// Kept open between refreshes so that #SUMMARY survives. WindowClose closes it, and
    /// Get_ValueAsync replaces it until Initialised is set.
    /// </summary>
    public SqlConnection   Connection;
    /// <summary>
    /// Becomes true once the session-table SQL has run on the current connection. GetSummary does
    /// nothing until then.
    /// </summary>
    public bool            Initialised;

    public VolumeSummary()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // Users without the change-location permission lose the location picker and stay on
            // the default Settings.Location.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                ChangeLocation.Visibility = Visibility.Collapsed;

            AddContextMenu();

            // Field names of the grid columns registered with the shared row colour.
            GridRowColor = new DGridRowColor();
            GridRowColor.Targets.Add("NAME");
            GridRowColor.Targets.Add("CODE");
            GridRowColor.Targets.Add("UNIT");
            GridRowColor.Targets.Add("QUANTITY");
            GridRowColor.Targets.Add("FREE");
            GridRowColor.Targets.Add("AMOUNT");

            // The period defaults to the configured start date through today, or through the
            // configured end date when today falls outside the start-to-end range.
            From.OriginalDate        = DateExtension.GetJustDate(((System.DateTime)Settings.StartDate).Date);
            System.DateTime D        = DateExtension.GetJustDate(System.DateTime.Now);
            if (D >= (System.DateTime)Settings.StartDate && D <= (System.DateTime)Settings.EndDate)
                To.OriginalDate    = D;
            else
                To.OriginalDate    = DateExtension.GetJustDate(((System.DateTime)Settings.EndDate).Date);

            // Only documents with IDs 5 to 11 are copied. Two net entries are then appended that
            // reuse IDs 4 and 7. Because they are always the last two entries, Get_ValueAsync and
            // GetSummary treat the last two indices as net mode. For example, with 7 copied
            // documents Count is 9, so indices 7 and 8 exceed Count - 3 = 6.
            Documents                = [];
            foreach (Document Document in Settings.Documents)
            {
                if (Document.ID > 3 && Document.ID < 12)
                    Documents.Add(Document);
            }

            Documents.Add(new Document { ID = 4, Name = "Purchase - Net of Debit and Credit Notes", DType = "PUX" });
            Documents.Add(new Document { ID = 7, Name = "Sales - Net of Debit and Credit Notes", DType = "SAX" });

            TType.ItemsSource        = Documents;
            // Starts on the last entry, net sales.
            TType.SelectedIndex      = Documents.Count - 1;

            // GetSql filters on the GSA index: 0 keeps goods, 1 keeps services and any other index
            // keeps both.
            GSA.ItemsSource          = Dorleno.ListType.GetTypeList(ListTypes.GSATypes);
            GSA.SetIndex("A");

            // BuildTable must run before StartGrid, because the grid's BrowseTable binds to T.
            BuildTable();
            StartGrid();
        }
        catch (Exception ex)
        {
            ExceptionMessage.ShowError(ex, Title);
        }
    }

    /// <summary>
    /// Asks for confirmation, then closes the shared connection together with its #SUMMARY table
    /// before closing the window. Answering No returns focus to the grid.
    /// </summary>
    public void WindowClose()
    {
        MessageBoxResult Result = AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !",
                                            Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

        if (Result == MessageBoxResult.Yes)
        {
            ConnectionString.CloseConnection(Connection);
            Connection = null;
            Close();
        }
        else
            PushFocus();
    }

    private void PushFocus()
    {
        ISummaryGrid.Focus();
    }

    private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        WindowClose();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        WindowClose();
    }

    private void Change_Location(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        GetLocation();
    }

    /// <summary>
    /// Passes the current Location in R.ID to the selection dialog, which fills R. The choice is
    /// applied only when the dialog was not cancelled.
    /// </summary>
    private void GetLocation()
    {
        ReturnValue R       = new();
        LocationSelection F = new();
        R.ID                = Location;
        F.RetParams         = R;
        F.Owner             = this;
        F.ShowDialog();

        if (!R.Cancelled)
            SetLocation(R);
    }

    /// <summary>
    /// Changes only the filter value and the label. Nothing is reloaded until the next refresh.
    /// </summary>
    public void SetLocation(ReturnValue R)
    {
        Location             = R.ID;
        LocationName.Text    = R.Name;
    }

    /// <summary>
    /// Adds a right-click menu with two items that share Menu_Click and are told apart by their
    /// Tag.
    /// </summary>
    private void AddContextMenu()
    {
        System.Windows.Media.FontFamilyConverter FFC = new();
        System.Windows.Controls.ContextMenu CM       = new();

        System.Windows.Controls.MenuItem Select      = new();
        Select.Header        = "Select a Location";
        Select.FontFamily    = (System.Windows.Media.FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
        Select.Tag           = "Select";
        Select.Click        += Menu_Click;
        CM.Items.Add(Select);

        System.Windows.Controls.MenuItem All = new();
        All.Header           = "Select All Locations";
        All.FontFamily       = (System.Windows.Media.FontFamily)FFC.ConvertFromString(CommonProperties.FontFamily);
        All.Tag              = "All";
        All.Click           += Menu_Click;
        CM.Items.Add(All);

        ChangeLocation.ContextMenu  = CM;
        ChangeLocation.ToolTip      = "Select Location." +
                                      "\nTo display a menu of options right click here.";
    }

    /// <summary>
    /// The "Select" tag opens the dialog. The other item sets Location to 0, which GetSql treats as
    /// no location filter.
    /// </summary>
    private void Menu_Click(object sender, RoutedEventArgs e)
    {
        if ((string)((System.Windows.Controls.MenuItem)sender).Tag == "Select")
            GetLocation();
        else
        {
            ReturnValue R    = new();
            R.ID             = 0;
            R.Name           = "All";
            SetLocation(R);
        }
    }

    /// <summary>
    /// Index 0 gives Items, 1 gives Categories and any other index gives ItemAndCategories. The
    /// change shows only after the next BuildReport.
    /// </summary>
    private void List_Options(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        StockListOptions = Goods.SelectedIndex == 0 ? StockListOptions.Items : Goods.SelectedIndex == 1 ? StockListOptions.Categories : StockListOptions.ItemAndCategories;
    }

    /// <summary>
    /// GROUP and GOODS hold the ids ShowSummary uses. HIGHLIGHT and INNERGROUP are "Y"/"N" flags,
    /// and GOODSCOUNT holds how many goods sit under a group row, which BuildReport uses to drop
    /// empty groups.
    /// </summary>
    public void BuildTable()
    {
        T                   = new DataTable();
        DataColumn Col      = new("GROUP", typeof(int));
        T.Columns.Add(Col);

        Col                 = new DataColumn("GOODS", typeof(int));
        T.Columns.Add(Col);

        Col                 = new DataColumn("NAME", typeof(string));
        T.Columns.Add(Col);

        Col                 = new DataColumn("CODE", typeof(string));
        T.Columns.Add(Col);

        Col                 = new DataColumn("ICON", typeof(string));
        T.Columns.Add(Col);

        Col                 = new DataColumn("UNIT", typeof(string));
        T.Columns.Add(Col);

        Col                 = new DataColumn("QUANTITY", typeof(decimal));
        T.Columns.Add(Col);

        Col                 = new DataColumn("FREE", typeof(decimal));
        T.Columns.Add(Col);

        Col                 = new DataColumn("AMOUNT", typeof(decimal));
        T.Columns.Add(Col);

        Col                 = new DataColumn("HIGHLIGHT", typeof(string));
        T.Columns.Add(Col);

        Col                 = new DataColumn("INNERGROUP", typeof(string));
        T.Columns.Add(Col);

        Col                 = new DataColumn("GOODSCOUNT", typeof(int));
        T.Columns.Add(Col);
    }

    /// <summary>
    /// The row is appended to T at once, so rows appear in call order and callers fill them in
    /// afterwards. Presetting the ids, flags and count keeps the casts in RowColor, IsHighlighted,
    /// BuildReport and ShowSummary from meeting DBNull.
    /// </summary>
    public DataRow GetNewRow()
    {
        DataRow Row             = T.NewRow();
        Row["GROUP"]            = 0;
        Row["GOODS"]            = 0;
        Row["ICON"]             = "None";      // None | Goods | Service
        Row["HIGHLIGHT"]        = "N";
        Row["INNERGROUP"]       = "N";
        Row["GOODSCOUNT"]       = 0;
        T.Rows.Add(Row);

        return Row;
    }

    /// <summary>
    /// Only seven columns are shown. The ids, flags and count stay hidden in T but remain readable
    /// from the current row.
    /// </summary>
    public void StartGrid()
    {
        DGridColumn Col               = new(DGridColumnType.TextBox, ISummaryGrid)
        {
            DataType    = DGridDataType.String,
            Header      = "Name",
            Footer      = "",
            FieldName   = "NAME",
            FillGrid    = true
        };
        ISummaryGrid.Columns.Add(Col);

        Col                           = new DGridColumn(DGridColumnType.TextBox, ISummaryGrid)
        {
            DataType    = DGridDataType.String,
            Header      = "Code",
            Footer      = "",
            FieldName   = "CODE"
        };
        ISummaryGrid.Columns.Add(Col);

        Col                           = new DGridColumn(DGridColumnType.IconBox, ISummaryGrid)
        {
            Header                      = "T",
            Footer                      = "",
            ToolTip                     = "Goods or Service",
            FieldName                   = "ICON",
            HorizontalContentAlignment  = System.Windows.HorizontalAlignment.Center
        };
        ISummaryGrid.Columns.Add(Col);

        Col                           = new DGridColumn(DGridColumnType.TextBox, ISummaryGrid)
        {
            DataType    = DGridDataType.String,
            Header      = "Unit",
            Footer      = "",
            FieldName   = "UNIT"
        };
        ISummaryGrid.Columns.Add(Col);

        // Quantity
        Col                           = new DGridColumn(DGridColumnType.TextBox, ISummaryGrid)
        {
            DataType                  = DGridDataType.Decimal,
            Header                    = "Quantity",
            Footer                    = "",
            FieldName                 = "QUANTITY",
            FormatString              = Settings.Global.QuantityFormat,
            CoerceDecimal             = Utility.CoerceDecimal,
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
        };
        ISummaryGrid.Columns.Add(Col);

        // Free
        Col                           = new DGridColumn(DGridColumnType.TextBox, ISummaryGrid)
        {
            DataType                  = DGridDataType.Decimal,
            Header                    = "Free",
            Footer                    = "",
            FieldName                 = "FREE",
            FormatString              = Settings.Global.QuantityFormat,
            CoerceDecimal             = Utility.CoerceDecimal,
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
        };
        ISummaryGrid.Columns.Add(Col);

        // Amount
        Col                           = new DGridColumn(DGridColumnType.TextBox, ISummaryGrid)
        {
            DataType                  = DGridDataType.Decimal,
            Header                    = "Amount",
            Footer                    = "",
            FieldName                 = "AMOUNT",
            FormatString              = Settings.Global.NumberFormat,
            CoerceDecimal             = Utility.CoerceDecimal,
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
        };
        ISummaryGrid.Columns.Add(Col);

        DGridCellProperties DGCL      = new() { IsBold = true };
        ISummaryGrid.DGridRowProperties = DGCL;

        // Binds T to the grid and connects the colour, highlight and key callbacks before Start.
        ISummaryGrid.BrowseData               = new BrowseTable(ISummaryGrid, T);
        ISummaryGrid.GetRowColor             = RowColor;
        ISummaryGrid.DGridIsDesiredRow       = IsHighlighted;
        ISummaryGrid.ProcessKey              = ProcessKey;
        ISummaryGrid.Start();
    }

    /// <summary>
    /// In the flat item list every cell keeps the default colour. In the tree, goods rows get an
    /// italic name in the entity colour and inner-brush text elsewhere, subgroup rows get
    /// inner-brush text, and top-level groups and the total row return null. IsItalic is reset on
    /// each call because the instance is shared.
    /// </summary>
    public DGridRowColor RowColor(object o, DGridColumn column)
    {
        if (StockListOptions != StockListOptions.Items)
        {
            DataRow Row        = (DataRow)o;
            GridRowColor.IsItalic
                               = false;
            if (Row["GOODS"] != System.DBNull.Value && (int)Row["GOODS"] > 0)
            {
                if (column.FieldName == "NAME")
                {
                    GridRowColor.IsItalic
                               = true;
                    GridRowColor.Foreground
                               = AllColors.EntityNameColor;
                    return GridRowColor;
                }
                GridRowColor.Foreground
                               = AllColors.InnerBrush;
            }
            else if ((string)Row["INNERGROUP"] == "Y")
            {
                GridRowColor.Foreground
                               = AllColors.InnerBrush;
            }
            else
                return null;

            return GridRowColor;
        }

        return null;
    }

    /// <summary>
    /// Only the total row written by BuildReport has HIGHLIGHT set to "Y".
    /// </summary>
    public bool IsHighlighted(object o)
    {
        if ((string)((DataRow)o)["HIGHLIGHT"] == "Y")
            return true;

        return false;
    }

    /// <summary>
    /// Enter or Return opens the summary for the current row and reports the key as handled.
    /// ShowSummary is not awaited, so this returns before the detail has loaded.
    /// </summary>
    public bool ProcessKey(DGrid Grid, System.Windows.Input.Key Key)
    {
        bool Result = false;

        if (Key is System.Windows.Input.Key.Enter or System.Windows.Input.Key.Return)
        {
            ShowSummary();
            Result = true;
        }

        return Result;
    }

    /// <summary>
    /// Runs only while Filter is checked. It moves the grid to the first row whose NAME contains
    /// the text, ignoring case, and beeps when there is none. Empty or blank text does nothing, and
    /// indented tree names still match because this is a substring test.
    /// </summary>
    private void Search_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (Filter.IsChecked == true)
        {
            string Name = Search.Text.Trim().ToLower();
            if (Name.Length > 0)
            {
                int R   = -1;
                for (int i = 0; i < T.Rows.Count; i++)
                {
                    if (T.Rows[i]["NAME"].ToString().ToLower().Contains(Name))
                    {
                        R   = i;
                        break;
                    }
                }

                if (R >= 0)
                    ISummaryGrid.RepositionTableRow(R);
                else
                    Utility.Beep();
            }
        }
    }

    /// <summary>
    /// Reloads the report. The connection and session table are set up on the first run, #SUMMARY
    /// is rebuilt only when the period changes, and the category tree and per-item totals are
    /// queried every time. Returns false when anything throws.
    /// </summary>
    public async Task<bool> Get_ValueAsync()
    {
        bool Result                      = false;
        // T is cleared first, so a failed refresh leaves an empty grid.
        T.Rows.Clear();

        // The panels are locked while the queries run and are always unlocked in the finally
        // block.
        TopPanel.IsEnabled               = false;
        BottomPanel.IsEnabled            = false;
        WaitPanel.Visibility             = Visibility.Visible;
        Wait.StartWait();

        try
        {
            bool ReadDatabase            = true;
            if (From.Date.Value.GetJustDate() > To.Date.Value.GetJustDate())
                throw new DorlenoException("Invalid Period !");

            // First run: any previous connection is closed and replaced, and the period is
            // recorded. A changed period is recorded so that the procedure runs again. An
            // unchanged period skips the procedure, so changing the document, location or type
            // only regroups the existing #SUMMARY.
            if (!Initialised)
            {
                ConnectionString.CloseConnection(Connection);
                Connection      = await ConnectionString.GetConnectionAsync();
                FromDate        = From.Date.Value.GetJustDate();
                ToDate          = To.Date.Value.GetJustDate();
            }
            else if (FromDate != From.Date.Value.GetJustDate() || ToDate != To.Date.Value.GetJustDate())
            {
                FromDate        = From.Date.Value.GetJustDate();
                ToDate          = To.Date.Value.GetJustDate();
            }
            else
                ReadDatabase    = false;

            // A new command is created on every call, so the parameters added below are never
            // added twice. A timeout of 0 lets the query run without a limit.
            SqlCommand Command  = new("SELECT * FROM ONEX.GOODSGROUPCHILDREN(0) ORDER BY LEVEL, NAME; ", Connection);
            Command.CommandTimeout            = 0;
            Groups              = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

            // The session-table SQL runs once per connection, before the build procedure needs it.
            if (!Initialised)
            {
                Command.CommandText = ValuationSQL.SummaryTable();
                await Command.ExecuteNonQueryAsync();
                Initialised     = true;
            }

            if (ReadDatabase)
            {
                Command.CommandText         = "EXEC ONEX.BUILDSUMMARY @OPERATOR, @SESSION, @FROM, @TO; ";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@FROM", FromDate);
                Command.Parameters.AddWithValue("@TO",     ToDate);
                Command.CommandTimeout      = 0;
                await Command.ExecuteNonQueryAsync();
            }

            // The second argument is true for the last two picker entries, which selects net mode
            // in GetSql.
            Command.CommandText  = GetSql(((Document)TType.SelectedValue).ID, TType.SelectedIndex > Documents.Count - 3);
            Inventory            = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

            // BuildReport runs on a thread-pool thread and fills T from Groups and Inventory.
            await DrawReport();
            Result               = true;
        }
        catch (Exception ex)
        {
            Result               = false;
            // Resetting FromDate to MinValue makes the next refresh see a changed period and run
            // the build procedure again.
            FromDate             = System.DateTime.MinValue;
            ExceptionMessage.ShowError(ex, Title);
        }
        finally
        {
            Wait.StopWait();
            WaitPanel.Visibility = Visibility.Collapsed;
            TopPanel.IsEnabled   = true;
            BottomPanel.IsEnabled= true;
        }

        // The grid is reset and refocused after both success and failure.
        ISummaryGrid.ResetGrid();
        PushFocus();

        return Result;
    }

    /// <summary>
    /// Builds the query text over #SUMMARY. In net mode rows are matched on IV.MAP and their values
    /// multiplied by IV.SIGN; otherwise they are matched on IV.DOCUMENT as stored. Quantities are
    /// divided by CONVERSION when it is non-zero: quantity 24 with conversion 12 and sign -1 gives
    /// -2. By default the query returns per-item totals ordered by name; a goods id or group id
    /// switches it to per-date totals.
    /// </summary>
    public string GetSql(int Document, bool Summary, int Goods = 0, int Group = 0)
    {
        string DocN        = (Summary ? "IV.MAP" : "IV.DOCUMENT") + " = " + Document;
        string Q           = Summary ? "(IV.SIGN * IV.QUANTITY)" : "IV.QUANTITY";
        string F           = Summary ? "(IV.SIGN * IV.FREE)"     : "IV.FREE";
        string A           = Summary ? "IV.SIGN * IV.AMOUNT"     : "IV.AMOUNT";

        string Sql         =
              "SELECT S.*, OG.NAME, OG.CODE, OG.TYPE, OG.GOODSGROUP, ONEX.GETUNIT(OG.UNIT, 'U') AS UNITNAME " +
              "FROM (SELECT IG.ID AS GOODS, SUM(CASE WHEN IV.CONVERSION != 0 THEN " + Q + " / IV.CONVERSION ELSE " + Q + " END) AS QUANTITY, " +
              "            SUM(CASE WHEN IV.CONVERSION != 0 THEN " + F + " / IV.CONVERSION ELSE " + F + " END) AS FREE,        " +
              "            SUM(" + A + ") AS AMOUNT                                                                                   " +
              "      FROM #SUMMARY AS IV INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID                                        " +
              "                          INNER JOIN ONEX.GOODS     AS IG ON I.GOODS     = IG.ID                                       " +
              "      WHERE " + DocN + (Location > 0 ? " AND I.LOCATION = " + Location : "") +
              (GSA.SelectedIndex == 0 ? " AND IG.TYPE = 'G'" : GSA.SelectedIndex == 1 ? " AND IG.TYPE = 'S'" : "") +
              " GROUP BY IG.ID) AS S INNER JOIN ONEX.GOODS AS OG ON S.GOODS = OG.ID " +
              "ORDER BY OG.NAME; ";

        // Per-date totals for one item. Unlike the per-item query, this does not apply the
        // goods/service filter.
        if (Goods > 0)
        {
            Sql        =
              "SELECT IV.DATE, SUM(CASE WHEN IV.CONVERSION != 0 THEN " + Q + " / IV.CONVERSION ELSE " + Q + " END) AS QUANTITY, " +
              "                SUM(CASE WHEN IV.CONVERSION != 0 THEN " + F + " / IV.CONVERSION ELSE " + F + " END) AS FREE,        " +
              "                SUM(" + A + ") AS AMOUNT                                                                             " +
              "      FROM #SUMMARY AS IV INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID  " +
              "      WHERE " + DocN + " AND I.GOODS = " + Goods + (Location > 0 ? " AND I.LOCATION = " + Location : "") +
              " GROUP BY IV.DATE; ";
        }

        // Per-date totals for a group and every group below it in GOODSGROUPCHILDREN. It is
        // checked after Goods, so when both ids are set the group query wins.
        if (Group > 0)
        {
            Sql        =
              "SELECT IV.DATE, SUM(CASE WHEN IV.CONVERSION != 0 THEN " + Q + " / IV.CONVERSION ELSE " + Q + " END) AS QUANTITY, " +
              "                SUM(CASE WHEN IV.CONVERSION != 0 THEN " + F + " / IV.CONVERSION ELSE " + F + " END) AS FREE,        " +
              "                SUM(" + A + ") AS AMOUNT                                                                             " +
              "           FROM #SUMMARY AS IV INNER JOIN ONEX.INVENTORY AS I ON IV.INVENTORY = I.ID INNER JOIN ONEX.GOODS AS IG ON I.GOODS = IG.ID " +
              "      WHERE " + DocN + " AND (IG.GOODSGROUP = " + Group + " OR IG.GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(" + Group + "))) " + (Location > 0 ? " AND I.LOCATION = " + Location : "") +
              " GROUP BY IV.DATE; ";
        }

        return Sql;
    }

    /// <summary>
    /// Not awaited. Errors are shown inside Get_ValueAsync.
    /// </summary>
    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        Get_ValueAsync();
    }
    public Task<bool> DrawReport()
    {
        return Task.Run(() => { return BuildReport(); });
    }

    /// <summary>
    /// Five spaces per level, so level 2 gives ten spaces of indent.
    /// </summary>
    public string GetPrefix(int Level)
    {
        return Level == 0 ? "" : new string(' ', 5 * Level);
    }

    /// <summary>
    /// The flat list copies each Inventory row in query order. The tree expands every root group
    /// (PARENT 0), then adds a "(No Category)" row built from Groups.NewRow but never added to
    /// Groups, for goods whose group id is 0. Both paths end with a highlighted total row holding
    /// the grand amount. Categories mode lists group rows only; ItemAndCategories also lists goods.
    /// </summary>
    public bool BuildReport()
    {
        decimal Amount            = 0;
        if (StockListOptions != StockListOptions.Items)
        {
            bool IsGoods          = StockListOptions == StockListOptions.Categories ? false : true;

            foreach (DataRow row in Groups.Rows)
            {
                if ((int)row["PARENT"] == 0)
                {
                    var Expanded  = ExpandGroup(row, 0, IsGoods, true);
                    Amount       += Expanded.Item2;
                }
            }

            DataRow NewRow        = Groups.NewRow();
            NewRow["ID"]          = 0;
            NewRow["NAME"]        = "(No Category)";
            var Expanded2         = ExpandGroup(NewRow, 0, IsGoods, false);
            Amount               += Expanded2.Item2;

            // Drops group rows with no goods beneath them at any depth. The loop runs backwards so
            // that removing a row does not shift rows still to be visited. The "(No Category)" row
            // has GROUP 0, so ExpandGroup removes it instead.
            for (int i = T.Rows.Count - 1; i >= 0; i--)
            {
                var Row           = T.Rows[i];
                if ((int)Row["GROUP"] > 0 && (int)Row["GOODSCOUNT"] == 0)
                    T.Rows.RemoveAt(i);
            }
        }
        else
        {
            foreach (DataRow row in Inventory.Rows)
            {
                var NewRow         = GetNewRow();
                NewRow["GOODS"]    = row["GOODS"];
                NewRow["CODE"]     = row["CODE"];
                NewRow["ICON"]     = (string)row["TYPE"] == "G" ? "Goods" : "Service";
                NewRow["NAME"]     = row["NAME"];
                NewRow["UNIT"]     = row["UNITNAME"];
                NewRow["QUANTITY"] = row["QUANTITY"];
                NewRow["FREE"]     = row["FREE"];
                NewRow["AMOUNT"]   = row["AMOUNT"];
                Amount            += (decimal)row["AMOUNT"];
            }
        }

        DataRow Total             = GetNewRow();
        Total["NAME"]             = "T O T A L";
        Total["AMOUNT"]           = Amount;
        Total["HIGHLIGHT"]        = "Y";

        return true;
    }

    /// <summary>
    /// Adds the group row first so it sits above its goods and subgroups. It lists the group's
    /// direct goods one level deeper, then, when expanding, recurses into each child group at that
    /// same deeper level. Afterwards it writes the totals back into the group row and returns them.
    /// Example: group A with goods worth 10 and 5 and child B with one good worth 3 gives B a count
    /// of 1 and 3, and A a count of 3 and 18.
    /// </summary>
    public Tuple<int, decimal> ExpandGroup(DataRow G, int Level, bool IsGoods, bool IsExpand = true)
    {
        int Count                 = 0;
        decimal Amount            = 0;

        int GroupID               = (int)G["ID"];

        string Prefix             = GetPrefix(Level);
        DataRow NewRow            = GetNewRow();
        NewRow["GROUP"]           = GroupID;
        NewRow["NAME"]            = Prefix + G["NAME"];
        NewRow["INNERGROUP"]      = Level > 0 ? "Y" : "N";


        var GoodsExpanded          = ListGoods(GroupID, Level + 1, IsGoods);
        Count                    += GoodsExpanded.Item1;
        Amount                   += GoodsExpanded.Item2;

        if (IsExpand)
        {
            Level                += 1;
            foreach (DataRow row in Groups.Rows)
            {
                if ((int)row["PARENT"] == GroupID)
                {
                    var ChildExpanded = ExpandGroup(row, Level, IsGoods, IsExpand);
                    Count            += ChildExpanded.Item1;
                    Amount           += ChildExpanded.Item2;
                }
            }
        }
        else if (Count == 0)
            T.Rows.Remove(NewRow);

        NewRow["GOODSCOUNT"]      = Count;
        NewRow["AMOUNT"]          = Amount;

        return new Tuple<int, decimal>(Count, Amount);
    }

    /// <summary>
    /// Matches only goods whose GOODSGROUP equals this id, not deeper groups. Count and Amount are
    /// always summed, but rows are added only when IsGoods is set, so Categories mode still shows
    /// group totals.
    /// </summary>
    public Tuple<int, decimal> ListGoods(int GoodsGroup, int Level, bool IsGoods)
    {
        int Count                 = 0;
        decimal Amount            = 0;
        string Prefix             = GetPrefix(Level);

        foreach (DataRow row in Inventory.Rows)
        {
            if ((int)row["GOODSGROUP"] == GoodsGroup)
            {
                Count            += 1;
                if (IsGoods)
                {
                    var NewRow         = GetNewRow();
                    NewRow["GOODS"]    = row["GOODS"];
                    NewRow["CODE"]     = row["CODE"];
                    NewRow["ICON"]     = (string)row["TYPE"] == "G" ? "Goods" : "Service";
                    NewRow["NAME"]     = Prefix + row["NAME"];
                    NewRow["UNIT"]     = row["UNITNAME"];
                    NewRow["QUANTITY"] = row["QUANTITY"];
                    NewRow["FREE"]     = row["FREE"];
                    NewRow["AMOUNT"]   = row["AMOUNT"];
                }
                Amount                += (decimal)row["AMOUNT"];
            }
        }

        return new Tuple<int, decimal>(Count, Amount);
    }

    /// <summary>
    /// Only goods rows (GOODS &gt; 0) and group rows (GROUP &gt; 0) open the detail. The total and
    /// "(No Category)" rows have both ids at 0 and do nothing. The period comes from the last load,
    /// while the document and net mode come from the current TType selection.
    /// </summary>
    public async Task<bool> ShowSummary()
    {
        bool Result = false;
        if (ISummaryGrid.HasRows())
        {
            try
            {
                int Goods               = 0;
                int Group               = 0;
                var CurrentColumn       = ISummaryGrid.GetCurrentCell().Column;
                DataRow R               = ISummaryGrid.GetCurrentDataRow();
                if (R["GOODS"] != System.DBNull.Value && (int)R["GOODS"] > 0)
                    Goods               = (int)R["GOODS"];

                if (R["GROUP"] != System.DBNull.Value && (int)R["GROUP"] > 0)
                    Group               = (int)R["GROUP"];

                if (Goods > 0 || Group > 0)
                {
                    Result              = await GetSummary(Goods, Group);
                    if (Result)
                    {
                        ReportParams    ReportParams
                                        = new ()
                        {
                            Goods       = Goods,
                            GoodsGroup  = Group,
                            Name        = ((string)R["NAME"]).Trim(),
                            From        = FromDate,
                            To          = ToDate,
                            Location    = Location,
                            LocationName= LocationName.Text,
                            Document    = ((Document)TType.SelectedValue).ID,
                            TransactionType = ((Document)TType.SelectedValue).Name,
                            T           = Summary,
                            IsReady     = true
                        };

                        StockBalances SB    = new()
                        {
                            Params    = ReportParams,
                            Owner     = this
                        };
                        SB.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Result               = false;
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        return Result;
    }

    /// <summary>
    /// Returns false without querying until Get_ValueAsync has set up the session table. Otherwise
    /// it runs the per-date query on the shared connection and stores the result in Summary.
    /// </summary>
    public async Task<bool> GetSummary(int Goods, int Group)
    {
        bool Result            = false;
        if (Initialised)
        {
            TopPanel.IsEnabled     = false;
            BottomPanel.IsEnabled  = false;
            WaitPanel.Visibility   = Visibility.Visible;
            Wait.StartWait();

            try
            {
                SqlCommand Command = new("", Connection);
                Command.CommandText= GetSql(((Document)TType.SelectedValue).ID, TType.SelectedIndex > Documents.Count - 3, Goods, Group);
                Command.CommandTimeout
                                   = 0;
                SqlDataAdapter DA  = new (Command);
                var DetailTable    = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Summary            = DetailTable;
                Result             = true;
            }
            catch (Exception ex)
            {
                Result   = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                WaitPanel.Visibility = Visibility.Collapsed;
                TopPanel.IsEnabled   = true;
                BottomPanel.IsEnabled= true;
            }
        }

        return Result;
    }

    /// <summary>
    /// Not awaited. ShowSummary shows its own errors.
    /// </summary>
    private void Summary_Click(object sender, RoutedEventArgs e)
    {
        ShowSummary();
    }
}
