/*
 * Builds the T-SQL text of a stored procedure that repairs dangling print-form references and
 * empty or inconsistent goods fields in ONEX tables. It runs under one serializable transaction,
 * checks the session first, and logs the attempt before committing.
 */
namespace Dorleno;

public static class MaintenanceFunctions
{
    public static string RestoreIntegrity()
    {
        // Steps run in order inside one transaction: session validation, then print-form values
        // absent from ONEX.PRINTFORM reset to 0 on SUBDOCUMENT and TRANS, DEFBATCH cleared where
        // BATCH is 'Y', and empty LONGNAME filled from NAME. XACT_ABORT together with the CATCH
        // rollback and THROW undoes every update if any step raises an error.
        return "CREATE PROCEDURE ONEX.RESTOREINTEGRITY (@OPERATOR INT, @SESSION INT) AS " +
               "SET NOCOUNT ON; " +
               "SET XACT_ABORT ON; " +
               "DECLARE @ENO INT = 99999; " +
               "DECLARE @ERROR VARCHAR(200); " +
               "DECLARE @MESSAGE VARCHAR(200); " +
               "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
               "BEGIN TRY " +
               "  BEGIN TRANSACTION; " +
               "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
               "  /* Print Forms */ " +
               "  UPDATE ONEX.SUBDOCUMENT SET PRINTFORM = 0 " +
               "FROM ONEX.SUBDOCUMENT " +
               "WHERE PRINTFORM NOT IN (SELECT ID FROM ONEX.PRINTFORM); " +
               " UPDATE ONEX.TRANS SET PRINTFORM = 0 " +
               "FROM ONEX.TRANS " +
               "WHERE PRINTFORM NOT IN (SELECT ID FROM ONEX.PRINTFORM); " +
               " UPDATE ONEX.GOODS SET DEFBATCH = 0 " +
               "FROM ONEX.GOODS " +
               "WHERE BATCH = 'Y'; " +
               " UPDATE ONEX.GOODS SET LONGNAME = NAME " +
               "FROM ONEX.GOODS " +
               "WHERE LEN(LONGNAME) = 0; " +
               " /* Log */ " +
               "  SET @MESSAGE = 'Tried to restore data integrity'; " +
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
}
