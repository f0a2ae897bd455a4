/*
 * Builds the T-SQL text of stored procedures in the ONEX schema for production orders,
 * bill-of-material lines, people, company data and small name lookup tables. Each method only
 * returns a CREATE PROCEDURE string and executes nothing. The procedures that change data share
 * one shape: NOCOUNT and XACT_ABORT on, a SERIALIZABLE transaction, and ONEX.VALIDATESESSION
 * called before any other read or write. Business checks then THROW error @ENO with state 51,
 * followed by the writes, an optional ONEX.LOGMESSAGE entry and a commit. Their CATCH blocks roll
 * back any open transaction and rethrow the original error, so a caller sees either every change
 * or none. The two address validators and the company lookup run without a transaction.
 */
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static partial class AuxiliarySQL
    {
        public static string NewEditProduction()
        {
            // Both paths first require a bill of material row of TYPE 'R' with the same ID, GOODS,
            // BATCH and LOCATION, so an order whose goods, batch or location disagree with its BoM
            // is rejected. NAME must be unique across all orders, while SHORTNAME only has to be
            // unique among orders for the same GOODS; on edit both checks skip the row itself
            // through ID != @ID. Because the checks run inside the SERIALIZABLE transaction, the
            // ranges they read stay locked until commit, so another session cannot insert the same
            // name between check and insert.
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.NEWEDITPRODUCTION (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @SHORTNAME VARCHAR(10),
            @LOCATION INT, @STARTED DATETIME, @PROJECTED DATETIME, @ENDED DATETIME, @PRODBOM INT, @GOODS INT, @BATCH INT, @QUANTITY DECIMAL(18,4),
            @PRODUCTION DECIMAL(18,4), @LOG CHAR(1), @NID INT OUTPUT) AS
            SET NOCOUNT ON; SET XACT_ABORT ON;
            DECLARE @BOMQTY DECIMAL(18,4);
            DECLARE @SUM DECIMAL(18,4);
            DECLARE @APPROVED CHAR(1);
            DECLARE @T TABLE (ID INT);
            DECLARE @MESSAGE VARCHAR(200);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            SET @NID = 0;
            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY
              BEGIN TRANSACTION;
              EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
              SELECT @BOMQTY = QUANTITY FROM ONEX.PRODBOM
              WHERE TYPE = 'R' AND ID = @PRODBOM AND GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Invalid Bill of Material or Batch !';
                THROW @ENO, @ERROR, 51;
              END;
              IF @ID = 0
              BEGIN
                SELECT ID FROM ONEX.PRODUCTION WHERE NAME = @NAME;
                IF @@ROWCOUNT > 0
                BEGIN
                  SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !';
                  THROW @ENO, @ERROR, 51;
                END;
                SELECT ID FROM ONEX.PRODUCTION WHERE GOODS = @GOODS AND SHORTNAME = @SHORTNAME;
                IF @@ROWCOUNT > 0
                BEGIN
                  SET @ERROR = 'Short Name' + CHAR(13) + CHAR(10) + @SHORTNAME + CHAR(13) + CHAR(10) + 'already exists !';
                  THROW @ENO, @ERROR, 51;
                END;
                INSERT INTO ONEX.PRODUCTION (NAME, SHORTNAME, LOCATION, STARTED, PROJECTED, ENDED,
                PRODBOM, GOODS, BATCH, QUANTITY, PQUANTITY)
                OUTPUT INSERTED.ID INTO @T VALUES
                (@NAME, @SHORTNAME, @LOCATION, @STARTED, @PROJECTED, @ENDED,
                @PRODBOM, @GOODS, @BATCH, @QUANTITY, @PRODUCTION);
                SELECT @NID = ID FROM @T;
              END;
              ELSE
              BEGIN
                SELECT ID FROM ONEX.PRODUCTION WHERE NAME = @NAME AND ID != @ID;
                IF @@ROWCOUNT > 0
                BEGIN
                  SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !';
                  THROW @ENO, @ERROR, 51;
                END;
                SELECT ID FROM ONEX.PRODUCTION WHERE GOODS = @GOODS AND SHORTNAME = @SHORTNAME AND ID != @ID;
                IF @@ROWCOUNT > 0
                BEGIN
                  SET @ERROR = 'Short Name' + CHAR(13) + CHAR(10) + @SHORTNAME + CHAR(13) + CHAR(10) + 'already exists !';
                  THROW @ENO, @ERROR, 51;
                END;
                IF @ENDED IS NOT NULL
                BEGIN
                  SELECT @APPROVED = APPROVED FROM ONEX.PRODUCTION WHERE ID = @ID;
                  IF @@ROWCOUNT = 0
                  BEGIN
                    SET @ERROR = 'Production Order
is not available now !';
                    THROW @ENO, @ERROR, 51;
                  END;
                  IF @APPROVED = 'N'
                  BEGIN
                    SET @ERROR = 'Production Order is not yet approved !
Can not mark it as completed.';
                    THROW @ENO, @ERROR, 51;
                  END;
                  IF EXISTS (SELECT ID FROM ONEX.TRANS AS T WHERE T.BOM = @ID AND T.TYPE = 'R' AND T.BALANCE = 'Y' AND T.DATE > @ENDED)
                  BEGIN
                    THROW @ENO, 'Transactions
later than the Completed Date exists
for the selected Production Order !', 51;
                  END;
                  IF EXISTS (SELECT ID FROM ONEX.MACHINEUSAGE WHERE PRODUCTION = @ID AND ENDED IS NULL)
                  BEGIN
                    THROW @ENO, 'There are open Activity Usages
for the selected Production Order !', 51;
                  END;
                  IF EXISTS (SELECT ID FROM ONEX.MACHINEUSAGE WHERE PRODUCTION = @ID AND ENDED > @ENDED)
                  BEGIN
                    THROW @ENO, 'Activity Usages
later than the Completed Date exists
for the selected Production Order !', 51;
                  END;
                  IF EXISTS (SELECT ID FROM ONEX.MACHINEALLOCATION WHERE PRODUCTION = @ID AND DATE > @ENDED)
                  BEGIN
                    THROW @ENO, 'Activity Allocations
later than the Completed Date exists
for the selected Production Order !', 51;
                  END;
                END;
                UPDATE ONEX.PRODUCTION SET NAME = @NAME, SHORTNAME = @SHORTNAME, LOCATION = @LOCATION, STARTED = @STARTED, PROJECTED = @PROJECTED,
                ENDED = @ENDED, PRODBOM = @PRODBOM, GOODS = @GOODS, BATCH = @BATCH, QUANTITY = @QUANTITY,
                PQUANTITY = @PRODUCTION WHERE ID = @ID;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Production Order
is not available now !';
                  THROW @ENO, @ERROR, 51;
                END;
                SET @NID = @ID;
              END;
              IF @LOG = 'Y'
              BEGIN
                SET @MESSAGE = 'Marked Production Order : ' + @NAME + ' as Completed';
                EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE;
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
            // In the returned text the update tests @@ROWCOUNT so that an @ID with no row, which a
            // plain edit with null @ENDED never checks earlier, raises "not available" instead of
            // returning @ID. The log entry is written only when @LOG is 'Y', and it is written
            // inside the same transaction, so a failing LOGMESSAGE also undoes the insert or
            // update.
            return SQLCommand;
        }
        public static string DeleteProduction()
        {
            // The order's NAME is read before anything is deleted, both to reject an @ID with no
            // row and because the log message needs the name once the row is gone. The dependent
            // tables are matched on their PRODUCTION column, and since all five deletes and the
            // log entry share one transaction, an error in any of them leaves the order and its
            // dependent rows in place.
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.DELETEPRODUCTION (@OPERATOR INT, @SESSION INT, @ID INT) AS
            SET NOCOUNT ON; SET XACT_ABORT ON;
            DECLARE @NAME VARCHAR(50);
            DECLARE @MESSAGE VARCHAR(200);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY
              BEGIN TRANSACTION;
              EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
              SELECT @NAME = NAME FROM ONEX.PRODUCTION WHERE ID = @ID;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Selected Production Order
is not available now !';
                THROW @ENO, @ERROR, 51;
              END;
              DELETE FROM ONEX.PRODUCTION WHERE ID = @ID;
              DELETE FROM ONEX.PRODLINES WHERE PRODUCTION = @ID;
              DELETE FROM ONEX.PRODUCTIONMACHINE WHERE PRODUCTION = @ID;
              DELETE FROM ONEX.MACHINEALLOCATION WHERE PRODUCTION = @ID;
              DELETE FROM ONEX.MACHINEUSAGE WHERE PRODUCTION = @ID;
              SET @MESSAGE = 'Deleted Production Order : ' + @NAME;
              EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE;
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
            return SQLCommand;
        }
        public static string AddBOMDetail()
        {
            // A line is refused when its GOODS equals the BoM's own GOODS, or when the BoM TYPE is
            // not 'R' and INOUT is anything but 'O'. Batch 0 is the "no batch" case. Adding batch
            // 0 fails if the goods already appear on the BoM in any batch. Adding batch 5 fails if
            // a line for those goods has batch 0 or 5, so batches 3 and 5 of one goods may coexist
            // but never beside a batch-0 line. SORTCOL is filled from ONEX.ALPHANUMBER(@GOODS).
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.ADDBOMDETAIL (@OPERATOR INT, @SESSION INT, @PRODBOM INT, @GOODS INT, @BATCH INT, @INOUT CHAR(1),
            @SCRAP CHAR(1), @DIVISION CHAR(1), @QUANTITY DECIMAL(18,4), @RATE DECIMAL(18,4), @AMOUNT DECIMAL(18,4), @NID INT OUTPUT) AS
            SET NOCOUNT ON; SET XACT_ABORT ON;
            DECLARE @BOMGOODS INT;
            DECLARE @TYPE CHAR(1);
            DECLARE @SUM DECIMAL(18,4);
            DECLARE @T TABLE (ID INT);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            SET @NID = 0;
            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY
              BEGIN TRANSACTION;
              EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
              SELECT @BOMGOODS = GOODS, @TYPE = TYPE FROM ONEX.PRODBOM WHERE ID = @PRODBOM;
              IF @@ROWCOUNT = 0
              BEGIN
                SET @ERROR = 'Selected Bill of Material' + CHAR(13) + CHAR(10) + 'is not available now !';
                THROW @ENO, @ERROR, 51;
              END;
              IF @BOMGOODS = @GOODS
              BEGIN
                SET @ERROR = 'Can not add this item !';
                THROW @ENO, @ERROR, 51;
              END;
              /* In Out */
              IF @TYPE != 'R' AND @INOUT != 'O'
              BEGIN
                SET @ERROR = 'Can not allow item Inwards for this type of BoM !';
                THROW @ENO, @ERROR, 51;
              END;
              /* Check BATCH or No BATCH */
              IF @BATCH = 0
              BEGIN
                SELECT ID FROM ONEX.PRODBOMLINES WHERE PRODBOM = @PRODBOM AND GOODS = @GOODS;
                IF @@ROWCOUNT > 0
                BEGIN
                  SET @ERROR = 'Can not select this item !';
                  THROW @ENO, @ERROR, 51;
                END;
              END;
              ELSE
              BEGIN
                SELECT ID FROM ONEX.PRODBOMLINES WHERE PRODBOM = @PRODBOM AND GOODS = @GOODS AND (BATCH = 0 OR BATCH = @BATCH);
                IF @@ROWCOUNT > 0
                BEGIN
                  SET @ERROR = 'Can not select this item !';
                  THROW @ENO, @ERROR, 51;
                END;
              END;
              /* End Check */
              INSERT INTO ONEX.PRODBOMLINES (PRODBOM, GOODS, BATCH, INOUT, SCRAP, DIVISION, QUANTITY, RATE, AMOUNT, SORTCOL) OUTPUT INSERTED.ID INTO @T VALUES
              (@PRODBOM, @GOODS, @BATCH, @INOUT, @SCRAP, @DIVISION, @QUANTITY, @RATE, @AMOUNT, ONEX.ALPHANUMBER(@GOODS));
              SELECT @NID = ID FROM @T;
              SELECT @SUM = SUM(IIF(INOUT = 'O', AMOUNT, -1 * AMOUNT)) FROM ONEX.PRODBOMLINES WHERE PRODBOM = @PRODBOM;
              SET @SUM = COALESCE(@SUM, 0);
              UPDATE ONEX.PRODBOM SET AMOUNT = @SUM WHERE ID = @PRODBOM;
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
            return SQLCommand;
        }
        public static string RemoveBOMDetail()
        {
            // The total is the sum of AMOUNT over lines with INOUT 'O' minus the sum over all
            // other lines: outputs of 100 and 20 with an input of 30 give 100 + 20 - 30 = 90. Once
            // the last line is gone SUM yields NULL, and COALESCE turns that into 0. ADDBOMDETAIL
            // uses the same formula, so both keep AMOUNT in step with the lines. The caller must
            // pass the BoM that line @ID belongs to, since the delete matches on @ID alone and the
            // total is recomputed for @PRODBOM.
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.REMOVEBOMDETAIL (@OPERATOR INT, @SESSION INT, @PRODBOM INT, @ID INT) AS
            SET NOCOUNT ON; SET XACT_ABORT ON;
            DECLARE @SUM DECIMAL(18,4);
            DECLARE @ENO INT = 99999;
            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY
              BEGIN TRANSACTION;
              EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
              DELETE FROM ONEX.PRODBOMLINES WHERE ID = @ID;
              SELECT @SUM = SUM(IIF(INOUT = 'O', AMOUNT, -1 * AMOUNT)) FROM ONEX.PRODBOMLINES WHERE PRODBOM = @PRODBOM;
              SET @SUM = COALESCE(@SUM, 0);
              UPDATE ONEX.PRODBOM SET AMOUNT = @SUM WHERE ID = @PRODBOM;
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
            return SQLCommand;
        }
        /// <summary>
        /// Returns a procedure without inputs that reports the company name and the admin
        /// operator's ID, PASSWORD and DATE values through output parameters.
        /// </summary>
        public static string CompanyData()
        {
            // NAME comes from the SETTING row whose PROPERTY is 'Name' and the rest from the
            // OPERATOR row with ADMIN 'Y'. When a row or column is missing, COALESCE substitutes
            // '', 0, 0 and the current server time, so none of the four outputs comes back NULL.
            // If several operators have ADMIN 'Y', the variable-assigning SELECT keeps the values
            // of whichever row it reads last, and that order is not fixed. No session check runs
            // here.
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.COMPANYDATA (@NAME VARCHAR(100) OUTPUT, @ID INT OUTPUT, @PASSWORD INT OUTPUT, @DATE DATETIME OUTPUT) AS
            SET NOCOUNT ON;
            SELECT @NAME = STRINGVALUE FROM ONEX.SETTING WHERE PROPERTY = 'Name';
            SET @NAME = COALESCE(@NAME, '');
            SELECT @ID = ID, @PASSWORD = PASSWORD, @DATE = DATE FROM ONEX.OPERATOR WHERE ADMIN = 'Y';
            SET @ID = COALESCE(@ID, 0);
            SET @PASSWORD = COALESCE(@PASSWORD, 0);
            SET @DATE = COALESCE(@DATE, GETDATE());
            RETURN; ";
            return SQLCommand;
        }

        public static string NewEditPeople()
        {
            // With @DUP 'N' the NAME must be unique, excluding the row itself on edit; any other
            // @DUP value lets duplicates through. @BALANCE is stored in the AMOUNT column.
            // SOUNDEXCODE is recomputed from the name on both insert and update, so it follows
            // renames; SOUNDEX gives a four-character phonetic code, for example 'Robert' and
            // 'Rupert' both give R163. An update that matches no row raises "Person or Company is
            // not available now !".
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.NEWEDITPEOPLE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @ACTIVE CHAR(1), @BALANCE DECIMAL(18,4),
            @SIDE CHAR(1), @ACCOUNT INT, @COUNTRY INT, @DUP CHAR(1), @NID INT OUTPUT) AS
            SET NOCOUNT ON; SET XACT_ABORT ON;
            DECLARE @T TABLE (ID INT);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            SET @NID = 0;
            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY
              BEGIN TRANSACTION;
              EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
              IF @ID = 0
              BEGIN
                IF @DUP = 'N'
                BEGIN
                  SELECT ID FROM ONEX.PEOPLE WHERE NAME = @NAME;
                  IF @@ROWCOUNT > 0
                  BEGIN
                    SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';
                    THROW @ENO, @ERROR, 51;
                  END;
                END;
                INSERT INTO ONEX.PEOPLE (NAME, ACTIVE, AMOUNT, SIDE, ACCOUNT, COUNTRY, SOUNDEXCODE) OUTPUT INSERTED.ID INTO @T VALUES
                (@NAME, @ACTIVE, @BALANCE, @SIDE, @ACCOUNT, @COUNTRY, SOUNDEX(@NAME));
                SELECT @NID = ID FROM @T;
              END;
              ELSE
              BEGIN
                IF @DUP = 'N'
                BEGIN
                  SELECT ID FROM ONEX.PEOPLE WHERE NAME = @NAME AND ID != @ID;
                  IF @@ROWCOUNT > 0
                  BEGIN
                    SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';
                    THROW @ENO, @ERROR, 51;
                  END;
                END;
                UPDATE ONEX.PEOPLE SET NAME = @NAME, ACTIVE = @ACTIVE, AMOUNT = @BALANCE, SIDE = @SIDE, ACCOUNT = @ACCOUNT, COUNTRY = @COUNTRY,
                SOUNDEXCODE = SOUNDEX(@NAME) WHERE ID = @ID;
                IF @@ROWCOUNT = 0
                BEGIN
                  SET @ERROR = 'Person or Company is not available now !';
                  THROW @ENO, @ERROR, 51;
                END;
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
            return SQLCommand;
        }
        public static string ValidatePeoplePOS()
        {
            // A @PEOPLE of 0 or less skips every check and returns normally. Otherwise a missing
            // person raises "not available". A stored POSADDRESS that differs from @ID, for
            // example 15 when the caller passes 12, raises "Changes detected !". The procedure
            // runs without a transaction or session check and writes nothing, so it only guards
            // whatever the caller does next.
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.VALIDATEPEOPLEPOS (@PEOPLE INT, @ID INT) AS
            SET NOCOUNT ON;
            DECLARE @POSADDRESS INT = 0;
            DECLARE @ENO INT = 99999;
            IF @PEOPLE > 0
            BEGIN
              SELECT @POSADDRESS = POSADDRESS FROM ONEX.PEOPLE WHERE ID = @PEOPLE;
              IF @@ROWCOUNT = 0
              BEGIN
                THROW @ENO, 'Person or Company is not available now !', 51;
              END;
              IF @POSADDRESS != @ID
              BEGIN
                THROW @ENO, 'Changes detected !
Exit current window and retry again.', 51;
              END;
            END;
            RETURN; ";
            return SQLCommand;
        }
        public static string ValidatePeopleAddress()
        {
            // As in the POS check, @PEOPLE of 0 or less passes without a read, a missing person
            // raises "not available", and an ADDRESS different from the @ID the caller holds
            // raises "Changes detected !".
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.VALIDATEPEOPLEADDRESS (@PEOPLE INT, @ID INT) AS
            SET NOCOUNT ON;
            DECLARE @ADDRESS INT = 0;
            DECLARE @ENO INT = 99999;
            IF @PEOPLE > 0
            BEGIN
              SELECT @ADDRESS = ADDRESS FROM ONEX.PEOPLE WHERE ID = @PEOPLE;
              IF @@ROWCOUNT = 0
              BEGIN
                THROW @ENO, 'Person or Company is not available now !', 51;
              END;
              IF @ADDRESS != @ID
              BEGIN
                THROW @ENO, 'Changes detected !
Exit current window and retry again.', 51;
              END;
            END;
            RETURN; ";
            return SQLCommand;
        }
        public static string NewEditNameTable()
        {
            // Each branch copies @@ROWCOUNT into @COUNT straight after its query, so the single
            // test after the four IF blocks sees the count from the branch that ran; @COUNT starts
            // at 0. Names must be unique within the chosen table, excluding the row itself on
            // edit. Only VEHICLETYPE stores @SHORTNAME, and the other tables ignore it. On edit
            // the update's row count goes through @COUNT as well, so an @ID with no row raises
            // "Selected item is not available now !".
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.NEWEDITNAMETABLE (@OPERATOR INT, @SESSION INT, @TABLE CHAR(2), @ID INT, @NAME VARCHAR(50),
            @SHORTNAME VARCHAR(10), @NID INT OUTPUT) AS
            SET NOCOUNT ON; SET XACT_ABORT ON;
            DECLARE @T TABLE (ID INT);
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            DECLARE @COUNT INT = 0;
            SET @NID = 0;
            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY
              BEGIN TRANSACTION;
              EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
              IF @ID = 0
              BEGIN
                IF @TABLE = 'DN'
                BEGIN
                  SELECT ID FROM ONEX.DOCNAME WHERE NAME = @NAME;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'CR'
                BEGIN
                  SELECT ID FROM ONEX.EWAYCANCELREASON WHERE NAME = @NAME;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'ET'
                BEGIN
                  SELECT ID FROM ONEX.EWAYTYPE WHERE NAME = @NAME;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'VT'
                BEGIN
                  SELECT ID FROM ONEX.VEHICLETYPE WHERE NAME = @NAME;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @COUNT > 0
                BEGIN
                  SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';
                  THROW @ENO, @ERROR, 51;
                END;
                IF @TABLE = 'DN'
                BEGIN
                  INSERT INTO ONEX.DOCNAME (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME);
                END;
                IF @TABLE = 'CR'
                BEGIN
                  INSERT INTO ONEX.EWAYCANCELREASON (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME);
                END;
                IF @TABLE = 'ET'
                BEGIN
                  INSERT INTO ONEX.EWAYTYPE (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME);
                END;
                IF @TABLE = 'VT'
                BEGIN
                  INSERT INTO ONEX.VEHICLETYPE (NAME, SHORTNAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @SHORTNAME);
                END;
                SELECT @NID = ID FROM @T;
              END;
              ELSE
              BEGIN
                IF @TABLE = 'DN'
                BEGIN
                  SELECT ID FROM ONEX.DOCNAME WHERE NAME = @NAME AND ID != @ID;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'CR'
                BEGIN
                  SELECT ID FROM ONEX.EWAYCANCELREASON WHERE NAME = @NAME AND ID != @ID;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'ET'
                BEGIN
                  SELECT ID FROM ONEX.EWAYTYPE WHERE NAME = @NAME AND ID != @ID;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'VT'
                BEGIN
                  SELECT ID FROM ONEX.VEHICLETYPE WHERE NAME = @NAME AND ID != @ID;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @COUNT > 0
                BEGIN
                  SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';
                  THROW @ENO, @ERROR, 51;
                END;
                IF @TABLE = 'DN'
                BEGIN
                  UPDATE ONEX.DOCNAME SET NAME = @NAME WHERE ID = @ID;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'CR'
                BEGIN
                  UPDATE ONEX.EWAYCANCELREASON SET NAME = @NAME WHERE ID = @ID;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'ET'
                BEGIN
                  UPDATE ONEX.EWAYTYPE SET NAME = @NAME WHERE ID = @ID;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @TABLE = 'VT'
                BEGIN
                  UPDATE ONEX.VEHICLETYPE SET NAME = @NAME, SHORTNAME = @SHORTNAME WHERE ID = @ID;
                  SELECT @COUNT = @@ROWCOUNT;
                END;
                IF @COUNT = 0
                BEGIN
                  SET @ERROR = 'Selected item is not available now !';
                  THROW @ENO, @ERROR, 51;
                END;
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
            return SQLCommand;
        }
        public static string DeleteNameTable()
        {
            // The entry's NAME is read first to confirm the row exists and to fill the log
            // message; an unrecognized @TABLE leaves @COUNT at 0 and is reported as not available.
            // Rows that point at the entry are not deleted: their references are reset to 0. For
            // DN that means SUBDOCUMENT.DOCNAME and TRANS.DOCNAME, and for CR, ET and VT the
            // TRANSINFO columns EWAYCANCELREASON, EWAYINOUT and VEHICLETYPE. @ENTITY only shapes
            // the text, e.g. 'Deleted Vehicle Type : Truck'.
            string SQLCommand =
            @"CREATE PROCEDURE ONEX.DELETENAMETABLE (@OPERATOR INT, @SESSION INT, @TABLE CHAR(2), @ENTITY VARCHAR(50), @ID INT) AS
            SET NOCOUNT ON; SET XACT_ABORT ON;
            DECLARE @ENO INT = 99999;
            DECLARE @ERROR VARCHAR(200);
            DECLARE @MESSAGE VARCHAR(200);
            DECLARE @NAME VARCHAR(50);
            DECLARE @COUNT INT = 0;
            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
            BEGIN TRY
              BEGIN TRANSACTION;
              EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
              IF @TABLE = 'DN'
              BEGIN
                SELECT @NAME = NAME FROM ONEX.DOCNAME WHERE ID = @ID;
                SELECT @COUNT = @@ROWCOUNT;
              END;
              IF @TABLE = 'CR'
              BEGIN
                SELECT @NAME = NAME FROM ONEX.EWAYCANCELREASON WHERE ID = @ID;
                SELECT @COUNT = @@ROWCOUNT;
              END;
              IF @TABLE = 'ET'
              BEGIN
                SELECT @NAME = NAME FROM ONEX.EWAYTYPE WHERE ID = @ID;
                SELECT @COUNT = @@ROWCOUNT;
              END;
              IF @TABLE = 'VT'
              BEGIN
                SELECT @NAME = NAME FROM ONEX.VEHICLETYPE WHERE ID = @ID;
                SELECT @COUNT = @@ROWCOUNT;
              END;
              IF @COUNT = 0
              BEGIN
                SET @ERROR = 'Selected ' + @ENTITY + ' is not available now !';
                THROW @ENO, @ERROR, 51;
              END;
              IF @TABLE = 'DN'
              BEGIN
                DELETE FROM ONEX.DOCNAME WHERE ID = @ID;
                UPDATE ONEX.SUBDOCUMENT SET DOCNAME = 0 WHERE DOCNAME = @ID;
                UPDATE ONEX.TRANS SET DOCNAME = 0 WHERE DOCNAME = @ID;
              END;
              IF @TABLE = 'CR'
              BEGIN
                DELETE FROM ONEX.EWAYCANCELREASON WHERE ID = @ID;
                UPDATE ONEX.TRANSINFO SET EWAYCANCELREASON = 0 WHERE EWAYCANCELREASON = @ID;
              END;
              IF @TABLE = 'ET'
              BEGIN
                DELETE FROM ONEX.EWAYTYPE WHERE ID = @ID;
                UPDATE ONEX.TRANSINFO SET EWAYINOUT = 0 WHERE EWAYINOUT = @ID;
              END;
              IF @TABLE = 'VT'
              BEGIN
                DELETE FROM ONEX.VEHICLETYPE WHERE ID = @ID;
                UPDATE ONEX.TRANSINFO SET VEHICLETYPE = 0 WHERE VEHICLETYPE = @ID;
              END;
              SET @MESSAGE = 'Deleted ' + @ENTITY + ' : ' + @NAME;
              EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE;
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
            return SQLCommand;
        }
    }
}
