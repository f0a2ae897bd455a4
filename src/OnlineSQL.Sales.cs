/*
 * Returns the text of a procedure that saves one sales invoice as a single posting. The procedure
 * checks the session, the open financial year, the customer's country and the location. It uses
 * supply type 1 when the bill-to state differs from the location's state, and 2 otherwise. It
 * takes the next series number, inserts the TRANS header, then walks the bill lines by SNO. For
 * each line it writes line, tax, inventory and daily stock rows and gathers ledger legs in a table
 * variable. Those legs, plus the discount, tax, round-off and customer legs, become FINTRANS rows
 * and balance updates.
 */
namespace Dorleno
{
    public static partial class OnlineSQL
    {
        /// <summary>
        /// Bill lines must be numbered 1 to N in SNO, since each line is read by WHERE SNO =
        /// counter. A line's sales account is the subdocument's link account, then the goods
        /// account, then the SUO of an account set taken from the goods, its main tax, the
        /// AccountSet setting, or 1. With tax included, a taxable 118 at total rate 18 loses 18 and
        /// becomes 100. Line nets totalling 1234.56 give net 1235, with 0.44 credited to round-off
        /// account 6, and the customer is debited 1235. Free lines post no amount or discount.
        /// </summary>
        public static string SaveOLSales()
        {
            // The whole procedure runs in one SERIALIZABLE transaction with XACT_ABORT on, so any
            // THROW or runtime error rolls back the invoice number, stock, balances and ledger
            // rows together; the number series read-increment-update relies on this isolation so
            // two concurrent saves never take the same suffix.
            string SQL = @$"CREATE PROCEDURE ONEX.SAVEOLSALES (@USERTYPE CHAR(1), @USERID INT, @SESSION INT, @ROUND INT,
            @COUNTRY INT, @LOCATION INT, @DATE DATETIME, @REVERSEDATE CHAR(8), 
            @ACCOUNT INT, @ROUTE INT, @CONSULTANT INT, @INVTRANS ONEX.OLBILLTYPE READONLY, @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT) AS
            
            SET NOCOUNT ON; SET XACT_ABORT ON;

            DECLARE @FINYEAR INT = 0;
            DECLARE @DOCUMENT INT = 7; DECLARE @SUBDOCUMENT INT = 7; DECLARE @TYPE CHAR(1) = 'R'; DECLARE @TILL INT = 9999;
            DECLARE @NUMBER VARCHAR(20) = ''; DECLARE @SERIES INT = 0;
            DECLARE @SPLCESS CHAR(1) = 'N'; DECLARE @INOUT CHAR(1) = 'O'; DECLARE @UPDATE CHAR(1) = 'Y';
            DECLARE @PREFIX VARCHAR(15) = ''; DECLARE @ZERO CHAR(1); DECLARE @WIDTH INT; DECLARE @SUFFIX INT;
            
            DECLARE @STATE INT = 0; DECLARE @SUPPLYTYPE INT = 2; DECLARE @BILLTO INT = 0; DECLARE @BILLSTATE INT = 0;
            DECLARE @BILLCOUNTRY INT = 0; DECLARE @BILL CHAR(1) = 'N'; DECLARE @CREDITPERIOD INT = 0;
            DECLARE @REGISTERED CHAR(1) = 'N'; DECLARE @TIN VARCHAR(20) = ''; DECLARE @ADDRESSA VARCHAR(100) = ''; DECLARE @ADDRESSB VARCHAR(100) = '';
            DECLARE @CITY VARCHAR(100) = ''; DECLARE @STATENAME VARCHAR(50) = ''; DECLARE @PIN VARCHAR(10) = ''; DECLARE @MOBILE VARCHAR(50) = '';

            DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0;
            DECLARE @GOODS INT = 0; DECLARE @BATCH INT = 0; DECLARE @FREE CHAR(1) = 'N';
            DECLARE @QUANTITY DECIMAL(18,4) = 0; DECLARE @RATE DECIMAL(18,4) = 0; DECLARE @DISCOUNT DECIMAL(18,4) = 0;
            DECLARE @ISITEM CHAR(1) = 'N'; DECLARE @TAXIN CHAR(1) = 'N';
            DECLARE @MAINTAX INT = 0; DECLARE @CESS DECIMAL(18,4) = 0;
            DECLARE @LACCOUNT INT = 0; DECLARE @GACCOUNT INT = 0; DECLARE @DACCOUNT INT = 4; DECLARE @RACCOUNT INT = 6;
            DECLARE @TACCOUNT INT = 6; DECLARE @SLACCOUNT INT = 0;
            DECLARE @ACCOUNTSET INT = 0; DECLARE @CONVERSION DECIMAL(18,4) = 0;
            DECLARE @INVENTORY INT = 0;
            DECLARE @AMOUNT DECIMAL(18,4) = 0; DECLARE @TAXABLE DECIMAL(18,4) = 0; DECLARE @DELTA DECIMAL(18,4) = 0;
            DECLARE @TAXRATE DECIMAL(18,4) = 0; DECLARE @TAXTYPE INT = 0; DECLARE @TAX DECIMAL(18,4) = 0;
            
