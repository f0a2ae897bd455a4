/*
 * Supplies the T-SQL text of a stored procedure that records one inventory document with its item
 * lines, taxes, card points, payments and ledger postings inside one serializable transaction. The
 * C# method only returns the script, and the caller runs it. The procedure first checks the
 * session, document kind, role, open financial year, till, points card, party, salesman and
 * billing state. It then takes a number from the series, writes the header rows and loops over the
 * item rows to work out tax, stock and line totals. Last, it posts ledger rows whose non-party
 * total must equal the net amount, or all work is rolled back.
 */
namespace Dorleno
{
    /// <summary>
    /// Holds SQL object definitions as plain strings, to be run against a database that has the
    /// ONEX schema.
    /// </summary>
    public static partial class OnlineSQL
    {
        /// <summary>
        /// Returns the same CREATE PROCEDURE text on every call, so running it against a database
        /// where that procedure already exists fails. The script accepts document kinds 4 to 17 and
        /// rejects 10 to 12. Kinds 4, 5, 6, 13 and 15 are inward and debit account 8 for discount
        /// instead of 4. Only kinds 9 and below touch stock and balances. Numbering example: prefix
        /// S, width 6, zero-fill Y and a stored suffix of 41 give a width of 5 for the digits and
        /// suffix 42, so the number is S00042. In edit mode the parent's number replaces it.
        /// </summary>
        public static string OlGenBoxNG()
        {
            // Line maths example: tax-inclusive rate 118 with quantity 1 and an 18 percent
            // combined rate gives a delta of 118 times 18 over 118, which is 18. That leaves a
            // taxable of 100 and a tax of 18, so the line net is 118 and no adjustment is needed.
            // A quantity of 10 with conversion 4 is stored as 2.5, truncated to three places.
            // Round-off example: a total of 100.4 rounds to a net of 100. The difference of -0.4
            // is debited to account 6 on outward documents. Any THROW, or any error under
            // XACT_ABORT, rolls back all inserts and rethrows the error.
            return """
            CREATE PROCEDURE ONEX.OLGENBOXNG (@OPERATOR INT, @SESSION INT, @PARENT INT, @DOCUMENT INT, @SUBDOCUMENT INT, 
            @LOCATION INT, @DATE DATETIME, @REVERSEDATE CHAR(8), @ACCOUNT INT, @SALESMAN INT, @ROUTE INT, @PEOPLE INT,
            @EMPLOYEE INT, @ROUND INT, @UNUMBER VARCHAR(20), @UNAME VARCHAR(50), @UADA VARCHAR(100), @UADB VARCHAR(100),
            @UCITY VARCHAR(50), @USTATE INT, @UPIN VARCHAR(10), @UMOBILE VARCHAR(50), @UTIN VARCHAR(20), @UPAN VARCHAR(20),
            @ODATE DATETIME, @ONUMBER VARCHAR(20), @TILLNO INT, @CARD INT, @POINTS DECIMAL(18,4), @REDEEMED DECIMAL(18,4),
            @RAMOUNT DECIMAL(18,4), @SAVINGS DECIMAL(18,4), @MPOSPAY INT, @PAYID VARCHAR(100), @DERIVE INT,
            @INVTRANS ONEX.OLGENBOXTYPE READONLY, @DRCR ONEX.DRCRTYPE READONLY,
            @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT) AS
            SET NOCOUNT ON;
            SET XACT_ABORT ON;
            /*For Financial Year*/
            DECLARE @FINYEAR INT = 0;
            /*For Transaction*/
            DECLARE @MODE CHAR(1) = 'N';
            DECLARE @TYPE CHAR(1) = 'R';
            DECLARE @TEMPID INT = 0; 
            DECLARE @TILLID INT = 0; 
            DECLARE @REDEEMACCOUNT INT = 0; 
            DECLARE @NUMBER VARCHAR(20) = ''; 
            /*For Subdocument*/
            DECLARE @ROFF CHAR(1) = 'Y'; 
            DECLARE @SERIES INT = 0; 
            DECLARE @SPLCESS CHAR(1) = 'N';
            /*For InOut*/
            DECLARE @INOUT CHAR(1) = 'O'; 
            DECLARE @GOODSINOUT CHAR(1) = 'O'; 
            DECLARE @UPDATE CHAR(1) = 'Y';
            /*For Series*/
            DECLARE @PREFIX VARCHAR(15) = ''; 
            DECLARE @ZERO CHAR(1);
            DECLARE @WIDTH INT;
            DECLARE @SUFFIX INT;
            /*For Accounts*/
            DECLARE @COUNTRY INT = 0; 
            DECLARE @STATE INT = 0; 
            DECLARE @SUPPLYTYPE INT = 2; 
            DECLARE @BILLTO INT = 0; 
            DECLARE @BILLSTATE INT = 0; 
            DECLARE @BILLCOUNTRY INT = 0; 
            DECLARE @BILL CHAR(1) = 'N'; 
            DECLARE @SUBACCOUNT CHAR(1) = 'N'; 
            DECLARE @CREDITPERIOD INT = 0;
            /*For Account Address*/
            DECLARE @REGISTERED CHAR(1) = 'N'; 
            DECLARE @TIN VARCHAR(20) = ''; 
            DECLARE @ADDRESSA VARCHAR(100) = ''; 
            DECLARE @ADDRESSB VARCHAR(100) = ''; 
            DECLARE @CITY VARCHAR(100) = ''; 
            DECLARE @STATENAME VARCHAR(50) = ''; 
            DECLARE @PIN VARCHAR(10) = ''; 
            DECLARE @PAN VARCHAR(20) = ''; 
            DECLARE @MOBILE VARCHAR(50) = '';
            DECLARE @GSTED CHAR(1) = 'Y';
            /*For Lines*/
            DECLARE @COUNT INT = 0; 
            DECLARE @COUNTER INT = 0; 
            DECLARE @GOODS INT = 0; 
            DECLARE @BATCH INT = 0; 
            DECLARE @FREE CHAR(1) = 'N'; 
            DECLARE @QUANTITY DECIMAL(18,4) = 0; 
            DECLARE @DQUANTITY DECIMAL(18,4) = 0; 
            DECLARE @RATE DECIMAL(18,4) = 0; 
            DECLARE @DISCOUNT DECIMAL(18,4) = 0; 
            DECLARE @DPERCENT DECIMAL(18,4) = 0;
            /*For Goods*/
            DECLARE @ISBATCH CHAR(1) = 'N'; 
            DECLARE @ISITEM CHAR(1) = 'N'; 
            DECLARE @TAXIN CHAR(1) = 'N'; 
            DECLARE @MAINTAX INT = 0; 
            DECLARE @DEFBATCH INT = 0; 
            DECLARE @CESS DECIMAL(18,4) = 0; 
            DECLARE @LACCOUNT INT = 0; 
            DECLARE @SLACCOUNT INT = 0; 
            DECLARE @GACCOUNT INT = 0; 
            DECLARE @DACCOUNT INT = 4; 
            DECLARE @RACCOUNT INT = 6; 
            DECLARE @TACCOUNT INT = 0; 
            DECLARE @ACCOUNTSET INT = 0; 
            DECLARE @CONVERSION DECIMAL(18,4) = 0; 
            DECLARE @INVENTORY INT = 0; 
            DECLARE @AMOUNT DECIMAL(18,4) = 0; 
            DECLARE @TAXABLE DECIMAL(18,4) = 0; 
            DECLARE @DELTA DECIMAL(18,4) = 0;
            /*For GST*/
            DECLARE @TAXRATE DECIMAL(18,4) = 0; 
            DECLARE @TAXTYPE INT = 0; 
            DECLARE @TAX DECIMAL(18,4) = 0;
            /*For Other IDs*/
            DECLARE @US INT = 0; 
            DECLARE @UTYPE CHAR(1) = '';
            DECLARE @BARCODE VARCHAR(50) = '';
            DECLARE @BATCHNUMBER VARCHAR(30) = '';
            DECLARE @NARRATION VARCHAR(50) = '';
            DECLARE @LOCKED CHAR(1) = 'Y';
            /*For Inventory Rows*/
            DECLARE @PRETAXTRANS TABLE (TAXTYPE INT, NAME VARCHAR(10), CESS CHAR(1), CESSTYPE CHAR(1), ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @TAXTRANS TABLE (SNO INT, TAXTYPE INT, NAME VARCHAR(10), CESS CHAR(1), CESSTYPE CHAR(1), ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @PREGST TABLE (TAXTYPE INT, NAME VARCHAR(10), RATE DECIMAL(18,4) DEFAULT 0, CESS CHAR(1), CESSTYPE CHAR(1), CESSRATE DECIMAL(18,4) DEFAULT 0, ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @GST TABLE (SNO INT, TAXTYPE INT, NAME VARCHAR(10), RATE DECIMAL(18,4) DEFAULT 0, CESS CHAR(1), CESSTYPE CHAR(1), CESSRATE DECIMAL(18,4) DEFAULT 0, ACCOUNT INT, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @GSTTRANS TABLE (INVTRANS INT, TAXTYPE INT, RATE DECIMAL(18,4) DEFAULT 0, TAXABLE DECIMAL(18,4) DEFAULT 0, TAX DECIMAL(18,4) DEFAULT 0);
            DECLARE @FINTRANS TABLE (ACCOUNT INT, TYPE CHAR(1) DEFAULT 'G', AUTOMATIC CHAR(1) DEFAULT 'Y',
            DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0,
            COUPON INT DEFAULT 0, SERIES VARCHAR(50) DEFAULT '', POSPAY INT DEFAULT 0);
            /*For Inventory Summations*/
            DECLARE @LCOUNT INT = 0;
            DECLARE @LCOUNTER INT = 0;
            DECLARE @TAXED CHAR(1) = 'Y';
            DECLARE @MDISCOUNT CHAR(1) = 'N';
            DECLARE @AMDPOSTED CHAR(1) = 'Y';
            DECLARE @TAXPOSTED CHAR(1) = 'Y';
            DECLARE @MRP DECIMAL(18,4) = 0; 
            DECLARE @COST DECIMAL(18,4) = 0; 
            DECLARE @SRATE DECIMAL(18,4) = 0;
            DECLARE @LNET DECIMAL(18,4) = 0; 
            DECLARE @DLNET DECIMAL(18,4) = 0;
            DECLARE @TOTALCOST DECIMAL(18,4) = 0; 
            DECLARE @NET DECIMAL(18,4) = 0;
            DECLARE @TAXTOTAL DECIMAL(18,4) = 0; 
            DECLARE @DTOTAL DECIMAL(18,4) = 0; 
            DECLARE @TOTAL DECIMAL(18,4) = 0; 
            DECLARE @SUM DECIMAL(18,4) = 0;
            DECLARE @GDBAL INT = 0; 
            DECLARE @ITRANS INT = 0; 
            DECLARE @ROUNDOFF DECIMAL(18,4) = 0;
            DECLARE @DEBIT DECIMAL(18,4) = 0;
            DECLARE @CREDIT DECIMAL(18,4) = 0; 
            DECLARE @LAMOUNT DECIMAL(18,4) = 0;
            DECLARE @ALTQUANTITY DECIMAL(18,4) = 0; 
            DECLARE @UNITS DECIMAL(18,4) = 0; 
            DECLARE @OFACTOR DECIMAL(18,4) = 0;
            DECLARE @DELTAVALUE DECIMAL(18,4) = 0;
            /*For Output of Insert*/
            DECLARE @T TABLE (ID INT, SNO INT);
            DECLARE @LID INT = 0; 
            DECLARE @PID INT = 0; 
            DECLARE @HID INT = 0;
            DECLARE @DELETEROWS CHAR(1) = 'Y';
            DECLARE @MAXPAY INT = 0;
            /*For POS*/
            DECLARE @DCACCOUNT INT = 0; 
            DECLARE @DCDEBIT DECIMAL(18,4) = 0; 
            DECLARE @DCCREDIT DECIMAL(18,4) = 0;
            DECLARE @COUPON INT = 0; 
            DECLARE @CSERIES VARCHAR(50) = '';
            DECLARE @POSPAY INT = 0;
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            SET @NID = 0;
            SET @NNUMBER = '';
            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY
              BEGIN TRANSACTION;
              EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
              /*<Check Document>*/
              SET @INOUT = 'O';
              SET @GOODSINOUT = 'O';
              SET @UPDATE = 'Y';
              SET @ERROR = 'Invalid Document type !';
              IF @DOCUMENT >= 4 AND @DOCUMENT <= 17
              BEGIN
                IF @DOCUMENT >= 10 AND @DOCUMENT <= 12
                BEGIN
                  THROW @ENO, @ERROR, 51;
                END;
                IF @DOCUMENT = 4 OR @DOCUMENT = 5 OR @DOCUMENT = 6 OR @DOCUMENT = 13 OR @DOCUMENT = 15
                BEGIN
                  SET @INOUT = 'I';
                END;
                IF @DOCUMENT = 4 OR @DOCUMENT = 6 OR @DOCUMENT = 9 OR @DOCUMENT = 13 OR @DOCUMENT = 15
                BEGIN
                  SET @GOODSINOUT = 'I';
                END;
                SET @UPDATE = IIF(@DOCUMENT <= 9, 'Y', 'N');
              END
              ELSE
              BEGIN
                THROW @ENO, @ERROR, 51;
              END;
              IF @INOUT = 'I'
              BEGIN
                SET @DACCOUNT = 8;
              END;
              /*</Check Document>*/
              
              /*<Subdocument Role>*/
              IF ONEX.ISVALIDROLE(@OPERATOR, @SUBDOCUMENT) = 'N'
              BEGIN
                THROW @ENO, 'Access denied (Role) !', 51;
              END;
              /*</Subdocument Role>*/
            
              /*<Check Financial Year validity>*/
              SELECT @FINYEAR = ID FROM ONEX.FINYEAR WHERE STARTDATE <= @DATE AND ENDDATE >= @DATE AND LOCKED = 'N';
              SET @FINYEAR = COALESCE(@FINYEAR, 0);
              IF @FINYEAR = 0
              BEGIN
                SET @ERROR = 'Document date is not within
            any available financial year or it is locked !';
                THROW @ENO, @ERROR, 51;
              END;
              /*</Check Financial Year validity>*/
              
              /*<Validate Transaction>*/
              SET @MODE = IIF(@PARENT > 0 , 'E', 'N');
              EXEC ONEX.VALIDATETRANS @DOCUMENT, @MODE, @PARENT, 'R', @TYPE, 'N', @FINYEAR, @DATE, 'X', 'N', 0;
              /*</Validate Transaction>*/
              
              /*<Validate Derive>*/
              IF @DERIVE > 0
              BEGIN
                EXEC ONEX.VALIDATEDERIVE @DERIVE, @DOCUMENT
              END;
              /*</Validate Derive>*/
            
              /*<Read Country>*/
              SELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId';
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Could not identify Country !';
                THROW @ENO, @ERROR, 51;
              END;
              /*</Read Country>*/
              
              /*<POS>*/
              /*<Validate Till>*/
              IF @TILLNO <= 0
              BEGIN
                SET @TILLID = 9999;
              END 
              
              IF @TILLID != 9999
              BEGIN
                SELECT @TILLID = ID FROM ONEX.TILL WHERE NUMBER = @TILLNO AND LOCATION = @LOCATION AND OPERATOR = @OPERATOR AND ACTIVE = 'Y';
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Invalid Till number !';
                  THROW @ENO, @ERROR, 51;
                END;
              END;
              /*</Validate Till>*/
              
              /*<Validate Card>*/
              IF @CARD < 0 OR @POINTS < 0 OR @REDEEMED < 0 OR @RAMOUNT < 0
              BEGIN
                SET @ERROR = 'Invalid points or its redemption !';
                THROW @ENO, @ERROR, 51;
              END;
            
              IF @CARD > 0
              BEGIN
                IF @DOCUMENT < 7 OR @DOCUMENT > 9
                BEGIN
                  SET @ERROR = 'Can not add or redeem points using this document !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                SELECT @TEMPID = PEOPLE FROM ONEX.CARDHOLDER WHERE ID = @CARD;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Invalid Points Card !';
                  THROW @ENO, @ERROR, 51;
                END;
                SET @TEMPID = COALESCE(@TEMPID, 0);
                
                IF @TEMPID > 0
                BEGIN
                 IF @TEMPID != @PEOPLE
                 BEGIN
                    SET @ERROR = 'Select a valid Customer or Vendor !';
                    THROW @ENO, @ERROR, 51;
                 END;
                 
                 SET @TEMPID = 0;
                 SELECT @TEMPID = ACCOUNT FROM ONEX.PEOPLE WHERE ID = @PEOPLE;
                 IF @@ROWCOUNT = 0
                 BEGIN
                    SET @ERROR = 'Invalid Customer or Vendor !';
                    THROW @ENO, @ERROR, 51;
                 END;
                 SET @TEMPID = COALESCE(@TEMPID, 0);
                
                 IF @TEMPID > 0
                 BEGIN
                  IF @TEMPID != @ACCOUNT
                  BEGIN
                     SET @ERROR = 'Select a valid Customer or Vendor !';
                     THROW @ENO, @ERROR, 51;
                  END;
                 END;
                END;
              END
              ELSE
              BEGIN
                IF @POINTS > 0 OR @REDEEMED > 0 OR @RAMOUNT > 0
                BEGIN
                  SET @ERROR = 'Provide a valid Ponts Card to add or redeem points !';
                  THROW @ENO, @ERROR, 51;
                END;
              END;
            
              IF @REDEEMED > 0
              BEGIN
                IF @RAMOUNT = 0
                BEGIN
                  SET @ERROR = 'Please provide redeemed amount !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                SELECT @REDEEMACCOUNT = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Redeem';
                SET @REDEEMACCOUNT = COALESCE(@REDEEMACCOUNT, 0);
                IF @REDEEMACCOUNT = 0
                BEGIN
                  SET @ERROR = 'Redeem expense account is not found !';
                  THROW @ENO, @ERROR, 51;
                END;
              END
              ELSE
              BEGIN
                IF @RAMOUNT > 0
                BEGIN
                  SET @ERROR = 'Please provide redeemed points !';
                  THROW @ENO, @ERROR, 51;
                END;
              END;
              /*</Validate Card>*/
              /*</POS>*/
              
              /*<Other Validation>*/
              SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT AND TYPE IN ('C', 'O');
              IF @@ROWCOUNT = 0
              BEGIN
                THROW @ENO, 'Can not select this Customer !', 51;
              END;
              
              SELECT NAME FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT AND DOCUMENT = @DOCUMENT;
              IF @@ROWCOUNT = 0
              BEGIN
                THROW @ENO, 'Selected Sub-Document is not available now !', 51;
              END;
              
              IF @ROUTE > 0
              BEGIN
                SELECT ID FROM ONEX.ROUTE WHERE ID = @ROUTE;
                IF @@ROWCOUNT = 0
                BEGIN
                  THROW @ENO, 'Selected Route or Area is not available now !', 51;
                END;
              END;
              
              IF @EMPLOYEE > 0
              BEGIN
                SELECT * FROM ONEX.EMPLOYEE WHERE ID = @EMPLOYEE;
                IF @@ROWCOUNT = 0
                BEGIN
                  THROW @ENO, 'Selected Employee is not available now !', 51;
                END;
              END;
            
              /*Salesman and Sales Order*/
              SELECT @US = SALESMAN, @UTYPE = USERTYPE FROM ONEX.OPERATOR WHERE ID = @OPERATOR;
              SET @US = COALESCE(@US, 0);
              SET @UTYPE = COALESCE(@UTYPE, '');
              IF @UTYPE = 'S'
              BEGIN
                IF @US > 0
                BEGIN
                  SET @SALESMAN = @US;
                END
                ELSE
                BEGIN
                  THROW @ENO, 'Current user is not linked to a Salesman !', 51;
                END;
              END;
              IF @SALESMAN > 0
              BEGIN
                SELECT ID FROM ONEX.SALESMAN WHERE ID = @SALESMAN;
                IF @@ROWCOUNT = 0
                BEGIN
                  THROW @ENO, 'Selected Salesman is not available now !', 51;
                END;
              END;
              /*Salesman and Sales Order*/
            
              /*Bill and Country*/
              SELECT @BILL = BILLWISE, @CREDITPERIOD = CREDITPERIOD, @BILLCOUNTRY = COUNTRY, @SUBACCOUNT = SUBACCOUNT
              FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ACCOUNT;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Customer does not exist !';
                THROW @ENO, @ERROR, 51;
              END;
            
              IF @SUBACCOUNT = 'Y' AND @PEOPLE = 0
              BEGIN
                SET @ERROR = 'Select the Customer or Vendor !';
                THROW @ENO, @ERROR, 51;
              END;
              
              IF @PEOPLE > 0
              BEGIN
                IF @SUBACCOUNT = 'N'
                BEGIN
                  SELECT @BILLTO = POSADDRESS FROM ONEX.PEOPLE WHERE ID = @PEOPLE AND ACCOUNT = 0;
                  IF @@ROWCOUNT = 0
                  BEGIN
                    THROW @ENO, 'Selected Customer or Vendor is invalid !', 51;
                  END;
                END
                ELSE
                BEGIN
                  SELECT @BILLTO = POSADDRESS FROM ONEX.PEOPLE WHERE ID = @PEOPLE AND ACCOUNT = @ACCOUNT;
                  IF @@ROWCOUNT = 0
                  BEGIN
                    THROW @ENO, 'Selected Customer or Vendor is invalid !', 51;
                  END;
                END;
                
                SET @BILLTO = COALESCE(@BILLTO, 0);
              END;
            
              IF @BILLCOUNTRY != @COUNTRY
              BEGIN
                SET @ERROR = 'Can not select a Foreign Customer !';
                THROW @ENO, @ERROR, 51;
              END;
              
              /*Read State*/
              SELECT @STATE = STATE FROM ONEX.LOCATION WHERE ID = @LOCATION;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Location is missing !';
                THROW @ENO, @ERROR, 51;
              END;
              
              /*Bill To*/
              IF @BILLTO = 0
              BEGIN
                SELECT TOP(1) @BILLTO = ID FROM ONEX.POSADDRESS WHERE ACCOUNT = @ACCOUNT;
                SET @BILLTO = COALESCE(@BILLTO, 0);
              END;
              
              IF @BILLTO > 0
              BEGIN
                SELECT @BILLSTATE = STATE, @ADDRESSA = ADDRESSA, @ADDRESSB = ADDRESSB, @CITY = CITY, @PIN = PIN, @PAN = PAN,
                @MOBILE = MOBILE, @REGISTERED = REGISTERED, @TIN = TIN FROM ONEX.POSADDRESS WHERE ID = @BILLTO;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Customer Address is missing !';
                  THROW @ENO, @ERROR, 51;
                END;
              END
              ELSE
              BEGIN
                SET @ADDRESSA = @UADA;
                SET @ADDRESSB = @UADB;
                SET @CITY = @UCITY;
                SET @PIN = @UPIN;
                SET @MOBILE = @UMOBILE;
                SET @TIN = @UTIN;
                SET @TIN = LTRIM(RTRIM(@TIN));
                IF LEN(@TIN) > 0
                BEGIN
                  SET @REGISTERED = 'Y';
                END;
                SET @PAN = @UPAN;
                
                IF @USTATE > 0
                BEGIN
                  SET @BILLSTATE = @USTATE;
                END
                ELSE
                BEGIN
                  SET @BILLSTATE = @STATE;
                END;
              END;
              
              IF @BILLSTATE != @STATE
              BEGIN
                SET @SUPPLYTYPE = 1;
              END;
              SELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @BILLSTATE;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'State (Province) is missing !';
                THROW @ENO, @ERROR, 51;
              END;
              /*Bill To*/
              /*</Other Validation>*/
              
              /*<Read Subdocument>*/
              SELECT @SERIES = SERIES, @SPLCESS = SPLCESS, @SLACCOUNT = LINKACCOUNT, @ROFF = ROUNDOFF, @GSTED = TAXABLE
              FROM ONEX.SUBDOCUMENT WHERE ID = @SUBDOCUMENT;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Subdocument is missing !';
                THROW @ENO, @ERROR, 51;
              END;
              SET @SERIES = COALESCE(@SERIES, 0);
              /*</Read Subdocument>*/
            
              /*<Get Tax Types>*/
              INSERT INTO @PRETAXTRANS
              SELECT T.ID AS TAXTYPE, T.SHORTNAME AS NAME, T.CESS, T.CESSTYPE, T.OUTACCOUNT, 0 AS TAX
              FROM ONEX.TAXTYPE AS T INNER JOIN ONEX.SUPPLYTYPETAXTYPE AS S ON S.TAXTYPE = T.ID
              WHERE S.SUPPLYTYPE = @SUPPLYTYPE AND
              IIF(@INOUT = 'O', IIF(S.OUTWARDS = 'Y', 'Y', 'N'), IIF(S.INWARDS = 'Y', 'Y', 'N')) = 'Y';
              IF @SPLCESS = 'N'
              BEGIN
               DELETE FROM @PRETAXTRANS WHERE CESS = 'Y' AND CESSTYPE = 'S';
              END;
              INSERT INTO @TAXTRANS SELECT ROW_NUMBER() OVER(ORDER BY TAXTYPE) AS SNO, * FROM @PRETAXTRANS;
              /*</Get Tax Types>*/
              
              /*<Get Number>*/
              SET @UNUMBER = LTRIM(RTRIM(@UNUMBER));
              IF @MODE != 'E' AND LEN(@UNUMBER) = 0 AND @SERIES > 0
              BEGIN
                SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Document Number Series is not available now !';
                  THROW @ENO, @ERROR, 51;
                END;
                SET @WIDTH = @WIDTH - LEN(@PREFIX);
                IF @WIDTH <= 0
                BEGIN
                  SET @ERROR = 'Document Number width is not sufficient !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;
                IF @@ROWCOUNT = 0
                BEGIN
                  INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR);
                  SET @SUFFIX = 0;
                END;
                SET @SUFFIX = @SUFFIX + 1;
                UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;
                
                SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX)));
                IF LEN(@NUMBER) > @WIDTH
                BEGIN
                  SET @ERROR = 'Document Number width is not sufficient !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                SET @NUMBER = @PREFIX + 
                IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER;
                SET @NUMBER = LTRIM(RTRIM(@NUMBER));
                SET @NNUMBER = @NUMBER;
              END
              ELSE
              BEGIN
                SET @NUMBER = @UNUMBER;
                SET @NNUMBER = @UNUMBER;
              END;
              /*</Get Number>*/
              
              /*<Till Lock>*/
              SET @LOCKED = ONEX.ISPOSLOCK();
              /*</Till Lock>*/
              
              /*<Add TRANS>*/
              INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE,
              DATESORT, TRANSORT, REVERSEDATE,
              NUMBER, BALANCE, GOODSINOUT, TIMESTAMP, TAXABLE, TAXPOST)
              OUTPUT INSERTED.ID, 0 INTO @T VALUES
              (@DOCUMENT, @SUBDOCUMENT, @TYPE, @LOCATION, @TILLID, @FINYEAR, @DATE,
              ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE,
              @NUMBER, @UPDATE, @GOODSINOUT, ONEX.TOLOCALDATETIME(GETDATE()), @GSTED, @GSTED);
              SELECT @NID = ID FROM @T;
              DELETE FROM @T;
              UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID;
              
              IF @MODE = 'E'
              BEGIN
                SELECT @HID = HID, @PID = PID, @LID = LID, @NUMBER = NUMBER, @NNUMBER = NUMBER FROM ONEX.TRANS WHERE ID = @PARENT;
                UPDATE ONEX.TRANS SET HID = @HID, PID = @PID, LID = @LID, NUMBER = @NUMBER, 
                TRANSORT = ONEX.GETDATESORT(@DATE) + @NUMBER WHERE ID = @NID;
                UPDATE ONEX.TRANSCOMM SET TRANS = @NID WHERE TRANS = @PARENT;
                
                /*<Audit Trail>*/
                IF @MODE = 'E' AND @DOCUMENT <= 11
                BEGIN
                  SET @DELETEROWS = 'N';
                  UPDATE ONEX.TRANS SET NEXTTRANS = @NID WHERE ID = @PARENT;
                  UPDATE ONEX.TRANS SET PREVTRANS = @PARENT WHERE ID = @NID;
                  UPDATE ONEX.TRANSINFO SET DSESSION = @SESSION WHERE TRANS = @PARENT;
                  UPDATE ONEX.TRANSINFO SET DELDATE = ONEX.TOLOCALDATETIME(GETDATE()) WHERE TRANS = @PARENT;
                  UPDATE ONEX.FINTRANS SET TRANSTYPE = 'D' WHERE TRANS = @PARENT;
                END;
                /*</Audit Trail>*/
                
                EXEC ONEX.DELETEGENBOXCORE @PARENT, @DELETEROWS, 'N', 'X';
                IF @DELETEROWS = 'N'
                BEGIN
                  UPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @PARENT;
                END;
              END;
              /*</Add TRANS>*/
              
              /*<Update TRANS>*/
              UPDATE ONEX.TRANS SET SUPPLYTYPE = @SUPPLYTYPE, ACCOUNT = @ACCOUNT, SALESMAN = @SALESMAN, ROUTE = @ROUTE,
              PEOPLE = @PEOPLE, EMPLOYEE = @EMPLOYEE,
              PRICECATEGORY = 1, INOUT = @INOUT, REGISTERED = @REGISTERED, TIN = @TIN, STATE = @BILLSTATE,
              COUNTRY = @BILLCOUNTRY, BILLTO = @BILLTO, BILL = @BILL, CREDITPERIOD = @CREDITPERIOD, OPER = @OPERATOR,
              NAME = @UNAME, CARDHOLDER = @CARD, LOCKED = @LOCKED WHERE ID = @NID;
              /*</Update TRANS>*/
              
              /*<Add TRANSINFO>*/
              INSERT INTO ONEX.TRANSINFO (TRANS, ADDRESSA, ADDRESSB, CITY, STATENAME, PIN, PAN, PHONE,
              CSESSION, SHIPSTATE, SHIPCOUNTRY, SHIPMETHOD, VEHICLETYPE, OINVDATE, OINVNUMBER,
              POINTS, REDEEMED, SAVINGS, PAYID)
              VALUES
              (@NID, @ADDRESSA, @ADDRESSB, @CITY, @STATENAME, @PIN, @PAN, @MOBILE,
              @SESSION, @BILLSTATE, @BILLCOUNTRY, 1, 1, @ODATE, @ONUMBER,
              @POINTS, @REDEEMED, @SAVINGS, @PAYID);
              /*</Add TRANSINFO>*/
              
              /*<INVTRANS>*/
              SELECT @COUNT = COUNT(*) FROM @INVTRANS;
              SET @COUNTER = 0;
              WHILE @COUNTER < @COUNT
              BEGIN
                SET @COUNTER = @COUNTER + 1;
            
                /*<Get Values>*/
                SELECT @GOODS = GOODS, @BARCODE = BARCODE, @BATCH = BATCH, @BATCHNUMBER = BATCHNUMBER, @DQUANTITY = QUANTITY,
                @FREE = FREE, @RATE = RATE, @DISCOUNT = DISCOUNT, @NARRATION = NARRATION FROM @INVTRANS WHERE SNO = @COUNTER;
                
                IF @GOODS = 0 AND LEN(LTRIM(RTRIM(@BARCODE))) > 0
                BEGIN
                  SELECT @GOODS = ID FROM ONEX.GOODS WHERE CODE = @BARCODE;
                  SET @GOODS = COALESCE(@GOODS, 0);
                  IF @GOODS = 0
                  BEGIN
                    SELECT @GOODS = GOODS FROM ONEX.BARCODE WHERE CODE = @BARCODE;
                    SET @GOODS = COALESCE(@GOODS, 0);
                  END;
                END;
                IF @GOODS = 0
                BEGIN
                THROW @ENO, 'Invalid item !', 51;
                END;
                
                IF @BATCH = 0 AND LEN(LTRIM(RTRIM(@BATCHNUMBER))) > 0
                BEGIN
                  SELECT @BATCH = ID FROM ONEX.BATCH WHERE NAME = @BATCHNUMBER AND GOODS = @GOODS;
                  SET @BATCH = COALESCE(@BATCH, 0);
                END;
                    
                SELECT @ISBATCH = BATCH, @ISITEM = ITEM, @TAXIN = TAXINCLUDED, @MAINTAX = MAINTAX, @CESS = CESS, @DEFBATCH = DEFBATCH,
                @GACCOUNT = ACCOUNT, @ACCOUNTSET = ACCOUNTSET, @OFACTOR = OFACTOR FROM ONEX.GOODS WHERE ID = @GOODS;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Item is missing !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                SET @TAXIN = IIF(@DOCUMENT NOT IN (7, 8, 9, 14, 16, 17), 'N', @TAXIN);
                IF @ISBATCH = 'N'
                BEGIN
                 SET @BATCH = @DEFBATCH;
                END;
                IF @BATCH = 0
                BEGIN
                 THROW @ENO, 'Invalid batch !', 51;
                END;
                IF NOT EXISTS (SELECT ID FROM ONEX.BATCH WHERE ID = @BATCH AND GOODS = @GOODS)
                BEGIN
                  THROW @ENO, 'Invalid item or batch !', 51;
                END;
                IF @DOCUMENT < 15 AND @ISITEM = 'Y'
                BEGIN
                  SET @ERROR = 'Can not select an item
            maintained in Serial Numbers !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                SELECT @CONVERSION = CONVERSION, @MRP = MRP, @COST = COSTRATE, @SRATE = SRATEA FROM ONEX.BATCH WHERE ID = @BATCH;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Item Batch is missing !';
                  THROW @ENO, @ERROR, 51;
                END;
                /*</Get Values>*/
                
                /*<Quantity in Primary Unit>*/
                SET @QUANTITY = @DQUANTITY;
                IF @CONVERSION != 0 AND @CONVERSION != 1
                BEGIN
                  SET @QUANTITY = @DQUANTITY / @CONVERSION;
                  SET @QUANTITY = ROUND(@QUANTITY, 3, 1);
                END;
                /*</Quantity in Primary Unit>*/
                
                /*<Linked Account>*/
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
                  END
                  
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
                    IF @DOCUMENT = 4 OR @DOCUMENT = 13 OR @DOCUMENT = 15
                    BEGIN
                      SELECT @LACCOUNT = SUI FROM ONEX.ACCOUNTSET WHERE ID = @ACCOUNTSET;
                    END;
                      
                    IF @DOCUMENT = 7 OR @DOCUMENT = 14 OR @DOCUMENT = 16 OR @DOCUMENT = 17
                    BEGIN
                      SELECT @LACCOUNT = SUO FROM ONEX.ACCOUNTSET WHERE ID = @ACCOUNTSET;
                    END;
                    
                    IF @DOCUMENT = 5
                    BEGIN
                      SELECT @LACCOUNT = DNI FROM ONEX.ACCOUNTSET WHERE ID = @ACCOUNTSET;
                    END;
                    
                    IF @DOCUMENT = 6
                    BEGIN
                      SELECT @LACCOUNT = CNI FROM ONEX.ACCOUNTSET WHERE ID = @ACCOUNTSET;
                    END;
                    
                    IF @DOCUMENT = 8
                    BEGIN
                      SELECT @LACCOUNT = DNO FROM ONEX.ACCOUNTSET WHERE ID = @ACCOUNTSET;
                    END;
                    
                    IF @DOCUMENT = 9
                    BEGIN
                      SELECT @LACCOUNT = CNO FROM ONEX.ACCOUNTSET WHERE ID = @ACCOUNTSET;
                    END;
                    
                    SET @LACCOUNT = COALESCE(@LACCOUNT, 0);
                  END
                  
                  IF @LACCOUNT = 0
                  BEGIN
                    SET @ERROR = 'Sales Account is not linked to Item !';
                    THROW @ENO, @ERROR, 51;
                  END;
                END;
                /*</Linked Account>*/
                
                /*<Get Inventory>*/
                SELECT @INVENTORY = ID FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION;
                IF @@ROWCOUNT = 0
                BEGIN
                  INSERT INTO ONEX.INVENTORY (GOODS, BATCH, LOCATION, CONVERSION) OUTPUT INSERTED.ID, 0 INTO @T VALUES
                  (@GOODS, @BATCH, @LOCATION, @CONVERSION);
                  SELECT @INVENTORY = ID FROM @T;
                  DELETE FROM @T;
                END;
                /*</Get Inventory>*/
                
            
                /*<Select Taxes for the Line Item>*/
                DELETE FROM @PREGST;
                DELETE FROM @GST;
                INSERT INTO @PREGST
                SELECT T.ID AS TAXTYPE, T.SHORTNAME AS NAME, C.RATE, T.CESS, T.CESSTYPE, 
                T.RATE AS CESSRATE, T.OUTACCOUNT, 0 AS TAX
                FROM ONEX.TAXTYPE AS T INNER JOIN ONEX.SUPPLYTYPETAXTYPE AS S ON S.TAXTYPE = T.ID
                LEFT OUTER JOIN (SELECT * FROM ONEX.COMPONENTTAX WHERE MAINTAX = @MAINTAX) AS C ON C.TAXTYPE = S.TAXTYPE
                WHERE S.SUPPLYTYPE = @SUPPLYTYPE AND
                IIF(@INOUT = 'O', IIF(S.OUTWARDS = 'Y', 'Y', 'N'), IIF(S.INWARDS = 'Y', 'Y', 'N')) = 'Y';
                
                /*<Configure Taxtypes>*/
                UPDATE @PREGST SET RATE = CESSRATE WHERE CESS = 'Y' AND CESSTYPE = 'S';
                IF @CESS > 0
                BEGIN
                  UPDATE @PREGST SET RATE = @CESS WHERE CESS = 'Y' AND CESSTYPE = 'D';
                END
                ELSE
                BEGIN
                  DELETE FROM @PREGST WHERE CESS = 'Y' AND CESSTYPE = 'D';
                END;
                IF @SPLCESS = 'N'
                BEGIN
                  DELETE FROM @PREGST WHERE CESS = 'Y' AND CESSTYPE = 'S';
                END;
                /*</Configure Taxtypes>*/
                
                /*Build Applicable Taxes*/
                INSERT INTO @GST SELECT ROW_NUMBER() OVER(ORDER BY TAXTYPE) AS SNO, * FROM @PREGST;
                /*</Select Taxes for the Line Item>*/
                
                /*<Get Total Tax>*/
                SET @TAXRATE = 0;
                SELECT @TAXRATE = @TAXRATE + IIF(RATE IS NOT NULL, RATE, 0) FROM @GST;
                SET @TAXRATE = COALESCE(@TAXRATE, 0);
                /*</Get Total Tax>*/
                
                /*<Calculate Tax>*/
                SET @AMOUNT = 0;
                SET @TAXABLE = 0;
                SET @DELTA = 0;
                SET @TAXTOTAL = 0;
                SET @LNET = 0;
                SET @DLNET = 0;
                SET @TOTALCOST = 0;
                
                IF @FREE = 'N'
                BEGIN
                  SET @AMOUNT = @QUANTITY * @RATE;
                  SET @AMOUNT = ROUND(@AMOUNT, @ROUND, 1);
                  SET @TAXABLE = @AMOUNT - @DISCOUNT;
                  
                  IF @TAXIN = 'Y'
                  BEGIN
                    SET @DLNET = @TAXABLE;
                    SET @DELTA = (@TAXABLE * @TAXRATE) / (100 + @TAXRATE);
                    SET @DELTA = ROUND(@DELTA, @ROUND, 1);
                    SET @TAXABLE = @TAXABLE - @DELTA;
                  END;
                  
                  IF @TAXABLE < 0
                  BEGIN
                    SET @ERROR = 'Taxable is less than zero !';
                    THROW @ENO, @ERROR, 51;
                  END;
                  
                  /*<Each Tax>*/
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
                      SET @TAX = ROUND(@TAX, @ROUND, 1);
                      UPDATE @GST SET TAX = @TAX WHERE SNO = @LCOUNTER;
                      UPDATE @TAXTRANS SET TAX = TAX + @TAX WHERE TAXTYPE = @TAXTYPE;
                      SET @TAXTOTAL = @TAXTOTAL + @TAX;
                    END;
                  END;
                  /*</Each Tax>*/
                  
                  SET @LNET = @TAXABLE + @TAXTOTAL;
                  
                  /*Delta*/
                  IF @TAXIN = 'Y'
                  BEGIN
                    SET @DLNET = @DLNET - @LNET;
                    SET @TAXABLE = @TAXABLE + @DLNET;
                    SET @AMOUNT = @TAXABLE + @DISCOUNT;
                    SET @LNET = @TAXABLE + @TAXTOTAL;
                  END;
                  
                  SET @TOTALCOST = @COST * @QUANTITY;
                END
                ELSE
                BEGIN
                  SET @DISCOUNT = 0;
                END;
                
                IF @GSTED = 'N'
                BEGIN
                  SET @LNET = @LNET - @TAXTOTAL;
                END;
                
                SET @TOTAL = @TOTAL + @LNET;
                
                SET @DELTAVALUE = 0;
                IF @DOCUMENT = 9
                BEGIN
                  SET @DELTAVALUE = @QUANTITY * @COST;
                  IF @FREE = 'N'
                  BEGIN
                    SET @DELTAVALUE = @DELTAVALUE - (@AMOUNT - @DISCOUNT);
                  END;
                END;
                /*</Calculate Tax>*/
                
                /*<Insert into INVTRANS>*/
                SET @ALTQUANTITY = 0;
                SET @UNITS = 0;
                IF (@OFACTOR > 0 AND @OFACTOR != 1)
                BEGIN
                  SET @ALTQUANTITY = FLOOR(@QUANTITY / @OFACTOR);
                  SET @UNITS = @QUANTITY - (@ALTQUANTITY * @OFACTOR);
                END;
                SET @QUANTITY = @DQUANTITY;
                
                SET @TAXED = IIF(@FREE = 'N', 'Y', 'N');
                SET @MDISCOUNT = IIF(@DISCOUNT > 0, 'Y', 'N');
                SET @AMDPOSTED = IIF(@FREE = 'N', 'Y', 'N');
                SET @TAXPOSTED = IIF(@FREE = 'N', 'Y', 'N');
                IF @GSTED = 'N'
                BEGIN
                  SET @TAXED = 'N';
                  SET @TAXPOSTED = 'N';
                END;
                INSERT INTO ONEX.INVTRANS (SNO, TRANS, GOODS, BATCH, INVENTORY, QUANTITY, APPLIEDRATE, TAXINCLUDED,
                FREE, AMOUNT, DISCOUNT, NDISCOUNT, TAXABLE, DPOSTED, NET, MAINTAX, FULLITC, MANUALDISCOUNT, TAXED, ACCOUNT,
                COSTRATE, OLDCOSTRATE, MRP, SRATE, AMDPOSTED, TAXPOSTED, COST, ALTQUANTITY, UNITS, DPERCENT, NARRATION, DELTAVALUE)
                OUTPUT INSERTED.ID, INSERTED.SNO INTO @T VALUES
                (@COUNTER, @NID, @GOODS, @BATCH, @INVENTORY, @QUANTITY, @RATE, @TAXIN,
                @FREE, @AMOUNT, @DISCOUNT, @DISCOUNT, @TAXABLE, @DISCOUNT, @LNET, @MAINTAX, 'N', @MDISCOUNT, @TAXED, @LACCOUNT,
                @COST, @COST, @MRP, @SRATE, @AMDPOSTED, @TAXPOSTED, @TOTALCOST, @ALTQUANTITY, @UNITS, @DPERCENT, @NARRATION, @DELTAVALUE);
                SELECT @ITRANS = ID FROM @T;
                DELETE FROM @T;
            
                /*<GSTTRANS>*/
                SELECT @LCOUNT = COUNT(*) FROM @GST;
                SET @LCOUNTER = 0;
                WHILE @LCOUNTER < @LCOUNT
                BEGIN
                  SET @LCOUNTER = @LCOUNTER + 1;
                  SELECT @TAXTYPE = TAXTYPE, @TAXRATE = RATE, @TAX = TAX FROM @GST WHERE SNO = @LCOUNTER;
                  IF @TAX > 0
                  BEGIN
                     INSERT INTO @GSTTRANS (INVTRANS, TAXTYPE, RATE, TAXABLE, TAX) VALUES
                     (@ITRANS, @TAXTYPE, @TAXRATE, @TAXABLE, @TAX)
                  END;
                END;
                /*</GSTTRANS>*/
                /*</Insert into INVTRANS>*/
            
                /*<Update GDBAL and INVENTORY.STOCK>*/
                IF @UPDATE = 'Y'
                BEGIN
                  IF @GOODSINOUT = 'O'
                  BEGIN
                    SELECT @GDBAL = ID FROM ONEX.GDBAL WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION AND
                    INVENTORY = @INVENTORY AND DATE = @DATE AND TYPE = 'T' AND SIDE = 'C';
                    IF @@ROWCOUNT = 0
                    BEGIN
                      INSERT INTO ONEX.GDBAL (GOODS, BATCH, LOCATION, INVENTORY, DATE, SIDE, SORTCOL) OUTPUT INSERTED.ID, 0 INTO @T VALUES
                      (@GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, 'C', ONEX.GETDATESORT(@DATE));
                      SELECT @GDBAL = ID FROM @T;
                      DELETE FROM @T;
                    END;
                    UPDATE ONEX.GDBAL SET QUANTITY = QUANTITY + @QUANTITY, AMOUNT = AMOUNT + @AMOUNT WHERE ID = @GDBAL;
                    UPDATE ONEX.INVENTORY SET STOCK = STOCK - @QUANTITY WHERE ID = @INVENTORY;
                  END
                  ELSE
                  BEGIN
                    SET @LAMOUNT = (@AMOUNT - @DISCOUNT) + @DELTAVALUE;
                    INSERT INTO ONEX.GDBAL (TRANS, GOODS, BATCH, LOCATION, INVENTORY, DATE, QUANTITY, SIDE, AMOUNT, SORTCOL) VALUES
                    (@NID, @GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, @QUANTITY, 'D', @LAMOUNT, ONEX.GETDATESORT(@DATE));
                    UPDATE ONEX.INVENTORY SET STOCK = STOCK + @QUANTITY WHERE ID = @INVENTORY;
                  END;
                END;
                /*</Update GDBAL and INVENTORY.STOCK>*/
                
                /*<Account>*/
                IF @AMOUNT > 0
                BEGIN
                  IF NOT EXISTS(SELECT ACCOUNT FROM @FINTRANS WHERE ACCOUNT = @LACCOUNT)  
                  BEGIN
                    INSERT INTO @FINTRANS (ACCOUNT, TYPE, AUTOMATIC) VALUES (@LACCOUNT, 'I', 'N');
                  END;
                  IF @GOODSINOUT = 'O'
                  BEGIN
                    UPDATE @FINTRANS SET CREDIT = CREDIT + @AMOUNT WHERE ACCOUNT = @LACCOUNT;
                  END
                  ELSE
                  BEGIN
                    UPDATE @FINTRANS SET DEBIT = DEBIT + @AMOUNT WHERE ACCOUNT = @LACCOUNT;
                  END;
                END;
                /*</Account>*/
                
                IF @DISCOUNT > 0
                BEGIN
                  SET @DTOTAL = @DTOTAL + @DISCOUNT;
                END;
                
              END;
              /*</INVTRANS>*/
            
              /*<Discount Account>*/
              IF @DTOTAL > 0
              BEGIN
                IF @GOODSINOUT = 'O'
                BEGIN
                  INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE) VALUES (@DACCOUNT, @DTOTAL, 'O');
                END
                ELSE
                BEGIN
                  INSERT INTO @FINTRANS (ACCOUNT, CREDIT, TYPE) VALUES (@DACCOUNT, @DTOTAL, 'O');
                END;
              END;
              /*</Discount Account>*/
              
              /*<GST Accounts>*/
              IF @GSTED = 'Y'
              BEGIN
                SELECT @COUNT = COUNT(*) FROM @TAXTRANS;
                SET @COUNTER = 0;
                WHILE @COUNTER < @COUNT
                BEGIN
                  SET @COUNTER = @COUNTER + 1;
                  SET @TACCOUNT = 0;
                  SET @TAX = 0;
                  SELECT @TACCOUNT = ACCOUNT, @TAX = TAX FROM @TAXTRANS WHERE SNO = @COUNTER;
                  
                  IF @TAX > 0
                  BEGIN
                    IF @GOODSINOUT = 'O'
                    BEGIN
                      INSERT INTO @FINTRANS (ACCOUNT, CREDIT, TYPE) VALUES (@TACCOUNT, @TAX, 'G');
                    END
                    ELSE
                    BEGIN
                      INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE) VALUES (@TACCOUNT, @TAX, 'G');
                    END;
                  END;
                  
                END;
              END;
              /*</GST Accounts>*/
              
              /*<POS>*/
              /*<Redeem Account>*/
              IF @RAMOUNT > 0
              BEGIN
                IF @GOODSINOUT = 'O'
                BEGIN
                  INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE, AUTOMATIC) VALUES (@REDEEMACCOUNT, @RAMOUNT, 'O', 'N');
                END
                ELSE
                BEGIN
                  INSERT INTO @FINTRANS (ACCOUNT, CREDIT, TYPE, AUTOMATIC) VALUES (@REDEEMACCOUNT, @RAMOUNT, 'O', 'N');
                END;
                SET @TOTAL = @TOTAL - @RAMOUNT;
              END;
              /*</Redeem Account>*/
              
              /*<Debits or Credits>*/
              SET @COUNT = 0;
              SET @MAXPAY = (SELECT MAX(ID) FROM ONEX.POSPAYMENTS);
              SET @MAXPAY = COALESCE(@MAXPAY, 0);
            
              SELECT @COUNT = COUNT(*) FROM @DRCR;
              SET @COUNTER = 0;
              WHILE @COUNTER < @COUNT
              BEGIN
                SET @COUNTER = @COUNTER + 1;
              
                SET @DCACCOUNT = 0;
                SET @DCDEBIT = 0;
                SET @DCCREDIT = 0;
                SET @COUPON = 0;
                SET @CSERIES = '';
                SET @POSPAY = 0;
                
                SELECT @DCACCOUNT = ACCOUNT, @DCDEBIT = DEBIT, @DCCREDIT = CREDIT, @COUPON = COUPON, @CSERIES = SERIES,
                @POSPAY = POSPAY FROM @DRCR WHERE SNO = @COUNTER;
                
                SELECT * FROM ONEX.ACCOUNT WHERE ID = @DCACCOUNT;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Payment account does not exist !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                IF @DCACCOUNT = @ACCOUNT
                BEGIN
                  SET @ERROR = 'Can not select the Party again !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                IF @DCDEBIT <= 0 AND @DCCREDIT <= 0
                BEGIN
                  SET @ERROR = 'Invalid Payment amount !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                IF @DCDEBIT > 0 AND @DCCREDIT > 0
                BEGIN
                  SET @ERROR = 'Invalid Payment amount !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                IF @POSPAY < 0 OR @POSPAY > @MAXPAY
                BEGIN
                  SET @ERROR = 'Invalid Payment type !';
                  THROW @ENO, @ERROR, 51;
                END;
                
                IF @COUPON > 0
                BEGIN
                  SELECT * FROM ONEX.COUPON WHERE ID = @COUPON;
                  IF @@ROWCOUNT = 0
                  BEGIN
                    SET @ERROR = 'Coupon does not exist !';
                    THROW @ENO, @ERROR, 51;
                  END;
                END;
                
                INSERT INTO @FINTRANS (ACCOUNT, DEBIT, CREDIT, TYPE, AUTOMATIC, COUPON, SERIES, POSPAY) VALUES
                (@DCACCOUNT, @DCDEBIT, @DCCREDIT, 'O', 'N', @COUPON, @CSERIES, @POSPAY);
                
                IF @GOODSINOUT = 'O'
                BEGIN
                  SET @TOTAL = @TOTAL - @DCDEBIT + @DCCREDIT;
                END
                ELSE
                BEGIN
                  SET @TOTAL = @TOTAL + @DCDEBIT - @DCCREDIT;
                END;
              END;
              /*</Debits or Credits>*/
              /*</POS>*/
              
              /*<Net Amount>*/
              SET @NET = @TOTAL;
              /*</Net Amount>*/
              
              /*<Round Off>*/
              IF @ROFF = 'Y'
              BEGIN
                SET @NET = ROUND(@TOTAL, 0);
                SET @ROUNDOFF = @NET - @TOTAL;
                IF @ROUNDOFF != 0
                BEGIN
                  IF @ROUNDOFF > 0
                  BEGIN
                    IF @GOODSINOUT = 'O'
                    BEGIN
                      INSERT INTO @FINTRANS (ACCOUNT, CREDIT, TYPE) VALUES (@RACCOUNT, @ROUNDOFF, 'R');
                    END
                    ELSE
                    BEGIN
                      INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE) VALUES (@RACCOUNT, @ROUNDOFF, 'R');
                    END;
                  END
                  ELSE
                  BEGIN
                    SET @ROUNDOFF = ABS(@ROUNDOFF);
                    IF @GOODSINOUT = 'O'
                    BEGIN
                      INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE) VALUES (@RACCOUNT, @ROUNDOFF, 'R');
                    END
                    ELSE
                    BEGIN
                      INSERT INTO @FINTRANS (ACCOUNT, CREDIT, TYPE) VALUES (@RACCOUNT, @ROUNDOFF, 'R');
                    END;
                  END;
                END;
              END;
              /*</Round Off>*/
              
              IF @NET <= 0
              BEGIN
                SET @ERROR = 'Invoice amount is less than or equal to zero !';
                THROW @ENO, @ERROR, 51;
              END;
            
              /*<Customer or Vendor>*/
              IF @MPOSPAY < 0 OR @MPOSPAY > @MAXPAY
              BEGIN
                SET @ERROR = 'Invalid Payment type !';
                THROW @ENO, @ERROR, 51;
              END;
              IF @GOODSINOUT = 'O'
              BEGIN
                INSERT INTO @FINTRANS (ACCOUNT, DEBIT, TYPE, AUTOMATIC, POSPAY) VALUES (@ACCOUNT, @NET, 'P', 'N', @MPOSPAY);
              END
              ELSE
              BEGIN
                INSERT INTO @FINTRANS (ACCOUNT, CREDIT, TYPE, AUTOMATIC, POSPAY) VALUES (@ACCOUNT, @NET, 'P', 'N', @MPOSPAY);
              END;
              /*</Customer or Vendor>*/
              
              /*<Update Invoice Amount>*/
              UPDATE ONEX.TRANS SET AMOUNT = @NET WHERE ID = @NID;
              /*</Update Invoice Amount>*/
              
              /*<FINTRANS>*/
              SELECT ROW_NUMBER() OVER(ORDER BY ACCOUNT) AS COUNTER, * INTO #FINTRANS FROM @FINTRANS;
              INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, DATE, DATESORT, TRANSORT, NUMBER, TYPE, AUTOMATIC, ACCOUNT, 
              DEBIT, CREDIT, COUPON, SERIES, POSPAY)
              SELECT @NID, @DOCUMENT, @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NUMBER, @NUMBER, TYPE, AUTOMATIC,
              ACCOUNT, DEBIT, CREDIT, COUPON, SERIES, POSPAY FROM #FINTRANS;
              /*</FINTRANS>*/
            
              /*<Update ADBAL and AYBAL>*/
              IF @UPDATE = 'Y'
              BEGIN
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
              END;
              /*</Update ADBAL and AYBAL>*/
              
              /*<TAXTRANS>*/
              INSERT INTO ONEX.TAXTRANS (TRANS, TAXTYPE) SELECT @NID, TAXTYPE FROM @TAXTRANS;
              /*</TAXTRANS>*/
            
              /*<GSTTRANS>*/
              INSERT INTO ONEX.GSTTRANS (TRANS, INVTRANS, TAXTYPE, RATE, TAXABLE, TAX)
              SELECT @NID, INVTRANS, TAXTYPE, RATE, TAXABLE, TAX FROM @GSTTRANS; 
              /*</GSTTRANS>*/
              
              /*<Sanity Check>*/
              SELECT @SUM = IIF(@GOODSINOUT = 'O', SUM(CREDIT - DEBIT), SUM(DEBIT - CREDIT))
              FROM ONEX.FINTRANS WHERE TRANS = @NID AND TYPE != 'P';
              IF @SUM != @NET
              BEGIN
                SET @ERROR = 'Debits are not equal to Credits !';
                THROW @ENO, @ERROR, 51;
              END;
              /*</Sanity Check>*/
              
              /*<Card Points>*/
              EXEC ONEX.ADDPOINTS @NID, 'A';
              /*</Card Points>*/
              
              /*<Hierarchy>*/
              IF @DERIVE > 0
              BEGIN
                SELECT @HID = HID, @LID = LID FROM ONEX.TRANS WHERE ID = @DERIVE;
                UPDATE ONEX.TRANS SET HID = @HID, PID = @LID WHERE ID = @NID;
              END;
              /*</Hierarchy>*/
              COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
              IF @@TRANCOUNT > 0
              BEGIN
                ROLLBACK TRANSACTION;
              END;
              THROW;
            END CATCH;
            RETURN;
            """;
        }
    }
}
