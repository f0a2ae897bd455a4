/*
 * Supplies CREATE scripts, as strings, for SQL Server objects in the ONEX schema. The first is a
 * procedure that saves a stock document: type 10 is inward and type 11 is outward. It writes the
 * header, info row, item lines, ledger entries and inventory stock inside one serializable
 * transaction. The second is the table type that carries those item lines. The third is a
 * procedure that works out one line's amount, discount and tax from the item's tax settings. The
 * methods only build text; running the scripts is left to the caller.
 */
namespace Dorleno {
    /// <summary>
    /// Returns the SQL scripts that create the stock-in/stock-out save procedure, its line table
    /// type and the line amount procedure. The type must exist before SAVEOLTRANS is created, since
    /// the procedure takes it as a READONLY parameter.
    /// </summary>
    public static partial class OnlineSQL {
        public static string SaveOLTrans() {
            // Numbering happens only when the subdocument has a series; otherwise @NUMBER and
            // @NNUMBER stay empty. UPDLOCK and HOLDLOCK on YEARSERIES make concurrent saves for
            // the same series and year wait, so no suffix is issued twice. The first save in a
            // year inserts the row and starts from 0. For example, with WIDTH 8 and prefix "ST", 6
            // digits remain. A stored suffix of 41 becomes 42, giving "ST000042" when ZERO is 'Y'
            // and "ST42" otherwise. A 7-digit suffix would exceed the width and throw.
            return "CREATE PROCEDURE ONEX.SAVEOLTRANS (@OPERATOR INT, @SESSION INT, @LOCATION INT, @DOCUMENT INT, @SUBDOCUMENT INT, "
                        + "@DATE DATETIME, @REVERSEDATE CHAR(8), @BOM INT, "
                        + "@TLOC CHAR(1), @DLOC INT, @OPER INT, @SDID INT, @INVTRANS ONEX.OLTRANSTYPE READONLY, @NID INT OUTPUT, "
                        + "@NNUMBER VARCHAR(20) OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; "
                        + "DECLARE @FINYEAR INT = 0; DECLARE @TILL INT = 9999; DECLARE @NUMBER VARCHAR(20) = ''; DECLARE @SERIES INT = 0; DECLARE @PREFIX VARCHAR(15) = ''; "
                        + "DECLARE @ZERO CHAR(1); DECLARE @WIDTH INT; DECLARE @SUFFIX INT; DECLARE @STATE INT = 0; DECLARE @STATENAME VARCHAR(50) = ''; DECLARE @COUNTRY INT = 0; "
                        + "DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0; DECLARE @GOODS INT = 0; DECLARE @BATCH INT = 0; DECLARE @QUANTITY DECIMAL(18,4) = 0; DECLARE @RATE DECIMAL(18,4) = 0; DECLARE @AMOUNT DECIMAL(18,4) = 0; "
                        + "DECLARE @INVENTORY INT = 0; DECLARE @CONVERSION DECIMAL(18,4) = 0; DECLARE @INOUT CHAR(1) = IIF(@DOCUMENT = 10, 'I', 'O'); DECLARE @LACCOUNT INT = IIF(@INOUT = 'I', 2, 3); DECLARE @MRP DECIMAL(18,4) = 0; "
                        + "DECLARE @COST DECIMAL(18,4) = 0; DECLARE @SRATE DECIMAL(18,4) = 0; DECLARE @TOTAL DECIMAL(18,4) = 0; DECLARE @GDBAL INT = 0; DECLARE @ITRANS INT = 0; DECLARE @ALTQUANTITY DECIMAL(18,4) = 0; "
                        + "DECLARE @UNITS DECIMAL(18,4) = 0; DECLARE @OFACTOR  DECIMAL(18,4) = 0; DECLARE @T TABLE (ID INT, SNO INT); "
                        + "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); "
                        + "SET @NID = 0; SET @NNUMBER = ''; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; "
                        + "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; "
                        /* Check Financial Year Validity */
                        + "SELECT @FINYEAR = ID FROM ONEX.FINYEAR WHERE STARTDATE <= @DATE AND ENDDATE >= @DATE AND LOCKED = 'N'; SET @FINYEAR = COALESCE(@FINYEAR, 0); "
                        + "IF @FINYEAR = 0 BEGIN SET @ERROR = 'Document date is not within\nany available financial year or it is locked !'; THROW @ENO, @ERROR, 51; END; "
                        /* Read Country */
                        + "SELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId'; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Could not identify Country !'; THROW @ENO, @ERROR, 51; END; "
                        /* Read State */
                        + "SELECT @STATE = STATE FROM ONEX.LOCATION WHERE ID = @LOCATION; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Location is missing !'; THROW @ENO, @ERROR, 51; END; "
                        /* Bill To */
                        + "SELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @STATE; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'State (Province) is missing !'; THROW @ENO, @ERROR, 51; END; "
                        /* Stock Transfer */
                        + "IF @DOCUMENT = 10 AND @TLOC = 'Y' BEGIN "
                        + "IF NOT EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 11 AND ID = @SDID AND TLOC = 'Y') BEGIN SET @ERROR = 'Stock Transfer\nSource Document does not exist now !'; THROW @ENO, @ERROR, 51; END; "
                        + "IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = @DOCUMENT AND SDID = @SDID AND TLOC = 'Y') BEGIN SET @ERROR = 'Stock Transfer has done already !'; THROW @ENO, @ERROR, 51; END; "
                        + "END; "
                        /* Destination */
                        + "IF @DLOC > 0 BEGIN IF @DLOC = @LOCATION BEGIN SET @ERROR = 'Source and Destination can not be the same !'; THROW @ENO, @ERROR, 51; END; SELECT STATE FROM ONEX.LOCATION WHERE ID = @DLOC; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Location is missing !'; THROW @ENO, @ERROR, 51; END; END; "
                        /* Production */
                        + "IF @BOM > 0 BEGIN SELECT NAME FROM ONEX.PRODUCTION WHERE ID = @BOM; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Production Order is missing !'; THROW @ENO, @ERROR, 51; END; END; "
                        /* Read Subdocument */
                        + "IF @DOCUMENT < 10 OR @DOCUMENT > 11 BEGIN SET @ERROR = 'Invalid Document Type !'; THROW @ENO, @ERROR, 51; END; "
                        + "SELECT @SERIES = SERIES FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT AND DOCUMENT = @DOCUMENT; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Subdocument is missing !'; THROW @ENO, @ERROR, 51; END; "
                        + "SET @SERIES = COALESCE(@SERIES, 0); "
                        /* Get Number */
                        + "IF @SERIES > 0 BEGIN "
                        + "SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES; "
                        + "IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Document Number Series is not available now !'; THROW @ENO, @ERROR, 51; END; "
                        + "SET @WIDTH = @WIDTH - LEN(@PREFIX); IF @WIDTH <= 0 BEGIN SET @ERROR = 'Document Number width is not sufficient !'; THROW @ENO, @ERROR, 51; END; "
                        + "SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR; "
                        + "IF @@ROWCOUNT = 0 BEGIN INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR); SET @SUFFIX = 0; END; SET @SUFFIX = @SUFFIX + 1; "
                        + "UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR; SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX))); "
                        + "IF LEN(@NUMBER) > @WIDTH BEGIN SET @ERROR = 'Document Number width is not sufficient !'; THROW @ENO, @ERROR, 51; END; "
                        + "SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER; SET @NUMBER = LTRIM(RTRIM(@NUMBER)); SET @NNUMBER = @NUMBER; "
                        + "END; "
                        /* Add TRANS */
                        + "INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE, DATESORT, TRANSORT, REVERSEDATE, "
                        + "NUMBER, GOODSINOUT, BALANCE, MIXED, TIMESTAMP) "
                        + "OUTPUT INSERTED.ID, 0 INTO @T VALUES "
                        + "(@DOCUMENT, @SUBDOCUMENT, 'R', @LOCATION, @TILL, @FINYEAR, @DATE, ONEX.GETDATESORT(@DATE), "
                        + "ONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE, @NUMBER, @INOUT, 'Y', 'N', ONEX.TOLOCALDATETIME(GETDATE())); "
                        + "SELECT @NID = ID FROM @T; DELETE FROM @T; "
                        + "UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID; "
                        /* Update TRANS */
                        + "UPDATE ONEX.TRANS SET SUPPLYTYPE = 2, ACCOUNT = 1, PRICECATEGORY = 4, INOUT = @INOUT, "
                        + "TAXABLE = 'N', AMOUNTPOST = 'N', TAXPOST = 'N', "
                        + "TLOC = @TLOC, DLOC = @DLOC, OPER = @OPER, SDID = @SDID, "
                        + "STATE = @STATE, COUNTRY = @COUNTRY, BOM = @BOM WHERE ID = @NID; "
                        /* Add TRANSINFO */
                        + "INSERT INTO ONEX.TRANSINFO (TRANS, CSESSION, SHIPSTATE, STATENAME, SHIPSTATENAME, SHIPCOUNTRY, SHIPMETHOD, VEHICLETYPE) "
                        + "VALUES "
                        + "(@NID, @SESSION, @STATE, @STATENAME, @STATENAME, @COUNTRY, 1, 1); "
                        /* INVTRANS */
                        + "SELECT @COUNT = COUNT(*) FROM @INVTRANS; SET @COUNTER = 0; "
                        + "WHILE @COUNTER < @COUNT BEGIN "
                        + "SET @COUNTER = @COUNTER + 1; SELECT @GOODS = GOODS, @BATCH = BATCH, @QUANTITY = QUANTITY, @RATE = RATE, @AMOUNT = AMOUNT  "
                        + "FROM @INVTRANS WHERE SNO = @COUNTER; "
                        + "SELECT @OFACTOR = OFACTOR FROM ONEX.GOODS WHERE ID = @GOODS; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Item is missing !'; THROW @ENO, @ERROR, 51; END; "
                        + "IF @GOODS = 0 OR @BATCH = 0 BEGIN THROW @ENO, 'Invalid item or batch !', 51; END; "
                        + "IF NOT EXISTS (SELECT ID FROM ONEX.BATCH WHERE ID = @BATCH AND GOODS = @GOODS) BEGIN THROW @ENO, 'Invalid item or batch !', 51; END; "
                        + "SELECT @CONVERSION = CONVERSION, @MRP = MRP, @COST = COSTRATE, @SRATE = SRATEA FROM ONEX.BATCH WHERE ID = @BATCH; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Batch is missing !'; THROW @ENO, @ERROR, 51; END; "
                        /* Get Inventory */
                        + "SELECT @INVENTORY = ID FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; "
                        + "IF @@ROWCOUNT = 0 BEGIN INSERT INTO ONEX.INVENTORY (GOODS, BATCH, LOCATION, CONVERSION) OUTPUT INSERTED.ID, 0 INTO @T VALUES "
                        + "(@GOODS, @BATCH, @LOCATION, @CONVERSION); SELECT @INVENTORY = ID FROM @T; DELETE FROM @T; END; "
                        /* Insert into INVTRANS */
                        + "SET @ALTQUANTITY = 0; SET @UNITS = 0; IF (@OFACTOR > 0 AND @OFACTOR != 1) BEGIN SET @ALTQUANTITY = FLOOR(@QUANTITY / @OFACTOR); SET @UNITS = @QUANTITY - (@ALTQUANTITY * @OFACTOR); END; "
                        + "SET @TOTAL = @TOTAL + @AMOUNT; "
                        + "INSERT INTO ONEX.INVTRANS (SNO, TRANS, GOODS, BATCH, INVENTORY, QUANTITY, APPLIEDRATE,  "
                        + "AMOUNT, TAXABLE, NET, FULLITC, TAXED, ACCOUNT, ALTQUANTITY, UNITS,  "
                        + "COSTRATE, OLDCOSTRATE, MRP, SRATE, AMDPOSTED, TAXPOSTED, COST) "
                        + "OUTPUT INSERTED.ID, INSERTED.SNO INTO @T VALUES "
                        + "(@COUNTER, @NID, @GOODS, @BATCH, @INVENTORY, @QUANTITY, @RATE, "
                        + "@AMOUNT, @AMOUNT, @AMOUNT, 'N', 'N', @LACCOUNT, @ALTQUANTITY, @UNITS, "
                        + "@COST, @COST, @MRP, @SRATE, 'N', 'N', @AMOUNT); "
                        + "SELECT @ITRANS = ID FROM @T; DELETE FROM @T; "
                        /* Update GDBAL and INVENTORY.STOCK */
                        + "IF @INOUT = 'I' BEGIN "
                        + "INSERT INTO ONEX.GDBAL (TRANS, GOODS, BATCH, LOCATION, INVENTORY, DATE, QUANTITY, SIDE, AMOUNT, SORTCOL) VALUES "
                        + "(@NID, @GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, @QUANTITY, 'D', @AMOUNT, ONEX.GETDATESORT(@DATE)); "
                        + "UPDATE ONEX.INVENTORY SET STOCK = STOCK + @QUANTITY WHERE ID = @INVENTORY; "
                        + "END; ELSE BEGIN SELECT @GDBAL = ID FROM ONEX.GDBAL WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION AND "
                        + "INVENTORY = @INVENTORY AND DATE = @DATE AND TYPE = 'T' AND SIDE = 'C'; IF @@ROWCOUNT = 0 BEGIN "
                        + "INSERT INTO ONEX.GDBAL (GOODS, BATCH, LOCATION, INVENTORY, DATE, SIDE, SORTCOL) OUTPUT INSERTED.ID, 0 INTO @T VALUES "
                        + "(@GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, 'C', ONEX.GETDATESORT(@DATE)); SELECT @GDBAL = ID FROM @T; DELETE FROM @T; END; "
                        + "UPDATE ONEX.GDBAL SET QUANTITY = QUANTITY + @QUANTITY, AMOUNT = AMOUNT + @AMOUNT WHERE ID = @GDBAL; "
                        + "UPDATE ONEX.INVENTORY SET STOCK = STOCK - @QUANTITY WHERE ID = @INVENTORY; "
                        + "END; "
                        + "END; "
                        /* End Count Counter */
                        /* Update Document Amount */
                        + "UPDATE ONEX.TRANS SET AMOUNT = @TOTAL WHERE ID = @NID; "
                        /* Save Stock Transfer */
                        + "IF @DOCUMENT = 10 AND @TLOC = 'Y' BEGIN UPDATE ONEX.TRANS SET SDID = @NID WHERE ID = @SDID AND TYPE = 'R' AND DOCUMENT = 11 AND TLOC = 'Y'; END; COMMIT TRANSACTION; END TRY "
                        + "BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }
        /// <summary>
        /// Table type for the item lines passed to SAVEOLTRANS. SNO must number the rows 1..N
        /// because the procedure looks each line up by that value.
        /// </summary>
        public static string OLTransType() {
            // SAVEOLTRANS rejects a row whose GOODS or BATCH is 0, or whose batch does not belong
            // to that item. It copies AMOUNT into the line's amount, taxable, net and cost
            // columns, and it adds AMOUNT into the document total. AMOUNT is never recomputed from
            // QUANTITY and RATE, so the caller must supply a consistent value. QUANTITY also
            // drives the alternate-unit split and the stock change.
            return "CREATE TYPE ONEX.OLTRANSTYPE AS TABLE "
                + "(SNO INT, GOODS INT, BATCH INT, QUANTITY  DECIMAL(18,4), RATE DECIMAL(18,4), AMOUNT DECIMAL(18,4)); ";
        }
        public static string GetOlAmount() {
            // All four outputs are reset to 0 first. Only a table variable is written, so calling
            // the procedure changes no stored data. The amount and the discount are each rounded
            // to @ROUND places before tax is worked out. For example, quantity 3 at rate 100 with
            // 10 percent off gives amount 300, discount 30 and taxable 270. At an 18 percent tax
            // rate with tax excluded, tax is 48.6 and @AMOUNT becomes 318.6.
            return "CREATE PROCEDURE ONEX.GETOLAMOUNT (@GOODS INT, @QUANTITY DECIMAL(18,4), @RATE DECIMAL(18,4), @PERCENT DECIMAL(18,4), @ROUND INT, "
                + "@AMOUNT  DECIMAL(18,4) OUTPUT, @TAXRATE DECIMAL(18,4) OUTPUT, @TAX DECIMAL(18,4) OUTPUT, @DISCOUNT DECIMAL(18,4) OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; "
                + "DECLARE @SPLCESS CHAR(1) = 'N'; DECLARE @TAXIN CHAR(1) = 'N'; DECLARE @MAINTAX INT = 0; DECLARE @SUPPLYTYPE INT = 2; DECLARE @SUBDOCUMENT INT = 7; DECLARE @CESS DECIMAL(18,4) = 0; DECLARE @TAXABLE DECIMAL(18,4) = 0; "
                + "SET @AMOUNT = 0; SET @TAXRATE = 0; SET @TAX = 0; SET @DISCOUNT = 0; DECLARE @GST TABLE (TAXTYPE INT, NAME VARCHAR(10), RATE DECIMAL(18,4) DEFAULT 0, CESS CHAR(1), "
                + "CESSTYPE CHAR(1), CESSRATE DECIMAL(18,4) DEFAULT 0, ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0); "
                + "SELECT @SPLCESS = SPLCESS FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT; SELECT @TAXIN = TAXINCLUDED, @MAINTAX = MAINTAX, @CESS = CESS FROM ONEX.GOODS WHERE ID = @GOODS; "
                /* Get Tax Rates */
                + "INSERT INTO @GST SELECT T.ID AS TAXTYPE, T.SHORTNAME AS NAME, C.RATE, T.CESS, T.CESSTYPE, T.RATE AS CESSRATE, T.OUTACCOUNT, 0 AS TAX FROM ONEX.TAXTYPE AS T "
                + "INNER JOIN ONEX.SUPPLYTYPETAXTYPE AS S ON S.TAXTYPE = T.ID LEFT OUTER JOIN (SELECT * FROM ONEX.COMPONENTTAX WHERE MAINTAX = @MAINTAX) AS C ON C.TAXTYPE = S.TAXTYPE WHERE S.SUPPLYTYPE = @SUPPLYTYPE AND S.OUTWARDS = 'Y'; "
                /* Configure TexTypes */
                + "UPDATE @GST SET RATE = CESSRATE WHERE CESS = 'Y' AND CESSTYPE = 'S'; "
                + "IF @CESS > 0 BEGIN UPDATE @GST SET RATE = @CESS WHERE CESS = 'Y' AND CESSTYPE = 'D'; END; ELSE BEGIN DELETE FROM @GST WHERE CESS = 'Y' AND CESSTYPE = 'D'; END; "
                + "IF @SPLCESS = 'N' BEGIN DELETE FROM @GST WHERE CESS = 'Y' AND CESSTYPE = 'S'; END; SELECT @TAXRATE = @TAXRATE + IIF(RATE IS NOT NULL, RATE, 0) FROM @GST; SET @TAXRATE = COALESCE(@TAXRATE, 0); "
                /* Calculate Tax */
                + "SET @AMOUNT = @QUANTITY * @RATE; SET @AMOUNT = ROUND(@AMOUNT, @ROUND); "
                + "IF @PERCENT > 0 BEGIN SET @DISCOUNT = (@AMOUNT * @PERCENT) / 100; SET @DISCOUNT = ROUND(@DISCOUNT, @ROUND); END; "
                + "SET @TAXABLE = @AMOUNT - @DISCOUNT; IF @TAXIN = 'Y' "
                + "BEGIN  SET @TAX = (@TAXABLE * @TAXRATE) / (100 + @TAXRATE);  SET @TAX = ROUND(@TAX, @ROUND);  "
                + "SET @AMOUNT = @TAXABLE; END; ELSE BEGIN  SET @TAX = (@TAXABLE * @TAXRATE) / 100;  SET @TAX = ROUND(@TAX, @ROUND);  SET @AMOUNT = @TAXABLE + @TAX; END; RETURN; ";
        }
    }
}
