/*
 * Builds a scratch report table in the ONEX schema, named from a prefix, and fills it with
 * inventory transaction lines for a date range and an optional location. GetRowsAsync drops any
 * old table of that name, creates it from BuildTable, inserts the rows, and then runs one GST
 * update per tax type, all on the caller's connection.
 */
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class MaterialTransactions
    {
        public int Location;
        public DateTime From;
        public DateTime To;
        public string Transactions;

        public MaterialTransactions(int location, DateTime from, DateTime to, string Prefix = "A")
        {
            Location = location;
            From = from.GetJustDate();
            To = to.GetJustDate();
            Transactions = Utility.GetReportTableName(Prefix);
        }
        public string BuildTable()
        {
            // The text from GSTFieldsSql is placed between the MAINTAX and NET column definitions.
            return "CREATE TABLE ONEX." + Transactions + " (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, INVTRANS INT DEFAULT 0, DOCUMENT INT DEFAULT 0, "
                    + "GOODS INT DEFAULT 0, AMDPOSTED CHAR(1) DEFAULT 'Y', TAXPOSTED CHAR(1) DEFAULT 'Y', QUANTITY DECIMAL(18,4) DEFAULT 0, FREE DECIMAL(18,4) DEFAULT 0, "
                    + "AMOUNT DECIMAL(18,4) DEFAULT 0"
                    + ", DPOSTED DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, MAINTAX INT DEFAULT 0, " + FinancialFunctions.GSTFieldsSql()
                    + "NET DECIMAL(18,4) DEFAULT 0)";
        }
        public async Task<bool> GetRowsAsync(SqlConnection Connection)
        {
            string Sql = "";
            // Dropping first lets a rerun with the same table name get past the CREATE TABLE that
            // follows.
            Sql = "IF OBJECT_ID('ONEX." + Transactions + "','U') IS NOT NULL DROP TABLE ONEX." + Transactions + "; ";
            SqlCommand Command = new(Sql, Connection);
            // A timeout of 0 lets these statements run without a time limit.
            Command.CommandTimeout = 0;
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BuildTable();
            await Command.ExecuteNonQueryAsync();

            // Quantity is divided by the conversion, or by 1 when the conversion is not positive.
            // For example, 24 with conversion 12 gives 2, which goes to QUANTITY when FREE is 'N'
            // and to FREE when it is 'Y'. Amounts are zeroed unless their posted flag is 'Y'. Only
            // type 'R', document at most 9, balance 'Y' and dates within the inclusive range are
            // taken.
            Sql = "INSERT INTO ONEX." + Transactions + " (TRANS, INVTRANS, DOCUMENT, GOODS, AMDPOSTED, TAXPOSTED, QUANTITY, FREE, AMOUNT, DPOSTED, TAXABLE, MAINTAX, NET) " +
                  "SELECT T.ID, I.ID, T.DOCUMENT, I.GOODS, I.AMDPOSTED, I.TAXPOSTED, " +
                    "IIF(I.FREE = 'N', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0), IIF(I.FREE = 'Y', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0), " +
                  "IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0), IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0), " +                        
                  "IIF(I.TAXPOSTED = 'Y', I.TAXABLE, 0), I.MAINTAX, I.NET " +
                  "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER JOIN ONEX.INVENTORY AS IV " +
                  "ON I.INVENTORY = IV.ID WHERE T.TYPE = 'R' AND T.DOCUMENT <= 9 AND T.BALANCE = 'Y' AND T.DATE >= @FROM AND T.DATE <= @TO";

            // A Location of zero or less leaves the location unfiltered.
            if (Location > 0) { Sql += " AND IV.LOCATION = " + Location.ToString(); }

            Command.CommandText = Sql;
            Command.Parameters.AddWithValue("@FROM", From);
            Command.Parameters.AddWithValue("@TO", To);
            await Command.ExecuteNonQueryAsync();
            // Cleared so that the GST update statements run without the date parameters.
            Command.Parameters.Clear();
            foreach (var t in Settings.TaxSystem.TaxTypes)
            {
                Command.CommandText = FinancialFunctions.UpdateGSTSql(t, "ONEX." + Transactions);
                await Command.ExecuteNonQueryAsync();
            }
            // Failures surface as exceptions, so the only value returned is true.
            return true;
        }
    }
}
