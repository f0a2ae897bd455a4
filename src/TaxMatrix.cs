/*
 * Builds a line-level tax report table from posted transactions and supplies DataRow helpers that
 * read its rows. BuildTaxMatrixAsync drops and recreates ONEX.<TableName> with SELECT INTO,
 * joining each transaction to its info record and inventory lines, filtered by date, document
 * numbers 4 to 9, and either one location or every location of a state. It then fills the
 * placeholder columns through a fixed series of UPDATE joins, some of which depend on keys written
 * by earlier ones. The per-tax columns come from Settings.TaxSystem.TaxTypes, and the cess and tax
 * getters find their columns through each TaxType.SQLField. DocumentCountSql summarises the built
 * table by series. The remaining methods read its 'Y'/'N' flag columns, trim the space-padded text
 * columns and format dates.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using System.Windows;

#nullable disable

namespace Dorleno
{
    public static class TaxMatrix
    {
        /// <summary>
        /// Build a tax table from Trans and InvTrans tables for the selected
        /// date range. If [Location] param is 0 then consider all locations
        /// of the given state in the date range, else consider only
        /// transactions of given location in the date range
        /// </summary>
        public static async Task<bool> BuildTaxMatrixAsync(int State, int Location,
            DateTime From, DateTime To, SqlConnection Connection, string TableName)
        {
            // Stays false if any statement throws; it becomes true only after every statement has
            // run.
            bool flag = false;
            try
            {
                // Callers pass a bare name and the schema is prefixed here; DocumentCountSql adds
                // the same prefix, so both take the same bare name.
                TableName = $"ONEX.{TableName}";

                // Drop the tax matrix table...
                string sql = $"IF OBJECT_ID('{TableName}','U') IS NOT NULL DROP TABLE {TableName}; ";
                using SqlCommand Command = new SqlCommand(sql, Connection);
                // A timeout of 0 removes the time limit, and because the same command object runs
                // every later statement, all of them inherit it.
                Command.CommandTimeout = 0;
                // The drop must come first because SELECT INTO fails when the target table already
                // exists.
                await Command.ExecuteNonQueryAsync();

                // Make a temp table of entries having reference to tax rules...
                sql = "SELECT T.ID AS TRANS, T.DOCUMENT, T.SUBDOCUMENT, T.LOCATION, ";
                sql += "T.LOCKED, T.DATE, T.TRANSORT, T.NUMBER, T.MISSING, T.REFUND, T.SUPPLYTYPE, ";
                sql += "T.RELATION, T.ACCOUNT, T.NOTEREASON, T.INVOICETYPE, T.ADVANCE, T.ADVANCETYPE, ";
                sql += "T.TAXADJUSTMENT, T.TAXRULE, T.TAXABLE AS DOCTAXABLE, T.AMOUNTPOST, ";
                sql += "T.TAXPOST, T.TAXFREE, T.REVISED, T.REGISTERED, T.COMPOSIT, T.TOURIST, T.ZERORATE, T.EXEMPT, ";
                sql += "T.RCM, T.DAILYLIMIT, T.ITC, T.TIN, T.STATE, T.COUNTRY, ONEX.GETDOCAMOUNT(T.ID) AS DOCAMOUNT, ";

                // Additional doc reference info...
                sql += "O.ORIDATE, O.ORINUMBER, ONEX.ROOTINVOICEDATE(T.ID) AS RINVDATE, ONEX.ROOTINVOICENUMBER(T.ID) AS RINVNUMBER, O.REFDATE, O.REFNUMBER, O.ECOM, O.PORT, O.BILLDATE, O.BILLNUMBER, ";

                sql += "I.ID AS INVTRANS, I.SNO, I.GOODS, ";
                sql += "I.INVENTORY, I.DIVISION, I.QUANTITY, I.FREE, ";
                // Amount and posted discount are copied only for lines with AMDPOSTED = 'Y' and
                // are 0 otherwise, so GetAmountAfterDiscount returns 0 for unposted lines.
                sql += "CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END AS AMOUNT, ";
                sql += "CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END AS DPOSTED, ";
                // The line taxable value is copied into two columns; GetTaxable reads RCMTAXABLE
                // for reverse-charge outward rows and TAXABLE for the rest, and both start with
                // the same value.
                sql += "I.TAXABLE AS TAXABLE, I.TAXABLE AS RCMTAXABLE, ";
                // NET is kept when either the amount or the tax was posted; only lines with
                // neither flag get 0.
                sql += "CASE WHEN I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y' ";
                sql += "THEN I.NET ELSE 0 END AS NET, ";
                sql += "I.DEFAULTCESS, I.STATECESS, I.NONADVOLCESS, I.MAINTAX, I.FULLITC, I.TAXED, ";
                // These empty text columns are placeholders that the goods lookup below
                // overwrites; rows with no matching goods keep the empty value.
                sql += "I.AMDPOSTED, I.TAXPOSTED, '' AS GOODSTYPE, '' AS CAPITAL, '' AS NONGST, ";
                // SELECT INTO takes each column's type and width from its expression, so 50 spaces
                // create a 50-character text column that the later UPDATE can fill. Rows that no
                // UPDATE matches keep the spaces, which the getters' Trim turns into "".
                sql += "REPLICATE(' ', 50) AS PARTY, ";
                sql += "REPLICATE(' ', 4) AS PARTYTYPE, ";
                sql += "REPLICATE(' ', 50) AS GOODSNAME, ";
                sql += "REPLICATE(' ', 50) AS STATENAME, ";
                sql += "REPLICATE(' ', 10) AS STATECODE, ";
                // Plain 0 creates integer columns; these hold ids that the later lookups join on.
                sql += "0 AS UQC, ";
                sql += "0 AS GOODSHSN, ";
                sql += "0 AS GOODSMAINTAX, ";
                sql += "REPLICATE(' ', 20) AS HSNCODE, ";
                sql += "0 AS HSNMAINTAX, ";
                // Multiplying by zero gives 0 with the numeric type of T.AMOUNT, so the column can
                // hold fractional rates. With a plain 0 the column would be an integer, and a rate
                // of 2.5 would be stored as 2.
                sql += $"(T.AMOUNT * 0) AS GST, ";
                sql += "REPLICATE(' ',20) AS GSTNAME, ";
                sql += "REPLICATE(' ',100) AS NOTEREASONNAME, ";
                sql += "REPLICATE(' ',50) AS UQCNAME, ";
                sql += "(T.AMOUNT * 0) AS CONVERSION, ";
                sql += "0 AS UNIT, ";
                sql += "REPLICATE(' ',20) AS UNITNAME";
                // Adds one zero column per configured tax type, named T plus the type's ID, e.g.
                // ID 3 gives T3; the UpdateGSTSql statements below fill these columns.
                foreach (var taxType in Settings.TaxSystem.TaxTypes)
                    sql += $", (T.AMOUNT * 0) AS T{taxType.ID} ";
                //
                sql += "INTO " + TableName;
                //
                sql += " FROM ONEX.TRANS AS T ";
                sql += "INNER JOIN ONEX.TRANSINFO AS O ON O.TRANS = T.ID ";
                sql += "INNER JOIN ONEX.INVTRANS AS I ON I.TRANS = T.ID ";
                // The location table is joined only for a state-wide build, because only that
                // filter needs L.STATE.
                if (Location == 0)
                {
                    sql += "INNER JOIN ONEX.LOCATION AS L ON L.ID = T.LOCATION ";
                }
                // Both date bounds are inclusive and bound as parameters.
                sql += "WHERE T.TYPE = 'R' AND T.DATE >= @FROM AND T.DATE <= @TO ";

                // Within this range IsRCMInwards treats documents 4 to 6 as inwards and
                // IsRCMOutwards treats 7 to 9 as outwards.
                sql += "AND T.DOCUMENT >= 4 AND T.DOCUMENT <= 9";
                //
                if (Location == 0)
                {
                    // Location 0 selects every location whose state is State; any other value
                    // filters on that single location and ignores State.
                    sql += " AND L.STATE = " + State;
                }
                else
                {
                    sql += " AND T.LOCATION = " + Location;
                }
                //
                Command.CommandText = sql;
                Command.Parameters.AddWithValue("@FROM", From.GetJustDate());
                Command.Parameters.AddWithValue("@TO", To.GetJustDate());
                await Command.ExecuteNonQueryAsync();
                // The parameters are removed so the later statements, which reuse this command,
                // run without them.
                Command.Parameters.Clear();

                // Runs one statement per tax type, built by FinancialFunctions.UpdateGSTSql for
                // this table; it needs the table and its T columns to exist already.
                foreach (var taxType in Settings.TaxSystem.TaxTypes)
                {
                    Command.CommandText = FinancialFunctions.UpdateGSTSql(taxType, TableName);
                    await Command.ExecuteNonQueryAsync();
                }

                // Update the party type and name...
                Command.CommandText = $"UPDATE {TableName} SET ";
                // Each lookup below is an UPDATE with an inner join, so only rows with a matching
                // record change; the others keep their placeholder spaces or zeros.
                Command.CommandText += "PARTY = A.NAME, PARTYTYPE = A.PARTYTYPE ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID;";
                await Command.ExecuteNonQueryAsync();

                // Update the goods state type and name for stock transfers...
                Command.CommandText = $"UPDATE {TableName} SET ";
                // State name and code come from the transaction's own STATE column.
                Command.CommandText += "STATENAME = S.NAME, STATECODE = S.CODE ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.STATE AS S ON T.STATE = S.ID;";
                await Command.ExecuteNonQueryAsync();

                // Update the goods type and name...
                Command.CommandText = $"UPDATE {TableName} SET ";
                // Besides names, this step writes GOODSHSN and UNIT, which the HSN and unit
                // lookups join on, so it has to run before them.
                Command.CommandText += "GOODSNAME = G.NAME, GOODSTYPE = G.TYPE, ";
                Command.CommandText += "GOODSHSN = G.HSN, GOODSMAINTAX = G.MAINTAX, ";
                Command.CommandText += "NONGST = G.NONGST, CAPITAL = G.CAPITAL, UNIT = G.UNIT ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.GOODS AS G ON T.GOODS = G.ID;";
                await Command.ExecuteNonQueryAsync();

                // Update HSN name, maintax name, rate and others...
                Command.CommandText = $"UPDATE {TableName} SET ";
                // Depends on GOODSHSN from the goods step; rows whose goods have no HSN keep
                // HSNCODE as spaces.
                Command.CommandText += "HSNCODE = H.HSN, ";
                Command.CommandText += "HSNMAINTAX = H.MAINTAX ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.HSN AS H ON T.GOODSHSN = H.ID;";
                await Command.ExecuteNonQueryAsync();

                // Update maintax name and rate...
                Command.CommandText = $"UPDATE {TableName} SET ";
                // The rate comes from the line's own MAINTAX id, not from GOODSMAINTAX.
                Command.CommandText += "GSTNAME = M.NAME, GST = M.RATE ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.MAINTAX AS M ON T.MAINTAX = M.ID;";
                await Command.ExecuteNonQueryAsync();

                // Update debit/ credit note reason name...
                Command.CommandText = $"UPDATE {TableName} SET ";
                Command.CommandText += "NOTEREASONNAME = N.NAME ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.NOTEREASON AS N ON T.NOTEREASON = N.ID;";
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = $"UPDATE {TableName} SET ";
                // Rows with no matching inventory keep CONVERSION at 0, which GetConversion treats
                // as 1.
                Command.CommandText += "CONVERSION = I.CONVERSION ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.INVENTORY AS I ON T.INVENTORY = I.ID;";
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = $"UPDATE {TableName} SET ";
                // The division name is chosen when the line's DIVISION flag is 'Y', and the unit
                // name otherwise; the UQC id written here feeds the next lookup.
                Command.CommandText += "UNITNAME = IIF(T.DIVISION = 'Y', U.DIVISION, U.UNIT), ";
                Command.CommandText += "UQC = U.UQC ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.UNIT AS U ON T.UNIT = U.ID;";
                await Command.ExecuteNonQueryAsync();

                // Update UQC codes if entered for the units...
                Command.CommandText = $"UPDATE {TableName} SET ";
                // Must follow the unit update, because before it UQC is still 0 for every row.
                Command.CommandText += "UQCNAME = Q.NAME ";
                Command.CommandText += $"FROM {TableName} AS T ";
                Command.CommandText += "INNER JOIN ONEX.UQC AS Q ON T.UQC = Q.ID;";
                await Command.ExecuteNonQueryAsync();

                flag = true;
            }
            catch (Exception ex)
            {
                flag = false;
                // The error is shown to the user and false is returned; statements that ran before
                // the failure are not undone, so the table can be partly built.
                ExceptionMessage.ShowError(ex, "Data access error !");
            }
            return flag;
        }

        public static string DocumentCountSql(string TableName)
        {
            // The inner query groups by TRANS, SUBDOCUMENT and NUMBER so that a document with many
            // lines counts once; the outer query then gives each series its lowest and highest
            // number and its document count.
            string Sql = "SELECT S.ID, S.LEGALNAME, ";
            Sql += "MIN(T.NUMBER) AS STARTNUM, MAX(T.NUMBER) AS ENDNUM, COUNT(*) AS DOCUMENTS ";
            Sql += "FROM (SELECT TRANS, SUBDOCUMENT, NUMBER ";
            Sql += $"FROM ONEX.{TableName} ";
            Sql += "GROUP BY TRANS, SUBDOCUMENT, NUMBER) AS T ";
            Sql += "INNER JOIN ONEX.SUBDOCUMENT AS D ON T.SUBDOCUMENT = D.ID ";
            Sql += "INNER JOIN ONEX.SERIES AS S ON D.SERIES = S.ID ";
            Sql += "GROUP BY S.ID, S.LEGALNAME; ";

            return Sql;
        }

        public static bool IsTaxable(this DataRow R)
        {
            // Only an 'N' in DOCTAXABLE or TAXPOST makes a row non-taxable; any other value,
            // including empty, counts as taxable.
            if ((string)R["DOCTAXABLE"] == "N" || (string)R["TAXPOST"] == "N") return false;
            return true;
        }

        public static bool IsZeroRate(this DataRow R)
        {
            // This and the flag checks below are true only for an exact "Y"; "y", "N" or "" all
            // give false.
            return (string)R["ZERORATE"] == "Y" ? true : false;
        }

        public static bool IsExempt(this DataRow R)
        {
            return (string)R["EXEMPT"] == "Y" ? true : false;
        }

        public static bool IsRegistered(this DataRow R)
        {
            return (string)R["REGISTERED"] == "Y" ? true : false;
        }

        public static bool IsComposit(DataRow R)
        {
            return (string)R["COMPOSIT"] == "Y" ? true : false;
        }

        public static bool IsRCM(DataRow R)
        {
            return (string)R["RCM"] == "Y" ? true : false;
        }

        public static bool IsFree(DataRow R)
        {
            return (string)R["FREE"] == "Y" ? true : false;
        }

        public static bool IsTaxFree(DataRow R)
        {
            return (string)R["TAXFREE"] == "Y" ? true : false;
        }

        public static bool IsRCMInwards(DataRow R)
        {
            // Document numbers up to 6 count as inwards; with the build's range of 4 to 9, that
            // means 4, 5 and 6.
            if (IsRCM(R) && (int)R["DOCUMENT"] <= 6) return true;
            return false;
        }

        public static bool IsRCMOutwards(DataRow R)
        {
            if (IsRCM(R) && (int)R["DOCUMENT"] >= 7) return true;
            return false;
        }

        public static bool IsTaxed(DataRow R)
        {
            // A row is taxed only when it is taxable and is neither zero-rated, exempt nor a
            // reverse-charge outward entry.
            if (!IsTaxable(R) || IsZeroRate(R) ||
                    IsExempt(R) || IsRCMOutwards(R))
                return false;
            return true;
        }

        public static bool IsNonGST(this DataRow R)
        {
            return (string)R["NONGST"] == "Y" ? true : false;
        }

        public static bool IsTaxableRow(this DataRow R)
        {
            // Reads the line-level TAXPOSTED flag, whereas IsTaxable reads document-level flags.
            return ((string)R["TAXPOSTED"] == "Y") ? true : false;
        }

        /// <summary>
        /// Checks if the entry is a taxable and non free row. It can be a non-GST also.
        /// </summary>
        public static bool IsCandidateRow(this DataRow R)
        {
            // Example: FREE = 'Y' with TAXFREE = 'N' gives false; FREE = 'Y' with TAXFREE = 'Y'
            // gives true; FREE = 'N' gives true whenever the row is taxable.
            if (IsTaxable(R))
            {
                // Free item is not taxable...
                if (!IsFree(R) || IsTaxFree(R)) return true;
            }
            return false;
        }

        /// <summary>
        /// Check function already called in the TaxMatrix before getting the taxable
        /// Caller have to get only for taxable prodcucts
        /// </summary>
        public static decimal GetTaxable(this DataRow R)
        {
            if (IsCandidateRow(R))
            {
                // Reverse-charge outward rows read RCMTAXABLE; all other candidate rows read
                // TAXABLE.
                if (!TaxMatrix.IsRCMOutwards(R))
                    return (decimal)R["TAXABLE"];
                else return (decimal)R["RCMTAXABLE"];
            }
            return 0;
        }

        /// <summary>
        /// Check function already called in the TaxMatrix before getting the gst rate
        /// Caller have to get only for taxable prodcucts
        /// </summary>
        public static decimal GetGSTRate(DataRow R)
        {
            // Non-GST rows return a rate of 0 even when a GST value is stored.
            if (IsCandidateRow(R) && !IsNonGST(R)) return (decimal)R["GST"];
            return 0;
        }

        /// <summary>
        /// Check function already called in the TaxMatrix before getting the gst name
        /// Caller have to get only for taxable prodcucts
        /// </summary>
        public static string GetGSTName(this DataRow R)
        {
            if (IsCandidateRow(R) && !IsNonGST(R)) return ((string)R["GSTNAME"]).Trim();
            return "";
        }

        /// <summary>
        /// Get the TIN of the first party.
        /// </summary>
        public static string GetTIN(this DataRow R)
        {
            return ((string)R["TIN"]).Trim();
        }

        /// <summary>
        /// Get the state code of the second party. 
        /// </summary>
        public static string GetStateCode(this DataRow R)
        {
            // A missing state code returns "" instead of failing on the cast.
            if (R["STATECODE"] == DBNull.Value) return "";
            return ((string)R["STATECODE"]).Trim();
        }

        /// <summary>
        /// Get the state name of the second party.
        /// </summary>
        public static string GetStateName(DataRow R)
        {
            if (R["STATENAME"] == DBNull.Value) return "";
            return ((string)R["STATENAME"]).Trim();
        }

        public static string GetPort(this DataRow R)
        {
            return ((string)R["PORT"]).Trim();
        }

        public static string GetShipBillNo(this DataRow R)
        {
            return ((string)R["BILLNUMBER"]).Trim();
        }

        public static string GetShipBillDate(this DataRow R)
        {
            if (R["BILLDATE"] != DBNull.Value)
                return GetDateString((DateTime)R["BILLDATE"]);
            else return "";
        }

        public static DateTime GetDate(DataRow R)
        {
            return (DateTime)R["DATE"];
        }

        public static string GetFormattedDate(this DataRow R)
        {
            return GetDateString(GetDate(R));
        }

        public static string GetNumber(this DataRow R)
        {
            // Commas are replaced with spaces, then the ends are trimmed, e.g. "A,12 " becomes "A
            // 12".
            return ((string)R["NUMBER"]).Replace(',', ' ').Trim();
        }

        public static string GetParty(this DataRow R)
        {
            return ((string)R["PARTY"]).Replace(',', ' ').Trim();
        }

        public static string GetGoodsName(this DataRow R)
        {
            return ((string)R["GOODSNAME"]).Replace(',', ' ').Trim();
        }

        public static string GetHSNCode(this DataRow R)
        {
            if (R["HSNCODE"] == DBNull.Value) return "";
            return ((string)R["HSNCODE"]).Trim();
        }

        public static string GetUQC(this DataRow R)
        {
            if (R["UQCNAME"] == DBNull.Value) return "";
            return ((string)R["UQCNAME"]).Trim();
        }

        public static decimal GetQuantity(DataRow R)
        {
            if (R["QUANTITY"] == DBNull.Value) return 0;
            return (decimal)R["QUANTITY"];
        }

        /// <summary>
        /// Get the current tax rate id of the product. Note: it can be null or zero.
        /// </summary>
        public static int GetMaintax(DataRow R)
        {
            if (R["MAINTAX"] == DBNull.Value) return 0;
            return (int)R["MAINTAX"];
        }

        public static decimal GetConversion(DataRow R)
        {
            // A null, zero or negative conversion becomes 1, so the division in GetQuantityInUnit
            // always has a positive divisor.
            decimal conv = R["CONVERSION"] != DBNull.Value ? (decimal)R["CONVERSION"] : 0;
            if (conv <= 0) return 1;
            return conv;
        }

        public static decimal GetQuantityInUnit(this DataRow R)
        {
            // Example: a quantity of 24 with a conversion of 12 gives 2 units.
            return TaxMatrix.GetQuantity(R) / GetConversion(R);
        }

        /// <summary>
        /// Get the selected quantity as in the invoice. If the unit is division based
        /// then return division quantity, else return unit quantity
        /// </summary>
        public static decimal GetSelectedQuantity(DataRow R)
        {
            // Division-based lines report the stored quantity as it is; the others convert it to
            // units through GetQuantityInUnit.
            if (IsDivision(R))
                return TaxMatrix.GetQuantity(R);
            else
                return TaxMatrix.GetQuantityInUnit(R);
        }

        public static bool IsDivision(DataRow R)
        {
            return (string)R["DIVISION"] == "Y" ? true : false;
        }

        public static DealerType GetPartyType(this DataRow R)
        {
            // PARTYTYPE is a padded four-character column, so it is trimmed before the lookup.
            return PartyType.GetDealerType(((string)R["PARTYTYPE"]).Trim());
        }

        public static decimal GetDocAmount(this DataRow R)
        {
            return (decimal)R["DOCAMOUNT"];
        }

        public static string GetECom(this DataRow R)
        {
            return ((string)R["ECOM"]).Trim();
        }

        public static string GetRCM(this DataRow R)
        {
            return ((string)R["RCM"]).Trim();
        }

        public static string GetSelectedUnit(DataRow R)
        {
            return ((string)R["UNITNAME"]).Trim();
        }

        /// <summary>
        /// Get cess of purchase or expense sales.
        /// </summary>
        public static decimal GetNormalCess(this DataRow R)
        {
            // Only the first tax type with Cess 'Y' and CessType 'D' is read; the result is 0 when
            // no such type exists or its column is null.
            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
            {
                if (TT.Cess == "Y" && TT.CessType == "D")
                    return R[TT.SQLField] != DBNull.Value ? (decimal)R[TT.SQLField] : 0;
            }
            return 0;
        }

        /// <summary>
        /// Get state cess of purchase or expense sales.
        /// </summary>
        public static decimal GetStateCess(DataRow R)
        {
            // Same lookup as GetNormalCess, using CessType 'S'.
            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
            {
                if (TT.Cess == "Y" && TT.CessType == "S")
                    return R[TT.SQLField] != DBNull.Value ? (decimal)R[TT.SQLField] : 0;
            }
            return 0;
        }

        /// <summary>
        /// Get tax amount for specified type
        /// </summary>
        public static decimal GetTaxAmount(this DataRow R, string Type)
        {
            // Matches Type against each tax type's ShortName, exactly and case-sensitively; when
            // nothing matches, 0 is returned.
            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
            {
                if (TT.ShortName == Type)
                    return R[TT.SQLField] != DBNull.Value ? (decimal)R[TT.SQLField] : 0;
            }
            return 0;
        }

        /// <summary>
        /// Get non advol cess of purchase or expense sales.
        /// </summary>
        public static decimal GetNonAdvolCess(DataRow R)
        {
            // Same lookup as GetNormalCess, using CessType 'Q'.
            foreach (TaxType TT in Settings.TaxSystem.TaxTypes)
            {
                if (TT.Cess == "Y" && TT.CessType == "Q")
                    return R[TT.SQLField] != DBNull.Value ? (decimal)R[TT.SQLField] : 0;
            }
            return 0;
        }

        public static bool IsECom(DataRow R)
        {

            // A NULL ECOM value reads as a null string, so it counts as no
            // e-commerce operator, the same as an empty value.
            return string.IsNullOrEmpty(R["ECOM"] as string) ? false : true;
        }

        /// <summary>
        /// Get the entry amount in the invoice including adjustment and without any discount.
        /// </summary>
        public static decimal GetAmount(DataRow R)
        {
            return (decimal)R["AMOUNT"];
        }

        /// <summary>
        /// Get the entry discount amount in the invoice (posted)
        /// </summary>
        public static decimal GetDiscount(DataRow R)
        {
            return (decimal)R["DPOSTED"];
        }

        /// <summary>
        /// Get the entry amount in the invoice including adjustment but after discount
        /// </summary>
        public static decimal GetAmountAfterDiscount(this DataRow R)
        {
            // Example: an amount of 100 and a discount of 10 give 90; both values are 0 unless the
            // line's AMDPOSTED is 'Y'.
            return GetAmount(R) - GetDiscount(R);
        }

        /// <summary>
        /// Get the supply type for the entry.
        /// </summary>
        public static SupplyTypeID GetSupplyType(this DataRow R)
        {
            // The stored integer is cast straight to the enum without a range check.
            return (SupplyTypeID)(int)R["SUPPLYTYPE"];
        }

        public static DocumentType GetDocumentType(this DataRow R)
        {
            return Document.GetDocument((int)R["DOCUMENT"]).DocumentType;
        }

        public static bool IsB2CLDCNote(this DataRow R)
        {
            bool flag = false;
            if (Settings.URDLimit == 0) flag = false;
            return flag;
        }

        public static bool IsGoods(DataRow R)
        {
            return (string)R["GOODSTYPE"] == "G" ? true : false;
        }

        public static bool IsService(DataRow R)
        {
            return (string)R["GOODSTYPE"] == "S" ? true : false;
        }

        public static bool IsCapital(DataRow R)
        {
            return (string)R["CAPITAL"] == "Y" ? true : false;
        }

        public static bool IsNilRated(this DataRow R)
        {
            if (!TaxMatrix.IsNonGST(R))
            {
                decimal rate = 0;
                // For GST rows, a null rate is treated as 0, so it counts as nil-rated.
                if (R["GST"] != DBNull.Value) rate = (decimal)R["GST"];

                return rate == 0 ? true : false;
            }
            return false;
        }

        public static bool IsZeroOrMoreTaxed(this DataRow R)
        {
            if (!TaxMatrix.IsNonGST(R))
            {
                // The rate starts at -1, so a null GST gives false here, while IsNilRated treats a
                // null rate as 0 and gives true.
                decimal rate = -1;
                if (R["GST"] != DBNull.Value) rate = (decimal)R["GST"];

                return rate >= 0 ? true : false;
            }
            return false;
        }

        public static string GetFormattedOriginalInvoiceDate(DataRow R)
        {
            if (R["RINVDATE"] != DBNull.Value)
                return GetDateString((DateTime)R["RINVDATE"]);
            else return "";
        }

        public static string GetOriginalInvoiceNumber(DataRow R)
        {
            // RINVNUMBER holds the value of ONEX.ROOTINVOICENUMBER for the transaction, written
            // when the table was built.
            return ((string)R["RINVNUMBER"]).Replace(',', ' ').Trim();
        }

        public static string GetNoteReason(DataRow R)
        {
            if (R["NOTEREASONNAME"] != DBNull.Value)
                return ((string)R["NOTEREASONNAME"]).Replace(',', ' ').Trim();
            else return "";
        }

        /// <summary>
        /// Get date in India date format as used in GST.
        /// Used in GST Tax Module only
        /// </summary>
        public static string GetDateString(DateTime Date)
        {
            // When the country is India the result is day-month-year: the day padded to two
            // digits, the first three letters of the month name and the last two digits of the
            // year, e.g. day 5 becomes "05". Other countries use the configured DateFormatString.
            if (Settings.Global.CountryName.ToUpper() == "INDIA")
                return Date.Day.ToString().PadLeft(2, '0') + "-" +
                    Date.GetMonthName().Substring(0, 3) + "-" +
                    Date.Year.ToString().Substring(2);
            else return Date.ToString(Settings.Global.DateFormatString);
        }

        /// <summary>
        /// True when the entry is marked interstate but its state code equals the given code.
        /// </summary>
        public static bool IsIntraButInter(this DataRow R, string StateCode)
        {
            //Check if supply type is interstate and state is same as My place of work
            if (GetSupplyType(R) == SupplyTypeID.INTERSTATE && GetStateCode(R) == StateCode)
                return true;
            else return false;
        }
    }
}
