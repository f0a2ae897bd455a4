/*
 * Builds, as plain strings, the T-SQL text that creates four ONEX database routines: a procedure
 * that posts a cash or bank document with an optional discount, a procedure that prices one goods
 * line with tax, a function that finds a goods discount for an account, and a procedure that
 * registers a new goods item. Each C# method takes no arguments and only concatenates literals, so
 * every value comes from SQL parameters when the routine runs. The scripts call other ONEX
 * routines such as VALIDATESESSION, VALIDATETRANS, GETDATESORT and GENGOODSCODE, so those must
 * exist when the procedures execute.
 */
namespace Dorleno;
public static partial class OnlineSQL
{
    public static string OLFinBoxNG()
    {
        // New documents (@PARENT 0) with a series take the next suffix from YEARSERIES for that
        // series and year under UPDLOCK and HOLDLOCK, so concurrent postings cannot read the same
        // value. A missing row is inserted and counts from 0. Room for digits is WIDTH less the
        // prefix length: prefix "RC", width 6 and stored suffix 41 give 42 and, with ZERO 'Y',
        // "RC0042". An edit (@PARENT above 0) skips this step. It copies the parent's NUMBER and
        // LID, moves its TRANSCOMM rows, marks it 'D', links the two rows and calls
        // DELETEFINBOXCORE on it. Each FINTRANS line names the opposite account in OACCOUNT, or 0
        // where a discount splits that side.
        return
            "CREATE PROCEDURE ONEX.OLFINBOXNG " +
            "(@OPERATOR INT, @SESSION INT, @PARENT INT, @LOCATION INT, @DOCUMENT INT, @SUBDOCUMENT INT, @PEOPLE INT, @DATE DATETIME, @REVERSEDATE CHAR(8), " +
            "@CHEQUE VARCHAR(20), @BANK VARCHAR(100), @DACCOUNT INT, @CACCOUNT INT, @DISCOUNT DECIMAL(18,4), @AMOUNT DECIMAL(18,4), @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @FINYEAR INT = 0; " +
            "DECLARE @MODE CHAR(1) = 'N'; " +
            "DECLARE @TILL INT = 9999; " +
            "DECLARE @NUMBER VARCHAR(20) = ''; " +
            "DECLARE @SERIES INT = 0; " +
            "DECLARE @PREFIX VARCHAR(15) = ''; " +
            "DECLARE @ZERO CHAR(1); " +
            "DECLARE @WIDTH INT; " +
            "DECLARE @SUFFIX INT; " +
            "DECLARE @STATE INT = 0; " +
            "DECLARE @STATENAME VARCHAR(50) = ''; " +
            "DECLARE @COUNTRY INT = 0; " +
            "DECLARE @OACCOUNT INT = 0; " +
            "DECLARE @SUBACCOUNT INT = 0; " +
            "DECLARE @DISACCOUNT INT = 4; " +
            "DECLARE @DAMOUNT DECIMAL(18,4); " +
            "DECLARE @CAMOUNT DECIMAL(18,4); " +
            "DECLARE @BILL CHAR(1); " +
            "DECLARE @CP INT; " +
            "DECLARE @SUBACCOUNTWISE CHAR(1); " +
            "DECLARE @PARTY INT; " +
            "DECLARE @T TABLE (ID INT, SNO INT); " +
            "DECLARE @LID INT = 0; " +
            "DECLARE @DELETEROWS CHAR(1) = 'Y'; " +
            "DECLARE @LOCKED CHAR(1) = 'Y'; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET @NID = 0; " +
            "SET @NNUMBER = ''; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  /* Subdocument Role */ " +
            "  IF ONEX.ISVALIDROLE(@OPERATOR, @SUBDOCUMENT) = 'N' " +
            "  BEGIN " +
            "    THROW @ENO, 'Access denied (Role) !', 51; " +
            "  END; " +
            "  /* Check Financial Year validity */ " +
            "  SELECT @FINYEAR = ID FROM ONEX.FINYEAR WHERE STARTDATE <= @DATE AND ENDDATE >= @DATE AND LOCKED = 'N'; " +
            "  SET @FINYEAR = COALESCE(@FINYEAR, 0); " +
            "  IF @FINYEAR = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document date is not within\nany available financial year or it is locked !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  /* Validate Transaction */ " +
            "  SET @MODE = IIF(@PARENT > 0 , 'E', 'N'); " +
            "  EXEC ONEX.VALIDATETRANS @DOCUMENT, @MODE, @PARENT, 'R', 'R', 'N', @FINYEAR, @DATE, 'X', 'N', 0; " +
            "  /* Read Country */ " +
            "  SELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId'; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Could not identify Country !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  /* Read State */ " +
            "  SELECT @STATE = STATE FROM ONEX.LOCATION WHERE ID = @LOCATION; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Location is missing !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  /* Bill To */ " +
            "  SELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @STATE; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'State (Province) is missing !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  /* Read Subdocument */ " +
            "  IF @DOCUMENT < 1 OR @DOCUMENT > 3 " +
            "  BEGIN " +
            "    SET @ERROR = 'Invalid Document Type !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SELECT @SERIES = SERIES FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT AND DOCUMENT = @DOCUMENT; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Subdocument is missing !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SET @SERIES = COALESCE(@SERIES, 0); " +
            "  /* Get Number */ " +
            "  IF @MODE != 'E' AND @SERIES > 0 " +
            "  BEGIN " +
            "    SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Document Number Series is not available now !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    SET @WIDTH = @WIDTH - LEN(@PREFIX); " +
            "    IF @WIDTH <= 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Document Number width is not sufficient !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR); " +
            "      SET @SUFFIX = 0; " +
            "    END; " +
            "    SET @SUFFIX = @SUFFIX + 1; " +
            "    UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR; " +
            "    SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX))); " +
            "    IF LEN(@NUMBER) > @WIDTH " +
            "    BEGIN " +
            "      SET @ERROR = 'Document Number width is not sufficient !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER; " +
            "    SET @NUMBER = LTRIM(RTRIM(@NUMBER)); " +
            "    SET @NNUMBER = @NUMBER; " +
            "  END; " +
            "  IF @DOCUMENT = 2 " +
            "  BEGIN " +
            "    SET @DISACCOUNT = 8; " +
            "  END; " +
            "  SET @PARTY = IIF(@DOCUMENT = 1, @CACCOUNT, @DACCOUNT); " +
            "  SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @PARTY AND TYPE = 'O'; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Can not select this Party !', 51; " +
            "  END; " +
            "  IF @DOCUMENT = 1 " +
            "  BEGIN " +
            "    SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @DACCOUNT AND CASH = 'Y'; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Can not select this Cash or Bank !', 51; " +
            "    END; " +
            "  END; " +
            "  ELSE " +
            "  BEGIN " +
            "    SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @CACCOUNT AND CASH = 'Y'; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Can not select this Cash or Bank !', 51; " +
            "    END; " +
            "  END; " +
            "  SELECT @BILL = BILLWISE, @CP = CREDITPERIOD, @SUBACCOUNTWISE = SUBACCOUNT FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @PARTY; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Invalid Party !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @SUBACCOUNTWISE = 'Y' AND @PEOPLE = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Select Customer or Vendor !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @PEOPLE > 0 " +
            "  BEGIN " +
            "    SELECT ID FROM ONEX.PEOPLE WHERE ID = @PEOPLE; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Selected Customer or Vendor is not available now !', 51; " +
            "    END; " +
            "  END; " +
            "  SET @LOCKED = ONEX.ISPOSLOCK(); " +
            "  /* Add TRANS */ " +
            "  INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE, DATESORT, TRANSORT, REVERSEDATE, " +
            "  NUMBER, BALANCE, TIMESTAMP) " +
            "  OUTPUT INSERTED.ID, 0 INTO @T VALUES " +
            "  (@DOCUMENT, @SUBDOCUMENT, 'R', @LOCATION, @TILL, @FINYEAR, @DATE, ONEX.GETDATESORT(@DATE), " +
            "  ONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE, @NUMBER, 'Y', ONEX.TOLOCALDATETIME(GETDATE())); " +
            "  SELECT @NID = ID FROM @T; " +
            "  DELETE FROM @T; " +
            "  UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID; " +
            "  IF @MODE = 'E' " +
            "  BEGIN " +
            "    SELECT @LID = LID, @NUMBER = NUMBER, @NNUMBER = NUMBER FROM ONEX.TRANS WHERE ID = @PARENT; " +
            "    UPDATE ONEX.TRANS SET LID = @LID, NUMBER = @NUMBER, TRANSORT = ONEX.GETDATESORT(@DATE) + @NUMBER WHERE ID = @NID; " +
            "    UPDATE ONEX.TRANSCOMM SET TRANS = @NID WHERE TRANS = @PARENT; " +
            "    /* Audit Trail */ " +
            "    SET @DELETEROWS = 'N'; " +
            "    UPDATE ONEX.TRANS SET NEXTTRANS = @NID WHERE ID = @PARENT; " +
            "    UPDATE ONEX.TRANS SET PREVTRANS = @PARENT WHERE ID = @NID; " +
            "    UPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @PARENT; " +
            "    UPDATE ONEX.TRANSINFO SET DSESSION = @SESSION WHERE TRANS = @PARENT; " +
            "    UPDATE ONEX.TRANSINFO SET DELDATE = ONEX.TOLOCALDATETIME(GETDATE()) WHERE TRANS = @PARENT; " +
            "    UPDATE ONEX.FINTRANS SET TRANSTYPE = 'D' WHERE TRANS = @PARENT; " +
            "    /* Delete Parent Document : Edited */ " +
            "    EXEC ONEX.DELETEFINBOXCORE @PARENT, @DELETEROWS; " +
            "  END; " +
            "  /* Update TRANS */ " +
            "  UPDATE ONEX.TRANS SET ACCOUNT = @PARTY, PEOPLE = @PEOPLE, STATE = @STATE, COUNTRY = @COUNTRY, BILL = @BILL, CREDITPERIOD = @CP, " +
            "  AMOUNT = @AMOUNT, OPER = @OPERATOR, LOCKED = @LOCKED WHERE ID = @NID; " +
            "  /* Add TRANSINFO */ " +
            "  INSERT INTO ONEX.TRANSINFO (TRANS, CSESSION, STATENAME, CHEQUE, BANK) " +
            "  VALUES " +
            "  (@NID, @SESSION, @STATENAME, @CHEQUE, @BANK); " +
            "  /* Update FINTRANS */ " +
            "  SET @DAMOUNT = @AMOUNT; " +
            "  SET @CAMOUNT = @AMOUNT; " +
            "  IF @DISCOUNT > 0 " +
            "  BEGIN " +
            "    SET @AMOUNT = @AMOUNT - @DISCOUNT; " +
            "    IF @DOCUMENT = 1 " +
            "    BEGIN " +
            "      SET @DAMOUNT = @DAMOUNT - @DISCOUNT; " +
            "    END; " +
            "    ELSE " +
            "    BEGIN " +
            "      SET @CAMOUNT = @CAMOUNT - @DISCOUNT; " +
            "    END; " +
            "  END; " +
            "  /* Debit */ " +
            "  SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @DACCOUNT AND DATE = @DATE; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@DACCOUNT, @DATE); " +
            "  END; " +
            "  UPDATE ONEX.ADBAL SET DEBIT = DEBIT + @DAMOUNT WHERE ACCOUNT = @DACCOUNT AND DATE = @DATE; " +
            "  SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @DACCOUNT AND FINYEAR = @FINYEAR; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@DACCOUNT, @FINYEAR); " +
            "  END; " +
            "  UPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DAMOUNT WHERE ACCOUNT = @DACCOUNT AND FINYEAR = @FINYEAR; " +
            "  UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @DACCOUNT; " +
            "  SET @OACCOUNT = @CACCOUNT; " +
            "  IF @DOCUMENT = 2 AND @DISCOUNT > 0 " +
            "  BEGIN " +
            "    SET @OACCOUNT = 0; " +
            "  END; " +
            "  SET @SUBACCOUNT = 0; " +
            "  IF @DOCUMENT = 2 AND @PEOPLE > 0 " +
            "  BEGIN " +
            "    SELECT ACTIVE FROM ONEX.PEOPLE WHERE ID = @PEOPLE AND ACCOUNT = @DACCOUNT; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Invalid Customer or Vendor !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    SET @SUBACCOUNT = @PEOPLE; " +
            "  END; " +
            "  INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, DEBIT) " +
            "  VALUES " +
            "  (@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER, " +
            "  IIF(@DOCUMENT = 1, 'B', 'P'), @DACCOUNT, @OACCOUNT, @SUBACCOUNT, @DAMOUNT); " +
            "  /* Credit */ " +
            "  SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @CACCOUNT AND DATE = @DATE; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@CACCOUNT, @DATE); " +
            "  END; " +
            "  UPDATE ONEX.ADBAL SET CREDIT = CREDIT + @CAMOUNT WHERE ACCOUNT = @CACCOUNT AND DATE = @DATE; " +
            "  SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @CACCOUNT AND FINYEAR = @FINYEAR; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@CACCOUNT, @FINYEAR); " +
            "  END; " +
            "  UPDATE ONEX.AYBAL SET CREDIT = CREDIT + @CAMOUNT WHERE ACCOUNT = @CACCOUNT AND FINYEAR = @FINYEAR; " +
            "  UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @CACCOUNT; " +
            "  SET @OACCOUNT = @DACCOUNT; " +
            "  IF @DOCUMENT = 1 AND @DISCOUNT > 0 " +
            "  BEGIN " +
            "    SET @OACCOUNT = 0; " +
            "  END; " +
            "  SET @SUBACCOUNT = 0; " +
            "  IF @DOCUMENT = 1 AND @PEOPLE > 0 " +
            "  BEGIN " +
            "    SELECT ACTIVE FROM ONEX.PEOPLE WHERE ID = @PEOPLE AND ACCOUNT = @CACCOUNT; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Invalid Customer or Vendor !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    SET @SUBACCOUNT = @PEOPLE; " +
            "  END; " +
            "  INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, CREDIT) " +
            "  VALUES " +
            "  (@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER, " +
            "  IIF(@DOCUMENT = 2, 'B', 'P'), @CACCOUNT, @OACCOUNT, @SUBACCOUNT, @CAMOUNT); " +
            "  /* Discount */ " +
            "  IF @DISCOUNT > 0 " +
            "  BEGIN " +
            "    SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @DISACCOUNT AND DATE = @DATE; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@DISACCOUNT, @DATE); " +
            "    END; " +
            "    IF @DOCUMENT = 1 " +
            "    BEGIN " +
            "      UPDATE ONEX.ADBAL SET DEBIT = DEBIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND DATE = @DATE; " +
            "    END; " +
            "    ELSE " +
            "    BEGIN " +
            "      UPDATE ONEX.ADBAL SET CREDIT = CREDIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND DATE = @DATE; " +
            "    END; " +
            "    SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @DISACCOUNT AND FINYEAR = @FINYEAR; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@DISACCOUNT, @FINYEAR); " +
            "    END; " +
            "    IF @DOCUMENT = 1 " +
            "    BEGIN " +
            "      UPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND FINYEAR = @FINYEAR; " +
            "    END; " +
            "    ELSE " +
            "    BEGIN " +
            "      UPDATE ONEX.AYBAL SET CREDIT = CREDIT + @DISCOUNT WHERE ACCOUNT = @DISACCOUNT AND FINYEAR = @FINYEAR; " +
            "    END; " +
            "    UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @DISACCOUNT; " +
            "    SET @OACCOUNT = IIF(@DOCUMENT = 1, @CACCOUNT, @DACCOUNT); " +
            "    SET @SUBACCOUNT = 0; " +
            "    IF @DOCUMENT = 1 " +
            "    BEGIN " +
            "      INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, DEBIT) " +
            "      VALUES " +
            "      (@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER, " +
            "      'O', @DISACCOUNT, @OACCOUNT, @SUBACCOUNT, @DISCOUNT); " +
            "    END; " +
            "    ELSE " +
            "    BEGIN " +
            "      INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, CREDIT) " +
            "      VALUES " +
            "      (@NID, @DOCUMENT, 'R', @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER, " +
            "      'O', @DISACCOUNT, @OACCOUNT, @SUBACCOUNT, @DISCOUNT); " +
            "    END; " +
            "  END; " +
            "  COMMIT TRANSACTION; " +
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
    public static string GetOlNetAmount()
    {
        // @QUANTITY is divided by the batch CONVERSION unless that is 0 or 1, then rounded to 3
        // places: 10 with conversion 12 gives 0.833. The amount is quantity times rate, rounded to
        // @ROUND places, less @DISCOUNT. When the goods' TAXINCLUDED is 'Y', tax is backed out of
        // that taxable sum: 118 at 18 gives 118 × 18 / 118 = 18, and @AMOUNT stays 118. Otherwise
        // tax is added on top: 100 at 18 gives tax 18 and @AMOUNT 118. Tax is rounded to @ROUND
        // places in both cases.
        return
            "CREATE PROCEDURE ONEX.GETOLNETAMOUNT " +
            "(@GOODS INT, @BATCH INT, @TAXED CHAR(1), @QUANTITY DECIMAL(18,4), @RATE DECIMAL(18,4), @DISCOUNT DECIMAL(18,4), @ROUND INT, " +
            "@AMOUNT DECIMAL(18,4) OUTPUT, @TAX DECIMAL(18,4) OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @SPLCESS CHAR(1) = 'N'; " +
            "DECLARE @TAXIN CHAR(1) = 'N'; " +
            "DECLARE @MAINTAX INT = 0; " +
            "DECLARE @SUPPLYTYPE INT = 2; " +
            "DECLARE @SUBDOCUMENT INT = 7; " +
            "DECLARE @CESS DECIMAL(18,4) = 0; " +
            "DECLARE @TAXABLE DECIMAL(18,4) = 0; " +
            "DECLARE @CONVERSION DECIMAL(18,4) = 0; " +
            "DECLARE @TAXRATE DECIMAL(18,4) = 0; " +
            "SET @AMOUNT = 0; " +
            "SET @TAX = 0; " +
            "DECLARE @GST TABLE (TAXTYPE INT, NAME VARCHAR(10), RATE DECIMAL(18,4) DEFAULT 0, CESS CHAR(1), CESSTYPE CHAR(1), CESSRATE DECIMAL(18,4) DEFAULT 0, ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0); " +
            "SELECT @SPLCESS = SPLCESS FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT; " +
            "SELECT @TAXIN = TAXINCLUDED, @MAINTAX = MAINTAX, @CESS = CESS FROM ONEX.GOODS WHERE ID = @GOODS; " +
            "/* Get Tax Rates */ " +
            "INSERT INTO @GST SELECT T.ID AS TAXTYPE, T.SHORTNAME AS NAME, C.RATE, T.CESS, T.CESSTYPE, T.RATE AS CESSRATE, T.OUTACCOUNT, 0 AS TAX " +
            "FROM ONEX.TAXTYPE AS T INNER JOIN ONEX.SUPPLYTYPETAXTYPE AS S ON S.TAXTYPE = T.ID " +
            "LEFT OUTER JOIN (SELECT * FROM ONEX.COMPONENTTAX WHERE MAINTAX = @MAINTAX) AS C ON C.TAXTYPE = S.TAXTYPE " +
            "WHERE S.SUPPLYTYPE = @SUPPLYTYPE AND S.OUTWARDS = 'Y'; " +
            "/* Configure TexTypes */ " +
            "UPDATE @GST SET RATE = CESSRATE WHERE CESS = 'Y' AND CESSTYPE = 'S'; " +
            "IF @CESS > 0 " +
            "BEGIN " +
            "  UPDATE @GST SET RATE = @CESS WHERE CESS = 'Y' AND CESSTYPE = 'D'; " +
            "END; " +
            "ELSE " +
            "BEGIN " +
            "  DELETE FROM @GST WHERE CESS = 'Y' AND CESSTYPE = 'D'; " +
            "END; " +
            "IF @SPLCESS = 'N' " +
            "BEGIN " +
            "  DELETE FROM @GST WHERE CESS = 'Y' AND CESSTYPE = 'S'; " +
            "END; " +
            "SELECT @TAXRATE = @TAXRATE + IIF(RATE IS NOT NULL, RATE, 0) FROM @GST; " +
            "SET @TAXRATE = COALESCE(@TAXRATE, 0); " +
            "IF @TAXED = 'N' " +
            "BEGIN " +
            "  SET @TAXRATE = 0; " +
            "END; " +
            "/* Quantity in Primary Unit */ " +
            "SELECT @CONVERSION = CONVERSION FROM ONEX.BATCH WHERE ID = @BATCH; " +
            "IF @CONVERSION != 0 AND @CONVERSION != 1 " +
            "BEGIN " +
            "  SET @QUANTITY = @QUANTITY / @CONVERSION; " +
            "  SET @QUANTITY = ROUND(@QUANTITY, 3); " +
            "END; " +
            "/* Calculate Tax */ " +
            "SET @AMOUNT = @QUANTITY * @RATE; " +
            "SET @AMOUNT = ROUND(@AMOUNT, @ROUND); " +
            "SET @TAXABLE = @AMOUNT - @DISCOUNT; " +
            "IF @TAXIN = 'Y' " +
            "BEGIN " +
            "   SET @TAX = (@TAXABLE * @TAXRATE) / (100 + @TAXRATE); " +
            "   SET @TAX = ROUND(@TAX, @ROUND); " +
            "   SET @AMOUNT = @TAXABLE; " +
            "END; " +
            "ELSE " +
            "BEGIN " +
            "   SET @TAX = (@TAXABLE * @TAXRATE) / 100; " +
            "   SET @TAX = ROUND(@TAX, @ROUND); " +
            "   SET @AMOUNT = @TAXABLE + @TAX; " +
            "END; " +
            "RETURN; ";
    }
    public static string GetOlDiscount()
    {
        // Any result of 0 falls back to the goods' own DISCOUNT. That covers no policy, no pricing
        // row valid on the date, or a stored 0. NULLs are turned into 0 at both steps, so the
        // function never returns NULL. Example: if policy 3 has no row valid on @DATE and the
        // goods DISCOUNT is 5, the result is 5; a valid pricing row of 2 would return 2 instead.
        return
            "CREATE FUNCTION ONEX.GETOLDISCOUNT (@ACCOUNT INT, @GOODS INT, @DATE DATETIME) RETURNS DECIMAL(18,4) " +
            "AS " +
            "BEGIN " +
            "  DECLARE @DISCOUNT DECIMAL(18,4) = 0; " +
            "  DECLARE @POLICY INT = 0; " +
            "  SELECT @POLICY = PRICINGPOLICY FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT; " +
            "  SET @POLICY = COALESCE(@POLICY, 0); " +
            "  IF @POLICY > 0 " +
            "  BEGIN " +
            "    SELECT @DISCOUNT = DISCOUNT FROM ONEX.PRICING " +
            "    WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS AND STARTED <= @DATE AND (ENDED IS NULL OR ENDED >= @DATE); " +
            "    SET @DISCOUNT = COALESCE(@DISCOUNT, 0); " +
            "  END; " +
            "  IF @DISCOUNT = 0 " +
            "  BEGIN " +
            "    SELECT @DISCOUNT = DISCOUNT FROM ONEX.GOODS WHERE ID = @GOODS; " +
            "    SET @DISCOUNT = COALESCE(@DISCOUNT, 0); " +
            "  END; " +
            "  RETURN @DISCOUNT; " +
            "END;";
    }
    public static string OlNewGoods()
    {
        // The item is stored with TYPE 'G', INVENTORY 'Y', ACCOUNTSET 1, the SOUNDEX of the name,
        // and LONGNAME equal to the name. TAXABLE becomes 'N' when @MAINTAX is 0. A GOODSINFO row
        // records the creating session. When @BATCH is 'N', one BATCH row copies the rates with
        // the unit conversion from GETCONVERSION and is saved as DEFBATCH. @T is emptied after the
        // goods id is read, so it then holds only the batch id. GENGOODSCODE runs last, once the
        // goods and any batch exist.
        return
            "CREATE PROCEDURE ONEX.OLNEWGOODS " +
            "(@OPERATOR INT, @SESSION INT, @GOODSNAME VARCHAR(50), @CODE VARCHAR(50), @UNIT INT, @HSN INT, @BATCH CHAR(1), " +
            "@GOODSGROUP INT, @GOODSCOMPANY INT, @MAINTAX INT, @CESS DECIMAL(18,4), @TAXINCLUDED CHAR(1), " +
            "@PRATE DECIMAL(18,4), @MRP DECIMAL(18,4), @COSTRATE DECIMAL(18,4), " +
            "@SRATEA DECIMAL(18,4), @SRATEB DECIMAL(18,4), @SRATEC DECIMAL(18,4), " +
            "@ID INT OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @REPNAME CHAR(1) = 'N'; " +
            "DECLARE @TAXABLE CHAR(1) = 'Y'; " +
            "DECLARE @DEFBATCH INT = 0; " +
            "DECLARE @CONVERSION DECIMAL(18,4); " +
            "DECLARE @T TABLE (ID INT); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @REPNAME = BOOLEANVALUE FROM ONEX.SETTING WHERE PROPERTY = 'RepName'; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Settings is not available now !', 51; " +
            "  END; " +
            "  IF @REPNAME = 'N' " +
            "  BEGIN " +
            "    SELECT ID FROM ONEX.GOODS WHERE NAME = @GOODSNAME; " +
            "    IF @@ROWCOUNT > 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @GOODSNAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  IF LEN(@CODE) > 0 " +
            "  BEGIN " +
            "    SELECT ID FROM ONEX.GOODS WHERE CODE = @CODE; " +
            "    IF @@ROWCOUNT > 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Code' + CHAR(13) + CHAR(10) + @CODE + CHAR(13) + CHAR(10) + 'already exists !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  IF @GOODSGROUP > 0 " +
            "  BEGIN " +
            "    SELECT ID FROM ONEX.GOODSGROUP WHERE ID = @GOODSGROUP; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Category is not available now !', 51; " +
            "    END; " +
            "  END; " +
            "  IF @MAINTAX > 0 " +
            "  BEGIN " +
            "    SELECT ID FROM ONEX.MAINTAX WHERE ID = @MAINTAX; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'GST/VAT is not available now !', 51; " +
            "    END; " +
            "  END; " +
            "  SELECT ID FROM ONEX.UNIT WHERE ID = @UNIT; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Unit is not available now !', 51; " +
            "  END; " +
            "  IF @GOODSCOMPANY > 0 " +
            "  BEGIN " +
            "    SELECT ID FROM ONEX.GOODSCOMPANY WHERE ID = @GOODSCOMPANY; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Manufacturer is not available now !', 51; " +
            "    END; " +
            "  END; " +
            "  IF @HSN > 0 " +
            "  BEGIN " +
            "    SELECT ID FROM ONEX.HSN WHERE ID = @HSN; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'HSN is not available now !', 51; " +
            "    END; " +
            "  END; " +
            "  SELECT @CONVERSION = ONEX.GETCONVERSION(@UNIT); " +
            "  IF @MAINTAX = 0 " +
            "  BEGIN " +
            "    SET @TAXABLE = 'N' " +
            "  END; " +
            "  INSERT INTO ONEX.GOODS (NAME, CODE, TYPE, UNIT, HSN, BATCH, GOODSGROUP, GOODSCOMPANY, TAXABLE, MAINTAX, CESS, TAXINCLUDED, " +
            "  PRATE, MRP, COSTRATE, SRATEA, SRATEB, SRATEC, " +
            "  INVENTORY, ACCOUNTSET, SOUNDEXCODE, LONGNAME) OUTPUT INSERTED.ID INTO @T VALUES " +
            "  (@GOODSNAME, @CODE, 'G', @UNIT, @HSN, @BATCH, @GOODSGROUP, @GOODSCOMPANY, @TAXABLE, @MAINTAX, @CESS, @TAXINCLUDED, " +
            "  @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, " +
            "  'Y', 1, SOUNDEX(@GOODSNAME), @GOODSNAME); " +
            "  SELECT @ID = ID FROM @T; " +
            "  DELETE FROM @T; " +
            "  INSERT INTO ONEX.GOODSINFO (GOODS, SESSION) VALUES (@ID, @SESSION); " +
            "  IF @BATCH = 'N' " +
            "  BEGIN " +
            "    INSERT INTO ONEX.BATCH (GOODS, PRATE, MRP, COSTRATE, SRATEA, SRATEB, SRATEC, CONVERSION) " +
            "    OUTPUT INSERTED.ID INTO @T VALUES " +
            "    (@ID, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @CONVERSION); " +
            "    SELECT @DEFBATCH = ID FROM @T; " +
            "    UPDATE ONEX.GOODS SET DEFBATCH = @DEFBATCH WHERE ID = @ID; " +
            "  END; " +
            "  EXEC ONEX.GENGOODSCODE @ID; " +
            "  COMMIT TRANSACTION; " +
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