            DECLARE @PRETAXTRANS TABLE (TAXTYPE INT, NAME VARCHAR(10), CESS CHAR(1), CESSTYPE CHAR(1), ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @TAXTRANS TABLE (SNO INT, TAXTYPE INT, NAME VARCHAR(10), CESS CHAR(1), CESSTYPE CHAR(1), ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @PREGST TABLE (TAXTYPE INT, NAME VARCHAR(10), RATE DECIMAL(18,4) DEFAULT 0, CESS CHAR(1), CESSTYPE CHAR(1), CESSRATE DECIMAL(18,4) DEFAULT 0, ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @GST TABLE (SNO INT, TAXTYPE INT, NAME VARCHAR(10), RATE DECIMAL(18,4) DEFAULT 0,
            CESS CHAR(1), CESSTYPE CHAR(1), CESSRATE DECIMAL(18,4) DEFAULT 0, ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @GSTTRANS TABLE (INVTRANS INT, TAXTYPE INT, RATE DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @FINTRANS TABLE (ACCOUNT INT, TYPE CHAR(1) DEFAULT 'G', AUTOMATIC CHAR(1) DEFAULT 'Y', DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0);

            DECLARE @LCOUNT INT = 0; DECLARE @LCOUNTER INT = 0;
            DECLARE @TAXED CHAR(1) = 'Y'; DECLARE @MDISCOUNT CHAR(1) = 'N'; DECLARE @AMDPOSTED CHAR(1) = 'Y';
            DECLARE @TAXPOSTED CHAR(1) = 'Y';
            DECLARE @MRP DECIMAL(18,4) = 0; DECLARE @COST DECIMAL(18,4) = 0; DECLARE @SRATE DECIMAL(18,4) = 0;
            DECLARE @LNET DECIMAL(18,4) = 0; DECLARE @TOTALCOST DECIMAL(18,4) = 0;

            DECLARE @NET DECIMAL(18,4) = 0; DECLARE @TAXTOTAL DECIMAL(18,4) = 0;
            DECLARE @DTOTAL DECIMAL(18,4) = 0; DECLARE @TOTAL DECIMAL(18,4) = 0; DECLARE @SUM DECIMAL(18,4) = 0;
            DECLARE @GDBAL INT = 0; DECLARE @ITRANS INT = 0;
            DECLARE @ROUNDOFF DECIMAL(18,4) = 0; DECLARE @DEBIT DECIMAL(18,4) = 0; DECLARE @CREDIT DECIMAL(18,4) = 0;

            DECLARE @ALTQUANTITY DECIMAL(18,4) = 0; DECLARE @UNITS DECIMAL(18,4) = 0; DECLARE @OFACTOR  DECIMAL(18,4) = 0;
            
            DECLARE @T TABLE (ID INT, SNO INT);

            DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);

            SET @NID = 0; SET @NNUMBER = '';

            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;

            BEGIN TRY
              
              BEGIN TRANSACTION;

              EXEC ONEX.VALIDATEOLSESSION @USERTYPE, @USERID, @SESSION;
              
              /* Check Financial Year validity */
              SELECT @FINYEAR = ID FROM ONEX.FINYEAR WHERE STARTDATE <= @DATE AND ENDDATE >= @DATE AND LOCKED = 'N';
              SET @FINYEAR = COALESCE(@FINYEAR, 0);
              IF @FINYEAR = 0
              BEGIN
                SET @ERROR = 'Invoice date is not within\nany available financial year or it is locked !'; THROW @ENO, @ERROR, 51;
              END;

              /* Bill and Country */
              SELECT @BILL = BILLWISE, @CREDITPERIOD = CREDITPERIOD, @BILLCOUNTRY = COUNTRY FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ACCOUNT;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Customer does not exist !'; THROW @ENO, @ERROR, 51;
              END;
              IF @BILLCOUNTRY != @COUNTRY
              BEGIN
                SET @ERROR = 'Can not select a Foreign Customer !'; THROW @ENO, @ERROR, 51;
              END;
              
              /* Read State */
              SELECT @STATE = STATE FROM ONEX.LOCATION WHERE ID = @LOCATION;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Location is missing !'; THROW @ENO, @ERROR, 51;
              END;

              /* Bill To */
              SELECT TOP(1) @BILLTO = ID FROM ONEX.POSADDRESS WHERE ACCOUNT = @ACCOUNT;
              SET @BILLTO = COALESCE(@BILLTO, 0);
              IF @BILLTO > 0
              BEGIN
                SELECT @BILLSTATE = STATE, @ADDRESSA = ADDRESSA, @ADDRESSB = ADDRESSB, @CITY = CITY, @PIN = PIN, @MOBILE = MOBILE,
                @REGISTERED = REGISTERED, @TIN = TIN FROM ONEX.POSADDRESS WHERE ID = @BILLTO;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Customer Address is missing !'; THROW @ENO, @ERROR, 51;
                END;
              END;
              ELSE
              BEGIN
                SET @BILLSTATE = @STATE;
              END;
              IF @BILLSTATE != @STATE
              BEGIN
                SET @SUPPLYTYPE = 1;
              END;
              SELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @BILLSTATE;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'State (Province) is missing !'; THROW @ENO, @ERROR, 51;
              END;

              /* Read Subdocument */
              SELECT @SERIES = SERIES, @SPLCESS = SPLCESS, @LACCOUNT = LINKACCOUNT FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Subdocument is missing !'; THROW @ENO, @ERROR, 51;
              END;
              SET @SERIES = COALESCE(@SERIES, 0);
              SET @SLACCOUNT = @LACCOUNT;

              /* Get Tax Types */
              INSERT INTO @PRETAXTRANS SELECT T.ID AS TAXTYPE, T.SHORTNAME AS NAME, T.CESS, T.CESSTYPE, T.OUTACCOUNT, 0 AS TAX
              FROM ONEX.TAXTYPE AS T INNER JOIN ONEX.SUPPLYTYPETAXTYPE AS S ON S.TAXTYPE = T.ID WHERE S.SUPPLYTYPE = @SUPPLYTYPE AND S.OUTWARDS = 'Y';
              IF @SPLCESS = 'N'
              BEGIN
                DELETE FROM @PRETAXTRANS WHERE CESS = 'Y' AND CESSTYPE = 'S';
              END;
              INSERT INTO @TAXTRANS SELECT ROW_NUMBER() OVER(ORDER BY TAXTYPE) AS SNO, * FROM @PRETAXTRANS;

              /* Get Number */
              IF @SERIES > 0
              BEGIN
                SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Document Number Series is not available now !'; THROW @ENO, @ERROR, 51;
                END;

                SET @WIDTH = @WIDTH - LEN(@PREFIX);
                IF @WIDTH <= 0
                BEGIN
                  SET @ERROR = 'Document Number width is not sufficient !'; THROW @ENO, @ERROR, 51;
                END;

                SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;
                IF @@ROWCOUNT = 0
                BEGIN
                  INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR); SET @SUFFIX = 0;
                END;
                SET @SUFFIX = @SUFFIX + 1;
                UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;
                
                SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX)));
                IF LEN(@NUMBER) > @WIDTH
                BEGIN
                  SET @ERROR = 'Document Number width is not sufficient !'; THROW @ENO, @ERROR, 51;
                END;
                SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER;
                SET @NUMBER = LTRIM(RTRIM(@NUMBER));
                SET @NNUMBER = @NUMBER;
              END;

