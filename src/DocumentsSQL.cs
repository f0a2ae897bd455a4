/*
 * Holds the T-SQL text of the ONEX stored procedures that save, validate, delete and flag
 * documents on SQL Server, and installs or removes them through a SqlCommand supplied by the
 * caller. Each script method only returns a CREATE PROCEDURE string. CreateDocumentsSQLAsync runs
 * the 35 scripts one per command, and RemoveDocumentsSQLAsync runs the CommonSQL removal text for
 * the same 35 names. At run time SAVEGENBOX and SAVEFINBOX are the save entry points: inside one
 * serializable transaction they copy table-valued parameters into session temp tables and call
 * helpers that read those tables and share the transaction. VALIDATETRANS and ADDBILLS serve both;
 * ADDTRANS and the other ADD procedures serve goods documents. Deletes and edits reverse stock,
 * ledger balances, card points and damaged-goods totals through DELETEGENBOXCORE and
 * DELETEFINBOXCORE, and serial-numbered items depend on a stamp in ONEX.SETTING that
 * GETSERIALSTAMP or VALDATESNOSTOCK writes and UPDATESNOSTOCK checks.
 */
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// All members are static and the class has no fields. Every script method takes no input and
    /// returns the same text on each call, so the only state shared between steps is the
    /// CommandText of the SqlCommand, which the two runner methods overwrite in turn.
    /// </summary>
    public static class DocumentsSQL
    {
        /// <summary>
        /// Creates the stored procedures by assigning each script to Command.CommandText and
        /// awaiting its execution before moving to the next. The caller supplies the connection and
        /// any transaction on Command; this method neither opens nor disposes anything. A failing
        /// script surfaces as an exception from ExecuteNonQueryAsync and the later scripts are not
        /// run, while procedures already created stay unless the caller's transaction is rolled
        /// back. Running it a second time fails at the first script, because CREATE PROCEDURE
        /// refuses a name that already exists, so removal has to come first on a reinstall.
        /// </summary>
        public static async Task<bool> CreateDocumentsSQLAsync(SqlCommand Command)
        {
            // Each CREATE PROCEDURE is sent as its own command because SQL Server requires it to
            // be the only statement in its batch; joining the scripts into one text would be
            // rejected.
            Command.CommandText = AddTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddTransInfo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpdateTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddInvTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddItemTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddGSTChargeTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddFinTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddBills();
            await Command.ExecuteNonQueryAsync();
            // DELETEGENBOXCORE is created after ADDTRANS even though ADDTRANS calls it, and
            // SAVEGENBOX comes before UPDATESNOSTOCK, UPDATEDAMAGED and ADDPOINTS. The list
            // therefore does not follow call order; SQL Server resolves the names of called
            // procedures only when the caller runs.
            Command.CommandText = DeleteGenBoxCore();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ValidateTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaveGenBox();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DeleteGenBox();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DeleteFinBoxCore();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaveFinBox();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DeleteFinBox();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Reconciliation();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = LockDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = RemoveDeletedTrans();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SentEmail();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaveIRN();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaveEWB();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaveIRNEwb();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddDistance();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PaidBill();
            await Command.ExecuteNonQueryAsync();
            // The method is ValidateSNOStock, but the procedure it creates is named
            // ONEX.VALDATESNOSTOCK. Callers and RemoveDocumentsSQLAsync must use that exact
            // spelling.
            Command.CommandText = ValidateSNOStock();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpdateSNOStock();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetSerialStamp();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaveDamaged();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DeleteDamaged();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = UpdateDamaged();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SetPrinted();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddPoints();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ApproveDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ResetInvoiced();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Processed();
            await Command.ExecuteNonQueryAsync();
            // Reaching this line means all 35 commands ran; there is no path that returns false.
            return true;
        }
        /// <summary>
        /// Removes the same 35 procedures by running, for each name, the statement text returned by
        /// CommonSQL.RemoveProcedureSQL. DELETEGENBOX and SAVEGENBOX come first, ahead of the
        /// procedures they call. Every name created by CreateDocumentsSQLAsync appears here once,
        /// so a script added there needs a matching entry here. As with creation, an exception
        /// stops the run part-way, and true means every statement ran.
        /// </summary>
        public static async Task<bool> RemoveDocumentsSQLAsync(SqlCommand Command)
        {
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEGENBOX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEGENBOX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDTRANS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDTRANSINFO");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATETRANS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDINVTRANS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDITEMTRANS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDGSTCHARGETRANS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDFINTRANS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDBILLS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEGENBOXCORE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VALIDATETRANS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEFINBOX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEFINBOX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEFINBOXCORE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.RECONCILIATION");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.LOCKDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REMOVEDELETEDTRANS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SENTEMAIL");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEIRN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEEWB");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEIRNEWB");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDDISTANCE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.PAIDBILL");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VALDATESNOSTOCK");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATESNOSTOCK");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GETSERIALSTAMP");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEDAMAGED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEDAMAGED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATEDAMAGED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SETPRINTED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDPOINTS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.APPROVEDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.RESETINVOICED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.PROCESSED");
            await Command.ExecuteNonQueryAsync();
            return true;
        }
        public static string Processed()
        {
            // Template shared with RESETINVOICED, APPROVEDOCUMENT and LOCKDOCUMENT. XACT_ABORT
            // makes any run-time error doom the transaction, and the serializable transaction
            // covers both VALIDATESESSION and the update. @@ROWCOUNT = 0 after the UPDATE means no
            // TRANS row has that ID, which raises error 99999 with state 51. The CATCH block rolls
            // back only while a transaction is open and then rethrows, so the client receives the
            // same number and text.
            return
            "CREATE PROCEDURE ONEX.PROCESSED (@OPERATOR INT, @SESSION INT, @TRANS INT, @PROCESSED CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.TRANS SET PROCESSED = @PROCESSED WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is not availble now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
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
        /// Returns the script for ONEX.RESETINVOICED, which sets INVOICED back to 'N' on one TRANS
        /// row. ADDTRANS sets a parent's INVOICED to 'Y' when it derives a regular document 7 or 14
        /// from a regular document 16, and it refuses a second such derivation while the flag is
        /// 'Y'. Clearing the flag here lets that parent be derived again.
        /// </summary>
        public static string ResetInvoiced()
        {
            // Unlike ADDTRANS, which checks document numbers and parent type before touching
            // INVOICED, this update applies to any TRANS row whatever its DOCUMENT or TYPE. Only a
            // row that does not exist raises error 99999 and rolls back.
            return
            "CREATE PROCEDURE ONEX.RESETINVOICED (@OPERATOR INT, @SESSION INT, @TRANS INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.TRANS SET INVOICED = 'N' WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is not availble now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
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
        public static string ApproveDocument()
        {
            // No other procedure in this class reads APPROVED, so its value blocks none of the
            // save, delete or lock paths here. Only a missing row (@@ROWCOUNT = 0) raises error
            // 99999.
            return
            "CREATE PROCEDURE ONEX.APPROVEDOCUMENT (@OPERATOR INT, @SESSION INT, @TRANS INT, @APPROVED CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.TRANS SET APPROVED = @APPROVED WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is not availble now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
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
        public static string AddPoints()
        {
            // Only regular ('R') documents with CARDHOLDER above 0 change anything; an unknown
            // @TRANS leaves @TYPE NULL and returns quietly. A missing card throws. On 'A', an
            // inactive card or one dated after the document is refused; 'D' skips that test so
            // deletion still works. The sign flips once for document 9 and once for 'D'. Example
            // with POINTS 10, REDEEMED 4 and a card at 50: a save gives 56 and a delete gives 44,
            // while document 9 gives 44 on save and 56 on delete. A result below 0 throws before
            // the UPDATE, and each \n becomes a real line break in the message.
            return
            "CREATE PROCEDURE ONEX.ADDPOINTS (@TRANS INT, @METHOD CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @TYPE CHAR(1); " +
            "DECLARE @DATE DATETIME; " +
            "DECLARE @DOCUMENT INT; " +
            "DECLARE @CARD INT; " +
            "DECLARE @POINTS DECIMAL(18,4); " +
            "DECLARE @REDEEMED DECIMAL(18,4); " +
            "DECLARE @CARDDATE DATETIME; " +
            "DECLARE @ACTIVE CHAR(1); " +
            "DECLARE @CARDPOINTS DECIMAL(18,4); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SELECT @TYPE = TYPE, @DATE = DATE, @DOCUMENT = DOCUMENT, @CARD = CARDHOLDER FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "SELECT @POINTS = POINTS, @REDEEMED = REDEEMED FROM ONEX.TRANSINFO WHERE TRANS = @TRANS; " +
            "IF @TYPE = 'R' AND @CARD > 0 " +
            "BEGIN " +
            "  SELECT @CARDDATE = DATE, @ACTIVE = ACTIVE, @CARDPOINTS = POINTS FROM ONEX.CARDHOLDER WHERE ID = @CARD; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Selected\nPoints Card\nis not available now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF (@METHOD = 'A') AND (@ACTIVE = 'N' OR @CARDDATE > @DATE) " +
            "  BEGIN " +
            "    SET @ERROR = 'Invalid Points Card !\n(Invalid Date or Not in Use)'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @DOCUMENT = 9 " +
            "  BEGIN " +
            "    SET @POINTS = -1 * @POINTS; " +
            "    SET @REDEEMED = -1 * @REDEEMED; " +
            "  END; " +
            "  IF @METHOD = 'D' " +
            "  BEGIN " +
            "    SET @POINTS = -1 * @POINTS; " +
            "    SET @REDEEMED = -1 * @REDEEMED; " +
            "  END; " +
            "  SET @CARDPOINTS = @CARDPOINTS + @POINTS - @REDEEMED; " +
            "  IF @CARDPOINTS < 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Earned points\nfor the selected Points Card\nfalls below zero !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  UPDATE ONEX.CARDHOLDER SET POINTS = @CARDPOINTS WHERE ID = @CARD; " +
            "END; " +
            "RETURN;";
        }
        /// <summary>
        /// Returns the script for ONEX.SETPRINTED, which marks one TRANS row as printed by setting
        /// PRINTED to 'Y'.
        /// </summary>
        public static string SetPrinted()
        {
            // Unlike PROCESSED, this procedure has no @@ROWCOUNT check, so an @ID that matches no
            // row commits without error. It can only set the flag to 'Y'.
            return
            "CREATE PROCEDURE ONEX.SETPRINTED (@OPERATOR INT, @SESSION INT, @ID INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.TRANS SET PRINTED = 'Y' WHERE ID = @ID; " +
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
        public static string UpdateSNOStock()
        {
            // An @SERIALSTAMP of 'X' skips all work. Any other value must equal the 'SerialStamp'
            // setting last written by GETSERIALSTAMP or VALDATESNOSTOCK; if another call has
            // replaced the stamp since, this throws and the caller rolls back. On a direct delete
            // ('D' with @DIRECT 'Y'), every item must still be where the document left it: STOCK 1
            // for an inward ('I') document and 0 for an outward one. The results are: adding
            // inward gives STOCK 1 at @LOCATION; adding outward gives 0 at 0; deleting inward
            // gives 0 at 0; deleting outward gives 1 at @LOCATION.
            return
            "CREATE PROCEDURE ONEX.UPDATESNOSTOCK (@METHOD CHAR(1), @DIRECT CHAR(1), @TRANS INT, @LOCATION INT, @INOUT CHAR(1), @SERIALSTAMP VARCHAR(50)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @GUID VARCHAR(50); " +
            "DECLARE @STOCK INT; " +
            "DECLARE @CURLOC INT; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "IF @SERIALSTAMP != 'X' " +
            "BEGIN " +
            "  SELECT @GUID = STRINGVALUE FROM ONEX.SETTING WHERE PROPERTY = 'SerialStamp'; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Data is missing !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @GUID != @SERIALSTAMP " +
            "  BEGIN " +
            "    SET @ERROR = 'Validation error !\nPlease try again.'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @METHOD = 'D' AND @DIRECT = 'Y' " +
            "  BEGIN " +
            "    SET @STOCK = IIF(@INOUT = 'I', 1, 0); " +
            "    IF EXISTS (SELECT T.ITEM FROM ONEX.ITEMTRANS AS T INNER JOIN ONEX.ITEM AS I ON T.ITEM = I.ID WHERE T.TRANS = @TRANS " +
            "    AND I.STOCK != @STOCK) " +
            "    BEGIN " +
            "      SET @ERROR = 'Please check the physical stock of\nSerial Number(s) in this Document !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  IF @METHOD = 'D' " +
            "  BEGIN " +
            "    SET @STOCK = IIF(@INOUT = 'I', 0, 1); " +
            "    SET @CURLOC = IIF(@INOUT = 'I', 0, @LOCATION); " +
            "  END; " +
            "  ELSE " +
            "  BEGIN " +
            "    SET @STOCK = IIF(@INOUT = 'I', 1, 0); " +
            "    SET @CURLOC = IIF(@INOUT = 'I', @LOCATION, 0); " +
            "  END; " +
            "  UPDATE ONEX.ITEM SET STOCK = @STOCK, LOCATION = @CURLOC FROM ONEX.ITEM AS I INNER JOIN ONEX.ITEMTRANS AS T " +
            "  ON T.ITEM = I.ID WHERE T.TRANS = @TRANS; " +
            "END; " +
            "RETURN;";
        }
        public static string GetSerialStamp()
        {
            // @GUID starts as 'X' and stays so unless the document is regular, its BALANCE flag is
            // 'Y' and it has at least one ITEMTRANS row; 'X' tells DELETEGENBOXCORE to skip serial
            // stock. Otherwise NEWID() is stored in its text form. An unknown @TRANS throws, and
            // because the write happens inside the transaction, any failure rolls the setting back
            // too. If the 'SerialStamp' setting row does not exist, the UPDATE changes nothing but
            // the stamp is still returned, and UPDATESNOSTOCK will later throw.
            return
            "CREATE PROCEDURE ONEX.GETSERIALSTAMP (@OPERATOR INT, @SESSION INT, @TRANS INT, @GUID VARCHAR(50) OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @TYPE CHAR(1); " +
            "DECLARE @UPDATE CHAR(1); " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(1000) = ''; " +
            "SET @GUID = 'X'; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @TYPE = TYPE, @UPDATE = BALANCE FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Document is not available now !', 51; " +
            "  END; " +
            "  IF @TYPE = 'R' AND @UPDATE = 'Y' " +
            "  BEGIN " +
            "    SELECT @COUNT = COUNT(*) FROM ONEX.ITEMTRANS WHERE TRANS = @TRANS; " +
            "    IF @COUNT > 0 " +
            "    BEGIN " +
            "      SET @GUID = NEWID(); " +
            "      UPDATE ONEX.SETTING SET STRINGVALUE = @GUID WHERE PROPERTY = 'SerialStamp'; " +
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
        public static string ValidateSNOStock()
        {
            // @T collects the union of listed and current items, with UNION dropping duplicates;
            // if it is empty, @GUID stays 'X'. Items on both sides are removed as unchanged. The
            // rest take NAME, CODE and STOCK from ITEM; new ones add @DELTA (+1 inward, -1
            // outward) and dropped ones subtract it. Any item outside 0..1 is reported. For an
            // inward document, a new item already at STOCK 1 becomes 2 and fails, and a dropped
            // item at 0 becomes -1 and fails. TOP(8) caps the listed rows, and ' . . .' is
            // appended whatever the count.
            return
            "CREATE PROCEDURE ONEX.VALDATESNOSTOCK (@OPERATOR INT, @SESSION INT, @IDS ONEX.IDTYPE READONLY, @TRANS INT, @INOUT CHAR(1), @GUID VARCHAR(50) OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @DELTA INT = 1; " +
            "DECLARE @T TABLE (ID INT, NAME VARCHAR(50), CODE VARCHAR(30), STOCK INT DEFAULT 0); " +
            "SET @DELTA = IIF(@INOUT = 'I', 1, -1); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(1000) = ''; " +
            "SET @GUID = 'X'; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  /* Select New and Old ITEMs */ " +
            "  INSERT INTO @T (ID) " +
            "  SELECT ID FROM @IDS " +
            "  UNION " +
            "  SELECT ITEM FROM ONEX.ITEMTRANS WHERE TRANS = @TRANS; " +
            "  SELECT @COUNT = COUNT(*) FROM @T; " +
            "  IF @COUNT > 0 " +
            "  BEGIN " +
            "    SET @GUID = NEWID(); " +
            "    UPDATE ONEX.SETTING SET STRINGVALUE = @GUID WHERE PROPERTY = 'SerialStamp'; " +
            "    /* Delete common ITEMs */ " +
            "    DELETE FROM @T WHERE ID IN " +
            "    (SELECT T.ID FROM @IDS AS T INNER JOIN ONEX.ITEMTRANS AS I ON T.ID = I.ITEM WHERE I.TRANS = @TRANS); " +
            "    /* Get current Stock */ " +
            "    UPDATE @T SET NAME = I.NAME, CODE = I.CODE, STOCK = I.STOCK FROM @T AS T INNER JOIN ONEX.ITEM AS I ON T.ID = I.ID; " +
            "    /* Get current Stock of newly added ITEMs */ " +
            "    UPDATE @T SET STOCK = T.STOCK + @DELTA FROM @T AS T INNER JOIN @IDS AS I ON T.ID = I.ID; " +
            "    /* Get current Stock of old but excluded ITEMs */ " +
            "    SET @DELTA = -1 * @DELTA; " +
            "    UPDATE @T SET STOCK = T.STOCK + @DELTA FROM @T AS T INNER JOIN ONEX.ITEMTRANS AS I ON T.ID = I.ITEM WHERE I.TRANS = @TRANS; " +
            "    /* Delete ITEMs having valid Stock */ " +
            "    DELETE FROM @T WHERE STOCK >= 0 AND STOCK <= 1; " +
            "    SELECT @COUNT = COUNT(*) FROM @T; " +
            "    IF @COUNT > 0 " +
            "    BEGIN " +
            "      SELECT TOP(8) @ERROR = @ERROR + 'Name : ' + NAME + ' Code : ' + CODE + CHAR(13) + CHAR(10) FROM @T; " +
            "      SET @ERROR = @ERROR + ' . . .' + CHAR(13) + CHAR(10); " +
            "      SET @ERROR = @ERROR + 'Please check the physical' + CHAR(13) + CHAR(10); " +
            "      SET @ERROR = @ERROR + 'stock of the above before continuing !'; " +
            "      THROW @ENO, @ERROR, 51; " +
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
        public static string PaidBill()
        {
            // The checks run in order: the row must exist, its TYPE must be 'R', and LOCKED must
            // not be 'Y'. Deleted or non-regular documents get the same 'not available' text as a
            // missing one. The UPDATE's row count is tested again before commit.
            return
            "CREATE PROCEDURE ONEX.PAIDBILL (@OPERATOR INT, @SESSION INT, @TRANS INT, @RECEIVED DECIMAL(18,4)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @TYPE CHAR(1); " +
            "DECLARE @LOCKED CHAR(1); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200) = 'Document is not availble now !'; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @TYPE = TYPE, @LOCKED = LOCKED FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @TYPE != 'R' " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @LOCKED = 'Y' " +
            "  BEGIN " +
            "    THROW @ENO, 'Document is locked.\nCan not modify now !', 51; " +
            "  END; " +
            "  UPDATE ONEX.TRANS SET RECEIVED = @RECEIVED WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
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
        public static string AddTrans()
        {
            // Numbering runs only for regular documents outside mode 'E' with SERIES > 0, and
            // UPDLOCK, HOLDLOCK on the YEARSERIES row make concurrent saves take distinct
            // suffixes. Example: prefix 'INV/' with WIDTH 10 leaves 6 digits, so suffix 42 gives
            // 'INV/000042' with ZERO 'Y' and 'INV/42' otherwise, and 1000000 throws. A regular
            // document 16 parent feeds one derived document 7 or 14 until RESETINVOICED runs.
            // Edits and 'F'/'P' parents move TRANSCOMM, then DELETEGENBOXCORE reverses the parent.
            // Audited edits (regular, DOCUMENT ≤ 11) keep the parent and set TYPE 'D' only
            // afterwards, because ADDPOINTS and UPDATEDAMAGED act only on 'R'.
            return
            "CREATE PROCEDURE ONEX.ADDTRANS (@DOCUMENT INT, @SUBDOCUMENT INT, @MODE CHAR(1), @PARENT INT, @PARENTTYPE CHAR(1), @TYPE CHAR(1), " +
            "@LOCATION INT, @TILL INT, @EMPLOYEE INT, @FINYEAR INT, @DATE DATETIME, @REVERSEDATE CHAR(8), @NUMBER VARCHAR(20), @SERIES INT, " +
            "@UPDATE CHAR(1), @INOUT CHAR(1), @SERIALSTAMP VARCHAR(50), @SESSION INT, @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @T TABLE (ID INT); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "DECLARE @HID INT; " +
            "DECLARE @LID INT; " +
            "DECLARE @PID INT; " +
            "DECLARE @PREFIX VARCHAR(15) = ''; " +
            "DECLARE @ZERO CHAR(1); " +
            "DECLARE @WIDTH INT; " +
            "DECLARE @SUFFIX INT; " +
            "DECLARE @DELETEROWS CHAR(1) = 'Y'; " +
            "/* Sales Order : Invoiced */" +
            "DECLARE @PDOCUMENT INT = 0; " +
            "DECLARE @INVOICED CHAR(1) = 'N'; " +
            "SET @NID = 0; " +
            "SET @NNUMBER = @NUMBER; " +
            "/* Check Parent Validity */ " +
            "IF @PARENT > 0 " +
            "BEGIN " +
            "  SELECT @PDOCUMENT = DOCUMENT, @INVOICED = INVOICED, @HID = HID, @LID = LID, @PID = PID FROM ONEX.TRANS WHERE ID = @PARENT; " +
            "END; " +
            "/* Get Number */ " +
            "IF @TYPE = 'R' AND @MODE != 'E' AND @SERIES > 0 " +
            "BEGIN " +
            "  SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document Number Series is not available now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SET @WIDTH = @WIDTH - LEN(@PREFIX); " +
            "  IF @WIDTH <= 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document Number width is not sufficient !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR); " +
            "    SET @SUFFIX = 0; " +
            "  END; " +
            "  SET @SUFFIX = @SUFFIX + 1; " +
            "  UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR; " +
            "  SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX))); " +
            "  IF LEN(@NUMBER) > @WIDTH " +
            "  BEGIN " +
            "    SET @ERROR = 'Document Number width is not sufficient !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER; " +
            "  SET @NUMBER = LTRIM(RTRIM(@NUMBER)); " +
            "  SET @NNUMBER = @NUMBER; " +
            "END; " +
            "/* Add to TRANS and set HID, LID, PID */ " +
            "INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, EMPLOYEE, FINYEAR, DATE, DATESORT, TRANSORT, REVERSEDATE, NUMBER, BALANCE, " +
            "GOODSINOUT, TIMESTAMP) OUTPUT INSERTED.ID INTO @T VALUES (@DOCUMENT, @SUBDOCUMENT, @TYPE, @LOCATION, @TILL, @EMPLOYEE, @FINYEAR, @DATE, " +
            "ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE, @NUMBER, @UPDATE, @INOUT, ONEX.TOLOCALDATETIME(GETDATE())); " +
            "SELECT @NID = ID FROM @T; " +
            "/* New Document */ " +
            "IF @MODE = 'N' " +
            "BEGIN " +
            "  UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID; " +
            "END; " +
            "/* Edit Document */ " +
            "IF @MODE = 'E' " +
            "BEGIN " +
            "  UPDATE ONEX.TRANS SET HID = @HID, LID = @LID, PID = @PID WHERE ID = @NID; " +
            "END; " +
            "/* Derive Document : Regular-Derived. Draft/Template-New Document */ " +
            "IF @MODE = 'D' " +
            "BEGIN " +
            "  IF @PARENTTYPE = 'R' " +
            "  BEGIN " +
            "    UPDATE ONEX.TRANS SET HID = @HID, LID = @NID, PID = @LID WHERE ID = @NID; " +
            "  END; " +
            "  ELSE " +
            "  BEGIN " +
            "    UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID; " +
            "  END; " +
            "  /* Sales Order : Invoiced */ " +
            "  IF @MODE = 'D' AND @PARENTTYPE = 'R' AND @PDOCUMENT = 16 AND @TYPE = 'R' AND (@DOCUMENT = 7 OR @DOCUMENT = 14) " +
            "  BEGIN " +
            "    IF @INVOICED = 'Y' " +
            "    BEGIN " +
            "      SET @ERROR = 'Selected Sales Order\nhas already been invoiced or delivered !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    UPDATE ONEX.TRANS SET INVOICED = 'Y' WHERE ID = @PARENT; " +
            "  END; " +
            "END; " +
            "/* Delete Parent Document : Edited or Draft/Pending Conversion */ " +
            "IF @MODE = 'E' OR @PARENTTYPE = 'F' OR @PARENTTYPE = 'P' " +
            "BEGIN " +
            "  UPDATE ONEX.TRANSCOMM SET TRANS = @NID WHERE TRANS = @PARENT; " +
            "  /* Audit Trail */ " +
            "  IF @MODE = 'E' AND @TYPE = 'R' AND @DOCUMENT <= 11 " +
            "  BEGIN " +
            "    SET @DELETEROWS = 'N'; " +
            "    UPDATE ONEX.TRANS SET NEXTTRANS = @NID WHERE ID = @PARENT; " +
            "    UPDATE ONEX.TRANS SET PREVTRANS = @PARENT WHERE ID = @NID; " +
            "    UPDATE ONEX.TRANSINFO SET DSESSION = @SESSION WHERE TRANS = @PARENT; " +
            "    UPDATE ONEX.TRANSINFO SET DELDATE = ONEX.TOLOCALDATETIME(GETDATE()) WHERE TRANS = @PARENT; " +
            "    UPDATE ONEX.FINTRANS SET TRANSTYPE = 'D' WHERE TRANS = @PARENT; " +
            "  END; " +
            "  EXEC ONEX.DELETEGENBOXCORE @PARENT, @DELETEROWS, 'N', @SERIALSTAMP; " +
            "  IF @DELETEROWS = 'N' " +
            "  BEGIN " +
            "    UPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @PARENT; " +
            "  END; " +
            "END; " +
            "RETURN;";
        }
        public static string AddInvTrans()
        {
            // Each line finds or creates the INVENTORY row for its goods, batch and location. With
            // @UPDATE 'Y' and NOSTOCK 'N', an inward line adds a GDBAL debit row tagged with
            // TRANS, valued at AMOUNT + DELTAVALUE - DPOSTED (1000 + 50 - 30 = 1020), and raises
            // STOCK. An outward line adds quantity and AMOUNT to one shared credit row per
            // inventory and date, lowers STOCK, and with @NEGATIVE 'Y' throws for tracked goods of
            // TYPE 'G' that fall below zero; with a card and scheme it also adds a CARDSCHEME row.
            // LAND > 0 sets the batch COSTRATE. New ids are mapped back by SNO, which must be
            // unique.
            return
            "CREATE PROCEDURE ONEX.ADDINVTRANS (@TRANS INT, @LOCATION INT, @DATE DATETIME, @UPDATE CHAR(1), @INOUT CHAR(1), @NEGATIVE CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @COUNT INT; " +
            "DECLARE @COUNTER INT; " +
            "DECLARE @GOODS INT; " +
            "DECLARE @BATCH INT; " +
            "DECLARE @CONVERSION DECIMAL(18,4); " +
            "DECLARE @QUANTITY DECIMAL(18,4); " +
            "DECLARE @AMOUNT DECIMAL(18,4); " +
            "DECLARE @DELTAVALUE DECIMAL(18,4); " +
            "DECLARE @GDBAL INT; " +
            "DECLARE @INVENTORY INT; " +
            "DECLARE @T TABLE (ID INT, SNO INT); " +
            "DECLARE @NAME VARCHAR(50); " +
            "DECLARE @TYPE CHAR(1); " +
            "DECLARE @DPOSTED DECIMAL(18,4); " +
            "DECLARE @CURSTOCK DECIMAL(18,4); " +
            "DECLARE @LAND DECIMAL(18,4) = 0; " +
            "DECLARE @CARDID INT; " +
            "DECLARE @SCHEMEID INT; " +
            "DECLARE @TRACKED CHAR(1); " +
            "DECLARE @NOSTOCK CHAR(1); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SELECT @COUNT = COUNT(*) FROM #INVTRANS; " +
            "SET @COUNTER = 0; " +
            "WHILE @COUNTER < @COUNT " +
            "BEGIN " +
            "  SET @COUNTER = @COUNTER + 1; " +
            "  /* Get and Set INVENTORY */ " +
            "  SELECT @GOODS = GOODS, @BATCH = BATCH, @CONVERSION = CONVERSION, @QUANTITY = QUANTITY, @AMOUNT = AMOUNT, @DPOSTED = DPOSTED, " +
            "  @DELTAVALUE = DELTAVALUE, @CARDID = CARDID, @SCHEMEID = SCHEMEID, @LAND = LAND, @NOSTOCK = NOSTOCK FROM #INVTRANS WHERE COUNTER = @COUNTER; " +
            "  SELECT @INVENTORY = ID FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.INVENTORY (GOODS, BATCH, LOCATION, CONVERSION) OUTPUT INSERTED.ID, 0 INTO @T VALUES (@GOODS, @BATCH, @LOCATION, @CONVERSION); " +
            "    SELECT @INVENTORY = ID FROM @T; " +
            "    DELETE FROM @T; " +
            "  END; " +
            "  UPDATE #INVTRANS SET INVENTORY = @INVENTORY WHERE COUNTER = @COUNTER; " +
            "  /* Update GDBAL and INVENTORY.STOCK */ " +
            "  IF @UPDATE = 'Y' AND @NOSTOCK = 'N' " +
            "  BEGIN " +
            "    IF @INOUT = 'I' " +
            "    BEGIN " +
            "      SET @AMOUNT = @AMOUNT + @DELTAVALUE - @DPOSTED; " +
            "      INSERT INTO ONEX.GDBAL (TRANS, GOODS, BATCH, LOCATION, INVENTORY, DATE, QUANTITY, SIDE, AMOUNT, SORTCOL) VALUES " +
            "      (@TRANS, @GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, @QUANTITY, 'D', @AMOUNT, ONEX.GETDATESORT(@DATE)); " +
            "      UPDATE ONEX.INVENTORY SET STOCK = STOCK + @QUANTITY WHERE ID = @INVENTORY; " +
            "    END; " +
            "    ELSE " +
            "    BEGIN " +
            "      SELECT @GDBAL = ID FROM ONEX.GDBAL WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION AND INVENTORY = @INVENTORY AND DATE = @DATE " +
            "      AND TYPE = 'T' AND SIDE = 'C'; " +
            "      IF @@ROWCOUNT = 0 " +
            "      BEGIN " +
            "        INSERT INTO ONEX.GDBAL (GOODS, BATCH, LOCATION, INVENTORY, DATE, SIDE, SORTCOL) OUTPUT INSERTED.ID, 0 INTO @T VALUES " +
            "        (@GOODS, @BATCH, @LOCATION, @INVENTORY, @DATE, 'C', ONEX.GETDATESORT(@DATE)); " +
            "        SELECT @GDBAL = ID FROM @T; " +
            "        DELETE FROM @T; " +
            "      END; " +
            "      UPDATE ONEX.GDBAL SET QUANTITY = QUANTITY + @QUANTITY, AMOUNT = AMOUNT + @AMOUNT WHERE ID = @GDBAL; " +
            "      UPDATE ONEX.INVENTORY SET STOCK = STOCK - @QUANTITY WHERE ID = @INVENTORY; " +
            "      /* Negative Stock */ " +
            "      IF @NEGATIVE = 'Y' " +
            "      BEGIN " +
            "        SELECT @CURSTOCK = STOCK FROM ONEX.INVENTORY WHERE ID = @INVENTORY; " +
            "        IF @CURSTOCK < 0 " +
            "        BEGIN " +
            "          SELECT @NAME = NAME, @TYPE = TYPE, @TRACKED = INVENTORY FROM ONEX.GOODS WHERE ID = @GOODS; " +
            "          IF @TYPE = 'G' AND @TRACKED = 'Y' " +
            "          BEGIN " +
            "            SET @ERROR = @NAME + '\nNot enough quantity in stock !'; " +
            "            THROW @ENO, @ERROR, 51; " +
            "          END; " +
            "        END; " +
            "      END; " +
            "      IF @CARDID > 0 AND @SCHEMEID > 0 " +
            "      BEGIN " +
            "        INSERT INTO ONEX.CARDSCHEME (TRANS, CARDHOLDER, SCHEME, QUANTITY) VALUES (@TRANS, @CARDID, @SCHEMEID, @QUANTITY); " +
            "      END; " +
            "    END; " +
            "  END; " +
            "  IF @LAND > 0 " +
            "  BEGIN " +
            "    UPDATE ONEX.BATCH SET COSTRATE = @LAND WHERE ID = @BATCH; " +
            "  END; " +
            "END; " +
            "DELETE FROM @T; " +
            "/* Insert into INVTRANS and get ID */ " +
            "INSERT INTO ONEX.INVTRANS (SNO, TRANS, GOODS, BATCH, INVENTORY, DIVISION, QUANTITY, APPLIEDRATE, TAXINCLUDED, FREE, REPLACED, AMOUNT, DISCOUNT, " +
            "DPERCENT, NDISCOUNT, ADISCOUNT, TAXABLE, DPOSTED, NET, SCHEME, DEFAULTCESS, STATECESS, NONADVOLCESS, NOSTOCK, MAINTAX, FULLITC, MANUALRATE, MANUALDISCOUNT, " +
            "MANUALLINK, MANUALTAXABLE, FIRSTAT, SECONDAT, TAXED, ACCOUNT, DELTAVALUE, ORDERED, ALTQUANTITY, UNITS, COSTRATE, OLDCOSTRATE, MRP, SRATE, EXPENSES, AMDPOSTED, TAXPOSTED, " +
            "COST, NARRATION) " +
            "OUTPUT INSERTED.ID, INSERTED.SNO INTO @T SELECT SNO, TRANS, GOODS, BATCH, INVENTORY, DIVISION, QUANTITY, APPLIEDRATE, TAXINCLUDED, FREE, REPLACED, AMOUNT, " +
            "DISCOUNT, DPERCENT, NDISCOUNT, ADISCOUNT, TAXABLE, DPOSTED, NET, SCHEME, DEFAULTCESS, STATECESS, NONADVOLCESS, NOSTOCK, MAINTAX, FULLITC, MANUALRATE, MANUALDISCOUNT, " +
            "MANUALLINK, MANUALTAXABLE, FIRSTAT, SECONDAT, TAXED, ACCOUNT, DELTAVALUE, ORDERED, ALTQUANTITY, UNITS, COSTRATE, OLDCOSTRATE, MRP, SRATE, EXPENSES, AMDPOSTED, " +
            "TAXPOSTED, COST, NARRATION FROM #INVTRANS; " +
            "/* Update #INVTRANS.INVTRANS */ " +
            "UPDATE #INVTRANS SET INVTRANS = T.ID FROM #INVTRANS AS I INNER JOIN @T AS T ON I.SNO = T.SNO; " +
            "RETURN;";
        }
        /// <summary>
        /// Returns the script for ONEX.ADDITEMTRANS, which copies the serial-item links in the
        /// caller's #ITEMTRANS into ITEMTRANS. SAVEGENBOX fills TRANS, INVTRANS and INVENTORY in
        /// #ITEMTRANS first. It also runs this procedure before UPDATESNOSTOCK, which finds the
        /// items through these rows.
        /// </summary>
        public static string AddItemTrans()
        {
            // No checks are made here. An empty #ITEMTRANS inserts nothing, and a row whose SNO
            // matched no #INVTRANS line keeps whatever INVTRANS and INVENTORY values it arrived
            // with.
            return
            "CREATE PROCEDURE ONEX.ADDITEMTRANS " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "INSERT INTO ONEX.ITEMTRANS (TRANS, INVTRANS, INVENTORY, ITEM) SELECT TRANS, INVTRANS, INVENTORY, ITEM FROM #ITEMTRANS; " +
            "RETURN;";
        }
        /// <summary>
        /// Returns the script for ONEX.ADDGSTCHARGETRANS, which copies tax lines from #GSTTRANS
        /// into GSTTRANS and charge lines from #CHARGETRANS into CHARGETRANS.
        /// </summary>
        public static string AddGSTChargeTrans()
        {
            // Both temp tables must exist when this runs, even if they are empty. SAVEGENBOX
            // creates both from its table-valued parameters and first links their INVTRANS column
            // to #INVTRANS by SNO. Rows with no SNO match keep the INVTRANS value they were passed
            // with.
            return
            "CREATE PROCEDURE ONEX.ADDGSTCHARGETRANS " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "INSERT INTO ONEX.GSTTRANS (TRANS, INVTRANS, TAXTYPE, RATE, TAXABLE, TAX, ITC) SELECT TRANS, INVTRANS, TAXTYPE, RATE, TAXABLE, TAX, ITC FROM #GSTTRANS; " +
            "INSERT INTO ONEX.CHARGETRANS (TRANS, INVTRANS, ACCOUNT, BASE, RATE, AMOUNT, EFFECT) SELECT TRANS, INVTRANS, ACCOUNT, BASE, RATE, AMOUNT, EFFECT FROM #CHARGETRANS; " +
            "RETURN;";
        }
        public static string AddFinTrans()
        {
            // The lines are inserted unconditionally, but balances change only when @UPDATE is 'Y'
            // and @DOCUMENT is 9 or less. The loop walks COUNTER from 1 to N, so #FINTRANS must
            // number its lines that way. For each line, a SELECT followed by @@ROWCOUNT = 0
            // detects a missing ADBAL or AYBAL row and inserts it before adding. Example: a debit
            // of 500 to account 7 in year 3 adds 500 to ADBAL(7, date).DEBIT and to AYBAL(7,
            // 3).DEBIT, then stamps UPDATED on account 7.
            return
            "CREATE PROCEDURE ONEX.ADDFINTRANS (@FINYEAR INT, @DOCUMENT INT, @TRANSTYPE CHAR(1), @DATE DATETIME, @NUMBER VARCHAR(20), @TRANS INT, @UPDATE CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @COUNT INT; " +
            "DECLARE @COUNTER INT; " +
            "DECLARE @ACCOUNT INT; " +
            "DECLARE @DEBIT DECIMAL(18,4); " +
            "DECLARE @CREDIT DECIMAL(18,4); " +
            "INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER, TYPE, AUTOMATIC, ACCOUNT, OACCOUNT, " +
            "SUBACCOUNT, DEBIT, CREDIT, RECONCILED, RECONDATE, EXPENSE, NARRATION) SELECT @TRANS, @DOCUMENT, @TRANSTYPE, @DATE, ONEX.GETDATESORT(@DATE), " +
            "ONEX.GETDATESORT(@DATE) + @NUMBER, @NUMBER, TYPE, AUTOMATIC, ACCOUNT, OACCOUNT, SUBACCOUNT, DEBIT, CREDIT, RECONCILED, RECONDATE, EXPENSE, NARRATION FROM #FINTRANS; " +
            "IF @UPDATE = 'Y' AND @DOCUMENT <= 9 " +
            "BEGIN " +
            "  SELECT @COUNT = COUNT(*) FROM #FINTRANS; " +
            "  IF @COUNT > 0 " +
            "  BEGIN " +
            "    SET @COUNTER = 0; " +
            "    WHILE @COUNTER < @COUNT " +
            "    BEGIN " +
            "      SET @COUNTER = @COUNTER + 1; " +
            "      SELECT @ACCOUNT = ACCOUNT, @DEBIT = DEBIT, @CREDIT = CREDIT FROM #FINTRANS WHERE COUNTER = @COUNTER; " +
            "      SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE = @DATE; " +
            "      IF @@ROWCOUNT = 0 " +
            "      BEGIN " +
            "        INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@ACCOUNT, @DATE); " +
            "      END; " +
            "      UPDATE ONEX.ADBAL SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT + @CREDIT WHERE ACCOUNT = @ACCOUNT AND DATE = @DATE; " +
            "      SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR = @FINYEAR; " +
            "      IF @@ROWCOUNT = 0 " +
            "      BEGIN " +
            "        INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@ACCOUNT, @FINYEAR); " +
            "      END; " +
            "      UPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT + @CREDIT WHERE ACCOUNT = @ACCOUNT AND FINYEAR = @FINYEAR; " +
            "      UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ACCOUNT; " +
            "    END; " +
            "  END; " +
            "END " +
            "RETURN;";
        }
        /// <summary>
        /// Returns the script for ONEX.UPDATETRANS, which copies the header fields of the caller's
        /// #TRANS onto the TRANS row whose ID equals #TRANS.TRANS. ADDTRANS inserts only the
        /// identity, numbering and date columns, so this step supplies the account, card holder,
        /// tax and address settings.
        /// </summary>
        public static string UpdateTrans()
        {
            // SAVEGENBOX sets #TRANS.TRANS to the new @NID just before this runs. It must come
            // before ADDPOINTS and UPDATEDAMAGED, which read CARDHOLDER and ACCOUNT from TRANS.
            // LOCKED is copied as well, so a document can be saved already locked.
            return
            "CREATE PROCEDURE ONEX.UPDATETRANS " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "UPDATE ONEX.TRANS SET  DOCNAME = R.DOCNAME, BILL = R.BILL, CREDITPERIOD = R.CREDITPERIOD, PRIORPERIOD = R.PRIORPERIOD, " +
            "PRINTFORM = R.PRINTFORM, TOPRINT = R.TOPRINT, LOCKED = R.LOCKED, MIXED = R.MIXED, SUPPLYTYPE = R.SUPPLYTYPE, RELATION = R.RELATION, " +
            "ACCOUNT = R.ACCOUNT, PEOPLE = R.PEOPLE, SALESMAN = R.SALESMAN, ROUTE = R.ROUTE, CARDHOLDER = R.CARDHOLDER, CONSULTANT = R.CONSULTANT, JOBWORK = R.JOBWORK, " +
            "WORKORDER = R.WORKORDER, PROJECT = R.PROJECT, BOM = R.BOM, MOVEMENTTYPE = R.MOVEMENTTYPE, NOTEREASON = R.NOTEREASON, INVOICETYPE = R.INVOICETYPE, " +
            "PRICECATEGORY = R.PRICECATEGORY, EXCHANGE = R.EXCHANGE, TAXADJUSTMENT = R.TAXADJUSTMENT, TAXRULE = R.TAXRULE, TAXABLE = R.TAXABLE, AMOUNTPOST = R.AMOUNTPOST, " +
            "TAXPOST = R.TAXPOST, TAXFREE = R.TAXFREE, REVISED = R.REVISED, MISSING = R.MISSING, REFUND = R.REFUND, INOUT = R.INOUT, MAINTAX = R.MAINTAX, ALTTAX = R.ALTTAX, " +
            "REGISTERED = R.REGISTERED, COMPOSIT = R.COMPOSIT, TOURIST = R.TOURIST, ZERORATE = R.ZERORATE, EXEMPT = R.EXEMPT, RCM = R.RCM, DAILYLIMIT = R.DAILYLIMIT, " +
            "ITC = R.ITC, TIN = R.TIN, STATE = R.STATE, COUNTRY = R.COUNTRY, AMOUNT = R.AMOUNT, RECEIVED = R.RECEIVED, BILLTO = R.BILLTO, " +
            "SHIPTO = R.SHIPTO, SALETYPE = R.SALETYPE, RDOCUMENT = R.RDOCUMENT, RID = R.RID, SEQNO = R.SEQNO, NAME = R.NAME, DESCRIPTION = R.DESCRIPTION " +
            "FROM ONEX.TRANS AS T INNER JOIN #TRANS AS R ON T.ID = R.TRANS; " +
            "RETURN;";
        }
        /// <summary>
        /// Returns the script for ONEX.ADDTRANSINFO, which inserts the caller's #TRANSINFO rows
        /// into TRANSINFO as the document's detail record.
        /// </summary>
        public static string AddTransInfo()
        {
            // SAVEGENBOX sets #TRANSINFO.TRANS to @NID first and fills PROPERTIES with a separate
            // UPDATE afterwards. The POINTS and REDEEMED copied here are what ADDPOINTS applies to
            // the card. DELETEGENBOX and ADDTRANS later stamp DSESSION and DELDATE on this row
            // when the document is retired.
            return
            "CREATE PROCEDURE ONEX.ADDTRANSINFO " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "INSERT INTO ONEX.TRANSINFO (TRANS, REFDATE, REFNUMBER, ORDDATE, ORDNUMBER, ORIDATE, ORINUMBER, OINVDATE, OINVNUMBER, EXPECTED, COMMISSION, " +
            "CHEQUE, BANK, CSESSION, POINTS, REDEEMED, ECOM, PORT, BILLDATE, BILLNUMBER, IMPORTPERMIT, MANUALDISCOUNT, DISCOUNT, ADDRESSA, ADDRESSB, CITY, " +
            "STATENAME, PIN, PHONE, LICENCEA, LICENCEB, PAN, DESPATCH, DELIVERY, SHIPNAME, SHIPTIN, SHIPADDRESSA, SHIPADDRESSB, SHIPCITY, SHIPSTATE, SHIPSTATENAME, " +
            "SHIPCOUNTRY, SHIPPIN, SHIPPHONE, SHIPMETHOD, TRANSPORTER, DISTANCE, WEIGHT, VEHICLE, TRANSDOC, TRANSDATE, EWAY, EWAYINOUT, VEHICLETYPE, EWAYCANCELREASON, " +
            "PAYMENTTERM, NARRATION) SELECT TRANS, REFDATE, REFNUMBER, ORDDATE, ORDNUMBER, ORIDATE, ORINUMBER, OINVDATE, OINVNUMBER, EXPECTED, COMMISSION, CHEQUE, BANK, CSESSION, " +
            "POINTS, REDEEMED, ECOM, PORT, BILLDATE, BILLNUMBER, IMPORTPERMIT, MANUALDISCOUNT, DISCOUNT, ADDRESSA, ADDRESSB, CITY, STATENAME, PIN, PHONE, LICENCEA, LICENCEB, PAN, " +
            "DESPATCH, DELIVERY, SHIPNAME, SHIPTIN, SHIPADDRESSA, SHIPADDRESSB, SHIPCITY, SHIPSTATE, SHIPSTATENAME, SHIPCOUNTRY, SHIPPIN, SHIPPHONE, SHIPMETHOD, TRANSPORTER, " +
            "DISTANCE, WEIGHT, VEHICLE, TRANSDOC, TRANSDATE, EWAY, EWAYINOUT, VEHICLETYPE, EWAYCANCELREASON, PAYMENTTERM, NARRATION FROM #TRANSINFO; " +
            "RETURN;";
        }
        public static string AddBills()
        {
            // An empty #BILL does nothing. Once the 0s on one side are filled, every row's other
            // side must be a regular TRANS row of the party account. The check compares joined
            // rows with all #BILL rows, so a single unmatched row throws. Example: with party
            // account 55, saving 900 turns rows (0, 700) and (0, 701) into (900, 700) and (900,
            // 701). If 700 and 701 are regular documents with ACCOUNT 55, the count is 2 of 2 and
            // both rows are inserted.
            return
            "CREATE PROCEDURE ONEX.ADDBILLS (@TRANS INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ACCOUNT INT; " +
            "DECLARE @COUNT INT; " +
            "DECLARE @ROWS INT; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET @ERROR = 'Invalid Bill-wise Allocation !'; " +
            "SELECT @COUNT =  COUNT(*) FROM #BILL; " +
            "IF @COUNT > 0 " +
            "BEGIN " +
            "  /* Get Party Account and Set BILL/PAYMENT with it if it is 0. Check BILL/PAYMENT is valid */ " +
            "  SELECT @ACCOUNT = ACCOUNT FROM #TRANS AS T WHERE T.TRANS = @TRANS; " +
            "  UPDATE #BILL SET BILL = @TRANS WHERE BILL = 0; " +
            "  IF @@ROWCOUNT > 0 " +
            "  BEGIN " +
            "    SELECT @ROWS = COUNT(*) FROM #BILL AS B INNER JOIN ONEX.TRANS T ON T.ID = B.PAYMENT WHERE T.TYPE = 'R' AND T.ACCOUNT = @ACCOUNT; " +
            "    IF @ROWS != @COUNT " +
            "    BEGIN " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  UPDATE #BILL SET PAYMENT = @TRANS WHERE PAYMENT = 0; " +
            "  IF @@ROWCOUNT > 0 " +
            "  BEGIN " +
            "    SELECT @ROWS = COUNT(*) FROM #BILL AS B INNER JOIN ONEX.TRANS T ON T.ID = B.BILL WHERE T.TYPE = 'R' AND T.ACCOUNT = @ACCOUNT; " +
            "    IF @ROWS != @COUNT " +
            "    BEGIN " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  INSERT INTO ONEX.BILL (BILL, PAYMENT, AMOUNT) SELECT BILL, PAYMENT, AMOUNT FROM #BILL; " +
            "END; " +
            "RETURN;";
        }
        /// <summary>
        /// Returns the script for ONEX.SAVEGENBOX, the entry point for saving a goods document in
        /// one serializable transaction. After the session and role checks, it copies each
        /// table-valued parameter into a temp table, because the helpers it calls read #DERIVE,
        /// #NOTDERIVE, #TRANS, #TRANSINFO, #INVTRANS, #GSTTRANS, #CHARGETRANS, #ITEMTRANS,
        /// #FINTRANS and #BILL by name. Temp tables created here are visible to those callees and
        /// are dropped when this procedure ends. An error in any helper rolls back everything,
        /// including the series suffix, serial-stock changes and the parent's reversal.
        /// </summary>
        public static string SaveGenBox()
        {
            // Order matters. VALIDATETRANS needs #DERIVE and #NOTDERIVE. ADDTRANS yields @NID and
            // @NNUMBER for every later step. ADDINVTRANS fills #INVTRANS.INVTRANS and INVENTORY,
            // which the GST, charge, item and note rows copy by SNO. ADDITEMTRANS precedes
            // UPDATESNOSTOCK. UPDATEDAMAGED and ADDPOINTS run last so they see the finished rows.
            // For a regular document 10 with TLOC 'Y', the document 11 named by @SDID gets SDID =
            // @NID; VALIDATETRANS uses this to refuse a second receipt, and DELETEGENBOX clears
            // it. Serial stock changes only when @UPDATE is 'Y' and the stamp is not 'X'.
            return
            "CREATE PROCEDURE ONEX.SAVEGENBOX (@OPERATOR INT, @SESSION INT, @DOCUMENT INT, @SUBDOCUMENT INT, @MODE CHAR(1), @PARENT INT, @PARENTTYPE CHAR(1), " +
            "@TYPE CHAR(1), @MULTIDERIVED CHAR(1), @LOCATION INT, @TILL INT, @EMPLOYEE INT, @FINYEAR INT, @DATE DATETIME, @REVERSEDATE CHAR(8), @NUMBER VARCHAR(20), " +
            "@SERIES INT, @UPDATE CHAR(1), @INOUT CHAR(1), @NEGATIVE CHAR(1), @TLOC CHAR(1), @DLOC INT, @OPER INT, @SDID INT, " +
            "@INVTRANS ONEX.INVENTORYTYPE READONLY, @GSTTRANS ONEX.GSTTYPE READONLY, @CHARGETRANS ONEX.CHARGETYPE READONLY, @ITEMTRANS ONEX.ITEMTYPE READONLY, " +
            "@FINTRANS ONEX.FINANCETYPE READONLY, @TRANS ONEX.TRANSTYPE READONLY, @TRANSINFO ONEX.TRANSINFOTYPE READONLY, @DERIVE ONEX.IDTYPE READONLY, @NOTDERIVE ONEX.IDTYPE READONLY, " +
            "@TAXTYPES ONEX.IDTYPE READONLY, @BILL ONEX.BILLTYPE READONLY, @ADVANCE ONEX.ADVANCETYPE READONLY, @NOTETRANS ONEX.NOTETYPE READONLY, @PROPERTIES XML, @STAMP VARCHAR(50), " +
            "@SERIALSTAMP VARCHAR(50), @COMPLETED CHAR(1), @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @T TABLE (ID INT); " +
            "DECLARE @QUANTITY INT = 0; " +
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
            "  /* Validate Transaction */ " +
            "  SELECT * INTO #DERIVE FROM @DERIVE; " +
            "  SELECT * INTO #NOTDERIVE FROM @NOTDERIVE; " +
            "  EXEC ONEX.VALIDATETRANS @DOCUMENT, @MODE, @PARENT, @PARENTTYPE, @TYPE, @MULTIDERIVED, @FINYEAR, @DATE, @STAMP, @TLOC, @SDID; " +
            "  /* Add TRANS */ " +
            "  EXEC ONEX.ADDTRANS @DOCUMENT, @SUBDOCUMENT, @MODE, @PARENT, @PARENTTYPE, @TYPE, @LOCATION, @TILL, @EMPLOYEE, " +
            "  @FINYEAR, @DATE, @REVERSEDATE, @NUMBER, @SERIES, " +
            "  @UPDATE, @INOUT, @SERIALSTAMP, @SESSION, @NID OUTPUT, @NNUMBER OUTPUT; " +
            "  /* TRANS update */ " +
            "  SELECT * INTO #TRANS FROM @TRANS; " +
            "  UPDATE #TRANS SET TRANS = @NID; " +
            "  EXEC ONEX.UPDATETRANS; " +
            "  /* TRANSINFO Add */ " +
            "  SELECT * INTO #TRANSINFO FROM @TRANSINFO; " +
            "  UPDATE #TRANSINFO SET TRANS = @NID; " +
            "  EXEC ONEX.ADDTRANSINFO; " +
            "  /* Save Properties */ " +
            "  UPDATE ONEX.TRANSINFO SET PROPERTIES = @PROPERTIES WHERE TRANS = @NID; " +
            "  /* INVTRANS update */ " +
            "  SELECT * INTO #INVTRANS FROM @INVTRANS; " +
            "  UPDATE #INVTRANS SET TRANS = @NID; " +
            "  EXEC ONEX.ADDINVTRANS @NID, @LOCATION, @DATE, @UPDATE, @INOUT, @NEGATIVE; " +
            "  /* GSTTRANS, CHARGETRANS and ITEMTRANS update */ " +
            "  SELECT * INTO #GSTTRANS FROM @GSTTRANS; " +
            "  UPDATE #GSTTRANS SET TRANS = @NID; " +
            "  UPDATE #GSTTRANS SET INVTRANS = I.INVTRANS FROM #GSTTRANS AS G INNER JOIN #INVTRANS AS I ON G.SNO = I.SNO; " +
            "  SELECT * INTO #CHARGETRANS FROM @CHARGETRANS; " +
            "  UPDATE #CHARGETRANS SET TRANS = @NID; " +
            "  UPDATE #CHARGETRANS SET INVTRANS = I.INVTRANS FROM #CHARGETRANS AS C INNER JOIN #INVTRANS AS I ON C.SNO = I.SNO; " +
            "  EXEC ONEX.ADDGSTCHARGETRANS; " +
            "  SELECT * INTO #ITEMTRANS FROM @ITEMTRANS; " +
            "  UPDATE #ITEMTRANS SET TRANS = @NID; " +
            "  UPDATE #ITEMTRANS SET INVTRANS = I.INVTRANS, INVENTORY = I.INVENTORY FROM #ITEMTRANS AS T INNER JOIN #INVTRANS AS I ON T.SNO = I.SNO; " +
            "  EXEC ONEX.ADDITEMTRANS; " +
            "  /* NOTETRANS update */ " +
            "  SELECT * INTO #NOTETRANS FROM @NOTETRANS; " +
            "  UPDATE #NOTETRANS SET TRANS = @NID; " +
            "  UPDATE #NOTETRANS SET INVTRANS = I.INVTRANS, INVENTORY = I.INVENTORY FROM #NOTETRANS AS T INNER JOIN #INVTRANS AS I ON T.SNO = I.SNO; " +
            "  INSERT INTO ONEX.NOTETRANS (TRANS, INVTRANS, INVENTORY, NOTE) SELECT TRANS, INVTRANS, INVENTORY, NOTE FROM #NOTETRANS; " +
            "  /* Update FINTRANS */" +
            "  SELECT * INTO #FINTRANS FROM @FINTRANS; " +
            "  EXEC ONEX.ADDFINTRANS @FINYEAR, @DOCUMENT, @TYPE, @DATE, @NNUMBER, @NID, @UPDATE; " +
            "  /* Add TAXTRANS */" +
            "  INSERT INTO ONEX.TAXTRANS (TRANS, TAXTYPE) SELECT @NID, ID FROM @TAXTYPES; " +
            "  /* Add BILL */" +
            "  SELECT * INTO #BILL FROM @BILL; " +
            "  EXEC ONEX.ADDBILLS @NID; " +
            "  /* Add ADVANCE */" +
            "  INSERT INTO ONEX.ADVANCE (TRANS, HSN, GS, TAXABLE, MAINTAX, CESS, SPLCESS, NONADVOLCESS) " +
            "  SELECT @NID, HSN, GS, TAXABLE, MAINTAX, CESS, SPLCESS, NONADVOLCESS FROM @ADVANCE; " +
            "  /* Update Serial Stock */ " +
            "  IF @UPDATE = 'Y' AND @SERIALSTAMP != 'X' " +
            "  BEGIN " +
            "    EXEC ONEX.UPDATESNOSTOCK 'A', 'N', @NID, @LOCATION, @INOUT, @SERIALSTAMP; " +
            "  END; " +
            "  /* Save Stock Transfer Completed */ " +
            "  UPDATE ONEX.TRANS SET TLOC = @TLOC, DLOC = @DLOC, OPER = @OPER, SDID = @SDID, COMPLETED = @COMPLETED WHERE ID = @NID; " +
            "  IF @TYPE = 'R' AND @DOCUMENT = 10 AND @TLOC = 'Y' " +
            "  BEGIN " +
            "    UPDATE ONEX.TRANS SET SDID = @NID WHERE ID = @SDID AND TYPE = 'R' AND DOCUMENT = 11 AND TLOC = 'Y'; " +
            "  END; " +
            "  /* Damaged Stock */ " +
            "  EXEC ONEX.UPDATEDAMAGED @NID, 'A'; " +
            "  /* Card Points */ " +
            "  EXEC ONEX.ADDPOINTS @NID, 'A'; " +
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
        public static string ValidateTrans()
        {
            // Derivation checks apply to mode 'D' from a regular parent. When @MULTIDERIVED is
            // 'N', a parent that already has a regular child (same HID, PID equal to its LID) is
            // refused, except for document 4 to 5 or 6 and document 7 to 8 or 9. A non-empty
            // #DERIVE needs ONEX.TRANSPARENTS(@PARENT) to return at least one listed DOCUMENT, and
            // a non-empty #NOTDERIVE needs it to return none. @DOCUMENT may not appear in
            // ONEX.DOCLINE(@PARENT). For document 10 with TLOC 'Y', document 11 @SDID must exist
            // with TLOC 'Y', and no document 10 may already point at it.
            return
            "CREATE PROCEDURE ONEX.VALIDATETRANS (@DOCUMENT INT, @MODE CHAR(1), @PARENT INT, @PARENTTYPE CHAR(1), @TYPE CHAR(1), @MULTIDERIVED CHAR(1), " +
            "@FINYEAR INT, @DATE DATETIME, @STAMP VARCHAR(50), @TLOC CHAR(1), @SDID INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "DECLARE @STARTDATE DATETIME; " +
            "DECLARE @ENDDATE DATETIME; " +
            "DECLARE @LOCKED CHAR(1); " +
            "DECLARE @HID INT; " +
            "DECLARE @LID INT; " +
            "DECLARE @PID INT; " +
            "DECLARE @PTYPE CHAR(1); " +
            "DECLARE @COUNT INT; " +
            "DECLARE @PDOCUMENT INT; " +
            "DECLARE @DCHECK CHAR(1) = 'N'; " +
            "DECLARE @NEWSTAMP VARCHAR(50); " +
            "/* Check Financial Year validity */ " +
            "SELECT @STARTDATE = STARTDATE, @ENDDATE = ENDDATE, @LOCKED = LOCKED FROM ONEX.FINYEAR WHERE ID = @FINYEAR; " +
            "IF @@ROWCOUNT = 0 " +
            "BEGIN " +
            "  SET @ERROR = 'Selected Financial Year does not exist !'; " +
            "  THROW @ENO, @ERROR, 51; " +
            "END; " +
            "/* Check for Locked Financial Year */ " +
            "IF @LOCKED != 'N' " +
            "BEGIN " +
            "  SET @ERROR = 'Selected Financial Year is locked !'; " +
            "  THROW @ENO, @ERROR, 51; " +
            "END; " +
            "/* Check for Date validity */ " +
            "IF @DATE < @STARTDATE OR @DATE > @ENDDATE " +
            "BEGIN " +
            "  SET @ERROR = 'Date is not within\nthe selected Financial Year !'; " +
            "  THROW @ENO, @ERROR, 51; " +
            "END; " +
            "/* Check for Stamp Validity */ " +
            "IF @STAMP != 'X' " +
            "BEGIN " +
            "  SELECT @NEWSTAMP = ONEX.GETSTAMP(); " +
            "  IF @STAMP != @NEWSTAMP " +
            "  BEGIN " +
            "    SET @ERROR = 'Could not lock\ndatabase to verify for negative stock !\n\nPlease try to save again.'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "END; " +
            "/* Check Parent Validity Edit/Derive */ " +
            "IF @PARENT > 0 " +
            "BEGIN " +
            "  SELECT @HID = HID, @LID = LID, @PID = PID, @PTYPE = TYPE, @LOCKED = LOCKED, @PDOCUMENT = DOCUMENT " +
            "  FROM ONEX.TRANS WHERE ID = @PARENT; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'The original (Parent) document\nis not availble now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @PTYPE != @PARENTTYPE " +
            "  BEGIN " +
            "    SET @ERROR = 'The original (Parent) document\nis not found !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @LOCKED = 'Y' " +
            "  BEGIN " +
            "    SET @ERROR = 'The original (Parent) document is locked.\nCan not edit/derive/convert it now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  /* Derivation */ " +
            "  IF @MODE = 'D' AND @PARENTTYPE = 'R' " +
            "  BEGIN " +
            "    /* Check for multiple derivation */ " +
            "    IF @MULTIDERIVED = 'N' " +
            "    BEGIN " +
            "      SET @DCHECK = 'Y'; " +
            "      IF @PDOCUMENT = 4 AND (@DOCUMENT = 5 OR @DOCUMENT = 6) " +
            "      BEGIN " +
            "        SET @DCHECK = 'N' " +
            "      END; " +
            "      IF @PDOCUMENT = 7 AND (@DOCUMENT = 8 OR @DOCUMENT = 9) " +
            "      BEGIN " +
            "        SET @DCHECK = 'N' " +
            "      END; " +
            "      IF @DCHECK = 'Y' " +
            "      BEGIN " +
            "        SELECT @COUNT = COUNT(*) FROM ONEX.TRANS WHERE HID = @HID AND TYPE = 'R' AND PID = @LID; " +
            "        IF @COUNT > 0 " +
            "        BEGIN " +
            "          SET @ERROR = 'The original (Parent) document\nhas already been derived !'; " +
            "          THROW @ENO, @ERROR, 51; " +
            "        END; " +
            "      END; " +
            "    END; " +
            "    /* Check for valid parent */ " +
            "    SELECT @COUNT = COUNT(*) FROM #DERIVE; " +
            "    IF @COUNT > 0 " +
            "    BEGIN " +
            "      SELECT @COUNT = COUNT(*) FROM ONEX.TRANSPARENTS(@PARENT) AS T INNER JOIN #DERIVE ON T.DOCUMENT = #DERIVE.ID; " +
            "      IF @COUNT = 0 " +
            "      BEGIN " +
            "        SET @ERROR = 'The original (Parent) document\ncan not be derived to the current one !\n\nPlease check the source of original document.'; " +
            "        THROW @ENO, @ERROR, 51; " +
            "      END; " +
            "    END; " +
            "    SELECT @COUNT = COUNT(*) FROM #NOTDERIVE; " +
            "    IF @COUNT > 0 " +
            "    BEGIN " +
            "      SELECT @COUNT = COUNT(*) FROM ONEX.TRANSPARENTS(@PARENT) AS T INNER JOIN #NOTDERIVE ON T.DOCUMENT = #NOTDERIVE.ID; " +
            "      IF @COUNT > 0 " +
            "      BEGIN " +
            "        SET @ERROR = 'The original (Parent) document\ncan not be derived to the current one !\n\nPlease check the source of original document.'; " +
            "        THROW @ENO, @ERROR, 51; " +
            "      END; " +
            "    END; " +
            "    /* Can not derive to the document type of one of the parents */ " +
            "    IF EXISTS (SELECT * FROM ONEX.DOCLINE(@PARENT) WHERE DOCUMENT = @DOCUMENT) " +
            "    BEGIN " +
            "      SET @ERROR = 'Can not derive to the selected Document type !\nOne of the parents belong to it.'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "END; " +
            "/* Stock Transfer */ " +
            "IF @TYPE = 'R' AND @DOCUMENT = 10 AND @TLOC = 'Y' " +
            "BEGIN " +
            "  IF NOT EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = @TYPE AND DOCUMENT = 11 AND ID = @SDID AND TLOC = 'Y') " +
            "  BEGIN " +
            "    SET @ERROR = 'Stock Transfer\nSource Document does not exist now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = @TYPE AND DOCUMENT = @DOCUMENT AND SDID = @SDID AND TLOC = 'Y') " +
            "  BEGIN " +
            "    SET @ERROR = 'Stock Transfer has done already !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "END; " +
            "RETURN;";
        }
        public static string DeleteGenBox()
        {
            // Deleting a received document 10 resets its source's SDID to 0, so the source can be
            // received again. Regular documents keep their rows as an audit trail:
            // DELETEGENBOXCORE reverses balances with @DELETEROWS 'N' and @DIRECT 'Y', then TYPE
            // becomes 'D' and DSESSION, DELDATE and FINTRANS.TRANSTYPE are stamped. TYPE changes
            // after the core so that ADDPOINTS and UPDATEDAMAGED still see 'R'. Documents of any
            // other type are removed outright, and REMOVEDELETEDTRANS later purges the 'D' rows.
            return
            "CREATE PROCEDURE ONEX.DELETEGENBOX (@OPERATOR INT, @SESSION INT, @TRANS INT, @TYPE CHAR(1), @SERIALSTAMP VARCHAR(50)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @PTYPE CHAR(1); " +
            "DECLARE @DOCUMENT INT; " +
            "DECLARE @DATE DATETIME; " +
            "DECLARE @NUMBER VARCHAR(20); " +
            "DECLARE @HID INT; " +
            "DECLARE @LID INT; " +
            "DECLARE @LOCKED CHAR(1); " +
            "DECLARE @RID INT = 0;" +
            "DECLARE @TLOC CHAR(1); " +
            "DECLARE @COUNT INT; " +
            "DECLARE @SDID INT; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "DECLARE @MESSAGE VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @PTYPE = TYPE, @DOCUMENT = DOCUMENT, @DATE = DATE, @NUMBER = NUMBER, @HID = HID, @LID = LID, " +
            "  @LOCKED = LOCKED, @RID = RID, @TLOC = TLOC, @SDID = SDID FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is not available now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @PTYPE != @TYPE " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is not found !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @LOCKED = 'Y' " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is locked.\nCan not delete it now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @RID > 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is referred.\nCan not delete it now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SELECT @COUNT = COUNT(*) FROM ONEX.TRANS WHERE HID = @HID AND PID = @LID AND TYPE = 'R'; " +
            "  IF @COUNT > 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document has children (Derived).\nCan not delete it now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  /* Stock Transfer */ " +
            "  IF @TYPE = 'R' AND @DOCUMENT = 11 AND @TLOC = 'Y' " +
            "  BEGIN " +
            "    IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 10 AND SDID = @TRANS AND TLOC = 'Y') " +
            "    BEGIN " +
            "      SET @ERROR = 'Stock transfer completed !\nCan not delete this\nStock Transfer Document now.'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "  END; " +
            "  IF @TYPE = 'R' AND @DOCUMENT = 10 AND @TLOC = 'Y' " +
            "  BEGIN " +
            "    UPDATE ONEX.TRANS SET SDID = 0 WHERE ID = @SDID AND TYPE = 'R' AND DOCUMENT = 11 AND TLOC = 'Y'; " +
            "  END; " +
            "  IF @TYPE = 'R' " +
            "  BEGIN " +
            "    EXEC ONEX.DELETEGENBOXCORE @TRANS, 'N', 'Y', @SERIALSTAMP; " +
            "    UPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @TRANS; " +
            "    UPDATE ONEX.TRANSINFO SET DSESSION = @SESSION WHERE TRANS = @TRANS; " +
            "    UPDATE ONEX.TRANSINFO SET DELDATE = ONEX.TOLOCALDATETIME(GETDATE()) WHERE TRANS = @TRANS; " +
            "    UPDATE ONEX.FINTRANS SET TRANSTYPE = 'D' WHERE TRANS = @TRANS; " +
            "  END; " +
            "  ELSE " +
            "  BEGIN " +
            "    EXEC ONEX.DELETEGENBOXCORE @TRANS, 'Y', 'Y', @SERIALSTAMP; " +
            "  END; " +
            "  SET @MESSAGE = 'Deleted Document'; " +
            "  EXEC ONEX.LOGDOCUMENTMESSAGE @OPERATOR, @SESSION, @TYPE, @DOCUMENT, @DATE, @NUMBER, @MESSAGE; " +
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
        public static string DeleteGenBoxCore()
        {
            // Stock reversal mirrors ADDINVTRANS. Inward documents drop their own GDBAL rows,
            // which are tagged with TRANS, and lower STOCK. Outward lines subtract quantity and
            // AMOUNT from the shared credit row for their inventory and date and raise STOCK,
            // throwing if that row is gone. ROW_NUMBER gives #INVDELETE and #FINDELETE contiguous
            // numbers for the WHILE loops. Each FINTRANS line is subtracted from ADBAL and AYBAL,
            // and a missing balance row throws. BILL links on either side and CARDSCHEME rows are
            // removed even when the document rows are kept.
            return
            "CREATE PROCEDURE ONEX.DELETEGENBOXCORE (@TRANS INT, @DELETEROWS CHAR(1), @DIRECT CHAR(1), @SERIALSTAMP VARCHAR(50)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @INOUT CHAR(1); " +
            "DECLARE @UPDATE CHAR(1); " +
            "DECLARE @LOCATION INT; " +
            "DECLARE @FINYEAR INT; " +
            "DECLARE @DATE DATETIME; " +
            "DECLARE @COUNT INT; " +
            "DECLARE @COUNTER INT; " +
            "DECLARE @INVENTORY INT; " +
            "DECLARE @GDBAL INT; " +
            "DECLARE @QUANTITY DECIMAL(18,4); " +
            "DECLARE @AMOUNT DECIMAL(18,4); " +
            "DECLARE @QTY INT; " +
            "DECLARE @EXP INT; " +
            "DECLARE @ACCOUNT INT; " +
            "DECLARE @DEBIT DECIMAL(18,4); " +
            "DECLARE @CREDIT DECIMAL(18,4); " +
            "DECLARE @NOSTOCK CHAR(1); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200) = 'Invalid Data !'; " +
            "SELECT @LOCATION = LOCATION, @FINYEAR = FINYEAR, @DATE = DATE, @INOUT = GOODSINOUT, @UPDATE = BALANCE FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "IF @@ROWCOUNT = 0 " +
            "BEGIN " +
            "  THROW @ENO, 'Document is not available now !', 51; " +
            "END; " +
            "/* Damaged Stock */ " +
            "EXEC ONEX.UPDATEDAMAGED @TRANS, 'D'; " +
            "/* Card Points */ " +
            "EXEC ONEX.ADDPOINTS @TRANS, 'D'; " +
            "/* Update Balances */ " +
            "IF @UPDATE = 'Y' " +
            "BEGIN " +
            "  /* Inventory Balances */ " +
            "  IF @INOUT = 'I' " +
            "  BEGIN " +
            "    DELETE FROM ONEX.GDBAL WHERE TRANS = @TRANS; " +
            "  END; " +
            "  SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, INVENTORY, QUANTITY, AMOUNT, DELTAVALUE, NOSTOCK INTO #INVDELETE FROM ONEX.INVTRANS WHERE TRANS = @TRANS; " +
            "  SELECT @COUNT = COUNT(*) FROM #INVDELETE; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    SELECT @INVENTORY = INVENTORY, @QUANTITY = QUANTITY, @AMOUNT = AMOUNT, @NOSTOCK = NOSTOCK FROM #INVDELETE WHERE SNO = @COUNTER; " +
            "    IF @NOSTOCK = 'N' " +
            "    BEGIN " +
            "      IF @INOUT = 'I' " +
            "      BEGIN " +
            "        UPDATE ONEX.INVENTORY SET STOCK = STOCK - @QUANTITY WHERE ID = @INVENTORY; " +
            "      END; " +
            "      ELSE " +
            "      BEGIN " +
            "        SELECT @GDBAL = ID FROM ONEX.GDBAL WHERE INVENTORY = @INVENTORY AND DATE = @DATE AND TYPE = 'T' AND SIDE = 'C'; " +
            "        IF @@ROWCOUNT = 0 " +
            "        BEGIN " +
            "          THROW @ENO, 'Data is missing !', 51; " +
            "        END; " +
            "        UPDATE ONEX.GDBAL SET QUANTITY = QUANTITY - @QUANTITY, AMOUNT = AMOUNT - @AMOUNT WHERE ID = @GDBAL; " +
            "        UPDATE ONEX.INVENTORY SET STOCK = STOCK + @QUANTITY WHERE ID = @INVENTORY; " +
            "      END; " +
            "    END; " +
            "  END; " +
            "  /* Account Balances */ " +
            "  SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, ACCOUNT, DEBIT, CREDIT INTO #FINDELETE FROM ONEX.FINTRANS WHERE TRANS = @TRANS; " +
            "  SELECT @COUNT = COUNT(*) FROM #FINDELETE; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    SELECT @ACCOUNT = ACCOUNT, @DEBIT = DEBIT, @CREDIT = CREDIT FROM #FINDELETE WHERE SNO = @COUNTER; " +
            "    UPDATE ONEX.ADBAL SET DEBIT = DEBIT - @DEBIT, CREDIT = CREDIT - @CREDIT WHERE ACCOUNT = @ACCOUNT AND DATE = @DATE; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Data is missing !', 51; " +
            "    END; " +
            "    UPDATE ONEX.AYBAL SET DEBIT = DEBIT - @DEBIT, CREDIT = CREDIT - @CREDIT WHERE ACCOUNT = @ACCOUNT AND FINYEAR = @FINYEAR; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Data is missing !', 51; " +
            "    END; " +
            "    UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ACCOUNT; " +
            "  END; " +
            "  /* Update Serial Stock */ " +
            "  IF @SERIALSTAMP != 'X' " +
            "  BEGIN " +
            "    EXEC ONEX.UPDATESNOSTOCK 'D', @DIRECT, @TRANS, @LOCATION, @INOUT, @SERIALSTAMP; " +
            "  END; " +
            "END; " +
            "/* Delete Rows */ " +
            "DELETE FROM ONEX.BILL WHERE BILL = @TRANS; " +
            "DELETE FROM ONEX.BILL WHERE PAYMENT = @TRANS; " +
            "DELETE FROM ONEX.CARDSCHEME WHERE TRANS = @TRANS; " +
            "IF @DELETEROWS = 'Y' " +
            "BEGIN " +
            "  DELETE FROM ONEX.TRANS WHERE ID = @TRANS; " +
            " DELETE FROM ONEX.TRANSINFO WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.FINTRANS WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.INVTRANS WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.ITEMTRANS WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.NOTETRANS WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.CHARGETRANS WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.GSTTRANS WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.TAXTRANS WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.ADVANCE WHERE TRANS = @TRANS; " +
            "END; " +
            "RETURN;";
        }
        public static string SaveFinBox()
        {
            // Numbering follows the same width and zero-padding rules as ADDTRANS. The new row
            // starts its own chain (HID = LID = its ID, PID 0) and, on edit, takes the parent's
            // LID. Edits and 'F'/'P' parents move TRANSCOMM. Audited edits (regular, DOCUMENT ≤
            // 11) keep the parent as TYPE 'D' before DELETEFINBOXCORE reverses it; that core does
            // not look at TYPE. #TRANS, built from @FINHEAD, feeds the header UPDATE, the
            // TRANSINFO insert and ADDBILLS' party account. When @UPDATE is 'Y', balances change
            // for every line, with no document-number limit.
            return
            "CREATE PROCEDURE ONEX.SAVEFINBOX (@OPERATOR INT, @SESSION INT, @DOCUMENT INT, @SUBDOCUMENT INT, @MODE CHAR(1), @PARENT INT, @PARENTTYPE CHAR(1), " +
            "@TYPE CHAR(1), @LOCATION INT, @TILL INT, @FINYEAR INT, @DATE DATETIME, @REVERSEDATE CHAR(8), @NUMBER VARCHAR(20), @SERIES INT, " +
            "@UPDATE CHAR(1), @FINHEAD ONEX.FINHEADTYPE READONLY, @FINDETAIL ONEX.FINANCETYPE READONLY, @BILL ONEX.BILLTYPE READONLY, " +
            "@ADVANCE ONEX.ADVANCETYPE READONLY, @PROPERTIES XML, @NID INT OUTPUT, @NNUMBER VARCHAR(20) OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @LID INT = 0; " +
            "DECLARE @PREFIX VARCHAR(15) = ''; " +
            "DECLARE @ZERO CHAR(1); " +
            "DECLARE @WIDTH INT; " +
            "DECLARE @SUFFIX INT; " +
            "DECLARE @COUNT INT; " +
            "DECLARE @COUNTER INT; " +
            "DECLARE @ACCOUNT INT; " +
            "DECLARE @DEBIT DECIMAL(18,4); " +
            "DECLARE @CREDIT DECIMAL(18,4); " +
            "DECLARE @DELETEROWS CHAR(1) = 'Y'; " +
            "DECLARE @T TABLE (ID INT); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET @NID = 0; " +
            "SET @NNUMBER = @NUMBER; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  /* Subdocument Role */ " +
            "  IF ONEX.ISVALIDROLE(@OPERATOR, @SUBDOCUMENT) = 'N' " +
            "  BEGIN " +
            "    THROW @ENO, 'Access denied (Role) !', 51; " +
            "  END; " +
            "  /* Validate Transaction */ " +
            "  EXEC ONEX.VALIDATETRANS @DOCUMENT, @MODE, @PARENT, @PARENTTYPE, @TYPE, 'N', @FINYEAR, @DATE, 'X', 'N', 0; " +
            "  /* Get Number */ " +
            "  IF @TYPE = 'R' AND @MODE != 'E' AND @SERIES > 0 " +
            "  BEGIN " +
            "    SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Document Number Series is not availble now !'; " +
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
            "  /* Add to TRANS and TRANSINFO */ " +
            "  INSERT INTO ONEX.TRANS (DOCUMENT, SUBDOCUMENT, TYPE, LOCATION, TILL, FINYEAR, DATE, DATESORT, " +
            "  TRANSORT, REVERSEDATE, NUMBER, BALANCE, TIMESTAMP, OPER) " +
            "  OUTPUT INSERTED.ID INTO @T VALUES " +
            "  (@DOCUMENT, @SUBDOCUMENT, @TYPE, @LOCATION, @TILL, @FINYEAR, @DATE, ONEX.GETDATESORT(@DATE), " +
            "  ONEX.GETDATESORT(@DATE) + @NUMBER, @REVERSEDATE, @NUMBER, @UPDATE, ONEX.TOLOCALDATETIME(GETDATE()), @OPERATOR); " +
            "  SELECT @NID = ID FROM @T; " +
            "  DELETE FROM @T; " +
            "  UPDATE ONEX.TRANS SET HID = @NID, LID = @NID, PID = 0 WHERE ID = @NID; " +
            "  /* Set LID */ " +
            "  IF @MODE = 'E' " +
            "  BEGIN " +
            "    SELECT @LID = LID FROM ONEX.TRANS WHERE ID = @PARENT; " +
            "    UPDATE ONEX.TRANS SET LID = @LID WHERE ID = @NID; " +
            "  END; " +
            "  /* Delete Parent Document : Edited or Draft/Pending Conversion */ " +
            "  IF @MODE = 'E' OR @PARENTTYPE = 'F' OR @PARENTTYPE = 'P' " +
            "  BEGIN " +
            "    UPDATE ONEX.TRANSCOMM SET TRANS = @NID WHERE TRANS = @PARENT; " +
            "    /* Audit Trail */ " +
            "    IF @MODE = 'E' AND @TYPE = 'R' AND @DOCUMENT <= 11 " +
            "    BEGIN " +
            "      SET @DELETEROWS = 'N'; " +
            "      UPDATE ONEX.TRANS SET NEXTTRANS = @NID WHERE ID = @PARENT; " +
            "      UPDATE ONEX.TRANS SET PREVTRANS = @PARENT WHERE ID = @NID; " +
            "      UPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @PARENT; " +
            "      UPDATE ONEX.TRANSINFO SET DSESSION = @SESSION WHERE TRANS = @PARENT; " +
            "      UPDATE ONEX.TRANSINFO SET DELDATE = ONEX.TOLOCALDATETIME(GETDATE()) WHERE TRANS = @PARENT; " +
            "      UPDATE ONEX.FINTRANS SET TRANSTYPE = 'D' WHERE TRANS = @PARENT; " +
            "    END; " +
            "    EXEC ONEX.DELETEFINBOXCORE @PARENT, @DELETEROWS; " +
            "  END; " +
            "  /* Update TRANS */ " +
            "  SELECT * INTO #TRANS FROM @FINHEAD; " +
            "  UPDATE #TRANS SET TRANS = @NID; " +
            "  UPDATE ONEX.TRANS SET GOODSINOUT = R.GOODSINOUT, DOCNAME = R.DOCNAME, BILL = R.BILL, CREDITPERIOD = R.CREDITPERIOD, PRIORPERIOD = R.PRIORPERIOD, " +
            "  PRINTFORM = R.PRINTFORM, TOPRINT = R.TOPRINT, LOCKED = R.LOCKED, SUPPLYTYPE = R.SUPPLYTYPE, ACCOUNT = R.ACCOUNT, " +
            "  PEOPLE = R.PEOPLE, EXCHANGE = R.EXCHANGE, TAXADJUSTMENT = R.TAXADJUSTMENT, TAXRULE = R.TAXRULE, " +
            "  EXCHANGEPL = R.EXCHANGEPL, APPROPRIATION = R.APPROPRIATION, ADVANCE = R.ADVANCE, ADVANCETYPE = R.ADVANCETYPE, " +
            "  STATE = R.STATE, COUNTRY = R.COUNTRY, AMOUNT = R.AMOUNT, BILLTO = R.BILLTO, DESCRIPTION = R.DESCRIPTION, PAYMODE = R.PAYMODE, " +
            "  WORKORDER = R.WORKORDER, PROJECT = R.PROJECT, TIN = R.TIN, TRANSFER = R.TRANSFER " +
            "  FROM ONEX.TRANS AS T INNER JOIN #TRANS AS R ON T.ID = R.TRANS; " +
            "  /* Add TRANSINFO */ " +
            "  INSERT INTO ONEX.TRANSINFO " +
            "  (TRANS, CHEQUE, BANK, CSESSION, ADDRESSA, ADDRESSB, CITY, STATENAME, PIN, PHONE, PAN, NARRATION, PROPERTIES) " +
            "  SELECT TRANS, CHEQUE, BANK, CSESSION, ADDRESSA, ADDRESSB, CITY, STATENAME, PIN, PHONE, PAN, NARRATION, @PROPERTIES FROM #TRANS; " +
            "  /* Update FINTRANS */" +
            "  SELECT * INTO #FINTRANS FROM @FINDETAIL; " +
            "  INSERT INTO ONEX.FINTRANS (TRANS, DOCUMENT, TRANSTYPE, DATE, DATESORT, TRANSORT, NUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, " +
            "  DEBIT, CREDIT, RECONCILED, RECONDATE, NARRATION) " +
            "  SELECT @NID, @DOCUMENT, @TYPE, @DATE, ONEX.GETDATESORT(@DATE), ONEX.GETDATESORT(@DATE) + @NNUMBER, @NNUMBER, TYPE, ACCOUNT, OACCOUNT, SUBACCOUNT, " +
            "  DEBIT, CREDIT, RECONCILED, RECONDATE, NARRATION FROM #FINTRANS; " +
            "  IF @UPDATE = 'Y' " +
            "  BEGIN " +
            "    SELECT @COUNT = COUNT(*) FROM #FINTRANS; " +
            "    IF @COUNT > 0 " +
            "    BEGIN " +
            "      SET @COUNTER = 0; " +
            "      WHILE @COUNTER < @COUNT " +
            "      BEGIN " +
            "        SET @COUNTER = @COUNTER + 1; " +
            "        SELECT @ACCOUNT = ACCOUNT, @DEBIT = DEBIT, @CREDIT = CREDIT FROM #FINTRANS WHERE COUNTER = @COUNTER; " +
            "        SELECT ACCOUNT FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE = @DATE; " +
            "        IF @@ROWCOUNT = 0 " +
            "        BEGIN " +
            "          INSERT INTO ONEX.ADBAL (ACCOUNT, DATE) VALUES (@ACCOUNT, @DATE); " +
            "        END; " +
            "        UPDATE ONEX.ADBAL SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT + @CREDIT WHERE ACCOUNT = @ACCOUNT AND DATE = @DATE; " +
            "        SELECT ACCOUNT FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR = @FINYEAR; " +
            "        IF @@ROWCOUNT = 0 " +
            "        BEGIN " +
            "          INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR) VALUES (@ACCOUNT, @FINYEAR); " +
            "        END; " +
            "        UPDATE ONEX.AYBAL SET DEBIT = DEBIT + @DEBIT, CREDIT = CREDIT + @CREDIT WHERE ACCOUNT = @ACCOUNT AND FINYEAR = @FINYEAR; " +
            "        UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ACCOUNT; " +
            "      END; " +
            "    END; " +
            "  END " +
            "  /* Add BILL */" +
            "  SELECT * INTO #BILL FROM @BILL; " +
            "  EXEC ONEX.ADDBILLS @NID; " +
            "  /* Add ADVANCE */" +
            "  INSERT INTO ONEX.ADVANCE (TRANS, HSN, GS, TAXABLE, MAINTAX, CESS, SPLCESS, NONADVOLCESS) " +
            "  SELECT @NID, HSN, GS, TAXABLE, MAINTAX, CESS, SPLCESS, NONADVOLCESS FROM @ADVANCE; " +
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
        /// Returns the script for ONEX.DELETEFINBOX, which deletes a document saved through
        /// SAVEFINBOX. It checks existence, matching TYPE and lock. Unlike DELETEGENBOX, it does
        /// not check RID, derived children or stock transfers, and it passes no serial stamp.
        /// </summary>
        public static string DeleteFinBox()
        {
            // Regular documents stay as audit rows. DELETEFINBOXCORE reverses balances and drops
            // bill links with @DELETEROWS 'N'; then TYPE becomes 'D' and DSESSION, DELDATE and
            // FINTRANS.TRANSTYPE are stamped so that REMOVEDELETEDTRANS can purge them later. Any
            // other TYPE is removed outright with @DELETEROWS 'Y'. The log call uses the type,
            // number and date read before any change.
            return
            "CREATE PROCEDURE ONEX.DELETEFINBOX (@OPERATOR INT, @SESSION INT, @TRANS INT, @TYPE CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @PTYPE CHAR(1); " +
            "DECLARE @DOCUMENT INT; " +
            "DECLARE @DATE DATETIME; " +
            "DECLARE @NUMBER VARCHAR(20); " +
            "DECLARE @LOCKED CHAR(1); " +
            "DECLARE @COUNT INT; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "DECLARE @MESSAGE VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @PTYPE = TYPE, @DOCUMENT = DOCUMENT, @DATE = DATE, @NUMBER = NUMBER, @LOCKED = LOCKED FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is not availble now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @PTYPE != @TYPE " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is is not found !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @LOCKED = 'Y' " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is locked.\nCan not delete it now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @TYPE = 'R' " +
            "  BEGIN " +
            "    EXEC ONEX.DELETEFINBOXCORE @TRANS, 'N'; " +
            "    UPDATE ONEX.TRANS SET TYPE = 'D' WHERE ID = @TRANS; " +
            "    UPDATE ONEX.TRANSINFO SET DSESSION = @SESSION WHERE TRANS = @TRANS; " +
            "    UPDATE ONEX.TRANSINFO SET DELDATE = ONEX.TOLOCALDATETIME(GETDATE()) WHERE TRANS = @TRANS; " +
            "    UPDATE ONEX.FINTRANS SET TRANSTYPE = 'D' WHERE TRANS = @TRANS; " +
            "  END; " +
            "  ELSE " +
            "  BEGIN " +
            "    EXEC ONEX.DELETEFINBOXCORE @TRANS, 'Y'; " +
            "  END; " +
            "  SET @MESSAGE = 'Deleted Document'; " +
            "  EXEC ONEX.LOGDOCUMENTMESSAGE @OPERATOR, @SESSION, @TYPE, @DOCUMENT, @DATE, @NUMBER, @MESSAGE; " +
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
        /// Returns the script for ONEX.DELETEFINBOXCORE, used by DELETEFINBOX and by SAVEFINBOX
        /// when a revision replaces its parent. It runs in its caller's transaction and throws if
        /// the TRANS row is gone. SAVEFINBOX and ADDTRANS move TRANSCOMM to the new row before
        /// calling the core procedures, so the TRANSCOMM delete there does not take the IRN and EWB
        /// fields away with the parent.
        /// </summary>
        public static string DeleteFinBoxCore()
        {
            // When BALANCE is 'Y', each FINTRANS line, numbered 1 to N by ROW_NUMBER, is
            // subtracted from ADBAL for the document date and from AYBAL for its year. A missing
            // balance row throws and undoes the caller's work. Bill links on either side are
            // removed in every case, while TRANS, TRANSINFO, TRANSCOMM, FINTRANS and ADVANCE rows
            // go only with @DELETEROWS 'Y'. Example: a line debiting 500 to account 7 takes 500
            // off that account's DEBIT in both tables, undoing what SAVEFINBOX added.
            return
            "CREATE PROCEDURE ONEX.DELETEFINBOXCORE (@TRANS INT, @DELETEROWS CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @UPDATE CHAR(1); " +
            "DECLARE @FINYEAR INT; " +
            "DECLARE @DATE DATETIME; " +
            "DECLARE @COUNT INT; " +
            "DECLARE @COUNTER INT; " +
            "DECLARE @ACCOUNT INT; " +
            "DECLARE @DEBIT DECIMAL(18,4); " +
            "DECLARE @CREDIT DECIMAL(18,4); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200) = 'Invalid Data !'; " +
            "SELECT @FINYEAR = FINYEAR, @DATE = DATE, @UPDATE = BALANCE FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "IF @@ROWCOUNT = 0 " +
            "BEGIN " +
            "  THROW @ENO, 'Document is not availble now !', 51; " +
            "END; " +
            "/* Update Balances */ " +
            "IF @UPDATE = 'Y' " +
            "BEGIN " +
            "  /* Account Balances */ " +
            "  SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, ACCOUNT, DEBIT, CREDIT INTO #FINDELETE FROM ONEX.FINTRANS WHERE TRANS = @TRANS; " +
            "  SELECT @COUNT = COUNT(*) FROM #FINDELETE; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    SELECT @ACCOUNT = ACCOUNT, @DEBIT = DEBIT, @CREDIT = CREDIT FROM #FINDELETE WHERE SNO = @COUNTER; " +
            "    UPDATE ONEX.ADBAL SET DEBIT = DEBIT - @DEBIT, CREDIT = CREDIT - @CREDIT WHERE ACCOUNT = @ACCOUNT AND DATE = @DATE; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Data is missing !', 51; " +
            "    END; " +
            "    UPDATE ONEX.AYBAL SET DEBIT = DEBIT - @DEBIT, CREDIT = CREDIT - @CREDIT WHERE ACCOUNT = @ACCOUNT AND FINYEAR = @FINYEAR; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Data is missing !', 51; " +
            "    END; " +
            "    UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ACCOUNT; " +
            "  END; " +
            "END; " +
            "/* Delete Rows */ " +
            "DELETE FROM ONEX.BILL WHERE BILL = @TRANS; " +
            "DELETE FROM ONEX.BILL WHERE PAYMENT = @TRANS; " +
            "IF @DELETEROWS = 'Y' " +
            "BEGIN " +
            "  DELETE FROM ONEX.TRANS WHERE ID = @TRANS; " +
            " DELETE FROM ONEX.TRANSINFO WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.FINTRANS WHERE TRANS = @TRANS; " +
            "  DELETE FROM ONEX.ADVANCE WHERE TRANS = @TRANS; " +
            "END; " +
            "RETURN;";
        }
        public static string Reconciliation()
        {
            // The document must exist, be regular and not be locked. Both updates must touch a
            // row: if TRANSINFO has no row for @TRANS, or @FINTRANS matches no line, error 99999
            // also rolls back the cheque change. The FINTRANS line is found by its own ID only;
            // @TRANS is used for the checks and the cheque, not to locate the line.
            return
            "CREATE PROCEDURE ONEX.RECONCILIATION (@OPERATOR INT, @SESSION INT, @TRANS INT, @FINTRANS INT, @CHEQUE VARCHAR(20), " +
            "@RECONCILED CHAR(1), @RECONDATE DATETIME) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @TYPE CHAR(1); " +
            "DECLARE @LOCKED CHAR(1); " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200) = 'Document is not availble now !'; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @TYPE = TYPE, @LOCKED = LOCKED FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @TYPE != 'R' " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  IF @LOCKED = 'Y' " +
            "  BEGIN " +
            "    THROW @ENO, 'Document is locked.\nCan not modify now !', 51; " +
            "  END; " +
            "  UPDATE ONEX.TRANSINFO SET CHEQUE = @CHEQUE WHERE TRANS = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  UPDATE ONEX.FINTRANS SET RECONCILED = @RECONCILED, RECONDATE = @RECONDATE WHERE ID = @FINTRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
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
        public static string LockDocument()
        {
            // A value of 'Y' makes PAIDBILL, RECONCILIATION, DELETEGENBOX and DELETEFINBOX refuse
            // the document, and makes VALIDATETRANS refuse it as a parent for edit or derivation.
            // Any other value unlocks it, because those checks test only for 'Y'. The financial
            // year's LOCKED flag is a separate column that VALIDATETRANS reads on its own.
            return
            "CREATE PROCEDURE ONEX.LOCKDOCUMENT (@OPERATOR INT, @SESSION INT, @TRANS INT, @LOCKED CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.TRANS SET LOCKED = @LOCKED WHERE ID = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is not availble now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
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
        public static string RemoveDeletedTrans()
        {
            // The child clean-up is not limited to the date range. It removes orphans anywhere in
            // TRANSINFO, TRANSCOMM, FINTRANS, INVTRANS, ITEMTRANS, NOTETRANS, CHARGETRANS,
            // GSTTRANS, ADVANCE, TAXTRANS and CARDSCHEME. No balance table is changed here; the
            // balances were reversed by the core procedures when the rows became 'D'. @PERIOD is
            // only text appended to the log message.
            return
            "CREATE PROCEDURE ONEX.REMOVEDELETEDTRANS (@OPERATOR INT, @SESSION INT, @FROM DATETIME, @TO DATETIME, @PERIOD VARCHAR(100)) " +
            "AS SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "DECLARE @MESSAGE VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  DELETE FROM ONEX.TRANS WHERE DATE >= @FROM AND DATE <= @TO AND TYPE = 'D'; " +
            "  DELETE FROM ONEX.TRANSINFO WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.TRANSCOMM WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.FINTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.INVTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.ITEMTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.NOTETRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.CHARGETRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.GSTTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.ADVANCE WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.TAXTRANS WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  DELETE FROM ONEX.CARDSCHEME WHERE TRANS NOT IN (SELECT ID FROM ONEX.TRANS); " +
            "  SET @MESSAGE = 'Removed Audit Trail Transactions : ' + @PERIOD; " +
            "  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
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
        /// Returns the script for ONEX.SENTEMAIL, which sets EMAIL to 'Y' on one TRANS row after
        /// the session check. Like SETPRINTED, it commits without error when the ID matches no row.
        /// </summary>
        public static string SentEmail()
        {
            return
            "CREATE PROCEDURE ONEX.SENTEMAIL (@OPERATOR INT, @SESSION INT, @TRANS INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.TRANS SET EMAIL = 'Y' WHERE ID = @TRANS; " +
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
        /// Returns the script for ONEX.SAVEIRN, which stores ACKNO, ACKDATE, IRN, CANCELDATE and
        /// QRCODE for a document in its TRANSCOMM row, creating that row on first use. The EWB
        /// columns are left as they are.
        /// </summary>
        public static string SaveIRN()
        {
            // The existence probe and the INSERT run inside a serializable transaction, whose
            // range locks last until commit, so a concurrent call for the same document cannot
            // insert between the probe and this INSERT. ADDTRANS and SAVEFINBOX carry this row
            // over to a new revision, and the core delete procedures remove it together with the
            // document.
            return
            "CREATE PROCEDURE ONEX.SAVEIRN (@OPERATOR INT, @SESSION INT, @TRANS INT, @ACKNO VARCHAR(50), @ACKDATE VARCHAR(50), @IRN VARCHAR(100), " +
            "@CANCELDATE VARCHAR(50), @QRCODE VARCHAR(MAX)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT TRANS FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.TRANSCOMM (TRANS) VALUES (@TRANS); " +
            "  END; " +
            "  UPDATE ONEX.TRANSCOMM SET ACKNO = @ACKNO, ACKDATE = @ACKDATE, IRN = @IRN, CANCELDATE = @CANCELDATE, QRCODE = @QRCODE WHERE TRANS = @TRANS; " +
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
        /// Returns the script for ONEX.SAVEEWB, which stores EWBNO, EWBDATE and EWBVALID for a
        /// document in its TRANSCOMM row, creating the row on first use.
        /// </summary>
        public static string SaveEWB()
        {
            // Only the three EWB columns are written, so the fields saved by SAVEIRN survive. The
            // probe and insert follow the same serializable pattern as SAVEIRN.
            return
            "CREATE PROCEDURE ONEX.SAVEEWB (@OPERATOR INT, @SESSION INT, @TRANS INT, @EWBNO VARCHAR(50), @EWBDATE VARCHAR(50), @EWBVALID VARCHAR(50)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT TRANS FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.TRANSCOMM (TRANS) VALUES (@TRANS); " +
            "  END; " +
            "  UPDATE ONEX.TRANSCOMM SET EWBNO = @EWBNO, EWBDATE = @EWBDATE, EWBVALID = @EWBVALID WHERE TRANS = @TRANS; " +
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
        /// Returns the script for ONEX.SAVEIRNEWB, which writes the IRN fields and the EWB fields
        /// of a TRANSCOMM row in one update, creating the row on first use.
        /// </summary>
        public static string SaveIRNEwb()
        {
            // All eight columns are overwritten together, so a field passed as NULL or empty
            // replaces whatever SAVEIRN or SAVEEWB stored earlier.
            return
            "CREATE PROCEDURE ONEX.SAVEIRNEWB (@OPERATOR INT, @SESSION INT, @TRANS INT, @ACKNO VARCHAR(50), @ACKDATE VARCHAR(50), @IRN VARCHAR(100), " +
            "@QRCODE VARCHAR(MAX), @EWBNO VARCHAR(50), @EWBDATE VARCHAR(50), @EWBVALID VARCHAR(50), @CANCELDATE VARCHAR(50)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT TRANS FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.TRANSCOMM (TRANS) VALUES (@TRANS); " +
            "  END; " +
            "  UPDATE ONEX.TRANSCOMM SET ACKNO = @ACKNO, ACKDATE = @ACKDATE, IRN = @IRN, QRCODE = @QRCODE, CANCELDATE = @CANCELDATE, " +
            "  EWBNO = @EWBNO, EWBDATE = @EWBDATE, EWBVALID = @EWBVALID WHERE TRANS = @TRANS; " +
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
        /// Returns the script for ONEX.ADDDISTANCE, which keeps one PINDIS row per location and PIN
        /// pair. It inserts the pair on first use and then overwrites DISTANCE, so a later call for
        /// the same pair replaces the value instead of adding to it.
        /// </summary>
        public static string AddDistance()
        {
            return
            "CREATE PROCEDURE ONEX.ADDDISTANCE (@OPERATOR INT, @SESSION INT, @LOCATION INT, @PIN VARCHAR(10), @DISTANCE DECIMAL(18,4)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT DISTANCE FROM ONEX.PINDIS WHERE LOCATION = @LOCATION AND PIN = @PIN; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.PINDIS (LOCATION, PIN) VALUES (@LOCATION, @PIN); " +
            "  END; " +
            "  UPDATE ONEX.PINDIS SET DISTANCE = @DISTANCE WHERE LOCATION = @LOCATION AND PIN = @PIN; " +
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
        public static string SaveDamaged()
        {
            // The head's NUMBER, DATESORT, TRANSORT and GOODSCOUNT are set after the insert
            // because they derive from the new ID. The loop reads @DETAIL rows by SNO from 1 to N
            // and numbers DAMDETAIL the same way. Totals rows are created on first use and
            // @QUANTITY is added as given, with no below-zero check. Example: account 40 at
            // location 1 with lines (goods 3, qty 2) and (goods 5, qty 1) adds 2 and 1 to
            // DAMCUSTOMER (40,1,3) and (40,1,5), and to DAMSUPPLIER (1,3) and (1,5).
            return
            "CREATE PROCEDURE ONEX.SAVEDAMAGED (@OPERATOR INT, @SESSION INT, @LOCATION INT, @FINYEAR INT, @DATE DATETIME, @ACCOUNT INT, @SALESMAN INT, " +
            "@ROUTE INT, @CONSULTANT INT, @DESCRIPTION VARCHAR(200), @DETAIL ONEX.GENERALTYPE READONLY, @NID INT OUTPUT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @T TABLE (ID INT); " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @COUNTER INT = 0; " +
            "DECLARE @GOODS INT = 0; " +
            "DECLARE @QUANTITY DECIMAL(18,4) = 0; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "SET @NID = 0; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  INSERT INTO ONEX.DAMHEAD (LOCATION, FINYEAR, DATE, ACCOUNT, SALESMAN, ROUTE, CONSULTANT, DESCRIPTION) " +
            "  OUTPUT INSERTED.ID INTO @T VALUES " +
            "  (@LOCATION, @FINYEAR, @DATE, @ACCOUNT, @SALESMAN, @ROUTE, @CONSULTANT, @DESCRIPTION); " +
            "  SELECT @NID = ID FROM @T; " +
            "  SELECT @COUNT = COUNT(*) FROM @DETAIL; " +
            "  UPDATE ONEX.DAMHEAD SET NUMBER = ONEX.ALPHANUMBER(@NID), DATESORT = ONEX.GETDATESORT(@DATE), " +
            "  TRANSORT = CONCAT(ONEX.GETDATESORT(@DATE), ONEX.ALPHANUMBER(@NID)), GOODSCOUNT = @COUNT WHERE ID = @NID; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    /* Add to DAMDETAIL */ " +
            "    SELECT @GOODS = GOODS, @QUANTITY = QUANTITY FROM @DETAIL WHERE SNO = @COUNTER; " +
            "    INSERT INTO ONEX.DAMDETAIL (SNO, DAMHEAD, FINYEAR, GOODS, QUANTITY) VALUES " +
            "    (@COUNTER, @NID, @FINYEAR, @GOODS, @QUANTITY); " +
            "    /* Add to DAMCUSTOMER */ " +
            "    SELECT ID FROM ONEX.DAMCUSTOMER WHERE ACCOUNT = @ACCOUNT AND LOCATION = @LOCATION AND " +
            "    GOODS = @GOODS; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      INSERT INTO ONEX.DAMCUSTOMER (ACCOUNT, LOCATION, GOODS) VALUES " +
            "      (@ACCOUNT, @LOCATION, @GOODS); " +
            "    END; " +
            "    UPDATE ONEX.DAMCUSTOMER SET QUANTITY = QUANTITY + @QUANTITY WHERE ACCOUNT = @ACCOUNT AND LOCATION = @LOCATION AND " +
            "    GOODS = @GOODS; " +
            "    /* Add to DAMSUPPLIER */ " +
            "    SELECT ID FROM ONEX.DAMSUPPLIER WHERE LOCATION = @LOCATION AND GOODS = @GOODS; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      INSERT INTO ONEX.DAMSUPPLIER (LOCATION, GOODS) VALUES " +
            "      (@LOCATION, @GOODS); " +
            "    END; " +
            "    UPDATE ONEX.DAMSUPPLIER SET QUANTITY = QUANTITY + @QUANTITY WHERE LOCATION = @LOCATION AND GOODS = @GOODS; " +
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
        /// Returns the script for ONEX.DELETEDAMAGED, which removes a damaged-goods document,
        /// subtracts each of its lines from DAMCUSTOMER and DAMSUPPLIER, and logs the deletion with
        /// the date sort key and number.
        /// </summary>
        public static string DeleteDamaged()
        {
            // Detail lines are copied into #DAM with ROW_NUMBER so the loop can walk from 1 to N.
            // For each line, both totals rows must exist and must stay at zero or above. @TID and
            // @TQ are reset first so no line reuses the previous line's values. If goods documents
            // have already drawn the totals down through UPDATEDAMAGED, the subtraction goes
            // negative and the whole delete is refused. Example: DAMCUSTOMER at 3 and a line of 5
            // gives -2 and throws, and nothing is deleted.
            return
            "CREATE PROCEDURE ONEX.DELETEDAMAGED (@OPERATOR INT, @SESSION INT, @ID INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @DATE DATETIME; " +
            "DECLARE @NUMBER VARCHAR(15); " +
            "DECLARE @ACCOUNT INT = 0; " +
            "DECLARE @LOCATION INT = 0; " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @COUNTER INT = 0; " +
            "DECLARE @GOODS INT = 0; " +
            "DECLARE @QUANTITY DECIMAL(18,4) = 0; " +
            "DECLARE @TID INT = 0; " +
            "DECLARE @TQ DECIMAL(18,4) = 0; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "DECLARE @MESSAGE VARCHAR(200); " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @DATE = DATE, @NUMBER = NUMBER, @ACCOUNT = ACCOUNT, @LOCATION = LOCATION FROM ONEX.DAMHEAD WHERE ID = @ID; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Document is not available now !'; " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +
            "  SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, GOODS, QUANTITY INTO #DAM FROM ONEX.DAMDETAIL WHERE DAMHEAD = @ID; " +
            "  SELECT @COUNT = COUNT(*) FROM #DAM; " +
            "  SET @COUNTER = 0; " +
            "  WHILE @COUNTER < @COUNT " +
            "  BEGIN " +
            "    SET @COUNTER = @COUNTER + 1; " +
            "    SELECT @GOODS = GOODS, @QUANTITY = QUANTITY FROM #DAM WHERE SNO = @COUNTER; " +
            "    /* Deduct from DAMCUSTOMER */ " +
            "    SET @TID = 0; " +
            "    SET @TQ = 0; " +
            "    SELECT @TID = ID, @TQ = QUANTITY FROM ONEX.DAMCUSTOMER WHERE ACCOUNT = @ACCOUNT AND LOCATION = @LOCATION AND " +
            "    GOODS = @GOODS; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Customer damaged stock\ndata is missing !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    SET @TQ = @TQ - @QUANTITY; " +
            "    IF @TQ < 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Damaged stock owing\nwill become less than zero !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    UPDATE ONEX.DAMCUSTOMER SET QUANTITY = @TQ WHERE ID = @TID; " +
            "    /* Deduct from DAMSUPPLIER */ " +
            "    SET @TID = 0; " +
            "    SET @TQ = 0; " +
            "    SELECT @TID = ID, @TQ = QUANTITY FROM ONEX.DAMSUPPLIER WHERE LOCATION = @LOCATION AND GOODS = @GOODS; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Damaged stock at hand\ndata is missing !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    SET @TQ = @TQ - @QUANTITY; " +
            "    IF @TQ < 0 " +
            "    BEGIN " +
            "      SET @ERROR = 'Damaged stock at hand\nwill become less than zero !'; " +
            "      THROW @ENO, @ERROR, 51; " +
            "    END; " +
            "    UPDATE ONEX.DAMSUPPLIER SET QUANTITY = @TQ WHERE ID = @TID; " +
            "  END; " +
            "  DELETE FROM ONEX.DAMHEAD WHERE ID = @ID; " +
            "  DELETE FROM ONEX.DAMDETAIL WHERE DAMHEAD = @ID; " +
            "  SET @MESSAGE = 'Deleted Damaged Document. Date (yyyy.MM.dd) : ' + ONEX.GETDATESORT(@DATE) + ' Number : ' + @NUMBER; " +
            "  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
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
        public static string UpdateDamaged()
        {
            // @FACTOR starts at +1, becomes -1 when the DOCUMENT row's MOVEMENT is 'O' or DOCUMENT
            // is 10 or more, and flips again on 'D'. Quantities are divided by
            // INVENTORY.CONVERSION, or by 1 when that is not above 0. Documents below 10 change
            // DAMCUSTOMER for the TRANS account; documents 10 and 11 change DAMSUPPLIER. Example:
            // MOVEMENT 'O', quantity 12 and conversion 6 give 2 units, so saving takes DAMCUSTOMER
            // from 5 to 3 and deleting restores it to 5. The totals row must exist and may not
            // fall below zero.
            return
            "CREATE PROCEDURE ONEX.UPDATEDAMAGED (@TRANS INT, @ACTION CHAR(1)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @TYPE CHAR(1); " +
            "DECLARE @DOCUMENT INT; " +
            "DECLARE @LOCATION INT = 0; " +
            "DECLARE @ACCOUNT INT = 0; " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @MOVEMENT CHAR(1); " +
            "DECLARE @COUNTER INT = 0; " +
            "DECLARE @GOODS INT = 0; " +
            "DECLARE @QUANTITY DECIMAL(18,4) = 0; " +
            "DECLARE @TID INT = 0; " +
            "DECLARE @TQ DECIMAL(18,4) = 0; " +
            "DECLARE @FACTOR INT = 1; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +
            "/* Read Values */ " +
            "SELECT @TYPE = TYPE, @DOCUMENT = DOCUMENT, @LOCATION = LOCATION, @ACCOUNT = ACCOUNT FROM ONEX.TRANS WHERE ID = @TRANS; " +
            "IF @TYPE = 'R' AND @DOCUMENT >= 4 AND @DOCUMENT <= 11 " +
            "BEGIN " +
            "  SELECT @COUNT = COUNT(*) FROM ONEX.INVTRANS WHERE TRANS = @TRANS AND REPLACED = 'Y'; " +
            "  IF @COUNT > 0 " +
            "  BEGIN " +
            "    SELECT @MOVEMENT = MOVEMENT FROM ONEX.DOCUMENT WHERE ID = @DOCUMENT; " +
            "    IF @MOVEMENT = 'O' OR @DOCUMENT >= 10 " +
            "    BEGIN " +
            "      SET @FACTOR = -1; " +
            "    END; " +
            "    /* If Delete */ " +
            "    IF @ACTION = 'D' " +
            "    BEGIN " +
            "      SET @FACTOR = -1 * @FACTOR; " +
            "    END; " +
            "    SELECT ROW_NUMBER() OVER(ORDER BY I.ID) AS SNO, I.GOODS, " +
            "    (I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1)) AS QUANTITY INTO #DAM " +
            "    FROM ONEX.INVTRANS AS I INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE I.TRANS = @TRANS AND " +
            "    I.REPLACED = 'Y'; " +
            "    SET @COUNT = 0; " +
            "    SELECT @COUNT = COUNT(*) FROM #DAM; " +
            "    SET @COUNTER = 0; " +
            "    WHILE @COUNTER < @COUNT " +
            "    BEGIN " +
            "      SET @COUNTER = @COUNTER + 1; " +
            "      SELECT @GOODS = GOODS, @QUANTITY = QUANTITY FROM #DAM WHERE SNO = @COUNTER; " +
            "      SET @QUANTITY = @FACTOR * @QUANTITY; " +
            "      /* Change DAMCUSTOMER */ " +
            "      IF @DOCUMENT < 10 " +
            "      BEGIN " +
            "        SET @TID = 0; " +
            "        SET @TQ = 0; " +
            "        SELECT @TID = ID, @TQ = QUANTITY FROM ONEX.DAMCUSTOMER WHERE ACCOUNT = @ACCOUNT AND LOCATION = @LOCATION AND " +
            "        GOODS = @GOODS; " +
            "        IF @@ROWCOUNT = 0 " +
            "        BEGIN " +
            "          SET @ERROR = 'Customer damaged stock\ndata is missing !'; " +
            "          THROW @ENO, @ERROR, 51; " +
            "        END; " +
            "        SET @TQ = @TQ + @QUANTITY; " +
            "        IF @TQ < 0 " +
            "        BEGIN " +
            "          SET @ERROR = 'Damaged stock owing\nwill become less than zero !'; " +
            "          THROW @ENO, @ERROR, 51; " +
            "        END; " +
            "        UPDATE ONEX.DAMCUSTOMER SET QUANTITY = @TQ WHERE ID = @TID; " +
            "      END; " +
            "      /* Change DAMSUPPLIER */ " +
            "      IF @DOCUMENT >= 10 " +
            "      BEGIN " +
            "        SET @TID = 0; " +
            "        SET @TQ = 0; " +
            "        SELECT @TID = ID, @TQ = QUANTITY FROM ONEX.DAMSUPPLIER WHERE LOCATION = @LOCATION AND GOODS = @GOODS; " +
            "        IF @@ROWCOUNT = 0 " +
            "        BEGIN " +
            "          SET @ERROR = 'Damaged stock at hand\ndata is missing !'; " +
            "          THROW @ENO, @ERROR, 51; " +
            "        END; " +
            "        SET @TQ = @TQ + @QUANTITY; " +
            "        IF @TQ < 0 " +
            "        BEGIN " +
            "          SET @ERROR = 'Damaged stock at hand\nwill become less than zero !'; " +
            "          THROW @ENO, @ERROR, 51; " +
            "        END; " +
            "        UPDATE ONEX.DAMSUPPLIER SET QUANTITY = @TQ WHERE ID = @TID; " +
            "      END; " +
            "    END; " +
            "  END; " +
            "END; " +
            "RETURN;";
        }
    }
}
