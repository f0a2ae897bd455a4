/*
 * Builds a salesman-wise or route-wise sales summary in three work tables. The constructor writes
 * the table names into the shared SAParam, and CreateTable drops and recreates the tables, which
 * the fill methods need first. GetTransactions copies qualifying documents with their amounts and
 * taxes into the transactions table, then calls FillReport to total them per salesman or route.
 * FillGoodsReport aggregates the item rows of one chosen SAID. One tax column is generated per
 * entry in Settings.TaxSystem.TaxTypes, so the column lists of the INSERT and SELECT statements
 * line up only while that list stays the same.
 */
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZXing;

namespace Dorleno
{
    public class SATransactionsSQL
    {
        public SAParam Params;
        /// <summary>
        /// The table names are written into the passed SAParam object itself, so any other holder
        /// of that object sees them.
        /// </summary>
        public SATransactionsSQL(SAParam sAParam)
        {
            Params = sAParam;
            Params.Transactions = Utility.GetReportTableName("A");
            Params.Report = Utility.GetReportTableName("B");
            Params.GoodsReport = Utility.GetReportTableName("C");
        }

        /// <summary>
        /// Any existing tables with these names are dropped first, so each run starts from empty
        /// tables. Every statement runs through one command on the given connection.
        /// </summary>
        public void CreateTable(SqlConnection Connection)
        {
            SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + Params.Transactions + "','U') IS NOT NULL DROP TABLE ONEX." + Params.Transactions + "; ", Connection);
            Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + Params.Report + "','U') IS NOT NULL DROP TABLE ONEX." + Params.Report + "; ";
            Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + Params.GoodsReport + "','U') IS NOT NULL DROP TABLE ONEX." + Params.GoodsReport + "; ";
            Command.ExecuteNonQuery();
            Command.CommandText = BuildTransactions();
            Command.ExecuteNonQuery();
            Command.CommandText = BuildReport();
            Command.ExecuteNonQuery();
            Command.CommandText = BuildGoodsReport();
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Column order must match the INSERT in GetTransactions. COST is not in that INSERT's
        /// column list, so it keeps its default of 0.
        /// </summary>
        public string BuildTransactions()
        {
            return "CREATE TABLE ONEX." + Params.Transactions + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', " +
                "DOCUMENT INT DEFAULT 0, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', ACCOUNT INT DEFAULT 0, SALESMAN INT DEFAULT 0, ROUTE INT DEFAULT 0, " +
                "AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, " + FinancialFunctions.GSTFieldsSql() +
                "NET DECIMAL(18,4) DEFAULT 0, SNAME VARCHAR(100) DEFAULT '', CNAME VARCHAR(100) DEFAULT '', COST DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Holds one row per salesman or route. FillReport writes NAME with its UPDATE and never
        /// writes COST or MARGIN.
        /// </summary>
        public string BuildReport()
        {
            return "CREATE TABLE ONEX." + Params.Report + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, SAID INT DEFAULT 0, DOCS INT DEFAULT 0, " +
                "NAME VARCHAR(50) DEFAULT '', AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, " +
                 FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0, COST DECIMAL(18,4) DEFAULT 0, MARGIN DECIMAL(18,4) DEFAULT 0)";
        }

        /// <summary>
        /// Holds one row per goods, or per goods and batch. FillGoodsReport's UPDATE fills NAME,
        /// BNAME, UNIT, MAINTAX, MRP and, when IsSum is set, PACKS and UNITS.
        /// </summary>
        public string BuildGoodsReport()
        {
            return "CREATE TABLE ONEX." + Params.GoodsReport + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, UNIT INT DEFAULT 0, MAINTAX INT DEFAULT 0, " +
                "NAME VARCHAR(50) DEFAULT '', BNAME VARCHAR(50) DEFAULT '', QUANTITY DECIMAL(18,4) DEFAULT 0, FREE DECIMAL(18,4) DEFAULT 0, PACKS DECIMAL(18,4) DEFAULT 0, UNITS DECIMAL(18,4) DEFAULT 0, " +
                "AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, " +
                FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0, MRP DECIMAL(18,4) DEFAULT 0)";
        }

