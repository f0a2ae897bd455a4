/*
 * Loads goods, their batches and their items from the database into objects that an inventory
 * document uses for its lines. GetGoodsObject is the entry point. It finds a goods id either
 * through a selection dialog or from a scanned code, reads the goods row through ReadGoods and
 * ReadDataRow, then attaches a scheme, deposits, charges and a batch. The goods, batch and item
 * readers each build their SQL (through a static GetSql for goods and batches), fill a table and
 * require exactly one row, throwing DorlenoException otherwise; the row is then copied field by
 * field, with text flags turned into booleans. BatchObject.ReadBatch then lays location-specific
 * sale rates over the batch rates when Settings.LPrice is on, and ItemObject.GetTable flattens the
 * items of every goods line of a GenBox into one table.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Documents;
using Dorleno.Goods;
using Dorleno.Miscellaneous;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;

namespace Dorleno
{
    /// <summary>
    /// Holds one goods or service row plus the extras that GetGoodsObject attaches for the current
    /// document: scheme, deposits, charges, batch and items. After GetGoodsObject, IsValid reports
    /// whether the whole selection succeeded, not just the row read.
    /// </summary>
    public class GoodsObject
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Unit id as stored in the UNIT column; GoodsUnit resolves it through
        /// MeasurementUnit.GetUnit on every access.
        /// </summary>
        public int Unit { get; set; }
        /// <summary>
        /// True when the SUOUNIT column is "D". ReadGoods and ReadGoodsAsync clear it again unless
        /// the document is an outward supply.
        /// </summary>
        public bool IsDivision { get; set; }
        public bool HasItems { get; set; }
        public bool HasBatches { get; set; }
        public bool IsCounted { get; set; }
        public bool IsActive { get; set; }
        public int AccountSet { get; set; }
        public int Account { get; set; }
        public bool IsTaxable { get; set; }
        /// <summary>
        /// Taken from the MAINTAX column only when the tax panel has no main tax chosen (its ID is
        /// 0); otherwise the panel's tax replaces the goods default.
        /// </summary>
        public int MainTax { get; set; }
        public decimal Cess { get; set; }
        public decimal SpecialCess { get; set; }
        /// <summary>
        /// Starts from Settings.SalesScheme, not from the goods row. GetGoodsObject keeps it true
        /// only when a valid scheme covering the document date is found.
        /// </summary>
        public bool HasScheme { get; set; }
        public bool HasDeposits { get; set; }
        public bool HasCharges { get; set; }
        public int PriceTable { get; set; }
        public bool IsRCM { get; set; }
        public bool ITC { get; set; }
        /// <summary>
        /// Starts as an empty string so the property is not null before ReadDataRow runs.
        /// </summary>
        public string Picture { get; set; } = "";
        public bool IsTaxIncluded { get; set; }
        public bool AllowFraction { get; set; }
        /// <summary>
        /// ReadDataRow resets this to 0 when GSTSlabs has no entry for it or that entry lists no
        /// slabs, so a positive value after reading means TaxSlabs holds at least one slab.
        /// </summary>
        public int TaxSlab { get; set; }
        public int TaxSlabIndex { get; set; }
        /// <summary>
        /// Set only while reading a positive TaxSlab that GSTSlabs knows; otherwise left as it was,
        /// which is null on a new object.
        /// </summary>
        public List<GSTSlab> TaxSlabs { get; set; }
        public decimal Discount { get; set; }
        public decimal PolicyDiscount { get; set; }
        /// <summary>
        /// Read from DEFBATCH. For goods with batches, GetGoodsObject discards that default and
        /// keeps only a scanned batch or one picked in the batch dialog.
        /// </summary>
        public int BatchId { get; set; }
        public bool IsTracked { get; set; }
        public bool IsCardExcluded { get; set; }
        public decimal CardDiscount { get; set; }
        public decimal CardFactor { get; set; }
        public bool IsLandExcluded { get; set; }
        public bool IsLandExpense { get; set; }
        public string OptionalUnit { get; set; }
        public decimal OFactor { get; set; }
        public int Location { get; set; }
        /// <summary>
        /// Left unchanged, 0 on a new object, when the STOCK column is NULL.
        /// </summary>
        public decimal Stock { get; set; }
        public decimal TotalTax { get; set; }
        /// <summary>
        /// 0 when the row came from the single-goods query, and the ONEX.INVTRANS row id when it
        /// came from the transaction query.
        /// </summary>
        public int InvTrans { get; set; }
        public int SchemeId { get; set; }
        /// <summary>
        /// Filled only from a weight barcode in GetGoodsObject, then divided by Settings.CountFA
        /// for counted goods.
        /// </summary>
        public int Weight { get; set; }
        public string AccountName { get; set; }
        public BatchObject Batch { get; set; }
        /// <summary>
        /// Created empty only when HasItems is true and left null otherwise, so callers check
        /// HasItems before walking it, as ItemObject.GetTable does.
        /// </summary>
        public ObservableCollection<ItemObject> Items { get; set; }
        public SchemeObject CurrentScheme { get; set; }
        public List<DepositObject> Deposits { get; set; }
        public List<ChargeObject> Charges { get; set; }
        public MeasurementUnit GoodsUnit 
        { 
            get 
            { 
                return MeasurementUnit.GetUnit(Unit); 
            } 
        }
        /// <summary>
        /// ReadDataRow sets this to true, but GetGoodsObject overwrites it at the end with whether
        /// a batch was finally read.
        /// </summary>
        public bool IsValid { get; set; }
        public GoodsObject()
        {
            // Charges exists from construction because ChargeObject.ReadCharges fills this list in
            // place rather than returning a new one.
            Charges = new List<ChargeObject>();
        }
        /// <summary>
        /// With Goods &gt; 0 the query returns that one goods row with INVTRANS 0; otherwise it
        /// joins ONEX.INVTRANS and returns every goods line of transaction Trans ordered by SNO,
        /// with INVTRANS holding each line's id. Both forms compute STOCK through ONEX.GETGOODSCBAL
        /// for the given Location with batch argument 0, and add the GOODSINFO columns and the
        /// account name so every column ReadDataRow casts is present.
        /// </summary>
        public static string GetSql(int Goods = 0, int Location = 0, int Trans = 0)
        {
            string CMD = "";
            if (Goods > 0)
            {
                // INVENTORY is aliased as TRACKED because ReadDataRow sets IsTracked from a column
                // of that name.
                CMD = "SELECT 0 AS INVTRANS, ONEX.GETGOODSCBAL(G.ID, 0, " + Location.ToString() + ") AS STOCK, G.*, G.INVENTORY AS TRACKED, I.CHEXCLUDE, I.CHDISCOUNT, I.CHFACTOR, ONEX.GETACCOUNT(G.ACCOUNT) AS ACCOUNTNAME" +
                    " FROM ONEX.GOODS AS G" +
                    " INNER JOIN ONEX.GOODSINFO AS I ON G.ID = I.GOODS" +
                    " WHERE G.ID = " + Goods.ToString() + ";";
            }
            else
            {
                CMD = "SELECT N.ID AS INVTRANS, ONEX.GETGOODSCBAL(G.ID, 0, " + Location.ToString() + ") AS STOCK, G.*, G.INVENTORY AS TRACKED, I.CHEXCLUDE, I.CHDISCOUNT, I.CHFACTOR, ONEX.GETACCOUNT(G.ACCOUNT) AS ACCOUNTNAME" +
                                             " FROM ONEX.GOODS AS G" +
                                             " INNER JOIN ONEX.GOODSINFO AS I ON G.ID = I.GOODS" +
                                             " INNER JOIN ONEX.INVTRANS AS N ON G.ID = N.GOODS" +
                                             " WHERE N.TRANS = " + Trans.ToString() + " ORDER BY N.SNO;";
            }
            return (CMD);
        }
        /// <summary>
        /// Sets ID and Location before the query is built, so STOCK comes back for G.Location. A
        /// result with zero or several rows throws rather than returning false; on success the
        /// result is the IsValid that ReadDataRow sets. The caller supplies the connection and
        /// closes it.
        /// </summary>
        public bool ReadGoods(int goods, GenBox G, SqlConnection Connection)
        {
            ID = goods;
            Location = G.Location;
            // Cleared first so that a throw during reading leaves the object marked invalid.
            IsValid = false;
            SqlCommand CMD = new SqlCommand(GetSql(ID, Location, 0), Connection);
            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(CMD);
            DA.Fill(DS, "T");
            if (DS.Tables["T"].Rows.Count == 1)
            {
                ReadDataRow(G, DS.Tables["T"].Rows[0]);
                // The division flag from the row is kept only for outward supplies.
                if (G.Document.DocumentType != DocumentType.SuppliesOutwards)
                {
                    IsDivision = false;
                }
            }
            else
            {
                throw new DorlenoException("Invalid Goods or Service !");
            }
            return (IsValid);
        }
        /// <summary>
        /// Async form of ReadGoods with the same rules; the table comes from AsyncSQL.GetTable
        /// instead of a DataSet.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ReadGoodsAsync(int goods, GenBox G, SqlConnection Connection)
        {
            ID = goods;
            Location = G.Location;
            IsValid = false;
            DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(GetSql(ID, Location, 0), Connection)));
            if (T.Rows.Count == 1)
            {
                ReadDataRow(G, T.Rows[0]);
                if (G.Document.DocumentType != DocumentType.SuppliesOutwards)
                {
                    IsDivision = false;
                }
            }
            else
            {
                throw new DorlenoException("Invalid Goods or Service !");
            }
            return IsValid;
        }
        /// <summary>
        /// Copies one row of GetSql's goods query into the properties. Text flags become booleans
        /// by exact comparison with "Y", or with "D", "X" or "E" for the columns that hold other
        /// codes, so any other value gives false. Direct casts mean a NULL in any column except
        /// STOCK raises InvalidCastException before IsValid is set.
        /// </summary>
        public void ReadDataRow(GenBox G, DataRow R)
        {
            ID = (int)R["ID"];
            Name = (string)R["NAME"];
            Code = (string)R["CODE"];
            Type = (string)R["TYPE"];
            Unit = (int)R["UNIT"];
            IsDivision = (string)R["SUOUNIT"] == "D" ? true : false;
            HasItems = (string)R["ITEM"] == "Y" ? true : false;
            HasBatches = (string)R["BATCH"] == "Y" ? true : false;
            IsCounted = (string)R["COUNTED"] == "Y" ? true : false;
            IsActive = (string)R["ACTIVE"] == "Y" ? true : false;
            AccountSet = (int)R["ACCOUNTSET"];
            Account = (int)R["ACCOUNT"];
            AccountName = (string)R["ACCOUNTNAME"];
            IsTaxable = (string)R["TAXABLE"] == "Y" ? true : false;
            // A main tax already picked on the document's tax panel overrides the goods' own
            // MAINTAX.
            if (G.TaxPanel.MainTax.ID == 0)
			{
                MainTax = (int)R["MAINTAX"];
			}
            else
			{
                MainTax = G.TaxPanel.MainTax.ID;
			}
            Cess = (decimal)R["CESS"];
            SpecialCess = (decimal)R["SPLCESS"];
            // The scheme flag follows the global setting here; GetGoodsObject decides whether a
            // scheme actually applies.
            HasScheme = Settings.SalesScheme;
            HasDeposits = (string)R["DEPOSIT"] == "Y" ? true : false;
            HasCharges = (string)R["CHARGES"] == "Y" ? true : false;
            PriceTable = (int)R["PRICETABLE"];
            IsRCM = (string)R["RCM"] == "Y" ? true : false;
            ITC = (string)R["ITC"] == "Y" ? true : false;
            IsTaxIncluded = (string)R["TAXINCLUDED"] == "Y" ? true : false;
            AllowFraction = (string)R["ALLOWFRACTION"] == "Y" ? true : false;
            TaxSlab = (int)R["TAXSLAB"];
            Discount = (decimal)R["DISCOUNT"];
            BatchId = (int)R["DEFBATCH"];
            IsTracked = (string)R["TRACKED"] == "Y" ? true : false;
            IsCardExcluded = (string)R["CHEXCLUDE"] == "Y" ? true : false;
            CardDiscount = (decimal)R["CHDISCOUNT"];
            CardFactor = (decimal)R["CHFACTOR"];
            // The CHARGE column holds one code: "X" sets IsLandExcluded and "E" sets
            // IsLandExpense. Any other value leaves both false, and they can never both be true.
            IsLandExcluded = (string)R["CHARGE"] == "X" ? true : false;
            IsLandExpense = (string)R["CHARGE"] == "E" ? true : false;
            OptionalUnit = (string)R["OUNIT"];
            OFactor = (decimal)R["OFACTOR"];
            InvTrans = (int)R["INVTRANS"];
            Picture = (string)R["PICTURE"];
            // A NULL stock balance leaves Stock unchanged instead of failing the decimal cast.
            if (R["STOCK"] != DBNull.Value)
            {
                Stock = (decimal)R["STOCK"];
            }
            // Items starts empty here; it is filled elsewhere.
            if (HasItems)
            {
                Items = new ObservableCollection<ItemObject>();
            }
            // Checks the slab reference. For example, TaxSlab 5 with GSTSlabs.GetSlab(5) returning
            // null, or returning an entry with an empty Slabs list, ends with TaxSlab 0.
            if (TaxSlab > 0)
			{
                if (GSTSlabs.GetSlab(TaxSlab) is not null)
				{
                    TaxSlabs = GSTSlabs.GetSlab(TaxSlab).Slabs;
					if (TaxSlabs.Count == 0)
					{
                        TaxSlab = 0;
					}
                }
                else
				{
                    TaxSlab = 0;
				}
			}
            // Reached only after every cast above has succeeded.
            IsValid = true;
        }
        public void ReadInvTrans(InvetoryObject I)
		{

		}
        /// <summary>
        /// Finds a goods for the current line of document G and returns a new GoodsObject whose
        /// IsValid is true only when a batch was finally read: a scanned or chosen batch for goods
        /// with batches, or the DEFBATCH default for others. With an empty code the user picks from
        /// a dialog seeded with id and key; with a code, lookups run in order: goods code or RFID
        /// GTIN, then ONEX.BARCODE, then weight barcode, then batch barcode. Errors are shown
        /// through ExceptionMessage.ShowError rather than thrown.
        /// </summary>
        public static GoodsObject GetGoodsObject(GenBox G, int id = 0, System.Windows.Input.Key key = 0, string code = "")
        {
            // Becomes true only after a batch is read. The finally block copies it into
            // TempGoods.IsValid, so every cancel, throw or earlier exit returns an invalid object.
            bool done = false;
            // Set when the goods is already on another line, batch repeats are allowed and the
            // goods has batches. It later triggers the check for a repeated batch.
            bool Repeated = false;
            SqlConnection Connection = null;
            // Created before the try so that both finally and the return can use it after an
            // exception.
            GoodsObject TempGoods = new GoodsObject();
            try
            {
                bool NewConnection = false;
                int Goods = 0;
                int Batch = 0;
                if (string.IsNullOrEmpty(code))
                {
                    ReturnValue RetParams = new ReturnValue();
                    RetParams.ID = id;
                    RetParams.Key = key;
                    RetParams.SubDocument = G.SubDocument;
                    RetParams.Location = G.Location;
                    // The POS grid uses GeneralSelection and other grids use GoodsSelection; both
                    // report the choice back through RetParams.
                    if (Settings.IsPOS && G.MainGrid.UsePOS)
                    {
                        GeneralSelection W = new GeneralSelection(){ RetParams = RetParams, Owner = G.DashBoard.Owner };
                        W.ShowDialog();
                    }
                    else
                    {
                        GoodsSelection W = new GoodsSelection(){ RetParams = RetParams, Owner = G.DashBoard.Owner };
                        W.ShowDialog();
                    }
                    if (!RetParams.Cancelled)
                    {
                        Goods = RetParams.ID;
                        // Compares the chosen goods with every line except the one being edited.
                        // Repeat off throws. BatchRepeat on throws for goods without batches and
                        // sets Repeated for goods with batches, with no prompt. Otherwise the user
                        // is asked, and No cancels. Only the first matching line is considered.
                        foreach (InvetoryObject Obj in G.MainList)
                        {
                            if (Obj != (InvetoryObject)G.MainGrid.GetCurrentDataObject())
                            {
                                if (Obj.HasGoods && Obj.Goods.ID == Goods)
                                {
                                    if (!G.SubDocument.Repeat)
                                    {
                                        throw new DorlenoException(Obj.Goods.Name + BaseObject.MSG + "is already selected !");
                                    }
                                    else
                                    {
                                        if (G.SubDocument.BatchRepeat)
                                        {
                                            if (!Obj.Goods.HasBatches)
                                            {
                                                throw new DorlenoException(Obj.Goods.Name + BaseObject.MSG + "is already selected !");
                                            }
                                            else
                                            {
                                                Repeated = true;
                                            }
                                        }
                                        if (!Repeated)
                                        {
                                            if (MessageBox.Show(Obj.Goods.Name + BaseObject.MSG + "is already selected !" + BaseObject.SL + BaseObject.SL + "Select it again ?", "Select Goods or Service", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                                            {
                                                // Goods 0 skips all reading below, so the object
                                                // comes back invalid without an error message.
                                                Goods = 0;
                                                RetParams.Cancelled = true;
                                                break;
                                            }
                                        }
                                        // Stops at the first duplicate whether it was accepted or
                                        // marked Repeated.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    string EAN = "";
                    bool BatchApplied = false;
                    int FromBarcode = 0;
                    // The default query reports ISRFID as 'N', so the RFID batch lookup below
                    // cannot run unless the RFID query was used.
                    string SQL = "SELECT ID, BATCH, 'N' AS ISRFID FROM ONEX.GOODS WHERE CODE = @CODE;";
					if (Settings.RFID)
					{
						// When the decoder accepts the code, the query matches RFID goods on GTIN
						// and other goods on CODE, and FromBarcode takes the batch serial carried
						// in the tag.
						RFIDResult Result = RFIDDecoder.GetGTIN(code);
						if (Result.IsValid)
						{
							EAN = Result.GTIN14;
							SQL = "SELECT ID, BATCH, RFID AS ISRFID FROM ONEX.GOODS WHERE IIF(RFID = 'Y', IIF(GTIN = @GTIN, 'Y', 'N'), IIF(CODE = @CODE, 'Y', 'N')) = 'Y';";
							FromBarcode = (int)Result.Batch;
						}
					}
					Connection = ConnectionString.GetConnection();
                    NewConnection = true;
                    SqlCommand CMD = new SqlCommand(SQL, Connection);
                    CMD.Parameters.AddWithValue("@CODE", code);
                    // Both parameters are added whichever query text is used; a null GTIN14 is
                    // sent as an empty string.
                    CMD.Parameters.AddWithValue("@GTIN", EAN ?? "");
                    SqlDataAdapter DA = new SqlDataAdapter(CMD);
                    DataSet DS = new DataSet();
                    DA.Fill(DS, "T");
                    DataTable T = DS.Tables["T"];
                    // Needs exactly one match. No match, or several matches, leaves Goods 0 and
                    // falls through to the barcode lookups.
                    if (T.Rows.Count == 1)
                    {
                        Goods = (int)T.Rows[0]["ID"];
                        BatchApplied = (string)T.Rows[0]["BATCH"] == "Y" ? true : false;
                        // The batch is looked up by its BSNO serial only for an RFID goods that
                        // uses batches and when the tag gave a positive serial. A serial with no
                        // batch leaves Batch 0, so the batch dialog asks later.
                        if ((((string)T.Rows[0]["ISRFID"] == "Y" ? true : false) && BatchApplied) && FromBarcode > 0)
						{
                            SQL = "SELECT ID FROM ONEX.BATCH WHERE GOODS = " + Goods.ToString() + " AND BSNO = " + FromBarcode.ToString();
                            // The same command is reused; the parameters added earlier stay
                            // attached but are not referenced by this text.
                            CMD.CommandText = SQL;
                            object _Batch = CMD.ExecuteScalar();
                            if (_Batch != null && _Batch != DBNull.Value)
							{
                                Batch = (int)_Batch;
							}
                        }
                    }
                    if (Goods == 0)
                    {
						// Second lookup: an alternate code in ONEX.BARCODE. ExecuteScalar returns
						// null when no row matches, which leaves Goods 0.
						CMD.CommandText = "SELECT GOODS FROM ONEX.BARCODE WHERE CODE = @CODE;";
                        object _id = CMD.ExecuteScalar();
                        if (_id != null)
                            Goods = (int)_id;
                    }
                    // The last BarWeight characters carry the weight and the rest is the goods
                    // code. For example, with BarWeight 5, the code "1234500750" looks up goods
                    // "12345" with weight 750. The code must be longer than BarWeight so the goods
                    // part is not empty. A weight part that is not an integer leaves Weight 0 but
                    // keeps the goods.
                    if (Goods == 0 && Settings.BarWeight > 0) //Read Weight
                    {
                        if (code.Length > Settings.BarWeight)
                        {
                            // Each fallback adds its parameter under its own name because the
                            // reused command still holds the ones added before.
                            CMD.Parameters.AddWithValue("@WEIGHTCODE", code.Substring(0, code.Length - Settings.BarWeight));
                            CMD.CommandText = "SELECT ID FROM ONEX.GOODS WHERE CODE = @WEIGHTCODE;";
                            object _id = CMD.ExecuteScalar();
                            if (_id != null)
                            {
                                Goods = (int)_id;
                                int _w = 0;
                                if (int.TryParse(code.Substring(code.Length - Settings.BarWeight), out _w))
                                {
                                    TempGoods.Weight = _w;
                                }
                            }
                        }
                    }
                    // The last BarBatch characters are a batch code and the rest is the code of a
                    // goods with BATCH = 'Y'. For example, with BarBatch 3, "ABC1234B01" means
                    // goods "ABC1234" and batch "B01".
                    if (Goods == 0 && Settings.BarBatch > 0) //Read Batch = Y
                    {
                        if (code.Length > Settings.BarBatch)
                        {
                            string _code = code.Substring(0, code.Length - Settings.BarBatch);
                            CMD.Parameters.AddWithValue("@BATCHGOODSCODE", _code);
                            CMD.CommandText = "SELECT ID FROM ONEX.GOODS WHERE BATCH = 'Y' AND CODE = @BATCHGOODSCODE;";
                            object _id = CMD.ExecuteScalar();
                            if (_id != null)
                            {
                                Goods = (int)_id;
                                string _batch = code.Substring(code.Length - Settings.BarBatch);
                                CMD.Parameters.AddWithValue("@BATCHCODE", _batch);
                                CMD.CommandText = "SELECT ID FROM ONEX.BATCH WHERE GOODS = " + Goods.ToString() + " AND CODE = @BATCHCODE;";
                                _id = CMD.ExecuteScalar();
                                if (_id != null)
                                {
                                    Batch = (int)_id;
                                }
                                else
                                {
                                    // A goods found without a matching batch code is rejected, so
                                    // the throw below reports the whole scanned code.
                                    Goods = 0;
                                }
                            }
                        }
                    }
                    if (Goods == 0) 
                    {
                        throw new DorlenoException("Invalid Goods or Service Code !" + BaseObject.SL + code);
                    }
                }
                if (Goods > 0)
                {
                    // The dialog path has not opened a connection yet, so one is opened here.
                    if (!NewConnection)
                    {
                        Connection = ConnectionString.GetConnection();
                        NewConnection = true;
                    }
                    // ReadGoods throws for an unknown id, and the catch below reports that.
                    TempGoods.ReadGoods(Goods, G, Connection);
                    // For goods with batches, DEFBATCH is dropped: only a batch taken from the
                    // scanned code survives, otherwise BatchId 0 sends the user to the batch
                    // dialog.
                    if (TempGoods.HasBatches)
                    {
                        TempGoods.BatchId = 0;
						if (Batch > 0)
						{
                            TempGoods.BatchId = Batch;
						}
                    }
					if (TempGoods.IsValid)
                    {
                        if (TempGoods.IsActive)
                        {
                            // Turns a barcode weight into a count. For example, Weight 750 with
                            // CountFA 250 gives 3; 760 also gives 3 because integer division
                            // truncates.
                            if (TempGoods.IsCounted && TempGoods.Weight > 0)
                            {
                                if (Settings.CountFA > 0)
                                {
                                    TempGoods.Weight = TempGoods.Weight / Settings.CountFA;
                                }
                            }
                            // Schemes apply only to outward supplies whose document class is Regular.
                            // For all other documents the flag is cleared.
                            if (TempGoods.HasScheme && G.DocumentClass == DocumentClass.Regular && G.Document.DocumentType == DocumentType.SuppliesOutwards)
                            {
                                // Cleared first so that it becomes true again only if every scheme
                                // check below passes.
                                TempGoods.HasScheme = false;
                                // The scheme is looked up for the goods and the state of its
                                // location, then read for the document's card.
                                int SchemeId = EntityObjects.GetScheme(TempGoods.ID, InventoryLocation.GetState(TempGoods.Location), Connection);
                                if (SchemeId > 0) 
                                {
                                    SchemeObject S = new SchemeObject();
                                    S.ReadScheme(SchemeId, Connection, G.Card.ID);
                                    if (S.IsValid)
                                    {
                                        // BeginDate and EndDate are both inclusive bounds for the
                                        // document date.
                                        if (G.DocDate.Date.Value >= S.BeginDate)
                                        {
                                            if (G.DocDate.Date.Value <= S.EndDate)
                                            {
                                                TempGoods.SchemeId = SchemeId;
                                                TempGoods.CurrentScheme = S;
                                                TempGoods.HasScheme = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                TempGoods.HasScheme = false;
                            }
                            // Deposits are loaded only in New mode on outward supplies. An empty
                            // deposit list clears the flag.
                            if (TempGoods.HasDeposits && G.Mode == DocumentEditMode.New && G.Document.DocumentType == DocumentType.SuppliesOutwards)
                            {
                                TempGoods.Deposits = DepositObject.ReadDeposits(TempGoods.ID, Connection);
                                if (TempGoods.Deposits.Count == 0)
                                {
                                    TempGoods.HasDeposits = false;
                                }
                            }
                            else
                            {
                                TempGoods.HasDeposits = false;
                            }
                            // Charges go into the list created by the constructor. HasCharges is
                            // not cleared when none are found.
                            if (TempGoods.HasCharges)
                            {
                                ChargeObject.ReadCharges(TempGoods.ID, TempGoods.Charges, Connection);
                            }
                            // A batch is still needed. RetParams passes the goods' pricing and tax
                            // data along with the document so the dialog can show batches for this
                            // goods.
                            if (TempGoods.HasBatches && TempGoods.BatchId == 0)
                            {
                                TempGoods.BatchId = 0;
                                ReturnValue RetParams = new ReturnValue();
                                RetParams.Goods = TempGoods.ID;
                                RetParams.GoodsName = TempGoods.Name;
                                RetParams.Unit = TempGoods.Unit;
                                RetParams.Type = TempGoods.Type;
                                RetParams.PCT = TempGoods.PriceTable;
                                RetParams.Location = TempGoods.Location;
                                RetParams.MainTax = TempGoods.MainTax;
                                RetParams.Cess = TempGoods.Cess;
                                RetParams.SpecialCess = TempGoods.SpecialCess;
                                RetParams.TaxIncluded = TempGoods.IsTaxIncluded;
                                RetParams.SubDocument = G.SubDocument;
                                RetParams.GenBox = G;
                                // Same choice of dialog as for goods: GeneralSelection on the POS
                                // grid, BatchSelection otherwise.
                                if (Settings.IsPOS && G.MainGrid.UsePOS)
                                {
                                    RetParams.EntitySelectionBoxType = EntitySelectionBoxType.Batch;
                                    var W = new GeneralSelection(){ RetParams = RetParams, Owner = G.DashBoard.Owner };
                                    W.ShowDialog();
                                }
                                else
                                {
                                    var W = new BatchSelection(){ RetParams = RetParams, Owner = G.DashBoard.Owner };
                                    W.ShowDialog();
                                }
                                if (!RetParams.Cancelled)
                                {
                                    // For a repeated goods, the chosen batch is compared with the
                                    // batches on the other lines. Answering No cancels, which
                                    // leaves BatchId 0 and the object invalid. Only the first
                                    // match is checked.
                                    if (Repeated)
                                    {
                                        foreach (InvetoryObject Obj in G.MainList)
                                        {
                                            if (Obj != (InvetoryObject)G.MainGrid.GetCurrentDataObject())
                                            {
                                                if (Obj.HasGoods && Obj.Goods.HasBatches && Obj.Goods.Batch.ID == RetParams.ID)
                                                {
                                                    if (MessageBox.Show(Obj.Goods.Name + BaseObject.SL + "Batch : " + Obj.Goods.Batch.Name + BaseObject.SL + "This batch is already selected !" + BaseObject.SL + BaseObject.SL + "Select it again ?", "Select Batch", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                                                    {
                                                        RetParams.ID = 0;
                                                        RetParams.Cancelled = true;
                                                        break;
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // A cancelled batch choice leaves BatchId 0, so no batch is
                                    // read and done stays false.
                                    if (!RetParams.Cancelled)
									{
                                        TempGoods.BatchId = RetParams.ID;
									}
                                }
                            }
                            // ReadBatch throws "Invalid Batch !" for an unknown id, which the
                            // catch reports; it also applies location prices.
                            if (TempGoods.BatchId > 0)
                            {
                                BatchObject SelectedBatch = new BatchObject();
                                SelectedBatch.ReadBatch(TempGoods.ID, TempGoods.BatchId, TempGoods.Location, Connection);
                                if (SelectedBatch.IsValid)
                                {
                                    TempGoods.Batch = SelectedBatch;
                                    done = true;
                                }
                            }
                        }
                        else
                        {
                            // Inactive goods are refused with their name in the message.
                            throw new DorlenoException(TempGoods.Name + BaseObject.MSG + "is not enabled !");
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Every failure, whether from dialogs, lookups or reads, is shown here and not
                // rethrown; the caller sees only an invalid object.
                ExceptionMessage.ShowError(Ex, "Select Goods or Service");
            }
            finally
            {
                // Runs after success, cancel or error alike.
                ConnectionString.CloseConnection(Connection);
                // The quantity already used under the scheme is converted by the batch Conversion
                // (1 when there is no batch or Conversion is not positive) and taken off
                // MaxQuantity. For example, Used 24, Conversion 12 and MaxQuantity 10 give Used 2
                // and MaxQuantity 8; MaxQuantity 2 would drop to 0 and remove the scheme.
                if (TempGoods.HasScheme && TempGoods.CurrentScheme != null)
                {
                    if (TempGoods.CurrentScheme.Used > decimal.Zero)
                    {
                        TempGoods.CurrentScheme.Used = TempGoods.CurrentScheme.Used / (TempGoods.Batch != null && TempGoods.Batch.Conversion > decimal.Zero ? TempGoods.Batch.Conversion : decimal.One);
                        TempGoods.CurrentScheme.MaxQuantity -= TempGoods.CurrentScheme.Used;
                        if (TempGoods.CurrentScheme.MaxQuantity <= decimal.Zero)
                        {
                            TempGoods.SchemeId = 0;
                            TempGoods.CurrentScheme = null;
                            TempGoods.HasScheme = false;
                        }
                    }
                }
                // Overrides the true that ReadDataRow set, so IsValid reflects the whole
                // selection.
                TempGoods.IsValid = done;
            }
            return (TempGoods);
        }
        /// <summary>
        /// Reads the LONGTEXT of GOODSINFO for the current ID on its own connection. It returns an
        /// empty string when no row exists or on an error, after showing the error.
        /// </summary>
        public string GetDescription()
        {
            string Desc = "";
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand CMD = new SqlCommand("SELECT LONGTEXT FROM ONEX.GOODSINFO WHERE GOODS = " + ID.ToString() + ";", Connection);
                object O = CMD.ExecuteScalar();
                if (O != null)
                {
                    Desc = (string)O;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Description");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return (Desc);
        }
    }
    /// <summary>
    /// One batch of a goods, with dates, purchase and sale rates, stock at a location and any
    /// location-specific rates laid over them.
    /// </summary>
    public class BatchObject
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ManDate and ExpDate stay null when their columns are NULL on a new object.
        /// </summary>
        public DateTime? ManDate { get; set; }
        public DateTime? ExpDate { get; set; }
        /// <summary>
        /// GetGoodsObject divides the used scheme quantity by this when it is positive.
        /// </summary>
        public decimal Conversion { get; set; }
        public decimal PRate { get; set; }
        public decimal MRP { get; set; }
        public decimal CostRate { get; set; }
        /// <summary>
        /// Set by ReadDataRow to CostRate when that is positive, and to PRate otherwise.
        /// </summary>
        public decimal OldCostRate { get; set; }
        public decimal RateA { get; set; }
        public decimal RateB { get; set; }
        public decimal RateC { get; set; }
        public decimal RateD { get; set; }
        public int Goods { get; set; }
        public int Location { get; set; }
        public decimal Stock { get; set; }
        public int InvTrans { get; set; }
        public bool IsValid { get; set; }
        /// <summary>
        /// With Goods &gt; 0 the query returns the batch with id Batch, plus its stock for that
        /// goods and Location and INVTRANS 0. Otherwise it returns every batch used in transaction
        /// Trans through ONEX.INVTRANS, with the line id as INVTRANS and no ordering.
        /// </summary>
        public static string GetSql(int Goods = 0, int Batch = 0, int Location = 0, int Trans = 0)
        {
            string CMD = "";
            if (Goods > 0)
            {
                CMD = "SELECT 0 AS INVTRANS, ONEX.GETGOODSCBAL(" + Goods.ToString() + ", B.ID, " + Location.ToString() + ") AS STOCK, B.* FROM ONEX.BATCH AS B WHERE B.ID = " + Batch.ToString() + ";";
            }
            else
            {
                CMD = "SELECT N.ID AS INVTRANS, ONEX.GETGOODSCBAL(N.GOODS, N.BATCH, " + Location.ToString() + ") AS STOCK, B.* FROM ONEX.BATCH AS B INNER JOIN ONEX.INVTRANS AS N ON B.ID = N.BATCH WHERE N.TRANS = " + Trans.ToString() + ";";
            }
            return (CMD);
        }
        /// <summary>
        /// Stores the keys, reads exactly one batch row or throws, then lays location rates over
        /// the sale rates. The result is IsValid from ReadDataRow; the location-price result is not
        /// used.
        /// </summary>
        public bool ReadBatch(int goods, int batch, int location, SqlConnection Connection)
        {
            Goods = goods;
            ID = batch;
            Location = location;
            IsValid = false;
            SqlCommand CMD = new SqlCommand(GetSql(Goods, ID, Location, 0), Connection);
            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(CMD);
            DA.Fill(DS, "T");
            if (DS.Tables["T"].Rows.Count == 1)
            {
                ReadDataRow(DS.Tables["T"].Rows[0]);
                // Must run after ReadDataRow so that location rates replace the batch's sale rates
                // rather than being overwritten by them.
                ReadLocationPrice(goods, location, Connection);
            }
            else
            {
                throw new DorlenoException("Invalid Batch !");
            }
            return (IsValid);
        }
        /// <summary>
        /// Async form of ReadBatch with the same order of steps.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ReadBatchAsync(int goods, int batch, int location, SqlConnection Connection)
        {
            Goods = goods;
            ID = batch;
            Location = location;
            IsValid = false;
            DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand(GetSql(Goods, ID, Location, 0), Connection)));
            if (T.Rows.Count == 1)
            {
                ReadDataRow(T.Rows[0]);
                await ReadLocationPriceAsync(goods, location, Connection);
            }
            else
            {
                throw new DorlenoException("Invalid Batch !");
            }
            return IsValid;
        }
        /// <summary>
        /// Copies one batch row into the properties. NULL dates keep their previous value, and a
        /// NULL stock leaves Stock unchanged.
        /// </summary>
        public void ReadDataRow(DataRow R)
        {
            ID = (int)R["ID"];
            Name = (string)R["NAME"];
            if (R["MANDATE"] != DBNull.Value)
            {
                ManDate = (DateTime)R["MANDATE"];
            }
            if (R["EXPDATE"] != DBNull.Value)
            {
                ExpDate = (DateTime)R["EXPDATE"];
            }
            Conversion = (decimal)R["CONVERSION"];
            PRate = (decimal)R["PRATE"];
            MRP = (decimal)R["MRP"];
            CostRate = (decimal)R["COSTRATE"];
            // For example, CostRate 0 with PRate 45.50 gives OldCostRate 45.50.
            OldCostRate = CostRate > decimal.Zero ? CostRate : PRate;
            RateA = (decimal)R["SRATEA"];
            RateB = (decimal)R["SRATEB"];
            RateC = (decimal)R["SRATEC"];
            RateD = (decimal)R["SRATED"];
            InvTrans = (int)R["INVTRANS"];
            if (R["STOCK"] != DBNull.Value)
            {
                Stock = (decimal)R["STOCK"];
            }
            IsValid = true;
        }
        /// <summary>
        /// When Settings.LPrice is on, reads ONEX.LOCPRICE for the location and goods, not the
        /// batch, so every batch of a goods gets the same overrides. Exactly one row is needed,
        /// otherwise nothing changes. The optional transaction is attached to the command, and
        /// errors are shown rather than thrown.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ReadLocationPriceAsync(int goods, int location, SqlConnection connection, SqlTransaction ReadTransaction = null)
		{
            bool done = false;
			if (Settings.LPrice)
			{
				try
				{
                    SqlCommand CMD = new SqlCommand("SELECT * FROM ONEX.LOCPRICE WHERE LOCATION = " + location.ToString() + " AND GOODS = " + goods.ToString(), connection);
                    if (ReadTransaction != null)
                    {
                        CMD.Transaction = ReadTransaction;
                    }
                    System.Data.DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(CMD));
                    if (T.Rows.Count == 1)
					{
                        // Only positive rates replace the batch rates, and RateD is never touched.
                        // For example, SRATEA 0 and SRATEB 120 keep the batch's RateA and set
                        // RateB to 120.
                        if ((decimal)T.Rows[0]["SRATEA"] > decimal.Zero)
                        {
                            RateA = (decimal)T.Rows[0]["SRATEA"];
                        }
                        if ((decimal)T.Rows[0]["SRATEB"] > decimal.Zero)
						{
                            RateB = (decimal)T.Rows[0]["SRATEB"];
						}
                        if ((decimal)T.Rows[0]["SRATEC"] > decimal.Zero)
						{
                            RateC = (decimal)T.Rows[0]["SRATEC"];
						}
                    }
				}
				catch (Exception Ex)
				{
                    ExceptionMessage.ShowError(Ex, "Location Price");
                    done = false;
				}
			}
            return done;
		}
        /// <summary>
        /// Same overlay as ReadLocationPriceAsync, without a transaction and with a DataSet fill.
        /// </summary>
        public bool ReadLocationPrice(int goods, int location, SqlConnection connection)
        {
            bool done = false;
            if (Settings.LPrice)
            {
                try
                {
                    SqlDataAdapter DA = new SqlDataAdapter(new SqlCommand("SELECT * FROM ONEX.LOCPRICE WHERE LOCATION = " + location.ToString() + " AND GOODS = " + goods.ToString(), connection));
                    DataSet DS = new DataSet();
                    DA.Fill(DS, "T");
                    DataTable T = DS.Tables["T"];
                    if (T.Rows.Count == 1)
                    {
                        if ((decimal)T.Rows[0]["SRATEA"] > decimal.Zero)
                        {
                            RateA = (decimal)T.Rows[0]["SRATEA"];
                        }
                        if ((decimal)T.Rows[0]["SRATEB"] > decimal.Zero)
                        {
                            RateB = (decimal)T.Rows[0]["SRATEB"];
                        }
                        if ((decimal)T.Rows[0]["SRATEC"] > decimal.Zero)
                        {
                            RateC = (decimal)T.Rows[0]["SRATEC"];
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Location Price");
                    done = false;
                }
            }
            return done;
        }
    }
    /// <summary>
    /// One item under a goods that has items, tied to an inventory line through InvTrans.
    /// </summary>
    public class ItemObject
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Defaults to "N" and is not read from the row.
        /// </summary>
        public string Counted { get; set; } = "N";
        public int InvTrans { get; set; }
        /// <summary>
        /// Reads one ONEX.ITEM row by id with INVTRANS 0, throwing DorlenoException unless exactly
        /// one row comes back.
        /// </summary>
        public void ReadItem(int item, SqlConnection Connection)
        {
            ID = item;
            SqlCommand CMD = new SqlCommand("SELECT 0 AS INVTRANS, ITEM.* FROM ONEX.ITEM WHERE ITEM.ID = " + ID.ToString() + ";", Connection);
            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(CMD);
            DA.Fill(DS, "T");
            if (DS.Tables["T"].Rows.Count == 1)
            {
                ReadDataRow(DS.Tables["T"].Rows[0]);
            }
            else
            {
                throw new DorlenoException("Invalid Unit !");
            }
        }
        /// <summary>
        /// Sets only ID, Name and InvTrans; Code and Counted keep their current values.
        /// </summary>
        public void ReadDataRow(DataRow R)
        {
            ID = (int)R["ID"];
            Name = (string)R["NAME"];
            InvTrans = (int)R["INVTRANS"];
        }
        /// <summary>
        /// Builds a five-column table with one row per item of every line that has goods with
        /// items. SNO ties each row to its line, and TRANS, INVENTORY and INVTRANS are 0. For
        /// example, line SNO 3 with two items gives two rows with SNO 3. An empty MainList gives an
        /// empty table with the columns.
        /// </summary>
        public static DataTable GetTable(GenBox G)
        {
            DataTable T = new DataTable();
            DataColumn C = new DataColumn("SNO", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("TRANS", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("INVENTORY", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("INVTRANS", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("ITEM", typeof(int));
            T.Columns.Add(C);
            foreach (InvetoryObject I in G.MainList)
            {
                if (I.HasGoods && I.Goods.HasItems)
                {
                    foreach (var Itm in I.Goods.Items)
                    {
                        DataRow R = T.NewRow();
                        R["SNO"] = I.SNO;
                        R["TRANS"] = 0;
                        R["INVENTORY"] = 0;
                        R["INVTRANS"] = 0;
                        R["ITEM"] = Itm.ID;
                        T.Rows.Add(R);
                    }
                }
            }
            return (T);
        }
    }

    /// <summary>
    /// Line breaks for the messages built in GoodsObject: MSG parts a name from the words about
    /// it, SL starts a new line.
    /// </summary>
    public static class BaseObject
    {
        public const string MSG = "\n";
        public const string SL = "\n";
    }
}
