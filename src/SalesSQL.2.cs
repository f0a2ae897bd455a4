/*
 * Builds, installs and drops the ONEX-schema SQL Server objects for sales data. These cover region
 * and salesman name lookups, region hierarchies, monthly serial numbers, and create-or-edit
 * routines for cities, addresses, targets, map locations, regions, routes, salesmen, partners and
 * customers. Each string method returns one CREATE statement, CreateSalesSQLAsync runs them
 * through a caller-supplied SqlCommand, and RemoveSalesSQLAsync drops the same objects through
 * CommonSQL helpers. The editing procedures share one shape: validate the operator session, check
 * foreign keys and name uniqueness inside a serializable transaction, then insert when @ID is 0 or
 * update otherwise. GetPassword separately reduces a string to a weighted byte sum.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno {
	/// <summary>
	/// Holds no state; every member is static and either returns SQL text or runs SQL over the
	/// command passed in.
	/// </summary>
	public static class SalesSQL {

		/// <summary>
		/// Reuses one command and replaces CommandText per statement, because CREATE FUNCTION and
		/// CREATE PROCEDURE must each stand alone in their batch. The caller must supply a command
		/// with an open connection and any transaction it wants. The order creates each object
		/// after the ones its body calls: S_GETSALESMAN before S_REGIONTREE, and S_TREE, S_UPLINE
		/// and S_ONETL before NES_REGION. The first failing statement throws and leaves the objects
		/// already created in place.
		/// </summary>
		public static async Task<bool> CreateSalesSQLAsync(SqlCommand Command) {
			Command.CommandText = RegionName();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = SalesmanName();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = RegionTree();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = DownTree();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = UPLine();
			await Command.ExecuteNonQueryAsync();
			// S_ONETL must exist before NES_REGION, which executes it at the end of every region
			// edit.
			Command.CommandText = OneTL();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = GetSNO();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = NECity();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = Address();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = NETarget();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = NEGLocation();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = NERegion();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = NERoute();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = NESalesman();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = NEPartner();
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = NECustomer();
			await Command.ExecuteNonQueryAsync();
			// Errors surface as exceptions, so a normal return always carries true.
			return true;
		}

		/// <summary>
		/// Drops the same sixteen objects in reverse dependency order. Procedures go first, then
		/// S_ONETL (called by NES_REGION), then S_TREE and S_UPLINE (called by S_ONETL and
		/// NES_REGION), then S_REGIONTREE, and last the two scalar name functions it relies on.
		/// S_TREE and S_UPLINE go through the inline table-valued helper, while S_REGIONTREE, which
		/// fills a declared table variable, uses the table-valued one. Any failing drop throws and
		/// stops the sequence.
		/// </summary>
		public static async Task<bool> RemoveSalesSQLAsync(SqlCommand Command) {
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_GETSNO");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_CITY");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.US_ADDRESS");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_TARGET");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_GLOCATION");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_REGION");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_ROUTE");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_SALESMAN");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_PARTNER");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NES_CUSTOMER");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.S_ONETL");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.S_TREE");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.S_UPLINE");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.S_REGIONTREE");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETSALESMAN");
			await Command.ExecuteNonQueryAsync();
			Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.S_GETREGION");
			await Command.ExecuteNonQueryAsync();
			return true;
		}

		/// <summary>
		/// Left-pads the string with 'w' to at least 20 characters, encodes it as UTF-8, and sums
		/// each byte times Key[i % 20], which is weight i + 1 for the first 20 bytes. Example:
		/// "abc" becomes seventeen 'w' (byte 119) then a, b, c, so 119 × (1+…+17) = 18207 plus
		/// 97×18 + 98×19 + 99×20 = 5588 gives 23795. Longer strings are not cut, and from byte 20
		/// the weights restart at 1. Non-ASCII characters add more than one byte each. A null
		/// argument throws at PadLeft.
		/// </summary>
		public static int GetPassword(string Password) {
			int[] Key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 };
			Password = Password.PadLeft(20, 'w');
			byte[] Bytes = System.Text.Encoding.UTF8.GetBytes(Password);
			int Hash = 0;
			// Addition is order-independent, so walking backwards gives the same total as walking
			// forwards.
			for (int i = Bytes.Length - 1; i >= 0; i--) {
				Hash = Hash + (Bytes[i] * Key[i % Key.Length]);
			}
			return Hash;
		}

		public static string RegionName() {
				return "CREATE FUNCTION ONEX.S_GETREGION " +
						"(@REGION INT) " +
						"RETURNS VARCHAR(100) " +
						"AS " +
						"BEGIN " +
				"  DECLARE @NAME VARCHAR(100); " +
				"  SELECT @NAME = NAME FROM ONEX.S_REGION WHERE ID = @REGION; " +
				"  SET @NAME = COALESCE(@NAME, ''); " +
				"  RETURN @NAME; " +
		"END;";
		}

		/// <summary>
		/// S_GETSALESMAN mirrors S_GETREGION over S_SALESMAN. S_REGIONTREE calls it per row to turn
		/// a region's SALESMAN id into the TEAMLEADER name, so a region with no matching salesman
		/// shows ''.
		/// </summary>
		public static string SalesmanName() {
			return "CREATE FUNCTION ONEX.S_GETSALESMAN " +
					"(@SALESMAN INT) " +
					"RETURNS VARCHAR(100) " +
					"AS " +
					"BEGIN " +
			"  DECLARE @NAME VARCHAR(100); " +
			"  SELECT @NAME = NAME FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN; " +
			"  SET @NAME = COALESCE(@NAME, ''); " +
			"  RETURN @NAME; " +
			"END;";
}

		public static string RegionTree() {
			return "CREATE FUNCTION ONEX.S_REGIONTREE " +
				"(@ID INT) " +
				"RETURNS @TREE TABLE(ID INT, NAME VARCHAR(100), PARENT INT, LEVEL INT, TEAMLEADER VARCHAR(100)) " +
				"AS " +
			"BEGIN " +
			"  WITH CTE (ID, NAME, PARENT, LEVEL, TEAMLEADER) AS " +
			"  (SELECT ID, NAME, PARENT, 1 AS LEVEL, ONEX.S_GETSALESMAN(SALESMAN) AS TEAMLEADER " +
			"  FROM ONEX.S_REGION WHERE IIF(@ID > 0, IIF(ID = @ID, 'Y', 'N'), IIF(PARENT = 0, 'Y', 'N')) = 'Y' " +
			"  UNION ALL " +
			"  SELECT C.ID, C.NAME, C.PARENT, P.LEVEL + 1, ONEX.S_GETSALESMAN(SALESMAN) AS TEAMLEADER " +
			"  FROM ONEX.S_REGION AS C " +
			"  INNER JOIN CTE AS P ON C.PARENT = P.ID) " +
			"  INSERT INTO @TREE (ID, NAME, PARENT, LEVEL, TEAMLEADER) " +
			"  SELECT ID, NAME, PARENT, LEVEL, TEAMLEADER FROM CTE; " +
			"  RETURN; " +
			"END; ";
		}

		public static string DownTree() {
			return "CREATE FUNCTION ONEX.S_TREE " +
					"(@ID INT) " +
					"RETURNS TABLE " +
					"AS " +
					"RETURN WITH CTE(ID, NAME, LEVEL) AS " +
					"(SELECT ID, NAME, 1 AS LEVEL " +
					"FROM ONEX.S_REGION WHERE ID = @ID " +
					"UNION ALL " +
					"SELECT C.ID, C.NAME, P.LEVEL + 1 " +
					"FROM ONEX.S_REGION AS C " +
					"INNER JOIN CTE AS P ON C.PARENT = P.ID) " +
					"SELECT ID, NAME, LEVEL FROM CTE; ";
		}

		public static string UPLine() {
			return "CREATE FUNCTION ONEX.S_UPLINE " +
					 "(@ID INT) " +
					 "RETURNS TABLE " +
					 "AS " +
					 "RETURN WITH CTE(ID, NAME, PARENT, LEVEL) AS " +
					 "(SELECT ID, NAME, PARENT, 1 AS LEVEL " +
					 "FROM ONEX.S_REGION WHERE ID = @ID " +
					 "UNION ALL " +
					 "SELECT P.ID, P.NAME, P.PARENT, C.LEVEL + 1 " +
					 "FROM ONEX.S_REGION AS P " +
					 "INNER JOIN CTE AS C ON C.PARENT = P.ID) " +
					 "SELECT ID, NAME, PARENT, LEVEL FROM CTE; ";
		}

		public static string GetSNO() {
			return "CREATE PROCEDURE ONEX.S_GETSNO " +
							 "(@TYPE CHAR(1), @DATE DATETIME, " +
							 "@NUMBER VARCHAR(20) OUTPUT) " +
							 "AS " +
							 "SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @SNO INT = 0; " +
				"DECLARE @PREFIX VARCHAR(20); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET @NUMBER = ''; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  SELECT @SNO = SNO FROM ONEX.S_SNO WHERE TYPE = @TYPE AND YEAR = DATEPART(YEAR, @DATE) AND MONTH = DATEPART(MONTH, @DATE); " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    INSERT INTO ONEX.S_SNO (TYPE, YEAR, MONTH) VALUES (@TYPE, DATEPART(YEAR, @DATE), DATEPART(MONTH, @DATE)); " +
				"    SET @SNO = 0; " +
				"  END; " +
				"  SET @SNO = @SNO + 1; " +
				"  UPDATE ONEX.S_SNO SET SNO = @SNO WHERE TYPE = @TYPE AND YEAR = DATEPART(YEAR, @DATE) AND MONTH = DATEPART(MONTH, @DATE); " +
				"  SET @PREFIX = SUBSTRING(LTRIM(RTRIM(STR(DATEPART(YEAR, @DATE)))), 3, 2); " +
				"  SET @PREFIX = @PREFIX + '-' + SUBSTRING(UPPER(DATENAME(MONTH, @DATE)), 1, 3) + '-'; " +
				"  SET @NUMBER = LTRIM(RTRIM(STR(@SNO))); " +
				"  SET @NUMBER = REPLICATE('0', 8 - LEN(@NUMBER)) + @NUMBER; " +
				"  SET @NUMBER = @PREFIX + @NUMBER; " +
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

		public static string NECity() {
			return "CREATE PROCEDURE ONEX.NES_CITY " +
"  (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @STATE INT, @NID INT OUTPUT) " +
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
"  SELECT NAME FROM ONEX.STATE WHERE ID = @STATE; " +
"  IF @@ROWCOUNT = 0 " +
"  BEGIN " +
"    SET @ERROR = 'Invalid State or Province !'; " +
"    THROW @ENO, @ERROR, 51; " +
"  END; " +
"  IF @ID = 0 " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_CITY WHERE NAME = @NAME; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    INSERT INTO ONEX.S_CITY (NAME, STATE) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @STATE); " +
"    SELECT @NID = ID FROM @T; " +
"  END; " +
"  ELSE " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_CITY WHERE NAME = @NAME AND ID != @ID; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    UPDATE ONEX.S_CITY SET NAME = @NAME, STATE = @STATE WHERE ID = @ID; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'City is not available now !'; " +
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
		/// US_ADDRESS only updates an existing S_ADDRESS row and never inserts one. NES_REGION,
		/// NES_SALESMAN, NES_PARTNER and NES_CUSTOMER create these rows as '(None)' placeholders
		/// and store their IDs on the owning row, so callers edit them here by that ID. The city
		/// must exist, and an unknown address ID raises an error.
		/// </summary>
		public static string Address() {
			return "CREATE PROCEDURE ONEX.US_ADDRESS " +
"  (@OPERATOR INT, @SESSION INT, @ID INT, @ADA VARCHAR(100), @ADB VARCHAR(100), @CITY INT, @PIN VARCHAR(20), @MOBILE VARCHAR(20), @PHONE VARCHAR(100), @CONTACT VARCHAR(100), @EMAIL VARCHAR(100), @TIN VARCHAR(20), @WEBSITE VARCHAR(100)) " +
"AS " +
"SET NOCOUNT ON; " +
"SET XACT_ABORT ON; " +
"DECLARE @ENO INT = 99999; " +
"DECLARE @ERROR VARCHAR(200); " +
"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
"BEGIN TRY " +
"  BEGIN TRANSACTION; " +
"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
"  SELECT NAME FROM ONEX.S_CITY WHERE ID = @CITY; " +
"  IF @@ROWCOUNT = 0 " +
"  BEGIN " +
"    SET @ERROR = 'Invalid City !'; " +
"    THROW @ENO, @ERROR, 51; " +
"  END; " +
"  UPDATE ONEX.S_ADDRESS SET ADA = @ADA, ADB = @ADB, CITY = @CITY, PIN = @PIN, MOBILE = @MOBILE, PHONE = @PHONE, " +
"  CONTACT = @CONTACT, EMAIL = @EMAIL, TIN = @TIN, WEBSITE = @WEBSITE WHERE ID = @ID; " +
"  IF @@ROWCOUNT = 0 " +
"  BEGIN " +
"    THROW @ENO, 'Address is not available now !', 51; " +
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

		public static string NETarget() {
			return "CREATE PROCEDURE ONEX.NES_TARGET " +
"  (@OPERATOR INT, @SESSION INT, @TYPE CHAR(1), @ENTITY INT, @PERIOD CHAR(1), @AMOUNT DECIMAL(18, 4), @VISITS INT, @CUSTOMERS INT) " +
"AS " +
"SET NOCOUNT ON; " +
"SET XACT_ABORT ON; " +
"DECLARE @ENO INT = 99999; " +
"DECLARE @ERROR VARCHAR(200); " +
"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
"BEGIN TRY " +
"  BEGIN TRANSACTION; " +
"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
"  IF @TYPE = 'R' " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.S_REGION WHERE ID = @ENTITY; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Region !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  ELSE " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.S_SALESMAN WHERE ID = @ENTITY; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Salesman !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  SELECT AMOUNT FROM ONEX.S_TARGET WHERE TYPE = @TYPE AND ENTITY = @ENTITY; " +
"  IF @@ROWCOUNT = 0 " +
"  BEGIN " +
"    INSERT INTO ONEX.S_TARGET (TYPE, ENTITY) VALUES (@TYPE, @ENTITY); " +
"  END; " +
"  UPDATE ONEX.S_TARGET SET PERIOD = @PERIOD, AMOUNT = @AMOUNT, VISITS = @VISITS, CUSTOMERS = @CUSTOMERS " +
"  WHERE TYPE = @TYPE AND ENTITY = @ENTITY; " +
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
		/// NES_GLOCATION stores a latitude and longitude per TYPE and ENTITY, using the same
		/// insert-then-update upsert as NES_TARGET. Types R, S, P and C check the entity in
		/// S_REGION, S_SALESMAN, S_PARTNER or S_CUSTOMER; any other letter passes with no entity
		/// check. DECIMAL(10, 8) and DECIMAL(11, 8) leave two and three whole digits, enough for
		/// ±90 and ±180.
		/// </summary>
		public static string NEGLocation() {
			return "CREATE PROCEDURE ONEX.NES_GLOCATION " +
"  (@OPERATOR INT, @SESSION INT, @TYPE CHAR(1), @ENTITY INT, @LATITUDE DECIMAL(10, 8), @LONGITUDE DECIMAL(11, 8)) " +
"AS " +
"SET NOCOUNT ON; " +
"SET XACT_ABORT ON; " +
"DECLARE @ENO INT = 99999; " +
"DECLARE @ERROR VARCHAR(200); " +
"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
"BEGIN TRY " +
"  BEGIN TRANSACTION; " +
"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
"  IF @TYPE = 'R' " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.S_REGION WHERE ID = @ENTITY; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Region !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @TYPE = 'S' " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.S_SALESMAN WHERE ID = @ENTITY; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Salesman !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @TYPE = 'P' " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.S_PARTNER WHERE ID = @ENTITY; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Partner !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @TYPE = 'C' " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.S_CUSTOMER WHERE ID = @ENTITY; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Customer !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  SELECT LATITUDE FROM ONEX.S_GLOCATION WHERE TYPE = @TYPE AND ENTITY = @ENTITY; " +
"  IF @@ROWCOUNT = 0 " +
"  BEGIN " +
"    INSERT INTO ONEX.S_GLOCATION (TYPE, ENTITY) VALUES (@TYPE, @ENTITY); " +
"  END; " +
"  UPDATE ONEX.S_GLOCATION SET LATITUDE = @LATITUDE, LONGITUDE = @LONGITUDE WHERE TYPE = @TYPE AND ENTITY = @ENTITY; " +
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

		public static string NERegion() {
			return "CREATE PROCEDURE ONEX.NES_REGION " +
"  (@OPERATOR INT, @SESSION INT, @ID INT, @PARENT INT, @SALESMAN INT, @NAME VARCHAR(100), @DESCRIPTION VARCHAR(500), @NID INT OUTPUT) " +
"AS " +
"SET NOCOUNT ON; " +
"SET XACT_ABORT ON; " +
"DECLARE @ADDRESS INT = 0; " +
"DECLARE @T TABLE (ID INT); " +
"DECLARE @ENO INT = 99999; " +
"DECLARE @ERROR VARCHAR(200); " +
"SET @NID = 0; " +
"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
"BEGIN TRY " +
"  BEGIN TRANSACTION; " +
"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
"  IF @SALESMAN > 0 " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.S_SALESMAN WHERE ID = @SALESMAN; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Team Leader !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    /* Already Team Leader Here */ " +
"    IF EXISTS (SELECT U.ID FROM ONEX.S_UPLINE(@PARENT) AS U INNER JOIN ONEX.S_REGION AS R ON U.ID = R.ID " +
"    WHERE R.SALESMAN = @SALESMAN) " +
"    BEGIN " +
"      SET @ERROR = 'Need not select\nthe same Team Leader again here !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @ID = 0 " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_REGION WHERE NAME = @NAME; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    INSERT INTO ONEX.S_REGION (PARENT, SALESMAN, NAME, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES " +
"    (@PARENT, @SALESMAN, @NAME, @DESCRIPTION); " +
"    SELECT @NID = ID FROM @T; " +
"    DELETE FROM @T; " +
"    INSERT INTO ONEX.S_ADDRESS (ADA) OUTPUT INSERTED.ID INTO @T VALUES ('(None)'); " +
"    SELECT @ADDRESS = ID FROM @T; " +
"    UPDATE ONEX.S_REGION SET ADDRESS = @ADDRESS WHERE ID = @NID; " +
"  END; " +
"  ELSE " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_REGION WHERE NAME = @NAME AND ID != @ID; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    /* Cyclic */ " +
"    IF @PARENT > 0 " +
"    BEGIN " +
"      IF EXISTS (SELECT ID FROM ONEX.S_TREE(@ID) WHERE ID = @PARENT) " +
"      BEGIN " +
"        SET @ERROR = 'Can not choose\na child or itself as the parent !'; " +
"        THROW @ENO, @ERROR, 51; " +
"      END; " +
"    END; " +
"    UPDATE ONEX.S_REGION SET PARENT = @PARENT, SALESMAN = @SALESMAN, NAME = @NAME, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Region is not available now !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  /* Only One Team Leader Down the Line */ " +
"  EXEC ONEX.S_ONETL 0; " +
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

		public static string OneTL() {
			return "CREATE PROCEDURE ONEX.S_ONETL " +
"  (@PARENT INT) " +
"AS " +
"SET NOCOUNT ON; " +
"SET XACT_ABORT ON; " +
"DECLARE @SALESMAN INT; " +
"DECLARE @ID INT; " +
"DECLARE @CHILDREN TABLE (SNO INT, ID INT); " +
"DECLARE @COUNT INT; " +
"DECLARE @COUNTER INT; " +
"INSERT INTO @CHILDREN SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, ID FROM ONEX.S_REGION WHERE PARENT = @PARENT; " +
"SELECT @COUNT = COUNT(*) FROM @CHILDREN; " +
"SET @COUNTER = 0; " +
"WHILE @COUNTER < @COUNT " +
"BEGIN " +
"  SET @COUNTER = @COUNTER + 1; " +
"  SET @ID = 0; " +
"  SELECT @ID = ID FROM @CHILDREN WHERE SNO = @COUNTER; " +
"  SET @SALESMAN = 0; " +
"  SELECT @SALESMAN = SALESMAN FROM ONEX.S_REGION WHERE ID = @ID; " +
"  IF @SALESMAN > 0 " +
"  BEGIN " +
"    UPDATE ONEX.S_REGION SET SALESMAN = 0 FROM ONEX.S_TREE(@ID) AS H INNER JOIN ONEX.S_REGION AS R ON H.ID = R.ID " +
"    WHERE R.ID != @ID AND R.SALESMAN = @SALESMAN; " +
"  END; " +
"  EXEC ONEX.S_ONETL @ID; " +
"END; " +
"RETURN;";
		}

		public static string NERoute() {
			return "CREATE PROCEDURE ONEX.NES_ROUTE " +
"  (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @REGION INT, @LROUTE INT, @DESCRIPTION VARCHAR(500), @NID INT OUTPUT) " +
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
"  SELECT NAME FROM ONEX.S_REGION WHERE ID = @REGION; " +
"  IF @@ROWCOUNT = 0 " +
"  BEGIN " +
"    SET @ERROR = 'Invalid Region!'; " +
"    THROW @ENO, @ERROR, 51; " +
"  END; " +
"  IF @LROUTE > 0 " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.ROUTE WHERE ID = @LROUTE; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Route (LEAD) !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @ID = 0 " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_ROUTE WHERE NAME = @NAME; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    INSERT INTO ONEX.S_ROUTE (NAME, REGION, LROUTE, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @REGION, @LROUTE, @DESCRIPTION); " +
"    SELECT @NID = ID FROM @T; " +
"  END; " +
"  ELSE " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_ROUTE WHERE NAME = @NAME AND ID != @ID; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    UPDATE ONEX.S_ROUTE SET NAME = @NAME, REGION = @REGION, LROUTE = @LROUTE, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Route is not available now !'; " +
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

		public static string NESalesman() {
			return "CREATE PROCEDURE ONEX.NES_SALESMAN " +
"  (@OPERATOR INT, @SESSION INT, @ID INT, @LSALESMAN INT, @NAME VARCHAR(100), @JOINED DATETIME, @TERMINATED DATETIME, @ACTIVE CHAR(1), @USERID VARCHAR(10), @DESCRIPTION VARCHAR(500), @NID INT OUTPUT) " +
"AS " +
"SET NOCOUNT ON; " +
"SET XACT_ABORT ON; " +
"DECLARE @ADDRESS INT = 0; " +
"DECLARE @T TABLE (ID INT); " +
"DECLARE @ENO INT = 99999; " +
"DECLARE @ERROR VARCHAR(200); " +
"SET @NID = 0; " +
"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
"BEGIN TRY " +
"  BEGIN TRANSACTION; " +
"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
"  IF @LSALESMAN > 0 " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.SALESMAN WHERE ID = @LSALESMAN; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Salesman (LEAD) !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @JOINED IS NULL " +
"  BEGIN " +
"    SET @ACTIVE = 'N'; " +
"    SET @TERMINATED  = NULL; " +
"  END; " +
"  IF @TERMINATED IS NOT NULL " +
"  BEGIN " +
"    SET @ACTIVE = 'N'; " +
"    IF @TERMINATED < @JOINED " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Termination Date !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @ID = 0 " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_SALESMAN WHERE NAME = @NAME; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    INSERT INTO ONEX.S_SALESMAN (LSALESMAN, NAME, JOINED, TERMINATED, ACTIVE, USERID, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES " +
"    (@LSALESMAN, @NAME, @JOINED, @TERMINATED, @ACTIVE, @USERID, @DESCRIPTION); " +
"    SELECT @NID = ID FROM @T; " +
"    DELETE FROM @T; " +
"    INSERT INTO ONEX.S_ADDRESS (ADA) OUTPUT INSERTED.ID INTO @T VALUES ('(None)'); " +
"    SELECT @ADDRESS = ID FROM @T; " +
"    UPDATE ONEX.S_SALESMAN SET ADDRESS = @ADDRESS WHERE ID = @NID; " +
"  END; " +
"  ELSE " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_SALESMAN WHERE NAME = @NAME AND ID != @ID; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    UPDATE ONEX.S_SALESMAN SET LSALESMAN = @LSALESMAN, NAME = @NAME, " +
"    JOINED = @JOINED, TERMINATED = @TERMINATED, ACTIVE = @ACTIVE, USERID = @USERID, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Salesman is not available now !'; " +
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
		/// NES_PARTNER follows the same create-or-edit path as NES_SALESMAN but has no foreign keys
		/// to check. The name must be unique, a '(None)' address is linked on creation, and an edit
		/// that finds no row raises an error.
		/// </summary>
		public static string NEPartner() {
			return "CREATE PROCEDURE ONEX.NES_PARTNER " +
"  (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @USERID VARCHAR(10), @DESCRIPTION VARCHAR(500), @NID INT OUTPUT) " +
"AS " +
"SET NOCOUNT ON; " +
"SET XACT_ABORT ON; " +
"DECLARE @ADDRESS INT = 0; " +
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
"    SELECT ID FROM ONEX.S_PARTNER WHERE NAME = @NAME; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    INSERT INTO ONEX.S_PARTNER (NAME, USERID, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES " +
"    (@NAME, @USERID, @DESCRIPTION); " +
"    SELECT @NID = ID FROM @T; " +
"    DELETE FROM @T; " +
"    INSERT INTO ONEX.S_ADDRESS (ADA) OUTPUT INSERTED.ID INTO @T VALUES ('(None)'); " +
"    SELECT @ADDRESS = ID FROM @T; " +
"    UPDATE ONEX.S_PARTNER SET ADDRESS = @ADDRESS WHERE ID = @NID; " +
"  END; " +
"  ELSE " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_PARTNER WHERE NAME = @NAME AND ID != @ID; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    UPDATE ONEX.S_PARTNER SET NAME = @NAME, USERID = @USERID, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Partner is not available now !'; " +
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

		public static string NECustomer() {
			return "CREATE PROCEDURE ONEX.NES_CUSTOMER " +
"  (@OPERATOR INT, @SESSION INT, @ID INT, @LLOCATION INT, @LACCOUNT INT, @PARTNER INT, @ROUTE INT, @PRICECATEGORY INT, @NAME VARCHAR(100), @CREDITLIMIT DECIMAL(18, 4), @DESCRIPTION VARCHAR(500), @NID INT OUTPUT) " +
"AS " +
"SET NOCOUNT ON; " +
"SET XACT_ABORT ON; " +
"DECLARE @ADDRESS INT = 0; " +
"DECLARE @T TABLE (ID INT); " +
"DECLARE @ENO INT = 99999; " +
"DECLARE @ERROR VARCHAR(200); " +
"SET @NID = 0; " +
"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
"BEGIN TRY " +
"  BEGIN TRANSACTION; " +
"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
"  IF @LLOCATION > 0 " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.LOCATION WHERE ID = @LLOCATION; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Location (LEAD) !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @LACCOUNT > 0 AND @PARTNER > 0 " +
"  BEGIN " +
"    SET @ERROR = 'Can not be a Customer of the Company and a Partner at the same time !'; " +
"    THROW @ENO, @ERROR, 51; " +
"  END; " +
"  IF @LACCOUNT = 0 AND @PARTNER = 0 " +
"  BEGIN " +
"    SET @ERROR = 'Must be a Customer of the Company or a Partner !'; " +
"    THROW @ENO, @ERROR, 51; " +
"  END; " +
"  IF @LACCOUNT > 0 " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.ACCOUNT WHERE ID = @LACCOUNT; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Account (LEAD) !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  IF @PARTNER > 0 " +
"  BEGIN " +
"    SELECT NAME FROM ONEX.S_PARTNER WHERE ID = @PARTNER; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Invalid Partner !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"  END; " +
"  SELECT NAME FROM ONEX.S_ROUTE WHERE ID = @ROUTE; " +
"  IF @@ROWCOUNT = 0 " +
"  BEGIN " +
"    SET @ERROR = 'Invalid Route !'; " +
"    THROW @ENO, @ERROR, 51; " +
"  END; " +
"  IF @ID = 0 " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_CUSTOMER WHERE NAME = @NAME; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    INSERT INTO ONEX.S_CUSTOMER (LLOCATION, LACCOUNT, PARTNER, ROUTE, NAME, PRICECATEGORY, CREDITLIMIT, DESCRIPTION) " +
"    OUTPUT INSERTED.ID INTO @T VALUES " +
"    (@LLOCATION, @LACCOUNT, @PARTNER, @ROUTE, @NAME, @PRICECATEGORY, @CREDITLIMIT, @DESCRIPTION); " +
"    SELECT @NID = ID FROM @T; " +
"    DELETE FROM @T; " +
"    INSERT INTO ONEX.S_ADDRESS (ADA) OUTPUT INSERTED.ID INTO @T VALUES ('(None)'); " +
"    SELECT @ADDRESS = ID FROM @T; " +
"    UPDATE ONEX.S_CUSTOMER SET ADDRESS = @ADDRESS WHERE ID = @NID; " +
"  END; " +
"  ELSE " +
"  BEGIN " +
"    SELECT ID FROM ONEX.S_CUSTOMER WHERE NAME = @NAME AND ID != @ID; " +
"    IF @@ROWCOUNT > 0 " +
"    BEGIN " +
"      SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
"      THROW @ENO, @ERROR, 51; " +
"    END; " +
"    UPDATE ONEX.S_CUSTOMER SET LLOCATION = @LLOCATION, LACCOUNT = @LACCOUNT, PARTNER = @PARTNER, ROUTE = @ROUTE, " +
"    NAME = @NAME, PRICECATEGORY = @PRICECATEGORY, CREDITLIMIT = @CREDITLIMIT, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
"    IF @@ROWCOUNT = 0 " +
"    BEGIN " +
"      SET @ERROR = 'Customer is not available now !'; " +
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
	}
}
