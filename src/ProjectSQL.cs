/*
 * Builds and fills the scratch tables for one project id: a transactions table holding both its
 * stock and finance transactions, an expenses table summing them per goods and per account, and an
 * empty details table in the shared detail layout. CreateTable must run first, dropping and
 * recreating all three. FillTables then runs four inserts in order and writes the inward and
 * outward totals into the grid footers. Both calls must use the same instance, since its fields
 * hold the generated table names.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class ProjectSQL
    {
        public int PID;
        public string Transactions, Expenses, Details;
        decimal Inwards, Outwards;

        public ProjectSQL(int pid)
        {
            PID = pid;
            Transactions = Utility.GetReportTableName("A");
            Expenses = Utility.GetReportTableName("B");
            Details = Utility.GetReportTableName("C");
        }

        public void CreateTable(SqlConnection Connection)
        {
            SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + Transactions + "','U') IS NOT NULL DROP TABLE ONEX." + Transactions + "; ", Connection); Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + Expenses + "','U') IS NOT NULL DROP TABLE ONEX." + Expenses + "; "; Command.ExecuteNonQuery();
            Command.CommandText = "IF OBJECT_ID('ONEX." + Details + "','U') IS NOT NULL DROP TABLE ONEX." + Details + "; "; Command.ExecuteNonQuery();
            Command.CommandText = this.TransactionsTable(); Command.ExecuteNonQuery();
            Command.CommandText = this.ExpensesTable(); Command.ExecuteNonQuery();
            Command.CommandText = BJPDetailSQL.DetailsTable(Details); Command.ExecuteNonQuery();
        }

        public string TransactionsTable()
        {
            // TYPE defaults to empty and is set to 'I' or 'F' by the two transaction inserts. This
            // matches the TYPE filters of GoodsSQL, AccountsSQL and the BJPDetailSQL queries.
            return "CREATE TABLE ONEX." + Transactions + " (" +
                "ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT '', TRANS INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', DOCUMENT INT DEFAULT 0, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NAME VARCHAR(50) DEFAULT '', MAINSIDE CHAR(1) DEFAULT '', NUMBER VARCHAR(20) DEFAULT ''" +
                ")";
        }

        public string ExpensesTable()
        {
            // Goods and account rows share this table; TYPE 'G' or 'A' tells them apart, and the
            // id column a row does not use stays 0.
            return "CREATE TABLE ONEX." + Expenses + " (" +
                "ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT '', GOODS INT DEFAULT 0, ACCOUNT INT DEFAULT 0, SORTCOL VARCHAR(16) DEFAULT '', INWQ DECIMAL(18,4) DEFAULT 0, INWA DECIMAL(18,4) DEFAULT 0, OUTQ DECIMAL(18,4) DEFAULT 0, OUTA DECIMAL(18,4) DEFAULT 0" +
                ")";
        }

        public string InventorySQL()
        {
            string Documents = "(T.DOCUMENT = " + Document.GetDocument("STI").ID.ToString() + " OR T.DOCUMENT = " + Document.GetDocument("STO").ID.ToString() + ")";
            // Copies TYPE 'R', BALANCE 'Y' transactions of this project on the STI or STO
            // documents and tags them 'I'.
            return
                "INSERT INTO ONEX." + Transactions + " (TYPE, TRANS, SORTCOL, DOCUMENT, DATE, DTYPE, NAME, MAINSIDE, NUMBER) " +
                "SELECT 'I', T.ID, CONCAT(T.DATESORT, T.NUMBER), T.DOCUMENT, T.DATE, D.DTYPE, D.NAME, D.MAINSIDE, T.NUMBER " +
                "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                "WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.PROJECT = " + PID.ToString() + " AND " + Documents;
        }

        public string FinanceSQL()
        {
            string Documents = "(T.DOCUMENT = " + Document.GetDocument("REC").ID.ToString() + " OR T.DOCUMENT = " + Document.GetDocument("PAY").ID.ToString() + ")";
            // Uses the same filter as InventorySQL but for the REC and PAY documents, tagging rows
            // 'F' so that GoodsSQL skips them.
            return
                "INSERT INTO ONEX." + Transactions + " (TYPE, TRANS, SORTCOL, DOCUMENT, DATE, DTYPE, NAME, MAINSIDE, NUMBER) " +
                "SELECT 'F', T.ID, CONCAT(T.DATESORT, T.NUMBER), T.DOCUMENT, T.DATE, D.DTYPE, D.NAME, D.MAINSIDE, T.NUMBER " +
                "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                "WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.PROJECT = " + PID.ToString() + " AND " + Documents;
        }

        public string GoodsSQL()
        {
            // The 'G' prefix on SORTCOL keeps a goods key apart from an account key built from the
            // same number, so 'G' plus goods 5 differs from 'A' plus account 5. Sums split by
            // MAINSIDE and divide quantities by CONVERSION, as in BOMJOBSQL.GoodsSQL.
            return
                "INSERT INTO ONEX." + Expenses + " (TYPE, GOODS, SORTCOL, INWQ, INWA, OUTQ, OUTA) " +
                "SELECT 'G', I.GOODS, 'G' + ONEX.ALPHANUMBER(I.GOODS), SUM(IIF(T.MAINSIDE = 'C', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS INWQ, SUM(IIF(T.MAINSIDE = 'C', I.AMOUNT, 0)) AS INWA, SUM(IIF(T.MAINSIDE = 'D', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS OUTQ, SUM(IIF(T.MAINSIDE = 'D', I.AMOUNT, 0)) AS OUTA " +
                "FROM " +
                "ONEX." + Transactions + " AS T INNER JOIN " +
                "ONEX.INVTRANS AS I ON T.TRANS = I.TRANS INNER JOIN " +
                "ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                "WHERE T.TYPE = 'I' " +
                "GROUP BY I.GOODS; ";
        }

        public string AccountsSQL()
        {
            string Types = "F.TYPE != '" + FinanceObject.GetRowType(FinanceRowType.BankCash) + "'";
            // BankCash rows are left out. Credits sum into INWA and debits into OUTA, and the
            // quantities stay at 0, so credits of 500 and 200 with a debit of 100 give 700 and
            // 100.
            return
                "INSERT INTO ONEX." + Expenses + " (TYPE, ACCOUNT, SORTCOL, INWA, OUTA) " +
                "SELECT 'A', F.ACCOUNT, 'A' + ONEX.ALPHANUMBER(F.ACCOUNT), SUM(CREDIT) AS INWA, SUM(DEBIT) AS OUTA " +
                "FROM " + "ONEX." + Transactions + " AS T INNER JOIN " + "ONEX.FINTRANS AS F ON T.TRANS = F.TRANS " +
                "WHERE T.TYPE = 'F' AND " + Types + " GROUP BY F.ACCOUNT; ";
        }

        public async Task<bool> FillTables(SqlConnection Connection, DGrid dGrid)
        {
            // Both transaction inserts must finish before GoodsSQL and AccountsSQL, which read the
            // transactions table. CommandTimeout 0 removes the time limit for every statement on
            // this command.
            SqlCommand Command = new SqlCommand(this.InventorySQL(), Connection); Command.CommandTimeout = 0; await Command.ExecuteNonQueryAsync();
            Command.CommandText = this.FinanceSQL(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = this.GoodsSQL(); await Command.ExecuteNonQueryAsync();
            Command.CommandText = this.AccountsSQL(); await Command.ExecuteNonQueryAsync();
            // The totals cover goods and account rows together. An empty table still returns one
            // row, and its NULL sums become 0.
            Command.CommandText = "SELECT SUM(INWA) AS INWT, SUM(OUTA) AS OUTT FROM ONEX." + Expenses;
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
