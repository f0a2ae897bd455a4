/*
 * Builds the T-SQL text for database objects in the ONEX schema that serve online sales and
 * receipts or payments: a price lookup function, a batch rate function, a procedure that works out
 * amount, tax and discount, a table type for bill lines, and procedures that create an account and
 * post a receipt or payment voucher. Each method only returns a CREATE statement as a string and
 * runs nothing itself. The price function falls back from pricing policy, to location price, to
 * batch rate. The amount procedure applies a discount and then inclusive or exclusive tax. Both
 * writing procedures run in one serializable transaction, throw error 99999 with state 51 when a
 * check fails, and roll back and rethrow in their catch block.
 */
namespace Dorleno
{
    public static partial class OnlineSQL
    {
        /// <summary>
        /// Returns a CREATE FUNCTION for ONEX.GETOLPRICE, which tries up to three sources in turn
        /// and stops at the first non-zero rate: the account's pricing policy, then
        /// ONEX.GETLOCPRICE when ONEX.ISLPRICE() gives 'Y', then the batch's SRATEA. If all three
        /// give nothing, it returns 0.
        /// </summary>
        public static string GetOlPrice()
        {
            string sql = "CREATE FUNCTION ONEX.GETOLPRICE (@LOCATION INT, @ACCOUNT INT, @GOODS INT, @BATCH INT, @DATE DATETIME) RETURNS DECIMAL(18,4) ";
            sql += "AS BEGIN   DECLARE @RATE DECIMAL(18,4) = 0;   DECLARE @POLICY INT = 0;   DECLARE @ISLPRICE CHAR(1);   SELECT @POLICY = PRICINGPOLICY ";
            // An unknown account leaves @POLICY at its initial 0, so the policy lookup is skipped.
            // A policy with no pricing row valid on @DATE leaves @RATE at 0, and an open-ended row
            // (ENDED NULL) counts as valid.
            sql += "FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;   SET @POLICY = COALESCE(@POLICY, 0);   IF @POLICY > 0   BEGIN     SELECT @RATE = SALES FROM ONEX.PRICING     ";
            sql += "WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS AND STARTED <= @DATE AND (ENDED IS NULL OR ENDED >= @DATE);     SET @RATE = COALESCE(@RATE, 0);   ";
            sql += "END;   IF @RATE = 0   BEGIN     SELECT @ISLPRICE = ONEX.ISLPRICE();     IF @ISLPRICE = 'Y'     BEGIN       SELECT @RATE = ONEX.GETLOCPRICE(@LOCATION, @GOODS, 'A');     END;   END;   ";
            // A @BATCH of 0 means the goods' default batch is used. If that is NULL or missing,
            // @BATCH stays 0 and no batch rate is read.
            sql += "IF @RATE = 0   BEGIN     IF @BATCH = 0     BEGIN       SELECT @BATCH = DEFBATCH FROM ONEX.GOODS WHERE ID = @GOODS;       SET @BATCH = COALESCE(@BATCH, 0);     END;     ";
            sql += "IF @BATCH > 0     BEGIN       SELECT @RATE = SRATEA FROM ONEX.BATCH WHERE ID = @BATCH;     END;     SET @RATE = COALESCE(@RATE, 0);   END;   RETURN @RATE; END;";
            return sql;
        }

