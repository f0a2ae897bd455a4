/*
 * Builds the T-SQL text for a stored procedure, ONEX.RESTOREINTEGRITY, which repairs stale
 * references and rebuilds the account balance tables. It checks the session and resets dangling
 * print forms and goods fields. It then recomputes daily and yearly balances from FINTRANS and
 * logs the run. All of this happens in one transaction that is rolled back and rethrown on any
 * error.
 */
using System.Security.Cryptography;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Dorleno
{
    public static class MaintenanceFunctions
    {
        /// <summary>
        /// The procedure is only returned as text, so the caller must execute it, and CREATE
        /// PROCEDURE fails if the procedure already exists.
        /// </summary>
        public static string RestoreIntegrity()
        {   
            // XACT_ABORT and the CATCH rollback keep ADBAL and AYBAL from being left emptied after
            // a failed insert. Both balance tables are fully deleted and re-summed, counting only
            // TRANSTYPE 'R' rows with DOCUMENT <= 9. The yearly join uses inclusive date bounds,
            // so a row dated on a year's ENDDATE counts in that year. A row inside two overlapping
            // FINYEAR ranges counts in both, and a row in no range is dropped.
            return "CREATE PROCEDURE ONEX.RESTOREINTEGRITY (@OPERATOR INT, @SESSION INT) AS " +
                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +
                    "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); " +
                    "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                    "BEGIN TRY " +
                    "  BEGIN TRANSACTION; " +
                    "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                    "  /* Print Forms */ " +
                    "  UPDATE ONEX.SUBDOCUMENT SET PRINTFORM = 0 FROM ONEX.SUBDOCUMENT WHERE PRINTFORM NOT IN (SELECT ID FROM ONEX.PRINTFORM); " +
                    " UPDATE ONEX.TRANS SET PRINTFORM = 0 FROM ONEX.TRANS WHERE PRINTFORM NOT IN (SELECT ID FROM ONEX.PRINTFORM); " +
                    " UPDATE ONEX.GOODS SET DEFBATCH = 0 FROM ONEX.GOODS WHERE BATCH = 'Y'; " +
                    " UPDATE ONEX.GOODS SET LONGNAME = NAME FROM ONEX.GOODS WHERE LEN(LONGNAME) = 0; " +
                    "  /* Daily Balance */ " +
                    "  DELETE FROM ONEX.ADBAL; " +
                    "  INSERT INTO ONEX.ADBAL (ACCOUNT, DATE, DEBIT, CREDIT) " +
                    "  SELECT ACCOUNT, DATE, SUM(DEBIT) AS DEBIT, SUM(CREDIT) AS CREDIT " +
                    "  FROM ONEX.FINTRANS " + 
                    "  WHERE TRANSTYPE = 'R' AND DOCUMENT <= 9 GROUP BY ACCOUNT, DATE; " +
                    "  /* Yearly Balance */ " +
                    "  DELETE FROM ONEX.AYBAL; " +
                    "  INSERT INTO ONEX.AYBAL (ACCOUNT, FINYEAR, DEBIT, CREDIT) " +
                    "  SELECT F.ACCOUNT, Y.ID AS FINYEAR, SUM(F.DEBIT) AS DEBIT, SUM(F.CREDIT) AS CREDIT " +
                    "  FROM ONEX.FINTRANS AS F " +
                    "  INNER JOIN ONEX.FINYEAR AS Y ON F.DATE >= Y.STARTDATE AND F.DATE <= Y.ENDDATE " +
                    "  WHERE F.TRANSTYPE = 'R' AND DOCUMENT <= 9 GROUP BY F.ACCOUNT, Y.ID; " +
                    "  /* Log */ " +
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
}
