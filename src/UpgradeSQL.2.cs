/*
 * Holds the T-SQL text of six stored procedures in the ONEX schema that move a database's schema
 * forward, one major version per procedure; the C# side keeps no state. Each method only builds
 * and returns one CREATE PROCEDURE string. Each procedure reads the Major setting, and from
 * version three on the Minor setting too, from ONEX.SETTING. It applies only the changes those
 * stored numbers show as missing, then writes the new numbers and logs a message. All of this runs
 * in one serializable transaction that is rolled back and rethrown on any error. Later procedures
 * alter tables that earlier ones create, so the procedures must be installed and run in ascending
 * order.
 */
using System;
using System.Data.Common;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static class UpgradeSQL
    {
        // New Version Upgrade (Major)
        public static string VersionOne()
        {
            // The ten PRINTFORM rows, one with TYPE T and one with TYPE G for each of the report
            // codes L, S, T, P and B, are each guarded by IF NOT EXISTS on the REPORT and TYPE
            // pair. They are checked on every run whatever the stored version, and a rerun never
            // duplicates them. Major changes only when its value is below 1. If no Major row
            // exists, @VERSION stays NULL, the comparison is not true, and neither the update nor
            // the log call runs. XACT_ABORT ON makes any runtime error doom the transaction; CATCH
            // rolls back while @@TRANCOUNT is positive, and THROW hands the original error to the
            // caller.
            return "CREATE PROCEDURE ONEX.VERSIONONE (@OPERATOR INT, @SESSION INT) AS " +
                   "SET NOCOUNT ON; " +
                   "SET XACT_ABORT ON; " +
                   "DECLARE @VERSION INT; " +
                   "DECLARE @NEWVERSION INT = 1; " +
                   "DECLARE @ENO INT = 99999; " +
                   "DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @MESSAGE VARCHAR(200); " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                   "BEGIN TRY " +
                   "    BEGIN TRANSACTION; " +
                   "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   // STEP 1 : Add Rows to Existing Tables
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'L' AND TYPE = 'T') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Ledger - Text', 'L', 'T'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'L' AND TYPE = 'G') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Ledger - Graphical', 'L', 'G'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'S' AND TYPE = 'T') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Stores Ledger - Text', 'S', 'T'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'S' AND TYPE = 'G') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Stores Ledger - Graphical', 'S', 'G'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'T' AND TYPE = 'T') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Trial Balance - Text', 'T', 'T'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'T' AND TYPE = 'G') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Trial Balance - Graphical', 'T', 'G'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'P' AND TYPE = 'T') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Profit or Loss Account - Text', 'P', 'T'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'P' AND TYPE = 'G') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Profit or Loss Account - Graphical', 'P', 'G'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'B' AND TYPE = 'T') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Balance Sheet - Text', 'B', 'T'); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.PRINTFORM WHERE REPORT = 'B' AND TYPE = 'G') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.PRINTFORM (NAME, REPORT, TYPE) VALUES ('Balance Sheet - Graphical', 'B', 'G'); " +
                   "    END; " +
                   // STEP 2 : Get Version
                   "    SELECT @VERSION = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; " +
                   "    IF @VERSION < @NEWVERSION " +
                   "    BEGIN " +
                   // STEP : 3 Add Column to Existing Tables
                   // STEP : 4 Add New Tables
                   // STET : 5 Save Current Version
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWVERSION WHERE PROPERTY = 'Major'; " +
                   // STEP : 6 Log
                   "      SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWVERSION))); " +
                   "      EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "    END; " +
                   "    COMMIT TRANSACTION; " +
                   "END TRY " +
                   "BEGIN CATCH " +
                   "  IF @@TRANCOUNT > 0 " +
                   "  BEGIN " +
                   "    ROLLBACK TRANSACTION; " +
                   "  END; " +
                   "  THROW; " +
                   "END CATCH; " +
                   "RETURN;";
        }

        
        /// <summary>
        /// Returns the procedure that raises Major to 2. Unlike VersionOne it seeds no rows: its
        /// only schema change is the SUBDOCUMENT column. It follows the same sequence of validate,
        /// read Major, compare, change, save and log, all inside one transaction that is rolled
        /// back and rethrown on failure.
        /// </summary>
        public static string VersionTwo()
        {
            // The ALTER TABLE runs only inside the @VERSION < 2 branch. Adding MOVETOQUANTITY to a
            // table that already has it raises an error, and with XACT_ABORT on that would roll
            // back the whole transaction. A database already at Major 2 or higher therefore just
            // commits with no change. NOT NULL DEFAULT 0 lets the column be added to a table that
            // already holds rows, and each existing row takes 0. STR right-aligns a number in a
            // ten-character field, so LTRIM and RTRIM reduce STR(2) to '2' and the message reads
            // 'Data Upgrade : Version 2'.
            return "CREATE PROCEDURE ONEX.VERSIONTWO (@OPERATOR INT, @SESSION INT) AS " +
                   "SET NOCOUNT ON; " +
                   "SET XACT_ABORT ON; " +
                   "DECLARE @VERSION INT; " +
                   "DECLARE @NEWVERSION INT = 2; " +
                   "DECLARE @ENO INT = 99999; " +
                   "DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @MESSAGE VARCHAR(200); " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                   "BEGIN TRY " +
                   "    BEGIN TRANSACTION; " +
                   "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   // STEP 1 : Add Rows to Existing Tables
                   // STEP 2 : Get Version
                   "    SELECT @VERSION = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; " +
                   "    IF @VERSION < @NEWVERSION " +
                   "    BEGIN " +
                   // STEP : 3 Add Column to Existing Tables
                   "      ALTER TABLE ONEX.SUBDOCUMENT ADD MOVETOQUANTITY INT NOT NULL DEFAULT 0; " +
                   // STEP : 4 Add New Tables
                   // STET : 5 Save Current Version
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWVERSION WHERE PROPERTY = 'Major'; " +
                   // STEP : 6 Log
                   "      SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWVERSION))); " +
                   "      EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "    END; " +
                   "    COMMIT TRANSACTION; " +
                   "END TRY " +
                   "BEGIN CATCH " +
                   "  IF @@TRANCOUNT > 0 " +
                   "  BEGIN " +
                   "    ROLLBACK TRANSACTION; " +
                   "  END; " +
                   "  THROW; " +
                   "END CATCH; " +
                   "RETURN;";
        }
        
        public static string VersionThree()
        {
            // Step 1 runs before any version test, so it applies on every call. It adds a Minor
            // row with value 1 if none exists. If no ACCOUNT has TYPE 'V', it inserts 'Discount
            // Received', captures the new identity through OUTPUT INSERTED.ID into @T, adds an
            // ACCOUNTINFO row using the CountryId setting, and fills SOUNDEXCODE. The schema block
            // and the SUPPLYTYPE edits run only when Major is below 3. Crossing from an older
            // major writes both 3 and @NEWMINOR; already at 3 with a lower minor, only Minor
            // changes. With @NEWMINOR 7 the log reads 'Data Upgrade : Version 3.7.1', and at 3.7
            // neither branch runs.
            return "CREATE PROCEDURE ONEX.VERSIONTHREE (@OPERATOR INT, @SESSION INT, @NEWMINOR INT) AS  " +
                   "SET NOCOUNT ON; " +
                   "SET XACT_ABORT ON; " +
                   "DECLARE @OLDMAJOR INT; " +
                   "DECLARE @OLDMINOR INT; " +
                   "DECLARE @NEWMAJOR INT = 3; " +
                   "DECLARE @T TABLE (ID INT); " +
                   "DECLARE @AID INT; " +
                   "DECLARE @CID INT; " +
                   "DECLARE @ENO INT = 99999; " +
                   "DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @MESSAGE VARCHAR(200); " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                   "BEGIN TRY " +
                   "    BEGIN TRANSACTION; " +
                   "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   // STEP 1 : Add Rows to Existing Tables
                   "    IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor') " +
                   "    BEGIN " +
                   "      INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('Minor','I', 1); " +
                   "    END; " +
                   "    IF NOT EXISTS (SELECT ID FROM ONEX.ACCOUNT WHERE TYPE = 'V') " +
                   "    BEGIN " +
                   "      SELECT @CID = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId'; " +
                   "      INSERT INTO ONEX.ACCOUNT (NAME, TYPE) OUTPUT INSERTED.ID INTO @T VALUES ('Discount Received','V'); " +
                   "      SELECT @AID = ID FROM @T; " +
                   "      INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY) VALUES (@AID, @CID); " +
                   "      UPDATE ONEX.ACCOUNT SET SOUNDEXCODE = SOUNDEX(NAME) WHERE ACCOUNT.ID = @AID; " +
                   "    END; " +
                   // STEP 2 : Get Major Version and Upgrade
                   "    SELECT @OLDMAJOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; " +
                   "    IF @OLDMAJOR < @NEWMAJOR " +
                   "    BEGIN " +
                   "      DELETE FROM ONEX.SUPPLYTYPE WHERE ID = 5; " +
                   "      UPDATE ONEX.SUPPLYTYPE SET NAME = 'EXPORT', DESCRIPTION = 'Export or Import' WHERE ID = 4; " +
                   // STEP : 3 Add Column to Existing Tables
                   "      ALTER TABLE ONEX.ACCOUNT ADD PARTYTYPE CHAR(4) NOT NULL DEFAULT ''; " +
                   "      ALTER TABLE ONEX.POSADDRESS ADD PAN VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "      ALTER TABLE ONEX.ADDRESS ADD PAN VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "      ALTER TABLE ONEX.TRANSINFO ADD PAN VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "      ALTER TABLE ONEX.TRANSINFO ADD DESPATCH INT NOT NULL DEFAULT 0; " +
                   "      ALTER TABLE ONEX.TRANS ADD MISSING CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "      ALTER TABLE ONEX.TRANS ADD REFUND CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "      ALTER TABLE ONEX.SUBDOCUMENT ADD NAVCESS CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "      ALTER TABLE ONEX.INVTRANS ADD DEFAULTCESS DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "      ALTER TABLE ONEX.INVTRANS ADD STATECESS DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "      ALTER TABLE ONEX.INVTRANS ADD NONADVOLCESS DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "      ALTER TABLE ONEX.GOODS ADD NONADVOLCESS DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "      ALTER TABLE ONEX.ADVANCE ADD HSN INT NOT NULL DEFAULT 0; " +
                   "      ALTER TABLE ONEX.ADVANCE ADD GS CHAR(1) NOT NULL DEFAULT 'G'; " +
                   "      ALTER TABLE ONEX.ADVANCE ADD NONADVOLCESS DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "      ALTER TABLE ONEX.SUBDOCUMENT ADD SHORTNAME VARCHAR(10) NOT NULL DEFAULT ''; " +
                   // STEP : 4 Add New Tables
                   "      CREATE TABLE ONEX.HSNSAC (ID INT IDENTITY PRIMARY KEY CLUSTERED, CODE VARCHAR(20) DEFAULT '', TYPE CHAR(1) DEFAULT 'G', " +
                   "                                DESCRIPTION VARCHAR(MAX) DEFAULT ''); " +
                   "      CREATE TABLE ONEX.DESPATCH (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(50) DEFAULT '', COMPANY VARCHAR(50) DEFAULT '', " +
                   "                                  ADDRESSA VARCHAR(100) DEFAULT '', ADDRESSB VARCHAR(100) DEFAULT '', CITY VARCHAR(50) DEFAULT '', STATE INT DEFAULT 0, PIN VARCHAR(10) DEFAULT '', " +
                   "                                  PHONE VARCHAR(50) DEFAULT '', MOBILE VARCHAR(50) DEFAULT '', EMAIL VARCHAR(100) DEFAULT '', TIN VARCHAR(20) DEFAULT '', PAN VARCHAR(20) DEFAULT '') " +
                   "    END; " +
                   // STEP : 5 Save New Version and Log
                   "    SELECT @OLDMINOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor'; " +
                   "    IF @OLDMAJOR < @NEWMAJOR " +
                   "    BEGIN " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMAJOR WHERE PROPERTY = 'Major'; " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; " +
                   "      SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; " +
                   "      EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "    END; " +
                   "    IF (@OLDMAJOR = @NEWMAJOR) AND (@OLDMINOR < @NEWMINOR) " +
                   "    BEGIN " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; " +
                   "      SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; " +
                   "      EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "    END; " +
                   "    COMMIT TRANSACTION; " +
                   "END TRY " +
                   "BEGIN CATCH " +
                   "  IF @@TRANCOUNT > 0 " +
                   "  BEGIN " +
                   "    ROLLBACK TRANSACTION; " +
                   "  END; " +
                   "  THROW; " +
                   "END CATCH; " +
                   "RETURN;";
        }
        
        public static string VersionFour()
        {
            // Both ALTER TABLE statements sit inside the @OLDMAJOR < 4 branch, so they run once
            // per database, and a rerun at Major 4 can only raise Minor. BATCH.PROPERTIES is a
            // nullable XML column with no default, so existing batches get NULL, while every
            // existing GOODS row gets 'N' for CHARGE. Some worked cases: stored 3.12 with
            // @NEWMINOR 2 becomes 4.2 and logs 'Data Upgrade : Version 4.2.1'. Stored 4.2 with
            // @NEWMINOR 5 changes only Minor, to 5. Stored 4.5 with @NEWMINOR 5 commits with
            // nothing written.
            return "CREATE PROCEDURE ONEX.VERSIONFOUR (@OPERATOR INT, @SESSION INT, @NEWMINOR INT) AS  " +
                   "SET NOCOUNT ON; " +
                   "SET XACT_ABORT ON; " +
                   "DECLARE @OLDMAJOR INT; " +
                   "DECLARE @OLDMINOR INT; " +
                   "DECLARE @NEWMAJOR INT = 4; " +
                   "DECLARE @ENO INT = 99999; " +
                   "DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @MESSAGE VARCHAR(200); " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                   "BEGIN TRY " +
                   "    BEGIN TRANSACTION; " +
                   "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   // STEP 1 : Add Rows to Existing Tables
                   // STEP 2 : Get Major Version and Upgrade
                   "    SELECT @OLDMAJOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; " +
                   "    IF @OLDMAJOR < @NEWMAJOR " +
                   "    BEGIN " +
                   // STEP : 3 Add Column to Existing Tables
                   "      ALTER TABLE ONEX.GOODS ADD CHARGE CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "      ALTER TABLE ONEX.BATCH ADD PROPERTIES XML; " +
                   // STEP : 4 Add New Tables
                   "    END; " +
                   // STEP : 5 Save New Version and Log
                   "    SELECT @OLDMINOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor'; " +
                   "    IF @OLDMAJOR < @NEWMAJOR " +
                   "    BEGIN " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMAJOR WHERE PROPERTY = 'Major'; " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; " +
                   "      SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; " +
                   "      EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "    END; " +
                   "    IF (@OLDMAJOR = @NEWMAJOR) AND (@OLDMINOR < @NEWMINOR) " +
                   "    BEGIN " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; " +
                   "      SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; " +
                   "      EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "    END; " +
                   "    COMMIT TRANSACTION; " +
                   "END TRY " +
                   "BEGIN CATCH " +
                   "  IF @@TRANCOUNT > 0 " +
                   "  BEGIN " +
                   "    ROLLBACK TRANSACTION; " +
                   "  END; " +
                   "  THROW; " +
                   "END CATCH; " +
                   "RETURN;";
            }

        public static string VersionFive()
        {
            // With Major below 5, @OLDMINOR is forced to 0, so every block from 1 to 106 runs. At
            // Major 5 a block runs only if its number exceeds the stored Minor: stored 5.50 runs
            // 51, 52, 54, 55, 59 and later, in that order. Above Major 5 nothing runs. The order
            // matters because later blocks alter tables created earlier, such as PRINTCOLUMN,
            // OHEAD and MACHINE. Block 71 looks up the system-named default on PRINTFORM.FORMTEXT
            // and drops it through a dynamic EXEC, since SQL Server will not retype a column with
            // a bound default. It then retypes the column and re-adds the default as
            // DF_COL_FORMTEXT.
            return "CREATE PROCEDURE ONEX.VERSIONFIVE (@OPERATOR INT, @SESSION INT) AS " +
                   "SET NOCOUNT ON; " +
                   "SET XACT_ABORT ON; " +
                   "DECLARE @OLDMAJOR INT; " +
                   "DECLARE @OLDMINOR INT; " +
                   "DECLARE @NEWMAJOR INT = 5; " +
                   "DECLARE @NEWMINOR INT = 106; " +
                   "DECLARE @CONNAME NVARCHAR(200); " +
                   "DECLARE @ENO INT = 99999; " +
                   "DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @MESSAGE VARCHAR(200); " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                   "BEGIN TRY " +
                   "    BEGIN TRANSACTION; " +
                   "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   // Add Rows to Existing Tables
                   // Get Version Numbers
                   "    SELECT @OLDMAJOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; " +
                   "    SELECT @OLDMINOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor'; " +
                   "    IF @OLDMAJOR < @NEWMAJOR " +
                   "    BEGIN " +
                   "      SET @OLDMINOR = 0; " +
                   "    END; " +
                   "    IF @OLDMAJOR <= @NEWMAJOR " +
                   "    BEGIN " +
                   // Version 1
                   "      IF @OLDMINOR < 1 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.LOCATION ADD TIN VARCHAR(20) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "      END; " +
                   // Version 4
                   "      IF @OLDMINOR < 4 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.LOCATION ADD COMPANY VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.LOCATION ADD ADDRESSONE VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.LOCATION ADD ADDRESSTWO VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.LOCATION ADD CITY VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.LOCATION ADD PIN VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.LOCATION ADD PHONE VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.LOCATION ADD EMAIL VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.LOCATION ADD WEBSITE VARCHAR(100) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "      END; " +
                   // Version 5
                   "      IF @OLDMINOR < 5 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.TRANS ADD EXTRACOST DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.PRINTCOLUMN (ID INT IDENTITY PRIMARY KEY CLUSTERED, GRIDNAME VARCHAR(100) DEFAULT '', " +
                   "                                       CAPTION VARCHAR(100) DEFAULT '', SELCOLS VARCHAR(1000) DEFAULT ''); " +
                   "      END; " +
                   // Version 6
                   "      IF @OLDMINOR < 6 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.PRINTCOLUMN ADD SUBCAPTION VARCHAR(100) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "      END; " +
                   // Version 7
                   "      IF @OLDMINOR < 7 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.TRANS ADD EMAIL CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.EMAIL (ID INT IDENTITY PRIMARY KEY CLUSTERED, TYPE CHAR(1) DEFAULT 'I', " +
                   "                                 BODY VARCHAR(MAX) DEFAULT '', HTML CHAR(1) DEFAULT 'N'); " +
                   "      END; " +
                   // Version 9
                   "      IF @OLDMINOR < 9 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.TRANS ADD PAYMODE INT NOT NULL DEFAULT 1; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.TRANSCOMM (TRANS INT DEFAULT 0, ACKNO VARCHAR(50) DEFAULT '', ACKDATE VARCHAR(50) DEFAULT '', IRN VARCHAR(100) DEFAULT '', " +
                   "                                     QRCODE VARCHAR(MAX) DEFAULT '', EWBNO VARCHAR(50) DEFAULT '', EWBDATE VARCHAR(50) DEFAULT '', EWBVALID VARCHAR(50) DEFAULT '', " +
                   "                                     CANCELDATE VARCHAR(50) DEFAULT ''); " +
                   "      END; " +
                   // Version 10
                   "      IF @OLDMINOR < 10 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.PAYMODE (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(50) DEFAULT ''); " +
                   "        INSERT INTO ONEX.PAYMODE (NAME) VALUES ('Cash'); " +
                   "        INSERT INTO ONEX.PAYMODE (NAME) VALUES ('Cheque'); " +
                   "        INSERT INTO ONEX.PAYMODE (NAME) VALUES ('NEFT / RTGS'); " +
                   "      END; " +
                   // Version 12
                   "      IF @OLDMINOR < 12 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.INVOICETYPE ADD SHORTNAME VARCHAR(10) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.VEHICLETYPE ADD SHORTNAME VARCHAR(10) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "      END; " +
                   // Version 15
                   "      IF @OLDMINOR < 15 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.PINDIS (LOCATION INT DEFAULT 0, PIN VARCHAR(10) DEFAULT '', DISTANCE DECIMAL(18,4) DEFAULT 0); " +
                   "      END; " +
                   // Version 19
                   "      IF @OLDMINOR < 19 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.WORKORDER ADD CLIENTID VARCHAR(30) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.WORKORDER ADD NOTES VARCHAR(MAX) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.WORKORDER ADD NUMBER VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.WORKORDER ADD MOBILE VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.WORKORDER ADD SESSION INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.INVTRANS ADD NOSTOCK CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.LOCATION ADD WORKSERIES INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.LOCATION ADD JOBSERIES INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 20
                   "      IF @OLDMINOR < 20 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.SUBDOCUMENT ADD MOVETORATE INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 21
                   "      IF @OLDMINOR < 21 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.SUBDOCUMENT ADD NOSTOCK CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.BULKDATA (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(50) DEFAULT '', BINARYDATA VARBINARY(MAX), " +
                   "                                   TEXTDATA VARCHAR(MAX) DEFAULT '', XMLDATA XML); " +
                   "      END; " +
                   // Version 22
                   "      IF @OLDMINOR < 22 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.WORKORDER ADD PEOPLE INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 23
                   "      IF @OLDMINOR < 23 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.NOTETRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, TRANS INT DEFAULT 0, INVTRANS INT DEFAULT 0, " +
                   "                                    INVENTORY INT DEFAULT 0, NOTE VARCHAR(MAX) DEFAULT ''); " +
                   "      END; " +
                   // Version 24
                   "      IF @OLDMINOR < 24 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.OPERATOR ADD DOCBITS INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 26
                   "      IF @OLDMINOR < 26 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ACCOUNT ADD PRIORPERIOD DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 31
                   "      IF @OLDMINOR < 31 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ACCOUNT ADD PROJECT CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.PROJECT ADD PEOPLE INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 34
                   "      IF @OLDMINOR < 34 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ACCOUNTGROUP ADD TOTAL CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.ACCOUNTSGROUP ADD TOTAL CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.ACCOUNTGROUP ADD SCHEDULE CHAR(2) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.ACCOUNTSGROUP ADD SCHEDULE CHAR(2) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "      END; " +
                   // Version 36
                   "      IF @OLDMINOR < 36 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.EXPORTCOLUMN (ID INT IDENTITY PRIMARY KEY CLUSTERED, GRIDNAME VARCHAR(100) DEFAULT '', SELCOLS VARCHAR(50) DEFAULT ''); " +
                   "      END; " +
                   // Version 37
                   "      IF @OLDMINOR < 37 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ACCOUNT ADD NOINCEXP CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.TRANS ADD TIMESTAMP DATETIME; " +
                   // Add New Tables
                   "      END; " +
                   // Version 39
                   "      IF @OLDMINOR < 39 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.TRANS ADD TRANSFER CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "      END; " +
                   // Version 43
                   "      IF @OLDMINOR < 43 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.BARCODE (ID INT IDENTITY PRIMARY KEY CLUSTERED, GOODS INT DEFAULT 0, CODE VARCHAR(20) DEFAULT ''); " +
                   "      END; " +
                   // Version 45
                   "      IF @OLDMINOR < 45 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ACCOUNTINFO ADD SPLCONTROL CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.ACCOUNTINFO ADD CONTROLID INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 49
                   "      IF @OLDMINOR < 49 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.CARDHOLDER ADD PEOPLE INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 50
                   "      IF @OLDMINOR < 50 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.GOODSINFO ADD LONGTEXT VARCHAR(MAX) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "      END; " +
                   // Version 51
                   "      IF @OLDMINOR < 51 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.GOODS ADD ONLINE CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.OPERATOR ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.OPERATOR ADD OLSESSION INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.ACCOUNT ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.ACCOUNT ADD OLSESSION INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.PEOPLE ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.PEOPLE ADD OLSESSION INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.CARDHOLDER ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.CARDHOLDER ADD OLSESSION INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.SALESMAN ADD OLPASSWORD VARCHAR(10) NOT NULL DEFAULT ''; " +
                   "        ALTER TABLE ONEX.SALESMAN ADD OLSESSION INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.OHEAD (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                 TYPE CHAR(1) DEFAULT 'O', " +
                   "                                 USERTYPE CHAR(1) DEFAULT 'P', " +
                   "                                 USERID INT DEFAULT 0, " +
                   "                                 ACCOUNT INT DEFAULT 0, " +
                   "                                 STATUS CHAR(1) DEFAULT 'O', " +
                   "                                 URGENT CHAR(1) DEFAULT 'N', " +
                   "                                 CDATE DATETIME, " +
                   "                                 DATE DATETIME, " +
                   "                                 DATESORT VARCHAR(10) DEFAULT '', " +
                   "                                 NUMBER VARCHAR(15) DEFAULT '', " +
                   "                                 TRANSORT VARCHAR(30) DEFAULT '', " +
                   "                                 MESSAGE VARCHAR(200) DEFAULT ''); " +
                   "        CREATE TABLE ONEX.ODETAIL (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                   OHEAD INT DEFAULT 0, " +
                   "                                   GOODS INT DEFAULT 0, " +
                   "                                   BATCH INT DEFAULT 0, " +
                   "                                   ACCOUNT INT DEFAULT 0, " +
                   "                                   QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                   "                                   AMOUNT DECIMAL(18,4) DEFAULT 0); " +
                   "      END; " +
                   // Version 52
                   "      IF @OLDMINOR < 52 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ACCOUNT ADD ONLINE CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "      END; " +
                   // Version 54
                   "      IF @OLDMINOR < 54 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ITEM ADD MANDATE DATETIME; " +
                   "        ALTER TABLE ONEX.ITEM ADD EXPDATE DATETIME; " +
                   "        ALTER TABLE ONEX.ITEM ADD DOCUMENT VARCHAR(100) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "      END; " +
                   // Version 55
                   "      IF @OLDMINOR < 55 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.OLADDRESS (" +
                   "                                     ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                     NAME VARCHAR(50) DEFAULT '', " +
                   "                                     ADA VARCHAR(100) DEFAULT '', " +
                   "                                     ADB VARCHAR(100) DEFAULT '', " +
                   "                                     CITY VARCHAR(50) DEFAULT '', " +
                   "                                     PIN VARCHAR(10) DEFAULT '', " +
                   "                                     MOBILE VARCHAR(50) DEFAULT '', " +
                   "                                     DATE DATETIME NOT NULL DEFAULT GETDATE(), " +
                   "                                     EMAIL VARCHAR(100) DEFAULT ''); " +
                   "      END; " +
                   // Version 59
                   "      IF @OLDMINOR < 59 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.PRODBOM (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                   NAME VARCHAR(50) DEFAULT '', " +
                   "                                   GOODS INT DEFAULT 0, " +
                   "                                   QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                   "                                   AMOUNT DECIMAL(18,4) DEFAULT 0, " +
                   "                                   DATE DATETIME); " +
                   "        CREATE TABLE ONEX.PRODBOMLINES (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                        PRODBOM INT DEFAULT 0, " +
                   "                                        GOODS INT DEFAULT 0, " +
                   "                                        INOUT CHAR(1) DEFAULT 'O', " +
                   "                                        SCRAP CHAR(1) DEFAULT 'N', " +
                   "                                        SORTCOL VARCHAR(15) DEFAULT '', " +
                   "                                        QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                   "                                        RATE DECIMAL(18,4) DEFAULT 0, " +
                   "                                        AMOUNT DECIMAL(18,4) DEFAULT 0); " +
                   "        CREATE TABLE ONEX.PRODUCTION (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                      NAME VARCHAR(50) DEFAULT '', " +
                   "                                      SHORTNAME VARCHAR(10) DEFAULT '', " +
                   "                                      LOCATION INT DEFAULT 0, " +
                   "                                      STARTED DATETIME, " +
                   "                                      PROJECTED DATETIME, " +
                   "                                      ENDED DATETIME, " +
                   "                                      GOODS INT DEFAULT 0, " +
                   "                                      QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                   "                                      AMOUNT DECIMAL(18,4) DEFAULT 0, " +
                   "                                      PQUANTITY DECIMAL(18,4) DEFAULT 0, " +
                   "                                      PAMOUNT DECIMAL(18,4) DEFAULT 0, " +
                   "                                      PROPERTIES XML); " +
                   "        CREATE TABLE ONEX.PRODLINES (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                     PRODUCTION INT DEFAULT 0, " +
                   "                                     GOODS INT DEFAULT 0, " +
                   "                                     INOUT CHAR(1) DEFAULT 'O', " +
                   "                                     SCRAP CHAR(1) DEFAULT 'N', " +
                   "                                     SORTCOL VARCHAR(15) DEFAULT '', " +
                   "                                     QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                   "                                     RATE DECIMAL(18,4) DEFAULT 0, " +
                   "                                     AMOUNT DECIMAL(18,4) DEFAULT 0); " +
                   "      END; " +
                   // Version 64
                   "      IF @OLDMINOR < 64 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.SCHEME ADD GOODSGROUP INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.GOODSGROUP ADD SCHEME CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "      END; " +
                   // Version 68
                   "      IF @OLDMINOR < 68 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.OHEAD ADD BANK INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.OHEAD ADD AMOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 71
                   "      IF @OLDMINOR < 71 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        SELECT @CONNAME = NAME FROM SYS.DEFAULT_CONSTRAINTS WHERE PARENT_OBJECT_ID = OBJECT_ID('ONEX.PRINTFORM') " +
                   "        AND PARENT_COLUMN_ID = (SELECT COLUMN_ID FROM SYS.COLUMNS WHERE NAME = 'FORMTEXT' AND " +
                   "        OBJECT_ID = OBJECT_ID('ONEX.PRINTFORM')); " +
                   "        SET @CONNAME = COALESCE(@CONNAME, ''); " +
                   "        IF LEN(@CONNAME) > 0 " +
                   "        BEGIN " +
                   "          EXEC('ALTER TABLE ONEX.PRINTFORM DROP CONSTRAINT ' + @CONNAME); " +
                   "        END; " +
                   "        ALTER TABLE ONEX.PRINTFORM ALTER COLUMN FORMTEXT NVARCHAR(MAX); " +
                   "        ALTER TABLE ONEX.PRINTFORM ADD CONSTRAINT DF_COL_FORMTEXT DEFAULT '' FOR FORMTEXT; " +
                   // Add New Tables
                   "      END; " +
                   // Version 76
                   "      IF @OLDMINOR < 76 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.TRANS ADD CLOSED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.SERIES ADD ZERO CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   // Add New Tables
                   "      END; " +
                   // Version 78
                   "      IF @OLDMINOR < 78 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ITEM ADD STOCK INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.ITEM ADD LOCATION INT NOT NULL DEFAULT 0; " +
                   "        INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('SerialStamp','S',''); " +
                   // Add New Tables
                   "      END; " +
                   // Version 80
                   "      IF @OLDMINOR < 80 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.PRODUCTION ADD BATCH INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 82
                   "      IF @OLDMINOR < 82 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.PRODBOM ADD BATCH INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 84
                   "      IF @OLDMINOR < 84 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.FOREMAN (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                   NAME VARCHAR(50) DEFAULT '', " +
                   "                                   LOCATION INT DEFAULT 0); " +
                   "        CREATE TABLE ONEX.MACHINE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                   NAME VARCHAR(50) DEFAULT '', " +
                   "                                   LOCATION INT DEFAULT 0, " +
                   "                                   ACTIVE CHAR(1) DEFAULT 'Y', " +
                   "                                   MHR DECIMAL(18,4) DEFAULT 0, " +
                   "                                   START INT DEFAULT 0, " +
                   "                                   STOP INT DEFAULT 1440); " +
                   "        CREATE TABLE ONEX.BOMMACHINE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                      PRODBOM INT DEFAULT 0, " +
                   "                                      MACHINE INT DEFAULT 0, " +
                   "                                      MINUTES INT DEFAULT 0); " +
                   "        CREATE TABLE ONEX.PRODUCTIONMACHINE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                             PRODUCTION INT DEFAULT 0, " +
                   "                                             MACHINE INT DEFAULT 0, " +
                   "                                             MINUTES INT DEFAULT 0); " +
                   "        CREATE TABLE ONEX.MACHINEALLOCATION (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                             PRODUCTION INT DEFAULT 0, " +
                   "                                             MACHINE INT DEFAULT 0, " +
                   "                                             DATE DATETIME, " +
                   "                                             TYPE CHAR(1) DEFAULT 'A', " +
                   "                                             START INT DEFAULT 0, " +
                   "                                             STOP INT DEFAULT 0); " +
                   "        CREATE TABLE ONEX.MACHINEUSAGE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                        PRODUCTION INT DEFAULT 0, " +
                   "                                        MACHINE INT DEFAULT 0, " +
                   "                                        FOREMAN INT DEFAULT 0, " +
                   "                                        DATE DATETIME, " +
                   "                                        ENDED DATETIME, " +
                   "                                        START INT DEFAULT 0, " +
                   "                                        STOP INT DEFAULT 0, " +
                   "                                        MHR DECIMAL(18,4) DEFAULT 0, " +
                   "                                        QUANTITY DECIMAL(18,4) DEFAULT 0); " +
                   "      END; " +
                   // Version 85
                   "      IF @OLDMINOR < 85 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.PRODBOM ADD LOCATION INT NOT NULL DEFAULT 1; " +
                   // Add New Tables
                   "      END; " +
                   // Version 86
                   "      IF @OLDMINOR < 86 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.PRODBOMLINES ADD BATCH INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.PRODLINES ADD BATCH INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 87
                   "      IF @OLDMINOR < 87 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.PRODUCTION ADD APPROVED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "      END; " +
                   // Version 88
                   "      IF @OLDMINOR < 88 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.PRODUCTION ADD CALCULATED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "      END; " +
                   // Version 89
                   "      IF @OLDMINOR < 89 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.MACHINE ADD RATE DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 90
                   "      IF @OLDMINOR < 90 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "        CREATE TABLE ONEX.AUTONUMBER (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                      TYPE CHAR(1) DEFAULT 'B', " +
                   "                                      PREFIX VARCHAR(10) DEFAULT '', " +
                   "                                      SUFFIX INT DEFAULT 0, " +
                   "                                      WIDTH INT DEFAULT 15); " +
                   "        INSERT INTO ONEX.AUTONUMBER (TYPE, PREFIX) VALUES ('B', 'BAT'); " +
                   "        INSERT INTO ONEX.AUTONUMBER (TYPE, PREFIX) VALUES ('S', 'SNO'); " +
                   "      END; " +
                   // Version 94
                   "      IF @OLDMINOR < 94 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.TRANS ADD TLOC CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "        ALTER TABLE ONEX.TRANS ADD DLOC INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.TRANS ADD OPER INT NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.TRANS ADD SDID INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.MACHINEUSEREASON (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                            NAME VARCHAR(50) DEFAULT ''); " +
                   "      END; " +
                   // Version 95
                   "      IF @OLDMINOR < 95 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.MACHINEUSAGE ADD MACHINEUSEREASON INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 96
                   "      IF @OLDMINOR < 96 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.GOODS ADD OFACTOR DECIMAL(18,4) NOT NULL DEFAULT 1; " +
                   // Add New Tables
                   "      END; " +
                   // Version 97
                   "      IF @OLDMINOR < 97 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.INVTRANS ADD NDISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "        ALTER TABLE ONEX.INVTRANS ADD ADISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 98
                   "      IF @OLDMINOR < 98 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.INVTRANS ADD REPLACED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.DAMHEAD (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                   LOCATION INT DEFAULT 0, " +
                   "                                   FINYEAR INT DEFAULT 0, " +
                   "                                   DATE DATETIME, " +
                   "                                   NUMBER VARCHAR(15) DEFAULT '', " +
                   "                                   DATESORT VARCHAR(10) DEFAULT '', " +
                   "                                   TRANSORT VARCHAR(25) DEFAULT '', " +
                   "                                   ACCOUNT INT DEFAULT 0, " +
                   "                                   SALESMAN INT DEFAULT 0, " +
                   "                                   ROUTE INT DEFAULT 0, " +
                   "                                   CONSULTANT INT DEFAULT 0, " +
                   "                                   GOODSCOUNT INT DEFAULT 0, " +
                   "                                   DESCRIPTION VARCHAR(200) DEFAULT ''); " +
                   "        CREATE TABLE ONEX.DAMDETAIL (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                     SNO INT DEFAULT 0, " +
                   "                                     DAMHEAD INT DEFAULT 0, " +
                   "                                     FINYEAR INT DEFAULT 0, " +
                   "                                     GOODS INT DEFAULT 0, " +
                   "                                     QUANTITY DECIMAL(18,4) DEFAULT 0); " +
                   "        CREATE TABLE ONEX.DAMCUSTOMER (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                       LOCATION INT DEFAULT 0, " +
                   "                                       ACCOUNT INT DEFAULT 0, " +
                   "                                       GOODS INT DEFAULT 0, " +
                   "                                       QUANTITY DECIMAL(18,4) DEFAULT 0); " +
                   "        CREATE TABLE ONEX.DAMSUPPLIER (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                       LOCATION INT DEFAULT 0, " +
                   "                                       GOODS INT DEFAULT 0, " +
                   "                                       QUANTITY DECIMAL(18,4) DEFAULT 0); " +
                   "      END; " +
                   // Version 99
                   "      IF @OLDMINOR < 99 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.BATCH ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   "        ALTER TABLE ONEX.ITEM ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   "        ALTER TABLE ONEX.CARDHOLDER ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   "        ALTER TABLE ONEX.SALESMAN ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   "        ALTER TABLE ONEX.ROUTE ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   "        ALTER TABLE ONEX.CONSULTANT ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   // Add New Tables
                   "      END; " +
                   // Version 100
                   "      IF @OLDMINOR < 100 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.GOODS ADD SHORTNAME VARCHAR(15) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "      END; " +
                   // Version 101
                   "      IF @OLDMINOR < 101 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ODETAIL ADD RATE DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 102
                   "      IF @OLDMINOR < 102 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.INVTRANS ADD UNITS DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "      END; " +
                   // Version 106
                   "      IF @OLDMINOR < 106 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.GOODS ADD TAXSLAB INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.TAXSLAB (ID INT IDENTITY PRIMARY KEY CLUSTERED, NAME VARCHAR(100) DEFAULT '', STARTA DECIMAL(18,4) DEFAULT 0, " +
                   "                                   TAXA INT DEFAULT 0, STARTB DECIMAL(18,4) DEFAULT 0, TAXB INT DEFAULT 0, STARTC DECIMAL(18,4) DEFAULT 0, " +
                   "                                   TAXC INT DEFAULT 0, STARTD DECIMAL(18,4) DEFAULT 0, TAXD INT DEFAULT 0);" +
                   "      END; " +
                   // Save Version and Log
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMAJOR WHERE PROPERTY = 'Major'; " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; " +
                   "      SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; " +
                   "      EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "    END; " +
                   "    COMMIT TRANSACTION; " +
                   "END TRY " +
                   "BEGIN CATCH " +
                   "  IF @@TRANCOUNT > 0 " +
                   "  BEGIN " +
                   "    ROLLBACK TRANSACTION; " +
                   "  END; " +
                   "  THROW; " +
                   "END CATCH; " +
                   "RETURN;";
        }

        /// <summary>
        /// Returns the procedure that brings a database to 6.69, using the same cumulative scheme
        /// as VersionFive with the target minor again fixed in the SQL. Several of its blocks alter
        /// tables that only VersionFive creates, among them BARCODE, PRODBOM, PRODUCTION,
        /// BOMMACHINE, MACHINEUSAGE and AUTONUMBER. VersionFive therefore has to have run on the
        /// database before this procedure executes.
        /// </summary>
        public static string VersionSix()
        {
            // With Major below 6, @OLDMINOR becomes 0 and all blocks from 8 to 69 run; at 6.40
            // only blocks 41 through 69 run. Unlike VersionFive, saving and logging also require
            // @OLDMINOR < 69, so a rerun at 6.69 commits without writing or logging. Block 57
            // loops @COUNTER from 1 to 10, building names from 'ONEX_GOODS_',
            // ONEX.NUMBERSTRING(@COUNTER) and '_X'. It runs sp_executesql to drop each named index
            // on ONEX.GOODS only if SYS.INDEXES lists it. These drops come before CODE is widened,
            // since SQL Server rejects altering a column an index depends on.
            return "CREATE PROCEDURE ONEX.VERSIONSIX (@OPERATOR INT, @SESSION INT) AS " +
                   "SET NOCOUNT ON; " +
                   "SET XACT_ABORT ON; " +
                   "DECLARE @OLDMAJOR INT; " +
                   "DECLARE @OLDMINOR INT; " +
                   "DECLARE @NEWMAJOR INT = 6; " +
                   "DECLARE @NEWMINOR INT = 69; " +
                   "DECLARE @COUNTER INT = 0; " +
                   "DECLARE @SQL NVARCHAR(500); " +
                   "DECLARE @INDEXNAME NVARCHAR(100); " +
                   "DECLARE @ENO INT = 99999; " +
                   "DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @MESSAGE VARCHAR(200); " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                   "BEGIN TRY " +
                   "    BEGIN TRANSACTION; " +
                   "    EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   // Add Rows to Existing Tables
                   // Get Version Numbers
                   "    SELECT @OLDMAJOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Major'; " +
                   "    SELECT @OLDMINOR = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Minor'; " +
                   "    IF @OLDMAJOR < @NEWMAJOR " +
                   "    BEGIN " +
                   "      SET @OLDMINOR = 0; " +
                   "    END; " +
                   "    IF @OLDMAJOR <= @NEWMAJOR " +
                   "    BEGIN " +
                   // Version 8
                   "      IF @OLDMINOR < 8 " +
                   "      BEGIN " +
                   // Add Column to Existing Tables
                   "        ALTER TABLE ONEX.ACCOUNT ADD PRICINGPOLICY INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "        CREATE TABLE ONEX.PRICINGPOLICY (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                         NAME VARCHAR(50) DEFAULT ''); " +
                   "        CREATE TABLE ONEX.PRICING (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                   PRICINGPOLICY INT DEFAULT 0, " +
                   "                                   STARTED DATETIME, " +
                   "                                   ENDED DATETIME, " +
                   "                                   GOODS INT DEFAULT 0, " +
                   "                                   PURCHASE DECIMAL(18,4) DEFAULT 0, " +
                   "                                   SALES DECIMAL(18,4) DEFAULT 0); " +
                   "       END; " +
                   // Version 11
                   "       IF @OLDMINOR < 11 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.BATCH ADD CODE VARCHAR(20) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "       END; " +
                   // Version 13
                   "       IF @OLDMINOR < 13 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.CARDHOLDER ADD CHFACTOR DECIMAL(18,4) NOT NULL DEFAULT 1; " +
                   // Add New Tables
                   "       END; " +
                   // Version 14
                   "       IF @OLDMINOR < 14 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.TRANSINFO ADD REDEEMED DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 15
                   "       IF @OLDMINOR < 15 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD COUNTED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 16
                   "       IF @OLDMINOR < 16 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.OPERATOR ADD ONLINE CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.OPERATOR ADD PRICE CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.OPERATOR ADD DISCOUNT CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 18
                   "       IF @OLDMINOR < 18 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "         CREATE TABLE ONEX.MESSAGEFORMATS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                           NAME VARCHAR(50) DEFAULT '', " +
                   "                                           MESSAGEID VARCHAR(100) DEFAULT '', " +
                   "                                           CONTENTID VARCHAR(100) DEFAULT '', " +
                   "                                           VARIABLES VARCHAR(100) DEFAULT ''); " +
                   "       END; " +
                   // Version 22
                   "       IF @OLDMINOR < 22 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.SUBDOCUMENT ADD STOCK CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 25
                   "       IF @OLDMINOR < 25 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.MESSAGEFORMATS ADD ACCESSTOKEN VARCHAR(2000) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.MESSAGEFORMATS ADD PHONEID VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.MESSAGEFORMATS ADD TEMPLATE VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.MESSAGEFORMATS ADD LANGID VARCHAR(30) NOT NULL DEFAULT 'en_US'; " +
                   "         ALTER TABLE ONEX.MESSAGEFORMATS ADD FILEPATH VARCHAR(200) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.MESSAGEFORMATS ADD FILENAME VARCHAR(50) NOT NULL DEFAULT 'Invoice.pdf'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 26
                   "       IF @OLDMINOR < 26 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.TRANS ADD APPROVED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.TRANS ADD INVOICED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 27
                   "       IF @OLDMINOR < 27 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.OPERATOR ADD USERTYPE CHAR(1) NOT NULL DEFAULT 'A'; " +
                   "         ALTER TABLE ONEX.OPERATOR ADD SALESMAN INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 28
                   "       IF @OLDMINOR < 28 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "         CREATE TABLE ONEX.BUDGETS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                    NAME VARCHAR(100) DEFAULT '', " +
                   "                                    SIDE CHAR(1) DEFAULT 'N'); " +
                   "         CREATE TABLE ONEX.BACCOUNT (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                     BUDGET INT DEFAULT 0, " +
                   "                                     ACCOUNT INT DEFAULT 0); " +
                   "         CREATE TABLE ONEX.BAMOUNT (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                    BUDGET INT DEFAULT 0, " +
                   "                                    SDATE DATETIME, " +
                   "                                    EDATE DATETIME, " +
                   "                                    AMOUNT DECIMAL(18,4) DEFAULT 0); " +
                   "       END; " +
                   // Version 29
                   "       IF @OLDMINOR < 29 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.BUDGETS ADD ACCOUNTGROUP INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.BUDGETS ADD DOCUMENT INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 30
                   "       IF @OLDMINOR < 30 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.OPERATOR ADD APIUSER CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.SESSION ADD APIUSER CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.SUBDOCUMENT ADD ACCOUNTGROUP INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 31
                   "       IF @OLDMINOR < 31 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.PRODBOM ADD TYPE CHAR(1) NOT NULL DEFAULT 'R'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 33
                   "       IF @OLDMINOR < 33 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "         CREATE TABLE ONEX.BRAND (ID INT IDENTITY PRIMARY KEY CLUSTERED, SHORTNAME VARCHAR(10) DEFAULT '', NAME VARCHAR(100) DEFAULT ''); " +
                   "         CREATE TABLE ONEX.SALETYPE (ID INT IDENTITY PRIMARY KEY CLUSTERED, SHORTNAME VARCHAR(10) DEFAULT '', NAME VARCHAR(100) DEFAULT ''); " +
                   "       END; " +
                   // Version 34
                   "       IF @OLDMINOR < 34 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD BRAND INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.TRANS ADD SALETYPE INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 35
                   "       IF @OLDMINOR < 35 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.SALETYPE ADD DOCUMENT INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 36
                   "       IF @OLDMINOR < 36 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD BATCHMETHOD CHAR(1) NOT NULL DEFAULT 'T'; " +
                   "         ALTER TABLE ONEX.TRANS ADD RDOCUMENT INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.TRANS ADD RID INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "         CREATE TABLE ONEX.WAREHOUSE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                      NAME VARCHAR(100) DEFAULT '', " +
                   "                                      TYPE CHAR(1) DEFAULT 'W' , " +
                   "                                      LOCATION INT DEFAULT 0, " +
                   "                                      SHORTADDRESS INT DEFAULT 0, " +
                   "                                      PARENT INT DEFAULT 0, " +
                   "                                      INUSE CHAR(1) DEFAULT 'Y'); " +
                   "         CREATE TABLE ONEX.WHGOODS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                    WAREHOUSE INT DEFAULT 0, " +
                   "                                    GOODS INT DEFAULT 0, " +
                   "                                    BATCH INT DEFAULT 0, " +
                   "                                    QUANTITY DECIMAL(18,4) DEFAULT 0); " +
                   "         CREATE TABLE ONEX.WHTRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                    TYPE CHAR(1) DEFAULT 'R', " +
                   "                                    DOCUMENT INT DEFAULT 0, " +
                   "                                    LOCATION INT DEFAULT 0, " +
                   "                                    WAREHOUSE INT DEFAULT 0, " +
                   "                                    FINYEAR INT DEFAULT 0, " +
                   "                                    DATE DATETIME, " +
                   "                                    DATESORT VARCHAR(10) DEFAULT '', " +
                   "                                    TRANSORT VARCHAR(30) DEFAULT '', " +
                   "                                    NUMBER VARCHAR(20) DEFAULT '', " +
                   "                                    RDOCUMENT INT DEFAULT 0, " +
                   "                                    RID INT DEFAULT 0, " +
                   "                                    APPROVED CHAR(1) DEFAULT 'N', " +
                   "                                    CLOSED CHAR(1) DEFAULT 'N', " +
                   "                                    TILL INT DEFAULT 0, " +
                   "                                    OPERATOR INT DEFAULT 0, " +
                   "                                    SESSION INT DEFAULT 0, " +
                   "                                    TIMESTAMP DATETIME, " +
                   "                                    DESCRIPTION VARCHAR(500) DEFAULT '') " +
                   "         CREATE TABLE ONEX.WHINVTRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                       SNO INT DEFAULT 0, " +
                   "                                       WHTRANS INT DEFAULT 0, " +
                   "                                       GOODS INT DEFAULT 0, " +
                   "                                       BATCH INT DEFAULT 0, " +
                   "                                       EXPIRY DATETIME, " +
                   "                                       MRP DECIMAL(18,4) DEFAULT 0, " +
                   "                                       BOXES INT DEFAULT 0, " +
                   "                                       BQUANTITY DECIMAL(18,4) DEFAULT 0, " +
                   "                                       QUANTITY DECIMAL(18,4) DEFAULT 0, " +
                   "                                       DELIVERED DECIMAL(18,4) DEFAULT 0, " +
                   "                                       DESCRIPTION VARCHAR(50) DEFAULT '') " +
                   "         CREATE TABLE ONEX.WHDBAL (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                   WAREHOUSE INT DEFAULT 0, " +
                   "                                   DATE DATETIME, " +
                   "                                   GOODS INT DEFAULT 0, " +
                   "                                   BATCH INT DEFAULT 0, " +
                   "                                   INWARDS DECIMAL(18,4) DEFAULT 0, " +
                   "                                   OUTWARDS DECIMAL(18,4) DEFAULT 0) " +
                   "         CREATE TABLE ONEX.EXTABLE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                    SNO INT DEFAULT 0, " +
                   "                                    TRANS INT DEFAULT 0, " +
                   "                                    INVTRANS INT DEFAULT 0, " +
                   "                                    GOODS INT DEFAULT 0, " +
                   "                                    QUANTITY DECIMAL(18, 4) DEFAULT 0, " +
                   "                                    DQUANTITY DECIMAL(18, 4) DEFAULT 0, " +
                   "                                    DAMOUNT DECIMAL(18, 4) DEFAULT 0, " +
                   "                                    AMOUNT DECIMAL(18, 4) DEFAULT 0, " +
                   "                                    COST DECIMAL(18, 4) DEFAULT 0, " +
                   "                                    MARGIN DECIMAL(18, 4) DEFAULT 0, " +
                   "                                    CONVERSION DECIMAL(18,4) DEFAULT 0, " +
                   "                                    DATESORT VARCHAR(10), " +
                   "                                    GIO CHAR(1) DEFAULT 'I', " +
                   "                                    BALANCE DECIMAL(18, 4) DEFAULT 0, " +
                   "                                    RATE DECIMAL(18, 7) DEFAULT 0) " +
                   "       END; " +
                   // Version 37
                   "       IF @OLDMINOR < 37 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.TRANS ADD SEQNO INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.WHTRANS ADD SEQNO INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 38
                   "       IF @OLDMINOR < 38 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "         CREATE TABLE ONEX.BINTRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                     DATE DATETIME, " +
                   "                                     DOCUMENT INT DEFAULT 0, " +
                   "                                     SEQNO INT DEFAULT 0, " +
                   "                                     WAREHOUSE INT DEFAULT 0, " +
                   "                                     OPERATOR INT DEFAULT 0, " +
                   "                                     SESSION INT DEFAULT 0, " +
                   "                                     GOODS INT DEFAULT 0, " +
                   "                                     BATCH INT DEFAULT 0, " +
                   "                                     QUANTITY DECIMAL(18,4) DEFAULT 0); " +
                   "       END; " +
                   // Version 39
                   "       IF @OLDMINOR < 39 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD PICTURE VARCHAR(30) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "       END; " +
                   // Version 40
                   "       IF @OLDMINOR < 40 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ALTER COLUMN PICTURE VARCHAR(200) NOT NULL; " +
                   "         ALTER TABLE ONEX.GOODS ADD EXPDAYS INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 41
                   "       IF @OLDMINOR < 41 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODSGROUP ADD PICTURE VARCHAR(200) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "       END; " +
                   // Version 43
                   "       IF @OLDMINOR < 43 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD PRATE DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.GOODS ADD MRP DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.GOODS ADD COSTRATE DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.GOODS ADD SRATEA DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.GOODS ADD SRATEB DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.GOODS ADD SRATEC DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 44
                   "       IF @OLDMINOR < 44 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.TRANS ADD NEXTTRANS INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.TRANS ADD PREVTRANS INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.TRANSINFO ADD DELDATE DATETIME; " +
                   // Add New Tables
                   "       END; " +
                   // Version 45
                   "       IF @OLDMINOR < 45 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.PRICING ADD DISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 49
                   "       IF @OLDMINOR < 49 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.PRODBOMLINES ADD DIVISION CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 50
                   "       IF @OLDMINOR < 50 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.PRICING ADD PDISCOUNT DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 51
                   "       IF @OLDMINOR < 51 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.ACCOUNTGROUP ADD TYPE CHAR(1) NOT NULL DEFAULT 'X'; " +
                   "         ALTER TABLE ONEX.ACCOUNTSGROUP ADD TYPE CHAR(1) NOT NULL DEFAULT 'X'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 52
                   "       IF @OLDMINOR < 52 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.LOCATION ADD PAYMENT INT NOT NULL DEFAULT 1; " +
                   // Add New Tables
                   "         CREATE TABLE ONEX.POSPAYMENTS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                        ACCOUNT INT DEFAULT 0, " +
                   "                                        MODE VARCHAR(20) DEFAULT '', " +
                   "                                        TYPE VARCHAR(10) DEFAULT '', " +
                   "                                        NAME VARCHAR(100) DEFAULT ''); " +
                   "       END; " +
                   // Version 53
                   "       IF @OLDMINOR < 53 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.SHORTADDRESS ADD TIN VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.TRANSINFO ADD PAYID VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.FINTRANS ADD POSPAY INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "         CREATE TABLE ONEX.TILL (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                 LOCATION INT DEFAULT 0, " +
                   "                                 NUMBER INT DEFAULT 0, " +
                   "                                 NAME VARCHAR(20) DEFAULT '', " +
                   "                                 ACTIVE CHAR(1) DEFAULT 'Y', " +
                   "                                 OPERATOR INT DEFAULT 0, " +
                   "                                 TRANS INT DEFAULT 0, " +
                   "                                 CASH DECIMAL(18,4) DEFAULT 0); " +
                   "       END; " +
                   // Version 54
                   "       IF @OLDMINOR < 54 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.TRANSINFO ADD SAVINGS DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.CARDHOLDER ADD MOBILE VARCHAR(50) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.CARDHOLDER ADD TIN VARCHAR(20) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "       END; " +
                   // Version 55
                   "       IF @OLDMINOR < 55 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.TRANS ADD EMPLOYEE INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.FINTRANS ADD COUPON INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.FINTRANS ADD SERIES VARCHAR(50) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.OPERATOR ADD POSMANAGER CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.OPERATOR ADD PIN VARCHAR(30) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "         CREATE TABLE ONEX.COUPON (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                   LOCATION INT DEFAULT 0, " +
                   "                                   ACCOUNT INT DEFAULT 0, " +
                   "                                   NUMBER VARCHAR(50) DEFAULT '', " +
                   "                                   DESCRIPTION VARCHAR(100) DEFAULT '', " +
                   "                                   ACTIVE CHAR(1) DEFAULT 'Y', " +
                   "                                   SERIES CHAR(1) DEFAULT 'Y', " +
                   "                                   BEGINDATE DATETIME, " +
                   "                                   ENDDATE DATETIME, " +
                   "                                   MINAMOUNT DECIMAL(18,4) DEFAULT 0, " +
                   "                                   MAXAMOUNT DECIMAL(18,4) DEFAULT 0, " +
                   "                                   DISCOUNT DECIMAL(18,4) DEFAULT 0, " +
                   "                                   DPERCENT DECIMAL(18,4) DEFAULT 0); " +
                   "         CREATE TABLE ONEX.EMPLOYEE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                     LOCATION INT DEFAULT 0, " +
                   "                                     EMPNO VARCHAR(50) DEFAULT '', " +
                   "                                     NAME VARCHAR(100) DEFAULT '', " +
                   "                                     ACTIVE CHAR(1) DEFAULT 'Y', " +
                   "                                     DISCOUNT CHAR(1) DEFAULT 'Y', " +
                   "                                     MOBILE VARCHAR(50) DEFAULT '', " +
                   "                                     EMAIL VARCHAR(100) DEFAULT '', " +
                   "                                     CONTACT VARCHAR(100) DEFAULT '', " +
                   "                                     CMOBILE VARCHAR(50) DEFAULT ''); " +
                   "       END; " +
                   // Version 56
                   "       IF @OLDMINOR < 56 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.LOCATION ADD CODE VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.GOODS ADD MODEL VARCHAR(20) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.ITEM ALTER COLUMN CODE VARCHAR(50) NOT NULL; " +
                   "         ALTER TABLE ONEX.AUTONUMBER ADD GOODS INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.AUTONUMBER ADD SNOFORMAT VARCHAR(100) NOT NULL DEFAULT ''; " +
                   "       END; " +
                   // Version 57
                   "       IF @OLDMINOR < 57 " +
                   "       BEGIN " +
                   // Remove Indices on GOODS
                   "         WHILE @COUNTER < 10 " +
                   "         BEGIN " +
                   "           SET @COUNTER = @COUNTER + 1; " +
                   "           SET @INDEXNAME = N'ONEX_GOODS' + N'_' + CAST(ONEX.NUMBERSTRING(@COUNTER) AS NVARCHAR(10)) + N'_X'; " +
                   "           SET @SQL = N'IF EXISTS (SELECT NAME FROM SYS.INDEXES WHERE NAME = N'''; " +
                   "           SET @SQL = @SQL + @INDEXNAME; " +
                   "           SET @SQL = @SQL + N'''' ; " +
                   "           SET @SQL = @SQL + N') DROP INDEX ' + @INDEXNAME + N' ON ONEX.GOODS' + N';'; " +
                   "           EXECUTE sp_executesql @SQL; " +
                   "         END; " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ALTER COLUMN CODE VARCHAR(50) NOT NULL; " +
                   "         ALTER TABLE ONEX.BARCODE ALTER COLUMN CODE VARCHAR(50) NOT NULL; " +
                   "         ALTER TABLE ONEX.PRODBOM ADD ACTIVE CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   "         ALTER TABLE ONEX.PRODUCTION ADD PRODBOM INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.BOMMACHINE ADD SEQUENCE VARCHAR(3) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.MACHINEUSAGE ADD IQUANTITY DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   "       END; " +
                   // Version 58
                   "       IF @OLDMINOR < 58 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "         CREATE TABLE ONEX.REO (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                TYPE CHAR(1) DEFAULT 'R', " +
                   "                                LOCATION INT DEFAULT 0, " +
                   "                                GOODS INT DEFAULT 0, " +
                   "                                BATCH INT DEFAULT 0, " +
                   "                                ROMANUAL CHAR(1) DEFAULT 'N', " +
                   "                                ROFORMULA VARCHAR(100) DEFAULT '', " +
                   "                                ROTRANS VARCHAR(100) DEFAULT '', " +
                   "                                LEADTIME INT DEFAULT 0, " +
                   "                                REORDER DECIMAL(18,4) DEFAULT 0, " +
                   "                                SAFETY DECIMAL(18,4) DEFAULT 0, " +
                   "                                MINIMUM DECIMAL(18,4) DEFAULT 0, " +
                   "                                MAXIMUM DECIMAL(18,4) DEFAULT 0, " +
                   "                                LOTSIZE DECIMAL(18,4) DEFAULT 0); " +
                   "       END; " +
                   // Version 59
                   "       IF @OLDMINOR < 59 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD BREORDER CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.GOODSINFO ADD SAFETY DECIMAL(18,4) NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "       END; " +
                   // Version 60
                   "       IF @OLDMINOR < 60 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.OPERATOR ADD ACCOUNT INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.ITEM ADD COUNTED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.TRANS ADD COMPLETED CHAR(1) NOT NULL DEFAULT 'Y'; " +
                   "         ALTER TABLE ONEX.INVTRANS ADD COUNTED INT NOT NULL DEFAULT 0; " +
                   "       END; " +
                   // Version 61
                   "       IF @OLDMINOR < 61 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.BATCH ADD BLENGTH VARCHAR(30) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.BATCH ADD BWIDTH VARCHAR(30) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.BATCH ADD BHEIGHT VARCHAR(30) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.BATCH ADD BWEIGHT VARCHAR(30) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.BATCH ADD BVOLUME VARCHAR(30) NOT NULL DEFAULT ''; " +
                   "       END; " +
                   // Version 62
                   "       IF @OLDMINOR < 62 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   // Add New Tables
                   "         CREATE TABLE ONEX.GOODSDECIMG (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                        TYPE CHAR(1) DEFAULT 'I', " +
                   "                                        GOODS INT DEFAULT 0, " +
                   "                                        HEADER VARCHAR(100) DEFAULT '', " +
                   "                                        DECIMG VARCHAR(5000) DEFAULT ''); " +
                   "       END; " +
                   // Version 64
                   "       IF @OLDMINOR < 64 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD PRICEUPDATE DATETIME NOT NULL DEFAULT '2000-01-01'; " +
                   // Add New Tables
                   "         CREATE TABLE ONEX.LOCPRICE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                     LOCATION INT DEFAULT 0, " +
                   "                                     GOODS INT DEFAULT 0, " +
                   "                                     SRATEA DECIMAL(18,4) DEFAULT 0, " +
                   "                                     SRATEB DECIMAL(18,4) DEFAULT 0, " +
                   "                                     SRATEC DECIMAL(18,4) DEFAULT 0); " +
                   "         CREATE TABLE ONEX.NEWPRICE (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                     DATE DATETIME, " +
                   "                                     LOCATION INT DEFAULT 0, " +
                   "                                     GOODS INT DEFAULT 0, " +
                   "                                     SRATEA DECIMAL(18,4) DEFAULT 0, " +
                   "                                     SRATEB DECIMAL(18,4) DEFAULT 0, " +
                   "                                     SRATEC DECIMAL(18,4) DEFAULT 0); " +
                   "       END; " +
                   // Version 65
                   "       IF @OLDMINOR < 65 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.TRANS ADD PROCESSED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 66
                   "       IF @OLDMINOR < 66 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD RFID CHAR(1) NOT NULL DEFAULT 'N'; " +
                   "         ALTER TABLE ONEX.GOODS ADD PARTITION INT NOT NULL DEFAULT -1; " +
                   "         ALTER TABLE ONEX.GOODS ADD INDICATOR VARCHAR(10) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.GOODS ADD FILTER INT NOT NULL DEFAULT -1; " +
                   "         ALTER TABLE ONEX.GOODS ADD SERIALNUMBER INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.GOODS ADD BSNO INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.GOODS ADD ISNO INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.BATCH ADD BSNO INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.BATCH ADD SERIALNUMBER INT NOT NULL DEFAULT 0; " +
                   "         ALTER TABLE ONEX.ITEM ADD ISNO INT NOT NULL DEFAULT 0; " +
                   // Add New Tables
                   "         CREATE TABLE ONEX.RFIDTRANS (ID INT IDENTITY PRIMARY KEY CLUSTERED, " +
                   "                                      TRANS INT DEFAULT 0, " +
                   "                                      INVTRANS INT DEFAULT 0, " +
                   "                                      RFID VARCHAR(50) DEFAULT ''); " +
                   "       END; " +
                   // Version 67
                   "       IF @OLDMINOR < 67 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.ITEM ADD PICTURE VARCHAR(200) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.ITEM ADD DAMAGED CHAR(1) NOT NULL DEFAULT 'N'; " +
                   // Add New Tables
                   "       END; " +
                   // Version 68
                   "       IF @OLDMINOR < 68 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD GTIN VARCHAR(30) NOT NULL DEFAULT ''; " +
                   "         ALTER TABLE ONEX.GOODSINFO ADD LONGNAME VARCHAR(100) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "       END; " +
                   // Version 69
                   "       IF @OLDMINOR < 69 " +
                   "       BEGIN " +
                   // Add Column to Existing Tables
                   "         ALTER TABLE ONEX.GOODS ADD LONGNAME VARCHAR(100) NOT NULL DEFAULT ''; " +
                   // Add New Tables
                   "       END; " +
                   // Save Version and Log
                   "      IF @OLDMINOR < @NEWMINOR " +
                   "      BEGIN " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMAJOR WHERE PROPERTY = 'Major'; " +
                   "      UPDATE ONEX.SETTING SET INTEGERVALUE = @NEWMINOR WHERE PROPERTY = 'Minor'; " +
                   "      SET @MESSAGE = 'Data Upgrade : Version ' + LTRIM(RTRIM(STR(@NEWMAJOR))) + '.' + LTRIM(RTRIM(STR(@NEWMINOR))) + '.1'; " +
                   "      EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "      END; " +
                   "    END; " +
                   "    COMMIT TRANSACTION; " +
                   "END TRY " +
                   "BEGIN CATCH " +
                   "  IF @@TRANCOUNT > 0 " +
                   "  BEGIN " +
                   "    ROLLBACK TRANSACTION; " +
                   "  END; " +
                   "  THROW; " +
                   "END CATCH; " +
                   "RETURN;";
        }
    }
}
