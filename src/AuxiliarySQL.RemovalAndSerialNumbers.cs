/*
 * Drops a fixed list of ONEX stored procedures and functions through one caller-supplied
 * SqlCommand, and builds the T-SQL creation text for three procedures: GETSNORANGE, NEXTSNO and
 * ENABLERFID. GETSNORANGE reserves a block of serial numbers. NEXTSNO advances a per-goods batch
 * sequence. ENABLERFID renumbers existing batches and items. The removal method changes only the
 * command's CommandText and awaits each statement in turn, so the caller owns the connection and
 * any transaction on it. The three generator methods only return strings, which something else
 * must execute. The created procedures call ONEX.VALIDATESESSION, ONEX.ISRFID and ONEX.LOGMESSAGE,
 * so those objects must exist when the procedures run.
 */
using Microsoft.Data.SqlClient;

using System.Threading.Tasks;
namespace Dorleno
{
  public static partial class AuxiliarySQL
  {
    /// <summary>
    /// Each statement's text comes from CommonSQL.RemoveProcedureSQL or RemoveFunctionSQL and is
    /// executed before the next text is assigned, because all statements share one command object.
    /// If any execution throws, the exception propagates and the remaining drops are skipped, while
    /// the earlier ones stay done. The method returns true only after every statement has
    /// completed, and it has no path that returns false. ExecuteNonQueryAsync needs the command's
    /// connection to be open.
    /// </summary>
    public static async Task<bool> RemoveAuxiliarySQLAsync(SqlCommand Command)
    {
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.COMPANYDATA");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITPEOPLE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VALIDATEPEOPLEPOS");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VALIDATEPEOPLEADDRESS");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITNAMETABLE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETENAMETABLE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITSUBDOCUMENT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETESUBDOCUMENT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATECARDSETTING");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITPAYMENTTERM");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPAYMENTTERM");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SHORTADDRESSWRITE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITCONSULTANT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETECONSULTANT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITMOVEMENT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEMOVEMENT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITCARDHOLDER");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWCARDDATE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETECARDHOLDER");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITAREASALESMAN");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEAREASALESMAN");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.EDITSHIPMETHOD");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITTRANSPORTER");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETETRANSPORTER");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVESCHEME");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETESCHEME");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITWORKORDER");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEWORKORDER");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITBOM");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDBOMDETAIL");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REMOVEBOMDETAIL");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEBOM");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPEOPLE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITNOTEREASON");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETENOTEREASON");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITINVOICETYPE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEINVOICETYPE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITPROJECT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPROJECT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEBJP");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITPRODUCTION");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPRODUCTION");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATEPRODUCTION");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWPEOPLE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITMACHINE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDBOMMACHINES");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.APPROVEPRODUCTION");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDPLANNING");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITFOREMAN");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITMACHINEUSAGE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEMACHINEUSAGE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDMACHINEALLOCATION");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEMACHINEALLOCATION");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATEGOODSCOST");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITMUREASON");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATEPRICES");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITPRICINGPOLICY");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWPOLICYPRICE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPOLICYPRICE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITMESSAGEFORMAT");
      await Command.ExecuteNonQueryAsync();
      // ISVALIDROLE is removed with the function variant of the helper, unlike the procedures
      // around it, so its statement text is built from RemoveFunctionSQL.
      Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISVALIDROLE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATEACNAME");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITBUDGETS");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDDELETEBACCOUNT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDDELETEBAMOUNT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEBUDGET");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.TILLLOGIN");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.TILLLOGOUT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.TILLCASH");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.TILLDELTACASH");
      await Command.ExecuteNonQueryAsync();
      // These five till objects (GETTILLLOGIN through GETTILLSESSION) are removed as functions.
      // The till entries just before and after them are removed as procedures.
      Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTILLLOGIN");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.TILLBALANCE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.TILLCOUNT");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.TILLCOLLECTION");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTILLSESSION");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITTILL");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.TILLSELECTED");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITCOUPON");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITEMPLOYEE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REOFORMULA");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REOLEVELS");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEREORDER");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GRNCOUNTER");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.BATCHATTRIBUTES");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GDMCRUD");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVENEWPRICE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVELOCATIONPRICE");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.RUNPRICEUPDATE");
      await Command.ExecuteNonQueryAsync();
      // ENABLERFID, NEXTSNO and GETSNORANGE are the procedures whose creation text is returned by
      // EnableRFID, NextSNO and GetSNORange below.
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ENABLERFID");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEXTSNO");
      await Command.ExecuteNonQueryAsync();
      Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GETSNORANGE");
      await Command.ExecuteNonQueryAsync();

      return true;
    }

    public static string GetSNORange()
    {
      var Buffer = "CREATE PROCEDURE ONEX.GETSNORANGE (@OPERATOR INT, @SESSION INT, @GOODS INT, @BATCH INT, @COUNT INT, ";
      Buffer += "@BSNO INT OUTPUT, @ESNO INT OUTPUT) AS ";
      // NOCOUNT suppresses row-count messages. XACT_ABORT makes any run-time error abort the batch
      // and doom the open transaction, so it can only be rolled back.
      Buffer += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
      Buffer += "DECLARE @SNO INT = 0; DECLARE @BM CHAR(1) = 'N'; DECLARE @IM CHAR(1) = 'N'; ";
      // @ENO 99999 is the error number for every THROW below. THROW needs a number of 50000 or
      // more, and 51 is the state.
      Buffer += "SET @BSNO = 0; SET @ESNO = 0; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); ";
      // SERIALIZABLE keeps locks on the rows read until commit. Two concurrent calls on the same
      // goods or batch therefore cannot both commit a range taken from the same stored counter.
      Buffer += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
      Buffer += "BEGIN TRY ";
      Buffer += "  BEGIN TRANSACTION; ";
      // The session is validated inside the transaction, so an error raised there goes to the
      // CATCH block and rolls back.
      Buffer += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";
      // Zero or negative counts are refused before anything is read. With @COUNT 0, @ESNO = @BSNO
      // - 1 would fall below the start of the range.
      Buffer += "  IF @COUNT <= 0 ";
      Buffer += "  BEGIN ";
      Buffer += "    SET @ERROR = 'Invalid count !'; ";
      Buffer += "    THROW @ENO, @ERROR, 51; ";
      Buffer += "  END; ";
      // One read fetches both tracking flags. @@ROWCOUNT 0 means no GOODS row has this ID, and
      // that is reported as an error.
      Buffer += "  SELECT @BM = BATCH, @IM = ITEM FROM ONEX.GOODS WHERE ID = @GOODS; ";
      Buffer += "  IF @@ROWCOUNT = 0 ";
      Buffer += "  BEGIN ";
      Buffer += "    SET @ERROR = 'Could not read data !'; ";
      Buffer += "    THROW @ENO, @ERROR, 51; ";
      Buffer += "  END; ";
      // For goods that are not batch-tracked, any @BATCH the caller passed is ignored, and the
      // goods-level counter is used instead.
      Buffer += "  IF @BM = 'N' ";
      Buffer += "  BEGIN ";
      Buffer += "    SET @BATCH = 0; ";
      Buffer += "  END; ";
      // Goods flagged ITEM = 'Y' are refused outright, so a range is only handed out for goods
      // without that flag.
      Buffer += "  IF @IM = 'Y' ";
      Buffer += "  BEGIN ";
      Buffer += "    SET @ERROR = 'Serial Number maintained !'; ";
      Buffer += "    THROW @ENO, @ERROR, 51; ";
      Buffer += "  END; ";
      // @BATCH 0 selects the counter in GOODS.SERIALNUMBER. Any other value selects the separate
      // counter on that BATCH row, so each batch numbers independently of its goods.
      Buffer += "  IF @BATCH = 0 ";
      Buffer += "  BEGIN ";
      Buffer += "    SELECT @SNO = SERIALNUMBER FROM ONEX.GOODS WHERE ID = @GOODS; ";
      Buffer += "    IF @@ROWCOUNT = 0 ";
      Buffer += "    BEGIN ";
      Buffer += "      SET @ERROR = 'Could not read current serial number !'; ";
      Buffer += "      THROW @ENO, @ERROR, 51; ";
      Buffer += "    END; ";
      // A NULL counter counts as 0, so the first range is 1..@COUNT. For example, @COUNT 3 gives
      // @BSNO 1 and @ESNO 3.
      Buffer += "    SET @SNO = COALESCE(@SNO, 0); ";
      Buffer += "    SET @BSNO = @SNO + 1; ";
      Buffer += "    SET @ESNO = @BSNO + @COUNT - 1; ";
      Buffer += "    UPDATE ONEX.GOODS SET SERIALNUMBER = @ESNO WHERE ID = @GOODS; ";
      Buffer += "  END; ";
      Buffer += "  ELSE ";
      Buffer += "  BEGIN ";
      // The batch row is looked up by its ID alone. A missing row raises the same error as the
      // goods branch.
      Buffer += "    SELECT @SNO = SERIALNUMBER FROM ONEX.BATCH WHERE ID = @BATCH; ";
      Buffer += "    IF @@ROWCOUNT = 0 ";
      Buffer += "    BEGIN ";
      Buffer += "      SET @ERROR = 'Could not read current serial number !'; ";
      Buffer += "      THROW @ENO, @ERROR, 51; ";
      Buffer += "    END; ";
      Buffer += "    SET @SNO = COALESCE(@SNO, 0); ";
      Buffer += "    SET @BSNO = @SNO + 1; ";
      Buffer += "    SET @ESNO = @BSNO + @COUNT - 1; ";
      // The batch counter is advanced to the last reserved number, mirroring the GOODS update in
      // the other branch.
      Buffer += "    UPDATE ONEX.BATCH SET SERIALNUMBER = @ESNO WHERE ID = @BATCH; ";
      Buffer += "  END; ";
      Buffer += "  COMMIT TRANSACTION; ";
      Buffer += "END TRY ";
      Buffer += "BEGIN CATCH ";
      // Rollback happens only when a transaction is still open. THROW with no arguments then
      // re-raises the original error to the caller, with its number and message unchanged.
      Buffer += "  IF @@TRANCOUNT > 0 ";
      Buffer += "  BEGIN ";
      Buffer += "    ROLLBACK TRANSACTION; ";
      Buffer += "  END; ";
      Buffer += "  THROW; ";
      Buffer += "END CATCH; ";
      Buffer += "RETURN;";
      return Buffer;
    }

    public static string NextSNO()
    {
      var Buffer = "CREATE PROCEDURE ONEX.NEXTSNO (@GOODS INT, @BATCH INT) AS ";
      Buffer += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
      Buffer += "DECLARE @BSNO INT = 0; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); ";
      Buffer += "SELECT @BSNO = BSNO FROM ONEX.GOODS WHERE ID = @GOODS; ";
      // A NULL BSNO on the goods row counts as 0, so the first batch numbered this way gets 1.
      Buffer += "SET @BSNO = COALESCE(@BSNO, 0); ";
      Buffer += "SET @BSNO = @BSNO + 1; ";
      Buffer += "UPDATE ONEX.GOODS SET BSNO = @BSNO WHERE ID = @GOODS; ";
      Buffer += "UPDATE ONEX.BATCH SET BSNO = @BSNO WHERE ID = @BATCH; ";
      Buffer += "RETURN;";
      return Buffer;
    }

    /// <summary>
    /// Returns a one-time switch-on procedure. In a single serializable transaction it refuses if
    /// RFID is already on, and it numbers each goods' batches and items 1..n in ID order. It then
    /// stores each maximum on GOODS, sets the RFIDEnabled setting to 'Y' and logs the change. Any
    /// error rolls all of it back.
    /// </summary>
    public static string EnableRFID()
    {
      var Buffer = "CREATE PROCEDURE ONEX.ENABLERFID (@OPERATOR INT, @SESSION INT) AS ";
      Buffer += "SET NOCOUNT ON; SET XACT_ABORT ON; ";
      Buffer += "DECLARE @ISRFID CHAR(1) = 'N'; DECLARE @COUNT INT = 0; DECLARE @COUNTER INT = 0; ";
      Buffer += "DECLARE @GOODS INT = 0; DECLARE @MAXSNO INT = 0; ";
      Buffer += "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); ";
      // @ROWS gives each goods row a dense position 1..n, so the WHILE loops can fetch one goods
      // ID per pass by position.
      Buffer += "DECLARE @ROWS TABLE (ID INT, SNO INT); ";
      Buffer += "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; ";
      Buffer += "BEGIN TRY ";
      Buffer += "  BEGIN TRANSACTION; ";
      Buffer += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; ";
      // The renumbering below runs only when ONEX.ISRFID() does not return 'Y'. A second call
      // fails here and leaves every row untouched.
      Buffer += "  SELECT @ISRFID = ONEX.ISRFID(); ";
      Buffer += "  IF @ISRFID = 'Y' ";
      Buffer += "  BEGIN ";
      Buffer += "    SET @ERROR = 'RFID is enabled already !'; ";
      Buffer += "    THROW @ENO, @ERROR, 51; ";
      Buffer += "  END; ";
      Buffer += "  /* Batches */ ";
      Buffer += "  INSERT INTO @ROWS ";
      // Example: batch-tracked goods with IDs 4, 9 and 15 give the rows (4,1), (9,2) and (15,3).
      // The loop then visits positions 1 to 3.
      Buffer += "  SELECT ID, ROW_NUMBER() OVER(ORDER BY ID) AS SNO FROM ONEX.GOODS WHERE BATCH = 'Y'; ";
      Buffer += "  SELECT @COUNT = COUNT(*) FROM @ROWS; ";
      Buffer += "  WHILE @COUNTER < @COUNT ";
      Buffer += "  BEGIN ";
      Buffer += "    SET @COUNTER = @COUNTER + 1; ";
      Buffer += "    SELECT @GOODS = ID FROM @ROWS WHERE SNO = @COUNTER; ";
      // Numbers every batch of the current goods by batch ID. Batches with IDs 20, 31 and 33 get
      // BSNO 1, 2 and 3, whatever value they held before.
      Buffer += "    UPDATE ONEX.BATCH SET BSNO = S.SNO FROM ONEX.BATCH AS D INNER JOIN ";
      Buffer += "    (SELECT ID, ROW_NUMBER() OVER(ORDER BY ID) AS SNO FROM ONEX.BATCH WHERE GOODS = @GOODS) AS S ";
      Buffer += "    ON S.ID = D.ID; ";
      // The highest batch number is copied onto GOODS.BSNO, which NEXTSNO reads and increments. In
      // the example above, the next batch then gets 4. Goods with no batches get 0.
      Buffer += "    SET @MAXSNO = (SELECT MAX(BSNO) FROM ONEX.BATCH WHERE GOODS = @GOODS); ";
      Buffer += "    SET @MAXSNO = COALESCE(@MAXSNO, 0); ";
      Buffer += "    UPDATE ONEX.GOODS SET BSNO = @MAXSNO WHERE ID = @GOODS; ";
      Buffer += "  END; ";
      Buffer += "  /* Serial Numbers */ ";
      // The table and counters are reset before reuse. Without the DELETE, the item pass would see
      // the batch rows too, with duplicate positions, and the per-position lookup could pick the
      // wrong goods.
      Buffer += "  DELETE FROM @ROWS; ";
      Buffer += "  SET @COUNT = 0; ";
      Buffer += "  SET @COUNTER = 0; ";
      Buffer += "  SET @MAXSNO = 0; ";
      Buffer += "  INSERT INTO @ROWS ";
      // Same pass as above, over goods flagged ITEM = 'Y', numbering their ITEM rows into ISNO.
      Buffer += "  SELECT ID, ROW_NUMBER() OVER(ORDER BY ID) AS SNO FROM ONEX.GOODS WHERE ITEM = 'Y'; ";
      Buffer += "  SELECT @COUNT = COUNT(*) FROM @ROWS; ";
      Buffer += "  WHILE @COUNTER < @COUNT ";
      Buffer += "  BEGIN ";
      Buffer += "    SET @COUNTER = @COUNTER + 1; ";
      Buffer += "    SELECT @GOODS = ID FROM @ROWS WHERE SNO = @COUNTER; ";
      Buffer += "    UPDATE ONEX.ITEM SET ISNO = S.SNO FROM ONEX.ITEM AS D INNER JOIN ";
      Buffer += "    (SELECT ID, ROW_NUMBER() OVER(ORDER BY ID) AS SNO FROM ONEX.ITEM WHERE GOODS = @GOODS) AS S ";
      Buffer += "    ON S.ID = D.ID; ";
      // GOODS.ISNO receives the highest item number for the goods, or 0 when the goods has no ITEM
      // rows.
      Buffer += "    SET @MAXSNO = (SELECT MAX(ISNO) FROM ONEX.ITEM WHERE GOODS = @GOODS); ";
      Buffer += "    SET @MAXSNO = COALESCE(@MAXSNO, 0); ";
      Buffer += "    UPDATE ONEX.GOODS SET ISNO = @MAXSNO WHERE ID = @GOODS; ";
      Buffer += "  END; ";
      Buffer += "  /* Record */ ";
      // The setting row is created with 'N' when missing, so the following UPDATE always has a row
      // to set to 'Y'.
      Buffer += "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'RFIDEnabled') ";
      Buffer += "  BEGIN ";
      Buffer += "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('RFIDEnabled','B', 'N'); ";
      Buffer += "  END; ";
      Buffer += "  UPDATE ONEX.SETTING SET BOOLEANVALUE = 'Y' WHERE PROPERTY = 'RFIDEnabled'; ";
      Buffer += "  SET @MESSAGE = 'RFID is enabled'; ";
      // Logging happens inside the transaction, so an error raised by LOGMESSAGE also rolls back
      // the renumbering and the setting change.
      Buffer += "  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; ";
      Buffer += "  COMMIT TRANSACTION; ";
      Buffer += "END TRY ";
      Buffer += "BEGIN CATCH ";
      // As in GETSNORANGE, an open transaction is rolled back and the original error is re-raised
      // to the caller.
      Buffer += "  IF @@TRANCOUNT > 0 ";
      Buffer += "  BEGIN ";
      Buffer += "    ROLLBACK TRANSACTION; ";
      Buffer += "  END; ";
      Buffer += "  THROW; ";
      Buffer += "END CATCH; ";
      Buffer += "RETURN;";
      return Buffer;
    }
  }
}