        public string TransactionsSQL()
        {
            string SQL = "SELECT T.ID, CONCAT(T.DATESORT, T.NUMBER), T.DOCUMENT, T.DATE, '" + Params.Document.DType + "', T.NUMBER, T.ACCOUNT, T.SALESMAN, T.ROUTE, " +
                "ONEX.GETDOCUMENTADT(T.ID, 'A'), ONEX.GETDOCUMENTADT(T.ID, 'D'), ONEX.GETDOCUMENTADT(T.ID, 'T'), ";
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
                SQL += "ONEX.GETDOCUMENTTAX(T.ID, " + Tax.ID.ToString() + "), ";
            SQL += "T.AMOUNT, " +
                "ONEX.GETENTITY('S', T.SALESMAN), ONEX.GETENTITY('D', T.CONSULTANT) " +
                "FROM ONEX.TRANS AS T WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END AND ";
            SQL += "T.DOCUMENT = " + Params.Document.ID.ToString() + " AND T." + Params.FTName + " > 0";
            // A zero location, salesman or consultant means no filter on that column.
            if (Params.Location > 0) SQL += " AND T.LOCATION = " + Params.Location.ToString();
            if (Params.Salesman > 0) SQL += " AND T.SALESMAN = " + Params.Salesman.ToString();
            if (Params.Consultant > 0) SQL += " AND T.CONSULTANT = " + Params.Consultant.ToString();
            // Quotes in the property filter are doubled so the text stays inside one SQL string
            // literal.
            if (!string.IsNullOrEmpty(Params.FilterProperties)) SQL += " AND ONEX.HAVEPROPERTIES('D', T.ID, '" + Params.FilterProperties.Replace("'", "''") + "') = 'Y'";
            SQL += ";";
            return SQL;
        }

        /// <summary>
        /// Empties the transactions table, then inserts the rows from TransactionsSQL, passing the
        /// dates through GetJustDate. It then rebuilds the summary through FillReport. A
        /// CommandTimeout of 0 means no time limit. The method returns true whenever it completes,
        /// so errors reach the caller as exceptions.
        /// </summary>
        public async Task<bool> GetTransactions(SqlCommand Command)
        {
            Command.Parameters.Clear();
            Command.CommandText = "DELETE FROM ONEX." + Params.Transactions;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();
            string SQL = "INSERT INTO ONEX." + Params.Transactions + " (TRANS, SORTCOL, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, ROUTE, " +
                "AMOUNT, DPOSTED, TAXABLE, ";
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
                SQL += "T" + Tax.ID.ToString() + ", ";
            SQL += "NET, SNAME, CNAME) ";
            SQL += TransactionsSQL();
            Command.CommandText = SQL;
            Command.Parameters.AddWithValue("@BEGIN", Params.From.GetJustDate());
            Command.Parameters.AddWithValue("@END", Params.To.GetJustDate());
            await Command.ExecuteNonQueryAsync();
            Command.Parameters.Clear();
            await FillReport(Command);
            return true;
        }

        /// <summary>
        /// Groups the copied documents on the SALESMAN or ROUTE column. COUNT(*) fills DOCS and the
        /// money columns are summed. NAME is then joined from the table named by FTName on SAID.
        /// </summary>
        public async Task<bool> FillReport(SqlCommand Command)
        {
            Command.CommandText = "DELETE FROM ONEX." + Params.Report;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();
            string SQL = "INSERT INTO ONEX." + Params.Report + " (SAID, DOCS, AMOUNT, DPOSTED, TAXABLE, ";
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
                SQL += "T" + Tax.ID.ToString() + ", ";
            SQL += "NET) SELECT " + Params.FTName + ", COUNT(*), SUM(AMOUNT), SUM(DPOSTED), SUM(TAXABLE), ";
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
                SQL += "SUM(T" + Tax.ID.ToString() + ") AS T" + Tax.ID.ToString() + ", ";
            SQL += "SUM(NET) FROM ONEX." + Params.Transactions + " GROUP BY " + Params.FTName;
            Command.CommandText = SQL;
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = "UPDATE ONEX." + Params.Report + " SET NAME = SA.NAME " +
                "FROM ONEX." + Params.Report + " AS R INNER JOIN ONEX." + Params.FTName + " AS SA ON R.SAID = SA.ID;";
            await Command.ExecuteNonQueryAsync();
            return true;
        }

