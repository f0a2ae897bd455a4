/*
 * Holds T-SQL CREATE scripts as C# strings, each returned whole by a static method for the caller
 * to execute against the database. The OLFINBOXNG procedure checks the session, role, open
 * financial year, location state and subdocument, and takes the next series number. When @PARENT >
 * 0 it instead reuses the parent's number, after marking the parent as deleted. It then posts
 * balances and FINTRANS rows: a paired debit and credit, plus any discount, for types 1 and 2, or
 * balanced journal rows for type 3. The table types named in each procedure's parameters, such as
 * ONEX.SNOTYPE, must already exist when that procedure's script runs.
 */
namespace Dorleno
{
    /// <summary>
    /// Each method returns one complete batch. CREATE PROCEDURE and CREATE TYPE must be sent alone,
    /// not joined with other statements.
    /// </summary>
    public static partial class OnlineSQL
    {
        /// <summary>
        /// Builds the CREATE script for ONEX.OLFINBOXNG. It posts a receipt (type 1), a payment
        /// (type 2) or a journal (type 3), and returns the new transaction ID and number through
        /// NID and NNUMBER.
        /// </summary>
        public static string OLFinBoxNG()
        {
            // Every step runs in one SERIALIZABLE transaction with XACT_ABORT on. A THROW
            // anywhere, including the final debit and credit check, rolls back the numbering,
            // balance and ledger writes already made. The CATCH block rethrows the original error
            // to the caller.
            return "CREATE PROCEDURE ONEX.OLFINBOXNG \r\n(\r\n\t@OPERATOR INT, \r\n\t@SESSION INT,\r\n\t@PARENT INT,\r\n\t@LOCATION INT,\r\n\t@DOCUMENT INT,\r\n\t@SUBDOCUMENT INT,\r\n\t@PEOPLE INT,\r\n\t@DATE DATETIME,\r\n\t" +
                "@REVERSEDATE CHAR(8),\r\n\t@CHEQUE VARCHAR(20),\r\n\t@BANK VARCHAR(100),\r\n\t@DACCOUNT INT,\r\n\t@CACCOUNT INT, @DISCOUNT DECIMAL(18,4),\r\n\t@AMOUNT DECIMAL(18,4),\r\n\t@JOURNAL ONEX.FINANCETYPE READONLY,\r\n\t" +
                "@SETTLEMENT ONEX.BILLTYPE READONLY, @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT\r\n) \r\nAS \r\nSET NOCOUNT ON;\r\nSET XACT_ABORT ON;\r\n\r\nDECLARE @FINYEAR INT = 0;\r\nDECLARE @MODE CHAR(1) = 'N';\r\n" +
                "DECLARE @TILL INT = 9999;\r\nDECLARE @NUMBER VARCHAR(20) = '';\r\nDECLARE @SERIES INT = 0;\r\nDECLARE @PREFIX VARCHAR(15) = '';\r\nDECLARE @ZERO CHAR(1);\r\nDECLARE @WIDTH INT;\r\n" +
                "DECLARE @SUFFIX INT;\r\nDECLARE @STATE INT = 0;\r\nDECLARE @STATENAME VARCHAR(50) = '';\r\nDECLARE @COUNTRY INT = 0;\r\nDECLARE @OACCOUNT INT = 0;\r\nDECLARE @SUBACCOUNT INT = 0;\r\n" +
                "DECLARE @DISACCOUNT INT = 4;\r\nDECLARE @DAMOUNT DECIMAL(18,4);\r\nDECLARE @CAMOUNT DECIMAL(18,4);\r\nDECLARE @BILL CHAR(1) = 'N';\r\nDECLARE @CP INT = 0;\r\nDECLARE @SUBACCOUNTWISE CHAR(1);\r\nDECLARE @PARTY INT = 0;\r\n" +
                "DECLARE @T TABLE (ID INT, SNO INT);\r\nDECLARE @LID INT = 0;\r\nDECLARE @DELETEROWS CHAR(1) = 'Y';\r\nDECLARE @LOCKED CHAR(1) = 'Y';\r\n" +
                "DECLARE @COUNT INT = 0;\r\nDECLARE @COUNTER INT = 0;\r\nDECLARE @ACCOUNT INT = 0;\r\nDECLARE @DEBIT DECIMAL(18,4);\r\nDECLARE @CREDIT DECIMAL(18,4);\r\nDECLARE @DTOTAL DECIMAL(18,4) = 0;\r\nDECLARE @CTOTAL DECIMAL(18,4) = 0;\r\nDECLARE @APPROPRIATION CHAR(1) = 'N';\r\n" +
                "DECLARE @ROWS INT = 0;\r\n" +
                "DECLARE @DOCAMOUNT DECIMAL(18,4);\r\nDECLARE @ENO INT = 99999;\r\nDECLARE @ERROR VARCHAR(200);\r\n\r\nSET @NID = 0;\r\nSET @NNUMBER = '';\r\n\r\nSET TRANSACTION ISOLATION LEVEL SERIALIZABLE;\r\n\r\nBEGIN TRY\r\n\r\n\tBEGIN TRANSACTION;\r\n\r\n\t" +
                "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;\r\n\r\n\tSET @DOCAMOUNT = @AMOUNT;\r\n\r\n\t/* Subdocument Role */\r\n\tIF ONEX.ISVALIDROLE(@OPERATOR, @SUBDOCUMENT) = 'N'\r\n\tBEGIN\r\n\t\tTHROW @ENO, 'Access denied (Role) !', 51;\r\n\tEND;\r\n\r\n\t/* " +
                "Check Financial Year validity */\r\n\tSELECT @FINYEAR = ID FROM ONEX.FINYEAR WHERE STARTDATE <= @DATE AND ENDDATE >= @DATE AND LOCKED = 'N';\r\n\tSET @FINYEAR = COALESCE(@FINYEAR, 0);\r\n\r\n\tIF @FINYEAR = 0\r\n\tBEGIN\r\n\t\t" +
                "SET @ERROR = 'Document date is not within\\nany available financial year or it is locked !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\t/* Validate Transaction */\r\n\tSET @MODE = IIF(@PARENT > 0 , 'E', 'N');\r\n\t" +
                "EXEC ONEX.VALIDATETRANS @DOCUMENT, @MODE, @PARENT, 'R', 'R', 'N', @FINYEAR, @DATE, 'X', 'N', 0;\r\n\r\n\t/* Read Country */\r\n\tSELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId';\r\n\r\n\t" +
                "IF @@ROWCOUNT = 0\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Could not identify Country !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\t/* Read State */\r\n\tSELECT @STATE = STATE FROM ONEX.LOCATION WHERE ID = @LOCATION;\r\n\r\n\t" +
                "IF @@ROWCOUNT = 0\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Location is missing !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\t/* Bill To */\r\n\tSELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @STATE;\r\n\r\n\tIF @@ROWCOUNT = 0\r\n\t" +
                "BEGIN\r\n\t\tSET @ERROR = 'State (Province) is missing !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\t/* Read Subdocument and Get Number*/\r\n\tIF @DOCUMENT < 1 OR @DOCUMENT > 3\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Invalid Document Type !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\tSELECT @SERIES = SERIES FROM " +
                "ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT AND DOCUMENT = @DOCUMENT;\r\n\r\n\tIF @@ROWCOUNT = 0\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Subdocument is missing !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\tSET @SERIES = COALESCE(@SERIES, 0);\r\n\r\n\t" +
                "IF @MODE != 'E' AND @SERIES > 0\r\n\tBEGIN\r\n\t\tSELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES;\r\n\r\n\t\t" +
                "IF @@ROWCOUNT = 0\r\n\t\tBEGIN\r\n\t\t\tSET @ERROR = 'Document Number Series is not available now !';\r\n\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\tEND;\r\n\r\n\t\tSET @WIDTH = @WIDTH - LEN(@PREFIX);\r\n\r\n\t\t" +
                "IF @WIDTH <= 0\r\n\t\tBEGIN\r\n\t\t\tSET @ERROR = 'Document Number width is not sufficient !';\r\n\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\tEND;\r\n\r\n\t\tSELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES " +
                "WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;\r\n\r\n\t\tIF @@ROWCOUNT = 0\r\n\t\tBEGIN\r\n\t\t\tINSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR);\r\n\t\t\tSET @SUFFIX = 0;\r\n\t\tEND;\r\n\r\n\t\tSET " +
                "@SUFFIX = @SUFFIX + 1;\r\n\r\n\t\tUPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;\r\n\r\n\t\tSET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX)));\r\n\r\n\t\t" +
                "IF LEN(@NUMBER) > @WIDTH\r\n\t\tBEGIN\r\n\t\t\tSET @ERROR = 'Document Number width is not sufficient !';\r\n\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\tEND;\r\n\r\n\t\t" +
                "SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER;\r\n\t\tSET @NUMBER = LTRIM(RTRIM(@NUMBER));\r\n\r\n\t\tSET @NNUMBER = " +
                "@NUMBER;\r\n\tEND;\r\n\r\n\tIF @DOCUMENT = 2\r\n\tBEGIN\r\n\t\tSET @DISACCOUNT = 8;\r\n\tEND;\r\n\r\n\tIF @DOCUMENT < 3\r\n\tBEGIN\r\n\r\n\t\tSET @PARTY = IIF(@DOCUMENT = 1, @CACCOUNT, @DACCOUNT);\r\n\r\n\t\t" +
                "SELECT " +
                "NAME FROM ONEX.ACCOUNT WHERE ID = @PARTY AND TYPE = 'O';\r\n\r\n\t\tIF @@ROWCOUNT = 0\r\n\t\tBEGIN\r\n\t\t\tTHROW @ENO, 'Can not select this Party !', 51;\r\n\t\tEND;\r\n\r\n\t\tIF @DOCUMENT = 1\r\n\t\tBEGIN\r\n\t\t\t" +
                "SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @DACCOUNT AND CASH = 'Y';\r\n\r\n\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\tBEGIN\r\n\t\t\t\tTHROW @ENO, 'Can not select this Cash or Bank !', 51;\r\n\t\t\tEND;\r\n\t\tEND\r\n\t\t" +
                "ELSE\r\n\t\tBEGIN\r\n\t\t\tSELECT NAME FROM ONEX.ACCOUNT WHERE ID = @CACCOUNT AND CASH = 'Y';\r\n\r\n\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\tBEGIN\r\n\t\t\t\tTHROW @ENO, 'Can not select this Cash or Bank " +
                "!', 51;\r\n\t\t\tEND;\r\n\t\tEND\r\n\r\n\t\tSELECT @BILL = BILLWISE, @CP = CREDITPERIOD, @SUBACCOUNTWISE = SUBACCOUNT FROM ONEX.ACCOUNTINFO\r\n\t\tWHERE ACCOUNT = @PARTY;\r\n\r\n\t\tIF @@ROWCOUNT = 0\r\n" +
                "\t\tBEGIN\r\n\t\t\tSET @ERROR = 'Invalid Party !';\r\n\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\tEND;\r\n\r\n\t\tIF @SUBACCOUNTWISE = 'Y'\r\n\t\t\t\tAND @PEOPLE = 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tSET @ERROR = 'Select Customer or Vendor !';\r\n\t\t\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\tEND;\r\n\r\n\t\t" +
                "IF @PEOPLE > 0\r\n\t\tBEGIN\r\n\t\t\tSELECT ID FROM ONEX.PEOPLE WHERE ID = @PEOPLE;\r\n\r\n\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\tBEGIN\r\n\t\t\t\tTHROW @ENO, 'Selected Customer or Vendor is not available now !', 51;\r\n\t\t\t" +
                "END;\r\n\t\tEND;\r\n\tEND\r\n\tELSE\r\n\tBEGIN\r\n\t\tSET @PARTY = 0;\r\n\t\tSET @PEOPLE = 0;\r\n\t\tSET @AMOUNT = 0;\r\n\t\tSET @DISCOUNT = 0;\r\n\tEND;\r\n\r\n\tSET @LOCKED = ONEX.ISPOSLOCK();\r\n\r\n\t/* " +
                "Add TRANS */\r\n\tINSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE, DATESORT, TRANSORT, REVERSEDATE,\r\n\tNUMBER, BALANCE, TIMESTAMP)\r\n\tOUTPUT INSERTED.ID, 0 INTO @T VALUES\r\n\t" +
                "(@DOCUMENT, @SUBDOCUMENT, 'R', @LOCATION, @TILL, @FINYEAR, @DATE, ONEX.GETDATESORT(@DATE),\r\n\tONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE, @NUMBER, 'Y', ONEX.TOLOCALDATETIME(" +
                "GETDATE()));\r\n\r\n\tSELECT @NID = ID FROM @T;\r\n\r\n\tDELETE FROM @T;\r\n\r\n\tUPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID;\r\n\r\n\tIF @MODE = 'E'\r\n\tBEGIN\r\n\t\tSELECT @LID = LID, @NUMBER =" +
                " NUMBER, @NNUMBER = NUMBER FROM ONEX.TRANS WHERE ID = @PARENT;\r\n\r\n\t\tUPDATE ONEX.TRANS SET LID = @LID, NUMBER = @NUMBER, TRANSORT = ONEX.GETDATESORT(@DATE) + " +
                "@NUMBER WHERE ID = @NID;\r\n\r\n\t\tUPDATE ONEX.TRANSCOMM SET TRANS = @NID WHERE TRANS = @PARENT;\r\n\r\n\t\t/* Audit Trail */\r\n\t\tSET @DELETEROWS = 'N';\r\n\t\tUPDATE ONEX.TRANS SET " +
                "NEXTTRANS = @NID WHERE ID = @PARENT;\r\n\t\tUPDATE ONEX.TRANS SET PREVTRANS = @PARENT WHERE ID = @NID;\r\n\t\tUPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @PARENT;\r\n\t\tUPDATE ONEX.TRANSINFO SET " +
                "DSESSION = @SESSION WHERE TRANS = @PARENT;\r\n\t\tUPDATE ONEX.TRANSINFO SET DELDATE = ONEX.TOLOCALDATETIME(GETDATE()) WHERE TRANS = @PARENT;\r\n\t\tUPDATE ONEX.FINTRANS SET TRANSTYPE = 'D' " +
                "WHERE TRANS = @PARENT;\r\n\r\n\t\t/* Delete Parent Document : Edited */\r\n\t\tEXEC ONEX.DELETEFINBOXCORE @PARENT, @DELETEROWS;\r\n\tEND;\r\n\r\n\t/* Update TRANS */\r\n\tUPDATE ONEX.TRANS" +
                " SET ACCOUNT = @PARTY, PEOPLE = @PEOPLE, STATE = @STATE, COUNTRY = @COUNTRY, BILL = @BILL,\r\n\t" +
                "CREDITPERIOD = @CP, AMOUNT = @AMOUNT, OPER = @OPERATOR, LOCKED = @LOCKED WHERE ID = @NID;\r\n\r\n\t/* Add TRANSINFO */\r\n\tINSERT INTO ONEX.TRANSINFO (TRANS, CSESSION, STATENAME, " +
                "CHEQUE, BANK)\r\n\tVALUES\r\n\t(@NID, @SESSION, @STATENAME, @CHEQUE, @BANK);\r\n\r\n\t/* Update FINTRANS */\r\n\tIF @DOCUMENT < 3\r\n\tBEGIN\r\n\t\tSET @DAMOUNT = @AMOUNT;\r\n\t\tSET @CAMOUNT = " +
                "@AMOUNT;\r\n\r\n\t\tIF @DISCOUNT > 0\r\n\t\tBEGIN\r\n\t\t\tSET @AMOUNT = @AMOUNT - @DISCOUNT;\r\n\r\n\t\t\tIF @DOCUMENT = 1\r\n\t\t\tBEGIN\r\n\t\t\t\tSET @DAMOUNT = @DAMOUNT - @DISCOUNT;\r\n\t\t" +
                "\tEND\r\n\t\t\tELSE\r\n\t\t\tBEGIN\r\n\t\t\t\tSET @CAMOUNT = @CAMOUNT - @DISCOUNT;\r\n\t\t\tEND;\r\n\t\tEND;\r\n\r\n\t\t/* Debit */\r\n\t\tSELECT ACCOUNT FROM ONEX.ADBAL WHERE" +
                " ACCOUNT = @DACCOUNT AND DATE = @DATE;\r\n\r\n\t\tIF @@ROWCOUNT = 0\r\n\t\tBEGIN\r\n\t\t\tINSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@DACCOUNT, @DATE);\r\n\t\tEND;\r\n\r\n\t\tUPDATE ONEX.ADBAL SET DEBIT" +
                " = DEBIT + @DAMOUNT WHERE ACCOUNT = @DACCOUNT AND DATE = @DATE;\r\n\r\n\t\tSELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @DACCOUNT AND FINYEAR = @FINYEAR;\r\n\r\n\t\tIF @@ROWCOUNT =" +
                " 0\r\n\t\tBEGIN\r\n\t\t\tINSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@DACCOUNT, @FINYEAR);\r\n\t\tEND;\r\n\r\n\t\tUPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DAMOUNT WHERE ACCOUNT =" +
                " @DACCOUNT AND FINYEAR = @FINYEAR;\r\n\r\n\t\tUPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @DACCOUNT;\r\n\r\n\t\tSET @OACCOUNT = @CACCOUNT;\r\n\r\n\t\tIF " +
                "@DOCUMENT = 2 AND @DISCOUNT > 0\r\n\t\tBEGIN\r\n\t\t\tSET @OACCOUNT = 0;\r\n\t\tEND;\r\n\r\n\t\tSET @SUBACCOUNT = 0;\r\n\t\tIF @DOCUMENT = 2 AND @PEOPLE > 0\r\n\t\tBEGIN\r\n\t\t\t" +
                "SELECT ACTIVE FROM ONEX.PEOPLE WHERE ID = @PEOPLE AND ACCOUNT = @DACCOUNT;\r\n\r\n\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\tBEGIN\r\n\t\t\t\tSET @ERROR = 'Invalid Customer or Vendor !';\r\n\t\t" +
                "\t\tTHROW @ENO, @ERROR, 51;\r\n\t\t\tEND;\r\n\r\n\t\t\tSET @SUBACCOUNT = @PEOPLE;\r\n\t\tEND;\r\n\r\n\t\tINSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER,\r\n\t\tTYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, DEBIT)\r\n\t\tVALUES\r\n\t\t(@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER,\r\n\t\tIIF(@DOCUMENT = 1, 'B', 'P'), @DACCOUNT, @OACCOUNT, @SUBACCOUNT, @DAMOUNT);\r\n\r\n\t\t/* Credit */\r\n\t\tSELECT ACCOUNT " +
                "FROM ONEX.ADBAL WHERE ACCOUNT = @CACCOUNT AND DATE = @DATE;\r\n\r\n\t\tIF @@ROWCOUNT = 0\r\n\t\tBEGIN\r\n\t\t\tINSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@CACCOUNT, @DATE);\r\n\t\tEND;\r\n\r\n\t\tUPDATE ONEX.ADBAL SET CREDIT = CREDIT + @CAMOUNT WHERE ACCOUNT = @CACCOUNT AND DATE = @DATE;\r\n\r\n\t\tSELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @CACCOUNT AND FINYEAR = @FINYEAR;" +
                "\r\n\r\n\t\tIF @@ROWCOUNT = 0\r\n\t\tBEGIN\r\n\t\t\tINSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@CACCOUNT, @FINYEAR);\r\n\t\tEND;\r\n\r\n\t\tUPDATE ONEX.AYBAL SET CREDIT = CREDIT + @CAMOUNT WHERE ACCOUNT = @CACCOUNT AND" +
                " FINYEAR = @FINYEAR;\r\n\r\n\t\tUPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @CACCOUNT;\r\n\r\n\t\tSET @OACCOUNT = @DACCOUNT;\r\n\r\n\t\tIF @DOCUMENT = 1 " +
                "AND @DISCOUNT > 0\r\n\t\tBEGIN\r\n\t\t\tSET @OACCOUNT = 0;\r\n\t\tEND;\r\n\r\n\t\tSET @SUBACCOUNT = 0;\r\n\t\tIF @DOCUMENT = 1 AND @PEOPLE > 0\r\n\t\tBEGIN\r\n\t\t\tSELECT " +
                "ACTIVE FROM ONEX.PEOPLE WHERE ID = @PEOPLE AND ACCOUNT = @CACCOUNT;\r\n\r\n\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\tBEGIN\r\n\t\t\t\tSET @ERROR = 'Invalid Customer or Vendor !';\r\n\t\t\t\tTHROW @ENO, @ERROR" +
                ", 51;\r\n\t\t\tEND;\r\n\r\n\t\t\tSET @SUBACCOUNT = @PEOPLE;\r\n\t\tEND;\r\n\r\n\t\tINSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER,\r\n\t\tTYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, CREDIT)\r\n\t\t" +
                "VALUES\r\n\t\t(@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER,\r\n\t\tIIF(@DOCUMENT = 2, 'B', 'P'), @CACCOUNT, @OACCOUNT, @SUBACCOUNT, @CAMOUNT);" +
                "\r\n\r\n\t\t/* Discount */\r\n\t\tIF @DISCOUNT > 0\r\n\t\tBEGIN\r\n\t\t\tSELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @DISACCOUNT AND DATE = @DATE;\r\n\r\n\t\t\tIF @@ROWCOUNT = 0\r\n" +
                "\t\t\tBEGIN\r\n\t\t\t\tINSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@DISACCOUNT, @DATE);\r\n\t\t\tEND;\r\n\r\n\t\t\tIF @DOCUMENT = 1\r\n\t\t\tBEGIN\r\n\t\t\t\tUPDATE ONEX.ADBAL SET DEBIT =" +
                " DEBIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND DATE = @DATE;\r\n\t\t\tEND\r\n\t\t\tELSE\r\n\t\t\tBEGIN\r\n\t\t\t\tUPDATE ONEX.ADBAL SET CREDIT = CREDIT + @DISCOUNT WHERE ACCOUNT =" +
                " @DISACCOUNT AND DATE = @DATE;\r\n\t\t\tEND\r\n\r\n\t\t\tSELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @DISACCOUNT AND FINYEAR = @FINYEAR;\r\n\r\n\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\tBEGIN\r\n\t\t\t\t" +
                "INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@DISACCOUNT, @FINYEAR);\r\n\t\t\tEND;\r\n\r\n\t\t\tIF @DOCUMENT = 1\r\n\t\t\tBEGIN\r\n\t\t\t\tUPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DISCOUNT WHERE ACCOUNT =" +
                " @DISACCOUNT AND FINYEAR = @FINYEAR;\r\n\t\t\tEND\r\n\t\t\tELSE\r\n\t\t\tBEGIN\r\n\t\t\t\tUPDATE ONEX.AYBAL SET CREDIT = CREDIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND FINYEAR =" +
                " @FINYEAR;\r\n\t\t\tEND;\r\n\r\n\t\t\tUPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @DISACCOUNT;\r\n\r\n\t\t\tSET @OACCOUNT = IIF(@DOCUMENT = 1, @" +
                "CACCOUNT, @DACCOUNT);\r\n\t\t\tSET @SUBACCOUNT = 0;\r\n\r\n\t\t\tIF @DOCUMENT = 1\r\n\t\t\tBEGIN\r\n\t\t\t\tINSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, " +
                "TRANSORT, NUMBER,\r\n\t\t\t\tTYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, DEBIT)\r\n\t\t\t\tVALUES\r\n\t\t\t\t(@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE)" +
                " + @NNUMBER, @NNUMBER,\r\n\t\t\t\t'O', @DISACCOUNT, @OACCOUNT, @SUBACCOUNT, @DISCOUNT);\r\n\t\t\tEND\r\n\t\t\tELSE\r\n\t\t\tBEGIN\r\n\t\t\t\tINSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT," +
                " TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER,\r\n\t\t\t\tTYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, CREDIT)\r\n\t\t\t\tVALUES\r\n\t\t\t\t(@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE) ," +
                " ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER,\r\n\t\t\t\t'O', @DISACCOUNT, @OACCOUNT, @SUBACCOUNT, @DISCOUNT);\r\n\t\t\tEND;\r\n\t\tEND;\r\n\r\n\t /* Bills */ " +
                "\r\n\t \tSET @ERROR = 'Invalid Bill-wise Allocation !';\r\n\r\n\t \tSET @COUNT = 0;\r\n\t\tSELECT @COUNT = COUNT(*) FROM @SETTLEMENT;\r\n\r\n\t\tIF @BILL = 'Y' AND @COUNT > 0\r\n\t\tBEGIN\r\n\t\t\tIF " +
                "((SELECT SUM(AMOUNT) FROM @SETTLEMENT) > @DOCAMOUNT)\r\n\t\t\t BEGIN\r\n\t\t\t\t\tTHROW @ENO, 'Excess Bill-wise Allocation !', 51;\r\n\t\t\tEND;\r\n\r\n\t\t\tSET @ROWS = 0;\r\n\t\t\tSELECT @ROWS" +
                " = COUNT(*) FROM @SETTLEMENT AS B\r\n\t\t\tINNER JOIN ONEX.TRANS T ON T.ID = B.BILL\r\n\t\t\tINNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID\r\n\t\t\tWHERE T.TYPE = 'R'" +
                " AND T.ACCOUNT = @PARTY AND\r\n\t\t\tIIF(@DOCUMENT = 1, IIF(D.DTYPE = 'SUO' OR D.DTYPE = 'DNO', 'Y', 'N'),\r\n\t\t\tIIF(D.DTYPE = 'SUI' OR D.DTYPE = 'CNI', 'Y', 'N')) = " +
                "'Y';\r\n\r\n\t\t\tIF @ROWS != @COUNT\r\n\t\t\tBEGIN\r\n\t\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\t\tEND;\r\n\r\n\t\t\tINSERT INTO ONEX.BILL (BILL, PAYMENT, AMOUNT) SELECT BILL," +
                " @NID, AMOUNT FROM @SETTLEMENT;\r\n\t\tEND;\r\n\tEND;\r\n\r\n\t/* Journal */ " +
                "\r\n\tIF @DOCUMENT = 3\r\n\tBEGIN\r\n\t\tSET @COUNT = 0;\r\n\t\tSELECT @COUNT = COUNT(*) FROM @JOURNAL;\r\n\r\n\t\tIF @COUNT > 0\r\n\t\tBEGIN\r\n\t\t\tSET @CO" +
                "UNTER = 0;\r\n\r\n\t\t\tWHILE @COUNTER < @COUNT\r\n\t\t\tBEGIN\r\n\t\t\t\tSET @COUNTER = @COUNTER + 1;\r\n\r\n\t\t\t\tSELECT @ACCOUNT = ACCOUNT, @DEBIT = DEBIT, @CREDIT =" +
                " CREDIT, @SUBACCOUNT = SUBACCOUNT\r\n\t\t\t\tFROM @JOURNAL WHERE COUNTER = @COUNTER;\r\n\r\n\t\t\t\tIF EXISTS (SELECT COUNTER FROM @JOURNAL WHERE ACCOUNT = @" +
                "ACCOUNT AND COUNTER < @COUNTER)\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tSET @ERROR = 'Account is repeated !';\r\n\t\t\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\tSELECT" +
                " NAME FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT AND CASH != 'Y' AND TYPE != 'I';\r\n\r\n\t\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tTHROW @ENO, 'Invalid Account [ Cash or " +
                "Bank or Stock or missing ] !', 51;\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\tIF @DEBIT <= 0 AND @CREDIT <= 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tTHROW @ENO, 'Invalid amount !', 51;\r\n\t" +
                "\t\t\tEND;\r\n\r\n\t\t\t\tIF @DEBIT > 0 AND @CREDIT > 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tTHROW @ENO, 'Invalid amount !', 51;\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\t/* Subaccount */\r\n\t\t\t" +
                "\tSELECT @SUBACCOUNTWISE = SUBACCOUNT FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ACCOUNT;\r\n\r\n\t\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tSET @ERROR = 'Invalid Account !" +
                "';\r\n\t\t\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\tIF @SUBACCOUNTWISE = 'Y' AND @SUBACCOUNT = 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tSET @ERROR = 'Select Customer or" +
                " Vendor !';\r\n\t\t\t\t\tTHROW @ENO, @ERROR, 51;\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\tIF @SUBACCOUNT > 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tSELECT ACTIVE FROM ONEX.PEOPLE WHERE ID = @SUBACCOUN" +
                "T AND ACCOUNT = @ACCOUNT;\r\n\r\n\t\t\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\t\t\tBEGIN\r\n\t\t\t\t\t\tSET @ERROR = 'Invalid Customer or Vendor !';\r\n\t\t\t\t\t\tTHROW @ENO, @ERROR, 51" +
                ";\r\n\t\t\t\t\tEND;\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\tSET @DTOTAL = @DTOTAL + @DEBIT;\r\n\t\t\t\tSET @CTOTAL = @CTOTAL + @CREDIT;\r\n\r\n\r\n\t\t\t\tSELECT NAME FROM ONEX.ACCOUNT " +
                "WHERE ID = @ACCOUNT AND TYPE = 'A';\r\n\r\n\t\t\t\tIF @@ROWCOUNT = 1\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tSET @APPROPRIATION = 'Y';\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\tSELECT ACCOUNT FROM ONEX.ADBAL" +
                " WHERE ACCOUNT = @ACCOUNT AND DATE = @DATE;\r\n\r\n\t\t\t\tIF @@ROWCOUNT = 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tINSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@ACCOUNT, @DATE);\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\tUPDATE ONEX.ADBAL SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT + @CREDIT WHERE ACCOUNT = @ACCOUNT\r\n\t\t\t\tAND DATE = @DATE;\r\n\r\n\r\n\t\t\t\tSELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR = @FINYEAR;\r\n\r\n\t\t\t\tIF @@ROWCOUNT ="
                +
                " 0\r\n\t\t\t\tBEGIN\r\n\t\t\t\t\tINSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@ACCOUNT, @FINYEAR);\r\n\t\t\t\tEND;\r\n\r\n\t\t\t\tUPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT +" +
                " @CREDIT WHERE ACCOUNT = @ACCOUNT\r\n\t\t\t\tAND FINYEAR = @FINYEAR;\r\n\r\n\t\t\t\tUPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ACCOUNT;\r" +
                "\n\r\n\t\t\t\tINSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER,\r\n\t\t\t\tTYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, DEBIT, CREDIT)\r\n\t\t\t\tVALUES\r\n\t" +
                "\t\t\t(@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER,\r\n\t\t\t\t'O', @ACCOUNT, 0, @SUBACCOUNT, @DEBIT, @CREDIT);\r\n\r\n\t\t\tEND\r\n\t\tEND\r\n\t\tELSE\r\n\t\tBEGIN\r\n\t\t\tTHROW @ENO, 'No rows !', 51;" +
                "\r\n\t\tEND;\r\n\r\n\t\tIF @DTOTAL != @CTOTAL\r\n\t\tBEGIN\r\n\t\t\tTHROW @ENO, 'Debit and Credit totals are not equal !', 51;\r\n\t\tEND;\r\n\r\n\t\tUPDATE ONEX.TRANS SET APPROPRIATION = @" +
                "APPROPRIATION WHERE ID = @NID;\r\n\tEND;\r\n\r\n\tCOMMIT TRANSACTION;\r\n\t\r\nEND TRY\r\nBEGIN CATCH\r\n\r\n\tIF @@TRANCOUNT > 0\r\n\tBEGIN\r\n\t\tROLLBACK TRANSACTION;\r\n\tEND;\r\n\r\n\tTHROW;\r\n\r\nEND CATCH;\r\n" +
                "\r\nRETURN;";
        }

