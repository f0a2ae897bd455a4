/*
 * Builds and installs the ONEX schema's T-SQL objects for account groups, accounts and their
 * ACCOUNTINFO rows, opening balances in AOBAL, shipping, billing and despatch addresses, and POS
 * payment methods. Each public string method returns the CREATE text for one procedure or
 * function. CreateAccountsSQLAsync runs them one after another on a SqlCommand supplied by the
 * caller, and RemoveAccountsSQLAsync drops the same objects by name through CommonSQL. The
 * procedures that change data share one shape: a serializable transaction, a session check through
 * ONEX.VALIDATESESSION, validation that throws error 99999, the change, then a commit; their CATCH
 * block rolls back and rethrows.
 */
namespace Dorleno;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

/// <summary>
/// A static class with no fields, so the SQL builders can be called in any order. The one ordering
/// rule sits in the two async methods, which must name the same objects so that a remove followed
/// by a create leaves a complete set.
/// </summary>
public static class AccountsSQL
{
    /// <summary>
    /// Installs every object by assigning each generated CREATE statement to the same command and
    /// executing it before moving to the next. The caller owns the command's connection and any
    /// transaction. If one statement fails, the exception from ExecuteNonQueryAsync propagates and
    /// the objects after it are not created. Those created before it stay in place unless the
    /// caller rolls back a surrounding transaction.
    /// </summary>
    public static async Task<bool> CreateAccountsSQLAsync(SqlCommand Command)
    {
        // Each CREATE goes in its own execution because CREATE PROCEDURE and CREATE FUNCTION must
        // be the first statement in a batch, and everything after them in that batch becomes part
        // of the body. The statements are plain CREATE, so a second run fails on the first name
        // that already exists unless RemoveAccountsSQLAsync ran first.
        Command.CommandText = AccountTree();
        // Each execution is awaited before CommandText is replaced, so the statements run strictly
        // one after another in the listed order.
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = AccountSTree();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = NewAccountGroup();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = NewAccountSGroup();
        await Command.ExecuteNonQueryAsync();        
        Command.CommandText = EditAccountGroup();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = DeleteAccountGroup();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = EditAccountSGroup();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = DeleteAccountSGroup();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = GetAccountCountry();
        await Command.ExecuteNonQueryAsync();       
        Command.CommandText = HasSubAccount();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = NewAccount();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = EditAccount();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = GetAccountOBal();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = SaveAccountOB();
        await Command.ExecuteNonQueryAsync();        
        Command.CommandText = AccountOBSum();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = DeleteAccountOB();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = AccountRead();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = AccountWrite();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ShipAddressRead();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ShipAddressWrite();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = DeleteShipAddress();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = POSAddressRead();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = POSAddressWrite();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = DeletePOSAddress();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = DeleteAccount();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = NewEditDespatch();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = GetTypeGroups();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = GetTypeSGroups();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = NewEditPOSPayment();
        await Command.ExecuteNonQueryAsync();
        // True is returned whenever control reaches here; failures show up only as exceptions from
        // the calls above, never as a false result.
        return true;
    }

