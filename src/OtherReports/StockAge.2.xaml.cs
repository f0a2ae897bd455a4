/*
 * Drives a WPF window that reports how old the stock on hand is, per item, up to a chosen date. On
 * load it drops and recreates three work tables, whose names come from Utility, and binds the grid
 * to the per-item summary table. Refresh runs the STOCKAGE procedure into a session temp table and
 * copies its rows into the main table. From there it builds the summary table and the age-column
 * table, then adds opening stock and item names to both. Break Up buckets one item's rows from the
 * main table in memory. Age Wise passes the age-column table to another window.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Data.Sql;
using Microsoft.Data.SqlClient;
using Dorleno.Locations;

namespace Dorleno.OtherReports
{
  /// <summary>
  /// Interaction logic for StockAge.xaml
  /// </summary>
  public partial class StockAge : Window
  {
    /// <summary>
    /// Shared colour object returned by RowColor and changed on each call; it is created in
    /// Window_Loaded before StartGrid, because the grid may ask for colours as soon as it starts.
    /// </summary>
    private DGridRowColor GridRowColor;
    /// <summary>
    /// Date of the last successful ReportAsync run; BreakUp ages rows against this date, not
    /// against the date picker's current value.
    /// </summary>
    private DateTime ReportDate;

    /// <summary>
    /// Location filter; SetLocation changes it, and Menu_Click sets it to 0 for all locations, in
    /// which case the opening-stock queries drop their WHERE clause.
    /// </summary>
    public int Location = Settings.Location;
    /// <summary>
    /// Per-transaction rows copied from #RESULT; both other tables and BreakUp read from it.
    /// </summary>
    public string MainTable = "";
    /// <summary>
    /// One row per item with opening and closing figures; the grid browses this table.
    /// </summary>
    public string RepTable = "";
    /// <summary>
    /// One row per item with quantity and amount in 30, 60, 90, 120 and older day bands, read by
    /// StockAgeCol through Age_Wise.
    /// </summary>
    public string ColTable = "";

    public StockAge()
    {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The table names must be set before any SQL below, because every statement concatenates
      // them.
      MainTable = Utility.GetReportTableName("A");
      RepTable = Utility.GetReportTableName("B");
      ColTable = Utility.GetReportTableName("C");

      // The picker's lower limit is one day before the global start date.
      Date.StartDate = Settings.StartAllDate.Value.AddDays(-1);
      Date.EndDate = Settings.EndAllDate;
      Date.OriginalDate = Utility.GetReportDate();

      SqlConnection Connection = null;
      try
      {
        GridRowColor = new DGridRowColor();
        // Column names the colour object targets, matching the two closing-stock columns that
        // RowColor tints.
        GridRowColor.Targets.Add("CQUANTITY");
        GridRowColor.Targets.Add("CAMOUNT");
        AddContextMenu();

        Connection = ConnectionString.GetConnection();
        // Each table is dropped if it exists and then created again, so every load of the window
        // starts with empty tables in the current layout.
        string Sql = "IF OBJECT_ID('ONEX." + MainTable + "','U') IS NOT NULL DROP TABLE ONEX." + MainTable + "; ";
        SqlCommand Command = new SqlCommand(Sql, Connection);
        Command.ExecuteNonQuery();
        Sql = "CREATE TABLE ONEX." + MainTable + " (GOODS INT, INVENTORY INT, TRANS INT, DATE DATETIME, QUANTITY DECIMAL(18, 4), AMOUNT DECIMAL(18, 4), LQUANTITY DECIMAL(18, 4), LAMOUNT DECIMAL(18, 4)); ";
        Command.CommandText = Sql;
        Command.ExecuteNonQuery();

        Sql = "IF OBJECT_ID('ONEX." + RepTable + "','U') IS NOT NULL DROP TABLE ONEX." + RepTable + "; ";
        Command.CommandText = Sql;
        Command.ExecuteNonQuery();
        // ID is an identity key and serves as the grid's hidden primary key; opening and closing
        // columns default to 0, so items that later updates skip show zero rather than NULL.
        Sql = "CREATE TABLE ONEX." + RepTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT, NAME VARCHAR(50), CODE VARCHAR(50), UNIT VARCHAR(20), LQUANTITY DECIMAL(18, 4), LAMOUNT DECIMAL(18, 4), OQUANTITY DECIMAL(18, 4) DEFAULT 0, OAMOUNT DECIMAL(18, 4) DEFAULT 0, CQUANTITY DECIMAL(18, 4) DEFAULT 0, CAMOUNT DECIMAL(18, 4) DEFAULT 0); ";
        Command.CommandText = Sql;
        Command.ExecuteNonQuery();

        Sql = "IF OBJECT_ID('ONEX." + ColTable + "','U') IS NOT NULL DROP TABLE ONEX." + ColTable + "; ";
        Command.CommandText = Sql;
        Command.ExecuteNonQuery();
        Sql = "CREATE TABLE ONEX." + ColTable + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT, NAME VARCHAR(50), CODE VARCHAR(50), UNIT VARCHAR(20), Q30 DECIMAL(18, 4), A30 DECIMAL(18, 4), Q60 DECIMAL(18, 4), A60 DECIMAL(18, 4), Q90 DECIMAL(18, 4), A90 DECIMAL(18, 4), Q120 DECIMAL(18, 4), A120 DECIMAL(18, 4), QABOVE DECIMAL(18, 4), AABOVE DECIMAL(18, 4), OQUANTITY DECIMAL(18, 4) DEFAULT 0, OAMOUNT DECIMAL(18, 4) DEFAULT 0, CQUANTITY DECIMAL(18, 4) DEFAULT 0, CAMOUNT DECIMAL(18, 4) DEFAULT 0); ";
        Command.CommandText = Sql;
        Command.ExecuteNonQuery();

        // The grid is built only after RepTable exists, since SQLBrowse is pointed at it.
        StartGrid();
      }
      catch (Exception Ex)
      {
        // If setup fails, Refresh is disabled so a report cannot run against tables that may be
        // missing; the connection is still closed by the finally block.
        Refresh.IsEnabled = false;
        ExceptionMessage.ShowError(Ex, Title);
        return;
      }
      finally
      {
        ConnectionString.CloseConnection(Connection);
      }
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
      ConfirmClosing();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
      ConfirmClosing();
    }

    /// <summary>
    /// Shared by the close glyph and the Exit button; answering No keeps the window open and
    /// returns focus to the grid.
    /// </summary>
    public void ConfirmClosing()
    {
      if (AlertBox.MessageBoxEx("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        Close();
      else
        PushFocus();
    }

    public void PushFocus()
    {
      AgeGrid.Focus();
    }

    private void Change_Location(object sender, MouseButtonEventArgs e)
    {
      GetLocation();
    }

    /// <summary>
    /// The same ReturnValue carries the current location into the dialog and its result back out;
    /// nothing changes when Cancelled is set.
    /// </summary>
    private void GetLocation()
    {
      ReturnValue R = new ReturnValue();
      LocationSelection L = new LocationSelection();
      R.ID = Location;
      L.RetParams = R;
      L.Owner = this;
      L.ShowDialog();
      if (!R.Cancelled)
        SetLocation(R);
    }

    /// <summary>
    /// Only updates the filter and its label; the report is not rerun until Refresh is clicked.
    /// </summary>
    public void SetLocation(ReturnValue R)
    {
      Location = R.ID;
      LocationName.Text = R.Name;
    }

    /// <summary>
    /// Builds the right-click menu on the location selector; the Tag on each item, not its header,
    /// tells Menu_Click which action to take.
    /// </summary>
    private void AddContextMenu()
    {
      FontFamilyConverter C = new FontFamilyConverter();
      ContextMenu M = new ContextMenu();
      MenuItem I = new MenuItem();

      I.Header = "Select a Location";
      I.FontFamily = (FontFamily)C.ConvertFromString(CommonProperties.FontFamily);
      I.Tag = "Select";
      I.Click += Menu_Click;
      M.Items.Add(I);

      I = new MenuItem();
      I.Header = "Select All Locations";
      I.FontFamily = (FontFamily)C.ConvertFromString(CommonProperties.FontFamily);
      I.Tag = "All";
      I.Click += Menu_Click;
      M.Items.Add(I);

      ChangeLocation.ContextMenu = M;
      ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
    }

    /// <summary>
    /// A "Select" tag opens the location dialog; any other tag selects all locations, ID 0 with the
    /// name "All".
    /// </summary>
    private void Menu_Click(object sender, RoutedEventArgs e)
    {
      if ((string)((MenuItem)sender).Tag == "Select")
      {
        GetLocation();
        return;
      }
      ReturnValue R = new ReturnValue();
      R.ID = 0;
      R.Name = "All";
      SetLocation(R);
    }

    /// <summary>
    /// Disables the whole window while a query runs, so no second report or break-up can start
    /// before StopWait.
    /// </summary>
    private void StartWait()
    {
      Message.Visibility = Visibility.Visible;
      Wait.StartWait();
      IsEnabled = false;
    }

    private void StopWait()
    {
      Message.Visibility = Visibility.Hidden;
      Wait.StopWait();
      IsEnabled = true;
    }

    /// <summary>
    /// Defines the grid columns in display order, with field names matching RepTable columns.
    /// Settings.GoodsSort picks the sort column: "N" sorts by name, "C" by code, and any other
    /// value sets neither.
    /// </summary>
    public void StartGrid()
    {
      DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Item";
      Column.Footer = "";
      Column.FieldName = "NAME";
      if (Settings.GoodsSort == "N")
        Column.IsSortColumn = true;
      Column.FillGrid = true;
      AgeGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Unit";
      Column.Footer = "";
      Column.FieldName = "UNIT";
      AgeGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.String;
      Column.Header = "Code";
      Column.Footer = "";
      Column.FieldName = "CODE";
      if (Settings.GoodsSort == "C")
        Column.IsSortColumn = true;
      AgeGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Op.Stock";
      Column.ToolTip = "Quantity\nOpening Stock";
      Column.Footer = "";
      Column.FieldName = "OQUANTITY";
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.CoerceDecimal = Utility.CoerceDecimal;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      AgeGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Op.Value";
      Column.ToolTip = "Value\nOpening Stock";
      Column.Footer = "";
      Column.FieldName = "OAMOUNT";
      Column.FormatString = Settings.Global.NumberFormat;
      Column.CoerceDecimal = Utility.CoerceDecimal;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      AgeGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Cl.Stock";
      Column.ToolTip = "Quantity\nClosing Stock";
      Column.Footer = "";
      Column.FieldName = "CQUANTITY";
      Column.FormatString = Settings.Global.QuantityFormat;
      Column.CoerceDecimal = Utility.CoerceDecimal;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      AgeGrid.Columns.Add(Column);

      Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.Decimal;
      Column.Header = "Cl.Value";
      Column.ToolTip = "Value\nClosing Value";
      Column.Footer = "";
      Column.FieldName = "CAMOUNT";
      Column.FormatString = Settings.Global.NumberFormat;
      Column.CoerceDecimal = Utility.CoerceDecimal;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      AgeGrid.Columns.Add(Column);

      // GOODS is hidden but read back by BreakUp to find the current item's rows.
      Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.Integer;
      Column.Header = "GID";
      Column.Footer = "";
      Column.FieldName = "GOODS";
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      AgeGrid.Columns.Add(Column);

      // Hidden ID column flagged as the grid's primary key, backed by the identity column of
      // RepTable.
      Column = new DGridColumn(DGridColumnType.TextBox, AgeGrid);
      Column.DataType = DGridDataType.Integer;
      Column.Header = "ID";
      Column.Footer = "";
      Column.FieldName = "ID";
      Column.IsPrimaryKey = true;
      Column.Hidden = true;
      Column.HorizontalContentAlignment = HorizontalAlignment.Right;
      AgeGrid.Columns.Add(Column);

      AgeGrid.BrowseData = new SQLBrowse(AgeGrid, ConnectionString.Database, "ONEX." + RepTable, null, null);
      AgeGrid.GetRowColor = RowColor;
      AgeGrid.Start();
    }

    /// <summary>
    /// Called by the grid per cell: closing-stock columns get the entity-name colour without
    /// italics, and null is returned for every other column. The same object is returned each time
    /// and changed in place.
    /// </summary>
    public DGridRowColor RowColor(object o, DGridColumn column)
    {
      DataRow row = (DataRow)o;
      GridRowColor.IsItalic = false;
      if (column.FieldName == "CQUANTITY" || column.FieldName == "CAMOUNT")
      {
        GridRowColor.Foreground = AllColors.EntityNameColor;
        return GridRowColor;
      }
      return null;
    }

    /// <summary>
    /// The task is discarded; ReportAsync catches and shows errors from its own queries.
    /// </summary>
    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
      _ = ReportAsync();
    }

    /// <summary>
    /// Rebuilds all report tables for the picker date and then reloads the grid. Returns true only
    /// when every statement succeeded. The grid is reset and refreshed even after a failure.
    /// </summary>
    public async Task<bool> ReportAsync()
    {
      bool Done = false;
      SqlConnection Connection = null;
      try
      {
        StartWait();
        DateTime RDate = Date.Date.Value.Date.GetJustDate();
        // #RESULT is created in a batch without parameters, so it lives for the whole connection
        // session. Later statements on the same connection, including the parameterised procedure
        // call, can see it.
        string Sql = "CREATE TABLE #RESULT (GOODS INT, INVENTORY INT, TRANS INT, DATE DATETIME, QUANTITY DECIMAL(18, 4), AMOUNT DECIMAL(18, 4), LQUANTITY DECIMAL(18, 4), LAMOUNT DECIMAL(18, 4), OQUANTITY DECIMAL(18, 4) DEFAULT 0, OAMOUNT DECIMAL(18, 4) DEFAULT 0); ";
        Connection = await ConnectionString.GetConnectionAsync();
        SqlCommand Command = new SqlCommand(Sql, Connection);
        // A timeout of 0 lets each statement run without a time limit, and it applies to every
        // statement sent through this command.
        Command.CommandTimeout = 0;
        await Command.ExecuteNonQueryAsync();

        // The procedure is expected to fill #RESULT, since the next statements copy from it; it
        // gets the operator, session, filters, global start date and report date.
        Sql = "EXEC ONEX.STOCKAGE @OPERATOR, @SESSION, @LOCATION, @CATEGORY, @COMPANY, @START, @DATE; ";
        Command.CommandText = Sql;
        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
        Command.Parameters.AddWithValue("@LOCATION", Location);
        Command.Parameters.AddWithValue("@CATEGORY", Groups.ID);
        Command.Parameters.AddWithValue("@COMPANY", Company.ID);
        Command.Parameters.AddWithValue("@START", Settings.StartAllDate.Value.GetJustDate());
        Command.Parameters.AddWithValue("@DATE", RDate);
        await Command.ExecuteNonQueryAsync();
        // Cleared because later statements declare their own @DATE, and a leftover parameter list
        // would clash with them.
        Command.Parameters.Clear();

        Sql = "DELETE FROM ONEX." + MainTable;
        Command.CommandText = Sql;
        await Command.ExecuteNonQueryAsync();
        // Opening-stock columns of #RESULT are not copied; opening figures are taken from
        // ONEX.INVENTORY further down.
        Sql = "INSERT INTO ONEX." + MainTable + " (GOODS, INVENTORY, TRANS, DATE, QUANTITY, AMOUNT, LQUANTITY, LAMOUNT) SELECT GOODS, INVENTORY, TRANS, DATE, QUANTITY, AMOUNT, LQUANTITY, LAMOUNT FROM #RESULT;";
        Command.CommandText = Sql;
        await Command.ExecuteNonQueryAsync();

        Sql = "DELETE FROM ONEX." + RepTable;
        Command.CommandText = Sql;
        await Command.ExecuteNonQueryAsync();
        // Per item, LQUANTITY and LAMOUNT sum only rows dated on or before @DATE, while the
        // closing columns sum every row in MainTable. Rows dated after the report date therefore
        // count toward closing stock only.
        Sql = "INSERT INTO ONEX." + RepTable + " (GOODS, LQUANTITY, LAMOUNT, CQUANTITY, CAMOUNT) SELECT GOODS, SUM(IIF(DATE <= @DATE, LQUANTITY, 0)), SUM(IIF(DATE <= @DATE, LAMOUNT, 0)), SUM(LQUANTITY), SUM(LAMOUNT) FROM ONEX." + MainTable + " GROUP BY GOODS; ";
        Command.CommandText = Sql;
        Command.Parameters.AddWithValue("@DATE", RDate);
        await Command.ExecuteNonQueryAsync();
        Command.Parameters.Clear();

        // Opening quantity divides OSTOCK by CONVERSION when it is positive and by 1 otherwise, so
        // 24 with conversion 12 gives 2, and a zero conversion cannot divide by zero. The inner
        // join leaves items with no inventory rows at their default 0.
        Sql = "UPDATE ONEX." + RepTable + " SET OQUANTITY = O.OQUANTITY, OAMOUNT = O.OAMOUNT FROM ONEX." + RepTable + " AS R " +
          "INNER JOIN (SELECT GOODS, SUM(OSTOCK / IIF(CONVERSION > 0, CONVERSION, 1)) AS OQUANTITY, SUM(OVALUE) AS OAMOUNT FROM ONEX.INVENTORY" + (Location > 0 ? " WHERE LOCATION = " + Location.ToString() : "") + " GROUP BY GOODS) AS O ON R.GOODS = O.GOODS;";
        Command.CommandText = Sql;
        await Command.ExecuteNonQueryAsync();

        // Items without a matching GOODS or UNIT row keep NULL name, code and unit, because both
        // joins are inner.
        Sql = "UPDATE ONEX." + RepTable + " SET NAME = G.NAME, CODE = G.CODE, UNIT = U.UNIT FROM ONEX." + RepTable + " AS R INNER JOIN ONEX.GOODS " +
          "AS G ON R.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID;";
        Command.CommandText = Sql;
        await Command.ExecuteNonQueryAsync();

        Sql = "DELETE FROM ONEX." + ColTable;
        Command.CommandText = Sql;
        await Command.ExecuteNonQueryAsync();
        // Each band includes its older edge's next day through its newer edge. Q30 takes rows
        // after @DATE minus 30 days up to @DATE, Q60 takes rows after minus 60 up to minus 30, and
        // so on; QABOVE takes everything on or before minus 120. A row 45 days old lands in Q60
        // and A60.
        Sql = "INSERT INTO ONEX." + ColTable + " (GOODS, Q30, A30, Q60, A60, Q90, A90, Q120, A120, QABOVE, AABOVE, CQUANTITY, CAMOUNT) " +
          "SELECT GOODS, SUM(IIF(DATE <= @DATE AND DATE > DATEADD(DAY, -30, @DATE), LQUANTITY, 0)), SUM(IIF(DATE <= @DATE AND DATE > DATEADD(DAY, -30, @DATE), LAMOUNT, 0)), SUM(IIF(DATE <= DATEADD(DAY, -30, @DATE) AND DATE > DATEADD(DAY, -60, @DATE), LQUANTITY, 0)), " +
          "SUM(IIF(DATE <= DATEADD(DAY, -30, @DATE) AND DATE > DATEADD(DAY, -60, @DATE), LAMOUNT, 0)), SUM(IIF(DATE <= DATEADD(DAY, -60, @DATE) AND DATE > DATEADD(DAY, -90, @DATE), LQUANTITY, 0)), SUM(IIF(DATE <= DATEADD(DAY, -60, @DATE) AND DATE > DATEADD(DAY, -90, @DATE), LAMOUNT, 0)), " +
          "SUM(IIF(DATE <= DATEADD(DAY, -90, @DATE) AND DATE > DATEADD(DAY, -120, @DATE), LQUANTITY, 0)), SUM(IIF(DATE <= DATEADD(DAY, -90, @DATE) AND DATE > DATEADD(DAY, -120, @DATE), LAMOUNT, 0)), SUM(IIF(DATE <= DATEADD(DAY, -120, @DATE), LQUANTITY, 0)), " +
          "SUM(IIF(DATE <= DATEADD(DAY, -120, @DATE), LAMOUNT, 0)), SUM(LQUANTITY), SUM(LAMOUNT) FROM ONEX." + MainTable + " GROUP BY GOODS; ";
        Command.Parameters.Clear();
        Command.CommandText = Sql;
        Command.Parameters.AddWithValue("@DATE", RDate);
        await Command.ExecuteNonQueryAsync();
        Command.Parameters.Clear();

        // Same opening-stock calculation and location filter as for RepTable, applied to the
        // age-column table.
        Sql = "UPDATE ONEX." + ColTable + " SET OQUANTITY = O.OQUANTITY, OAMOUNT = O.OAMOUNT FROM ONEX." + ColTable + " AS R " +
          "INNER JOIN (SELECT GOODS, SUM(OSTOCK / IIF(CONVERSION > 0, CONVERSION, 1)) AS OQUANTITY, SUM(OVALUE) AS OAMOUNT FROM ONEX.INVENTORY" + (Location > 0 ? " WHERE LOCATION = " + Location.ToString() : "") + " GROUP BY GOODS) AS O ON R.GOODS = O.GOODS;";
        Command.CommandText = Sql;
        await Command.ExecuteNonQueryAsync();

        Sql = "UPDATE ONEX." + ColTable + " SET NAME = G.NAME, CODE = G.CODE, UNIT = U.UNIT FROM ONEX." + ColTable + " AS R INNER JOIN ONEX.GOODS " +
          "AS G ON R.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID;";
        Command.CommandText = Sql;
        await Command.ExecuteNonQueryAsync();

        // Recorded only after every statement succeeds, so BreakUp keeps aging against the last
        // complete report date.
        ReportDate = RDate;
        Done = true;
      }
      catch (Exception E)
      {
        Done = false;
        ExceptionMessage.ShowError(E, Title);
      }
      finally
      {
        ConnectionString.CloseConnection(Connection);
        StopWait();
      }
      // The updated-time label changes only on success, so after a failure it still shows the
      // previous run.
      if (Done)
        Updated.Text = Utility.GetUpdatedTime();

      AgeGrid.Reset();
      AgeGrid.RefreshGrid();
      PushFocus();
      return Done;
    }

    /// <summary>
    /// Shows an age break-up for the selected grid row in the Bill panel, using finer bands than
    /// the age-column table. Does nothing when the grid is empty and returns true only when the
    /// text was built.
    /// </summary>
    public async Task<bool> BreakUp()
    {
      // rpad is the width of the dot-filled label column and lpad the width of each right-aligned
      // number.
      const int rpad = 30, lpad = 15;
      decimal quantity = 0, amount = 0;

      bool Done = false;
      string subcaption = "";

      DateTime RDate = ReportDate;
      StringBuilder SB = new StringBuilder();

      SqlConnection Connection = null;

      if (AgeGrid.HasRows())
      {
        try
        {
          StartWait();
          int Goods = 0;
          // GOODS, NAME, CQUANTITY and CAMOUNT must all be present on the current row; a missing
          // one throws, and the catch below shows the error and leaves Done false.
          FieldValue F = AgeGrid.GetCurrentFieldValue("GOODS");
          if (F.Present)
          {
            Goods = (int)F.Value;
          }
          else
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }
          F = AgeGrid.GetCurrentFieldValue("NAME");
          if (F.Present)
          {
            subcaption = "Item : " + (string)F.Value;
          }
          else
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }
          F = AgeGrid.GetCurrentFieldValue("CQUANTITY");
          decimal clquantity;
          if (F.Present)
          {
            clquantity = (decimal)F.Value;
          }
          else
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }
          F = AgeGrid.GetCurrentFieldValue("CAMOUNT");
          decimal clamount;
          if (F.Present)
          {
            clamount = (decimal)F.Value;
          }
          else
          {
            throw new DorlenoException(ErrorStrings.DataReadError);
          }

          // The period runs from the global start date to ReportDate, which may differ from the
          // date now shown in the picker.
          subcaption = subcaption + "\nPeriod : " + Settings.StartAllDate.Value.GetJustDate().ToString(Settings.Global.DateFormatString) + " To " + RDate.ToString(Settings.Global.DateFormatString);
          subcaption = subcaption + "\nLocation : " + LocationName.Text;

          Connection = await ConnectionString.GetConnectionAsync();
          // Reads every MainTable row for this item, including rows dated after ReportDate; the
          // loop below drops those because each band's upper edge starts at RDate.
          SqlCommand Command = new SqlCommand("SELECT * FROM ONEX." + MainTable + " WHERE GOODS = " + Goods.ToString(), Connection);
          Command.CommandTimeout = 0;
          DataTable D = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

          // Each tuple pairs a label with the older, exclusive edge of a band; the newer edge is
          // the previous band's older edge, starting from RDate.
          var Range = new List<Tuple<string, DateTime>>();
          Range.Add(new Tuple<string, DateTime>("< 30 days", RDate.AddDays(-30)));
          Range.Add(new Tuple<string, DateTime>("> 30 & < 60 days", RDate.AddDays(-60)));
          Range.Add(new Tuple<string, DateTime>("> 60 & < 90 days", RDate.AddDays(-90)));
          Range.Add(new Tuple<string, DateTime>("> 90 & < 6 months", RDate.AddDays(-180)));
          Range.Add(new Tuple<string, DateTime>("> 6 months & < 1 year", RDate.AddDays(-365)));
          Range.Add(new Tuple<string, DateTime>("> 1 year & < 2 years", RDate.AddDays(-730)));
          Range.Add(new Tuple<string, DateTime>("> 2 years & < 3 years", RDate.AddDays(-1095)));
          // The last band reaches back 15000 days, so only rows within that span are counted in
          // it.
          Range.Add(new Tuple<string, DateTime>("> 3 years", RDate.AddDays(-15000)));
          List<Tuple<string, decimal, decimal>> Result = new List<Tuple<string, decimal, decimal>>();

          // A row counts in band i when From is on or after its date and its date is after that
          // band's edge. With RDate minus 45 days, the row misses band 1, whose edge is minus 30,
          // and falls in band 2, whose edge is minus 60.
          var From = RDate;
          for (int i = 0; i < Range.Count; i++)
          {
            quantity = amount = 0;
            foreach (DataRow R in D.Rows)
            {
              if ((DateTime)R["DATE"] <= From && (DateTime)R["DATE"] > Range[i].Item2)
              {
                quantity += (decimal)R["LQUANTITY"];
                amount += (decimal)R["LAMOUNT"];
              }
            }
            Result.Add(new Tuple<string, decimal, decimal>(Range[i].Item1, quantity, amount));
            From = Range[i].Item2;
          }
          // The closing line comes from the grid row. It covers every MainTable row for the item,
          // so it can differ from the sum of the bands when rows fall outside them.
          Result.Add(new Tuple<string, decimal, decimal>("Closing Stock", clquantity, clamount));

          SB.AppendLine("Period".PadRight(rpad) + "Quantity".PadLeft(lpad) + "Amount".PadLeft(lpad));
          foreach (var r in Result)
          {
            // Labels are padded with dots to rpad characters, and quantity and amount use the
            // global formats, right-aligned in lpad characters.
            SB.AppendLine(r.Item1.PadRight(rpad, '.') + r.Item2.ToString(Settings.Global.QuantityFormat).PadLeft(lpad) + r.Item3.ToString(Settings.Global.NumberFormat).PadLeft(lpad));
          }
          Done = true;
        }
        catch (Exception E)
        {
          Done = false;
          ExceptionMessage.ShowError(E, "Aging Break Up");
        }
        finally
        {
          ConnectionString.CloseConnection(Connection);
          StopWait();
          // The Bill panel is filled and shown only after the text was built without error;
          // StopWait runs first, so the window is enabled again.
          if (Done)
          {
            Bill.SetCaption(Title);
            Bill.SetSubCaption(subcaption);
            Bill.SetText(SB.ToString());
            Bill.Visibility = Visibility.Visible;
          }
        }
      }
      PushFocus();
      return Done;
    }

    private void Get_BreakUp(object sender, RoutedEventArgs e)
    {
      _ = BreakUp();
    }

    /// <summary>
    /// Opens the column-wise age window over ColTable with a header summarising period, category,
    /// company and location. It uses the picker's current date, not ReportDate, and does nothing
    /// when the grid is empty.
    /// </summary>
    private void Age_Wise(object sender, RoutedEventArgs e)
    {
      if (AgeGrid.HasRows())
      {
        StockAgeCol S = new StockAgeCol();
        S.info = "Period : " + Settings.StartAllDate.Value.GetJustDate().ToString(Settings.Global.DateFormatString) + " To " + Date.Date.Value.Date.GetJustDate().ToString(Settings.Global.DateFormatString);
        S.info = S.info + "\nCategory : " + (Groups.ID > 0 ? Groups.Name : "All");
        // The company line's label is the configured manufacturer caption, and an unset filter
        // reads "All".
        S.info = S.info + "\n" + Settings.Global.Manufacturer + " : " + (Company.ID > 0 ? Company.Name : "All");
        S.info = S.info + "\nLocation : " + LocationName.Text;
        S.table = ColTable;
        S.rdate = Date.Date.Value.Date;
        S.sdate = Settings.StartAllDate.Value;
        S.Owner = this;
        S.ShowDialog();
      }
      PushFocus();
    }
  }
}
