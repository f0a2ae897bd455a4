/*
 * Shows, for one transaction picked by ID, the quantity of each item on every related document
 * that shares its HID, and for document IDs 15 and 16 an open balance per item. When the window
 * loads, BuildTable creates the in-memory table T, StartGrid binds the grid columns to T, and
 * GetOrderStatusAsync then queries the database and fills T. That order matters because the grid
 * is bound to T before any row exists. T is the only shared state: one row per goods item and one
 * decimal column per document type code. The caller must set ID before the window loads.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.QuickReports {
  /// <summary>
  /// Interaction logic for DStatus.xaml
  /// </summary>
  public partial class DStatus : Window {
    /// <summary>
    /// Transaction ID used by the first query. It is read only when the window loads, so it must be
    /// set before the window is shown.
    /// </summary>
    public int ID;
    
    /// <summary>
    /// Holds one row per goods item. BuildTable creates its columns, GetOrderStatusAsync adds the
    /// rows, and the grid shows this same table through BrowseTable.
    /// </summary>
    private DataTable T;

    public DStatus() {
      this.InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    /// <summary>
    /// GetOrderStatusAsync catches its own exceptions, so awaiting it here does not let them escape
    /// this async void handler.
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs e) {
      BuildTable();

      StartGrid();
      await GetOrderStatusAsync();
    }

    private void Window_Close(object sender, MouseButtonEventArgs e) {
      Close();
    }

    private void Close_Click(object sender, RoutedEventArgs e) {
      Close();
    }

    /// <summary>
    /// Disables the whole window and shows the wait message and icon while data loads. StopWait
    /// undoes each step and runs from a finally block, so the window is enabled again even when
    /// loading fails.
    /// </summary>
    public void StartWait() {
      Message.Visibility = Visibility.Visible;
      this.Wait.StartWait();
      this.Cursor = Cursors.Wait;
      this.IsEnabled = false;
    }

    public void StopWait() {
      this.Wait.StopWait();
      this.Message.Visibility = Visibility.Hidden;
      this.IsEnabled = true;
      this.Cursor = Cursors.Arrow;
    }

    private void PushFocus() {
      this.DOCSGrid.Focus();
    }

    /// <summary>
    /// Every call replaces T with a new empty table. The names SAO through SUI are document type
    /// codes: GetOrderStatusAsync writes into these columns by DTYPE value and looks each name up
    /// with Document.GetDocument for the balance, so any rename must still match those codes.
    /// </summary>
    public void BuildTable() {
      T = new();

      DataColumn C = new("GOODS", typeof(int));
      T.Columns.Add(C);

      C = new("NAME", typeof(string));
      T.Columns.Add(C);

      C = new("CODE", typeof(string));
      T.Columns.Add(C);

      C = new("UNIT", typeof(string));
      T.Columns.Add(C);

      C = new("SAO", typeof(decimal));
      T.Columns.Add(C);

      C = new("PUO", typeof(decimal));
      T.Columns.Add(C);

      C = new("DLN", typeof(decimal));
      T.Columns.Add(C);

      C = new("GRN", typeof(decimal));
      T.Columns.Add(C);

      C = new("CNO", typeof(decimal));
      T.Columns.Add(C);

      C = new("DNO", typeof(decimal));
      T.Columns.Add(C);

      C = new("SUO", typeof(decimal));
      T.Columns.Add(C);

      C = new("CNI", typeof(decimal));
      T.Columns.Add(C);

      C = new("DNI", typeof(decimal));
      T.Columns.Add(C);

      C = new("SUI", typeof(decimal));
      T.Columns.Add(C);

      C = new("BALANCE", typeof(decimal));
      T.Columns.Add(C);

      // Text filler column that holds an empty string in every row.
      C = new("BLANK", typeof(string));
      T.Columns.Add(C);
    }

    /// <summary>
    /// Returns true only if both queries ran and T was filled. Any exception, including the one
    /// thrown when no single transaction is found, is shown to the user and yields false.
    /// </summary>
    public async Task<bool> GetOrderStatusAsync() {
      bool R = false;

      SqlConnection C = null;
      try {
        StartWait();

        // Loads the header of the transaction. It must have type 'R' and a DOCUMENT below 17;
        // otherwise no row comes back and the method reports that the status is unavailable.
        string Q = "SELECT T.*, D.NAME AS DNAME, A.NAME AS ANAME " +
                          "FROM ONEX.TRANS AS T " +
                          "INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                          "INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID " +
                          "WHERE T.ID = @ID AND T.TYPE = 'R' AND T.DOCUMENT < 17;";

        C = await ConnectionString.GetConnectionAsync();
        SqlCommand SC = new(Q, C);
        SC.Parameters.AddWithValue("@ID", this.ID);
        // Zero removes the command timeout, so a slow query keeps waiting instead of failing.
        SC.CommandTimeout = 0;

        DataTable DT = await AsyncSQL.GetTable(new SqlDataAdapter(SC));

        // Exactly one row is required; zero rows lead to the exception in the else branch.
        if (DT.Rows.Count == 1) {
          DataRow DR = DT.Rows[0];
          this.DCaption.Text = "Document : " + (string) DR["DNAME"] +
                               "\nCustomer or Vendor : " + (string) DR["ANAME"] +
                               "\nDate : " + ((DateTime) DR["DATE"]).ToString(Settings.Global.DateFormatString) +
                               "\nNumber : " + (string) DR["NUMBER"];

          // HID links the related transactions. DID is this transaction's document ID and decides
          // whether a balance is computed.
          int HID = (int) DR["HID"];
          int DID = (int) DR["DOCUMENT"];

          // The inner query totals the quantity per item and document over every 'R' transaction
          // that shares the HID. A quantity is divided by the batch CONVERSION when that is
          // positive, so 24 units in a batch with conversion 12 count as 2. AMOUNT and DISCOUNT
          // count only lines marked AMDPOSTED 'Y'. The outer joins add the item name, code, unit
          // and the document's DTYPE code.
          Q = "SELECT G.ID AS GOODS, G.NAME, G.CODE, U.UNIT, S.DOCUMENT, D.DTYPE, S.QUANTITY, S.AMOUNT, S.DISCOUNT " +
                "FROM (SELECT I.GOODS, T.DOCUMENT, SUM(IIF(B.CONVERSION > 0, I.QUANTITY / B.CONVERSION, I.QUANTITY)) AS QUANTITY, " +
                                  "SUM(IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0)) AS AMOUNT, SUM(IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0)) AS DISCOUNT " +
                      "FROM ONEX.TRANS AS T " +
                      "INNER JOIN ONEX.INVTRANS AS I ON I.TRANS = T.ID " +
                      "INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID " +
                      "INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID " +
                      "WHERE T.TYPE = 'R' AND T.HID = @HID AND T.DOCUMENT < 17 " +
                      "GROUP BY I.GOODS, T.DOCUMENT) AS S " +
                "INNER JOIN ONEX.GOODS AS G ON S.GOODS = G.ID " +
                "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                "INNER JOIN ONEX.DOCUMENT AS D ON S.DOCUMENT = D.ID;";
          SC.CommandText = Q;
          // The command object is reused; clearing drops @ID so only @HID is sent.
          SC.Parameters.Clear();
          SC.Parameters.AddWithValue("@HID", HID);

          DT = await AsyncSQL.GetTable(new SqlDataAdapter(SC));

          // Pivots the result. GROUP BY gives one row per item and document, so each quantity is
          // assigned, not added, into the column named by DTYPE.
          foreach (DataRow DR2 in DT.Rows) {
            DataRow TR = null;
            // Linear search for the item's row, so the cost grows with the number of items times
            // the number of result rows.
            foreach (DataRow R2 in T.Rows) {
              if ((int) R2["GOODS"] == (int) DR2["GOODS"]) {
                TR = R2;
                break;
              }              
            }
            // A new item starts at zero in every quantity column, so the balance loop never reads
            // a null. BALANCE stays zero when no balance is computed.
            if (TR == null) {
              TR = T.NewRow();
              T.Rows.Add(TR);
              TR["GOODS"] = DR2["GOODS"];
              TR["NAME"] = DR2["NAME"];
              TR["CODE"] = DR2["CODE"];
              TR["UNIT"] = DR2["UNIT"];
              TR["SAO"] = 0.0m;
              TR["PUO"] = 0.0m;
              TR["DLN"] = 0.0m;
              TR["GRN"] = 0.0m;
              TR["CNO"] = 0.0m;
              TR["DNO"] = 0.0m;
              TR["SUO"] = 0.0m;
              TR["CNI"] = 0.0m;
              TR["DNI"] = 0.0m;
              TR["SUI"] = 0.0m;
              TR["BALANCE"] = 0.0m;
              TR["BLANK"] = "";
            }

            // DTYPE must equal one of the column names from BuildTable. An unknown code makes the
            // indexer throw, and the whole load then fails.
            TR[(string) DR2["DTYPE"]] = (decimal) DR2["QUANTITY"];
          }

          // The balance is computed only when the opened transaction has document ID 15 or 16. For
          // any other document every BALANCE stays 0.
          if (DID == 15 || DID == 16) {
            foreach (DataRow DR2 in T.Rows) {
              decimal BALANCE = 0.0m;

              // Each column name is looked up as a document code. Columns for which GetDocument
              // returns null take no part in the sum.
              foreach (DataColumn DC in T.Columns) {
                Document D = Document.GetDocument(DC.ColumnName);
                if (D != null) {
                  // The opened document's own quantity is always added. Other documents count only
                  // when their Balance flag is 'Y', with a sign set by Movement: for DID 15, 'O'
                  // adds and anything else subtracts; for DID 16, 'I' adds and anything else
                  // subtracts. Example for DID 15: an own quantity of 100, a balance document with
                  // Movement 'I' at 30 and one with 'O' at 5 give 100 - 30 + 5 = 75.
                  if (D.ID == DID) {
                    BALANCE += (decimal) DR2[D.DType];
                  } else if (D.Balance == "Y") {
                    if (DID == 15) {
                      BALANCE += D.Movement == "O" ? (decimal)DR2[D.DType] : ((decimal) -1) * (decimal)DR2[D.DType];
                    } else {
                      BALANCE += D.Movement == "I" ? (decimal)DR2[D.DType] : ((decimal)-1) * (decimal)DR2[D.DType];
                    }
                  }
                }
              }

              DR2["BALANCE"] = BALANCE;
            }
          }
        } else {
          throw new DorlenoException("Order Status is not available !");
        }

        R = true;
      } catch (Exception ex) {
        R = false;
        ExceptionMessage.ShowError(ex, this.Title);
      } finally {
        // Runs on every path, so the connection is released and the window enabled again even
        // after an error.
        ConnectionString.CloseConnection(C);
        StopWait();
      }

      // The grid is reset and focused only after a successful load.
      if (R) {
        DOCSGrid.Reset();
        PushFocus();
      }

      return R;
    }

    /// <summary>
    /// Defines the visible grid columns, in an order that differs from T's column order. Each
    /// FieldName must match a column of T. The tooltips read Name directly from
    /// Document.GetDocument, so each code used here must resolve to a document.
    /// </summary>
    private void StartGrid() {
      DGridColumn C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.String;
      C.Header = "Item";
      C.Footer = "";
      C.FieldName = "NAME";
      DOCSGrid.Columns.Add(C);

      C = new DGridColumn(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.String;
      C.Header = "Code";
      C.Footer = "";
      C.FieldName = "CODE";
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.String;
      C.Header = "Unit";
      C.Footer = "";
      C.FieldName = "UNIT";
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "SAO";
      C.ToolTip = Document.GetDocument("SAO").Name;
      C.Footer = "";
      C.FieldName = "SAO";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "SUO";
      C.ToolTip = Document.GetDocument("SUO").Name;
      C.Footer = "";
      C.FieldName = "SUO";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "DLN";
      C.ToolTip = Document.GetDocument("DLN").Name;
      C.Footer = "";
      C.FieldName = "DLN";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "CNO";
      C.ToolTip = Document.GetDocument("CNO").Name;
      C.Footer = "";
      C.FieldName = "CNO";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "DNO";
      C.ToolTip = Document.GetDocument("DNO").Name;
      C.Footer = "";
      C.FieldName = "DNO";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "PUO";
      C.ToolTip = Document.GetDocument("PUO").Name;
      C.Footer = "";
      C.FieldName = "PUO";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "GRN";
      C.ToolTip = Document.GetDocument("GRN").Name;
      C.Footer = "";
      C.FieldName = "GRN";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "SUI";
      C.ToolTip = Document.GetDocument("SUI").Name;
      C.Footer = "";
      C.FieldName = "SUI";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "DNI";
      C.ToolTip = Document.GetDocument("DNI").Name;
      C.Footer = "";
      C.FieldName = "DNI";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "CNI";
      C.ToolTip = Document.GetDocument("CNI").Name;
      C.Footer = "";
      C.FieldName = "CNI";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.Decimal;
      C.Header = "Balance";
      C.ToolTip = "";
      C.Footer = "";
      C.FieldName = "BALANCE";
      C.FormatString = Settings.Global.NumberFormat;
      C.CoerceDecimal = Utility.CoerceDecimal;
      C.HorizontalContentAlignment = HorizontalAlignment.Right;
      DOCSGrid.Columns.Add(C);

      // The last column is bound to BLANK, which is always an empty string.
      C = new(DGridColumnType.TextBox, this.DOCSGrid);
      C.DataType = DGridDataType.String;
      C.Header = ".";
      C.Footer = "";
      C.FieldName = "BLANK";
      C.FillGrid = true;
      DOCSGrid.Columns.Add(C);
      
      // Binds the grid to T while T has no rows; GetOrderStatusAsync adds the rows later.
      DOCSGrid.BrowseData = new BrowseTable(this.DOCSGrid, T);
      DOCSGrid.Start();
    }

  }

}
