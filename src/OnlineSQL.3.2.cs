/*
 * Builds the T-SQL script that creates the stored procedure ONEX.OLTRANSFERNG, which posts a stock
 * transfer inward (document 10) or outward (document 11) inside one serializable transaction. The
 * procedure validates the session, role, financial year, locations, production order and
 * subdocument, then inserts the TRANS header. It takes a new number from the year series, or on an
 * edit keeps the parent's number. It then walks the @INVTRANS table by SNO to write INVTRANS lines
 * and move GDBAL and INVENTORY.STOCK. Any error in the TRY block rolls back and rethrows.
 */
namespace Dorleno
{
    /// <summary>
    /// Static holder for methods that return SQL script text; the class keeps no state and runs
    /// nothing against a database itself.
    /// </summary>
    public static class OnlineSQL
    {
        public static string OlTransferNG()
        {
            // Numbering in the script: with PREFIX 'ST', WIDTH 6, ZERO 'Y' and a stored SUFFIX of
            // 41, the usable width is 6 - 2 = 4 and the suffix becomes 42, giving 'ST0042'. A
            // suffix longer than 4 digits, or a prefix as long as WIDTH, throws instead. The
            // YEARSERIES read takes UPDLOCK and HOLDLOCK, so concurrent calls on the same series
            // and year wait rather than reuse a suffix. A missing row is created with suffix 0
            // first. With no series (SERIES 0) or in edit mode, the number stays empty.
            string result;

            // Per line, with QUANTITY 25, CONVERSION 12, OFACTOR 2, RATE 10 and @ROUND 2: 25 / 12
            // rounds to 2.083, ALTQUANTITY is FLOOR(1.0415) = 1, UNITS is 0.083, and AMOUNT is
            // 20.83, which is added to the header total. The stored and stocked quantity is then
            // reset to the entered 25. Inward lines add one debit GDBAL row each and raise stock.
            // Outward lines accumulate into a single credit GDBAL row per item, batch, location,
            // inventory and date, and lower stock. SNO values are expected to run 1 to COUNT.
            result =
                 "CREATE PROCEDURE ONEX.OLTRANSFERNG" +
                 " (@OPERATOR INT, @SESSION INT, @PARENT INT, @LOCATION INT, @DOCUMENT INT," +
                 " @SUBDOCUMENT INT, @DATE DATETIME, @REVERSEDATE CHAR(8), @ROUND INT, @BOM INT," +
                 " @TLOC CHAR(1), @DLOC INT, @OPER INT, @SDID INT, @INVTRANS ONEX.OLTRANSTYPE READONLY," +
                 " @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT)" +
                 " AS" +
                 " SET NOCOUNT ON; SET XACT_ABORT ON;" +
                 " DECLARE @FINYEAR INT = 0; DECLARE @MODE CHAR(1) = 'N'; DECLARE @TILL INT = 9999;" +
                 " DECLARE @NUMBER VARCHAR(20) = ''; DECLARE @SERIES INT = 0;" +
                 " DECLARE @PREFIX VARCHAR(15) = ''; DECLARE @ZERO CHAR(1); DECLARE @WIDTH INT; DECLARE @SUFFIX INT;" +
                 " DECLARE @STATE INT = 0; DECLARE @STATENAME VARCHAR(50) = ''; DECLARE @COUNTRY INT = 0;" +
                 " DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0;" +
                 " DECLARE @GOODS INT = 0; DECLARE @BATCH INT = 0; DECLARE @QUANTITY DECIMAL(18,4) = 0;" +
                 " DECLARE @DQUANTITY DECIMAL(18,4) = 0; DECLARE @RATE DECIMAL(18,4) = 0; DECLARE @AMOUNT DECIMAL(18,4) = 0;" +
                 " DECLARE @INVENTORY INT = 0; DECLARE @CONVERSION DECIMAL(18,4) = 0;" +
                 " DECLARE @INOUT CHAR(1) = IIF(@DOCUMENT = 10, 'I', 'O'); DECLARE @LACCOUNT INT = IIF(@INOUT = 'I', 2, 3);" +
                 " DECLARE @MRP DECIMAL(18,4) = 0; DECLARE @COST DECIMAL(18,4) = 0; DECLARE @SRATE DECIMAL(18,4) = 0;" +
                 " DECLARE @TOTAL DECIMAL(18,4) = 0; DECLARE @GDBAL INT = 0; DECLARE @ITRANS INT = 0;" +
                 " DECLARE @ALTQUANTITY DECIMAL(18,4) = 0; DECLARE @UNITS DECIMAL(18,4) = 0; DECLARE @OFACTOR  DECIMAL(18,4) = 0;" +
                 " DECLARE @T TABLE (ID INT, SNO INT);" +
                 " DECLARE @LID INT = 0; DECLARE @DELETEROWS CHAR(1) = 'Y'; DECLARE @LOCKED CHAR(1) = 'Y';" +
                 " DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);" +
                 " SET @NID = 0; SET @NNUMBER = '';" +
                 " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
                 " BEGIN TRY" +
                 "   BEGIN TRANSACTION;" +
                 "   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;" +
                 "   IF @TLOC = 'Y'" +
                 "   BEGIN" +
                 "     IF @PARENT > 0" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Can not edit a Stock Transfer Document !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "     IF @DOCUMENT = 10" +
                 "     BEGIN" +
                 "      IF NOT EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 11 AND ID = @SDID AND TLOC = 'Y'" +
                 "       AND LOCATION = @DLOC)" +
                 "       BEGIN" +
                 "         SET @ERROR = 'Stock Transfer\nSource Document does not exist now !';" +
                 "         THROW @ENO, @ERROR, 51;" +
                 "       END;" +
                 "     END;" +
                 "   END;" +
                 "   /* Read Subdocument */" +
                 "   IF @DOCUMENT < 10 OR @DOCUMENT > 11" +
                 "   BEGIN" +
                 "     SET @ERROR = 'Invalid Document Type !';" +
                 "     THROW @ENO, @ERROR, 51;" +
                 "   END;" +
                 "   /* Subdocument Role */" +
                 "   IF ONEX.ISVALIDROLE(@OPERATOR, @SUBDOCUMENT) = 'N'" +
                 "   BEGIN" +
                 "     THROW @ENO, 'Access denied (Role) !', 51;" +
                 "   END;" +
                 "   /* Check Financial Year validity */" +
                 "   SELECT @FINYEAR = ID FROM ONEX.FINYEAR WHERE STARTDATE <= @DATE AND ENDDATE >= @DATE AND LOCKED = 'N';" +
                 "   SET @FINYEAR = COALESCE(@FINYEAR, 0);" +
                 "   IF @FINYEAR = 0" +
                 "   BEGIN" +
                 "     SET @ERROR = 'Document date is not within\nany available financial year or it is locked !';" +
                 "     THROW @ENO, @ERROR, 51;" +
                 "   END;" +
                 "   /* Validate Transaction */" +
                 "   SET @MODE = IIF(@PARENT > 0 , 'E', 'N');" +
                 "   EXEC ONEX.VALIDATETRANS @DOCUMENT, @MODE, @PARENT, 'R', 'R', 'N', @FINYEAR, @DATE, 'X', @TLOC, @SDID;" +
                 "   /* Read Country */" +
                 "   SELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId';" +
                 "   IF @@ROWCOUNT = 0" +
                 "   BEGIN" +
                 "     SET @ERROR = 'Could not identify Country !';" +
                 "     THROW @ENO, @ERROR, 51;" +
                 "   END;" +
                 "   /* Read State */" +
                 "   SELECT @STATE = STATE FROM ONEX.LOCATION WHERE ID = @LOCATION;" +
                 "   IF @@ROWCOUNT = 0" +
                 "   BEGIN" +
                 "     SET @ERROR = 'Location is missing !';" +
                 "     THROW @ENO, @ERROR, 51;" +
                 "   END;" +
                 "   /* Bill To */" +
                 "   SELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @STATE;" +
                 "   IF @@ROWCOUNT = 0" +
                 "   BEGIN" +
                 "     SET @ERROR = 'State (Province) is missing !';" +
                 "     THROW @ENO, @ERROR, 51;" +
                 "   END;" +
                 "   /* Stock Transfer */" +
                 "   IF @DOCUMENT = 10 AND @TLOC = 'Y'" +
                 "   BEGIN" +
                 "     IF NOT EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 11 AND ID = @SDID AND TLOC = 'Y')" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Stock Transfer\nSource Document does not exist now !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "     IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = @DOCUMENT AND SDID = @SDID AND TLOC = 'Y')" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Stock Transfer has done already !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "   END;" +
                 "   /* Destination */" +
                 "   IF @DLOC > 0" +
                 "   BEGIN" +
                 "     IF @DLOC = @LOCATION" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Source and Destination can not be the same !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "     SELECT STATE FROM ONEX.LOCATION WHERE ID = @DLOC;" +
                 "     IF @@ROWCOUNT = 0" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Location is missing !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "   END;" +
                 "   /* Production */" +
                 "   IF @BOM > 0" +
                 "   BEGIN" +
                 "     SELECT NAME FROM ONEX.PRODUCTION WHERE ID = @BOM AND LOCATION = @LOCATION;" +
                 "     IF @@ROWCOUNT = 0" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Production Order is missing !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "   END;" +
                 "   /* Read Subdocument */" +
                 "   SELECT @SERIES = SERIES FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT AND DOCUMENT = @DOCUMENT;" +
                 "   IF @@ROWCOUNT = 0" +
                 "   BEGIN" +
                 "     SET @ERROR = 'Subdocument is missing !';" +
                 "     THROW @ENO, @ERROR, 51;" +
                 "   END;" +
                 "   SET @SERIES = COALESCE(@SERIES, 0);" +
                 "   /* Get Number */" +
                 "   IF @MODE != 'E' AND @SERIES > 0" +
                 "   BEGIN" +
                 "     SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES;" +
                 "     IF @@ROWCOUNT = 0" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Document Number Series is not available now !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "     SET @WIDTH = @WIDTH - LEN(@PREFIX);" +
                 "     IF @WIDTH <= 0" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Document Number width is not sufficient !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "     SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;" +
                 "     IF @@ROWCOUNT = 0" +
                 "     BEGIN" +
                 "       INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR);" +
                 "       SET @SUFFIX = 0;" +
                 "     END;" +
                 "     SET @SUFFIX = @SUFFIX + 1;" +
                 "     UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;" +
                 "     SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX)));" +
                 "     IF LEN(@NUMBER) > @WIDTH" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Document Number width is not sufficient !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "     SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER;" +
                 "     SET @NUMBER = LTRIM(RTRIM(@NUMBER));" +
                 "     SET @NNUMBER = @NUMBER;" +
                 "   END;" +
                 "   SET @LOCKED = ONEX.ISPOSLOCK();" +
                 "   /* Add TRANS */" +
                 "   INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE, DATESORT, TRANSORT, REVERSEDATE," +
                 "   NUMBER, GOODSINOUT, BALANCE, MIXED, TIMESTAMP)" +
                 "   OUTPUT INSERTED.ID, 0 INTO @T VALUES" +
                 "   (@DOCUMENT, @SUBDOCUMENT, 'R', @LOCATION, @TILL, @FINYEAR, @DATE, ONEX.GETDATESORT(@DATE)," +
                 "   ONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE, @NUMBER, @INOUT, 'Y', 'N', ONEX.TOLOCALDATETIME(GETDATE()));" +
                 "   SELECT @NID = ID FROM @T;" +
                 "   DELETE FROM @T;" +
                 "   UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID;" +
                 "   /* Delete Parent Document : Edited */" +
                 "   IF @MODE = 'E'" +
                 "   BEGIN" +
                 "     SELECT @LID = LID, @NUMBER = NUMBER, @NNUMBER = NUMBER FROM ONEX.TRANS WHERE ID = @PARENT;" +
                 "     UPDATE ONEX.TRANS SET LID = @LID, NUMBER = @NUMBER, TRANSORT = ONEX.GETDATESORT(@DATE) + @NUMBER WHERE ID = @NID;" +
                 "     UPDATE ONEX.TRANSCOMM SET TRANS = @NID WHERE TRANS = @PARENT;" +
                 "     /* Audit Trail */" +
                 "     SET @DELETEROWS = 'N';" +
                 "     UPDATE ONEX.TRANS SET NEXTTRANS = @NID WHERE ID = @PARENT;" +
                 "     UPDATE ONEX.TRANS SET PREVTRANS = @PARENT WHERE ID = @NID;" +
                 "     UPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @PARENT;" +
                 "     UPDATE ONEX.TRANSINFO SET DSESSION = @SESSION WHERE TRANS = @PARENT;" +
                 "     UPDATE ONEX.TRANSINFO SET DELDATE = ONEX.TOLOCALDATETIME(GETDATE()) WHERE TRANS = @PARENT;" +
                 "     UPDATE ONEX.FINTRANS SET TRANSTYPE = 'D' WHERE TRANS = @PARENT;" +
                 "     /* Delete Parent Document : Edited */" +
                 "     EXEC ONEX.DELETEGENBOXCORE @PARENT, @DELETEROWS, 'N', 'X';" +
                 "   END;" +
                 "   /* Update TRANS */" +
                 "   UPDATE ONEX.TRANS SET SUPPLYTYPE = 2, ACCOUNT = 1, PRICECATEGORY = 4, INOUT = @INOUT," +
                 "   TAXABLE = 'N', AMOUNTPOST = 'N', TAXPOST = 'N'," +
                 "   TLOC = @TLOC, DLOC = @DLOC, OPER = @OPER, SDID = @SDID," +
                 "   STATE = @STATE, COUNTRY = @COUNTRY, BOM = @BOM, LOCKED = @LOCKED WHERE ID = @NID;" +
                 "   /* Add TRANSINFO */" +
                 "   INSERT INTO ONEX.TRANSINFO (TRANS, CSESSION, SHIPSTATE, STATENAME, SHIPSTATENAME, SHIPCOUNTRY, SHIPMETHOD, VEHICLETYPE)" +
                 "   VALUES" +
                 "   (@NID, @SESSION, @STATE, @STATENAME, @STATENAME, @COUNTRY, 1, 1);" +
                 "   /* INVTRANS */" +
                 "   SELECT @COUNT = COUNT(*) FROM @INVTRANS;" +
                 "   SET @COUNTER = 0;" +
                 "   WHILE @COUNTER < @COUNT" +
                 "   BEGIN" +
                 "     SET @COUNTER = @COUNTER + 1;" +
                 "     SELECT @GOODS = GOODS, @BATCH = BATCH, @DQUANTITY = QUANTITY, @RATE = RATE" +
                 "     FROM @INVTRANS WHERE SNO = @COUNTER;" +
                 "     SELECT @OFACTOR = OFACTOR FROM ONEX.GOODS WHERE ID = @GOODS;" +
                 "     IF @@ROWCOUNT = 0" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Item is missing !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "     /* Read Goods and Batch */" +
                 "     IF @GOODS = 0 OR @BATCH = 0" +
                 "     BEGIN" +
                 "       THROW @ENO, 'Invalid item or batch !', 51;" +
                 "     END;" +
                 "     IF NOT EXISTS (SELECT ID FROM ONEX.BATCH WHERE ID = @BATCH AND GOODS = @GOODS)" +
                 "     BEGIN" +
                 "       THROW @ENO, 'Invalid item or batch !', 51;" +
                 "     END;" +
                 "     SELECT @CONVERSION = CONVERSION, @MRP = MRP, @COST = COSTRATE, @SRATE = SRATEA FROM ONEX.BATCH WHERE ID = @BATCH;" +
                 "     IF @@ROWCOUNT = 0" +
                 "     BEGIN" +
                 "       SET @ERROR = 'Batch is missing !';" +
                 "       THROW @ENO, @ERROR, 51;" +
                 "     END;" +
                 "     /* Quantity in Primary Unit and Amount */" +
                 "     SET @QUANTITY = @DQUANTITY;" +
                 "     IF @CONVERSION != 0 AND @CONVERSION != 1" +
                 "     BEGIN" +
                 "       SET @QUANTITY = @QUANTITY / @CONVERSION;" +
                 "       SET @QUANTITY = ROUND(@QUANTITY, 3);" +
                 "     END;" +
                 "     SET @ALTQUANTITY = 0;" +
                 "     SET @UNITS = 0;" +
                 "     IF (@OFACTOR > 0 AND @OFACTOR != 1)" +
                 "     BEGIN" +
                 "       SET @ALTQUANTITY = FLOOR(@QUANTITY / @OFACTOR);" +
                 "       SET @UNITS = @QUANTITY - (@ALTQUANTITY * @OFACTOR);" +
                 "     END;" +
                 "     SET @AMOUNT = @QUANTITY * @RATE;" +
                 "     SET @AMOUNT = ROUND(@AMOUNT, @ROUND);" +
                 "     SET @TOTAL = @TOTAL + @AMOUNT;" +
                 "     SET @QUANTITY = @DQUANTITY;" +
                 "     /* Get Inventory */" +
                 "     SELECT @INVENTORY = ID FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION;" +
                 "     IF @@ROWCOUNT = 0" +
                 "     BEGIN" +
                 "       INSERT INTO ONEX.INVENTORY (GOODS, BATCH, LOCATION, CONVERSION) OUTPUT INSERTED.ID, 0 INTO @T VALUES" +
                 "       (@GOODS, @BATCH, @LOCATION, @CONVERSION);" +
                 "       SELECT @INVENTORY = ID FROM @T;" +
                 "       DELETE FROM @T;" +
                 "     END;" +
                 "     /* Insert into INVTRANS */" +
                 "     INSERT INTO ONEX.INVTRANS (SNO, TRANS, GOODS, BATCH, INVENTORY, QUANTITY, APPLIEDRATE," +
                 "     AMOUNT, TAXABLE, NET, FULLITC, TAXED, ACCOUNT, ALTQUANTITY, UNITS," +
                 "     COSTRATE, OLDCOSTRATE, MRP, SRATE, AMDPOSTED, TAXPOSTED, COST)" +
                 "     OUTPUT INSERTED.ID, INSERTED.SNO INTO @T VALUES" +
                 "     (@COUNTER, @NID, @GOODS, @BATCH, @INVENTORY, @QUANTITY, @RATE," +
                 "     @AMOUNT, @AMOUNT, @AMOUNT, 'N', 'N', @LACCOUNT, @ALTQUANTITY, @UNITS," +
                 "     @COST, @COST, @MRP, @SRATE, 'N', 'N', @AMOUNT);" +
                 "     SELECT @ITRANS = ID FROM @T;" +
                 "     DELETE FROM @T;" +
                 "     /* Update GDBAL and INVENTORY.STOCK */" +
                 "     IF @INOUT = 'I'" +
                 "     BEGIN" +
                 "       INSERT INTO ONEX.GDBAL (TRANS, GOODS, BATCH, LOCATION, INVENTORY, DATE, QUANTITY, SIDE, AMOUNT, SORTCOL) VALUES" +
                 "       (@NID, @GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, @QUANTITY, 'D', @AMOUNT, ONEX.GETDATESORT(@DATE));" +
                 "       UPDATE ONEX.INVENTORY SET STOCK = STOCK + @QUANTITY WHERE ID = @INVENTORY;" +
                 "     END;" +
                 "     ELSE" +
                 "     BEGIN" +
                 "       SELECT @GDBAL = ID FROM ONEX.GDBAL WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION AND" +
                 "       INVENTORY = @INVENTORY AND DATE = @DATE AND TYPE = 'T' AND SIDE = 'C';" +
                 "       IF @@ROWCOUNT = 0" +
                 "       BEGIN" +
                 "         INSERT INTO ONEX.GDBAL (GOODS, BATCH, LOCATION, INVENTORY, DATE, SIDE, SORTCOL) OUTPUT INSERTED.ID, 0 INTO @T VALUES" +
                 "         (@GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, 'C', ONEX.GETDATESORT(@DATE));" +
                 "         SELECT @GDBAL = ID FROM @T;" +
                 "         DELETE FROM @T;" +
                 "       END;" +
                 "       UPDATE ONEX.GDBAL SET QUANTITY = QUANTITY + @QUANTITY, AMOUNT = AMOUNT + @AMOUNT WHERE ID = @GDBAL;" +
                 "       UPDATE ONEX.INVENTORY SET STOCK = STOCK - @QUANTITY WHERE ID = @INVENTORY;" +
                 "     END;" +
                 "   END;" +
                 "   /* End INVTRANS */" +
                 "   /* Update Document Amount */" +
                 "   UPDATE ONEX.TRANS SET AMOUNT = @TOTAL WHERE ID = @NID;" +
                 "   /* Save Stock Transfer */" +
                 "   IF @DOCUMENT = 10 AND @TLOC = 'Y'" +
                 "   BEGIN" +
                 "     UPDATE ONEX.TRANS SET SDID = @NID WHERE ID = @SDID AND TYPE = 'R' AND DOCUMENT = 11 AND TLOC = 'Y';" +
                 "   END;" +
                 "   COMMIT TRANSACTION;" +
                 " END TRY" +
                 " BEGIN CATCH" +
                 "   IF @@TRANCOUNT > 0" +
                 "   BEGIN" +
                 "     ROLLBACK TRANSACTION;" +
                 "   END;" +
                 "   THROW;" +
                 " END CATCH;" +
                 " RETURN;";

            // Returns the script unchanged. Running it uses CREATE rather than CREATE OR ALTER, so
            // it fails where ONEX.OLTRANSFERNG already exists. It must also be sent as its own
            // batch, since SQL Server requires CREATE PROCEDURE to be the only statement in a
            // batch.
            return result;
        }
    }
}
