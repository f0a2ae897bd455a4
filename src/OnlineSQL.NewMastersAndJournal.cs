/*
 * Builds, as plain strings, the T-SQL scripts that create four ONEX stored procedures. One adds a
 * batch under an item, one adds a party with its first address, one sets an item's picture, and
 * one posts a production journal as an inward and an outward transaction. Each method only
 * concatenates and returns a CREATE PROCEDURE script; running it is up to the caller. Every
 * generated procedure follows one pattern: NOCOUNT and XACT_ABORT on, serializable isolation, a
 * transaction that first runs ONEX.VALIDATESESSION, rule checks that THROW error 99999, and a
 * CATCH that rolls back and rethrows.
 */
namespace Dorleno
{
    public static partial class OnlineSQL
    {
        public static string OlNewBatch()
        {
            string cmdtext = "CREATE PROCEDURE ONEX.OLNEWBATCH ";
            cmdtext += "(@OPERATOR INT, @SESSION INT, @GOODS INT, @NAME VARCHAR(30), @CODE VARCHAR(20), @MANDATE DATETIME, @EXPDATE DATETIME, @PR DECIMAL(18,4), @MR DECIMAL(18,4), @CR DECIMAL(18,4), @SRA DECIMAL(18,4), @SRB DECIMAL(18,4), @SRC DECIMAL(18,4), @NID INT OUTPUT) AS ";
            cmdtext += "SET NOCOUNT ON; ";
            // With XACT_ABORT on, any runtime error aborts the whole transaction, so a failure
            // after the insert cannot leave a half-written batch committed.
            cmdtext += "SET XACT_ABORT ON; ";
            cmdtext += "DECLARE @GNAME VARCHAR(50); ";
            cmdtext += "DECLARE @UNIT INT; ";
            cmdtext += "DECLARE @BATCH CHAR(1); ";
            cmdtext += "DECLARE @PRATE DECIMAL(18,4); ";
            cmdtext += "DECLARE @MRP DECIMAL(18,4); ";
            cmdtext += "DECLARE @COSTRATE DECIMAL(18,4); ";
            cmdtext += "DECLARE @SRATEA DECIMAL(18,4); ";
            cmdtext += "DECLARE @SRATEB DECIMAL(18,4); ";
            cmdtext += "DECLARE @SRATEC DECIMAL(18,4); ";
            cmdtext += "DECLARE @CONVERSION DECIMAL(18,4); ";
            cmdtext += "DECLARE @T TABLE (ID INT); ";
            // Every business-rule THROW uses this number with state 51, so callers can tell these
            // messages apart from engine errors.
            cmdtext += "DECLARE @ENO INT = 99999; ";
            cmdtext += "DECLARE @ERROR VARCHAR(200); ";
            // @NID stays 0 until the inserted ID is read back from @T.
            cmdtext += "SET @NID = 0; ";
            // Serializable isolation keeps range locks from the name and code lookups until
            // commit, so two concurrent calls cannot both pass the duplicate checks and insert the
            // same name.
            cmdtext += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            cmdtext += "BEGIN TRY ";
            cmdtext += "  BEGIN TRANSACTION; ";
            cmdtext += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";
            cmdtext += "  SELECT @GNAME = NAME, @BATCH = BATCH, @UNIT = UNIT, @PRATE = PRATE, @MRP = MRP, @COSTRATE = COSTRATE, @SRATEA = SRATEA, ";
            cmdtext += "  @SRATEB = SRATEB, @SRATEC = SRATEC FROM ONEX.GOODS WHERE ID = @GOODS; ";
            // A SELECT that assigns variables sets @@ROWCOUNT to 0 when no item matches, leaving
            // the variables NULL.
            cmdtext += "  IF @@ROWCOUNT = 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SET @ERROR = 'Item not found !'; ";
            cmdtext += "    THROW @ENO, @ERROR, 51; ";
            cmdtext += "  END; ";
            // Only the value 'N' is rejected; NULL or any other BATCH value lets the batch be
            // created.
            cmdtext += "  IF @BATCH = 'N' ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SET @ERROR = @GNAME + CHAR(13) + CHAR(10) + 'is not maintained batch-wise !'; ";
            cmdtext += "    THROW @ENO, @ERROR, 51; ";
            cmdtext += "  END; ";
            cmdtext += "  SELECT ID FROM ONEX.BATCH WHERE NAME = @NAME AND GOODS = @GOODS; ";
            cmdtext += "  IF @@ROWCOUNT > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Name already exists !'; ";
            cmdtext += "    THROW @ENO, @ERROR, 51; ";
            cmdtext += "  END; ";
            // LEN ignores trailing spaces and gives NULL for NULL, so an empty, blank or NULL code
            // skips the uniqueness check entirely.
            cmdtext += "  IF LEN(@CODE) > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SELECT ID FROM ONEX.BATCH WHERE CODE = @CODE AND GOODS = @GOODS; ";
            cmdtext += "    IF @@ROWCOUNT > 0 ";
            cmdtext += "    BEGIN ";
            cmdtext += "      SET @ERROR = @CODE + CHAR(13) + CHAR(10) + 'Code already exists !'; ";
            cmdtext += "      THROW @ENO, @ERROR, 51; ";
            cmdtext += "    END; ";
            cmdtext += "  END; ";
            // The conversion factor comes from the item's unit through ONEX.GETCONVERSION and is
            // stored on the batch.
            cmdtext += "  SELECT @CONVERSION = ONEX.GETCONVERSION(@UNIT); ";
            // A rate passed as zero, negative or NULL falls back to the item's rate: @PR 0 with
            // item PRATE 12.5 stores 12.5, while @PR 14 stores 14.
            cmdtext += "  SET @PRATE = IIF(@PR > 0, @PR, @PRATE); ";
            cmdtext += "  SET @MRP = IIF(@MR > 0, @MR, @MRP); ";
            cmdtext += "  SET @COSTRATE = IIF(@CR > 0, @CR, @COSTRATE); ";
            cmdtext += "  SET @SRATEA = IIF(@SRA > 0, @SRA, @SRATEA); ";
            cmdtext += "  SET @SRATEB = IIF(@SRB > 0, @SRB, @SRATEB); ";
            cmdtext += "  SET @SRATEC = IIF(@SRC > 0, @SRC, @SRATEC); ";
            cmdtext += "  INSERT INTO ONEX.BATCH (GOODS, NAME, MANDATE, EXPDATE, CONVERSION, PRATE, MRP, COSTRATE, SRATEA, SRATEB, ";
            cmdtext += "  SRATEC, DATESORT, CODE) ";
            // OUTPUT INTO captures the generated ID in @T, and the next statement copies it into
            // @NID.
            cmdtext += "  OUTPUT INSERTED.ID INTO @T VALUES ";
            cmdtext += "  (@GOODS, @NAME, @MANDATE, @EXPDATE, @CONVERSION, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, ";
            cmdtext += "  @SRATEC, ONEX.GETDATESORT(@EXPDATE), @CODE); ";
            cmdtext += "  SELECT @NID = ID FROM @T; ";
            // ONEX.NEXTSNO runs inside the same transaction, so whatever it writes is rolled back
            // with the insert if anything fails.
            cmdtext += "  EXEC ONEX.NEXTSNO @GOODS, @NID; ";
            cmdtext += "  COMMIT TRANSACTION; ";
            cmdtext += "END TRY ";
            cmdtext += "BEGIN CATCH ";
            // Rolls back only when a transaction is open, then THROW without arguments re-raises
            // the original error number and message to the caller.
            cmdtext += "  IF @@TRANCOUNT > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    ROLLBACK TRANSACTION; ";
            cmdtext += "  END; ";
            cmdtext += "  THROW; ";
            cmdtext += "END CATCH; ";
            cmdtext += "RETURN;";
            return cmdtext;
        }

