/*
 * Installs and removes twelve SQL Server stored procedures in the ONEX schema that keep tax
 * settings and tax master data: the country's tax system and TIN, supply types, tax components,
 * main tax rates, relations, rules and adjustments. CreateTaxSystemSQLAsync sends each CREATE
 * PROCEDURE text built by the string methods through one SqlCommand supplied by the caller.
 * RemoveTaxSystemSQLAsync drops the same twelve names through CommonSQL.RemoveProcedureSQL. Every
 * procedure validates the session through ONEX.VALIDATESESSION inside a serializable transaction,
 * checks existence or uniqueness, writes, and on any error rolls back and rethrows. NewEdit
 * procedures return an id through @NID, and delete procedures log through ONEX.LOGMESSAGE.
 */
using Microsoft.Data.SqlClient;

namespace Dorleno;

public static class TaxSystemSQL
{
    /// <summary>
    /// The command must already be bound to an open connection, and to a transaction if one is
    /// wanted, because only CommandText is changed between calls. If a batch fails, for example
    /// because CREATE PROCEDURE meets an existing procedure of the same name, the SqlException from
    /// ExecuteNonQueryAsync stops the method and the remaining procedures are not created.
    /// </summary>
    public static async Task<bool> CreateTaxSystemSQLAsync(SqlCommand Command)
    {
        // Procedures
        Command.CommandText = SaveTaxSystem();
        // SQL Server requires CREATE PROCEDURE to be the first statement of its batch, so each
        // procedure is sent in its own ExecuteNonQueryAsync call rather than joined into one text.
        await Command.ExecuteNonQueryAsync();

        // None of these procedures calls another of the twelve, so this sequence is not a
        // dependency order; the new/edit and delete procedures for each entity are simply created
        // side by side.
        Command.CommandText = NewEditSupplyType();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = NewEditTaxType();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = DeleteTaxType();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = NewEditMainTax();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = DeleteMainTax();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = NewEditRelation();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = DeleteRelation();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = NewEditRule();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = DeleteRule();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = NewEditAdjustment();
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = DeleteAdjustment();
        await Command.ExecuteNonQueryAsync();

        // The method never returns false; failure is reported only by the exception.
        return true;
    }

