/*
 * Builds and fills three working SQL Server tables for a sales summary by salesman or route. The
 * constructor writes the table names into the shared SAParam. CreateTable then drops and recreates
 * the tables. GetTransactions copies matching rows from ONEX.TRANS into the transactions table and
 * calls FillReport to total them per salesman or route, and FillGoodsReport totals items for the
 * one SAID chosen. Each INSERT names one T<id> column per entry of Settings.TaxSystem.TaxTypes,
 * and its SELECT emits the tax values in the same loop order, so the two lists must stay aligned.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class SATransactionsSQL
    {
        public SAParam Params;

        /// <summary>
        /// Every holder of the same SAParam sees the table names set here.
        /// </summary>
        public SATransactionsSQL(SAParam sAParam)
        {
            Params = sAParam;
            Params.Transactions = Utility.GetReportTableName("A");
            Params.Report = Utility.GetReportTableName("B");
            Params.GoodsReport = Utility.GetReportTableName("C");
        }

        /// <summary>
        /// Each table is dropped if it exists before it is created, so a repeated run starts from
        /// empty tables with the current tax columns.
        /// </summary>
        public void CreateTable(SqlConnection Connection)
        {
            SqlCommand cmd = new SqlCommand("IF OBJECT_ID('ONEX." + Params.Transactions + "','U') IS NOT NULL DROP TABLE ONEX." + Params.Transactions + "; ", Connection);
            cmd.ExecuteNonQuery();

            cmd.CommandText = "IF OBJECT_ID('ONEX." + Params.Report + "','U') IS NOT NULL DROP TABLE ONEX." + Params.Report + "; ";
            cmd.ExecuteNonQuery();

            cmd.CommandText = "IF OBJECT_ID('ONEX." + Params.GoodsReport + "','U') IS NOT NULL DROP TABLE ONEX." + Params.GoodsReport + "; ";
            cmd.ExecuteNonQuery();

            cmd.CommandText = BuildTransactions();
            cmd.ExecuteNonQuery();

            cmd.CommandText = BuildReport();
            cmd.ExecuteNonQuery();

            cmd.CommandText = BuildGoodsReport();
            cmd.ExecuteNonQuery();
        }

        public string BuildTransactions()
        {
            return "CREATE TABLE ONEX." + Params.Transactions + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', DOCUMENT INT DEFAULT 0, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', " +
                        "NUMBER VARCHAR(20) DEFAULT '', ACCOUNT INT DEFAULT 0, SALESMAN INT DEFAULT 0, ROUTE INT DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, " +
                        FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0, SNAME VARCHAR(100) DEFAULT '', CNAME VARCHAR(100) DEFAULT '', COST DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// FillReport does not write COST or MARGIN, so they keep their default 0 there.
        /// </summary>
        public string BuildReport()
        {
            return "CREATE TABLE ONEX." + Params.Report + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, SAID INT DEFAULT 0, DOCS INT DEFAULT 0, " +
                        "NAME VARCHAR(50) DEFAULT '', AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, " +
                        FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0, COST DECIMAL(18,4) DEFAULT 0, MARGIN DECIMAL(18,4) DEFAULT 0)";
        }

        public string BuildGoodsReport()
        {
            return "CREATE TABLE ONEX." + Params.GoodsReport + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, UNIT INT DEFAULT 0, MAINTAX INT DEFAULT 0, " +
                        "NAME VARCHAR(50) DEFAULT '', BNAME VARCHAR(50) DEFAULT '', QUANTITY DECIMAL(18,4) DEFAULT 0, FREE DECIMAL(18,4) DEFAULT 0, " +
                        "PACKS DECIMAL(18,4) DEFAULT 0, UNITS DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, " +
                        FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0, MRP DECIMAL(18,4) DEFAULT 0)";
        }

        public string TransactionsSQL()
        {
            var sql = "SELECT T.ID, CONCAT(T.DATESORT, T.NUMBER), T.DOCUMENT, T.DATE, '" + Params.Document.DType + "', T.NUMBER, T.ACCOUNT, T.SALESMAN, T.ROUTE, " +
                        "ONEX.GETDOCUMENTADT(T.ID, 'A'), ONEX.GETDOCUMENTADT(T.ID, 'D'), ONEX.GETDOCUMENTADT(T.ID, 'T'), "; //Amount, DPosted, Taxable
            foreach (TaxType ct in Settings.TaxSystem.TaxTypes)
            {
                sql += "ONEX.GETDOCUMENTTAX(T.ID, " + ct.ID.ToString() + "), "; // TaxType
            }
            sql += "T.AMOUNT, ONEX.GETENTITY('S', T.SALESMAN), ONEX.GETENTITY('D', T.CONSULTANT) ";
            sql += "FROM ONEX.TRANS AS T ";
            sql += "WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND ";
            sql += "T.DOCUMENT = " + Params.Document.ID.ToString() + " ";
            // Keeps only rows that have a salesman or route assigned, whichever one FTName names.
            sql += "AND T." + Params.FTName + " > 0";
            if (Params.Location > 0)
                sql += " AND T.LOCATION = " + Params.Location.ToString();
            if (Params.Salesman > 0)
                sql += " AND T.SALESMAN = " + Params.Salesman.ToString();
            if (Params.Consultant > 0)
                sql += " AND T.CONSULTANT = " + Params.Consultant.ToString();
            // Single quotes in the property filter are doubled so that it stays one SQL string
            // literal.
            if (!string.IsNullOrEmpty(Params.FilterProperties))
                sql += " AND ONEX.HAVEPROPERTIES('D', T.ID, '" + Params.FilterProperties.Replace("'", "''") + "') = 'Y'";
            sql += ";";
            return sql;
        }

        /// <summary>
        /// Clears earlier rows, inserts the filtered transactions for the From to To range, then
        /// rebuilds the summary. CommandTimeout 0 lets the statements run with no time limit.
        /// Returns true; SQL errors propagate to the caller.
        /// </summary>
        public async Task<bool> GetTransactions(SqlCommand Command)
        {
            Command.Parameters.Clear();
            Command.CommandText = "DELETE FROM ONEX." + Params.Transactions;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();

            var sql = "INSERT INTO ONEX." + Params.Transactions + " (TRANS, SORTCOL, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, ROUTE, AMOUNT, DPOSTED, TAXABLE, ";
            foreach (TaxType ct in Settings.TaxSystem.TaxTypes)
            {
                sql += "T" + ct.ID.ToString() + ", ";
            }
            sql += "NET, SNAME, CNAME) ";
            sql += TransactionsSQL();
            Command.CommandText = sql;
            Command.Parameters.AddWithValue("@BEGIN", Params.From.GetJustDate());
            Command.Parameters.AddWithValue("@END", Params.To.GetJustDate());
            await Command.ExecuteNonQueryAsync();
            // Removes the date parameters so that they are not sent with the statements FillReport
            // runs on the same command.
            Command.Parameters.Clear();

            await FillReport(Command);

            return true;
        }

        /// <summary>
        /// Writes one row per salesman or route id found in the transactions table, with its
        /// document count and summed amounts, then copies names from the ONEX table named by
        /// FTName. Ids with no match there keep an empty NAME.
        /// </summary>
        public async Task<bool> FillReport(SqlCommand Command)
        {
            Command.CommandText = "DELETE FROM ONEX." + Params.Report;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();

            var sql = "INSERT INTO ONEX." + Params.Report + " (SAID, DOCS, AMOUNT, DPOSTED, TAXABLE, ";
            foreach (TaxType ct in Settings.TaxSystem.TaxTypes)
            {
                sql += "T" + ct.ID.ToString() + ", ";
            }
            sql += "NET) SELECT " + Params.FTName + ", COUNT(*), SUM(AMOUNT), SUM(DPOSTED), SUM(TAXABLE), ";
            foreach (TaxType ct in Settings.TaxSystem.TaxTypes)
            {
                sql += "SUM(T" + ct.ID.ToString() + ") AS T" + ct.ID.ToString() + ", ";
            }
            sql += "SUM(NET) ";
            sql += "FROM ONEX." + Params.Transactions + " GROUP BY " + Params.FTName;
            Command.CommandText = sql;
            await Command.ExecuteNonQueryAsync();

            sql = "UPDATE ONEX." + Params.Report + " SET NAME = SA.NAME ";
            sql += "FROM ONEX." + Params.Report + " AS R INNER JOIN ONEX." + Params.FTName + " AS SA ON R.SAID = SA.ID;";
            Command.CommandText = sql;
            await Command.ExecuteNonQueryAsync();

            return true;
        }

        /// <summary>
        /// Covers only transactions whose salesman or route equals Params.SAID. Each quantity is
        /// divided by the inventory conversion, or by 1 when that is not positive, so 24 with
        /// conversion 12 counts as 2; free rows go to the second sum. When IsBatch is false,
        /// I.BATCH - I.BATCH yields zero, so the BATCH column stays in place while rows are grouped
        /// by goods alone.
        /// </summary>
        public string GoodsReportSQL()
        {
            string sql = "SELECT I.GOODS, " + (Params.IsBatch ? "I.BATCH" : "SUM(I.BATCH - I.BATCH)") + " AS BATCH, " +
                        "SUM(IIF(I.FREE = 'N', I.QUANTITY / CASE WHEN IV.CONVERSION > 0 THEN IV.CONVERSION ELSE 1 END, 0)), " +
                        "SUM(IIF(I.FREE = 'Y', I.QUANTITY / CASE WHEN IV.CONVERSION > 0 THEN IV.CONVERSION ELSE 1 END, 0)), ";
            // With IsSum, PACKS and UNITS are zero placeholders that FillGoodsReport recomputes
            // from the quantity.
            if (Params.IsSum)
            {
                sql += "SUM(I.ALTQUANTITY - I.ALTQUANTITY), SUM(I.ALTQUANTITY - I.ALTQUANTITY), ";
            }
            else
            {
                sql += "SUM(I.ALTQUANTITY), SUM(I.UNITS), ";
            }
            // Amount and DPosted count only rows flagged AMDPOSTED; taxable counts rows with a
            // main tax where either posted flag is set.
            sql += "SUM(CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END), SUM(CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END), " +
                   "SUM(CASE WHEN I.MAINTAX > 0 AND (I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y') THEN I.TAXABLE ELSE 0 END), ";
            foreach (TaxType ct in Settings.TaxSystem.TaxTypes)
            {
                string function = "ONEX.GETROWTAX(I.ID, " + ct.ID.ToString() + ")";
                sql += "SUM(CASE WHEN I.TAXPOSTED = 'Y' THEN " + function + " ELSE 0 END), ";
            }
            // The second zero placeholder fills MRP, which FillGoodsReport sets afterwards.
            sql += "SUM(I.NET), SUM(I.NET - I.NET) ";
            sql += "FROM ONEX." + Params.Transactions + " AS T INNER JOIN ONEX.INVTRANS AS I ON T.TRANS = I.TRANS INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID ";
            sql += "WHERE T." + Params.FTName + " = " + Params.SAID.ToString() + " GROUP BY I.GOODS" + (Params.IsBatch ? ", I.BATCH" : "") + "; ";
            return sql;
        }

        /// <summary>
        /// Reads the transactions table, so GetTransactions must run first, and Params.SAID must be
        /// set. The update copies the goods name, unit and main tax, the batch name (or an empty
        /// string when no batch row matches) and MRP; rows whose goods id is not in ONEX.GOODS are
        /// left as inserted.
        /// </summary>
        public async Task<bool> FillGoodsReport(SqlCommand Command)
        {
            Command.Parameters.Clear();
            Command.CommandText = "DELETE FROM ONEX." + Params.GoodsReport;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();

            var sql = "INSERT INTO ONEX." + Params.GoodsReport + " (GOODS, BATCH, QUANTITY, FREE, PACKS, UNITS, AMOUNT, DPOSTED, TAXABLE, ";
            foreach (TaxType ct in Settings.TaxSystem.TaxTypes)
            {
                sql += "T" + ct.ID.ToString() + ", ";
            }
            sql += "NET, MRP) " + GoodsReportSQL();
            Command.CommandText = sql;
            await Command.ExecuteNonQueryAsync();

            sql = "UPDATE ONEX." + Params.GoodsReport + " SET NAME = G.NAME, BNAME = IIF(B.NAME IS NOT NULL, B.NAME, ''), UNIT = G.UNIT, MAINTAX = G.MAINTAX, ";
            if (Params.IsSum)
            {
                // Quantity 25 with OFACTOR 12 gives 2 packs and 1 unit; an OFACTOR of 1, or one
                // not above zero, leaves both at 0.
                sql += "PACKS = IIF(G.OFACTOR > 0 AND G.OFACTOR != 1, FLOOR(QUANTITY / G.OFACTOR), 0), UNITS = IIF(G.OFACTOR > 0 AND G.OFACTOR != 1, QUANTITY - (FLOOR(QUANTITY / G.OFACTOR) * G.OFACTOR), 0), ";
            }
            sql += "MRP = ONEX.GETANYRATE(G.ID, R.BATCH, 'M') ";
            sql += "FROM ONEX." + Params.GoodsReport + " AS R INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID LEFT OUTER JOIN ONEX.BATCH AS B ON R.BATCH = B.ID;";
            Command.CommandText = sql;
            await Command.ExecuteNonQueryAsync();

            return true;
        }


    }
}