        public static string OlNewPeople()
        {
            string cmdtext = "CREATE PROCEDURE ONEX.OLNEWPEOPLE ";
            cmdtext += "(@OPERATOR INT, @SESSION INT, @NAME VARCHAR(100), @ACCOUNT INT, @MULTIPLE CHAR(1), @ADA VARCHAR(100), @ADB VARCHAR(100), ";
            cmdtext += "@CITY VARCHAR(50), @STATE INT, @PIN VARCHAR(10), @MOBILE VARCHAR(50), @TIN VARCHAR(20), @EMAIL VARCHAR(100), @NID INT OUTPUT) AS ";
            cmdtext += "SET NOCOUNT ON; ";
            cmdtext += "SET XACT_ABORT ON; ";
            cmdtext += "DECLARE @COUNTRY INT; ";
            cmdtext += "DECLARE @REGISTERED CHAR(1) = 'N'; ";
            cmdtext += "DECLARE @POS INT; ";
            cmdtext += "DECLARE @ANAME VARCHAR(50); ";
            cmdtext += "DECLARE @SUBACCOUNT CHAR(1); ";
            cmdtext += "DECLARE @T TABLE (ID INT); ";
            cmdtext += "DECLARE @ENO INT = 99999; ";
            cmdtext += "DECLARE @ERROR VARCHAR(200); ";
            cmdtext += "SET @NID = 0; ";
            cmdtext += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            cmdtext += "BEGIN TRY ";
            cmdtext += "  BEGIN TRANSACTION; ";
            cmdtext += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";
            cmdtext += "  /* Read Country */ ";
            // The country is not a parameter; it is read from the CountryId setting, and the
            // procedure fails if that setting row is missing.
            cmdtext += "  SELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId'; ";
            cmdtext += "  IF @@ROWCOUNT = 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SET @ERROR = 'Could not find Country !'; ";
            cmdtext += "    THROW @ENO, @ERROR, 51; ";
            cmdtext += "  END; ";
            // A TIN with any non-blank character marks the address registered ('Y'); a blank or
            // NULL TIN leaves 'N'.
            cmdtext += "  IF LEN(LTRIM(RTRIM(@TIN))) > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SET @REGISTERED = 'Y'; ";
            cmdtext += "  END; ";
            // Name uniqueness across all people is enforced only when @MULTIPLE is 'N'; any other
            // value allows duplicate names.
            cmdtext += "  IF @MULTIPLE = 'N' ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SELECT ID FROM ONEX.PEOPLE WHERE NAME = @NAME; ";
            cmdtext += "    IF @@ROWCOUNT > 0 ";
            cmdtext += "    BEGIN ";
            cmdtext += "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; ";
            cmdtext += "      THROW @ENO, @ERROR, 51; ";
            cmdtext += "    END; ";
            cmdtext += "  END; ";
            // The mobile number must be unique across every address row, not only among this
            // person's addresses; an empty or NULL mobile skips the check.
            cmdtext += "  IF LEN(@MOBILE) > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SELECT ID FROM ONEX.POSADDRESS WHERE MOBILE = @MOBILE; ";
            cmdtext += "    IF @@ROWCOUNT > 0 ";
            cmdtext += "    BEGIN ";
            cmdtext += "      SET @ERROR = 'Address with Mobile Number' + CHAR(13) + CHAR(10) + @MOBILE + CHAR(13) + CHAR(10) + 'already exists !'; ";
            cmdtext += "      THROW @ENO, @ERROR, 51; ";
            cmdtext += "    END; ";
            cmdtext += "  END; ";
            // An @ACCOUNT of 0 or less skips the account checks. Because of the inner join, an
            // account with no ACCOUNTINFO row counts as not found.
            cmdtext += "  IF @ACCOUNT > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SELECT @ANAME = A.NAME, @SUBACCOUNT = I.SUBACCOUNT FROM ONEX.ACCOUNT AS A INNER JOIN ONEX.ACCOUNTINFO AS I ";
            cmdtext += "    ON I.ACCOUNT = A.ID WHERE A.ID = @ACCOUNT; ";
            cmdtext += "    IF @@ROWCOUNT = 0 ";
            cmdtext += "    BEGIN ";
            cmdtext += "      SET @ERROR = 'Selected account is not found !'; ";
            cmdtext += "      THROW @ENO, @ERROR, 51; ";
            cmdtext += "    END; ";
            cmdtext += "    IF @SUBACCOUNT = 'N' ";
            cmdtext += "    BEGIN ";
            cmdtext += "      SET @ERROR = 'Account' + CHAR(13) + CHAR(10) + @ANAME + CHAR(13) + CHAR(10) + 'is not allowed to have subaccounts !'; ";
            cmdtext += "      THROW @ENO, @ERROR, 51; ";
            cmdtext += "    END; ";
            cmdtext += "  END; ";
            // A @STATE of 0 or less skips the lookup; otherwise the state ID must exist.
            cmdtext += "  IF @STATE > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SELECT NAME FROM ONEX.STATE WHERE ID = @STATE; ";
            cmdtext += "    IF @@ROWCOUNT = 0 ";
            cmdtext += "    BEGIN ";
            cmdtext += "      SET @ERROR = 'Selected state is not found !'; ";
            cmdtext += "      THROW @ENO, @ERROR, 51; ";
            cmdtext += "    END; ";
            cmdtext += "  END; ";
            // SOUNDEX stores a four-character phonetic code of the name, for example 'R163' for
            // 'Robert'.
            cmdtext += "  INSERT INTO ONEX.PEOPLE (NAME, ACCOUNT, COUNTRY, SOUNDEXCODE) OUTPUT INSERTED.ID INTO @T VALUES ";
            cmdtext += "  (@NAME, @ACCOUNT, @COUNTRY, SOUNDEX(@NAME)); ";
            cmdtext += "  SELECT @NID = ID FROM @T; ";
            // @T is emptied before reuse so the next read gets only the address ID; otherwise it
            // would hold two rows and @POS could pick up the person's ID.
            cmdtext += "  DELETE FROM @T; ";
            cmdtext += "  INSERT INTO ONEX.POSADDRESS (NAME, PEOPLE, TIN, REGISTERED, ADDRESSA, ADDRESSB, CITY, STATE, PIN, MOBILE, EMAIL) ";
            cmdtext += "  OUTPUT INSERTED.ID INTO @T VALUES ";
            cmdtext += "  (@NAME, @NID, @TIN, @REGISTERED, @ADA, @ADB, @CITY, @STATE, @PIN, @MOBILE, @EMAIL); ";
            cmdtext += "  SELECT @POS = ID FROM @T; ";
            // The person is inserted first because the address needs the person's ID; this update
            // then points the person back at that address.
            cmdtext += "  UPDATE ONEX.PEOPLE SET POSADDRESS = @POS WHERE ID = @NID; ";
            cmdtext += "  COMMIT TRANSACTION; ";
            cmdtext += "END TRY ";
            cmdtext += "BEGIN CATCH ";
            cmdtext += "  IF @@TRANCOUNT > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    ROLLBACK TRANSACTION; ";
            cmdtext += "  END; ";
            cmdtext += "  THROW; ";
            cmdtext += "END CATCH; ";
            cmdtext += "RETURN;";
            return cmdtext;
        }