        public static string GetOlAmountEx()
        {
            string sql = "CREATE PROCEDURE ONEX.GETOLAMOUNTEX (@GOODS INT, @BATCH INT, @QUANTITY DECIMAL(18,4), @RATE DECIMAL(18,4), @PERCENT DECIMAL(18,4), @ROUND INT, ";
            sql += "@AMOUNT  DECIMAL(18,4) OUTPUT, @TAXRATE DECIMAL(18,4) OUTPUT, @TAX DECIMAL(18,4) OUTPUT, @DISCOUNT DECIMAL(18,4) OUTPUT) AS SET NOCOUNT ON; ";
            // The supply type and subdocument used for the tax lookup are fixed locals here, not
            // parameters, so callers can't choose them.
            sql += "SET XACT_ABORT ON; DECLARE @SPLCESS CHAR(1) = 'N'; DECLARE @TAXIN CHAR(1) = 'N'; DECLARE @MAINTAX INT = 0; DECLARE @SUPPLYTYPE INT = 2; DECLARE @SUBDOCUMENT INT = 7; ";
            sql += "DECLARE @CESS DECIMAL(18,4) = 0; DECLARE @TAXABLE DECIMAL(18,4) = 0; DECLARE @CONVERSION DECIMAL(18,4) = 0; SET @AMOUNT = 0; SET @TAXRATE = 0; SET @TAX = 0; ";
            sql += "SET @DISCOUNT = 0; DECLARE @GST TABLE (TAXTYPE INT, NAME VARCHAR(10), RATE DECIMAL(18,4) DEFAULT 0, CESS CHAR(1), CESSTYPE CHAR(1), CESSRATE DECIMAL(18,4) DEFAULT 0, ";
            sql += "ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0); SELECT @SPLCESS = SPLCESS FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT; SELECT @TAXIN = TAXINCLUDED, @MAINTAX = MAINTAX, ";
            // Collects every tax type linked to the fixed supply type as outwards. The LEFT JOIN
            // to COMPONENTTAX for the goods' main tax leaves RATE NULL where that main tax has no
            // component for the type.
            sql += "@CESS = CESS FROM ONEX.GOODS WHERE ID = @GOODS; /* Get Tax Rates */ INSERT INTO @GST SELECT T.ID AS TAXTYPE, T.SHORTNAME AS NAME, C.RATE, T.CESS, T.CESSTYPE, ";
            sql += "T.RATE AS CESSRATE, T.OUTACCOUNT, 0 AS TAX FROM ONEX.TAXTYPE AS T INNER JOIN ONEX.SUPPLYTYPETAXTYPE AS S ON S.TAXTYPE = T.ID LEFT OUTER JOIN ";
            sql += "(SELECT * FROM ONEX.COMPONENTTAX WHERE MAINTAX = @MAINTAX) AS C ON C.TAXTYPE = S.TAXTYPE WHERE S.SUPPLYTYPE = @SUPPLYTYPE AND S.OUTWARDS = 'Y'; ";
            // Cess rows are adjusted before summing. Static ('S') cess takes the tax type's own
            // rate, but is removed unless the subdocument's SPLCESS is 'Y'; a missing subdocument
            // keeps the default 'N'. Dynamic ('D') cess takes the goods' CESS, or is removed when
            // that is 0.
            sql += "/* Configure TexTypes */ UPDATE @GST SET RATE = CESSRATE WHERE CESS = 'Y' AND CESSTYPE = 'S'; IF @CESS > 0 BEGIN   UPDATE @GST SET RATE = @CESS WHERE CESS = 'Y' AND ";
            sql += "CESSTYPE = 'D'; END; ELSE BEGIN   DELETE FROM @GST WHERE CESS = 'Y' AND CESSTYPE = 'D'; END; IF @SPLCESS = 'N' BEGIN   DELETE FROM @GST WHERE CESS = 'Y' AND ";
            // NULL rates count as 0. For example, rows of 9 and 9 sum to a @TAXRATE of 18.
            sql += "CESSTYPE = 'S'; END; SELECT @TAXRATE = @TAXRATE + IIF(RATE IS NOT NULL, RATE, 0) FROM @GST; SET @TAXRATE = COALESCE(@TAXRATE, 0); /* Quantity in Primary Unit */ ";
            // A missing batch leaves @CONVERSION at 0. The quantity is only divided when the
            // conversion is neither 0 nor 1, which also avoids dividing by zero. For example, 24
            // with conversion 12 becomes 2.000.
            sql += "SELECT @CONVERSION = CONVERSION FROM ONEX.BATCH WHERE ID = @BATCH; IF @CONVERSION != 0 AND @CONVERSION != 1 BEGIN   SET @QUANTITY = @QUANTITY / @CONVERSION;   ";
            sql += "SET @QUANTITY = ROUND(@QUANTITY, 3); END; /* Calculate Tax */ SET @AMOUNT = @QUANTITY * @RATE; SET @AMOUNT = ROUND(@AMOUNT, @ROUND); IF @PERCENT > 0 ";
            // The discount comes off the rounded gross amount, and tax is charged on what remains.
            sql += "BEGIN   SET @DISCOUNT = (@AMOUNT * @PERCENT) / 100;   SET @DISCOUNT = ROUND(@DISCOUNT, @ROUND); END; SET @TAXABLE = @AMOUNT - @DISCOUNT; IF @TAXIN = 'Y' ";
            // Inclusive tax is pulled out of the taxable value, so the amount stays equal to
            // taxable. For example, 45 at 18% gives 45*18/118 = 6.864…, rounded to 6.86.
            sql += "BEGIN    SET @TAX = (@TAXABLE * @TAXRATE) / (100 + @TAXRATE);    SET @TAX = ROUND(@TAX, @ROUND);    SET @AMOUNT = @TAXABLE; END; ELSE BEGIN    ";
            sql += "SET @TAX = (@TAXABLE * @TAXRATE) / 100;    SET @TAX = ROUND(@TAX, @ROUND);    SET @AMOUNT = @TAXABLE + @TAX; END; RETURN; ";
            return sql;
        }

