/*
 * Creates the sales tables in a SQL Server database through a single SqlCommand supplied by the
 * caller. CreateTablesAsync first checks whether ONEX.S_SNO exists as a user table. Only if it is
 * missing does it run each table method's CREATE TABLE text, wrapped by Guard so that a table
 * already present is skipped. The one command object is reused for every statement, so its
 * connection and any transaction stay in effect throughout. No table here declares a foreign key,
 * so the order of the statements matters only in that S_SNO comes last.
 */
namespace Dorleno
{
    using System.Threading.Tasks;
    using Microsoft.Data.SqlClient;

    public static class SalesTables
    {
        /// <summary>
        /// The method always returns true when it completes. An SQL error from the check or from
        /// any CREATE comes out as an exception from the awaited call. Command needs an open
        /// connection before the call, and afterwards its CommandText still holds the last
        /// statement that ran.
        /// </summary>
        public static async Task<bool> CreateTablesAsync(SqlCommand Command)
        {
            // Sales starts as "Y", so a null or DBNull scalar is treated as the tables already
            // existing, and nothing is created.
            string Sales = "Y";

            // OBJECT_ID with type 'U' matches only a user table. The query always returns one row,
            // holding 'N' when S_SNO is missing and 'Y' otherwise.
            Command.CommandText = "SELECT IIF(OBJECT_ID('ONEX.S_SNO', 'U') IS NULL, 'N', 'Y') AS SALES;";
            object Value = await Command.ExecuteScalarAsync();
            if (Value is not null && Value is not System.DBNull)
            {
                Sales = (string)Value;
            }

            // Each statement below, except S_SNO, only creates its table when it is absent, so
            // running this block again after a partial run does not throw.
            if (Sales != "Y")
            {
                // S_SNO is created last. If an earlier statement fails, S_SNO is still absent, and
                // the check above runs the whole block again on the next call.
                Command.CommandText = Guard(City());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Address());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Target());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(GLocation());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(GVisit());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Region());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Route());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Salesman());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(RegionSalesman());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Leave());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Session());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Partner());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Customer());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(VRoute());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Visit());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Header());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Detail());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Stock());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(MailCategory());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(MailBox());
                await Command.ExecuteNonQueryAsync();

                // This statement is not wrapped in Guard, because reaching this line means the
                // check above found S_SNO absent.
                Command.CommandText = SNO();
                await Command.ExecuteNonQueryAsync();
            }

            return true;
        }

        /// <summary>
        /// Guard turns a CREATE TABLE statement into one that runs only when no user table of that
        /// name exists. It takes the table name from the statement itself, so the table methods
        /// need no second copy of their names.
        /// </summary>
        private static string Guard(string Sql)
        {
            // 13 is the length of "CREATE TABLE ", so the name runs from just after that prefix up
            // to the first " (". For City(), " (" sits at index 24, so the length is 24 - 13 = 11,
            // giving ONEX.S_CITY. A string without " (" makes IndexOf return -1, and Substring
            // then throws ArgumentOutOfRangeException.
            string Name = Sql.Substring(13, Sql.IndexOf(" (", System.StringComparison.Ordinal) - 13);
            // For City() this yields "IF OBJECT_ID('ONEX.S_CITY', 'U') IS NULL CREATE TABLE
            // ONEX.S_CITY (...". The name is placed unquoted inside the string literal, so it must
            // not contain an apostrophe.
            return "IF OBJECT_ID('" + Name + "', 'U') IS NULL " + Sql;
        }

        /// <summary>
        /// The text is run as it stands, with no guard, so executing it against a database that
        /// already has S_SNO raises an error.
        /// </summary>
        public static string SNO()
        {
            return "CREATE TABLE ONEX.S_SNO (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'O', YEAR INT DEFAULT 26, MONTH INT DEFAULT 1, SNO INT DEFAULT 0)";
        }

        public static string City()
        {
            // CDATE defaults to GETDATE(), which is the server's local time when the row is
            // inserted. Every other table with a CDATE column uses the same default.
            return "CREATE TABLE ONEX.S_CITY (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(100) DEFAULT '', STATE INT DEFAULT 0, CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Address()
        {
            return "CREATE TABLE ONEX.S_ADDRESS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ADA VARCHAR(100) DEFAULT '', ADB VARCHAR(100) DEFAULT '', CITY INT DEFAULT 0, PIN VARCHAR(20) DEFAULT '', MOBILE VARCHAR(20) DEFAULT '', PHONE VARCHAR(100) DEFAULT '', CONTACT VARCHAR(100) DEFAULT '', EMAIL VARCHAR(100) DEFAULT '', TIN VARCHAR(20) DEFAULT '', WEBSITE VARCHAR(100) DEFAULT '')";
        }

        public static string Target()
        {
            // AMOUNT is DECIMAL(18,4), which holds up to 14 digits before the point and 4 after.
            // The other money and quantity columns in this file use the same type.
            return "CREATE TABLE ONEX.S_TARGET (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'R', ENTITY INT DEFAULT 0, PERIOD CHAR(1) DEFAULT 'D', AMOUNT DECIMAL(18,4) DEFAULT 0, VISITS INT DEFAULT 0, CUSTOMERS INT DEFAULT 0)";
        }

        public static string GLocation()
        {
            // GEOLOCATION is a persisted computed column, stored and recalculated whenever
            // LATITUDE or LONGITUDE changes, and built as a point in SRID 4326 (WGS 84). Both
            // inputs are NOT NULL with default 0, so a row inserted without coordinates gets the
            // point at latitude 0, longitude 0. DECIMAL(10,8) allows 2 integer digits for
            // latitude, and DECIMAL(11,8) allows 3 for longitude.
            return "CREATE TABLE ONEX.S_GLOCATION (TYPE CHAR(1) DEFAULT 'R', ENTITY INT DEFAULT 0, ID INT IDENTITY PRIMARY KEY CLUSTERED, LATITUDE DECIMAL(10,8) NOT NULL DEFAULT 0, LONGITUDE DECIMAL(11,8) NOT NULL DEFAULT 0, GEOLOCATION AS GEOGRAPHY::Point(LATITUDE, LONGITUDE, 4326) PERSISTED)";
        }

        public static string GVisit()
        {
            // This is the same computed point as in S_GLOCATION, but here the coordinates allow
            // NULL and have no default.
            return "CREATE TABLE ONEX.S_GVISIT (ID INT IDENTITY PRIMARY KEY CLUSTERED, LATITUDE DECIMAL(10,8), LONGITUDE DECIMAL(11,8), GEOLOCATION AS GEOGRAPHY::Point(LATITUDE, LONGITUDE, 4326) PERSISTED)";
        }

        public static string Region()
        {
            return "CREATE TABLE ONEX.S_REGION (ID INT IDENTITY PRIMARY KEY CLUSTERED, PARENT INT DEFAULT 0, SALESMAN INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', ADDRESS INT DEFAULT 0, DESCRIPTION VARCHAR(500) DEFAULT '', CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Route()
        {
            return "CREATE TABLE ONEX.S_ROUTE (ID INT IDENTITY PRIMARY KEY CLUSTERED, REGION INT DEFAULT 0, LROUTE INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', DESCRIPTION VARCHAR(500) DEFAULT '', CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Salesman()
        {
            // JOINED and TERMINATED have no default, so they stay NULL unless the insert sets
            // them. USERID and PASSWORD receive fixed defaults when the insert omits them.
            return "CREATE TABLE ONEX.S_SALESMAN (ID INT IDENTITY PRIMARY KEY CLUSTERED, LSALESMAN INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', ADDRESS INT DEFAULT 0, ACTIVE CHAR(1) DEFAULT 'Y', JOINED DATETIME, TERMINATED DATETIME, USERID VARCHAR(10) DEFAULT 'sales', PASSWORD INT DEFAULT 144800, DESCRIPTION VARCHAR(500) DEFAULT '', CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string RegionSalesman()
        {
            return "CREATE TABLE ONEX.S_REGIONSALESMAN (ID INT IDENTITY PRIMARY KEY CLUSTERED, REGION INT DEFAULT 0, SALESMAN INT DEFAULT 0, CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Leave()
        {
            return "CREATE TABLE ONEX.S_LEAVE (ID INT IDENTITY PRIMARY KEY CLUSTERED, SALESMAN INT DEFAULT 0, FDATE DATETIME, TDATE DATETIME, DESCRIPTION VARCHAR(100) DEFAULT '')";
        }

        public static string Session()
        {
            return "CREATE TABLE ONEX.S_SESSION (ID INT IDENTITY PRIMARY KEY CLUSTERED, SALESMAN INT DEFAULT 0, PHONE CHAR(1) DEFAULT 'N', LOGIN DATETIME, LOGOUT DATETIME, TERMINATED INT DEFAULT 0)";
        }

        public static string Partner()
        {
            return "CREATE TABLE ONEX.S_PARTNER (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(100) DEFAULT '', ADDRESS INT DEFAULT 0, USERID VARCHAR(10) DEFAULT 'sales', PASSWORD INT DEFAULT 144800, DESCRIPTION VARCHAR(500) DEFAULT '', CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Customer()
        {
            // Links to other tables are plain INT columns that default to 0 and carry no foreign
            // key. A row inserted without them therefore holds 0, and nothing in the database
            // checks that a referenced ID exists.
            return "CREATE TABLE ONEX.S_CUSTOMER (ID INT IDENTITY PRIMARY KEY CLUSTERED, LLOCATION INT DEFAULT 0, LACCOUNT INT DEFAULT 0, PARTNER INT DEFAULT 0, ROUTE INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', PRICECATEGORY INT DEFAULT 1, ADDRESS INT DEFAULT 0, CREDITLIMIT DECIMAL(18,4) DEFAULT 0, BALANCE DECIMAL(18,4) DEFAULT 0, UPDATED DATETIME, APPROVED CHAR(1) DEFAULT 'N', LEAD INT DEFAULT 0, DATE DATETIME, DESCRIPTION VARCHAR(500) DEFAULT '', CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string VRoute()
        {
            // DATE has no default, so it stays NULL unless the insert supplies it.
            return "CREATE TABLE ONEX.S_VROUTE (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, SALESMAN INT DEFAULT 0, ROUTE INT DEFAULT 0, PREPARED INT DEFAULT 0)";
        }

        public static string Visit()
        {
            return "CREATE TABLE ONEX.S_VISIT (ID INT IDENTITY PRIMARY KEY CLUSTERED, VROUTE INT DEFAULT 0, CUSTOMER INT DEFAULT 0, STATUS CHAR(1) DEFAULT 'N', PHONE CHAR(1) DEFAULT 'N', CHECKIN DATETIME, CHECKOUT DATETIME, GVISIT INT DEFAULT 0, TERMINATED INT DEFAULT 0, PREPARED INT DEFAULT 0)";
        }

        public static string Header()
        {
            // STATUS here is CHAR(2) with default 'NO', unlike the CHAR(1) status columns of
            // S_VISIT and S_MAILBOX.
            return "CREATE TABLE ONEX.S_HEADER (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', VISIT INT DEFAULT 0, SESSION INT DEFAULT 0, LSESSION INT DEFAULT 0, STATUS CHAR(2) DEFAULT 'NO')";
        }

        public static string Detail()
        {
            return "CREATE TABLE ONEX.S_DETAIL (ID INT IDENTITY PRIMARY KEY CLUSTERED, HEADER INT DEFAULT 0, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, FREE CHAR(1) DEFAULT 'N', PRICE DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0, TAX DECIMAL(18,4) DEFAULT 0, NOTES VARCHAR(100) DEFAULT '')";
        }

        public static string Stock()
        {
            return "CREATE TABLE ONEX.S_STOCK (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, PARTNER INT DEFAULT 0, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0)";
        }

        public static string MailCategory()
        {
            return "CREATE TABLE ONEX.S_MAILCATEGORY (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(100) DEFAULT '', PRIORITY CHAR(1) DEFAULT 'L')";
        }

        public static string MailBox()
        {
            // Queries must use the column names exactly as written here, including MAILCATERGORY
            // and RECEIPIENT.
            return "CREATE TABLE ONEX.S_MAILBOX (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', MAILCATERGORY INT DEFAULT 0, THREAD INT DEFAULT 0, SENDER INT DEFAULT 0, RECEIPIENT INT DEFAULT 0, TEXT VARCHAR(500) DEFAULT '', AMOUNT DECIMAL(18,4) DEFAULT 0, STATUS CHAR(1) DEFAULT 'N')";
        }
    }
}