              /* Add TRANS */
              INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE, DATESORT, TRANSORT, REVERSEDATE, NUMBER,
              BALANCE, GOODSINOUT, TIMESTAMP)
              OUTPUT INSERTED.ID, 0 INTO @T VALUES
              (@DOCUMENT, @SUBDOCUMENT, @TYPE, @LOCATION, @TILL, @FINYEAR, @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NUMBER,
              @REVERSEDATE, @NUMBER, @UPDATE, @INOUT, ONEX.TOLOCALDATETIME(GETDATE()));
              SELECT @NID = ID FROM @T; DELETE FROM @T;

              UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID;

              /* Update TRANS */
              UPDATE ONEX.TRANS SET SUPPLYTYPE = @SUPPLYTYPE, ACCOUNT = @ACCOUNT, SALESMAN = @USERID, ROUTE = @ROUTE,
              CONSULTANT = @CONSULTANT, PRICECATEGORY = 1, INOUT = @INOUT, REGISTERED = @REGISTERED, TIN = @TIN, STATE = @BILLSTATE,
              COUNTRY = @BILLCOUNTRY, BILLTO = @BILLTO, BILL = @BILL, CREDITPERIOD = @CREDITPERIOD WHERE ID = @NID;

              /* Add TRANSINFO */
              INSERT INTO ONEX.TRANSINFO (TRANS, ADDRESSA, ADDRESSB, CITY, STATENAME, PIN, PHONE) VALUES
              (@NID, @ADDRESSA, @ADDRESSB, @CITY, @STATENAME, @PIN, @MOBILE);

              /* INVTRANS */
              SELECT @COUNT = COUNT(*) FROM @INVTRANS;
              SET @COUNTER = 0;
              WHILE @COUNTER < @COUNT
              BEGIN
                SET @COUNTER = @COUNTER + 1;
                SELECT @GOODS = GOODS, @BATCH = BATCH, @FREE = FREE, @QUANTITY = QUANTITY, @RATE = RATE, @DISCOUNT = DISCOUNT
                FROM @INVTRANS WHERE SNO = @COUNTER;
                SELECT @ISITEM = ITEM, @TAXIN = TAXINCLUDED, @MAINTAX = MAINTAX, @CESS = CESS,
                @GACCOUNT = ACCOUNT, @ACCOUNTSET = ACCOUNTSET, @OFACTOR = OFACTOR FROM ONEX.GOODS WHERE ID = @GOODS;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Item is missing !'; THROW @ENO, @ERROR, 51;
                END;
                IF @GOODS = 0 OR @BATCH = 0
                BEGIN
                  THROW @ENO, 'Invalid item or batch !', 51;
                END;
                IF NOT EXISTS (SELECT ID FROM ONEX.BATCH WHERE ID = @BATCH AND GOODS = @GOODS)
                BEGIN
                  THROW @ENO, 'Invalid item or batch !', 51;
                END;
                IF @ISITEM = 'Y'
                BEGIN
                  SET @ERROR = 'Can not select an Item\nmaintained in Serial Numbers !'; THROW @ENO, @ERROR, 51;
                END;
                SELECT @CONVERSION = CONVERSION, @MRP = MRP, @COST = COSTRATE, @SRATE = SRATEA FROM ONEX.BATCH WHERE ID = @BATCH;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Default Batch is missing !'; THROW @ENO, @ERROR, 51;
                END;
                
