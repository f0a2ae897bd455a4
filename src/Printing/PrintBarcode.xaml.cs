/*
 * Loads the goods lines of a transaction into an in-memory table, shows them in an editable grid,
 * and prints labels by filling placeholder tags in a stored print form and sending the resulting
 * raw text to a printer. Window_Loaded builds table T and the grid bound to it, then loads the
 * form list and the row data; the grid must exist before GetDataAsync fills T. PrintAsync reads
 * the selected form and expands the selected rows into one entry per copy through GetLabelsAsync.
 * It then runs ParseFields on each entry and writes each print job to a file for the printer. The
 * IsEPC flag, set only while the RFID button's print runs, changes both steps: serial ranges are
 * reserved in the database and an EPC tag is filled in. Item serial numbers come from table I,
 * which is loaded per transaction or built by hand for a single row through the serial panel.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Dorleno.Goods;

namespace Dorleno.Printing
{
  public partial class PrintBarcode : Window
  {
    /// <summary>
    /// Grid row table with the fixed columns from BuildTable; flag columns such as SELECTED, ITEM,
    /// BATCH and RFID hold "Y" or "N".
    /// </summary>
    private DataTable T;
    private PrintDialog printDialog;
    /// <summary>
    /// Form list bound to the Forms combo, so an index in this collection equals
    /// Forms.SelectedIndex, which GetFormText relies on.
    /// </summary>
    private ObservableCollection<PrintForm> PrintForms;
    /// <summary>
    /// Serial codes shown in SList; RedrawList rebuilds them in the row order of I, so a list index
    /// is also a row index of I.
    /// </summary>
    private ObservableCollection<string> SNOs = new ObservableCollection<string>();
    public int Trans;
    public DataTable P;
    /// <summary>
    /// Serial numbers with columns SNO (1-based within each INVTRANS), INVTRANS, ID and CODE;
    /// matched against the label copy counter.
    /// </summary>
    private DataTable I;
    /// <summary>
    /// Value written for &lt;OFFSET&gt;; in multi-label jobs it grows by Settings.LabelOffset per
    /// label and returns to 0 for each job.
    /// </summary>
    private decimal XOffSet;
    /// <summary>
    /// True only while Print_EPC's print runs; read by GetLabelsAsync and ParseFields.
    /// </summary>
    private bool IsEPC;
    private bool Started;

    public PrintBarcode()
    {
      this.InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    /// <summary>
    /// Order matters: T must exist before StartGrid wraps it, and the forms are loaded before the
    /// data.
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // The RFID button starts enabled only when RFID is configured; GetFormsAsync later also
        // requires at least one form.
        PrintRFIDButton.IsEnabled = Settings.IsRFID;

        printDialog = new PrintDialog();

        PrintForms = new ObservableCollection<PrintForm>();
        Forms.ItemsSource = PrintForms;

        SList.ItemsSource = SNOs;

        // Seeds the settings panel's number boxes with the stored label count and offset.
        Labels.OriginalAmount = Settings.LabelCount;
        Offset.OriginalAmount = Settings.LabelOffset;

        this.BuildTable();

        this.StartGrid();

        await GetFormsAsync();
        await GetDataAsync();
      }
      catch (Exception ex)
      {
        // Any failure while loading invalidates the window and shows the error; the overlays below
        // are hidden either way.
        this.Invalidate();
        ExceptionMessage.ShowError(ex, this.Title);
      }

      SettingsBorder.Visibility = Visibility.Hidden;
      SerialBorder.Visibility = Visibility.Hidden;

      Started = true;
    }

    private void Window_Close(object sender, MouseButtonEventArgs e)
    {
      this.Close();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    public void PushFocus()
    {
      BLGrid.Focus();
    }

    /// <summary>
    /// Disables the whole window during database work; each caller pairs it with StopWait in a
    /// finally block.
    /// </summary>
    private void StartWait()
    {
      this.IsEnabled = false;
      Wait.StartWait();
    }

    private void StopWait()
    {
      Wait.StopWait();
      this.IsEnabled = true;
    }

    /// <summary>
    /// Column names and types match the aliases of the goods query in GetDataAsync, whose result is
    /// copied into this table.
    /// </summary>
    private void BuildTable()
    {
      T = new DataTable();

      DataColumn Column = new DataColumn("INVTRANS", typeof(int));
      T.Columns.Add(Column);

      Column = new DataColumn("GOODS", typeof(int));
      T.Columns.Add(Column);

      Column = new DataColumn("NAME", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("CODE", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("BATCH", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("ITEM", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("RFID", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("GTIN", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("FILTER", typeof(int));
      T.Columns.Add(Column);

      Column = new DataColumn("PARTITION", typeof(int));
      T.Columns.Add(Column);

      Column = new DataColumn("PACKING", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("EXPDAYS", typeof(int));
      T.Columns.Add(Column);

      Column = new DataColumn("UNIT", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("HSN", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("COMPANY", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("SHORTNAME", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("LOCAL", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("DESCRIPTION", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("LONGTEXT", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("BID", typeof(int));
      T.Columns.Add(Column);

      Column = new DataColumn("BNAME", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("BCODE", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("BSNO", typeof(int));
      T.Columns.Add(Column);

      Column = new DataColumn("EXPDATE", typeof(DateTime));
      T.Columns.Add(Column);

      Column = new DataColumn("MANDATE", typeof(DateTime));
      T.Columns.Add(Column);

      Column = new DataColumn("PRICE", typeof(decimal));
      T.Columns.Add(Column);

      Column = new DataColumn("MRP", typeof(decimal));
      T.Columns.Add(Column);

      Column = new DataColumn("COUNT", typeof(int));
      T.Columns.Add(Column);

      Column = new DataColumn("SELECTED", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("LONGNAME", typeof(string));
      T.Columns.Add(Column);

      Column = new DataColumn("SNO", typeof(int));
      T.Columns.Add(Column);
    }

    /// <summary>
    /// Runs up to three queries on one command: the label lines of the transaction, its item serial
    /// numbers, then the goods details for the rows in P. Returns false after showing the error if
    /// any step fails.
    /// </summary>
    public async Task<bool> GetDataAsync()
    {
      bool Done = false;

      SqlConnection conn = null;

      try
      {
        this.StartWait();

        // COUNT is the quantity in packing units, rounded up; for example quantity 25 with
        // conversion 12 gives 25/12 = 2.08, so 3 labels. A conversion of 0 or less uses the
        // quantity as it is.
        string SQL = "SELECT I.ID AS INVTRANS, I.GOODS, I.BATCH, " +
          " CONVERT(INT, CEILING(IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY))) AS COUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE I.TRANS = @TRANS;";

        conn = await ConnectionString.GetConnectionAsync();

        SqlCommand cmd = new SqlCommand(SQL, conn);
        // A timeout of 0 lets the query run without a time limit.
        cmd.CommandTimeout = 0;

        if (Trans > 0)
        {
          cmd.Parameters.AddWithValue("@TRANS", Trans);

          P = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));

          // ROW_NUMBER restarts for each INVTRANS, so a line with three items gets SNO 1, 2 and 3,
          // matching the copy counters 1 to 3 that GetLabelsAsync produces.
          SQL = "SELECT CONVERT(INT, ROW_NUMBER() OVER(PARTITION BY I.INVTRANS ORDER BY I.ITEM)) AS SNO, I.INVTRANS, T.ID, T.CODE FROM ONEX.ITEMTRANS AS I " +
            " INNER JOIN ONEX.ITEM AS T ON I.ITEM = T.ID WHERE I.TRANS = @TRANS;";

          cmd.CommandText = SQL;
          // The command is reused, so its parameters are cleared and re-added to match each
          // statement.
          cmd.Parameters.Clear();
          cmd.Parameters.AddWithValue("@TRANS", Trans);

          I = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));
        }
        else
        {
          I = new DataTable();

          DataColumn Column = new DataColumn("SNO", typeof(int));
          I.Columns.Add(Column);

          Column = new DataColumn("INVTRANS", typeof(int));
          I.Columns.Add(Column);

          Column = new DataColumn("ID", typeof(int));
          I.Columns.Add(Column);

          Column = new DataColumn("CODE", typeof(string));
          I.Columns.Add(Column);
        }

        // The IIF wrappers turn nulls from the outer joins into '', 0 or NULL, so the string and
        // numeric casts in ParseFields work when a row has no batch, company or HSN. Every row
        // starts selected ('Y'), and SNO 0 is replaced below.
        SQL = "SELECT R.INVTRANS, R.GOODS, G.NAME AS NAME, G.CODE, G.BATCH, G.ITEM, G.RFID, G.GTIN, G.FILTER, G.PARTITION, G.OUNIT AS PACKING, G.EXPDAYS, U.UNIT, " +
        " IIF(H.HSN IS NULL, '', H.HSN) HSN, IIF(C.NAME IS NULL, '', C.NAME) AS COMPANY, IIF(C.SHORTNAME IS NULL, '', C.SHORTNAME) AS SHORTNAME, I.UNAME AS LOCAL, I.DESCRIPTION AS DESCRIPTION, I.LONGTEXT AS LONGTEXT, " +
        " IIF(B.ID IS NULL, 0, B.ID) AS BID, IIF(B.NAME IS NULL, '', B.NAME) BNAME, IIF(B.CODE IS NULL, '', B.CODE) BCODE, B.BSNO, " +
        " IIF(B.EXPDATE IS NULL, NULL, B.EXPDATE) EXPDATE, IIF(B.MANDATE IS NULL, NULL, B.MANDATE) MANDATE, " +
        " IIF(B.SRATEA IS NULL, 0, B.SRATEA) PRICE, IIF(B.MRP IS NULL, 0, B.MRP) MRP, R.COUNT, 'Y' AS SELECTED, G.LONGNAME, 0 AS SNO " +
        " FROM ONEX.GOODS AS G " +
        " INNER JOIN @ROWS AS R ON R.GOODS = G.ID " +
        " INNER JOIN ONEX.GOODSINFO AS I ON I.GOODS = G.ID " +
        " INNER JOIN ONEX.UNIT AS U ON U.ID = G.UNIT " +
        " LEFT OUTER JOIN ONEX.BATCH AS B ON B.ID = R.BATCH AND B.GOODS = G.ID " +
        " LEFT OUTER JOIN ONEX.GOODSCOMPANY AS C ON C.ID = G.GOODSCOMPANY " +
        " LEFT OUTER JOIN ONEX.HSN AS H ON H.ID = G.HSN;";

        cmd.CommandText = SQL;
        cmd.Parameters.Clear();
        // The rows of P go in as a structured parameter of type ONEX.LABELTYPE, so P's columns
        // must fit that table type.
        cmd.Parameters.Add("@ROWS", SqlDbType.Structured);
        cmd.Parameters["@ROWS"].TypeName = "ONEX.LABELTYPE";
        cmd.Parameters["@ROWS"].Value = P;

        DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));

        Utility.CopyTable(Table, T);

        // Numbers the rows 1, 2, 3 and so on in result order for the grid's No. column.
        for (int I = 0; I < T.Rows.Count; I++)
        {
          T.Rows[I]["SNO"] = I + 1;
        }

        Done = true;
      }
      catch (Exception ex)
      {
        Done = false;
        ExceptionMessage.ShowError(ex, "Error");
      }
      finally
      {
        ConnectionString.CloseConnection(conn);
        this.StopWait();
      }

      if (Done)
      {
        BLGrid.Reset();

        // Manual serial entry is offered only without a transaction and with exactly one
        // serial-numbered row, because the serial panel handlers read and write T.Rows[0] only.
        if (Trans == 0 && T.Rows.Count == 1 && (string)T.Rows[0]["ITEM"] == "Y")
        {
          this.AddButton.IsEnabled = true;
        }
      }

      PushFocus();

      return Done;
    }

    /// <summary>
    /// Reloads the list of forms with REPORT = 'R', sorted by name, then selects the first one. It
    /// enables the print and view buttons only when at least one form exists, even after a failed
    /// load.
    /// </summary>
    public async Task<bool> GetFormsAsync()
    {
      bool Done = false;

      SqlConnection conn = null;

      try
      {
        this.StartWait();

        PrintForms.Clear();

        conn = await ConnectionString.GetConnectionAsync();

        SqlCommand cmd = new SqlCommand("SELECT ID, NAME FROM ONEX.PRINTFORM WHERE REPORT = 'R' ORDER BY NAME;", conn);
        cmd.CommandTimeout = 0;

        // This local table hides the field T, so the grid's table is not touched.
        DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(cmd));

        foreach (DataRow R in T.Rows)
        {
          PrintForms.Add(new PrintForm() { ID = (int)R["ID"], Name = (string)R["NAME"] });
        }

        Done = true;
      }
      catch (Exception ex)
      {
        this.Invalidate();
        ExceptionMessage.ShowError(ex, this.Title);
      }
      finally
      {
        ConnectionString.CloseConnection(conn);
        this.StopWait();
      }

      if (PrintForms.Count > 0)
      {
        Forms.SelectedIndex = 0;
      }

      PrintLabelButton.IsEnabled = PrintForms.Count > 0;

      if (Settings.IsRFID)
      {
        PrintRFIDButton.IsEnabled = PrintForms.Count > 0;
      }

      ViewButton.IsEnabled = PrintForms.Count > 0;

      return Done;
    }

    /// <summary>
    /// Reloads the form list after the form editor closes, so edits appear; the selection returns
    /// to the first form.
    /// </summary>
    private async void Barcode_Forms(object sender, RoutedEventArgs e)
    {
      try
      {
        BarForms BF = new BarForms
        {
          Owner = this,
        };

        BF.ShowDialog();
      }
      catch (Exception ex)
      {
        ExceptionMessage.ShowError(ex, this.Title);
      }

      await GetFormsAsync();
    }

    /// <summary>
    /// Stores the chosen print queue name, which SendToPrinter uses; cancelling the dialog keeps
    /// the previous printer.
    /// </summary>
    private void Print_Settings(object sender, RoutedEventArgs e)
    {
      if (printDialog.ShowDialog().GetValueOrDefault())
      {
        Printer.BarcodePrinter = printDialog.PrintQueue.Name;
      }
    }

    /// <summary>
    /// Defines the grid columns over T and connects the key and edit hooks; it must run after
    /// BuildTable. Checkbox columns show "Y" as checked.
    /// </summary>
    public void StartGrid()
    {
      DGridColumn C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
      C.DataType = DGridDataType.Integer;
      C.Header = "No.";
      C.ToolTip = "Serial Number";
      C.FieldName = "SNO";
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
      C.DataType = DGridDataType.String;
      C.Header = "Name";
      C.Footer = "";
      C.FieldName = "NAME";
      C.FillGrid = true;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
      C.DataType = DGridDataType.String;
      C.Header = "Code";
      C.Footer = "";
      C.FieldName = "CODE";
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.CheckBox, BLGrid);
      C.Header = "L";
      C.ToolTip = "Selected to Print Labels";
      C.Footer = "";
      C.FieldName = "SELECTED";
      C.GetBool = delegate (string Data) { return Data == "Y" ? true : false; };
      // Mouse clicks do not toggle selection; GridProcessKey toggles it with Enter or Space.
      C.AllowMouseClick = false;
      C.HorizontalContentAlignment = HorizontalAlignment.Center;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
      C.DataType = DGridDataType.Integer;
      C.Header = "Count";
      C.ToolTip = "Number of Labels";
      C.FieldName = "COUNT";
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.CheckBox, BLGrid);
      C.Header = "B";
      C.ToolTip = Settings.BatchCaption + " Maintained";
      C.Footer = "";
      C.FieldName = "BATCH";
      C.GetBool = delegate (string Data) { return Data == "Y" ? true : false; };
      C.HorizontalContentAlignment = HorizontalAlignment.Center;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.CheckBox, BLGrid);
      C.Header = "S";
      C.ToolTip = "Serial Numbered";
      C.Footer = "";
      C.FieldName = "ITEM";
      C.GetBool = delegate (string Data) { return Data == "Y" ? true : false; };
      C.HorizontalContentAlignment = HorizontalAlignment.Center;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
      C.DataType = DGridDataType.String;
      C.Header = Settings.BatchCaption;
      C.Footer = "";
      C.FieldName = "BNAME";
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "Price";
      C.ToolTip = Settings.SellingRates.SaleRateA;
      C.Footer = "";
      C.FieldName = "PRICE";
      C.FormatString = Settings.Global.NumberFormat;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      // Zero prices are reported as null through CoerceRate.
      C.CoerceDecimal = CoerceRate;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "M.R.P.";
      C.ToolTip = "Maximum Retail Price";
      C.Footer = "";
      C.FieldName = "MRP";
      C.FormatString = Settings.Global.NumberFormat;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      C.CoerceDecimal = CoerceRate;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.CheckBox, BLGrid);
      C.Header = "R";
      C.ToolTip = "RFID Enabled";
      C.Footer = "";
      C.FieldName = "RFID";
      C.GetBool = delegate (string Data) { return Data == "Y" ? true : false; };
      C.AllowMouseClick = false;
      C.HorizontalContentAlignment = HorizontalAlignment.Center;
      BLGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.TextBox, BLGrid);
      C.DataType = DGridDataType.String;
      C.Header = "GTIN";
      C.Footer = "";
      C.FieldName = "GTIN";
      BLGrid.Columns.Add(C);

      BLGrid.BrowseData = new BrowseTable(BLGrid, T);

      BLGrid.ProcessKey = GridProcessKey;
      BLGrid.ProcessData = ProcessData;

      BLGrid.Start();
    }

    /// <summary>
    /// Marks a rate of exactly 0 as null and leaves Rate itself unchanged; other values are not
    /// touched.
    /// </summary>
    public void CoerceRate(ref decimal Rate, ref bool IsNull)
    {
      if (Rate == 0)
      {
        IsNull = true;
      }
    }

    /// <summary>
    /// Returns true when the key was handled: it toggles SELECTED, or opens a number box on COUNT.
    /// Enter is always reported as handled on any column.
    /// </summary>
    public bool GridProcessKey(DGrid grid, Key key)
    {
      bool Done = false;

      DGridColumn C = grid.ActiveColumns[grid.CurrentColumn];

      DataRow R = grid.GetCurrentDataRow();

      if (R != null)
      {
        try
        {
          bool IsEditKey = DGrid.IsEditKey(key);

          // While F9 or F10 is held, edit keys are not treated as edits.
          if (Keyboard.IsKeyDown(Key.F9) || Keyboard.IsKeyDown(Key.F10))
            IsEditKey = false;

          if (IsEditKey || key == Key.Enter)
          {
            switch (C.FieldName)
            {
              case "SELECTED":
                if (key == Key.Enter || key == Key.Space)
                {
                  R["SELECTED"] = ((string)R["SELECTED"] == "Y" ? "N" : "Y");
                  Done = true;
                }
                break;

              case "COUNT":
                // Serial-numbered goods get a warning, but editing the count is still allowed.
                if ((string)R["ITEM"] == "Y")
                {
                  AlertBox.MessageBoxEx((string)R["NAME"] + "\nis Serial Numbered !\nPlease click on Add button to select Serial Numbers\nif Serial Number is printed on labels.",
                    "Serial Number", MessageBoxButton.OK, MessageBoxImage.Warning, false);
                }
                grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 0, key);
                Done = true;
                break;
            }
          }

          if (key == Key.Enter)
            Done = true;
        }
        catch (Exception ex)
        {
          ExceptionMessage.ShowError(ex, "Error");
        }

        // The grid is redrawn even after an error so that it shows the current row values.
        grid.RefreshGrid();
      }

      return Done;
    }

    /// <summary>
    /// Writes only COUNT, and only for amounts of 0 or more; a negative entry leaves the old count.
    /// Always reports success.
    /// </summary>
    public bool ProcessData(DGrid Grid, DGridEditBoxType EditType)
    {
      if (Grid.EditColumn.FieldName == "COUNT" && Grid.NumberBox.Amount >= 0)
      {
        Grid.EditRow["COUNT"] = Grid.NumberBox.Amount;
      }

      return true;
    }

    private void Settings_Click(object sender, RoutedEventArgs e)
    {
      // Only administrators may open the label count and offset panel.
      if (Settings.Global.IsAdministrator)
      {
        SettingsBorder.Visibility = Visibility.Visible;
        GridPanel.IsEnabled = false;

        Labels.Focus();
      }
      else
      {
        AlertBox.MessageBoxEx("Access Denied !", "Settings", MessageBoxButton.OK, MessageBoxImage.Warning, false);
      }

      PushFocus();
    }

    private void Return_Main(object sender, RoutedEventArgs e)
    {
      ReturnToMain();
    }

    /// <summary>
    /// Closes both overlay panels and re-enables the grid.
    /// </summary>
    private void ReturnToMain()
    {
      GridPanel.IsEnabled = true;
      SettingsBorder.Visibility = Visibility.Hidden;
      SerialBorder.Visibility = Visibility.Hidden;

      BLGrid.RefreshGrid();

      PushFocus();
    }

    /// <summary>
    /// Both values must be above 0. The stored procedure saves them first, and the in-memory
    /// settings change only after it succeeds.
    /// </summary>
    private void Save_Settings(object sender, RoutedEventArgs e)
    {
      bool Done = false;
      SqlConnection conn = null;

      try
      {
        if (Labels.Amount <= 0 || Offset.Amount <= 0)
          throw new DorlenoException("Invalid values !");

        conn = ConnectionString.GetConnection();

        SqlCommand cmd = new SqlCommand("EXEC ONEX.LABELSETTINGS @OPERATOR, @SESSION, @COUNT, @OFFSET; ", conn);

        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

        cmd.Parameters.AddWithValue("@COUNT", (int)Labels.Amount);
        cmd.Parameters.AddWithValue("@OFFSET", Offset.Amount);

        cmd.ExecuteNonQuery();

        Settings.LabelCount = (int)Labels.Amount;
        Settings.LabelOffset = Offset.Amount;

        Done = true;
      }
      catch (Exception ex)
      {
        ExceptionMessage.ShowError(ex, this.Title);
      }
      finally
      {
        ConnectionString.CloseConnection(conn);
      }

      if (Done)
      {
        AlertBox.MessageBoxEx("Saved settings !", "Save", MessageBoxButton.OK, MessageBoxImage.Information, false);

        ReturnToMain();
      }

      PushFocus();
    }

    /// <summary>
    /// Replaces each placeholder tag in Body with values from row R. Counter is the 1-based copy
    /// number used to find the item serial, and SNumber is the EPC serial. Throws when an EPC
    /// cannot be built, which stops the whole print.
    /// </summary>
    private string ParseFields(string Body, DataRow R, int Counter, int SNumber)
    {
      string DFormat = "";

      // Month-year and year-month formats override the country's date format for every date tag.
      switch (Settings.Global.DateFormat)
      {
        case DateFormat.MonthYear:
          DFormat = "MM-yyyy";
          break;

        case DateFormat.YearMonth:
          DFormat = "yyyy-MM";
          break;

        default:
          DFormat = Settings.Country.DateFormat;
          break;
      }

      string N = ((string)R["NAME"]).Trim();

      // A non-blank description replaces the name; the result is cut to Settings.BarcodeLabel
      // characters, so a 30-character name with a limit of 20 keeps its first 20.
      if (((string)R["DESCRIPTION"]).Trim().Length > 0)
      {
        N = ((string)R["DESCRIPTION"]).Trim();
      }

      N = N.Length > Settings.BarcodeLabel ? N.Substring(0, Settings.BarcodeLabel) : N;

      Body = Body.Replace("<NAME>", N);
      Body = Body.Replace("<CODE>", ((string)R["CODE"]).Trim());
      Body = Body.Replace("<LOCAL>", ((string)R["LOCAL"]).Trim());
      Body = Body.Replace("<UNIT>", ((string)R["UNIT"]).Trim());
      Body = Body.Replace("<HSN>", ((string)R["HSN"]).Trim());

      string B = "";
      B = ((string)R["BNAME"]).Trim();

      // The default batch name, compared without regard to case, prints as blank; B being blank
      // also decides FullCode below.
      if (B.ToLower() == GlobalStrings.DefaultBatch.ToLower())
        B = "";

      Body = Body.Replace("<BATCH>", B);

      string C = ((string)R["COMPANY"]).Trim();

      // A non-blank company short name is used in place of the full name.
      if (((string)R["SHORTNAME"]).Trim().Length > 0)
      {
        C = ((string)R["SHORTNAME"]).Trim();
      }

      Body = Body.Replace("<MANUFACTURER>", C);
      Body = Body.Replace("<PACKING>", ((string)R["PACKING"]).Trim());
      DateTime? PD = this.PackDate.Date;

      Body = Body.Replace("<PACKINGDATE>", PD != null ? ((DateTime)PD).ToString(DFormat) : "");

      DateTime? MD = R["MANDATE"] == DBNull.Value ? (DateTime?)null : (DateTime)R["MANDATE"];
      DateTime? ED = R["EXPDATE"] == DBNull.Value ? (DateTime?)null : (DateTime)R["EXPDATE"];

      var ExpDays = (int)R["EXPDAYS"];

      // A missing expiry date is derived from EXPDAYS, counting from the manufacture date, or else
      // from the packing date. For example, a manufacture date of 1 January in a non-leap year
      // plus 90 days gives 1 April.
      if (ED == null && ExpDays > 0)
      {
        if (MD != null)
          ED = ((DateTime)MD).AddDays(ExpDays);
        else if (PD != null)
          ED = ((DateTime)PD).AddDays(ExpDays);
      }

      Body = Body.Replace("<MANUFACTUREDATE>", MD != null ? ((DateTime)MD).ToString(DFormat) : "");
      Body = Body.Replace("<EXPIRYDATE>", ED != null ? ((DateTime)ED).ToString(DFormat) : "");

      var Price = (decimal)R["PRICE"];
      // Zero prices print as blank.
      Body = Body.Replace("<PRICE>", Price > 0 ? Price.ToString(Settings.Global.NumberFormat) : "");

      var MRP = (decimal)R["MRP"];
      Body = Body.Replace("<MRP>", MRP > 0 ? MRP.ToString(Settings.Global.NumberFormat) : "");

      Body = Body.Replace("<DESCRIPTION>", ((string)R["LONGTEXT"]).Trim());
      Body = Body.Replace("<COPIES>", ((int)R["COUNT"]).ToString());

      // The batch code is added to the goods code only when the batch name is not blank or the
      // default.
      string FullCode = ((string)R["CODE"]).Trim() + (String.IsNullOrEmpty(B) ? "" : ((string)R["BCODE"]).Trim());
      Body = Body.Replace("<FULLCODE>", FullCode);

      string LongText = ((string)R["LONGTEXT"]).Trim();

      // Text typed in LText overrides the row's long text for the six line tags.
      if (!String.IsNullOrEmpty(LText.Text))
      {
        LongText = LText.Text.Trim();
      }

      List<string> Lines = Utility.GetLines(LongText);

      // Pads to six lines so that indexes 0 to 5 below always exist.
      while (Lines.Count < 6)
      {
        Lines.Add("");
      }

      Body = Body.Replace("<LINEA>", Lines[0]);
      Body = Body.Replace("<LINEB>", Lines[1]);
      Body = Body.Replace("<LINEC>", Lines[2]);
      Body = Body.Replace("<LINED>", Lines[3]);
      Body = Body.Replace("<LINEE>", Lines[4]);
      Body = Body.Replace("<LINEF>", Lines[5]);

      Body = Body.Replace("<SERIALNUMBER>", GetSerialNumber(R, Counter));
      // The offset is written as a whole number with no decimals.
      Body = Body.Replace("<OFFSET>", XOffSet.ToString("F0"));

      if (IsEPC)
      {
        // For serial-numbered goods, the EPC serial is the item ID matched by Counter, not the
        // SNumber passed in.
        if ((string)R["ITEM"] == "Y")
        {
          SNumber = GetSerialNumberId(R, Counter);
        }

        // The batch's serial number is used only for batch-maintained goods; otherwise it is 0.
        EPCResult ER = RFIDDecoder.GetEPC((string)R["GTIN"], SNumber, (string)R["BATCH"] == "Y" ? (int)R["BSNO"] : 0,
          (int)R["FILTER"], (int)R["PARTITION"]);

        if (ER.IsValid)
        {
          Body = Body.Replace("<EPC>", ER.EPC);
        }
        else
        {
          throw new DorlenoException("Could not generate EPC for\n" + (string)R["NAME"] + " !");
        }
      }

      Body = Body.Replace("<LONGNAME>", ((string)R["LONGNAME"]).Trim());

      Body = Body.Replace("<PDD>", PD.DatePart("DD"));
      Body = Body.Replace("<PMM>", PD.DatePart("MM"));
      Body = Body.Replace("<PMMM>", PD.DatePart("MMM"));
      Body = Body.Replace("<PYY>", PD.DatePart("YY"));
      Body = Body.Replace("<PYYYY>", PD.DatePart("YYYY"));

      Body = Body.Replace("<MDD>", MD.DatePart("DD"));
      Body = Body.Replace("<MMM>", MD.DatePart("MM"));
      Body = Body.Replace("<MMMM>", MD.DatePart("MMM"));
      Body = Body.Replace("<MYY>", MD.DatePart("YY"));
      Body = Body.Replace("<MYYYY>", MD.DatePart("YYYY"));

      Body = Body.Replace("<EDD>", ED.DatePart("DD"));
      Body = Body.Replace("<EMM>", ED.DatePart("MM"));
      Body = Body.Replace("<EMMM>", ED.DatePart("MMM"));
      Body = Body.Replace("<EYY>", ED.DatePart("YY"));
      Body = Body.Replace("<EYYYY>", ED.DatePart("YYYY"));

      return Body;
    }

    private string GetSerialNumber(DataRow R, int Counter)
    {
      string SNO = "";

      int ID = (int)R["INVTRANS"];

      if (I != null && I.Rows.Count > 0)
      {
        foreach (DataRow IR in I.Rows)
        {
          if ((int)IR["INVTRANS"] == ID && (int)IR["SNO"] == Counter)
          {
            SNO = (string)IR["CODE"];
            break;
          }
        }
      }

      return SNO;
    }

    /// <summary>
    /// Same match as GetSerialNumber, but returns the item ID, or 0 when there is no match.
    /// </summary>
    private int GetSerialNumberId(DataRow R, int Counter)
    {
      int SNO = 0;

      int ID = (int)R["INVTRANS"];

      if (I != null && I.Rows.Count > 0)
      {
        foreach (DataRow IR in I.Rows)
        {
          if ((int)IR["INVTRANS"] == ID && (int)IR["SNO"] == Counter)
          {
            SNO = (int)IR["ID"];
            break;
          }
        }
      }

      return SNO;
    }

    /// <summary>
    /// Reads the selected form's text synchronously. Returns "" when no forms are loaded or the
    /// read fails, and the error is shown.
    /// </summary>
    private string GetFormText()
    {
      string Output = "";

      if (PrintForms.Count > 0)
      {
        SqlConnection conn = null;

        try
        {
          conn = ConnectionString.GetConnection();

          SqlCommand cmd = new SqlCommand("SELECT FORMTEXT FROM ONEX.PRINTFORM WHERE ID = @ID",
            conn);
          cmd.Parameters.AddWithValue("@ID", PrintForms[Forms.SelectedIndex].ID);

          Output = (string)cmd.ExecuteScalar();
        }
        catch (Exception ex)
        {
          ExceptionMessage.ShowError(ex, this.Title);
        }
        finally
        {
          ConnectionString.CloseConnection(conn);
        }
      }

      return Output;
    }

    /// <summary>
    /// Previews the current row as copy 1 with EPC serial 0, without printing; the &lt;BODY&gt;
    /// tags stay in the preview text.
    /// </summary>
    private void View_Click(object sender, RoutedEventArgs e)
    {
      if (BLGrid.HasRows())
      {
        try
        {
          DataRow R = BLGrid.GetCurrentDataRow();

          string LabelForm = GetFormText();

          if (!String.IsNullOrEmpty(LabelForm))
          {
            LabelForm = ParseFields(LabelForm, R, 1, 0);

            AlertBox.MessageBoxEx(LabelForm, "Label Output", MessageBoxButton.OK, MessageBoxImage.Information, false);
          }
        }
        catch (Exception ex)
        {
          ExceptionMessage.ShowError(ex, this.Title);
        }
      }

      PushFocus();
    }

    /// <summary>
    /// Expands each selected row with a count above 0 into Count entries of (copy number from 1,
    /// row, EPC serial). Outside EPC mode, every serial is 0.
    /// </summary>
    private async Task<List<Tuple<int, DataRow, int>>> GetLabelsAsync()
    {
      var Labels = new List<Tuple<int, DataRow, int>>();

      foreach (DataRow R in T.Rows)
      {
        if ((string)R["SELECTED"] == "Y")
        {
          var Count = (int)R["COUNT"];

          if (Count > 0)
          {
            bool AddLabel = true;

            var NSNO = 0;

            // In EPC mode, rows that are not RFID enabled or have no GTIN are skipped. For goods
            // without item serials, a range is reserved here, before PrintAsync asks for
            // confirmation.
            if (IsEPC)
            {
              if ((string)R["RFID"] == "Y" && !String.IsNullOrEmpty((string)R["GTIN"]))
              {
                if ((string)R["ITEM"] == "N")
                {
                  (bool ok, int BSNO, int _) = await GetSNORangeAsync(R);

                  if (!ok)
                    throw new DorlenoException("Error reading Serial Numbers !");

                  NSNO = BSNO;
                }
              }
              else
              {
                AddLabel = false;
              }
            }

            if (AddLabel)
            {
              for (int Ctr = 1; Ctr <= Count; Ctr++)
              {
                // Serials run on from the start of the range; a start of 501 with a count of 3
                // gives 501, 502 and 503.
                var SN = !IsEPC ? 0 : NSNO++;

                Labels.Add(new Tuple<int, DataRow, int>(Ctr, R, SN));
              }
            }
          }
        }
      }

      return Labels;
    }

    /// <summary>
    /// Reserves COUNT serial numbers for the goods, and for its batch when batches are kept,
    /// through output parameters. Returns (false, 0, 0) after showing the error on failure.
    /// </summary>
    public async Task<Tuple<bool, int, int>> GetSNORangeAsync(DataRow R)
    {
      bool Done = false;

      int BSNO = 0;
      int ESNO = 0;

      SqlConnection conn = null;

      try
      {
        string SQL = "EXEC ONEX.GETSNORANGE @OPERATOR, @SESSION, @GOODS, @BATCH, @COUNT, @BSNO OUTPUT, @ESNO OUTPUT; ";

        conn = await ConnectionString.GetConnectionAsync();

        SqlCommand cmd = new SqlCommand(SQL, conn);
        cmd.CommandTimeout = 0;

        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);

        cmd.Parameters.AddWithValue("@GOODS", (int)R["GOODS"]);
        cmd.Parameters.AddWithValue("@BATCH", (string)R["BATCH"] == "Y" ? (int)R["BID"] : 0);
        cmd.Parameters.AddWithValue("@COUNT", (int)R["COUNT"]);

        cmd.Parameters.Add("@BSNO", SqlDbType.Int);
        cmd.Parameters["@BSNO"].Direction = ParameterDirection.Output;

        cmd.Parameters.Add("@ESNO", SqlDbType.Int);
        cmd.Parameters["@ESNO"].Direction = ParameterDirection.Output;

        await cmd.ExecuteNonQueryAsync();

        BSNO = (int)cmd.Parameters["@BSNO"].Value;
        ESNO = (int)cmd.Parameters["@ESNO"].Value;

        Done = true;
      }
      catch (Exception ex)
      {
        Done = false;
        ExceptionMessage.ShowError(ex, this.Title);
      }
      finally
      {
        ConnectionString.CloseConnection(conn);
      }

      return new Tuple<bool, int, int>(Done, BSNO, ESNO);
    }

    private async void Print_Labels(object sender, RoutedEventArgs e)
    {
      IsEPC = false;

      await PrintAsync();
    }

    /// <summary>
    /// The EPC flag applies only while this print runs and is cleared afterwards.
    /// </summary>
    private async void Print_EPC(object sender, RoutedEventArgs e)
    {
      IsEPC = true;

      await PrintAsync();
      IsEPC = false;
    }

    /// <summary>
    /// Prints every label built by GetLabelsAsync after the user confirms. Answering No simply
    /// returns false. An empty form or an empty label list is raised and shown as an error.
    /// </summary>
    private async Task<bool> PrintAsync()
    {
      bool Done = false;

      string StartTag = "<BODY>";
      string EndTag = "</BODY>";

      try
      {
        this.StartWait();

        string LabelForm = GetFormText();

        if (!String.IsNullOrEmpty(LabelForm))
        {
          var Labels = await GetLabelsAsync();

          if (Labels.Count > 0)
          {
            if (AlertBox.MessageBoxEx("Print " + Labels.Count.ToString() + " label(s) ?", "Print", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
            {
              string Header = "";
              string Body = "";
              string Footer = "";

              // Multi-label mode applies outside EPC printing when LabelCount is above 1. The form
              // is split into header, body and footer around <BODY>…</BODY>, and the body is
              // repeated LabelCount times per job.
              if (!IsEPC && Settings.LabelCount > 1)
              {
                int SB = LabelForm.IndexOf(StartTag);
                int EB = LabelForm.IndexOf(EndTag);

                if (SB >= 0 && EB > SB)
                {
                  if (SB > 0)
                    Header = LabelForm.Substring(0, SB);

                  // For "H<BODY>B</BODY>F", SB is 1, the body starts at 7 and EB is 8, so the
                  // length is 1 and the body is "B". The footer starts at 8 + 7 = 15, giving "F".
                  Body = LabelForm.Substring(SB + StartTag.Length, (EB - (SB + StartTag.Length)));

                  if (LabelForm.Length > (EB + EndTag.Length))
                    Footer = LabelForm.Substring(EB + EndTag.Length);

                  string TotalLabel = Header;

                  XOffSet = 0;

                  var nCount = 0;

                  foreach (Tuple<int, DataRow, int> IR in Labels)
                  {
                    TotalLabel += ParseFields(Body, IR.Item2, IR.Item1, IR.Item3);

                    nCount++;

                    // With LabelCount 3, LabelOffset 200 and 7 labels, jobs hold 3, 3 and 1
                    // labels, and the offsets within a job are 0, 200 and 400.
                    XOffSet = XOffSet + Settings.LabelOffset;

                    if (nCount == Settings.LabelCount)
                    {
                      TotalLabel += Footer;

                      await SendToPrinter(TotalLabel);

                      TotalLabel = Header;

                      XOffSet = 0;

                      nCount = 0;
                    }
                  }

                  // A last, partly filled job still gets the footer and is sent.
                  if (nCount > 0)
                  {
                    TotalLabel += Footer;
                    await SendToPrinter(TotalLabel);
                  }

                  Done = true;
                }
                else
                {
                  throw new DorlenoException("Could not find\nbody part in the Label Form !");
                }
              }
              else
              {
                // In single mode the body tags are removed, and each label is sent as its own job.
                LabelForm = LabelForm.Replace(StartTag, "");
                LabelForm = LabelForm.Replace(EndTag, "");

                foreach (Tuple<int, DataRow, int> IR in Labels)
                {
                  string Output = ParseFields(LabelForm, IR.Item2, IR.Item1, IR.Item3);

                  await SendToPrinter(Output);
                }

                Done = true;
              }
            }
          }
          else
          {
            throw new DorlenoException("No labels to print !");
          }
        }
        else
        {
          throw new DorlenoException("Label Form is empty !");
        }
      }

      catch (Exception ex)
      {
        Done = false;
        ExceptionMessage.ShowError(ex, this.Title);
      }
      finally
      {
        this.StopWait();
      }

      if (Done)
      {
        AlertBox.MessageBoxEx("Print completed !", "Print", MessageBoxButton.OK, MessageBoxImage.Information, false);
      }

      PushFocus();

      return Done;
    }

    /// <summary>
    /// Writes the job to Label.txt in the data folder using ASCII, so characters outside ASCII
    /// become '?'. Closing the writer flushes the file before it is passed to the raw printer. It
    /// then waits 100 ms and always returns true.
    /// </summary>
    private async Task<bool> SendToPrinter(string Output)
    {
      Printer.CheckDataPath();

      string LF = Settings.Global.DataPath + "\\Label.txt";

      if (File.Exists(LF))
        File.Delete(LF);

      FileStream FS = File.Open(LF, FileMode.Create);

      using (BinaryWriter BW = new BinaryWriter(FS, Encoding.ASCII))
      {
        char[] O = Output.ToCharArray();

        BW.Write(O);
        BW.Close();

        RawPrinter.SendFileToPrinter(Printer.BarcodePrinter, LF);
      }

      await Task.Delay(100);

      return true;
    }

    private void Add_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ReturnValue RVal = new ReturnValue();

        RVal.Goods = (int)T.Rows[0]["GOODS"];
        RVal.GoodsName = (string)T.Rows[0]["NAME"];

        SNOSelection SSel = new SNOSelection
        {
          RetParams = RVal,
          Owner = this,
        };

        SSel.ShowDialog();

        if (!RVal.Cancelled)
        {
          foreach (DataRow IR in I.Rows)
          {
            if ((int)IR["ID"] == RVal.ID)
            {
              throw new DorlenoException((string)IR["CODE"] + "\nis already selected !");
            }
          }

          DataRow R = I.NewRow();

          R["INVTRANS"] = 1;
          R["ID"] = RVal.ID;
          R["CODE"] = RVal.Code;

          I.Rows.Add(R);

          RedrawList();
        }
      }
      catch (Exception ex)
      {
        ExceptionMessage.ShowError(ex, this.Title);
      }

      PushFocus();
    }

    /// <summary>
    /// Keeps SNO consecutive from 1 after changes; removing the second of three rows renumbers the
    /// rest as 1 and 2. The loop variable hides the field, hence this.I.
    /// </summary>
    private void ReNumber()
    {
      for (int I = 0; I < this.I.Rows.Count; I++)
        this.I.Rows[I]["SNO"] = I + 1;
    }

    /// <summary>
    /// Opens the serial panel for the single row that AddButton was enabled for.
    /// </summary>
    private void Add_SNO(object sender, RoutedEventArgs e)
    {
      GName.Text = (string)T.Rows[0]["NAME"];

      GridPanel.IsEnabled = false;

      SerialBorder.Visibility = Visibility.Visible;
    }

    private void SClose_Click(object sender, RoutedEventArgs e)
    {
      ReturnToMain();
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
      // The list index is used directly as a row index of I, because SNOs is built in I's row
      // order.
      if (I.Rows.Count > 0 && SList.SelectedIndex >= 0)
      {
        I.Rows.Remove(I.Rows[SList.SelectedIndex]);
        RedrawList();
      }
    }

    private void RedrawList()
    {
      // The count follows the number of serials, so one label prints per chosen serial, and the
      // last entry is selected.
      T.Rows[0]["COUNT"] = I.Rows.Count;
      ReNumber();

      SNOs.Clear();

      foreach (DataRow R in I.Rows)
      {
        SNOs.Add((string)R["CODE"]);
      }

      if (I.Rows.Count > 0)
        SList.SelectedIndex = SNOs.Count - 1;
    }
  }
}
