/*
 * Produces SQL Server DDL text for the online ordering part of the ONEX schema, plus a small
 * DataTable helper for bill lines. Each string method returns one CREATE TYPE, PROCEDURE or
 * FUNCTION statement and runs nothing itself. Online users log in through OLLOGIN, which stores a
 * random session number on their row. The order and receipt procedures re-check that number
 * through VALIDATEOLSESSION before touching ONEX.OHEAD and ONEX.ODETAIL, while operator procedures
 * use ONEX.VALIDATESESSION instead. Order headers move from status 'O' to 'C' at checkout, to 'P'
 * when processed, and back to 'C' on reversal; receipts start at 'C'.
 */
using System.Data;

namespace Dorleno {
	public static partial class OnlineSQL {

		/// <summary>
		/// Table type with seven columns; GetOlBillTypeTable must keep the same names, the same
		/// order and compatible types.
		/// </summary>
		public static string OLBillType() {
			return "CREATE TYPE ONEX.OLBILLTYPE AS TABLE (SNO INT, GOODS INT, BATCH INT, FREE CHAR(1), QUANTITY  DECIMAL(18,4), RATE DECIMAL(18,4), DISCOUNT DECIMAL(18,4)); ";
		}

		/// <summary>
		/// Builds an empty DataTable that matches OLBILLTYPE: int for INT, string for CHAR(1) and
		/// decimal for DECIMAL(18,4). When a DataTable is sent as a table-valued parameter, ADO.NET
		/// matches columns by position, so reordering these columns or the SQL type breaks the
		/// mapping.
		/// </summary>
		public static DataTable GetOlBillTypeTable() {
			return new() { Columns = {
				new DataColumn("SNO", typeof(int)),
				new DataColumn("GOODS", typeof(int)),
				new DataColumn("BATCH", typeof(int)),
				new DataColumn("FREE", typeof(string)),
				new DataColumn("QUANTITY", typeof(decimal)),
				new DataColumn("RATE", typeof(decimal)),
				new DataColumn("DISCOUNT", typeof(decimal))
			}};
		}

		/// <summary>
		/// Creates a line with non-null defaults (zeros and FREE = 'N') and adds it to T before
		/// returning, so the caller fills in a row that is already in the table. T needs every
		/// column named here, as built by GetOlBillTypeTable, or the indexer throws.
		/// </summary>
		public static DataRow GetOlBillLine(DataTable T) {
			DataRow r = T.NewRow();
			r["SNO"] = 0; r["GOODS"] = 0; r["BATCH"] = 0; r["FREE"] = "N"; r["QUANTITY"] = 0; r["RATE"] = 0; r["DISCOUNT"] = 0;
			T.Rows.Add(r);
			return r;
		}