        /// <summary>
        /// SNO is the 1-based position that ADDSERIALNUMBERS loops on, and SERIALNUMBER is matched
        /// against ITEM.CODE.
        /// </summary>
        public static string SNOType()
        {
            // Rows passed to ADDSERIALNUMBERS should carry SNO values 1 through N with no gaps.
            // The procedure counts the rows, loops a counter from 1 to that count, and reads each
            // serial by SNO equal to the counter. The row count must also equal the goods line's
            // quantity: a line of 3.0000 needs exactly three rows, numbered 1, 2 and 3. Each
            // serial must match the CODE of an ITEM for the same goods with STOCK = 0.
            return "CREATE TYPE ONEX.SNOTYPE AS TABLE (SNO INT, SERIALNUMBER VARCHAR(50)); ";
        }

        /// <summary>
        /// Builds the CREATE script for ONEX.ADDSERIALNUMBERS. It assigns serial-numbered items to
        /// one goods line of an unapproved goods receipt.
        /// </summary>
        public static string AddSerialNumbers()
        {
            // All checks and serial lookups finish before the DELETE runs. Existing ITEMTRANS rows
            // for the line are replaced as a whole, and only once every serial has been found.
            return "CREATE PROCEDURE ONEX.ADDSERIALNUMBERS (@OPERATOR INT, @SESSION INT, @TRANS INT, @GOODS" +
                " INT, @SNOS ONEX.SNOTYPE READONLY) \r\nAS \r\nSET NOCOUNT ON;\r\nSET XACT_ABORT ON;\r\nDECLARE @LOCKED CHAR(1);\r\nDECLARE @APPROVED CHAR(1);\r\nDECLARE @LOCATION INT;\r\nDE" +
                "CLARE @ITEM CHAR(1);\r\nDECLARE @CONVERSION DECIMAL(18,4);\r\nDECLARE @INVTRANS INT;\r\nDECLARE @INVENTORY INT;\r\nDECLARE @QUANTITY DECIMAL(18,4);\r\nDECLARE @COUNT IN" +
                "T = 0;\r\nDECLARE @COUNTER INT = 0;\r\nDECLARE @SNO VARCHAR(50);\r\nDECLARE @ID INT;\r\nDECLARE @ROWS TABLE(SNO INT, ID INT);\r\nDECLARE @ENO INT = 99999;\r\nDECLARE " +
                "@ERROR VARCHAR(200);\r\n\r\nSET TRANSACTION ISOLATION LEVEL SERIALIZABLE;\r\n\r\nBEGIN TRY\r\n\r\n\tBEGIN TRANSACTION;\r\n\r\n\tEXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION" +
                ";\r\n\r\n\t/* Check the Validity of the Transaction*/\r\n\tSELECT @LOCATION = LOCATION, @LOCKED = LOCKED, @APPROVED = APPROVED\r\n\tFROM ONEX.TRANS WHERE ID = @TR" +
                "ANS AND TYPE = 'R' AND DOCUMENT = 13;\r\n\r\n\tIF @@ROWCOUNT = 0\r\n\tBEGIN\r\n\t\tSET @ERROR = 'The selected GRN does not exist !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND" +
                ";\r\n\r\n\tIF @LOCKED = 'Y'\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Can not update, the selected GRN is locked !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\tIF " +
                "@APPROVED = 'Y'\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Can not update, the selected GRN is already approved !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\t/* Serial Numb" +
                "er Maintained Item */\r\n\tSELECT @ITEM = G.ITEM, @CONVERSION = U.CONVERSION FROM ONEX.GOODS AS G\r\n\tINNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID WHERE G.ID = @GOODS" +
                ";\r\n\r\n\tIF @@ROWCOUNT = 0\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Invalid item !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\tIF @ITEM != 'Y'\r\n\tBEGIN\r\n\t\tSET @ERR" +
                "OR = 'The selected item is not maintained in serial numbers !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\tIF @CONVERSION > 0\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Invalid Unit" +
                " for an item maintained in serial numbers !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\t/* Goods in one row only */\r\n\tSELECT @COUNT = COUNT(*) FROM ONEX.INVTRANS WHER" +
                "E TRANS = @TRANS AND GOODS = @GOODS;\r\n\r\n\tSET @COUNT = COALESCE(@COUNT, 0);\r\n\r\n\tIF @COUNT != 1\r\n\tBEGIN\r\n\t\tSET @ERROR = 'The selected item is not present or ad" +
                "ded multiple times !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND;\r\n\r\n\tSELECT @INVTRANS = ID, @INVENTORY = INVENTORY, @QUANTITY = QUANTITY FROM ONEX.INVTRANS\r\n\tWHERE T" +
                "RANS = @TRANS AND GOODS = @GOODS;\r\n\r\n\tSET @COUNT = 0;\r\n\tSELECT @COUNT = COUNT(*) FROM @SNOS;\r\n\r\n\t/* Compare Quantity and Count */\r\n\tIF @QUANTITY != CAST(@CO" +
                "UNT AS DECIMAL(18,4))\r\n\tBEGIN\r\n\t\tSET @ERROR = 'Quantities does not match !';\r\n\t\tTHROW @ENO, @ERROR, 51;\r\n\tEND\r\n\r\n\tSET @COUNTER = 0;\r\n\r\n\tWHILE @COUN" +
                "TER < @COUNT\r\n\tBEGIN\r\n\t\tSET @COUNTER = @COUNTER + 1;\r\n\r\n\t\tSET @ID = 0;\r\n\r\n\t\tSELECT @SNO = SERIALNUMBER FROM @SNOS WHERE SNO = @COUNTER;\r\n\r\n\t\tSELECT @I" +
                "D = ID FROM ONEX.ITEM WHERE CODE = @SNO AND GOODS = @GOODS AND STOCK = 0;\r\n\r\n\t\tIF @@ROWCOUNT = 0\r\n\t\tBEGIN\r\n\t\t\tSET @ERROR = 'Invalid Serial Number !';\r\n\t" +
                "\t\tTHROW @ENO, @ERROR, 51;\r\n\r\n\t\tEND;\r\n\r\n\t\tINSERT INTO @ROWS (SNO, ID) VALUES (@COUNTER, @ID);\r\n\r\n\tEND;\r\n\r\n\t/* Add Serial Numbers */\r\n\tDELETE FROM ONEX.ITEMTRA" +
                "NS WHERE TRANS = @TRANS AND INVTRANS = @INVTRANS AND INVENTORY = @INVENTORY;\r\n\r\n\tINSERT INTO ONEX.ITEMTRANS (TRANS, INVTRANS, INVENTORY, ITEM) SELECT @TRANS, @INVTRANS, @IN" +
                "VENTORY, ID FROM @ROWS;\r\n\r\n\tCOMMIT TRANSACTION;\r\n\t\r\nEND TRY\r\nBEGIN CATCH\r\n\r\n\tIF @@TRANCOUNT > 0\r\n\tBEGIN\r\n\t\tROLLBACK TRANSACTION;\r\n\tEND;\r\n\r\n" +
                "\tTHROW;\r\n\r\nEND CATCH;\r\n\r\nRETURN;";
        }
    }
}