        public static string NewOLAccount()
        {
            string sql = "CREATE PROCEDURE ONEX.NEWOLACCOUNT (@OPERATOR INT, @SESSION INT, @NAME VARCHAR(50), @GROUP INT, @ADA VARCHAR(100), @ADB VARCHAR(100), @CITY VARCHAR(50), ";
            sql += "@STATE INT, @PIN VARCHAR(10), @MOBILE VARCHAR(50), @TIN VARCHAR(20), @EMAIL VARCHAR(100), @SALESMAN INT, @ROUTE INT, @BILL CHAR(1), @NID INT OUTPUT) ";
            sql += "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @COUNTRY INT; DECLARE @ADDACCOUNT CHAR(1); DECLARE @GNAME VARCHAR(100); DECLARE @CPERIOD INT = 0; DECLARE @REGISTERED ";
            sql += "CHAR(1) = 'N'; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            // Names must be unique across ONEX.ACCOUNT. A match throws, and the message puts the
            // name between two CR LF pairs.
            sql += "BEGIN TRY   BEGIN TRANSACTION;   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;   SELECT ID FROM ONEX.ACCOUNT WHERE NAME = @NAME;   IF @@ROWCOUNT > 0   ";
            sql += "BEGIN     SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !';     THROW @ENO, @ERROR, 51;   END;   ";
            sql += "SELECT NAME FROM ONEX.STATE WHERE ID = @STATE;   IF @@ROWCOUNT = 0   BEGIN     THROW @ENO, 'Selected State or Province is not available now !', 51;   ";
            // A salesman or route of 0 or less skips its existence check and is stored as given.
            sql += "END;   IF @SALESMAN > 0   BEGIN     SELECT NAME FROM ONEX.SALESMAN WHERE ID = @SALESMAN;     IF @@ROWCOUNT = 0     BEGIN       THROW @ENO, ";
            sql += "'Selected Salesman is not available now !', 51;     END;   END;   IF @ROUTE > 0   BEGIN     SELECT NAME FROM ONEX.ROUTE WHERE ID = @ROUTE;     ";
            sql += "IF @@ROWCOUNT = 0     BEGIN       THROW @ENO, 'Selected Route or Area is not available now !', 51;     END;   END;   SELECT @GNAME = NAME, @ADDACCOUNT ";
            sql += "= ADDACCOUNT FROM ONEX.ACCOUNTGROUP WHERE ID = @GROUP;   IF @@ROWCOUNT = 0   BEGIN     THROW @ENO, 'Parent group is not available now !', 51;   ";
            // The parent group must exist and have ADDACCOUNT 'Y'. Any other value, including
            // NULL, rejects it.
            sql += "END;   IF @ADDACCOUNT != 'Y'   BEGIN     SET @ERROR = @GNAME + CHAR(13) + CHAR(10) + 'This group can not be selected as parent !';     ";
            // The CountryId setting row is required, but a missing CreditPeriod falls back to 0.
            sql += "THROW @ENO, @ERROR, 51;   END;   /* Read Country */   SELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId';   IF @@ROWCOUNT = 0   ";
            sql += "BEGIN     SET @ERROR = 'Could not identify Country !';     THROW @ENO, @ERROR, 51;   END;   SELECT @CPERIOD = INTEGERVALUE FROM ONEX.SETTING WHERE ";
            // OUTPUT INSERTED.ID into the table variable is how the new identity is captured for
            // the ACCOUNTINFO and POSADDRESS rows.
            sql += "PROPERTY = 'CreditPeriod';   SET @CPERIOD = COALESCE(@CPERIOD, 0);   INSERT INTO ONEX.ACCOUNT (NAME, ACCOUNTGROUP, SOUNDEXCODE) OUTPUT INSERTED.ID INTO ";
            sql += "@T VALUES   (@NAME, @GROUP, SOUNDEX(@NAME));   SELECT @NID = ID FROM @T;   INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY, CREDITPERIOD, SESSION, ";
            // A TIN that is non-blank after trimming marks the address as registered. A blank
            // mobile skips the duplicate check.
            sql += "SALESMAN, ROUTE, BILLWISE) VALUES   (@NID, @COUNTRY, @CPERIOD, @SESSION, @SALESMAN, @ROUTE, @BILL);    /* POS */    SET @TIN = LTRIM(RTRIM(@TIN));   IF LEN(@TIN) > 0   ";
            sql += "BEGIN     SET @REGISTERED = 'Y';   END;   SET @MOBILE = LTRIM(RTRIM(@MOBILE));   IF LEN(@MOBILE) > 0   BEGIN     SELECT ID FROM ONEX.POSADDRESS WHERE MOBILE = @MOBILE; ";
            sql += "    IF @@ROWCOUNT > 0     BEGIN       SET @ERROR = 'Billing Address with Mobile Number' + CHAR(13) + CHAR(10) + @MOBILE + CHAR(13) + CHAR(10) + 'already exists !";
            sql += "';       THROW @ENO, @ERROR, 51;     END;   END;   INSERT INTO ONEX.POSADDRESS (NAME, ACCOUNT, TIN, REGISTERED, ADDRESSA, ADDRESSB, CITY, STATE, PIN, ";
            sql += "MOBILE, EMAIL)   VALUES   (@NAME, @NID, @TIN, @REGISTERED, @ADA, @ADB, @CITY, @STATE, @PIN, @MOBILE, @EMAIL);   COMMIT TRANSACTION; END TRY BEGIN CATCH   ";
            // XACT_ABORT plus this catch means every error, including the custom throws, rolls
            // back the whole account and reaches the caller unchanged.
            sql += "IF @@TRANCOUNT > 0   BEGIN     ROLLBACK TRANSACTION;   END;   THROW; END CATCH; RETURN;";
            return sql;
        }