		public static string OlLogin() {
			// The session comes from 4 random bytes read as a BIGINT in 0..4294967295, taken
			// modulo 8999999 and offset by 1000000, so it lies in 1000000..9999998. For example, a
			// raw 9000000 gives 1 + 1000000 = 1000001. A new login overwrites OLSESSION, so any
			// earlier session for that user stops validating.
			return "CREATE PROCEDURE ONEX.OLLOGIN (@USERTYPE CHAR(1), @USERID INT, @PASSWORD VARCHAR(10), @SESSION INT OUTPUT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @VALID CHAR(1) = 'N'; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200) = 'Invalid User ID or Password !'; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  SELECT @SESSION = CAST(CAST(CRYPT_GEN_RANDOM(4) AS BIGINT) % (9999999 - 1000000) AS INT) + 1000000; " +
				"  IF @USERTYPE = 'A' " +
				"  BEGIN " +
				"    SELECT ID FROM ONEX.ACCOUNT WHERE ID = @USERID AND OLPASSWORD = @PASSWORD; " +
				"    IF @@ROWCOUNT = 0 " +
				"    BEGIN " +
				"      THROW @ENO, @ERROR, 51; " +
				"    END; " +
				"    UPDATE ONEX.ACCOUNT SET OLSESSION = @SESSION WHERE ID = @USERID; " +
				"    SET @VALID = 'Y'; " +
				"  END; " +
				"  IF @USERTYPE = 'U' " +
				"  BEGIN " +
				"    SELECT ID FROM ONEX.OPERATOR WHERE ID = @USERID AND OLPASSWORD = @PASSWORD; " +
				"    IF @@ROWCOUNT = 0 " +
				"    BEGIN " +
				"      THROW @ENO, @ERROR, 51; " +
				"    END; " +
				"    UPDATE ONEX.OPERATOR SET OLSESSION = @SESSION WHERE ID = @USERID; " +
				"    SET @VALID = 'Y'; " +
				"  END; " +
				"  IF @USERTYPE = 'P' " +
				"  BEGIN " +
				"    SELECT ID FROM ONEX.PEOPLE WHERE ID = @USERID AND OLPASSWORD = @PASSWORD; " +
				"    IF @@ROWCOUNT = 0 " +
				"    BEGIN " +
				"      THROW @ENO, @ERROR, 51; " +
				"    END; " +
				"    UPDATE ONEX.PEOPLE SET OLSESSION = @SESSION WHERE ID = @USERID; " +
				"    SET @VALID = 'Y'; " +
				"  END; " +
				"  IF @USERTYPE = 'S' " +
				"  BEGIN " +
				"    SELECT ID FROM ONEX.SALESMAN WHERE ID = @USERID AND OLPASSWORD = @PASSWORD; " +
				"    IF @@ROWCOUNT = 0 " +
				"    BEGIN " +
				"      THROW @ENO, @ERROR, 51; " +
				"    END; " +
				"    UPDATE ONEX.SALESMAN SET OLSESSION = @SESSION WHERE ID = @USERID; " +
				"    SET @VALID = 'Y'; " +
				"  END; " +
				"  IF @USERTYPE = 'C' " +
				"  BEGIN " +
				"    SELECT ID FROM ONEX.CARDHOLDER WHERE ID = @USERID AND OLPASSWORD = @PASSWORD; " +
				"    IF @@ROWCOUNT = 0 " +
				"    BEGIN " +
				"      THROW @ENO, @ERROR, 51; " +
				"    END; " +
				"    UPDATE ONEX.CARDHOLDER SET OLSESSION = @SESSION WHERE ID = @USERID; " +
				"    SET @VALID = 'Y'; " +
				"  END; " +
				"  IF @VALID != 'Y' " +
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

		public static string ValidateOlSession() {
			return "CREATE PROCEDURE ONEX.VALIDATEOLSESSION (@USERTYPE CHAR(1), @USERID INT, @SESSION INT) AS " +
				"SET NOCOUNT ON; " +
				"DECLARE @CSESSION INT; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @EMG VARCHAR(200) = 'Current session is not valid or has expired !'; " +
				"IF @USERTYPE = 'A' " +
				"BEGIN " +
				"  SET @CSESSION = (SELECT OLSESSION FROM ONEX.ACCOUNT WHERE ID = @USERID); " +
				"END; " +
				"IF @USERTYPE = 'U' " +
				"BEGIN " +
				"  SET @CSESSION = (SELECT OLSESSION FROM ONEX.OPERATOR WHERE ID = @USERID); " +
				"END; " +
				"IF @USERTYPE = 'P' " +
				"BEGIN " +
				"  SET @CSESSION = (SELECT OLSESSION FROM ONEX.PEOPLE WHERE ID = @USERID); " +
				"END; " +
				"IF @USERTYPE = 'S' " +
				"BEGIN " +
				"  SET @CSESSION = (SELECT OLSESSION FROM ONEX.SALESMAN WHERE ID = @USERID); " +
				"END; " +
				"IF @USERTYPE = 'C' " +
				"BEGIN " +
				"  SET @CSESSION = (SELECT OLSESSION FROM ONEX.CARDHOLDER WHERE ID = @USERID); " +
				"END; " +
				"IF @CSESSION IS NULL " +
				"BEGIN " +
				"  THROW @ENO, @EMG, 51; " +
				"END; " +
				"IF @SESSION != @CSESSION " +
				"BEGIN " +
				"  THROW @ENO, @EMG, 51; " +
				"END; " +
				"RETURN; ";
		}

		public static string GetOnlineName() {
			return "CREATE FUNCTION ONEX.GETONLINENAME (@USERTYPE CHAR(1), @ID INT, @ACCOUNT INT) RETURNS VARCHAR(100) AS " +
				"BEGIN " +
				"  DECLARE @NAME VARCHAR(100); " +
				"  IF @USERTYPE = 'A' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @ID; " +
				"  END; " +
				"  IF @USERTYPE = 'U' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.OPERATOR WHERE ID = @ID; " +
				"  END; " +
				"  IF @USERTYPE = 'P' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.PEOPLE WHERE ID = @ID; " +
				"  END; " +
				"  IF @USERTYPE = 'S' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT; " +
				"  END; " +
				"  IF @USERTYPE = 'C' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.CARDHOLDER WHERE ID = @ID; " +
				"  END; " +
				"  SET @NAME = COALESCE(@NAME, ''); " +
				"  RETURN @NAME; " +
				"END;";
		}

		public static string GetPOLName() {
			return "CREATE FUNCTION ONEX.GETPOLNAME (@USERTYPE CHAR(1), @ID INT) RETURNS VARCHAR(100) AS " +
				"BEGIN " +
				"  DECLARE @NAME VARCHAR(100); " +
				"  IF @USERTYPE = 'A' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @ID; " +
				"  END; " +
				"  IF @USERTYPE = 'U' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.OPERATOR WHERE ID = @ID; " +
				"  END; " +
				"  IF @USERTYPE = 'P' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.PEOPLE WHERE ID = @ID; " +
				"  END; " +
				"  IF @USERTYPE = 'S' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.SALESMAN WHERE ID = @ID; " +
				"  END; " +
				"  IF @USERTYPE = 'C' " +
				"  BEGIN " +
				"    SELECT @NAME = NAME FROM ONEX.CARDHOLDER WHERE ID = @ID; " +
				"  END; " +
				"  SET @NAME = COALESCE(@NAME, ''); " +
				"  RETURN @NAME; " +
				"END;";
		}

		/// <summary>
		/// Number of detail lines under one order header; 0 when the header has none.
		/// </summary>
		public static string GetOnlineCount() {
			return "CREATE FUNCTION ONEX.GETONLINECOUNT (@OHEAD INT) RETURNS INT AS " +
				"BEGIN " +
				"  DECLARE @COUNT INT = 0; " +
				"  SELECT @COUNT = COUNT(*) FROM ONEX.ODETAIL WHERE OHEAD = @OHEAD; " +
				"  SET @COUNT = COALESCE(@COUNT, 0); " +
				"  RETURN @COUNT; " +
				"END;";
		}

		/// <summary>
		/// Totals the stored AMOUNT of an order's lines. SUM over no rows yields NULL, which
		/// COALESCE turns into 0, so an empty order reports 0.0000 rather than NULL.
		/// </summary>
		public static string GetOnlineAmount() {
			return "CREATE FUNCTION ONEX.GETONLINEAMOUNT (@OHEAD INT) RETURNS DECIMAL(18,4) AS " +
				"BEGIN " +
				"  DECLARE @AMOUNT DECIMAL(18,4) = 0; " +
				"  SELECT @AMOUNT = SUM(AMOUNT) FROM ONEX.ODETAIL WHERE OHEAD = @OHEAD; " +
				"  SET @AMOUNT = COALESCE(@AMOUNT, 0); " +
				"  RETURN @AMOUNT; " +
				"END;";
		}

		public static string RegisterOl() {
			// Serializable isolation holds the range locks taken by the duplicate checks until
			// commit, so two concurrent registrations with the same number cannot both pass the
			// checks and commit.
			return "CREATE PROCEDURE ONEX.REGISTEROL (@NAME VARCHAR(50), @ADA VARCHAR(100), @ADB VARCHAR(100), @CITY VARCHAR(50), @ZIP VARCHAR(10), @MOBILE VARCHAR(50), @EMAIL VARCHAR(100), @NID INT OUTPUT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @T TABLE (ID INT); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200) = 'Mobile Number ' + @MOBILE + ' is already registered !'; " +
				"SET @NID = 0; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  SELECT ID FROM ONEX.POSADDRESS WHERE CHARINDEX(@MOBILE, MOBILE) > 0; " +
				"  IF @@ROWCOUNT > 0 " +
				"  BEGIN " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  SELECT ID FROM ONEX.OLADDRESS WHERE CHARINDEX(@MOBILE, MOBILE) > 0; " +
				"  IF @@ROWCOUNT > 0 " +
				"  BEGIN " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  INSERT INTO ONEX.OLADDRESS (NAME, ADA, ADB, CITY, PIN, MOBILE, EMAIL) " +
				"  OUTPUT INSERTED.ID INTO @T VALUES " +
				"  (@NAME, @ADA, @ADB, @CITY, @ZIP, @MOBILE, @EMAIL); " +
				"  SELECT @NID = ID FROM @T; " +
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

		public static string AddPeople() {
			// Order matters here. PEOPLE is inserted first because POSADDRESS stores the new
			// person's ID, and PEOPLE.POSADDRESS is then set from the address's ID. @T is emptied
			// between the two inserts so that SELECT @POS reads only the address ID. The mobile
			// number is checked against POSADDRESS by substring, as in REGISTEROL.
			return "CREATE PROCEDURE ONEX.ADDPEOPLE (@OPERATOR INT, @SESSION INT, @COUNTRY INT, @STATE INT, @REGISTER INT, @NAME VARCHAR(50), " +
				"@ADA VARCHAR(100), @ADB VARCHAR(100), @CITY VARCHAR(50), @PIN VARCHAR(10), @MOBILE VARCHAR(50), @EMAIL VARCHAR(100), @NID INT OUTPUT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @POS INT; " +
				"DECLARE @T TABLE (ID INT); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200) = 'Mobile Number ' + @MOBILE + ' is already registered !'; " +
				"SET @NID = 0; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  SELECT NAME FROM ONEX.OLADDRESS WHERE ID = @REGISTER; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    THROW @ENO, 'Selected New Registration is not available now !', 51; " +
				"  END; " +
				"  SELECT ID FROM ONEX.POSADDRESS WHERE CHARINDEX(@MOBILE, MOBILE) > 0; " +
				"  IF @@ROWCOUNT > 0 " +
				"  BEGIN " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  INSERT INTO ONEX.PEOPLE (NAME, COUNTRY, SOUNDEXCODE) OUTPUT INSERTED.ID INTO @T VALUES " +
				"  (@NAME, @COUNTRY, SOUNDEX(@NAME)); " +
				"  SELECT @NID = ID FROM @T; " +
				"  DELETE FROM @T; " +
				"  INSERT INTO ONEX.POSADDRESS (NAME, PEOPLE, ADDRESSA, ADDRESSB, CITY, STATE, PIN, MOBILE, EMAIL) " +
				"  OUTPUT INSERTED.ID INTO @T VALUES " +
				"  (@NAME, @NID, @ADA, @ADB, @CITY, @STATE, @PIN, @MOBILE, @EMAIL); " +
				"  SELECT @POS = ID FROM @T; " +
				"  UPDATE ONEX.PEOPLE SET POSADDRESS = @POS WHERE ID = @NID; " +
				"  DELETE FROM ONEX.OLADDRESS WHERE ID = @REGISTER; " +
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
		/// Operator rejection of a pending registration. After the session check, it fails if the
		/// OLADDRESS row is gone, for example because ADDPEOPLE already converted it; otherwise it
		/// deletes the row.
		/// </summary>
		public static string DeleteOl() {
			return "CREATE PROCEDURE ONEX.DELETEOL (@OPERATOR INT, @SESSION INT, @REGISTER INT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  SELECT NAME FROM ONEX.OLADDRESS WHERE ID = @REGISTER; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    THROW @ENO, 'Selected New Registration is not available now !', 51; " +
				"  END; " +
				"  DELETE FROM ONEX.OLADDRESS WHERE ID = @REGISTER; " +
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

		public static string NewOlPO() {
			// DATESORT, NUMBER and TRANSORT are derived from the identity ID, which exists only
			// after the insert, so a second UPDATE fills them in the same transaction. TRANSORT is
			// the date sort value concatenated with the alphanumeric number.
			return "CREATE PROCEDURE ONEX.NEWOLPO (@USERTYPE CHAR(1), @USERID INT, @SESSION INT, @ACCOUNT INT, @DATE DATETIME, @ID INT OUTPUT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @T TABLE (ID INT); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATEOLSESSION @USERTYPE, @USERID, @SESSION; " +
				"  SELECT ID FROM ONEX.OHEAD WHERE TYPE = 'O' AND USERTYPE = @USERTYPE AND USERID = @USERID AND ACCOUNT = @ACCOUNT AND STATUS = 'O'; " +
				"  IF @@ROWCOUNT > 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'An open Purchase Order already exists !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  INSERT INTO ONEX.OHEAD (TYPE, USERTYPE, USERID, ACCOUNT, DATE, CDATE) OUTPUT INSERTED.ID INTO @T VALUES " +
				"  ('O', @USERTYPE, @USERID, @ACCOUNT, @DATE, ONEX.TOLOCALDATETIME(GETDATE())); " +
				"  SELECT @ID = ID FROM @T; " +
				"  UPDATE ONEX.OHEAD SET DATESORT = ONEX.GETDATESORT(DATE), NUMBER = ONEX.ALPHANUMBER(ID), " +
				"  TRANSORT = ONEX.GETDATESORT(DATE) + ONEX.ALPHANUMBER(ID) WHERE ID = @ID; " +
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
		/// Adds one goods line to the caller's open order for the account. Quantity, rate and
		/// amount are stored as given; nothing here derives AMOUNT from the other two, and
		/// GETONLINEAMOUNT sums the stored value. A goods ID already on the order is refused rather
		/// than merged, so changing a line means calling DELETEOLPOGOODS and then ADDOLPOGOODS.
		/// </summary>
		public static string AddOlPOGoods() {
			// If no line exists, the assignment SELECT leaves @ODETAIL null, and COALESCE turns
			// that into 0 so the insert branch is taken.
			return "CREATE PROCEDURE ONEX.ADDOLPOGOODS (@USERTYPE CHAR(1), @USERID INT, @SESSION INT, @ACCOUNT INT, @GOODS INT, " +
				"@QUANTITY DECIMAL(18,4), @RATE DECIMAL(18,4), @AMOUNT DECIMAL(18,4)) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @OHEAD INT; " +
				"DECLARE @ODETAIL INT; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATEOLSESSION @USERTYPE, @USERID, @SESSION; " +
				"  SELECT @OHEAD = ID FROM ONEX.OHEAD WHERE TYPE = 'O' AND USERTYPE = @USERTYPE AND USERID = @USERID AND ACCOUNT = @ACCOUNT AND STATUS = 'O'; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'There is no open Purchase Order !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  SELECT @ODETAIL = ID FROM ONEX.ODETAIL WHERE OHEAD = @OHEAD AND GOODS = @GOODS; " +
				"  SET @ODETAIL = COALESCE(@ODETAIL, 0); " +
				"  IF @ODETAIL = 0 " +
				"  BEGIN " +
				"    INSERT INTO ONEX.ODETAIL (OHEAD, GOODS, QUANTITY, RATE, AMOUNT) VALUES (@OHEAD, @GOODS, @QUANTITY, @RATE, @AMOUNT); " +
				"  END; " +
				"  ELSE " +
				"  BEGIN " +
				"    SET @ERROR = 'Selected item is already present !'; " +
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

		public static string DeleteOlPOGoods() {
			return "CREATE PROCEDURE ONEX.DELETEOLPOGOODS (@USERTYPE CHAR(1), @USERID INT, @SESSION INT, @ACCOUNT INT, @GOODS INT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @OHEAD INT; " +
				"DECLARE @ODETAIL INT; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATEOLSESSION @USERTYPE, @USERID, @SESSION; " +
				"  SELECT @OHEAD = ID FROM ONEX.OHEAD WHERE TYPE = 'O' AND USERTYPE = @USERTYPE AND USERID = @USERID AND ACCOUNT = @ACCOUNT AND STATUS = 'O'; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'There is no open Purchase Order !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  SELECT @ODETAIL = ID FROM ONEX.ODETAIL WHERE OHEAD = @OHEAD AND GOODS = @GOODS; " +
				"  IF @@ROWCOUNT != 1 " +
				"  BEGIN " +
				"    SET @ERROR = 'Seleted item is not present !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  DELETE FROM ONEX.ODETAIL WHERE ID = @ODETAIL;" +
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
		/// Closes the caller's open order by setting STATUS 'C' along with the urgent flag and
		/// message. After this, ADDOLPOGOODS, DELETEOLPOGOODS and DELETEOLPO no longer find the
		/// order because they require STATUS 'O', and NEWOLPO can open a new one for the same
		/// account.
		/// </summary>
		public static string CheckOutOlPO() {
			return "CREATE PROCEDURE ONEX.CHECKOUTOLPO (@USERTYPE CHAR(1), @USERID INT, @SESSION INT, @ACCOUNT INT, @URGENT CHAR(1), @MESSAGE VARCHAR(100)) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @OHEAD INT; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATEOLSESSION @USERTYPE, @USERID, @SESSION; " +
				"  SELECT @OHEAD = ID FROM ONEX.OHEAD WHERE TYPE = 'O' AND USERTYPE = @USERTYPE AND USERID = @USERID AND ACCOUNT = @ACCOUNT AND STATUS = 'O'; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'There is no open Purchase Order !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  UPDATE ONEX.OHEAD SET STATUS = 'C', URGENT = @URGENT, MESSAGE = @MESSAGE WHERE ID = @OHEAD; " +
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
		/// Marks a header as processed by moving STATUS from 'C' to 'P'; any other status or a
		/// missing ID raises the same error. It takes no session arguments and filters on no TYPE,
		/// so it applies to any OHEAD row, whether order or receipt.
		/// </summary>
		public static string OlPOProcessed() {
			return "CREATE PROCEDURE ONEX.OLPOPROCESSED (@OHEAD INT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @STATUS CHAR(1); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200) = 'Could not update Online PO or Receipt status !'; " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  SELECT @STATUS = STATUS FROM ONEX.OHEAD WHERE ID = @OHEAD; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  IF @STATUS != 'C' " +
				"  BEGIN " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  UPDATE ONEX.OHEAD SET STATUS = 'P' WHERE ID = @OHEAD; " +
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
		/// Operator counterpart of OLPOPROCESSED. After the session check it moves STATUS from 'P'
		/// back to 'C' and refuses any other starting status.
		/// </summary>
		public static string OlPOReverse() {
			return "CREATE PROCEDURE ONEX.OLPOREVERSE (@OPERATOR INT, @SESSION INT, @OHEAD INT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @STATUS CHAR(1); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200) = 'Could not update Online Purchase Order status !'; " +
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

		/// <summary>
		/// Lets an online user discard their own order while it is still open ('O'). The check
		/// matches user type and user but not account. Header and lines are deleted in one
		/// transaction, so with XACT_ABORT on, a failure in either DELETE rolls back both.
		/// </summary>
		public static string DeleteOlPO() {
			return "CREATE PROCEDURE ONEX.DELETEOLPO (@USERTYPE CHAR(1), @USERID INT, @SESSION INT, @OHEAD INT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATEOLSESSION @USERTYPE, @USERID, @SESSION; " +
				"  SELECT ID FROM ONEX.OHEAD WHERE ID = @OHEAD AND TYPE = 'O' AND STATUS = 'O' AND USERTYPE = @USERTYPE AND USERID = @USERID; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'There is no such Purchase Order !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  DELETE FROM ONEX.OHEAD WHERE ID = @OHEAD; " +
				"  DELETE FROM ONEX.ODETAIL WHERE OHEAD = @OHEAD; " +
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

		public static string DeleteOlPOS() {
			// Lines are not deleted per header. Instead, the final left join removes every ODETAIL
			// row whose header no longer exists, which covers the single delete, the bulk delete
			// and any orphans left earlier. The action is logged through ONEX.LOGMESSAGE inside
			// the same transaction, so a logging failure undoes the deletes.
			return "CREATE PROCEDURE ONEX.DELETEOLPOS (@OPERATOR INT, @SESSION INT, @OHEAD INT, @STATUS CHAR(1), @DATE DATETIME) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  IF @OHEAD > 0 " +
				"  BEGIN " +
				"    SELECT ID FROM ONEX.OHEAD WHERE ID = @OHEAD; " +
				"    IF @@ROWCOUNT = 0 " +
				"    BEGIN " +
				"      SET @ERROR = 'There is no such Purchase Order !'; " +
				"      THROW @ENO, @ERROR, 51; " +
				"    END; " +
				"    DELETE FROM ONEX.OHEAD WHERE ID = @OHEAD; " +
				"  END; " +
				"  IF @STATUS = 'P' OR @STATUS = 'C' OR @STATUS = 'O' " +
				"  BEGIN " +
				"    DELETE FROM ONEX.OHEAD WHERE TYPE = 'O' AND STATUS = @STATUS AND DATE <= @DATE; " +
				"  END; " +
				"  IF @STATUS = 'A' " +
				"  BEGIN " +
				"    DELETE FROM ONEX.OHEAD WHERE TYPE = 'O' AND DATE <= @DATE; " +
				"  END; " +
				"  DELETE ONEX.ODETAIL FROM ONEX.ODETAIL AS D LEFT OUTER JOIN ONEX.OHEAD AS H ON D.OHEAD = H.ID WHERE H.ID IS NULL; " +
				"  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, 'Deleted Online Purchase Order(s)'; " +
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
		/// Records an online receipt as a TYPE 'R' header with bank, amount and message, created
		/// directly in STATUS 'C'. Unlike NEWOLPO, there is no check for an existing receipt, so a
		/// user may have several. The number and sort columns are filled after the insert, as in
		/// NEWOLPO.
		/// </summary>
		public static string NewOlREC() {
			return "CREATE PROCEDURE ONEX.NEWOLREC (@USERTYPE CHAR(1), @USERID INT, @SESSION INT, @ACCOUNT INT, @DATE DATETIME, @BANK INT, " +
				"@AMOUNT DECIMAL(18,4), @MESSAGE VARCHAR(200), @ID INT OUTPUT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @T TABLE (ID INT); " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATEOLSESSION @USERTYPE, @USERID, @SESSION; " +
				"  INSERT INTO ONEX.OHEAD (TYPE, USERTYPE, USERID, ACCOUNT, DATE, BANK, AMOUNT, MESSAGE, CDATE, STATUS) OUTPUT INSERTED.ID INTO @T " +
				"  VALUES " +
				"  ('R', @USERTYPE, @USERID, @ACCOUNT, @DATE, @BANK, @AMOUNT, @MESSAGE, ONEX.TOLOCALDATETIME(GETDATE()), 'C'); " +
				"  SELECT @ID = ID FROM @T; " +
				"  UPDATE ONEX.OHEAD SET DATESORT = ONEX.GETDATESORT(DATE), NUMBER = ONEX.ALPHANUMBER(ID), " +
				"  TRANSORT = ONEX.GETDATESORT(DATE) + ONEX.ALPHANUMBER(ID) WHERE ID = @ID; " +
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
		/// Lets an online user withdraw their own receipt while it is still 'C'. Once OLPOPROCESSED
		/// has moved it to 'P', the lookup fails with the 'not available' message. Only the header
		/// is deleted; none of the procedures here add ODETAIL lines to TYPE 'R' headers.
		/// </summary>
		public static string DeleteOlREC() {
			return "CREATE PROCEDURE ONEX.DELETEOLREC (@USERTYPE CHAR(1), @USERID INT, @SESSION INT, @ACCOUNT INT, @ID INT) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @OHEAD INT; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATEOLSESSION @USERTYPE, @USERID, @SESSION; " +
				"  SELECT @OHEAD = ID FROM ONEX.OHEAD WHERE TYPE = 'R' AND USERTYPE = @USERTYPE AND USERID = @USERID AND " +
				"  ACCOUNT = @ACCOUNT AND STATUS = 'C' AND ID = @ID; " +
				"  IF @@ROWCOUNT = 0 " +
				"  BEGIN " +
				"    SET @ERROR = 'The Receipt is not available now !'; " +
				"    THROW @ENO, @ERROR, 51; " +
				"  END; " +
				"  DELETE FROM ONEX.OHEAD WHERE ID = @ID;" +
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

		public static string DeleteOlRECS() {
			return "CREATE PROCEDURE ONEX.DELETEOLRECS (@OPERATOR INT, @SESSION INT, @OHEAD INT, @STATUS CHAR(1), @DATE DATETIME) AS " +
				"SET NOCOUNT ON; " +
				"SET XACT_ABORT ON; " +
				"DECLARE @ENO INT = 99999; " +
				"DECLARE @ERROR VARCHAR(200); " +
				"SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
				"BEGIN TRY " +
				"  BEGIN TRANSACTION; " +
				"  EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
				"  IF @OHEAD > 0 " +
				"  BEGIN " +
				"    SELECT ID FROM ONEX.OHEAD WHERE ID = @OHEAD; " +
				"    IF @@ROWCOUNT = 0 " +
				"    BEGIN " +
				"      SET @ERROR = 'There is no such Receipt !'; " +
				"      THROW @ENO, @ERROR, 51; " +
				"    END; " +
				"    DELETE FROM ONEX.OHEAD WHERE ID = @OHEAD; " +
				"  END; " +
				"  IF @STATUS = 'P' " +
				"  BEGIN " +
				"    DELETE FROM ONEX.OHEAD WHERE TYPE = 'R' AND STATUS = @STATUS AND DATE <= @DATE; " +
				"  END; " +
				"  IF @STATUS = 'N' " +
				"  BEGIN " +
				"    DELETE FROM ONEX.OHEAD WHERE TYPE = 'R' AND STATUS = 'C' AND DATE <= @DATE; " +
				"  END; " +
				"  IF @STATUS = 'A' " +
				"  BEGIN " +
				"    DELETE FROM ONEX.OHEAD WHERE TYPE = 'R' AND DATE <= @DATE; " +
				"  END; " +
				"  EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, 'Deleted Online Receipt(s)'; " +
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
