/*
 * Creates and drops the SQL Server scalar function ONEX.PROJECTCOST through a caller-supplied
 * SqlCommand, whose connection and transaction stay with the caller. The create method runs the
 * script from ProjectCost.
 */
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno {
  public static class LeadAPI {

    public static async Task<bool> CreateLEADAPISQLAsync(SqlCommand Command) {
      var CommandText = ProjectCost();

      Command.CommandText = CommandText;
      // Replaces any text already on the command. Errors surface as exceptions, so true only means
      // the statement ran.
      await Command.ExecuteNonQueryAsync();

      return true;
    }

    public static async Task<bool> RemoveLEADAPIAsync(SqlCommand Command) {
      Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.PROJECTCOST");
      await Command.ExecuteNonQueryAsync();
      return true;      
    }

    //
    // API Custo do Projeto
    //
    // @FROM Pode Ser Nulo
    //

    public static string ProjectCost() {
      // Sums debit minus credit for documents up to 9, then inventory amounts where document 11
      // adds and 10 subtracts. Both sums use type R rows of the project on accounts flagged Y,
      // dates inclusive. For example, 500 net, 200 on document 11 and 50 on document 10 give 650.
      // COALESCE turns an empty sum into 0.
      return @"CREATE FUNCTION ONEX.PROJECTCOST (@PROJECT INT, @DATE DATETIME, @FROM DATETIME) RETURNS DECIMAL(18,4) AS BEGIN

  DECLARE @BALANCE DECIMAL(18,4) = 0;
  DECLARE @AMOUNT DECIMAL(18,4) = 0;

  SET @FROM = IIF(@FROM IS NULL, '2000-01-01', @FROM);

  SELECT @AMOUNT = SUM(F.DEBIT - F.CREDIT)
  FROM ONEX.FINTRANS AS F INNER JOIN ONEX.TRANS AS T ON F.TRANS = T.ID
  INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID
  WHERE T.DATE >= @FROM AND T.DATE <= @DATE AND T.TYPE = 'R' AND T.DOCUMENT <= 9
  AND T.PROJECT = @PROJECT AND A.PROJECT = 'Y';

  SET @AMOUNT = COALESCE(@AMOUNT, 0);
  SET @BALANCE = @AMOUNT;
  SET @AMOUNT = 0;

  SELECT @AMOUNT = SUM(IIF(T.DOCUMENT = 11, I.AMOUNT, -1 * I.AMOUNT))
  FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID
  INNER JOIN ONEX.ACCOUNT AS A ON I.ACCOUNT = A.ID
  WHERE T.DATE >= @FROM AND T.DATE <= @DATE AND T.TYPE = 'R' AND T.DOCUMENT >= 10 AND T.DOCUMENT <= 11
  AND T.PROJECT = @PROJECT AND A.PROJECT = 'Y';

  SET @AMOUNT = COALESCE(@AMOUNT, 0);

  SET @BALANCE = @BALANCE + @AMOUNT;

  RETURN @BALANCE;

END;";
    }
  }
}
