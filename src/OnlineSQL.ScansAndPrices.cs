/*
 * Builds the T-SQL text that creates ONEX database objects: the EPC scan objects, a document
 * derivation check, a coupon lookup and a price lookup. Each method only returns a CREATE
 * statement string and runs nothing. The scan objects share the ONEX.EPCSCAN and ONEX.EPCS tables.
 * STARTSCAN opens a scan for a place and marks the EPCs stored there unconfirmed, SCANEPC records
 * codes read during the scan, and STOPSCAN closes it. ADDEPC and REMOVEEPC refuse to act on codes
 * or places held by an open scan. ONEX.EPCTYPE has to be created before the procedures that take
 * it as a parameter.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Printing;
using System.Windows.Markup;
using ZXing.Windows.Compatibility;
using ZXing;
using System.Security.Cryptography;

namespace Dorleno
{
    public static partial class OnlineSQL
    {
        // Function

        public static string CurrentScan()
        {
            // Returns the ID of the open scan (STOPPED IS NULL) for a location and sub-location,
            // or 0. Only location types L, W and B can have one. An unknown location is coalesced
            // to 'X' and yields 0. For W and B, @LOCID must match a WAREHOUSE row of the same TYPE
            // at that location; otherwise the type is reset to 'X' and the result is 0. Example:
            // location 3 of type W with @LOCID 7 and no warehouse row (3, W, 7) returns 0, even
            // when an EPCSCAN row is open there. @SCAN starts at 0, so a SELECT that finds no row
            // leaves it at 0.
            return "CREATE FUNCTION ONEX.CURRENTSCAN (@LOCATION INT, @LOCID INT) RETURNS INT " +
            "AS " +
            "BEGIN " +
            "  DECLARE @SCAN INT = 0; " +
            "  DECLARE @LOCTYPE CHAR(1); " +
            "  SELECT @LOCTYPE = LOCTYPE FROM ONEX.LOCATION WHERE ID = @LOCATION; " +
            "  SET @LOCTYPE = COALESCE(@LOCTYPE, 'X'); " +
            "  IF @LOCTYPE = 'L' OR @LOCTYPE = 'W' OR @LOCTYPE = 'B' " +
            "  BEGIN " +
            "    IF @LOCTYPE = 'W' OR @LOCTYPE = 'B' " +
            "    BEGIN " +
            "      IF NOT EXISTS (SELECT NAME FROM ONEX.WAREHOUSE WHERE LOCATION = @LOCATION AND TYPE = @LOCTYPE AND ID = @LOCID) " +
            "      BEGIN " +
            "        SET @LOCTYPE = 'X'; " +
            "      END; " +
            "    END; " +
            "    IF @LOCTYPE != 'X' " +
            "    BEGIN " +
            "      SELECT @SCAN = ID FROM ONEX.EPCSCAN WHERE LOCATION = @LOCATION AND LOCTYPE = @LOCTYPE AND " +
            "      LOCID = @LOCID AND STOPPED IS NULL; " +
            "      SET @SCAN = COALESCE(@SCAN, 0); " +
            "    END; " +
            "  END; " +
            "  RETURN @SCAN; " +
            "END; ";
        }

        // Type

        public static string EPCType()
        {
            // Table-valued parameter type for ADDEPC, REMOVEEPC and SCANEPC. Those procedures read
            // it by SNO from 1 up to the row count. Callers must therefore number the rows 1, 2, 3
            // and so on, with no gaps or repeats. An EPC holds at most 50 characters.
            return "CREATE TYPE ONEX.EPCTYPE AS TABLE (SNO INT, EPC VARCHAR(50)); ";
        }

        // Procedure

        public static string StartScan()
        {
            // Opens a scan and returns its ID in @EPCSCAN, which is set to 0 before any work. The
            // steps run in order inside one SERIALIZABLE transaction: a session check, then the
            // location must exist with type L, W or B, then W and B need a matching WAREHOUSE row,
            // and then no open scan may exist for the same place. The new ID is captured through
            // OUTPUT INTO a table variable. Every EPC at that place is then tied to the scan with
            // CONFIRMED = 'N', so codes that SCANEPC never records stay 'N'. XACT_ABORT and the
            // CATCH block roll back the work and rethrow the original error.
            return "CREATE PROCEDURE ONEX.STARTSCAN (@OPERATOR INT, @SESSION INT, @LOCATION INT, @LOCID INT, @CONFIRM CHAR(1), @EPCSCAN INT OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @LOCTYPE CHAR(1); " +
            "DECLARE @T TABLE (ID INT); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET @EPCSCAN = 0; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @LOCTYPE = LOCTYPE FROM ONEX.LOCATION WHERE ID = @LOCATION; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid scan area !', 51; " +
            "  END; " +
            "  IF @LOCTYPE != 'L' AND @LOCTYPE != 'W' AND @LOCTYPE != 'B' " +
            "  BEGIN " +
            "    SET @ERROR = 'Invalid scan area !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @LOCTYPE = 'W' OR @LOCTYPE = 'B' " +
            "  BEGIN " +
            "    SELECT NAME FROM ONEX.WAREHOUSE WHERE LOCATION = @LOCATION AND TYPE = @LOCTYPE AND ID = @LOCID; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Invalid warehouse or bin !', 51; " +
            "    END; " +
            "  END; " +
            "  IF EXISTS (SELECT ID FROM ONEX.EPCSCAN WHERE LOCATION = @LOCATION AND LOCTYPE = @LOCTYPE AND " +
            "  LOCID = @LOCID AND STOPPED IS NULL) " +
            "  BEGIN " +
            "    SET @ERROR = 'An active scan exists !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  INSERT INTO ONEX.EPCSCAN (LOCATION, LOCTYPE, LOCID, CONFIRM, OPERATOR, STARTED) " +
            "  OUTPUT INSERTED.ID INTO @T VALUES " +
            "  (@LOCATION, @LOCTYPE, @LOCID, @CONFIRM, @OPERATOR, ONEX.TOLOCALDATETIME(GETDATE())); " +
            "  SELECT @EPCSCAN = ID FROM @T; " +
            "  UPDATE ONEX.EPCS SET EPCSCAN = @EPCSCAN, CONFIRMED = 'N' " +
            "  WHERE LOCATION = @LOCATION AND LOCTYPE = @LOCTYPE AND LOCID = @LOCID; " +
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

        /// <summary>
        /// Closes an open scan by its ID. A missing ID or an already stopped scan raises an error.
        /// All changes run in one transaction that is rolled back on failure.
        /// </summary>
        public static string StopScan()
        {
            // The scan row supplies the place and the CONFIRM flag. When CONFIRM is 'N', the EPCs
            // at that place that are still tied to this scan and still 'N' are deleted; these are
            // the ones not recorded by SCANEPC since STARTSCAN. This delete must run before the
            // UPDATE that sets EPCSCAN to 0, because it matches on EPCSCAN = @EPCSCAN and would
            // find nothing afterwards. Example: 10 codes are marked at start and SCANEPC records 8
            // of them; with CONFIRM 'N' the other 2 rows are removed, and with any other value all
            // 10 stay. Stamping STOPPED last is what makes CURRENTSCAN return 0 for the place.
            return "CREATE PROCEDURE ONEX.STOPSCAN (@OPERATOR INT, @SESSION INT, @EPCSCAN INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @CONFIRM CHAR(1); " +
            "DECLARE @LOCATION INT; " +
            "DECLARE @LOCTYPE CHAR(1); " +
            "DECLARE @LOCID INT; " +
            "DECLARE @STOPPED DATETIME; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @CONFIRM = CONFIRM, @LOCATION = LOCATION, @LOCTYPE = LOCTYPE, @LOCID = LOCID, " +
            "  @STOPPED = STOPPED FROM ONEX.EPCSCAN WHERE ID = @EPCSCAN; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid scan id !', 51; " +
            "  END; " +
            "  IF @STOPPED IS NOT NULL " +
            "  BEGIN " +
            "    SET @ERROR = 'An active scan does not exist !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @CONFIRM = 'N' " +
            "  BEGIN " +
            "    DELETE FROM ONEX.EPCS WHERE LOCATION = @LOCATION AND LOCTYPE = @LOCTYPE AND LOCID = @LOCID AND " +
            "    EPCSCAN = @EPCSCAN AND CONFIRMED = 'N'; " +
            "  END; " +
            "  UPDATE ONEX.EPCS SET EPCSCAN = 0 WHERE LOCATION = @LOCATION AND LOCTYPE = @LOCTYPE AND LOCID = @LOCID; " +
            "  UPDATE ONEX.EPCSCAN SET STOPPED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @EPCSCAN; " +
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

        /// <summary>
        /// Registers a list of EPC codes at a location and sub-location while no scan is open
        /// there.
        /// </summary>
        public static string AddEPC()
        {
            // Validation follows STARTSCAN: a session check, location type L, W or B, and a
            // WAREHOUSE row for W and B. It then fails if a scan is open at that place. Each EPC
            // is first deleted wherever it is stored and then inserted here. As a result, an EPC
            // held at another place moves to this one, and a code listed twice ends as a single
            // row. The whole list runs as one transaction, so one failure undoes every insert.
            // This insert does not set EPCSCAN or CONFIRMED.
            return "CREATE PROCEDURE ONEX.ADDEPC (@OPERATOR INT, @SESSION INT, @LOCATION INT, @LOCID INT, @LIST ONEX.EPCTYPE READONLY) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @LOCTYPE CHAR(1); " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @COUNTER INT = 0; " +
            "DECLARE @EPC VARCHAR(50); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @LOCTYPE = LOCTYPE FROM ONEX.LOCATION WHERE ID = @LOCATION; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid scan area !', 51; " +
            "  END; " +
            "  IF @LOCTYPE != 'L' AND @LOCTYPE != 'W' AND @LOCTYPE != 'B' " +
            "  BEGIN " +
            "    SET @ERROR = 'Invalid scan area !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @LOCTYPE = 'W' OR @LOCTYPE = 'B' " +
            "  BEGIN " +
            "    SELECT NAME FROM ONEX.WAREHOUSE WHERE LOCATION = @LOCATION AND ID = @LOCID AND TYPE = @LOCTYPE; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Invalid warehouse or bin !', 51; " +
            "    END; " +
            "  END; " +
            "  IF EXISTS (SELECT ID FROM ONEX.EPCSCAN WHERE LOCATION = @LOCATION AND LOCTYPE = @LOCTYPE AND LOCID = @LOCID " +
            "  AND STOPPED IS NULL) " +
            "  BEGIN " +
            "    SET @ERROR = 'Can not add EPC now !\nAn active scan exists.'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SELECT @COUNT = COUNT(*) FROM @LIST; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    SELECT @EPC = EPC FROM @LIST WHERE SNO = @COUNTER; " +
            "    DELETE FROM ONEX.EPCS WHERE EPC = @EPC; " +
            "    INSERT INTO ONEX.EPCS (LOCATION, LOCTYPE, LOCID, EPC, OPERATOR, DATE) VALUES " +
            "    (@LOCATION, @LOCTYPE, @LOCID, @EPC, @OPERATOR, ONEX.TOLOCALDATETIME(GETDATE())); " +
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

        public static string RemoveEPC()
        {
            // For each listed EPC, its EPCSCAN is read first. A value above 0 means the code is
            // tied to an open scan, since STOPSCAN resets it to 0, and the whole call fails. A
            // missing row becomes 0 through COALESCE. After the delete, an @@ROWCOUNT other than 1
            // counts as not found. Example: three codes where the second is unknown and
            // @THROWERROR is 'Y' raise an error naming that code and roll back the first deletion,
            // so nothing is removed. With 'N', the first and third are deleted and the unknown one
            // is skipped.
            return "CREATE PROCEDURE ONEX.REMOVEEPC (@OPERATOR INT, @SESSION INT, @THROWERROR CHAR(1), @LIST ONEX.EPCTYPE READONLY) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @COUNTER INT = 0; " +
            "DECLARE @EPC VARCHAR(50); " +
            "DECLARE @EPCSCAN INT; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @COUNT = COUNT(*) FROM @LIST; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    SELECT @EPC = EPC FROM @LIST WHERE SNO = @COUNTER; " +
            "    SELECT @EPCSCAN = EPCSCAN FROM ONEX.EPCS WHERE EPC = @EPC; " +
            "    SET @EPCSCAN = COALESCE(@EPCSCAN, 0); " +
            "    IF @EPCSCAN > 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Can not delete EPC now !\nAn active scan exists.'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    DELETE FROM ONEX.EPCS WHERE EPC = @EPC; " +
            "    IF @@ROWCOUNT != 1 " +
            "    BEGIN " +
            "      IF @THROWERROR = 'Y' " +
            "      BEGIN " +
            "        SET @ERROR = 'EPC\n' + @EPC + '\nis not found !'; " +
            "        THROW @ENO, @ERROR, 51; " +
            "      END; " +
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

        /// <summary>
        /// Records EPC codes read during an open scan. The caller passes only the scan ID.
        /// </summary>
        public static string ScanEPC()
        {
            // The place comes from the EPCSCAN row, not from the caller, and is checked again. The
            // scan must exist and not be stopped. The location's current LOCTYPE must equal the
            // type stored in the scan, that type must be L, W or B, and W or B needs its WAREHOUSE
            // row. Each EPC is deleted wherever it is and reinserted at the scan's place with
            // EPCSCAN set and CONFIRMED = 'Y'. A code read here that was stored elsewhere
            // therefore moves in. Rows that STARTSCAN marked 'N' and that are never read stay 'N',
            // and STOPSCAN relies on that when the scan's CONFIRM is 'N'.
            return "CREATE PROCEDURE ONEX.SCANEPC (@OPERATOR INT, @SESSION INT, @EPCSCAN INT, @LIST ONEX.EPCTYPE READONLY) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @CONFIRM CHAR(1); " +
            "DECLARE @LOCATION INT; " +
            "DECLARE @LOCTYPE CHAR(1); " +
            "DECLARE @LOCID INT; " +
            "DECLARE @STOPPED DATETIME; " +
            "DECLARE @TYPE CHAR(1); " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @COUNTER INT = 0; " +
            "DECLARE @EPC VARCHAR(50); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @CONFIRM = CONFIRM, @LOCATION = LOCATION, @LOCTYPE = LOCTYPE, @LOCID = LOCID, " +
            "  @STOPPED = STOPPED FROM ONEX.EPCSCAN WHERE ID = @EPCSCAN; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid scan id !', 51; " +
            "  END; "+
            "  IF @STOPPED IS NOT NULL " +
            "  BEGIN " +
            "    SET @ERROR = 'An active scan does not exist !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SELECT @TYPE = LOCTYPE FROM ONEX.LOCATION WHERE ID = @LOCATION; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid scan area !', 51; " +
            "  END; " +
            "  IF @LOCTYPE != @TYPE " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid scan area !', 51; " +
            "  END; " +
            "  IF @LOCTYPE != 'L' AND @LOCTYPE != 'W' AND @LOCTYPE != 'B' " +
            "  BEGIN " +
            "    SET @ERROR = 'Invalid scan area !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @LOCTYPE = 'W' OR @LOCTYPE = 'B' " +
            "  BEGIN " +
            "    SELECT NAME FROM ONEX.WAREHOUSE WHERE LOCATION = @LOCATION AND TYPE = @LOCTYPE AND ID = @LOCID; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Invalid warehouse or bin !', 51; " +
            "    END; " +
            "  END; " +
            "  SELECT @COUNT = COUNT(*) FROM @LIST; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    SELECT @EPC = EPC FROM @LIST WHERE SNO = @COUNTER; " +
            "    DELETE FROM ONEX.EPCS WHERE EPC = @EPC; " +
            "    INSERT INTO ONEX.EPCS (EPCSCAN, LOCATION, LOCTYPE, LOCID, EPC, OPERATOR, CONFIRMED, DATE) VALUES " +
            "    (@EPCSCAN, @LOCATION, @LOCTYPE, @LOCID, @EPC, @OPERATOR, 'Y', ONEX.TOLOCALDATETIME(GETDATE())); " +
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

        public static string ValidateDerive()
        {
            // The parent must be a TRANS row with TYPE 'R', and its DOCUMENT, HID and LID are
            // read. The IF blocks form a table of allowed pairs; for example, 14 (DLN) may come
            // only from 5, 7, 8, 11 or 16. A @DOCUMENT that is not listed, such as 12, is always
            // refused. Unless the parent is 15 or 16, it may be derived only once: an existing
            // TYPE 'R' row with the same HID and a PID equal to the parent's LID causes an error.
            // The pairs 4 to 5 or 6 and 7 to 8 or 9 skip that check, so deriving 8 from 7 twice
            // passes. Finally, DOCLINE(@PARENT) must hold no document of the target type.
            return "CREATE PROCEDURE ONEX.VALIDATEDERIVE (@PARENT INT, @DOCUMENT INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @HID INT = 0; " +
            "DECLARE @LID INT = 0; " +
            "DECLARE @PDOCUMENT INT = 0; " +
            "DECLARE @VALID CHAR(1) = 'N'; " +
            "DECLARE @DCHECK CHAR(1) = 'N'; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SELECT @HID = HID, @LID = LID, @PDOCUMENT = DOCUMENT FROM ONEX.TRANS WHERE ID = @PARENT AND TYPE = 'R'; " +
            "IF @@ROWCOUNT = 0 " +
            "BEGIN " +
            "  SET @ERROR = 'Derive.\nThe original document is missing !'; " +
            "  THROW @ENO, @ERROR, 51; " +
            "END; " +
            "IF @DOCUMENT = 4 /* SUI */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 13 OR @PDOCUMENT = 15 /* GRN PUO */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END;" +
            "END; " +
            "IF @DOCUMENT = 5 /* DNI */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 4 OR @PDOCUMENT = 14 /* SUI DLN */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @DOCUMENT = 6 /* CNI */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 4 OR @PDOCUMENT = 13 /* SUI GRN */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @DOCUMENT = 7 /* SUO */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 14 OR @PDOCUMENT = 16 /* DLN SAO */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @DOCUMENT = 8 /* DNO */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 7 OR @PDOCUMENT = 14 /* SUO DLN */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @DOCUMENT = 9 /* CNO */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 7 OR @PDOCUMENT = 13 /* SUO GRN */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @DOCUMENT = 10 /* STI */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 13 /* GRN */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @DOCUMENT = 11 /* STO */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 14 /* DLN */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @DOCUMENT = 13 /* GRN */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 4 OR @PDOCUMENT = 6 OR @PDOCUMENT = 9 OR @PDOCUMENT = 10 OR @PDOCUMENT = 15 /* SUI CNI CNO STI PUO */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @DOCUMENT = 14 /* DLN */ " +
            "BEGIN " +
            "  IF @PDOCUMENT = 5 OR @PDOCUMENT = 7 OR @PDOCUMENT = 8 OR @PDOCUMENT = 11 OR @PDOCUMENT = 16 /* DNI SUO DNO STO SAO */ " +
            "  BEGIN " +
            "    SET @VALID = 'Y'; " +
            "  END; " +
            "END; " +
            "IF @VALID = 'N' " +
            "BEGIN " +
            "  SET @ERROR = 'Derive.\nThe original document can not be used !'; " +
            "  THROW @ENO, @ERROR, 51; " +
            "END; " +
            "IF @VALID = 'Y' " +
            "BEGIN " +
            "  IF @PDOCUMENT != 15 AND @PDOCUMENT != 16 /* PUO SAO */ " +
            "  BEGIN " +
            "    SET @DCHECK = 'Y'; " +
            "    IF @PDOCUMENT = 4 AND (@DOCUMENT = 5 OR @DOCUMENT = 6) " +
            "    BEGIN " +
            "      SET @DCHECK = 'N' " +
            "    END; " +
            "    IF @PDOCUMENT = 7 AND (@DOCUMENT = 8 OR @DOCUMENT = 9) " +
            "    BEGIN " +
            "      SET @DCHECK = 'N' " +
            "    END; " +
            "    IF @DCHECK = 'Y' " +
            "    BEGIN " +
            "      IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND HID = @HID AND PID = @LID) " +
            "      BEGIN " +
            "        SET @ERROR = 'Derive.\nThe original document has already been derived !'; " +
            "        THROW @ENO, @ERROR, 51; " +
            "      END; " +
            "    END; " +
            "  END; " +
            "  /* Can not derive to the document type of one of the parents */ " +
            "  IF EXISTS (SELECT * FROM ONEX.DOCLINE(@PARENT) WHERE DOCUMENT = @DOCUMENT) " +
            "  BEGIN " +
            "    SET @ERROR = 'Can not derive to the selected Document type !\nOne of the parents belong to it.'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "END; " +
            "RETURN;";
        }

        /// <summary>
        /// Checks a coupon number against a sale amount. It always returns exactly one row with the
        /// coupon ID, its ACCOUNT, the discount to apply and TRANS.
        /// </summary>
        public static string GetCouponNG()
        {
            // A coupon matches when NUMBER fits, today lies between BEGINDATE and ENDDATE, and
            // ACTIVE is 'Y'. LOCATION must be non-positive or equal @LOCATION, and MINAMOUNT must
            // be non-positive or at most @AMOUNT. @AMOUNT must be positive, and DISCOUNT or
            // DPERCENT must be positive. A series coupon also needs a non-empty @SERIES that is
            // not already in FINTRANS with TRANSTYPE 'R'; if it is found, that TRANS is returned
            // while ID, ACCOUNT and DISCOUNT are zeroed. A positive DPERCENT replaces the fixed
            // DISCOUNT, and ROUND with function 1 truncates. Example: 199.99 at 15 percent is
            // 29.9985, which gives 29.99 for @ROUND 2 and 29 for @ROUND 0. A resulting discount of
            // 0 invalidates the coupon.
            return "CREATE FUNCTION ONEX.GETCOUPONNG(@LOCATION INT, @NUMBER VARCHAR(50), @SERIES VARCHAR(50), @AMOUNT DECIMAL(18,4), @ROUND INT) " +
            "RETURNS @RESULT TABLE(ID INT DEFAULT 0, ACCOUNT INT DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0, TRANS INT DEFAULT 0) " +
            "AS " +
            "BEGIN " +
            "  DECLARE @COUPON INT = 0; " +
            "  DECLARE @DISCOUNT DECIMAL(18,4) = 0; " +
            "  DECLARE @PERCENT DECIMAL(18,4) = 0; " +
            "  DECLARE @ISSERIES CHAR(1) = 'N'; " +
            "  DECLARE @ACCOUNT INT = 0; " +
            "  DECLARE @TRANS INT = 0; " +
            "  DECLARE @DATE DATETIME; " +
            "  DECLARE @VALID CHAR(1) = 'N'; " +
            "  SET @DATE = ONEX.TOLOCALDATE(GETDATE()); " +
            "  SELECT @COUPON = ID, @DISCOUNT = DISCOUNT, @PERCENT = DPERCENT, @ISSERIES = SERIES, @ACCOUNT = ACCOUNT " +
            "  FROM ONEX.COUPON WHERE NUMBER = @NUMBER AND BEGINDATE <= @DATE AND ENDDATE >= @DATE AND ACTIVE = 'Y' " +
            "  AND IIF(LOCATION > 0, IIF(LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' " +
            "  AND IIF(MINAMOUNT > 0, IIF(MINAMOUNT <= @AMOUNT, 'Y', 'N'), 'Y') = 'Y'; " +
            "  SET @COUPON = COALESCE(@COUPON, 0); " +
            "  SET @DISCOUNT = COALESCE(@DISCOUNT, 0); " +
            "  SET @PERCENT = COALESCE(@PERCENT, 0); " +
            "  SET @ISSERIES = COALESCE(@ISSERIES, 'N'); " +
            "  SET @ACCOUNT = COALESCE(@ACCOUNT, 0); " +
            "  IF @COUPON > 0 AND @AMOUNT > 0 AND (@DISCOUNT > 0 OR @PERCENT > 0) " +
            "  BEGIN " +
            "    IF @ISSERIES = 'Y' " +
            "    BEGIN " +
            "      IF LEN(@SERIES) > 0 " +
            "      BEGIN " +
            "        SELECT @TRANS = TRANS FROM ONEX.FINTRANS WHERE TRANSTYPE = 'R' AND COUPON = @COUPON AND SERIES = @SERIES; " +
            "        SET @TRANS = COALESCE(@TRANS, 0); " +
            "        IF @TRANS = 0 " +
            "        BEGIN " +
            "          SET @VALID = 'Y'; " +
            "        END; " +
            "      END; " +
            "    END; " +
            "    ELSE " +
            "    BEGIN " +
            "      SET @VALID = 'Y'; " +
            "    END; " +
            "    IF @VALID = 'Y' " +
            "    BEGIN " +
            "      IF @PERCENT > 0 " +
            "      BEGIN " +
            "        SET @DISCOUNT = ((@AMOUNT * @PERCENT) / 100); " +
            "        SET @DISCOUNT = ROUND(@DISCOUNT, @ROUND, 1); " +
            "      END; " +
            "      IF @DISCOUNT = 0 " +
            "      BEGIN " +
            "        SET @VALID = 'N' " +
            "      END; " +
            "    END; " +
            "  END; " +
            "  IF @VALID = 'N' " +
            "  BEGIN " +
            "    SET @COUPON = 0; " +
            "    SET @ACCOUNT = 0; " +
            "    SET @DISCOUNT = 0; " +
            "  END; " +
            "  INSERT INTO @RESULT (ID, ACCOUNT, DISCOUNT, TRANS) VALUES (@COUPON, @ACCOUNT, @DISCOUNT, @TRANS); " +
            "  RETURN; " +
            "END; ";
        }

        public static string DrCrType()
        {
            // Table type for debit and credit lines. Every column has a default, so a row inserted
            // with only ACCOUNT and DEBIT gets 0 for CREDIT, COUPON and POSPAY and an empty
            // SERIES.
            return "CREATE TYPE ONEX.DRCRTYPE AS TABLE (SNO INT DEFAULT 0, ACCOUNT INT DEFAULT 0, DEBIT DECIMAL(18,4) DEFAULT 0, " +
            "CREDIT DECIMAL(18,4) DEFAULT 0, COUPON INT DEFAULT 0, SERIES VARCHAR(50) DEFAULT '', POSPAY INT DEFAULT 0); ";
        }

        // Function

        public static string GetPriceNG()
        {
            // Returns one PRICE and DISCOUNT row for a goods item. @DOCUMENT picks the kind: 10 to
            // 12 give 'I', 4, 5, 6, 13 and 15 give 'P', and any other value gives 'S'. For 'S'
            // with SalesScheme 'Y', a current scheme row for the location's STATE and the given
            // quantity sets both values. For 'S' or 'P' with PricingPolicy 'Y', a matching PRICING
            // row replaces them; if there is no row, the scheme values stay. If PRICE is still 0,
            // it falls back to batch COSTRATE or PRATE, or for 'S' to the location price and then
            // SRATEA. A zero sales discount with no source takes GOODS.DISCOUNT, unless the
            // ACCOUNTINFO discount is positive.
            return "CREATE FUNCTION ONEX.GETPRICENG(@DOCUMENT INT, @GOODS INT, @BATCH INT, @LOCATION INT, @ACCOUNT INT, @QUANTITY DECIMAL(18,4)) " +
            "RETURNS @RESULT TABLE(PRICE DECIMAL(18,4) DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0) " +
            "AS " +
            "BEGIN " +
            "  DECLARE @PRICE DECIMAL(18,4) = 0; " +
            "  DECLARE @DISCOUNT DECIMAL(18,4) = 0; " +
            "  DECLARE @POLICY INT = 0; " +
            "  DECLARE @DATE DATETIME; " +
            "  DECLARE @SOURCE CHAR(1) = 'X'; " +
            "  DECLARE @DTYPE CHAR(1) = 'S'; " +
            "  DECLARE @SCHEME CHAR(1) = 'N'; " +
            "  DECLARE @PRICING CHAR(1) = 'N'; " +
            "  DECLARE @ISLPRICE CHAR(1); " +
            "  DECLARE @ADISCOUNT DECIMAL(18,4) = 0; " +
            "  SET @DATE = ONEX.TOLOCALDATE(GETDATE()); " +
            "  SELECT @SCHEME = BOOLEANVALUE FROM ONEX.SETTING WHERE PROPERTY = 'SalesScheme'; " +
            "  SET @SCHEME = COALESCE(@SCHEME, 'N'); " +
            "  SELECT @PRICING = BOOLEANVALUE FROM ONEX.SETTING WHERE PROPERTY = 'PricingPolicy'; " +
            "  SET @PRICING = COALESCE(@PRICING, 'N'); " +
            "  IF @DOCUMENT >= 10 AND @DOCUMENT <= 12 " +
            "  BEGIN " +
            "    SET @DTYPE = 'I'; " +
            "  END; " +
            "  IF @DOCUMENT = 4 OR @DOCUMENT = 5 OR @DOCUMENT = 6 OR @DOCUMENT = 13 OR @DOCUMENT = 15 " +
            "  BEGIN " +
            "    SET @DTYPE = 'P'; " +
            "  END; " +
            "  IF @DTYPE = 'S' AND @ACCOUNT > 0 " +
            "  BEGIN " +
            "    SELECT @ADISCOUNT = DISCOUNT FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ACCOUNT; " +
            "    SET @ADISCOUNT = COALESCE(@ADISCOUNT, 0); " +
            "  END; " +
            "  /* Scheme */ " +
            "  IF @DTYPE = 'S' AND @SCHEME = 'Y' " +
            "  BEGIN " +
            "    SELECT @PRICE = S.SRATEA, @DISCOUNT = S.SRATED " +
            "    FROM ONEX.SCHEME AS S " +
            "    WHERE S.TYPE = 'R' AND S.GOODS = @GOODS AND S.BEGINDATE <= @DATE AND S.ENDDATE >= @DATE " +
            "    AND S.STATE = (SELECT STATE FROM ONEX.LOCATION WHERE ID = @LOCATION) " +
            "    AND IIF(S.MINQUANTITY > 0, IIF(@QUANTITY >= S.MINQUANTITY, 'Y', 'N'), 'Y') = 'Y' " +
            "    AND IIF(S.MAXQUANTITY > 0, IIF(@QUANTITY <= S.MAXQUANTITY, 'Y', 'N'), 'Y') = 'Y'; " +
            "    SET @PRICE = COALESCE(@PRICE, 0); " +
            "    SET @DISCOUNT = COALESCE(@DISCOUNT, 0); " +
            "    IF @PRICE > 0 OR @DISCOUNT > 0 " +
            "    BEGIN " +
            "      SET @SOURCE = 'S'; " +
            "    END; " +
            "  END; " +
            "  /* Pricing Policy */ " +
            "  IF @DTYPE = 'S' OR @DTYPE = 'P' " +
            "  BEGIN " +
            "    IF @PRICING = 'Y' AND @ACCOUNT > 0 " +
            "    BEGIN " +
            "      SELECT @POLICY = PRICINGPOLICY FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT; " +
            "      SET @POLICY = COALESCE(@POLICY, 0); " +
            "      IF @POLICY > 0 " +
            "      BEGIN " +
            "        SELECT @PRICE = IIF(@DTYPE = 'S', SALES, PURCHASE), @DISCOUNT = IIF(@DTYPE = 'S', DISCOUNT, PDISCOUNT) " +
            "        FROM ONEX.PRICING WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS AND " +
            "        STARTED <= @DATE AND (ENDED IS NULL OR ENDED >= @DATE); " +
            "        SET @PRICE = COALESCE(@PRICE, 0); " +
            "        SET @DISCOUNT = COALESCE(@DISCOUNT, 0); " +
            "        IF @PRICE > 0 OR @DISCOUNT > 0 " +
            "        BEGIN " +
            "          SET @SOURCE = 'S'; " +
            "        END; " +
            "      END; " +
            "    END; " +
            "  END; " +
            "  /* Fallback */ " +
            "  IF @PRICE = 0 " +
            "  BEGIN " +
            "    IF @DTYPE = 'I' " +
            "    BEGIN " +
            "      SELECT @PRICE = COSTRATE FROM ONEX.BATCH WHERE ID = @BATCH; " +
            "    END; " +
            "    IF @DTYPE = 'P' " +
            "    BEGIN " +
            "      SELECT @PRICE = PRATE FROM ONEX.BATCH WHERE ID = @BATCH; " +
            "    END; " +
            "    IF @DTYPE = 'S' " +
            "    BEGIN " +
            "      SELECT @ISLPRICE = ONEX.ISLPRICE(); " +
            "      IF @ISLPRICE = 'Y' " +
            "      BEGIN " +
            "        SELECT @PRICE = ONEX.GETLOCPRICE(@LOCATION, @GOODS, 'A'); " +
            "      END; " +
            "      IF @PRICE = 0 " +
            "      BEGIN " +
            "        SELECT @PRICE = SRATEA FROM ONEX.BATCH WHERE ID = @BATCH; " +
            "      END; " +
            "    END; " +
            "    SET @PRICE = COALESCE(@PRICE, 0); "+
            "  END; " +
            "  IF @DTYPE = 'S' AND @DISCOUNT = 0 AND @SOURCE = 'X' " +
            "  BEGIN " +
            "    SELECT @DISCOUNT = DISCOUNT FROM ONEX.GOODS WHERE ID = @GOODS; " +
            "    SET @DISCOUNT = COALESCE(@DISCOUNT, 0); " +
            "    IF @ADISCOUNT > 0 " +
            "    BEGIN " +
            "      SET @DISCOUNT = @ADISCOUNT; " +
            "    END; " +
            "  END; " +
            "  INSERT INTO @RESULT (PRICE, DISCOUNT) VALUES (@PRICE, @DISCOUNT); " +
            "  RETURN; " +
            "END; ";
        }
    }
}