        /// <summary>
        /// Select order matches FillGoodsReport's INSERT. When IsBatch is off, SUM(I.BATCH -
        /// I.BATCH) puts an aggregate zero in BATCH so the ungrouped column stays valid. The same
        /// form supplies zero PACKS and UNITS when IsSum is set, and a zero MRP. Quantities are
        /// divided by the inventory conversion, or by 1 when it is not positive, so 24 with
        /// conversion 12 counts 2. Non-free and free quantities are summed separately. Amount and
        /// discount count only when AMDPOSTED is 'Y', and tax only when TAXPOSTED is 'Y'. Rows are
        /// restricted to Params.SAID.
        /// </summary>
        public string GoodsReportSQL()
        {
            string SQL = "SELECT I.GOODS, " + (Params.IsBatch ? "I.BATCH" : "SUM(I.BATCH - I.BATCH)") + " AS BATCH, " +
                "SUM(IIF(I.FREE = 'N', I.QUANTITY / CASE WHEN IV.CONVERSION > 0 THEN IV.CONVERSION ELSE 1 END, 0)), " +
                "SUM(IIF(I.FREE = 'Y', I.QUANTITY / CASE WHEN IV.CONVERSION > 0 THEN IV.CONVERSION ELSE 1 END, 0)), ";
            if (Params.IsSum)
                SQL += "SUM(I.ALTQUANTITY - I.ALTQUANTITY), SUM(I.ALTQUANTITY - I.ALTQUANTITY), ";
            else
                SQL += "SUM(I.ALTQUANTITY), SUM(I.UNITS), ";
            SQL += "SUM(CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END), " +
                "SUM(CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END), SUM(CASE WHEN I.MAINTAX > 0 AND (I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y') THEN I.TAXABLE ELSE 0 END), ";
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
            {
                string TaxValue = "ONEX.GETROWTAX(I.ID, " + Tax.ID.ToString() + ")";
                SQL += "SUM(CASE WHEN I.TAXPOSTED = 'Y' THEN " + TaxValue + " ELSE 0 END), ";
            }
            SQL += "SUM(I.NET), SUM(I.NET - I.NET) " +
                "FROM ONEX." + Params.Transactions + " AS T INNER JOIN ONEX.INVTRANS AS I ON T.TRANS = I.TRANS INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                "WHERE T." + Params.FTName + " = " + Params.SAID.ToString() + " GROUP BY I.GOODS" + (Params.IsBatch ? ", I.BATCH" : "") + "; ";
            return SQL;
        }

        /// <summary>
        /// After the insert, the UPDATE adds the goods details. The batch name comes through a left
        /// join and is '' when there is no batch row. When IsSum is set, QUANTITY is split into
        /// whole packs of G.OFACTOR plus leftover units: 25 with OFACTOR 12 gives PACKS 2 and UNITS
        /// 1. A factor of 0 or 1 gives 0 for both.
        /// </summary>
        public async Task<bool> FillGoodsReport(SqlCommand Command)
        {
            Command.Parameters.Clear();
            Command.CommandText = "DELETE FROM ONEX." + Params.GoodsReport;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();
            string SQL = "INSERT INTO ONEX." + Params.GoodsReport + " (GOODS, BATCH, QUANTITY, FREE, PACKS, UNITS, AMOUNT, DPOSTED, TAXABLE, ";
            foreach (TaxType Tax in Settings.TaxSystem.TaxTypes)
                SQL += "T" + Tax.ID.ToString() + ", ";
            SQL += "NET, MRP) " + GoodsReportSQL();
            Command.CommandText = SQL;
            await Command.ExecuteNonQueryAsync();
            SQL = "UPDATE ONEX." + Params.GoodsReport + " SET NAME = G.NAME, BNAME = IIF(B.NAME IS NOT NULL, B.NAME, ''), UNIT = G.UNIT, MAINTAX = G.MAINTAX, ";
            if (Params.IsSum)
                SQL += "PACKS = IIF(G.OFACTOR > 0 AND G.OFACTOR != 1, FLOOR(QUANTITY / G.OFACTOR), 0), UNITS = IIF(G.OFACTOR > 0 AND G.OFACTOR != 1, QUANTITY - (FLOOR(QUANTITY / G.OFACTOR) * G.OFACTOR), 0), ";
            SQL += "MRP = ONEX.GETANYRATE(G.ID, R.BATCH, 'M') ";
            SQL += "FROM ONEX." + Params.GoodsReport + " AS R INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID LEFT OUTER JOIN ONEX.BATCH AS B ON R.BATCH = B.ID;";
            Command.CommandText = SQL;
            await Command.ExecuteNonQueryAsync();
            return true;
        }

    }
}
