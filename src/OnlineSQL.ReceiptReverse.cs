/*
 * Builds the T-SQL that creates ONEX.OLRECREVERSE. In one serializable transaction it runs
 * ONEX.VALIDATESESSION and then changes an ONEX.OHEAD row from status 'P' to 'C'. Any error rolls
 * the transaction back and is rethrown.
 */
using System; using System.Collections.Generic; using System.Configuration; using System.Data; using System.IO; using System.Linq; using System.Text; using System.Text.RegularExpressions; using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ZXing;

namespace Dorleno
{
	public static partial class OnlineSQL
	{

		public static string OlRECReverse()
		{

			// A missing header and a status other than 'P' both raise error 99999 with the same
			// message, so callers cannot tell them apart. A header already at 'C' is refused, so
			// the change can succeed only once per row.
			return 
				"CREATE PROCEDURE " +
				"ONEX.OLRECREVERSE " +
				"(@OPERATOR INT, @SESSION INT, @OHEAD INT) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"DECLARE @STATUS CHAR(1); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200) = 'Could not update Online Receipt status !'; " +			
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  SELECT @STATUS = STATUS FROM ONEX.OHEAD WHERE ID = @OHEAD; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  IF @STATUS != 'P' " +
				"  BEGIN " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  UPDATE ONEX.OHEAD SET STATUS = 'C' WHERE ID = @OHEAD; " +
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
