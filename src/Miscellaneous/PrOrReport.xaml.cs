         /*
          * Shows a cost report for one production order in a WPF window, setting planned figures
          * beside actual ones. The caller fills the public tables (Production with the order in
          * its first row, BOM, Issue, Machines, OverHead, Activities) and Usage before the window
          * loads. Window_Loaded copies header values to the labels, builds the report table T and
          * its grid, then starts DrawReportAsync. That method turns BOM rows, issued stock and
          * machine time into rows of T, works out variance percentages and totals, and keeps the
          * actual quantity, amount and rate in fields that UpdateAmount later sends to the
          * database.
          */
         using System;
         using System.Data;
         using System.Threading.Tasks;
         using System.Windows;
         using System.Windows.Input;
         
         namespace Dorleno.Miscellaneous
         {
             public partial class PrOrReport : Window
             {
                 /// <summary>
                 /// Goods and batch ids of the order's own product, read from the first Production
                 /// row. Goods splits issue rows of the produced item from material rows, and both
                 /// are passed to the update procedure.
                 /// </summary>
                 int Goods = 0;
                 int Batch = 0;
                 /// <summary>
                 /// Source tables supplied by the caller before the window loads. DrawReportAsync
                 /// reads and also writes to Issue and Machines, adding values and columns to them.
                 /// </summary>
                 public DataTable Production;
                 public DataTable BOM;
                 public DataTable Issue;
                 public DataTable Machines;
                 public DataTable OverHead;
                 public DataTable Activities;
                 /// <summary>
                 /// Machine usage items shown in UseList. They are bound as given and not read by
                 /// this class.
                 /// </summary>
                 public System.Collections.ObjectModel.ObservableCollection<MachineUse> Usage;
         
                 public PrOrReport()
                 {
                     InitializeComponent();
                     CommonProperties.SetWindowProperties(this);
                 }
         
                 /// <summary>
                 /// Every header value comes from row 0 of Production, so an empty table or a null
                 /// in a cast column throws and lands in the catch.
                 /// </summary>
                 private void Window_Loaded(object sender, RoutedEventArgs e)
                 {
                     try
                     {
                         Goods = (int)Production.Rows[0]["GOODS"];
                         Batch = (int)Production.Rows[0]["BATCH"];
                         POName.Text = (string)Production.Rows[0]["NAME"];
                         GoodsName.Text = (string)Production.Rows[0]["GNAME"];
                         // The batch name is appended in brackets only when it is not empty, e.g.
                         // "Widget ( B12 )".
                         if (!string.IsNullOrEmpty((string)Production.Rows[0]["BNAME"]))
                             GoodsName.Text += " ( " + (string)Production.Rows[0]["BNAME"] + " )";
                         BOMQuantity = (decimal)Production.Rows[0]["QUANTITY"];
                         Quantity.Text = BOMQuantity.ToString(Settings.Global.QuantityFormat) + " " + (string)Production.Rows[0]["UNIT"];
                         Started.Text = Production.Rows[0]["STARTED"] != DBNull.Value ? ((DateTime)Production.Rows[0]["STARTED"]).ToString(Settings.Global.DateFormatString) : "";
                         Projected.Text = Production.Rows[0]["PROJECTED"] != DBNull.Value ? ((DateTime)Production.Rows[0]["PROJECTED"]).ToString(Settings.Global.DateFormatString) : "";
                         Ended.Text = Production.Rows[0]["ENDED"] != DBNull.Value ? ((DateTime)Production.Rows[0]["ENDED"]).ToString(Settings.Global.DateFormatString) : "";
                         // An order counts as ended when ENDED holds a date. Together with a
                         // positive actual quantity, this decides whether the process button is
                         // shown after drawing.
                         IsEnded = (Production.Rows[0]["ENDED"] != DBNull.Value);
                         // CALCULATED "Y" means actual costs were already posted. Any other value
                         // is treated as not processed.
                         IsProcessed = ((string)Production.Rows[0]["CALCULATED"] == "Y") ? true : false;
                         // The planned rate is kept so DrawReportAsync can measure the actual rate
                         // against it.
                         BOMPrice = (decimal)Production.Rows[0]["RATE"];
                         Rate.Text = BOMPrice.ToString(Settings.Global.NumberFormat);
         
                         // BuildTable must run before StartGrid, because the grid's BrowseTable
                         // binds to T as it is created.
                         BuildTable();
                         StartGrid();
                         UseList.ItemsSource = Usage;
                     }
                     catch (Exception ex)
                     {
                         this.Invalidate();
                         ExceptionMessage.ShowError(ex, this.Title);
                     }
                     // The report is drawn only when IsValid still holds. The catch above calls
                     // Invalidate after any load failure, so a bad header stops the drawing.
                     if (this.IsValid())
                     {
                         // The task is not awaited. DrawReportAsync catches its own errors and
                         // always returns true.
                         DrawReportAsync();
                     }
                 }
         
                 /// <summary>
                 /// Returns keyboard focus to the report grid after drawing or after a dialog
                 /// closes.
                 /// </summary>
                 private void PushFocus()
                 {
                     PORGrid.Focus();
                 }
         
                 private void Window_Close(object sender, MouseButtonEventArgs e)
                 {
                     this.Close();
                 }
         
                 private void Close_Click(object sender, RoutedEventArgs e)
                 {
                     this.Close();
                 }
         
                 /// <summary>
                 /// Shows the spinner and message and disables the whole window, so no button can
                 /// be used while the report is drawn or saved.
                 /// </summary>
                 public void StartWait()
                 {
                     Wait.Visibility = Visibility.Visible;
                     Wait.StartWait();
                     Message.Visibility = Visibility.Visible;
                     this.IsEnabled = false;
                 }
         
                 /// <summary>
                 /// Re-enables the window and hides the message. Callers that want the message left
                 /// visible, as DrawReportAsync does, must show it again after this call.
                 /// </summary>
                 public void StopWait()
                 {
                     Wait.StopWait();
                     Wait.Visibility = Visibility.Hidden;
                     Message.Visibility = Visibility.Hidden;
                     this.IsEnabled = true;
                 }
         
                 /// <summary>
                 /// Report table holding one row per BOM item, per extra issued item and per
                 /// machine. It is filled by NewRow and shown by PORGrid.
                 /// </summary>
                 DataTable T;
         
                 /// <summary>
                 /// Goods rows use GOODS/BATCH and machine rows use MACHINE. BOMQ/PROQ/VARQ are
                 /// planned, actual and percent variance of quantity, and BOMA/PROA/VARA are the
                 /// same for amount.
                 /// </summary>
                 public void BuildTable()
                 {
                     T = new DataTable();
                     var C = new DataColumn("GOODS", typeof(int));
                     T.Columns.Add(C);
                     C = new DataColumn("BATCH", typeof(int));
                     T.Columns.Add(C);
                     C = new DataColumn("MACHINE", typeof(int));
                     T.Columns.Add(C);
                     C = new DataColumn("NAME", typeof(string));
                     T.Columns.Add(C);
                     C = new DataColumn("BNAME", typeof(string));
                     T.Columns.Add(C);
                     C = new DataColumn("UNIT", typeof(string));
                     T.Columns.Add(C);
                     C = new DataColumn("SCRAP", typeof(string));
                     T.Columns.Add(C);
                     C = new DataColumn("BOMQ", typeof(decimal));
                     T.Columns.Add(C);
                     C = new DataColumn("PROQ", typeof(decimal));
                     T.Columns.Add(C);
                     C = new DataColumn("VARQ", typeof(decimal));
                     T.Columns.Add(C);
                     C = new DataColumn("BOMA", typeof(decimal));
                     T.Columns.Add(C);
                     C = new DataColumn("PROA", typeof(decimal));
                     T.Columns.Add(C);
                     C = new DataColumn("VARA", typeof(decimal));
                     T.Columns.Add(C);
                 }
         
                 /// <summary>
                 /// Each grid column is bound to a column of T through FieldName. The BOMA and PROA
                 /// footers start empty and receive totals in DrawReportAsync.
                 /// </summary>
                 public void StartGrid()
                 {
                     DGridColumn C;
         
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.String,
                         Header = "Name",
                         Footer = "",
                         FieldName = "NAME",
                         FillGrid = true
                     };
                     PORGrid.Columns.Add(C);
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.String,
                         Header = Settings.BatchCaption,
                         ToolTip = "",
                         Footer = "",
                         FieldName = "BNAME"
                     };
                     PORGrid.Columns.Add(C);
                     // SCRAP holds "Y" or "N" text. GetBool shows "Y" as a ticked box and anything
                     // else as unticked.
                     C = new DGridColumn(DGridColumnType.CheckBox, PORGrid)
                     {
                         Header = "S",
                         ToolTip = "Scrap",
                         Footer = "",
                         FieldName = "SCRAP",
                         GetBool = (b) => { return b == "Y" ? true : false; },
                         HorizontalContentAlignment = HorizontalAlignment.Center
                     };
                     PORGrid.Columns.Add(C);
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.String,
                         Header = "Unit",
                         Footer = "",
                         FieldName = "UNIT"
                     };
                     PORGrid.Columns.Add(C);
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.Decimal,
                         Header = "Planned Qty",
                         ToolTip = "Planned Quantity",
                         Footer = "",
                         FieldName = "BOMQ",
                         FormatString = Settings.Global.QuantityFormat,
                         CoerceDecimal = Utility.CoerceDecimal,
                         HorizontalContentAlignment = HorizontalAlignment.Right
                     };
                     PORGrid.Columns.Add(C);
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.Decimal,
                         Header = "Quantity",
                         ToolTip = "Actual Quantity",
                         Footer = "",
                         FieldName = "PROQ",
                         FormatString = Settings.Global.QuantityFormat,
                         CoerceDecimal = Utility.CoerceDecimal,
                         HorizontalContentAlignment = HorizontalAlignment.Right
                     };
                     PORGrid.Columns.Add(C);
                     // Variance columns use a fixed two-decimal format, whatever the quantity and
                     // number formats in settings.
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.Decimal,
                         Header = "%",
                         ToolTip = "Variance",
                         Footer = "",
                         FieldName = "VARQ",
                         FormatString = "F2",
                         CoerceDecimal = Utility.CoerceDecimal,
                         HorizontalContentAlignment = HorizontalAlignment.Right
                     };
                     PORGrid.Columns.Add(C);
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.Decimal,
                         Header = "Planned Amt",
                         ToolTip = "Planned Amount",
                         Footer = "",
                         FieldName = "BOMA",
                         FormatString = Settings.Global.NumberFormat,
                         CoerceDecimal = Utility.CoerceDecimal,
                         HorizontalContentAlignment = HorizontalAlignment.Right
                     };
                     PORGrid.Columns.Add(C);
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.Decimal,
                         Header = "Amount",
                         ToolTip = "Actual Amount",
                         Footer = "",
                         FieldName = "PROA",
                         FormatString = Settings.Global.NumberFormat,
                         CoerceDecimal = Utility.CoerceDecimal,
                         HorizontalContentAlignment = HorizontalAlignment.Right
                     };
                     PORGrid.Columns.Add(C);
                     C = new DGridColumn(DGridColumnType.TextBox, PORGrid)
                     {
                         DataType = DGridDataType.Decimal,
                         Header = "%",
                         ToolTip = "Variance",
                         Footer = "",
                         FieldName = "VARA",
                         FormatString = "F2",
                         CoerceDecimal = Utility.CoerceDecimal,
                         HorizontalContentAlignment = HorizontalAlignment.Right
                     };
                     PORGrid.Columns.Add(C);
                     // The grid browses T directly, so rows added later appear after
                     // PORGrid.Reset.
                     PORGrid.BrowseData = new BrowseTable(PORGrid, T);
                     PORGrid.Start();
                 }
         
                 /// <summary>
                 /// Every column gets a non-null default before the row is added. The accumulation
                 /// in DrawReportAsync can then cast PROQ and PROA to decimal without meeting
                 /// DBNull, and a variance stays 0 when its planned value is 0.
                 /// </summary>
                 private DataRow NewRow()
                 {
                     var R = T.NewRow();
                     R["GOODS"] = 0;
                     R["BATCH"] = 0;
                     R["MACHINE"] = 0;
                     R["NAME"] = "";
                     R["BNAME"] = "";
                     R["UNIT"] = "";
                     R["SCRAP"] = "N";
                     R["BOMQ"] = 0;
                     R["PROQ"] = 0;
                     R["VARQ"] = 0;
                     R["BOMA"] = 0;
                     R["PROA"] = 0;
                     R["VARA"] = 0;
                     // The row is added to T at once, so the lookup loop over T.Rows can find it
                     // for later issue rows.
                     T.Rows.Add(R);
                     return R;
                 }
         
                 /// <summary>
                 /// Report totals. The PRO fields feed the database update, BOMPrice is the planned
                 /// rate, and the flags control which panels appear after drawing.
                 /// </summary>
                 decimal BOMQuantity = 0;
                 decimal BOMAmount = 0;
                 decimal BOMPrice = 0;
                 decimal PROQuantity = 0;
                 decimal PROAmount = 0;
                 decimal PROPrice = 0;
                 bool IsEnded = false;
                 bool IsProcessed = false;
                 private async Task<bool> DrawReportAsync()
                 {
                     // Totals are reset before summing. BOMQuantity and BOMPrice are not reset,
                     // since they come from the header.
                     PROQuantity = 0;
                     PROAmount = 0;
                     PROPrice = 0;
                     BOMAmount = 0;
         
                     bool Done = false;
                     StartWait();
                     try
                     {
                         // Awaiting a short delay yields to the dispatcher, so the wait indicator
                         // can render before the synchronous work below.
                         await Task.Delay(100);
                         DataRow A, B;
                         foreach (DataRow R in BOM.Rows)
                         {
                             A = NewRow();
                             A["GOODS"] = R["GOODS"];
                             A["BATCH"] = R["BATCH"];
                             A["NAME"] = R["GNAME"];
                             A["BNAME"] = R["BNAME"];
                             A["UNIT"] = R["UNIT"];
                             A["SCRAP"] = R["SCRAP"];
                             var Q = (decimal)R["QUANTITY"];
                             var P = (decimal)R["AMOUNT"];
         
                             // BOM rows marked "I" are negated. Planned figures then follow the
                             // same "+ Outwards - Inwards" sign rule shown in Message, e.g.
                             // quantity 5 marked "I" becomes -5.
                             if ((string)R["INOUT"] == "I")
                             {
                                 Q = Q * (-1);
                                 P = P * (-1);
                             }
         
                             A["BOMQ"] = Q;
                             A["BOMA"] = P;
                         }
         
                         // Writes INWARDS, OUTWARDS and AMOUNT back into the Issue table itself.
                         // Trans_Click later hands this annotated table to the transactions
                         // dialog.
                         foreach (DataRow R in Issue.Rows)
                         {
                             R["INWARDS"] = 0;
                             R["OUTWARDS"] = 0;
         
                             // An issue row counts as inwards only when its document is the
                             // inventory-inwards type. Every other document type counts as
                             // outwards.
                             if ((int)R["DOCUMENT"] == GlobalFunctions.GetDocumentID(DocumentType.InventoryInwards))
                                 R["INWARDS"] = R["QUANTITY"];
                             else
                                 R["OUTWARDS"] = R["QUANTITY"];
         
                             R["AMOUNT"] = (decimal)R["QUANTITY"] * (decimal)R["RATE"];
         
                             // Issue rows for any item other than the produced goods are added to
                             // that item's report row. Rows for the produced goods only build the
                             // actual output quantity.
                             if ((int)R["GOODS"] != Goods)
                             {
                                 B = null;
                                 // The match is on GOODS alone, so the first row in T for that
                                 // item collects all its issues whatever the batch. If none
                                 // exists, a new row is added for an item not in the BOM.
                                 foreach (DataRow X in T.Rows)
                                 {
                                     if ((int)X["GOODS"] == (int)R["GOODS"])
                                     {
                                         B = X;
                                         break;
                                     }
                                 }
                                 if (B == null)
                                 {
                                     B = NewRow();
                                     B["GOODS"] = R["GOODS"];
                                     B["BATCH"] = R["BATCH"];
                                     B["NAME"] = R["GNAME"];
                                     B["BNAME"] = R["BNAME"];
                                     B["UNIT"] = R["UNIT"];
                                 }
         
                                 var Q = (decimal)R["QUANTITY"];
                                 var P = (decimal)R["RATE"];
                                 var V = Q * P;
                                 // Inwards issues are subtracted, e.g. 10 out at rate 3 then 2
                                 // back in gives PROQ 8 and PROA 24.
                                 if ((int)R["DOCUMENT"] == GlobalFunctions.GetDocumentID(DocumentType.InventoryInwards))
                                 {
                                     Q *= -1;
                                     V *= -1;
                                 }
                                 B["PROQ"] = (decimal)B["PROQ"] + Q;
                                 B["PROA"] = (decimal)B["PROA"] + V;
         
                             }
                             else
                             {
                                 // For the produced goods, inwards receipts add to the output and
                                 // outwards issues subtract. Receiving 40 and returning 5 gives
                                 // PROQuantity 35.
                                 if ((int)R["DOCUMENT"] == GlobalFunctions.GetDocumentID(DocumentType.InventoryInwards))
                                     PROQuantity += (decimal)R["QUANTITY"];
                                 else
                                     PROQuantity += -1 * (decimal)R["QUANTITY"];
                             }
                         }
         
                         DataColumn C;
                         // USED and OVERHEAD are added to the caller's Machines table. Adding a
                         // column name that already exists throws, so this runs once per table.
                         C = new DataColumn("USED", typeof(int));
                         Machines.Columns.Add(C);
                         C = new DataColumn("OVERHEAD", typeof(decimal));
                         Machines.Columns.Add(C);
                         foreach (DataRow R in Machines.Rows)
                         {
                             R["USED"] = 0;
                             R["OVERHEAD"] = 0;
                             // Only the first OverHead row with the same MACHINE is used. Machines
                             // with no match keep 0 minutes and 0 overhead.
                             foreach (DataRow W in OverHead.Rows)
                             {
                                 if ((int)R["MACHINE"] == (int)W["MACHINE"])
                                 {
                                     R["USED"] = W["MINUTES"];
                                     R["OVERHEAD"] = W["OVERHEAD"];
                                     break;
                                 }
                             }
                         }
                         // Machine rows come after all goods rows, with planned minutes and cost
                         // against actual minutes and overhead. Their GOODS stays 0.
                         foreach (DataRow R in Machines.Rows)
                         {
                             A = NewRow();
                             A["MACHINE"] = R["MACHINE"];
                             A["NAME"] = R["MNAME"];
                             A["UNIT"] = "mins";
                             A["BOMQ"] = (int)R["MINUTES"];
                             A["BOMA"] = (decimal)R["ACOST"];
                             A["PROQ"] = (int)R["USED"];
                             A["PROA"] = (decimal)R["OVERHEAD"];
                         }
         
                         decimal C1, C2;
         
                         // Variance is (actual - planned) * 100 / planned, e.g. planned 50 and
                         // actual 60 gives 20. When planned is 0, the division is skipped and the
                         // default 0 stays.
                         foreach (DataRow R in T.Rows)
                         {
                             C1 = (decimal)R["BOMQ"];
                             C2 = (decimal)R["PROQ"];
         
                             if (C1 != 0)
                             {
                                 var V = (C2 - C1) * 100 / C1;
                                 R["VARQ"] = V;
                             }
         
                             C1 = (decimal)R["BOMA"];
                             C2 = (decimal)R["PROA"];
                             if (C1 != 0)
                             {
                                 var V = (C2 - C1) * 100 / C1;
                                 R["VARA"] = V;
                             }
                             // Amount totals cover every row of T, machine rows included, with
                             // inwards rows counted as negative.
                             BOMAmount += C1;
                             PROAmount += C2;
                         }
         
                         PORGrid.GetColumn("BOMA").Footer = BOMAmount.ToString(Settings.Global.NumberFormat);
                         PORGrid.GetColumn("PROA").Footer = PROAmount.ToString(Settings.Global.NumberFormat);
         
                         // The actual quantity is shown in the unit of the order's own product.
                         PQuantity.Text = PROQuantity.ToString(Settings.Global.QuantityFormat) + " " + (string)Production.Rows[0]["UNIT"];
         
                         // A rate needs a positive output. The actual rate is total actual amount
                         // over output quantity, rounded by the rate setting, e.g. 1200 / 40 = 30.
                         // Against a planned rate of 25 that shows 20.00 %.
                         if (PROQuantity > 0)
                         {
                             PROPrice = Rounding.GetRounded(PROAmount / PROQuantity, Settings.Global.RateRoundOff);
                             PRORate.Text = PROPrice.ToString(Settings.Global.NumberFormat);
         
                             if (BOMPrice != 0)
                             {
                                 var V = (PROPrice - BOMPrice) * 100 / BOMPrice;
                                 Percent.Text = V.ToString("F2") + " %";
                             }
                         }
                         else
                         {
                             // With no positive output, the rate and percent labels stay
                             // untouched, and the quantity is marked in orange-red.
                             PQuantity.Text = PQuantity.Text + " (No Production)";
                             PQuantity.Foreground = System.Windows.Media.Brushes.OrangeRed;
                         }
         
                         // Reset makes the grid pick up the rows added to T during this pass.
                         PORGrid.Reset();
         
                         Done = true;
                     }
                     catch (Exception ex)
                     {
                         Done = false;
                         this.Invalidate();
                         ExceptionMessage.ShowError(ex, this.Title);
                     }
                     finally
                     {
                         // StopWait hides Message, so on success it is shown again with the sign
                         // legend.
                         StopWait();
                         if (Done)
                         {
                             Message.Text = "+ Outwards      - Inwards";
                             Message.Visibility = Visibility.Visible;
                             // Actual cost can be posted only for an ended order with positive
                             // output, since UpdateAmount sends PROQuantity and PROPrice.
                             if (IsEnded && PROQuantity > 0)
                                 ProcessButton.Visibility = Visibility.Visible;
                             // ProcessPanel shows whether costs were already posted for this
                             // order.
                             if (IsProcessed)
                                 ProcessPanel.Visibility = Visibility.Visible;
                             else
                                 ProcessPanel.Visibility = Visibility.Hidden;
                         }
                     }
         
                     PushFocus();
                     return true;
                 }
         
                 /// <summary>
                 /// Yes sends "Y" so the procedure also updates the product's standard price. No
                 /// still posts the actual figures.
                 /// </summary>
                 private void Save_Processed(object sender, RoutedEventArgs e)
                 {
                     var R = AlertBox.MessageBoxEx("Update Cost (Standard Price) of\n" + GoodsName.Text + "\nalso ?", "Save", MessageBoxButton.YesNo, MessageBoxImage.Question);
                     UpdateAmount(R == MessageBoxResult.Yes);
                 }
         
                 /// <summary>
                 /// Sends the totals left by DrawReportAsync (PROQuantity, PROAmount, PROPrice)
                 /// with the order id and product to the UPDATEPRODUCTION procedure. The window
                 /// closes only when the call succeeds.
                 /// </summary>
                 public void UpdateAmount(bool IsUpdate)
                 {
                     bool Done = false;
                     StartWait();
                     Microsoft.Data.SqlClient.SqlConnection Conn = null;
                     try
                     {
                         Conn = ConnectionString.GetConnection();
                         // CommandTimeout 0 lets the procedure run with no time limit.
                         var SComm = new Microsoft.Data.SqlClient.SqlCommand("EXEC ONEX.UPDATEPRODUCTION @OPERATOR, @SESSION, @ID, @QUANTITY, @AMOUNT, @UPDATE, @GOODS, @BATCH, @RATE; ", Conn) { CommandTimeout = 0 };
                         SComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                         SComm.Parameters.AddWithValue("@SESSION", Settings.Session);
                         SComm.Parameters.AddWithValue("@ID", (int)Production.Rows[0]["ID"]);
                         SComm.Parameters.AddWithValue("@QUANTITY", PROQuantity);
                         SComm.Parameters.AddWithValue("@AMOUNT", PROAmount);
                         SComm.Parameters.AddWithValue("@UPDATE", IsUpdate ? "Y" : "N");
                         SComm.Parameters.AddWithValue("@GOODS", Goods);
                         SComm.Parameters.AddWithValue("@BATCH", Batch);
                         SComm.Parameters.AddWithValue("@RATE", PROPrice);
                         SComm.ExecuteNonQuery();
                         Done = true;
                     }
                     catch (Exception ex)
                     {
                         Done = false;
                         this.Invalidate();
                         ExceptionMessage.ShowError(ex, this.Title);
                     }
                     finally
                     {
                         // The connection is closed whether or not the command succeeded, before
                         // the window is enabled again.
                         ConnectionString.CloseConnection(Conn);
                         StopWait();
                     }
         
                     if (Done)
                         this.Close();
                 }
         
                 /// <summary>
                 /// Opens the property editor for this order under the "J" property type, keyed by
                 /// the order id.
                 /// </summary>
                 private void Properties_Click(object sender, RoutedEventArgs e)
                 {
                     try
                     {
                         var Id = (int)Production.Rows[0]["ID"];
                         var Name = (string)Production.Rows[0]["NAME"];
                         var PR = new PropertyParams("J", Convert.ToInt32(Id));
                         PR.Name = Name;
                         PR.ReadProperties();
                     }
                     catch (Exception E)
                     {
                         ExceptionMessage.ShowError(E, "Error");
                     }
                     PushFocus();
                 }
         
                 /// <summary>
                 /// Opens the transactions dialog over the Issue table, which DrawReportAsync has
                 /// already given INWARDS, OUTWARDS and AMOUNT values.
                 /// </summary>
                 private void Trans_Click(object sender, RoutedEventArgs e)
                 {
                     try
                     {
                         PrOrTrans U = new PrOrTrans();
                         U.Production.Text = "Production Order : " + ((string)Production.Rows[0]["NAME"]) + "  [ " + GoodsName.Text + " ]";
                         U.T = Issue;
                         U.Owner = this;
                         U.ShowDialog();
                     }
                     catch (Exception E)
                     {
                         ExceptionMessage.ShowError(E, "Error");
                     }
                     PushFocus();
                 }
         
                 /// <summary>
                 /// Opens the activities dialog as a modal child over the caller-supplied
                 /// Activities table, then returns focus to the grid.
                 /// </summary>
                 private void Act_Click(object sender, RoutedEventArgs e)
                 {
                     try
                     {
                         var U = new PrOrAct();
                         U.Production.Text = "Production Order : " + (string)Production.Rows[0]["NAME"] + "  [ " + GoodsName.Text + " ]";
                         U.T = Activities;
                         U.Owner = this;
                         U.ShowDialog();
                     }
                     catch (Exception E)
                     {
                         ExceptionMessage.ShowError(E, "Error");
                     }
                     PushFocus();
                 }
             }
         }
