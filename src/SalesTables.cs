/*
 * Creates the ONEX sales schema in SQL Server through one caller-supplied SqlCommand, running each
 * CREATE TABLE in a fixed order. CreateTablesAsync first asks whether ONEX.S_SNO exists. Only when
 * it does not, it runs the builders' statements, each wrapped by Guard so an existing table is
 * skipped, then seeds the settings row and finally creates S_SNO. The public builder methods only
 * return CREATE TABLE text and never touch the database. The one command is reused for every
 * statement, so its CommandText is overwritten throughout and holds the S_SNO statement after a
 * full run.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Holds no state; every call works only through the command passed to CreateTablesAsync.
    /// </summary>
    public static class SalesTables
    {
        /// <summary>
        /// The command must already be tied to an open connection. An exception from any statement
        /// propagates and stops the sequence, leaving the tables created so far in place. Guard
        /// lets a later call skip them. Returns true whenever it finishes without an exception,
        /// whether or not anything was created.
        /// </summary>
        public static async Task<bool> CreateTablesAsync(SqlCommand Command)
        {
            // Starts as "Y" so that a null or DBNull scalar counts as schema present and nothing
            // is created.
            string Sales = "Y";

            // Only ONEX.S_SNO is checked. It is created last, so its presence means the whole set
            // exists. OBJECT_ID with 'U' matches user tables only. If S_SNO is missing, tables that
            // already exist are skipped and the rest are created.
            Command.CommandText = "SELECT IIF(OBJECT_ID('ONEX.S_SNO', 'U') IS NULL, 'N', 'Y') AS SALES;";

            // ExecuteScalarAsync returns the first column of the first row; the IIF query always
            // yields one row holding 'N' or 'Y'.
            object Record = await Command.ExecuteScalarAsync();

            if (Record != null && Record != DBNull.Value)
            {
                Sales = (string)Record;
            }

            // Any result other than "Y" leads to creating every table still absent, S_SNO last.
            if (Sales != "Y")
            {
                // Each statement is awaited before the next because the same command object
                // carries them all, one CommandText at a time. No statement declares a foreign
                // key, so the order among these tables is not forced by constraints.
                Command.CommandText = Guard(Setting());
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = Guard(Slabs());
                await Command.ExecuteNonQueryAsync();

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

                Command.CommandText = Guard(Track());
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

                Command.CommandText = Guard(RouteVisit());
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

                Command.CommandText = Guard(ExUser());
                await Command.ExecuteNonQueryAsync();

                // This inserts the single settings row, so it must follow the S_SETTING creation.
                // Columns not listed take their defaults, for example GEOFENCE 50 and COMMISSION
                // 0. It is added only when the table has no row yet.
                Command.CommandText = "IF NOT EXISTS (SELECT ID FROM ONEX.S_SETTING) INSERT INTO ONEX.S_SETTING (CBASE) VALUES ('P'); ";
                await Command.ExecuteNonQueryAsync();

                // S_SNO is created last, so a run that fails earlier is run again on the next call.
                Command.CommandText = SNO();
                // Unlike the others, this statement is not wrapped by Guard. The check at the
                // start found S_SNO absent, and that is the only way control reaches this line.
                await Command.ExecuteNonQueryAsync();
            }

            return true;
        }

        /// <summary>
        /// Takes the table name from between the 13-character prefix "CREATE TABLE " and the first
        /// " (". For example, "CREATE TABLE ONEX.S_CITY (ID ..." has " (" at index 24, giving
        /// length 11 and name "ONEX.S_CITY". Input must start with that prefix and contain " (";
        /// otherwise IndexOf returns -1, the length becomes -14, and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string Guard(string Sql)
        {
            string Name = Sql.Substring(13, Sql.IndexOf(" (", StringComparison.Ordinal) - 13);
            // The IF governs only the single CREATE TABLE that follows it, including any trailing
            // semicolon.
            return "IF OBJECT_ID('" + Name + "', 'U') IS NULL " + Sql;
        }

        public static string Setting()
        {
            // Meant to hold one row, seeded by CreateTablesAsync. COMMISSION and DISCOUNT are
            // DECIMAL(18,4), so 12.5 is stored as 12.5000.
            return "CREATE TABLE ONEX.S_SETTING (ID INT IDENTITY PRIMARY KEY CLUSTERED, GEOFENCE INT DEFAULT 50, CBASE CHAR(1) DEFAULT 'P', DBASE CHAR(1) DEFAULT 'P', COMMISSION DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0)";
        }

        public static string Slabs()
        {
            // AMOUNT and RATE share the same four-decimal precision; TYPE defaults to 'S' when an
            // insert omits it.
            return "CREATE TABLE ONEX.S_SLAB (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'S', AMOUNT DECIMAL(18,4) DEFAULT 0, RATE DECIMAL(18,4) DEFAULT 0)";
        }

        public static string SNO()
        {
            // This table is the marker: its existence alone decides whether CreateTablesAsync does
            // anything. Renaming it means changing the OBJECT_ID check as well.
            return "CREATE TABLE ONEX.S_SNO (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'O', YEAR INT DEFAULT 26, MONTH INT DEFAULT 1, SNO INT DEFAULT 0)";
        }

        public static string City()
        {
            // CDATE defaults to GETDATE(), the server's local time at insert, so rows get a
            // creation time without the caller sending one.
            return "CREATE TABLE ONEX.S_CITY (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(100) DEFAULT '', REGION INT DEFAULT 0, STATE INT DEFAULT 0, CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Address()
        {
            // Text columns default to '' rather than NULL, so an insert listing only some columns
            // leaves the rest as empty strings. CITY holds an integer id, 0 by default.
            return "CREATE TABLE ONEX.S_ADDRESS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ADA VARCHAR(100) DEFAULT '', ADB VARCHAR(100) DEFAULT '', CITY INT DEFAULT 0, PIN VARCHAR(20) DEFAULT '', MOBILE VARCHAR(20) DEFAULT '', PHONE VARCHAR(100) DEFAULT '', CONTACT VARCHAR(100) DEFAULT '', EMAIL VARCHAR(100) DEFAULT '', TIN VARCHAR(20) DEFAULT '', WEBSITE VARCHAR(100) DEFAULT '')";
        }

        public static string Target()
        {
            return "CREATE TABLE ONEX.S_TARGET (ID INT IDENTITY PRIMARY KEY CLUSTERED, REGION INT DEFAULT 0, SALESMAN INT DEFAULT 0, REX CHAR(1) DEFAULT 'N', PERIOD CHAR(1) DEFAULT 'D', VISITS INT DEFAULT 0, ORDERS INT DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, CUSTOMERS INT DEFAULT 0)";
        }

        public static string GLocation()
        {
            // GEOLOCATION is a persisted computed column built from LATITUDE and LONGITUDE with
            // SRID 4326 (WGS 84), so it cannot be written directly. DECIMAL(10,8) reaches
            // ±99.99999999, covering latitudes up to ±90, and DECIMAL(11,8) reaches ±999.99999999,
            // covering longitudes up to ±180. A row without coordinates gets the point (0, 0).
            return "CREATE TABLE ONEX.S_GLOCATION (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'R', ENTITY INT DEFAULT 0, LATITUDE DECIMAL(10,8) NOT NULL DEFAULT 0, LONGITUDE DECIMAL(11,8) NOT NULL DEFAULT 0, GEOLOCATION AS GEOGRAPHY::Point(LATITUDE, LONGITUDE, 4326) PERSISTED)";
        }

        public static string GVisit()
        {
            // Uses the same coordinate columns and computed point as S_GLOCATION, without the TYPE
            // and ENTITY columns.
            return "CREATE TABLE ONEX.S_GVISIT (ID INT IDENTITY PRIMARY KEY CLUSTERED, LATITUDE DECIMAL(10,8) NOT NULL DEFAULT 0, LONGITUDE DECIMAL(11,8) NOT NULL DEFAULT 0, GEOLOCATION AS GEOGRAPHY::Point(LATITUDE, LONGITUDE, 4326) PERSISTED)";
        }

        public static string Region()
        {
            // PARENT holds another row's id as a plain integer, 0 by default. Nothing in the
            // schema enforces that it refers to an existing region.
            return "CREATE TABLE ONEX.S_REGION (ID INT IDENTITY PRIMARY KEY CLUSTERED, PARENT INT DEFAULT 0, SALESMAN INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', ADDRESS INT DEFAULT 0, DESCRIPTION VARCHAR(500) DEFAULT '', CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Route()
        {
            return "CREATE TABLE ONEX.S_ROUTE (ID INT IDENTITY PRIMARY KEY CLUSTERED, REGION INT DEFAULT 0, LROUTE INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', DESCRIPTION VARCHAR(500) DEFAULT '', CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Track()
        {
            // DATE has no default, so it stays NULL unless supplied, unlike the CDATE columns
            // elsewhere.
            return "CREATE TABLE ONEX.S_TRACK (ID INT IDENTITY PRIMARY KEY CLUSTERED, SALESMAN INT DEFAULT 0, SESSION INT DEFAULT 0, DATE DATETIME, DISTANCE DECIMAL(18,4) DEFAULT 0, LATITUDE DECIMAL(10,8) NOT NULL DEFAULT 0, LONGITUDE DECIMAL(11,8) NOT NULL DEFAULT 0, GEOLOCATION AS GEOGRAPHY::Point(LATITUDE, LONGITUDE, 4326) PERSISTED);";
        }

        public static string Salesman()
        {
            // DORMANT, OLDDATE and NEWDATE have no default and start NULL. The row carries its own
            // coordinates with the same computed GEOLOCATION as the location tables.
            return "CREATE TABLE ONEX.S_SALESMAN (ID INT IDENTITY PRIMARY KEY CLUSTERED, LSALESMAN INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', CODE VARCHAR(20) DEFAULT '', ADDRESS INT DEFAULT 0, ACTIVE CHAR(1) DEFAULT 'Y', DORMANT DATETIME, USERID VARCHAR(10) DEFAULT 'sales', PASSWORD INT DEFAULT 144800, SESSION INT DEFAULT 0, DESCRIPTION VARCHAR(500) DEFAULT '', COMMISSION DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, OLDDATE DATETIME, NEWDATE DATETIME, LATITUDE DECIMAL(10,8) NOT NULL DEFAULT 0, LONGITUDE DECIMAL(11,8) NOT NULL DEFAULT 0, GEOLOCATION AS GEOGRAPHY::Point(LATITUDE, LONGITUDE, 4326) PERSISTED, CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string RegionSalesman()
        {
            // No unique constraint covers REGION and SALESMAN, so the same pair can be inserted
            // more than once.
            return "CREATE TABLE ONEX.S_REGIONSALESMAN (ID INT IDENTITY PRIMARY KEY CLUSTERED, REGION INT DEFAULT 0, SALESMAN INT DEFAULT 0, CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Leave()
        {
            return "CREATE TABLE ONEX.S_LEAVE (ID INT IDENTITY PRIMARY KEY CLUSTERED, SALESMAN INT DEFAULT 0, DATE DATETIME, DESCRIPTION VARCHAR(100) DEFAULT '')";
        }

        public static string Session()
        {
            // LOGIN and LOGOUT start NULL, while PHONE defaults to 'N' and TERMINATED to 0. The
            // coordinate columns match the other location-bearing tables.
            return "CREATE TABLE ONEX.S_SESSION (ID INT IDENTITY PRIMARY KEY CLUSTERED, SALESMAN INT DEFAULT 0, PHONE CHAR(1) DEFAULT 'N', DATESORT VARCHAR(10) DEFAULT '', LOGIN DATETIME, LOGOUT DATETIME, LATITUDE DECIMAL(10,8) NOT NULL DEFAULT 0, LONGITUDE DECIMAL(11,8) NOT NULL DEFAULT 0, GEOLOCATION AS GEOGRAPHY::Point(LATITUDE, LONGITUDE, 4326) PERSISTED, TERMINATED INT DEFAULT 0)";
        }

        public static string Partner()
        {
            return "CREATE TABLE ONEX.S_PARTNER (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(100) DEFAULT '', REGION INT DEFAULT 0, ADDRESS INT DEFAULT 0, DESCRIPTION VARCHAR(500) DEFAULT '', DISCOUNT DECIMAL(18,4) DEFAULT 0, AMOUNT DECIMAL(18,4) DEFAULT 0, CALCULATED DATETIME, CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string Customer()
        {
            // PRICECATEGORY defaults to 1, while the other integer reference columns default to 0.
            // CREDITLIMIT and BALANCE keep four decimals.
            return "CREATE TABLE ONEX.S_CUSTOMER (ID INT IDENTITY PRIMARY KEY CLUSTERED, LLOCATION INT DEFAULT 0, LACCOUNT INT DEFAULT 0, PARTNER INT DEFAULT 0, ROUTE INT DEFAULT 0, NAME VARCHAR(100) DEFAULT '', PRICECATEGORY INT DEFAULT 1, ADDRESS INT DEFAULT 0, CREDITLIMIT DECIMAL(18,4) DEFAULT 0, BALANCE DECIMAL(18,4) DEFAULT 0, UPDATED DATETIME, APPROVED CHAR(1) DEFAULT 'N', BLOCKED CHAR(1) DEFAULT 'N', DESCRIPTION VARCHAR(500) DEFAULT '', LEAD INT DEFAULT 0, LASTVISIT DATETIME, LASTSALESMAN INT DEFAULT 0, CDATE DATETIME DEFAULT GETDATE());";
        }

        public static string RouteVisit()
        {
            return "CREATE TABLE ONEX.S_RVISIT (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, VSORT VARCHAR(30) DEFAULT '', ROUTE INT DEFAULT 0, SALESMAN INT DEFAULT 0)";
        }

        public static string Header()
        {
            // TYPE defaults to 'C' and STATUS to 'D'. The EDITCOUNT and DRCOUNT counters start at
            // 0, and the CHECKIN and CHECKOUT times start NULL.
            return "CREATE TABLE ONEX.S_HEADER (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'C', SALESMAN INT DEFAULT 0, CUSTOMER INT DEFAULT 0, DATE DATETIME, NUMBER VARCHAR(20) DEFAULT '', HSORT VARCHAR(30) DEFAULT '', PREPARED INT DEFAULT 0, SESSION INT DEFAULT 0, CHECKIN DATETIME, CHECKOUT DATETIME, GVISIT INT DEFAULT 0, PHONE CHAR(1) DEFAULT 'N', AMOUNT DECIMAL(18,4) DEFAULT 0, STATUS CHAR(1) DEFAULT 'D', IMPORTED CHAR(1) DEFAULT 'N', UPDATED INT DEFAULT 0, EDITCOUNT INT DEFAULT 0, DRCOUNT INT DEFAULT 0, NOTES VARCHAR(500) DEFAULT '')";
        }

        public static string Detail()
        {
            // HEADER holds an S_HEADER id as a plain integer; deleting a header leaves its detail
            // rows in place unless other code removes them.
            return "CREATE TABLE ONEX.S_DETAIL (ID INT IDENTITY PRIMARY KEY CLUSTERED, HEADER INT DEFAULT 0, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0, FREE CHAR(1) DEFAULT 'N', PRICE DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0, TAX DECIMAL(18,4) DEFAULT 0, NOTES VARCHAR(100) DEFAULT '')";
        }

        public static string Stock()
        {
            // DATE is NULL unless supplied. QUANTITY uses four decimals, so 2.5 units are stored
            // as 2.5000.
            return "CREATE TABLE ONEX.S_STOCK (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, PARTNER INT DEFAULT 0, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, QUANTITY DECIMAL(18,4) DEFAULT 0)";
        }

        public static string MailCategory()
        {
            // PRIORITY defaults to 'D' when a category is inserted by name alone.
            return "CREATE TABLE ONEX.S_CATEGORY (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(100) DEFAULT '', PRIORITY CHAR(1) DEFAULT 'D')";
        }

        public static string MailBox()
        {
            // The column is spelled RECEIPIENT, and queries must use that exact spelling.
            return "CREATE TABLE ONEX.S_MAILBOX (ID INT IDENTITY PRIMARY KEY CLUSTERED, DATE DATETIME, DATESORT VARCHAR(20) DEFAULT '', CATEGORY INT DEFAULT 0, NUMBER VARCHAR(20) DEFAULT '', THREAD INT DEFAULT 0, SENDER INT DEFAULT 0, RECEIPIENT INT DEFAULT 0, TEXT VARCHAR(500) DEFAULT '', AMOUNT DECIMAL(18,4) DEFAULT 0, DISMISS CHAR(1) DEFAULT 'N')";
        }

        public static string ExUser()
        {
            // USERID, PASSWORD and SESSION repeat the S_SALESMAN definitions and defaults, so the
            // two tables store login data in the same shape.
            return "CREATE TABLE ONEX.S_EXUSER (ID INT IDENTITY PRIMARY KEY CLUSTERED, PARTNER INT DEFAULT 0, BLOCKED CHAR(1) DEFAULT 'N', ADMINISTRATOR CHAR(1) DEFAULT 'N', NAME VARCHAR(100) DEFAULT '', USERID VARCHAR(10) DEFAULT 'sales', PASSWORD INT DEFAULT 144800, SESSION INT DEFAULT 0, LOGIN DATETIME, LOGOUT DATETIME, DATESORT VARCHAR(10) DEFAULT '', CDATE DATETIME DEFAULT GETDATE());";
        }
    }
}
