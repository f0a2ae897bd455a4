/*
 * Builds, as plain strings, the T-SQL that creates routines in the ONEX schema: a stock transfer
 * procedure that numbers and posts a document with its item lines, a procedure that prices one
 * item line with tax, a function that picks a customer's item discount, and a procedure that adds
 * an item with an optional default batch. Each method only returns its script; nothing is run or
 * cached here, and the methods share no state. The transfer script takes a parameter of the
 * ONEX.OLTRANSTYPE table type, so that type must exist before the procedure can be created. The
 * other ONEX routines the scripts call must exist before the procedures run.
 */
namespace Dorleno;
public static partial class OnlineSQL {
    public static string OlTransferNG() {
        // Numbering runs only for new documents whose subdocument has a series. The series' year
        // suffix is incremented (its row is created at 0 if missing) and, when ZERO is 'Y',
        // left-padded with zeros to WIDTH minus the prefix length: prefix 'TR', width 8 and stored
        // suffix 41 give 'TR000042'. Each @INVTRANS row is read by SNO from 1 up to the row count.
        // The batch CONVERSION divides the quantity only for the amount: 24 at conversion 12 and
        // rate 5 gives 2 × 5 = 10, while the line, GDBAL and INVENTORY.STOCK keep 24. Inward lines
        // insert a 'D' GDBAL row; outward lines add into a 'C' row found for item, batch, location
        // and date, or create one.
        return
            "CREATE PROCEDURE ONEX.OLTRANSFERNG " +
            "(" +
                "@OPERATOR INT, @SESSION INT, @PARENT INT, @LOCATION INT, @DOCUMENT INT, @SUBDOCUMENT INT, @DATE DATETIME, " +
                "@REVERSEDATE CHAR(8), @ROUND INT, @BOM INT, @TLOC CHAR(1), @DLOC INT, @OPER INT, @SDID INT, " +
                "@INVTRANS ONEX.OLTRANSTYPE READONLY, @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT" +
            ") " +
            "AS " +
            "SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @FINYEAR INT = 0; DECLARE @MODE CHAR(1) = 'N'; " +
            "DECLARE @TILL INT = 9999; DECLARE @NUMBER VARCHAR(20) = ''; DECLARE @SERIES INT = 0; DECLARE @PREFIX VARCHAR(15) = ''; DECLARE @ZERO CHAR(1); " +
            "DECLARE @WIDTH INT; DECLARE @SUFFIX INT; DECLARE @STATE INT = 0; DECLARE @STATENAME VARCHAR(50) = ''; DECLARE @COUNTRY INT = 0; " +
            "DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0; DECLARE @GOODS INT = 0; DECLARE @BATCH INT = 0; DECLARE @QUANTITY DECIMAL(18,4) = 0; " +
            "DECLARE @DQUANTITY DECIMAL(18,4) = 0; DECLARE @RATE DECIMAL(18,4) = 0; DECLARE @AMOUNT DECIMAL(18,4) = 0; DECLARE @INVENTORY INT = 0; " +
            "DECLARE @CONVERSION DECIMAL(18,4) = 0; DECLARE @INOUT CHAR(1) = IIF(@DOCUMENT = 10, 'I', 'O'); DECLARE @LACCOUNT INT = IIF(@INOUT = 'I', 2, 3); " +
            "DECLARE @MRP DECIMAL(18,4) = 0; DECLARE @COST DECIMAL(18,4) = 0; DECLARE @SRATE DECIMAL(18,4) = 0; DECLARE @TOTAL DECIMAL(18,4) = 0; " +
            "DECLARE @GDBAL INT = 0; DECLARE @ITRANS INT = 0; DECLARE @ALTQUANTITY DECIMAL(18,4) = 0; DECLARE @UNITS DECIMAL(18,4) = 0; DECLARE @OFACTOR  DECIMAL(18,4) = 0; " +
            "DECLARE @T TABLE (ID INT, SNO INT); DECLARE @LID INT = 0; DECLARE @DELETEROWS CHAR(1) = 'Y'; DECLARE @LOCKED CHAR(1) = 'Y'; DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET @NNUMBER = ''; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  IF @TLOC = 'Y' " +
            "  BEGIN " +
            "    IF @PARENT > 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Can not edit a Stock Transfer Document !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    IF @DOCUMENT = 10 " +
            "    BEGIN " +
            "     IF NOT EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 11 AND ID = @SDID AND TLOC = 'Y' " +
            "      AND LOCATION = @DLOC) " +
            "      BEGIN " +
            "        SET @ERROR = 'Stock Transfer\nSource Document does not exist now !'; " +
            "        THROW @ENO, @ERROR, 51; " +
            "      END; " +
            "    END; " +
            "  END; " +
            "  /* Read Subdocument */ " +
            "  IF @DOCUMENT < 10 OR @DOCUMENT > 11 " +
            "  BEGIN " +
            "    SET @ERROR = 'Invalid Document Type !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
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
            "  EXEC ONEX.VALIDATETRANS @DOCUMENT, @MODE, @PARENT, 'R', 'R', 'N', @FINYEAR, @DATE, 'X', @TLOC, @SDID; " +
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
            "  /* Stock Transfer */ " +
            "  IF @DOCUMENT = 10 AND @TLOC = 'Y' " +
            "  BEGIN " +
            "    IF NOT EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 11 AND ID = @SDID AND TLOC = 'Y') " +
            "    BEGIN " +
            "      SET @ERROR = 'Stock Transfer\nSource Document does not exist now !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = @DOCUMENT AND SDID = @SDID AND TLOC = 'Y') " +
            "    BEGIN " +
            "      SET @ERROR = 'Stock Transfer has done already !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  /* Destination */ " +
            "  IF @DLOC > 0 " +
            "  BEGIN " +
            "    IF @DLOC = @LOCATION " +
            "    BEGIN " +
            "      SET @ERROR = 'Source and Destination can not be the same !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    SELECT STATE FROM ONEX.LOCATION WHERE ID = @DLOC; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Location is missing !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  /* Production */ " +
            "  IF @BOM > 0 " +
            "  BEGIN " +
            "    SELECT NAME FROM ONEX.PRODUCTION WHERE ID = @BOM AND LOCATION = @LOCATION; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Production Order is missing !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  /* Read Subdocument */ " +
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
            "  SET @LOCKED = ONEX.ISPOSLOCK(); " +
            "  /* Add TRANS */ " +
            "  INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE, DATESORT, TRANSORT, REVERSEDATE, " +
            "  NUMBER, GOODSINOUT, BALANCE, MIXED, TIMESTAMP) " +
            "  OUTPUT INSERTED.ID, 0 INTO @T VALUES " +
            "  (@DOCUMENT, @SUBDOCUMENT, 'R', @LOCATION, @TILL, @FINYEAR, @DATE, ONEX.GETDATESORT(@DATE), " +
            "  ONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE, @NUMBER, @INOUT, 'Y', 'N', ONEX.TOLOCALDATETIME(GETDATE())); " +
            "  SELECT @NID = ID FROM @T; " +
            "  DELETE FROM @T; " +
            "  UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID; " +
            "  /* Delete Parent Document : Edited */ " +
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
            "    EXEC ONEX.DELETEGENBOXCORE @PARENT, @DELETEROWS, 'N', 'X'; " +
            "  END; " +
            "  /* Update TRANS */ " +
            "  UPDATE ONEX.TRANS SET SUPPLYTYPE = 2, ACCOUNT = 1, PRICECATEGORY = 4, INOUT = @INOUT, " +
            "  TAXABLE = 'N', AMOUNTPOST = 'N', TAXPOST = 'N', " +
            "  TLOC = @TLOC, DLOC = @DLOC, OPER = @OPER, SDID = @SDID, " +
            "  STATE = @STATE, COUNTRY = @COUNTRY, BOM = @BOM, LOCKED = @LOCKED WHERE ID = @NID; " +
            "  /* Add TRANSINFO */ " +
            "  INSERT INTO ONEX.TRANSINFO (TRANS, CSESSION, SHIPSTATE, STATENAME, SHIPSTATENAME, SHIPCOUNTRY, SHIPMETHOD, VEHICLETYPE) " +
            "  VALUES " +
            "  (@NID, @SESSION, @STATE, @STATENAME, @STATENAME, @COUNTRY, 1, 1); " +
            "  /* INVTRANS */ " +
            "  SELECT @COUNT = COUNT(*) FROM @INVTRANS; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    SELECT @GOODS = GOODS, @BATCH = BATCH, @DQUANTITY = QUANTITY, @RATE = RATE " +
            "    FROM @INVTRANS WHERE SNO = @COUNTER; " +
            "    SELECT @OFACTOR = OFACTOR FROM ONEX.GOODS WHERE ID = @GOODS; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Item is missing !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    /* Read Goods and Batch */ " +
            "    IF @GOODS = 0 OR @BATCH = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Invalid item or batch !', 51; " +
            "    END; " +
            "    IF NOT EXISTS (SELECT ID FROM ONEX.BATCH WHERE ID = @BATCH AND GOODS = @GOODS) " +
            "    BEGIN " +
            "      THROW @ENO, 'Invalid item or batch !', 51; " +
            "    END; " +
            "    SELECT @CONVERSION = CONVERSION, @MRP = MRP, @COST = COSTRATE, @SRATE = SRATEA FROM ONEX.BATCH WHERE ID = @BATCH; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Batch is missing !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    /* Quantity in Primary Unit and Amount */ " +
            "    SET @QUANTITY = @DQUANTITY; " +
            "    IF @CONVERSION != 0 AND @CONVERSION != 1 " +
            "    BEGIN " +
            "      SET @QUANTITY = @QUANTITY / @CONVERSION; " +
            "      SET @QUANTITY = ROUND(@QUANTITY, 3); " +
            "    END; " +
            "    SET @ALTQUANTITY = 0; " +
            "    SET @UNITS = 0; " +
            "    IF (@OFACTOR > 0 AND @OFACTOR != 1) " +
            "    BEGIN " +
            "      SET @ALTQUANTITY = FLOOR(@QUANTITY / @OFACTOR); " +
            "      SET @UNITS = @QUANTITY - (@ALTQUANTITY * @OFACTOR); " +
            "    END; " +
            "    SET @AMOUNT = @QUANTITY * @RATE; " +
            "    SET @AMOUNT = ROUND(@AMOUNT, @ROUND); " +
            "    SET @TOTAL = @TOTAL + @AMOUNT; " +
            "    SET @QUANTITY = @DQUANTITY; " +
            "    /* Get Inventory */ " +
            "    SELECT @INVENTORY = ID FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      INSERT INTO ONEX.INVENTORY (GOODS, BATCH, LOCATION, CONVERSION) OUTPUT INSERTED.ID, 0 INTO @T VALUES " +
            "      (@GOODS, @BATCH, @LOCATION, @CONVERSION); " +
            "      SELECT @INVENTORY = ID FROM @T; " +
            "      DELETE FROM @T; " +
            "    END; " +
            "    /* Insert into INVTRANS */ " +
            "    INSERT INTO ONEX.INVTRANS (SNO, TRANS, GOODS, BATCH, INVENTORY, QUANTITY, APPLIEDRATE, " +
            "    AMOUNT, TAXABLE, NET, FULLITC, TAXED, ACCOUNT, ALTQUANTITY, UNITS, " +
            "    COSTRATE, OLDCOSTRATE, MRP, SRATE, AMDPOSTED, TAXPOSTED, COST) " +
            "    OUTPUT INSERTED.ID, INSERTED.SNO INTO @T VALUES " +
            "    (@COUNTER, @NID, @GOODS, @BATCH, @INVENTORY, @QUANTITY, @RATE, " +
            "    @AMOUNT, @AMOUNT, @AMOUNT, 'N', 'N', @LACCOUNT, @ALTQUANTITY, @UNITS, " +
            "    @COST, @COST, @MRP, @SRATE, 'N', 'N', @AMOUNT); " +
            "    SELECT @ITRANS = ID FROM @T; " +
            "    DELETE FROM @T; " +
            "    /* Update GDBAL and INVENTORY.STOCK */ " +
            "    IF @INOUT = 'I' " +
            "    BEGIN " +
            "      INSERT INTO ONEX.GDBAL (TRANS, GOODS, BATCH, LOCATION, INVENTORY, DATE, QUANTITY, SIDE, AMOUNT, SORTCOL) VALUES " +
            "      (@NID, @GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, @QUANTITY, 'D', @AMOUNT, ONEX.GETDATESORT(@DATE)); " +
            "      UPDATE ONEX.INVENTORY SET STOCK = STOCK + @QUANTITY WHERE ID = @INVENTORY; " +
            "    END; " +
            "    ELSE " +
            "    BEGIN " +
            "      SELECT @GDBAL = ID FROM ONEX.GDBAL WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION AND " +
            "      INVENTORY = @INVENTORY AND DATE = @DATE AND TYPE = 'T' AND SIDE = 'C'; " +
            "      IF @@ROWCOUNT = 0 " +
            "      BEGIN " +
            "        INSERT INTO ONEX.GDBAL (GOODS, BATCH, LOCATION, INVENTORY, DATE, SIDE, SORTCOL) OUTPUT INSERTED.ID, 0 INTO @T VALUES " +
            "        (@GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, 'C', ONEX.GETDATESORT(@DATE)); " +
            "        SELECT @GDBAL = ID FROM @T; " +
            "        DELETE FROM @T; " +
            "      END; " +
            "      UPDATE ONEX.GDBAL SET QUANTITY = QUANTITY + @QUANTITY, AMOUNT = AMOUNT + @AMOUNT WHERE ID = @GDBAL; " +
            "      UPDATE ONEX.INVENTORY SET STOCK = STOCK - @QUANTITY WHERE ID = @INVENTORY; " +
            "    END; " +
            "  END; " +
            "  /* End INVTRANS */ " +
            "  /* Update Document Amount */ " +
            "  UPDATE ONEX.TRANS SET AMOUNT = @TOTAL WHERE ID = @NID; " +
            "  /* Save Stock Transfer */ " +
            "  IF @DOCUMENT = 10 AND @TLOC = 'Y' " +
            "  BEGIN " +
            "    UPDATE ONEX.TRANS SET SDID = @NID WHERE ID = @SDID AND TYPE = 'R' AND DOCUMENT = 11 AND TLOC = 'Y'; " +
            "  END; " +
            "  COMMIT TRANSACTION; " +
            "END TRY " +
            "BEGIN CATCH " +
            "  IF @@TRANCOUNT > 0 " +
            "  BEGIN " +
            "    ROLLBACK TRANSACTION; " +
            "  END; " +
            "  THROW; " +
            "END CATCH; RETURN;";
    }