                /* Linked Account */
                SET @LACCOUNT = @SLACCOUNT;
                IF @LACCOUNT = 0 AND @GACCOUNT > 0
                BEGIN
                  SET @LACCOUNT = @GACCOUNT; 
                END;
                IF @LACCOUNT = 0
                BEGIN              
                  IF @ACCOUNTSET = 0 AND @MAINTAX > 0
                  BEGIN
                    SELECT @ACCOUNTSET = ACCOUNTSET FROM ONEX.MAINTAX WHERE ID = @MAINTAX;
                    SET @ACCOUNTSET = COALESCE(@ACCOUNTSET, 0);
                  END;
                  IF @ACCOUNTSET = 0
                  BEGIN                    
                    SELECT @ACCOUNTSET = INTEGERVALUE FROM ONEX.GOODSSETTING WHERE PROPERTY = 'AccountSet';
                    SET @ACCOUNTSET = COALESCE(@ACCOUNTSET, 0);
                  END;
                  IF @ACCOUNTSET = 0
                  BEGIN
                    SET @ACCOUNTSET = 1;
                  END;
                  IF @ACCOUNTSET > 0
                  BEGIN
                    SELECT @LACCOUNT = SUO FROM ONEX.ACCOUNTSET WHERE ID = @ACCOUNTSET;
                    SET @LACCOUNT = COALESCE(@LACCOUNT, 0);
                  END;
                  IF @LACCOUNT = 0
                  BEGIN
                    SET @ERROR = 'Sales Account is not linked to Item !'; THROW @ENO, @ERROR, 51;
                  END;
                END;

                /* Get Inventory */
                SELECT @INVENTORY = ID FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION;
                IF @@ROWCOUNT = 0
                BEGIN
                  INSERT INTO ONEX.INVENTORY (GOODS, BATCH, LOCATION, CONVERSION) OUTPUT INSERTED.ID, 0 INTO @T VALUES
                  (@GOODS, @BATCH, @LOCATION, @CONVERSION); SELECT @INVENTORY = ID FROM @T; DELETE FROM @T;
                END;

                /* Get Tax Rates */
                DELETE FROM @PREGST; DELETE FROM @GST;
                /* Select Taxes for the Line Item */
                INSERT INTO @PREGST
                SELECT T.ID AS TAXTYPE, T.SHORTNAME AS NAME, C.RATE, T.CESS, T.CESSTYPE,
                T.RATE AS CESSRATE, T.OUTACCOUNT, 0 AS TAX
                FROM ONEX.TAXTYPE AS T INNER JOIN ONEX.SUPPLYTYPETAXTYPE AS S ON S.TAXTYPE = T.ID
                LEFT OUTER JOIN (SELECT * FROM ONEX.COMPONENTTAX WHERE MAINTAX = @MAINTAX) AS C ON C.TAXTYPE = S.TAXTYPE
                WHERE S.SUPPLYTYPE = @SUPPLYTYPE AND S.OUTWARDS = 'Y';
                /* Configure TexTypes */
                UPDATE @PREGST SET RATE = CESSRATE WHERE CESS = 'Y' AND CESSTYPE = 'S';
                IF @CESS > 0
                BEGIN
                  UPDATE @PREGST SET RATE = @CESS WHERE CESS = 'Y' AND CESSTYPE = 'D';
                END;
                ELSE
                BEGIN
                  DELETE FROM @PREGST WHERE CESS = 'Y' AND CESSTYPE = 'D';
                END;
                IF @SPLCESS = 'N'
                BEGIN
                  DELETE FROM @PREGST WHERE CESS = 'Y' AND CESSTYPE = 'S';
                END;
                /* Build Applicable Taxes */
                INSERT INTO @GST SELECT ROW_NUMBER() OVER(ORDER BY TAXTYPE) AS SNO, * FROM @PREGST;

                /* Get Total Tax */
                SET @TAXRATE = 0;
                SELECT @TAXRATE = @TAXRATE + IIF(RATE IS NOT NULL, RATE, 0) FROM @GST; SET @TAXRATE = COALESCE(@TAXRATE, 0);

