/*
 * Holds the CREATE TABLE statements for the tax configuration tables in the ONEX schema and runs
 * them in turn on a command supplied by the caller. CreateTablesAsync replaces the command's text
 * for each statement, so the connection and any transaction stay with the caller's command. The
 * statements do not check for existing tables, so they expect none of them to exist. If any
 * statement throws, the exception propagates and the tables created before it remain. Among other
 * columns, these tables hold the MAINTAX rates and the TAXTYPE cess flags that TaxMatrix reads.
 */
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

#nullable disable

namespace Dorleno
{
    public static class TaxTables
    {
        /// <summary>
        /// Create the tax related tables.
        /// </summary>
        public static async Task<bool> CreateTablesAsync(SqlCommand Command)
        {
            Command.CommandText = ComponentTax();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GoodsTax();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = MainTax();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = Relation();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SupplyType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SupplyTypeTaxType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TaxType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TaxBase();
            await Command.ExecuteNonQueryAsync();

            // Reached only when all eight statements succeed; a failure throws rather than
            // returning false.
            return true;
        }

        public static string SupplyType()
        {
            string Command = "CREATE TABLE ONEX.SUPPLYTYPE ";
            Command += "(ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            Command += "NAME VARCHAR(50) DEFAULT '', ";
            Command += "DESCRIPTION VARCHAR(100) DEFAULT '')";
            return Command;
        }

        public static string Relation()
        {
            string Command = "CREATE TABLE ONEX.RELATION ";
            Command += "(ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            Command += "NAME VARCHAR(100) DEFAULT '')";
            return Command;
        }

        /// <summary>
        /// CESS and CESSTYPE hold the single-letter values that TaxMatrix checks: 'Y' marks a cess,
        /// and 'D', 'S' or 'Q' selects normal, state or non-ad-valorem cess.
        /// </summary>
        public static string TaxType()
        {
            string Command = "CREATE TABLE ONEX.TAXTYPE ";
            Command += "(ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            Command += "NAME VARCHAR(30) DEFAULT '', ";
            Command += "SHORTNAME VARCHAR(10) DEFAULT '', ";
            Command += "ACTIVE CHAR(1) DEFAULT 'Y', ";
            Command += "CESS CHAR(1) DEFAULT 'N', ";
            Command += "CESSTYPE CHAR(1) DEFAULT '', ";
            Command += "CESSADD CHAR(1) DEFAULT '', ";
            Command += "RATE DECIMAL(18,4) DEFAULT 0, ";
            Command += "INACCOUNT INT DEFAULT 0, ";
            Command += "OUTACCOUNT INT DEFAULT 0)";
            return Command;
        }

        public static string TaxBase()
        {
            string Command = "CREATE TABLE ONEX.TAXBASE ";
            Command += "(ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            Command += "TAXTYPE INT DEFAULT 0, ";
            Command += "TYPE CHAR(1) DEFAULT 'A', ";
            Command += "ACCOUNT INT DEFAULT 0)";
            return Command;
        }

        public static string SupplyTypeTaxType()
        {
            // A link table with no key: each row pairs a supply type with a tax type and marks
            // with 'Y'/'N' flags whether the pair applies to inwards, outwards or both.
            string Command = "CREATE TABLE ONEX.SUPPLYTYPETAXTYPE ";
            Command += "(SUPPLYTYPE INT DEFAULT 0, ";
            Command += "TAXTYPE INT DEFAULT 0, ";
            Command += "INWARDS CHAR(1) DEFAULT 'Y', ";
            Command += "OUTWARDS CHAR(1) DEFAULT 'Y')";
            return Command;
        }

        public static string MainTax()
        {
            string Command = "CREATE TABLE ONEX.MAINTAX ";
            Command += "(ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            Command += "NAME VARCHAR(30) DEFAULT '', ";
            // This RATE is the value the tax matrix copies into its GST column for lines that
            // reference this row.
            Command += "RATE DECIMAL(18,4) DEFAULT 0, ";
            Command += "ACCOUNTSET INT DEFAULT 1)";
            return Command;
        }

        public static string ComponentTax()
        {
            string Command = "CREATE TABLE ONEX.COMPONENTTAX ";
            // Holds a component rate for each tax type under one main tax rate; nothing here keeps
            // a pair from appearing twice.
            Command += "(TAXTYPE INT DEFAULT 0, ";
            Command += "MAINTAX INT DEFAULT 0, ";
            Command += "RATE DECIMAL(18,4) DEFAULT 0)";
            return Command;
        }

        public static string GoodsTax()
        {
            string Command = "CREATE TABLE ONEX.GOODSTAX ";
            Command += "(GOODS INT DEFAULT 0, ";
            Command += "ACCOUNT INT DEFAULT 0, ";
            Command += "RATE DECIMAL(18,4) DEFAULT 0)";
            return Command;
        }
    }
}
