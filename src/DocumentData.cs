/*
 * Loads one stored transaction, identified by ID, into DataTables and resolves lookup objects from
 * its columns, then derives code strings and flags from the loaded rows. ReadDataAsync must run
 * first, because the row properties and the flags built on them read row 0 of TRANS or TRANSINFO.
 * Loading runs in a fixed order on one connection and one command: TRANS, then TRANSINFO with an
 * optional DESPATCH row, then TRANSCOMM and FINTRANS, and for most documents INVTRANS with the
 * GSTTRANS tax amounts spread into extra per-tax columns. Any failure is shown through
 * ExceptionMessage and leaves IsValid false.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class DocumentData
    {
        public int ID;
        /// <summary>
        /// When true, ReadDataAsync also resolves Transporter and VehicleType from the TRANSINFO
        /// row.
        /// </summary>
        public bool IsEwayBill;
        public Document Document = null;
        public InventoryLocation InventoryLocation = null;
        public SupplyType SupplyType = null;
        public State State = null;
        public State ShipState = null;
        public State DespatchState = null;
        public Country Country = null;
        public Transport Transporter = null;
        public VehicleType VehicleType = null;
        /// <summary>
        /// Each table holds the result of one query in ReadDataAsync and stays null until that
        /// query runs; INVTRANS and GSTTRANS also stay null for documents whose DType is REC, PAY
        /// or JOU.
        /// </summary>
        public DataTable TRANS = null;
        public DataTable TRANSINFO = null;
        public DataTable TRANSCOMM = null;
        public DataTable FINTRANS = null;
        public DataTable INVTRANS = null;
        public DataTable GSTTRANS = null;
        public DataTable DESPATCH = null;
        /// <summary>
        /// Set true only after every step of ReadDataAsync completes, and reset to false at the
        /// start of each call.
        /// </summary>
        public bool IsValid = false;

        /// <summary>
        /// Throws if TRANS is null or empty, so use it only after a successful ReadDataAsync, which
        /// requires exactly one header row.
        /// </summary>
        public DataRow TransRow
        {
            get
            {
                return TRANS.Rows[0];
            }
        }
        public DataRow TransInfoRow
        {
            get
            {
                return TRANSINFO.Rows[0];
            }
        }
        /// <summary>
        /// Returns null when TRANSCOMM is missing and also when it holds zero rows or more than
        /// one, so callers test for null.
        /// </summary>
        public DataRow TransCommRow
        {
            get
            {
                if ((TRANSCOMM != null) && (TRANSCOMM.Rows.Count == 1))
                {
                    return TRANSCOMM.Rows[0];
                }
                return null;
            }
        }
        /// <summary>
        /// Same null rule as TransCommRow; DESPATCH is only loaded when the TRANSINFO row has a
        /// DESPATCH value above zero.
        /// </summary>
        public DataRow DespatchRow
        {
            get
            {
                if ((DESPATCH != null) && (DESPATCH.Rows.Count == 1))
                {
                    return DESPATCH.Rows[0];
                }
                return null;
            }
        }
        /// <summary>
        /// Needs SupplyType, which ReadDataAsync resolves from the header row; its ID is cast
        /// straight to the enum.
        /// </summary>
        public SupplyTypeID SupplyTypeID
        {
            get
            {
                return (SupplyTypeID)SupplyType.ID;
            }
        }
        /// <summary>
        /// The cast requires REGISTERED to hold a non-null string, and only an exact "Y" counts,
        /// because the value is not trimmed.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                return ((string)TransRow["REGISTERED"] == "Y") ? true : false;
            }
        }
        public DocumentType DocumentType
        {
            get
            {
                return Document.DocumentType;
            }
        }
        public bool IsZeroRated
        {
            get
            {
                return ((string)TransRow["ZERORATE"] == "Y") ? true : false;
            }
        }
        /// <summary>
        /// PARTYTYPE is trimmed before the lookup, so trailing spaces do not change the dealer
        /// type.
        /// </summary>
        public DealerType DealerType
        {
            get
            {
                return PartyType.GetDealerType(((string)TransRow["PARTYTYPE"]).Trim());
            }
        }
        /// <summary>
        /// Trimmed before comparing, so "Y " counts as true here, unlike IsRegistered and
        /// IsZeroRated.
        /// </summary>
        public bool IsRCM
        {
            get
            {
                return (((string)TransRow["RCM"]).Trim() == "Y") ? true : false;
            }
        }
        /// <summary>
        /// Returns an empty string, never null, when there is no single TRANSCOMM row or its IRN is
        /// DBNull.
        /// </summary>
        public string IRN
        {
            get
            {
                string IRN = "";
                if (TransCommRow != null && TransCommRow["IRN"] != System.DBNull.Value)
                {
                    IRN = (string)TransCommRow["IRN"];
                }
                return IRN;
            }
        }
        /// <summary>
        /// Same empty-string fallback as IRN, applied to the EWBNO column.
        /// </summary>
        public string EwbNo
        {
            get
            {
                string EwbNo = "";
                if (TransCommRow != null && TransCommRow["EWBNO"] != System.DBNull.Value)
                {
                    EwbNo = (string)TransCommRow["EWBNO"];
                }
                return EwbNo;
            }
        }

        /// <summary>
        /// Only stores the key and the e-way bill flag; nothing is read until ReadDataAsync.
        /// </summary>
        public DocumentData(int id, bool isEwayBill = false)
        {
            ID = id;
            IsEwayBill = isEwayBill;
        }

        /// <summary>
        /// Export documents choose only on zero rating: zero-rated gives "EXPWOP", otherwise
        /// "EXPWP". Other documents start at "B2C" and apply three checks in order, each later
        /// match overriding the earlier: registered gives "B2B", SEZ gives "SEZWOP" or "SEZWP", and
        /// a Deemed_Export dealer gives "DEXP". For example a registered SEZ party that is not
        /// zero-rated ends as "SEZWP", and the same party with dealer type Deemed_Export ends as
        /// "DEXP".
        /// </summary>
        public string GetSupplyType()
        {
            string STYPE = "B2C";
            if (SupplyTypeID == SupplyTypeID.EXPORT)
            {
                STYPE = IsZeroRated ? "EXPWOP" : "EXPWP";
            }
            else
            {
                if (IsRegistered) STYPE = "B2B";
                if (SupplyTypeID == SupplyTypeID.SEZ) STYPE = IsZeroRated ? "SEZWOP" : "SEZWP";
                if (DealerType == DealerType.Deemed_Export) STYPE = "DEXP";
            }
            return STYPE;
        }

        /// <summary>
        /// Maps three document types to "INV", "CRN" and "DBN"; any other type returns an empty
        /// string.
        /// </summary>
        public string GetDocumentType()
        {
            string DOCTYPE = "";
            if (DocumentType == DocumentType.SuppliesOutwards) DOCTYPE = "INV";
            if (DocumentType == DocumentType.CreditNoteOutwards) DOCTYPE = "CRN";
            if (DocumentType == DocumentType.DebitNoteOutwards) DOCTYPE = "DBN";
            return DOCTYPE;
        }

        public string GetErrorMsg()
        {
            return "Could not read data !\n" + "Document might have been altered or deleted.";
        }

        /// <summary>
        /// Exceptions are caught and shown here rather than thrown, so a false result is the only
        /// failure signal to the caller. Tables filled before a failure stay set.
        /// </summary>
        public async Task<bool> ReadDataAsync()
        {
            IsValid = false;
            SqlConnection Connection = null;
            try
            {
                // The same connection and command serve every query below; the finally block
                // closes the connection whether or not a step fails.
                Connection = await ConnectionString.GetConnectionAsync();

                string Query = "SELECT T.DOCUMENT, T.LOCATION, T.TILL, T.DATE, T.NUMBER, T.MISSING, T.REFUND, T.SUPPLYTYPE, T.INVOICETYPE, A.NAME AS PARTY, A.PARTYTYPE, ONEX.GETPEOPLE(T.PEOPLE) AS CASHCUSTOMER, ONEX.GETENTITY('S', T.SALESMAN) AS SALESMANNAME, ONEX.GETENTITY('R', T.ROUTE) AS ROUTENAME, ONEX.GETENTITY('C', T.CARDHOLDER) AS CARDCODE, ONEX.GETENTITY('D', T.CONSULTANT) AS CONSULTANTNAME, ONEX.GETENTITY('J', T.JOBWORK) AS JOBWORKNAME, ONEX.GETENTITY('W', T.WORKORDER) AS WORKORDERNAME, ONEX.GETENTITY('P', T.PROJECT) AS PROJECTNAME, ONEX.GETENTITY('B', T.BOM) AS BOMNAME, ONEX.GETENTITY('M', T.MOVEMENTTYPE) AS MOVEMENTTYPENAME, ONEX.GETENTITY('N', T.NOTEREASON) AS NOTEREASONNAME, T.TAXABLE, T.AMOUNTPOST, T.TAXPOST, T.REVISED, T.REGISTERED, T.COMPOSIT, T.TOURIST, T.ZERORATE, T.EXEMPT, T.RCM, T.TIN, T.STATE, T.COUNTRY, ONEX.GETCOUNTRY(T.COUNTRY) AS COUNTRYNAME, ONEX.GETDOCAMOUNT(T.ID) AS AMOUNT, T.RECEIVED, T.NAME, ONEX.DOCTYPE(T.INVOICETYPE) AS DOCTYPE FROM ONEX.TRANS AS T INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID WHERE T.ID = @ID;";
                SqlCommand Command = new SqlCommand(Query, Connection);
                // @ID is added once and reused by every later query, which only changes
                // CommandText.
                Command.Parameters.AddWithValue("@ID", ID);
                TRANS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // Exactly one header row is required; zero rows or several abort the whole load
                // through the catch block.
                if (TRANS.Rows.Count == 1)
                {
                    DataRow dr = TRANS.Rows[0];
                    Document = Document.GetDocument((int)dr["DOCUMENT"]);
                    InventoryLocation = InventoryLocation.GetInventoryLocation((int)dr["LOCATION"]);
                    SupplyType = SupplyType.GetSupplyTypeObject((int)dr["SUPPLYTYPE"]);
                    // The local int named State hides the type name in this block, which is why
                    // the type is reached as Dorleno.State and the property as this.State. A value
                    // of zero or less leaves the State property null.
                    int State = (int)dr["STATE"];
                    if (State > 0)
                    {
                        this.State = Dorleno.State.GetState(State);
                    }
                    // The country lookup runs only for exports and reuses the open connection.
                    if (SupplyTypeID == SupplyTypeID.EXPORT)
                    {
                        Country = Country.GetCountry((int)dr["COUNTRY"], Connection, null);
                    }
                }
                else
                {
                    throw new DorlenoException(GetErrorMsg());
                }

                // TRANSINFO must also return exactly one row, otherwise the load fails at the
                // matching else.
                Query = "SELECT *, ONEX.GETUSERNAME(ONEX.GETOPERATOR(CSESSION)) AS USERNAME, ONEX.GETCOUNTRY(SHIPCOUNTRY) AS COUNTRYNAME, ONEX.VEHTYPE(VEHICLETYPE) AS VEHTYPE FROM ONEX.TRANSINFO WHERE TRANS = @ID;";
                Command.CommandText = Query;
                TRANSINFO = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                if (TRANSINFO.Rows.Count == 1)
                {
                    DataRow dr = TRANSINFO.Rows[0];
                    int State = (int)dr["SHIPSTATE"];
                    if (State > 0)
                    {
                        ShipState = Dorleno.State.GetState(State);
                    }
                    // The TRANSPORTER and VEHICLETYPE columns are cast to int, and are only read
                    // when IsEwayBill is set.
                    if (IsEwayBill)
                    {
                        Transporter = Transport.GetTransporter((int)dr["TRANSPORTER"]);
                        VehicleType = Dorleno.VehicleType.GetVehicleType((int)dr["VEHICLETYPE"]);
                    }
                    int Despatch = (int)dr["DESPATCH"];
                    if (Despatch > 0)
                    {
                        Query = "SELECT * FROM ONEX.DESPATCH WHERE ID = @DESPATCH;";
                        Command.CommandText = Query;
                        // The added parameter stays on the shared command; the later queries do
                        // not reference it.
                        Command.Parameters.AddWithValue("@DESPATCH", Despatch);
                        DESPATCH = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        // A despatch key that finds no single row is treated as a failed load, not
                        // as an absent despatch.
                        if (DESPATCH.Rows.Count == 1)
                        {
                            dr = DESPATCH.Rows[0];
                            State = (int)dr["STATE"];
                            if (State > 0)
                            {
                                DespatchState = Dorleno.State.GetState(State);
                            }
                        }
                        else
                        {
                            throw new DorlenoException(GetErrorMsg());
                        }
                    }
                }
                else
                {
                    throw new DorlenoException(GetErrorMsg());
                }

                Query = "SELECT * FROM ONEX.TRANSCOMM WHERE TRANS = @ID;";
                Command.CommandText = Query;
                // TRANSCOMM may return any number of rows; no count check is made here, and
                // TransCommRow copes with the count.
                TRANSCOMM = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                Query = "SELECT F.*, A.NAME AS ACCOUNTNAME FROM ONEX.FINTRANS AS F INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID WHERE F.TRANS = @ID;";
                Command.CommandText = Query;
                FINTRANS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                // Documents whose DType is REC, PAY or JOU skip the inventory and GST queries,
                // leaving INVTRANS and GSTTRANS null.
                if ((Document.DType != "REC") && (Document.DType != "PAY") && (Document.DType != "JOU"))
                {
                    Query = "SELECT I.ID, I.SNO, G.NAME AS NAME, G.CODE AS CODE, G.TYPE AS GS, ONEX.GETGOODSHSNCODE(G.ID) AS HSN, IIF(I.DIVISION = 'Y', U.DIVISION, U.UNIT) UNIT, Q.UNIT AS UQC, IIF(I.DIVISION = 'Y', I.QUANTITY, I.QUANTITY / (IIF(B.CONVERSION > 0, B.CONVERSION, 1))) AS QUANTITY, I.FREE, M.RATE AS GST, IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0) AS AMOUNT, IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0) DISCOUNT, IIF(I.TAXPOSTED = 'Y', I.TAXABLE, 0) TAXABLE, IIF(I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y', I.NET, 0) AS NET, I.DEFAULTCESS, I.STATECESS, I.NONADVOLCESS, I.TAXED, I.TAXPOSTED, B.NAME AS BATCH, B.MANDATE, B.EXPDATE FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID LEFT OUTER JOIN ONEX.MAINTAX AS M ON I.MAINTAX = M.ID LEFT OUTER JOIN ONEX.UQC AS Q ON U.UQC = Q.ID WHERE I.TRANS = @ID ORDER BY I.SNO;";
                    Command.CommandText = Query;
                    INVTRANS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    // TAXTOTAL, plus one amount column and one "_P" rate column per configured tax
                    // type, are added empty; they are filled from GSTTRANS below, and a line with
                    // no matching GST row keeps DBNull in them.
                    DataColumn DC = new DataColumn("TAXTOTAL", typeof(decimal));
                    INVTRANS.Columns.Add(DC);
                    foreach (TaxType TAXTYPE in Settings.TaxSystem.TaxTypes)
                    {
                        DC = new DataColumn(TAXTYPE.ColumnName, typeof(decimal));
                        INVTRANS.Columns.Add(DC);
                        DC = new DataColumn(TAXTYPE.ColumnName + "_P", typeof(decimal));
                        INVTRANS.Columns.Add(DC);
                    }

                    Query = "SELECT * FROM ONEX.GSTTRANS WHERE TRANS = @ID;";
                    Command.CommandText = Query;
                    GSTTRANS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    // Each GST row is matched by its INVTRANS value to a line ID, and only lines
                    // whose TAXED is "Y" receive values; rows with an unrecognised tax type are
                    // skipped. Example: a line with two GST rows of tax 9.00 each at rate 9 gets
                    // 9.00 in each tax column, 9 in each "_P" column and TAXTOTAL 18.00.
                    foreach (DataRow dr in GSTTRANS.Rows)
                    {
                        int INVTRANSID = (int)dr["INVTRANS"];
                        TaxType TAXTYPE = TaxType.GetTaxType((int)dr["TAXTYPE"]);
                        if (TAXTYPE != null)
                        {
                            foreach (DataRow DR in INVTRANS.Rows)
                            {
                                if (((int)DR["ID"] == INVTRANSID) && ((string)DR["TAXED"] == "Y"))
                                {
                                    DR[TAXTYPE.ColumnName] = (decimal)dr["TAX"];
                                    // TAXTOTAL starts as DBNull, so it is set to zero before the
                                    // first addition; the decimal cast on the next line would fail
                                    // otherwise.
                                    if (DR["TAXTOTAL"] == System.DBNull.Value)
                                    {
                                        DR["TAXTOTAL"] = 0;
                                    }
                                    DR["TAXTOTAL"] = (decimal)DR["TAXTOTAL"] + (decimal)dr["TAX"];
                                    DR[TAXTYPE.ColumnName + "_P"] = (decimal)dr["RATE"];
                                    // Only the first matching line is updated for each GST row.
                                    break;
                                }
                            }
                        }
                    }
                }
                // Reached only when every step above succeeded.
                IsValid = true;
            }
            catch (System.Exception Error)
            {
                IsValid = false;
                ExceptionMessage.ShowError(Error, GetErrorMsg());
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return IsValid;
        }
    }
}
