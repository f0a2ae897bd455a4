/*
 * Copies inventory transaction lines into a work table and aggregates them into report tables in
 * the ONEX schema. The constructor gets four table names from Utility.GetReportTableName, and
 * CreateTable drops and recreates all four. GetTransactions empties and refills the transactions
 * table, runs one tax update per tax type, computes margins and then fills Report with one row per
 * goods. FillMenuReport groups the same rows by a field chosen from GoodsDocumentReport. So
 * CreateTable must come first, and FillMenuReport reads whatever GetTransactions last left. One
 * SqlCommand is passed through these methods, and its parameters are cleared between steps.
 */
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System;

namespace Dorleno
{
    /// <summary>
    /// Holds the settings for one report request. String properties start empty,
    /// GoodsDocumentReport starts as None, and SQL stays null until it is assigned.
    /// </summary>
    public class GDRParams
    {
        public int EntityId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public int Goods { get; set; }
        public string ReportName { get; set; } = "";
        public string Transaction { get; set; } = "";
        public string Location { get; set; } = "";
        public string GSA { get; set; } = "";
        public string Entity { get; set; } = "";
        public string EntityName { get; set; } = "";
        public string GoodsName { get; set; } = "";
        public double MinWidth;
        public GoodsDocumentReport GoodsDocumentReport { get; set; } = GoodsDocumentReport.None;
        public GoodsTransactionsSQL SQL;
    }

    public class GoodsTransactionsSQL
    {
        public string Report;
        public string Transactions;
        public string MenuGoods;
        public string MenuReport;
        /// <summary>
        /// With "A", TransactionsSQL adds no G.TYPE filter; any other value keeps only goods whose
        /// TYPE equals it.
        /// </summary>
        public string GSA = "A";
        /// <summary>
        /// With "A", TransactionsSQL adds no G.TRADING filter; the default "Y" keeps only goods
        /// whose TRADING is 'Y'.
        /// </summary>
        public string Trading = "Y";

        public GoodsTransactionsSQL() 
        {
            Transactions = Utility.GetReportTableName("A");
            Report = Utility.GetReportTableName("B");
            MenuGoods = Utility.GetReportTableName("C");
            MenuReport = Utility.GetReportTableName("D");
        }

        public void CreateTable(SqlConnection Connection)
        {
            // No CommandTimeout is set in this method, so the SqlCommand default of 30 seconds
            // applies to each statement.
            var Command = new SqlCommand("IF OBJECT_ID('ONEX."+ Transactions + "','U') IS NOT NULL DROP TABLE ONEX."+ Transactions + "; ", Connection);
            Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + Report + "','U') IS NOT NULL DROP TABLE ONEX." + Report + "; ";
            Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + MenuGoods + "','U') IS NOT NULL DROP TABLE ONEX." + MenuGoods + "; ";
            Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + MenuReport + "','U') IS NOT NULL DROP TABLE ONEX." + MenuReport + "; ";
            Command.ExecuteNonQuery();

            Command.CommandText = BuildTransactions();
            Command.ExecuteNonQuery();
            Command.CommandText = BuildReport(Report);
            Command.ExecuteNonQuery();
            Command.CommandText = BuildMenuReport();
            Command.ExecuteNonQuery();
            // MenuGoods gets the same layout as Report, so FillReport can fill either one.
            Command.CommandText = BuildReport(MenuGoods);
            Command.ExecuteNonQuery();
        }

        public string BuildTransactions()
        {
            // The INSERT in GetTransactions names these columns explicitly. The text from
            // GSTFieldsSql is joined straight to NET with no comma, so that text must end with its
            // own separator. FillReport and FillMenuReport write one column named T plus each tax
            // type ID, so those columns must be among the ones it returns.
            var Sql = "CREATE TABLE ONEX." + Transactions + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, INVTRANS INT DEFAULT 0, INVENTORY INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', ";
            Sql += "DOCUMENT INT DEFAULT 0, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', ACCOUNT INT DEFAULT 0, PEOPLE INT DEFAULT 0, SALESMAN INT DEFAULT 0, CARDHOLDER INT DEFAULT 0, SUPPLYTYPE INT DEFAULT 0, STATE INT DEFAULT 0, REGISTERED CHAR(1) DEFAULT 'N', COMPOSIT CHAR(1) DEFAULT 'N', TOURIST CHAR(1) DEFAULT 'N', ZERORATE CHAR(1) DEFAULT 'N', EXEMPT CHAR(1) DEFAULT 'N', RCM CHAR(1) DEFAULT 'N', ";
            Sql += "GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, LOCATION INT DEFAULT 0, GOODSGROUP INT DEFAULT 0, GOODSCOMPANY INT DEFAULT 0, DIVISION CHAR(1) DEFAULT 'N', CONVERSION DECIMAL(18,4) DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, FREE CHAR(1) DEFAULT 'N', AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, TAXPOSTED CHAR(1) DEFAULT 'Y', ";
            Sql += "MAINTAX INT DEFAULT 0, " + FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0, COST DECIMAL(18,4) DEFAULT 0, LACCOUNT INT DEFAULT 0, MARGIN DECIMAL(18,4) DEFAULT 0, MPERCENT DECIMAL(18,4) DEFAULT 0)";

