/*
 * Installs and removes the SQL Server objects in the ONEX schema for warehouse trees, warehouse
 * documents and bin stock. Each builder method returns the full T-SQL text of one CREATE
 * statement. CreateWarehouseSQLAsync runs these texts one at a time on a caller-supplied
 * SqlCommand, and RemoveWarehouseSQLAsync runs drop statements for the same objects. The created
 * procedures call each other and the created functions: DELETEWAREHOUSE uses WAREHOUSEITEMS, which
 * uses WAREHOUSETREE and BINTOLOCATION, and SAVEWHTRANS and DELETEWHTRANS both use
 * DELETEWHTRANSCORE. Every procedure that changes data validates the session first and runs in a
 * serializable transaction. Its catch block rolls back and rethrows, so callers see the original
 * SQL error.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Holds no state, so every member is a pure string or DataTable factory or a runner over the
    /// command it is given.
    /// </summary>
    public static class WarehouseSQL
    {
        /// <summary>
        /// Needs a SqlCommand whose connection is already open; any transaction must also be set by
        /// the caller. Each CREATE is sent as a separate ExecuteNonQueryAsync call because SQL
        /// Server requires CREATE PROCEDURE and CREATE FUNCTION to be alone in their batch. If any
        /// step throws, the exception propagates and the later objects are not created, so true is
        /// returned only when all steps succeed. Running it twice fails at the first object that
        /// already exists.
        /// </summary>
        public static async Task<bool> CreateWarehouseSQLAsync(SqlCommand Command)
        {
            // The table type comes first because SAVEWHTRANS declares a READONLY parameter of this
            // type, and a procedure cannot be created with a parameter type that does not exist
            // yet.
            Command.CommandText = WHInvTransType();
            await Command.ExecuteNonQueryAsync();

            // BINTOLOCATION is created before WAREHOUSEITEMS, which calls it once for each bin.
            Command.CommandText = BinToLocation();
            await Command.ExecuteNonQueryAsync();

            // WAREHOUSETREE is called by WAREHOUSEITEMS, DELETEWAREHOUSE, WHGOODSQUANTITY and
            // PICKPUT, so it is created ahead of each of them.
            Command.CommandText = WarehouseTree();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditWarehouse();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = OrderTree();
            await Command.ExecuteNonQueryAsync();

            // WAREHOUSEITEMS must exist before DELETEWAREHOUSE, which uses it to refuse deleting
            // nodes whose bins still hold stock.
            Command.CommandText = WarehouseItems();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteWarehouse();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = WarehouseSetting();
            await Command.ExecuteNonQueryAsync();

            // The shared delete core goes in before SAVEWHTRANS and DELETEWHTRANS, which both EXEC
            // it.
            Command.CommandText = DeleteWHTRANSCore();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveWHTrans();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteWHTrans();
            await Command.ExecuteNonQueryAsync();
            
            Command.CommandText = ApproveClose();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = WHGoodsQuantity();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TransGoods();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = PickPut();
            await Command.ExecuteNonQueryAsync();

            // Reached only after all the awaited CREATE statements have completed without an
            // exception.
            return true;



        }

        /// <summary>
        /// Drops the same objects through CommonSQL helpers, passing each one the schema-qualified
        /// object name. PICKPUT and SAVEWHTRANS are dropped first. The WHINVTRANSTYPE table type
        /// can only be dropped after SAVEWHTRANS, whose parameter refers to it, has been dropped.
        /// As in creation, the first failure stops the sequence and propagates.
        /// </summary>
        public static async Task<bool> RemoveWarehouseSQLAsync(SqlCommand Command)
        {
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.PICKPUT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEWHTRANS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEWAREHOUSE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITWAREHOUSE");
            await Command.ExecuteNonQueryAsync();

            // Table-valued functions and procedures each use their own CommonSQL helper, so a new
            // object has to be removed through the helper that matches its kind.
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.WAREHOUSETREE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ORDERTREE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.WAREHOUSEITEMS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.BINTOLOCATION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.WAREHOUSESETTING");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEWHTRANS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEWHTRANSCORE");
            await Command.ExecuteNonQueryAsync();

            // The type is removed only after SAVEWHTRANS (dropped above), the only procedure here
            // that takes it as a parameter.
            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.WHINVTRANSTYPE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.APPROVECLOSE");
            await Command.ExecuteNonQueryAsync();

            // TRANSGOODS is an inline function (RETURNS TABLE AS RETURN SELECT), so it uses the
            // inline variant. WHGOODSQUANTITY, a scalar function, uses the plain function helper
            // below.
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.TRANSGOODS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.WHGOODSQUANTITY");
            await Command.ExecuteNonQueryAsync();

            return true;

        }

        /// <summary>
        /// Builds ONEX.PICKPUT, which records one pick from or put into a bin for one goods/batch
        /// pair. It changes the bin's WHGOODS quantity and, for warehouse documents, the DELIVERED
        /// amount on the matching document line. It also writes one BINTRANS row. All of this is
        /// one serializable transaction, so either every change lands or none does.
        /// </summary>
        public static string PickPut()
        {
            // Validation runs in this order: warehouse, bin, goods, batch. The bin must be a type
            // 'B' node somewhere under the warehouse, found through WAREHOUSETREE. A bin with no
            // WHGOODS row for the goods/batch pair leaves the SELECT variables NULL; they are
            // coalesced to 0 and a new row is inserted, and its ID is read back through @T.
            // Documents 2 and 102 add @QPICKPUT to the bin; every other document subtracts it.
            // Example: 10 on hand with a pick of 4 leaves 6, while a pick of 12 gives -2 and
            // throws. Only documents above 100 go on to check the document header and line.
            return "CREATE PROCEDURE ONEX.PICKPUT " +
                "(@OPERATOR INT, @SESSION INT, @LOCATION INT, @WAREHOUSE INT, @BIN INT, @DOCUMENT INT, @SEQNO INT, " +
                "@GOODS INT, @BATCH INT, @QPICKPUT DECIMAL(18,4)) AS " +

                "SET NOCOUNT ON; SET XACT_ABORT ON; " +

                "DECLARE @CLOSED CHAR(1); DECLARE @APPROVED CHAR(1); " +
                "DECLARE @WHTRANS INT; DECLARE @WHINVTRANS INT; DECLARE @WHGOODS INT; " +

                "DECLARE @AVAILABLE DECIMAL(18,4); DECLARE @QUANTITY DECIMAL(18,4); DECLARE @DELIVERED DECIMAL(18,4); " +

                "DECLARE @T TABLE (ID INT, SNO INT); " +

                "DECLARE @ENO INT = 99999; " +
                "DECLARE @ERROR varchar(200); " +

                "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +

                "BEGIN TRY " +

                "BEGIN TRANSACTION; " +
                "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                "/* Warehouse */ " +
                "IF NOT EXISTS (SELECT ID FROM ONEX.WAREHOUSE WHERE ID = @WAREHOUSE AND LOCATION = @LOCATION " +
                "AND TYPE = 'W' AND INUSE = 'Y') " +
                "BEGIN " +
                "THROW @ENO, 'Invalid Warehouse !', 51; " +
                "END; " +

                "/* Bin */ " +
                "IF NOT EXISTS (SELECT DISTINCT ID FROM ONEX.WAREHOUSETREE(@WAREHOUSE, @LOCATION, 'W') WHERE TYPE = 'B' AND ID = @BIN) " +
                "BEGIN " +
                "SET @ERROR = 'Invalid BIN !'; " +
                "THROW @ENO, @ERROR, 51; " +
                "END; " +

                "/* Goods and Batch */ " +
                "IF NOT EXISTS (SELECT ID FROM ONEX.GOODS WHERE ID = @GOODS) " +
                "BEGIN " +
                "SET @ERROR = 'Invalid Item !'; " +
                "THROW @ENO, @ERROR, 51; " +
                "END; " +

                "IF NOT EXISTS (SELECT ID FROM ONEX.BATCH WHERE GOODS = @GOODS AND ID = @BATCH) " +
                "BEGIN " +
                "SET @ERROR = 'Invalid Batch !'; " +
                "THROW @ENO, @ERROR, 51; " +
                "END; " +

                "/* Get WHGOODS */ " +
                "SELECT @WHGOODS = ID, @AVAILABLE = QUANTITY FROM ONEX.WHGOODS WHERE WAREHOUSE = @BIN AND " +
                "GOODS = @GOODS AND BATCH = @BATCH; " +

                "SET @WHGOODS = COALESCE(@WHGOODS, 0); " +
                "SET @AVAILABLE = COALESCE(@AVAILABLE, 0); " +

                "IF @WHGOODS = 0 " +
                "BEGIN " +

                "INSERT INTO ONEX.WHGOODS (WAREHOUSE, GOODS, BATCH) OUTPUT INSERTED.ID, 0 INTO @T VALUES (@BIN, @GOODS, @BATCH); " +
                "SELECT @WHGOODS = ID FROM @T; " +
                "END; " +

                "/* Available */ " +
                "IF @DOCUMENT = 2 OR @DOCUMENT = 102 " +
                "BEGIN " +

                "SET @AVAILABLE = @AVAILABLE + @QPICKPUT; " +
                "END; " +
                "ELSE " +
                "BEGIN " +
                "SET @AVAILABLE = @AVAILABLE - @QPICKPUT; " +
                "IF @AVAILABLE < 0 " +
                "BEGIN " +
                "SET @ERROR = 'Not enough quantity in the BIN !'; " +
                "THROW @ENO, @ERROR, 51; " +
                "END; " +
                "END; " +

                "/* Document */ " +
                "IF @DOCUMENT > 100 " +
                "BEGIN " +

                "SELECT @WHTRANS = ID, @APPROVED = APPROVED, @CLOSED = CLOSED FROM ONEX.WHTRANS WHERE " +
                "WAREHOUSE = @WAREHOUSE AND LOCATION = @LOCATION AND DOCUMENT = @DOCUMENT AND SEQNO = @SEQNO; " +

                "IF @@ROWCOUNT = 0 " +
                "BEGIN " +
                "THROW @ENO, 'Invalid Document !', 51; " +
                "END; " +

                "IF @APPROVED != 'Y' " +
                "BEGIN " +
                "SET @ERROR = 'Document is not Approved !'; " +
                "THROW @ENO, @ERROR, 51; " +
                "END; " +

                "IF @CLOSED = 'Y' " +
                "BEGIN " +
                "SET @ERROR = 'Document is closed !'; " +
                "THROW @ENO, @ERROR, 51; " +
                "END; " +

                "/* Get WHINVTRANS */ " +
                "SELECT @WHINVTRANS = ID, @QUANTITY = QUANTITY, @DELIVERED = DELIVERED FROM ONEX.WHINVTRANS " +
                "WHERE WHTRANS = @WHTRANS AND GOODS = @GOODS AND BATCH = @BATCH; " +

                "IF @@ROWCOUNT = 0 " +
                "BEGIN " +
                "THROW @ENO, 'Invalid Document (Line) !', 51; " +
                "END; " +

                "/* Limit */ " +
                "SET @DELIVERED = @DELIVERED + @QPICKPUT; " +
                "IF @QUANTITY < @DELIVERED " +
                "BEGIN " +
                "SET @ERROR = 'Pick or Put quantity exceeded !'; " +
                "THROW @ENO, @ERROR, 51; " +
                "END; " +

                "/* Update */ " +
                "UPDATE ONEX.WHINVTRANS SET DELIVERED = @DELIVERED  WHERE ID = @WHINVTRANS; " +
                "END; " +

                "/* Update */ " +
                "UPDATE ONEX.WHGOODS SET QUANTITY = @AVAILABLE WHERE ID = @WHGOODS; " +


                "INSERT INTO ONEX.BINTRANS (DATE, DOCUMENT, SEQNO, WAREHOUSE, OPERATOR, SESSION, GOODS, BATCH, QUANTITY) VALUES " +
                "(ONEX.TOLOCALDATETIME(GETDATE()), @DOCUMENT, @SEQNO, @BIN, @OPERATOR, @SESSION, @GOODS, @BATCH, @QPICKPUT); " +

                "COMMIT TRANSACTION; " +
                "END TRY " +
                "BEGIN CATCH " +
                "IF @@TRANCOUNT > 0 " +
                "BEGIN " +
                "ROLLBACK TRANSACTION; " +
                "END; " +
                "THROW; " +
                "END CATCH; " +

                "RETURN;";
        }

        /// <summary>
        /// Builds the scalar function ONEX.WHGOODSQUANTITY, which returns the stock of one goods
        /// item across every bin below a warehouse. The quantity is expressed in batch units rather
        /// than base units.
        /// </summary>
        public static string WHGoodsQuantity()
        {
            // Each WHGOODS quantity is divided by its batch CONVERSION, using 1 when CONVERSION is
            // 0 or negative. Example: 24 on hand with a conversion of 12 counts as 2. A @BATCH of
            // 0 or less takes all batches of the goods. DISTINCT keeps a bin from being counted
            // twice if the tree repeats it. SUM over no rows yields NULL, which the COALESCE turns
            // into 0.
            return "CREATE FUNCTION ONEX.WHGOODSQUANTITY " +
                "(@LOCATION INT, @WAREHOUSE INT, @GOODS INT, @BATCH INT) RETURNS " +
                "DECIMAL(18,4) AS " +
                "BEGIN " +
                "DECLARE @QUANTITY DECIMAL(18,4) = 0; " +

                "SELECT @QUANTITY = SUM(G.QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1)) FROM ONEX.WHGOODS AS G " +
                "INNER JOIN ONEX.BATCH AS B ON G.BATCH = B.ID " +
                "WHERE G.WAREHOUSE IN " +
                "(SELECT DISTINCT ID FROM ONEX.WAREHOUSETREE(@WAREHOUSE, @LOCATION, 'W') WHERE TYPE = 'B') " +
                "AND G.GOODS = @GOODS AND IIF(@BATCH > 0, IIF(G.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y'; " +

                "SET @QUANTITY = COALESCE(@QUANTITY, 0); " +

                "RETURN @QUANTITY; " +

                "END;";
        }

        /// <summary>
        /// Builds the inline function ONEX.TRANSGOODS, which totals INVTRANS quantities per
        /// goods/batch pair over a set of TRANS ids passed as an ONEX.IDTYPE table.
        /// </summary>
        public static string TransGoods()
        {
            // Only TRANS rows of TYPE 'R' count. The inner joins to GOODS and BATCH drop any line
            // whose goods or batch row is missing. Example: two lines for goods 7 batch 3 with 5
            // and 2 across the passed ids produce one row with quantity 7.
            return "CREATE FUNCTION ONEX.TRANSGOODS (@IDS ONEX.IDTYPE READONLY) RETURNS TABLE AS " +
            "RETURN " +
            "SELECT I.GOODS, I.BATCH, SUM(I.QUANTITY) AS QUANTITY FROM ONEX.INVTRANS AS I " +
            "INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID " +
            "INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID " +
            "INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
            "WHERE T.TYPE = 'R' AND I.TRANS IN (SELECT ID FROM @IDS) GROUP BY I.GOODS, I.BATCH;";
        }

        public static string ApproveClose()
        {
            // @TYPE 'A' writes APPROVED, and any other value writes CLOSED. @RESULT is stored as
            // given. A zero row count means the header id no longer exists, which is reported as
            // an error so the caller does not assume the flag changed.
            return "CREATE PROCEDURE ONEX.APPROVECLOSE (@OPERATOR INT, @SESSION INT, @ID INT, @TYPE CHAR(1), @RESULT CHAR(1)) AS " +
                     "SET NOCOUNT ON; SET XACT_ABORT ON; " +

                     "DECLARE @ENO INT = 99999; " +
                     "DECLARE @ERROR varchar(200); " +

                     "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                     "BEGIN TRY " +

                     "BEGIN TRANSACTION; " +

                     "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                     "IF @TYPE = 'A' " +
                     "BEGIN " +
                     "UPDATE ONEX.WHTRANS SET APPROVED = @RESULT WHERE ID = @ID; " +
                     "IF @@ROWCOUNT = 0 " +
                     "BEGIN " +
                     "SET @ERROR = 'Document is not available now !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +
                     "END; " +
                     "ELSE " +
                     "BEGIN " +
                     "UPDATE ONEX.WHTRANS SET CLOSED = @RESULT WHERE ID = @ID; " +
                     "IF @@ROWCOUNT = 0 " +
                     "BEGIN " +
                     "SET @ERROR = 'Document is not available now !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +
                     "END; " +

                     "COMMIT TRANSACTION; " +

                     "END TRY " +
                     "BEGIN CATCH " +

                     "IF @@TRANCOUNT > 0 " +
                     "BEGIN " +
                     "ROLLBACK TRANSACTION; " +
                     "END; " +
                     "THROW; " +
                     "END CATCH; " +

                     "RETURN;";
        }

        /// <summary>
        /// Builds ONEX.DELETEWHTRANS, the user-facing delete for a warehouse document. It wraps the
        /// shared core in session validation, a transaction and a log entry.
        /// </summary>
        public static string DeleteWHTrans()
        {
            // Document, date and number are read before the core runs, because once the row is
            // deleted they can no longer be read for the LOGDOCUMENTMESSAGE call. 'N' makes the
            // core refuse deletion when any line has DELIVERED above zero. The core has no
            // transaction of its own, so its deletes run inside this one and are rolled back
            // together with the log on any error.
            return  "CREATE PROCEDURE ONEX.DELETEWHTRANS (@OPERATOR INT, @SESSION INT, @ID INT) AS " +
                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +

                    "DECLARE @DOCUMENT INT; " +
                    "DECLARE @DATE DATETIME; " +
                    "DECLARE @NUMBER VARCHAR(20); " +

                    "DECLARE @ENO INT = 99999; " +
                    "DECLARE @ERROR varchar(200); " +
                    "DECLARE @MESSAGE varchar(200); " +

                    "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                    "BEGIN TRY " +

                    "BEGIN TRANSACTION; " +

                    "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                    "SELECT @DOCUMENT = DOCUMENT, @DATE = DATE, @NUMBER = NUMBER FROM ONEX.WHTRANS WHERE ID = @ID; " +

                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Document is not available now !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "EXEC ONEX.DELETEWHTRANSCORE @ID, 'N'; " +
                    "SET @MESSAGE = 'Deleted Warehouse Document'; " +

                    "EXEC ONEX.LOGDOCUMENTMESSAGE @OPERATOR, @SESSION, 'R', @DOCUMENT, @DATE, @NUMBER, @MESSAGE; " +

                    "COMMIT TRANSACTION; " +

                    "END TRY " +
                    "BEGIN CATCH " +
                    "IF @@TRANCOUNT > 0 " +
                    "BEGIN " +
                    "ROLLBACK TRANSACTION; " +
                    "END; " +
                    "THROW; " +
                    "END CATCH; " +

                    "RETURN;";
        }

        /// <summary>
        /// Builds ONEX.DELETEWHTRANSCORE, which unlinks a warehouse document from the document it
        /// references and then deletes its header and lines. It opens no transaction and does not
        /// validate a session, so it relies on its callers, DELETEWHTRANS and SAVEWHTRANS, for
        /// both.
        /// </summary>
        public static string DeleteWHTRANSCore()
        {
            // A reference below 100 points at ONEX.TRANS, and that row's back-link is reset to 0.
            // A reference at or above 100 points at another WHTRANS. In that case document 105 may
            // not be removed while linked, and document 104 resets the referenced header's
            // back-link. With @FORCED 'Y', as SAVEWHTRANS passes when editing, lines with
            // DELIVERED above zero do not block the delete. The '\n' inside the C# literal becomes
            // a real line break inside the SQL error text.
            return  "CREATE PROCEDURE ONEX.DELETEWHTRANSCORE (@ID INT, @FORCED CHAR(1)) AS " +

                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +

                    "DECLARE @DOCUMENT INT; " +
                    "DECLARE @DATE DATETIME; " +
                    "DECLARE @NUMBER VARCHAR(20); " +
                    "DECLARE @RDOCUMENT INT; " +
                    "DECLARE @RID INT; " +
                    "DECLARE @COUNT INT; " +

                    "DECLARE @ENO INT = 99999; " +
                    "DECLARE @ERROR varchar(200); " +

                    "SELECT @DOCUMENT = DOCUMENT, @DATE = DATE, @NUMBER = NUMBER, @RDOCUMENT = RDOCUMENT, @RID = RID FROM ONEX.WHTRANS WHERE ID = @ID; " +

                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Document is not available now !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "IF @RID > 0 " +
                    "BEGIN " +
                    "IF @RDOCUMENT < 100 " +
                    "BEGIN " +
                    "UPDATE ONEX.TRANS SET RID = 0, RDOCUMENT = 0 WHERE ID = @RID; " +
                    "END; " +
                    "ELSE " +
                    "BEGIN " +
                    "IF @DOCUMENT = 105 " +
                    "BEGIN " +
                    "SET @ERROR = 'Please edit or delete the referenced\n" +
                    "document first !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                    "IF @DOCUMENT = 104 " +
                    "BEGIN " +
                    "UPDATE ONEX.WHTRANS SET RID = 0, RDOCUMENT = 0 WHERE ID = @RID; " +
                    "END; " +
                    "END; " +
                    "END; " +

                    "IF @FORCED = 'N' " +
                    "BEGIN " +
                    "SELECT @COUNT = COUNT(*) FROM ONEX.WHINVTRANS WHERE WHTRANS = @ID AND DELIVERED > 0; " +
                    "IF @COUNT > 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Put or Picked\nis greater than zero for one or more items.\n\n" +
                    "Can not delete it now !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                    "END; " +

                    "DELETE FROM ONEX.WHTRANS WHERE ID = @ID; DELETE FROM ONEX.WHINVTRANS WHERE WHTRANS = @ID; " +

                    "RETURN;";
        }

        /// <summary>
        /// Builds the ONEX.WHINVTRANSTYPE table type that carries document lines into SAVEWHTRANS.
        /// </summary>
        public static string WHInvTransType()
        {
            // The column list and order must stay identical to GetWarehouseTable. A DataTable
            // passed as a table-valued parameter is bound to the type by column position.
            return "CREATE TYPE ONEX.WHINVTRANSTYPE AS " +
                    "TABLE(SNO INT, GOODS INT, BATCH INT, EXPIRY DATETIME, MRP DECIMAL(18,4), BOXES INT, BQUANTITY DECIMAL(18,4), QUANTITY DECIMAL(18,4), DELIVERED DECIMAL(18,4), DESCRIPTION VARCHAR(50)); ";
        }

        public static DataTable GetWarehouseTable()
        {
            // Names, order and CLR types mirror the SQL type column for column: int for INT,
            // DateTime for DATETIME, decimal for DECIMAL(18,4) and string for VARCHAR.
            return new DataTable()
            {
                Columns =
                {
                    new DataColumn("SNO", typeof(int)),
                    new DataColumn("GOODS", typeof(int)),
                    new DataColumn("BATCH", typeof(int)),
                    new DataColumn("EXPIRY", typeof(DateTime)),
                    new DataColumn("MRP", typeof(decimal)),
                    new DataColumn("BOXES", typeof(int)),
                    new DataColumn("BQUANTITY", typeof(decimal)),
                    new DataColumn("QUANTITY", typeof(decimal)),
                    new DataColumn("DELIVERED", typeof(decimal)),
                    new DataColumn("DESCRIPTION", typeof(string))
                }
            };
        }

        public static string SaveWHTrans()
        {
            // Checks run in this order: session, then a financial year covering @DATE that is not
            // locked, then an in-use warehouse, then the referenced document, then, for edits, the
            // old row. The reference check for WHTRANS requires the same warehouse when @DOCUMENT
            // is 102 and a different warehouse otherwise. On edit, APPROVED and CLOSED are read
            // from the old row and written to the new one, so approval survives. A closed document
            // throws before anything changes. The existence checks are plain SELECTs, so each also
            // returns a result set to the caller.
            return  "CREATE PROCEDURE ONEX.SAVEWHTRANS " +
                    "(@OPERATOR INT, @SESSION INT, @TILL INT, @ID INT, @DOCUMENT INT, @LOCATION INT, @WAREHOUSE INT, @DATE DATETIME, @NUMBER VARCHAR(20), " +
                    "@SERIES INT, @RDOCUMENT INT, @RID INT, @DESCRIPTION VARCHAR(500), @SEQNO INT, @INVTRANS ONEX.WHINVTRANSTYPE READONLY, @NID INT OUTPUT, " +
                    "@NNUMBER VARCHAR(20) OUTPUT) AS " +

                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +

                    "DECLARE @FINYEAR INT; " +
                    "DECLARE @LOCKED CHAR(1); " +
                    "DECLARE @PREFIX VARCHAR(15) = ''; " +
                    "DECLARE @ZERO CHAR(1); " +
                    "DECLARE @WIDTH INT; " +
                    "DECLARE @SUFFIX INT; " +
                    "DECLARE @ORDOCUMENT INT; " +
                    "DECLARE @ORID INT; " +
                    "DECLARE @T TABLE (ID INT); " +
                    "DECLARE @APPROVED CHAR(1) = 'N'; " +
                    "DECLARE @CLOSED CHAR(1) = 'N'; " +
                    "DECLARE @ENO INT = 99999; " +
                    "DECLARE @ERROR varchar(200); " +

                    "SET @NID = 0; " +
                    "SET @NNUMBER = ''; " +

                    "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                    "BEGIN TRY " +

                    "BEGIN TRANSACTION; " +

                    "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                    "/* Get Financial Year */ " +
                    "SELECT @FINYEAR = ID, @LOCKED = LOCKED FROM ONEX.FINYEAR WHERE STARTDATE <= @DATE AND ENDDATE >= @DATE; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Selected Date is out of range !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "/* Check for Locked Financial Year */ " +
                    "IF @LOCKED != 'N' " +
                    "BEGIN " +
                    "SET @ERROR = 'Selected Financial Year is locked !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "/* Check Warehouse */ " +
                    "SELECT ID FROM ONEX.WAREHOUSE WHERE ID = @WAREHOUSE AND LOCATION = @LOCATION AND TYPE = 'W' AND INUSE = 'Y'; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Warehouse selected is invalid !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "/* Check Reference Document */ " +
                    "IF @RID > 0 " +
                    "BEGIN " +
                    "IF @RDOCUMENT < 100 " +
                    "BEGIN " +
                    "SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = @RDOCUMENT AND ID = @RID AND LOCATION = @LOCATION; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Referred document is missing !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                    "END; " +
                    "ELSE " +
                    "BEGIN " +
                    "SELECT ID FROM ONEX.WHTRANS WHERE TYPE = 'R' AND DOCUMENT = @RDOCUMENT AND ID = @RID AND LOCATION = @LOCATION " +
                    "AND IIF(@DOCUMENT = 102, IIF(WAREHOUSE = @WAREHOUSE, 'Y', 'N'), IIF(WAREHOUSE != @WAREHOUSE, 'Y', 'N')) = 'Y'; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Referred document is missing !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                    "END; " +
                    "END; " +

                    "/* Removing References */ " +
                    "IF @ID > 0 " +
                    "BEGIN " +
                    "SELECT @ORID = RID, @ORDOCUMENT = RDOCUMENT, @APPROVED = APPROVED, @CLOSED = CLOSED FROM ONEX.WHTRANS WHERE ID = @ID; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Document to be edited is no longer available !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "IF @CLOSED = 'Y' " +
                    "BEGIN " +
                    "SET @ERROR = 'Document is closed !\n" +
                    "Can not edit or delete it now.'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "IF @ORID > 0 " +
                    "BEGIN " +
                    "IF @ORDOCUMENT < 100 " +
                    "BEGIN " +
                    "UPDATE ONEX.TRANS SET RID = 0, RDOCUMENT = 0 WHERE ID = @ORID; " +
                    "END; " +
                    "ELSE " +
                    "BEGIN " +
                    "IF @DOCUMENT = 105 " +
                    "BEGIN " +
                    "SET @ERROR = 'Please edit or delete the referenced\n" +
                    "document first !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                    "IF @DOCUMENT = 104 " +
                    "BEGIN " +
                    "UPDATE ONEX.WHTRANS SET RID = 0, RDOCUMENT = 0 WHERE ID = @ORID; " +
                    "END; " +
                    "END; " +
                    "END; " +
                    "END; " +

                    "/* Get Number */ " +
                    "IF @SERIES > 0 AND LEN(LTRIM(RTRIM(@NUMBER))) = 0 " +
                    "BEGIN " +
                    "SELECT @PREFIX = PREFIX, @ZERO = ZERO, @WIDTH = WIDTH FROM ONEX.SERIES WHERE ID = @SERIES; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Document Number Series is not available now !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "SET @WIDTH = @WIDTH - LEN(@PREFIX); " +
                    "IF @WIDTH <= 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Document Number width is not sufficient !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR; " +
                    "IF @@ROWCOUNT = 0 " +
                    "BEGIN " +
                    "INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR); " +
                    "SET @SUFFIX = 0; " +
                    "END; " +

                    "SET @SUFFIX = @SUFFIX + 1; " +
                    "UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR; " +
                    "SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX))); " +

                    "IF LEN(@NUMBER) > @WIDTH " +
                    "BEGIN " +
                    "SET @ERROR = 'Document Number width is not sufficient !'; " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +

                    "SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER; " +
                    "SET @NUMBER = LTRIM(RTRIM(@NUMBER)); " +

                    "SET @NNUMBER = @NUMBER; " +
                    "END; " +

                    "/* Delete Parent Document : Edited */ " +
                    "IF @ID > 0 " +
                    "BEGIN " +
                    "EXEC ONEX.DELETEWHTRANSCORE @ID, 'Y'; " +
                    "END; " +

                    "/* Get Sequence */ " +
                    "IF @SEQNO = 0 " +
                    "BEGIN " +
                    "SELECT @SEQNO = NEXT VALUE FOR ONEX.LEADSEQ; " +
                    "END; " +

                    "/* Add to WHTRANS */ " +
                    "INSERT INTO ONEX.WHTRANS (DOCUMENT, LOCATION, WAREHOUSE, FINYEAR, TILL, DATE, DATESORT, TRANSORT, " +
                    "NUMBER, RID, RDOCUMENT, TIMESTAMP, OPERATOR, SESSION, DESCRIPTION, SEQNO, APPROVED, CLOSED) " +
                    "OUTPUT INSERTED.ID INTO @T VALUES " +
                    "(@DOCUMENT, @LOCATION, @WAREHOUSE, @FINYEAR, @TILL, @DATE, ONEX.GETDATESORT(@DATE), " +
                    "ONEX.GETDATESORT(@DATE) + @NUMBER, @NUMBER, @RID, @RDOCUMENT, ONEX.TOLOCALDATETIME(GETDATE()), @OPERATOR, @SESSION, @DESCRIPTION, @SEQNO, " +
                    "@APPROVED, @CLOSED); " +

                    "SELECT @NID = ID FROM @T; " +

                    "/* Add to WHINVTRANS */ " +
                    "INSERT INTO ONEX.WHINVTRANS (SNO, WHTRANS, GOODS, BATCH, EXPIRY, MRP, BOXES, BQUANTITY, QUANTITY, DELIVERED, DESCRIPTION) " +
                    "SELECT SNO, @NID, GOODS, BATCH, EXPIRY, MRP, BOXES, BQUANTITY, QUANTITY, DELIVERED, DESCRIPTION FROM @INVTRANS; " +

                    "/* Save Reference Document */ " +
                    "IF @RID > 0 " +
                    "BEGIN " +
                    "SET @ERROR = 'Referred Document\n" +
                    "does not exit or has been referred already !'; " +

                    "IF @RDOCUMENT < 100 " +
                    "BEGIN " +
                    "IF EXISTS (SELECT DATE FROM ONEX.TRANS WHERE ID = @RID AND RID > 0) " +
                    "BEGIN " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                    "UPDATE ONEX.TRANS SET RDOCUMENT = @DOCUMENT, RID = @NID WHERE ID = @RID; " +
                    "END; " +

                    "IF @RDOCUMENT >= 100 AND @DOCUMENT = 104 " +
                    "BEGIN " +
                    "IF EXISTS (SELECT DATE FROM ONEX.WHTRANS WHERE ID = @RID AND DOCUMENT = @RDOCUMENT AND RID > 0) " +
                    "BEGIN " +
                    "THROW @ENO, @ERROR, 51; " +
                    "END; " +
                    "UPDATE ONEX.WHTRANS SET RDOCUMENT = @DOCUMENT, RID = @NID WHERE ID = @RID; " +
                    "END; " +
                    "END; " +

                    "COMMIT TRANSACTION; " +
                    "END TRY " +

                    "BEGIN CATCH " +
                    "IF @@TRANCOUNT > 0 " +
                    "BEGIN " +
                    "ROLLBACK TRANSACTION; " +
                    "END; " +

                    "THROW; " +
                    "END CATCH; " +

                    "RETURN;";
        }

        /// <summary>
        /// Builds ONEX.WAREHOUSESETTING, which stores seven warehouse options as rows of
        /// ONEX.SETTING keyed by PROPERTY.
        /// </summary>
        public static string WarehouseSetting()
        {
            // Each property is upserted in two steps: insert a default row when it is missing,
            // then overwrite it with the parameter. The inserted default ('Y' for booleans, 0 for
            // integers) is never what remains. Adding a setting means adding another
            // insert-then-update pair with its property name.
            return  "CREATE PROCEDURE ONEX.WAREHOUSESETTING (@OPERATOR INT, @SESSION INT, @UNIQUEBIN CHAR(1), @BARCODE CHAR(1), @RECTRANS INT, " +
                    "@PTALIST INT, @PICLIST INT, @INWTRANS INT, @OUTTrans INT) AS " +

                    "SET NOCOUNT ON; SET XACT_ABORT ON; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +

                    "BEGIN TRY " +

                    "BEGIN TRANSACTION; " +
                    "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                    "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'UniqueBin') " +
                    "BEGIN " +
                    "INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('UniqueBin','B', 'Y'); " +
                    "END; " +
                    "UPDATE ONEX.SETTING SET BOOLEANVALUE = @UNIQUEBIN WHERE PROPERTY = 'UniqueBin'; " +

                    "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'WBarcode') " +
                    "BEGIN " +
                    "INSERT INTO ONEX.SETTING (PROPERTY, TYPE, BOOLEANVALUE) VALUES ('WBarcode','B', 'Y'); " +
                    "END; " +
                    "UPDATE ONEX.SETTING SET BOOLEANVALUE = @BARCODE WHERE PROPERTY = 'WBarcode'; " +

                    "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'RECTrans') " +
                    "BEGIN " +
                    "INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('RECTrans', 'I', 0); " +
                    "END; " +
                    "UPDATE ONEX.SETTING SET INTEGERVALUE = @RECTRANS WHERE PROPERTY = 'RECTrans'; " +

                    "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'PTAList') " +
                    "BEGIN " +
                    "INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('PTAList', 'I', 0); " +
                    "END; " +
                    "UPDATE ONEX.SETTING SET INTEGERVALUE = @PTALIST WHERE PROPERTY = 'PTAList'; " +

                    "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'PICList') " +
                    "BEGIN " +
                    "INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('PICList', 'I', 0); " +
                    "END; " +
                    "UPDATE ONEX.SETTING SET INTEGERVALUE = @PICLIST WHERE PROPERTY = 'PICList'; " +

                    "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'INWTrans') " +
                    "BEGIN " +
                    "INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('INWTrans', 'I', 0); " +
                    "END; " +
                    "UPDATE ONEX.SETTING SET INTEGERVALUE = @INWTRANS WHERE PROPERTY = 'INWTrans'; " +

                    "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'OUTTrans') " +
                    "BEGIN " +
                    "INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('OUTTrans', 'I', 0); " +
                    "END; " +
                    "UPDATE ONEX.SETTING SET INTEGERVALUE = @OUTTrans WHERE PROPERTY = 'OUTTrans'; " +

                    "COMMIT TRANSACTION; " +

                    "END TRY " +
                    "BEGIN CATCH " +
                    "IF @@TRANCOUNT > 0 " +
                    "BEGIN " +
                    "ROLLBACK TRANSACTION; " +
                    "END; " +
                    "THROW; " +
                    "END CATCH; " +

                    "RETURN;";
        }

        /// <summary>
        /// Builds ONEX.DELETEWAREHOUSE, which retires a warehouse node and every in-use node below
        /// it. It sets INUSE to 'N' instead of deleting rows.
        /// </summary>
        public static string DeleteWarehouse()
        {
            // WAREHOUSEITEMS with goods 0 lists every positive stock row under the node, so any
            // bin still holding stock blocks the call. The INUSE update reaches the same subtree
            // through WAREHOUSETREE. The final DELETE removes WHGOODS rows for every warehouse id
            // that is not in use or has no WAREHOUSE row at all, anywhere in the table and not
            // only in this subtree.
            return  "CREATE PROCEDURE ONEX.DELETEWAREHOUSE (@OPERATOR INT, @SESSION INT, @ID INT, @LOCATION INT, @TYPE CHAR(1)) AS " +
                    "SET NOCOUNT ON; SET XACT_ABORT ON; " +

                    "DECLARE @ENO INT = 99999; " +
                    "DECLARE @ERROR varchar(200); " +
                    "DECLARE @MESSAGE varchar(100); " +

                    "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                    "BEGIN TRY " +

                    "BEGIN TRANSACTION; " +

                    "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                    "/* Check Bins have goods */ " +
                    "IF EXISTS (SELECT * FROM ONEX.WAREHOUSEITEMS(@ID, @LOCATION, @TYPE, 0)) " +
                    "BEGIN " +
                    "THROW @ENO, 'Can not delete the selected element.\n" +
                    "Bin(s) contain one or more items !', 51; " +
                    "END; " +

                    "/* Delete item and its children */ " +
                    "UPDATE ONEX.WAREHOUSE SET INUSE = 'N' " +
                    "FROM ONEX.WAREHOUSE AS L INNER JOIN " +
                    "(SELECT DISTINCT ID AS ID FROM ONEX.WAREHOUSETREE(@ID, @LOCATION, @TYPE)) AS R " +
                    "ON L.ID = R.ID; " +

                    "/* Delete Goods */ " +
                    "DELETE FROM ONEX.WHGOODS WHERE WAREHOUSE NOT IN " +
                    "(SELECT DISTINCT G.WAREHOUSE FROM ONEX.WHGOODS AS G INNER JOIN ONEX.WAREHOUSE AS W ON G.WAREHOUSE = W.ID " +
                    "WHERE W.INUSE = 'Y'); " +

                    "SET @MESSAGE = 'Deleted a Warehouse or one or more of its components'; " +
                    "EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +

                    "COMMIT TRANSACTION; " +


                    "END TRY " +
                    "BEGIN CATCH " +
                    "IF @@TRANCOUNT > 0 " +
                    "BEGIN " +
                    "ROLLBACK TRANSACTION; " +
                    "END; " +

                    "THROW; " +
                    "END CATCH; " +

                    "RETURN;";
        }

        /// <summary>
        /// Builds ONEX.WAREHOUSEITEMS, which lists positive stock per bin under a node. Each row
        /// carries the bin's full path of location, warehouse, storage, isle, rack and bin names.
        /// </summary>
        public static string WarehouseItems()
        {
            // Bins are numbered 1..n with ROW_NUMBER so that the WHILE loop can fetch them one by
            // one and call BINTOLOCATION for each. Goods rows are then taken from WHGOODS.
            // Quantities are divided by the batch conversion, using 1 when it is 0 or less, so 30
            // with a conversion of 6 shows as 5. @GOODS 0 means all goods. The path columns stay
            // NULL until the last UPDATE copies them from @DETAIL by bin id.
            return  "CREATE FUNCTION ONEX.WAREHOUSEITEMS (@ID INT, @LOCATION INT, @TYPE CHAR(1), @GOODS INT) RETURNS " +
                    "@BINGOODS TABLE(LOCATION VARCHAR(100), WAREHOUSE VARCHAR(100), STORAGE VARCHAR(100), " +
                    "ISLE VARCHAR(100), RACK VARCHAR(100), BIN VARCHAR(100), GOODS VARCHAR(50), UNIT VARCHAR(20), BATCH VARCHAR(30), " +
                    "QUANTITY DECIMAL(18,4), BINID INT, GOODSID INT, BATCHID INT) AS " +

                    "BEGIN " +

                    "DECLARE @COUNT INT; " +
                    "DECLARE @COUNTER INT; " +
                    "DECLARE @SNO INT; " +
                    "DECLARE @BINID INT; " +

                    "DECLARE @BINS TABLE(SNO INT, BINID INT); " +
                    "DECLARE @DETAIL TABLE (BINID INT, LOCATION VARCHAR(100), WAREHOUSE VARCHAR(100), STORAGE VARCHAR(100), " +
                    "ISLE VARCHAR(100), RACK VARCHAR(100), BIN VARCHAR(100)); " +

                    "/* Get Bins */ " +
                    "INSERT INTO @BINS (SNO, BINID) SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, ID " +
                    "FROM ONEX.WAREHOUSETREE(@ID, @LOCATION, @TYPE) WHERE TYPE = 'B'; " +

                    "/* Get Bin Details */ " +
                    "SELECT @COUNT = COUNT(*) FROM @BINS; " +

                    "SET @COUNTER = 0; " +

                    "WHILE @COUNTER < @COUNT " +
                    "BEGIN " +
                    "SET @COUNTER = @COUNTER + 1; " +

                    "SELECT @BINID = BINID FROM @BINS WHERE SNO = @COUNTER; " +
                    "INSERT INTO @DETAIL SELECT * FROM ONEX.BINTOLOCATION (@BINID); " +
                    "END; " +

                    "/* Get Goods */ " +
                    "INSERT INTO @BINGOODS (BINID, GOODSID, GOODS, UNIT, BATCHID, BATCH, QUANTITY) " +
                    "SELECT BN.BINID, G.GOODS, ONEX.GETGOODSNAME(G.GOODS), ONEX.GETGOODSUNITNAME(G.GOODS, 'N'), G.BATCH, " +
                    "B.NAME, G.QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1) " +
                    "FROM @BINS AS BN INNER JOIN ONEX.WHGOODS AS G ON G.WAREHOUSE = BN.BINID " +
                    "INNER JOIN ONEX.BATCH AS B ON G.BATCH = B.ID " +
                    "WHERE IIF(@GOODS > 0, IIF(G.GOODS = @GOODS, 'Y', 'N'), 'Y') = 'Y' AND G.QUANTITY > 0; " +

                    "/* Update Bin Details */ " +
                    "UPDATE @BINGOODS SET LOCATION = S.LOCATION, WAREHOUSE = S.WAREHOUSE, STORAGE = S.STORAGE, ISLE = S.ISLE, " +
                    "RACK = S.RACK, BIN = S.BIN FROM @BINGOODS AS D INNER JOIN " +
                    "@DETAIL AS S ON D.BINID = S.BINID; " +

                    "RETURN; " +

                    "END; ";
        }

        /// <summary>
        /// Builds ONEX.BINTOLOCATION, which turns one bin id into a single row of names for each
        /// level of its hierarchy.
        /// </summary>
        public static string BinToLocation()
        {
            // Levels are read by fixed position: the bin's parent is named as rack, then isle,
            // storage and warehouse, each one PARENT step further up. A NULL PARENT becomes 0
            // before the next lookup. The location name comes from the bin's own LOCATION column.
            // The function always inserts exactly one row, even when @ID matches nothing, in which
            // case the bin name is ''.
            return  "CREATE FUNCTION ONEX.BINTOLOCATION (@ID INT) RETURNS @BINDETAIL " +
                    "TABLE(BINID INT, LOCATION VARCHAR(100), WAREHOUSE VARCHAR(100), STORAGE VARCHAR(100), " +
                    "ISLE VARCHAR(100), RACK VARCHAR(100), BIN VARCHAR(100)) AS " +

                    "BEGIN " +

                    "DECLARE @PID INT; " +
                    "DECLARE @LID INT; " +

                    "DECLARE @LOCATION VARCHAR(100) = ''; " +
                    "DECLARE @WAREHOUSE VARCHAR(100) = ''; " +
                    "DECLARE @STORAGE VARCHAR(100) = ''; " +
                    "DECLARE @ISLE VARCHAR(100) = ''; " +
                    "DECLARE @RACK VARCHAR(100) = ''; " +
                    "DECLARE @BIN VARCHAR(100) = ''; " +

                    "/* Rack */ " +
                    "SELECT @BIN = NAME, @PID = PARENT, @LID = LOCATION FROM ONEX.WAREHOUSE WHERE ID = @ID; " +
                    "SET @PID = COALESCE(@PID, 0); " +
                    "SET @LID = COALESCE(@LID, 0); " +
                    "SELECT @RACK = ONEX.WAREHOUSENAME(@PID); " +

                    "/* Isle */ " +
                    "SELECT @PID = PARENT FROM ONEX.WAREHOUSE WHERE ID = @PID; " +
                    "SET @PID = COALESCE(@PID, 0); " +
                    "SELECT @ISLE = ONEX.WAREHOUSENAME(@PID); " +

                    "/* Storage */ " +
                    "SELECT @PID = PARENT FROM ONEX.WAREHOUSE WHERE ID = @PID; " +
                    "SET @PID = COALESCE(@PID, 0); " +
                    "SELECT @STORAGE = ONEX.WAREHOUSENAME(@PID); " +

                    "/* Warehouse */ " +
                    "SELECT @PID = PARENT FROM ONEX.WAREHOUSE WHERE ID = @PID; " +
                    "SET @PID = COALESCE(@PID, 0); " +
                    "SELECT @WAREHOUSE = ONEX.WAREHOUSENAME(@PID); " +

                    "/* Location */ " +
                    "SELECT @LOCATION = ONEX.GETLOCATION(@LID); " +

                    "INSERT INTO @BINDETAIL (BINID, LOCATION, WAREHOUSE, STORAGE, ISLE, RACK, BIN) " +
                    "SELECT @ID, @LOCATION, @WAREHOUSE, @STORAGE, @ISLE, @RACK, @BIN; " +

                    "RETURN; " +

                    "END; ";
        }

        /// <summary>
        /// Builds ONEX.ORDERTREE, which writes a depth-first display order into SNO of a #TREE
        /// temporary table. The caller must create and fill #TREE with ID, PARENT and NAME before
        /// calling.
        /// </summary>
        public static string OrderTree()
        {
            // Siblings are visited in NAME order, and @NEWSNO is a running counter passed down and
            // back through OUTPUT. Example: starting at 0, children A and B of the root, with C
            // under A, get A=1, C=2, B=3. Recursion goes one procedure level per tree level, so
            // SQL Server's 32-level nesting limit caps the depth.
            return  "CREATE PROCEDURE ONEX.ORDERTREE (@PARENT INT, @SNO INT, @NEWSNO INT OUTPUT) AS " +

                    "SET NOCOUNT ON; " +

                    "DECLARE @ID INT; " +
                    "DECLARE @COUNT INT = 0; " +
                    "DECLARE @COUNTER INT = 0; " +

                    "DECLARE @T TABLE (ID INT, SNO INT); " +

                    "INSERT INTO @T (ID, SNO) SELECT ID, ROW_NUMBER() OVER(ORDER BY NAME) AS SNO FROM #TREE WHERE PARENT = @PARENT; " +
                    "SELECT @COUNT = COUNT(*) FROM @T; " +

                    "WHILE @COUNTER < @COUNT " +
                    "BEGIN " +

                    "SET @COUNTER = @COUNTER + 1; " +

                    "SELECT @ID = ID FROM @T WHERE SNO = @COUNTER; " +
                    "SET @NEWSNO = @NEWSNO + 1; " +
                    "UPDATE #TREE SET SNO = @NEWSNO WHERE ID = @ID; " +
                    "EXEC ONEX.ORDERTREE @ID, @NEWSNO, @NEWSNO OUTPUT; " +

                    "END; " +

                    "RETURN;";
        }

        /// <summary>
        /// Builds ONEX.WAREHOUSETREE, which returns one or more in-use root nodes of a given type
        /// together with all of their in-use descendants.
        /// </summary>
        public static string WarehouseTree()
        {
            // The anchor takes nodes of @TYPE, limited to @ID and @LOCATION only when those are
            // above 0. The recursive part follows PARENT links to in-use children of any type and
            // location, adding 1 to LEVEL at each step. A retired node hides its whole subtree.
            // SNO is always returned as 0. The default CTE recursion limit of 100 levels applies.
            return  "CREATE FUNCTION ONEX.WAREHOUSETREE (@ID INT, @LOCATION INT, @TYPE CHAR(1)) RETURNS " +
                    "@TREE TABLE(ID INT, TYPE CHAR(1), LOCATION INT, LNAME VARCHAR(100), NAME VARCHAR(100), PARENT INT, LEVEL INT, SNO INT) AS " +

                    "BEGIN " +
                    "WITH CTE (ID, TYPE, LOCATION, LNAME, NAME, PARENT, LEVEL, SNO) AS " +
                    "(SELECT ID, TYPE, LOCATION, ONEX.GETLOCATION(LOCATION) AS LNAME, NAME, PARENT, 1 AS LEVEL, 0 AS SNO " +
                    "FROM ONEX.WAREHOUSE WHERE IIF(@ID > 0, IIF(ID = @ID, 'Y', 'N'), 'Y') = 'Y' AND " +
                    "TYPE = @TYPE AND INUSE = 'Y' AND " +
                    "IIF(@LOCATION > 0, IIF(LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' " +

                    "UNION ALL " +

                    "SELECT C.ID, C.TYPE, C.LOCATION, ONEX.GETLOCATION(C.LOCATION) AS LNAME, C.NAME, C.PARENT, P.LEVEL + 1, 0 AS SNO " +
                    "FROM ONEX.WAREHOUSE AS C " +
                    "INNER JOIN CTE AS P ON C.PARENT = P.ID WHERE C.INUSE = 'Y') " +

                    "INSERT INTO @TREE (ID, TYPE, LOCATION, LNAME, NAME, PARENT, LEVEL, SNO) " +
                    "SELECT ID AS ID, TYPE AS TYPE, LOCATION AS LOCATION, LNAME AS LNAME, NAME AS NAME,  " +
                    "PARENT AS PARENT, LEVEL AS LEVEL, 0 AS SNO FROM CTE; " +

                    "RETURN; " +

                    "END; ";
        }

        public static string NewEditWarehouse()
        {
            // Only 'W' nodes may be roots, and every other type needs an in-use parent of
            // @PARENTTYPE in the same location. Names must be unique among in-use siblings;
            // warehouses must be unique across the whole location. Bins with @UNIQUE 'Y' must also
            // be unique across the location, and edits leave their own row out of these checks. On
            // create, a warehouse also gets a SHORTADDRESS row. @T is emptied first so the second
            // OUTPUT does not leave two ids to choose from. An edit changes NAME only.
            return "CREATE PROCEDURE ONEX.NEWEDITWAREHOUSE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @TYPE CHAR(1), " +
                     "@LOCATION INT, @PARENT INT, @PARENTTYPE CHAR(1), @UNIQUE CHAR(1), @STATE INT, @COUNTRY INT, @NID INT OUTPUT) AS " +
                     "SET NOCOUNT ON; SET XACT_ABORT ON; " +

                     "DECLARE @ENTITY VARCHAR(50); " +
                     "DECLARE @PARENTENTITY VARCHAR(50); " +

                     "DECLARE @T TABLE (ID INT); " +
                     "DECLARE @ADDRESS INT = 0; " +

                     "DECLARE @ENO INT = 99999; " +
                     "DECLARE @ERROR varchar(200); " +

                     "SET @NID = 0; " +

                     "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; " +
                     "BEGIN TRY " +

                     "BEGIN TRANSACTION; " +

                     "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +

                     "SET @ENTITY = IIF(@TYPE = 'W', 'Warehouse', IIF(@TYPE = 'S', 'Storage Location', IIF(@TYPE = 'I', 'Isle', IIF(@TYPE = 'R', 'Rack', 'Bin')))); " +
                     "SET @PARENTENTITY = IIF(@PARENTTYPE = 'W', 'Warehouse', IIF(@PARENTTYPE = 'S', 'Storage Location', IIF(@PARENTTYPE = 'I', 'Isle', IIF(@PARENTTYPE = 'R', 'Rack', 'Bin')))); " +

                     "IF @TYPE = 'W' AND @PARENT > 0 " +
                     "BEGIN " +
                     "SET @ERROR = @ENTITY + '\n" +
                     "Can not be a child !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +

                     "IF @TYPE != 'W' AND @PARENT = 0 " +
                     "BEGIN " +
                     "SET @ERROR = @ENTITY + '\n" +
                     "Must have a parent !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +

                     "IF @PARENT > 0 " +
                     "BEGIN " +
                     "SELECT ID FROM ONEX.WAREHOUSE WHERE TYPE = @PARENTTYPE AND LOCATION = @LOCATION AND ID = @PARENT AND INUSE = 'Y'; " +
                     "IF @@ROWCOUNT = 0 " +
                     "BEGIN " +
                     "SET @ERROR = @PARENTENTITY + '\n" +
                     "is not available now !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END;" +
                     "END; " +


                     "IF @ID = 0 " +
                     "BEGIN " +

                     "SELECT ID FROM ONEX.WAREHOUSE WHERE NAME = @NAME AND TYPE = @TYPE AND LOCATION = @LOCATION AND " +
                     "IIF(@TYPE = 'W', 'Y', IIF(PARENT = @PARENT, 'Y', 'N')) = 'Y' AND INUSE = 'Y'; " +
                     "IF @@ROWCOUNT > 0 " +
                     "BEGIN " +
                     "SET @ERROR = @ENTITY + '\n' + @NAME + '\n" +
                     "already exists !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +

                     "IF @TYPE = 'B' AND @UNIQUE = 'Y' " +
                     "BEGIN " +
                     "SELECT ID FROM ONEX.WAREHOUSE WHERE NAME = @NAME AND TYPE = @TYPE AND LOCATION = @LOCATION AND INUSE = 'Y'; " +
                     "IF @@ROWCOUNT > 0 " +
                     "BEGIN " +
                     "SET @ERROR = @ENTITY + '\n' + @NAME + '\n" +
                     "already exists in the Location !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +
                     "END; " +

                     "INSERT INTO ONEX.WAREHOUSE (NAME, TYPE, LOCATION, PARENT) " +
                     "OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @TYPE, @LOCATION, @PARENT); " +
                     "SELECT @NID = ID FROM @T; " +

                     "IF @TYPE = 'W' " +
                     "BEGIN " +
                     "DELETE FROM @T; " +
                     "INSERT INTO ONEX.SHORTADDRESS (NAME, STATE, COUNTRY) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @STATE, @COUNTRY); " +
                     "SELECT @ADDRESS = ID FROM @T; " +
                     "UPDATE ONEX.WAREHOUSE SET SHORTADDRESS = @ADDRESS WHERE ID = @NID; " +
                     "END; " +
                     "END; " +
                     "ELSE " +
                     "BEGIN " +

                     "SELECT ID FROM ONEX.WAREHOUSE WHERE NAME = @NAME AND TYPE = @TYPE AND LOCATION = @LOCATION AND " +
                     "IIF(@TYPE = 'W', 'Y', IIF(PARENT = @PARENT, 'Y', 'N')) = 'Y' AND INUSE = 'Y' AND ID != @ID; " +
                     "IF @@ROWCOUNT > 0 " +
                     "BEGIN " +
                     "SET @ERROR = @ENTITY + '\n' + @NAME + '\n" +
                     "already exists !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +

                     "IF @TYPE = 'B' AND @UNIQUE = 'Y' " +
                     "BEGIN " +
                     "SELECT ID FROM ONEX.WAREHOUSE WHERE NAME = @NAME AND TYPE = @TYPE AND LOCATION = @LOCATION AND " +
                     "INUSE = 'Y' AND ID != @ID; " +
                     "IF @@ROWCOUNT > 0 " +
                     "BEGIN " +
                     "SET @ERROR = @ENTITY + '\n' + @NAME + '\n" +
                     "already exists in the Location !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +
                     "END; " +

                     "UPDATE ONEX.WAREHOUSE SET NAME = @NAME WHERE ID = @ID; " +
                     "IF @@ROWCOUNT = 0 " +
                     "BEGIN " +
                     "SET @ERROR = @ENTITY + '\n" +
                     "is not available now !'; " +
                     "THROW @ENO, @ERROR, 51; " +
                     "END; " +
                     "END; " +

                     "COMMIT TRANSACTION; " +

                     "END TRY " +
                     "BEGIN CATCH " +

                     "IF @@TRANCOUNT > 0 " +
                     "BEGIN " +
                     "ROLLBACK TRANSACTION; " +
                     "END; " +
                     "THROW; " +
                     "END CATCH; " +

                     "RETURN;";
        }
    }
}
