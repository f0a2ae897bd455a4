/*
 * Builds the T-SQL text for the goods, batch, serial-unit, price, tax and stock objects of the
 * ONEX schema, and installs or drops those objects through a SqlCommand supplied by the caller.
 * That command must already be tied to an open connection. CreateGoodsSQLAsync gives each
 * generator's text to that one command and runs it as its own batch, creating functions before the
 * procedures that call them; RemoveGoodsSQLAsync drops the objects by name through CommonSQL
 * helpers, callers before callees. Most write procedures share one shape: a serializable
 * transaction with XACT_ABORT, a call to ONEX.VALIDATESESSION, duplicate or existence checks that
 * THROW error 99999 with a message split by CR/LF, the write itself, and a CATCH that rolls back
 * and rethrows. The stock functions read the opening columns OSTOCK and OVALUE and the running
 * column STOCK of ONEX.INVENTORY; SaveGoodsOS, DeleteGoodsOS and the item opening-stock procedures
 * move STOCK by the difference between the old and new opening figures.
 */
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static class GoodsSQL
    {
        /// <summary>
        /// Installs the goods objects by reusing one SqlCommand: each step overwrites CommandText
        /// and awaits ExecuteNonQueryAsync before the next, so only one statement is in flight on
        /// the connection at a time. The CREATE statements have no existence guard, so running this
        /// against a database that already holds one of these objects throws at that step. An
        /// exception from any step propagates and leaves the objects created before it in place,
        /// unless the caller has wrapped the command in a transaction. The method returns only
        /// true; a failure shows up as an exception, never as false.
        /// </summary>
        public static async Task<bool> CreateGoodsSQLAsync(SqlCommand Command)
        {
            // GOODSGROUPCHILDREN is created first because NEWEDITGOODSGROUP and DELETEGOODSGROUP,
            // created further down, both query it to find the descendants of a category.
            Command.CommandText = GoodsGroupChildren();
            // SQL Server requires each CREATE PROCEDURE or CREATE FUNCTION to start its own batch,
            // so the texts run one per call instead of being joined into one string.
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetGoodsOBal();
            await Command.ExecuteNonQueryAsync();

            // GETGOODSCBAL has to exist before GETBATCHES, whose select list calls it to get each
            // batch's closing quantity.
            Command.CommandText = GetGoodsCBal();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetCurrentStock();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetRatesFromPCT();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetItemValue();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetGoodsTaxRate();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditGoodsGroup();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteGoodsGroup();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GoodsTree();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditGoodsCompany();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteGoodsCompany();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditHSN();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteHSN();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditUQC();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteUQC();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditUnit();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteUnit();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditPCT();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeletePCT();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdatePriceCategory();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditAccountSet();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteAccountSet();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdateGoodsSetting();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditAttribute();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteAttribute();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditAttributeDomain();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteAttributeDomain();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewGoods();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GoodsWrite();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditBatch();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditItem();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditLocation();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ReadGoodsOS();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveGoodsOS();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteGoodsOS();
            await Command.ExecuteNonQueryAsync();

            // SAVEGOODSCHARGES is created before SAVEGOODSTAX on the next step, because
            // SAVEGOODSTAX EXECs it inside its own transaction.
            Command.CommandText = SaveGoodsCharges();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveGoodsTax();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetBatches();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdateCost();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DirectPriceUpdate();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveBinNumber();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteGoods();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteBatch();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteItem();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ImportHSNSAC();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddBarcode();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteBarcode();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetGoodsDayBal();
            await Command.ExecuteNonQueryAsync();

            // GETGOODSDAYCOUNT has to exist before ISGRBNEGATIVE on the next step, which calls it
            // once for each day of the range it scans.
            Command.CommandText = GetGoodsDayCount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = IsGRBNegative();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveGoodsLongText();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SerialStock();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GenerateBatch();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GenerateSerialNumbers();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditBrand();
            await Command.ExecuteNonQueryAsync();

            // Reached only after every statement above has succeeded; no path returns false.
            return true;
        }

        /// <summary>
        /// Drops the goods objects by name. For each name the code picks the CommonSQL helper that
        /// matches the kind of CREATE used for it above: procedure, scalar function or inline
        /// table-valued function. Callers are dropped before the objects they call. As in the
        /// installer, the first failing step throws and stops the rest of the sequence.
        /// </summary>
        public static async Task<bool> RemoveGoodsSQLAsync(SqlCommand Command)
        {
            // ISGRBNEGATIVE goes first because its body calls GETGOODSDAYCOUNT, which is dropped
            // near the end.
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISGRBNEGATIVE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.IMPORTHSNSAC");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEITEM");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEBATCH");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEGOODS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEBINNUMBER");
            await Command.ExecuteNonQueryAsync();

            // The two category procedures are dropped here, well before GOODSGROUPCHILDREN, which
            // both of them query.
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITGOODSGROUP");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEGOODSGROUP");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GOODSTREE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITGOODSCOMPANY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEGOODSCOMPANY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITHSN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEHSN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITUQC");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEUQC");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITUNIT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEUNIT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITPCT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPCT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATEPRICECATEGORY");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITACCOUNTSET");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEACCOUNTSET");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATEGOODSSETTING");
            await Command.ExecuteNonQueryAsync();
            
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITATTRIBUTE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEATTRIBUTE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITATTRIBUTEDOMAIN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEATTRIBUTEDOMAIN");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWGOODS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GOODSWRITE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITBATCH");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITITEM");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITLOCATION");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.READGOODSOS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEGOODSOS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEGOODSOS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GETRATESFROMPCT");
            await Command.ExecuteNonQueryAsync();

            // SAVEGOODSTAX is dropped before SAVEGOODSCHARGES, the procedure it EXECs.
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEGOODSTAX");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEGOODSCHARGES");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.UPDATECOST");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DIRECTPRICEUPDATE");
            await Command.ExecuteNonQueryAsync();

            // GOODSGROUPCHILDREN and GETBATCHES were created as inline table-valued functions, so
            // they are dropped through the inline helper instead of RemoveFunctionSQL.
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GOODSGROUPCHILDREN");
            await Command.ExecuteNonQueryAsync();

            // GETBATCHES is dropped before GETGOODSCBAL on the steps that follow, because its
            // select list calls that function.
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GETBATCHES");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSOBAL");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSCBAL");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETCURRENTSTOCK");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETITEMVALUE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSTAXRATE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDBARCODE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEBARCODE");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSDAYBAL");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSDAYCOUNT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEGOODSLONGTEXT");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SERIALSTOCK");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GENERATESERIALNUMBERS");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GENERATEBATCH");
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITBRAND");
            await Command.ExecuteNonQueryAsync();

            // Like the installer, returns true only after the last drop; errors propagate as
            // exceptions.
            return true;
        }

        public static string NewEditBrand()
        {
            // Most procedures below repeat this shape. XACT_ABORT makes any runtime error doom the
            // transaction. SERIALIZABLE holds range locks on the rows the duplicate SELECT probed
            // until commit, so no other session can insert the same name between the check and the
            // insert. The CATCH rolls back only if @@TRANCOUNT shows an open transaction, then
            // THROW rethrows the original error. Example: @ID 0, @TYPE 'S', @DOCUMENT 3 and @BRAND
            // 'Retail' probe only document 3, so a 'Retail' under document 4 does not block the
            // insert.
            return @"CREATE PROCEDURE ONEX.NEWEDITBRAND (@OPERATOR INT, @SESSION INT, @ID INT, @TYPE CHAR(1), @BRAND VARCHAR(100),
                            @SHORTNAME VARCHAR(15), @DOCUMENT INT, @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            IF @ID = 0 BEGIN IF @TYPE = 'B' BEGIN SELECT ID FROM ONEX.BRAND WHERE NAME = @BRAND; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @BRAND + 
                            CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; INSERT INTO ONEX.BRAND (NAME, SHORTNAME) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@BRAND, @SHORTNAME); SELECT @NID = ID FROM @T; END; ELSE BEGIN SELECT ID FROM ONEX.SALETYPE WHERE DOCUMENT = @DOCUMENT AND NAME = @BRAND; 
                            IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @BRAND + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            INSERT INTO ONEX.SALETYPE (NAME, SHORTNAME, DOCUMENT) OUTPUT INSERTED.ID INTO @T VALUES (@BRAND, @SHORTNAME, @DOCUMENT); SELECT @NID = ID FROM @T; END; 
                            END; ELSE BEGIN IF @TYPE = 'B' BEGIN SELECT ID FROM ONEX.BRAND WHERE NAME = @BRAND AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN 
                            SET @ERROR = @BRAND + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; UPDATE ONEX.BRAND SET NAME = @BRAND, SHORTNAME = @SHORTNAME WHERE 
                            ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Brand is not available now !'; THROW @ENO, @ERROR, 51; END; END; ELSE BEGIN 
                            SELECT ID FROM ONEX.SALETYPE WHERE NAME = @BRAND AND DOCUMENT = @DOCUMENT AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN 
                            SET @ERROR = @BRAND + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; UPDATE ONEX.SALETYPE SET NAME = @BRAND, SHORTNAME = @SHORTNAME, 
                            DOCUMENT = @DOCUMENT WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Sale Type is not available now !'; THROW @ENO, @ERROR, 51; END; END; END; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string GenerateSerialNumbers()
        {
            // All units share one transaction, so a clash on name or code for any generated number
            // rolls back every unit made earlier in the call: the result is all @COUNT units or
            // none. @T is emptied on each pass so that the SELECT into @EID sees only the row just
            // inserted. Example: @COUNT 3 with new keys 101, 102 and 103 sets @SID to 101 on the
            // first pass and leaves @EID at 103. An @COUNT of 0 or less skips the loop and commits
            // with both outputs at 0.
            return @"CREATE PROCEDURE ONEX.GENERATESERIALNUMBERS (@OPERATOR INT, @SESSION INT, @LOCATION INT, @GOODS INT, @COUNT INT, @SID INT OUTPUT, @EID INT OUTPUT) AS SET NOCOUNT ON; 
                            SET XACT_ABORT ON; DECLARE @COUNTER INT = 0; DECLARE @NAME VARCHAR(30);DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @SID = 0; SET @EID = 0; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SET @COUNTER = 0; WHILE @COUNTER < @COUNT BEGIN SET @COUNTER = @COUNTER + 1; SET @NAME = ''; EXEC ONEX.NEXTAUTONUMBEREX 'S', @LOCATION, @GOODS, NULL, @NAME OUTPUT; 
                            SELECT ID FROM ONEX.ITEM WHERE NAME = @NAME AND GOODS = @GOODS; IF @@ROWCOUNT > 0 BEGIN 
                            SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Name already exists !'; THROW @ENO, @ERROR, 51; END; 
                            SELECT ID FROM ONEX.ITEM WHERE CODE = @NAME AND GOODS = @GOODS; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Serial Number already exists !'; 
                            THROW @ENO, @ERROR, 51; END; DELETE FROM @T; INSERT INTO ONEX.ITEM (GOODS, NAME, CODE) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@GOODS, @NAME, @NAME); SELECT @EID = ID FROM @T; INSERT INTO ONEX.ITEMINFO (ITEM) VALUES (@EID); IF @COUNTER = 1 BEGIN SET @SID = @EID; END; END; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string GenerateBatch()
        {
            // A missing goods or unit row throws before anything is written. MAX(ID) over no rows
            // gives NULL, hence the COALESCE to 0; the later COALESCE calls turn NULL rate
            // columns, or the absence of any earlier batch, into 0. Example: if batches 7 and 12
            // exist, the rates come from batch 12 whatever their dates. The name comes from
            // ONEX.NEXTAUTONUMBEREX (kind 'B') with the date that ONEX.TOLOCALDATE gives for
            // GETDATE(), and that date also becomes MANDATE. EXPDATE takes the default declared
            // here, and ONEX.GETDATESORT derives DATESORT from it.
            return @"CREATE PROCEDURE ONEX.GENERATEBATCH (@OPERATOR INT, @SESSION INT, @LOCATION INT, @GOODS INT, @NID INT OUTPUT,
                            @NAME VARCHAR(30) OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @UNIT INT; DECLARE @CONVERSION DECIMAL(18,4);
                            DECLARE @BATCH INT; DECLARE @PRATE DECIMAL (18,4); DECLARE @MRP DECIMAL (18,4) = 0; DECLARE @COSTRATE DECIMAL (18,4) = 0; 
                            DECLARE @SRATEA DECIMAL (18,4) = 0; DECLARE @SRATEB DECIMAL (18,4) = 0; DECLARE @SRATEC DECIMAL (18,4) = 0; DECLARE @SRATED DECIMAL (18,4) = 0;
                            DECLARE @EXPDATE DATETIME = '2099-12-31'; DECLARE @MANDATE DATETIME; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); 
                            SET @NID = 0; SET @NAME = ''; SET @MANDATE = ONEX.TOLOCALDATE(GETDATE()); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; 
                            BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @UNIT = UNIT FROM ONEX.GOODS WHERE ID = @GOODS; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Item is not found !';
                            THROW @ENO, @ERROR, 51; END; SELECT @CONVERSION = CONVERSION FROM ONEX.UNIT WHERE ID = @UNIT; IF @@ROWCOUNT = 0 BEGIN 
                            SET @ERROR = 'Unit of Measurement is not found !'; THROW @ENO, @ERROR, 51; END; 
                            SELECT @BATCH = MAX(ID) FROM ONEX.BATCH WHERE GOODS = @GOODS; SET @BATCH = COALESCE(@BATCH, 0); IF @BATCH > 0 BEGIN
                            SELECT @PRATE = PRATE, @MRP = MRP, @COSTRATE = COSTRATE, @SRATEA = SRATEA, @SRATEB = SRATEB, @SRATEC = SRATEC, 
                            @SRATED = SRATED FROM ONEX.BATCH WHERE ID = @BATCH; END; SET @PRATE = COALESCE(@PRATE, 0); SET @MRP = COALESCE(@MRP, 0); 
                            SET @COSTRATE = COALESCE(@COSTRATE, 0); SET @SRATEA = COALESCE(@SRATEA, 0); SET @SRATEB = COALESCE(@SRATEB, 0); SET @SRATEC = COALESCE(@SRATEC, 0); 
                            SET @SRATED = COALESCE(@SRATED, 0); EXEC ONEX.NEXTAUTONUMBEREX 'B', @LOCATION, @GOODS, @MANDATE, @NAME OUTPUT; 
                            SELECT ID FROM ONEX.BATCH WHERE NAME = @NAME AND GOODS = @GOODS; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';
                            THROW @ENO, @ERROR, 51; END; INSERT INTO ONEX.BATCH (GOODS, NAME, EXPDATE, MANDATE, CONVERSION, 
                            PRATE, MRP, COSTRATE, SRATEA, SRATEB, SRATEC, SRATED, DATESORT) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@GOODS, @NAME, @EXPDATE, @MANDATE, @CONVERSION, 
                            @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @SRATED, ONEX.GETDATESORT(@EXPDATE)); SELECT @NID = ID FROM @T; 
                            EXEC ONEX.NEXTSNO @GOODS, @NID; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        public static string SerialStock()
        {
            // Example: a unit at STOCK 1 in location 5, toggled with @LOCATION 9, becomes 0 at
            // location 0; toggled again, it becomes 1 at location 9, so @LOCATION matters only
            // when the unit goes into stock. Each toggle also writes a fresh NEWID() into the
            // SerialStamp row of ONEX.SETTING in the same transaction, so that value changes with
            // every call that commits.
            return @"CREATE PROCEDURE ONEX.SERIALSTOCK (@OPERATOR INT, @SESSION INT, @ID INT, @LOCATION INT) AS SET NOCOUNT ON; 
                            SET XACT_ABORT ON; DECLARE @STOCK INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; 
                            BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @STOCK = STOCK FROM ONEX.ITEM WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Selected Serial Number does not exist now !';
                            THROW @ENO, @ERROR, 51; END; IF @STOCK > 0 BEGIN UPDATE ONEX.ITEM SET STOCK = 0, LOCATION = 0 WHERE ID = @ID; END;
                            ELSE BEGIN UPDATE ONEX.ITEM SET STOCK = 1, LOCATION = @LOCATION WHERE ID = @ID;
                            END; UPDATE ONEX.SETTING SET STRINGVALUE = NEWID() WHERE PROPERTY = 'SerialStamp'; COMMIT TRANSACTION; END TRY BEGIN CATCH 
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string NewEditGoodsGroup()
        {
            // Names are unique across all categories, not per parent. Only the edit path needs the
            // loop checks: a category cannot be its own parent, and its new parent must not be one
            // of its descendants as listed by GOODSGROUPCHILDREN. Example: with A(1) over B(2)
            // over C(3), editing A with @PARENT 3 finds 3 among A's descendants {2, 3} and throws.
            // This keeps the tree free of cycles, so the recursive queries end. A new row has no
            // children yet, so the insert path skips this test.
            return @"CREATE PROCEDURE ONEX.NEWEDITGOODSGROUP
                            (@OPERATOR INT, @SESSION INT, @ID INT, @GROUPNAME VARCHAR(100), @PARENT INT,
                            @DISPLAY CHAR(1), @HSN INT, @PICTURE VARCHAR(200), @NID INT OUTPUT)
                            AS SET NOCOUNT ON; SET XACT_ABORT ON;
                            DECLARE @T TABLE (ID INT);
                            DECLARE @ENO INT = 99999;
                            DECLARE @ERROR VARCHAR(200);
                            SET @NID = 0;
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
                            BEGIN TRY
                            BEGIN TRANSACTION;
                            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
                            IF @PARENT > 0 BEGIN
                            SELECT ID FROM ONEX.GOODSGROUP WHERE ID = @PARENT;
                            IF @@ROWCOUNT = 0 BEGIN THROW
                            @ENO, 'Parent category is not available now !', 51;
                            END; END;
                            IF @ID = 0 BEGIN
                            SELECT ID FROM ONEX.GOODSGROUP WHERE NAME = @GROUPNAME;
                            IF @@ROWCOUNT > 0 BEGIN
                            SET @ERROR = @GROUPNAME + CHAR(13) + CHAR(10) + 'already exists !';
                            THROW @ENO, @ERROR, 51; END;
                            INSERT INTO ONEX.GOODSGROUP (NAME, PARENT, DISPLAY, HSN, PICTURE) OUTPUT INSERTED.ID INTO @T VALUES
                            (@GROUPNAME, @PARENT, @DISPLAY, @HSN, @PICTURE);
                            SELECT @NID = ID FROM @T; END
                            ELSE BEGIN
                            SELECT ID FROM ONEX.GOODSGROUP WHERE NAME = @GROUPNAME AND ID != @ID;
                            IF @@ROWCOUNT > 0 BEGIN
                            SET @ERROR = @GROUPNAME + CHAR(13) + CHAR(10) + 'already exists !';
                            THROW @ENO, @ERROR, 51; END;
                            IF @ID = @PARENT BEGIN THROW @ENO, 'Parent and child can not be the same !', 51;
                            END;
                            IF EXISTS (SELECT 1 WHERE @PARENT IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(@ID)))
                            BEGIN
                            THROW @ENO, 'Can not select a child or grandchild category as parent !', 51;
                            END;
                            UPDATE ONEX.GOODSGROUP SET NAME = @GROUPNAME, PARENT = @PARENT, DISPLAY = @DISPLAY, HSN = @HSN,
                            PICTURE = @PICTURE WHERE ID = @ID;
                            IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Category is not available now !';
                            THROW @ENO, @ERROR, 51; END;
                            END; COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION;
                            END; THROW; END CATCH; RETURN;";
        }

        public static string GoodsGroupChildren()
        {
            // The anchor takes the rows whose PARENT is @ID, and the recursive part joins each row
            // found to its children. Example: with A(1) over B(2) over C(3), @ID 1 gives (2, level
            // 1) and (3, level 2), while @ID 3 gives an empty set. A cycle in the data would make
            // this CTE recurse until SQL Server's default limit of 100 levels raises an error; the
            // check in NewEditGoodsGroup prevents such cycles.
            return @"CREATE FUNCTION ONEX.GOODSGROUPCHILDREN (@ID INT) RETURNS TABLE AS RETURN WITH
                            CTE(ID, NAME, PARENT, LEVEL) AS (SELECT ID, NAME, PARENT, 1 AS LEVEL FROM ONEX.GOODSGROUP WHERE
                            PARENT = @ID UNION ALL SELECT C.ID, C.NAME, C.PARENT, P.LEVEL + 1 FROM ONEX.GOODSGROUP AS C
                            INNER JOIN CTE AS P ON C.PARENT = P.ID) SELECT ID, NAME, PARENT, LEVEL FROM CTE; ";
        }

        public static string DeleteGoodsGroup()
        {
            // The children test applies whatever @FORCED is. The blocked case throws state 56 with
            // only the category name as its message, unlike the state 51 used by the other errors,
            // so a caller that reads the state can tell this case apart. Moving the goods to 0 and
            // the ONEX.LOGMESSAGE call run in the same transaction as the delete.
            return @"CREATE PROCEDURE ONEX.DELETEGOODSGROUP(@OPERATOR INT, @SESSION INT, @ID INT, @FORCED VARCHAR(1))
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @COUNT INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);
                            DECLARE @NAME VARCHAR(100); DECLARE @MESSAGE VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY
                            BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT @NAME = NAME FROM ONEX.GOODSGROUP WHERE ID = @ID;
                            IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Category is not available now !'; THROW @ENO, @ERROR, 51; END;
                            IF EXISTS (SELECT ID FROM ONEX.GOODSGROUPCHILDREN(@ID)) BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) +
                            'This category has children. Can not delete now !'; THROW @ENO, @ERROR, 51; END; IF @FORCED = 'N' BEGIN
                            SELECT @COUNT = COUNT(*) FROM ONEX.GOODS WHERE GOODSGROUP = @ID IF @COUNT > 0 BEGIN THROW @ENO, @NAME, 56; END; END;
                            DELETE FROM ONEX.GOODSGROUP WHERE ID = @ID; UPDATE ONEX.GOODS SET GOODSGROUP = 0 WHERE GOODSGROUP = @ID; SET @MESSAGE = 'Deleted Goods and Service Category : ' + @NAME;
                            EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION;
                            END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Returns the category tree, together with the goods under each category, as one flat set
        /// of rows; it opens no transaction and makes no session check.
        /// </summary>
        public static string GoodsTree()
        {
            // CTEA numbers siblings by name through ONEX.ALPHADIGIT. CTEB walks down from the
            // roots (PARENT = 0), joining those codes into a path in ORDINAL and recording the
            // depth in LEVEL. The final UNION adds each goods under its category, with ORDINAL set
            // to the category path + 'AA' + the goods name and LEVEL one deeper. A parent's
            // ORDINAL is a prefix of every descendant's, so a string sort on ORDINAL puts each
            // category before everything beneath it. Column names come from the first SELECT, so a
            // goods row's category key appears under PARENT. Goods whose category cannot be
            // reached from a root are left out.
            return @"CREATE PROCEDURE ONEX.GOODSTREE AS SET NOCOUNT ON; WITH
                            CTEA (ID, NAME, PARENT, ORDINAL) AS (SELECT ID, NAME, PARENT, CAST(ONEX.ALPHADIGIT(ROW_NUMBER() OVER
                            (PARTITION BY PARENT ORDER BY NAME)) AS VARCHAR(200)) FROM ONEX.GOODSGROUP), CTEB (ID, NAME, PARENT, ORDINAL, LEVEL) AS 
                            (SELECT ID, NAME, PARENT, ORDINAL, 1 AS LEVEL FROM CTEA WHERE PARENT = 0 UNION ALL SELECT C.ID, C.NAME, C.PARENT,
                            CAST(P.ORDINAL + C.ORDINAL AS VARCHAR(200)), P.LEVEL + 1 FROM CTEA AS C INNER JOIN CTEB AS P ON C.PARENT = P.ID) SELECT ID, NAME,
                            PARENT, ORDINAL, LEVEL, 'X' AS TYPE FROM CTEB UNION SELECT G.ID, G.NAME, G.GOODSGROUP AS GROUPID,
                            CAST(X.ORDINAL + 'AA' + G.NAME AS VARCHAR(200)) AS ORDINAL, X.LEVEL + 1, G.TYPE FROM CTEB AS X INNER JOIN ONEX.GOODS AS G ON G.GOODSGROUP = X.ID; RETURN; ";
        }

        public static string NewEditGoodsCompany()
        {
            // On edit, the duplicate probe skips the row's own ID, so saving a company under its
            // unchanged name passes. An edit whose ID no longer exists throws; it does not insert
            // a new row.
            return @"CREATE PROCEDURE ONEX.NEWEDITGOODSCOMPANY
                            (@OPERATOR INT, @SESSION INT, @ID INT, @COMPANYNAME VARCHAR(100), @SHORTNAME VARCHAR(15), @NID INT OUTPUT)
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN 
                            SELECT ID FROM ONEX.GOODSCOMPANY WHERE NAME = @COMPANYNAME; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = @COMPANYNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            INSERT INTO ONEX.GOODSCOMPANY (NAME, SHORTNAME) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@COMPANYNAME, @SHORTNAME); SELECT @NID = ID FROM @T; END ELSE BEGIN 
                            SELECT ID FROM ONEX.GOODSCOMPANY WHERE NAME = @COMPANYNAME AND ID != @ID; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = @COMPANYNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            UPDATE ONEX.GOODSCOMPANY SET NAME = @COMPANYNAME, SHORTNAME = @SHORTNAME WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Manufacturer or Department is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string DeleteGoodsCompany()
        {
            // The existence lookup runs first, so a row that has vanished gives the not-available
            // error. The reassignment, the delete and the log call share one transaction.
            return @"CREATE PROCEDURE ONEX.DELETEGOODSCOMPANY (@OPERATOR INT, @SESSION INT, @ID INT, @FORCED VARCHAR(1)) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @COUNT INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); DECLARE @NAME VARCHAR(100); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY 
                            BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT @NAME = NAME FROM ONEX.GOODSCOMPANY WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Manufacturer is not available now !'; THROW @ENO, @ERROR, 51; END; IF @FORCED = 'N' 
                            BEGIN SELECT @COUNT = COUNT(*) FROM ONEX.GOODS WHERE GOODSCOMPANY = @ID IF @COUNT > 0 BEGIN THROW @ENO, @NAME, 57; END; END; 
                            DELETE FROM ONEX.GOODSCOMPANY WHERE ID = @ID; UPDATE ONEX.GOODS SET GOODSCOMPANY = 0 WHERE GOODSCOMPANY = @ID; 
                            SET @MESSAGE = 'Deleted Manufacturer : ' + @NAME; EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 
                            BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Inserts or edits a row of ONEX.HSN, checking uniqueness on the HSN code text rather than
        /// on HSNNAME, and stores its MAINTAX and UQC links.
        /// </summary>
        public static string NewEditHSN()
        {
            // Example: editing ID 4 to a code already held by ID 9 finds that row through the ID
            // != @ID probe and throws; keeping the row's own code passes.
            return @"CREATE PROCEDURE ONEX.NEWEDITHSN
                            (@OPERATOR INT, @SESSION INT, @ID INT, @HSN VARCHAR(20), @HSNNAME VARCHAR(100), @MAINTAX INT, @UQC INT, @NID INT OUTPUT)
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN 
                            SELECT ID FROM ONEX.HSN WHERE HSN = @HSN; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = @HSN + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            INSERT INTO ONEX.HSN (HSN, HSNNAME, MAINTAX, UQC) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@HSN, @HSNNAME, @MAINTAX, @UQC); SELECT @NID = ID FROM @T; END ELSE BEGIN 
                            SELECT ID FROM ONEX.HSN WHERE HSN = @HSN AND ID != @ID; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = @HSN + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51;
                            END; UPDATE ONEX.HSN SET HSN = @HSN, HSNNAME = @HSNNAME, MAINTAX = @MAINTAX, UQC = @UQC WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'HSN Code is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string DeleteHSN()
        {
            // Both reset UPDATEs run after the delete in the same transaction, so a later failure
            // restores the references along with the row.
            return @"CREATE PROCEDURE ONEX.DELETEHSN (@OPERATOR INT, @SESSION INT, @ID INT, @FORCED VARCHAR(1)) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @COUNT INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); DECLARE @HSN VARCHAR(20); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @HSN = HSN FROM ONEX.HSN WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'HSN Code is not available now !'; 
                            THROW @ENO, @ERROR, 51; END; IF @FORCED = 'N' BEGIN SELECT @COUNT = COUNT(*) FROM ONEX.GOODS WHERE HSN = @ID 
                            IF @COUNT > 0 BEGIN THROW @ENO, @HSN, 58; END; SELECT @COUNT = COUNT(*) FROM ONEX.GOODSGROUP WHERE HSN = @ID 
                            IF @COUNT > 0 BEGIN THROW @ENO, @HSN, 58; END; END; DELETE FROM ONEX.HSN WHERE ID = @ID; UPDATE ONEX.GOODS SET HSN = 0 WHERE HSN = @ID; 
                            UPDATE ONEX.GOODSGROUP SET HSN = 0 WHERE HSN = @ID; SET @MESSAGE = 'Deleted HSN Code : ' + @HSN; EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Inserts or edits a UQC row, with uniqueness checked on the UNIT text.
        /// </summary>
        public static string NewEditUQC()
        {
            // Uses the same split as the other master-data procedures: @ID 0 inserts and sets
            // @NID, any other value updates in place and throws if the row is gone.
            return @"CREATE PROCEDURE ONEX.NEWEDITUQC (@OPERATOR INT, @SESSION INT, @ID INT, @UNIT VARCHAR(10), 
                            @NAME VARCHAR(50), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; 
                            DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; 
                            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN SELECT ID FROM ONEX.UQC WHERE UNIT = @UNIT; IF @@ROWCOUNT > 0 BEGIN 
                            SET @ERROR = @UNIT + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            INSERT INTO ONEX.UQC (UNIT, NAME) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@UNIT, @NAME); SELECT @NID = ID FROM @T; END ELSE BEGIN SELECT ID FROM ONEX.UQC WHERE UNIT = @UNIT AND ID != @ID; 
                            IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @UNIT + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            UPDATE ONEX.UQC SET UNIT = @UNIT, NAME = @NAME WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'UQC is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string DeleteUQC()
        {
            return @"CREATE PROCEDURE ONEX.DELETEUQC (@OPERATOR INT, @SESSION INT, @ID INT, @FORCED VARCHAR(1)) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @COUNT INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); DECLARE @UNIT VARCHAR(10); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @UNIT = UNIT FROM ONEX.UQC WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'UQC is not available now !';
                            THROW @ENO, @ERROR, 51; END; IF @FORCED = 'N' BEGIN 
                            SELECT @COUNT = COUNT(*) FROM ONEX.UNIT WHERE UQC = @ID IF @COUNT > 0 BEGIN THROW @ENO, @UNIT, 59; END; END; DELETE FROM ONEX.UQC WHERE ID = @ID; 
                            UPDATE ONEX.UNIT SET UQC = 0 WHERE UQC = @ID; SET @MESSAGE = 'Deleted UQC : ' + @UNIT; 
                            EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 
                            BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string NewEditUnit()
        {
            // Example: if a unit named 'BOX' exists, a new 'BOX' with @REPUNIT 'Y' is inserted as
            // a second row, while @REPUNIT 'N' throws. GenerateBatch copies the CONVERSION stored
            // here into the batches it creates.
            return @"CREATE PROCEDURE ONEX.NEWEDITUNIT (@OPERATOR INT, @SESSION INT, @ID INT, 
                            @UNIT VARCHAR(20), @DIVISION VARCHAR(20), @CONVERSION DECIMAL(18,4), @UQC INT, 
                            @DUAL CHAR(1), @REPUNIT CHAR(1), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); 
                            DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; 
                            BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN SELECT ID FROM ONEX.UNIT WHERE UNIT = @UNIT; 
                            IF @@ROWCOUNT > 0 BEGIN IF @REPUNIT = 'N' BEGIN SET @ERROR = @UNIT + CHAR(13) + CHAR(10) + 'already exists !'; 
                            THROW @ENO, @ERROR, 51; END; END; INSERT INTO ONEX.UNIT (UNIT, DIVISION, CONVERSION, UQC, DUAL) 
                            OUTPUT INSERTED.ID INTO @T VALUES 
                            (@UNIT, @DIVISION, @CONVERSION, @UQC, @DUAL); SELECT @NID = ID FROM @T; END 
                            ELSE BEGIN SELECT ID FROM ONEX.UNIT WHERE UNIT = @UNIT AND ID != @ID;
                            IF @@ROWCOUNT > 0 BEGIN IF @REPUNIT = 'N' BEGIN 
                            SET @ERROR = @UNIT + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END; 
                            UPDATE ONEX.UNIT SET UNIT = @UNIT, DIVISION = @DIVISION, CONVERSION = @CONVERSION, UQC = @UQC, DUAL = @DUAL WHERE ID = @ID; 
                            IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Unit is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Deletes a unit only when no goods use it; unlike the category and manufacturer deletes,
        /// it has no forced mode.
        /// </summary>
        public static string DeleteUnit()
        {
            // The usage count is read inside the serializable transaction, so no goods row can
            // take up this unit between the count and the delete.
            return @"CREATE PROCEDURE ONEX.DELETEUNIT (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @COUNT INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @UNIT VARCHAR(20); DECLARE @MESSAGE VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @UNIT = UNIT FROM ONEX.UNIT WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Unit is not available now !'; 
                            THROW @ENO, @ERROR, 51; END; SELECT @COUNT = COUNT(*) FROM ONEX.GOODS WHERE UNIT = @ID IF @COUNT > 0
                            BEGIN SET @ERROR = @UNIT + CHAR(13) + CHAR(10) + 'Can not delete this unit.' + CHAR(13) + CHAR(10) + 'Some goods use it !'; 
                            THROW @ENO, @ERROR, 51; END; DELETE FROM ONEX.UNIT WHERE ID = @ID; SET @MESSAGE = 'Deleted Unit : ' + @UNIT; 
                            EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; 
                            END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Inserts or edits a price calculation table. BASE picks cost ('C') or the MRP margin
        /// ('M') as the basis, and PERCENTA to PERCENTD give one markup for each price category;
        /// GetRatesFromPCT reads them back.
        /// </summary>
        public static string NewEditPCT()
        {
            // Names are unique across all price tables. BASE is stored as given, and
            // GetRatesFromPCT produces no rates for a value other than 'C' or 'M'.
            return @"CREATE PROCEDURE ONEX.NEWEDITPCT
                            (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @BASE CHAR(1),
                            @PERCENTA DECIMAL(18,4), @PERCENTB DECIMAL(18,4), @PERCENTC DECIMAL(18,4), @PERCENTD DECIMAL(18,4), @NID INT OUTPUT)
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); 
                            SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; 
                            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN SELECT ID FROM ONEX.PRICETABLE WHERE NAME = @NAME; 
                            IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            INSERT INTO ONEX.PRICETABLE (NAME, BASE, PERCENTA, PERCENTB, PERCENTC, PERCENTD) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@NAME, @BASE, @PERCENTA, @PERCENTB, @PERCENTC, @PERCENTD); 
                            SELECT @NID = ID FROM @T; END ELSE BEGIN SELECT ID FROM ONEX.PRICETABLE WHERE NAME = @NAME AND ID != @ID; 
                            IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            UPDATE ONEX.PRICETABLE SET NAME = @NAME, BASE = @BASE, PERCENTA = @PERCENTA, PERCENTB = @PERCENTB, PERCENTC = @PERCENTC, 
                            PERCENTD = @PERCENTD WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Price Calculation Method' + CHAR(13) + CHAR(10) + 'is not available now !'; THROW @ENO, @ERROR, 51; END; 
                            END; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Deletes a price table only when no goods reference it; there is no forced mode.
        /// </summary>
        public static string DeletePCT()
        {
            return @"CREATE PROCEDURE ONEX.DELETEPCT (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @COUNT INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @NAME VARCHAR(50); DECLARE @MESSAGE VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @NAME = NAME FROM ONEX.PRICETABLE WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Price Calculation Method' + CHAR(13) + CHAR(10) + 'is not available now !'; THROW @ENO, @ERROR, 51; END; 
                            SELECT @COUNT = COUNT(*) FROM ONEX.GOODS WHERE PRICETABLE = @ID IF @COUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Can not delete this' 
                            + CHAR(13) + CHAR(10) + 'Price Calculation Method.' + CHAR(13) + CHAR(10) + 'Some goods use it !'; THROW @ENO, @ERROR, 51; END; 
                            DELETE FROM ONEX.PRICETABLE WHERE ID = @ID; SET @MESSAGE = 'Deleted Price Calculation Method : ' + @NAME; 
                            EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Renames the four fixed price categories with IDs 1 to 4 in one transaction. If any of
        /// those rows is missing, the whole call rolls back, so all four names change together or
        /// none do.
        /// </summary>
        public static string UpdatePriceCategory()
        {
            // @@ROWCOUNT counts the rows matched by the WHERE clause, so setting a category to its
            // current name still counts as one row and does not trip the check.
            return @"CREATE PROCEDURE ONEX.UPDATEPRICECATEGORY 
                            (@OPERATOR INT, @SESSION INT, @NAMEA VARCHAR(10), @NAMEB VARCHAR(10), @NAMEC VARCHAR(10), @NAMED VARCHAR(10)) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200) = 'Price Category is not available now !'; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
                            UPDATE ONEX.PRICECATEGORY SET NAME = @NAMEA WHERE ID = 1;
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; 
                            UPDATE ONEX.PRICECATEGORY SET NAME = @NAMEB WHERE ID = 2;
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; 
                            UPDATE ONEX.PRICECATEGORY SET NAME = @NAMEC WHERE ID = 3;
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; 
                            UPDATE ONEX.PRICECATEGORY SET NAME = @NAMED WHERE ID = 4;
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH 
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Inserts or edits a named document-to-account link set, storing the six account keys SUI,
        /// DNI, CNI, SUO, DNO and CNO as given.
        /// </summary>
        public static string NewEditAccountSet()
        {
            // Only the name is checked for duplicates; the six keys are written exactly as passed.
            return @"CREATE PROCEDURE ONEX.NEWEDITACCOUNTSET (@OPERATOR INT, @SESSION INT, @ID INT, 
                            @NAME VARCHAR(50), @SUI INT, @DNI INT, @CNI INT, @SUO INT, @DNO INT, @CNO INT, @NID INT OUTPUT) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); 
                            SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; 
                            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN SELECT ID FROM ONEX.ACCOUNTSET WHERE NAME = @NAME; 
                            IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            INSERT INTO ONEX.ACCOUNTSET (NAME, SUI, DNI, CNI, SUO, DNO, CNO) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@NAME, @SUI, @DNI, @CNI, @SUO, @DNO, @CNO); SELECT @NID = ID FROM @T; END ELSE BEGIN SELECT ID FROM ONEX.ACCOUNTSET 
                            WHERE NAME = @NAME AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; 
                            THROW @ENO, @ERROR, 51; END; UPDATE ONEX.ACCOUNTSET SET NAME = @NAME, SUI = @SUI, DNI = @DNI, CNI = @CNI, 
                            SUO = @SUO, DNO = @DNO, CNO = @CNO WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Document to Account Links' + 
                            CHAR(13) + CHAR(10) + 'is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; END TRY BEGIN CATCH
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN; ";
        }

        /// <summary>
        /// Deletes a link set. ID 1 is treated as built in and is refused; goods and main-tax rows
        /// that pointed at a deleted set fall back to set 0.
        /// </summary>
        public static string DeleteAccountSet()
        {
            // The not-available check runs before the ID 1 test, so a missing row 1 reports that
            // it is not available rather than that it is built in.
            return @"CREATE PROCEDURE ONEX.DELETEACCOUNTSET (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @NAME VARCHAR(50); DECLARE @MESSAGE VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @NAME = NAME FROM ONEX.ACCOUNTSET WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Document to Account Links' + CHAR(13) + CHAR(10) + 'is not available now !'; THROW @ENO, @ERROR, 51; END; 
                            IF @ID = 1 BEGIN SET @ERROR = 'Built-in Document to Account Links' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) 
                            + CHAR(10) + 'can not be deleted !'; THROW @ENO, @ERROR, 51; END; 
                            DELETE FROM ONEX.ACCOUNTSET WHERE ID = @ID; UPDATE ONEX.GOODS SET ACCOUNTSET = 0 WHERE ACCOUNTSET = @ID; UPDATE ONEX.MAINTAX SET ACCOUNTSET = 0 
                            WHERE ACCOUNTSET = @ID; SET @MESSAGE = 'Deleted Document to Account Links : ' + @NAME; EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Writes the default goods settings into ONEX.GOODSSETTING, one row per PROPERTY. Text
        /// flags go to CHARVALUE, Y/N flags to BOOLEANVALUE, and keys or counts to INTEGERVALUE.
        /// </summary>
        public static string UpdateGoodsSetting()
        {
            // The EditIT row is created on demand before its UPDATE. Each of the other UPDATEs
            // matches an existing PROPERTY row and changes nothing, without an error, when that
            // row is absent. @OBBREAKUP is stored like the other flags, while @LOG = 'Y' only adds
            // a log entry about allowing the break-up of opening balances.
            return @"CREATE PROCEDURE ONEX.UPDATEGOODSSETTING (@OPERATOR INT, @SESSION INT, @TYPE CHAR(1), @GOODSTYPE CHAR(1), @UNIT INT, 
                            @BATCH CHAR(1), @ITEM CHAR(1), @INVENTORY CHAR(1), @OBBREAKUP CHAR(1), @LOG CHAR(1), @TAXINCLUDED CHAR(1), 
                            @EDITIT CHAR(1), @ALLOWFRACTION CHAR(1), @DECIMALS INT, @HSN INT, @MAINTAX INT, @PRICETABLE INT, @ACCOUNTSET INT, @VALUATION CHAR(1)) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; 
                            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.GOODSSETTING WHERE PROPERTY = 'EditIT') 
                            BEGIN INSERT INTO ONEX.GOODSSETTING (PROPERTY, TYPE) VALUES ('EditIT','B'); END; UPDATE ONEX.GOODSSETTING SET CHARVALUE = @TYPE WHERE PROPERTY = 'Type'; 
                            UPDATE ONEX.GOODSSETTING SET CHARVALUE = @GOODSTYPE WHERE PROPERTY = 'GoodsType'; UPDATE ONEX.GOODSSETTING SET INTEGERVALUE = @UNIT WHERE PROPERTY = 'Unit'; 
                            UPDATE ONEX.GOODSSETTING SET BOOLEANVALUE = @BATCH WHERE PROPERTY = 'Batch'; UPDATE ONEX.GOODSSETTING SET BOOLEANVALUE = @ITEM WHERE PROPERTY = 'Item'; 
                            UPDATE ONEX.GOODSSETTING SET BOOLEANVALUE = @INVENTORY WHERE PROPERTY = 'Inventory'; 
                            UPDATE ONEX.GOODSSETTING SET BOOLEANVALUE = @OBBREAKUP WHERE PROPERTY = 'OBBreakUp'; 
                            UPDATE ONEX.GOODSSETTING SET BOOLEANVALUE = @TAXINCLUDED WHERE PROPERTY = 'TaxIncluded'; 
                            UPDATE ONEX.GOODSSETTING SET BOOLEANVALUE = @EDITIT WHERE PROPERTY = 'EditIT'; 
                            UPDATE ONEX.GOODSSETTING SET BOOLEANVALUE = @ALLOWFRACTION WHERE PROPERTY = 'AllowFraction'; 
                            UPDATE ONEX.GOODSSETTING SET INTEGERVALUE = @DECIMALS WHERE PROPERTY = 'Decimals'; 
                            UPDATE ONEX.GOODSSETTING SET INTEGERVALUE = @HSN WHERE PROPERTY = 'HSN'; 
                            UPDATE ONEX.GOODSSETTING SET INTEGERVALUE = @MAINTAX WHERE PROPERTY = 'MainTax'; 
                            UPDATE ONEX.GOODSSETTING SET INTEGERVALUE = @PRICETABLE WHERE PROPERTY = 'PriceTable'; 
                            UPDATE ONEX.GOODSSETTING SET INTEGERVALUE = @ACCOUNTSET WHERE PROPERTY = 'AccountSet';
                            UPDATE ONEX.GOODSSETTING SET CHARVALUE = @VALUATION WHERE PROPERTY = 'Valuation'; 
                            IF @LOG = 'Y' BEGIN EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, 'Allowed Break-up of Opening Balances for Goods'; END; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        public static string NewEditAttribute()
        {
            // Follows the same flow as the other master-data procedures, written on one line:
            // duplicate probe, then insert or update, with a throw when an edit matches no row.
            return @"CREATE PROCEDURE ONEX.NEWEDITATTRIBUTE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @NID INT OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY   BEGIN TRANSACTION;   EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;   IF @ID = 0   BEGIN     SELECT ID FROM ONEX.ATTRIBUTE WHERE NAME = @NAME;     IF @@ROWCOUNT > 0     BEGIN       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';       THROW @ENO, @ERROR, 51;     END;     INSERT INTO ONEX.ATTRIBUTE (NAME) OUTPUT INSERTED.ID INTO @T VALUES (@NAME);     SELECT @NID = ID FROM @T;   END;   ELSE   BEGIN     SELECT ID FROM ONEX.ATTRIBUTE WHERE NAME = @NAME AND ID != @ID;     IF @@ROWCOUNT > 0     BEGIN       SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !';       THROW @ENO, @ERROR, 51;     END;     UPDATE ONEX.ATTRIBUTE SET NAME = @NAME WHERE ID = @ID;     IF @@ROWCOUNT = 0     BEGIN       SET @ERROR = 'Attribute is not available now !';       THROW @ENO, @ERROR, 51;     END;   END;   COMMIT TRANSACTION; END TRY BEGIN CATCH   IF @@TRANCOUNT > 0   BEGIN     ROLLBACK TRANSACTION;   END;   THROW; END CATCH; RETURN; ";
        }

        public static string NewEditAttributeDomain()
        {
            // The update writes only NAME, so a value keeps the attribute it was created under;
            // the duplicate probe checks against the @ATTRIBUTE passed in.
            return @"CREATE PROCEDURE 
                            ONEX.NEWEDITATTRIBUTEDOMAIN (@OPERATOR INT, @SESSION INT, @ID INT, @ATTRIBUTE INT, @NAME VARCHAR(50), @NID INT OUTPUT) AS SET NOCOUNT ON; 
                            SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            IF @ID = 0 BEGIN SELECT ID FROM ONEX.ATTRIBUTEDOMAIN WHERE NAME = @NAME AND ATTRIBUTE = @ATTRIBUTE; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; INSERT INTO ONEX.ATTRIBUTEDOMAIN (NAME, ATTRIBUTE) 
                            OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @ATTRIBUTE); SELECT @NID = ID FROM @T; END ELSE BEGIN SELECT ID FROM ONEX.ATTRIBUTEDOMAIN 
                            WHERE NAME = @NAME AND ATTRIBUTE = @ATTRIBUTE AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; 
                            THROW @ENO, @ERROR, 51; END; UPDATE ONEX.ATTRIBUTEDOMAIN SET NAME = @NAME WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Attribute Value is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Deletes an attribute together with all of its values in ONEX.ATTRIBUTEDOMAIN, logging
        /// only the attribute's name.
        /// </summary>
        public static string DeleteAttribute()
        {
            return @"CREATE PROCEDURE ONEX.DELETEATTRIBUTE (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @NAME VARCHAR(50); DECLARE @MESSAGE VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @NAME = NAME FROM ONEX.ATTRIBUTE WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Attribute is not available now !'; 
                            THROW @ENO, @ERROR, 51; END; DELETE FROM ONEX.ATTRIBUTE WHERE ID = @ID; DELETE FROM ONEX.ATTRIBUTEDOMAIN WHERE ATTRIBUTE = @ID; 
                            SET @MESSAGE = 'Deleted Attribute : ' + @NAME; EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Deletes one attribute value by key and logs its name; the parent attribute is left
        /// unchanged.
        /// </summary>
        public static string DeleteAttributeDomain()
        {
            return @"CREATE PROCEDURE ONEX.DELETEATTRIBUTEDOMAIN(@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @NAME VARCHAR(50); DECLARE @MESSAGE VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @NAME = NAME FROM ONEX.ATTRIBUTEDOMAIN WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN 
                            SET @ERROR = 'Attribute Value is not available now !'; THROW @ENO, @ERROR, 51; END; DELETE FROM ONEX.ATTRIBUTEDOMAIN WHERE ID = @ID; 
                            SET @MESSAGE = 'Deleted Attribute Value : ' + @NAME; EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string NewGoods()
        {
            // The name check is skipped when @REPNAME is not 'N'. The code check is skipped when
            // @CODE is empty, because LEN('') is 0 and LEN(NULL) is NULL. Serial numbering (@ITEM
            // 'Y') is refused when ONEX.GETCONVERSION returns a value above 0 for the unit. A
            // service (@TYPE 'S') is forced to INVENTORY 'N', and an @MAINTAX of 0 stores TAXABLE
            // 'N'. @T is emptied between the two OUTPUT INTO captures, so @DEFBATCH reads only the
            // batch key. The C# "\n" joins put a line feed inside the SQL error text.
            return @"CREATE PROCEDURE ONEX.NEWGOODS (@OPERATOR INT, @SESSION INT, @GOODSNAME VARCHAR(50), @CODE VARCHAR(50), @TYPE CHAR(1), 
                            @UNIT INT, @HSN INT, @ITEM CHAR(1), @BATCH CHAR(1), @GOODSGROUP INT, @GOODSCOMPANY INT, @MAINTAX INT, @NONGST CHAR(1), @CESS DECIMAL(18,4), 
                            @TAXINCLUDED CHAR(1), @ALLOWFRACTION CHAR(1), @PRATE DECIMAL(18,4), @RATEA DECIMAL (18,4), @RATEB DECIMAL (18,4), @MRP DECIMAL (18,4), @COST DECIMAL (18,4), 
                            @GOODSTYPE CHAR(1), @INVENTORY CHAR(1), @ACCOUNTSET INT, @PRICETABLE INT, @REPNAME CHAR(1), @BRAND INT, @ID INT OUTPUT)
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @TAXABLE CHAR(1) = 'Y';
                            DECLARE @DEFBATCH INT = 0; DECLARE @CONVERSION DECIMAL(18,4); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; 
                            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @REPNAME = 'N' BEGIN SELECT ID FROM ONEX.GOODS WHERE NAME = @GOODSNAME; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @GOODSNAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END; 
                            IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.GOODS WHERE CODE = @CODE; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = 'Code' + CHAR(13) + CHAR(10) + @CODE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END; 
                            IF @GOODSGROUP > 0 BEGIN SELECT ID FROM ONEX.GOODSGROUP WHERE ID = @GOODSGROUP; IF @@ROWCOUNT = 0 
                            BEGIN THROW @ENO, 'Parent category is not available now !', 51; END; END; SELECT @CONVERSION = ONEX.GETCONVERSION(@UNIT); 
                            IF @ITEM = 'Y' AND @CONVERSION > 0 BEGIN 
                            THROW @ENO, 'Serial Numbered is enabled." + "\n" + @"Selected Unit of Measurement is not suitable !', 51; END; IF @TYPE = 'S' 
                            BEGIN SET @INVENTORY = 'N' END; IF @MAINTAX = 0 BEGIN SET @TAXABLE = 'N' END; 
                            INSERT INTO ONEX.GOODS (NAME, CODE, TYPE, UNIT, HSN, ITEM, BATCH, GOODSGROUP, GOODSCOMPANY, TAXABLE, MAINTAX, NONGST, CESS, TAXINCLUDED, 
                            ALLOWFRACTION, GOODSTYPE, INVENTORY, ACCOUNTSET, PRICETABLE, BRAND, SOUNDEXCODE, LONGNAME) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@GOODSNAME, @CODE, @TYPE, @UNIT, @HSN, @ITEM, @BATCH, @GOODSGROUP, @GOODSCOMPANY, @TAXABLE, @MAINTAX, @NONGST, @CESS, @TAXINCLUDED, 
                            @ALLOWFRACTION, @GOODSTYPE, @INVENTORY, @ACCOUNTSET, @PRICETABLE, @BRAND, SOUNDEX(@GOODSNAME), @GOODSNAME); SELECT @ID = ID FROM @T; 
                            DELETE FROM @T; INSERT INTO ONEX.GOODSINFO (GOODS, SESSION) VALUES (@ID, @SESSION); IF @BATCH = 'N' BEGIN 
                            INSERT INTO ONEX.BATCH (GOODS, PRATE, SRATEA, SRATEB, MRP, COSTRATE, CONVERSION) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@ID, @PRATE, @RATEA, @RATEB, @MRP, @COST, @CONVERSION); SELECT @DEFBATCH = ID FROM @T; UPDATE ONEX.GOODS SET DEFBATCH = @DEFBATCH WHERE ID = @ID; END;
                            EXEC ONEX.GENGOODSCODE @ID; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; 
                            END CATCH; RETURN; ";
        }

        /// <summary>
        /// Saves every editable field of an existing goods across ONEX.GOODS and ONEX.GOODSINFO,
        /// and, for goods without batches, across its ONEX.BATCH rows.
        /// </summary>
        public static string GoodsWrite()
        {
            // The name must be unique among other goods when @REPNAME is 'N'; the code and GTIN
            // must be unique whenever they are non-empty. Derived flags apply in this order:
            // @CAPITAL 'Y' forces TRADING 'N'; a service or a non-trading goods gets INVENTORY
            // 'N'; @MAINTAX 0 gives TAXABLE 'N'; an @ACCOUNT above 0 clears ACCOUNTSET. For
            // example, a capital goods sent with INVENTORY 'Y' is saved as non-trading and
            // non-inventory. An empty or NULL @LONGNAME falls back to @NAME. @ERROR is set once
            // beforehand, so any of the three UPDATEs that matches no row reports missing details.
            return @"CREATE PROCEDURE ONEX.GOODSWRITE
                            (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(50), @CODE VARCHAR(50),
                            @TYPE CHAR(1), @GOODSTYPE CHAR(1), @TRADING CHAR(1), @INVENTORY CHAR(1), @CAPITAL CHAR(1),
                            @UNIT INT, @SUOUNIT CHAR(1), @HSN INT, @BATCH CHAR(1), @ACTIVE CHAR(1), @COUNTED CHAR(1),
                            @GOODSGROUP INT, @GOODSCOMPANY INT, @ACCOUNTSET INT, @ACCOUNT INT,
                            @MAINTAX INT, @NONGST CHAR(1), @CESS DECIMAL(18,4), @NONADVOLCESS DECIMAL(18,4), @PRICETABLE INT, @RCM CHAR(1), @ITC CHAR(1), @TAXINCLUDED CHAR(1),
                            @ALLOWFRACTION CHAR(1), @DISCOUNT DECIMAL(18,4), @DESCRIPTION VARCHAR(100), @UNAME NVARCHAR(100), @SCHEDULE VARCHAR(20),
                            @MINIMUM DECIMAL(18,4), @MAXIMUM DECIMAL(18,4), @REORDER DECIMAL(18,4), @ROQUANTITY DECIMAL(18,4), @SAFETY DECIMAL(18,4),
                            @PARTNUMBER VARCHAR(20), @OUNIT VARCHAR(10), @OFACTOR DECIMAL(18,4), @VENDOR INT,
                            @CHEXCLUDE CHAR(1), @CHDISCOUNT DECIMAL(18,4), @CHFACTOR DECIMAL(18,4), @CHARGE CHAR(1), @PRATE DECIMAL(18,4),
                            @MRP DECIMAL(18,4), @COSTRATE DECIMAL(18,4), @SRATEA DECIMAL(18,4), @SRATEB DECIMAL(18,4),
                            @SRATEC DECIMAL(18,4), @SRATED DECIMAL(18,4), @REPNAME CHAR(1), @BRAND INT, @SHORT VARCHAR(15),
                            @EXPDATE DATETIME, @BATCHMETHOD CHAR(1), @PICTURE VARCHAR(200), @EXPDAYS INT, @MODEL VARCHAR(20),
                            @RFID CHAR(1), @FILTER INT, @PARTITION INT, @INDICATOR VARCHAR(10), @GTIN VARCHAR(30), @LONGNAME VARCHAR(100)) AS SET NOCOUNT ON;
                            SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @TAXABLE CHAR(1) = 'Y';
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; 
                            EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @REPNAME = 'N' 
                            BEGIN SELECT ID FROM ONEX.GOODS WHERE NAME = @NAME AND ID != @ID; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = 'Name' + CHAR(13) + CHAR(10) + @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END; 
                            IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.GOODS WHERE CODE = @CODE AND ID != @ID; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = 'Code' + CHAR(13) + CHAR(10) + @CODE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END; 
                            IF LEN(@GTIN) > 0 BEGIN SELECT ID FROM ONEX.GOODS WHERE GTIN = @GTIN AND ID != @ID; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = 'GTIN' + CHAR(13) + CHAR(10) + @GTIN + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END;
                            IF @GOODSGROUP > 0 BEGIN SELECT ID FROM ONEX.GOODSGROUP WHERE ID = @GOODSGROUP; IF @@ROWCOUNT = 0 
                            BEGIN THROW @ENO, 'Parent category is not available now !', 51; END; END; IF @CAPITAL = 'Y' BEGIN SET @TRADING = 'N'; END; 
                            IF @TYPE = 'S' OR @TRADING = 'N' BEGIN SET @INVENTORY = 'N' END; IF @MAINTAX = 0 BEGIN SET @TAXABLE = 'N' END; 
                            IF @ACCOUNT > 0 BEGIN SET @ACCOUNTSET = 0; END; SET @ERROR = 'Goods or Service details is missing !'; 
                            SET @LONGNAME = IIF(LEN(@LONGNAME) > 0, @LONGNAME, @NAME);
                            UPDATE ONEX.GOODS SET NAME = @NAME, CODE = @CODE, TYPE = @TYPE, GOODSTYPE = @GOODSTYPE, TRADING = @TRADING, 
                            INVENTORY = @INVENTORY, CAPITAL = @CAPITAL, UNIT = @UNIT, SUOUNIT = @SUOUNIT, HSN = @HSN, BATCH = @BATCH, ACTIVE = @ACTIVE, 
                            GOODSGROUP = @GOODSGROUP, GOODSCOMPANY = @GOODSCOMPANY, ACCOUNTSET = @ACCOUNTSET, ACCOUNT = @ACCOUNT, MAINTAX = @MAINTAX, 
                            NONGST = @NONGST, CESS = @CESS, NONADVOLCESS = @NONADVOLCESS, PRICETABLE = @PRICETABLE, RCM = @RCM, ITC = @ITC, CHARGE = @CHARGE, 
                            TAXINCLUDED = @TAXINCLUDED, ALLOWFRACTION = @ALLOWFRACTION, DISCOUNT = @DISCOUNT, TAXABLE = @TAXABLE, OUNIT = @OUNIT, 
                            OFACTOR = @OFACTOR, COUNTED = @COUNTED, SHORTNAME = @SHORT, BRAND = @BRAND, BATCHMETHOD = @BATCHMETHOD, PICTURE = @PICTURE, 
                            EXPDAYS = @EXPDAYS, PRATE = @PRATE, MRP = @MRP, COSTRATE = @COSTRATE, SRATEA = @SRATEA, SRATEB = @SRATEB, SRATEC = @SRATEC,
                            MODEL = @MODEL, RFID = @RFID, FILTER = @FILTER, PARTITION = @PARTITION, INDICATOR = @INDICATOR, GTIN = @GTIN,
                            SOUNDEXCODE = SOUNDEX(@NAME), LONGNAME = @LONGNAME WHERE ID = @ID; 
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; UPDATE ONEX.GOODSINFO SET DESCRIPTION = @DESCRIPTION, UNAME = @UNAME, 
                            SCHEDULE = @SCHEDULE, MINIMUM = @MINIMUM, MAXIMUM = @MAXIMUM, REORDER = @REORDER, ROQUANTITY = @ROQUANTITY, SAFETY = @SAFETY, 
                            PARTNUMBER = @PARTNUMBER, VENDOR = @VENDOR, CHEXCLUDE = @CHEXCLUDE, CHDISCOUNT = @CHDISCOUNT, CHFACTOR = @CHFACTOR WHERE GOODS = @ID; 
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; IF @BATCH = 'N' BEGIN 
                            UPDATE ONEX.BATCH SET PRATE = @PRATE, MRP = @MRP, COSTRATE = @COSTRATE, SRATEA = @SRATEA, SRATEB = @SRATEB, SRATEC = @SRATEC,
                            SRATED = @SRATED, EXPDATE = @EXPDATE WHERE GOODS = @ID; IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; END; ELSE 
                            BEGIN UPDATE ONEX.GOODS SET DEFBATCH = 0 WHERE ID = @ID; END; COMMIT TRANSACTION; END TRY BEGIN CATCH 
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string GetRatesFromPCT()
        {
            // Base 'C' marks up cost: rate = cost + cost × percent / 100, so a cost of 200 at 25
            // gives 250. Base 'M' spreads the MRP margin: rate = cost + (MRP − cost) × percent /
            // 100, so a cost of 80 and an MRP of 100 at 50 give 90. A cost not above 0, an MRP not
            // above 0 under 'M', a negative margin, an unknown BASE or a missing table row all
            // leave @SUCCESS 'N' with every rate at 0. The outputs are DECIMAL(20,6), so they keep
            // six decimal places of the division.
            return @"CREATE PROCEDURE ONEX.GETRATESFROMPCT (@ID INT, @COST DECIMAL(18,4), @MRP DECIMAL (18,4), 
                            @SUCCESS CHAR(1) OUTPUT, @RATEA DECIMAL(20,6) OUTPUT, @RATEB DECIMAL(20,6) OUTPUT, @RATEC DECIMAL(20,6) OUTPUT, 
                            @RATED DECIMAL(20,6) OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @BASE CHAR(1); DECLARE @PA DECIMAL (18,4); 
                            DECLARE @PB DECIMAL (18,4); DECLARE @PC DECIMAL (18,4); DECLARE @PD DECIMAL (18,4); DECLARE @MARGIN DECIMAL (18,4); 
                            SET @SUCCESS = 'N'; SET @RATEA = 0; SET @RATEB = 0; SET @RATEC = 0; SET @RATED = 0; BEGIN TRY 
                            SELECT @BASE = BASE, @PA = PERCENTA,  @PB = PERCENTB, @PC = PERCENTC, @PD = PERCENTD FROM ONEX.PRICETABLE WHERE ID = @ID; 
                            IF @@ROWCOUNT = 1 BEGIN IF @BASE = 'C' AND @COST > 0 BEGIN SET @RATEA = @COST + ((@COST * @PA) / 100); 
                            SET @RATEB = @COST + ((@COST * @PB) / 100); SET @RATEC = @COST + ((@COST * @PC) / 100); 
                            SET @RATED = @COST + ((@COST * @PD) / 100); SET @SUCCESS = 'Y'; END; IF @BASE = 'M' AND @COST > 0 AND @MRP > 0 BEGIN SET @MARGIN = @MRP - @COST; 
                            IF @MARGIN >= 0 BEGIN SET @RATEA = @COST + ((@MARGIN * @PA) / 100); SET @RATEB = @COST + ((@MARGIN * @PB) / 100); 
                            SET @RATEC = @COST + ((@MARGIN * @PC) / 100); SET @RATED = @COST + ((@MARGIN * @PD) / 100); SET @SUCCESS = 'Y'; END; END; END; END TRY BEGIN CATCH THROW; 
                            END CATCH; RETURN; ";
        }

        public static string NewEditBatch()
        {
            // Only the insert path calls ONEX.NEXTSNO with the new key, as GenerateBatch does; an
            // edit keeps the batch's GOODS and does not call it.
            return @"CREATE PROCEDURE ONEX.NEWEDITBATCH (@OPERATOR INT, @SESSION INT, @GOODS INT, @ID INT, @NAME VARCHAR(30), @CODE VARCHAR(20), 
                            @MANDATE DATETIME, @EXPDATE DATETIME, @CONVERSION DECIMAL(18,4), @PRATE DECIMAL(18,4), @MRP DECIMAL(18,4), @COSTRATE DECIMAL(18,4),
                            @SRATEA DECIMAL(18,4), @SRATEB DECIMAL(18,4), @SRATEC DECIMAL(18,4), @SRATED DECIMAL(18,4), @ACTIVE CHAR(1), @NID INT OUTPUT) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            IF @ID = 0 BEGIN SELECT ID FROM ONEX.BATCH WHERE NAME = @NAME AND GOODS = @GOODS; IF @@ROWCOUNT > 0 BEGIN 
                            SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Name already exists !'; THROW @ENO, @ERROR, 51; END; 
                            IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.BATCH WHERE CODE = @CODE AND GOODS = @GOODS; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Code already exists !'; THROW @ENO, @ERROR, 51; END; END; 
                            INSERT INTO ONEX.BATCH (GOODS, NAME, MANDATE, EXPDATE, CONVERSION, PRATE, MRP, COSTRATE, SRATEA, SRATEB, 
                            SRATEC, SRATED, ACTIVE, DATESORT, CODE) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@GOODS, @NAME, @MANDATE, @EXPDATE, @CONVERSION, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @SRATED, @ACTIVE, ONEX.GETDATESORT(@EXPDATE), @CODE); 
                            SELECT @NID = ID FROM @T; EXEC ONEX.NEXTSNO @GOODS, @NID; END ELSE BEGIN SELECT ID FROM ONEX.BATCH WHERE NAME = @NAME AND GOODS = @GOODS AND ID != @ID; 
                            IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Name already exists !'; THROW @ENO, @ERROR, 51; END; 
                            IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.BATCH WHERE CODE = @CODE AND GOODS = @GOODS AND ID != @ID; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Code already exists !'; THROW @ENO, @ERROR, 51; END; END; 
                            UPDATE ONEX.BATCH SET NAME = @NAME, MANDATE = @MANDATE, EXPDATE = @EXPDATE, CONVERSION = @CONVERSION, PRATE = @PRATE, MRP = @MRP, 
                            COSTRATE = @COSTRATE, SRATEA = @SRATEA, SRATEB = @SRATEB, SRATEC = @SRATEC, SRATED = @SRATED, ACTIVE = @ACTIVE, DATESORT = ONEX.GETDATESORT(@EXPDATE), 
                            CODE = @CODE WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Batch is not available now !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Inserts or edits a serial unit of one goods, keeping its ONEX.ITEM row and its
        /// ONEX.ITEMINFO description row in step.
        /// </summary>
        public static string NewEditItem()
        {
            // The name, and the code when non-empty, must be unique within the goods. On edit both
            // UPDATEs must match a row, so a unit without an ITEMINFO row cannot be saved; the
            // insert path here and GenerateSerialNumbers each create that row.
            return @"CREATE PROCEDURE ONEX.NEWEDITITEM
                            (@OPERATOR INT, @SESSION INT, @GOODS INT, @ID INT, @NAME VARCHAR(50), @CODE VARCHAR(30),
                            @MANDATE DATETIME, @EXPDATE DATETIME, @DOCUMENT VARCHAR(100), @DESCRIPTION VARCHAR(MAX),
                            @UDESCRIPTION NVARCHAR(MAX), @PICTURE VARCHAR(200), @ACTIVE CHAR(1), @NID INT OUTPUT)
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; IF @ID = 0 BEGIN 
                            SELECT ID FROM ONEX.ITEM WHERE NAME = @NAME AND GOODS = @GOODS; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 
                            'already exists !'; THROW @ENO, @ERROR, 51; END; IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.ITEM WHERE CODE = @CODE AND GOODS = @GOODS; IF @@ROWCOUNT > 0 
                            BEGIN SET @ERROR = @CODE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END; 
                            INSERT INTO ONEX.ITEM (GOODS, NAME, CODE, MANDATE, EXPDATE, DOCUMENT, PICTURE, ACTIVE) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@GOODS, @NAME, @CODE, @MANDATE, @EXPDATE, @DOCUMENT, @PICTURE, @ACTIVE); 
                            SELECT @NID = ID FROM @T; 
                            INSERT INTO ONEX.ITEMINFO (ITEM, DESCRIPTION, UDESCRIPTION) VALUES (@NID, @DESCRIPTION, @UDESCRIPTION); END ELSE BEGIN 
                            SELECT ID FROM ONEX.ITEM WHERE NAME = @NAME AND GOODS = @GOODS AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; 
                            THROW @ENO, @ERROR, 51; END; IF LEN(@CODE) > 0 BEGIN SELECT ID FROM ONEX.ITEM WHERE CODE = @CODE AND GOODS = @GOODS AND ID != @ID; 
                            IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @CODE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; END; SET @ERROR = 'Unit is not available now !';
                            UPDATE ONEX.ITEM SET NAME = @NAME, CODE = @CODE, MANDATE = @MANDATE, EXPDATE = @EXPDATE, DOCUMENT = @DOCUMENT, PICTURE = @PICTURE, ACTIVE = @ACTIVE WHERE ID = @ID; 
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END;
                            UPDATE ONEX.ITEMINFO SET DESCRIPTION = @DESCRIPTION, UDESCRIPTION = @UDESCRIPTION WHERE ITEM = @ID;
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        public static string NewEditLocation()
        {
            // The cap is checked after the write, so a new row counts toward it. Example: with
            // @LOCATIONS 3 and three locations present, inserting a fourth makes the count 4,
            // which is more than 3, so the throw rolls the insert back. An edit never changes the
            // count. STR pads the number to ten characters, and LTRIM and RTRIM strip that padding
            // before the number goes into the message.
            return @"CREATE PROCEDURE ONEX.NEWEDITLOCATION (@OPERATOR INT, @SESSION INT, @ID INT, @STATE INT, @TIN VARCHAR(20), @NAME VARCHAR(100),
                            @CODE VARCHAR(20), @WORKSERIES INT, @JOBSERIES INT, @PAYMENT INT, @LOCATIONS INT, @NID INT OUTPUT) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            IF @ID = 0 BEGIN SELECT ID FROM ONEX.LOCATION WHERE NAME = @NAME; IF @@ROWCOUNT > 0 BEGIN 
                            SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            INSERT INTO ONEX.LOCATION (STATE, TIN, NAME, CODE, WORKSERIES, JOBSERIES, PAYMENT) OUTPUT INSERTED.ID INTO @T VALUES 
                            (@STATE, @TIN, @NAME, @CODE, @WORKSERIES, @JOBSERIES, @PAYMENT); SELECT @NID = ID FROM @T; END ELSE BEGIN SELECT ID FROM ONEX.LOCATION 
                            WHERE NAME = @NAME AND ID != @ID; IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; 
                            THROW @ENO, @ERROR, 51; END; UPDATE ONEX.LOCATION SET STATE = @STATE, TIN = @TIN, NAME = @NAME, CODE = @CODE, 
                            WORKSERIES = @WORKSERIES, JOBSERIES = @JOBSERIES, PAYMENT = @PAYMENT WHERE ID = @ID; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Inventory Location is not available now !'; THROW @ENO, @ERROR, 51; END; END; IF @LOCATIONS > 0 BEGIN
                            IF (SELECT COUNT(*) FROM ONEX.LOCATION) > @LOCATIONS BEGIN SET @ERROR = 'Maximum number' + CHAR(13) + CHAR(10) +
                            'of locations allowed is ' + LTRIM(RTRIM(STR(@LOCATIONS))) + ' !'; THROW @ENO, @ERROR, 51; END; END; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string GetGoodsOBal()
        {
            // Each INVENTORY row's OSTOCK is divided by its CONVERSION, with a zero, negative or
            // NULL conversion treated as 1. Example: rows of 24 at conversion 12 and 5 at
            // conversion 0 give 2 + 5 = 7. When neither the quantity nor the value is above 0, the
            // function returns NULL, not 0.
            return @"CREATE FUNCTION ONEX.GETGOODSOBAL (@GOODS INT, @BATCH INT, @LOCATION INT, @QTYORVAL CHAR(1)) RETURNS DECIMAL(18,4)
                            AS BEGIN DECLARE @QUANTITY DECIMAL(18,4); DECLARE @VALUE DECIMAL(18,4); DECLARE @BALANCE DECIMAL(18,4); 
                            IF @BATCH > 0 BEGIN IF @LOCATION > 0 BEGIN SELECT @QUANTITY = SUM(OSTOCK / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END), 
                            @VALUE = SUM(OVALUE) FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; END 
                            ELSE BEGIN SELECT @QUANTITY = SUM(OSTOCK / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END), @VALUE = SUM(OVALUE) FROM ONEX.INVENTORY 
                            WHERE GOODS = @GOODS AND BATCH = @BATCH; END; END ELSE BEGIN IF @LOCATION > 0 BEGIN SELECT @QUANTITY = SUM(OSTOCK / 
                            CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END), @VALUE = SUM(OVALUE) FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND LOCATION = @LOCATION; END 
                            ELSE BEGIN SELECT @QUANTITY = SUM(OSTOCK / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END), @VALUE = SUM(OVALUE) FROM ONEX.INVENTORY 
                            WHERE GOODS = @GOODS; END; END; SET @QUANTITY = COALESCE(@QUANTITY, 0); SET @VALUE = COALESCE(@VALUE, 0); IF @QUANTITY > 0 OR @VALUE > 0 
                            BEGIN IF @QTYORVAL = 'Q' BEGIN SET @BALANCE = @QUANTITY; END ELSE BEGIN SET @BALANCE = @VALUE; END; END ELSE BEGIN SET @BALANCE = NULL; END; 
                            RETURN @BALANCE; END;";
        }

        /// <summary>
        /// Returns the current quantity of a goods from INVENTORY.STOCK, converted per row as in
        /// GetGoodsOBal and filtered the same way by batch and location.
        /// </summary>
        public static string GetGoodsCBal()
        {
            // Only an exact 0 becomes NULL; a negative balance is returned as it is. Example:
            // STOCK 36 at conversion 12 and −3 at conversion 1 give 3 − 3 = 0, so the result is
            // NULL.
            return @"CREATE FUNCTION ONEX.GETGOODSCBAL (@GOODS INT, @BATCH INT, @LOCATION INT) RETURNS DECIMAL(18,4) AS
                            BEGIN DECLARE @QUANTITY DECIMAL(18,4); IF @BATCH > 0 BEGIN IF @LOCATION > 0 BEGIN
                            SELECT @QUANTITY = SUM(STOCK / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END) FROM ONEX.INVENTORY
                            WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; END ELSE BEGIN 
                            SELECT @QUANTITY = SUM(STOCK / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END) FROM ONEX.INVENTORY 
                            WHERE GOODS = @GOODS AND BATCH = @BATCH; END; END ELSE BEGIN IF @LOCATION > 0 BEGIN 
                            SELECT @QUANTITY = SUM(STOCK / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END) FROM ONEX.INVENTORY 
                            WHERE GOODS = @GOODS AND LOCATION = @LOCATION; END ELSE BEGIN SELECT @QUANTITY = SUM(STOCK / CASE WHEN CONVERSION > 0 THEN CONVERSION ELSE 1 END) 
                            FROM ONEX.INVENTORY WHERE GOODS = @GOODS; END; END; SET @QUANTITY = COALESCE(@QUANTITY, 0); IF @QUANTITY = 0 
                            BEGIN SET @QUANTITY = NULL; END; RETURN @QUANTITY; END;";
        }

        /// <summary>
        /// Returns the raw sum of INVENTORY.STOCK for the goods, with the same batch and location
        /// filters but no conversion. It returns 0, not NULL, when no row matches.
        /// </summary>
        public static string GetCurrentStock()
        {
            return @"CREATE FUNCTION ONEX.GETCURRENTSTOCK (@GOODS INT, @BATCH INT, @LOCATION INT) RETURNS DECIMAL(18,4) AS
                            BEGIN DECLARE @QUANTITY DECIMAL(18,4); IF @BATCH > 0 BEGIN IF @LOCATION > 0 
                            BEGIN SELECT @QUANTITY = SUM(STOCK) FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; 
                            END ELSE BEGIN SELECT @QUANTITY = SUM(STOCK) FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH; END; END 
                            ELSE BEGIN IF @LOCATION > 0 BEGIN SELECT @QUANTITY = SUM(STOCK) FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND LOCATION = @LOCATION; 
                            END ELSE BEGIN SELECT @QUANTITY = SUM(STOCK) FROM ONEX.INVENTORY WHERE GOODS = @GOODS; END; END; 
                            SET @QUANTITY = COALESCE(@QUANTITY, 0); RETURN @QUANTITY; END; ";
        }

        public static string ReadGoodsOS()
        {
            // If the goods has no batch or more than one, the lookup's @@ROWCOUNT is not 1 and the
            // call throws, so goods with several batches need an explicit batch. A missing
            // inventory row gives 0 for both outputs. Unlike the write procedures, this one makes
            // no session check.
            return @"CREATE PROCEDURE ONEX.READGOODSOS (@GOODS INT, @BATCH INT, @LOCATION INT, 
                            @QUANTITY DECIMAL(18,4) OUTPUT, @AMOUNT DECIMAL(18,4) OUTPUT) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; 
                            SET @QUANTITY = 0; SET @AMOUNT = 0; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; 
                            IF @BATCH = 0 BEGIN SELECT @BATCH = ID FROM ONEX.BATCH WHERE GOODS = @GOODS; IF @@ROWCOUNT != 1 BEGIN
                            THROW @ENO, 'Batches are present or data is missing !', 51; END; END; SELECT @QUANTITY = OSTOCK, @AMOUNT = OVALUE FROM ONEX.INVENTORY 
                            WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; SET @QUANTITY = COALESCE(@QUANTITY, 0); SET @AMOUNT = COALESCE(@AMOUNT, 0); 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string SaveGoodsOS()
        {
            // Example: with OSTOCK 10 and STOCK 14, saving @QUANTITY 15 gives OSTOCK 15 and STOCK
            // 19, so movements already counted in STOCK are kept. A new row has no earlier OSTOCK,
            // which the COALESCE turns into 0. @CONVERSION is written only when the row is
            // created. An @BATCH of 0 is resolved as in ReadGoodsOS.
            return @"CREATE PROCEDURE ONEX.SAVEGOODSOS (@OPERATOR INT, @SESSION INT, @GOODS INT, 
                            @BATCH INT, @LOCATION INT, @CONVERSION DECIMAL(18,4), @QUANTITY DECIMAL(18,4), @AMOUNT DECIMAL(18,4)) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @INVENTORY INT; DECLARE @T TABLE (ID INT); DECLARE @OQUANTITY DECIMAL(18,4); DECLARE @ENO INT = 99999; 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            IF @BATCH = 0 BEGIN SELECT @BATCH = ID FROM ONEX.BATCH WHERE GOODS = @GOODS; IF @@ROWCOUNT != 1
                            BEGIN THROW @ENO, 'Batches are present or data is missing !', 51; END; END; SELECT @INVENTORY = ID, @OQUANTITY = OSTOCK FROM ONEX.INVENTORY
                            WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; IF @@ROWCOUNT = 0 BEGIN INSERT INTO ONEX.INVENTORY (GOODS, BATCH, LOCATION, 
                            CONVERSION) OUTPUT INSERTED.ID INTO @T VALUES (@GOODS, @BATCH, @LOCATION, @CONVERSION); SELECT @INVENTORY = ID FROM @T; END; 
                            SET @OQUANTITY = COALESCE(@OQUANTITY, 0); UPDATE ONEX.INVENTORY SET OSTOCK = @QUANTITY, OVALUE = @AMOUNT, STOCK =
                            STOCK + @QUANTITY - @OQUANTITY WHERE ID = @INVENTORY; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; 
                            END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Deletes one opening-balance line from ONEX.GDBAL and rebuilds the opening figures of its
        /// inventory row from the 'O' lines that remain.
        /// </summary>
        public static string DeleteGoodsOS()
        {
            // The 'O' total is taken before and after the delete, and STOCK moves by the
            // difference. Example: with 'O' lines of 4 and 6, deleting the 4 line gives an old
            // total of 10 and a new one of 6, so OSTOCK becomes 6 and STOCK drops by 4. A missing
            // line throws with state 60. Deleting a line of another type leaves both totals equal,
            // so STOCK stays the same, but OSTOCK and OVALUE are still reset from the 'O' lines.
            return @"CREATE PROCEDURE ONEX.DELETEGOODSOS (@OPERATOR INT, @SESSION INT, @ID INT) AS SET NOCOUNT ON; 
                            SET XACT_ABORT ON; DECLARE @INVENTORY INT; DECLARE @OSTOCK DECIMAL(18,4); DECLARE @NSTOCK DECIMAL(18,4); 
                            DECLARE @VALUE DECIMAL(18,4); DECLARE @ENO INT = 99999; SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; 
                            BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT @INVENTORY = INVENTORY FROM ONEX.GDBAL WHERE ID = @ID; 
                            IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Selected row is not available now !', 60; END; 
                            SELECT @OSTOCK = SUM(QUANTITY) FROM ONEX.GDBAL WHERE TYPE = 'O' AND INVENTORY = @INVENTORY; SET @OSTOCK = COALESCE(@OSTOCK, 0); 
                            DELETE FROM ONEX.GDBAL WHERE ID = @ID; SELECT @NSTOCK = SUM(QUANTITY), @VALUE = SUM(AMOUNT) FROM ONEX.GDBAL
                            WHERE TYPE = 'O' AND INVENTORY = @INVENTORY; SET @NSTOCK = COALESCE(@NSTOCK, 0); SET @VALUE = COALESCE(@VALUE, 0); 
                            UPDATE ONEX.INVENTORY SET OSTOCK = @NSTOCK, OVALUE = @VALUE, STOCK = STOCK + @NSTOCK - @OSTOCK WHERE ID = @INVENTORY; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN; ";
        }

        public static string SaveItemOS()
        {
            // A unit is refused if it already has a location, if its STOCK is not 0, or if it
            // appears in a transaction with TYPE 'R' and BALANCE 'Y'. The opening quantity is the
            // number of the goods' units at the location, counted before and after the update.
            // Example: with 3 units at the location, adding one gives an old count of 3 and a new
            // count of 4, so OSTOCK becomes 4 and STOCK rises by 1. The INVENTORY row is created
            // when absent.
            return @"CREATE PROCEDURE ONEX.SAVEITEMOS (@OPERATOR INT, @SESSION INT, @ID INT, @GOODS INT, @LOCATION INT) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @BATCH INT; DECLARE @COUNT INT; DECLARE @INVENTORY INT; DECLARE @OLOCATION INT; DECLARE @STOCK DECIMAL(18,4); 
                            DECLARE @OSTOCK DECIMAL(18,4); DECLARE @NSTOCK DECIMAL(18,4); DECLARE @T TABLE (ID INT); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @STOCK = STOCK, @OLOCATION = LOCATION FROM ONEX.ITEM WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN THROW @ENO, 'Selected Unit" + "\n" + @"is not available now !', 51; END; 
                            IF @OLOCATION > 0 BEGIN THROW @ENO, 'Selected Unit" + "\n" + @"is already part of Opening Stock !', 51; END; 
                            SET @ERROR = 'Selected Unit" + "\n" + @"can not be part of Opening Stock !'; IF @STOCK != 0 BEGIN THROW @ENO, @ERROR, 51; END; 
                            SELECT @COUNT = COUNT(*) FROM ONEX.ITEMTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID WHERE I.ITEM = @ID AND T.TYPE = 'R' AND T.BALANCE = 'Y'; 
                            IF @COUNT != 0 BEGIN THROW @ENO, @ERROR, 51; END; SELECT @BATCH = ID FROM ONEX.BATCH WHERE GOODS = @GOODS; 
                            IF @@ROWCOUNT != 1 BEGIN THROW @ENO, 'Data is missing !', 51; END; SELECT @INVENTORY = ID FROM ONEX.INVENTORY 
                            WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; IF @@ROWCOUNT = 0 BEGIN INSERT INTO ONEX.INVENTORY (GOODS, BATCH, LOCATION) OUTPUT INSERTED.ID 
                            INTO @T VALUES (@GOODS, @BATCH, @LOCATION); SELECT @INVENTORY = ID FROM @T; END; SELECT @OSTOCK = COUNT(*) FROM ONEX.ITEM 
                            WHERE GOODS = @GOODS AND LOCATION = @LOCATION; SET @OSTOCK = COALESCE(@OSTOCK, 0); UPDATE ONEX.ITEM SET STOCK = 1, LOCATION = @LOCATION, INVENTORY = @INVENTORY 
                            WHERE ID = @ID; SELECT @NSTOCK = COUNT(*) FROM ONEX.ITEM WHERE GOODS = @GOODS AND LOCATION = @LOCATION; SET @NSTOCK = COALESCE(@NSTOCK, 0); 
                            UPDATE ONEX.INVENTORY SET OSTOCK = @NSTOCK, STOCK = STOCK + @NSTOCK - @OSTOCK WHERE ID = @INVENTORY; COMMIT TRANSACTION; END TRY BEGIN CATCH 
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string DeleteItemOS()
        {
            // Setting STOCK, LOCATION and INVENTORY to 0 takes the unit out of the location count.
            // Example: 4 units at the location before and 3 after, so OSTOCK becomes 3 and STOCK
            // falls by 1. Unlike SaveItemOS, this procedure does not create a missing INVENTORY
            // row.
            return @"CREATE PROCEDURE ONEX.DELETEITEMOS (@OPERATOR INT, @SESSION INT, @ID INT, @LOCATION INT) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @GOODS INT; DECLARE @BATCH INT; DECLARE @COUNT INT; DECLARE @INVENTORY INT; DECLARE @OLOCATION INT; 
                            DECLARE @STOCK DECIMAL(18,4); DECLARE @OSTOCK DECIMAL(18,4); DECLARE @NSTOCK DECIMAL(18,4); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200);
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @GOODS = GOODS, @STOCK = STOCK, @OLOCATION = LOCATION FROM ONEX.ITEM WHERE ID = @ID; IF @@ROWCOUNT = 0
                            BEGIN THROW @ENO, 'Selected Unit is not available now !', 51; END; IF @OLOCATION != @LOCATION BEGIN THROW @ENO, 
                            'Selected Unit" + "\n" + @"does not belong to current Location !', 51; END; SET @ERROR = 'Selected Unit" + "\n" + @"can not be removed from Opening Stock !'; 
                            IF @STOCK != 1 BEGIN THROW @ENO, @ERROR, 51; END; SELECT @COUNT = COUNT(*) FROM ONEX.ITEMTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID 
                            WHERE I.ITEM = @ID AND T.TYPE = 'R' AND T.BALANCE = 'Y'; IF @COUNT != 0 BEGIN THROW @ENO, @ERROR, 51; END; 
                            SELECT @BATCH = ID FROM ONEX.BATCH WHERE GOODS = @GOODS; IF @@ROWCOUNT != 1 BEGIN THROW @ENO, 'Data is missing !', 51; END; 
                            SELECT @INVENTORY = ID FROM ONEX.INVENTORY WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION; 
                            SELECT @OSTOCK = COUNT(*) FROM ONEX.ITEM WHERE GOODS = @GOODS AND LOCATION = @LOCATION; SET @OSTOCK = COALESCE(@OSTOCK, 0); 
                            UPDATE ONEX.ITEM SET STOCK = 0, LOCATION = 0, INVENTORY = 0 WHERE ID = @ID; SELECT @NSTOCK = COUNT(*) FROM ONEX.ITEM WHERE GOODS = @GOODS AND LOCATION = @LOCATION; 
                            SET @NSTOCK = COALESCE(@NSTOCK, 0); UPDATE ONEX.INVENTORY SET OSTOCK = @NSTOCK, STOCK = STOCK + @NSTOCK - @OSTOCK WHERE ID = @INVENTORY; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Returns a goods' valuation rate from its default batch: 'P' gives PRATE, 'S' gives
        /// SRATEA, and any other code gives COSTRATE.
        /// </summary>
        public static string GetItemValue()
        {
            // GoodsWrite sets DEFBATCH to 0 for goods saved with batches, and such goods then
            // value at 0, as do unknown goods and NULL rates.
            return @"CREATE FUNCTION ONEX.GETITEMVALUE (@GOODS INT, @VALUATION CHAR(1)) RETURNS DECIMAL(18,4) AS BEGIN DECLARE @DEFBATCH INT = 0; DECLARE @RATE DECIMAL(18,4) = 0;
                            SELECT @DEFBATCH = DEFBATCH FROM ONEX.GOODS WHERE ID = @GOODS; SET @DEFBATCH = COALESCE(@DEFBATCH, 0); IF @DEFBATCH > 0 BEGIN
                            SELECT @RATE = CASE WHEN @VALUATION = 'P' THEN PRATE WHEN @VALUATION = 'S' THEN SRATEA ELSE COSTRATE END FROM ONEX.BATCH WHERE ID = @DEFBATCH; END;
                            SET @RATE = COALESCE(@RATE, 0); RETURN @RATE; END;";
        }

        /// <summary>
        /// Returns the extra tax rate stored for a goods against one account, or 0 when no row
        /// exists. SaveGoodsTax stores only rates above 0, so 0 also means no rate is set.
        /// </summary>
        public static string GetGoodsTaxRate()
        {
            return @"CREATE FUNCTION ONEX.GETGOODSTAXRATE (@GOODS INT, @ACCOUNT INT) RETURNS DECIMAL(18,4) AS BEGIN DECLARE @RATE DECIMAL(18,4); 
                            SELECT @RATE = RATE FROM ONEX.GOODSTAX WHERE GOODS = @GOODS AND ACCOUNT = @ACCOUNT; SET @RATE = COALESCE(@RATE, 0); RETURN @RATE; END;";
        }

        /// <summary>
        /// Recomputes the CHARGES flag for every goods row: 'Y' when the goods has any
        /// ONEX.GOODSTAX row, otherwise 'N'.
        /// </summary>
        public static string SaveGoodsCharges()
        {
            // GOODS.ID inside the subquery refers to the outer row of ONEX.GOODS, so each goods is
            // tested on its own; every call rewrites the flag on the whole table.
            return @"CREATE PROCEDURE ONEX.SAVEGOODSCHARGES AS SET NOCOUNT ON; UPDATE ONEX.GOODS SET CHARGES = 
                            CASE WHEN EXISTS (SELECT GOODS FROM ONEX.GOODSTAX AS T WHERE T.GOODS = GOODS.ID) THEN 'Y' ELSE 'N' END;RETURN;";
        }

        /// <summary>
        /// Saves the main tax, cess, special cess and slab of a goods and replaces its extra rate
        /// for one account. It then refreshes CHARGES through SAVEGOODSCHARGES inside the same
        /// transaction.
        /// </summary>
        public static string SaveGoodsTax()
        {
            // The old (goods, account) row is deleted first, and a new one is inserted only when
            // @ACCOUNT and @RATE are both above 0, so sending @RATE 0 removes the rate. Example: a
            // rate of 2.5 stored for account 40 and resent as 0 leaves no row; if that was the
            // goods' only GOODSTAX row, CHARGES becomes 'N'.
            return @"CREATE PROCEDURE ONEX.SAVEGOODSTAX (@OPERATOR INT, @SESSION INT, @GOODS INT, 
                            @MAINTAX INT, @CESS DECIMAL(18,4), @SPLCESS DECIMAL(18,4), @ACCOUNT INT, @RATE DECIMAL(18,4), @TAXSLAB INT) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            UPDATE ONEX.GOODS SET MAINTAX = @MAINTAX, CESS = @CESS, SPLCESS = @SPLCESS, TAXSLAB = @TAXSLAB WHERE ID = @GOODS; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Selected Goods or Service is not available now !'; THROW @ENO, @ERROR, 51; END; 
                            DELETE FROM ONEX.GOODSTAX WHERE GOODS = @GOODS AND ACCOUNT = @ACCOUNT; IF @ACCOUNT > 0 
                            AND @RATE > 0 BEGIN INSERT INTO ONEX.GOODSTAX (GOODS, ACCOUNT, RATE) VALUES (@GOODS, @ACCOUNT, @RATE); END; EXEC ONEX.SAVEGOODSCHARGES; COMMIT TRANSACTION; 
                            END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string GetBatches()
        {
            return @"CREATE FUNCTION ONEX.GETBATCHES (@GOODS INT, @LOCATION INT) RETURNS TABLE AS RETURN SELECT BATCH.*, ONEX.GETGOODSCBAL(@GOODS, BATCH.ID, @LOCATION) 
                            AS STOCK FROM ONEX.BATCH WHERE GOODS = @GOODS AND ACTIVE = 'Y'; ";
        }

        public static string UpdateCost()
        {
            // The rates block runs last, so it overrides @SALE. Example: @USALE 'Y' with @SALE
            // 120, plus @PCT 2, @COST 100 and @RA 130, leaves SRATEA at 130. The rates block
            // depends on @COST, not on @UCOST, so it also runs when the cost itself is not being
            // saved.
            return @"CREATE PROCEDURE ONEX.UPDATECOST (@OPERATOR INT, @SESSION INT, @ID INT, 
                            @UCOST CHAR(1), @COST DECIMAL(18,4), @UMRP CHAR(1), @MRP DECIMAL(18,4), @USALE CHAR(1), @SALE DECIMAL(18,4), 
                            @UPURCHASE CHAR(1), @PURCHASE DECIMAL(18,4), @PCT INT, @RA DECIMAL(18,4), @RB DECIMAL(18,4), 
                            @RC DECIMAL(18,4), @RD DECIMAL(18,4)) AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT ID FROM ONEX.BATCH WHERE ID = @ID; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Goods/Batch is not available now !'; 
                            THROW @ENO, @ERROR, 51; END; IF @UCOST = 'Y' BEGIN UPDATE ONEX.BATCH SET COSTRATE = @COST 
                            WHERE ID = @ID; END; IF @UMRP = 'Y' BEGIN UPDATE ONEX.BATCH SET MRP = @MRP WHERE ID = @ID; END; 
                            IF @USALE = 'Y' BEGIN UPDATE ONEX.BATCH SET SRATEA = @SALE WHERE ID = @ID; END; 
                            IF @UPURCHASE = 'Y' BEGIN UPDATE ONEX.BATCH SET PRATE = @PURCHASE WHERE ID = @ID; END; IF @PCT > 0 AND @COST > 0 
                            BEGIN UPDATE ONEX.BATCH SET SRATEA = @RA, SRATEB = @RB, SRATEC = @RC, 
                            SRATED = @RD WHERE ID = @ID; END; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Overwrites all seven price fields of one batch in a single UPDATE, and throws if the
        /// batch is gone.
        /// </summary>
        public static string DirectPriceUpdate()
        {
            return @"CREATE PROCEDURE ONEX.DIRECTPRICEUPDATE (@OPERATOR INT, @SESSION INT, @BATCH INT, @PRATE DECIMAL(18,4), @MRP DECIMAL(18,4), 
                            @COSTRATE DECIMAL(18,4), @SRATEA DECIMAL(18,4), @SRATEB DECIMAL(18,4), @SRATEC DECIMAL(18,4), @SRATED DECIMAL(18,4)) 
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            UPDATE ONEX.BATCH SET PRATE = @PRATE, MRP = @MRP, COSTRATE = @COSTRATE, SRATEA = @SRATEA, SRATEB = @SRATEB, SRATEC = @SRATEC, SRATED = @SRATED 
                            WHERE ID = @BATCH; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Batch is not available now !'; THROW @ENO, @ERROR, 51; END; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Sets the bin text for a goods at a location. It inserts the ONEX.BIN row first when none
        /// exists, so the UPDATE that follows always has a row to change.
        /// </summary>
        public static string SaveBinNumber()
        {
            // @@ROWCOUNT after the probing SELECT decides whether the insert runs, and the
            // serializable range lock stops a second session from inserting the same goods and
            // location in between.
            return @"CREATE PROCEDURE ONEX.SAVEBINNUMBER (@OPERATOR INT, @SESSION INT, @GOODS INT, @LOCATION INT, @BIN VARCHAR(20)) AS SET NOCOUNT ON; 
                            SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; 
                            BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT * FROM ONEX.BIN WHERE GOODS = @GOODS AND LOCATION = @LOCATION; IF @@ROWCOUNT = 0 BEGIN 
                            INSERT INTO ONEX.BIN (GOODS, LOCATION) VALUES (@GOODS, @LOCATION); END; UPDATE ONEX.BIN SET BIN = @BIN WHERE GOODS = @GOODS AND LOCATION = @LOCATION; 
                            COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Deletes a goods and its dependent rows, refusing while any ONEX.INVTRANS row refers to
        /// it.
        /// </summary>
        public static string DeleteGoods()
        {
            // The order matters for the two cleanup sweeps: SCHEME rows go before the CARDSCHEME
            // rows whose scheme no longer exists, and ITEM rows go before the ITEMINFO rows whose
            // unit no longer exists. Each sweep removes every such orphan in its table, not only
            // those left by this goods. A scheme is removed when this goods appears as either its
            // GOODS or its OTHERGOODS. The log entry is written last, inside the same transaction.
            return @"CREATE PROCEDURE ONEX.DELETEGOODS (@OPERATOR INT, @SESSION INT, @GOODS INT)
                            AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @NAME VARCHAR(50); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION;
                            SELECT @NAME = NAME FROM ONEX.GOODS WHERE ID = @GOODS; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Item (Goods or Service) is not available now !'; 
                            THROW @ENO, @ERROR, 51; END; 
                            SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Transactions exist. Can not delete now !'; 
                            IF EXISTS (SELECT TOP(1) ID FROM ONEX.INVTRANS WHERE GOODS = @GOODS) BEGIN THROW @ENO, @ERROR, 51; END; 
                            DELETE FROM ONEX.GOODS WHERE ID = @GOODS; DELETE FROM ONEX.GOODSINFO WHERE GOODS = @GOODS; DELETE FROM ONEX.PROPERTYLIST WHERE GOODS = @GOODS;
                            DELETE FROM ONEX.BATCH WHERE GOODS = @GOODS; DELETE FROM ONEX.INVENTORY WHERE GOODS = @GOODS; DELETE FROM ONEX.ITEM WHERE GOODS = @GOODS;
                            DELETE FROM ONEX.GDBAL WHERE GOODS = @GOODS; DELETE FROM ONEX.GPBAL WHERE GOODS = @GOODS; DELETE FROM ONEX.SCHEME WHERE GOODS = @GOODS OR OTHERGOODS = @GOODS;
                            DELETE FROM ONEX.CARDSCHEME WHERE SCHEME NOT IN (SELECT ID FROM ONEX.SCHEME); DELETE FROM ONEX.PRICEUPDATE WHERE GOODS = @GOODS; DELETE FROM ONEX.BIN WHERE GOODS = @GOODS;
                            DELETE FROM ONEX.BARCODE WHERE GOODS = @GOODS;
                            DELETE FROM ONEX.GOODSTAX WHERE GOODS = @GOODS; DELETE FROM ONEX.BOMDETAIL WHERE GOODS = @GOODS; DELETE FROM ONEX.ITEMINFO WHERE ITEM NOT IN(SELECT ID FROM ONEX.ITEM); 
                            SET @MESSAGE = 'Deleted Item : ' + @NAME; EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; END TRY BEGIN CATCH 
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string DeleteBatch()
        {
            return @"CREATE PROCEDURE ONEX.DELETEBATCH (@OPERATOR INT, @SESSION INT, @GOODSNAME VARCHAR(50), @BATCH INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @NAME VARCHAR(30); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @NAME = NAME FROM ONEX.BATCH WHERE ID = @BATCH; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Batch is not available now !'; 
                            THROW @ENO, @ERROR, 51; END; SET @ERROR = 'Batch : ' + @NAME + CHAR(13) + CHAR(10) + 'Transactions exist. Can not delete now !'; 
                            IF EXISTS (SELECT TOP(1) ID FROM ONEX.INVTRANS WHERE BATCH = @BATCH) BEGIN THROW @ENO, @ERROR, 51; END;
                            DELETE FROM ONEX.BATCH WHERE ID = @BATCH; DELETE FROM ONEX.INVENTORY WHERE BATCH = @BATCH; DELETE FROM ONEX.GDBAL WHERE BATCH = @BATCH;
                            DELETE FROM ONEX.GPBAL WHERE BATCH = @BATCH; DELETE FROM ONEX.PRICEUPDATE WHERE BATCH = @BATCH; 
                            SET @MESSAGE = 'Deleted Batch [' + @GOODSNAME + '] : ' + @NAME; EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; END TRY BEGIN CATCH 
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string DeleteItem()
        {
            return @"CREATE PROCEDURE ONEX.DELETEITEM (@OPERATOR INT, @SESSION INT, @GOODSNAME VARCHAR(50), @ITEM INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @NAME VARCHAR(50); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); DECLARE @MESSAGE VARCHAR(200);
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            SELECT @NAME = NAME FROM ONEX.ITEM WHERE ID = @ITEM; IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Selected unit of' + CHAR(13) + CHAR(10) + @GOODSNAME + CHAR(13) 
                            + CHAR(10) + 'is not available now !'; THROW @ENO, @ERROR, 51; END; SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'Transactions exist. Can not delete now !'; 
                            IF EXISTS (SELECT TOP(1) ID FROM ONEX.ITEMTRANS WHERE ITEM = @ITEM) BEGIN THROW @ENO, @ERROR, 51; END; 
                            DELETE FROM ONEX.ITEM WHERE ID = @ITEM; DELETE FROM ONEX.ITEMINFO WHERE ITEM = @ITEM; SET @MESSAGE = 'Deleted Unit [' + @GOODSNAME + '] : ' + @NAME; 
                            EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; 
                            THROW; END CATCH; RETURN;";
        }

        public static string ImportHSNSAC()
        {
            // The loop reads rows by SNO from 1 up to the row count, so the caller must number
            // them 1, 2, 3 and so on; rows with other SNO values are not read. An empty parameter
            // only clears that type's rows. Example: three rows with SNO 1 to 3 give three inserts
            // after the type's old rows are deleted.
            return @"CREATE PROCEDURE ONEX.IMPORTHSNSAC (@OPERATOR INT, @SESSION INT, @TYPE CHAR(1), @HSNSAC ONEX.HSNSACTYPE READONLY) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @COUNT INT; DECLARE @COUNTER INT; DECLARE @CODE VARCHAR(20); DECLARE @DESCRIPTION VARCHAR(MAX); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); 
                            SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; 
                            DELETE FROM ONEX.HSNSAC WHERE TYPE = @TYPE; SELECT @COUNT = COUNT(*) FROM @HSNSAC; IF @COUNT > 0 BEGIN 
                            SET @COUNTER = 0; WHILE @COUNTER < @COUNT BEGIN SET @COUNTER = @COUNTER + 1; SELECT @CODE = CODE, @DESCRIPTION = DESCRIPTION FROM @HSNSAC WHERE SNO = @COUNTER; 
                            INSERT INTO ONEX.HSNSAC (CODE, TYPE, DESCRIPTION) VALUES (@CODE, @TYPE, @DESCRIPTION); END; END; COMMIT TRANSACTION; END TRY BEGIN CATCH 
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        /// <summary>
        /// Adds a barcode text to a goods. A barcode must be unique across all goods, not just
        /// within this one.
        /// </summary>
        public static string AddBarcode()
        {
            return @"CREATE PROCEDURE ONEX.ADDBARCODE (@OPERATOR INT, @SESSION INT, @GOODS INT, @BARCODE VARCHAR(50)) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY 
                            BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; SELECT ID FROM ONEX.BARCODE WHERE CODE = @BARCODE; IF @@ROWCOUNT > 0 BEGIN 
                            SET @ERROR = 'Barcode' + CHAR(13) + CHAR(10) + @BARCODE + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; 
                            INSERT INTO ONEX.BARCODE (GOODS, CODE) VALUES (@GOODS, @BARCODE); COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; 
                            END; THROW; END CATCH; RETURN; ";
        }

        /// <summary>
        /// Deletes a barcode by its row key, an INT here rather than the text passed to AddBarcode.
        /// A key that matches no row deletes nothing and raises no error.
        /// </summary>
        public static string DeleteBarcode()
        {
            return @"CREATE PROCEDURE ONEX.DELETEBARCODE (@OPERATOR INT, @SESSION INT, @BARCODE INT) AS SET NOCOUNT ON; SET XACT_ABORT ON; 
                            DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY 
                            BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; DELETE FROM ONEX.BARCODE WHERE ID = @BARCODE; COMMIT TRANSACTION; END TRY 
                            BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string GetGoodsDayBal()
        {
            // Both parts are first summed per batch into @BAL, then divided by that batch's
            // CONVERSION from ONEX.BATCH, with 0 or less treated as 1; GetGoodsOBal divides by
            // INVENTORY.CONVERSION instead. Side 'D' adds and any other side subtracts. Example:
            // one batch at conversion 12 with OSTOCK 24, a 'D' line of 12 and a line of 6 on
            // another side gives 24/12 + 6/12 = 2.5. Rows whose batch has no BATCH row drop out of
            // the join. The result is 0, never NULL, when nothing matches.
            return @"CREATE FUNCTION ONEX.GETGOODSDAYBAL (@GOODS INT, @BATCH INT, @LOCATION INT, @DATE DATETIME) RETURNS DECIMAL(18,4) AS BEGIN 
                            DECLARE @QUANTITY DECIMAL(18,4) = 0; DECLARE @BALANCE DECIMAL(18,4) = 0; DECLARE @BAL TABLE (BATCH INT, QUANTITY DECIMAL(18,4)); 
                            
                            INSERT INTO @BAL SELECT I.BATCH, SUM(I.OSTOCK) FROM ONEX.INVENTORY AS I WHERE I.GOODS = @GOODS AND 
                            IIF(@BATCH > 0, IIF(I.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND 
                            IIF(@LOCATION > 0, IIF(I.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' GROUP BY I.BATCH; 
                            
                            SELECT @BALANCE = SUM(D.QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1)) FROM @BAL AS D 
                            INNER JOIN ONEX.BATCH AS B ON D.BATCH = B.ID; 
                            
                            SET @QUANTITY = COALESCE(@BALANCE, 0); SET @BALANCE = 0; DELETE FROM @BAL;
                            
                            INSERT INTO @BAL SELECT I.BATCH, SUM(IIF(D.SIDE = 'D', D.QUANTITY, -1 * D.QUANTITY)) 
                            FROM ONEX.GDBAL AS D INNER JOIN ONEX.INVENTORY AS I ON D.INVENTORY = I.ID WHERE I.GOODS = @GOODS AND 
                            IIF(@BATCH > 0, IIF(I.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND 
                            IIF(@LOCATION > 0, IIF(I.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' AND D.DATE <= @DATE GROUP BY I.BATCH; 
                            
                            SELECT @BALANCE = SUM(D.QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1)) FROM @BAL AS D 
                            INNER JOIN ONEX.BATCH AS B ON D.BATCH = B.ID; 
                            
                            SET @QUANTITY = @QUANTITY + COALESCE(@BALANCE, 0); RETURN @QUANTITY; END;";
        }

        /// <summary>
        /// Works like GetGoodsDayBal but sums raw quantities with no grouping or conversion.
        /// Example: OSTOCK 24, a 'D' line of 12 and a line of 6 on another side give 30.
        /// </summary>
        public static string GetGoodsDayCount()
        {
            // Each IIF filter is 'Y' for every row when its key is 0 or less, so that key then
            // does not narrow the sum.
            return @"CREATE FUNCTION ONEX.GETGOODSDAYCOUNT (@GOODS INT, @BATCH INT, @LOCATION INT, @DATE DATETIME) RETURNS DECIMAL(18,4) AS 
                            BEGIN DECLARE @QUANTITY DECIMAL(18,4) = 0; DECLARE @BALANCE DECIMAL(18,4) = 0;

                            SELECT @BALANCE = SUM(I.OSTOCK) FROM ONEX.INVENTORY AS I WHERE I.GOODS = @GOODS AND 
                            IIF(@BATCH > 0, IIF(I.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND 
                            IIF(@LOCATION > 0, IIF(I.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y'; 
                            
                            SET @QUANTITY = COALESCE(@BALANCE, 0); SET @BALANCE = 0; 
                            
                            SELECT @BALANCE = SUM(IIF(D.SIDE = 'D', D.QUANTITY, -1 * D.QUANTITY)) 
                            FROM ONEX.GDBAL AS D INNER JOIN ONEX.INVENTORY AS I ON D.INVENTORY = I.ID WHERE I.GOODS = @GOODS AND 
                            IIF(@BATCH > 0, IIF(I.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND 
                            IIF(@LOCATION > 0, IIF(I.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' AND D.DATE <= @DATE; 
                            
                            SET @QUANTITY = @QUANTITY + COALESCE(@BALANCE, 0); RETURN @QUANTITY; END;";
        }

        public static string IsGRBNegative()
        {
            // Each day calls GETGOODSDAYCOUNT, so the cost grows with the number of days in the
            // range. Example: a count of 2 every day, with @OLDQUANTITY 3 from day 1 and
            // @NEWQUANTITY 3 from day 3, gives 2 − 3 = −1 on day 1, so the result is 'Y' at once.
            // An @BEGIN later than @END skips the loop and returns 'N'. DATEADD keeps @BEGIN's
            // time of day on every step, and a NULL @NEWDATE means the new quantity is never
            // added.
            return @"CREATE FUNCTION ONEX.ISGRBNEGATIVE (@GOODS INT, @BATCH INT, @LOCATION INT, 
                            @OLDQUANTITY DECIMAL(18,4), @OLDDATE DATETIME, @NEWQUANTITY DECIMAL(18,4), @NEWDATE DATETIME, 
                            @BEGIN DATETIME, @END DATETIME) RETURNS CHAR(1) AS BEGIN DECLARE @RUN DATETIME = @BEGIN; DECLARE @QUANTITY DECIMAL(18,4) = 0; 
                            DECLARE @NEGATIVE CHAR(1) = 'N'; WHILE @RUN <= @END BEGIN SET @QUANTITY = 0; 
                            SELECT @QUANTITY = ONEX.GETGOODSDAYCOUNT (@GOODS, @BATCH, @LOCATION, @RUN); IF @OLDQUANTITY != 0 BEGIN 
                            IF @RUN >= @OLDDATE BEGIN SET @QUANTITY = @QUANTITY - @OLDQUANTITY; END; END; IF @RUN >= @NEWDATE BEGIN SET @QUANTITY = @QUANTITY + @NEWQUANTITY; END; 
                            IF @QUANTITY < 0 BEGIN SET @NEGATIVE = 'Y'; BREAK; END; SET @RUN = DATEADD(DAY, 1, @RUN); END; RETURN @NEGATIVE; END;";
        }

        /// <summary>
        /// Stores long text for a goods in its GOODSINFO row, and throws if that row does not
        /// exist.
        /// </summary>
        public static string SaveGoodsLongText()
        {
            return @"CREATE PROCEDURE ONEX.SAVEGOODSLONGTEXT (@OPERATOR INT, @SESSION INT, @GOODS INT, @TEXT VARCHAR(MAX)) AS SET NOCOUNT ON; 
                            SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY 
                            BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; UPDATE ONEX.GOODSINFO SET LONGTEXT = @TEXT WHERE GOODS = @GOODS; IF @@ROWCOUNT = 0 
                            BEGIN SET @ERROR = 'Selected Goods or Service is not available now !'; THROW @ENO, @ERROR, 51; END; COMMIT TRANSACTION; END TRY BEGIN CATCH 
                            IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }
    }
}