    public static string GetOlNetAmount() {
        // The amount is quantity times rate, rounded to @ROUND places, less @DISCOUNT. As in the
        // transfer procedure, the quantity is first divided by the batch CONVERSION unless that is
        // 0 or 1. Example with quantity 10, rate 25, discount 10, round 2 and a total rate of 12:
        // taxable is 240. With tax excluded, tax is 240 × 12 / 100 = 28.80 and @AMOUNT is 268.80.
        // With TAXINCLUDED 'Y', tax is 240 × 12 / 112 = 25.71, taken out of the price, and @AMOUNT
        // stays 240. An unknown item keeps the defaults MAINTAX 0, CESS 0 and TAXINCLUDED 'N'.
        return
            "CREATE PROCEDURE ONEX.GETOLNETAMOUNT " +
            "(" +
                "@GOODS INT, @BATCH INT, @TAXED CHAR(1), @QUANTITY DECIMAL(18,4), @RATE DECIMAL(18,4), @DISCOUNT DECIMAL(18,4), " +
                "@ROUND INT, @AMOUNT DECIMAL(18,4) OUTPUT, @TAX DECIMAL(18,4) OUTPUT" +
            ") " +
            "AS " +
            "SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @SPLCESS CHAR(1) = 'N'; DECLARE @TAXIN CHAR(1) = 'N'; DECLARE @MAINTAX INT = 0; DECLARE @SUPPLYTYPE INT = 2; DECLARE @SUBDOCUMENT INT = 7; " +
            "DECLARE @CESS DECIMAL(18,4) = 0; DECLARE @TAXABLE DECIMAL(18,4) = 0; DECLARE @CONVERSION DECIMAL(18,4) = 0; DECLARE @TAXRATE DECIMAL(18,4) = 0; SET @AMOUNT = 0; SET @TAX = 0; " +
            "DECLARE @GST TABLE (TAXTYPE INT, NAME VARCHAR(10), RATE DECIMAL(18,4) DEFAULT 0, CESS CHAR(1), CESSTYPE CHAR(1), CESSRATE DECIMAL(18,4) DEFAULT 0, ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0); " +
            "SELECT @SPLCESS = SPLCESS FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT; SELECT @TAXIN = TAXINCLUDED, @MAINTAX = MAINTAX, @CESS = CESS FROM ONEX.GOODS WHERE ID = @GOODS; " +
            "/* Get Tax Rates */ " +
            "INSERT INTO @GST SELECT T.ID AS TAXTYPE, T.SHORTNAME AS NAME, C.RATE, T.CESS, T.CESSTYPE, T.RATE AS CESSRATE, T.OUTACCOUNT, 0 AS TAX " +
            "FROM ONEX.TAXTYPE AS T INNER JOIN ONEX.SUPPLYTYPETAXTYPE AS S ON S.TAXTYPE = T.ID LEFT OUTER JOIN (SELECT * FROM ONEX.COMPONENTTAX WHERE MAINTAX = @MAINTAX) AS C ON C.TAXTYPE = S.TAXTYPE " +
            "WHERE S.SUPPLYTYPE = @SUPPLYTYPE AND S.OUTWARDS = 'Y'; " +
            "/* Configure TexTypes */ " +
            "UPDATE @GST SET RATE = CESSRATE WHERE CESS = 'Y' AND CESSTYPE = 'S'; IF @CESS > 0 " +
            "BEGIN " +
            "  UPDATE @GST SET RATE = @CESS WHERE CESS = 'Y' AND CESSTYPE = 'D'; " +
            "END; " +
            "ELSE " +
            "BEGIN " +
            "  DELETE FROM @GST WHERE CESS = 'Y' AND CESSTYPE = 'D'; " +
            "END; IF @SPLCESS = 'N' " +
            "BEGIN " +
            "  DELETE FROM @GST WHERE CESS = 'Y' AND CESSTYPE = 'S'; " +
            "END; SELECT @TAXRATE = @TAXRATE + IIF(RATE IS NOT NULL, RATE, 0) FROM @GST; SET @TAXRATE = COALESCE(@TAXRATE, 0); IF @TAXED = 'N' " +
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
            "SET @AMOUNT = @QUANTITY * @RATE; SET @AMOUNT = ROUND(@AMOUNT, @ROUND); SET @TAXABLE = @AMOUNT - @DISCOUNT; " +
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

    /// <summary>
    /// Returns the script for the scalar function ONEX.GETOLDISCOUNT, which only reads and returns
    /// a discount for an account and an item on a given date. When the account has a pricing policy
    /// greater than 0, it uses the PRICING row for that policy and item whose STARTED is on or
    /// before the date. That row's ENDED must be on or after the date, and a null ENDED counts as
    /// open-ended. An unknown account leaves the policy at 0, so the policy lookup is skipped
    /// entirely.
    /// </summary>
    public static string GetOlDiscount() {
        // When there is no policy or no matching row, or the matched discount is exactly 0, the
        // item's own GOODS.DISCOUNT is returned instead. So a policy cannot force a zero discount
        // on an item that has one. If both the account and the item are unknown, the result is 0.
        // If several PRICING rows match, the value kept is that of the last row the query returns.
        return
            "CREATE FUNCTION ONEX.GETOLDISCOUNT (@ACCOUNT INT, @GOODS INT, @DATE DATETIME) RETURNS DECIMAL(18,4) " +
            "AS BEGIN " +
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

    /// <summary>
    /// Returns the script for ONEX.OLNEWGOODS, which adds one item of TYPE 'G' and outputs its ID.
    /// All steps run in a serializable transaction that is rolled back and rethrown on any error,
    /// including a session check that fails. A missing RepName setting throws. When RepName is 'N',
    /// an existing item with the same name is rejected; otherwise duplicate names are allowed. A
    /// code is checked for uniqueness only when it is non-empty. Group, tax, manufacturer and HSN
    /// are checked only when greater than 0, while the unit must always exist.
    /// </summary>
    public static string OlNewGoods() {
        // An item with MAINTAX 0 is stored with TAXABLE 'N'. A null, empty or space-only long name
        // falls back to the item name, and the SOUNDEX code of the name goes into SOUNDEXCODE. The
        // GOODSINFO row records the creating session and the long text. When @BATCH is 'N', one
        // default batch is created with the item's rates and the unit conversion from
        // GETCONVERSION, and its ID is saved as DEFBATCH; items with @BATCH other than 'N' get no
        // batch here. GENGOODSCODE runs last, once the new ID exists.
        return
            "CREATE PROCEDURE ONEX.OLNEWGOODS " +
            "(" +
                "@OPERATOR INT, @SESSION INT, @GOODSNAME VARCHAR(50), @CODE VARCHAR(50), @UNIT INT, @HSN INT, @BATCH CHAR(1), @GOODSGROUP INT, @GOODSCOMPANY INT, " +
                "@MAINTAX INT, @CESS DECIMAL(18,4), @TAXINCLUDED CHAR(1), @PRATE DECIMAL(18,4), @MRP DECIMAL(18,4), @COSTRATE DECIMAL(18,4), @SRATEA DECIMAL(18,4), @SRATEB DECIMAL(18,4), " +
                "@SRATEC DECIMAL(18,4), @LONGNAME VARCHAR(100), @LONGTEXT VARCHAR(MAX), @ID INT OUTPUT" +
            ") " +
            "AS " +
            "SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @REPNAME CHAR(1) = 'N'; DECLARE @TAXABLE CHAR(1) = 'Y'; DECLARE @DEFBATCH INT = 0; DECLARE @CONVERSION DECIMAL(18,4); " +
            "DECLARE @LNAME VARCHAR(100) = ''; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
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
            "  SET @LNAME = IIF(LEN(LTRIM(RTRIM(@LONGNAME))) > 0, @LONGNAME, @GOODSNAME); " +
            "  INSERT INTO ONEX.GOODS (NAME, CODE, TYPE, UNIT, HSN, BATCH, GOODSGROUP, GOODSCOMPANY, TAXABLE, MAINTAX, CESS, TAXINCLUDED, " +
            "  PRATE, MRP, COSTRATE, SRATEA, SRATEB, SRATEC, " +
            "  INVENTORY, ACCOUNTSET, SOUNDEXCODE, LONGNAME) OUTPUT INSERTED.ID INTO @T VALUES " +
            "  (@GOODSNAME, @CODE, 'G', @UNIT, @HSN, @BATCH, @GOODSGROUP, @GOODSCOMPANY, @TAXABLE, @MAINTAX, @CESS, @TAXINCLUDED, " +
            "  @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, " +
            "  'Y', 1, SOUNDEX(@GOODSNAME), @LNAME); " +
            "  SELECT @ID = ID FROM @T; " +
            "  DELETE FROM @T; " +
            "  INSERT INTO ONEX.GOODSINFO (GOODS, SESSION, LONGTEXT) VALUES (@ID, @SESSION, @LONGTEXT); " +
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
            "END CATCH; RETURN;";
    }
}