    /// <summary>
    /// Drops the objects CreateAccountsSQLAsync installs, one statement per execution, using the
    /// CommonSQL helper that matches each object's kind. When an object is added to or renamed in
    /// the create list, this list needs the matching entry, or the next create meets the leftover
    /// object.
    /// </summary>
    public static async Task<bool> RemoveAccountsSQLAsync(SqlCommand Command)
    {
        // These names must match the names inside the CREATE strings below exactly, schema prefix
        // included, because the name is the only thing CommonSQL receives.
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ACCOUNTTREE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ACCOUNTSTREE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWACCOUNTGROUP");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWACCOUNTSGROUP");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.EDITACCOUNTGROUP");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEACCOUNTGROUP");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.EDITACCOUNTSGROUP");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEACCOUNTSGROUP");
        await Command.ExecuteNonQueryAsync();
        // GETACCOUNTCOUNTRY, HASSUBACCOUNT and GETACCOUNTOBAL are scalar functions, so they go
        // through RemoveFunctionSQL rather than the procedure helper.
        Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETACCOUNTCOUNTRY");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.HASSUBACCOUNT");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWACCOUNT");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.EDITACCOUNT");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETACCOUNTOBAL");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEACCOUNTOB");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ACCOUNTOBSUM");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEACCOUNTOB");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ACCOUNTREAD");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ACCOUNTWRITE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SHIPADDRESSREAD");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SHIPADDRESSWRITE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETESHIPADDRESS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.POSADDRESSREAD");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.POSADDRESSWRITE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPOSADDRESS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEACCOUNT");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITDESPATCH");
        await Command.ExecuteNonQueryAsync();
        // GETTYPEGROUPS and GETTYPESGROUPS are created as inline table-valued functions (RETURNS
        // TABLE with a single RETURN query), which is why they use a third helper.
        Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GETTYPEGROUPS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GETTYPESGROUPS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITPOSPAYMENT");
        await Command.ExecuteNonQueryAsync();        
        return true;
    }

    public static string NewEditPOSPayment()
    {
        var sqlText = "CREATE PROCEDURE ONEX.NEWEDITPOSPAYMENT (@OPERATOR INT, @SESSION INT, @ID INT,";
        sqlText += " @NAME VARCHAR(100), @MODE VARCHAR(20), @TYPE VARCHAR(10), @ACCOUNT INT, @NID INT OUTPUT)";
        sqlText += " AS";
        // NOCOUNT keeps row-count messages out of the client stream. XACT_ABORT makes a run-time
        // error doom the transaction, so once the CATCH block rolls back, nothing is left half
        // applied.
        sqlText += " SET NOCOUNT ON;";
        sqlText += " SET XACT_ABORT ON;";
        sqlText += " DECLARE @T TABLE (ID INT);";
        // THROW needs a user error number of at least 50000. The procedures in this class throw
        // 99999, mostly with state 51, for their validation failures, so a client can tell these
        // messages apart from server errors by the number.
        sqlText += " DECLARE @ENO INT = 99999;";
        sqlText += " DECLARE @ERROR VARCHAR(200);";
        // @NID starts at 0 so that the edit path hands back 0 rather than NULL.
        sqlText += " SET @NID = 0;";
        // SERIALIZABLE holds range locks on the rows read by the duplicate-name SELECT until
        // commit. Another session therefore cannot insert the same NAME between this check and
        // this procedure's own insert or update.
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY";
        sqlText += "  BEGIN TRANSACTION;";
        // The session check runs inside the transaction and before anything else. An error raised
        // by ONEX.VALIDATESESSION is rolled back by CATCH before POSPAYMENTS is read or changed.
        sqlText += "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        sqlText += "  IF @ID = 0";
        sqlText += "  BEGIN";
        // Besides setting @@ROWCOUNT, which the next line tests, this SELECT sends its ID rows to
        // the client as a result set. Uniqueness is checked on NAME only.
        sqlText += "    SELECT ID FROM ONEX.POSPAYMENTS WHERE NAME = @NAME;";
        sqlText += "    IF @@ROWCOUNT > 0";
        sqlText += "    BEGIN";
        sqlText += "      SET @ERROR = 'Name or Account already exists !';";
        // THROW ends the TRY block at once and lands in CATCH, which rolls back and rethrows the
        // same message.
        sqlText += "      THROW @ENO, @ERROR, 51;";
        sqlText += "    END;";
        // OUTPUT INSERTED.ID INTO the table variable captures the ID the insert generated; reading
        // @T on the next line puts it into @NID.
        sqlText += "    INSERT INTO ONEX.POSPAYMENTS (NAME, MODE, TYPE, ACCOUNT) OUTPUT INSERTED.ID INTO @T VALUES";
        sqlText += "    (@NAME, @MODE, @TYPE, @ACCOUNT);";
        sqlText += "    SELECT @NID = ID FROM @T;";
        sqlText += "  END;";
        sqlText += "  ELSE";
        sqlText += "  BEGIN";
        // The edit path excludes the row's own ID. Editing ID 4 while keeping its current name
        // passes; taking a name held by any other row fails.
        sqlText += "    SELECT ID FROM ONEX.POSPAYMENTS WHERE NAME = @NAME AND ID != @ID;";
        sqlText += "    IF @@ROWCOUNT > 0";
        sqlText += "    BEGIN";
        sqlText += "      SET @ERROR = 'Name or Account already exists !';";
        sqlText += "      THROW @ENO, @ERROR, 51;";
        sqlText += "    END;";
        sqlText += "    UPDATE ONEX.POSPAYMENTS SET NAME = @NAME, MODE = @MODE, TYPE = @TYPE, ACCOUNT = @ACCOUNT WHERE ID = @ID;";
        // Zero rows updated means no POSPAYMENTS row has this ID, for instance because it was
        // deleted after the client loaded it. The edit is then reported as unavailable instead of
        // succeeding with no effect.
        sqlText += "    IF @@ROWCOUNT = 0";
        sqlText += "    BEGIN";
        sqlText += "      SET @ERROR = 'POS Payment Method is not available now !';";
        sqlText += "      THROW @ENO, @ERROR, 51;";
        sqlText += "    END;";
        sqlText += "  END;";
        sqlText += "  COMMIT TRANSACTION;";
        sqlText += " END TRY BEGIN CATCH";
        // @@TRANCOUNT is tested because ROLLBACK with no open transaction raises its own error,
        // which would replace the one being handled.
        sqlText += "  IF @@TRANCOUNT > 0";
        sqlText += "  BEGIN";
        sqlText += "    ROLLBACK TRANSACTION;";
        sqlText += "  END;";
        // A bare THROW rethrows the caught error with its original number, message and state, so
        // the client sees 99999 and the validation text.
        sqlText += "  THROW;";
        sqlText += " END CATCH;";
        sqlText += " RETURN;";
        return sqlText;
    }

    public static string GetTypeGroups()
    {
        // @TYPE is compared with ACCOUNTGROUP.TYPE, the column EditAccountGroup writes in both of
        // its branches.
        var sqlText = "CREATE FUNCTION ONEX.GETTYPEGROUPS (@TYPE CHAR(1)) RETURNS TABLE AS";
        sqlText += " RETURN WITH CTE(ID, NAME, PARENT, LEVEL) AS";
        // The anchor starts from every group of the requested type, not only from top-level
        // groups. The recursive member then walks PARENT links downward. LEVEL is carried through
        // the recursion, but only ID leaves the function.
        sqlText += " (SELECT ID, NAME, PARENT, 1 AS LEVEL FROM ONEX.ACCOUNTGROUP WHERE TYPE = @TYPE";
        sqlText += " UNION ALL";
        sqlText += " SELECT C.ID, C.NAME, C.PARENT, P.LEVEL + 1 FROM ONEX.ACCOUNTGROUP AS C INNER JOIN";
        // DISTINCT is needed because a group can be reached twice. If group 10 has the requested
        // type and its child 11 has it too, then 11 arrives once as an anchor row and once as 10's
        // child, yet it is listed once.
        sqlText += " CTE AS P ON C.PARENT = P.ID) SELECT DISTINCT ID FROM CTE; ";
        return sqlText;
    }

    /// <summary>
    /// Works like GetTypeGroups but over ONEX.ACCOUNTSGROUP, returning the matching groups of the
    /// second hierarchy and all their descendants.
    /// </summary>
    public static string GetTypeSGroups()
    {
        var sqlText = "CREATE FUNCTION ONEX.GETTYPESGROUPS (@TYPE CHAR(1)) RETURNS TABLE AS";
        sqlText += " RETURN WITH CTE(ID, NAME, PARENT, LEVEL) AS";
        sqlText += " (SELECT ID, NAME, PARENT, 1 AS LEVEL FROM ONEX.ACCOUNTSGROUP WHERE TYPE = @TYPE";
        sqlText += " UNION ALL";
        sqlText += " SELECT C.ID, C.NAME, C.PARENT, P.LEVEL + 1 FROM ONEX.ACCOUNTSGROUP AS C INNER JOIN";
        sqlText += " CTE AS P ON C.PARENT = P.ID) SELECT DISTINCT ID FROM CTE; ";
        return sqlText;
    }

    /// <summary>
    /// Returns the text of ONEX.ACCOUNTTREE. It returns the ACCOUNTGROUP hierarchy and the accounts
    /// under it as one flat result set, with a sortable ORDINAL path, a LEVEL depth, and TYPE 'G'
    /// for groups or 'A' for accounts.
    /// </summary>
    public static string AccountTree()
    {
        // Accounts come from the second SELECT, joined to CTEB on ACCOUNT.ACCOUNTGROUP. Each
        // account takes its group's ORDINAL plus 'AA' plus its own name, sits one LEVEL below its
        // group, and reports its group ID in the PARENT column. The result has no ORDER BY, so a
        // consumer wanting tree order must sort on ORDINAL itself.
        var sqlText = "CREATE PROCEDURE ONEX.ACCOUNTTREE AS SET NOCOUNT ON; WITH CTEA (ID, NAME, PARENT, ORDINAL) AS";
        // CTEA numbers each group among its siblings by NAME (ROW_NUMBER partitioned by PARENT)
        // and passes that number through ONEX.ALPHADIGIT to get a string piece. CTEB starts from
        // groups with PARENT 0 at LEVEL 1 and appends each child's piece to its parent's ORDINAL,
        // so a group's ORDINAL begins with the ORDINAL of every ancestor. Groups whose chain never
        // reaches PARENT 0 are left out, and so are their accounts, since accounts join only to
        // CTEB.
        sqlText += " (SELECT ID, NAME, PARENT, CAST(ONEX.ALPHADIGIT(ROW_NUMBER() OVER(PARTITION BY PARENT ORDER BY NAME)) AS VARCHAR(200))" +
            " FROM ONEX.ACCOUNTGROUP), CTEB (ID, NAME, PARENT, ORDINAL, LEVEL) AS (SELECT ID, NAME, PARENT, ORDINAL," +
            " 1 AS LEVEL FROM CTEA WHERE PARENT = 0 UNION ALL SELECT C.ID, C.NAME, C.PARENT, CAST(P.ORDINAL + C.ORDINAL AS VARCHAR(200))," +
            " P.LEVEL + 1 FROM CTEA AS C" +
            " INNER JOIN CTEB AS P ON C.PARENT = P.ID) SELECT ID, NAME, PARENT, ORDINAL, LEVEL, 'G' AS TYPE FROM CTEB UNION SELECT A.ID, A.NAME," +
            " A.ACCOUNTGROUP AS GROUPID," +
            " CAST(G.ORDINAL + 'AA' + A.NAME AS VARCHAR(200)) AS ORDINAL, G.LEVEL + 1, 'A' FROM CTEB AS G INNER JOIN ONEX.ACCOUNT AS A" +
            " ON A.ACCOUNTGROUP = G.ID; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Mirrors AccountTree over ONEX.ACCOUNTSGROUP and joins accounts on ACCOUNT.ACCOUNTSGROUP. An
    /// account can therefore appear in both trees: once under its ACCOUNTGROUP and once under its
    /// ACCOUNTSGROUP.
    /// </summary>
    public static string AccountSTree()
    {
        var sqlText = "CREATE PROCEDURE ONEX.ACCOUNTSTREE AS SET NOCOUNT ON; WITH CTEA (ID, NAME, PARENT, ORDINAL) AS";
        // Roots are ACCOUNTSGROUP rows with PARENT 0, the same convention as the first hierarchy.
        // The ORDINAL strings are cast to VARCHAR(200), so a path longer than 200 characters is
        // cut off by the CAST.
        sqlText += " (SELECT ID, NAME, PARENT, CAST(ONEX.ALPHADIGIT(ROW_NUMBER() OVER(PARTITION BY PARENT ORDER BY NAME)) AS VARCHAR(200))" +
            " FROM ONEX.ACCOUNTSGROUP), CTEB (ID, NAME, PARENT, ORDINAL, LEVEL) AS (SELECT ID, NAME, PARENT, ORDINAL," +
            " 1 AS LEVEL FROM CTEA WHERE PARENT = 0 UNION ALL SELECT C.ID, C.NAME, C.PARENT, CAST(P.ORDINAL + C.ORDINAL AS VARCHAR(200))," +
            " P.LEVEL + 1 FROM CTEA AS C" +
            " INNER JOIN CTEB AS P ON C.PARENT = P.ID) SELECT ID, NAME, PARENT, ORDINAL, LEVEL, 'G' AS TYPE FROM CTEB UNION SELECT A.ID, A.NAME," +
            " A.ACCOUNTSGROUP AS GROUPID," +
            " CAST(G.ORDINAL + 'AA' + A.NAME AS VARCHAR(200)) AS ORDINAL, G.LEVEL + 1, 'A' FROM CTEB AS G INNER JOIN ONEX.ACCOUNT AS A" +
            " ON A.ACCOUNTSGROUP = G.ID; RETURN; ";
        return sqlText;
    }


    public static string NewAccountGroup()
    {
        // Checks run in this order: the session; the name, which must be unused anywhere in the
        // table and not just among siblings; then the parent, which must exist and have ADDGROUP
        // 'Y'. A missing parent and an unsuitable parent give different messages. After the
        // insert, ONEX.SETAGREPORT and ONEX.SETASGREPORT run in the same transaction, so a failure
        // in either also undoes the new group.
        return "CREATE PROCEDURE ONEX.NEWACCOUNTGROUP (@OPERATOR INT, @SESSION INT," +
            " @GROUPNAME VARCHAR(100), @PARENT INT, @ID INT OUTPUT)" +
            " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; " +
            " DECLARE @ERROR VARCHAR(200); DECLARE @ADDGROUP CHAR(1); DECLARE @NAME VARCHAR(100); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = @GROUPNAME;" +
            " IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @GROUPNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END;" +
            " SELECT @NAME = NAME, @ADDGROUP = ADDGROUP FROM ONEX.ACCOUNTGROUP WHERE ID = @PARENT; IF @@ROWCOUNT = 0" +
            " BEGIN THROW @ENO, 'Parent group is not available now !', 51; END; IF @ADDGROUP != 'Y' BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) +" +
            " 'This group can not be selected as parent !'; THROW @ENO, @ERROR, 51; END;" +
            " INSERT INTO ONEX.ACCOUNTGROUP (NAME, PARENT) OUTPUT INSERTED.ID INTO @T VALUES (@GROUPNAME, @PARENT); " +
            " SELECT @ID = ID FROM @T; EXEC ONEX.SETAGREPORT; EXEC ONEX.SETASGREPORT; " +
            " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;" +
            " THROW; END CATCH; RETURN; ";
    }

    /// <summary>
    /// Follows the same steps as NewAccountGroup against ONEX.ACCOUNTSGROUP. It also runs both
    /// SETAGREPORT and SETASGREPORT after the insert, so adding a group to either hierarchy
    /// refreshes both.
    /// </summary>
    public static string NewAccountSGroup()
    {
        // Name uniqueness is checked only within ACCOUNTSGROUP, so a name used in ACCOUNTGROUP may
        // be reused here.
        return "CREATE PROCEDURE ONEX.NEWACCOUNTSGROUP (@OPERATOR INT, @SESSION INT," +
            " @GROUPNAME VARCHAR(100), @PARENT INT, @ID INT OUTPUT)" +
            " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; " +
            " DECLARE @ERROR VARCHAR(200); DECLARE @ADDGROUP CHAR(1); DECLARE @NAME VARCHAR(100); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = @GROUPNAME;" +
            " IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @GROUPNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END;" +
            " SELECT @NAME = NAME, @ADDGROUP = ADDGROUP FROM ONEX.ACCOUNTSGROUP WHERE ID = @PARENT; IF @@ROWCOUNT = 0" +
            " BEGIN THROW @ENO, 'Parent group is not available now !', 51; END; IF @ADDGROUP != 'Y' BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) +" +
            " 'This group can not be selected as parent !'; THROW @ENO, @ERROR, 51; END;" +
            " INSERT INTO ONEX.ACCOUNTSGROUP (NAME, PARENT) OUTPUT INSERTED.ID INTO @T VALUES (@GROUPNAME, @PARENT); " +
            " SELECT @ID = ID FROM @T; EXEC ONEX.SETAGREPORT; EXEC ONEX.SETASGREPORT; " +
            " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;" +
            " THROW; END CATCH; RETURN; ";
    }


    /// <summary>
    /// Returns the text of ONEX.EDITACCOUNTGROUP. A missing group or one with TOPMOST 'Y' is
    /// rejected outright. When BUILTIN is 'N', every field may change after four checks: the name
    /// is unused by another group, the parent exists with ADDGROUP 'Y', the parent is not the group
    /// itself, and the parent is not among the rows ONEX.ACCOUNTGROUPCHILDREN returns for it. Any
    /// other BUILTIN value, NULL included, takes the ELSE branch. That branch changes only
    /// LISTORDER, TRADING and TYPE and ignores the name, parent, schedule and total arguments
    /// without error.
    /// </summary>
    public static string EditAccountGroup()
    {
        // The self and descendant checks keep PARENT links free of loops, which the recursive
        // queries in AccountTree and GetTypeGroups depend on. Moving group 5 under its own
        // grandchild 9 would make 5 and 9 each other's ancestors, and a walk down PARENT links
        // would never leave that loop. Both report procedures run after either branch.
        return "CREATE PROCEDURE ONEX.EDITACCOUNTGROUP (@OPERATOR INT, @SESSION INT, @ID INT," +
            " @GROUPNAME VARCHAR(100), @PARENT INT, @ORDER INT, @SCHEDULE CHAR(2), @TOTAL CHAR(1), @TRADING CHAR(1), @TYPE CHAR(1))" +
            " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @CHILDREN INT; " +
            " DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @NAME VARCHAR(100); DECLARE @TOPMOST CHAR(1);" +
            " DECLARE @BUILTIN CHAR(1); DECLARE @ADDGROUP CHAR(1); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT @NAME = NAME, @TOPMOST = TOPMOST," +
            " @BUILTIN = BUILTIN FROM ONEX.ACCOUNTGROUP WHERE ID = @ID;" +
            " IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Group is not available now !'; THROW @ENO, @ERROR, 51; END;" +
            " IF @TOPMOST = 'Y' BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'This is a top most group. Can not edit !';" +
            " THROW @ENO, @ERROR, 51; END; IF @BUILTIN = 'N' BEGIN SELECT ID FROM ONEX.ACCOUNTGROUP WHERE NAME = @GROUPNAME AND ID != @ID;" +
            " IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @GROUPNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END;" +
            " SELECT @NAME = NAME, @ADDGROUP = ADDGROUP FROM ONEX.ACCOUNTGROUP WHERE ID = @PARENT; IF @@ROWCOUNT = 0" +
            " BEGIN THROW @ENO, 'Parent group is not available now !', 51; END; IF @ADDGROUP != 'Y' BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) +" +
            " 'This group can not be selected as parent !'; THROW @ENO, @ERROR, 51; END; IF @ID = @PARENT BEGIN THROW @ENO," +
            " 'Parent and child can not be the same !', 51; END;" +
            " IF EXISTS (SELECT 1 WHERE @PARENT IN (SELECT ID FROM ONEX.ACCOUNTGROUPCHILDREN(@ID))) BEGIN THROW @ENO, 'Can not select a" +
            " child or grandchild group as parent !', 51; END;" +
            " UPDATE ONEX.ACCOUNTGROUP SET NAME = @GROUPNAME, PARENT = @PARENT, LISTORDER = @ORDER, SCHEDULE = @SCHEDULE, TOTAL = @TOTAL," +
            " TRADING = @TRADING, TYPE = @TYPE WHERE ID = @ID; END;" +
            " ELSE BEGIN UPDATE ONEX.ACCOUNTGROUP SET LISTORDER = @ORDER, TRADING = @TRADING, TYPE = @TYPE WHERE ID = @ID; END;" +
            " EXEC ONEX.SETAGREPORT;" +
            " EXEC ONEX.SETASGREPORT; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;" +
            " THROW; END CATCH; RETURN; ";
    }

    /// <summary>
    /// Applies the same rules as EditAccountGroup to ONEX.ACCOUNTSGROUP, taking descendants from
    /// ONEX.ACCOUNTSGROUPCHILDREN.
    /// </summary>
    public static string EditAccountSGroup()
    {
        // TOPMOST groups cannot be edited at all. Groups that are not BUILTIN 'N' keep their name
        // and place and accept only order, trading and type changes.
        return "CREATE PROCEDURE ONEX.EDITACCOUNTSGROUP (@OPERATOR INT, @SESSION INT, @ID INT," +
            " @GROUPNAME VARCHAR(100), @PARENT INT, @ORDER INT, @SCHEDULE CHAR(1), @TOTAL CHAR(1), @TRADING CHAR(1), @TYPE CHAR(1))" +
            " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @CHILDREN INT; " +
            " DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @NAME VARCHAR(100); DECLARE @TOPMOST CHAR(1);" +
            " DECLARE @BUILTIN CHAR(1); DECLARE @ADDGROUP CHAR(1); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;" +
            " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT @NAME = NAME, @TOPMOST = TOPMOST," +
            " @BUILTIN = BUILTIN FROM ONEX.ACCOUNTSGROUP WHERE ID = @ID;" +
            " IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Group is not available now !'; THROW @ENO, @ERROR, 51; END;" +
            " IF @TOPMOST = 'Y' BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'This is a top most group. Can not edit !';" +
            " THROW @ENO, @ERROR, 51; END; IF @BUILTIN = 'N' BEGIN SELECT ID FROM ONEX.ACCOUNTSGROUP WHERE NAME = @GROUPNAME AND ID != @ID;" +
            " IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @GROUPNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END;" +
            " SELECT @NAME = NAME, @ADDGROUP = ADDGROUP FROM ONEX.ACCOUNTSGROUP WHERE ID = @PARENT; IF @@ROWCOUNT = 0" +
            " BEGIN THROW @ENO, 'Parent group is not available now !', 51; END; IF @ADDGROUP != 'Y' BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) +" +
            " 'This group can not be selected as parent !'; THROW @ENO, @ERROR, 51; END; IF @ID = @PARENT BEGIN THROW @ENO," +
            " 'Parent and child can not be the same !', 51; END;" +
            " IF EXISTS (SELECT 1 WHERE @PARENT IN (SELECT ID FROM ONEX.ACCOUNTSGROUPCHILDREN(@ID))) BEGIN THROW @ENO, 'Can not select a" +
            " child or grandchild group as parent !', 51; END;" +
            " UPDATE ONEX.ACCOUNTSGROUP SET NAME = @GROUPNAME, PARENT = @PARENT, LISTORDER = @ORDER, SCHEDULE = @SCHEDULE, TOTAL = @TOTAL," +
            " TRADING = @TRADING, TYPE = @TYPE WHERE ID = @ID; END;" +
            " ELSE BEGIN UPDATE ONEX.ACCOUNTSGROUP SET LISTORDER = @ORDER, TRADING = @TRADING, TYPE = @TYPE WHERE ID = @ID; END;" +
            " EXEC ONEX.SETAGREPORT;" +
            " EXEC ONEX.SETASGREPORT; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;" +
            " THROW; END CATCH; RETURN; ";
    }


    /// <summary>
    /// Returns the text of ONEX.DELETEACCOUNTGROUP. It removes an ACCOUNTGROUP row only if the row
    /// exists, is not BUILTIN 'Y', has no child groups according to ONEX.ACCOUNTGROUPCHILDREN, and
    /// holds no accounts through ACCOUNT.ACCOUNTGROUP. It then removes the group's BUDGET rows,
    /// refreshes both report procedures and writes a log line through ONEX.LOGMESSAGE, all in one
    /// transaction.
    /// </summary>
    public static string DeleteAccountGroup()
    {
        var sqlText = " CREATE PROCEDURE ONEX.DELETEACCOUNTGROUP (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON;";
        sqlText += " SET XACT_ABORT ON; DECLARE @COUNT INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);";
        sqlText += " DECLARE @NAME VARCHAR(100); DECLARE @MESSAGE VARCHAR(100); DECLARE @BUILTIN CHAR(1);";
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        // The name is read here so that every later message and the log line can name the group.
        sqlText += " SELECT @NAME = NAME, @BUILTIN = BUILTIN FROM ONEX.ACCOUNTGROUP WHERE ID = @ID;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Group is not available now !'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " IF @BUILTIN = 'Y' BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'This is a built-in group. Can not delete !';";
        sqlText += " THROW @ENO, @ERROR, 51; END;";
        // The children test uses EXISTS on the function's rows, so a single child group is enough
        // to refuse. A subtree has to be deleted or moved from the bottom up.
        sqlText += " IF EXISTS (SELECT ID FROM ONEX.ACCOUNTGROUPCHILDREN(@ID)) BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) +" +
            " 'This group has children. Can not delete now !'; THROW @ENO, @ERROR, 51; END;";
        // The C# escape \n becomes a real line feed inside the SQL literal, so this message
        // appears as three lines: the group name, the first sentence and the last.
        sqlText += " SELECT @COUNT = COUNT(*) FROM ONEX.ACCOUNT WHERE ACCOUNTGROUP = @ID IF @COUNT > 0 BEGIN SET @ERROR = @NAME +" +
            " CHAR(13) + CHAR(10) + 'This group has Accounts as children.\nCan not delete now !'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " DELETE FROM ONEX.ACCOUNTGROUP WHERE ID = @ID;";
        sqlText += " UPDATE ONEX.ACCOUNT SET ACCOUNTGROUP = 0 WHERE ACCOUNTGROUP = @ID;";
        // Budget rows keyed by this group go in the same transaction, so a failure in the reports
        // or the log also restores them.
        sqlText += " DELETE FROM ONEX.BUDGET WHERE ACCOUNTGROUP = @ID;";
        sqlText += " EXEC ONEX.SETAGREPORT;";
        sqlText += " EXEC ONEX.SETASGREPORT;";
        // @MESSAGE is VARCHAR(100) and the prefix takes 24 characters, so a group name close to
        // its 100-character limit is cut short in the log text.
        sqlText += " SET @MESSAGE = 'Deleted Account Group : ' + @NAME;";
        sqlText += " EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Follows the same steps as DeleteAccountGroup for ONEX.ACCOUNTSGROUP, checking
    /// ACCOUNT.ACCOUNTSGROUP and removing BUDGET rows by ACCOUNTSGROUP. The log text uses the same
    /// 'Deleted Account Group' prefix, so the log alone does not show which hierarchy lost the
    /// group.
    /// </summary>
    public static string DeleteAccountSGroup()
    {
        var sqlText = " CREATE PROCEDURE ONEX.DELETEACCOUNTSGROUP (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON;";
        sqlText += " SET XACT_ABORT ON; DECLARE @COUNT INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);";
        sqlText += " DECLARE @NAME VARCHAR(100); DECLARE @MESSAGE VARCHAR(100); DECLARE @BUILTIN CHAR(1);";
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        sqlText += " SELECT @NAME = NAME, @BUILTIN = BUILTIN FROM ONEX.ACCOUNTSGROUP WHERE ID = @ID;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Group is not available now !'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " IF @BUILTIN = 'Y' BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'This is a built-in group. Can not delete !';";
        sqlText += " THROW @ENO, @ERROR, 51; END;";
        // Children come from ONEX.ACCOUNTSGROUPCHILDREN, the counterpart of the function used for
        // the first hierarchy.
        sqlText += " IF EXISTS (SELECT ID FROM ONEX.ACCOUNTSGROUPCHILDREN(@ID)) BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) +" +
            " 'This group has children. Can not delete now !'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " SELECT @COUNT = COUNT(*) FROM ONEX.ACCOUNT WHERE ACCOUNTSGROUP = @ID IF @COUNT > 0 BEGIN SET @ERROR = @NAME +" +
            " CHAR(13) + CHAR(10) + 'This group has Accounts as children.\nCan not delete now !'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " DELETE FROM ONEX.ACCOUNTSGROUP WHERE ID = @ID;";
        sqlText += " UPDATE ONEX.ACCOUNT SET ACCOUNTSGROUP = 0 WHERE ACCOUNTSGROUP = @ID;";
        sqlText += " DELETE FROM ONEX.BUDGET WHERE ACCOUNTSGROUP = @ID;";
        sqlText += " EXEC ONEX.SETAGREPORT;";
        sqlText += " EXEC ONEX.SETASGREPORT;";
        sqlText += " SET @MESSAGE = 'Deleted Account Group : ' + @NAME;";
        sqlText += " EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    public static string GetAccountCountry()
    {
        return "CREATE FUNCTION ONEX.GETACCOUNTCOUNTRY (@ID INT) RETURNS INT AS BEGIN" +
            " DECLARE @COUNTRYID INT; SELECT @COUNTRYID = COUNTRY FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ID;" +
            " SET @COUNTRYID = COALESCE(@COUNTRYID, 0); RETURN @COUNTRYID; END; ";

    }

    /// <summary>
    /// Returns the text of ONEX.HASSUBACCOUNT, which reads SUBACCOUNT from ACCOUNTINFO. It falls
    /// back to 'N' when the account has no ACCOUNTINFO row or the stored value is NULL.
    /// </summary>
    public static string HasSubAccount()
    {
        return "CREATE FUNCTION ONEX.HASSUBACCOUNT (@ID INT) RETURNS CHAR(1) AS BEGIN" +
            " DECLARE @SUBACCOUNT CHAR(1); SELECT @SUBACCOUNT = SUBACCOUNT FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ID;" +
            " SET @SUBACCOUNT = COALESCE(@SUBACCOUNT, 'N'); RETURN @SUBACCOUNT; END; ";
    }

    public static string NewAccount()
    {
        var sqlText = "CREATE PROCEDURE ONEX.NEWACCOUNT (@OPERATOR INT, @SESSION INT, @ACCOUNTNAME VARCHAR(50), @CODE VARCHAR(20), @GROUP CHAR(1), @PARENT INT," +
            " @COUNTRY INT, @ID INT OUTPUT)";
        sqlText += " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
            " DECLARE @ADDACCOUNT CHAR(1); DECLARE @NAME VARCHAR(100); DECLARE @CPERIOD INT = 0;";
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        // Account names must be unique across all accounts, whatever their group or hierarchy. The
        // message puts the word, the name and the verdict on separate lines using CR LF.
        sqlText += " SELECT ID FROM ONEX.ACCOUNT WHERE NAME = @ACCOUNTNAME; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Name' + CHAR(13) + CHAR(10) +" +
            " @ACCOUNTNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END;";
        // A code has to be unique only when one is given. LEN ignores trailing spaces, so an empty
        // or all-space code skips the check and many accounts may share it. A NULL code makes LEN
        // NULL and skips the check as well.
        sqlText += " IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.ACCOUNT WHERE CODE = @CODE; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Code' + CHAR(13) + CHAR(10) +" +
            " @CODE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END;";
        // The parent must exist in the table chosen by @GROUP and have ADDACCOUNT 'Y'. The
        // ADDGROUP flag checked for new sub-groups plays no part here.
        sqlText += " IF @GROUP = 'B' BEGIN  SELECT @NAME = NAME, @ADDACCOUNT = ADDACCOUNT FROM ONEX.ACCOUNTGROUP WHERE" +
            " ID = @PARENT; END; ELSE BEGIN  SELECT @NAME = NAME, @ADDACCOUNT = ADDACCOUNT FROM ONEX.ACCOUNTSGROUP WHERE ID = @PARENT; END;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Parent group is not available now !', 51; END;";
        sqlText += " IF @ADDACCOUNT != 'Y'";
        sqlText += " BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'This group can not be selected as parent !';";
        sqlText += " THROW @ENO, @ERROR, 51; END;";
        // The default credit period comes from the SETTING row named CreditPeriod. If there is no
        // such row, the SELECT assigns nothing and @CPERIOD keeps its declared 0.
        sqlText += " SELECT @CPERIOD = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CreditPeriod';";
        // Covers a CreditPeriod row whose INTEGERVALUE is NULL, which the SELECT above would have
        // copied in.
        sqlText += " SET @CPERIOD = COALESCE(@CPERIOD, 0);";
        // The insert branches on @GROUP the same way as the parent lookup, so the group column
        // written always matches the table the parent was validated against.
        sqlText += " IF @GROUP = 'B'";
        sqlText += " BEGIN INSERT INTO ONEX.ACCOUNT (NAME, CODE, ACCOUNTGROUP, SOUNDEXCODE) OUTPUT INSERTED.ID INTO @T VALUES";
        // SOUNDEX turns the name into a four-character phonetic code; for example Robert and
        // Rupert both give R163. EditAccount and AccountWrite recompute it whenever they save a
        // name.
        sqlText += " (@ACCOUNTNAME, @CODE, @PARENT, SOUNDEX(@ACCOUNTNAME)); END; ELSE";
        sqlText += " BEGIN INSERT INTO ONEX.ACCOUNT (NAME, CODE, ACCOUNTSGROUP, SOUNDEXCODE) OUTPUT INSERTED.ID INTO @T VALUES";
        sqlText += " (@ACCOUNTNAME, @CODE, @PARENT, SOUNDEX(@ACCOUNTNAME)); END;";
        sqlText += " SELECT @ID = ID FROM @T;";
        // Each account made here gets an ACCOUNTINFO row holding the country, the default credit
        // period and the creating session. AccountRead and AccountWrite both raise an error when
        // this row is missing.
        sqlText += " INSERT INTO ONEX.ACCOUNTINFO (ACCOUNT, COUNTRY, CREDITPERIOD, SESSION) VALUES (@ID, @COUNTRY, @CPERIOD, @SESSION);";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Returns the text of ONEX.EDITACCOUNT, which changes only the name, code, group and
    /// SOUNDEXCODE of an account. It runs the same uniqueness and parent checks as NewAccount but
    /// ignores the account's own row, so saving unchanged values passes.
    /// </summary>
    public static string EditAccount()
    {
        var sqlText = "CREATE PROCEDURE ONEX.EDITACCOUNT (@OPERATOR INT, @SESSION INT, @ID INT, @ACCOUNTNAME VARCHAR(50), @CODE VARCHAR(20), @GROUP CHAR(1), @PARENT INT)";
        sqlText += " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @ADDACCOUNT CHAR(1);";
        sqlText += " DECLARE @NAME VARCHAR(100);";
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        // ID != @ID lets an account keep its own name; only a different account with that name
        // raises the error.
        sqlText += " SELECT ID FROM ONEX.ACCOUNT WHERE NAME = @ACCOUNTNAME AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Name' + CHAR(13) + CHAR(10) +" +
            " @ACCOUNTNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.ACCOUNT WHERE CODE = @CODE AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Code' + CHAR(13) + CHAR(10) +" +
            " @CODE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END;";
        sqlText += " IF @GROUP = 'B' BEGIN  SELECT @NAME = NAME, @ADDACCOUNT = ADDACCOUNT FROM ONEX.ACCOUNTGROUP WHERE" +
            " ID = @PARENT; END; ELSE BEGIN  SELECT @NAME = NAME, @ADDACCOUNT = ADDACCOUNT FROM ONEX.ACCOUNTSGROUP WHERE ID = @PARENT; END;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Parent group is not available now !', 51; END;";
        sqlText += " IF @ADDACCOUNT != 'Y'";
        sqlText += " BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'This group can not be selected as parent !';";
        sqlText += " THROW @ENO, @ERROR, 51; END;";
        sqlText += " IF @GROUP = 'B'";
        // Only the group column of the chosen hierarchy is written, so the account's place in the
        // other hierarchy is left as it was.
        sqlText += " BEGIN UPDATE ONEX.ACCOUNT SET NAME = @ACCOUNTNAME, CODE = @CODE, ACCOUNTGROUP = @PARENT, SOUNDEXCODE = SOUNDEX(@ACCOUNTNAME) WHERE" +
            " ID = @ID; END; ELSE";
        sqlText += " BEGIN UPDATE ONEX.ACCOUNT SET NAME = @ACCOUNTNAME, CODE = @CODE, ACCOUNTSGROUP = @PARENT, SOUNDEXCODE = SOUNDEX(@ACCOUNTNAME) WHERE" +
            " ID = @ID; END;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Returns the text of ONEX.GETACCOUNTOBAL, a scalar function that nets an account's AOBAL rows
    /// and reports the result on one side only.
    /// </summary>
    public static string GetAccountOBal()
    {
        var sqlText = "CREATE FUNCTION ONEX.GETACCOUNTOBAL (@ID INT, @SIDE CHAR(1)) RETURNS DECIMAL(18,4) AS BEGIN";
        // Rows with SIDE 'D' add their AMOUNT and every other SIDE subtracts it, so the net is
        // positive for a debit balance and negative for a credit balance. With no rows, SUM gives
        // NULL and the next line makes it 0.
        sqlText += " DECLARE @BALANCE DECIMAL(18,4); SELECT @BALANCE = SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE";
        sqlText += " (-1 * AMOUNT) END) FROM ONEX.AOBAL WHERE ACCOUNT = @ID;";
        // With @SIDE 'D', a positive net is returned as it is, and zero or a net credit gives
        // NULL. With @SIDE 'C', a net credit is returned as a positive number, and zero or a net
        // debit gives NULL. Rows of 100 D and 30 C net to 70: 'D' returns 70 and 'C' returns NULL.
        // Rows of 20 D and 60 C net to -40: 'D' returns NULL and 'C' returns 40. Any other @SIDE
        // returns the signed net.
        sqlText += " SET @BALANCE = COALESCE(@BALANCE, 0); IF @SIDE = 'D' AND @BALANCE <= 0 BEGIN";
        sqlText += "    SET @BALANCE = NULL; END; IF @SIDE = 'C' BEGIN";
        sqlText += "    IF @BALANCE < 0 BEGIN";
        sqlText += "     SET @BALANCE = -1 * @BALANCE; END; ELSE BEGIN";
        sqlText += "     SET @BALANCE = NULL;";
        sqlText += "    END; END; RETURN @BALANCE; END; ";
        return sqlText;
    }


    public static string SaveAccountOB()
    {
        var sqlText = "CREATE PROCEDURE ONEX.SAVEACCOUNTOB (@OPERATOR INT, @SESSION INT, @ACCOUNT INT, @OID INT," +
            " @DATE DATETIME, @AMOUNT DECIMAL(18,4), @SIDE CHAR(1), @EXCHANGE DECIMAL(18,4), @RECONCILED CHAR(1)," +
            " @RECONDATE DATETIME, @DESCRIPTION VARCHAR(50), @ID INT OUTPUT)";
        sqlText += " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @OBBREAKUP CHAR(1); DECLARE @ENO INT = 99999;";
        sqlText += " SET @ID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        // OBBREAKUP is read before anything else, so a missing account throws before any AOBAL row
        // is touched.
        sqlText += " SELECT @OBBREAKUP = OBBREAKUP FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Account is not available now !', 51; END; IF @OBBREAKUP = 'N' BEGIN";
        sqlText += " DELETE FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT; END; ELSE BEGIN";
        sqlText += " IF @OID > 0 BEGIN DELETE FROM ONEX.AOBAL WHERE ID = @OID; END; END; IF @AMOUNT > 0 BEGIN";
        sqlText += " INSERT INTO ONEX.AOBAL (ACCOUNT, DATE, AMOUNT, SIDE, EXCHANGE, RECONCILED, RECONDATE, DESCRIPTION, SORTCOL) OUTPUT INSERTED.ID INTO @T VALUES";
        // SORTCOL is filled from @DATE through ONEX.GETDATESORT when the row is inserted.
        sqlText += " (@ACCOUNT, @DATE, @AMOUNT, @SIDE, @EXCHANGE, @RECONCILED, @RECONDATE, @DESCRIPTION, ONEX.GETDATESORT(@DATE));";
        sqlText += " SELECT @ID = ID FROM @T; END;";
        // UPDATED is set even when no row was inserted, since the deletes above may already have
        // changed the balance. The time passes through ONEX.TOLOCALDATETIME from GETDATE().
        sqlText += " UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ACCOUNT;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    public static string AccountOBSum()
    {
        var sqlText = "CREATE PROCEDURE ONEX.ACCOUNTOBSUM (@ID INT, @GROUP VARCHAR(1), @DEBIT DECIMAL(18,4) OUTPUT, @CREDIT DECIMAL(18,4) OUTPUT)";
        sqlText += " AS SET NOCOUNT ON; WITH CTE(ACCOUNT, DEBIT, CREDIT) AS (SELECT ACCOUNT,";
        sqlText += " CASE WHEN O.BALANCE > 0 THEN O.BALANCE ELSE 0 END AS DEBIT, CASE WHEN O.BALANCE < 0 THEN(-1 * O.BALANCE) ELSE 0 END AS CREDIT";
        sqlText += " FROM (SELECT ACCOUNT, SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE (-1 * AMOUNT) END) AS BALANCE FROM";
        sqlText += " ONEX.AOBAL GROUP BY ACCOUNT) AS O) SELECT @DEBIT = SUM(DEBIT), @CREDIT = SUM(CREDIT) FROM";
        // @ID 0 selects every account that has AOBAL rows. Otherwise @GROUP 'B' filters on
        // ACCOUNTGROUP and 'A' on ACCOUNTSGROUP, matching only direct members of that group and
        // not its sub-groups. Accounts netting 70 and -40 in group 3, with @GROUP 'B' and @ID 3,
        // give @DEBIT 70 and @CREDIT 40. Any other letter with a nonzero @ID matches no account,
        // and COALESCE returns 0 and 0.
        sqlText += " ONEX.ACCOUNT AS A INNER JOIN CTE AS C ON A.ID = C.ACCOUNT WHERE @ID = 0 OR";
        sqlText += " (@GROUP = 'B' AND A.ACCOUNTGROUP = @ID) OR (@GROUP = 'A' AND A.ACCOUNTSGROUP = @ID); SET @DEBIT = COALESCE(@DEBIT, 0);";
        sqlText += " SET @CREDIT = COALESCE(@CREDIT, 0); RETURN; ";
        return sqlText;
    }

    public static string DeleteAccountOB()
    {
        var sqlText = " CREATE PROCEDURE ONEX.DELETEACCOUNTOB (@OPERATOR INT, @SESSION INT, @ACCOUNT INT, @ID INT) AS SET NOCOUNT ON;";
        sqlText += " SET XACT_ABORT ON; DECLARE @ENO INT = 99999; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION;";
        // The line is matched on @ID alone; @ACCOUNT only chooses which ACCOUNT row gets the new
        // UPDATED time.
        sqlText += " EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; DELETE FROM ONEX.AOBAL WHERE ID = @ID;";
        // This failure uses state 54 rather than 51, with the same error number.
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Selected row is not available now !', 54; END;";
        sqlText += " UPDATE ONEX.ACCOUNT SET UPDATED = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @ACCOUNT;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }


    /// <summary>
    /// Returns the text of ONEX.ACCOUNTREAD, which loads an account into output parameters: flags
    /// from ACCOUNT, details from ACCOUNTINFO, and display names for the country, price category,
    /// payment term, salesman and route. It reads without a transaction or session check. It fails
    /// if either the ACCOUNT row or its ACCOUNTINFO row is missing.
    /// </summary>
    public static string AccountRead()
    {
        var sqlText = "CREATE PROCEDURE ONEX.ACCOUNTREAD (@ID INT, @ACTIVE CHAR(1) OUTPUT, @CHARGE CHAR(1) OUTPUT, @PRICECATEGORY INT OUTPUT, @NOINCEXP CHAR(1) OUTPUT,";
        sqlText += " @CASH CHAR(1) OUTPUT, @PARTYTYPE CHAR(4) OUTPUT, @FOREIGNCURRENCY CHAR(1) OUTPUT, @LONGNAME VARCHAR(100) OUTPUT, @CHEQUENAME VARCHAR(100) OUTPUT,";
        sqlText += " @PAYMENTTERM INT OUTPUT, @DISCOUNT DECIMAL(18,4) OUTPUT, @CREDITLIMIT DECIMAL(18,4) OUTPUT, @SALESMAN INT OUTPUT, @COMMISSION DECIMAL(18,4) OUTPUT,";
        sqlText += " @PRIORPERIOD DECIMAL(18,4) OUTPUT, @ROUTE INT OUTPUT, @BILLWISE CHAR(1) OUTPUT, @CREDITPERIOD INT OUTPUT, @SUBACCOUNT CHAR(1) OUTPUT,";
        sqlText += " @SPLCONTROL CHAR(1) OUTPUT, @CONTROLID INT OUTPUT, @AGENCY CHAR(1) OUTPUT, @REMARKS VARCHAR(100) OUTPUT, @COUNTRYNAME VARCHAR(100) OUTPUT,";
        sqlText += " @PCNAME VARCHAR(30) OUTPUT, @TERM VARCHAR(100) OUTPUT, @SALESMANNAME VARCHAR(50) OUTPUT, @ROUTENAME VARCHAR(50) OUTPUT, @COUNTRY INT OUTPUT,";
        sqlText += " @PRICINGPOLICY INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999;";
        // The CATCH block only rethrows, since there is no transaction to roll back, so errors
        // reach the caller unchanged.
        sqlText += " DECLARE @ERROR VARCHAR(200); BEGIN TRY";
        sqlText += " SELECT @ACTIVE = ACTIVE, @CHARGE = CHARGE, @PRICECATEGORY = PRICECATEGORY, @NOINCEXP = NOINCEXP, @CASH = CASH,";
        sqlText += " @PARTYTYPE = PARTYTYPE, @FOREIGNCURRENCY = FOREIGNCURRENCY, @PRIORPERIOD = PRIORPERIOD, @PRICINGPOLICY = PRICINGPOLICY";
        sqlText += " FROM ONEX.ACCOUNT WHERE ID = @ID;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Account is not available now !', 51; END;";
        sqlText += " SELECT @LONGNAME = LONGNAME, @CHEQUENAME = CHEQUENAME, @PAYMENTTERM = PAYMENTTERM, @DISCOUNT = DISCOUNT, @CREDITLIMIT = CREDITLIMIT, @SALESMAN = SALESMAN,";
        sqlText += " @COMMISSION = COMMISSION, @ROUTE = ROUTE, @BILLWISE = BILLWISE, @CREDITPERIOD = CREDITPERIOD, @SUBACCOUNT = SUBACCOUNT,";
        sqlText += " @SPLCONTROL = SPLCONTROL, @CONTROLID = CONTROLID, @COUNTRY = COUNTRY, @AGENCY = AGENCY, ";
        sqlText += " @REMARKS = REMARKS FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ID;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Account information is missing !', 51; END;";
        // A country ID with no COUNTRY row leaves the name NULL after the SELECT, and COALESCE
        // turns it into an empty string. The ID itself is returned as stored.
        sqlText += " SELECT @COUNTRYNAME = NAME FROM ONEX.COUNTRY WHERE ID = @COUNTRY; SET @COUNTRYNAME = COALESCE(@COUNTRYNAME, '');";
        // The price category name has no fallback. If no PRICECATEGORY row matches, the SELECT
        // assigns nothing and @PCNAME keeps the value it held on entry.
        sqlText += " SELECT @PCNAME = NAME FROM ONEX.PRICECATEGORY WHERE ID = @PRICECATEGORY;";
        // Payment term, salesman and route use 0 for none. A positive ID with no matching row is
        // reset to 0 with an empty name, so these three never come back as an ID the caller cannot
        // display. A salesman 12 who has been deleted comes back as salesman 0 with name ''.
        sqlText += " SET @TERM = ''; IF @PAYMENTTERM > 0 BEGIN";
        sqlText += " SELECT @TERM = NAME FROM ONEX.PAYMENTTERM WHERE ID = @PAYMENTTERM;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @PAYMENTTERM = 0; SET @TERM = ''; END; END;";
        sqlText += " SET @SALESMANNAME = '';";
        sqlText += " IF @SALESMAN > 0 BEGIN";
        sqlText += " SELECT @SALESMANNAME = NAME FROM ONEX.SALESMAN WHERE ID = @SALESMAN;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @SALESMAN = 0; SET @SALESMANNAME = ''; END; END;";
        sqlText += " SET @ROUTENAME = '';";
        sqlText += " IF @ROUTE > 0 BEGIN";
        sqlText += " SELECT @ROUTENAME = NAME FROM ONEX.ROUTE WHERE ID = @ROUTE;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @ROUTE = 0; SET @ROUTENAME = ''; END; END; END TRY BEGIN CATCH THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Returns the text of ONEX.ACCOUNTWRITE, the full save that matches AccountRead. It repeats
    /// EditAccount's checks and identity update, then writes the flag columns of ACCOUNT and the
    /// detail columns of ACCOUNTINFO, all in one transaction. The country and creating session
    /// stored in ACCOUNTINFO are not touched.
    /// </summary>
    public static string AccountWrite()
    {
        var sqlText = "CREATE PROCEDURE ONEX.ACCOUNTWRITE (@OPERATOR INT, @SESSION INT, @ID INT, @ACCOUNTNAME VARCHAR(50), @CODE VARCHAR(20), @GROUP CHAR(1),";
        sqlText += " @PARENT INT, @ACTIVE CHAR(1), @CHARGE CHAR(1), @PRICECATEGORY INT, @NOINCEXP CHAR(1), @CASH CHAR(1), @PARTYTYPE CHAR(4), @FOREIGNCURRENCY CHAR(1),";
        sqlText += " @LONGNAME VARCHAR(100), @CHEQUENAME VARCHAR(100), @PAYMENTTERM INT, @DISCOUNT DECIMAL(18,4), @CREDITLIMIT DECIMAL(18,4), @SALESMAN INT,";
        sqlText += " @COMMISSION DECIMAL(18,4), @PRIORPERIOD DECIMAL(18,4), @ROUTE INT, @BILLWISE CHAR(1), @CREDITPERIOD INT, @SUBACCOUNT CHAR(1), @SPLCONTROL CHAR(1),";
        sqlText += " @CONTROLID INT, @AGENCY CHAR(1), @REMARKS VARCHAR(100), @DATE DATETIME, @PRICINGPOLICY INT) AS SET NOCOUNT ON; SET XACT_ABORT ON;";
        sqlText += " DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @ADDACCOUNT CHAR(1); DECLARE @NAME VARCHAR(100); DECLARE @OID INT;";
        // An unknown @ID is caught by the ACCOUNTINFO update at the end, which finds no row and
        // throws, rolling back the ACCOUNT updates made before it.
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        sqlText += " SELECT ID FROM ONEX.ACCOUNT WHERE NAME = @ACCOUNTNAME AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Name' + CHAR(13) + CHAR(10) +" +
            " @ACCOUNTNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.ACCOUNT WHERE CODE = @CODE AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Code' + CHAR(13) + CHAR(10) +" +
            " @CODE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END;";
        sqlText += " IF @GROUP = 'B' BEGIN  SELECT @NAME = NAME, @ADDACCOUNT = ADDACCOUNT FROM ONEX.ACCOUNTGROUP WHERE" +
            " ID = @PARENT; END; ELSE BEGIN  SELECT @NAME = NAME, @ADDACCOUNT = ADDACCOUNT FROM ONEX.ACCOUNTSGROUP WHERE ID = @PARENT; END;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Parent group is not available now !', 51; END;";
        sqlText += " IF @ADDACCOUNT != 'Y'";
        sqlText += " BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'This group can not be selected as parent !';";
        sqlText += " THROW @ENO, @ERROR, 51; END;";
        // As in EditAccount, only the group column of the chosen hierarchy is written.
        sqlText += " IF @GROUP = 'B'";
        sqlText += " BEGIN UPDATE ONEX.ACCOUNT SET NAME = @ACCOUNTNAME, CODE = @CODE, ACCOUNTGROUP = @PARENT, SOUNDEXCODE = SOUNDEX(@ACCOUNTNAME) WHERE" +
            " ID = @ID; END; ELSE";
        sqlText += " BEGIN UPDATE ONEX.ACCOUNT SET NAME = @ACCOUNTNAME, CODE = @CODE, ACCOUNTSGROUP = @PARENT, SOUNDEXCODE = SOUNDEX(@ACCOUNTNAME) WHERE" +
            " ID = @ID; END;";
        // The second ACCOUNT update writes the flags and pricing fields. It is separate from the
        // identity update above but shares its transaction, so either both take effect or neither
        // does.
        sqlText += " UPDATE ONEX.ACCOUNT SET ACTIVE = @ACTIVE, CHARGE = @CHARGE, PRICECATEGORY = @PRICECATEGORY, NOINCEXP = @NOINCEXP, CASH = @CASH,";
        sqlText += " PARTYTYPE = @PARTYTYPE, FOREIGNCURRENCY = @FOREIGNCURRENCY, PRIORPERIOD = @PRIORPERIOD, PRICINGPOLICY = @PRICINGPOLICY WHERE ID = @ID;";
        sqlText += " UPDATE ONEX.ACCOUNTINFO SET LONGNAME = @LONGNAME, CHEQUENAME = @CHEQUENAME,";
        sqlText += " PAYMENTTERM = @PAYMENTTERM, DISCOUNT = @DISCOUNT, CREDITLIMIT = @CREDITLIMIT,";
        sqlText += " SALESMAN = @SALESMAN, COMMISSION = @COMMISSION, ROUTE = @ROUTE, BILLWISE = @BILLWISE, CREDITPERIOD = @CREDITPERIOD, SUBACCOUNT = @SUBACCOUNT,";
        sqlText += " SPLCONTROL = @SPLCONTROL, CONTROLID = @CONTROLID, ";
        // A zero row count here means the account has no ACCOUNTINFO row. Throwing at this point
        // also undoes both ACCOUNT updates.
        sqlText += " AGENCY = @AGENCY, REMARKS = @REMARKS WHERE ACCOUNT = @ID; IF @@ROWCOUNT = 0 BEGIN";
        sqlText += " THROW @ENO, 'Account details is missing !', 51; END;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }


    /// <summary>
    /// Returns the text of ONEX.SHIPADDRESSREAD, which loads one ADDRESS row into output parameters
    /// and adds display names for its ship method and transporter. A ship method or transporter ID
    /// with no matching row is reset to 0 with an empty name.
    /// </summary>
    public static string ShipAddressRead()
    {
        var sqlText = " CREATE PROCEDURE ONEX.SHIPADDRESSREAD (@ID INT, @NAME VARCHAR(50) OUTPUT, @TINNAME VARCHAR(20) OUTPUT, @TIN VARCHAR(20) OUTPUT," +
            " @PAN VARCHAR(20) OUTPUT, @SHIPMETHOD INT OUTPUT, @TRANSPORTER INT OUTPUT, @COMPANY VARCHAR(50) OUTPUT," +
            " @ADDRESSA VARCHAR(100) OUTPUT, @ADDRESSB VARCHAR(100) OUTPUT, @CITY VARCHAR(50) OUTPUT, @STATE INT OUTPUT, @STATENAME VARCHAR(50) OUTPUT," +
            " @PIN VARCHAR(10) OUTPUT, @PHONE VARCHAR(50) OUTPUT, @MOBILE VARCHAR(50) OUTPUT, @EMAIL VARCHAR(100) OUTPUT," +
            " @SHIPMETHODNAME VARCHAR(50) OUTPUT, @TRANSPORTERNAME VARCHAR(50) OUTPUT)" +
            " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);";
        sqlText += " BEGIN TRY SELECT @NAME = NAME, @TINNAME = TINNAME, @TIN = TIN, @PAN = PAN, @SHIPMETHOD = SHIPMETHOD, @TRANSPORTER = TRANSPORTER, @COMPANY = COMPANY,";
        sqlText += " @ADDRESSA = ADDRESSA,";
        sqlText += " @ADDRESSB = ADDRESSB, @CITY = CITY, @STATE = STATE, @STATENAME = STATENAME, @PIN = PIN, @PHONE = PHONE, @MOBILE = MOBILE, @EMAIL = EMAIL";
        sqlText += " FROM ONEX.ADDRESS WHERE ID = @ID;";
        // A missing address is an error, while the lookups below fall back to 0 and ''.
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Address is not available now !', 51; END;";
        sqlText += " SET @SHIPMETHODNAME = '';";
        sqlText += " IF @SHIPMETHOD > 0";
        sqlText += " BEGIN SELECT @SHIPMETHODNAME = NAME FROM ONEX.SHIPMETHOD WHERE ID = @SHIPMETHOD;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @SHIPMETHOD = 0; SET @SHIPMETHODNAME = ''; END; END;";
        sqlText += " SET @TRANSPORTERNAME = '';";
        sqlText += " IF @TRANSPORTER > 0";
        sqlText += " BEGIN SELECT @TRANSPORTERNAME = NAME FROM ONEX.TRANSPORTER WHERE ID = @TRANSPORTER;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @TRANSPORTER = 0; SET @TRANSPORTERNAME = ''; END; END;";
        // A positive STATE replaces the stored STATENAME with the name from ONEX.STATE, and a
        // STATE with no matching row is reset to 0 with an empty name. With STATE 0, the STATENAME
        // saved in the address is returned as it is, so a free-text state survives.
        sqlText += " IF @STATE > 0";
        sqlText += " BEGIN SELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @STATE;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @STATE = 0; SET @STATENAME = ''; END; END; END TRY BEGIN CATCH THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    public static string ShipAddressWrite()
    {
        var sqlText = "CREATE PROCEDURE ONEX.SHIPADDRESSWRITE (@OPERATOR INT, @SESSION INT, @ACCOUNT INT, @PEOPLE INT, @ID INT, @NAME VARCHAR(50)," +
            " @TINNAME VARCHAR(20), @TIN VARCHAR(20), @PAN VARCHAR(20), @SHIPMETHOD INT, @TRANSPORTER INT, @COMPANY VARCHAR(50),";
        sqlText += " @ADDRESSA VARCHAR(100), @ADDRESSB VARCHAR(100), @CITY VARCHAR(50), @STATE INT, @STATENAME VARCHAR(50), @COUNTRY INT, @PIN VARCHAR(10),";
        sqlText += " @PHONE VARCHAR(50), @MOBILE VARCHAR(50), @EMAIL VARCHAR(100), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT);";
        sqlText += " DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        // ONEX.VALIDATEPEOPLEADDRESS receives the person and address IDs after the session check
        // and before any write, so an error it raises is rolled back with nothing changed.
        sqlText += " EXEC ONEX.VALIDATEPEOPLEADDRESS @PEOPLE, @ID;";
        sqlText += " IF @ID = 0";
        sqlText += " BEGIN INSERT INTO ONEX.ADDRESS (NAME, ACCOUNT, PEOPLE, TINNAME, TIN, PAN, SHIPMETHOD, TRANSPORTER, COMPANY, ADDRESSA, ADDRESSB, CITY, STATE, STATENAME,";
        sqlText += " COUNTRY, PIN, PHONE, MOBILE, EMAIL) OUTPUT INSERTED.ID INTO @T VALUES";
        sqlText += " (@NAME, @ACCOUNT, @PEOPLE, @TINNAME, @TIN, @PAN, @SHIPMETHOD, @TRANSPORTER, @COMPANY, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @STATENAME,";
        sqlText += " @COUNTRY, @PIN, @PHONE, @MOBILE, @EMAIL);";
        // When the address belongs to a person (@PEOPLE above 0), the new ID is written into
        // PEOPLE.ADDRESS in the same transaction, so the person link and the address appear
        // together.
        sqlText += " SELECT @NID = ID FROM @T; IF @PEOPLE > 0 BEGIN UPDATE ONEX.PEOPLE SET ADDRESS = @NID WHERE ID = @PEOPLE; END; END;";
        sqlText += " ELSE";
        // The update leaves ACCOUNT, PEOPLE and COUNTRY as they were at insert, so an address
        // keeps its owner and country once created.
        sqlText += " BEGIN UPDATE ONEX.ADDRESS SET NAME = @NAME, TINNAME = @TINNAME, TIN = @TIN, PAN= @PAN, SHIPMETHOD = @SHIPMETHOD, TRANSPORTER = @TRANSPORTER,";
        sqlText += " COMPANY = @COMPANY,";
        sqlText += " ADDRESSA = @ADDRESSA, ADDRESSB = @ADDRESSB, CITY = @CITY, STATE = @STATE, STATENAME = @STATENAME, PIN = @PIN, PHONE = @PHONE, MOBILE = @MOBILE,";
        sqlText += " EMAIL = @EMAIL WHERE ID = @ID;";
        // Zero rows updated means the address was removed after the client loaded it, and the
        // whole call is rolled back through CATCH.
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Shipping Address is not available now !', 51; END; END;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Returns the text of ONEX.DELETESHIPADDRESS, which deletes an ADDRESS row unless a TRANS row
    /// refers to it through SHIPTO.
    /// </summary>
    public static string DeleteShipAddress()
    {
        var sqlText = "CREATE PROCEDURE ONEX.DELETESHIPADDRESS (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON;";
        sqlText += " SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);";
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        // The usage check runs before the delete. An ID that TRANS still names is refused as in
        // use, even when its ADDRESS row is already gone.
        sqlText += " IF EXISTS (SELECT 1 FROM ONEX.TRANS WHERE SHIPTO = @ID) BEGIN SET @ERROR = 'Can not delete !' + CHAR(13) + CHAR(10) +";
        sqlText += " 'Selected shipping address is used in transactions.'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " DELETE FROM ONEX.ADDRESS WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Selected shipping address is not available now !', 51; END;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Returns the text of ONEX.POSADDRESSREAD, the billing-address counterpart of ShipAddressRead
    /// over ONEX.POSADDRESS. It adds registration, contact and licence fields and a relation name
    /// looked up in ONEX.RELATION.
    /// </summary>
    public static string POSAddressRead()
    {
        var sqlText = "CREATE PROCEDURE ONEX.POSADDRESSREAD (@ID INT, @NAME VARCHAR(50) OUTPUT, @TINNAME VARCHAR(20) OUTPUT, @TIN VARCHAR(20) OUTPUT, @PAN VARCHAR(20) OUTPUT,";
        sqlText += " @REGISTERED CHAR(1) OUTPUT, @COMPOSIT CHAR(1) OUTPUT, @RELATION INT OUTPUT, @SHIPMETHOD INT OUTPUT, @TRANSPORTER INT OUTPUT,";
        sqlText += " @ADDRESSA VARCHAR(100) OUTPUT, @ADDRESSB VARCHAR(100) OUTPUT, @CITY VARCHAR(50) OUTPUT, @STATE INT OUTPUT, @STATENAME VARCHAR(50) OUTPUT,";
        sqlText += " @PIN VARCHAR(10) OUTPUT, @PHONE VARCHAR(50) OUTPUT, @MOBILE VARCHAR(50) OUTPUT, @EMAIL VARCHAR(100) OUTPUT, @WEBSITE VARCHAR(100) OUTPUT,";
        sqlText += " @CONTACTNAME VARCHAR(50) OUTPUT, @CONTACTJOB VARCHAR(50) OUTPUT, @CONTACTPHONE VARCHAR(50) OUTPUT, @LICENCEA VARCHAR(50) OUTPUT, @LICENCEB VARCHAR(50) OUTPUT,";
        sqlText += " @SHIPMETHODNAME VARCHAR(50) OUTPUT, @TRANSPORTERNAME VARCHAR(50) OUTPUT, @RELATIONNAME VARCHAR(100) OUTPUT)";
        sqlText += " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);";
        sqlText += " BEGIN TRY SELECT @NAME = NAME, @TINNAME = TINNAME, @TIN = TIN, @PAN = PAN, @REGISTERED = REGISTERED, @COMPOSIT = COMPOSIT, @RELATION = RELATION,";
        sqlText += " @SHIPMETHOD = SHIPMETHOD,";
        sqlText += " @TRANSPORTER = TRANSPORTER, @ADDRESSA = ADDRESSA, @ADDRESSB = ADDRESSB, @CITY = CITY, @STATE = STATE, @STATENAME = STATENAME, @PIN = PIN,";
        sqlText += " @PHONE = PHONE, @MOBILE = MOBILE, @EMAIL = EMAIL, @WEBSITE = WEBSITE, @CONTACTNAME = CONTACTNAME, @CONTACTJOB = CONTACTJOB,";
        sqlText += " @CONTACTPHONE = CONTACTPHONE, @LICENCEA = LICENCEA, @LICENCEB = LICENCEB FROM ONEX.POSADDRESS WHERE ID = @ID;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Billing Address is not available now !', 51; END;";
        sqlText += " SET @SHIPMETHODNAME = '';";
        sqlText += " IF @SHIPMETHOD > 0";
        sqlText += " BEGIN SELECT @SHIPMETHODNAME = NAME FROM ONEX.SHIPMETHOD WHERE ID = @SHIPMETHOD;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @SHIPMETHOD = 0; SET @SHIPMETHODNAME = ''; END; END;";
        sqlText += " SET @TRANSPORTERNAME = '';";
        sqlText += " IF @TRANSPORTER > 0";
        sqlText += " BEGIN SELECT @TRANSPORTERNAME = NAME FROM ONEX.TRANSPORTER WHERE ID = @TRANSPORTER;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @TRANSPORTER = 0; SET @TRANSPORTERNAME = ''; END; END;";
        sqlText += " IF @STATE > 0";
        sqlText += " BEGIN SELECT @STATENAME = NAME FROM ONEX.STATE WHERE ID = @STATE;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @STATE = 0; SET @STATENAME = ''; END; END;";
        // Relation follows the same rule as ship method and transporter: 0 means none, and an ID
        // with no matching row comes back as 0 with an empty name.
        sqlText += " SET @RELATIONNAME = '';";
        sqlText += " IF @RELATION > 0";
        sqlText += " BEGIN SELECT @RELATIONNAME = NAME FROM ONEX.RELATION WHERE ID = @RELATION;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN SET @RELATION = 0; SET @RELATIONNAME = ''; END; END; END TRY BEGIN CATCH THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    public static string POSAddressWrite()
    {
        var sqlText = "CREATE PROCEDURE ONEX.POSADDRESSWRITE (@OPERATOR INT, @SESSION INT, @ACCOUNT INT, @PEOPLE INT, @ID INT, @NAME VARCHAR(50), @TINNAME VARCHAR(20),";
        sqlText += " @TIN VARCHAR(20), @PAN VARCHAR(20), @REGISTERED CHAR(1), @COMPOSIT CHAR(1), @RELATION INT, @SHIPMETHOD INT, @TRANSPORTER INT,";
        sqlText += " @ADDRESSA VARCHAR(100), @ADDRESSB VARCHAR(100), @CITY VARCHAR(50), @STATE INT, @STATENAME VARCHAR(50), @PIN VARCHAR(10), @PHONE VARCHAR(50),";
        sqlText += " @MOBILE VARCHAR(50), @EMAIL VARCHAR(100), @WEBSITE VARCHAR(100), @CONTACTNAME VARCHAR(50), @CONTACTJOB VARCHAR(50), @CONTACTPHONE VARCHAR(50),";
        sqlText += " @LICENCEA VARCHAR(50), @LICENCEB VARCHAR(50), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT);";
        sqlText += " DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        // ONEX.VALIDATEPEOPLEPOS gets the person and address IDs before any write, so an error it
        // raises is rolled back with nothing changed.
        sqlText += " EXEC ONEX.VALIDATEPEOPLEPOS @PEOPLE, @ID;";
        // Trimming happens before both the uniqueness check and the write, so ' 98765 ' is stored
        // as '98765' and clashes with an existing '98765'. A mobile that is empty after trimming
        // skips the check, so many addresses may have no mobile. A NULL mobile stays NULL and also
        // skips it.
        sqlText += " SET @MOBILE = LTRIM(RTRIM(@MOBILE)); IF @ID = 0";
        sqlText += " BEGIN IF LEN(@MOBILE) > 0 BEGIN SELECT ID FROM ONEX.POSADDRESS WHERE MOBILE = @MOBILE;";
        sqlText += " IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Billing Address with Mobile Number' + CHAR(13) + CHAR(10) +";
        sqlText += " @MOBILE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END;";
        sqlText += " INSERT INTO ONEX.POSADDRESS (NAME, ACCOUNT, PEOPLE, TINNAME, TIN, PAN, REGISTERED, COMPOSIT, RELATION, SHIPMETHOD, TRANSPORTER, ADDRESSA,";
        sqlText += " ADDRESSB, CITY, STATE, STATENAME, PIN, PHONE, MOBILE, EMAIL, WEBSITE, CONTACTNAME, CONTACTJOB, CONTACTPHONE, LICENCEA, LICENCEB)";
        sqlText += " OUTPUT INSERTED.ID INTO @T VALUES";
        sqlText += " (@NAME, @ACCOUNT, @PEOPLE, @TINNAME, @TIN, @PAN, @REGISTERED, @COMPOSIT, @RELATION, @SHIPMETHOD, @TRANSPORTER, @ADDRESSA, @ADDRESSB, @CITY,";
        sqlText += " @STATE, @STATENAME, @PIN, @PHONE, @MOBILE, @EMAIL, @WEBSITE, @CONTACTNAME, @CONTACTJOB, @CONTACTPHONE, @LICENCEA, @LICENCEB);";
        // A new address owned by a person becomes that person's POSADDRESS in the same
        // transaction, matching what ShipAddressWrite does with PEOPLE.ADDRESS.
        sqlText += " SELECT @NID = ID FROM @T; IF @PEOPLE > 0";
        sqlText += " BEGIN UPDATE ONEX.PEOPLE SET POSADDRESS = @NID WHERE ID = @PEOPLE; END; END; ELSE";
        // On edit the address's own row is excluded, so saving it with its current mobile passes.
        sqlText += " BEGIN IF LEN(@MOBILE) > 0 BEGIN SELECT ID FROM ONEX.POSADDRESS WHERE MOBILE = @MOBILE AND ID != @ID;";
        sqlText += " IF @@ROWCOUNT > 0 BEGIN SET @ERROR = 'Billing Address with Mobile Number' + CHAR(13) + CHAR(10) +";
        sqlText += " @MOBILE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END;";
        // As with shipping addresses, the update does not change ACCOUNT or PEOPLE.
        sqlText += " UPDATE ONEX.POSADDRESS SET NAME = @NAME, TINNAME = @TINNAME, TIN = @TIN, PAN = @PAN, REGISTERED = @REGISTERED, COMPOSIT = @COMPOSIT,";
        sqlText += " RELATION = @RELATION, SHIPMETHOD = @SHIPMETHOD, TRANSPORTER = @TRANSPORTER, ADDRESSA = @ADDRESSA, ADDRESSB = @ADDRESSB, CITY = @CITY, STATE = @STATE,";
        sqlText += " STATENAME = @STATENAME, PIN = @PIN, PHONE = @PHONE, MOBILE = @MOBILE, EMAIL = @EMAIL, WEBSITE = @WEBSITE, CONTACTNAME = @CONTACTNAME,";
        sqlText += " CONTACTJOB = @CONTACTJOB, CONTACTPHONE = @CONTACTPHONE, LICENCEA = @LICENCEA, LICENCEB = @LICENCEB WHERE ID = @ID;";
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Billing Address is not available now !', 51; END; END;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Returns the text of ONEX.DELETEPOSADDRESS, which deletes a POSADDRESS row unless a TRANS row
    /// refers to it through BILLTO, checking in the same order as DeleteShipAddress.
    /// </summary>
    public static string DeletePOSAddress()
    {
        var sqlText = "CREATE PROCEDURE ONEX.DELETEPOSADDRESS (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON;";
        sqlText += " SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);";
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        sqlText += " IF EXISTS (SELECT 1 FROM ONEX.TRANS WHERE BILLTO = @ID) BEGIN SET @ERROR = 'Can not delete !' + CHAR(13) + CHAR(10) +";
        sqlText += " 'Selected billing address is used in transactions.'; THROW @ENO, @ERROR, 51; END;";
        sqlText += " DELETE FROM ONEX.POSADDRESS WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Selected billing address is not available now !', 51; END;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    /// <summary>
    /// Returns the text of ONEX.DELETEACCOUNT. Only an account whose TYPE is 'O' may be deleted;
    /// other types are reported as built-in. The account must also be unused by the transaction
    /// tables and the tax settings. Its rows in the account, balance, budget, address and people
    /// tables are then deleted, references to it in settings, goods and sub-documents are set to 0,
    /// and the deletion is logged, all in one transaction.
    /// </summary>
    public static string DeleteAccount()
    {
        var sqlText = "CREATE PROCEDURE ONEX.DELETEACCOUNT (@OPERATOR INT, @SESSION INT, @ACCOUNT INT)";
        sqlText += " AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @TYPE CHAR(1); DECLARE @NAME VARCHAR(50);";
        sqlText += " DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200);";
        sqlText += " SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        // The name and TYPE are read together, so a missing account and a built-in account give
        // distinct messages.
        sqlText += " SELECT @NAME = NAME, @TYPE = TYPE FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT; IF @@ROWCOUNT = 0 BEGIN";
        sqlText += " SET @ERROR = 'Account is not available now !'; THROW @ENO, @ERROR, 51; END; IF @TYPE != 'O' BEGIN SET @ERROR = @NAME +" +
            " CHAR(13) + CHAR(10) + 'This is a built-in Account. Can not delete !'; THROW @ENO, @ERROR, 51; END;";
        // @ERROR is set once before the four transaction checks, so each of them throws the same
        // message. The tax checks below set a second shared message the same way.
        sqlText += " /* Check Usage */ SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Transactions exist. Can not delete now !';";
        sqlText += " IF EXISTS (SELECT TOP(1) ID FROM ONEX.TRANS WHERE ACCOUNT = @ACCOUNT) BEGIN THROW @ENO, @ERROR, 51; END;";
        // FINTRANS is checked on both ACCOUNT and OACCOUNT, so an account that appears only as the
        // other side of a financial entry still counts as used.
        sqlText += " IF EXISTS (SELECT TOP(1) ID FROM ONEX.FINTRANS WHERE ACCOUNT = @ACCOUNT OR OACCOUNT = @ACCOUNT) BEGIN THROW @ENO, @ERROR, 51; END;";
        sqlText += " IF EXISTS (SELECT TOP(1) ID FROM ONEX.INVTRANS WHERE ACCOUNT = @ACCOUNT) BEGIN THROW @ENO, @ERROR, 51; END;";
        sqlText += " IF EXISTS (SELECT TOP(1) ID FROM ONEX.CHARGETRANS WHERE ACCOUNT = @ACCOUNT) BEGIN THROW @ENO, @ERROR, 51; END;";
        // Tax usage covers TAXTYPE's input and output accounts, TAXBASE and GOODSTAX; a match in
        // any one of them blocks the delete.
        sqlText += " SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Used in tax settings (GST/VAT/Charge).' + CHAR(13) + CHAR(10) + 'Can not delete now !';";
        sqlText += " IF EXISTS (SELECT TOP(1) ID FROM ONEX.TAXTYPE WHERE INACCOUNT = @ACCOUNT OR OUTACCOUNT = @ACCOUNT)";
        sqlText += " BEGIN THROW @ENO, @ERROR, 51; END; IF EXISTS (SELECT TOP(1) ID FROM ONEX.TAXBASE WHERE ACCOUNT = @ACCOUNT)";
        sqlText += " BEGIN THROW @ENO, @ERROR, 51; END; IF EXISTS (SELECT TOP(1) GOODS FROM ONEX.GOODSTAX WHERE ACCOUNT = @ACCOUNT)";
        sqlText += " BEGIN THROW @ENO, @ERROR, 51; END;";
        // Deletion starts only after every check has passed. With XACT_ABORT on and the rollback
        // in CATCH, a failure partway through the deletes and updates that follow does not leave
        // the account half removed.
        sqlText += " /* Remove Rows */ DELETE FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;";
        sqlText += " DELETE FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ACCOUNT; DELETE FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT;";
        sqlText += " DELETE FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT; DELETE FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT;";
        sqlText += " DELETE FROM ONEX.BUDGET WHERE ACCOUNT = @ACCOUNT; DELETE FROM ONEX.POSADDRESS WHERE ACCOUNT = @ACCOUNT;";
        sqlText += " DELETE FROM ONEX.ADDRESS WHERE ACCOUNT = @ACCOUNT; DELETE FROM ONEX.PEOPLE WHERE ACCOUNT = @ACCOUNT;";
        // References that stay in other rows are reset to 0, the value AccountRead treats as none.
        // These are the six ACCOUNTSET columns, GOODS.ACCOUNT, GOODSINFO.VENDOR and both
        // SUBDOCUMENT account links.
        sqlText += " UPDATE ONEX.ACCOUNTSET SET SUI = 0 WHERE SUI = @ACCOUNT; UPDATE ONEX.ACCOUNTSET SET SUO = 0 WHERE SUO = @ACCOUNT;";
        sqlText += " UPDATE ONEX.ACCOUNTSET SET DNI = 0 WHERE DNI = @ACCOUNT; UPDATE ONEX.ACCOUNTSET SET CNI = 0 WHERE CNI = @ACCOUNT;";
        sqlText += " UPDATE ONEX.ACCOUNTSET SET DNO = 0 WHERE DNO = @ACCOUNT; UPDATE ONEX.ACCOUNTSET SET CNO = 0 WHERE CNO = @ACCOUNT;";
        sqlText += " UPDATE ONEX.GOODS SET ACCOUNT = 0 WHERE ACCOUNT = @ACCOUNT;";
        sqlText += " UPDATE ONEX.GOODSINFO SET VENDOR = 0 WHERE VENDOR = @ACCOUNT; UPDATE ONEX.SUBDOCUMENT SET MAINACCOUNT = 0 WHERE MAINACCOUNT = @ACCOUNT;";
        sqlText += " UPDATE ONEX.SUBDOCUMENT SET LINKACCOUNT = 0 WHERE LINKACCOUNT = @ACCOUNT;";
        // @MESSAGE is VARCHAR(200), so the full 50-character account name fits after the prefix.
        sqlText += " SET @MESSAGE = 'Deleted Account : ' + @NAME;";
        sqlText += " EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE;";
        sqlText += " COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }

    public static string NewEditDespatch()
    {
        var sqlText = "CREATE PROCEDURE ONEX.NEWEDITDESPATCH (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @COMPANY VARCHAR(50), @ADDRESSA VARCHAR(100),";
        sqlText += " @ADDRESSB VARCHAR(100), @CITY VARCHAR(50), @STATE INT, @PIN VARCHAR(10), @PHONE VARCHAR(50), @MOBILE VARCHAR(50), @EMAIL VARCHAR(100),";
        sqlText += " @TIN VARCHAR(20), @PAN VARCHAR(20), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON;";
        sqlText += " DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);";
        sqlText += " SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;";
        sqlText += " BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;";
        sqlText += " IF @ID = 0 BEGIN INSERT INTO ONEX.DESPATCH (NAME, COMPANY, ADDRESSA, ADDRESSB, CITY, STATE, PIN, PHONE, MOBILE, EMAIL, TIN, PAN)";
        sqlText += " OUTPUT INSERTED.ID INTO @T VALUES";
        sqlText += " (@NAME, @COMPANY, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @PIN, @PHONE, @MOBILE, @EMAIL, @TIN, @PAN);";
        // The new ID is read from @T, which the OUTPUT clause filled during the insert.
        sqlText += " SELECT @NID = ID FROM @T; END; ELSE";
        sqlText += " BEGIN UPDATE ONEX.DESPATCH SET NAME = @NAME, COMPANY = @COMPANY, ADDRESSA = @ADDRESSA, ADDRESSB = @ADDRESSB, CITY = @CITY, STATE = @STATE,";
        sqlText += " PIN = @PIN, PHONE = @PHONE, MOBILE = @MOBILE, EMAIL = @EMAIL, TIN = @TIN, PAN= @PAN WHERE ID = @ID;";
        // An update that touches no row means the despatch address no longer exists, and the
        // transaction is rolled back through CATCH.
        sqlText += " IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Despatch Address is not available now !', 51; END; END; COMMIT TRANSACTION;";
        sqlText += " END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END;";
        sqlText += " THROW; END CATCH; RETURN; ";
        return sqlText;
    }
}
