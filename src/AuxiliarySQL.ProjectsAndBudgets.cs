/*
 * Builds the T-SQL text of CREATE PROCEDURE statements in the ONEX schema for note reasons,
 * invoice types, projects, jobs or BoMs, and budgets with their accounts and amounts; the methods
 * only return strings, and running them is left to the caller. Every procedure runs its work in
 * one SERIALIZABLE transaction with XACT_ABORT on, calls ONEX.VALIDATESESSION before touching any
 * table, raises its own errors as number 99999 with state 51, and in CATCH rolls back and rethrows
 * the original error. The new/edit procedures insert when @ID is 0 and return the new key in @NID;
 * any other @ID updates that row and leaves @NID at 0.
 */
namespace Dorleno {
    public static partial class AuxiliarySQL {
        public static string NewEditNoteReason() {
            // SERIALIZABLE keeps range locks from the duplicate-name SELECT until the INSERT or
            // UPDATE commits, so two callers cannot both pass the check with the same name.
            // INSERTED.ID goes through the table variable @T because OUTPUT cannot assign a scalar
            // variable directly. An edit whose UPDATE touches no row, because @ID no longer
            // exists, throws "not available" rather than succeeding silently.
            return
                "CREATE PROCEDURE ONEX.NEWEDITNOTEREASON (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.NOTEREASON WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.NOTEREASON (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME); " +
                "    SELECT @NID = ID FROM @T; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.NOTEREASON WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    UPDATE ONEX.NOTEREASON SET NAME = @NAME WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Selected item is not available now !'; " +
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
        /// <summary>
        /// The name is read first for two purposes: the zero-row check reports a reason that has
        /// already gone, and the name goes into the log message. Transactions that use the reason
        /// are not refused. Instead, their TRANS.NOTEREASON is reset to 0 in the same transaction,
        /// so the delete and the reset either both happen or neither does.
        /// </summary>
        public static string DeleteNoteReason() {
            return
                "CREATE PROCEDURE ONEX.DELETENOTEREASON (@OPERATOR INT, @SESSION INT, @ID INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @NAME VARCHAR(100); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  SELECT @NAME = NAME FROM ONEX.NOTEREASON WHERE ID = @ID; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Selected item is not available now !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  /* Remove Rows */ " +
                "  DELETE FROM ONEX.NOTEREASON WHERE ID = @ID; " +
                "  UPDATE ONEX.TRANS SET NOTEREASON = 0 WHERE NOTEREASON = @ID; " +
                "  SET @MESSAGE = 'Deleted Reason for Debit or Credit Note : ' + @NAME; " +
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
        /// Works like NewEditNoteReason, with SHORTNAME stored alongside NAME. Only NAME is checked
        /// for duplicates, so two invoice types may share a short name. On edit, both columns are
        /// overwritten, so the caller must pass the current short name even when only the name
        /// changes.
        /// </summary>
        public static string NewEditInvoiceType() {
            return
                "CREATE PROCEDURE ONEX.NEWEDITINVOICETYPE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @SHORTNAME VARCHAR(10), @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.INVOICETYPE WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.INVOICETYPE (NAME, SHORTNAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @SHORTNAME); " +
                "    SELECT @NID = ID FROM @T; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.INVOICETYPE WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    UPDATE ONEX.INVOICETYPE SET NAME = @NAME, SHORTNAME = @SHORTNAME WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Invoice Type is not available now !'; " +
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
        public static string DeleteInvoiceType() {
            return
                "CREATE PROCEDURE ONEX.DELETEINVOICETYPE (@OPERATOR INT, @SESSION INT, @ID INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @NAME VARCHAR(50); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  SELECT @NAME = NAME FROM ONEX.INVOICETYPE WHERE ID = @ID; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Invoice Type is not available now !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  /* Remove Rows */ " +
                "  DELETE FROM ONEX.INVOICETYPE WHERE ID = @ID; " +
                "  UPDATE ONEX.SUBDOCUMENT SET INVOICETYPE = 0 WHERE INVOICETYPE = @ID; " +
                "  UPDATE ONEX.TRANS SET INVOICETYPE = 0 WHERE INVOICETYPE = @ID; " +
                "  SET @MESSAGE = 'Deleted Invoice Type : ' + @NAME; " +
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
        /// An edit overwrites every column, including LOCATION, the three dates, DESCRIPTION and
        /// PEOPLE. A caller changing one field must therefore send the stored values for all the
        /// others. The duplicate message puts the word Name, the name itself and the text on three
        /// lines separated by CR LF.
        /// </summary>
        public static string NewEditProject() {
            // The C# escape \n in 'Project\nis not available now !' puts a bare line feed into the
            // SQL literal, so that message breaks with LF only, while the duplicate-name messages
            // use CHAR(13) + CHAR(10).
            return
                "CREATE PROCEDURE ONEX.NEWEDITPROJECT (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @LOCATION INT, " +
                "@STARTED DATETIME, @PROJECTED DATETIME, @ENDED DATETIME, @DESCRIPTION VARCHAR(200), @PEOPLE INT, @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.PROJECT WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.PROJECT (NAME, LOCATION, STARTED, PROJECTED, ENDED, DESCRIPTION, PEOPLE) OUTPUT INSERTED.ID INTO @T VALUES " +
                "    (@NAME, @LOCATION, @STARTED, @PROJECTED, @ENDED, @DESCRIPTION, @PEOPLE); " +
                "    SELECT @NID = ID FROM @T; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.PROJECT WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    UPDATE ONEX.PROJECT SET NAME = @NAME, LOCATION = @LOCATION, STARTED = @STARTED, PROJECTED = @PROJECTED, ENDED = @ENDED, DESCRIPTION = @DESCRIPTION, " +
                "   PEOPLE = @PEOPLE  WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Project\nis not available now !'; " +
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
        public static string DeleteProject() {
            return
                "CREATE PROCEDURE ONEX.DELETEPROJECT (@OPERATOR INT, @SESSION INT, @ID INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @NAME VARCHAR(50); DECLARE @MESSAGE VARCHAR(200); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  SELECT @NAME = NAME FROM ONEX.PROJECT WHERE ID = @ID; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Project\nis not available now !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  DELETE FROM ONEX.PROJECT WHERE ID = @ID; " +
                "  SET @MESSAGE = 'Deleted Project : ' + @NAME; " +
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
        public static string DeleteBJP() {
            // @TYPE as in BOMJob: 'J' a job (TRANS.JOBWORK), 'P' a project (TRANS.PROJECT), any other a BoM (TRANS.BOM).
            return
                "CREATE PROCEDURE ONEX.DELETEBJP (@OPERATOR INT, @SESSION INT, @TYPE CHAR(1), @ID INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @NAME VARCHAR(50); DECLARE @WHAT VARCHAR(20); DECLARE @MESSAGE VARCHAR(200); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  SET @WHAT = IIF(@TYPE = 'J', 'Job', IIF(@TYPE = 'P', 'Project', 'Bill of Material')); " +
                "  IF @TYPE = 'J' SELECT @NAME = NAME FROM ONEX.JOB WHERE ID = @ID; " +
                "  ELSE IF @TYPE = 'P' SELECT @NAME = NAME FROM ONEX.PROJECT WHERE ID = @ID; " +
                "  ELSE SELECT @NAME = NAME FROM ONEX.BOM WHERE ID = @ID; " +
                "  IF @NAME IS NULL " +
                "  BEGIN " +
                "    SET @ERROR = @WHAT + '\nis not available now !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE (@TYPE = 'J' AND JOBWORK = @ID) OR (@TYPE = 'P' AND PROJECT = @ID) OR (@TYPE NOT IN ('J', 'P') AND BOM = @ID)) " +
                "  BEGIN " +
                "    SET @ERROR = @NAME + '\nCan not delete this ' + @WHAT + ' !\nOne or more Transactions use it.'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @TYPE = 'J' DELETE FROM ONEX.JOB WHERE ID = @ID; " +
                "  ELSE IF @TYPE = 'P' DELETE FROM ONEX.PROJECT WHERE ID = @ID; " +
                "  ELSE DELETE FROM ONEX.BOM WHERE ID = @ID; " +
                "  DELETE FROM ONEX.BOMDETAIL WHERE BJ = @TYPE AND BOMJOB = @ID; " +
                "  SET @MESSAGE = 'Deleted ' + @WHAT + ' : ' + @NAME; " +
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
        public static string NewEditBudgets() {
            return
                "CREATE PROCEDURE ONEX.NEWEDITBUDGETS (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @SIDE CHAR(1), @DOCUMENT INT, @ACCOUNTGROUP INT, @NID INT OUTPUT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @ID = 0 " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.BUDGETS WHERE NAME = @NAME; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.BUDGETS (NAME, SIDE, DOCUMENT, ACCOUNTGROUP) OUTPUT " +
                "    INSERTED.ID INTO @T VALUES (@NAME, @SIDE, @DOCUMENT, @ACCOUNTGROUP); " +
                "    SELECT @NID = ID FROM @T; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.BUDGETS WHERE NAME = @NAME AND ID != @ID; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    IF @ACCOUNTGROUP > 0 " +
                "    BEGIN " +
                "      IF EXISTS (SELECT 1 FROM ONEX.BACCOUNT WHERE BUDGET = @ID) " +
                "      BEGIN " +
                "        SET @ERROR = 'Can not select an Account Group now !' + CHAR(13) + CHAR(10) + 'The selected Budget or Estimate has Account(s).'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    UPDATE ONEX.BUDGETS SET NAME = @NAME, SIDE = @SIDE, DOCUMENT = @DOCUMENT, ACCOUNTGROUP = @ACCOUNTGROUP WHERE ID = @ID; " +
                "    IF @@ROWCOUNT = 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Budget or Estimate is not available now !'; " +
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
        public static string AddDeleteBAccount() {
            return
                "CREATE PROCEDURE ONEX.ADDDELETEBACCOUNT (@OPERATOR INT, @SESSION INT, @BUDGET INT, @ACCOUNT INT, @ACTION CHAR(1)) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ACCOUNTGROUP INT = 0; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  SELECT @ACCOUNTGROUP = ACCOUNTGROUP FROM ONEX.BUDGETS WHERE ID = @BUDGET; " +
                "  IF @@ROWCOUNT = 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'Budget or Estimate is not available now !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  SET @ACCOUNTGROUP = COALESCE(@ACCOUNTGROUP, 0); " +
                "  IF @ACCOUNTGROUP > 0 " +
                "  BEGIN " +
                "    SET @ERROR = 'An Account Group is selected for this Budget or Estimate.' + CHAR(13) + CHAR(10) + 'Can not add Account now !'; " +
                "    THROW @ENO, @ERROR, 51; " +
                "  END; " +
                "  IF @ACTION = 'R' " +
                "  BEGIN " +
                "    DELETE FROM ONEX.BACCOUNT WHERE BUDGET = @BUDGET AND ACCOUNT = @ACCOUNT; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    SELECT ID FROM ONEX.BACCOUNT WHERE BUDGET = @BUDGET AND ACCOUNT = @ACCOUNT; " +
                "    IF @@ROWCOUNT > 0 " +
                "    BEGIN " +
                "      SET @ERROR = 'Account already exists !'; " +
                "      THROW @ENO, @ERROR, 51; " +
                "    END; " +
                "    INSERT INTO ONEX.BACCOUNT (BUDGET, ACCOUNT) VALUES (@BUDGET, @ACCOUNT); " +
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
        public static string AddDeleteBAmount() {
            return
                "CREATE PROCEDURE ONEX.ADDDELETEBAMOUNT (@OPERATOR INT, @SESSION INT, @BUDGET INT, @ID INT, @ACTION CHAR(1), @TYPE CHAR(1), @R ONEX.GENERALTYPE READONLY) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  IF @ACTION = 'D' " +
                "  BEGIN " +
                "    DELETE FROM ONEX.BAMOUNT WHERE BUDGET = @BUDGET AND ID = @ID; " +
                "  END; " +
                "  ELSE " +
                "  BEGIN " +
                "    IF @TYPE = 'P' " +
                "    BEGIN " +
                "      SELECT B.ID FROM ONEX.BAMOUNT AS B INNER JOIN (SELECT * FROM @R WHERE SNO = 1) AS R " +
                "      ON B.SDATE = R.SDATE AND B.EDATE = R.EDATE WHERE B.BUDGET = @BUDGET; " +
                "      IF @@ROWCOUNT > 0 " +
                "      BEGIN " +
                "        SET @ERROR = 'Budget or Estimate period already exists !'; " +
                "        THROW @ENO, @ERROR, 51; " +
                "      END; " +
                "    END; " +
                "    ELSE " +
                "    BEGIN " +
                "      DELETE FROM ONEX.BAMOUNT WHERE BUDGET = @BUDGET; " +
                "    END; " +
                "    INSERT INTO ONEX.BAMOUNT (BUDGET, SDATE, EDATE, AMOUNT) SELECT @BUDGET, SDATE, EDATE, AMOUNT FROM @R; " +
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
        /// Child rows in BAMOUNT and BACCOUNT are deleted before the BUDGETS row, all in one
        /// transaction. There is no existence check and no log entry, so deleting a budget that is
        /// already gone completes without error.
        /// </summary>
        public static string DeleteBudget() {
            return
                "CREATE PROCEDURE ONEX.DELETEBUDGET (@OPERATOR INT, @SESSION INT, @BUDGET INT) AS " +
                "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                "BEGIN TRY " +
                "  BEGIN TRANSACTION; " +
                "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                "  DELETE FROM ONEX.BAMOUNT WHERE BUDGET = @BUDGET; " +
                "  DELETE FROM ONEX.BACCOUNT WHERE BUDGET = @BUDGET; " +
                "  DELETE FROM ONEX.BUDGETS WHERE ID = @BUDGET; " +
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
    }
}
