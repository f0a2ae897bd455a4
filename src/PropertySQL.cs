/*
 * Holds the T-SQL for ten ONEX stored procedures that maintain property definitions, their list
 * values, their links to entities, and the XML property values saved on entity rows.
 * CreatePropertySQLAsync runs every CREATE script on one command that the caller supplies, and
 * RemovePropertySQLAsync runs CommonSQL.RemoveProcedureSQL for the same ten names. Each procedure
 * turns on XACT_ABORT, runs in a serializable transaction, and calls ONEX.VALIDATESESSION before
 * it does any work. On error it rolls back if a transaction is open and rethrows. Errors it raises
 * itself use number 99999.
 */
using System; using System.Collections.Generic; using System.Configuration; using System.Data; using System.IO; using System.Linq; using System.Text; using System.Text.RegularExpressions; using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
	public static class PropertySQL
	{

		/// <summary>
		/// Reuses the caller's command and overwrites CommandText for each script, so its
		/// connection and any transaction belong to the caller. Each await finishes before the next
		/// script is set. The first exception stops the sequence: procedures already created stay,
		/// and later ones are not created. CREATE PROCEDURE fails when the name already exists, so
		/// a rerun needs RemovePropertySQLAsync first. The method returns true only when all ten
		/// statements complete.
		/// </summary>
		public static async Task<bool> CreatePropertySQLAsync(SqlCommand Command)
		{
			Command.CommandText = SaveProperty();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = EditProperty();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = DeleteProperty();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = SaveListItem();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = DeleteListItem();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = AddProperty();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = RemoveProperty();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = SaveProperties();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = AddItemProperty();
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = RemoveItemProperty();
			await Command.ExecuteNonQueryAsync();


			return true;
		}

		/// <summary>
		/// Removes the same ten procedure names in the same order as CreatePropertySQLAsync. If one
		/// of the generated statements throws, the names after it are left in place.
		/// </summary>
		public static async Task<bool> RemovePropertySQLAsync(SqlCommand Command)
		{
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEPROPERTY");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.EDITPROPERTY");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPROPERTY");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVELISTITEM");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETELISTITEM");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDPROPERTY");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REMOVEPROPERTY");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEPROPERTIES");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDITEMPROPERTY");
			await Command.ExecuteNonQueryAsync();

			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REMOVEITEMPROPERTY");
			await Command.ExecuteNonQueryAsync();

			return true;
		}



		public static string SaveProperty()
		{

			return
				"CREATE PROCEDURE ONEX.SAVEPROPERTY " +
				"(@OPERATOR INT, @SESSION INT, @NAME VARCHAR(50), @TYPE CHAR(1), @DECIMALS INT, @DESCRIPTION VARCHAR(50), @ID INT OUTPUT) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"DECLARE @T TABLE (ID INT); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  INSERT INTO ONEX.PROPERTY (NAME, TYPE, DECIMALS, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES " +
				"  (@NAME, @TYPE, @DECIMALS, @DESCRIPTION); " +
				"  SELECT @ID = ID FROM @T; " +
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

		public static string EditProperty()
		{

			return
				"CREATE PROCEDURE ONEX.EDITPROPERTY " +
				"(@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @DECIMALS INT, @DESCRIPTION VARCHAR(50)) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +

				"DECLARE @ERROR VARCHAR(200); " +
				"DECLARE @ENO INT = 99999; " +

				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  SELECT @ERROR = NAME FROM ONEX.PROPERTY " +
				"WHERE ID = @ID; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'Property is not available now !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  UPDATE ONEX.PROPERTY SET NAME = @NAME, DECIMALS = @DECIMALS, DESCRIPTION = @DESCRIPTION " +
				"WHERE ID = @ID; " +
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

		public static string DeleteProperty()
		{

			return
				"CREATE PROCEDURE ONEX.DELETEPROPERTY " +
				"(@OPERATOR INT, @SESSION INT, @ID INT, @FORCED VARCHAR(1)) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"DECLARE @COUNT INT; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"DECLARE @NAME VARCHAR(50); " +
				"DECLARE @MESSAGE VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  SELECT @NAME = NAME FROM ONEX.PROPERTY WHERE ID = @ID; " +		
				"  IF @@ROWCOUNT = 0 " +			
				"  BEGIN " +
				"    SET @ERROR = 'Property is not available now !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  IF @FORCED = 'N' " +
				"  BEGIN " +
				"    SELECT @COUNT = COUNT(*) FROM ONEX.PROPERTYLIST WHERE PROPERTY = @ID " +
				"    IF @COUNT > 0 " +
				"    BEGIN " +
				"      THROW @ENO, @NAME, 55; " +
				"    END; " +
				"  END; " +
				"  DELETE FROM ONEX.PROPERTY WHERE ID = @ID; " +
				"  DELETE FROM ONEX.LISTDOMAIN WHERE PROPERTY = @ID; " +
				"  DELETE FROM ONEX.PROPERTYLIST WHERE PROPERTY = @ID; " +
				"  SET @MESSAGE = 'Deleted Property : ' + @NAME; " +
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

		public static string SaveListItem()
		{
			return
				"CREATE PROCEDURE ONEX.SAVELISTITEM " +
				"(@OPERATOR INT, @SESSION INT, @PROPERTY INT, @NAME VARCHAR(50)) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  SELECT PROPERTY FROM ONEX.LISTDOMAIN WHERE PROPERTY = @PROPERTY AND NAME = @NAME; " +
				"  IF @@ROWCOUNT > 0 " +
				"  BEGIN " +
				"    SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  INSERT INTO ONEX.LISTDOMAIN (PROPERTY, NAME) VALUES (@PROPERTY, @NAME); " +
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
		/// Deletes every ONEX.LISTDOMAIN row that matches the property and name. No match raises no
		/// error.
		/// </summary>
		public static string DeleteListItem()
		{
			return
				"CREATE PROCEDURE ONEX.DELETELISTITEM " +
				"(@OPERATOR INT, @SESSION INT, @PROPERTY INT, @NAME VARCHAR(50)) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  DELETE FROM ONEX.LISTDOMAIN WHERE PROPERTY = @PROPERTY AND NAME = @NAME; " +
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

		public static string AddProperty()
		{
			return
				"CREATE PROCEDURE ONEX.ADDPROPERTY " +
				"(@OPERATOR INT, @SESSION INT, @ENTITY CHAR(1), @PROPERTY INT) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"DECLARE @NAME VARCHAR(50); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  SELECT @NAME = NAME FROM ONEX.PROPERTY WHERE ID = @PROPERTY; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'Selected property is not available now !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  SELECT PROPERTY FROM ONEX.PROPERTYLIST WHERE ENTITY = @ENTITY AND PROPERTY = @PROPERTY; " +
				"  IF @@ROWCOUNT > 0 " +
				"  BEGIN " +
				"    SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'is already added !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  INSERT INTO ONEX.PROPERTYLIST (ENTITY, PROPERTY) VALUES (@ENTITY, @PROPERTY); " +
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
		/// The DELETE matches only ENTITY and PROPERTY. It therefore also removes rows that
		/// AddItemProperty created for the same entity and property, whatever their GOODS and
		/// SUBDOCUMENT values. No match raises no error.
		/// </summary>
		public static string RemoveProperty()
		{
			return
				"CREATE PROCEDURE ONEX.REMOVEPROPERTY " +
				"(@OPERATOR INT, @SESSION INT, @ENTITY CHAR(1), @PROPERTY INT) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  DELETE FROM ONEX.PROPERTYLIST WHERE ENTITY = @ENTITY AND PROPERTY = @PROPERTY; " +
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

		public static string SaveProperties()
		{
			return
				"CREATE PROCEDURE ONEX.SAVEPROPERTIES " +
				"(@OPERATOR INT, @SESSION INT, @ENTITY CHAR(1), @ID INT, @PROPERTIES XML) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"DECLARE @COUNT INT; " +
				"DECLARE @ENO INT = 99999; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  IF @ENTITY = 'A' " +
				"  BEGIN " +
				"    UPDATE ONEX.ACCOUNTINFO SET PROPERTIES = @PROPERTIES WHERE ACCOUNT = @ID; " +
				"    SET @COUNT = @@ROWCOUNT; " +
				"  END; " +
				"  IF @ENTITY = 'G' OR @ENTITY = 'S' " +
				"  BEGIN " +
				"    UPDATE ONEX.GOODSINFO SET PROPERTIES = @PROPERTIES WHERE GOODS = @ID; " +
				"    SET @COUNT = @@ROWCOUNT; " +
				"  END; " +
				"  IF @ENTITY = 'J' " +
				"  BEGIN " +
				"    UPDATE ONEX.PRODUCTION SET PROPERTIES = @PROPERTIES WHERE ID = @ID; " +
				"    SET @COUNT = @@ROWCOUNT; " +
				"  END; " +
				"  IF @ENTITY = 'W' " +
				"  BEGIN " +
				"    UPDATE ONEX.WORKORDER SET PROPERTIES = @PROPERTIES WHERE ID = @ID; " +
				"    SET @COUNT = @@ROWCOUNT; " +
				"  END; " +
				"  IF @ENTITY = 'P' " +
				"  BEGIN " +
				"    UPDATE ONEX.PROJECT SET PROPERTIES = @PROPERTIES WHERE ID = @ID; " +
				"    SET @COUNT = @@ROWCOUNT; " +
				"  END; " +
				"  IF @ENTITY = 'U' " +
				"  BEGIN " +
				"    UPDATE ONEX.ITEMINFO SET PROPERTIES = @PROPERTIES WHERE ITEM = @ID; " +
				"    SET @COUNT = @@ROWCOUNT; " +
				"  END; " +
				"  IF @ENTITY = 'B' " +
				"  BEGIN " +
				"    UPDATE ONEX.BATCH SET PROPERTIES = @PROPERTIES WHERE ID = @ID; " +
				"    SET @COUNT = @@ROWCOUNT; " +
				"  END; " +
				"  IF @ENTITY = 'D' " +
				"  BEGIN " +
				"    UPDATE ONEX.TRANSINFO SET PROPERTIES = @PROPERTIES WHERE TRANS = @ID; " +
				"    SET @COUNT = @@ROWCOUNT; " +
				"  END; " +
				"  IF @COUNT = 0 " +
				"  BEGIN " +
				"    THROW @ENO, 'Could not save properties !', 51; " +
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
		/// Works like AddProperty, but the duplicate check and the insert also include GOODS and
		/// SUBDOCUMENT. The same property can therefore be linked once for each entity, goods and
		/// subdocument combination.
		/// </summary>
		public static string AddItemProperty()
		{
			return
				"CREATE PROCEDURE ONEX.ADDITEMPROPERTY " +
				"(@OPERATOR INT, @SESSION INT, @ENTITY CHAR(1), @GOODS INT, @SUBDOCUMENT INT, @PROPERTY INT) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"DECLARE @NAME VARCHAR(50); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  SELECT @NAME = NAME FROM ONEX.PROPERTY WHERE ID = @PROPERTY; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'Selected property is not available now !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  SELECT PROPERTY FROM ONEX.PROPERTYLIST WHERE ENTITY = @ENTITY AND GOODS = @GOODS AND SUBDOCUMENT = @SUBDOCUMENT AND PROPERTY = @PROPERTY; " +
				"  IF @@ROWCOUNT > 0 " +
				"  BEGIN " +
				"    SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'is already added !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  INSERT INTO ONEX.PROPERTYLIST (ENTITY, GOODS, SUBDOCUMENT, PROPERTY) VALUES (@ENTITY, @GOODS, @SUBDOCUMENT, @PROPERTY); " +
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
		/// Deletes only the link that matches all four columns. No match raises no error.
		/// </summary>
		public static string RemoveItemProperty()
		{
			return
				"CREATE PROCEDURE ONEX.REMOVEITEMPROPERTY " +
				"(@OPERATOR INT, @SESSION INT, @ENTITY CHAR(1), @GOODS INT, @SUBDOCUMENT INT, @PROPERTY INT) " +
				"AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  DELETE FROM ONEX.PROPERTYLIST WHERE ENTITY = @ENTITY AND GOODS = @GOODS AND SUBDOCUMENT = @SUBDOCUMENT AND PROPERTY = @PROPERTY; " +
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