            return Sql;
        }

        public string BuildReport(string TableName)
        {
            // TYPE and GOODSTYPE keep these defaults only for rows that find no goods in the
            // update at the end of FillReport.
            var Sql = "CREATE TABLE ONEX." + TableName + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, NAME VARCHAR(50) DEFAULT '', CODE VARCHAR(50) DEFAULT '', TYPE CHAR(1) DEFAULT 'G', UNIT INT DEFAULT 0, GOODSTYPE CHAR(1) DEFAULT 'S', ";
            Sql += "GOODSGROUP INT DEFAULT 0, GOODSCOMPANY INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, FREE DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, ";
            Sql += "MAINTAX INT DEFAULT 0, " + FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0, COST DECIMAL(18,4) DEFAULT 0, MARGIN DECIMAL(18,4) DEFAULT 0, MPERCENT DECIMAL(18,4) DEFAULT 0)";

            return Sql;
        }

        public string TransactionsSQL(int Goods, int Batch, int Location, int Document, int Account, string Filter)
        {
            // An ID of zero or less adds no filter for that value. The @BEGIN and @END bounds are
            // inclusive, and the caller must bind them.
            var Sql = "SELECT T.ID AS TRANS, I.ID AS INVTRANS, I.INVENTORY, CONCAT(T.DATESORT, T.NUMBER) AS SORTCOL, T.DOCUMENT, T.DATE, T.NUMBER, T.ACCOUNT, T.PEOPLE, T.SALESMAN, T.CARDHOLDER, T.SUPPLYTYPE, T.STATE, T.REGISTERED, T.COMPOSIT, T.TOURIST, T.ZERORATE, T.EXEMPT, T.RCM, ";
            Sql += "IV.GOODS, IV.BATCH, IV.LOCATION, G.GOODSGROUP, G.GOODSCOMPANY, I.DIVISION, IV.CONVERSION, I.QUANTITY, I.FREE, ";
            // Amount and discount count only when AMDPOSTED is 'Y', taxable only when TAXPOSTED is
            // 'Y', and net when either one is 'Y'. For example, AMDPOSTED 'N' with TAXPOSTED 'Y'
            // gives AMOUNT 0 and DPOSTED 0 but keeps TAXABLE and NET. Quantity is always copied.
            Sql += "CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END AS AMOUNT, ";
            Sql += "CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END AS DPOSTED, ";
            Sql += "CASE WHEN I.TAXPOSTED = 'Y' THEN I.TAXABLE ELSE 0 END AS TAXABLE, ";
            Sql += "I.TAXPOSTED, I.MAINTAX, ";
            Sql += "CASE WHEN I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y' THEN I.NET ELSE 0 END AS NET, I.COST, I.ACCOUNT AS LACCOUNT ";
            Sql += "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID INNER JOIN ONEX.GOODS AS G ON IV.GOODS = G.ID ";
            Sql += "WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE >= @BEGIN AND T.DATE <= @END";

            if (Account > 0)
                Sql += " AND T.ACCOUNT = " + Account.ToString();

            if (Document > 0)
                Sql += " AND T.DOCUMENT = " + Document.ToString();

            if (Goods > 0)
                Sql += " AND IV.GOODS = " + Goods.ToString();

            if (Batch > 0)
                Sql += " AND IV.BATCH = " + Batch.ToString();

            if (Location > 0)
                Sql += " AND IV.LOCATION = " + Location.ToString();

            if (GSA != "A")
                Sql += " AND G.TYPE = '" + GSA?.Replace("'", "''") + "'";

            if (Trading != "A")
                Sql += " AND G.TRADING = '" + Trading?.Replace("'", "''") + "'";

            // Only transactions for which ONEX.HAVEPROPERTIES('D', ID, Filter) returns 'Y' are
            // kept. Single quotes in Filter are doubled so it stays one string literal.
            if (!string.IsNullOrEmpty(Filter))
                Sql += $" AND ONEX.HAVEPROPERTIES('D', T.ID, '{Filter.Replace("'", "''")}') = 'Y'";

            Sql += ";";

            return Sql;
        }

        public async Task<bool> GetTransactions(SqlCommand Command, int Goods, int Batch, int Location, int Document, int Account, DateTime Begin, DateTime End, string Filter)
        {
            // The command arrives from the caller and may still carry earlier parameters. DELETE
            // empties the table but does not reset its IDENTITY counter.
            Command.Parameters.Clear();
            Command.CommandText = "DELETE FROM ONEX." + Transactions;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();

            var Sql = "INSERT INTO ONEX." + Transactions + " (TRANS, INVTRANS, INVENTORY, SORTCOL, DOCUMENT, DATE, NUMBER, ACCOUNT, PEOPLE, SALESMAN, CARDHOLDER, SUPPLYTYPE, STATE, REGISTERED, COMPOSIT, TOURIST, ZERORATE, EXEMPT, RCM, GOODS, BATCH, LOCATION, GOODSGROUP, GOODSCOMPANY, DIVISION, CONVERSION, QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, TAXPOSTED, MAINTAX, NET, COST, LACCOUNT) ";
            Sql += TransactionsSQL(Goods, Batch, Location, Document, Account, Filter);

            Command.CommandText = Sql;
            // TransactionsSQL refers to @BEGIN and @END but adds no parameters, so they are bound
            // here.
            Command.Parameters.AddWithValue("@BEGIN", Begin.GetJustDate());
            Command.Parameters.AddWithValue("@END", End.GetJustDate());
            await Command.ExecuteNonQueryAsync();

            // The parameters are cleared so that the statements that follow run without the two
            // date parameters.
            Command.Parameters.Clear();

            await GetGST(Command);

            // MARGIN has to be written in its own statement first, because within a single UPDATE
            // SQL Server evaluates SET expressions against the values before the update. For
            // example, AMOUNT 120, DPOSTED 10 and COST 80 give MARGIN 30, and then MPERCENT 37.5.
            // A COST of zero or less sets both to 0.
            Command.CommandText = "UPDATE ONEX." + Transactions + " SET MARGIN = CASE WHEN COST > 0 THEN (AMOUNT - DPOSTED - COST) ELSE 0 END;";
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = "UPDATE ONEX." + Transactions + " SET MPERCENT = CASE WHEN COST > 0 THEN ((MARGIN * 100) / COST) ELSE 0 END;";
            await Command.ExecuteNonQueryAsync();

            // Report is filled from every row just inserted, with no WHERE.
            await FillReport(Command, Report);

            return true;
        }

        /// <summary>
        /// ReportTable must have the BuildReport layout. A non-empty Where is added after WHERE as
        /// given. Quantities are divided by CONVERSION, and a CONVERSION of zero or less counts as
        /// 1. For example, QUANTITY 24 with CONVERSION 12 adds 2 to QUANTITY if FREE is 'N', or 2
        /// to FREE if FREE is 'Y'.
        /// </summary>
        public async Task<bool> FillReport(SqlCommand Command, string ReportTable, string Where = "")
        {
            Command.CommandText = "DELETE FROM ONEX." + ReportTable;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();

            var Sql = "INSERT INTO ONEX." + ReportTable + " (GOODS, QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, ";
            // This loop and the next one walk the same TaxTypes in the same order, so the inserted
            // column list and the select list line up column for column.
            foreach (var Type in Settings.TaxSystem.TaxTypes)
            {
                Sql += ("T" + Type.ID.ToString() + ", ");
            }
            Sql += "NET, COST, MARGIN) SELECT GOODS, SUM(IIF(FREE = 'N', QUANTITY / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END, 0)) AS QUANTITY, SUM(IIF(FREE = 'Y', QUANTITY / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END, 0)) AS FREE, SUM(AMOUNT) AS AMOUNT, SUM(DPOSTED) AS DPOSTED, SUM(TAXABLE) AS TAXABLE, ";
            foreach (var Type in Settings.TaxSystem.TaxTypes)
            {
                Sql += ("SUM(T" + Type.ID.ToString() + ") AS T" + Type.ID.ToString() + ", ");
            }
            Sql += "SUM(NET) AS NET, SUM(COST) AS COST, SUM(MARGIN) AS MARGIN FROM ONEX." + Transactions + (!string.IsNullOrEmpty(Where) ? " WHERE " : "") + Where + " GROUP BY GOODS";

            Command.CommandText = Sql;
            await Command.ExecuteNonQueryAsync();

            // Goods attributes are copied in by joining ONEX.GOODS. MPERCENT is computed from the
            // summed margin and cost, not by averaging the rows' percentages. For example, rows
            // with cost 50 and margin 10 and with cost 150 and margin 15 give 25 * 100 / 200 =
            // 12.5.
            Command.CommandText = "UPDATE ONEX." + ReportTable + " SET NAME = G.NAME, CODE = G.CODE, TYPE = G.TYPE, UNIT = G.UNIT, GOODSTYPE = G.GOODSTYPE, GOODSGROUP = G.GOODSGROUP, GOODSCOMPANY = G.GOODSCOMPANY, MAINTAX = G.MAINTAX, MPERCENT = CASE WHEN COST > 0 THEN ((MARGIN * 100) / COST) ELSE 0 END FROM ONEX." + ReportTable + " AS R INNER JOIN ONEX.GOODS AS G ON R.GOODS = G.ID;";
            await Command.ExecuteNonQueryAsync();

            return true;
        }

        /// <summary>
        /// Runs one statement built by FinancialFunctions.UpdateGSTSql against the transactions
        /// table for each tax type, in turn, on the shared command. GetTransactions calls it after
        /// the insert and before the margin updates.
        /// </summary>
        public async Task<bool> GetGST(SqlCommand Command)
        {
            Command.CommandTimeout = 0;
            foreach (var Tax in Settings.TaxSystem.TaxTypes)
            {
                Command.CommandText = FinancialFunctions.UpdateGSTSql(Tax, "ONEX." + Transactions);
                await Command.ExecuteNonQueryAsync();
            }
            return true;
        }

        public string GetTableORField(GoodsDocumentReport goodsDocumentReport, string Type)
        {
            // Type "T" asks for the table to join to and any other value asks for the column to
            // group by. The two answers are the same name except for Link, which joins ACCOUNT but
            // groups by LACCOUNT. None, and any value not listed, give an empty string.
            return goodsDocumentReport switch
            {
                GoodsDocumentReport.Category => "GOODSGROUP",
                GoodsDocumentReport.Manufacturer => "GOODSCOMPANY",
                GoodsDocumentReport.Tax => "MAINTAX",
                GoodsDocumentReport.Party => "ACCOUNT",
                GoodsDocumentReport.Salesman => "SALESMAN",
                GoodsDocumentReport.PointsCard => "CARDHOLDER",
                GoodsDocumentReport.CustomerCash => "PEOPLE",
                GoodsDocumentReport.SupplyType => "SUPPLYTYPE",
                GoodsDocumentReport.State => "STATE",
                GoodsDocumentReport.Link => Type == "T" ? "ACCOUNT" : "LACCOUNT",
                _ => "",
            };
        }

        public string BuildMenuReport()
        {
            // EID holds the group key. NAME keeps '(None)' when no row of the joined table has
            // that ID, for example when EID is 0.
            var Sql = "CREATE TABLE ONEX." + MenuReport + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, EID INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '(None)', AMOUNT DECIMAL(18,4) DEFAULT 0, DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, ";
            Sql += FinancialFunctions.GSTFieldsSql() + "NET DECIMAL(18,4) DEFAULT 0, COST DECIMAL(18,4) DEFAULT 0, MARGIN DECIMAL(18,4) DEFAULT 0, MPERCENT DECIMAL(18,4) DEFAULT 0)";

            return Sql;
        }

        public async Task<bool> FillMenuReport(SqlCommand Command, GoodsDocumentReport goodsDocumentReport)
        {
            // For Category this groups by the GOODSGROUP column and takes names from
            // ONEX.GOODSGROUP. For Link it groups by LACCOUNT and takes names from ONEX.ACCOUNT.
            var TableName = GetTableORField(goodsDocumentReport, "T");
            var FieldName = GetTableORField(goodsDocumentReport, "F");

            Command.CommandText = "DELETE FROM ONEX." + MenuReport;
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();

            var Sql = "INSERT INTO ONEX." + MenuReport + " (EID, AMOUNT, DPOSTED, TAXABLE, ";
            foreach (var Type in Settings.TaxSystem.TaxTypes)
            {
                Sql += ("T" + Type.ID.ToString() + ", ");
            }
            Sql += "NET, COST, MARGIN) SELECT " + FieldName + ", SUM(AMOUNT) AS AMOUNT, SUM(DPOSTED) AS DPOSTED, SUM(TAXABLE) AS TAXABLE, ";
            foreach (var Type in Settings.TaxSystem.TaxTypes)
            {
                Sql += ("SUM(T" + Type.ID.ToString() + ") AS T" + Type.ID.ToString() + ", ");
            }
            // There is no WHERE here, so every row GetTransactions left in the transactions table
            // is grouped.
            Sql += "SUM(NET) AS NET, SUM(COST) AS COST, SUM(MARGIN) AS MARGIN FROM ONEX." + Transactions + " GROUP BY " + FieldName + "";

            Command.CommandText = Sql;
            await Command.ExecuteNonQueryAsync();

            // Names are looked up by matching EID to the ID of the chosen table. MPERCENT comes
            // from the group's summed margin and cost, as in FillReport.
            Command.CommandText = "UPDATE ONEX." + MenuReport + " SET NAME = E.NAME, MPERCENT = CASE WHEN COST > 0 THEN ((MARGIN * 100) / COST) ELSE 0 END FROM ONEX." + MenuReport + " AS R INNER JOIN ONEX." + TableName + " AS E ON R.EID = E.ID;";
            await Command.ExecuteNonQueryAsync();

            return true;
        }
    }
}