                /* Calculate Tax */
                SET @AMOUNT = 0; SET @TAXABLE = 0; SET @DELTA = 0; SET @TAXTOTAL = 0; SET @LNET = 0; SET @TOTALCOST = 0;
                IF @FREE = 'N'
                BEGIN
                  SET @AMOUNT = @QUANTITY * @RATE;
                  SET @TAXABLE = @AMOUNT - @DISCOUNT;
                  IF @TAXIN = 'Y'
                  BEGIN
                    SET @DELTA = (@TAXABLE * @TAXRATE) / (100 + @TAXRATE);
                    SET @DELTA = ROUND(@DELTA, @ROUND);
                    SET @TAXABLE = @TAXABLE - @DELTA;
                  END;
                  IF @TAXABLE < 0
                  BEGIN
                    SET @ERROR = 'Taxable is less than zero !'; THROW @ENO, @ERROR, 51;
                  END;

                  /* Each Tax */
                  SELECT @LCOUNT = COUNT(*) FROM @GST;
                  SET @LCOUNTER = 0;
                  WHILE @LCOUNTER < @LCOUNT
                  BEGIN
                    SET @LCOUNTER = @LCOUNTER + 1;
                    SET @TAXRATE = 0;
                    SELECT @TAXTYPE = TAXTYPE, @TAXRATE = RATE FROM @GST WHERE SNO = @LCOUNTER;
                    IF @TAXRATE > 0
                    BEGIN
                      SET @TAX = (@TAXABLE * @TAXRATE) / 100;
                      SET @TAX = ROUND(@TAX, @ROUND);
                      UPDATE @GST SET TAX = @TAX WHERE SNO = @LCOUNTER;
                      UPDATE @TAXTRANS SET TAX = TAX + @TAX WHERE TAXTYPE = @TAXTYPE;
                      SET @TAXTOTAL = @TAXTOTAL + @TAX;
                    END;
                  END;

                  /* Delta */
                  IF @TAXIN = 'Y'
                  BEGIN
                    SET @AMOUNT = @TAXABLE + @DISCOUNT;
                  END;
                  SET @TOTALCOST = @COST * @QUANTITY;
                END;
                ELSE
                BEGIN
                  SET @DISCOUNT = 0;
                END;

                /* Insert into INVTRANS */
                SET @ALTQUANTITY = 0; SET @UNITS = 0;
                    IF (@OFACTOR > 0 AND @OFACTOR != 1)
                    BEGIN
                        SET @ALTQUANTITY = FLOOR(@QUANTITY / @OFACTOR);
                        SET @UNITS = @QUANTITY - (@ALTQUANTITY * @OFACTOR);
                    END;

                SET @QUANTITY = @QUANTITY * IIF(@CONVERSION > 0, @CONVERSION, 1);
                SET @TAXED = IIF(@FREE = 'N', 'Y', 'N'); SET @MDISCOUNT = IIF(@DISCOUNT > 0, 'Y', 'N');
                SET @AMDPOSTED = IIF(@FREE = 'N', 'Y', 'N');SET @TAXPOSTED = IIF(@FREE = 'N', 'Y', 'N');
                SET @LNET = @TAXABLE + @TAXTOTAL;
                SET @TOTAL = @TOTAL + @LNET;

