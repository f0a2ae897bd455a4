/*
 * Loads rows from several ONEX tables into in-memory objects and serves lookups from lists held on
 * Settings. Each loader that takes a list clears it, fills a DataSet through the caller's
 * SqlConnection and maps each row with a ReadRow method. Sub-document and inventory-location
 * lookups search the Settings lists first. On a miss they query one row by ID on their own
 * connection, append it to the list, and throw DorlenoException when no single row is read. Saved
 * grid column orders are read into Settings.SavedGridColumns and applied to DGrid objects, while
 * column, print and export selections are written through stored procedures. Month and Week split
 * the Settings.StartDate to Settings.EndDate span into calendar months and Sunday-started weeks.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Dorleno;

/// <summary>
/// Holds one ONEX.SUBDOCUMENT row, with the table's Y/N text flags turned into bools and several
/// columns cast straight to MoveTo. Instances here are built only through ReadRow and are kept in
/// Settings.SubDocuments.
/// </summary>
public class SubDocument
    {
        public int ID { get; set; }
        public int Document { get; set; }
        public string Name { get; set; } = null!;
        public string? ShortName { get; set; }
        public bool Active { get; set; }
        public int Series { get; set; }
        public bool AutoNew { get; set; }
        public bool NoStock { get; set; }
        public int Role { get; set; }
        public bool Locked { get; set; }
        public int MainAccount { get; set; }
        public string Type { get; set; } = null!;
        public string GoodsType { get; set; } = null!;
        public string Capital { get; set; } = null!;
        public string Trading { get; set; } = null!;
        public string Inventory { get; set; } = null!;
        public string? Negative { get; set; }
        public bool ExpiredBatch { get; set; }
        public bool NoStockBatch { get; set; }
        public int ExpiryWarn { get; set; }
        public int ExpiryStop { get; set; }
        public decimal Limit { get; set; }
        public bool PrintOnSave { get; set; }
        public int PrintForm { get; set; }
        public bool ChooseForm { get; set; }
        public int DocName { get; set; }
        public int SupplyType { get; set; }
        public string? Registered { get; set; }
        public int Relation { get; set; }
        public int CountryType { get; set; }
        public bool Taxable { get; set; }
        public bool Exempted { get; set; }
        public bool ZeroRated { get; set; }
        public bool RCM { get; set; }
        public bool ITC { get; set; }
        public bool Cess { get; set; }
        public bool SpecialCess { get; set; }
        public bool NAVCess { get; set; }
        public bool AmountPost { get; set; }
        public bool TaxPost { get; set; }
        public bool DailyLimit { get; set; }
        public bool TaxFree { get; set; }
        public string? InOut { get; set; }
        public bool Tourist { get; set; }
        public int MainTax { get; set; }
        public bool AltTax { get; set; }
        public bool AutoTax { get; set; }
        public int LinkAccount { get; set; }
        public string? Unit { get; set; }
        public decimal Quantity { get; set; }
        public bool BarCode { get; set; }
        public bool Repeat { get; set; }
        public bool BatchRepeat { get; set; }
        public decimal Discount { get; set; }
        public bool RoundOff { get; set; }
        public MoveTo MoveToNew { get; set; }
        public MoveTo MoveToName { get; set; }
        public MoveTo MoveToQuantity { get; set; }
        public MoveTo MoveToRate { get; set; }
        public int Narration { get; set; }
        public int InvoiceType { get; set; }
        public int PriceCategory { get; set; }
        public string? Message { get; set; }
        /// <summary>
        /// Not a SUBDOCUMENT column: filled from the ACCOUNTNAME alias that both queries in this
        /// class compute with ONEX.GETACCOUNT over LINKACCOUNT.
        /// </summary>
        public string? AccountName { get; set; }
        public bool Stock { get; set; }
        public int AccountGroup { get; set; }

        /// <summary>
        /// Replaces the contents of the given list with every sub-document row. The connection is
        /// the caller's and is not explicitly opened or closed here; SqlDataAdapter.Fill opens a
        /// closed connection for the call and closes it again.
        /// </summary>
        public static void GetSubDocuments(SqlConnection Connection, List<SubDocument> SubDocuments)
        {
            // Clearing first means a failing Fill leaves the list empty rather than holding the
            // previous entries. The exception reaches the caller, since nothing in this method
            // catches it.
            SubDocuments.Clear();
            SqlCommand Command = new SqlCommand("SELECT S.*, ONEX.GETACCOUNT(S.LINKACCOUNT) AS ACCOUNTNAME " +
                "FROM ONEX.SUBDOCUMENT AS S;", Connection);
            DataSet dataSet = new DataSet();
            SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
            dataAdapter.Fill(dataSet, "T");
            foreach (DataRow dataRow in dataSet.Tables["T"].Rows)
            {
                SubDocument document = new SubDocument();
                ReadRow(dataRow, document);
                SubDocuments.Add(document);
            }
        }

        /// <summary>
        /// Copies one row into an existing object, so a caller may refill an instance it already
        /// holds. Every unconditional column must be present and non-null: a missing column makes
        /// the indexer throw ArgumentException, and a DBNull value makes the direct cast throw
        /// InvalidCastException. Columns guarded by a Columns lookup are optional; when absent, the
        /// property keeps whatever value it had, which on a new instance is the type default.
        /// </summary>
        public static void ReadRow(DataRow R, SubDocument S)
        {
            S.ID = (int)R["ID"];
            S.Document = (int)R["DOCUMENT"];
            S.Name = (string)R["NAME"];
            // SHORTNAME is treated as optional: a result set without it leaves ShortName
            // unchanged.
            if (R.Table.Columns["SHORTNAME"] != null)
            {
                S.ShortName = (string)R["SHORTNAME"];
            }
            // Only the exact string "Y" yields true here and in every flag below. "N", lower-case
            // "y" and a padded "Y " all give false, because flag columns are compared without
            // trimming.
            S.Active = (string)R["ACTIVE"] == "Y" ? true : false;
            S.Series = (int)R["SERIES"];
            S.AutoNew = (string)R["AUTONEW"] == "Y" ? true : false;
            S.Role = (int)R["ROLE"];
            S.Locked = (string)R["LOCKED"] == "Y" ? true : false;
            S.MainAccount = (int)R["MAINACCOUNT"];
            // Only these five text columns are trimmed; Negative, Registered, InOut, Unit and
            // Message are stored with any padding they carry.
            S.Type = ((string)R["TYPE"]).Trim();
            S.GoodsType = ((string)R["GOODSTYPE"]).Trim();
            S.Capital = ((string)R["CAPITAL"]).Trim();
            S.Trading = ((string)R["TRADING"]).Trim();
            S.Inventory = ((string)R["INVENTORY"]).Trim();
            S.Negative = (string)R["NEGATIVE"];
            S.ExpiredBatch = (string)R["EXPIREDBATCH"] == "Y" ? true : false;
            S.NoStockBatch = (string)R["NOSTOCKBATCH"] == "Y" ? true : false;
            S.ExpiryWarn = (int)R["EXPIRYWARN"];
            S.ExpiryStop = (int)R["EXPIRYSTOP"];
            S.Limit = (decimal)R["LIMIT"];
            S.PrintOnSave = (string)R["PRINTONSAVE"] == "Y" ? true : false;
            S.PrintForm = (int)R["PRINTFORM"];
            S.ChooseForm = (string)R["CHOOSEFORM"] == "Y" ? true : false;
            S.DocName = (int)R["DOCNAME"];
            S.SupplyType = (int)R["SUPPLYTYPE"];
            S.Registered = (string)R["REGISTERED"];
            S.Relation = (int)R["RELATION"];
            S.CountryType = (int)R["COUNTRYTYPE"];
            S.Taxable = (string)R["TAXABLE"] == "Y" ? true : false;
            S.Exempted = (string)R["EXEMPTED"] == "Y" ? true : false;
            S.ZeroRated = (string)R["ZERORATED"] == "Y" ? true : false;
            S.RCM = (string)R["RCM"] == "Y" ? true : false;
            S.ITC = (string)R["ITC"] == "Y" ? true : false;
            S.Cess = (string)R["CESS"] == "Y" ? true : false;
            // The column is named SPLCESS while the property is SpecialCess.
            S.SpecialCess = (string)R["SPLCESS"] == "Y" ? true : false;
            S.AmountPost = (string)R["AMOUNTPOST"] == "Y" ? true : false;
            S.TaxPost = (string)R["TAXPOST"] == "Y" ? true : false;
            S.DailyLimit = (string)R["DAILYLIMIT"] == "Y" ? true : false;
            S.TaxFree = (string)R["TAXFREE"] == "Y" ? true : false;
            S.InOut = (string)R["INOUT"];
            S.Tourist = (string)R["TOURIST"] == "Y" ? true : false;
            S.MainTax = (int)R["MAINTAX"];
            S.AltTax = (string)R["ALTTAX"] == "Y" ? true : false;
            S.AutoTax = (string)R["AUTOTAX"] == "Y" ? true : false;
            S.LinkAccount = (int)R["LINKACCOUNT"];
            S.Unit = (string)R["UNIT"];
            S.Quantity = (decimal)R["QUANTITY"];
            S.BarCode = (string)R["BARCODE"] == "Y" ? true : false;
            // REPEAT is read twice as a three-way code. "N" sets both Repeat and BatchRepeat
            // false, "B" sets both true, and "Y" or any other value sets Repeat true and
            // BatchRepeat false.
            S.Repeat = (string)R["REPEAT"] != "N" ? true : false;
            S.BatchRepeat = (string)R["REPEAT"] == "B" ? true : false;
            S.Discount = (decimal)R["DISCOUNT"];
            S.RoundOff = (string)R["ROUNDOFF"] == "Y" ? true : false;
            S.MoveToNew = (MoveTo)R["MOVETONEW"];
            S.MoveToName = (MoveTo)R["MOVETONAME"];
            S.Narration = (int)R["NARRATION"];
            S.InvoiceType = (int)R["INVOICETYPE"];
            S.PriceCategory = (int)R["PRICECATEGORY"];
            S.Message = (string)R["MESSAGE"];
            // ACCOUNTNAME is required, so any DataRow passed in must come from a query that adds
            // that alias, as the two SELECTs in this class do.
            S.AccountName = (string)R["ACCOUNTNAME"];
            // Each of the six columns checked from here to the end is optional, letting the same
            // method read result sets that lack them.
            if (R.Table.Columns["MOVETOQUANTITY"] != null)
            {
                S.MoveToQuantity = (MoveTo)R["MOVETOQUANTITY"];
            }
            if (R.Table.Columns["NAVCESS"] != null)
            {
                S.NAVCess = (string)R["NAVCESS"] == "Y" ? true : false;
            }
            if (R.Table.Columns["MOVETORATE"] != null)
            {
                S.MoveToRate = (MoveTo)R["MOVETORATE"];
            }
            if (R.Table.Columns["NOSTOCK"] != null)
            {
                S.NoStock = (string)R["NOSTOCK"] == "Y" ? true : false;
            }
            if (R.Table.Columns["STOCK"] != null)
            {
                S.Stock = (string)R["STOCK"] == "Y" ? true : false;
            }
            if (R.Table.Columns["ACCOUNTGROUP"] != null)
            {
                S.AccountGroup = (int)R["ACCOUNTGROUP"];
            }
        }

        /// <summary>
        /// Looks the ID up in Settings.SubDocuments by linear scan and returns the cached instance,
        /// so all callers share the same object. On a miss it falls through to GetOne, which either
        /// adds the row to the cache or throws DorlenoException. A later call for the same ID is
        /// then served from the list without a query.
        /// </summary>
        public static SubDocument GetSubDocument(int Id)
        {
            foreach (SubDocument S in Settings.SubDocuments)
            {
                if (S.ID == Id)
                {
                    return S;
                }
            }
            return SubDocument.GetOne(Id);
        }

        /// <summary>
        /// Reads a single sub-document on a connection of its own from
        /// ConnectionString.GetConnection, not on the caller's. It does not look in the cache
        /// itself, so calling it directly for an ID already in Settings.SubDocuments appends a
        /// second object with that ID.
        /// </summary>
        public static SubDocument GetOne(int ID)
        {
            SubDocument subDocument = null;
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT S.*, ONEX.GETACCOUNT(S.LINKACCOUNT) AS ACCOUNTNAME " +
                    "FROM ONEX.SUBDOCUMENT AS S " +
                    "WHERE S.ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", ID);
                DataSet dataSet = new DataSet();
                SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
                dataAdapter.Fill(dataSet, "T");
                // Zero rows, and more than one row if ID is not unique, both leave subDocument
                // null and lead to the throw below.
                if (dataSet.Tables["T"].Rows.Count == 1)
                {
                    DataRow row = dataSet.Tables["T"].Rows[0];
                    subDocument = new SubDocument();
                    SubDocument.ReadRow(row, subDocument);
                }
            }
            catch (System.Exception Ex)
            {
                // The error is shown and swallowed here; control still reaches the null check,
                // which turns the failure into a DorlenoException after the user has seen the
                // message.
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                // Runs whether or not the query failed; if GetConnection itself threw, Connection
                // is still null when passed here.
                ConnectionString.CloseConnection(Connection);
            }

            // A missing ID and a failed query both end in a DorlenoException, so this method
            // never returns null.
            if (subDocument != null)
            {
                // Caching here is what lets GetSubDocument find this ID next time without another
                // query.
                Settings.SubDocuments.Add(subDocument);
            }
            else
            {
                throw new DorlenoException("Could not read data !") ;
            }

            return subDocument;
        }
    }

    /// <summary>
    /// One ONEX.LOCATION row, with field names derived from its ID and a shortened caption.
    /// </summary>
    public class InventoryLocation
    {
        public int ID { get; set; }
        public int State { get; set; }
        public string? Name { get; set; }

        /// <summary>
        /// The three field-name properties prefix the ID with fixed text: for ID 3, FieldName is
        /// "LO3", QuantityField is "A3" and AmountField is "Q3".
        /// </summary>
        public string FieldName
        {
            get
            {
                return "LO" + ID.ToString();
            }
        }

        public string QuantityField
        {
            get
            {
                return "A" + ID.ToString();
            }
        }


        public string AmountField
        {
            get
            {
                return "Q" + ID.ToString();
            }
        }

        /// <summary>
        /// Cuts Name to its first ten characters, so "Main Storehouse" becomes "Main Store", while
        /// names of ten characters or fewer are returned unchanged. Name must not be null here,
        /// because Length is read without a check.
        /// </summary>
        public string Caption
        {
            get
            {
                if (Name.Length > 10)
                {
                    return Name.Substring(0, 10);
                }
                return Name;
            }
        }

        /// <summary>
        /// Replaces the list's contents with all locations in ascending ID order. Like the other
        /// loaders, it uses the caller's connection and lets exceptions propagate after the list
        /// has been cleared.
        /// </summary>
        public static void GetLocations(SqlConnection Connection, List<InventoryLocation> InventoryLocations)
        {
            InventoryLocations.Clear();
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.LOCATION ORDER BY ID;", Connection);
            DataSet dataSet = new DataSet();
            SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
            dataAdapter.Fill(dataSet, "T");
            foreach (DataRow dataRow in dataSet.Tables["T"].Rows)
            {
                InventoryLocation location = new InventoryLocation();
                ReadRow(dataRow, location);
                InventoryLocations.Add(location);
            }
        }

        /// <summary>
        /// All three columns must exist and be non-null, since each is cast directly.
        /// </summary>
        public static void ReadRow(DataRow R, InventoryLocation L)
        {
            L.ID = (int)R["ID"];
            L.State = (int)R["STATE"];
            L.Name = (string)R["NAME"];
        }

        /// <summary>
        /// Returns the cached location's Name. On a miss, GetOne queries, caches and returns the
        /// location, or throws DorlenoException, so an unknown ID ends in an exception rather than
        /// a null name.
        /// </summary>
        public static string GetLocation(int ID)
        {
            foreach (InventoryLocation W in Settings.InventoryLocations)
            {
                if (W.ID == ID)
                {
                    return W.Name;
                }
            }
            return GetOne(ID).Name;
        }

        /// <summary>
        /// Same cache-first lookup as GetLocation, returning the object itself rather than one
        /// field.
        /// </summary>
        public static InventoryLocation GetInventoryLocation(int ID)
        {
            foreach (InventoryLocation W in Settings.InventoryLocations)
            {
                if (W.ID == ID)
                {
                    return W;
                }
            }
            return GetOne(ID);
        }

        /// <summary>
        /// Same lookup, returning the State column's value; an unknown ID ends in DorlenoException
        /// rather than a default such as 0.
        /// </summary>
        public static int GetState(int ID)
        {
            foreach (InventoryLocation W in Settings.InventoryLocations)
            {
                if (W.ID == ID)
                {
                    return W.State;
                }
            }
            return GetOne(ID).State;
        }

        /// <summary>
        /// Mirrors SubDocument.GetOne: its own connection, a parameterised query by ID, display of
        /// any error, and the connection handed back in finally. It then either caches the result
        /// or throws DorlenoException when no single row was read. Like that method, it does not
        /// check the cache first, so direct calls can add a second entry for an ID.
        /// </summary>
        public static InventoryLocation GetOne(int ID)
        {
            InventoryLocation? inventoryLocation = null;
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.LOCATION WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", ID);
                DataSet dataSet = new DataSet();
                SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
                dataAdapter.Fill(dataSet, "T");
                if (dataSet.Tables["T"].Rows.Count == 1)
                {
                    DataRow row = dataSet.Tables["T"].Rows[0];
                    inventoryLocation = new InventoryLocation();
                    ReadRow(row, inventoryLocation);
                }
            }
            catch (System.Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (inventoryLocation != null)
            {
                Settings.InventoryLocations.Add(inventoryLocation);
            }
            else
            {
                throw new DorlenoException("Could not read data !");
            }

            return inventoryLocation;
        }
    }

    /// <summary>
    /// Holds one ONEX.EMAIL row: a body text keyed by its Type string, with the HTML Y/N column
    /// turned into IsHTML.
    /// </summary>
    public class EMAILBody
    {
        public int ID { get; set; }
        public string Type { get; set; } = null!;
        public bool IsHTML { get; set; }
        public string Body { get; set; } = "";

        /// <summary>
        /// Replaces the list with every email body row, read through the caller's connection;
        /// exceptions are not caught here.
        /// </summary>
        public static void GetEmailBodies(SqlConnection Connection, List<EMAILBody> Bodies)
        {
            Bodies.Clear();
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.EMAIL;", Connection);
            DataSet dataSet = new DataSet();
            SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
            dataAdapter.Fill(dataSet, "T");
            foreach (DataRow R in dataSet.Tables["T"].Rows)
            {
                EMAILBody email = new EMAILBody();
                ReadRow(R, email);
                Bodies.Add(email);
            }
        }

        public static void ReadRow(DataRow R, EMAILBody E)
        {
            E.ID = (int)R["ID"];
            E.Type = (string)R["TYPE"];
            E.Body = (string)R["BODY"];
            E.IsHTML = (string)R["HTML"] == "Y" ? true : false;
        }

        /// <summary>
        /// Returns the first cached body whose Type equals T under ordinal, case-sensitive string
        /// equality. Unlike the location and sub-document lookups, there is no database fallback:
        /// an unknown type gives null, which callers must handle.
        /// </summary>
        public static EMAILBody? GetEmailBody(string T)
        {
            foreach (EMAILBody E in Settings.EmailBodies)
            {
                if (E.Type == T)
                {
                    return E;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Pairs a grid name with its saved column order string from ONEX.GRIDCOLUMN; the string is
    /// handed to DGrid.ColumnOrder without being parsed here.
    /// </summary>
    public class SavedGridColumn
    {
        public string? Name { get; set; }
        public string? Columns { get; set; }

        /// <summary>
        /// Rows whose COLUMNORDER is empty are skipped, so every entry added has a non-empty order
        /// string. A DBNull in GRIDNAME or COLUMNORDER would make the cast throw before that check
        /// runs.
        /// </summary>
        public static void GetSavedGridColumns(SqlConnection Connection, List<SavedGridColumn> SavedGridColumns)
        {
            SavedGridColumns.Clear();
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.GRIDCOLUMN;", Connection);
            DataSet dataSet = new DataSet();
            SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
            dataAdapter.Fill(dataSet, "T");
            foreach (DataRow dataRow in dataSet.Tables["T"].Rows)
            {
                SavedGridColumn savedGridColumn = new SavedGridColumn();
                savedGridColumn.Name = (string)dataRow["GRIDNAME"];
                savedGridColumn.Columns = (string)dataRow["COLUMNORDER"];
                if (!string.IsNullOrEmpty(savedGridColumn.Columns))
                {
                    SavedGridColumns.Add(savedGridColumn);
                }
            }
        }

        /// <summary>
        /// Fills in a saved order only when the grid has none yet; it sets ColumnOrder alone and
        /// does not call RebuildGrid. The loop does not stop at a match, so when several entries
        /// share the grid's name, the last one wins.
        /// </summary>
        public static void GetSavedColumns(DGrid dGrid)
        {
            if (string.IsNullOrEmpty(dGrid.ColumnOrder))
            {
                foreach (SavedGridColumn savedGridColumn in Settings.SavedGridColumns)
                {
                    if (savedGridColumn.Name == dGrid.GridFullName && !string.IsNullOrEmpty(savedGridColumn.Columns))
                    {
                        dGrid.ColumnOrder = savedGridColumn.Columns;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetSavedColumns, this overwrites any existing order, resets CurrentColumn to the
        /// first column and rebuilds the grid. It does so once per matching entry, so duplicate
        /// names cause repeated rebuilds with the last order left in place. If no entry matches,
        /// the grid is not touched.
        /// </summary>
        public static void ApplySavedColumns(DGrid dGrid)
        {
            foreach (SavedGridColumn savedGridColumn in Settings.SavedGridColumns)
            {
                if (savedGridColumn.Name == dGrid.GridFullName && !string.IsNullOrEmpty(savedGridColumn.Columns))
                {
                    dGrid.ColumnOrder = savedGridColumn.Columns;
                    dGrid.CurrentColumn = 0;
                    dGrid.RebuildGrid();
                }
            }
        }

        /// <summary>
        /// Stores a grid's column order through ONEX.SAVEGRIDCOLUMNS together with the operator and
        /// session from Settings. It writes only to the database; Settings.SavedGridColumns is not
        /// changed here.
        /// </summary>
        public static void SaveColumns(string GridName, string Columns)
        {
            bool saved = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEGRIDCOLUMNS @OPERATOR, @SESSION, @GRIDNAME, @COLUMNORDER; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@GRIDNAME", GridName);
                Command.Parameters.AddWithValue("@COLUMNORDER", Columns);
                Command.ExecuteNonQuery();
                // Reached only when ExecuteNonQuery returned, so an exception from GetConnection
                // or from the procedure leaves saved false.
                saved = true;
            }
            catch (System.Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            
            // A failure thus produces two messages: the error display from the catch block, then
            // this warning.
            if (!saved)
            {
                AlertBox.MessageBoxEx("Could not write to disk !", "Column Selection", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); ;
            }
        }

        /// <summary>
        /// Saves the chosen print columns with the caption, sub-caption and the current print
        /// layout values from Settings through ONEX.SAVEPRINTCOLUMNS. The layout values are the
        /// caption and body font sizes, lines per page and page margin. Returns true only when the
        /// procedure ran without an exception; on failure the error is shown, a warning follows and
        /// false is returned.
        /// </summary>
        public static bool SavePrintColumns(string GridName, string Caption, string SubCaption, string Columns)
        {
            bool saved = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("" +
                    "EXEC ONEX.SAVEPRINTCOLUMNS @OPERATOR, @SESSION, @GRIDNAME, @CAPTION, @SUBCAPTION, @SELCOLS, @CAPTIONFONTSISE, @BODYFONTSIZE, @LINESPERPAGE, @PAGEMARGIN; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@GRIDNAME", GridName);
                Command.Parameters.AddWithValue("@CAPTION", Caption);
                Command.Parameters.AddWithValue("@SUBCAPTION", SubCaption);
                Command.Parameters.AddWithValue("@SELCOLS", Columns);
                Command.Parameters.AddWithValue("@CAPTIONFONTSISE", Settings.CaptionFontSize);
                Command.Parameters.AddWithValue("@BODYFONTSIZE", Settings.BodyFontSize);
                Command.Parameters.AddWithValue("@LINESPERPAGE", Settings.LinesPerPage);
                Command.Parameters.AddWithValue("@PAGEMARGIN", Settings.PageMargin);
                Command.ExecuteNonQuery();
                saved = true;
            }
            catch (System.Exception Ex)
            {
                saved = false;
                ExceptionMessage.ShowError(Ex, "");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (!saved)
            {
                AlertBox.MessageBoxEx("Could not write to disk !", "Print Settings", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); ;
            }

            return saved;
        }

        /// <summary>
        /// Same pattern as SavePrintColumns for export selections: returns true after
        /// ONEX.SAVEEXPORTCOLUMNS runs; otherwise it shows the error and a warning and returns
        /// false.
        /// </summary>
        public static bool SaveExportColumns(string GridName, string Columns)
        {
            bool saved = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("" +
                    "EXEC ONEX.SAVEEXPORTCOLUMNS @OPERATOR, @SESSION, @GRIDNAME, @SELCOLS; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@GRIDNAME", GridName);
                Command.Parameters.AddWithValue("@SELCOLS", Columns);
                Command.ExecuteNonQuery();
                saved = true;
            }
            catch (System.Exception Ex)
            {
                saved = false;
                ExceptionMessage.ShowError(Ex, "");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (!saved)
            {
                AlertBox.MessageBoxEx("Could not write to disk !", "Export Columns", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning); ;
            }

            return saved;
        }
    }

    /// <summary>
    /// A named calendar month, whole or partial, within the Settings.StartDate to Settings.EndDate
    /// span.
    /// </summary>
    public class Month
    {
        public string? Name { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Indexed by DateTime.Month minus one, so January is index 0 and December index 11.
        /// </summary>
        public static string[] MonthNames = new string[12]
        {
            "January",
            "February",
            "March",
            "April",
            "May",
            "June",
            "July",
            "August",
            "September",
            "October",
            "November",
            "December"
        };

        /// <summary>
        /// Walks one day at a time from Settings.StartDate, closing the current Month when the
        /// month number changes or the day passes Settings.EndDate, so the first and last months
        /// can be partial. A span from 15 March to 10 May gives March 15–31, April 1–30 and May
        /// 1–10. When EndDate is earlier than StartDate, the loop stops on its first step, leaving
        /// one Month whose StartDate and EndDate are both the start date.
        /// </summary>
        public static List<Month> GetMonths()
        {
            DateTime sDate = (DateTime)Settings.StartDate;
            int Mon = sDate.Month;

            Month currentMonth = new Month();
            currentMonth.Name = MonthNames[sDate.Month - 1];
            currentMonth.StartDate = sDate;

            List<Month> months = new List<Month>();
            months.Add(currentMonth);

            while (true)
            {

                sDate = sDate.AddDays(1);

                if (sDate > Settings.EndDate)
                {
                    currentMonth.EndDate = sDate.AddDays(-1);
                    break;
                }
                // Comparing only Month is enough because days are visited consecutively: going
                // from 31 December to 1 January changes the month number just as any other
                // boundary does.
                if (sDate.Month != Mon)
                {
                    currentMonth.EndDate = sDate.AddDays(-1);
                    Mon = sDate.Month;
                    currentMonth = new Month();
                    currentMonth.Name = MonthNames[sDate.Month - 1];
                    currentMonth.StartDate = sDate;
                    months.Add(currentMonth);
                }
            }
            return months;
        }
    }

    /// <summary>
    /// A run of days starting on a Sunday, except the first, which starts on Settings.StartDate.
    /// Its Name is that start date formatted with Settings.Country.DateFormat.
    /// </summary>
    public class Week
    {
        public string? Name { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Walks day by day like Month.GetMonths, starting a new Week on each Sunday and closing
        /// the last one at Settings.EndDate. If StartDate is Wednesday the 3rd, the first week runs
        /// Wednesday 3rd to Saturday 6th and the next Sunday 7th to Saturday 13th. If StartDate is
        /// itself a Sunday, the first week covers a full seven days.
        /// </summary>
        public static List<Week> GetWeeks()
        {
            DateTime sDate = (DateTime)Settings.StartDate;

            Week currentWeek = new Week();
            currentWeek.Name = sDate.ToString(Settings.Country.DateFormat);
            currentWeek.StartDate = sDate;

            List<Week> weeks = new List<Week>();
            weeks.Add(currentWeek);

            while (true)
            {
                sDate = sDate.AddDays(1);
                if (sDate > Settings.EndDate)
                {
                    currentWeek.EndDate = sDate.AddDays(-1);
                    break;
                }
                if (sDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    currentWeek.EndDate = sDate.AddDays(-1);

                    currentWeek = new Week();
                    currentWeek.Name = sDate.ToString(Settings.Country.DateFormat);
                    currentWeek.StartDate = sDate;
                    weeks.Add(currentWeek);
                }
            }
            return weeks;
        }
    }

    /// <summary>
    /// One ONEX.PRINTERCODE row: a named control code string with an optional description.
    /// </summary>
    public class PrintCode
    {
        public int ID { get; set; }
        public string? Name { get; set; }
        public string ControlCode { get; set; } = null!;
        public string? Description { get; set; }

        /// <summary>
        /// Appends the description in brackets only when it is non-empty: Name "A" with Description
        /// "B" gives "A [ B ]", and with an empty or null Description just "A".
        /// </summary>
        public string FullName
        {
            get
            {
                return Name + (!string.IsNullOrEmpty(Description) ? " [ " + Description + " ]" : "");
            }
        }

        public static void GetPrintCodes(SqlConnection Connection, List<PrintCode> PrintCodes)
        {
            PrintCodes.Clear();
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.PRINTERCODE;", Connection);
            DataSet dataSet = new DataSet();
            SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
            dataAdapter.Fill(dataSet, "T");
            foreach (DataRow dataRow in dataSet.Tables["T"].Rows)
            {
                PrintCode printCode = new PrintCode();
                ReadRow(dataRow, printCode);
                PrintCodes.Add(printCode);
            }
        }

        public static void ReadRow(DataRow R, PrintCode P)
        {
            P.ID = (int)R["ID"];
            P.Name = (string)R["NAME"];
            P.ControlCode = (string)R["CONTROLCODE"];
            P.Description = (string)R["DESCRIPTION"];
        }

        /// <summary>
        /// Returns the ControlCode of the first cached code whose Name matches, or an empty string
        /// when none does. Callers therefore cannot tell a missing name from a code that is itself
        /// empty.
        /// </summary>
        public static string GetPrintCode(string name)
        {
            foreach (PrintCode P in Settings.PrintCodes)
            {
                if (P.Name == name)
                {
                    return P.ControlCode;
                }
            }
            return "";
        }

        /// <summary>
        /// Same match as GetPrintCode(string) but returns the whole object, with null rather than
        /// an empty string for an unknown name.
        /// </summary>
        public static PrintCode? GetPrintCodeObject(string name)
        {
            
            foreach (PrintCode p in Settings.PrintCodes)
            {
                if (p.Name == name)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the enum's integer value against the ID column, so PrintCodeType values must
        /// equal the IDs stored in ONEX.PRINTERCODE; no match gives an empty string.
        /// </summary>
        public static string GetPrintCode(PrintCodeType printCodeType)
        {
            foreach (PrintCode P in Settings.PrintCodes)
            {
                if (P.ID == (int)printCodeType)
                {
                    return P.ControlCode;
                }
            }
            return "";
        }
    }

    /// <summary>
    /// Names for up to four printed copies, taken from the ONEX.PRINTCOPY rows with IDs 1 to 4.
    /// </summary>
    public class PrintCopies
    {
        public string? First { get; set; }
        public string? Second { get; set; }
        public string? Third { get; set; }
        public string? Fourth { get; set; }

        /// <summary>
        /// Requires exactly four rows or throws DorlenoException. The count alone does not ensure
        /// that IDs 1 to 4 each appear: a row with another ID is ignored, and a repeated ID
        /// overwrites the earlier name, leaving some property null.
        /// </summary>
        public static PrintCopies GetPrintCopies(SqlConnection Connection)
        {
            PrintCopies printCopies = new PrintCopies();
            SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.PRINTCOPY;", Connection);
            DataSet dataSet = new DataSet();
            SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
            dataAdapter.Fill(dataSet, "T");
            if (dataSet.Tables["T"].Rows.Count == 4)
            {
                foreach (DataRow dataRow in dataSet.Tables["T"].Rows)
                {
                    int iD;
                    iD = (int)dataRow["ID"];
                    switch (iD)
                    {
                        case 1:
                            printCopies.First = (string)dataRow["NAME"];
                            break;
                        case 2:
                            printCopies.Second = (string)dataRow["NAME"];
                            break;
                        case 3:
                            printCopies.Third = (string)dataRow["NAME"];
                            break;
                        case 4:
                            printCopies.Fourth = (string)dataRow["NAME"];
                            break;
                    }
                }
            }
            else
            {
                throw new DorlenoException("Invalid Print Copy names !");
            }

            return printCopies;
        }

        /// <summary>
        /// Maps IDs 1 to 4 onto the four cached names in Settings.PrintCopies; any other ID gives
        /// an empty string.
        /// </summary>
        public static string GetPrintCopy(int ID)
        {
            switch (ID)
            {
                case 1:
                    return Settings.PrintCopies.First;
                case 2:
                    return Settings.PrintCopies.Second;
                case 3:
                    return Settings.PrintCopies.Third;
                case 4:
                    return Settings.PrintCopies.Fourth;
            }
            return "";
        }
    }

    public class GSTSlab
    {
        public decimal Amount { get; set; }
        public int MainTax { get; set; }
    }
