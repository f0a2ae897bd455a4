/*
 * Lists goods and service movements by building a scratch table on the database, filling it from a
 * server-side table function and browsing it through a grid with footer totals. Window_Loaded
 * fills the filter lists, drops and recreates the table from BuildTable, then StartGrid binds the
 * grid to it, so the table must exist before the grid starts. GetTransactionsAsync empties and
 * refills that same table from the current filter controls, fills the per-tax columns and footer
 * sums, and then resets the grid and applies the goods-group filter through SetFilter. View_Click
 * reads the hidden TRANS and DOCUMENT columns of the current row to open its source document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data;
using Ignite;
using ZXing.Windows.Compatibility;
using System.Windows.Media;
using System.Threading.Tasks;

namespace Dorleno.FinancialReports {

    public partial class GoodsTransactions : Window {

       public int Location = Settings.Location;
       /// <summary>
       /// Document types offered in TTypes: the filtered Settings.Documents entries followed by an
       /// "All" entry with ID 0.
       /// </summary>
       private List<Document> Documents;
       public ObservableCollection<BatchItem> BatchList { get; set; } = new ObservableCollection<BatchItem>();
       private string[] DocClasses = {"R", "F", "T", "D", "P"};
       /// <summary>
       /// Copy of the tax system's supply types with an extra "All" entry of ID 0 appended last, so
       /// the settings list itself is not changed.
       /// </summary>
       private List<SupplyType> SupplyTypes;
       /// <summary>
       /// Computed once per window; the drop, create, delete, insert, update, sum and grid browse
       /// all use this one table name.
       /// </summary>
       private string TableName = Utility.GetReportTableName("A");

       public GoodsTransactions() {
           InitializeComponent();
           CommonProperties.SetWindowProperties(this);
       }

       private void Window_Loaded(object sender, RoutedEventArgs e) {
           // Users without the ChangeLocation permission lose the location icon; Visibility.Hidden
           // keeps its layout slot, so the rest of the panel does not move.
           if(!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
              ChangeLocation.Visibility = Visibility.Hidden;
           HelpBox.ToolTip = Document.GetVisuals();
           AddContextMenu();
           Documents = new List<Document>();
           // Only document types with an ID above 3 are offered; the "All" entry is added after
           // them, so it is always last.
           foreach(Document D in Settings.Documents) {
              if(D.ID > 3)
                 Documents.Add(D);
           }
           Document AllDoc = new Document { ID = 0, Name = "(All Regular Documents)" };
           Documents.Add(AllDoc);
           TTypes.ItemsSource = Documents;
           // Index 3 picks the fourth entry by position, so changing the filter above or the order
           // of Settings.Documents changes the default selection.
           TTypes.SelectedIndex = 3;
           // The tooltip lists the documents with ID 13 or more as the ones "All" leaves out; the
           // list is only text, and the query simply sends @DOCUMENT = 0 for that entry.
           string ToolTip = "(All Regular Documents)\nexcludes the following.\n";
           ToolTipService.SetShowDuration(TTypes, CommonProperties.ToolTipDuration);
           foreach(Document D in Settings.Documents) {
              if(D.ID >= 13)
                 ToolTip += "\n" + D.Name;
           }
           TTypes.ToolTip = ToolTip;
           // Items are added in DocClasses order so that the combo index and the array index stay
           // the same.
           foreach(string DocClassChar in DocClasses) {
               DocumentClass DocClass = Document.GetDocumentClass(DocClassChar);
               this.DocClass.Items.Add(DocClass.ToString());
           }
           this.DocClass.SelectedIndex = 0;
           // Runs once here so that Batches already holds its trailing blank entry, selected,
           // before any query reads Batches.SelectedValue.
           AddBatches();
           // From defaults to the period start. To is today when today lies between
           // Settings.StartDate and Settings.EndDate, otherwise the period end, so a finished
           // period is shown through its last day.
           From.OriginalDate = Settings.StartDate.Value.Date.GetJustDate();
           DateTime Today = DateExtension.GetJustDate(DateTime.Now);
           if(Today >= Settings.StartDate && Today <= Settings.EndDate)
              To.OriginalDate = Today;
           else
              To.OriginalDate = Settings.EndDate.Value.Date.GetJustDate();
           SupplyTypes = new List<SupplyType>();
           foreach(SupplyType S in Settings.TaxSystem.SupplyTypes) {
              SupplyTypes.Add(S);
           }
           SupplyType AllST = new SupplyType { ID = 0, Name = "(All Supply Types)" };
           SupplyTypes.Add(AllST);
           SupplyType.ItemsSource = SupplyTypes;
           // The appended "All" entry is last, so this selects it by default.
           SupplyType.SelectedIndex = SupplyTypes.Count - 1;
           SqlConnection Connection = null;
           try {
               Connection = ConnectionString.GetConnection();
               // The table is dropped first because the CREATE TABLE that follows would fail if it
               // already existed.
               SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + TableName + "','U') IS NOT NULL DROP TABLE ONEX." + TableName + "; ", Connection);
               Command.ExecuteNonQuery();
               Command.CommandText = BuildTable();
               Command.ExecuteNonQuery();
               // StartGrid must run after the create, since the browse it sets up reads this
               // table.
               StartGrid();
           } catch(Exception Ex) {
               // On failure the three filter panels are disabled so no query can run against a
               // table that may not exist; ExitPanel stays enabled so the window can still be
               // closed.
               this.Invalidate();
               FirstPanel.IsEnabled = false;
               SecondPanel.IsEnabled = false;
               ThirdPanel.IsEnabled = false;
               ExceptionMessage.ShowError(Ex, Title);
           } finally {
               ConnectionString.CloseConnection(Connection);
           }
       }


       /// <summary>
       /// Returns keyboard focus to the grid after a query, a view or a filter change.
       /// </summary>
       public void PushFocus() {
           IVTransGrid.Focus();
       }

       private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Close();
       }

       private void Exit_Click(object sender, RoutedEventArgs e) {
            Close();
       }
       private void Change_Location(object sender, System.Windows.Input.MouseButtonEventArgs e) {
           GetLocation();
       }

       /// <summary>
       /// The current Location is passed in RetVal.ID as the dialog's starting value, and the
       /// dialog writes its result back into the same object; on cancel the location is left as it
       /// was.
       /// </summary>
       private void GetLocation() {
           ReturnValue RetVal = new ReturnValue();
           Locations.LocationSelection LocSelection = new Locations.LocationSelection();
           RetVal.ID = Location;
           LocSelection.RetParams = RetVal;
           LocSelection.Owner = this;
           LocSelection.ShowDialog();
           if(!RetVal.Cancelled) {
               SetLocation(RetVal);
           }
       }

       /// <summary>
       /// Updates both the value sent to the query and the label; the new location only takes
       /// effect on the next Refresh.
       /// </summary>
       public void SetLocation(ReturnValue R) {
           Location = R.ID;
           LocationName.Text = R.Name;
       }

       /// <summary>
       /// Both menu items share Menu_Click and are told apart only by their Tag strings "Select"
       /// and "All".
       /// </summary>
       private void AddContextMenu() {
           FontFamilyConverter Converter = new FontFamilyConverter();
           ContextMenu CMenu = new ContextMenu();
           MenuItem Menu = new MenuItem();
           Menu.Header = "Select a Location";
           Menu.FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
           Menu.Tag = "Select";
           Menu.Click += Menu_Click;
           CMenu.Items.Add(Menu);

           Menu = new MenuItem();
           Menu.Header = "Select All Locations";
           Menu.FontFamily = (FontFamily)Converter.ConvertFromString(CommonProperties.FontFamily);
           Menu.Tag = "All";
           Menu.Click += Menu_Click;
           CMenu.Items.Add(Menu);

           ChangeLocation.ContextMenu = CMenu;
           ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
       }
       private void Menu_Click(object sender, RoutedEventArgs e) {
           // Any tag other than "Select" is treated as "All" and sets location ID 0.
           if((string)((MenuItem)sender).Tag == "Select") {
               GetLocation();
           } else {
               ReturnValue R = new ReturnValue();
               R.ID = 0; R.Name = "All";
               SetLocation(R);
           }
       }

       private void Goods_Selected(object sender, RoutedEventArgs e) {
           AddBatches();
       }
       /// <summary>
       /// Rebuilds the batch list for the current goods item, newest expiry first. When Goods.ID is
       /// 0 or less no query runs. A default-constructed BatchItem is always appended and selected,
       /// even after a failed query, so the default batch is that blank entry.
       /// </summary>
       public void AddBatches() {
            BatchList.Clear();
            if(Goods.ID > 0) {
               SqlConnection Connection = null;
               try {
                   Connection = ConnectionString.GetConnection();
                   SqlCommand SQLC = new SqlCommand("SELECT * FROM ONEX.BATCH WHERE GOODS = @GOODS ORDER BY EXPDATE DESC;", Connection);
                   SQLC.Parameters.AddWithValue("@GOODS", Goods.ID);
                   DataSet DS = new DataSet();
                   SqlDataAdapter DataA = new SqlDataAdapter(SQLC); DataA.Fill(DS, "T");
                   foreach(DataRow DRow in DS.Tables["T"].Rows) {
                       BatchItem B = new BatchItem { ID = (int)DRow["ID"], Name = (string)DRow["NAME"] };
                       // EXPDATE may be NULL, which becomes a null Expiry instead of failing the
                       // cast.
                       B.Expiry = DRow["EXPDATE"] == DBNull.Value ? null : (DateTime?)DRow["EXPDATE"];
                       BatchList.Add(B);
                   }
               } catch(Exception Ex) {
                   this.Invalidate();
                   ExceptionMessage.ShowError(Ex, Title);
               } finally {
                   ConnectionString.CloseConnection(Connection);
               }
           }
           BatchList.Add(new BatchItem());
           Batches.SelectedIndex = BatchList.Count - 1;
       }
       public string BuildTable() {
           // The column names must match the INSERT column list in GetTransactionsAsync and the
           // grid FieldNames. GSTFieldsSql supplies the per-tax columns, which must be named T
           // followed by each tax type ID because the grid and the footer sums read those names.
           // Columns the INSERT leaves out take the defaults given here.
           string Sql = "CREATE TABLE ONEX." + TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, INVTRANS INT DEFAULT 0, INVENTORY INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', MAINTAX INT DEFAULT 0, DOCUMENT INT DEFAULT 0, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', ACCOUNT INT DEFAULT 0, GOODS INT DEFAULT 0, DIVISION CHAR(1) DEFAULT 'N', CONVERSION DECIMAL(18,4) DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, FREE CHAR(1) DEFAULT 'N', AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, TAXPOSTED CHAR(1) DEFAULT 'Y', " + FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0)";
           return Sql;
       }
       /// <summary>
       /// Declares the grid columns in display order. Where Function is set, it is a SQL expression
       /// whose alias matches FieldName, so the value is computed in the browse query. The hidden
       /// SORTCOL, ID, TRANS and DOCUMENT columns carry sorting, row identity and the keys
       /// View_Click needs.
       /// </summary>
       public void StartGrid() {
           DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.DateTime;
           Column.Header = "Date";
           Column.Footer = "";
           Column.FieldName = "DATE";
           Column.FormatString = Settings.Global.DateFormatString;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = "Type";
           Column.ToolTip = "Document Type";
           Column.Footer = "";
           Column.FieldName = "DTYPE";
           Column.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = "Number";
           Column.Footer = "";
           Column.FieldName = "NUMBER";
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = "Particulars";
           Column.Footer = "";
           Column.FieldName = "PARTY";
           Column.Function = "ONEX.GETACCOUNT (ACCOUNT) AS PARTY";
           Column.FillGrid = true;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = "Goods or Service";
           Column.Footer = "";
           Column.FieldName = "GS";
           Column.Function = "ONEX.GETGOODSNAME (GOODS) AS GS";
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = "Code";
           Column.Footer = "";
           Column.FieldName = "GCODE";
           Column.Function = "ONEX.GETGOODSCODE(GOODS) AS GCODE";
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = "Unit";
           Column.Footer = "";
           Column.FieldName = "UNIT";
           Column.Function = "ONEX.GETGOODSUNITNAME (GOODS, DIVISION) AS UNIT";
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = "Category";
           Column.Footer = "";
           Column.FieldName = "GCAT";
           Column.Function = "ONEX.GETGOODSCATEGORY(GOODS) AS GCAT";
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.Decimal;
           Column.Header = "Quantity";
           Column.Footer = "";
           Column.FieldName = "QTY";
           // Quantity is shown in the converted unit when DIVISION is 'N'. For example, QUANTITY
           // 24 with CONVERSION 12 shows 2. A CONVERSION of 0 divides by 1 and shows 24, and any
           // other DIVISION shows QUANTITY unchanged.
           Column.Function = "CASE WHEN DIVISION = 'N' THEN QUANTITY / IIF(CONVERSION > 0, CONVERSION, 1) ELSE QUANTITY END AS QTY";
           Column.FormatString = Settings.Global.QuantityFormat;
           Column.CoerceDecimal = Utility.CoerceDecimal;
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.CheckBox, IVTransGrid);
           Column.Header = "F";
           Column.ToolTip = "Free of Cost";
           Column.Footer = "";
           Column.FieldName = "FREE";
           // Only "Y" gives a ticked box; any other stored value shows unticked.
           Column.GetBool = delegate(string B) { return B == "Y" ? true : false; };
           Column.HorizontalContentAlignment = HorizontalAlignment.Center;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.Decimal;
           Column.Header = "Amount";
           Column.Footer = "";
           Column.FieldName = "AMOUNT";
           Column.FormatString = Settings.Global.NumberFormat;
           Column.CoerceDecimal = Utility.CoerceDecimal;
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.Decimal;
           Column.Header = "Discount";
           Column.Footer = "";
           Column.FieldName = "DPOSTED";
           Column.FormatString = Settings.Global.NumberFormat;
           Column.CoerceDecimal = Utility.CoerceDecimal;
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.Decimal;
           Column.Header = "Taxable";
           Column.Footer = "";
           Column.FieldName = "TAXABLE";
           Column.FormatString = Settings.Global.NumberFormat;
           Column.CoerceDecimal = Utility.CoerceDecimal;
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = Settings.Global.TaxSystem;
           Column.Footer = "";
           Column.FieldName = "TNAME";
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           Column.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
           IVTransGrid.Columns.Add(Column);

           // One column per tax type, in Settings.TaxSystem.TaxTypes order, with a field name of
           // "T" plus the ID; a tax type with ID 5 reads column T5.
           foreach(TaxType TT in Settings.TaxSystem.TaxTypes) {
               string Name = "T" + TT.ID.ToString();
               Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
               Column.DataType = DGridDataType.Decimal;
               Column.Header = TT.ShortName;
               Column.Footer = "";
               Column.FieldName = Name;
               Column.FormatString = Settings.Global.NumberFormat;
               Column.CoerceDecimal = Utility.CoerceDecimal;
               Column.HorizontalContentAlignment = HorizontalAlignment.Right;
               IVTransGrid.Columns.Add(Column);
           }
           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.Decimal;
           Column.Header = "Net";
           Column.Footer = "";
           Column.FieldName = "NET";
           Column.FormatString = Settings.Global.NumberFormat;
           Column.CoerceDecimal = Utility.CoerceDecimal;
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.String;
           Column.Header = "SORT";
           Column.Footer = "";
           Column.FieldName = "SORTCOL";
           // Hidden, and marked as the grid's sort column; its values come from SORTCOL in the
           // table function's output.
           Column.IsSortColumn = true;
           Column.Hidden = true;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.Integer;
           Column.Header = "ID";
           Column.Footer = "";
           Column.FieldName = "ID";
           // The identity column of the scratch table serves as the grid's row key.
           Column.IsPrimaryKey = true;
           Column.Hidden = true;
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           IVTransGrid.Columns.Add(Column);

           // TRANS and DOCUMENT are hidden but still loaded, so that View_Click can read them from
           // the current row.
           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.Integer;
           Column.Header = "T";
           Column.Footer = "";
           Column.FieldName = "TRANS";
           Column.Hidden = true;
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           IVTransGrid.Columns.Add(Column);

           Column = new DGridColumn(DGridColumnType.TextBox, IVTransGrid);
           Column.DataType = DGridDataType.Integer;
           Column.Header = "D";
           Column.Footer = "";
           Column.FieldName = "DOCUMENT";
           Column.Hidden = true;
           Column.HorizontalContentAlignment = HorizontalAlignment.Right;
           IVTransGrid.Columns.Add(Column);

           // The browse must be created after all columns are added, since it queries the scratch
           // table with the columns defined above.
           IVTransGrid.BrowseData = new SQLBrowse(IVTransGrid, ConnectionString.Database, "ONEX." + TableName, null, null);
           IVTransGrid.Start();
       }

       /// <summary>
       /// The goods-group filter is applied as a grid where clause under the key "GG", not in the
       /// insert, and only runs from GetTransactionsAsync. For Groups.ID 7 it keeps rows whose
       /// GETCATEGORY(GOODS) is 7 or is an ID returned by ONEX.GOODSGROUPCHILDREN(7). An ID of 0
       /// removes the clause.
       /// </summary>
       public void SetFilter() {
           if(Groups.ID > 0) {
               string SubTable = "ONEX.GOODSGROUPCHILDREN(" + Groups.ID.ToString() + ")";
               string Filter = "(ONEX.GETCATEGORY(GOODS) = " + Groups.ID.ToString() + " OR ONEX.GETCATEGORY(GOODS) IN (SELECT ID FROM " + SubTable + "))";
               IVTransGrid.AddWhere("GG", Filter);
           } else {
               IVTransGrid.RemoveWhere("GG", true);
           }
           IVTransGrid.Reset();
           PushFocus();
       }

       /// <summary>
       /// All input panels are disabled while the query runs and re-enabled in finally, whatever
       /// the outcome, so filters cannot change halfway through a load.
       /// </summary>
       public async Task<bool> GetTransactionsAsync() {
            bool Success = false;
            FirstPanel.IsEnabled = false;
            SecondPanel.IsEnabled = false;
            ThirdPanel.IsEnabled = false;
            ExitPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;
            try {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("DELETE FROM ONEX." + TableName, Connection);
                // A CommandTimeout of 0 means no time limit; the command is then reused for every
                // later statement on this connection.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // GETGITRANSACTIONS is used when a goods item is chosen and GETFITRANSACTIONS
                // otherwise; both take the same fifteen parameters. The per-tax columns are not
                // inserted, so they keep their defaults until the updates below run.
                string Sql = "INSERT INTO ONEX." + TableName + " (TRANS, INVTRANS, INVENTORY, SORTCOL, MAINTAX, DOCUMENT, DATE, NUMBER, ACCOUNT, GOODS, DIVISION, CONVERSION, QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, TAXPOSTED, NET) SELECT TRANS, INVTRANS, INVENTORY, SORTCOL, MAINTAX, DOCUMENT, DATE, NUMBER, ACCOUNT, GOODS, DIVISION, CONVERSION, QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, TAXPOSTED, NET FROM ONEX." + (Goods.ID > 0 ? "GETGITRANSACTIONS" : "GETFITRANSACTIONS") + "(@GOODS, @BATCH, @LOCATION, @DOCUMENT, @TYPE, @ACCOUNT, @BEGIN, @END, @SUPPLYTYPE, @STATE, @REGISTERED, @COMPOSIT, @ZERORATE, @EXEMPT, @RCM);";
                Command.CommandText = Sql;
                Command.Parameters.AddWithValue("@GOODS", Goods.ID);
                // With no SelectedValuePath set, SelectedValue is the selected item itself, which
                // is why it can be cast to BatchItem, Document or SupplyType.
                Command.Parameters.AddWithValue("@BATCH", ((BatchItem)Batches.SelectedValue).ID);
                Command.Parameters.AddWithValue("@LOCATION", Location);
                Command.Parameters.AddWithValue("@DOCUMENT", ((Document)TTypes.SelectedValue).ID);
                // With "All" documents chosen, the class is forced to index 0, so DocClasses[0] is
                // sent and the combo visibly changes to match.
                if(((Document)TTypes.SelectedValue).ID == 0)
                   DocClass.SelectedIndex = 0;
                Command.Parameters.AddWithValue("@TYPE", DocClasses[DocClass.SelectedIndex]);
                Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                Command.Parameters.AddWithValue("@BEGIN", From.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@END", To.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@SUPPLYTYPE", ((SupplyType)SupplyType.SelectedValue).ID);
                // For any supply type other than ID 1, State is reset before its ID is read, so a
                // state chosen earlier cannot leak into the query.
                if(((SupplyType)SupplyType.SelectedValue).ID != 1)
                   State.ResetData();
                Command.Parameters.AddWithValue("@STATE", State.ID);
                // Each three-state box maps as follows: unset becomes "X", ticked becomes "Y" and
                // cleared becomes "N".
                Command.Parameters.AddWithValue("@REGISTERED", Registered.IsChecked == null ? "X" : (bool)Registered.IsChecked ? "Y" : "N");
                // Composition is forced to unset unless Registered is ticked, so @COMPOSIT is
                // always "X" unless @REGISTERED is "Y".
                if(Registered.IsChecked == null || !(bool)Registered.IsChecked)
                   Composition.IsChecked = null;
                Command.Parameters.AddWithValue("@COMPOSIT", Composition.IsChecked == null ? "X" : (bool)Composition.IsChecked ? "Y" : "N");
                Command.Parameters.AddWithValue("@ZERORATE", ZeroRated.IsChecked == null ? "X" : (bool)ZeroRated.IsChecked ? "Y" : "N");
                Command.Parameters.AddWithValue("@EXEMPT", Exempted.IsChecked == null ? "X" : (bool)Exempted.IsChecked ? "Y" : "N");
                Command.Parameters.AddWithValue("@RCM", RCM.IsChecked == null ? "X" : (bool)RCM.IsChecked ? "Y" : "N");
                await Command.ExecuteNonQueryAsync();

                // The statements that follow are built without parameters, so the ones from the
                // insert are cleared.
                Command.Parameters.Clear();

                // One update per tax type, run after the insert so that it sees the rows just
                // loaded.
                foreach(TaxType TT in Settings.TaxSystem.TaxTypes) {
                    Command.CommandText = FinancialFunctions.UpdateGSTSql(TT, "ONEX." + TableName);
                    await Command.ExecuteNonQueryAsync();
                }

                Sql = "SELECT SUM(AMOUNT) AS AMOUNT, SUM(DPOSTED) AS DPOSTED, SUM(TAXABLE) AS TAXABLE";
                foreach(TaxType TT in Settings.TaxSystem.TaxTypes) {
                    string Name = "T" + TT.ID.ToString();
                    Sql += ", SUM(" + Name + ") AS " + Name;
                    // Each tax footer is set to zero first, so it still shows zero if the sum
                    // query returns no row.
                    IVTransGrid.GetColumn(Name).Footer = 0.ToString(Settings.Global.NumberFormat);
                }
                Sql += ", SUM(NET) AS NET FROM ONEX." + TableName;

                Command.CommandText = Sql;
                DataTable TempT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                decimal Amount = 0, Discount = 0, Taxable = 0, Net = 0;
                // An aggregate without GROUP BY returns one row. On an empty table every SUM is
                // NULL, so the DBNull checks leave all totals at zero.
                if(TempT.Rows.Count == 1) {
                    DataRow Row = TempT.Rows[0];
                    if(Row["AMOUNT"] != DBNull.Value)
                       Amount = (decimal)Row["AMOUNT"];
                    if(Row["DPOSTED"] != DBNull.Value)
                       Discount = (decimal)Row["DPOSTED"];
                    if(Row["TAXABLE"] != DBNull.Value)
                       Taxable = (decimal)Row["TAXABLE"];
                    if(Row["NET"] != DBNull.Value)
                       Net = (decimal)Row["NET"];
                    foreach(TaxType TT in Settings.TaxSystem.TaxTypes) {
                        decimal Total = 0;
                        string Name = "T" + TT.ID.ToString();
                        if(Row[Name] != DBNull.Value)
                            Total = (decimal)Row[Name];
                        IVTransGrid.GetColumn(Name).Footer = Total.ToString(Settings.Global.NumberFormat);
                    }
                }
                IVTransGrid.GetColumn("AMOUNT").Footer = Amount.ToString(Settings.Global.NumberFormat);
                IVTransGrid.GetColumn("DPOSTED").Footer = Discount.ToString(Settings.Global.NumberFormat);
                IVTransGrid.GetColumn("TAXABLE").Footer = Taxable.ToString(Settings.Global.NumberFormat); 
                IVTransGrid.GetColumn("NET").Footer = Net.ToString(Settings.Global.NumberFormat);
                Success = true;
            } catch(Exception Ex) {
                // The error is shown here, and the finally block still re-enables the panels; the
                // grid keeps its previous rows because Reset is skipped.
                Success = false;
                ExceptionMessage.ShowError(Ex, Title);
            } finally {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                FirstPanel.IsEnabled = true;
                SecondPanel.IsEnabled = true;
                ThirdPanel.IsEnabled = true;
                ExitPanel.IsEnabled = true;
            }
            // The grid is reset and re-laid out only after a successful load.
            if(Success) {
                IVTransGrid.Reset();
                // The goods name, code and category columns get width 3 when a goods item is
                // chosen and width 0 otherwise; RebuildGrid then applies the widths.
                if(Goods.ID > 0) {
                    IVTransGrid.GetColumn("GS").Width = 3;
                    IVTransGrid.GetColumn("GCODE").Width = 3;
                    IVTransGrid.GetColumn("GCAT").Width = 3;
                } else {
                    IVTransGrid.GetColumn("GS").Width = 0;
                    IVTransGrid.GetColumn("GCODE").Width = 0;
                    IVTransGrid.GetColumn("GCAT").Width = 0;
                }
                IVTransGrid.RebuildGrid();
                StatusBox.Text = Utility.GetUpdatedTime();
                // Reapplies the group filter on the refreshed table, which resets the grid again.
                SetFilter();
                PushFocus();
            }
            return Success;
       }

       /// <summary>
       /// The returned task is discarded. GetTransactionsAsync shows its own errors and restores the
       /// panels itself.
       /// </summary>
       private void Refresh_Click(object sender, RoutedEventArgs e) {
            GetTransactionsAsync();
       }

       /// <summary>
       /// Reads the hidden TRANS and DOCUMENT values of the current row. If either is missing,
       /// DataReadError is raised and shown. The document opens only when both values are above 0,
       /// and focus always returns to the grid.
       /// </summary>
       private void View_Click(object sender, RoutedEventArgs e) {
            if(IVTransGrid.HasRows()) {
                try {
                    int T = 0, D = 0;
                    FieldValue FV = IVTransGrid.GetCurrentFieldValue("TRANS");
                    if(FV.Present) {
                        T = (int)FV.Value;
                    } else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    FV = IVTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if(FV.Present) {
                        D = (int)FV.Value;
                    } else {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if(T > 0 && D > 0)
                       DocumentView.ViewDocument(Document.GetDocument(D), DocumentClass.Regular, T, this, true);
                } catch(Exception Ex) {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
       }
    }
}
