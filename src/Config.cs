/*
 * Loads configuration and reference data from the ONEX tables over a SqlConnection into plain
 * objects and into the shared static Settings. GoodsSetting is filled by reflection from
 * property-and-value rows. FinancialYear loads the years and then sets the Settings date range,
 * current year and lock flag. Country, State and SaleRates read fixed rows and throw
 * DorlenoException when the row count is not what they expect. Document loads the document types,
 * maps each three-letter code to a DocumentType and its derivation targets, and converts codes to
 * and from enums, labels and a WPF legend. The lookups (GetFinancialYear, GetSaleRate,
 * GetDocument, GetIndex) read Settings.FinYears, Settings.SellingRates and Settings.Documents, so
 * those must be loaded before the lookups are used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data.Common;
using System.Buffers.Text;

namespace Dorleno
{
    /// <summary>The Goods Setting class</summary>
    public class GoodsSetting
    {
        /// <summary>The type of goods</summary>
        public string Type { get; set; }
        /// <summary>The goods type</summary>
        public string GoodsType { get; set; }
        /// <summary>The unit</summary>
        public int Unit { get; set; }
        /// <summary>Is batch maintained</summary>
        public bool Batch { get; set; }
        /// <summary>Is item maintained</summary>
        public bool Item { get; set; }
        /// <summary>Is inventory maintained</summary>
        public bool Inventory { get; set; }
        /// <summary>Is tax inclusive</summary>
        public bool TaxIncluded { get; set; }
        /// <summary>Is edit permitted</summary>
        public bool EditIT { get; set; }
        /// <summary>Is fraction allowed</summary>
        public bool AllowFraction { get; set; }
        /// <summary>The HSN number</summary>
        public int HSN { get; set; }
        /// <summary>The main tax</summary>
        public int MainTax { get; set; }
        /// <summary>The price table</summary>
        public int PriceTable { get; set; }
        /// <summary>The account set</summary>
        public int AccountSet { get; set; }
        /// <summary>The decimals</summary>
        public int Decimals { get; set; }
        /// <summary>The valuation</summary>
        public string Valuation { get; set; }
        /// <summary>Opening inventory a break up</summary>
        public bool OBBreakUp { get; set; }

        /// <summary>
        /// Gets a new Goods Setting instance.
        /// </summary>
        /// <param name="Connection">The connection</param>
        /// <returns>The Goods Setting instance</returns>
        public static GoodsSetting GetGoodsSetting(SqlConnection Connection)
        {
            // Each GOODSSETTING row holds a property name in PROPERTY, a type code in TYPE and its
            // value in the column that matches the code. A property with no row keeps its default
            // (null, 0 or false), and when two rows name the same property the later row wins.
            GoodsSetting GS = new GoodsSetting();
            SqlCommand Read = new SqlCommand("SELECT * FROM ONEX.GOODSSETTING", Connection);
            DataSet GSdata = new DataSet();
            var gd = new SqlDataAdapter(Read); gd.Fill(GSdata, "T");
            foreach (DataRow R in GSdata.Tables["T"].Rows)
            {
                // GetProperty matches case-sensitively by default, so PROPERTY must equal the
                // property name exactly, e.g. "HSN" and not "Hsn". Rows that match no public
                // property return null here and are skipped.
                PropertyInfo P = typeof(GoodsSetting).GetProperty((string)R["PROPERTY"]);
                if (P != null)
                {
                    // Invoke does not convert the value to the property's type, so each row's TYPE
                    // must match its property: "I" for int properties, "B" for bool, "S" or "C"
                    // for string.
                    MethodInfo M = P.SetMethod;
                    switch (R["TYPE"].ToString())
                    {
                        case "C":
                            // "C" and "S" both produce strings, but they read different columns:
                            // CHARVALUE and STRINGVALUE.
                            M.Invoke(GS, new object[] { R["CHARVALUE"].ToString() });
                            break;
                        case "S":
                            M.Invoke(GS, new object[] { R["STRINGVALUE"].ToString() });
                            break;
                        case "I":
                            // This is an unboxing cast, so it throws InvalidCastException when
                            // INTEGERVALUE is DBNull or is stored as a different numeric type.
                            M.Invoke(GS, new object[] { (int)R["INTEGERVALUE"] });
                            break;
                        case "M":
                            M.Invoke(GS, new object[] { (decimal)R["DECIMALVALUE"] });
                            break;
                        case "D":
                            // The date case is the only one that checks for DBNull; a null column
                            // passes null to the setter instead of failing the cast.
                            if (R["DATETIMEVALUE"] != DBNull.Value)
                                M.Invoke(GS, new object[] { (DateTime)R["DATETIMEVALUE"] });
                            else
                                M.Invoke(GS, new object[] { null });
                            break;
                        case "B":
                            // The flag is compared as text. Only "Y" gives true; "N", any other
                            // text, or DBNull (whose ToString is empty) gives false.
                            M.Invoke(GS, new object[] { R["BOOLEANVALUE"].ToString() == "Y" ? true : false });
                            break;
                    }
                }
            }
            return GS;
        }
    }

    /// <summary>The financial year class</summary>
    public class FinancialYear
    {
        /// <summary>The ID</summary>
        public int ID { get; set; }
        /// <summary>The start date</summary>
        public DateTime StartDate { get; set; }
        /// <summary>The end date</summary>
        public DateTime EndDate { get; set; }
        /// <summary>The locked status</summary>
        public string Locked { get; set; }
        /// <summary>The display name in UI</summary>
        public string DisplayName { get { return StartDate.ToLongDateString() + " - " + EndDate.ToLongDateString() + (Locked == "Y" ? " (Locked)" : ""); } }

        /// <summary>
        /// Gets a list of financial years.
        /// </summary>
        /// <param name="Connection">The connection</param>
        /// <param name="FinYears">The list of financial year instances</param>
        /// <param name="BootStrap">Is during bootstrap process</param>
        public static void GetFinYears(SqlConnection Connection, List<FinancialYear> FinYears, bool BootStrap = false)
        {
            // 0 means "not yet set" for the smallest ID, so the first row seeds it. The largest ID
            // starts at 0 so that Math.Max takes the first positive ID.
            int SmallestFinYearId = 0, LargestFinYearId = 0;
            bool Found = false;

            // The caller's list is cleared first, so a reload replaces the years instead of
            // appending duplicates.
            FinYears.Clear();
            SqlCommand Read = new SqlCommand("SELECT * FROM ONEX.FINYEAR ORDER BY ID;", Connection);
            DataSet FYdata = new DataSet();
            // Fill creates table "T" in a new DataSet, so only this query's rows are read.
            var fd = new SqlDataAdapter(Read); fd.Fill(FYdata, "T");
            foreach (DataRow R in FYdata.Tables["T"].Rows)
            {
                FinancialYear FinYear = new FinancialYear();
                // These are direct casts, so a NULL in ID, STARTDATE, ENDDATE or LOCKED throws
                // InvalidCastException.
                FinYear.ID = (int)R["ID"];
                FinYear.StartDate = (DateTime)R["STARTDATE"];
                FinYear.EndDate = (DateTime)R["ENDDATE"];
                FinYear.Locked = (string)R["LOCKED"];
                FinYears.Add(FinYear);
                // Because the query orders by ID, the first row is already the smallest, and
                // Math.Min keeps the value correct anyway. Example: IDs 3, 4, 5 give smallest 3
                // and largest 5.
                if (SmallestFinYearId == 0)
                    SmallestFinYearId = FinYear.ID;
                else
                    SmallestFinYearId = Math.Min(SmallestFinYearId, FinYear.ID);

                // Found records whether the year already selected in Settings.FinYear is still
                // present in the table.
                if (FinYear.ID == Settings.FinYear)
                    Found = true;

                LargestFinYearId = Math.Max(LargestFinYearId, FinYear.ID);
            }

            // An unknown selection is reset to 0, and a 0 selection falls back to the latest year.
            // Example: years 3, 4, 5 with Settings.FinYear 7 give Found false, then 0, then 5.
            if (!Found)
                Settings.FinYear = 0;
            if (Settings.FinYear == 0)
                Settings.FinYear = LargestFinYearId;

            // GetFinancialYear searches Settings.FinYears, not the FinYears parameter, so that
            // list must already hold the loaded years. If the table has no rows, the lookup
            // returns null and reading StartDate throws NullReferenceException.
            Settings.StartAllDate = GetFinancialYear(SmallestFinYearId).StartDate;
            Settings.EndAllDate = GetFinancialYear(LargestFinYearId).EndDate;

            // StartDate and EndDate cover the current year only. StartAllDate and EndAllDate span
            // from the first day of the smallest-ID year to the last day of the largest-ID year.
            Settings.StartDate = GetCurrentFinancialYear().StartDate;
            Settings.EndDate = GetCurrentFinancialYear().EndDate;

            // Only a LOCKED value of "Y" marks the current year as locked; any other value leaves
            // it open.
            Settings.Locked = GetCurrentFinancialYear().Locked == "Y" ? true : false;

            // Settings.GetToday(Connection) runs only when BootStrap is true. Ordinary reloads of
            // the years skip it.
            if (BootStrap) Settings.GetToday(Connection);
        }

        /// <summary>
        /// Gets the financial year instance.
        /// </summary>
        /// <param name="ID">The ID</param>
        /// <returns>The financial year instance</returns>
        public static FinancialYear GetFinancialYear(int ID)
        {
            // This is a linear search of Settings.FinYears. It returns null for an ID that is not
            // present, and callers that read members of the result must handle that.
            foreach (FinancialYear FY in Settings.FinYears) if (FY.ID == ID) return FY;
            return null;
        }

        /// <summary>
        /// Gets the current financial year instance.
        /// </summary>
        public static FinancialYear GetCurrentFinancialYear()
        {
            // Returns null when Settings.FinYear matches no loaded year, for example before
            // GetFinYears has run.
            return GetFinancialYear(Settings.FinYear);
        }
    }

    /// <summary>The country class</summary>
    public class Country
    {
        /// <summary>The ID</summary>
        public int ID { get; set; }
        /// <summary>The name</summary>
        public string Name { get; set; }
        /// <summary>The LCID</summary>
        public string LCID { get; set; }
        /// <summary>The ISO three-letter code</summary>
        public string ISOThreeCode { get; set; }
        /// <summary>The ISO two-letter code</summary>
        public string ISOTwoCode { get; set; }
        /// <summary>The country type ID</summary>
        public int CountryTypeID { get; set; }
        /// <summary>The country type</summary>
        public string CountryType { get; set; }
        /// <summary>The state type ID</summary>
        public int StateTypeID { get; set; }
        /// <summary>The state type</summary>
        public string StateType { get; set; }
        /// <summary>The tax system</summary>
        public string TaxSystem { get; set; }
        /// <summary>Check TIN format?</summary>
        public bool TINFormatCheck { get; set; }
        /// <summary>The TIN name</summary>
        public string TINName { get; set; }
        /// <summary>The currency name</summary>
        public string CurrencyName { get; set; }
        /// <summary>The currency symbol</summary>
        public string CurrencySymbol { get; set; }
        /// <summary>The ISO currency symbol</summary>
        public string ISOCurrencySymbol { get; set; }
        /// <summary>The denomination</summary>
        public string Denomination { get; set; }
        /// <summary>The decimals</summary>
        public int Decimals { get; set; }
        /// <summary>The date format</summary>
        public string DateFormat { get; set; }
        /// <summary>The exchange rate</summary>
        public decimal ExchangeRate { get; set; }

        /// <summary>
        /// Gets the country.
        /// </summary>
        /// <param name="CountryCode">The country code</param>
        /// <param name="Connection">The connection</param>
        /// <param name="ReadTransaction">The read transaction</param>
        /// <returns>The country instance</returns>
        public static Country GetCountry(int CountryCode, SqlConnection Connection, SqlTransaction ReadTransaction = null)
        {
            Country C = new Country();

            // CountryCode is passed as a parameter rather than concatenated into the SQL text.
            SqlCommand Read = new SqlCommand("SELECT * FROM ONEX.COUNTRY WHERE ID = @ID;", Connection);
            Read.Parameters.AddWithValue("@ID", CountryCode);
            // SqlClient requires a command on a connection with a pending local transaction to
            // carry that transaction, so the same ReadTransaction is also attached to the two
            // lookups below. A null transaction suits a connection that has none.
            Read.Transaction = ReadTransaction;

            DataSet data = new DataSet();
            var d = new SqlDataAdapter(Read); d.Fill(data, "T");

            // Exactly one row is required. Zero rows (an unknown code) throws "Invalid country !".
            if (data.Tables["T"].Rows.Count == 1)
            {
                // ID is taken from the argument, not from the row.
                C.ID = CountryCode;

                DataRow R = data.Tables["T"].Rows[0];
                C.Name = (string)R["NAME"];
                C.LCID = (string)R["LCID"];
                C.ISOThreeCode = (string)R["ISOTHREECODE"];
                C.ISOTwoCode = (string)R["ISOTWOCODE"];
                // Only the type IDs come from COUNTRY. Their display names are resolved by the
                // separate queries further down.
                C.CountryTypeID = (int)R["COUNTRYTYPE"];
                C.StateTypeID = (int)R["STATETYPE"];

                // Only "G" maps to "GST"; every other TAXSYSTEM value, including an empty string,
                // maps to "VAT".
                C.TaxSystem = (string)R["TAXSYSTEM"] == "G" ? "GST" : "VAT";
                // TINFORMATCHECK follows the same "Y" rule as the other flags. The string casts
                // throw if any of these columns is NULL.
                C.TINFormatCheck = (string)R["TINFORMATCHECK"] == "Y" ? true : false;
                C.TINName = (string)R["TINNAME"];

                C.CurrencyName = (string)R["CURRENCYNAME"];
                C.CurrencySymbol = (string)R["CURRENCYSYMBOL"];
                C.ISOCurrencySymbol = (string)R["ISOCURRENCYSYMBOL"];
                C.Denomination = (string)R["DENOMINATION"];
                C.Decimals = (int)R["DECIMALS"];
                C.DateFormat = (string)R["DATEFORMAT"];
                C.ExchangeRate = (decimal)R["EXCHANGERATE"];

                // A Country is returned only when both type IDs are positive and each resolves to
                // exactly one row. Every other path throws, so a returned Country always has
                // CountryType and StateType filled.
                if (C.CountryTypeID > 0)
                {
                    // A fresh DataSet is needed here: filling the old one would add rows to the
                    // existing table "T", and the row count would no longer be 1.
                    data = new DataSet();
                    // The object initializer attaches the same transaction and adds the @ID
                    // parameter in one expression.
                    var ct = new SqlDataAdapter
                        (new SqlCommand("SELECT * FROM ONEX.COUNTRYTYPE WHERE ID = @ID;", Connection) { Transaction = ReadTransaction, Parameters = { new SqlParameter("@ID", C.CountryTypeID) } });
                    ct.Fill(data, "T");
                    if (data.Tables["T"].Rows.Count == 1)
                    {
                        R = data.Tables["T"].Rows[0];
                        C.CountryType = (string)R["NAME"];
                    }
                    else
                        throw new DorlenoException("Invalid country type !");
                }
                else
                    throw new DorlenoException("Invalid country type !");

                if (C.StateTypeID > 0)
                {
                    // A new DataSet again keeps the COUNTRYTYPE row out of this table, so the
                    // count check sees only the STATETYPE result.
                    data = new DataSet();
                    var st = new SqlDataAdapter(new SqlCommand("SELECT * FROM ONEX.STATETYPE WHERE ID = @ID;", Connection) { Transaction = ReadTransaction, Parameters = { new SqlParameter("@ID", C.StateTypeID) } });
                    st.Fill(data, "T");
                    if (data.Tables["T"].Rows.Count == 1)
                    {
                        R = data.Tables["T"].Rows[0];
                        C.StateType = (string)R["NAME"];
                    }
                    else
                        throw new DorlenoException("Invalid state type !");
                }
                else
                    throw new DorlenoException("Invalid state type !");

            }
            else
                throw new DorlenoException("Invalid country !");

            return C;
        }
    }

    /// <summary>The state class</summary>
    public class State
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string ShortName { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Loads one state by ID over the connection. It throws "Invalid state !" unless exactly
        /// one row matches, and the string casts throw if NAME, CODE, SHORTNAME or TYPE is NULL.
        /// </summary>
        public static State GetState(int StateCode, SqlConnection Connection)
        {
            State S = new State();

            SqlCommand Read = new SqlCommand("SELECT * FROM ONEX.STATE WHERE ID = @ID;", Connection);
            Read.Parameters.AddWithValue("@ID", StateCode);
            DataSet data = new DataSet();
            var d = new SqlDataAdapter(Read); d.Fill(data, "T");
            if (data.Tables["T"].Rows.Count == 1)
            {
                S.ID = StateCode;
                DataRow R = data.Tables["T"].Rows[0];
                S.Name = (string)R["NAME"];
                S.Code = (string)R["CODE"];
                S.ShortName = (string)R["SHORTNAME"];
                S.Type = (string)R["TYPE"];
            }
            else
                throw new DorlenoException("Invalid state !");

            return S;
        }

        /// <summary>
        /// Reads the state of the location in Settings.Location and, as a side effect, copies the
        /// location's tax number, company details and state ID into Settings. Settings.Location
        /// must be set before this is called.
        /// </summary>
        public static State GetStateFromLocation(SqlConnection Connection)
        {
            State S = new State();

            // The state columns are aliased with an S prefix because L.* also brings in columns
            // such as ID and NAME that would otherwise clash in the result.
            SqlCommand Read = new SqlCommand("SELECT S.ID AS SID, S.NAME AS SNAME, S.CODE AS SCODE, S.SHORTNAME AS SSHORTNAME, S.TYPE AS STYPE, L.* " +
                "FROM ONEX.STATE AS S INNER JOIN ONEX.LOCATION AS L ON L.STATE = S.ID WHERE L.ID = @ID;", Connection);
            Read.Parameters.AddWithValue("@ID", Settings.Location);

            DataSet data = new DataSet();
            var d = new SqlDataAdapter(Read); d.Fill(data, "T");

            DataTable T = data.Tables["T"];
            // The location ID must match exactly one joined row. A missing location, or a location
            // whose STATE has no match, throws "Invalid state !".
            if (T.Rows.Count == 1)
            {
                DataRow R = T.Rows[0];
                S.ID = (int)R["SID"];
                S.Name = (string)R["SNAME"];
                S.Code = (string)R["SCODE"];
                S.ShortName = (string)R["SSHORTNAME"];
                S.Type = (string)R["STYPE"];

                // Each block is copied only when its column exists in LOCATION. If the COMPANY
                // column exists, the address, contact and website columns are assumed to exist as
                // well.
                if (T.Columns["TIN"] != null) Settings.TIN = (string)R["TIN"];
                if (T.Columns["COMPANY"] != null)
                {
                    Settings.Name = (string)R["COMPANY"];
                    Settings.AddressA = (string)R["ADDRESSONE"];
                    Settings.AddressB = (string)R["ADDRESSTWO"];
                    Settings.City = (string)R["CITY"];
                    Settings.Pin = (string)R["PIN"];
                    Settings.Phone = (string)R["PHONE"];
                    Settings.EMail = (string)R["EMAIL"];
                    Settings.Website = (string)R["WEBSITE"];
                }

                // Settings.StateId is set only on success, so a failed lookup leaves the previous
                // value in place.
                Settings.StateId = S.ID;
            }
            else
                throw new DorlenoException("Invalid state !");

            return S;
        }

        /// <summary>
        /// This overload uses no connection. It searches the cached GeneralLists.States first and
        /// only falls back to StateList.GetOne when the ID is not cached.
        /// </summary>
        public static State GetState(int ID)
        {
            foreach (State S in GeneralLists.States) if (S.ID == ID) return S;
            return StateList.GetOne(ID);
        }
    }

    /// <summary>The sale rates class</summary>
    public class SaleRates
    {
        /// <summary>The sale rate A</summary>
        public string SaleRateA { get; set; }
        /// <summary>The sale rate B</summary>
        public string SaleRateB { get; set; }
        /// <summary>The sale rate C</summary>
        public string SaleRateC { get; set; }
        /// <summary>The sale rate D</summary>
        public string SaleRateD { get; set; }

        /// <summary>
        /// Gets the sale rates.
        /// </summary>
        /// <param name="Connection">The connection</param>
        /// <returns>The sale rates instance</returns>
        public static SaleRates GetSaleRates(SqlConnection Connection)
        {
            SaleRates SR = new SaleRates();

            // The PRICECATEGORY table supplies the display names of the four sale rates, keyed by
            // ID 1 to 4.
            SqlCommand Read = new SqlCommand("SELECT * FROM ONEX.PRICECATEGORY;", Connection);

            DataSet data = new DataSet();
            var d = new SqlDataAdapter(Read); d.Fill(data, "T");

            // Exactly four rows are required; any other count throws. Rows whose ID is outside 1
            // to 4 are ignored, so IDs 1, 2, 3 and 5 pass the check but leave SaleRateD null. A
            // repeated ID overwrites the earlier name.
            if (data.Tables["T"].Rows.Count == 4)
            {
                foreach (DataRow R in data.Tables["T"].Rows)
                {
                    // This is an unboxing cast, so ID must be stored as int.
                    switch ((int)R["ID"])
                    {
                        case 1:
                            SR.SaleRateA = (string)R["NAME"];
                            break;
                        case 2:
                            SR.SaleRateB = (string)R["NAME"];
                            break;
                        case 3:
                            SR.SaleRateC = (string)R["NAME"];
                            break;
                        case 4:
                            SR.SaleRateD = (string)R["NAME"];
                            break;
                    }
                }
            }
            else
                throw new DorlenoException("Invalid sale rate names !");

            return SR;
        }

        /// <summary>
        /// Gets the sale rate for the provided ID.
        /// </summary>
        /// <param name="ID">The ID</param>
        /// <returns>The sale rate</returns>
        public static string GetSaleRate(int ID)
        {
            // Reads Settings.SellingRates, which must already be loaded. Any ID outside 1 to 4
            // returns an empty string.
            switch (ID)
            {
                case 1:
                    return Settings.SellingRates.SaleRateA;
                case 2:
                    return Settings.SellingRates.SaleRateB;
                case 3:
                    return Settings.SellingRates.SaleRateC;
                case 4:
                    return Settings.SellingRates.SaleRateD;
                default:
                    return "";
            }
        }
    }

    /// <summary>Represents a document</summary>
    public class Document
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// DType is the three-letter code that drives the DocumentType mapping, the derivation
        /// lists, IsBill, the lookups and the column labels.
        /// </summary>
        public string DType { get; set; }
        public string Trading { get; set; }
        public string Taxed { get; set; }
        public string InOut { get; set; }
        public string Inventory { get; set; }
        public string Balance { get; set; }
        public string MainSide { get; set; }
        public string ViewBox { get; set; }
        public string Movement { get; set; }
        public string ShortName { get; set; }
        public DocumentType DocumentType { get; set; }
        /// <summary>
        /// DCNote is set to true by GetDocuments for the four debit and credit note codes (DNI,
        /// CNI, DNO, CNO).
        /// </summary>
        public bool DCNote;

        public string ToolTip { get; set; }
        /// <summary>
        /// GetDocuments does not fill DeriveFrom or DeriveNotFrom. Both hold DType codes that
        /// GetDeriveFromTable and GetDeriveNotFromTable turn into ID tables.
        /// </summary>
        public List<string> DeriveFrom;
        public List<string> DeriveNotFrom;
        /// <summary>
        /// DeriveTo lists the DType codes this document can be derived into; it stays null for
        /// codes with no targets.
        /// </summary>
        public List<string> DeriveTo;
        /// <summary>
        /// Example: REC, PAY and JOU get no DeriveTo, so they report false, while GRN reports true.
        /// </summary>
        public bool IsDerived { get { if (DeriveTo == null || DeriveTo.Count == 0) return false; else return true; } }
        /// <summary>
        /// Only these four codes count as bills: SUI, CNI, SUO and DNO.
        /// </summary>
        public bool IsBill { get { if (DType == "SUI" || DType == "CNI" || DType == "SUO" || DType == "DNO") return true; else return false; } }
        /// <summary>
        /// GetDocuments sets this to true for PUO and SAO; for other codes it is left false.
        /// </summary>
        public bool IsMultiDerived { get; set; }

        public static void GetDocuments(SqlConnection Connection, List<Document> Documents)
        {
            // The caller's list is cleared first, so a reload does not duplicate entries.
            Documents.Clear();
            SqlCommand Read = new SqlCommand("SELECT * FROM ONEX.DOCUMENT", Connection);
            DataSet data = new DataSet();
            var d = new SqlDataAdapter(Read); d.Fill(data, "T");
            foreach (DataRow R in data.Tables["T"].Rows)
            {
                Document D = new Document();
                D.ID = (int)R["ID"];
                D.Name = (string)R["NAME"];
                D.DType = (string)R["DTYPE"];
                D.Trading = (string)R["TRADING"];
                D.Taxed = (string)R["TAXED"];
                D.InOut = (string)R["INOUT"];
                D.Inventory = (string)R["INVENTORY"];
                D.Balance = (string)R["BALANCE"];
                D.MainSide = (string)R["MAINSIDE"];
                D.ViewBox = (string)R["VIEWBOX"];
                D.Movement = (string)R["MOVEMENT"];
                // ShortName defaults to the full name. The mapping below overrides it for the
                // debit and credit notes and for GRN.
                D.ShortName = D.Name;
                // STJ rows are left out of the list, so later lookups by "STJ" find nothing.
                if (D.DType != "STJ") Documents.Add(D);
            }

            // The second pass assigns the enum and derivation data. A code that matches no case
            // keeps the default DocumentType, a null DeriveTo and the full name as ShortName.
            foreach (Document D in Documents)
            {
                // Derivation targets pair up with each other. For example, GRN lists SUI among its
                // targets and SUI lists GRN, and DLN and SUO list each other in the same way.
                switch (D.DType)
                {
                    case "REC":
                        D.DocumentType = DocumentType.Receipt;
                        break;
                    case "PAY":
                        D.DocumentType = DocumentType.Payment;
                        break;
                    case "JOU":
                        D.DocumentType = DocumentType.Journal;
                        break;
                    case "SUI":
                        D.DeriveTo = new List<string>(new string[] { "DNI", "CNI", "GRN" });
                        D.DocumentType = DocumentType.SuppliesInwards;
                        break;
                    case "DNI":
                        D.DeriveTo = new List<string>(new string[] { "DLN" });
                        D.DocumentType = DocumentType.DebitNoteInwards;
                        D.ShortName = "Debit Note";
                        D.DCNote = true;
                        break;
                    case "CNI":
                        D.DeriveTo = new List<string>(new string[] { "GRN" });
                        D.DocumentType = DocumentType.CreditNoteInwards;
                        D.ShortName = "Credit Note";
                        D.DCNote = true;
                        break;
                    case "SUO":
                        D.DeriveTo = new List<string>(new string[] { "DNO", "CNO", "DLN" });
                        D.DocumentType = DocumentType.SuppliesOutwards;
                        break;
                    case "DNO":
                        D.DeriveTo = new List<string>(new string[] { "DLN" });
                        D.DocumentType = DocumentType.DebitNoteOutwards;
                        D.ShortName = "Debit Note";
                        D.DCNote = true;
                        break;
                    case "CNO":
                        D.DeriveTo = new List<string>(new string[] { "GRN" });
                        D.DocumentType = DocumentType.CreditNoteOutwards;
                        D.ShortName = "Credit Note";
                        D.DCNote = true;
                        break;
                    case "STI":
                        D.DeriveTo = new List<string>(new string[] { "GRN" });
                        D.DocumentType = DocumentType.InventoryInwards;
                        break;
                    case "STO":
                        D.DeriveTo = new List<string>(new string[] { "DLN" });
                        D.DocumentType = DocumentType.InventoryOutwards;
                        break;
                    case "STJ":
                        D.DocumentType = DocumentType.InventoryJournal;
                        D.IsMultiDerived = false;
                        break;
                    case "GRN":
                        D.DeriveTo = new List<string>(new string[] { "SUI", "CNI", "CNO", "STI" });
                        D.DocumentType = DocumentType.GoodsReceivedNote;
                        D.ShortName = "GRN";
                        break;
                    case "DLN":
                        D.DeriveTo = new List<string>(new string[] { "DNI", "SUO", "DNO", "STO" });
                        D.DocumentType = DocumentType.DeliveryNote;
                        break;
                    case "PUO":
                        D.DeriveTo = new List<string>(new string[] { "SUI", "GRN" });
                        D.DocumentType = DocumentType.PurchaseOrder;
                        D.IsMultiDerived = true;
                        break;
                    case "SAO":
                        D.DeriveTo = new List<string>(new string[] { "SUO", "DLN" });
                        D.DocumentType = DocumentType.SalesOrder;
                        D.IsMultiDerived = true;
                        break;
                    case "ETM":
                        D.DeriveTo = new List<string>(new string[] { "SUO", "DLN" });
                        D.DocumentType = DocumentType.Estimate;
                        break;
                }
            }

        }

        /// <summary>
        /// Searches Settings.Documents and returns null when no loaded document has the code, for
        /// example "STJ".
        /// </summary>
        public static Document GetDocument(string Dtype)
        {
            foreach (Document D in Settings.Documents) if (D.DType == Dtype) return D;
            return null;
        }

        /// <summary>
        /// Same search keyed by the database ID; it returns null when the ID is not found.
        /// </summary>
        public static Document GetDocument(int ID)
        {
            foreach (Document D in Settings.Documents) if (D.ID == ID) return D;
            return null;
        }

        /// <summary>
        /// Maps the one-letter stored code to a DocumentClass. "R" and any unknown or null code
        /// give Regular, and GetDocumentClassString maps each class back to the same letter.
        /// </summary>
        public static DocumentClass GetDocumentClass(string type)
        {
            switch (type)
            {
                case "F":
                    return DocumentClass.Draft;
                case "T":
                    return DocumentClass.Template;
                case "D":
                    return DocumentClass.Deleted;
                case "P":
                    return DocumentClass.Pending;
                case "R":
                default:
                    return DocumentClass.Regular;
            }
        }

        /// <summary>
        /// This is the inverse of GetDocumentClass: Regular and any unlisted value give "R".
        /// </summary>
        public static string GetDocumentClassString(DocumentClass documentClass)
        {
            switch (documentClass)
            {
                case DocumentClass.Draft:
                    return "F";
                case DocumentClass.Template:
                    return "T";
                case DocumentClass.Deleted:
                    return "D";
                case DocumentClass.Pending:
                    return "P";
                case DocumentClass.Regular:
                default:
                    return "R";
            }
        }

        /// <summary>
        /// One-letter code for the edit mode. New and any unknown value give "N".
        /// </summary>
        public static string GetDocumentEditModeString(DocumentEditMode documentEditMode)
        {
            switch (documentEditMode)
            {
                case DocumentEditMode.Edit:
                    return "E";
                case DocumentEditMode.Derive:
                    return "D";
                case DocumentEditMode.New:
                default:
                    return "N";
            }
        }

        /// <summary>
        /// Builds a one-column int table named ID, with one row per DeriveFrom code, holding that
        /// code's document ID. A null list gives an empty table, and a code missing from
        /// Settings.Documents makes GetDocument return null and throws.
        /// </summary>
        public static DataTable GetDeriveFromTable(Document D)
        {
            DataTable T = new DataTable();
            DataColumn C = new DataColumn("ID", typeof(int));
            T.Columns.Add(C);

            if (D.DeriveFrom != null)
            {
                foreach (string S in D.DeriveFrom)
                {
                    DataRow R = T.NewRow();
                    R["ID"] = GetDocument(S).ID;

                    T.Rows.Add(R);
                }
            }

            return T;
        }

        /// <summary>
        /// Works the same way as GetDeriveFromTable, but reads DeriveNotFrom.
        /// </summary>
        public static DataTable GetDeriveNotFromTable(Document D)
        {
            DataTable T = new DataTable();
            DataColumn C = new DataColumn("ID", typeof(int));
            T.Columns.Add(C);

            if (D.DeriveNotFrom != null)
            {
                foreach (string S in D.DeriveNotFrom)
                {
                    DataRow R = T.NewRow();
                    R["ID"] = GetDocument(S).ID;

                    T.Rows.Add(R);
                }
            }

            return T;
        }

        /// <summary>
        /// Returns the position of the code in Settings.Documents. A code that is not found returns
        /// 6, not -1.
        /// </summary>
        public static int GetIndex(string Dtype)
        {
            for (int i = 0; i < Settings.Documents.Count; i++)
                if (Settings.Documents[i].DType == Dtype) return i;
            return 6;
        }

        /// <summary>
        /// Builds a two-column legend grid: a bold header spanning both columns, then one row per
        /// loaded document showing its DType and its Name.
        /// </summary>
        public static FrameworkElement GetVisuals()
        {
            FontFamily fontFamily = new FontFamily("Arial");
            Grid G = new Grid();
            ColumnDefinition C = new ColumnDefinition();
            C.Width = GridLength.Auto;
            G.ColumnDefinitions.Add(C);
            C = new ColumnDefinition();
            C.Width = GridLength.Auto;
            G.ColumnDefinitions.Add(C);

            // Row 0 is the header, so the document rows start at index 1.
            RowDefinition R = new RowDefinition();
            R.Height = GridLength.Auto;
            G.RowDefinitions.Add(R);

            TextBlock T = new TextBlock();
            T.Foreground = AllColors.LabelBrush;
            T.Text = "Document Types";
            T.FontFamily = fontFamily;
            T.FontWeight = FontWeights.ExtraBold;
            T.HorizontalAlignment = HorizontalAlignment.Center;
            T.Margin = new Thickness(0, 3, 0, 6);
            Grid.SetRow(T, 0);
            Grid.SetColumn(T, 0);
            Grid.SetColumnSpan(T, 2);
            G.Children.Add(T);

            // Each document adds its own auto-height row and is placed at row i + 1, one below the
            // header. Example: the third document (i = 2) goes in row 3.
            for (int i = 0; i < Settings.Documents.Count; i++)
            {
                R = new RowDefinition();
                R.Height = GridLength.Auto;
                G.RowDefinitions.Add(R);

                T = new TextBlock();
                T.Foreground = AllColors.BlueText;
                T.Text = Settings.Documents[i].DType;
                T.FontFamily = fontFamily;
                Grid.SetRow(T, i + 1);
                Grid.SetColumn(T, 0);
                G.Children.Add(T);

                T = new TextBlock();
                T.Foreground = AllColors.LabelBrush;
                T.Text = Settings.Documents[i].Name;
                T.FontFamily = fontFamily;
                Grid.SetRow(T, i + 1);
                Grid.SetColumn(T, 1);
                // The left margin spaces the name column from the code column; the code text has
                // no margin.
                T.Margin = new Thickness(6, 0, 0, 0);
                G.Children.Add(T);
            }

            return G;
        }

        /// <summary>
        /// Returns a short column label for a DType code. Any unlisted code, including STJ, returns
        /// the empty string held in S.
        /// </summary>
        public static string GetColumnName(string dtype)
        {
            string S = "";
            switch (dtype)
            {
                case "REC":
                    return "Rec";
                case "PAY":
                    return "Pay";
                case "JOU":
                    return "Jou";
                case "SUI":
                    return "Pur";
                case "DNI":
                    return "P.Ret";
                case "CNI":
                    return "C.No";
                case "SUO":
                    return "Sal";
                case "DNO":
                    return "D.No";
                case "CNO":
                    return "S.Ret";
                case "STI":
                    return "Inw";
                case "STO":
                    return "Out";
                case "GRN":
                    return "GRN";
                case "DLN":
                    return "Deli";
                case "PUO":
                    return "P.Ord";
                case "SAO":
                    return "S.Ord";
                case "ETM":
                    return "Est";
                default:
                    return S;
            }
        }

        /// <summary>
        /// Delegates to the string overload; D must not be null.
        /// </summary>
        public static string GetColumnName(Document D)
        {
            return GetColumnName(D.DType);
        }
    }
}
