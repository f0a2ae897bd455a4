/*
 * Builds and fills three scratch tables for one BOM or JOBWORK id: a transactions table, a
 * per-goods summary and an empty details table in the shared detail layout. CreateTable must run
 * first to drop and recreate all three. FillTables then copies matching transactions, sums their
 * inventory lines per goods, merges in the BOMDETAIL rows for the same id and writes the amount
 * totals into the grid footers. Both calls must use the same instance, because its fields hold the
 * table names and id.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class BOMJOBSQL
    {
        public string BJ, Field, Transactions, Goods, Details;
        public int BJID;
        decimal Inwards, Outwards;

        public BOMJOBSQL(string bj, int id)
        {
            this.BJ = bj;
            this.Field = (BJ == "B") ? "BOM" : "JOBWORK";
            this.BJID = id;
            Transactions = Utility.GetReportTableName("A");
            Goods = Utility.GetReportTableName("B");
            Details = Utility.GetReportTableName("C");
        }

        public void CreateTable(SqlConnection Connection)
        {
            // Each table is dropped only if it exists as a user table, so a rerun starts empty
            // instead of failing on CREATE TABLE.
            SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + Transactions + "','U') IS NOT NULL DROP TABLE ONEX." + Transactions + "; ", Connection); Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + Goods + "','U') IS NOT NULL DROP TABLE ONEX." + Goods + "; "; Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + Details + "','U') IS NOT NULL DROP TABLE ONEX." + Details + "; "; Command.ExecuteNonQuery();
            Command.CommandText = this.TransactionsTable(); Command.ExecuteNonQuery();
            Command.CommandText = this.GoodsTable(); Command.ExecuteNonQuery();
            Command.CommandText = BJPDetailSQL.DetailsTable(Details); Command.ExecuteNonQuery();
        }

        public string TransactionsTable()
        {
            // TYPE defaults to 'I' and TransactionsSQL never sets it, so every copied row matches
            // the T.TYPE = 'I' filter of BJPDetailSQL.GoodsSQL.
            return "CREATE TABLE ONEX." + Transactions + " (" +
                "ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'I', TRANS INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', DOCUMENT INT DEFAULT 0, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NAME VARCHAR(50) DEFAULT '', MAINSIDE CHAR(1) DEFAULT '', NUMBER VARCHAR(20) DEFAULT ''" +
                ")";
        }

        public string GoodsTable()
        {
            return "CREATE TABLE ONEX." + Goods + " (" +
                "ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, SORTCOL VARCHAR(15) DEFAULT '', DIRECTION CHAR(1) DEFAULT '', SCRAP CHAR(1) DEFAULT '', QUANTITY DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, INWQ DECIMAL(18,4) DEFAULT 0, INWA DECIMAL(18,4) DEFAULT 0, OUTQ DECIMAL(18,4) DEFAULT 0, OUTA DECIMAL(18,4) DEFAULT 0" +
                ")";
        }

        public string TransactionsSQL()
        {
            string Documents = "(T.DOCUMENT = " + Document.GetDocument("STI").ID.ToString() + " OR T.DOCUMENT = " + Document.GetDocument("STO").ID.ToString() + ")";
            // Copies TRANS rows of TYPE 'R' with BALANCE 'Y' whose BOM or JOBWORK column equals
            // BJID and whose document is STI or STO. Each row takes its type, name and MAINSIDE
            // from DOCUMENT, and SORTCOL is DATESORT followed by NUMBER.
            return
                "INSERT INTO ONEX." + Transactions + " (TRANS, SORTCOL, DOCUMENT, DATE, DTYPE, NAME, MAINSIDE, NUMBER) " +
                "SELECT T.ID, CONCAT(T.DATESORT, T.NUMBER), T.DOCUMENT, T.DATE, D.DTYPE, D.NAME, D.MAINSIDE, T.NUMBER " +
                "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                "WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T." + Field + " = " + BJID.ToString() + " AND " + Documents;
        }

        public string GoodsSQL()
        {
            // Builds one row per goods. Lines whose transaction MAINSIDE is 'C' add to INWQ and
            // INWA, 'D' lines add to OUTQ and OUTA, and any other side adds 0. For example, a 'C'
            // line of 10 for 100 and a 'D' line of 4 for 40 give 10, 100, 4, 40, with quantities
            // first divided by CONVERSION.
            return
                "INSERT INTO ONEX." + Goods + " (GOODS, SORTCOL, INWQ, INWA, OUTQ, OUTA) " +
                "SELECT I.GOODS, ONEX.ALPHANUMBER(I.GOODS), SUM(IIF(T.MAINSIDE = 'C', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS INWQ, SUM(IIF(T.MAINSIDE = 'C', I.AMOUNT, 0)) AS INWA, SUM(IIF(T.MAINSIDE = 'D', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS OUTQ, SUM(IIF(T.MAINSIDE = 'D', I.AMOUNT, 0)) AS OUTA " +
                "FROM " +
                "ONEX." + Transactions + " AS T INNER JOIN " +
                "ONEX.INVTRANS AS I ON T.TRANS = I.TRANS INNER JOIN " +
                "ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                "GROUP BY I.GOODS; ";
        }

        public string UpdateGoodsSQL()
        {
            // The BJ value has its quotes doubled, and null becomes an empty string, before it
            // goes into the literal.
            string Query = "SELECT * INTO #BOMDETAIL FROM ONEX.BOMDETAIL WHERE BJ = '" + (BJ ?? "").Replace("'", "''") + "' AND BOMJOB = " + BJID.ToString() + "; ";
            Query += "UPDATE ONEX."+ Goods + " SET DIRECTION = B.DIRECTION, SCRAP = B.SCRAP, QUANTITY = B.QUANTITY, AMOUNT = B.AMOUNT FROM ONEX." + Goods + " AS G INNER JOIN #BOMDETAIL AS B ON G.GOODS = B.GOODS; ";
            // Goods just updated are removed from the temporary copy, so the insert adds only
            // BOMDETAIL goods without transactions, whose INW and OUT columns keep their 0
            // defaults. Running the insert before this delete would duplicate goods.
            Query += "DELETE FROM #BOMDETAIL WHERE GOODS IN (SELECT GOODS FROM ONEX."+ Goods + "); ";
            Query += "INSERT INTO ONEX." + Goods + " (GOODS, DIRECTION, SCRAP, QUANTITY, AMOUNT) SELECT GOODS, DIRECTION, SCRAP, QUANTITY, AMOUNT FROM #BOMDETAIL;";
            return Query;
        }

        public async System.Threading.Tasks.Task<bool> FillTables(SqlConnection Connection, DGrid dGrid)
        {
            // CommandTimeout 0 removes the time limit. The order matters because GoodsSQL reads
            // the transactions table and UpdateGoodsSQL matches against the goods rows.
            SqlCommand Command = new SqlCommand(this.TransactionsSQL(), Connection); Command.CommandTimeout = 0; await Command.ExecuteNonQueryAsync();
            Command.CommandText = this.GoodsSQL(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = this.UpdateGoodsSQL(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = "SELECT SUM(INWA) AS INWT, SUM(OUTA) AS OUTT FROM ONEX." + Goods;
            // An aggregate without GROUP BY returns one row even from an empty table, and its NULL
            // sums become 0 here.
            DataTable dt = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
            if (dt.Rows.Count == 1) { DataRow row = dt.Rows[0];
                Inwards = (row["INWT"] != System.DBNull.Value) ? (Decimal)row["INWT"] : 0;
                Outwards = (row["OUTT"] != System.DBNull.Value) ? (Decimal)row["OUTT"] : 0;
            }
            dGrid.GetColumn("INWA").Footer = this.Inwards.ToString(Settings.Global.NumberFormat);
            dGrid.GetColumn("OUTA").Footer = this.Outwards.ToString(Settings.Global.NumberFormat);
            return true;
        }
    }
}
