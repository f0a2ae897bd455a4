/*
 * Builds the T-SQL text for the ONEX schema's shared table types, scalar functions, stored
 * procedures and one sequence, and installs or removes them through a SqlCommand the caller passes
 * in. CreateCommonSQLAsync puts each script into that command's CommandText and executes it in
 * turn. RemoveCommonSQLAsync does the same with guarded DROP statements built by the small Remove
 * helpers. Most of the procedures share one pattern: check the caller's session with
 * ONEX.VALIDATESESSION inside a serializable transaction, change rows, and on any error roll back
 * and rethrow. Two helpers build DataTables whose columns mirror a table type, so rows can be sent
 * from C# as table-valued parameters.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno;

/// <summary>
/// Every member is static and either returns a script string or runs scripts. Nothing is shared
/// between calls except the command, and the connection behind it, that the caller passes in.
/// </summary>
public static class CommonSQL
{
    /// <summary>
    /// Runs every creation script in order on the one command, awaiting each before setting the
    /// next CommandText. Each goes alone because CREATE FUNCTION, CREATE PROCEDURE and CREATE TYPE
    /// must each be sent as their own batch. Only BuildSequence checks whether its object already
    /// exists, so calling this on a database that still holds these objects fails at the first
    /// duplicate CREATE; RemoveCommonSQLAsync clears them. The method opens no transaction of its
    /// own, so when a script throws, objects created before it stay in place unless the caller's
    /// command carries a transaction.
    /// </summary>
    public static async Task<bool> CreateCommonSQLAsync(SqlCommand Command)
    {
        // The sequence goes first. Its script is guarded by an existence check, so this one step
        // is harmless to repeat.
        Command.CommandText = BuildSequence();
        await Command.ExecuteNonQueryAsync();
        // ONEX.EMAILBODY and ONEX.EMAILSETTINGS EXEC ONEX.VALIDATESESSION, which is created
        // further down. SQL Server accepts a call to a procedure that does not exist yet and
        // resolves it when the caller runs.
        Command.CommandText = EmailBody();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = EmailSettings();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = AlphaNumber();
        await Command.ExecuteNonQueryAsync();
        // ONEX.DROPREPORTSQL is created here, ahead of ONEX.DROPREPORTS further down, which calls
        // it for every report table it drops.
        Command.CommandText = DropReportSql();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = SettingType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = IdType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = GeneralType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = IdListType();
        await Command.ExecuteNonQueryAsync();
        // ONEX.INDEXTYPE must exist before ONEX.CREATEINDEXES is created. That procedure declares
        // a READONLY parameter of this table type, and SQL Server resolves parameter types when
        // the procedure is created.
        Command.CommandText = IndexType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ItemType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = NoteType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = HSNSACType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = GSTType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ChargeType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = FinanceType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = InventoryType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = TransType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = TransInfoType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = BillType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = FinHeadType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = AdvanceType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ExtendibleType();
        await Command.ExecuteNonQueryAsync();
        // ONEX.NUMBERSTRING comes right before ONEX.CREATEINDEXES, which calls it to turn index
        // counters into the words used inside index names.
        Command.CommandText = NumberString();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = CreateIndexes();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = YearBegin();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = YearEnd();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = QuarterBegin();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = QuarterEnd();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = MonthBegin();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = FinYearBegin();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = FinYearEnd();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = LogMessage();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = LogDocumentMessage();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ValidateSession();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = Login();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = LogOut();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ForceLogOut();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ExclusiveMode();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = FinancialYear();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = AlphaDigit();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = GetDateSort();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = SaveGridColumns();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = SavePrintColumns();
        await Command.ExecuteNonQueryAsync();
        // ONEX.PARAMSTABLE is the table type that GetParamsTable mirrors, column for column, on
        // the C# side.
        Command.CommandText = ParamsTableType();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ExecuteSQL();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = UpdatePrintCopy();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = NewEditUser();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = NewEditRole();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = LockFinYear();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = DropReports();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = SaveExportColumns();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = SaveDocConString();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RightAlphaNumber();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = AIAPISettings();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ChangePassword();
        await Command.ExecuteNonQueryAsync();
        // ONEX.GETDIFMINUTES is created before ONEX.TOLOCALDATE and ONEX.TOLOCALDATETIME, the two
        // functions that build on it.
        Command.CommandText = GetDifMinutes();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ToLocalDate();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = ToLocalDateTime();
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = LabelType();
        await Command.ExecuteNonQueryAsync();
        // Returns true whenever it gets this far. A failure surfaces as an exception from
        // ExecuteNonQueryAsync, never as a false result.
        return true;
    }

    /// <summary>
    /// Drops the objects made by CreateCommonSQLAsync, each behind an IF OBJECT_ID or IF TYPE_ID
    /// guard. Objects that are already gone are skipped, so this can run on a partly built schema.
    /// The order puts procedures ahead of the table types their parameters use, because SQL Server
    /// refuses to drop a type that a procedure still references. Like the creation path, it opens
    /// no transaction of its own and reports failure only by exception.
    /// </summary>
    public static async Task<bool> RemoveCommonSQLAsync(SqlCommand Command)
    {
        // Names passed here must match the names inside the CREATE scripts, which are not always
        // the method names. FinancialYear creates ONEX.GETFINYEAR, and AIAPISettings creates
        // ONEX.AIAPISAVE.
        Command.CommandText = RemoveProcedureSQL("ONEX.SAVEDOCCONSTRING");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.DROPREPORTS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.LOCKFINYEAR");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.NEWEDITROLE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.NEWEDITUSER");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.UPDATEPRINTCOPY");
        await Command.ExecuteNonQueryAsync();
        // ONEX.CREATEINDEXES is dropped before ONEX.INDEXTYPE two steps later. In the reverse
        // order, DROP TYPE would fail while the procedure's parameter still uses the type.
        Command.CommandText = RemoveProcedureSQL("ONEX.CREATEINDEXES");
        await Command.ExecuteNonQueryAsync();
        // Scalar functions are removed with RemoveFunctionSQL, whose guard checks object type FN.
        // A table-valued function would need one of the inline or multi-statement variants
        // instead.
        Command.CommandText = RemoveFunctionSQL("ONEX.NUMBERSTRING");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.INDEXTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.YEARBEGIN");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.YEAREND");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.QUARTERBEGIN");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.QUARTEREND");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.MONTHBEGIN");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.FINYEAREND");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.FINYEARBEGIN");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.LOGMESSAGE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.LOGDOCUMENTMESSAGE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.VALIDATESESSION");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.LOGIN");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.LOGOUT");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.FORCELOGOUT");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.EXCLUSIVEMODE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.GETFINYEAR");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.ALPHADIGIT");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.GETDATESORT");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.SAVEGRIDCOLUMNS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.SAVEEXPORTCOLUMNS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.SAVEPRINTCOLUMNS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.EMAILSETTINGS");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.EMAILBODY");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.PARAMSTABLE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.EXECUTESQL");
        await Command.ExecuteNonQueryAsync();
        // From here on, the table types are dropped. ONEX.CREATEINDEXES, the only procedure in
        // this class with a table-valued parameter, is already gone by this point.
        Command.CommandText = RemoveTypeSQL("ONEX.SETTINGTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.IDTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.GENERALTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.IDLISTTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.ITEMTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.NOTETYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.HSNSACTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.GSTTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.CHARGETYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.FINANCETYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.INVENTORYTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.TRANSTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.TRANSINFOTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.BILLTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.FINHEADTYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.ADVANCETYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.EXTENDIBLETYPE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.DROPREPORTSQL");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.ALPHANUMBER");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.RIGHTALPHANUMBER");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.AIAPISAVE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveProcedureSQL("ONEX.CHANGEPASSWORD");
        await Command.ExecuteNonQueryAsync();
        // The two local-time conversions are dropped before ONEX.GETDIFMINUTES, the function both
        // of them call.
        Command.CommandText = RemoveFunctionSQL("ONEX.TOLOCALDATETIME");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.TOLOCALDATE");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveFunctionSQL("ONEX.GETDIFMINUTES");
        await Command.ExecuteNonQueryAsync();
        Command.CommandText = RemoveTypeSQL("ONEX.LABELTYPE");
        await Command.ExecuteNonQueryAsync();
        // Returns true once every drop has run; errors come back as exceptions.
        return true;
    }

    /// <summary>
    /// Script for ONEX.LABELTYPE, the only table type in this class whose columns declare DEFAULT
    /// 0.
    /// </summary>
    public static string LabelType()
    {
        return @"CREATE TYPE ONEX.LABELTYPE AS TABLE (INVTRANS INT DEFAULT 0, GOODS INT DEFAULT 0, BATCH INT DEFAULT 0, COUNT INT DEFAULT 0); ";
    }

    /// <summary>
    /// Script for ONEX.EXTENDIBLETYPE: numbered rows carrying location, goods, batch, quantity and
    /// amount, with the decimals at four places within 18 digits of precision.
    /// </summary>
    public static string ExtendibleType()
    {
        return "CREATE TYPE ONEX.EXTENDIBLETYPE AS TABLE (SNO INT, LOCATION INT, GOODS INT, BATCH INT, QUANTITY DECIMAL(18,4), AMOUNT DECIMAL(18,4));";
    }

    /// <summary>
    /// Returns a signed minute offset built from three ONEX.SETTING rows, DifHours, DifMinutes and
    /// DifSign. The local-time functions add this offset to a date.
    /// </summary>
    public static string GetDifMinutes()
    {
        // A SELECT that matches no row leaves its variable at the initial 0, and COALESCE turns a
        // NULL INTEGERVALUE into 0. So missing settings give an offset of 0, and so does a DifSign
        // of 0. Example: hours 5, minutes 30 and sign 1 give 1 * (5 * 60 + 30) = 330; sign -1
        // gives -330. The sign multiplies the whole total, so DifMinutes has to be stored as a
        // positive count.
        return "CREATE FUNCTION ONEX.GETDIFMINUTES () RETURNS INT " +
            "AS " +
            "BEGIN " +
            "  DECLARE @HOURS INT = 0; " +
            "  DECLARE @MINUTES INT = 0; " +
            "  DECLARE @SIGN INT = 0; " +

            "  SELECT @HOURS = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'DifHours'; " +
            "  SET @HOURS = COALESCE(@HOURS, 0); " +
            "  SELECT @MINUTES = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'DifMinutes'; " +
            "  SET @MINUTES = COALESCE(@MINUTES, 0); " +
            "  SELECT @SIGN = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'DifSign'; " +
            "  SET @SIGN = COALESCE(@SIGN, 0); " +

            "  RETURN @SIGN * ((@HOURS * 60) + @MINUTES); " +
            "END;";
    }

    /// <summary>
    /// Shifts a DATETIME by ONEX.GETDIFMINUTES(). The logging, login, logout and exclusive-mode
    /// procedures pass GETDATE() through it, so their stored times carry the configured offset.
    /// </summary>
    public static string ToLocalDateTime()
    {
        // With an offset of 330, a server time of 22:00 becomes 03:30 on the next day. A NULL
        // @DATE gives NULL.
        return "CREATE FUNCTION ONEX.TOLOCALDATETIME (@DATE DATETIME) RETURNS DATETIME AS " +
            "BEGIN " +
            "  RETURN DATEADD(MINUTE, ONEX.GETDIFMINUTES(), @DATE); " +
            "END; ";
    }

    /// <summary>
    /// Applies the same shift as ONEX.TOLOCALDATETIME, then casts to DATE to drop the time. The
    /// declared return type is DATETIME, so callers get midnight of the shifted day; with offset
    /// 330, 22:00 yields midnight of the following day.
    /// </summary>
    public static string ToLocalDate()
    {
        return "CREATE FUNCTION ONEX.TOLOCALDATE (@DATE DATETIME) RETURNS DATETIME AS " +
            "BEGIN " +
            "  RETURN CAST(DATEADD(MINUTE, ONEX.GETDIFMINUTES(), @DATE) AS DATE); " +
            "END; ";
    }

    /// <summary>
    /// Shared pattern of the write procedures: SET XACT_ABORT ON dooms the transaction on any
    /// run-time error, the CATCH block rolls back whatever is still open, and a bare THROW
    /// re-raises the first error to the caller. No partial change survives. A SET TRANSACTION
    /// ISOLATION LEVEL issued inside a procedure lasts only until the procedure returns. This
    /// procedure replaces an operator's stored password with the encoded form of a new numeric one.
    /// </summary>
    public static string ChangePassword()
    {
        // The encoding matches ONEX.LOGIN and ONEX.NEWEDITUSER: password + ID cubed + day + month
        // + year of the operator's DATE column + ID * 3687. It is computed in BIGINT and reduced
        // modulo 2147483648 so the result fits an INT. For operator 2 and password 1234, the fixed
        // part is 1234 + 8 + 7374 = 8616 before the date parts are added. DATE is read inside the
        // transaction because the encoding depends on it, and a missing operator row throws before
        // any update.
        return "CREATE PROCEDURE ONEX.CHANGEPASSWORD (@OPERATOR INT, @SESSION INT, @PASSWORD INT) " +
               "AS " +
               "SET NOCOUNT ON; " +
               "SET XACT_ABORT ON; " +
               "DECLARE @DATE DATETIME; " +
               "DECLARE @ENO INT = 99999; " +
               "DECLARE @ERROR VARCHAR(200); " +

               "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
               "BEGIN TRY " +
               "  BEGIN TRANSACTION; " +
               "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

               "  SELECT @DATE = DATE FROM ONEX.OPERATOR WHERE ID = @OPERATOR; " +
               "  IF @@ROWCOUNT = 0 " +
               "  BEGIN " +
               "    SET @ERROR = 'User is not available now !'; " +
               "    THROW @ENO, @ERROR, 51; " +
               "  END; " +

               "  SET @PASSWORD = CAST((CAST(@PASSWORD AS BIGINT) + (CAST(@OPERATOR AS BIGINT) * @OPERATOR * @OPERATOR) + " +
               "  DATEPART(DAY, @DATE) + DATEPART(MONTH, @DATE) + DATEPART(YEAR, @DATE) + (CAST(@OPERATOR AS BIGINT) * 3687)) % 2147483648 AS INT); " +
               "  UPDATE ONEX.OPERATOR SET PASSWORD = @PASSWORD WHERE ID = @OPERATOR; " +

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
    /// Creates ONEX.AIAPISAVE. It stores the AI provider and model as string settings, and the key
    /// as text in ONEX.BULKDATA under the name AIKEY.
    /// </summary>
    public static string AIAPISettings()
    {
        // Each value uses insert-if-missing followed by an unconditional update. The first call
        // creates the row with an empty placeholder, and every call ends with the passed value
        // stored. The existence test selects CHARVALUE only to ask whether a row with that
        // PROPERTY exists; the column it reads does not matter.
        return "CREATE PROCEDURE ONEX.AIAPISAVE (@OPERATOR INT, @SESSION INT, @PROVIDER VARCHAR(100), @KEY VARCHAR(500), @MODEL VARCHAR(100)) " +
               "AS " +
               "SET NOCOUNT ON; " +
               "SET XACT_ABORT ON; " +

               "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
               "BEGIN TRY " +
               "  BEGIN TRANSACTION; " +
               "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

               "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'AIProvider') " +
               "  BEGIN " +
               "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('AIProvider', 'S', ''); " +
               "  END; " +
               "  UPDATE ONEX.SETTING SET STRINGVALUE = @PROVIDER WHERE PROPERTY = 'AIProvider'; " +

               "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'AIModel') " +
               "  BEGIN " +
               "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('AIModel', 'S', ''); " +
               "  END; " +
               "  UPDATE ONEX.SETTING SET STRINGVALUE = @MODEL WHERE PROPERTY = 'AIModel'; " +

               "  IF NOT EXISTS (SELECT ID FROM ONEX.BULKDATA WHERE NAME = 'AIKEY') " +
               "  BEGIN " +
               "    INSERT INTO ONEX.BULKDATA (NAME) VALUES ('AIKEY'); " +
               "  END; " +
               "  UPDATE ONEX.BULKDATA SET TEXTDATA = @KEY WHERE NAME = 'AIKEY'; " +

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
    /// Creates ONEX.LEADSEQ only when INFORMATION_SCHEMA.SEQUENCES has no such row in schema ONEX,
    /// so the script can be repeated. Values run upward from 1 in steps of 1 up to 2,000,000,000.
    /// No CYCLE option is given, so asking for a value past that ceiling raises an error.
    /// </summary>
    public static string BuildSequence()
    {
        return "IF NOT EXISTS (SELECT SEQUENCE_NAME FROM INFORMATION_SCHEMA.SEQUENCES WHERE SEQUENCE_SCHEMA = 'ONEX' AND SEQUENCE_NAME = 'LEADSEQ') BEGIN " +
             "  CREATE SEQUENCE ONEX.LEADSEQ AS INTEGER START WITH 1 INCREMENT BY 1 MINVALUE 1 MAXVALUE 2000000000;" +
             "END; ";
    }

    /// <summary>
    /// Builds a 15-character string by writing the number's digits and padding with zeros on the
    /// right, where ONEX.ALPHANUMBER pads on the left.
    /// </summary>
    public static string RightAlphaNumber()
    {
        // STR turns the number into right-justified text and LTRIM/RTRIM strip the spaces. So 42
        // becomes '42', and then '420000000000000' once thirteen zeros are appended.
        return "CREATE FUNCTION ONEX.RIGHTALPHANUMBER (@NUMBER INT) RETURNS VARCHAR(15) AS " +
               "BEGIN" +
               "  DECLARE @STRING VARCHAR(15); " +
               "  SET @STRING = LTRIM(RTRIM(STR(@NUMBER))); " +
               "  SET @STRING = @STRING + REPLICATE('0', 15 - LEN(@STRING)); " +
               "  RETURN @STRING; " +
               "END; ";
    }

    /// <summary>
    /// Builds a guarded drop. OBJECT_ID with type 'P' returns NULL when no procedure of that name
    /// exists, so DROP runs only when there is something to drop. The name goes into both a quoted
    /// literal and the DROP, so callers pass a schema-qualified name such as ONEX.LOGIN.
    /// </summary>
    public static string RemoveProcedureSQL(string ProcedureName)
    {
        return $"IF OBJECT_ID('{ProcedureName}', 'P') IS NOT NULL DROP PROCEDURE {ProcedureName}; ";
    }

    /// <summary>
    /// Matches only scalar functions (type 'FN'). The name must be spelled as in the CREATE
    /// FUNCTION.
    /// </summary>
    public static string RemoveFunctionSQL(string FunctionName)
    {
        return $"IF OBJECT_ID('{FunctionName}', 'FN') IS NOT NULL DROP FUNCTION {FunctionName}; ";
    }

    /// <summary>
    /// Same guard for inline table-valued functions, type 'IF'.
    /// </summary>
    public static string RemoveInlineTableValuedFunctionSQL(string FunctionName)
    {
        return $"IF OBJECT_ID('{FunctionName}', 'IF') IS NOT NULL DROP FUNCTION {FunctionName}; ";
    }

    /// <summary>
    /// Same guard for multi-statement table-valued functions, type 'TF'.
    /// </summary>
    public static string RemoveTableValuedFunctionSQL(string FunctionName)
    {
        return $"IF OBJECT_ID('{FunctionName}', 'TF') IS NOT NULL DROP FUNCTION {FunctionName}; ";
    }

    /// <summary>
    /// Types are looked up with TYPE_ID rather than OBJECT_ID. TYPE_ID returns NULL for an unknown
    /// name, which skips the DROP TYPE.
    /// </summary>
    public static string RemoveTypeSQL(string TypeName)
    {
        return $"IF TYPE_ID('{TypeName}') IS NOT NULL DROP TYPE {TypeName}; ";
    }

    /// <summary>
    /// Same guard for views, type 'V'.
    /// </summary>
    public static string RemoveViewSQL(string ViewName)
    {
        return $"IF OBJECT_ID('{ViewName}', 'V') IS NOT NULL DROP VIEW {ViewName}; ";
    }

    /// <summary>
    /// Spells small numbers as English words for use inside names. Each number from 0 to 20 has a
    /// word, and above that only the round tens 30 to 90 do. Any other value, such as 25 or NULL,
    /// falls to the ELSE branch.
    /// </summary>
    public static string NumberString()
    {
        // ONEX.CREATEINDEXES uses this for index names, so counter 3 on table ITEM produces
        // ONEX_ITEM_Three_X. The CASE branches are tested in order and the first match wins.
        return "CREATE FUNCTION ONEX.NUMBERSTRING (@NUMBER INT) RETURNS VARCHAR(10) AS " +
           "BEGIN" +
           "  DECLARE @N VARCHAR(10); " +

           "  SET @N =  CASE " +
           "  WHEN @NUMBER = 0 THEN 'Zero' " +
           "  WHEN @NUMBER = 1 THEN 'One' " +
           "  WHEN @NUMBER = 2 THEN 'Two' " +
           "  WHEN @NUMBER = 3 THEN 'Three' " +
           "  WHEN @NUMBER = 4 THEN 'Four' " +
           "  WHEN @NUMBER = 5 THEN 'Five' " +
           "  WHEN @NUMBER = 6 THEN 'Six' " +
           "  WHEN @NUMBER = 7 THEN 'Seven' " +
           "  WHEN @NUMBER = 8 THEN 'Eight' " +
           "  WHEN @NUMBER = 9 THEN 'Nine' " +
           "  WHEN @NUMBER = 10 THEN 'Ten' " +
           "  WHEN @NUMBER = 11 THEN 'Eleven' " +
           "  WHEN @NUMBER = 12 THEN 'Twelve' " +
           "  WHEN @NUMBER = 13 THEN 'Thirteen' " +
           "  WHEN @NUMBER = 14 THEN 'Fourteen' " +
           "  WHEN @NUMBER = 15 THEN 'Fifteen' " +
           "  WHEN @NUMBER = 16 THEN 'Sixteen' " +
           "  WHEN @NUMBER = 17 THEN 'Seventeen' " +
           "  WHEN @NUMBER = 18 THEN 'Eighteen' " +
           "  WHEN @NUMBER = 19 THEN 'Nineteen' " +
           "  WHEN @NUMBER = 20 THEN 'Twenty' " +
           "  WHEN @NUMBER = 30 THEN 'Thirty' " +
           "  WHEN @NUMBER = 40 THEN 'Forty' " +
           "  WHEN @NUMBER = 50 THEN 'Fifty' " +
           "  WHEN @NUMBER = 60 THEN 'Sixty' " +
           "  WHEN @NUMBER = 70 THEN 'Seventy' " +
           "  WHEN @NUMBER = 80 THEN 'Eighty' " +
           "  WHEN @NUMBER = 90 THEN 'Ninety' " +
           "  ELSE 'Invalid number !' " +
           "  END; " +

           "  RETURN @N; " +
           "END;";
    }

    /// <summary>
    /// Table type with one column per value kind. Its names match the ONEX.SETTING columns used in
    /// this class: PROPERTY, a one-letter TYPE, and the CHAR, STRING, INTEGER, DECIMAL, DATETIME
    /// and BOOLEAN value columns.
    /// </summary>
    public static string SettingType()
    {
        // In the settings written by this class, TYPE is 'S' for STRINGVALUE, 'I' for INTEGERVALUE
        // and 'M' for DECIMALVALUE; no other letters are written here.
        return "CREATE TYPE ONEX.SETTINGTYPE AS TABLE (COUNTER INT, PROPERTY VARCHAR(25), TYPE CHAR(1), CHARVALUE CHAR(1), " +
               "STRINGVALUE VARCHAR(100), INTEGERVALUE INT, DECIMALVALUE DECIMAL(18,4), DATETIMEVALUE DATETIME, BOOLEANVALUE CHAR(1))";
    }

    /// <summary>
    /// A single-column list of IDs, so a set of keys can travel as one table-valued parameter.
    /// </summary>
    public static string IdType()
    {
        return "CREATE TYPE ONEX.IDTYPE AS TABLE (ID INT); ";
    }

    /// <summary>
    /// Row shape shared with GetGeneralTable. The two must list the same columns in the same order,
    /// because a DataTable sent as a table-valued parameter is matched to the type by column
    /// position.
    /// </summary>
    public static string GeneralType()
    {
        // INOUT and SCRAP hold one character and SEQUENCE holds three. The matching string columns
        // in GetGeneralTable should carry values no longer than that.
        return "CREATE TYPE ONEX.GENERALTYPE AS TABLE (SNO INT, PRODBOM INT, MINUTES INT, PRODUCTION INT, MACHINE INT, " +
               "DATE DATETIME, START INT, STOP INT, GOODS INT, BATCH INT, INOUT CHAR(1), SCRAP CHAR(1), " +
               "QUANTITY  DECIMAL(18,4), RATE  DECIMAL(18,4), AMOUNT DECIMAL(18,4), SDATE DATETIME, EDATE DATETIME, SEQUENCE VARCHAR(3)); ";
    }

    /// <summary>
    /// Builds an empty DataTable with ONEX.GENERALTYPE's 18 columns in the same order: int for INT,
    /// DateTime for DATETIME, decimal for DECIMAL and string for CHAR or VARCHAR. A new table is
    /// returned on each call, so rows added to one never appear in another.
    /// </summary>
    public static DataTable GetGeneralTable()
    {
        // Columns are added through the collection initializer, so each column's ordinal follows
        // the order written here.
        return new DataTable
        {
            Columns =
                {
                    new DataColumn("SNO", typeof(int)),
                    new DataColumn("PRODBOM", typeof(int)),
                    new DataColumn("MINUTES", typeof(int)),
                    new DataColumn("PRODUCTION", typeof(int)),
                    new DataColumn("MACHINE", typeof(int)),
                    new DataColumn("DATE", typeof(DateTime)),
                    new DataColumn("START", typeof(int)),
                    new DataColumn("STOP", typeof(int)),
                    new DataColumn("GOODS", typeof(int)),
                    new DataColumn("BATCH", typeof(int)),
                    new DataColumn("INOUT", typeof(string)),
                    new DataColumn("SCRAP", typeof(string)),
                    new DataColumn("QUANTITY", typeof(decimal)),
                    new DataColumn("RATE", typeof(decimal)),
                    new DataColumn("AMOUNT", typeof(decimal)),
                    new DataColumn("SDATE", typeof(DateTime)),
                    new DataColumn("EDATE", typeof(DateTime)),
                    new DataColumn("SEQUENCE", typeof(string))
                }
        };
    }

    /// <summary>
    /// Like ONEX.IDTYPE, but each ID has an SNO column beside it so the list carries its own row
    /// numbering.
    /// </summary>
    public static string IdListType()
    {
        return "CREATE TYPE ONEX.IDLISTTYPE AS TABLE (SNO INT, ID INT); ";
    }

    /// <summary>
    /// Links an ITEM value to a transaction, inventory and inventory transaction, one numbered row
    /// each.
    /// </summary>
    public static string ItemType()
    {
        return "CREATE TYPE ONEX.ITEMTYPE AS TABLE (SNO INT, TRANS INT, INVENTORY INT, INVTRANS INT, ITEM INT); ";
    }

    /// <summary>
    /// Same keys as ONEX.ITEMTYPE, with a VARCHAR(MAX) NOTE in place of ITEM.
    /// </summary>
    public static string NoteType()
    {
        return "CREATE TYPE ONEX.NOTETYPE AS TABLE (SNO INT, TRANS INT, INVENTORY INT, INVTRANS INT, NOTE VARCHAR(MAX)); ";
    }

    /// <summary>
    /// Numbered code and description pairs; CODE is limited to 20 characters.
    /// </summary>
    public static string HSNSACType()
    {
        return "CREATE TYPE ONEX.HSNSACTYPE AS TABLE (SNO INT, CODE VARCHAR(20), DESCRIPTION VARCHAR(MAX)); ";
    }

    /// <summary>
    /// Per-row tax figures keyed by transaction and inventory transaction: tax type, then rate,
    /// taxable amount, tax and ITC, each DECIMAL(18,4).
    /// </summary>
    public static string GSTType()
    {
        return "CREATE TYPE ONEX.GSTTYPE AS TABLE (SNO INT, TRANS INT, INVTRANS INT, TAXTYPE INT, RATE DECIMAL(18,4), TAXABLE DECIMAL(18,4), TAX DECIMAL(18,4), ITC DECIMAL(18,4)); ";
    }

    /// <summary>
    /// Charge rows carrying an account, base, rate and amount, plus a one-character EFFECT.
    /// </summary>
    public static string ChargeType()
    {
        return "CREATE TYPE ONEX.CHARGETYPE AS TABLE (SNO INT, TRANS INT, INVTRANS INT, ACCOUNT INT, BASE DECIMAL(18,4), RATE DECIMAL(18,4), AMOUNT DECIMAL(18,4), EFFECT CHAR(1)); ";
    }

    /// <summary>
    /// Ledger-line shape: ACCOUNT, OACCOUNT and SUBACCOUNT references, separate DEBIT and CREDIT
    /// amounts, a reconciliation flag and date, and a 50-character NARRATION. COUNTER comes last
    /// here, whereas ONEX.INVENTORYTYPE lists it first.
    /// </summary>
    public static string FinanceType()
    {
        return "CREATE TYPE ONEX.FINANCETYPE AS TABLE (TYPE CHAR(1), AUTOMATIC CHAR(1), ACCOUNT INT, OACCOUNT INT, " +
               "SUBACCOUNT INT, DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4), RECONCILED CHAR(1), RECONDATE DATETIME, " +
               "EXPENSE CHAR(1), NARRATION VARCHAR(50), COUNTER INT); ";
    }

    /// <summary>
    /// Inventory line shape with quantities, rates, discount fields, taxable and net amounts, cess
    /// values, cost figures and many CHAR(1) flags. COUNTER and SNO lead the column list.
    /// </summary>
    public static string InventoryType()
    {
        return "CREATE TYPE ONEX.INVENTORYTYPE AS TABLE (COUNTER INT, SNO INT, TRANS INT, INVTRANS INT, GOODS INT, BATCH INT, INVENTORY INT, " +
               "DIVISION CHAR(1), CONVERSION DECIMAL(18,4), QUANTITY DECIMAL(18,4), APPLIEDRATE DECIMAL(18,4), " +
               "TAXINCLUDED CHAR(1), FREE CHAR(1), REPLACED CHAR(1), AMOUNT DECIMAL(18,4), DISCOUNT DECIMAL(18,4), DPERCENT DECIMAL(18,4), " +
               "NDISCOUNT DECIMAL(18,4), ADISCOUNT DECIMAL(18,4), TAXABLE DECIMAL(18,4), DPOSTED DECIMAL(18,4), NET DECIMAL(18,4), " +
               "CARDID INT, SCHEMEID INT, SCHEME CHAR(1), DEFAULTCESS DECIMAL(18,4), STATECESS DECIMAL(18,4), NONADVOLCESS DECIMAL(18,4), " +
               "NOSTOCK CHAR(1), MAINTAX INT, FULLITC CHAR(1), MANUALRATE CHAR(1), MANUALDISCOUNT CHAR(1), MANUALLINK CHAR(1), MANUALTAXABLE CHAR(1), " +
               "FIRSTAT INT, SECONDAT INT, TAXED CHAR(1), ACCOUNT INT, DELTAVALUE DECIMAL(18,4), LAND DECIMAL(18,4), " +
               "ORDERED DECIMAL(18,4), ALTQUANTITY DECIMAL(18,4), UNITS DECIMAL(18,4), COSTRATE DECIMAL(18,4), OLDCOSTRATE DECIMAL(18,4), " +
               "MRP DECIMAL(18,4), SRATE DECIMAL(18,4), EXPENSES DECIMAL(18,4), AMDPOSTED CHAR(1), TAXPOSTED CHAR(1), COST DECIMAL(18,4), NARRATION VARCHAR(50)); ";
    }

    /// <summary>
    /// Transaction header shape: document, party, tax and posting references as INT, flags as
    /// CHAR(1), and EXCHANGE at six decimal places instead of the four used for amounts.
    /// </summary>
    public static string TransType()
    {
        return "CREATE TYPE ONEX.TRANSTYPE AS TABLE (" +
        "TRANS INT, DOCNAME INT, BILL CHAR(1), CREDITPERIOD INT, PRIORPERIOD DECIMAL(18,4), PRINTFORM INT, " +
        "TOPRINT CHAR(1), LOCKED CHAR(1), MIXED CHAR(1), SUPPLYTYPE INT, RELATION INT, ACCOUNT INT, " +
        "PEOPLE INT, SALESMAN INT, ROUTE INT, CARDHOLDER INT, CONSULTANT INT, JOBWORK INT, WORKORDER INT, PROJECT INT, BOM INT, " +
        "MOVEMENTTYPE INT, NOTEREASON INT, INVOICETYPE INT, PRICECATEGORY INT, EXCHANGE DECIMAL(18,6), TAXADJUSTMENT INT, TAXRULE INT, " +
        "TAXABLE CHAR(1), AMOUNTPOST CHAR(1), TAXPOST CHAR(1), TAXFREE CHAR(1), REVISED CHAR(1), MISSING CHAR(1), REFUND CHAR(1), INOUT CHAR(1), MAINTAX INT, ALTTAX CHAR(1), " +
        "REGISTERED CHAR(1), COMPOSIT CHAR(1), TOURIST CHAR(1), ZERORATE CHAR(1), EXEMPT CHAR(1), RCM CHAR(1), DAILYLIMIT CHAR(1), ITC CHAR(1), TIN VARCHAR(20), " +
        "STATE INT, COUNTRY INT, AMOUNT DECIMAL(18,4), RECEIVED DECIMAL(18,4), BILLTO INT, SHIPTO INT, SALETYPE INT, RDOCUMENT INT, RID INT, " +
        "SEQNO INT, NAME VARCHAR(50), DESCRIPTION VARCHAR(50))";
    }

    /// <summary>
    /// Extra header details keyed by TRANS: reference, order and invoice numbers with their dates,
    /// billing and shipping addresses, transport and e-way fields, and a 200-character NARRATION.
    /// </summary>
    public static string TransInfoType()
    {
        return "CREATE TYPE ONEX.TRANSINFOTYPE AS TABLE (" +
        "TRANS INT, REFDATE DATETIME, REFNUMBER VARCHAR(20), ORDDATE DATETIME, ORDNUMBER VARCHAR(20), ORIDATE DATETIME, " +
        "ORINUMBER VARCHAR(20), OINVDATE DATETIME, OINVNUMBER VARCHAR(20), EXPECTED DATETIME, COMMISSION DECIMAL(18,4), CHEQUE VARCHAR(20), " +
        "BANK VARCHAR(100), CSESSION INT, POINTS DECIMAL(18,4), REDEEMED DECIMAL(18,4), ECOM VARCHAR(20), PORT VARCHAR(10), BILLDATE DATETIME, " +
        "BILLNUMBER VARCHAR(20), IMPORTPERMIT VARCHAR(20), MANUALDISCOUNT CHAR(1), DISCOUNT DECIMAL(18,4), ADDRESSA VARCHAR(100), ADDRESSB VARCHAR(100), " +
        "CITY VARCHAR(100), STATENAME VARCHAR(50), PIN VARCHAR(10), PHONE VARCHAR(50), LICENCEA VARCHAR(50), LICENCEB VARCHAR(50), PAN VARCHAR(20), " +
        "DESPATCH INT, DELIVERY DATETIME, SHIPNAME VARCHAR(100), SHIPTIN VARCHAR(20), SHIPADDRESSA VARCHAR(100), SHIPADDRESSB VARCHAR(100), SHIPCITY VARCHAR(100), " +
        "SHIPSTATE INT, SHIPSTATENAME VARCHAR(100), SHIPCOUNTRY INT, SHIPPIN VARCHAR(10), SHIPPHONE VARCHAR(50), SHIPMETHOD INT, TRANSPORTER INT, DISTANCE INT, " +
        "WEIGHT DECIMAL(18,4), VEHICLE VARCHAR(20), TRANSDOC VARCHAR(20), TRANSDATE DATETIME, EWAY VARCHAR(20), EWAYINOUT INT, VEHICLETYPE INT, EWAYCANCELREASON INT, " +
        "PAYMENTTERM VARCHAR(100), NARRATION VARCHAR(200))";
    }

    /// <summary>
    /// Three-column link between a BILL and a PAYMENT, with the AMOUNT applied.
    /// </summary>
    public static string BillType()
    {
        return "CREATE TYPE ONEX.BILLTYPE AS TABLE (BILL INT, PAYMENT INT, AMOUNT DECIMAL(18,4)); ";
    }

    /// <summary>
    /// Header shape for finance documents. It repeats many ONEX.TRANSTYPE columns and adds payment
    /// mode, cheque, bank, advance and transfer fields.
    /// </summary>
    public static string FinHeadType()
    {
        return "CREATE TYPE ONEX.FINHEADTYPE AS TABLE (" +
        "TRANS INT, GOODSINOUT CHAR(1), DOCNAME INT, BILL CHAR(1), CREDITPERIOD INT, PRIORPERIOD DECIMAL(18,4), PRINTFORM INT, " +
        "TOPRINT CHAR(1), LOCKED CHAR(1), SUPPLYTYPE INT, ACCOUNT INT, PEOPLE INT, EXCHANGE DECIMAL(18,6), TAXADJUSTMENT INT, TAXRULE INT, EXCHANGEPL CHAR(1), " +
        "APPROPRIATION CHAR(1), ADVANCE CHAR(1), ADVANCETYPE CHAR(1), STATE INT, COUNTRY INT, AMOUNT DECIMAL(18,4), BILLTO INT, DESCRIPTION VARCHAR(50), PAYMODE INT, " +
        "CHEQUE VARCHAR(20), BANK VARCHAR(100), CSESSION INT, ADDRESSA VARCHAR(100), ADDRESSB VARCHAR(100), CITY VARCHAR(100), STATENAME VARCHAR(50), PIN VARCHAR(10), " +
        "PHONE VARCHAR(50), TIN VARCHAR(20), TRANSFER CHAR(1), PAN VARCHAR(20), NARRATION VARCHAR(200), WORKORDER INT, PROJECT INT)";
    }

    /// <summary>
    /// Rows of an HSN reference, a one-character GS code, the taxable amount, a main tax reference
    /// and three cess amounts.
    /// </summary>
    public static string AdvanceType()
    {
        return "CREATE TYPE ONEX.ADVANCETYPE AS TABLE (HSN INT, GS CHAR(1), TAXABLE DECIMAL(18,4), MAINTAX INT, CESS DECIMAL(18,4), SPLCESS DECIMAL(18,4), NONADVOLCESS DECIMAL(18,4)); ";
    }

    /// <summary>
    /// Input for ONEX.CREATEINDEXES. Each row names a table in schema ONEX, a column list for the
    /// index key and an optional list of included columns. Both texts are placed into CREATE INDEX
    /// statements unchanged, so they must already be valid column lists.
    /// </summary>
    public static string IndexType()
    {
        return "CREATE TYPE ONEX.INDEXTYPE AS TABLE (TABLENAME NVARCHAR(50), COLNAMES NVARCHAR(200), INCNAMES NVARCHAR(200)); ";
    }

    /// <summary>
    /// Returns, but does not run, a guarded DROP TABLE for one report table. A function cannot
    /// execute dynamic SQL, so ONEX.DROPREPORTS runs the returned text with sp_executesql.
    /// </summary>
    public static string DropReportSql()
    {
        // The table name is ONEX.REPORT followed by the suffix letter and the ID's digits. Suffix
        // 'A' with ID 7 gives ONEX.REPORTA7 and the text IF OBJECT_ID(N'ONEX.REPORTA7', 'U') IS
        // NOT NULL DROP TABLE ONEX.REPORTA7. The doubled quotes in the T-SQL literal become the
        // single quotes of the generated statement.
        return
            "CREATE FUNCTION ONEX.DROPREPORTSQL(@SUFFIX NVARCHAR(1), @ID INT) RETURNS NVARCHAR(500) AS " +
            "BEGIN " +
            "  DECLARE @SQL NVARCHAR(500); " +
            "  DECLARE @TABLE NVARCHAR(20); " +

            "  SELECT @TABLE = N'ONEX.REPORT' + @SUFFIX + LTRIM(RTRIM(STR(@ID))); " +
            "  SET @SQL = N'IF OBJECT_ID(N''' + @TABLE + N''', ''U'') IS NOT NULL DROP TABLE ' + @TABLE; " +

            "  RETURN @SQL; " +
            "END; ";
    }

    /// <summary>
    /// Drops the report tables for every operator ID from 1 up to the highest ID in ONEX.OPERATOR,
    /// five tables per ID with suffixes A to E. IDs with no operator row are tried too, and the
    /// guard in each generated statement skips tables that do not exist.
    /// </summary>
    public static string DropReports()
    {
        // When ONEX.OPERATOR is empty, MAX(ID) is NULL, so @ID < NULL is not true and the loop
        // runs zero times. With a highest ID of 3, the loop runs for 1, 2 and 3 and issues fifteen
        // guarded drops.
        return
            "CREATE PROCEDURE ONEX.DROPREPORTS AS " +
            "SET NOCOUNT ON; " +
            "DECLARE @ID INT; " +
            "DECLARE @MAXID INT; " +
            "DECLARE @SQL NVARCHAR(500); " +

            "SELECT @MAXID = MAX(ID) FROM ONEX.OPERATOR; " +

            "SET @ID = 0; " +
            "WHILE @ID < @MAXID " +
            "BEGIN " +
            "  SET @ID = @ID + 1; " +

            "  SELECT @SQL = ONEX.DROPREPORTSQL('A', @ID); " +
            "  EXECUTE sp_executesql @SQL; " +

            "  SELECT @SQL = ONEX.DROPREPORTSQL('B', @ID); " +
            "  EXECUTE sp_executesql @SQL; " +

            "  SELECT @SQL = ONEX.DROPREPORTSQL('C', @ID); " +
            "  EXECUTE sp_executesql @SQL; " +

            "  SELECT @SQL = ONEX.DROPREPORTSQL('D', @ID); " +
            "  EXECUTE sp_executesql @SQL; " +

            "  SELECT @SQL = ONEX.DROPREPORTSQL('E', @ID); " +
            "  EXECUTE sp_executesql @SQL; " +
            "END; " +

            "RETURN; ";
    }

    public static string CreateIndexes()
    {
        // Tables are numbered by name with ROW_NUMBER so the WHILE loop can fetch them by SNO.
        // Within a table, rows are numbered in COLNAMES order, and that number becomes the word in
        // the index name. Example: rows (ITEM, 'CODE', '') and (ITEM, 'NAME', 'CODE') produce
        // CREATE INDEX ONEX_ITEM_One_X ON ONEX.ITEM (CODE); and CREATE INDEX ONEX_ITEM_Two_X ON
        // ONEX.ITEM (NAME) INCLUDE (CODE);. An empty, blank or NULL INCNAMES adds no INCLUDE,
        // since its trimmed length is 0 or NULL.
        return
            "CREATE PROCEDURE ONEX.CREATEINDEXES (@OPERATOR INT, @SESSION INT, @INDEXES ONEX.INDEXTYPE READONLY) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @COUNT INT; " +
            "DECLARE @COUNTER INT; " +
            "DECLARE @ICOUNT INT; " +
            "DECLARE @ICOUNTER INT; " +
            "DECLARE @TCOUNT INT; " +
            "DECLARE @TCOUNTER INT; " +
            "DECLARE @TABLENAME NVARCHAR(50); " +
            "DECLARE @INDEXNAME NVARCHAR(100); " +
            "DECLARE @SQL NVARCHAR(500); " +
            "DECLARE @COLNAMES NVARCHAR(200); " +
            "DECLARE @INCNAMES NVARCHAR(200);" +
            "DECLARE @TABLES TABLE (SNO INT, TABLENAME NVARCHAR(50)); " +
            "DECLARE @TABLEINDEXES TABLE (SNO INT, COLNAMES NVARCHAR(200), INCNAMES NVARCHAR(200)); " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  EXEC ONEX.DROPREPORTS; " +

            "  INSERT INTO @TABLES SELECT ROW_NUMBER() OVER(ORDER BY I.TABLENAME), I.TABLENAME FROM " +
            "  (SELECT DISTINCT TABLENAME FROM @INDEXES) AS I; " +

            "  SELECT @TCOUNT = COUNT(*) FROM @TABLES; " +
            "  SET @TCOUNTER = 0; " +
            "  WHILE @TCOUNTER < @TCOUNT " +
            "  BEGIN " +
            "    SET @TCOUNTER = @TCOUNTER + 1; " +
            "    SELECT @TABLENAME = TABLENAME FROM @TABLES WHERE SNO = @TCOUNTER; " +

            "    SET @COUNTER = 0; " +
            "    WHILE @COUNTER < 10 " +
            "    BEGIN " +
            "      SET @COUNTER = @COUNTER + 1; " +
            "      SET @INDEXNAME = N'ONEX_' + @TABLENAME + N'_' + CAST(ONEX.NUMBERSTRING(@COUNTER) AS NVARCHAR(10)) + N'_X'; " +
            "      SET @SQL = N'IF EXISTS (SELECT NAME FROM SYS.INDEXES WHERE NAME = N'''; " +
            "      SET @SQL = @SQL + @INDEXNAME; " +
            "      SET @SQL = @SQL + N'''' ; " +
            "      SET @SQL = @SQL + N') DROP INDEX ' + @INDEXNAME + N' ON ONEX.' + @TABLENAME + N';'; " +
            "      EXECUTE sp_executesql @SQL; " +
            "    END; " +

            "    DELETE FROM @TABLEINDEXES; " +
            "    INSERT INTO @TABLEINDEXES SELECT ROW_NUMBER() OVER(ORDER BY I.COLNAMES), I.COLNAMES, I.INCNAMES FROM " +
            "    (SELECT COLNAMES, INCNAMES FROM @INDEXES WHERE TABLENAME = @TABLENAME) AS I; " +
            "    SELECT @ICOUNT = COUNT(*) FROM @TABLEINDEXES; " +
            "    SET @ICOUNTER = 0; " +
            "    WHILE @ICOUNTER < @ICOUNT " +
            "    BEGIN " +
            "      SET @ICOUNTER = @ICOUNTER + 1; " +
            "      SET @INDEXNAME = N'ONEX_' + @TABLENAME + N'_' + CAST(ONEX.NUMBERSTRING(@ICOUNTER) AS NVARCHAR(10)) + N'_X'; " +
            "      SELECT @COLNAMES = COLNAMES, @INCNAMES = INCNAMES FROM @TABLEINDEXES WHERE SNO = @ICOUNTER; " +
            "      SET @SQL = N'CREATE INDEX ' + @INDEXNAME + N' ON ONEX.' + @TABLENAME + N' (' + @COLNAMES + N')'; " +
            "      IF LEN(LTRIM(RTRIM(@INCNAMES))) > 0" +
            "        BEGIN" +
            "        SET @SQL = @SQL + N' INCLUDE (' + LTRIM(RTRIM(@INCNAMES)) + N')'; " +
            "        END;" +
            "      SET @SQL = @SQL + N';'; " +
            "      EXECUTE sp_executesql @SQL; " +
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
    /// Midnight on the first day of the given date's calendar year, built from its year part alone.
    /// </summary>
    public static string YearBegin()
    {
        return "CREATE FUNCTION ONEX.YEARBEGIN (@DATE DATETIME) RETURNS DATETIME AS " +
             "BEGIN" +
             "  DECLARE @RETDATE DATETIME = DATETIMEFROMPARTS(DATEPART(YEAR, @DATE), 1, 1, 0, 0, 0, 0); " +
             "  RETURN @RETDATE; " +
             "END; ";
    }

    /// <summary>
    /// Returns the last day of the year at 00:00, not the last moment of that day. A range check
    /// that uses &lt;= this value therefore leaves out later times on that day.
    /// </summary>
    public static string YearEnd()
    {
        return "CREATE FUNCTION ONEX.YEAREND (@DATE DATETIME) RETURNS DATETIME AS " +
             "BEGIN" +
             "  DECLARE @RETDATE DATETIME = DATETIMEFROMPARTS(DATEPART(YEAR, @DATE), 12, 31, 0, 0, 0, 0); " +
             "  RETURN @RETDATE; " +
             "END; ";
    }

    /// <summary>
    /// Quarter number times three, minus two, gives the quarter's first month. Quarter 3 gives
    /// month 7, so any date from July to September maps to midnight on day 1 of July.
    /// </summary>
    public static string QuarterBegin()
    {
        return "CREATE FUNCTION ONEX.QUARTERBEGIN (@DATE DATETIME) RETURNS DATETIME AS " +
               "BEGIN" +
               "  DECLARE @MONTH INT = (DATEPART(QUARTER, @DATE) * 3) - 2; " +
               "  DECLARE @RETDATE DATETIME = DATETIMEFROMPARTS(DATEPART(YEAR, @DATE), @MONTH, 1, 0, 0, 0, 0); " +
               "  RETURN @RETDATE; " +
               "END; ";
    }

    /// <summary>
    /// Quarter times three gives the quarter's last month, and EOMONTH of that month's first day
    /// gives its last day; quarter 1 gives month 3 and then day 31 of March. EOMONTH returns a
    /// DATE, so the DATETIME result sits at midnight.
    /// </summary>
    public static string QuarterEnd()
    {
        return "CREATE FUNCTION ONEX.QUARTEREND (@DATE DATETIME) RETURNS DATETIME AS " +
             "BEGIN" +
             "  DECLARE @MONTH INT = DATEPART(QUARTER, @DATE) * 3; " +
             "  DECLARE @RETDATE DATETIME = EOMONTH(DATETIMEFROMPARTS(DATEPART(YEAR, @DATE), @MONTH, 1, 0, 0, 0, 0)); " +
             "  RETURN @RETDATE; " +
             "END; ";
    }

    /// <summary>
    /// First day of the date's month at midnight, built from its year and month parts.
    /// </summary>
    public static string MonthBegin()
    {
        return "CREATE FUNCTION ONEX.MONTHBEGIN (@DATE DATETIME) RETURNS DATETIME AS " +
             "BEGIN" +
             "  DECLARE @RETDATE DATETIME = DATETIMEFROMPARTS(DATEPART(YEAR, @DATE), DATEPART(MONTH, @DATE), 1, 0, 0, 0, 0); " +
             "  RETURN @RETDATE; " +
             "END; ";
    }

    public static string FinYearBegin()
    {
        // First tries day 1 of @STARTMONTH in the date's own calendar year, and steps back one
        // year if that lies after @DATE. With @STARTMONTH 4, a February date gives day 1 of April
        // in the previous year, while a May date gives day 1 of April in the same year. With
        // @STARTMONTH 1 the result equals ONEX.YEARBEGIN. A month outside 1 to 12 makes
        // DATETIMEFROMPARTS raise an error.
        return "CREATE FUNCTION ONEX.FINYEARBEGIN (@DATE DATETIME, @STARTMONTH INT) RETURNS DATETIME AS " +
               "BEGIN" +
               "  DECLARE @RETDATE DATETIME = DATETIMEFROMPARTS(DATEPART(YEAR, @DATE), @STARTMONTH, 1, 0, 0, 0, 0); " +
               "  IF @RETDATE > @DATE" +
               "  BEGIN" +
               "    SET @RETDATE = DATETIMEFROMPARTS(DATEPART(YEAR, @DATE) - 1, @STARTMONTH, 1, 0, 0, 0, 0); " +
               "  END;" +
               "  RETURN @RETDATE; " +
               "END; ";
    }

    /// <summary>
    /// Adds one year to ONEX.FINYEARBEGIN's result and steps back one day. A year starting on day 1
    /// of April therefore ends on day 31 of March in the next calendar year, at midnight like
    /// ONEX.YEAREND.
    /// </summary>
    public static string FinYearEnd()
    {
        return "CREATE FUNCTION ONEX.FINYEAREND (@DATE DATETIME, @STARTMONTH INT) RETURNS DATETIME AS " +
               "BEGIN" +
               "  DECLARE @RETDATE DATETIME = ONEX.FINYEARBEGIN(@DATE, @STARTMONTH); " +
               "  SET @RETDATE = DATEADD(YEAR, 1, @RETDATE); " +
               "  SET @RETDATE = DATEADD(DAY, -1, @RETDATE); " +
               "  RETURN @RETDATE; " +
               "END; ";
    }

    /// <summary>
    /// Appends a free-text entry to ONEX.LOG, stamped with local time from ONEX.TOLOCALDATETIME. It
    /// neither validates the session nor opens a transaction, so when ONEX.EXECUTESQL calls it, the
    /// insert belongs to that caller's transaction.
    /// </summary>
    public static string LogMessage()
    {
        // The new identity is captured with OUTPUT INSERTED.ID into a table variable. It then
        // fills SORTID with the zero-padded ID from ONEX.ALPHANUMBER, and DATESORT from
        // ONEX.GETDATESORT of the stored DATE. For ID 42, SORTID becomes 000000000000042, which
        // sorts as text in the same order as the number.
        return "CREATE PROCEDURE ONEX.LOGMESSAGE (@OPERATOR INT, @SESSION INT, @MESSAGE VARCHAR(200)) AS " +
               "SET NOCOUNT ON; " +
               "DECLARE @ID INT; " +
               "DECLARE @T TABLE (ID INT); " +

               "INSERT INTO ONEX.LOG (OPERATOR, SESSION, DATE, MESSAGE) OUTPUT INSERTED.ID INTO @T " +
               "VALUES (@OPERATOR, @SESSION, ONEX.TOLOCALDATETIME(GETDATE()), @MESSAGE); " +
               "SELECT @ID = ID FROM @T; " +

               "UPDATE ONEX.LOG SET SORTID = ONEX.ALPHANUMBER(@ID), DATESORT = ONEX.GETDATESORT(DATE) WHERE ID = @ID; " +

               "RETURN; ";
    }

    /// <summary>
    /// Same logging flow as ONEX.LOGMESSAGE, but it also records the document's type letter, ID,
    /// date and number beside the message.
    /// </summary>
    public static string LogDocumentMessage()
    {
        // @DATE is stored in DOCDATE. DATESORT is still computed from the log's own DATE column,
        // the local time of logging, not from the document date.
        return "CREATE PROCEDURE ONEX.LOGDOCUMENTMESSAGE (@OPERATOR INT, @SESSION INT, @TYPE CHAR(1), @DOCUMENT INT, @DATE DATETIME, @NUMBER VARCHAR(20), " +
               "@MESSAGE VARCHAR(200)) AS " +
               "SET NOCOUNT ON; " +
               "DECLARE @ID INT; " +
               "DECLARE @T TABLE (ID INT); " +

               "INSERT INTO ONEX.LOG (OPERATOR, SESSION, DATE, TYPE, DOCUMENT, DOCDATE, NUMBER, MESSAGE) OUTPUT INSERTED.ID INTO @T " +
               "VALUES (@OPERATOR, @SESSION, ONEX.TOLOCALDATETIME(GETDATE()), @TYPE, @DOCUMENT, @DATE, @NUMBER, @MESSAGE); " +

               "SELECT @ID = ID FROM @T; " +
               "UPDATE ONEX.LOG SET SORTID = ONEX.ALPHANUMBER(@ID), DATESORT = ONEX.GETDATESORT(DATE) WHERE ID = @ID; " +

               "RETURN; ";
    }

    /// <summary>
    /// Guard that most write procedures in this class call first. It returns nothing and signals
    /// failure only by THROW with error 99999 and state 51, which the caller's CATCH turns into a
    /// rollback. It opens no transaction of its own.
    /// </summary>
    public static string ValidateSession()
    {
        // Checks run in this order: the operator must exist; the operator's stored SESSION must
        // equal @CURSESSION; a non-admin is refused while any operator row has SINGLEUSER = 'Y';
        // the session row must exist; and its LOGOUT must still be NULL. A NULL stored SESSION
        // makes the comparison not true, so it does not throw there, but the later lookup by a
        // NULL ID finds no row and throws the expired message. Admins skip the single-user check.
        return
            "CREATE PROCEDURE ONEX.VALIDATESESSION (@OPERATOR INT, @CURSESSION INT) AS " +
            "SET NOCOUNT ON; " +
            "DECLARE @SESSION INT; " +
            "DECLARE @LOGOUT DATETIME; " +
            "DECLARE @ADMIN CHAR(1) = 'N'; " +
            "DECLARE @APIUSER CHAR(1) = 'N'; " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @EMG VARCHAR(200) = 'Current session has expired !' + " +
                "CHAR(10) + CHAR(13) + " +
                "'Can not update data with this session.' + " +
                "CHAR(10) + CHAR(13) + " +
                "'Please exit application and login again to continue.'; " +

            "SELECT @ADMIN = ADMIN, @SESSION = SESSION, @APIUSER = APIUSER FROM ONEX.OPERATOR WHERE ID = @OPERATOR; " +
            "IF @@ROWCOUNT = 0 " +
            "BEGIN " +
            "  THROW @ENO, 'User is not found !', 51; " +
            "END; " +
            "IF @SESSION != @CURSESSION " +
            "BEGIN " +
            "  THROW @ENO, @EMG, 51; " +
            "END; " +
            "IF @ADMIN = 'N' " +
            "BEGIN " +
            "  SELECT @COUNT = COUNT(*) FROM ONEX.OPERATOR WHERE SINGLEUSER = 'Y'; " +
            "  SET @COUNT = COALESCE(@COUNT, 0); " +
            "  IF @COUNT > 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Data is in Single User Mode !\nContact your Data Administrator.', 51; " +
            "  END; " +
            "END; " +
            "SELECT @LOGOUT = LOGOUT FROM ONEX.SESSION WHERE ID = @SESSION; " +
            "IF @@ROWCOUNT = 0 " +
            "BEGIN " +
            "  THROW @ENO, @EMG, 51; " +
            "END; " +
            "IF @LOGOUT IS NOT NULL " +
            "BEGIN " +
            "  THROW @ENO, @EMG, 51; " +
            "END; " +
            "RETURN; ";
    }

    public static string Login()
    {
        // With @FORCED = 'N', a stored SESSION above 0 throws with state 52, the only state 52 in
        // this class. Any other @FORCED value, NULL included, lets the new session replace the old
        // one. Admins get 0 in all six permission outputs and skip the role and single-user
        // checks. A non-admin needs an existing ROLE row, and no operator may have SINGLEUSER =
        // 'Y'. The new session ID, captured through OUTPUT INSERTED.ID, is stored on the operator
        // and returned in @SESSION.
        return "CREATE PROCEDURE ONEX.LOGIN (@USERID VARCHAR(20), @PASSWORD INT, @MACHINE VARCHAR(100), " +
            "@TILL INT, @FORCED VARCHAR(1), @OPERATOR INT OUTPUT, @NAME VARCHAR(30) OUTPUT, @SESSION INT OUTPUT, " +
            "@LOCATION INT OUTPUT, @FINYEAR INT OUTPUT, @ADMIN CHAR OUTPUT, @ACCOUNT INT OUTPUT, @GOODS INT OUTPUT, " +
            "@GROUPS INT OUTPUT, @DOCUMENT INT OUTPUT, @DOCUMENTCRUD INT OUTPUT, @GENERAL INT OUTPUT) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @T TABLE (ID INT); " +

            "DECLARE @ACTIVE CHAR(1); " +
            "DECLARE @APIUSER CHAR(1); " +
            "DECLARE @ROLE INT; " +
            "DECLARE @COUNT INT = 0; " +
            "DECLARE @ENO INT = 99999; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  SELECT @OPERATOR = ID, @NAME = NAME, @ACTIVE = ACTIVE, @APIUSER = APIUSER, " +
            "  @SESSION = SESSION, @ADMIN = ADMIN, @ROLE = ROLE, @LOCATION = LOCATION, @FINYEAR = FINYEAR " +
            "  FROM ONEX.OPERATOR WHERE USERID = @USERID AND PASSWORD = CAST((CAST(@PASSWORD AS BIGINT) + (CAST(ID AS BIGINT) * ID * ID) + " +
            "  DATEPART(DAY, DATE) + DATEPART(MONTH, DATE) + DATEPART(YEAR, DATE) + (CAST(ID AS BIGINT) * 3687)) % 2147483648 AS INT); " +

            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid User ID or Password !', 51; " +
            "  END; " +
            "  IF @ACTIVE = 'N' " +
            "  BEGIN " +
            "    THROW @ENO, 'Access denied !', 51; " +
            "  END; " +
            "  IF @FORCED = 'N' " +
            "  BEGIN " +
            "    IF @SESSION > 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'You already have an active session !', 52; " +
            "    END; " +
            "  END; " +
            "  IF @ADMIN = 'N' " +
            "  BEGIN " +
            "    SELECT @ACCOUNT = ACCOUNT, @GOODS = GOODS, @GROUPS = GROUPS, @DOCUMENT = DOCUMENT, @DOCUMENTCRUD = DOCUMENTCRUD, @GENERAL = GENERAL " +
            "    FROM ONEX.ROLE WHERE ID = @ROLE; " +
            "    IF @@ROWCOUNT = 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Invalid role !', 51; " +
            "    END; " +
            "    SELECT @COUNT = COUNT(*) FROM ONEX.OPERATOR WHERE SINGLEUSER = 'Y'; " +
            "    SET @COUNT = COALESCE(@COUNT, 0); " +
            "    IF @COUNT > 0 " +
            "    BEGIN " +
            "      THROW @ENO, 'Data is in Single User Mode !\nContact your Data Administrator.', 51; " +
            "    END; " +
            "  END; " +
            "  ELSE " +
            "  BEGIN " +
            "    SET @ACCOUNT = 0; " +
            "    SET @GOODS = 0; " +
            "    SET @GROUPS = 0; " +
            "    SET @DOCUMENT = 0; " +
            "    SET @DOCUMENTCRUD = 0; " +
            "    SET @GENERAL = 0; " +
            "  END; " +

            "  INSERT INTO ONEX.SESSION (OPERATOR, LOGIN, MACHINE, TILL) OUTPUT INSERTED.ID INTO @T VALUES " +
            "  (@OPERATOR, ONEX.TOLOCALDATETIME(GETDATE()), @MACHINE, @TILL); " +
            "  SELECT @SESSION = ID FROM @T; " +

            "  UPDATE ONEX.SESSION SET DATESORT = ONEX.GETDATESORT(LOGIN) WHERE ID = @SESSION; " +
            "  UPDATE ONEX.OPERATOR SET SESSION = @SESSION WHERE ID = @OPERATOR; " +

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
    /// Closes a session by stamping its LOGOUT with local time. It then clears the owning
    /// operator's SESSION and releases every ONEX.TILL row assigned to that operator.
    /// </summary>
    public static string LogOut()
    {
        // Throws and rolls back if the session row does not exist, or if the operator no longer
        // holds this session as current. In that case the LOGOUT stamp written first is undone, so
        // an older session cannot clear a newer login. It takes only @SESSION and does not call
        // ONEX.VALIDATESESSION.
        return
            "CREATE PROCEDURE ONEX.LOGOUT (@SESSION INT) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @OPERATOR INT; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @EMG VARCHAR(100) = 'Could not logout properly !'; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +

            "  UPDATE ONEX.SESSION SET LOGOUT = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @SESSION; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @EMG, 51; " +
            "  END; " +
            "  SELECT @OPERATOR = OPERATOR FROM ONEX.SESSION WHERE ID = @SESSION; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @EMG, 51; " +
            "  END; " +
            "  IF NOT EXISTS (SELECT ID FROM ONEX.OPERATOR WHERE SESSION = @SESSION AND ID = @OPERATOR) " +
            "  BEGIN " +
            "    THROW @ENO, @EMG, 51; " +
            "  END; " +
            "  UPDATE ONEX.OPERATOR SET SESSION = 0 WHERE ID = @OPERATOR; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @EMG, 51; " +
            "  END; " +
            "  UPDATE ONEX.TILL SET OPERATOR = 0 WHERE OPERATOR = @OPERATOR; " +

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
    /// Unlike ONEX.LOGOUT, this stamps LOGOUT on the given session and sets the given operator's
    /// SESSION to 0 without checking that either row exists or that the two belong together.
    /// Matching zero rows is not treated as an error.
    /// </summary>
    public static string ForceLogOut()
    {
        return "CREATE PROCEDURE ONEX.FORCELOGOUT (@OPERATOR INT, @SESSION INT) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  UPDATE ONEX.SESSION SET LOGOUT = ONEX.TOLOCALDATETIME(GETDATE()) WHERE ID = @SESSION; " +
            "  UPDATE ONEX.OPERATOR SET SESSION = 0 WHERE ID = @OPERATOR; " +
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
    /// Sets, clears or resets single-user mode, which ONEX.VALIDATESESSION and ONEX.LOGIN enforce
    /// for non-admins by looking for any operator row with SINGLEUSER = 'Y'. The session is
    /// validated first, and an operator whose ADMIN is 'N' is refused with 'Access denied !'.
    /// </summary>
    public static string ExclusiveMode()
    {
        // With @SET = 'Y' and @MODE = 'Y', every other non-API operator loses its session and
        // every other open non-API session is stamped closed; then SINGLEUSER is set to @MODE on
        // all operator rows. @SET = 'Y' with @MODE = 'N' only writes 'N'. With any other @SET,
        // @COUNT returns how many rows are not 'Y', and if any exist all rows are reset to 'N'.
        // Rows whose SINGLEUSER is NULL are not counted by the != test.
        return "CREATE PROCEDURE ONEX.EXCLUSIVEMODE (@OPERATOR INT, @SESSION INT, @SET CHAR(1), @MODE CHAR(1), @COUNT INT OUTPUT) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ADMIN CHAR(1); " +
            "DECLARE @ENO INT = 99999; " +

            "SET @COUNT = 0; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  SELECT @ADMIN = ADMIN FROM ONEX.OPERATOR WHERE ID = @OPERATOR; " +
            "  IF @ADMIN != 'Y' " +
            "  BEGIN " +
            "    THROW @ENO, 'Access denied !', 51; " +
            "  END; " +
             "  IF @SET = 'Y' " +
             "  BEGIN " +
             "    IF @MODE = 'Y' " +
             "    BEGIN " +
             "      UPDATE ONEX.OPERATOR SET SESSION = 0 WHERE ID != @OPERATOR AND APIUSER = 'N'; " +
             "      UPDATE ONEX.SESSION SET LOGOUT = ONEX.TOLOCALDATETIME(GETDATE()) WHERE LOGOUT IS NULL AND ID != @SESSION AND APIUSER = 'N'; " +
             "    END; " +
             "    UPDATE ONEX.OPERATOR SET SINGLEUSER = @MODE; " +
             "  END; " +
             "  ELSE " +
             "  BEGIN " +
             "    SELECT @COUNT = COUNT(*) FROM ONEX.OPERATOR WHERE SINGLEUSER != 'Y'; " +
             "    SET @COUNT = COALESCE(@COUNT, 0); " +
             "    IF @COUNT > 0 " +
             "    BEGIN " +
             "      UPDATE ONEX.OPERATOR SET SINGLEUSER = 'N'; " +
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

    public static string FinancialYear()
    {
        // An empty ONEX.FINYEAR leaves @FINYEAROUT NULL and throws 'No Financial Years !'. The
        // overall span takes STARTDATE from the lowest ID and ENDDATE from the highest ID, so it
        // is right only when IDs ascend with the dates. For a positive input the dates are read
        // twice, and the second read gives the same values.
        return "CREATE PROCEDURE ONEX.GETFINYEAR (@FINYEARIN INT, @FINYEAROUT INT OUTPUT, @STARTDATE DATETIME OUTPUT, @ENDDATE DATETIME OUTPUT, " +
            "@STARTALLDATE DATETIME OUTPUT, @ENDALLDATE DATETIME OUTPUT) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +

            "DECLARE @MINYEAR INT; " +
            "DECLARE @MAXYEAR INT; " +
            "DECLARE @ENO INT = 99999; " +

            "IF @FINYEARIN > 0 " +
            "BEGIN " +
            "  SELECT @STARTDATE = STARTDATE, @ENDDATE = ENDDATE FROM ONEX.FINYEAR WHERE ID = @FINYEARIN; " +
            "  IF @@ROWCOUNT > 0 " +
            "  BEGIN " +
            "    SET @FINYEAROUT = @FINYEARIN; " +
            "  END; " +
            "  ELSE " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid Financial Year !', 51; " +
            "  END; " +
            "END; " +
            "ELSE " +
            "BEGIN " +
            "  SELECT @FINYEAROUT = MAX(ID) FROM ONEX.FINYEAR; " +
            "END; " +

            "IF @FINYEAROUT IS NOT NULL " +
            "BEGIN " +
            "  SELECT @STARTDATE = STARTDATE, @ENDDATE = ENDDATE FROM ONEX.FINYEAR WHERE ID = @FINYEAROUT; " +
            "END; " +
            "ELSE " +
            "BEGIN " +
            "  THROW @ENO, 'No Financial Years !', 51; " +
            "END; " +

            "SELECT @MINYEAR = MIN(ID), @MAXYEAR = MAX(ID) FROM ONEX.FINYEAR; " +
            "SELECT @STARTALLDATE = STARTDATE FROM ONEX.FINYEAR WHERE ID = @MINYEAR; " +
            "SELECT @ENDALLDATE = ENDDATE FROM ONEX.FINYEAR WHERE ID = @MAXYEAR; " +

            "RETURN;";
    }

    public static string AlphaDigit()
    {
        // SUBSTRING past the end of @LETTERS returns an empty string. From @NUMBER 650 on, where
        // @NUMBER / 25 reaches 26, the first letter is empty and the CHAR(2) result is
        // space-padded.
        return
            "CREATE FUNCTION ONEX.ALPHADIGIT (@NUMBER INT) RETURNS CHAR(2) AS " +
            "BEGIN " +
            "  DECLARE @LEFT INT = 0; " +
            "  DECLARE @RIGHT INT = 0; " +
            "  DECLARE @ALPHADIGIT CHAR(2); " +

            "  DECLARE @LETTERS CHAR(26) = 'ABCDEFGHIJKLMNOPQRSTUVWXYZ'; " +

            "  SET @LEFT = (@NUMBER / 25) + 1; " +
            "  SET @RIGHT = (@NUMBER % 25) + 1; " +
            "  SET @ALPHADIGIT = SUBSTRING(@LETTERS, @LEFT, 1) + SUBSTRING(@LETTERS, @RIGHT, 1); " +
            "  RETURN @ALPHADIGIT; " +
            "END; ";
    }

    /// <summary>
    /// Left-pads the number's digits with zeros to 15 characters, so text order matches numeric
    /// order for non-negative values. ONEX.LOGMESSAGE and ONEX.LOGDOCUMENTMESSAGE store this as
    /// SORTID.
    /// </summary>
    public static string AlphaNumber()
    {
        // 42 becomes 000000000000042. A negative number keeps its minus sign after the zeros, so
        // -5 becomes 0000000000000-5.
        return
            "CREATE FUNCTION ONEX.ALPHANUMBER (@NUMBER INT) RETURNS VARCHAR(15) AS " +
            "BEGIN " +
            "  DECLARE @STRING VARCHAR(15); " +
            "  SET @STRING = LTRIM(RTRIM(STR(@NUMBER))); " +
            "  SET @STRING = REPLICATE('0', 15 - LEN(@STRING)) + @STRING; " +
            "  RETURN @STRING; " +
            "END; ";
    }

    /// <summary>
    /// Style 102 formats the date as yyyy.mm.dd, ten characters that sort in date order and carry
    /// no time. A NULL date gives an empty string through COALESCE.
    /// </summary>
    public static string GetDateSort()
    {
        return "CREATE FUNCTION ONEX.GETDATESORT (@DATE DATETIME) RETURNS VARCHAR(10) AS " +
            "BEGIN" +
           "  DECLARE @SORT VARCHAR(10) = CONVERT(VARCHAR(10), @DATE, 102); " +
           "  SET @SORT = COALESCE(@SORT, ''); " +
           "  RETURN @SORT; " +
           "END;";
    }

    public static string SaveGridColumns()
    {
        // If several ONEX.GRIDCOLUMN rows share the grid name, the update writes all of them and
        // no insert happens.
        return
            "CREATE PROCEDURE ONEX.SAVEGRIDCOLUMNS (@OPERATOR INT, @SESSION INT, @GRIDNAME VARCHAR(100), @COLUMNORDER VARCHAR(50)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.GRIDCOLUMN SET COLUMNORDER = @COLUMNORDER WHERE GRIDNAME = @GRIDNAME; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.GRIDCOLUMN (GRIDNAME, COLUMNORDER) VALUES (@GRIDNAME, @COLUMNORDER); " +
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
    /// Saves a grid's print layout (caption, subcaption, selected columns) in ONEX.PRINTCOLUMN, and
    /// four page settings in ONEX.SETTING. Font sizes and the page margin are stored as type 'M'
    /// decimals, and lines per page as a type 'I' integer.
    /// </summary>
    public static string SavePrintColumns()
    {
        return
            "CREATE PROCEDURE ONEX.SAVEPRINTCOLUMNS (@OPERATOR INT, @SESSION INT, @GRIDNAME VARCHAR(100), " +
            "@CAPTION VARCHAR(100), @SUBCAPTION VARCHAR(100), @SELCOLS VARCHAR(1000), @CAPTIONFONTSIZE DECIMAL(18,4), " +
            "@BODYFONTSIZE DECIMAL(18,4), @LINESPERPAGE INT, @PAGEMARGIN DECIMAL(18,4)) AS " +

            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.PRINTCOLUMN SET CAPTION = @CAPTION, SUBCAPTION = @SUBCAPTION, SELCOLS = @SELCOLS WHERE GRIDNAME = @GRIDNAME; " +
            "  IF @@ROWCOUNT =  0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.PRINTCOLUMN (GRIDNAME, CAPTION, SUBCAPTION, SELCOLS) VALUES (@GRIDNAME, @CAPTION, @SUBCAPTION, @SELCOLS); " +
            "  END; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CaptionFontSize') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('CaptionFontSize', 'M', 11); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET DECIMALVALUE = @CAPTIONFONTSIZE WHERE PROPERTY = 'CaptionFontSize'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'BodyFontSize') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('BodyFontSize', 'M', 11); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET DECIMALVALUE = @BODYFONTSIZE WHERE PROPERTY = 'BodyFontSize'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'LinesPerPage') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('LinesPerPage', 'I', 72); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET INTEGERVALUE = @LINESPERPAGE WHERE PROPERTY = 'LinesPerPage'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'PageMargin') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('PageMargin', 'M', 1); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET DECIMALVALUE = @PAGEMARGIN WHERE PROPERTY = 'PageMargin'; " +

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
    /// Table type for ID and code rows with an account, a type letter, inward and outward flags and
    /// a rate. GetParamsTable builds the matching DataTable.
    /// </summary>
    public static string ParamsTableType()
    {
        return "CREATE TYPE ONEX.PARAMSTABLE AS TABLE (ID INT, CODE VARCHAR(50), ACCOUNT INT, TYPE CHAR(1), INWARDS CHAR(1), OUTWARDS CHAR(1), RATE DECIMAL(18,4))";
    }

    /// <summary>
    /// Builds an empty DataTable with ONEX.PARAMSTABLE's seven columns in the same order, using
    /// string for the CHAR and VARCHAR columns. Keep the two in step, because a DataTable sent as a
    /// table-valued parameter is matched to the type by column position.
    /// </summary>
    public static DataTable GetParamsTable()
    {
        DataTable Table = new();

        // Each column is added right after it is created, so the order of these Add calls sets the
        // ordinals that must line up with ONEX.PARAMSTABLE.
        DataColumn Column = new("ID", typeof(int));
        Table.Columns.Add(Column);
        Column = new DataColumn("CODE", typeof(string));
        Table.Columns.Add(Column);
        Column = new DataColumn("ACCOUNT", typeof(int));
        Table.Columns.Add(Column);
        Column = new DataColumn("TYPE", typeof(string));
        Table.Columns.Add(Column);
        Column = new DataColumn("INWARDS", typeof(string));
        Table.Columns.Add(Column);
        Column = new DataColumn("OUTWARDS", typeof(string));
        Table.Columns.Add(Column);
        Column = new DataColumn("RATE", typeof(decimal));
        Table.Columns.Add(Column);

        // A new, empty table is returned on each call.
        return Table;
    }

    public static string ExecuteSQL()
    {
        // @SQL holds up to 1500 characters and runs with no parameters of its own, so any values
        // must already be written into the text. LEN ignores trailing spaces, so a message made
        // only of spaces counts as empty and is not logged.
        return "CREATE PROCEDURE ONEX.EXECUTESQL (@OPERATOR INT, @SESSION INT, @SQL NVARCHAR(1500), @MESSAGE VARCHAR(200)) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

            "  EXECUTE sp_executesql @SQL; " +
            "  SET @MESSAGE = COALESCE(@MESSAGE, ''); " +
            "  IF LEN(@MESSAGE) > 0 " +
            "  BEGIN" +
            "    EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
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
    /// Sets the copy count in the 'Copies' setting and the names of print copies 1 to 4. Unlike the
    /// settings procedures that insert absent rows, this one needs every row to exist already. An
    /// absent 'Copies' setting or PRINTCOPY row throws, and the rollback also undoes the earlier
    /// updates.
    /// </summary>
    public static string UpdatePrintCopy()
    {
        return "CREATE PROCEDURE ONEX.UPDATEPRINTCOPY (@OPERATOR INT, @SESSION INT, @COPIES INT, @COPYA VARCHAR(50), @COPYB VARCHAR(50), @COPYC VARCHAR(50), @COPYD VARCHAR(50)) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200) = 'Invoice Copy Name is not available now !'; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

            "  UPDATE ONEX.SETTING SET INTEGERVALUE = @COPIES WHERE PROPERTY = 'Copies'; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, 'Invalid Settings !', 51; " +
            "  END; " +

            "  UPDATE ONEX.PRINTCOPY SET NAME = @COPYA WHERE ID = 1; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +

            "  UPDATE ONEX.PRINTCOPY SET NAME = @COPYB WHERE ID = 2; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +

            "  UPDATE ONEX.PRINTCOPY SET NAME = @COPYC WHERE ID = 3; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    THROW @ENO, @ERROR, 51; " +
            "  END; " +

            "  UPDATE ONEX.PRINTCOPY SET NAME = @COPYD WHERE ID = 4; " +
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

    public static string NewEditUser()
    {
        // User type 'S' needs a non-zero @SALESMAN; for any other type the salesman is forced to
        // 0. The duplicate checks on USERID, a non-empty PIN and the salesman are bare SELECTs,
        // and SET NOCOUNT ON does not suppress result sets, so their rows also reach the caller. A
        // NULL @PIN has a NULL length and skips the PIN check. With @USERS 5, six active rows
        // after the write throw 'Only 5 active user(s)...' and roll everything back; @USERS 0
        // skips this limit.
        return "CREATE PROCEDURE ONEX.NEWEDITUSER " +
            "(@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @USERID VARCHAR(20), @PASSWORD INT, @ROLE INT, @LOCATION INT, " +
            "@FINYEAR INT, @ACTIVE CHAR(1), @ONLINE CHAR(1), @PRICE CHAR(1), @DISCOUNT CHAR(1), @USERTYPE CHAR(1), @SALESMAN INT, " +
            "@APIUSER CHAR(1), @USERS INT, @POS CHAR(1), @PIN VARCHAR(30), @ACCOUNT INT, @NID INT OUTPUT) " +
           "AS " +
           "SET NOCOUNT ON; " +
           "SET XACT_ABORT ON; " +

           "DECLARE @T TABLE (ID INT); " +
           "DECLARE @UID INT; " +
           "DECLARE @DATE DATETIME; " +
           "DECLARE @APISESSION INT = 0; " +
           "DECLARE @UCOUNT INT = 0; " +
           "DECLARE @ENO INT = 99999; " +
           "DECLARE @ERROR VARCHAR(200); " +

           "SET @NID = 0; " +

           "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
           "BEGIN TRY " +
           "  BEGIN TRANSACTION; " +
           "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

           "  IF @USERTYPE = 'S' " +
           "  BEGIN " +
           "    IF @SALESMAN = 0 " +
           "    BEGIN " +
           "      SET @ERROR = 'Salesman is not selected !'; " +
           "      THROW @ENO, @ERROR, 51; " +
           "    END; " +
           "  END; " +
           "  ELSE " +
           "  BEGIN " +
           "    SET @SALESMAN = 0; " +
           "  END; " +
           "  IF @ID = 0 " +
           "  BEGIN " +
           "    SET @DATE = GETDATE(); " +

           "    SELECT ID FROM ONEX.OPERATOR WHERE USERID = @USERID; " +
           "    IF @@ROWCOUNT > 0 " +
           "    BEGIN " +
           "      SET @ERROR = @USERID + CHAR(13) + CHAR(10) + 'already exists !'; " +
           "      THROW @ENO, @ERROR, 51; " +
           "    END; " +
           "    IF LEN(@PIN) > 0 " +
           "    BEGIN " +
           "      SELECT ID FROM ONEX.OPERATOR WHERE PIN = @PIN; " +
           "      IF @@ROWCOUNT > 0 " +
           "      BEGIN " +
           "        SET @ERROR = @PIN + CHAR(13) + CHAR(10) + 'already exists !'; " +
           "        THROW @ENO, @ERROR, 51; " +
           "      END; " +
           "    END; " +
            "    IF @SALESMAN > 0 " +
            "    BEGIN " +
            "      SELECT ID FROM ONEX.OPERATOR WHERE SALESMAN = @SALESMAN; " +
            "      IF @@ROWCOUNT != 0" +
            "      BEGIN " +
            "        SET @ERROR = 'Another User is linked to the selected Salesman !'; " +
            "        THROW @ENO, @ERROR, 51; " +
            "      END; " +
            "    END; " +

           "    INSERT INTO ONEX.OPERATOR (NAME, USERID, ROLE, LOCATION, FINYEAR, DATE, ACTIVE, ONLINE, PRICE, DISCOUNT, " +
           "    USERTYPE, SALESMAN, APIUSER, POSMANAGER, PIN, ACCOUNT) " +
           "    OUTPUT INSERTED.ID INTO @T VALUES " +
           "    (@NAME, @USERID, @ROLE, @LOCATION, @FINYEAR, @DATE, @ACTIVE, @ONLINE, @PRICE, @DISCOUNT, " +
           "    @USERTYPE, @SALESMAN, @APIUSER, @POS, @PIN, @ACCOUNT); " +

           "    SELECT @NID = ID FROM @T; " +
           "    SET @UID = @NID; " +
           "  END; " +
           "  ELSE " +
           "  BEGIN " +
           "    SELECT ID FROM ONEX.OPERATOR WHERE USERID = @USERID AND ID != @ID; " +
           "    IF @@ROWCOUNT > 0 " +
           "    BEGIN " +
           "      SET @ERROR = @USERID + CHAR(13) + CHAR(10) + 'already exists !'; " +
           "      THROW @ENO, @ERROR, 51; " +
           "    END; " +
           "    IF LEN(@PIN) > 0 " +
           "    BEGIN " +
           "      SELECT ID FROM ONEX.OPERATOR WHERE PIN = @PIN AND ID != @ID; " +
           "      IF @@ROWCOUNT > 0 " +
           "      BEGIN " +
           "        SET @ERROR = @PIN + CHAR(13) + CHAR(10) + 'already exists !'; " +
           "        THROW @ENO, @ERROR, 51; " +
           "      END; " +
           "    END; " +

           "    SELECT @APISESSION = SESSION, @DATE = DATE FROM ONEX.OPERATOR WHERE ID = @ID; " +
           "    IF @@ROWCOUNT = 0 " +
           "    BEGIN " +
           "      SET @ERROR = 'User is not available now !'; " +
           "      THROW @ENO, @ERROR, 51; " +
           "    END; " +

           "    IF @SALESMAN > 0 " +
           "    BEGIN " +
           "      SELECT ID FROM ONEX.OPERATOR WHERE SALESMAN = @SALESMAN AND ID != @ID; " +
           "      IF @@ROWCOUNT != 0" +
           "      BEGIN " +
           "        SET @ERROR = 'Another User is linked to the selected Salesman !'; " +
           "        THROW @ENO, @ERROR, 51; " +
           "      END; " +
           "    END; " +

           "    UPDATE ONEX.OPERATOR SET NAME = @NAME, USERID = @USERID, ROLE = @ROLE, LOCATION = @LOCATION, FINYEAR = @FINYEAR, " +
           "    ACTIVE = @ACTIVE, ONLINE = @ONLINE, PRICE = @PRICE, DISCOUNT = @DISCOUNT, " +
           "    USERTYPE = @USERTYPE, SALESMAN = @SALESMAN, APIUSER = @APIUSER, POSMANAGER = @POS, PIN = @PIN, " +
           "    ACCOUNT = @ACCOUNT WHERE ID = @ID; " +

           "    SET @UID = @ID; " +
           "  END; " +

           "  IF @ID = 0 " +
           "  BEGIN " +
           "    SET @PASSWORD = CAST((CAST(@PASSWORD AS BIGINT) + (CAST(@UID AS BIGINT) * @UID * @UID) + DATEPART(DAY, @DATE) + DATEPART(MONTH, @DATE) + DATEPART(YEAR, @DATE) + (CAST(@UID AS BIGINT) * 3687)) % 2147483648 AS INT); " +
           "    UPDATE ONEX.OPERATOR SET PASSWORD = @PASSWORD WHERE ID = @UID; " +
           "  END; " +

           "  /* API User */ " +
           "  IF @APIUSER = 'Y' AND @APISESSION = 0 " +
           "  BEGIN " +
           "    DELETE FROM @T; " +
           "    INSERT INTO ONEX.SESSION (OPERATOR, LOGIN, MACHINE, TILL, APIUSER) OUTPUT INSERTED.ID INTO @T VALUES " +
           "    (@UID, @DATE, 'POS/API', 9999, @APIUSER); " +
           "    SELECT @APISESSION = ID FROM @T; " +

           "    UPDATE ONEX.SESSION SET DATESORT = ONEX.GETDATESORT(@DATE) WHERE ID = @APISESSION; " +
           "    UPDATE ONEX.OPERATOR SET SESSION = @APISESSION WHERE ID = @UID; " +
           "  END; " +

           "  IF @USERS > 0 " +
           "  BEGIN " +
           "    SELECT @UCOUNT = COUNT(*) FROM ONEX.OPERATOR WHERE ACTIVE = 'Y'; " +
           "    SET @UCOUNT = COALESCE(@UCOUNT, 0); " +
           "    IF @UCOUNT > @USERS " +
           "    BEGIN" +
           "       SET @ERROR = 'Only ' + LTRIM(RTRIM(STR(@USERS))) + ' active user(s) are allowed.\nCan not add more active users now !'; " +
           "       THROW @ENO, @ERROR, 51; " +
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

    public static string NewEditRole()
    {
        // The six permission values are stored as passed; ONEX.LOGIN later copies them into its
        // OUTPUT parameters for non-admin operators with this role. The name checks are bare
        // SELECTs, so their rows also come back to the caller as result sets.
        return "CREATE PROCEDURE ONEX.NEWEDITROLE " +
           "(@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @ACCOUNT INT, @GOODS INT, @GROUPS INT, @DOCUMENT INT, @DOCUMENTCRUD INT, @GENERAL INT, @NID INT OUTPUT) " +
           "AS " +
           "SET NOCOUNT ON; " +
           "SET XACT_ABORT ON; " +
           "DECLARE @T TABLE (ID INT); " +
           "DECLARE @ENO INT = 99999; " +
           "DECLARE @ERROR VARCHAR(200); " +

           "SET @NID = 0; " +

           "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
           "BEGIN TRY " +
           "  BEGIN TRANSACTION; " +
           "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

           "  IF @ID = 0 " +
           "  BEGIN " +
           "    SELECT ID FROM ONEX.ROLE WHERE NAME = @NAME; " +
           "    IF @@ROWCOUNT > 0 " +
           "    BEGIN " +
           "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
           "      THROW @ENO, @ERROR, 51; " +
           "    END; " +

           "    INSERT INTO ONEX.ROLE (NAME, ACCOUNT, GOODS, GROUPS, DOCUMENT, DOCUMENTCRUD, GENERAL) OUTPUT INSERTED.ID INTO @T VALUES " +
           "    (@NAME, @ACCOUNT, @GOODS, @GROUPS, @DOCUMENT, @DOCUMENTCRUD, @GENERAL); " +

           "    SELECT @NID = ID FROM @T; " +
           "  END; " +
           "  ELSE " +
           "  BEGIN " +
           "    SELECT ID FROM ONEX.ROLE WHERE NAME = @NAME AND ID != @ID; " +
           "    IF @@ROWCOUNT > 0 " +
           "    BEGIN " +
           "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
           "      THROW @ENO, @ERROR, 51; " +
           "    END; " +

           "    UPDATE ONEX.ROLE SET NAME = @NAME, ACCOUNT = @ACCOUNT, GOODS = @GOODS, GROUPS = @GROUPS, DOCUMENT = @DOCUMENT, DOCUMENTCRUD = @DOCUMENTCRUD, " +
           "    GENERAL = @GENERAL WHERE ID = @ID; " +
           "    IF @@ROWCOUNT = 0 " +
           "    BEGIN " +
           "      SET @ERROR = 'Role is not available now !'; " +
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

    public static string LockFinYear()
    {
        return "CREATE PROCEDURE ONEX.LOCKFINYEAR (@OPERATOR INT, @SESSION INT, @ID INT, @LOCKED CHAR(1)) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "DECLARE @ENO INT = 99999; " +
            "DECLARE @ERROR VARCHAR(200); " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

            "  UPDATE ONEX.FINYEAR SET LOCKED = @LOCKED WHERE ID = @ID; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    SET @ERROR = 'Selected financial year is not available now !'; " +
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
    /// Saves mail and sender values: eight string settings, the integer 'SMTPPort' setting, and the
    /// SMS text in ONEX.BULKDATA under the name SMS.
    /// </summary>
    public static string EmailSettings()
    {
        // Each value goes through insert-if-missing followed by update. After the call, every one
        // of these rows exists and holds exactly the passed value, NULL included. The string
        // settings take VARCHAR(100) parameters, while @SMS is VARCHAR(MAX) and goes to TEXTDATA.
        return "CREATE PROCEDURE ONEX.EMAILSETTINGS (@OPERATOR INT, @SESSION INT, @HOST VARCHAR(100), @PORT INT, @EMAIL VARCHAR (100), " +
            "@PASSWORD VARCHAR(100), @DISPLAY VARCHAR(100), @ACCOUNTID VARCHAR(100), @AUTHTOKEN VARCHAR(100), @COUNTRYCODE VARCHAR(100), @SENDERMOBILE VARCHAR(100), @SMS VARCHAR(MAX)) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'SMTPHost') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('SMTPHost', 'S', ''); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET STRINGVALUE = @HOST WHERE PROPERTY = 'SMTPHost'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'SMTPPort') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('SMTPPort', 'I', 0); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET INTEGERVALUE = @PORT WHERE PROPERTY = 'SMTPPort'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'FromAddress') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('FromAddress', 'S', ''); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET STRINGVALUE = @EMAIL WHERE PROPERTY = 'FromAddress'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'FromPassword') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('FromPassword', 'S', ''); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET STRINGVALUE = @PASSWORD WHERE PROPERTY = 'FromPassword'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'DisplayName') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('DisplayName', 'S', ''); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET STRINGVALUE = @DISPLAY WHERE PROPERTY = 'DisplayName'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'AccountId') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('AccountId', 'S', ''); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET STRINGVALUE = @ACCOUNTID WHERE PROPERTY = 'AccountId'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'AuthToken') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('AuthToken', 'S', ''); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET STRINGVALUE = @AUTHTOKEN WHERE PROPERTY = 'AuthToken'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryCode') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('CountryCode', 'S', ''); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET STRINGVALUE = @COUNTRYCODE WHERE PROPERTY = 'CountryCode'; " +

            "  IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'SenderMobile') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.SETTING (PROPERTY, TYPE, STRINGVALUE) VALUES ('SenderMobile', 'S', ''); " +
            "  END; " +
            "  UPDATE ONEX.SETTING SET STRINGVALUE = @SENDERMOBILE WHERE PROPERTY = 'SenderMobile'; " +

            "  IF NOT EXISTS (SELECT ID FROM ONEX.BULKDATA WHERE NAME = 'SMS') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.BULKDATA (NAME) VALUES ('SMS'); " +
            "  END; " +
            "  UPDATE ONEX.BULKDATA SET TEXTDATA = @SMS WHERE NAME = 'SMS'; " +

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

    public static string EmailBody()
    {
        // If several rows already share @TYPE, the update writes BODY and HTML to all of them.
        return "CREATE PROCEDURE ONEX.EMAILBODY (@OPERATOR INT, @SESSION INT, @TYPE CHAR(1), @BODY VARCHAR(MAX), @HTML CHAR(1)) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +
            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

            "  IF NOT EXISTS (SELECT ID FROM ONEX.EMAIL WHERE TYPE = @TYPE) " +
            "  BEGIN " +
            "    INSERT INTO ONEX.EMAIL (TYPE) VALUES (@TYPE); " +
            "  END; " +

            "  UPDATE ONEX.EMAIL SET BODY = @BODY, HTML = @HTML WHERE TYPE = @TYPE; " +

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
    /// Update-then-insert keyed by GRIDNAME, like ONEX.SAVEGRIDCOLUMNS, storing the selected export
    /// columns in ONEX.EXPORTCOLUMN. SELCOLS here is VARCHAR(50), narrower than the VARCHAR(1000)
    /// that ONEX.SAVEPRINTCOLUMNS accepts.
    /// </summary>
    public static string SaveExportColumns()
    {
        return
            "CREATE PROCEDURE ONEX.SAVEEXPORTCOLUMNS (@OPERATOR INT, @SESSION INT, @GRIDNAME VARCHAR(100), @SELCOLS VARCHAR(50)) " +
            "AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
            "  UPDATE ONEX.EXPORTCOLUMN SET SELCOLS = @SELCOLS WHERE GRIDNAME = @GRIDNAME; " +
            "  IF @@ROWCOUNT = 0 " +
            "  BEGIN " +
            "    INSERT INTO ONEX.EXPORTCOLUMN (GRIDNAME, SELCOLS) VALUES (@GRIDNAME, @SELCOLS); " +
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
    /// Stores a connection string as TEXTDATA of the ONEX.BULKDATA row named DOC, creating that row
    /// on first use. The same table also holds the SMS template and the AI key, each under its own
    /// NAME.
    /// </summary>
    public static string SaveDocConString()
    {
        return "CREATE PROCEDURE ONEX.SAVEDOCCONSTRING (@OPERATOR INT, @SESSION INT, @CONSTRING VARCHAR(MAX)) AS " +
            "SET NOCOUNT ON; " +
            "SET XACT_ABORT ON; " +

            "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
            "BEGIN TRY " +
            "  BEGIN TRANSACTION; " +
            "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

            "  IF NOT EXISTS (SELECT ID FROM ONEX.BULKDATA WHERE NAME = 'DOC') " +
            "  BEGIN " +
            "    INSERT INTO ONEX.BULKDATA (NAME) VALUES ('DOC'); " +
            "  END; " +

            "  UPDATE ONEX.BULKDATA SET TEXTDATA = @CONSTRING WHERE NAME = 'DOC'; " +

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