        public static string OLBillTypeEx()
        {
            // Table type for bill lines passed as table-valued parameters. NARRATION defaults to
            // an empty string when it is not supplied.
            return "CREATE TYPE ONEX.OLBILLTYPEEX AS TABLE (SNO INT, GOODS INT, BATCH INT, FREE CHAR(1), QUANTITY  DECIMAL(18,4), DQUANTITY  DECIMAL(18,4), RATE DECIMAL(18,4), DISCOUNT DECIMAL(18,4), DPERCENT DECIMAL(18,4), BARCODE VARCHAR(50), BATCHNUMBER VARCHAR(30), NARRATION VARCHAR(50) DEFAULT ''); ";
        }

        public static string GetOlRateEx()
        {
            return "CREATE FUNCTION ONEX.GETOLRATEEX (@GOODS INT, @BATCH INT, @WHAT CHAR(1)) RETURNS DECIMAL(18,4) AS BEGIN   DECLARE @RATE DECIMAL(18,4) = 0;   IF @BATCH = 0   BEGIN     SELECT @BATCH = DEFBATCH FROM ONEX.GOODS WHERE ID = @GOODS;     SET @BATCH = COALESCE(@BATCH, 0);   END;   IF @BATCH > 0   BEGIN     SELECT @RATE = CASE WHEN @WHAT = 'P' THEN PRATE     WHEN @WHAT = 'M' THEN MRP     WHEN @WHAT = 'O' THEN COSTRATE     WHEN @WHAT = 'A' THEN SRATEA     WHEN @WHAT = 'B' THEN SRATEB     WHEN @WHAT = 'C' THEN SRATEC     WHEN @WHAT = 'D' THEN SRATED     ELSE 0 END FROM ONEX.BATCH WHERE ID = @BATCH;   END;   SET @RATE = COALESCE(@RATE, 0);   RETURN @RATE; END;";
        }