    /// <summary>
    /// Mirrors CreateTaxSystemSQLAsync: it drops exactly the twelve names created there, one batch
    /// per name. CommonSQL.RemoveProcedureSQL builds the drop text for each name. A procedure added
    /// to the create list needs a matching drop here, or a later reinstall hits the leftover
    /// procedure when CREATE PROCEDURE runs.
    /// </summary>
    public static async Task<bool> RemoveTaxSystemSQLAsync(SqlCommand Command)
    {
        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVETAXSYSTEM");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITSUPPLYTYPE");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITTAXTYPE");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETETAXTYPE");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITMAINTAX");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEMAINTAX");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITRELATION");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETERELATION");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITRULE");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETERULE");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITADJUSTMENT");
        await Command.ExecuteNonQueryAsync();

        Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEADJUSTMENT");
        await Command.ExecuteNonQueryAsync();

        // As with creation, true is the only return value and errors escape as exceptions.
        return true;
    }

    /// <summary>
    /// Builds ONEX.SAVETAXSYSTEM. It stores the tax system code and TIN label on the country named
    /// by the 'CountryId' setting, and writes the TIN to both the 'TIN' setting and the given
    /// location. It also writes the expense account id to the 'TaxExpense' setting. All writes
    /// share one transaction, so a failed check leaves none of them applied.
    /// </summary>
    public static string SaveTaxSystem()
    {
        // Every check throws the same 'Invalid Settings !'. The country lookup must match exactly
        // one setting row: with two 'CountryId' rows @@ROWCOUNT is 2 and the save stops, and with
        // none @COUNTRY stays NULL and the save also stops. The 'TIN' setting update has no
        // row-count check, so a missing 'TIN' row is tolerated. The location and 'TaxExpense'
        // updates must each touch exactly one row. SET NOCOUNT ON only hides row-count messages;
        // @@ROWCOUNT still works.
        return "CREATE PROCEDURE ONEX.SAVETAXSYSTEM (@OPERATOR INT, @SESSION INT, @LOCATION INT, @TAXSYSTEM CHAR(1), " +
        "@TINNAME VARCHAR(20), @TIN VARCHAR(20), @EXPENSE INT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @COUNTRY INT; " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200) = 'Invalid Settings !'; " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  SELECT @COUNTRY = INTEGERVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CountryId'; " +
        "  IF @@ROWCOUNT != 1 " +
        "  BEGIN " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  UPDATE ONEX.COUNTRY SET TAXSYSTEM = @TAXSYSTEM, TINNAME = @TINNAME WHERE ID = @COUNTRY; " +
        "  IF @@ROWCOUNT = 0 " +
        "  BEGIN " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  UPDATE ONEX.SETTING SET STRINGVALUE = @TIN WHERE PROPERTY = 'TIN'; " +
        "  UPDATE ONEX.LOCATION SET TIN = @TIN WHERE ID = @LOCATION; " +
        "  IF @@ROWCOUNT != 1 " +
        "  BEGIN " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  UPDATE ONEX.SETTING SET INTEGERVALUE = @EXPENSE WHERE PROPERTY = 'TaxExpense'; " +
        "  IF @@ROWCOUNT != 1 " +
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

    public static string NewEditSupplyType()
    {
        // Names must be unique, and the edit branch excludes its own row. So re-saving id 4 as 'X'
        // passes, while inserting another 'X' throws 'Legal Name', the name and 'already exists !'
        // on separate lines joined by CHAR(13)+CHAR(10). Under SERIALIZABLE, the range read by the
        // duplicate check stays locked until commit, so another session cannot add the same name
        // between the check and the write. An edit whose id matches no row throws 'Supply Type is
        // not available now !'.
        return "CREATE PROCEDURE ONEX.NEWEDITSUPPLYTYPE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), " +
        "@DESCRIPTION VARCHAR(100), @NID INT OUTPUT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @T TABLE (ID INT); " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200); " +
        "SET @NID = @ID; " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  IF @ID = 0 " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.SUPPLYTYPE WHERE NAME = @NAME; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Legal Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    INSERT INTO ONEX.SUPPLYTYPE (NAME, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @DESCRIPTION); " +
        "    SELECT @NID = ID FROM @T; " +
        "  END; " +
        "  ELSE " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.SUPPLYTYPE WHERE NAME = @NAME AND ID != @ID; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Legal Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    UPDATE ONEX.SUPPLYTYPE SET NAME = @NAME, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
        "    IF @@ROWCOUNT = 0 " +
        "    BEGIN " +
        "      THROW @ENO, 'Supply Type is not available now !', 51; " +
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

    public static string NewEditTaxType()
    {
        // Checks run in order: name, then short name, then cess. Each must be unique, and when
        // @CESS = 'Y' only one cess row may exist per @CESSTYPE; rows whose CESS is not 'Y' are
        // not counted. On edit, the old link rows for @ID are deleted first. Both branches then
        // insert link rows with @NID, which is the new id on insert and @ID on edit. Example:
        // editing id 7 with two @SUPPLYTYPES rows and an empty @TAXABLE leaves exactly two
        // SUPPLYTYPETAXTYPE rows and no TAXBASE rows for 7.
        return "CREATE PROCEDURE ONEX.NEWEDITTAXTYPE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(30), @SHORTNAME VARCHAR(10), " +
        "@ACTIVE CHAR(1), @CESS CHAR(1), @CESSTYPE CHAR(1), @RATE DECIMAL(18,4), @INACCOUNT INT, " +
        "@OUTACCOUNT INT, @SUPPLYTYPES ONEX.PARAMSTABLE READONLY, @TAXABLE ONEX.PARAMSTABLE READONLY, " +
        "@NID INT OUTPUT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @T TABLE (ID INT); " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200); " +
        "SET @NID = @ID; " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  IF @ID = 0 " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.TAXTYPE WHERE NAME = @NAME; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Legal Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    SELECT ID FROM ONEX.TAXTYPE WHERE SHORTNAME = @SHORTNAME; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Short Name' + CHAR(13) + CHAR(10) + @SHORTNAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    IF @CESS = 'Y' " +
        "    BEGIN " +
        "      SELECT ID FROM ONEX.TAXTYPE WHERE CESSTYPE = @CESSTYPE AND CESS = 'Y'; " +
        "      IF @@ROWCOUNT > 0 " +
        "      BEGIN " +
        "        SET @ERROR = 'This type of Cess already exists !'; " +
        "        THROW @ENO, @ERROR, 51; " +
        "      END; " +
        "    END; " +
        "    INSERT INTO ONEX.TAXTYPE (NAME, SHORTNAME, ACTIVE, CESS, CESSTYPE, RATE, INACCOUNT, OUTACCOUNT) OUTPUT INSERTED.ID INTO @T VALUES " +
        "    (@NAME, @SHORTNAME, @ACTIVE, @CESS, @CESSTYPE, @RATE, @INACCOUNT, @OUTACCOUNT); " +
        "    SELECT @NID = ID FROM @T; " +
        "  END; " +
        "  ELSE " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.TAXTYPE WHERE NAME = @NAME AND ID != @ID; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Legal Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    SELECT ID FROM ONEX.TAXTYPE WHERE SHORTNAME = @SHORTNAME AND ID != @ID; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Short Name' + CHAR(13) + CHAR(10) + @SHORTNAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    IF @CESS = 'Y' " +
        "    BEGIN " +
        "      SELECT ID FROM ONEX.TAXTYPE WHERE CESSTYPE = @CESSTYPE AND CESS = 'Y' AND ID != @ID; " +
        "      IF @@ROWCOUNT > 0 " +
        "      BEGIN " +
        "        SET @ERROR = 'This type of Cess already exists !'; " +
        "        THROW @ENO, @ERROR, 51; " +
        "      END; " +
        "    END; " +
        "    UPDATE ONEX.TAXTYPE SET NAME = @NAME, SHORTNAME = @SHORTNAME, ACTIVE = @ACTIVE, CESS = @CESS, CESSTYPE = @CESSTYPE, RATE = @RATE, " +
        "    INACCOUNT = @INACCOUNT, OUTACCOUNT = @OUTACCOUNT WHERE ID = @ID; " +
        "    IF @@ROWCOUNT = 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'GST or VAT Component is not available now !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    DELETE FROM ONEX.SUPPLYTYPETAXTYPE WHERE TAXTYPE = @ID; " +
        "    DELETE FROM ONEX.TAXBASE WHERE TAXTYPE = @ID; " +
        "  END; " +
        "  INSERT INTO ONEX.SUPPLYTYPETAXTYPE (SUPPLYTYPE, TAXTYPE, INWARDS, OUTWARDS) SELECT ID, @NID, INWARDS, OUTWARDS FROM @SUPPLYTYPES; " +
        "  INSERT INTO ONEX.TAXBASE (TAXTYPE, TYPE, ACCOUNT) SELECT @NID, TYPE, ACCOUNT FROM @TAXABLE; " +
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

    public static string NewEditMainTax()
    {
        // Only the name is checked for uniqueness, excluding the row being edited. On edit, the
        // old COMPONENTTAX rows for @ID are removed before the shared insert, so after saving the
        // set is exactly what @COTAXES holds. An empty @COTAXES leaves the rate with no
        // components. An edit of a missing id throws 'GST or VAT Rate is not available now !'
        // before any component row is touched.
        return "CREATE PROCEDURE ONEX.NEWEDITMAINTAX (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(30), @RATE DECIMAL(18,4), @ACCOUNTSET INT, " +
        "@COTAXES ONEX.PARAMSTABLE READONLY, @NID INT OUTPUT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @T TABLE (ID INT); " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200); " +
        "SET @NID = @ID; " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  IF @ID = 0 " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.MAINTAX WHERE NAME = @NAME; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Legal Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    INSERT INTO ONEX.MAINTAX (NAME, RATE, ACCOUNTSET) OUTPUT INSERTED.ID INTO @T VALUES " +
        "    (@NAME, @RATE, @ACCOUNTSET); " +
        "    SELECT @NID = ID FROM @T; " +
        "  END; " +
        "  ELSE " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.MAINTAX WHERE NAME = @NAME AND ID != @ID; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Legal Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    UPDATE ONEX.MAINTAX SET NAME = @NAME, RATE = @RATE, ACCOUNTSET = @ACCOUNTSET WHERE ID = @ID; " +
        "    IF @@ROWCOUNT = 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'GST or VAT Rate is not available now !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    DELETE FROM ONEX.COMPONENTTAX WHERE MAINTAX = @ID; " +
        "  END; " +
        "  INSERT INTO ONEX.COMPONENTTAX (TAXTYPE, MAINTAX, RATE) SELECT ID, @NID, RATE FROM @COTAXES; " +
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

    public static string NewEditRelation()
    {
        // A duplicate name throws the name followed by 'already exists !' on its own line; the
        // edit check skips its own row. A rename of an id that matches no row throws 'Relation is
        // not available now !'. The update is the only write in that branch, so nothing else needs
        // undoing.
        return "CREATE PROCEDURE ONEX.NEWEDITRELATION (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @NID INT OUTPUT) " +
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
        "    SELECT ID FROM ONEX.RELATION WHERE NAME = @NAME; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    INSERT INTO ONEX.RELATION (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME); " +
        "    SELECT @NID = ID FROM @T; " +
        "  END; " +
        "  ELSE " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.RELATION WHERE NAME = @NAME AND ID != @ID; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    UPDATE ONEX.RELATION SET NAME = @NAME WHERE ID = @ID; " +
        "    IF @@ROWCOUNT = 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Relation is not available now !'; " +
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

    public static string NewEditRule()
    {
        // Example: with rule '10A' stored as id 3, inserting '10A' again throws '10A' and 'already
        // exists !'. Editing id 3 to keep '10A' with a new description passes, because the check
        // excludes ID 3. A missing id throws 'Section or Rule is not available now !'.
        return "CREATE PROCEDURE ONEX.NEWEDITRULE (@OPERATOR INT, @SESSION INT, @ID INT, @RULE VARCHAR(20), @DESCRIPTION VARCHAR(100), @NID INT OUTPUT) " +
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
        "    SELECT ID FROM ONEX.TAXRULE WHERE RULENUMBER = @RULE; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = @RULE + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    INSERT INTO ONEX.TAXRULE (RULENUMBER, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES (@RULE, @DESCRIPTION); " +
        "    SELECT @NID = ID FROM @T; " +
        "  END; " +
        "  ELSE " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.TAXRULE WHERE RULENUMBER = @RULE AND ID != @ID; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = @RULE + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    UPDATE ONEX.TAXRULE SET RULENUMBER = @RULE, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
        "    IF @@ROWCOUNT = 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Section or Rule is not available now !'; " +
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

    public static string NewEditAdjustment()
    {
        // The codes are stored as given, with no check on their values in this procedure. An
        // insert reads the new id back through OUTPUT INSERTED.ID into @T and then into @NID. An
        // edit of a missing id throws 'Tax Adjustment is not available now !'.
        return "CREATE PROCEDURE ONEX.NEWEDITADJUSTMENT (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @INOUT CHAR(1), @CHANGE CHAR(1), @NID INT OUTPUT) " +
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
        "    SELECT ID FROM ONEX.TAXADJUSTMENT WHERE NAME = @NAME; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    INSERT INTO ONEX.TAXADJUSTMENT (NAME, INOUT, CHANGE) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @INOUT, @CHANGE); " +
        "    SELECT @NID = ID FROM @T; " +
        "  END; " +
        "  ELSE " +
        "  BEGIN " +
        "    SELECT ID FROM ONEX.TAXADJUSTMENT WHERE NAME = @NAME AND ID != @ID; " +
        "    IF @@ROWCOUNT > 0 " +
        "    BEGIN " +
        "      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
        "      THROW @ENO, @ERROR, 51; " +
        "    END; " +
        "    UPDATE ONEX.TAXADJUSTMENT SET NAME = @NAME, INOUT = @INOUT, CHANGE = @CHANGE WHERE ID = @ID; " +
        "    IF @@ROWCOUNT = 0 " +
        "    BEGIN " +
        "      SET @ERROR = 'Tax Adjustment is not available now !'; " +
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

    public static string DeleteAdjustment()
    {
        // No usage check blocks this delete, unlike tax types and main taxes. The log call sits
        // inside the transaction, so a failure in ONEX.LOGMESSAGE also rolls back the delete and
        // the TRANS updates. @NAME must be read before the delete because the row is gone
        // afterwards.
        return "CREATE PROCEDURE ONEX.DELETEADJUSTMENT (@OPERATOR INT, @SESSION INT, @ID INT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200); " +
        "DECLARE @MESSAGE VARCHAR(200); " +
        "DECLARE @NAME VARCHAR(100); " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  SELECT @NAME = NAME FROM ONEX.TAXADJUSTMENT WHERE ID = @ID; " +
        "  IF @@ROWCOUNT = 0 " +
        "  BEGIN " +
        "    SET @ERROR = 'Tax Adjustment is not available now !'; " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  DELETE FROM ONEX.TAXADJUSTMENT WHERE ID = @ID; " +
        "  UPDATE ONEX.TRANS SET TAXADJUSTMENT = 0 WHERE TAXADJUSTMENT = @ID; " +
        "  SET @MESSAGE = 'Deleted Tax Adjutment : ' + @NAME; " +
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
    /// Builds ONEX.DELETETAXTYPE, which removes a tax component only when no ONEX.GSTTRANS or
    /// ONEX.TAXTRANS row refers to it. It then clears the component's links in SUPPLYTYPETAXTYPE,
    /// TAXBASE and COMPONENTTAX, so every main tax that used it loses that component row.
    /// </summary>
    public static string DeleteTaxType()
    {
        // @ERROR is set once, before both usage checks, so use in either table gives the same
        // message: the name and 'Transactions exist. Can not delete now !'. Fetching the name
        // doubles as the existence check; a missing id throws 'GST or VAT Component is not
        // available now !'.
        return "CREATE PROCEDURE ONEX.DELETETAXTYPE (@OPERATOR INT, @SESSION INT, @ID INT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200); " +
        "DECLARE @NAME VARCHAR(30); " + 
        "DECLARE @MESSAGE VARCHAR(200); " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  SELECT @NAME = NAME FROM ONEX.TAXTYPE WHERE ID = @ID; " +
        "  IF @@ROWCOUNT = 0 " +
        "  BEGIN " +
        "    SET @ERROR = 'GST or VAT Component is not available now !'; " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  /* Check Usage */ " +
        "  SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Transactions exist. Can not delete now !'; " +
        "  IF EXISTS (SELECT TOP(1) ID FROM ONEX.GSTTRANS WHERE TAXTYPE = @ID) " +
        "  BEGIN " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  IF EXISTS (SELECT TOP(1) ID FROM ONEX.TAXTRANS WHERE TAXTYPE = @ID) " +
        "  BEGIN " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  DELETE FROM ONEX.TAXTYPE WHERE ID = @ID; " +
        "  DELETE FROM ONEX.SUPPLYTYPETAXTYPE WHERE TAXTYPE = @ID; " +
        "  DELETE FROM ONEX.TAXBASE WHERE TAXTYPE = @ID; " +
        "  DELETE FROM ONEX.COMPONENTTAX WHERE TAXTYPE = @ID; " +
        "  SET @MESSAGE = 'Deleted GST or VAT Component : ' + @NAME; " +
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
    /// Builds ONEX.DELETEMAINTAX, which refuses the delete when any ONEX.TRANS, ONEX.INVTRANS or
    /// ONEX.ADVANCE row uses the rate. Otherwise it deletes the rate with its COMPONENTTAX rows. It
    /// also sets MAINTAX to 0 on the GOODS, SUBDOCUMENT and HSN rows that referred to it.
    /// </summary>
    public static string DeleteMainTax()
    {
        // The three usage checks run in that order and share one message, so the error does not
        // say which table holds the transactions. Goods, sub-document and HSN rows are reset to 0
        // rather than blocking the delete, so deleting a rate that has no transactions leaves
        // those rows with MAINTAX 0. All the updates and the log entry share one transaction.
        return "CREATE PROCEDURE ONEX.DELETEMAINTAX (@OPERATOR INT, @SESSION INT, @ID INT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200); " +
        "DECLARE @NAME VARCHAR(30); " +
        "DECLARE @MESSAGE VARCHAR(200); " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  SELECT @NAME = NAME FROM ONEX.MAINTAX WHERE ID = @ID; " +
        "  IF @@ROWCOUNT = 0 " +
        "  BEGIN " +
        "    SET @ERROR = 'GST or VAT Rate is not available now !'; " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  /* Check Usage */ " +
        "  SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Transactions exist. Can not delete now !'; " +
        "  IF EXISTS (SELECT TOP(1) ID FROM ONEX.TRANS WHERE MAINTAX = @ID) " +
        "  BEGIN " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  IF EXISTS (SELECT TOP(1) ID FROM ONEX.INVTRANS WHERE MAINTAX = @ID) " +
        "  BEGIN " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  IF EXISTS (SELECT TOP(1) ID FROM ONEX.ADVANCE WHERE MAINTAX = @ID) " +
        "  BEGIN " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  DELETE FROM ONEX.MAINTAX WHERE ID = @ID; " +
        "  DELETE FROM ONEX.COMPONENTTAX WHERE MAINTAX = @ID; " +
        "  UPDATE ONEX.GOODS SET MAINTAX = 0 WHERE MAINTAX = @ID; " +
        "  UPDATE ONEX.SUBDOCUMENT SET MAINTAX = 0 WHERE MAINTAX = @ID; " +
        "  UPDATE ONEX.HSN SET MAINTAX = 0 WHERE MAINTAX = @ID; " +
        "  SET @MESSAGE = 'Deleted GST or VAT Rate : ' + @NAME; " +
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
    /// Builds ONEX.DELETERELATION. After confirming the relation exists and reading its name for
    /// the log, it deletes the relation. It then sets RELATION to 0 on the POSADDRESS, SUBDOCUMENT
    /// and TRANS rows that referred to it.
    /// </summary>
    public static string DeleteRelation()
    {
        // There is no usage check, so a relation can be deleted while it is in use; its references
        // are detached instead. All three updates and the log entry commit or roll back together.
        return "CREATE PROCEDURE ONEX.DELETERELATION (@OPERATOR INT, @SESSION INT, @ID INT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200); " +
        "DECLARE @MESSAGE VARCHAR(200); " +
        "DECLARE @NAME VARCHAR(100); " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  SELECT @NAME = NAME FROM ONEX.RELATION WHERE ID = @ID; " +
        "  IF @@ROWCOUNT = 0 " +
        "  BEGIN " +
        "    SET @ERROR = 'Relation is not available now !'; " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  DELETE FROM ONEX.RELATION WHERE ID = @ID; " +
        "  UPDATE ONEX.POSADDRESS SET RELATION = 0 WHERE RELATION = @ID; " +
        "  UPDATE ONEX.SUBDOCUMENT SET RELATION = 0 WHERE RELATION = @ID; " +
        "  UPDATE ONEX.TRANS SET RELATION = 0 WHERE RELATION = @ID; " +
        "  SET @MESSAGE = 'Deleted Relation : ' + @NAME; " +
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

    public static string DeleteRule()
    {
        // As in the other deletes, the lookup doubles as the existence check and throws 'Section
        // or Rule is not available now !' when @ID matches no row. The log message is 'Deleted
        // Section or Rule : ' followed by the rule number.
        return "CREATE PROCEDURE ONEX.DELETERULE (@OPERATOR INT, @SESSION INT, @ID INT) " +
        "AS " +
        "SET NOCOUNT ON; " +
        "SET XACT_ABORT ON; " +
        "DECLARE @ENO INT = 99999; " +
        "DECLARE @ERROR VARCHAR(200); " +
        "DECLARE @MESSAGE VARCHAR(200); " +
        "DECLARE @NAME VARCHAR(20); " +
        "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
        "BEGIN TRY " +
        "  BEGIN TRANSACTION; " +
        "  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
        "  SELECT @NAME = RULENUMBER FROM ONEX.TAXRULE WHERE ID = @ID; " +
        "  IF @@ROWCOUNT = 0 " +
        "  BEGIN " +
        "    SET @ERROR = 'Section or Rule is not available now !'; " +
        "    THROW @ENO, @ERROR, 51; " +
        "  END; " +
        "  DELETE FROM ONEX.TAXRULE WHERE ID = @ID; " +
        "  UPDATE ONEX.TRANS SET TAXRULE = 0 WHERE TAXRULE = @ID; " +
        "  SET @MESSAGE = 'Deleted Section or Rule : ' + @NAME; " +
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