        /// <summary>
        /// Returns the script for ONEX.SAVEGOODSIMAGE, which overwrites the PICTURE text of one
        /// item.
        /// </summary>
        public static string SaveGoodsImage()
        {
            string cmdtext = "CREATE PROCEDURE ONEX.SAVEGOODSIMAGE ";
            cmdtext += "(@OPERATOR INT, @SESSION INT, @GOODS INT, @PICTURE VARCHAR(200)) AS ";
            cmdtext += "SET NOCOUNT ON; ";
            cmdtext += "SET XACT_ABORT ON; ";
            cmdtext += "DECLARE @ENO INT = 99999; ";
            cmdtext += "DECLARE @ERROR VARCHAR(200); ";
            cmdtext += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            cmdtext += "BEGIN TRY ";
            cmdtext += "  BEGIN TRANSACTION; ";
            cmdtext += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";
            cmdtext += "  UPDATE ONEX.GOODS SET PICTURE = @PICTURE WHERE ID = @GOODS; ";
            // After an UPDATE, @@ROWCOUNT counts the matched rows, so an unknown item ID raises
            // the error and rolls back.
            cmdtext += "  IF @@ROWCOUNT = 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    SET @ERROR = 'Could not find the item !'; ";
            cmdtext += "    THROW @ENO, @ERROR, 51; ";
            cmdtext += "  END; ";
            cmdtext += "  COMMIT TRANSACTION; ";
            cmdtext += "END TRY ";
            cmdtext += "BEGIN CATCH ";
            cmdtext += "  IF @@TRANCOUNT > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    ROLLBACK TRANSACTION; ";
            cmdtext += "  END; ";
            cmdtext += "  THROW; ";
            cmdtext += "END CATCH; ";
            cmdtext += "RETURN;";
            return cmdtext;
        }

