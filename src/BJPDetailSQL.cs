/*
 * Builds SQL Server statements for a detail listing: DetailsTable creates the details table, and
 * GoodsSQL or AccountsSQL copy the rows of one goods id or one account id from an already filled
 * transactions table into it. BJPDetailSQLParams holds those table names, ids and labels in one
 * object.
 */
namespace Dorleno
{
    public static class BJPDetailSQL
    {
        /// <summary>
        /// Reads only transactions rows of TYPE 'I'. Quantity is kept as stored when DIVISION is
        /// 'Y'. Otherwise it is divided by CONVERSION, or by 1 when CONVERSION is not positive, so
        /// 24 with CONVERSION 12 gives 2.
        /// </summary>
        public static string GoodsSQL(string Transactions, string Details, int Goods)
        {
            return
                "INSERT INTO ONEX." + Details + " (TRANS, DOCUMENT, SORTCOL, GOODS, DATE, DTYPE, NUMBER, NAME, DIVISION, QUANTITY, AMOUNT) " +
                "SELECT T.TRANS, T.DOCUMENT, ONEX.GETDATESORT(T.DATE) + T.NUMBER, I.GOODS, T.DATE, T.DTYPE, T.NUMBER, T.NAME, I.DIVISION, IIF(I.DIVISION = 'Y', I.QUANTITY, I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)), I.AMOUNT " +
                "FROM " +
                "ONEX." + Transactions + " AS T INNER JOIN " +
                "ONEX.INVTRANS AS I ON T.TRANS = I.TRANS INNER JOIN " +
                "ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID " +
                "WHERE T.TYPE = 'I' AND I.GOODS = " + Goods.ToString() + ";";
        }

        public static string AccountsSQL(string Transactions, string Details, int Account)
        {
            // BankCash rows are excluded, and each copied amount is CREDIT plus DEBIT.
            string Types = "F.TYPE != '" + FinanceObject.GetRowType(FinanceRowType.BankCash) + "'";
            return
                "INSERT INTO ONEX." + Details + " (TRANS, DOCUMENT, SORTCOL, ACCOUNT, DATE, DTYPE, NUMBER, NAME, AMOUNT) " +
                "SELECT T.TRANS, T.DOCUMENT, ONEX.GETDATESORT(T.DATE) + T.NUMBER, F.ACCOUNT, T.DATE, T.DTYPE, T.NUMBER, T.NAME, F.CREDIT + F.DEBIT " +
                "FROM ONEX." + Transactions + " AS T INNER JOIN ONEX.FINTRANS AS F ON T.TRANS = F.TRANS WHERE T.TYPE = 'F' AND " + Types + " AND F.ACCOUNT = " + Account.ToString() + ";";
        }

        /// <summary>
        /// Carries both GOODS and ACCOUNT so that either insert can fill it; the column an insert
        /// does not name stays at 0.
        /// </summary>
        public static string DetailsTable(string TableName)
        {
            return "CREATE TABLE ONEX." + TableName + " (" +
                "ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT '', GOODS INT DEFAULT 0, ACCOUNT INT DEFAULT 0, DATE DATETIME, DTYPE CHAR(3) DEFAULT '', NUMBER VARCHAR(20) DEFAULT '', NAME VARCHAR(50) DEFAULT '', DIVISION CHAR(1) DEFAULT '', QUANTITY DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0" +
                ")";
        }
    }

    public class BJPDetailSQLParams
    {
        public string BJP, BJPName, Transactions, Details, Name;
        public int Goods, Account;

        public BJPDetailSQLParams(string bjp, string bjpname, string transactions, string details, int goods, int account, string name)
        {
            this.BJP = bjp; this.BJPName = bjpname; this.Transactions = transactions; this.Details = details;
            this.Goods = goods; this.Account = account; this.Name = name;
        }
    }
}