                INSERT INTO ONEX.INVTRANS (SNO, TRANS, GOODS, BATCH, INVENTORY, QUANTITY, APPLIEDRATE, TAXINCLUDED,
                FREE, AMOUNT, DISCOUNT, NDISCOUNT, TAXABLE, DPOSTED, NET, MAINTAX, FULLITC, MANUALDISCOUNT, TAXED, ACCOUNT,
                COSTRATE, OLDCOSTRATE, MRP, SRATE, AMDPOSTED, TAXPOSTED, COST, ALTQUANTITY, UNITS)
                OUTPUT INSERTED.ID, INSERTED.SNO INTO @T VALUES
                (@COUNTER, @NID, @GOODS, @BATCH, @INVENTORY, @QUANTITY, @RATE, @TAXIN,
                @FREE, @AMOUNT, @DISCOUNT, @DISCOUNT, @TAXABLE, @DISCOUNT, @LNET, @MAINTAX, 'N', @MDISCOUNT, @TAXED, @LACCOUNT,
                @COST, @COST, @MRP, @SRATE, @AMDPOSTED, @TAXPOSTED, @TOTALCOST, @ALTQUANTITY, @UNITS);
                SELECT @ITRANS = ID FROM @T; DELETE FROM @T;

                /* GSTTRANS */
                SELECT @LCOUNT = COUNT(*) FROM @GST;
                SET @LCOUNTER = 0;
                WHILE @LCOUNTER < @LCOUNT
                BEGIN
                  SET @LCOUNTER = @LCOUNTER + 1; SELECT @TAXTYPE = TAXTYPE, @TAXRATE = RATE, @TAX = TAX FROM @GST WHERE SNO = @LCOUNTER;
                  IF @TAX > 0
                  BEGIN
                    INSERT INTO @GSTTRANS (INVTRANS, TAXTYPE, RATE, TAXABLE, TAX) VALUES (@ITRANS, @TAXTYPE, @TAXRATE, @TAXABLE, @TAX)
                  END;
                END;

                /* Update GDBAL and INVENTORY.STOCK */
                SELECT @GDBAL = ID FROM ONEX.GDBAL WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION AND
                INVENTORY = @INVENTORY AND DATE = @DATE AND TYPE = 'T' AND SIDE = 'C';
                IF @@ROWCOUNT = 0
                BEGIN
                  INSERT INTO ONEX.GDBAL (GOODS, BATCH, LOCATION, INVENTORY, DATE, SIDE, SORTCOL) OUTPUT INSERTED.ID, 0 INTO @T VALUES
                  (@GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, 'C', ONEX.GETDATESORT(@DATE));
                  SELECT @GDBAL = ID FROM @T; DELETE FROM @T;
                END;
                UPDATE ONEX.GDBAL SET QUANTITY = QUANTITY + @QUANTITY, AMOUNT = AMOUNT + @AMOUNT WHERE ID = @GDBAL;
                UPDATE ONEX.INVENTORY SET STOCK = STOCK - @QUANTITY WHERE ID = @INVENTORY;

                /* Account */
                IF @AMOUNT > 0
                BEGIN
                  IF NOT EXISTS(SELECT ACCOUNT FROM @FINTRANS WHERE ACCOUNT = @LACCOUNT)
                  BEGIN
                    INSERT INTO @FINTRANS (ACCOUNT, TYPE, AUTOMATIC) VALUES (@LACCOUNT, 'I', 'N');
                  END;
                  UPDATE @FINTRANS SET CREDIT = CREDIT + @AMOUNT WHERE ACCOUNT = @LACCOUNT;
                END;
                IF @DISCOUNT > 0
                BEGIN
                  SET @DTOTAL = @DTOTAL + @DISCOUNT;
                END;
              END;
              /* End Count Counter */ 