        /// <summary>
        /// Returns a CREATE PROCEDURE for ONEX.SAVEOLRECPAY, which posts one voucher. It validates
        /// the financial year, location, document type and accounts, issues the next number in the
        /// series, writes TRANS and TRANSINFO, and then posts a debit leg, a credit leg and an
        /// optional discount leg to FINTRANS. Each leg also updates the daily (ADBAL) and yearly
        /// (AYBAL) balances.
        /// </summary>
        public static string SaveOLRecpay()
        {
            string sql = "CREATE PROCEDURE ONEX.SAVEOLRECPAY (@OPERATOR INT, @SESSION INT, @LOCATION INT, @DOCUMENT INT, @SUBDOCUMENT INT, @PEOPLE INT, @DATE DATETIME, @REVERSEDATE CHAR(8), @CHEQUE VARCHAR(20), @BANK VARCHAR(100), @DACCOUNT INT, @CACCOUNT INT, @DISCOUNT DECIMAL(18,4), @AMOUNT DECIMAL(18,4), @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT) ";
            // @DISACCOUNT starts at 4 and is switched to 8 for document 2. @TILL is stored as
            // given on every TRANS row.
            sql += "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @FINYEAR INT = 0; DECLARE @TILL INT = 9999; DECLARE @NUMBER VARCHAR(20) = ''; DECLARE @SERIES INT = 0; DECLARE @PREFIX VARCHAR(15) = ''; DECLARE @ZERO CHAR(1); DECLARE @WIDTH INT; DECLARE @SUFFIX INT; DECLARE @STATE INT = 0; ";
            sql += "DECLARE @STATENAME VARCHAR(50) = ''; DECLARE @COUNTRY INT = 0; DECLARE @OACCOUNT INT = 0; DECLARE @SUBACCOUNT INT = 0; DECLARE @DISACCOUNT INT = 4; DECLARE @DAMOUNT DECIMAL(18,4); DECLARE @CAMOUNT DECIMAL(18,4); DECLARE @BILL CHAR(1); DECLARE @CP INT; DECLARE @SUBACCOUNTWISE CHAR(1); ";
            sql += "DECLARE @PARTY INT; DECLARE @T TABLE (ID INT, SNO INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET @NNUMBER = ''; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            // The date must fall in an unlocked financial year. UPDLOCK and HOLDLOCK on YEARSERIES
            // keep concurrent saves from taking the same suffix. Padding fills the width left
            // after the prefix: prefix 'RC', width 6, suffix 7 gives 'RC0007'. With no series, the
            // number stays empty. For document 1 the party is the credit account and the debit
            // account must be cash; otherwise the party is the debit account and the credit
            // account must be TYPE 'C'.
            sql += "BEGIN TRY   BEGIN TRANSACTION;   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;   /* Check Financial Year validity */   SELECT @FINYEAR = ID FROM ONEX.FINYEAR WHERE STARTDATE <= @DATE AND ENDDATE >= @DATE AND LOCKED = 'N';   SET @FINYEAR = COALESCE(@FINYEAR, 0);   IF @FINYEAR = 0   BEGIN     SET @ERROR = 'Document date is not within\nany available financial year or it is locked !';     THROW @ENO, @ERROR, 51;   END;   /* Read Country */   SELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId';   IF @@ROWCOUNT = 0   BEGIN     SET @ERROR = 'Could not identify Country !';     THROW @ENO, @ERROR, 51;   END;   /* Read State */   SELECT @STATE = STATE FROM ONEX.LOCATION WHERE ID = @LOCATION;   IF @@ROWCOUNT = 0   BEGIN     SET @ERROR = 'Location is missing !';     THROW @ENO, @ERROR, 51;   END;   /* Bill To */   SELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @STATE;   IF @@ROWCOUNT = 0   BEGIN     SET @ERROR = 'State (Province) is missing !';     THROW @ENO, @ERROR, 51;   END;   /* Read Subdocument */   IF @DOCUMENT < 1 OR @DOCUMENT > 3   BEGIN     SET @ERROR = 'Invalid Document Type !';     THROW @ENO, @ERROR, 51;   END;   SELECT @SERIES = SERIES FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT AND DOCUMENT = @DOCUMENT;   IF @@ROWCOUNT = 0   BEGIN     SET @ERROR = 'Subdocument is missing !';     THROW @ENO, @ERROR, 51;   END;   SET @SERIES = COALESCE(@SERIES, 0);   /* Get Number */   IF @SERIES > 0   BEGIN     SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES;     IF @@ROWCOUNT = 0     BEGIN       SET @ERROR = 'Document Number Series is not available now !';       THROW @ENO, @ERROR, 51;     END;     SET @WIDTH = @WIDTH - LEN(@PREFIX);     IF @WIDTH <= 0     BEGIN       SET @ERROR = 'Document Number width is not sufficient !';       THROW @ENO, @ERROR, 51;     END;     SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;     IF @@ROWCOUNT = 0     BEGIN       INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR);       SET @SUFFIX = 0;     END;     SET @SUFFIX = @SUFFIX + 1;     UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;     SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX)));     IF LEN(@NUMBER) > @WIDTH     BEGIN       SET @ERROR = 'Document Number width is not sufficient !';       THROW @ENO, @ERROR, 51;     END;     SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER;     SET @NUMBER = LTRIM(RTRIM(@NUMBER));     SET @NNUMBER = @NUMBER;   END;   IF @DOCUMENT = 2   BEGIN     SET @DISACCOUNT = 8;   END;   SET @PARTY = IIF(@DOCUMENT = 1, @CACCOUNT, @DACCOUNT);   ";
            // Both legs start at @AMOUNT, and the discount reduces only the cash or bank side. For
            // example, document 1 with amount 1000 and discount 50 debits cash 950, credits the
            // party 1000 and debits discount 50. A balance row is created when missing before it
            // is incremented. OACCOUNT names the opposite account, or 0 when a discount splits
            // that side. SUBACCOUNT records @PEOPLE only on the party leg, and only after checking
            // that the person belongs to that account.
            sql += "SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @PARTY AND TYPE = 'O';   IF @@ROWCOUNT = 0   BEGIN     THROW @ENO, 'Can not select this Party !', 51;   END;   IF @DOCUMENT = 1   BEGIN     SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @DACCOUNT AND CASH = 'Y';     IF @@ROWCOUNT = 0     BEGIN       THROW @ENO, 'Can not select this Cash or Bank !', 51;     END;   END;   ELSE   BEGIN     SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @CACCOUNT AND TYPE = 'C';     IF @@ROWCOUNT = 0     BEGIN       THROW @ENO, 'Can not select this Cash or Bank !', 51;     END;   END;   SELECT @BILL = BILLWISE, @CP = CREDITPERIOD, @SUBACCOUNTWISE = SUBACCOUNT FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @PARTY;   IF @@ROWCOUNT = 0   BEGIN     SET @ERROR = 'Invalid Party !';     THROW @ENO, @ERROR, 51;   END;   IF @SUBACCOUNTWISE = 'Y' AND @PEOPLE = 0   BEGIN     SET @ERROR = 'Select Customer or Vendor !';     THROW @ENO, @ERROR, 51;   END;   IF @PEOPLE > 0   BEGIN     SELECT ID FROM ONEX.PEOPLE WHERE ID = @PEOPLE;     IF @@ROWCOUNT = 0     BEGIN       THROW @ENO, 'Selected Customer or Vendor is not available now !', 51;     END;   END;   /* Add TRANS */   INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE, DATESORT, TRANSORT, REVERSEDATE,   NUMBER, BALANCE, TIMESTAMP)   OUTPUT INSERTED.ID, 0 INTO @T VALUES   (@DOCUMENT, @SUBDOCUMENT, 'R', @LOCATION, @TILL, @FINYEAR, @DATE, ONEX.GETDATESORT(@DATE),   ONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE, @NUMBER, 'Y', ONEX.TOLOCALDATETIME(GETDATE()));   SELECT @NID = ID FROM @T;   DELETE FROM @T;   UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID;   /* Update TRANS */   UPDATE ONEX.TRANS SET ACCOUNT = @PARTY, PEOPLE = @PEOPLE, STATE = @STATE, COUNTRY = @COUNTRY, BILL = @BILL, CREDITPERIOD = @CP,   AMOUNT = @AMOUNT, OPER = @OPERATOR WHERE ID = @NID;   /* Add TRANSINFO */   INSERT INTO ONEX.TRANSINFO (TRANS, CSESSION, STATENAME, CHEQUE, BANK)   VALUES   (@NID, @SESSION, @STATENAME, @CHEQUE, @BANK);   /* Update FINTRANS */   SET @DAMOUNT = @AMOUNT;   SET @CAMOUNT = @AMOUNT;   IF @DISCOUNT > 0   BEGIN     SET @AMOUNT = @AMOUNT - @DISCOUNT;     IF @DOCUMENT = 1     BEGIN       SET @DAMOUNT = @DAMOUNT - @DISCOUNT;     END;     ELSE     BEGIN       SET @CAMOUNT = @CAMOUNT - @DISCOUNT;     END;   END;   /* Debit */   SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @DACCOUNT AND DATE = @DATE;   IF @@ROWCOUNT = 0   BEGIN     INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@DACCOUNT, @DATE);   END;   UPDATE ONEX.ADBAL SET DEBIT = DEBIT + @DAMOUNT WHERE ACCOUNT = @DACCOUNT AND DATE = @DATE;   SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @DACCOUNT AND FINYEAR = @FINYEAR;   IF @@ROWCOUNT = 0   BEGIN     INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@DACCOUNT, @FINYEAR);   END;   UPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DAMOUNT WHERE ACCOUNT = @DACCOUNT AND FINYEAR = @FINYEAR;   UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @DACCOUNT;   SET @OACCOUNT = @CACCOUNT;   IF @DOCUMENT = 2 AND @DISCOUNT > 0   BEGIN     SET @OACCOUNT = 0;   END;   SET @SUBACCOUNT = 0;   IF @DOCUMENT = 2 AND @PEOPLE > 0   BEGIN     SELECT ACTIVE FROM ONEX.PEOPLE WHERE ID = @PEOPLE AND ACCOUNT = @DACCOUNT;     IF @@ROWCOUNT = 0     BEGIN       SET @ERROR = 'Invalid Customer or Vendor !';       THROW @ENO, @ERROR, 51;     END;     SET @SUBACCOUNT = @PEOPLE;   END;   INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, ";
            // The credit leg mirrors the debit one. Here a document 1 discount zeroes the opposite
            // account, and a person on document 1 must belong to the credit account.
            sql += "TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, DEBIT)   VALUES   (@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER,   IIF(@DOCUMENT = 1, 'B', 'P'), @DACCOUNT, @OACCOUNT, @SUBACCOUNT, @DAMOUNT);   /* Credit */   SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @CACCOUNT AND DATE = @DATE;   IF @@ROWCOUNT = 0   BEGIN     INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@CACCOUNT, @DATE);   END;   UPDATE ONEX.ADBAL SET CREDIT = CREDIT + @CAMOUNT WHERE ACCOUNT = @CACCOUNT AND DATE = @DATE;   SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @CACCOUNT AND FINYEAR = @FINYEAR;   IF @@ROWCOUNT = 0   BEGIN     INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@CACCOUNT, @FINYEAR);   END;   UPDATE ONEX.AYBAL SET CREDIT = CREDIT + @CAMOUNT WHERE ACCOUNT = @CACCOUNT AND FINYEAR = @FINYEAR;   UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @CACCOUNT;   SET @OACCOUNT = @DACCOUNT;   IF @DOCUMENT = 1 AND @DISCOUNT > 0   BEGIN     SET @OACCOUNT = 0;   END;   SET @SUBACCOUNT = 0;   IF @DOCUMENT = 1 AND @PEOPLE > 0   BEGIN     SELECT ACTIVE FROM ONEX.PEOPLE WHERE ID = @PEOPLE AND ACCOUNT = @CACCOUNT;     IF @@ROWCOUNT = 0     BEGIN       SET @ERROR = 'Invalid Customer or Vendor !';       THROW @ENO, @ERROR, 51;     END;     SET @SUBACCOUNT = @PEOPLE;   END;   INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, ";
            // The discount leg goes to the debit side for document 1 and the credit side for other
            // documents, which keeps total debits equal to total credits. For example, document 2
            // with amount 1000 and discount 50 debits the party 1000, credits bank 950 and credits
            // discount 50. Its opposite account is always the party.
            sql += "TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, CREDIT)   VALUES   (@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER,   IIF(@DOCUMENT = 2, 'B', 'P'), @CACCOUNT, @OACCOUNT, @SUBACCOUNT, @CAMOUNT);   /* Discount */   IF @DISCOUNT > 0   BEGIN     SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @DISACCOUNT AND DATE = @DATE;     IF @@ROWCOUNT = 0     BEGIN       INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@DISACCOUNT, @DATE);     END;     IF @DOCUMENT = 1     BEGIN       UPDATE ONEX.ADBAL SET DEBIT = DEBIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND DATE = @DATE;     END;     ELSE     BEGIN       UPDATE ONEX.ADBAL SET CREDIT = CREDIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND DATE = @DATE;     END;     SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @DISACCOUNT AND FINYEAR = @FINYEAR;     IF @@ROWCOUNT = 0     BEGIN       INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@DISACCOUNT, @FINYEAR);     END;     IF @DOCUMENT = 1     BEGIN       UPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND FINYEAR = @FINYEAR;     END;     ELSE     BEGIN       UPDATE ONEX.AYBAL SET CREDIT = CREDIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND FINYEAR = @FINYEAR;     END;     UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @DISACCOUNT;     SET @OACCOUNT = IIF(@DOCUMENT = 1, @CACCOUNT, @DACCOUNT);     SET @SUBACCOUNT = 0;     IF @DOCUMENT = 1     BEGIN       INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, DEBIT)       VALUES       (@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER,       'O', @DISACCOUNT, @OACCOUNT, @SUBACCOUNT, @DISCOUNT);     END;     ELSE     BEGIN       INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, CREDIT)       VALUES       (@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER,       'O', @DISACCOUNT, @OACCOUNT, @SUBACCOUNT, @DISCOUNT);     END;   END;   COMMIT TRANSACTION; END TRY BEGIN CATCH   IF @@TRANCOUNT > 0   BEGIN     ROLLBACK TRANSACTION;   END;   THROW; END CATCH; RETURN;";
            return sql;
        }
    }
}