        public static string ProductionJournal()
        {
            string cmdtext = "CREATE PROCEDURE ONEX.PRODUCTIONJOURNAL ";
            cmdtext += "(@OPERATOR INT, @SESSION INT, @LOCATION INT, @DATE DATETIME, @REVERSEDATE CHAR(8), ";
            // The table-valued parameters are typed ONEX.OLTRANSTYPE, so that type must exist
            // before this script is run.
            cmdtext += "@INW ONEX.OLTRANSTYPE READONLY, @OUT ONEX.OLTRANSTYPE READONLY, @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT) AS ";
            cmdtext += "SET NOCOUNT ON; ";
            cmdtext += "SET XACT_ABORT ON; ";
            cmdtext += "SET @NID = 0; ";
            cmdtext += "SET @NNUMBER = ''; ";
            cmdtext += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
            cmdtext += "BEGIN TRY ";
            cmdtext += "  BEGIN TRANSACTION; ";
            cmdtext += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";
            cmdtext += "  /* Inwards */ ";
            // SAVEOLTRANS fills @NID and @NNUMBER with the ID and number of the transaction it
            // saves; the inward call passes 10, 10 where the outward call passes 11, 11.
            cmdtext += "  EXEC ONEX.SAVEOLTRANS @OPERATOR, @SESSION, @LOCATION, 10, 10, ";
            cmdtext += "  @DATE, @REVERSEDATE, 0, 'N', 0, @OPERATOR, 0, @INW, @NID OUTPUT, @NNUMBER OUTPUT; ";
            // Marks only the transaction that was just saved, because @NID holds that
            // transaction's ID at this point.
            cmdtext += "  UPDATE ONEX.TRANS SET TILL = 9998 WHERE ID = @NID; ";
            cmdtext += "  /* Outwards */ ";
            // This call overwrites @NID and @NNUMBER, so the caller receives only the outward
            // transaction's ID and number.
            cmdtext += "  EXEC ONEX.SAVEOLTRANS @OPERATOR, @SESSION, @LOCATION, 11, 11, ";
            cmdtext += "  @DATE, @REVERSEDATE, 0, 'N', 0, @OPERATOR, 0, @OUT, @NID OUTPUT, @NNUMBER OUTPUT; ";
            cmdtext += "  UPDATE ONEX.TRANS SET TILL = 9998 WHERE ID = @NID; ";
            // A single commit covers both saves, so if the outward save fails, the inward one is
            // rolled back too.
            cmdtext += "  COMMIT TRANSACTION; ";
            cmdtext += "END TRY ";
            cmdtext += "BEGIN CATCH ";
            cmdtext += "  IF @@TRANCOUNT > 0 ";
            cmdtext += "  BEGIN ";
            cmdtext += "    ROLLBACK TRANSACTION; ";
            cmdtext += "  END; ";
            cmdtext += "  THROW; ";
            cmdtext += "END CATCH; ";
            cmdtext += "RETURN;";
            return cmdtext;
        }
    }
}