              /* Discount Account */
              IF @DTOTAL > 0
              BEGIN
                INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE) VALUES (@DACCOUNT, @DTOTAL, 'O');
              END;

              /* GST Accounts */
              SELECT @COUNT = COUNT(*) FROM @TAXTRANS;
              SET @COUNTER = 0;
              WHILE @COUNTER < @COUNT
              BEGIN
                SET @COUNTER = @COUNTER + 1;
                SET @TACCOUNT = 0; SET @TAX = 0;
                SELECT @TACCOUNT = ACCOUNT, @TAX = TAX FROM @TAXTRANS WHERE SNO = @COUNTER;
                IF @TAX > 0
                BEGIN
                  INSERT INTO @FINTRANS (ACCOUNT, CREDIT, TYPE) VALUES (@TACCOUNT, @TAX, 'G');
                END;
              END;

              /* Round Off and Customer */
              SET @NET = ROUND(@TOTAL, 0);
              IF @NET <= 0
              BEGIN
                SET @ERROR = 'Invoice amount is less than or equal to zero !'; THROW @ENO, @ERROR, 51;
              END;
              SET @ROUNDOFF = @NET - @TOTAL;
              IF @ROUNDOFF != 0
              BEGIN
                IF @ROUNDOFF > 0
                BEGIN
                  INSERT INTO @FINTRANS (ACCOUNT, CREDIT, TYPE) VALUES (@RACCOUNT, @ROUNDOFF, 'R');
                END;
                ELSE
                BEGIN
                  SET @ROUNDOFF = ABS(@ROUNDOFF);
                  INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE) VALUES (@RACCOUNT, @ROUNDOFF, 'R');
                END;
              END;
              INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE, AUTOMATIC) VALUES (@ACCOUNT, @NET, 'P', 'N');

              /* Update Invoice Amount */
              UPDATE ONEX.TRANS SET AMOUNT = @NET WHERE ID = @NID;

              /* FINTRANS */
              SELECT ROW_NUMBER() OVER(ORDER BY ACCOUNT) AS COUNTER, * INTO #FINTRANS FROM @FINTRANS;
              INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, DATE, DATESORT, TRANSORT, NUMBER, TYPE, AUTOMATIC, ACCOUNT,
              DEBIT, CREDIT)
              SELECT @NID, @DOCUMENT, @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NUMBER, @NUMBER, TYPE, AUTOMATIC, ACCOUNT,
              DEBIT, CREDIT FROM #FINTRANS;
              SELECT @COUNT = COUNT(*) FROM #FINTRANS;
              IF @COUNT > 0
              BEGIN
                SET @COUNTER = 0;
                WHILE @COUNTER < @COUNT
                BEGIN
                  SET @COUNTER = @COUNTER + 1;
                  SELECT @LACCOUNT = ACCOUNT, @DEBIT = DEBIT, @CREDIT = CREDIT FROM #FINTRANS WHERE COUNTER = @COUNTER;
                  SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @LACCOUNT AND DATE = @DATE;
                  IF @@ROWCOUNT = 0
                  BEGIN
                    INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@LACCOUNT, @DATE);
                  END;
                  UPDATE ONEX.ADBAL SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT + @CREDIT WHERE ACCOUNT = @LACCOUNT AND DATE = @DATE;
                  SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @LACCOUNT AND FINYEAR = @FINYEAR;
                  IF @@ROWCOUNT = 0
                  BEGIN
                    INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@LACCOUNT, @FINYEAR);
                  END;
                  UPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT + @CREDIT WHERE ACCOUNT = @LACCOUNT AND FINYEAR = @FINYEAR;
                  UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @LACCOUNT;
                END;
              END;

              /* TAXTRANS */
              INSERT INTO ONEX.TAXTRANS (TRANS, TAXTYPE) SELECT @NID, TAXTYPE FROM @TAXTRANS;

              /* GSTTRANS */
              INSERT INTO ONEX.GSTTRANS (TRANS, INVTRANS, TAXTYPE, RATE, TAXABLE, TAX)
              SELECT @NID, INVTRANS, TAXTYPE, RATE, TAXABLE, TAX FROM @GSTTRANS;

              /* Sanity Check */
              SELECT @SUM = SUM(CREDIT - DEBIT) FROM ONEX.FINTRANS WHERE TRANS = @NID AND TYPE != 'P';
              IF @SUM != @NET
              BEGIN
                SET @ERROR = 'Debits are not equal to Credits !'; THROW @ENO, @ERROR, 51;
              END;

              COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
              IF @@TRANCOUNT > 0
              BEGIN
                ROLLBACK TRANSACTION;
              END;
              THROW;
            END CATCH;

            RETURN;";

            // The script text is returned for execution by the caller; it creates the procedure
            // and fails if one with this name already exists.
            return SQL;
        }
    }
}
