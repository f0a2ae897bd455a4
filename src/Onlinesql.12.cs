/*
 * Installs and removes the ONEX schema objects for online operations: table types, stored
 * procedures, scalar functions and table-valued functions. One open SqlCommand is reused for every
 * statement. Each builder method returns the text of one CREATE statement, and the two async
 * methods run those statements one after another. Creation runs the table types first and
 * ValidateDerive last. Removal drops the procedures and functions first and the types at the end.
 * The builders shown include a derivation validator for documents, a coupon discount calculator
 * and a debit/credit table type.
 */
using Microsoft.Data.SqlClient;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dorleno
{
    public static partial class OnlineSQL
    {

        /// <summary>
        /// Runs each builder's CREATE statement in sequence on the caller's command. The command
        /// must already have an open connection and any transaction the caller wants. No
        /// transaction is opened here, so a failing statement throws out of this method and leaves
        /// the objects created before it in place. The method only ever returns true; failure
        /// surfaces as an exception. Running it a second time without removing first fails at the
        /// first object that already exists.
        /// </summary>
        public static async Task<bool> CreateOnlineSQLAsync(SqlCommand Command)
        {
            // The table types (bill, trans, gen box and debit/credit) are created before any
            // procedure. A procedure or function whose parameter is declared as one of these types
            // can only compile once the type exists.
            Command.CommandText = OLBillType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OLBillTypeEx();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OLTransType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OLGenBoxType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DrCrType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlLogin();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ValidateOlSession();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = RegisterOl();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddPeople();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteOl();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewOlPO();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddOlPOGoods();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteOlPOGoods();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CheckOutOlPO();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteOlPO();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteOlPOS();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlPOProcessed();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlPOReverse();
            await Command.ExecuteNonQueryAsync();

            // Procedures and functions are interleaved here. SQL Server resolves table names
            // inside a procedure only when it first runs, so most of this order is not forced by
            // table references.
            Command.CommandText = GetOnlineName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetPOLName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetOnlineCount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetOnlineAmount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewOlREC();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteOlREC();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteOlRECS();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlRECReverse();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetOlAmount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveOLSales();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveOLTrans();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveOLRecpay();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetOlRateEx();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveOLSalesEx();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewOLAccount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetOlAmountEx();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetOlPrice();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ProductionJournal();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveGoodsImage();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlNewPeople();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlNewGoods();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlNewBatch();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetOlDiscount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetOlNetAmount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OLFinBoxNG();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlTransferNG();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlGenBoxNG();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OlActivityNG();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetAmountNG();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetPriceNG();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetCouponNG();
            await Command.ExecuteNonQueryAsync();

            // ValidateDerive is the last object created. Its body calls ONEX.DOCLINE, and that
            // name is also resolved only when the procedure executes.
            Command.CommandText = ValidateDerive();
            await Command.ExecuteNonQueryAsync();

            return true;
        }

        /// <summary>
        /// Drops the objects by name using CommonSQL helpers, which must match each object's kind.
        /// GETAMOUNTNG, GETPRICENG and GETCOUPONNG use the table-valued-function helper, matching
        /// how GetCouponNG defines its function with a RETURNS TABLE clause. The scalar functions
        /// use RemoveFunctionSQL. Like creation, nothing here is transactional: an exception stops
        /// the sequence and leaves the remaining objects in place.
        /// </summary>
        public static async Task<bool> RemoveOnlineSQLAsync(SqlCommand Command)
        {
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLLOGIN");
            await Command.ExecuteNonQueryAsync();


            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWOLPO");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDOLPOGOODS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEOLPOGOODS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.CHECKOUTOLPO");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEOLPO");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEOLPOS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLPOPROCESSED");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLPOREVERSE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETONLINENAME");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLNAME");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETONLINECOUNT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETONLINEAMOUNT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWOLREC");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEOLREC");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEOLRECS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLRECREVERSE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VALIDATEOLSESSION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REGISTEROL");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDPEOPLE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEOL");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEOLSALES");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GETOLAMOUNT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.PRODUCTIONJOURNAL");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEOLTRANS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEOLRECPAY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETOLRATEEX");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEOLSALESEX");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWOLACCOUNT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GETOLAMOUNTEX");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETOLPRICE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEGOODSIMAGE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLNEWPEOPLE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLNEWGOODS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLNEWBATCH");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETOLDISCOUNT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GETOLNETAMOUNT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLFINBOXNG");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLTRANSFERNG");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLGENBOXNG");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.OLACTIVITYNG");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.GETAMOUNTNG");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.GETPRICENG");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.GETCOUPONNG");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VALIDATEDERIVE");
            await Command.ExecuteNonQueryAsync();

            // The five table types are dropped last. SQL Server refuses to drop a user-defined
            // table type while any procedure or function that references it still exists.
            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.OLBILLTYPE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.OLTRANSTYPE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.OLBILLTYPEEX");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.OLGENBOXTYPE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.DRCRTYPE");
            await Command.ExecuteNonQueryAsync();

            return true;

        }

        public static string ValidateDerive()
        {
            return "CREATE PROCEDURE ONEX.VALIDATEDERIVE (@PARENT INT, @DOCUMENT INT) AS " +
                   "SET NOCOUNT ON; " +
                   "SET XACT_ABORT ON; " +

                   "DECLARE @HID INT = 0; " +
                   "DECLARE @LID INT = 0; " +
                   "DECLARE @PDOCUMENT INT = 0; " +
                   "DECLARE @VALID CHAR(1) = 'N'; " +
                   "DECLARE @DCHECK CHAR(1) = 'N'; " +

                   "DECLARE @ENO INT = 99999; " +
                   "DECLARE @ERROR VARCHAR(200); " +

                   "SELECT @HID = HID, @LID = LID, @PDOCUMENT = DOCUMENT FROM ONEX.TRANS WHERE ID = @PARENT AND TYPE = 'R'; " +
                   "IF @@ROWCOUNT = 0 " +
                   "BEGIN " +
                   "  SET @ERROR = 'Derive.\nThe original document is missing !'; " +
                   "  THROW @ENO, @ERROR, 51; " +
                   "END; " +

                   "IF @DOCUMENT = 4 /* SUI */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 13 OR @PDOCUMENT = 15 /* GRN PUO */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END;" +
                   "END; " +

                   "IF @DOCUMENT = 5 /* DNI */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 4 OR @PDOCUMENT = 14 /* SUI DLN */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @DOCUMENT = 6 /* CNI */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 4 OR @PDOCUMENT = 13 /* SUI GRN */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @DOCUMENT = 7 /* SUO */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 14 OR @PDOCUMENT = 16 /* DLN SAO */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @DOCUMENT = 8 /* DNO */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 7 OR @PDOCUMENT = 14 /* SUO DLN */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @DOCUMENT = 9 /* CNO */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 7 OR @PDOCUMENT = 13 /* SUO GRN */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @DOCUMENT = 10 /* STI */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 13 /* GRN */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @DOCUMENT = 11 /* STO */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 14 /* DLN */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @DOCUMENT = 13 /* GRN */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 4 OR @PDOCUMENT = 6 OR @PDOCUMENT = 9 OR @PDOCUMENT = 10 OR @PDOCUMENT = 15 /* SUI CNI CNO STI PUO */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @DOCUMENT = 14 /* DLN */ " +
                   "BEGIN " +
                   "  IF @PDOCUMENT = 5 OR @PDOCUMENT = 7 OR @PDOCUMENT = 8 OR @PDOCUMENT = 11 OR @PDOCUMENT = 16 /* DNI SUO DNO STO SAO */ " +
                   "  BEGIN " +
                   "    SET @VALID = 'Y'; " +
                   "  END; " +
                   "END; " +

                   "IF @VALID = 'N' " +
                   "BEGIN " +
                   "  SET @ERROR = 'Derive.\nThe original document can not be used !'; " +
                   "  THROW @ENO, @ERROR, 51; " +
                   "END; " +

                   "IF @VALID = 'Y' " +
                   "BEGIN " +
                   "  IF @PDOCUMENT != 15 AND @PDOCUMENT != 16 /* PUO SAO */ " +
                   "  BEGIN " +

                   "    SET @DCHECK = 'Y'; " +

                   "    IF @PDOCUMENT = 4 AND (@DOCUMENT = 5 OR @DOCUMENT = 6) " +
                   "    BEGIN " +
                   "      SET @DCHECK = 'N' " +
                   "    END; " +

                   "    IF @PDOCUMENT = 7 AND (@DOCUMENT = 8 OR @DOCUMENT = 9) " +
                   "    BEGIN " +
                   "      SET @DCHECK = 'N' " +
                   "    END; " +

                   "    IF @DCHECK = 'Y' " +
                   "    BEGIN " +
                   "      IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND HID = @HID AND PID = @LID) " +
                   "      BEGIN " +
                   "        SET @ERROR = 'Derive.\nThe original document has already been derived !'; " +
                   "        THROW @ENO, @ERROR, 51; " +
                   "      END; " +
                   "    END; " +

                   "  END; " +

                   "  /* Can not derive to the document type of one of the parents */ " +
                   "  IF EXISTS (SELECT * FROM ONEX.DOCLINE(@PARENT) WHERE DOCUMENT = @DOCUMENT) " +
                   "  BEGIN " +
                   "    SET @ERROR = 'Can not derive to the selected Document type !\nOne of the parents belong to it.'; " +
                   "    THROW @ENO, @ERROR, 51; " +
                   "  END; " +

                   "END; " +

                   "RETURN;";
        }

        /// <summary>
        /// Builds a table-valued function that validates a coupon number and computes its discount.
        /// It always returns exactly one row of (ID, ACCOUNT, DISCOUNT, TRANS). Zeros in ID,
        /// ACCOUNT and DISCOUNT mean the coupon cannot be applied.
        /// </summary>
        public static string GetCouponNG()
        {
            return "CREATE FUNCTION ONEX.GETCOUPONNG(@LOCATION INT, @NUMBER VARCHAR(50), @SERIES VARCHAR(50), @AMOUNT DECIMAL(18,4), @ROUND INT) RETURNS @RESULT TABLE(ID INT DEFAULT 0, ACCOUNT INT DEFAULT 0, DISCOUNT DECIMAL(18,4) DEFAULT 0, TRANS INT DEFAULT 0) AS " +
                   "BEGIN " +

                   "  DECLARE @COUPON INT = 0; " +
                   "  DECLARE @DISCOUNT DECIMAL(18,4) = 0; " +
                   "  DECLARE @PERCENT DECIMAL(18,4) = 0; " +
                   "  DECLARE @ISSERIES CHAR(1) = 'N'; " +
                   "  DECLARE @ACCOUNT INT = 0; " +
                   "  DECLARE @TRANS INT = 0; " +
                   "  DECLARE @DATE DATETIME; " +
                   "  DECLARE @VALID CHAR(1) = 'N'; " +

                   "  SET @DATE = ONEX.TOLOCALDATE(GETDATE()); " +

                   "  SELECT @COUPON = ID, @DISCOUNT = DISCOUNT, @PERCENT = DPERCENT, @ISSERIES = SERIES, @ACCOUNT = ACCOUNT " +
                   "  FROM ONEX.COUPON WHERE NUMBER = @NUMBER AND BEGINDATE <= @DATE AND ENDDATE >= @DATE AND ACTIVE = 'Y' " +
                   "  AND IIF(LOCATION > 0, IIF(LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' " +
                   "  AND IIF(MINAMOUNT > 0, IIF(MINAMOUNT <= @AMOUNT, 'Y', 'N'), 'Y') = 'Y'; " +

                   "  SET @COUPON = COALESCE(@COUPON, 0); " +
                   "  SET @DISCOUNT = COALESCE(@DISCOUNT, 0); " +
                   "  SET @PERCENT = COALESCE(@PERCENT, 0); " +
                   "  SET @ISSERIES = COALESCE(@ISSERIES, 'N'); " +
                   "  SET @ACCOUNT = COALESCE(@ACCOUNT, 0); " +

                   "  IF @COUPON > 0 AND @AMOUNT > 0 AND (@DISCOUNT > 0 OR @PERCENT > 0) " +
                   "  BEGIN " +
                   "    IF @ISSERIES = 'Y' " +
                   "    BEGIN " +
                   "      IF LEN(@SERIES) > 0 " +
                   "      BEGIN " +
                   "        SELECT @TRANS = TRANS FROM ONEX.FINTRANS WHERE TRANSTYPE = 'R' AND COUPON = @COUPON AND SERIES = @SERIES; " +
                   "        SET @TRANS = COALESCE(@TRANS, 0); " +
                   "        IF @TRANS = 0 " +
                   "        BEGIN " +
                   "          SET @VALID = 'Y'; " +
                   "        END; " +
                   "      END; " +
                   "    END; " +
                   "    ELSE " +
                   "    BEGIN " +
                   "      SET @VALID = 'Y'; " +
                   "    END; " +

                   "    IF @VALID = 'Y' " +
                   "    BEGIN " +
                   "      IF @PERCENT > 0 " +
                   "      BEGIN " +
                   "        SET @DISCOUNT = ((@AMOUNT * @PERCENT) / 100); " +
                   "        SET @DISCOUNT = ROUND(@DISCOUNT, @ROUND, 1); " +
                   "      END; " +

                   "      IF @DISCOUNT = 0 " +
                   "      BEGIN " +
                   "        SET @VALID = 'N' " +
                   "      END; " +
                   "    END; " +
                   "  END; " +

                   "  IF @VALID = 'N' " +
                   "  BEGIN " +
                   "    SET @COUPON = 0; " +
                   "    SET @ACCOUNT = 0; " +
                   "    SET @DISCOUNT = 0; " +
                   "  END; " +

                   "  INSERT INTO @RESULT (ID, ACCOUNT, DISCOUNT, TRANS) VALUES (@COUPON, @ACCOUNT, @DISCOUNT, @TRANS); " +

                   "  RETURN; " +

                   "END; ";
        }

        /// <summary>
        /// Builds the ONEX.DRCRTYPE table type. A caller can pass many debit/credit lines as one
        /// table-valued parameter. Each row holds a sequence number, account, debit, credit,
        /// coupon, series and POSPAY value.
        /// </summary>
        public static string DrCrType()
        {
            // Every column has a default (zeros and an empty SERIES), so an insert that omits
            // columns still yields non-NULL values. The COUPON and SERIES columns use the same
            // types as the coupon ID and series that GETCOUPONNG works with. This type is created
            // before the procedures and dropped after them, as set out in the two methods above.
            return "CREATE TYPE ONEX.DRCRTYPE AS TABLE (SNO INT DEFAULT 0, ACCOUNT INT DEFAULT 0, DEBIT DECIMAL(18,4) DEFAULT 0, CREDIT DECIMAL(18,4) DEFAULT 0, COUPON INT DEFAULT 0, SERIES VARCHAR(50) DEFAULT '', POSPAY INT DEFAULT 0); ";
        }
    }
}
