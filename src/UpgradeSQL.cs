/*
 * Builds, as plain strings, the T-SQL text of a series of stored procedures in the ONEX schema
 * that bring a database's tables and seed rows up to a given version. Each public method returns
 * one complete CREATE PROCEDURE batch and runs nothing itself; the text only takes effect once it
 * is executed and the procedure is later called. Every procedure shares one frame: it validates
 * the session inside a serializable transaction, reads the stored version from ONEX.SETTING,
 * applies its gated steps only when that version is older, records the new version, logs it
 * through ONEX.LOGMESSAGE, and rolls back and rethrows on any error. The version rows in
 * ONEX.SETTING carry state from one procedure to the next, and later scripts alter tables that
 * earlier ones create.
 */
namespace Dorleno
{
    /// <summary>
    /// Holds no fields. Each method builds its text from string literals alone, so a given method
    /// always returns the same string, and the methods can be called in any order. The procedures
    /// raise the stored major one step at a time, from 1 in VERSIONONE to 6 in VERSIONSIX. Later
    /// scripts alter tables that only earlier scripts create, for example PRODBOM and MACHINEUSAGE,
    /// so the procedures themselves must run in ascending order even though building their text
    /// does not need to.
    /// </summary>
    public static class UpgradeSQL
    {
        /// <summary>
        /// Returns the text for ONEX.VERSIONONE, which takes an operator id and a session id.
        /// Running the text only creates the procedure. CREATE PROCEDURE must be the first
        /// statement of its batch, so the text has to be sent as a batch of its own, and it raises
        /// an error if a procedure of that name already exists. The procedure seeds print-form rows
        /// on every call and moves Major to 1 only when the stored value is lower.
        /// </summary>
        public static string VersionOne()
        {
            // The procedure text grows by appending fragments. A fragment either ends in a space
            // or the next one begins with spaces, so keywords stay apart when the pieces are
            // joined; for example, 'AS ' is followed by 'SET NOCOUNT ON'.
            string sql = string.Empty;

            // The two parameters are passed only to ONEX.VALIDATESESSION and ONEX.LOGMESSAGE; no
            // other step reads them.
            sql += "CREATE PROCEDURE ONEX.VERSIONONE (@OPERATOR INT, @SESSION INT) AS ";
            // NOCOUNT keeps row-count messages out of what the caller receives. XACT_ABORT makes
            // any runtime error doom the whole transaction, so a failure in a later step, such as
            // the fifth insert, cannot leave the first four standing on their own.
            sql += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
            sql += "DECLARE @VERSION INT; ";
            sql += "DECLARE @NEWVERSION INT = 1; ";
            sql += "DECLARE @ENO INT = 99999; ";
            sql += "DECLARE @ERROR VARCHAR(200); ";
            sql += "DECLARE @MESSAGE VARCHAR(200); ";
            // SERIALIZABLE keeps range locks on every row range that an IF NOT EXISTS test or a
            // version SELECT reads, until COMMIT. Another transaction therefore cannot insert a
            // matching PRINTFORM row, or change the Major setting, between a check and the write
            // that depends on it.
            sql += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            sql += "BEGIN TRY ";
            sql += "  BEGIN TRANSACTION; ";
            // The session check runs first and inside TRY. Any error it raises goes to the CATCH
            // block, rolls back the still-empty transaction and reaches the caller before any row
            // is touched.
            sql += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";

            sql += "  /* STEP 1 : Add Rows to Existing Tables */ ";

            // Step 1 sits outside the version gate and runs on every call. Each of the ten inserts
            // is guarded by NOT EXISTS on its REPORT and TYPE pair, so repeated calls still leave
            // one row per pair. The pairs are five report letters (L, S, T, P, B), each with a
            // text form 'T' and a graphical form 'G'.
            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'L' AND TYPE = 'T') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Ledger - Text', 'L', 'T'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'L' AND TYPE = 'G') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Ledger - Graphical', 'L', 'G'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'S' AND TYPE = 'T') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Stores Ledger - Text', 'S', 'T'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'S' AND TYPE = 'G') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Stores Ledger - Graphical', 'S', 'G'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'T' AND TYPE = 'T') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Trial Balance - Text', 'T', 'T'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'T' AND TYPE = 'G') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Trial Balance - Graphical', 'T', 'G'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'P' AND TYPE = 'T') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Profit or Loss Account - Text', 'P', 'T'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'P' AND TYPE = 'G') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Profit or Loss Account - Graphical', 'P', 'G'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'B' AND TYPE = 'T') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Balance Sheet - Text', 'B', 'T'); ";
            sql += "  END; ";

            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'B' AND TYPE = 'G') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Balance Sheet - Graphical', 'B', 'G'); ";
            sql += "  END; ";

            sql += "  /* STEP 2 : Get Version */ ";
            // A SELECT that assigns a variable leaves it unchanged when no row matches, so without
            // a 'Major' setting @VERSION stays NULL. 'NULL < 1' is unknown rather than true, so
            // the IF below skips the upgrade and the version write. The Step 1 rows are still
            // inserted and committed.
            sql += "  SELECT @VERSION = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; ";

            // This gate makes repeat calls harmless: once Major is 1 or higher, the block is
            // skipped and the transaction commits with no change. Steps 3 and 4 are empty
            // placeholders in this script.
            sql += "  IF @VERSION < @NEWVERSION ";
            sql += "  BEGIN ";
            sql += "    /* STEP : 3 Add Column to Existing Tables */ ";

            sql += "    /* STEP : 4 Add New Tables */ ";

            sql += "    /* STET : 5 Save Current Version */ ";
            // The version is written after the schema steps and inside the same transaction. If
            // any earlier step fails, Major keeps its old value and the next call retries the
            // whole block.
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWVERSION WHERE PROPERTY = 'Major'; ";

            sql += "    /* STEP : 6 Log */ ";
            // STR right-justifies the number in a ten-character field padded with spaces. LTRIM
            // and RTRIM remove the padding, so version 1 yields 'Data Upgrade : Version 1' with no
            // blanks before the digit.
            sql += "    SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWVERSION))); ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
            sql += "  END; ";
            sql += "  COMMIT TRANSACTION; ";
            sql += "END TRY ";
            sql += "BEGIN CATCH ";
            // With XACT_ABORT on, an error can leave the transaction doomed or already ended.
            // Testing @@TRANCOUNT first means ROLLBACK runs only when a transaction is still open,
            // so the rollback does not raise an error of its own.
            sql += "  IF @@TRANCOUNT > 0 ";
            sql += "  BEGIN ";
            sql += "    ROLLBACK TRANSACTION; ";
            sql += "  END; ";
            // THROW with no arguments re-raises the caught error with its original number and
            // message. The caller sees why the upgrade stopped, and nothing from the call remains
            // committed.
            sql += "  THROW; ";
            sql += "END CATCH; ";
            sql += "RETURN;";

            // The caller gets the finished CREATE PROCEDURE text; nothing in it runs until the
            // created procedure is called with @OPERATOR and @SESSION.
            return sql;
        }

        /// <summary>
        /// Returns the text for ONEX.VERSIONTWO, which uses the same frame as VERSIONONE but has no
        /// ungated rows. Its only schema change is a MOVETOQUANTITY column on ONEX.SUBDOCUMENT,
        /// applied when Major is below 2, after which Major is set to 2.
        /// </summary>
        public static string VersionTwo()
        {
            string sql = string.Empty;

            sql += "CREATE PROCEDURE ONEX.VERSIONTWO (@OPERATOR INT, @SESSION INT) AS ";
            sql += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
            sql += "DECLARE @VERSION INT; ";
            sql += "DECLARE @NEWVERSION INT = 2; ";
            sql += "DECLARE @ENO INT = 99999; ";
            sql += "DECLARE @ERROR VARCHAR(200); ";
            sql += "DECLARE @MESSAGE VARCHAR(200); ";
            sql += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            sql += "BEGIN TRY ";
            sql += "  BEGIN TRANSACTION; ";
            sql += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";

            sql += "  /* STEP 1 : Add Rows to Existing Tables */ ";

            sql += "  /* STEP 2 : Get Version */ ";
            sql += "  SELECT @VERSION = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; ";

            // ALTER TABLE ADD raises an error if the column already exists, so this Major check is
            // what lets a second call succeed. Once Major is 2 or more, the ALTER is skipped and
            // only the commit runs.
            sql += "  IF @VERSION < @NEWVERSION ";
            sql += "  BEGIN ";

            sql += "    /* STEP : 3 Add Column to Existing Tables */ ";
            // NOT NULL together with DEFAULT 0 makes SQL Server fill the new column with 0 in
            // every existing row. A NOT NULL column with no default could not be added to a table
            // that already holds rows.
            sql += "    ALTER TABLE ONEX.SUBDOCUMENT ADD MOVETOQUANTITY INT NOT NULL DEFAULT 0; ";

            sql += "    /* STEP : 4 Add New Tables */ ";

            sql += "    /* STET : 5 Save Current Version */ ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWVERSION WHERE PROPERTY = 'Major'; ";

            sql += "    /* STEP : 6 Log */ ";
            // With @NEWVERSION at 2, the logged text is 'Data Upgrade : Version 2'.
            sql += "    SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWVERSION))); ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
            sql += "  END; ";
            sql += "  COMMIT TRANSACTION; ";
            sql += "END TRY ";
            sql += "BEGIN CATCH ";
            sql += "  IF @@TRANCOUNT > 0 ";
            sql += "  BEGIN ";
            sql += "    ROLLBACK TRANSACTION; ";
            sql += "  END; ";
            sql += "  THROW; ";
            sql += "END CATCH; ";
            sql += "RETURN;";

            return sql;
        }

        public static string VersionThree()
        {
            string sql = string.Empty;

            sql += "CREATE PROCEDURE ONEX.VERSIONTHREE (@OPERATOR INT, @SESSION INT, @NEWMINOR INT) AS ";
            sql += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
            // Because @NEWMINOR is a parameter rather than a constant, one created procedure can
            // record different minors on different calls without being recreated.
            sql += "DECLARE @OLDMAJOR INT; ";
            sql += "DECLARE @OLDMINOR INT; ";
            sql += "DECLARE @NEWMAJOR INT = 3; ";
            // @T is a table variable because OUTPUT ... INTO needs a table as its target; it
            // receives the identity of the account inserted below. @AID and @CID then carry that
            // identity and the country id into the ACCOUNTINFO row.
            sql += "DECLARE @T TABLE (ID INT); ";
            sql += "DECLARE @AID INT; ";
            sql += "DECLARE @CID INT; ";
            sql += "DECLARE @ENO INT = 99999; ";
            sql += "DECLARE @ERROR VARCHAR(200); ";
            sql += "DECLARE @MESSAGE VARCHAR(200); ";
            sql += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            sql += "BEGIN TRY ";
            sql += "  BEGIN TRANSACTION; ";
            sql += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";

            sql += "  /* STEP 1 : Add Rows to Existing Tables */ ";
            // A missing 'Minor' row is created with the value 1 before anything reads it, so the
            // later SELECT of @OLDMINOR in this procedure finds a row. Only the row's existence is
            // tested; the CHARVALUE column named in the select list plays no part.
            sql += "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor') ";
            sql += "  BEGIN ";
            sql += "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('Minor','I', 1); ";
            sql += "  END; ";

            // Adds one account of TYPE 'V' named 'Discount Received' when no TYPE 'V' account
            // exists, whatever the stored version. If there is no 'CountryId' setting, @CID stays
            // NULL and is passed as NULL into the ACCOUNTINFO insert.
            sql += "  IF NOT EXISTS (SELECT ID FROM ONEX.ACCOUNT WHERE TYPE = 'V') ";
            sql += "  BEGIN ";
            sql += "    SELECT @CID = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId'; ";
            // OUTPUT INSERTED.ID INTO @T captures the identity generated by this insert, and the
            // next SELECT copies it into @AID. @T starts empty and receives exactly one row here,
            // so @AID holds the id of this single account.
            sql += "    INSERT INTO ONEX.ACCOUNT (NAME, TYPE) OUTPUT INSERTED.ID INTO @T VALUES ('Discount Received','V'); ";
            sql += "    SELECT @AID = ID FROM @T; ";
            sql += "    INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY) VALUES (@AID, @CID); ";
            // SOUNDEX(NAME) stores the standard four-character phonetic code computed from the
            // name as saved. The WHERE on @AID limits the update to the account just inserted.
            sql += "    UPDATE ONEX.ACCOUNT SET SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID; ";
            sql += "  END; ";

            sql += "  /* STEP 2 : Get Major Version and Upgrade */ ";
            sql += "  SELECT @OLDMAJOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; ";

            sql += "  IF @OLDMAJOR < @NEWMAJOR ";
            sql += "  BEGIN ";
            // Inside the major gate, supply type 5 is deleted and supply type 4 renamed before any
            // columns are added. Both statements match a fixed ID; if no row has that ID, they
            // simply affect nothing, which is not an error.
            sql += "    DELETE FROM ONEX.SUPPLYTYPE WHERE ID = 5; ";
            sql += "    UPDATE ONEX.SUPPLYTYPE SET NAME = 'EXPORT', DESCRIPTION = 'Export or Import' WHERE ID = 4; ";

            sql += "    /* STEP : 3 Add Column to Existing Tables */ ";
            // Each new column is NOT NULL with a default, so existing rows receive '', 0, 'N' or
            // 'G' and need no separate back-fill. For the CHAR(4) PARTYTYPE column, the '' default
            // is stored as four spaces, because CHAR pads every value to its declared width.
            sql += "    ALTER TABLE ONEX.ACCOUNT ADD PARTYTYPE CHAR(4) NOT NULL DEFAULT ''; ";
            sql += "    ALTER TABLE ONEX.POSADDRESS ADD PAN VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "    ALTER TABLE ONEX.ADDRESS ADD PAN VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "    ALTER TABLE ONEX.TRANSINFO ADD PAN VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "    ALTER TABLE ONEX.TRANSINFO ADD DESPATCH INT NOT NULL DEFAULT 0; ";
            sql += "    ALTER TABLE ONEX.TRANS ADD MISSING CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "    ALTER TABLE ONEX.TRANS ADD REFUND CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "    ALTER TABLE ONEX.SUBDOCUMENT ADD NAVCESS CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "    ALTER TABLE ONEX.INVTRANS ADD DEFAULTCESS DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "    ALTER TABLE ONEX.INVTRANS ADD STATECESS DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "    ALTER TABLE ONEX.INVTRANS ADD NONADVOLCESS DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "    ALTER TABLE ONEX.GOODS ADD NONADVOLCESS DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "    ALTER TABLE ONEX.ADVANCE ADD HSN INT NOT NULL DEFAULT 0; ";
            sql += "    ALTER TABLE ONEX.ADVANCE ADD GS CHAR(1) NOT NULL DEFAULT 'G'; ";
            sql += "    ALTER TABLE ONEX.ADVANCE ADD NONADVOLCESS DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "    ALTER TABLE ONEX.SUBDOCUMENT ADD SHORTNAME VARCHAR(10) NOT NULL DEFAULT ''; ";

            sql += "    /* STEP : 4 Add New Tables */ ";
            // Neither HSNSAC nor DESPATCH may exist yet, because the Major gate is their only
            // guard. A CREATE TABLE on an existing name raises an error, and that rolls back every
            // step above it in this call.
            sql += "    CREATE TABLE ONEX.HSNSAC (ID INT IDENTITY PRIMARY KEY CLUSTERED, CODE VARCHAR(20) DEFAULT '', TYPE CHAR(1) DEFAULT 'G', ";
            sql += "    DESCRIPTION VARCHAR(MAX) DEFAULT ''); ";
            sql += "    CREATE TABLE ONEX.DESPATCH (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(50) DEFAULT '', COMPANY VARCHAR(50) DEFAULT '', ";
            sql += "    ADDRESSA VARCHAR(100) DEFAULT '', ADDRESSB VARCHAR(100) DEFAULT '', CITY VARCHAR(50) DEFAULT '', STATE INT DEFAULT 0, PIN VARCHAR(10) DEFAULT '', ";
            sql += "    PHONE VARCHAR(50) DEFAULT '', MOBILE VARCHAR(50) DEFAULT '', EMAIL VARCHAR(100) DEFAULT '', TIN VARCHAR(20) DEFAULT '', PAN VARCHAR(20) DEFAULT '') ";
            sql += "  END; ";

            sql += "  /* STEP : 5 Save New Version and Log */ ";
            // @OLDMINOR is read here, after Step 1 may have created the 'Minor' row with 1, so a
            // first run sees 1 rather than NULL.
            sql += "  SELECT @OLDMINOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor'; ";

            // Branch one: a database below major 3 gets Major 3 and Minor @NEWMINOR. For example,
            // with @NEWMINOR 7 the log reads 'Data Upgrade : Version 3.7.1'; the trailing '.1' is
            // fixed text.
            sql += "  IF @OLDMAJOR < @NEWMAJOR ";
            sql += "  BEGIN ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMAJOR WHERE PROPERTY = 'Major'; ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; ";
            sql += "    SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
            sql += "  END; ";

            // Branch two: a database already on major 3 records only a rising minor. For example,
            // stored 3.5 with @NEWMINOR 7 writes Minor 7 and logs 3.7.1. @OLDMAJOR still holds the
            // value read before branch one, so at most one branch runs per call. A stored major
            // above 3, or a minor already at or above @NEWMINOR, leads to no write and no log
            // entry.
            sql += "  IF (@OLDMAJOR = @NEWMAJOR) AND (@OLDMINOR < @NEWMINOR) ";
            sql += "  BEGIN ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; ";
            sql += "    SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
            sql += "  END; ";
            sql += "  COMMIT TRANSACTION; ";
            sql += "END TRY ";
            sql += "BEGIN CATCH ";
            sql += "  IF @@TRANCOUNT > 0 ";
            sql += "  BEGIN ";
            sql += "    ROLLBACK TRANSACTION; ";
            sql += "  END; ";
            sql += "  THROW; ";
            sql += "END CATCH; ";
            sql += "RETURN;";

            return sql;
        }

        public static string VersionFour()
        {
            string sql = string.Empty;

            sql += "CREATE PROCEDURE ONEX.VERSIONFOUR (@OPERATOR INT, @SESSION INT, @NEWMINOR INT) AS ";
            sql += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
            sql += "DECLARE @OLDMAJOR INT; ";
            sql += "DECLARE @OLDMINOR INT; ";
            sql += "DECLARE @NEWMAJOR INT = 4; ";
            sql += "DECLARE @ENO INT = 99999; ";
            sql += "DECLARE @ERROR VARCHAR(200); ";
            sql += "DECLARE @MESSAGE VARCHAR(200); ";
            sql += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            sql += "BEGIN TRY ";
            sql += "  BEGIN TRANSACTION; ";
            sql += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";

            sql += "  /* STEP 1 : Add Rows to Existing Tables */ ";

            sql += "  /* STEP 2 : Get Major Version and Upgrade */ ";
            // This script does not create the 'Minor' row, so it expects one to exist already.
            // Without that row, @OLDMINOR stays NULL. The minor-only branch then compares against
            // NULL, the result is unknown, and the branch is skipped. In the major branch, the
            // UPDATE of 'Minor' matches no row.
            sql += "  SELECT @OLDMAJOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; ";

            sql += "  IF @OLDMAJOR < @NEWMAJOR ";
            sql += "  BEGIN ";
            sql += "    /* STEP : 3 Add Column to Existing Tables */ ";
            sql += "    ALTER TABLE ONEX.GOODS ADD CHARGE CHAR(1) NOT NULL DEFAULT 'N'; ";
            // PROPERTIES is added as a nullable XML column with no default, so every existing
            // BATCH row holds NULL in it. Adding a nullable column needs no default to succeed.
            sql += "    ALTER TABLE ONEX.BATCH ADD PROPERTIES XML; ";

            sql += "    /* STEP : 4 Add New Tables */ ";
            sql += "  END; ";

            sql += "  /* STEP : 5 Save New Version and Log */ ";
            sql += "  SELECT @OLDMINOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor'; ";

            // The same @OLDMAJOR test is made twice, once around the ALTERs and once here. The
            // version write therefore happens only in the call that also made the schema change.
            sql += "  IF @OLDMAJOR < @NEWMAJOR ";
            sql += "  BEGIN ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMAJOR WHERE PROPERTY = 'Major'; ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; ";
            sql += "    SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
            sql += "  END; ";

            sql += "  IF (@OLDMAJOR = @NEWMAJOR) AND (@OLDMINOR < @NEWMINOR) ";
            sql += "  BEGIN ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; ";
            sql += "    SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
            sql += "  END; ";
            sql += "  COMMIT TRANSACTION; ";
            sql += "END TRY ";
            sql += "BEGIN CATCH ";
            sql += "  IF @@TRANCOUNT > 0 ";
            sql += "  BEGIN ";
            sql += "    ROLLBACK TRANSACTION; ";
            sql += "  END; ";
            sql += "  THROW; ";
            sql += "END CATCH; ";
            sql += "RETURN;";

            return sql;
        }

        /// <summary>
        /// Returns the text for ONEX.VERSIONFIVE, which has no minor parameter and moves the
        /// database to 5.106. Minors here count cumulative schema steps. Each block is tagged with
        /// the minor that introduced it and runs only when the stored minor is below that tag. One
        /// call therefore brings any lower major, or any earlier minor of major 5, fully forward.
        /// </summary>
        public static string VersionFive()
        {
            string sql = string.Empty;

            sql += "CREATE PROCEDURE ONEX.VERSIONFIVE (@OPERATOR INT, @SESSION INT) AS ";
            sql += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
            sql += "DECLARE @OLDMAJOR INT; ";
            sql += "DECLARE @OLDMINOR INT; ";
            sql += "DECLARE @NEWMAJOR INT = 5; ";
            // @NEWMINOR must be at least the highest block tag below, which is 106. If it were
            // lower, the saved minor would trail the steps already applied, and the next call
            // would rerun those blocks against columns that already exist.
            sql += "DECLARE @NEWMINOR INT = 106; ";
            // @CONNAME receives the name of a default constraint read from the catalog in block
            // 71; it is declared NVARCHAR to match catalog names.
            sql += "DECLARE @CONNAME NVARCHAR(200); ";
            sql += "DECLARE @ENO INT = 99999; ";
            sql += "DECLARE @ERROR VARCHAR(200); ";
            sql += "DECLARE @MESSAGE VARCHAR(200); ";
            sql += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            sql += "BEGIN TRY ";
            sql += "  BEGIN TRANSACTION; ";
            sql += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";

            sql += "  /* Add Rows to Existing Tables */ ";

            sql += "  /* Get Version Numbers */ ";
            sql += "  SELECT @OLDMAJOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; ";
            sql += "  SELECT @OLDMINOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor'; ";
            sql += "  IF @OLDMAJOR < @NEWMAJOR ";
            sql += "  BEGIN ";
            // A database below major 5 restarts at minor 0, so every block from 1 to 106 runs. The
            // minor stored under an older major is discarded rather than compared against these
            // tags.
            sql += "    SET @OLDMINOR = 0; ";
            sql += "  END; ";

            // '<=' also admits a database already on major 5, so a stored 5.50 runs only the
            // blocks tagged 51 and above. Above major 5, nothing inside this gate runs. A NULL
            // Major fails both this test and the reset test above, so it also skips everything.
            sql += "  IF @OLDMAJOR <= @NEWMAJOR ";
            sql += "  BEGIN ";

            sql += "    /* Version 1 */ ";
            // Every block tests the same @OLDMINOR, which does not change during the call. One
            // call therefore runs, in order, every block tagged above the stored minor.
            sql += "    IF @OLDMINOR < 1 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD TIN VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 4 */ ";
            // LOCATION gains its address columns here, all NOT NULL with '' as the default, so
            // existing locations show empty strings rather than NULL.
            sql += "    IF @OLDMINOR < 4 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD COMPANY VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD ADDRESSONE VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD ADDRESSTWO VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD CITY VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD PIN VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD PHONE VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD EMAIL VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD WEBSITE VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 5 */ ";
            sql += "    IF @OLDMINOR < 5 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANS ADD EXTRACOST DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";

            // Columns in these new tables have defaults but are not declared NOT NULL. An insert
            // that omits a column gets its default, but an explicit NULL is still accepted. The
            // same holds for the other tables created below.
            sql += "      CREATE TABLE ONEX.PRINTCOLUMN (ID INT IDENTITY PRIMARY KEY CLUSTERED, GRIDNAME VARCHAR(100) DEFAULT '', ";
            sql += "      CAPTION VARCHAR(100) DEFAULT '', SELCOLS VARCHAR(1000) DEFAULT ''); ";
            // Block order is load order: later blocks alter tables that earlier ones create. For
            // example, PRINTCOLUMN is created in 5 and altered in 6; OHEAD in 51 and 68; PRODBOM,
            // PRODUCTION and MACHINE come from 59 and 84 and are altered from 80 to 95. A new step
            // therefore goes at the end, with a higher tag.
            sql += "    END; ";

            sql += "    /* Version 6 */ ";
            sql += "    IF @OLDMINOR < 6 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.PRINTCOLUMN ADD SUBCAPTION VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 7 */ ";
            sql += "    IF @OLDMINOR < 7 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANS ADD EMAIL CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.EMAIL (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'I', ";
            sql += "      BODY VARCHAR(MAX) DEFAULT '', HTML CHAR(1) DEFAULT 'N'); ";
            sql += "    END; ";

            sql += "    /* Version 9 */ ";
            sql += "    IF @OLDMINOR < 9 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANS ADD PAYMODE INT NOT NULL DEFAULT 1; ";
            sql += "      /* Add New Tables */ ";

            // TRANSCOMM has no identity or primary key, unlike most tables created here, and its
            // date-like columns are VARCHAR(50) text rather than DATETIME.
            sql += "      CREATE TABLE ONEX.TRANSCOMM (TRANS INT DEFAULT 0, ACKNO VARCHAR(50) DEFAULT '', ACKDATE VARCHAR(50) DEFAULT '', IRN VARCHAR(100) DEFAULT '', ";
            sql += "      QRCODE VARCHAR(MAX) DEFAULT '', EWBNO VARCHAR(50) DEFAULT '', EWBDATE VARCHAR(50) DEFAULT '', EWBVALID VARCHAR(50) DEFAULT '', ";
            sql += "      CANCELDATE VARCHAR(50) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 10 */ ";
            sql += "    IF @OLDMINOR < 10 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            // PAYMODE is new, so its identity starts at 1, and the three inserts receive ids 1, 2
            // and 3 in order. 'Cash' therefore gets id 1, the same value block 9 set as the
            // default of TRANS.PAYMODE.
            sql += "      CREATE TABLE ONEX.PAYMODE (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(50) DEFAULT ''); ";
            sql += "      INSERT INTO ONEX.PAYMODE (NAME) VALUES ('Cash'); ";
            sql += "      INSERT INTO ONEX.PAYMODE (NAME) VALUES ('Cheque'); ";
            sql += "      INSERT INTO ONEX.PAYMODE (NAME) VALUES ('NEFT / RTGS'); ";
            sql += "    END; ";

            sql += "    /* Version 12 */ ";
            sql += "    IF @OLDMINOR < 12 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.INVOICETYPE ADD SHORTNAME VARCHAR(10) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.VEHICLETYPE ADD SHORTNAME VARCHAR(10) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 15 */ ";
            sql += "    IF @OLDMINOR < 15 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.PINDIS (LOCATION INT DEFAULT 0, PIN VARCHAR(10) DEFAULT '', DISTANCE DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 19 */ ";
            sql += "    IF @OLDMINOR < 19 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.WORKORDER ADD CLIENTID VARCHAR(30) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.WORKORDER ADD NOTES VARCHAR(MAX) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.WORKORDER ADD NUMBER VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.WORKORDER ADD MOBILE VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.WORKORDER ADD SESSION INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.INVTRANS ADD NOSTOCK CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD WORKSERIES INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD JOBSERIES INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 20 */ ";
            sql += "    IF @OLDMINOR < 20 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.SUBDOCUMENT ADD MOVETORATE INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 21 */ ";
            sql += "    IF @OLDMINOR < 21 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.SUBDOCUMENT ADD NOSTOCK CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.BULKDATA (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(50) DEFAULT '', BINARYDATA VARBINARY(MAX), ";
            sql += "      TEXTDATA VARCHAR(MAX) DEFAULT '', XMLDATA XML); ";
            sql += "    END; ";

            sql += "    /* Version 22 */ ";
            sql += "    IF @OLDMINOR < 22 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.WORKORDER ADD PEOPLE INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 23 */ ";
            sql += "    IF @OLDMINOR < 23 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.NOTETRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, INVTRANS INT DEFAULT 0, ";
            sql += "      INVENTORY INT DEFAULT 0, NOTE VARCHAR(MAX) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 24 */ ";
            sql += "    IF @OLDMINOR < 24 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD DOCBITS INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 26 */ ";
            sql += "    IF @OLDMINOR < 26 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ACCOUNT ADD PRIORPERIOD DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 31 */ ";
            sql += "    IF @OLDMINOR < 31 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ACCOUNT ADD PROJECT CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.PROJECT ADD PEOPLE INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 34 */ ";
            sql += "    IF @OLDMINOR < 34 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ACCOUNTGROUP ADD TOTAL CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.ACCOUNTSGROUP ADD TOTAL CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.ACCOUNTGROUP ADD SCHEDULE CHAR(2) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.ACCOUNTSGROUP ADD SCHEDULE CHAR(2) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 36 */ ";
            sql += "    IF @OLDMINOR < 36 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.EXPORTCOLUMN (ID INT IDENTITY PRIMARY KEY CLUSTERED, GRIDNAME VARCHAR(100) DEFAULT '', SELCOLS VARCHAR(50) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 37 */ ";
            sql += "    IF @OLDMINOR < 37 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ACCOUNT ADD NOINCEXP CHAR(1) NOT NULL DEFAULT 'N'; ";
            // TIMESTAMP is added as a nullable DATETIME with no default, so existing TRANS rows
            // hold NULL in it. Although SQL Server has a type named timestamp, this is just a
            // column name here; the column's type is DATETIME.
            sql += "      ALTER TABLE ONEX.TRANS ADD TIMESTAMP DATETIME; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 39 */ ";
            sql += "    IF @OLDMINOR < 39 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANS ADD TRANSFER CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 43 */ ";
            sql += "    IF @OLDMINOR < 43 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.BARCODE (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, CODE VARCHAR(20) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 45 */ ";
            sql += "    IF @OLDMINOR < 45 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ACCOUNTINFO ADD SPLCONTROL CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.ACCOUNTINFO ADD CONTROLID INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 49 */ ";
            sql += "    IF @OLDMINOR < 49 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.CARDHOLDER ADD PEOPLE INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 50 */ ";
            sql += "    IF @OLDMINOR < 50 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODSINFO ADD LONGTEXT VARCHAR(MAX) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 51 */ ";
            sql += "    IF @OLDMINOR < 51 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD ONLINE CHAR(1) NOT NULL DEFAULT 'N'; ";
            // The pair OLPASSWORD and OLSESSION is added to five tables: OPERATOR, ACCOUNT,
            // PEOPLE, CARDHOLDER and SALESMAN. The defaults are '' and 0, so existing rows start
            // with an empty password field and session 0.
            sql += "      ALTER TABLE ONEX.OPERATOR ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD OLSESSION INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.ACCOUNT ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.ACCOUNT ADD OLSESSION INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.PEOPLE ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.PEOPLE ADD OLSESSION INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.CARDHOLDER ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.CARDHOLDER ADD OLSESSION INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.SALESMAN ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.SALESMAN ADD OLSESSION INT NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.OHEAD (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      TYPE CHAR(1) DEFAULT 'O', ";
            sql += "      USERTYPE CHAR(1) DEFAULT 'P', ";
            sql += "      USERID INT DEFAULT 0, ";
            sql += "      ACCOUNT INT DEFAULT 0, ";
            sql += "      STATUS CHAR(1) DEFAULT 'O', ";
            sql += "      URGENT CHAR(1) DEFAULT 'N', ";
            sql += "      CDATE DATETIME, ";
            sql += "      DATE DATETIME, ";
            sql += "      DATESORT VARCHAR(10) DEFAULT '', ";
            sql += "      NUMBER VARCHAR(15) DEFAULT '', ";
            sql += "      TRANSORT VARCHAR(30) DEFAULT '', ";
            sql += "      MESSAGE VARCHAR(200) DEFAULT ''); ";

            sql += "      CREATE TABLE ONEX.ODETAIL (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      OHEAD INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      BATCH INT DEFAULT 0, ";
            sql += "      ACCOUNT INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      AMOUNT DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 52 */ ";
            sql += "    IF @OLDMINOR < 52 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ACCOUNT ADD ONLINE CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 54 */ ";
            sql += "    IF @OLDMINOR < 54 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            // MANDATE and EXPDATE are nullable DATETIME columns without defaults, so existing ITEM
            // rows get NULL in them, while DOCUMENT gets ''.
            sql += "      ALTER TABLE ONEX.ITEM ADD MANDATE DATETIME; ";
            sql += "      ALTER TABLE ONEX.ITEM ADD EXPDATE DATETIME; ";
            sql += "      ALTER TABLE ONEX.ITEM ADD DOCUMENT VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 55 */ ";
            sql += "    IF @OLDMINOR < 55 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.OLADDRESS (" ;
            sql += "      ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(50) DEFAULT '', ";
            sql += "      ADA VARCHAR(100) DEFAULT '', ";
            sql += "      ADB VARCHAR(100) DEFAULT '', ";
            sql += "      CITY VARCHAR(50) DEFAULT '', ";
            sql += "      PIN VARCHAR(10) DEFAULT '', ";
            sql += "      MOBILE VARCHAR(50) DEFAULT '', ";
            // Apart from the key, DATE is the only OLADDRESS column declared NOT NULL. Its default
            // is GETDATE(), so an insert that omits it stores the server's current date and time,
            // and an explicit NULL is refused.
            sql += "      DATE DATETIME NOT NULL DEFAULT GETDATE(), ";
            sql += "      EMAIL VARCHAR(100) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 59 */ ";
            sql += "    IF @OLDMINOR < 59 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.PRODBOM (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(50) DEFAULT '', ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      AMOUNT DECIMAL(18,4) DEFAULT 0, ";
            sql += "      DATE DATETIME); ";

            sql += "      CREATE TABLE ONEX.PRODBOMLINES (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      PRODBOM INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      INOUT CHAR(1) DEFAULT 'O', ";
            sql += "      SCRAP CHAR(1) DEFAULT 'N', ";
            sql += "      SORTCOL VARCHAR(15) DEFAULT '', ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      RATE DECIMAL(18,4) DEFAULT 0, ";
            sql += "      AMOUNT DECIMAL(18,4) DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.PRODUCTION (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(50) DEFAULT '', ";
            sql += "      SHORTNAME VARCHAR(10) DEFAULT '', ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      STARTED DATETIME, ";
            sql += "      PROJECTED DATETIME, ";
            sql += "      ENDED DATETIME, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      AMOUNT DECIMAL(18,4) DEFAULT 0, ";
            sql += "      PQUANTITY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      PAMOUNT DECIMAL(18,4) DEFAULT 0, ";
            sql += "      PROPERTIES XML); ";

            sql += "      CREATE TABLE ONEX.PRODLINES (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      PRODUCTION INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      INOUT CHAR(1) DEFAULT 'O', ";
            sql += "      SCRAP CHAR(1) DEFAULT 'N', ";
            sql += "      SORTCOL VARCHAR(15) DEFAULT '', ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      RATE DECIMAL(18,4) DEFAULT 0, ";
            sql += "      AMOUNT DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 64 */ ";
            sql += "    IF @OLDMINOR < 64 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.SCHEME ADD GOODSGROUP INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODSGROUP ADD SCHEME CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 68 */ ";
            sql += "    IF @OLDMINOR < 68 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.OHEAD ADD BANK INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.OHEAD ADD AMOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 71 */ ";
            sql += "    IF @OLDMINOR < 71 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            // The script does not know the name of FORMTEXT's default constraint, so it reads the
            // name from the catalog. It searches sys.default_constraints for the constraint whose
            // parent is the PRINTFORM table and whose column id is the one sys.columns gives for
            // FORMTEXT.
            sql += "      SELECT @CONNAME = NAME FROM SYS.DEFAULT_CONSTRAINTS WHERE PARENT_OBJECT_ID = OBJECT_ID('ONEX.PRINTFORM') ";
            sql += "      AND PARENT_COLUMN_ID = (SELECT COLUMN_ID FROM SYS.COLUMNS WHERE NAME = 'FORMTEXT' AND ";
            sql += "      OBJECT_ID = OBJECT_ID('ONEX.PRINTFORM')); ";

            // COALESCE turns the case with no constraint, a NULL name, into '', so LEN returns 0
            // and the drop is skipped.
            sql += "      SET @CONNAME = COALESCE(@CONNAME, ''); ";
            sql += "      IF LEN(@CONNAME) > 0 ";
            sql += "      BEGIN ";
            // The constraint name is known only at run time, so the DROP CONSTRAINT statement is
            // built as a string and run with EXEC. The drop must come before ALTER COLUMN, because
            // SQL Server refuses to change a column's type while a default constraint is bound to
            // it.
            sql += "        EXEC('ALTER TABLE ONEX.PRINTFORM DROP CONSTRAINT ' + @CONNAME); ";
            sql += "      END; ";

            sql += "      ALTER TABLE ONEX.PRINTFORM ALTER COLUMN FORMTEXT NVARCHAR(MAX); ";
            // The replacement default gets the fixed name DF_COL_FORMTEXT, so it can later be
            // dropped by name with no catalog lookup.
            sql += "      ALTER TABLE ONEX.PRINTFORM ADD CONSTRAINT DF_COL_FORMTEXT DEFAULT '' FOR FORMTEXT; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 76 */ ";
            sql += "    IF @OLDMINOR < 76 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANS ADD CLOSED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.SERIES ADD ZERO CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 78 */ ";
            sql += "    IF @OLDMINOR < 78 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ITEM ADD STOCK INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.ITEM ADD LOCATION INT NOT NULL DEFAULT 0; ";
            // The SerialStamp setting row is inserted without a NOT EXISTS guard. Only the minor
            // gate keeps a second copy out, which works because the save below raises Minor above
            // 78 in the same transaction.
            sql += "      INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('SerialStamp','S',''); ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 80 */ ";
            sql += "    IF @OLDMINOR < 80 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.PRODUCTION ADD BATCH INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 82 */ ";
            sql += "    IF @OLDMINOR < 82 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.PRODBOM ADD BATCH INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 84 */ ";
            sql += "    IF @OLDMINOR < 84 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.FOREMAN (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(50) DEFAULT '', ";
            sql += "      LOCATION INT DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.MACHINE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(50) DEFAULT '', ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      ACTIVE CHAR(1) DEFAULT 'Y', ";
            sql += "      MHR DECIMAL(18,4) DEFAULT 0, ";
            sql += "      START INT DEFAULT 0, ";
            sql += "      STOP INT DEFAULT 1440); ";

            sql += "      CREATE TABLE ONEX.BOMMACHINE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      PRODBOM INT DEFAULT 0, ";
            sql += "      MACHINE INT DEFAULT 0, ";
            sql += "      MINUTES INT DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.PRODUCTIONMACHINE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      PRODUCTION INT DEFAULT 0, ";
            sql += "      MACHINE INT DEFAULT 0, ";
            sql += "      MINUTES INT DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.MACHINEALLOCATION (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      PRODUCTION INT DEFAULT 0, ";
            sql += "      MACHINE INT DEFAULT 0, ";
            sql += "      DATE DATETIME, ";
            sql += "      TYPE CHAR(1) DEFAULT 'A', ";
            sql += "      START INT DEFAULT 0, ";
            sql += "      STOP INT DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.MACHINEUSAGE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      PRODUCTION INT DEFAULT 0, ";
            sql += "      MACHINE INT DEFAULT 0, ";
            sql += "      FOREMAN INT DEFAULT 0, ";
            sql += "      DATE DATETIME, ";
            sql += "      ENDED DATETIME, ";
            sql += "      START INT DEFAULT 0, ";
            sql += "      STOP INT DEFAULT 0, ";
            sql += "      MHR DECIMAL(18,4) DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 85 */ ";
            sql += "    IF @OLDMINOR < 85 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            // Existing PRODBOM rows receive LOCATION 1 from this default, not the 0 that most
            // integer columns added in this script default to.
            sql += "      ALTER TABLE ONEX.PRODBOM ADD LOCATION INT NOT NULL DEFAULT 1; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 86 */ ";
            sql += "    IF @OLDMINOR < 86 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.PRODBOMLINES ADD BATCH INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.PRODLINES ADD BATCH INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 87 */ ";
            sql += "    IF @OLDMINOR < 87 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.PRODUCTION ADD APPROVED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 88 */ ";
            sql += "    IF @OLDMINOR < 88 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.PRODUCTION ADD CALCULATED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 89 */ ";
            sql += "    IF @OLDMINOR < 89 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.MACHINE ADD RATE DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 90 */ ";
            sql += "    IF @OLDMINOR < 90 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.AUTONUMBER (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      TYPE CHAR(1) DEFAULT 'B', ";
            sql += "      PREFIX VARCHAR(10) DEFAULT '', ";
            sql += "      SUFFIX INT DEFAULT 0, ";
            sql += "      WIDTH INT DEFAULT 15); ";

            // Only TYPE and PREFIX are given, so both seed rows take SUFFIX 0 and WIDTH 15 from
            // the column defaults.
            sql += "      INSERT INTO ONEX.AUTONUMBER (TYPE, PREFIX) VALUES ('B', 'BAT'); ";
            sql += "      INSERT INTO ONEX.AUTONUMBER (TYPE, PREFIX) VALUES ('S', 'SNO'); ";
            sql += "    END; ";

            sql += "    /* Version 94 */ ";
            sql += "    IF @OLDMINOR < 94 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANS ADD TLOC CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD DLOC INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD OPER INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD SDID INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.MACHINEUSEREASON (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(50) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 95 */ ";
            sql += "    IF @OLDMINOR < 95 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.MACHINEUSAGE ADD MACHINEUSEREASON INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 96 */ ";
            sql += "    IF @OLDMINOR < 96 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD OFACTOR DECIMAL(18,4) NOT NULL DEFAULT 1; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 97 */ ";
            sql += "    IF @OLDMINOR < 97 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.INVTRANS ADD NDISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.INVTRANS ADD ADISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 98 */ ";
            sql += "    IF @OLDMINOR < 98 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.INVTRANS ADD REPLACED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.DAMHEAD (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      FINYEAR INT DEFAULT 0, ";
            sql += "      DATE DATETIME, ";
            sql += "      NUMBER VARCHAR(15) DEFAULT '', ";
            sql += "      DATESORT VARCHAR(10) DEFAULT '', ";
            sql += "      TRANSORT VARCHAR(25) DEFAULT '', ";
            sql += "      ACCOUNT INT DEFAULT 0, ";
            sql += "      SALESMAN INT DEFAULT 0, ";
            sql += "      ROUTE INT DEFAULT 0, ";
            sql += "      CONSULTANT INT DEFAULT 0, ";
            sql += "      GOODSCOUNT INT DEFAULT 0, ";
            sql += "      DESCRIPTION VARCHAR(200) DEFAULT ''); ";

            sql += "      CREATE TABLE ONEX.DAMDETAIL (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      SNO INT DEFAULT 0, ";
            sql += "      DAMHEAD INT DEFAULT 0, ";
            sql += "      FINYEAR INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.DAMCUSTOMER (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      ACCOUNT INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.DAMSUPPLIER (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 99 */ ";
            sql += "    IF @OLDMINOR < 99 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.BATCH ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      ALTER TABLE ONEX.ITEM ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      ALTER TABLE ONEX.CARDHOLDER ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      ALTER TABLE ONEX.SALESMAN ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      ALTER TABLE ONEX.ROUTE ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      ALTER TABLE ONEX.CONSULTANT ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 100 */ ";
            sql += "    IF @OLDMINOR < 100 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD SHORTNAME VARCHAR(15) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 101 */ ";
            sql += "    IF @OLDMINOR < 101 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ODETAIL ADD RATE DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 102 */ ";
            sql += "    IF @OLDMINOR < 102 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.INVTRANS ADD UNITS DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 106 */ ";
            sql += "    IF @OLDMINOR < 106 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD TAXSLAB INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.TAXSLAB (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(100) DEFAULT '', ";
            sql += "      STARTA DECIMAL(18,4) DEFAULT 0, ";
            sql += "      TAXA INT DEFAULT 0, ";
            sql += "      STARTB DECIMAL(18,4) DEFAULT 0, ";
            sql += "      TAXB INT DEFAULT 0, ";
            sql += "      STARTC DECIMAL(18,4) DEFAULT 0, ";
            sql += "      TAXC INT DEFAULT 0, ";
            sql += "      STARTD DECIMAL(18,4) DEFAULT 0, ";
            sql += "      TAXD INT DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Save Version and Log */ ";
            // This save is inside the major gate but outside every minor block, so it runs on
            // every call that passes the gate. That includes a database already at 5.106 where no
            // block ran: such a call rewrites 5.106 and logs 'Data Upgrade : Version 5.106.1'
            // again.
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMAJOR WHERE PROPERTY = 'Major'; ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; ";
            sql += "    SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
            sql += "  END; ";
            sql += "  COMMIT TRANSACTION; ";
            sql += "END TRY ";
            sql += "BEGIN CATCH ";
            sql += "  IF @@TRANCOUNT > 0 ";
            sql += "  BEGIN ";
            sql += "    ROLLBACK TRANSACTION; ";
            sql += "  END; ";
            sql += "  THROW; ";
            sql += "END CATCH; ";
            sql += "RETURN;";

            return sql;
        }

        public static string VersionSix()
        {
            string sql = string.Empty;

            sql += "CREATE PROCEDURE ONEX.VERSIONSIX (@OPERATOR INT, @SESSION INT, @SALES CHAR(1)) AS ";
            sql += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
            sql += "DECLARE @OLDMAJOR INT; ";
            sql += "DECLARE @OLDMINOR INT; ";
            sql += "/* Main */ ";
            sql += "DECLARE @NEWMAJOR INT = 6; ";
            // @NEWMINOR, 74, is above the highest block tag, 73. A database stored at 6.73
            // therefore runs no block but still has Minor set to 74 and logged.
            sql += "DECLARE @NEWMINOR INT = 74; ";
            sql += "/* Sales Team */ ";
            sql += "DECLARE @OLDSALES INT; ";
            sql += "DECLARE @NEWSALES INT = 4; ";
            // @COUNTER starts at 0 and is used only by the index loop in block 57; @SQL and
            // @INDEXNAME are that loop's working buffers.
            sql += "DECLARE @COUNTER INT = 0; ";
            sql += "DECLARE @SQL NVARCHAR(500); ";
            sql += "DECLARE @INDEXNAME NVARCHAR(100); ";
            sql += "DECLARE @ENO INT = 99999; ";
            sql += "DECLARE @ERROR VARCHAR(200); ";
            sql += "DECLARE @MESSAGE VARCHAR(200); ";
            sql += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            sql += "BEGIN TRY ";
            sql += "  BEGIN TRANSACTION; ";
            sql += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";

            sql += "  /* Add Rows to Existing Tables */ ";

            sql += "  /* Get Version Numbers */ ";
            sql += "  SELECT @OLDMAJOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; ";
            sql += "  SELECT @OLDMINOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor'; ";
            // A database coming from major 5 or lower restarts at minor 0, so a stored 5.106 runs
            // every block here, from 8 to 73. Minors under major 6 are counted from scratch.
            sql += "  IF @OLDMAJOR < @NEWMAJOR ";
            sql += "  BEGIN ";
            sql += "    SET @OLDMINOR = 0; ";
            sql += "  END; ";

            // On 6.74 no block runs, and the version is neither written nor logged again.
            sql += "  IF @OLDMAJOR <= @NEWMAJOR ";
            sql += "  BEGIN ";

            sql += "    /* Version 8 */ ";
            // Several blocks below alter tables that only VERSIONFIVE's blocks create, such as
            // PRODBOM, PRODUCTION, BARCODE, AUTONUMBER, BOMMACHINE and MACHINEUSAGE. Those tables
            // must already exist before this script's upgrade can complete.
            sql += "    IF @OLDMINOR < 8 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.ACCOUNT ADD PRICINGPOLICY INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.PRICINGPOLICY (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(50) DEFAULT ''); ";

            sql += "      CREATE TABLE ONEX.PRICING (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      PRICINGPOLICY INT DEFAULT 0, ";
            sql += "      STARTED DATETIME, ";
            sql += "      ENDED DATETIME, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      PURCHASE DECIMAL(18,4) DEFAULT 0, ";
            sql += "      SALES DECIMAL(18,4) DEFAULT 0); ";
            sql += "   END; ";

            sql += "    /* Version 11 */ ";
            sql += "    IF @OLDMINOR < 11 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.BATCH ADD CODE VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 13 */ ";
            sql += "    IF @OLDMINOR < 13 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.CARDHOLDER ADD CHFACTOR DECIMAL(18,4) NOT NULL DEFAULT 1; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 14 */ ";
            sql += "    IF @OLDMINOR < 14 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANSINFO ADD REDEEMED DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 15 */ ";
            sql += "    IF @OLDMINOR < 15 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD COUNTED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 16 */ ";
            sql += "    IF @OLDMINOR < 16 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD ONLINE CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD PRICE CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD DISCOUNT CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 18 */ ";
            sql += "    IF @OLDMINOR < 18 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.MESSAGEFORMATS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(50) DEFAULT '', ";
            sql += "      MESSAGEID VARCHAR(100) DEFAULT '', ";
            sql += "      CONTENTID VARCHAR(100) DEFAULT '', ";
            sql += "      VARIABLES VARCHAR(100) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 22 */ ";
            sql += "    IF @OLDMINOR < 22 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.SUBDOCUMENT ADD STOCK CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 25 */ ";
            sql += "    IF @OLDMINOR < 25 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            // MESSAGEFORMATS comes from block 18, so a stored minor from 18 to 24 runs only these
            // ALTERs against the existing table. Existing rows get the non-empty defaults 'en_US'
            // for LANGID and 'Invoice.pdf' for FILENAME.
            sql += "      ALTER TABLE ONEX.MESSAGEFORMATS ADD ACCESSTOKEN VARCHAR(2000) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.MESSAGEFORMATS ADD PHONEID VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.MESSAGEFORMATS ADD TEMPLATE VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.MESSAGEFORMATS ADD LANGID VARCHAR(30) NOT NULL DEFAULT 'en_US'; ";
            sql += "      ALTER TABLE ONEX.MESSAGEFORMATS ADD FILEPATH VARCHAR(200) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.MESSAGEFORMATS ADD FILENAME VARCHAR(50) NOT NULL DEFAULT 'Invoice.pdf'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 26 */ ";
            sql += "    IF @OLDMINOR < 26 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANS ADD APPROVED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD INVOICED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 27 */ ";
            sql += "    IF @OLDMINOR < 27 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD USERTYPE CHAR(1) NOT NULL DEFAULT 'A'; ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD SALESMAN INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 28 */ ";
            sql += "    IF @OLDMINOR < 28 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.BUDGETS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(100) DEFAULT '', ";
            sql += "      SIDE CHAR(1) DEFAULT 'N'); ";

            sql += "      CREATE TABLE ONEX.BACCOUNT (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      BUDGET INT DEFAULT 0, ";
            sql += "      ACCOUNT INT DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.BAMOUNT (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      BUDGET INT DEFAULT 0, ";
            sql += "      SDATE DATETIME, ";
            sql += "      EDATE DATETIME, ";
            sql += "      AMOUNT DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 29 */ ";
            sql += "    IF @OLDMINOR < 29 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.BUDGETS ADD ACCOUNTGROUP INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.BUDGETS ADD DOCUMENT INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 30 */ ";
            sql += "    IF @OLDMINOR < 30 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD APIUSER CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.SESSION ADD APIUSER CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.SUBDOCUMENT ADD ACCOUNTGROUP INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 31 */ ";
            sql += "    IF @OLDMINOR < 31 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.PRODBOM ADD TYPE CHAR(1) NOT NULL DEFAULT 'R'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 33 */ ";
            sql += "    IF @OLDMINOR < 33 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            // BRAND and SALETYPE are created here and extended in the next two blocks: GOODS.BRAND
            // and TRANS.SALETYPE in 34, and SALETYPE.DOCUMENT in 35. A stored minor of 33 or 34
            // therefore still finds both tables.
            sql += "      CREATE TABLE ONEX.BRAND (ID INT IDENTITY PRIMARY KEY CLUSTERED, SHORTNAME VARCHAR(10) DEFAULT '', NAME VARCHAR(100) DEFAULT ''); ";
            sql += "      CREATE TABLE ONEX.SALETYPE (ID INT IDENTITY PRIMARY KEY CLUSTERED, SHORTNAME VARCHAR(10) DEFAULT '', NAME VARCHAR(100) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 34 */ ";
            sql += "    IF @OLDMINOR < 34 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD BRAND INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD SALETYPE INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 35 */ ";
            sql += "    IF @OLDMINOR < 35 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.SALETYPE ADD DOCUMENT INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 36 */ ";
            sql += "    IF @OLDMINOR < 36 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD BATCHMETHOD CHAR(1) NOT NULL DEFAULT 'T'; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD RDOCUMENT INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD RID INT NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";
            // Six tables are created in one block. The CREATE statements for WHTRANS, WHINVTRANS,
            // WHDBAL and EXTABLE end without a semicolon, which T-SQL accepts because each
            // following CREATE starts a new statement.
            sql += "      CREATE TABLE ONEX.WAREHOUSE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      NAME VARCHAR(100) DEFAULT '', ";
            sql += "      TYPE CHAR(1) DEFAULT 'W', ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      SHORTADDRESS INT DEFAULT 0, ";
            sql += "      PARENT INT DEFAULT 0, ";
            sql += "      INUSE CHAR(1) DEFAULT 'Y'); ";

            sql += "      CREATE TABLE ONEX.WHGOODS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      WAREHOUSE INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      BATCH INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.WHTRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      TYPE CHAR(1) DEFAULT 'R', ";
            sql += "      DOCUMENT INT DEFAULT 0, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      WAREHOUSE INT DEFAULT 0, ";
            sql += "      FINYEAR INT DEFAULT 0, ";
            sql += "      DATE DATETIME, ";
            sql += "      DATESORT VARCHAR(10) DEFAULT '', ";
            sql += "      TRANSORT VARCHAR(30) DEFAULT '', ";
            sql += "      NUMBER VARCHAR(20) DEFAULT '', ";
            sql += "      RDOCUMENT INT DEFAULT 0, ";
            sql += "      RID INT DEFAULT 0, ";
            sql += "      APPROVED CHAR(1) DEFAULT 'N', ";
            sql += "      CLOSED CHAR(1) DEFAULT 'N', ";
            sql += "      TILL INT DEFAULT 0, ";
            sql += "      OPERATOR INT DEFAULT 0, ";
            sql += "      SESSION INT DEFAULT 0, ";
            sql += "      TIMESTAMP DATETIME, ";
            sql += "      DESCRIPTION VARCHAR(500) DEFAULT '') ";

            sql += "      CREATE TABLE ONEX.WHINVTRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      SNO INT DEFAULT 0, ";
            sql += "      WHTRANS INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      BATCH INT DEFAULT 0, ";
            sql += "      EXPIRY DATETIME, ";
            sql += "      MRP DECIMAL(18,4) DEFAULT 0, ";
            sql += "      BOXES INT DEFAULT 0, ";
            sql += "      BQUANTITY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      DELIVERED DECIMAL(18,4) DEFAULT 0, ";
            sql += "      DESCRIPTION VARCHAR(50) DEFAULT '') ";

            sql += "      CREATE TABLE ONEX.WHDBAL (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      WAREHOUSE INT DEFAULT 0, ";
            sql += "      DATE DATETIME, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      BATCH INT DEFAULT 0, ";
            sql += "      INWARDS DECIMAL(18,4) DEFAULT 0, ";
            sql += "      OUTWARDS DECIMAL(18,4) DEFAULT 0) ";

            sql += "      CREATE TABLE ONEX.EXTABLE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      SNO INT DEFAULT 0, ";
            sql += "      TRANS INT DEFAULT 0, ";
            sql += "      INVTRANS INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18, 4) DEFAULT 0, ";
            sql += "      DQUANTITY DECIMAL(18, 4) DEFAULT 0, ";
            sql += "      DAMOUNT DECIMAL(18, 4) DEFAULT 0, ";
            sql += "      AMOUNT DECIMAL(18, 4) DEFAULT 0, ";
            sql += "      COST DECIMAL(18, 4) DEFAULT 0, ";
            sql += "      MARGIN DECIMAL(18, 4) DEFAULT 0, ";
            sql += "      CONVERSION DECIMAL(18,4) DEFAULT 0, ";
            sql += "      DATESORT VARCHAR(10), ";
            sql += "      GIO CHAR(1) DEFAULT 'I', ";
            sql += "      BALANCE DECIMAL(18, 4) DEFAULT 0, ";
            // RATE is the only column here with seven decimal places; all the other decimals in
            // this script use four.
            sql += "      RATE DECIMAL(18, 7) DEFAULT 0) ";
            sql += "    END; ";

            sql += "    /* Version 37 */ ";
            sql += "    IF @OLDMINOR < 37 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.TRANS ADD SEQNO INT NOT NULL DEFAULT 0; ";
            // WHTRANS exists by this point, because block 36 creates it earlier in the same call,
            // or in an earlier call.
            sql += "      ALTER TABLE ONEX.WHTRANS ADD SEQNO INT NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 38 */ ";
            sql += "    IF @OLDMINOR < 38 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.BINTRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      DATE DATETIME, ";
            sql += "      DOCUMENT INT DEFAULT 0, ";
            sql += "      SEQNO INT DEFAULT 0, ";
            sql += "      WAREHOUSE INT DEFAULT 0, ";
            sql += "      OPERATOR INT DEFAULT 0, ";
            sql += "      SESSION INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      BATCH INT DEFAULT 0, ";
            sql += "      QUANTITY DECIMAL(18,4) DEFAULT 0); ";

            sql += "    END; ";

            sql += "    /* Version 39 */ ";
            sql += "    IF @OLDMINOR < 39 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.GOODS ADD PICTURE VARCHAR(30) NOT NULL DEFAULT ''; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 40 */ ";
            sql += "    IF @OLDMINOR < 40 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            // PICTURE, added as VARCHAR(30) in block 39, is widened to VARCHAR(200). An ALTER
            // COLUMN that leaves out NOT NULL makes the column nullable, so NOT NULL is restated
            // here and in the later ALTER COLUMN statements.
            sql += "      ALTER TABLE ONEX.GOODS ALTER COLUMN PICTURE VARCHAR(200) NOT NULL; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD EXPDAYS INT NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 41 */ ";
            sql += "    IF @OLDMINOR < 41 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.GOODSGROUP ADD PICTURE VARCHAR(200) NOT NULL DEFAULT ''; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 43 */ ";
            sql += "    IF @OLDMINOR < 43 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.GOODS ADD PRATE DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD MRP DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD COSTRATE DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD SRATEA DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD SRATEB DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD SRATEC DECIMAL(18,4) NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 44 */ ";
            sql += "    IF @OLDMINOR < 44 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.TRANS ADD NEXTTRANS INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD PREVTRANS INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.TRANSINFO ADD DELDATE DATETIME; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 45 */ ";
            sql += "    IF @OLDMINOR < 45 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            // PRICING is created in block 8; blocks 45 and 50 each add a discount column, DISCOUNT
            // and then PDISCOUNT, with 0 for existing rows.
            sql += "      ALTER TABLE ONEX.PRICING ADD DISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 49 */ ";
            sql += "    IF @OLDMINOR < 49 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.PRODBOMLINES ADD DIVISION CHAR(1) NOT NULL DEFAULT 'N'; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 50 */ ";
            sql += "    IF @OLDMINOR < 50 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.PRICING ADD PDISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 51 */ ";
            sql += "    IF @OLDMINOR < 51 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.ACCOUNTGROUP ADD TYPE CHAR(1) NOT NULL DEFAULT 'X'; ";
            sql += "      ALTER TABLE ONEX.ACCOUNTSGROUP ADD TYPE CHAR(1) NOT NULL DEFAULT 'X'; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 52 */ ";
            sql += "    IF @OLDMINOR < 52 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD PAYMENT INT NOT NULL DEFAULT 1; ";

            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.POSPAYMENTS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      ACCOUNT INT DEFAULT 0, ";
            sql += "      MODE VARCHAR(20) DEFAULT '', ";
            sql += "      TYPE VARCHAR(10) DEFAULT '', ";
            sql += "      NAME VARCHAR(100) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 53 */ ";
            sql += "    IF @OLDMINOR < 53 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.SHORTADDRESS ADD TIN VARCHAR(20) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.TRANSINFO ADD PAYID VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.FINTRANS ADD POSPAY INT NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.TILL (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      NUMBER INT DEFAULT 0, ";
            sql += "      NAME VARCHAR(20) DEFAULT '', ";
            sql += "      ACTIVE CHAR(1) DEFAULT 'Y', ";
            sql += "      OPERATOR INT DEFAULT 0, ";
            sql += "      TRANS INT DEFAULT 0, ";
            sql += "      CASH DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 54 */ ";
            sql += "    IF @OLDMINOR < 54 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.TRANSINFO ADD SAVINGS DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.CARDHOLDER ADD MOBILE VARCHAR(50) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.CARDHOLDER ADD TIN VARCHAR(20) NOT NULL DEFAULT ''; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 55 */ ";
            sql += "    IF @OLDMINOR < 55 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.TRANS ADD EMPLOYEE INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.FINTRANS ADD COUPON INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.FINTRANS ADD SERIES VARCHAR(50) NOT NULL DEFAULT ''; ";

            sql += "      ALTER TABLE ONEX.OPERATOR ADD POSMANAGER CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD PIN VARCHAR(30) NOT NULL DEFAULT ''; ";

            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.COUPON (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      ACCOUNT INT DEFAULT 0, ";
            sql += "      NUMBER VARCHAR(50) DEFAULT '', ";
            sql += "      DESCRIPTION VARCHAR(100) DEFAULT '', ";
            sql += "      ACTIVE CHAR(1) DEFAULT 'Y', ";
            sql += "      SERIES CHAR(1) DEFAULT 'Y', ";
            sql += "      BEGINDATE DATETIME, ";
            sql += "      ENDDATE DATETIME, ";
            sql += "      MINAMOUNT DECIMAL(18,4) DEFAULT 0, ";
            sql += "      MAXAMOUNT DECIMAL(18,4) DEFAULT 0, ";
            sql += "      DISCOUNT DECIMAL(18,4) DEFAULT 0, ";
            sql += "      DPERCENT DECIMAL(18,4) DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.EMPLOYEE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      EMPNO VARCHAR(50) DEFAULT '', ";
            sql += "      NAME VARCHAR(100) DEFAULT '', ";
            sql += "      ACTIVE CHAR(1) DEFAULT 'Y', ";
            sql += "      DISCOUNT CHAR(1) DEFAULT 'Y', ";
            sql += "      MOBILE VARCHAR(50) DEFAULT '', ";
            sql += "      EMAIL VARCHAR(100) DEFAULT '', ";
            sql += "      CONTACT VARCHAR(100) DEFAULT '', ";
            sql += "      CMOBILE VARCHAR(50) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Version 56 */ ";
            sql += "    IF @OLDMINOR < 56 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD CODE VARCHAR(20) NOT NULL DEFAULT ''; ";

            sql += "      ALTER TABLE ONEX.GOODS ADD MODEL VARCHAR(20) NOT NULL DEFAULT ''; ";
            // ITEM.CODE is widened to VARCHAR(50) with NOT NULL restated. Unlike GOODS.CODE in the
            // next block, no indexes are dropped first.
            sql += "      ALTER TABLE ONEX.ITEM ALTER COLUMN CODE VARCHAR(50) NOT NULL; ";
            sql += "      ALTER TABLE ONEX.AUTONUMBER ADD GOODS INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.AUTONUMBER ADD SNOFORMAT VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "    END; ";

            sql += "    /* Version 57 */ ";
            sql += "    IF @OLDMINOR < 57 ";
            sql += "    BEGIN ";
            sql += "      /* Remove Indices on GOODS */ ";
            // The loop runs @COUNTER from 1 to 10, incrementing before each use. For each value it
            // builds the name ONEX_GOODS_<n>_X through ONEX.NUMBERSTRING and drops that index from
            // ONEX.GOODS if sys.indexes holds one with that name. A missing index is not an error,
            // so any number of the ten may be present.
            sql += "      WHILE @COUNTER < 10 ";
            sql += "      BEGIN ";
            sql += "        SET @COUNTER = @COUNTER + 1; ";
            sql += "        SET @INDEXNAME = N'ONEX_GOODS' + N'_' + CAST(ONEX.NUMBERSTRING(@COUNTER) AS NVARCHAR(10)) + N'_X'; ";
            // The statement is assembled as text because DROP INDEX cannot take the index name
            // from a variable. The doubled quotes in N'''' produce a single quote character, which
            // wraps the name as a string literal inside the IF EXISTS test.
            sql += "        SET @SQL = N'IF EXISTS (SELECT NAME FROM SYS.INDEXES WHERE NAME = N'''; ";
            sql += "        SET @SQL = @SQL + @INDEXNAME; ";
            sql += "        SET @SQL = @SQL + N'''' ; ";
            sql += "        SET @SQL = @SQL + N') DROP INDEX ' + @INDEXNAME + N' ON ONEX.GOODS' + N';'; ";
            // sp_executesql runs each generated statement inside the open transaction, so a
            // failing drop reaches the CATCH block like any other error.
            sql += "        EXECUTE sp_executesql @SQL; ";
            sql += "      END; ";

            sql += "      /* Add Column to Existing Tables */ ";
            // The drops come first because SQL Server refuses ALTER COLUMN on GOODS.CODE while an
            // index uses that column. After CODE is widened to VARCHAR(50), this script does not
            // recreate the dropped indexes.
            sql += "      ALTER TABLE ONEX.GOODS ALTER COLUMN CODE VARCHAR(50) NOT NULL; ";
            sql += "      ALTER TABLE ONEX.BARCODE ALTER COLUMN CODE VARCHAR(50) NOT NULL; ";
            sql += "      ALTER TABLE ONEX.PRODBOM ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      ALTER TABLE ONEX.PRODUCTION ADD PRODBOM INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.BOMMACHINE ADD SEQUENCE VARCHAR(3) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.MACHINEUSAGE ADD IQUANTITY DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "    END; ";

            sql += "    /* Version 58 */ ";
            sql += "    IF @OLDMINOR < 58 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";
            sql += "      CREATE TABLE ONEX.REO (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      TYPE CHAR(1) DEFAULT 'R', ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      BATCH INT DEFAULT 0, ";
            sql += "      ROMANUAL CHAR(1) DEFAULT 'N', ";
            sql += "      ROFORMULA VARCHAR(100) DEFAULT '', ";
            sql += "      ROTRANS VARCHAR(100) DEFAULT '', ";
            sql += "      LEADTIME INT DEFAULT 0, ";
            sql += "      REORDER DECIMAL(18,4) DEFAULT 0, ";
            sql += "      SAFETY DECIMAL(18,4) DEFAULT 0, ";
            sql += "      MINIMUM DECIMAL(18,4) DEFAULT 0, ";
            sql += "      MAXIMUM DECIMAL(18,4) DEFAULT 0, ";
            sql += "      LOTSIZE DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 59 */ ";
            sql += "    IF @OLDMINOR < 59 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.GOODS ADD BREORDER CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.GOODSINFO ADD SAFETY DECIMAL(18,4) NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 60 */ ";
            sql += "    IF @OLDMINOR < 60 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.OPERATOR ADD ACCOUNT INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.ITEM ADD COUNTED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      ALTER TABLE ONEX.TRANS ADD COMPLETED CHAR(1) NOT NULL DEFAULT 'Y'; ";
            sql += "      ALTER TABLE ONEX.INVTRANS ADD COUNTED INT NOT NULL DEFAULT 0; ";

            sql += "    END; ";

            sql += "    /* Version 61 */ ";
            sql += "    IF @OLDMINOR < 61 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.BATCH ADD BLENGTH VARCHAR(30) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.BATCH ADD BWIDTH VARCHAR(30) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.BATCH ADD BHEIGHT VARCHAR(30) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.BATCH ADD BWEIGHT VARCHAR(30) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.BATCH ADD BVOLUME VARCHAR(30) NOT NULL DEFAULT ''; ";

            sql += "    END; ";

            sql += "    /* Version 62 */ ";
            sql += "    IF @OLDMINOR < 62 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.GOODSDECIMG (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      TYPE CHAR(1) DEFAULT 'I', ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      HEADER VARCHAR(100) DEFAULT '', ";
            sql += "      DECIMG VARCHAR(5000) DEFAULT ''); ";

            sql += "    END; ";

            sql += "    /* Version 64 */ ";
            sql += "    IF @OLDMINOR < 64 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            // PRICEUPDATE is NOT NULL with a fixed default date, so every existing GOODS row gets
            // that date rather than NULL.
            sql += "      ALTER TABLE ONEX.GOODS ADD PRICEUPDATE DATETIME NOT NULL DEFAULT '2000-01-01'; ";

            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.LOCPRICE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      SRATEA DECIMAL(18,4) DEFAULT 0, ";
            sql += "      SRATEB DECIMAL(18,4) DEFAULT 0, ";
            sql += "      SRATEC DECIMAL(18,4) DEFAULT 0); ";

            sql += "      CREATE TABLE ONEX.NEWPRICE (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      DATE DATETIME, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      GOODS INT DEFAULT 0, ";
            sql += "      SRATEA DECIMAL(18,4) DEFAULT 0, ";
            sql += "      SRATEB DECIMAL(18,4) DEFAULT 0, ";
            sql += "      SRATEC DECIMAL(18,4) DEFAULT 0); ";
            sql += "    END; ";

            sql += "    /* Version 65 */ ";
            sql += "    IF @OLDMINOR < 65 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.TRANS ADD PROCESSED CHAR(1) NOT NULL DEFAULT 'N'; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 66 */ ";
            sql += "    IF @OLDMINOR < 66 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.GOODS ADD RFID CHAR(1) NOT NULL DEFAULT 'N'; ";
            // PARTITION and FILTER default to -1, while the other new GOODS integers default to 0,
            // so existing rows start with -1 in those two columns.
            sql += "      ALTER TABLE ONEX.GOODS ADD PARTITION INT NOT NULL DEFAULT -1; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD INDICATOR VARCHAR(10) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD FILTER INT NOT NULL DEFAULT -1; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD SERIALNUMBER INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD BSNO INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD ISNO INT NOT NULL DEFAULT 0; ";

            sql += "      ALTER TABLE ONEX.BATCH ADD BSNO INT NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.BATCH ADD SERIALNUMBER INT NOT NULL DEFAULT 0; ";

            sql += "      ALTER TABLE ONEX.ITEM ADD ISNO INT NOT NULL DEFAULT 0; ";

            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.RFIDTRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      TRANS INT DEFAULT 0, ";
            sql += "      INVTRANS INT DEFAULT 0, ";
            sql += "      RFID VARCHAR(50) DEFAULT ''); ";

            sql += "    END; ";

            sql += "    /* Version 67 */ ";
            sql += "    IF @OLDMINOR < 67 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";

            sql += "      ALTER TABLE ONEX.ITEM ADD PICTURE VARCHAR(200) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.ITEM ADD DAMAGED CHAR(1) NOT NULL DEFAULT 'N'; ";

            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 68 */ ";
            sql += "    IF @OLDMINOR < 68 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD GTIN VARCHAR(30) NOT NULL DEFAULT ''; ";
            sql += "      ALTER TABLE ONEX.GOODSINFO ADD LONGNAME VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 69 */ ";
            sql += "    IF @OLDMINOR < 69 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD LONGNAME VARCHAR(100) NOT NULL DEFAULT ''; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 70 */ ";
            sql += "    IF @OLDMINOR < 70 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.GOODS ADD SALESCOMMISSION DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      ALTER TABLE ONEX.GOODS ADD PARTNERDISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 73 */ ";
            sql += "    IF @OLDMINOR < 73 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.LOCATION ADD LOCTYPE CHAR(1) NOT NULL DEFAULT 'L'; ";
            sql += "      /* Add New Tables */ ";

            // The LOCTYPE defaults in EPCSCAN and EPCS are 'L', the same default that
            // LOCATION.LOCTYPE gets in this block. EPCS.CONFIRMED defaults to 'U', while
            // EPCSCAN.CONFIRM defaults to 'N'.
            sql += "      CREATE TABLE ONEX.EPCSCAN ";
            sql += "      (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      LOCTYPE CHAR(1) DEFAULT 'L', ";
            sql += "      LOCID INT DEFAULT 0, ";
            sql += "      CONFIRM CHAR(1) DEFAULT 'N', ";
            sql += "      OPERATOR INT DEFAULT 0, ";
            sql += "      STARTED DATETIME, ";
            sql += "      STOPPED DATETIME); ";

            sql += "      CREATE TABLE ONEX.EPCS ";
            sql += "      (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      EPCSCAN INT DEFAULT 0, ";
            sql += "      LOCATION INT DEFAULT 0, ";
            sql += "      LOCTYPE CHAR(1) DEFAULT 'L', ";
            sql += "      LOCID INT DEFAULT 0, ";
            sql += "      DATE DATETIME, ";
            sql += "      CONFIRMED CHAR(1) DEFAULT 'U', ";
            sql += "      OPERATOR INT DEFAULT 0, ";
            sql += "      EPC VARCHAR(50) DEFAULT ''); ";
            sql += "    END; ";

            sql += "    /* Save Version and Log */ ";
            // This runs only after every block has succeeded, and only when the minor moved. The
            // log reads 'Data Upgrade : Version 6.74.1'.
            sql += "    IF @OLDMINOR < @NEWMINOR ";
            sql += "    BEGIN ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMAJOR WHERE PROPERTY = 'Major'; ";
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; ";
            sql += "    SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
            sql += "    END; ";

            // The main gate closes here. The sales-team section below depends only on @SALES, so
            // it still runs when the main gate was skipped because Major is above 6 or missing.
            sql += "  END; ";

            sql += "  /* Sales Team */ ";
            // Any @SALES value other than 'Y', NULL included, skips the whole sales-team section,
            // including the IsSalesTeam setting.
            sql += "  IF @SALES = 'Y' ";
            sql += "  BEGIN ";
            // IsSalesTeam is created once, with BOOLEANVALUE 'Y'. An existing row is left as it
            // is, whatever its value.
            sql += "    IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'IsSalesTeam') ";
            sql += "    BEGIN ";
            sql += "      INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('IsSalesTeam', 'B', 'Y'); ";
            sql += "    END; ";
            sql += "    SELECT @OLDSALES = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'SalesMajor'; ";
            // With no 'SalesMajor' row, or one whose value is NULL, @OLDSALES falls back to
            // @NEWSALES, which is 4. A first sales-team setup therefore runs none of the sales
            // blocks and starts at version 4. Otherwise the stored value chooses the blocks; for
            // example, 2 runs blocks 3 and 4.
            sql += "    SET @OLDSALES = COALESCE(@OLDSALES, @NEWSALES); ";

            sql += "    IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'SalesMajor') ";
            sql += "    BEGIN ";
            // On this path @OLDSALES equals 4, so the new row starts at 4, the same value the
            // UPDATE below writes.
            sql += "      INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('SalesMajor','I', @OLDSALES); ";
            sql += "    END; ";

            sql += "    /* Version 2 */ ";
            sql += "    IF @OLDSALES < 2 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            // The sales blocks alter S_TARGET, S_HEADER and S_TRACK, which this script never
            // creates. Each table must already exist whenever SalesMajor is below the tag of the
            // block that alters it.
            sql += "      ALTER TABLE ONEX.S_TARGET ADD REX CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Version 3 */ ";
            sql += "    IF @OLDSALES < 3 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.S_HEADER ADD IMPORTED CHAR(1) NOT NULL DEFAULT 'N'; ";
            sql += "      /* Add New Tables */ ";

            sql += "      CREATE TABLE ONEX.S_EXUSER (ID INT IDENTITY PRIMARY KEY CLUSTERED, ";
            sql += "      PARTNER INT DEFAULT 0, ";
            sql += "      BLOCKED CHAR(1) DEFAULT 'Y', ";
            sql += "      ADMINISTRATOR CHAR(1) DEFAULT 'N', ";
            sql += "      NAME VARCHAR(100) DEFAULT '', ";
            sql += "      USERID VARCHAR(10) DEFAULT 'sales', ";
            sql += "      PASSWORD INT DEFAULT 144800, ";
            sql += "      SESSION INT DEFAULT 0, ";
            sql += "      LOGIN DATETIME, ";
            sql += "      LOGOUT DATETIME, ";
            sql += "      DATESORT VARCHAR(10) DEFAULT '', ";
            sql += "      CDATE DATETIME DEFAULT GETDATE()); ";
            sql += "    END; ";

            sql += "    /* Version 4 */ ";
            sql += "    IF @OLDSALES < 4 ";
            sql += "    BEGIN ";
            sql += "      /* Add Column to Existing Tables */ ";
            sql += "      ALTER TABLE ONEX.S_TRACK ADD DISTANCE DECIMAL(18,4) NOT NULL DEFAULT 0; ";
            sql += "      /* Add New Tables */ ";
            sql += "    END; ";

            sql += "    /* Save Version and Log */ ";
            // Unlike the main track, this save has no comparison. Every call with @SALES = 'Y'
            // writes 4 to SalesMajor and logs 'Sales Team Upgrade : Version 4', even when no sales
            // block ran.
            sql += "    UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWSALES WHERE PROPERTY = 'SalesMajor'; ";
            sql += "    SET @MESSAGE = 'Sales Team Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWSALES))); ";
            sql += "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";

            sql += "  END; ";

            // One COMMIT covers both tracks. An error in a sales block therefore also undoes the
            // main-track schema changes and the 6.74 version write made earlier in the same call.
            sql += "  COMMIT TRANSACTION; ";
            sql += "END TRY ";
            sql += "BEGIN CATCH ";
            sql += "  IF @@TRANCOUNT > 0 ";
            sql += "  BEGIN ";
            sql += "    ROLLBACK TRANSACTION; ";
            sql += "  END; ";
            sql += "  THROW; ";
            sql += "END CATCH; ";
            sql += "RETURN;";

            return sql;
        }
    }
}
