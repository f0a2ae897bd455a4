/*
 * Installs and removes a set of SQL Server functions and procedures in the ONEX schema by running
 * CREATE and drop statements through one SqlCommand supplied by the caller. Each string-returning
 * member builds the T-SQL text of one object. CreateCommonFunctionsAsync assigns those texts to
 * the command one after another and executes each, and RemoveCommonFunctionsAsync does the reverse
 * with drop statements built by CommonSQL. The command is the only shared state: its CommandText
 * is overwritten at every step, so the caller must set its connection and any transaction
 * beforehand. RPOnAccount and ReceivablePayable instead return SQL fragments that rely on
 * variables such as @DATE being declared by the batch they are pasted into.
 */
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    /// <summary>
    /// Holds no fields; every member either returns SQL text or runs such text through the command
    /// passed in.
    /// </summary>
    public static class CommonFunctions
    {
        /// <summary>
        /// Executes the 71 CREATE scripts of this class in a fixed order on the same command and
        /// returns true once the last one has run. Each object here is created after the objects
        /// from this class that it calls. A failing statement throws out of ExecuteNonQueryAsync
        /// and stops the sequence, and objects created before it stay unless the caller's
        /// transaction is rolled back. CREATE FUNCTION and CREATE PROCEDURE fail when the object
        /// already exists, so this expects a schema without them, for example after
        /// RemoveCommonFunctionsAsync has run.
        /// </summary>
        public static async Task<bool> CreateCommonFunctionsAsync(SqlCommand Command)
        {
            // NSEQUENCE calls nothing else in this class, so it can go first.
            Command.CommandText = NSequence();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GoodsMovement();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = HasProperties();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AMDPosted();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TaxPosted();
            await Command.ExecuteNonQueryAsync();
            // BILLDATEBALANCE must exist before RECEIVABLES and PAYABLES, which call it both in
            // their column list and in their filter.
            Command.CommandText = BillDateBalance();
            await Command.ExecuteNonQueryAsync();
            // BILLBALANCE and PAYMENTBALANCE are created before GETBILLS and GETPAYMENTS, which
            // call them once per returned row.
            Command.CommandText = BillBalance();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PaymentBalance();
            await Command.ExecuteNonQueryAsync();
            // GOODSGROUPPARENTS comes before GETTOPGOODSGROUP, which joins against its output.
            Command.CommandText = GoodsGroupParents();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetTopGoodsGroup();
            await Command.ExecuteNonQueryAsync();
            // DOCUMENTCHILDREN and DOCUMENTPARENTS come before DOCUMENTTREE, which reads both of
            // them.
            Command.CommandText = DocumentChildren();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DocumentParents();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DocumentTree();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetInventoryLocation();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetSchemeBegin();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetSchemeEnd();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TransParents();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetBills();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetPayments();
            await Command.ExecuteNonQueryAsync();
            // The two recursive child functions are created before ISACCOUNTINGROUP and the
            // SETAGREPORT and SETASGREPORT procedures, all of which select from them.
            Command.CommandText = AccountGroupChildren();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AccountSGroupChildren();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = IsAccountInGroup();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SetAGReport();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SetASGReport();
            await Command.ExecuteNonQueryAsync();
            // GETACCOUNTBAL is created well ahead of ACCOUNTBALANCES, which calls it for every
            // account row.
            Command.CommandText = GetAccountBal();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DailyAccount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaveFeatures();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SaveImage();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = RemoveImage();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = NewEditPrinterCode();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = NewPrintForm();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = DeletePrintForm();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = SavePrintFormText();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetITransactions();
            await Command.ExecuteNonQueryAsync();
            // ITFILTER is placed just before GETFITRANSACTIONS and GETGITRANSACTIONS, whose WHERE
            // clauses call it once per candidate line.
            Command.CommandText = ITFilter();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetFITtransactions();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetGITtransactions();
            await Command.ExecuteNonQueryAsync();
            // HAVEPROPERTIES delegates the actual token matching to HASPROPERTIES, which was
            // created near the start.
            Command.CommandText = HaveProperties();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetDocumentADT();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetDocumentTax();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetRowTax();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AccountDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GoodsDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = BatchDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ItemDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TaxTypeDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ChequeDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = MainTaxDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = TransporterDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EWayDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = VehicleDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = OperatorDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = FinYearDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = NarrationDocument();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetGoodsRate();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PeopleBalance();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetPartyBal();
            await Command.ExecuteNonQueryAsync();
            // ROOTINVOICE goes in first because ROOTINVOICEDATE and ROOTINVOICENUMBER both fall
            // back to it.
            Command.CommandText = RootInvoice();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = RootInvoiceDate();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = RootInvoiceNumber();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = PriorPeriodBalance();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = GetAOBal();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Receivables();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = Payables();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AccountBalances();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ProductionCommitted();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = RawMaterials();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ProductionUsed();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = NextAutoNumber();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = NextAutoNumberEx();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = MaterialMovement();
            await Command.ExecuteNonQueryAsync();
            // The result is true whenever control reaches this line; any failure arrives only as
            // an exception.
            return true;
        }

        /// <summary>
        /// Drops the same 71 objects that CreateCommonFunctionsAsync creates. For each object it
        /// uses the CommonSQL helper that matches how this class declares it: inline table
        /// function, multi-statement table function, scalar function or procedure. Callers are
        /// dropped before the functions they call. For example, ACCOUNTBALANCES goes before
        /// GETACCOUNTBAL, and RECEIVABLES and PAYABLES go before BILLDATEBALANCE. A failing drop
        /// throws and leaves every later object in place.
        /// </summary>
        public static async Task<bool> RemoveCommonFunctionsAsync(SqlCommand Command)
        {
            // The functions that call GETACCOUNTBAL and BILLDATEBALANCE are removed first, before
            // those scalar functions are dropped further down.
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.ACCOUNTBALANCES");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.RECEIVABLES");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.PAYABLES");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GOODSMOVEMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.HAVEPROPERTIES");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.BILLDATEBALANCE");
            await Command.ExecuteNonQueryAsync();
            // The two filtered transaction functions go here, well before ITFILTER, which they
            // call.
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GETGITRANSACTIONS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GETFITRANSACTIONS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GETITRANSACTIONS");
            await Command.ExecuteNonQueryAsync();
            // DOCUMENTTREE is built with a table variable and a BEGIN…END body, so it goes through
            // RemoveTableValuedFunctionSQL rather than the inline helper.
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.DOCUMENTTREE");
            await Command.ExecuteNonQueryAsync();
            // GETTOPGOODSGROUP is dropped before GOODSGROUPPARENTS, and GETBILLS and GETPAYMENTS
            // are dropped before BILLBALANCE and PAYMENTBALANCE, keeping callers ahead of callees.
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTOPGOODSGROUP");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GETBILLS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GETPAYMENTS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.GOODSGROUPPARENTS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.DOCUMENTCHILDREN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.DOCUMENTPARENTS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.TRANSPARENTS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETINVENTORYLOCATION");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETSCHEMEBEGIN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETSCHEMEEND");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.BILLBALANCE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.PAYMENTBALANCE");
            await Command.ExecuteNonQueryAsync();
            // Both report procedures and ISACCOUNTINGROUP are dropped before the two recursive
            // child functions they select from.
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SETAGREPORT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SETASGREPORT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISACCOUNTINGROUP");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.ACCOUNTGROUPCHILDREN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.ACCOUNTSGROUPCHILDREN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETACCOUNTBAL");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.DAILYACCOUNT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEFEATURES");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEIMAGE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REMOVEIMAGE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWEDITPRINTERCODE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEWPRINTFORM");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.DELETEPRINTFORM");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SAVEPRINTFORMTEXT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ITFILTER");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.AMDPOSTED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.TAXPOSTED");
            await Command.ExecuteNonQueryAsync();
            // HASPROPERTIES is dropped only here, after its caller HAVEPROPERTIES went near the
            // top.
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.HASPROPERTIES");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETDOCUMENTADT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETDOCUMENTTAX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETROWTAX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ACCOUNTDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GOODSDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.BATCHDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ITEMDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.TAXTYPEDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.CHEQUEDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.MAINTAXDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.TRANSPORTERDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.EWAYDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.VEHICLEDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.OPERATORDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.FINYEARDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.NARRATIONDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSRATE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.PEOPLEBALANCE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPARTYBAL");
            await Command.ExecuteNonQueryAsync();
            // Both root lookups are dropped before ROOTINVOICE, which each of them calls.
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ROOTINVOICEDATE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ROOTINVOICENUMBER");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ROOTINVOICE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.PRIORPERIODBALANCE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETAOBAL");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.PRODUCTIONCOMMITTED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.RAWMATERIALS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.PRODUCTIONUSED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEXTAUTONUMBER");
            await Command.ExecuteNonQueryAsync();
            // NSEQUENCE is a multi-statement table function; nothing else in this class calls it,
            // so its place in the order does not matter.
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.NSEQUENCE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.NEXTAUTONUMBEREX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.MATERIALMOVEMENT");
            await Command.ExecuteNonQueryAsync();
            return true;
        }

        public static string MaterialMovement()
        {
            // INWARDS and OUTWARDS split quantity by D.MOVEMENT 'I' or 'O'; the quantity is
            // divided by CONVERSION only when @UNIT is 'U' and CONVERSION is positive. COST and
            // MARGIN count only documents 7 and 9 with AMDPOSTED 'Y'. They always divide by a
            // positive CONVERSION and take the rate from line COSTRATE, else OLDCOSTRATE, else
            // batch COSTRATE, else batch PRATE. Example: quantity 24, CONVERSION 12, COSTRATE 0
            // and OLDCOSTRATE 50 give cost 2 × 50 = 100; with AMOUNT 150 and DPOSTED 10 the margin
            // is 140 − 100 = 40. ROUND with a third argument of 1 truncates.
            return "CREATE FUNCTION ONEX.MATERIALMOVEMENT(@FROM DATETIME, @TO DATETIME, @UNIT CHAR(1), @LOCATION INT, @GOODS INT, @BATCH INT, @ROUND INT) " +
                   "RETURNS TABLE AS RETURN  " +
                   "SELECT IV.LOCATION, IV.GOODS, IV.BATCH, D.ID AS DOCUMENT, T.ACCOUNT,  " +
                   "SUM(IIF(D.MOVEMENT = 'I', (I.QUANTITY / IIF(@UNIT = 'U' AND IV.CONVERSION > 0, IV.CONVERSION, 1)), 0)) AS INWARDS,  " +
                   "SUM(IIF(D.MOVEMENT = 'O', (I.QUANTITY / IIF(@UNIT = 'U' AND IV.CONVERSION > 0, IV.CONVERSION, 1)), 0)) AS OUTWARDS,  " +
                   "SUM(IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0)) AS AMOUNT,  " +
                   "SUM(IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0)) AS DISCOUNT,  " +
                   "ROUND(  " +
                   "SUM(IIF(D.ID = 7 OR D.ID = 9,  " +
                   "IIF(I.AMDPOSTED = 'Y',  " +
                   "(IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) *  " +
                   "IIF(IIF(I.COSTRATE > 0, I.COSTRATE, I.OLDCOSTRATE) > 0,  " +
                   "IIF(I.COSTRATE > 0, I.COSTRATE, I.OLDCOSTRATE), IIF(B.COSTRATE > 0, B.COSTRATE, B.PRATE))), 0), 0)), @ROUND, 1) AS COST,  " +
                   "ROUND(  " +
                   "SUM(IIF(D.ID = 7 OR D.ID = 9,  " +
                   "IIF(I.AMDPOSTED = 'Y',  " +
                   "(I.AMOUNT - I.DPOSTED) - (IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY) *  " +
                   "IIF(IIF(I.COSTRATE > 0, I.COSTRATE, I.OLDCOSTRATE) > 0,  " +
                   "IIF(I.COSTRATE > 0, I.COSTRATE, I.OLDCOSTRATE), IIF(B.COSTRATE > 0, B.COSTRATE, B.PRATE))), 0), 0)), @ROUND, 1) AS MARGIN  " +
                   "FROM ONEX.INVTRANS AS I  " +
                   "INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID  " +
                   "INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID  " +
                   "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID  " +
                   "INNER JOIN ONEX.BATCH AS B ON IV.BATCH = B.ID  " +
                   "WHERE T.TYPE = 'R' AND T.DOCUMENT >= 4 AND T.DOCUMENT <= 11 AND T.DATE >= @FROM AND T.DATE <= @TO  " +
                   "AND IIF(@LOCATION > 0, IIF(IV.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y'  " +
                   "AND IIF(@GOODS > 0, IIF(IV.GOODS = @GOODS, 'Y', 'N'), 'Y') = 'Y'  " +
                   "AND IIF(@BATCH > 0, IIF(IV.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y'  " +
                   "GROUP BY IV.LOCATION, IV.GOODS, IV.BATCH, D.ID, T.ACCOUNT; ";
        }

        public static string NextAutoNumberEx()
        {
            // Tokens are replaced in order: [YYYY], [YY], [MM], [MC], [DD], [DOY] and [WEEK], then
            // [LOC], [CODE] and [MODEL] only when the matching ID is positive. [MC] takes one
            // letter of 'ABCDEFGHIJKL' by month, so month 3 gives 'C'. SUFFIX is incremented and
            // saved before the text is finished. If setting AnyBase is not 'N', the counter goes
            // through ONEX.ANYBASEDIGIT with base 36. Zero padding to WIDTH turns counter 42 with
            // WIDTH 5 into '00042'. That replaces [SEQ]; without [SEQ], the filled format is
            // discarded and the result is PREFIX plus the number. More than 50 characters throws.
            return "CREATE PROCEDURE ONEX.NEXTAUTONUMBEREX (@TYPE CHAR(1), @LOCATION INT, @GOODS INT, @DATE DATETIME, @SNO VARCHAR(50) OUTPUT) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
                   "DECLARE @ID INT = 0; DECLARE @FORMAT VARCHAR(100) = ''; DECLARE @WIDTH INT; DECLARE @CURNO INT; DECLARE @SNOWIDTH INT; " +
                   "DECLARE @PREFIX VARCHAR(10); DECLARE @NUMBER VARCHAR(20); DECLARE @CODE VARCHAR(50); DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @ML VARCHAR(12) = 'ABCDEFGHIJKL'; DECLARE @ANYBASE CHAR(1) = 'N'; SET @SNO = ''; " +
                   "IF @DATE IS NULL BEGIN " +
                   "  SET @DATE = ONEX.TOLOCALDATE(GETDATE()); END; " +
                   "IF @GOODS > 0 BEGIN " +
                   "  SELECT @ID = ID, @FORMAT = SNOFORMAT, @WIDTH = WIDTH, @CURNO = SUFFIX, @PREFIX = PREFIX FROM ONEX.AUTONUMBER " +
                   "  WHERE TYPE = 'G' AND GOODS = @GOODS; END; " +
                   "SET @ID = COALESCE(@ID, 0); IF @ID = 0 BEGIN " +
                   "  SELECT @ID = ID, @FORMAT = SNOFORMAT, @WIDTH = WIDTH, @CURNO = SUFFIX, @PREFIX = PREFIX FROM ONEX.AUTONUMBER " +
                   "  WHERE TYPE = @TYPE; END; " +
                   "SET @ID = COALESCE(@ID, 0); SET @WIDTH = COALESCE(@WIDTH, 0); SET @CURNO = COALESCE(@CURNO, 0); " +
                   "SET @FORMAT = COALESCE(@FORMAT, ''); IF @ID = 0 OR @WIDTH = 0 BEGIN " +
                   "  SET @ERROR = 'Generate Number.\nFormat is invalid or not available !'; " +
                   "  THROW @ENO, @ERROR, 51; END; SET @FORMAT = REPLACE(@FORMAT, '[YYYY]', LTRIM(RTRIM(STR(YEAR(@DATE))))); " +
                   "SET @FORMAT = REPLACE(@FORMAT, '[YY]', ONEX.ALPHANUMBEREX(FORMAT(@DATE, 'yy'), 2)); " +
                   "SET @FORMAT = REPLACE(@FORMAT, '[MM]', ONEX.ALPHANUMBEREX(MONTH(@DATE), 2)); " +
                   "SET @FORMAT = REPLACE(@FORMAT, '[MC]', SUBSTRING(@ML, MONTH(@DATE), 1)); " +
                   "SET @FORMAT = REPLACE(@FORMAT, '[DD]', ONEX.ALPHANUMBEREX(DAY(@DATE), 2)); " +
                   "SET @FORMAT = REPLACE(@FORMAT, '[DOY]', ONEX.ALPHANUMBEREX(DATEPART(dayofyear, @DATE), 3)); " +
                   "SET @FORMAT = REPLACE(@FORMAT, '[WEEK]', ONEX.ALPHANUMBEREX(DATEPART(wk, @DATE), 2)); " +
                   "IF CHARINDEX('[LOC]', @FORMAT) > 0 AND @LOCATION > 0 BEGIN " +
                   "  SELECT @CODE = CODE FROM ONEX.LOCATION WHERE ID = @LOCATION; SET @CODE = COALESCE(@CODE, ''); " +
                   "  SET @FORMAT = REPLACE(@FORMAT, '[LOC]', LTRIM(RTRIM(@CODE))); END; " +
                   "IF CHARINDEX('[CODE]', @FORMAT) > 0 AND @GOODS > 0 BEGIN " +
                   "  SELECT @CODE = CODE FROM ONEX.GOODS WHERE ID = @GOODS; SET @CODE = COALESCE(@CODE, ''); " +
                   "  SET @FORMAT = REPLACE(@FORMAT, '[CODE]', LTRIM(RTRIM(@CODE))); END; " +
                   "IF CHARINDEX('[MODEL]', @FORMAT) > 0 AND @GOODS > 0 BEGIN " +
                   "  SELECT @CODE = MODEL FROM ONEX.GOODS WHERE ID = @GOODS; SET @CODE = COALESCE(@CODE, ''); " +
                   "  SET @FORMAT = REPLACE(@FORMAT, '[MODEL]', LTRIM(RTRIM(@CODE))); END; " +
                   "SET @CURNO = @CURNO + 1; UPDATE ONEX.AUTONUMBER SET SUFFIX = @CURNO WHERE ID = @ID; " +
                   "SELECT @ANYBASE = BOOLEANVALUE FROM ONEX.SETTING WHERE PROPERTY = 'AnyBase'; " +
                   "SET @ANYBASE = COALESCE(@ANYBASE, 'N'); IF @ANYBASE = 'N' BEGIN " +
                   "  SET @NUMBER = LTRIM(RTRIM(STR(@CURNO))); END; ELSE BEGIN " +
                   "  SET @NUMBER = ONEX.ANYBASEDIGIT(@CURNO, 36); END; " +
                   "SET @NUMBER = REPLICATE('0', @WIDTH - LEN(@NUMBER)) + @NUMBER; IF CHARINDEX('[SEQ]', @FORMAT) > 0 BEGIN " +
                   "  SET @FORMAT = REPLACE(@FORMAT, '[SEQ]', @NUMBER); END; ELSE BEGIN " +
                   "  SET @FORMAT = @PREFIX + @NUMBER; END; " +
                   "SET @FORMAT = LTRIM(RTRIM(@FORMAT)); " +
                   "IF LEN(@FORMAT) > 50 BEGIN " +
                   "  SET @ERROR = 'Generated number width is too large !'; " +
                   "  THROW @ENO, @ERROR, 51; END; SET @SNO = @FORMAT; RETURN;";
        }

        public static string NSequence()
        {
            return "CREATE FUNCTION ONEX.NSEQUENCE(@START INT, @END INT) " +
                   "RETURNS @NST TABLE (SNO INT) AS " +
                   "BEGIN " +
                   "  WHILE @START <= @END " +
                   "  BEGIN " +
                   "    INSERT INTO @NST(SNO) VALUES(@START); " +
                   "    SET @START = @START + 1; " +
                   "  END; " +
                   "  RETURN; " +
                   "END;";
        }

        public static string NextAutoNumber()
        {
            // @@ROWCOUNT is tested directly after the SELECT, so a missing @TYPE row throws 99999
            // before anything is updated. The stored SUFFIX is incremented and saved, then
            // zero-padded to WIDTH after the prefix: prefix 'PX', WIDTH 4 and SUFFIX 41 give
            // 'PX0042'. The full text is built in a VARCHAR(MAX) and trimmed first, so an oversize
            // result is caught by the 30-character check instead of being cut off silently by the
            // VARCHAR(30) output.
            return "CREATE PROCEDURE ONEX.NEXTAUTONUMBER (@TYPE CHAR(1), @NUMBER VARCHAR(30) OUTPUT) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE	@PREFIX VARCHAR(10) = ''; DECLARE @WIDTH INT; DECLARE @SUFFIX INT; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                   "SET @NUMBER = ''; SELECT @PREFIX = PREFIX, @SUFFIX = SUFFIX, @WIDTH = WIDTH FROM ONEX.AUTONUMBER WHERE TYPE = @TYPE; " +
                   "IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Generate Number data is not available !'; THROW @ENO, @ERROR, 51; END; " +
                   "SET @SUFFIX = @SUFFIX + 1; UPDATE ONEX.AUTONUMBER SET SUFFIX = @SUFFIX WHERE TYPE = @TYPE; " +
                   "SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX))); " +
                   "DECLARE @FULL VARCHAR(MAX) = @PREFIX + REPLICATE('0', @WIDTH - LEN(@NUMBER)) + @NUMBER; " +
                   "SET @FULL = LTRIM(RTRIM(@FULL)); IF LEN(@FULL) > 30 " +
                   "BEGIN SET 	@ERROR = 'Generated Number width is too large !'; THROW @ENO, @ERROR, 51; END; SET @NUMBER = @FULL; RETURN;";
        }

        /// <summary>
        /// Returns a multi-statement function comparing what one production needs with what has
        /// been issued to it, one row per PRODLINES row with INOUT 'O'.
        /// </summary>
        public static string ProductionUsed()
        {
            // Issued quantities are summed per goods and batch from balance-affecting transactions
            // whose BOM is @PRODUCTION. DOCUMENT 11 counts as outwards and DOCUMENT 10 as inwards,
            // each divided by a positive CONVERSION. ISSUED is outwards minus inwards. A required
            // line with BATCH 0 matches every batch of its goods, while a positive BATCH matches
            // only itself. Example: 30 out and 5 in for the same goods give ISSUED 25. A line with
            // no matching movement ends at 0 through the final COALESCE.
            return "CREATE FUNCTION ONEX.PRODUCTIONUSED(@PRODUCTION INT) " +
                   "RETURNS @T TABLE(GOODS INT, BATCH INT, REQUIRED DECIMAL(18,4) DEFAULT 0, ISSUED DECIMAL(18,4) DEFAULT 0) " +
                   "AS BEGIN DECLARE @TEMP TABLE(GOODS INT, BATCH INT, INWARDS DECIMAL(18,4) DEFAULT 0, OUTWARDS DECIMAL(18,4) DEFAULT 0); " +
                   "/* Get Required */ " +
                   "INSERT INTO @T(GOODS, BATCH, REQUIRED) SELECT P.GOODS, P.BATCH, P.QUANTITY  " +
                   "FROM ONEX.PRODLINES AS P WHERE P.INOUT = 'O' AND P.PRODUCTION = @PRODUCTION; " +
                   "/* Get Issued by Batch */ INSERT INTO @TEMP (GOODS, BATCH, INWARDS, OUTWARDS) SELECT I.GOODS, I.BATCH,  " +
                   "SUM(IIF(T.DOCUMENT = 10, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY), 0)) AS INWARDS,  " +
                   "SUM(IIF(T.DOCUMENT = 11, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY), 0)) AS OUTWARDS  " +
                   "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER  " +
                   "JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND  " +
                   "T.BOM = @PRODUCTION AND (T.DOCUMENT = 10 OR T.DOCUMENT = 11) GROUP BY I.GOODS, I.BATCH; " +
                   "UPDATE @TEMP SET INWARDS = COALESCE(INWARDS, 0); UPDATE @TEMP SET OUTWARDS = COALESCE(OUTWARDS, 0); " +
                   "/* Update Returned Table */ UPDATE @T SET ISSUED = (SELECT SUM(OUTWARDS - INWARDS) FROM @TEMP AS M WHERE T.GOODS = M.GOODS AND  " +
                   "IIF(T.BATCH > 0, IIF(T.BATCH = M.BATCH,'Y','N'),'Y') = 'Y') FROM @T AS T; UPDATE @T SET ISSUED = COALESCE(ISSUED, 0); " +
                   "RETURN; END;";
        }

        public static string ProductionCommitted()
        {
            // REQUIRED sums INOUT 'O' lines, and PRODUCED sums PRODUCTION rows for the same goods,
            // at every location. ISSUED counts only productions whose LOCATION is @LOCATION,
            // netting DOCUMENT 11 against DOCUMENT 10 as in PRODUCTIONUSED. STOCK comes from
            // ONEX.GETGOODSCBAL. COMMITTED is REQUIRED − PRODUCED − ISSUED, and VARIANCE is STOCK
            // − COMMITTED. Example: 100 required, 20 produced and 30 issued leave 50 committed, so
            // a stock of 70 gives a variance of 20. The name and unit update uses inner joins, so
            // goods without a GOODS or UNIT row keep null NAME and STOCK; BATCHNAME uses an outer
            // join and stays null for batch 0.
            return "CREATE FUNCTION ONEX.PRODUCTIONCOMMITTED(@LOCATION INT) " +
                   "RETURNS @T TABLE(GOODS INT, BATCH INT, NAME VARCHAR(50), BATCHNAME VARCHAR(30), UNIT VARCHAR(20), REQUIRED DECIMAL(18,4) DEFAULT 0, PRODUCED DECIMAL(18,4) DEFAULT 0, ISSUED DECIMAL(18,4) DEFAULT 0, STOCK DECIMAL(18,4) DEFAULT 0, COMMITTED DECIMAL(18,4) DEFAULT 0, VARIANCE DECIMAL(18,4) DEFAULT 0) " +
                   "AS BEGIN DECLARE @TEMP TABLE(GOODS INT, BATCH INT, INWARDS DECIMAL(18,4) DEFAULT 0, OUTWARDS DECIMAL(18,4) DEFAULT 0); " +
                   "/* Get Required */ " +
                   "INSERT INTO @T(GOODS, BATCH, REQUIRED) SELECT P.GOODS, P.BATCH, SUM(P.QUANTITY)  " +
                   "FROM ONEX.PRODLINES AS P INNER JOIN ONEX.PRODUCTION AS O ON P.PRODUCTION = O.ID  " +
                   "WHERE P.INOUT = 'O' AND O.ENDED IS NULL AND O.APPROVED = 'Y' GROUP BY P.GOODS, P.BATCH; " +
                   "/* Get Produced and Set Net Required */ UPDATE @T SET PRODUCED = (SELECT SUM(P.QUANTITY) FROM ONEX.PRODUCTION AS P WHERE P.ENDED IS NULL AND P.APPROVED = 'Y' AND " +
                   "T.GOODS = P.GOODS AND IIF(T.BATCH > 0, IIF(T.BATCH = P.BATCH,'Y','N'),'Y') = 'Y') FROM @T AS T; UPDATE @T SET PRODUCED = COALESCE(PRODUCED, 0); " +
                   "/* Get Current Stock */ UPDATE @T SET NAME = G.NAME, UNIT = U.UNIT, STOCK = ONEX.GETGOODSCBAL(T.GOODS, T.BATCH, @LOCATION)  " +
                   "FROM @T AS T INNER JOIN ONEX.GOODS AS G ON T.GOODS = G.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID; " +
                   "/* Get Issued by Batch */ INSERT INTO @TEMP (GOODS, BATCH, INWARDS, OUTWARDS) SELECT I.GOODS, I.BATCH,  " +
                   "SUM(IIF(T.DOCUMENT = 10, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY), 0)) AS INWARDS,  " +
                   "SUM(IIF(T.DOCUMENT = 11, IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY), 0)) AS OUTWARDS  " +
                   "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID INNER  " +
                   "JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.TYPE = 'R' AND T.BALANCE = 'Y' AND  " +
                   "T.BOM IN (SELECT ID FROM ONEX.PRODUCTION WHERE ENDED IS NULL AND LOCATION = @LOCATION AND APPROVED = 'Y') AND  " +
                   "(T.DOCUMENT = 10 OR T.DOCUMENT = 11) GROUP BY I.GOODS, I.BATCH; " +
                   "UPDATE @TEMP SET INWARDS = COALESCE(INWARDS, 0); UPDATE @TEMP SET OUTWARDS = COALESCE(OUTWARDS, 0); " +
                   "/* Update Returned Table */ UPDATE @T SET ISSUED = (SELECT SUM(OUTWARDS - INWARDS) FROM @TEMP AS M WHERE T.GOODS = M.GOODS AND  " +
                   "IIF(T.BATCH > 0, IIF(T.BATCH = M.BATCH,'Y','N'),'Y') = 'Y') FROM @T AS T; UPDATE @T SET ISSUED = COALESCE(ISSUED, 0); " +
                   "/* Get Committed */ UPDATE @T SET COMMITTED = REQUIRED - PRODUCED - ISSUED; /* Get Variance */ UPDATE @T SET VARIANCE = STOCK - COMMITTED; " +
                   "UPDATE @T SET BATCHNAME = B.NAME FROM @T AS T LEFT OUTER JOIN ONEX.BATCH AS B ON T.BATCH = B.ID; " +
                   "RETURN; END;";
        }

        /// <summary>
        /// Returns a function that lists the goods and batch of every PRODLINES row with INOUT 'O'
        /// for one production, with no quantities, and an empty table for an unknown ID.
        /// </summary>
        public static string RawMaterials()
        {
            return "CREATE FUNCTION ONEX.RAWMATERIALS(@PRODUCTION INT) " +
                   "RETURNS @T TABLE(GOODS INT, BATCH INT) " +
                   "AS BEGIN " +
                   "INSERT INTO @T(GOODS, BATCH) SELECT P.GOODS, P.BATCH FROM ONEX.PRODLINES AS P WHERE P.PRODUCTION = @PRODUCTION AND  " +
                   "P.INOUT = 'O'; " +
                   "RETURN; END;";
        }

        public static string AccountBalances()
        {
            return "CREATE FUNCTION ONEX.ACCOUNTBALANCES (@DATE DATETIME) RETURNS TABLE AS RETURN " +
                   "SELECT ID AS ACCOUNT, NAME, ONEX.GETACCOUNTBAL(ID, @DATE, 'R', 'B') AS BALANCE FROM ONEX.ACCOUNT WHERE TYPE NOT IN ('I','A');";
        }

        public static string Receivables()
        {
            return "CREATE FUNCTION ONEX.RECEIVABLES (@DATE DATETIME) RETURNS TABLE AS RETURN " +
                   "SELECT T.ID AS HEADER, T.DOCUMENT, T.DATE, D.DTYPE AS DOCTYPE, T.NUMBER, T.ACCOUNT, T.SALESMAN, T.AMOUNT, T.CREDITPERIOD, ONEX.BILLDATEBALANCE(T.ID, @DATE) AS BALANCE, " +
                   "DATEADD(DAY, T.CREDITPERIOD, T.DATE) AS DUEDATE, DATEDIFF(DAY, T.DATE, @DATE) AS DAYS FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                   "INNER JOIN ONEX.ACCOUNTINFO AS A ON T.ACCOUNT = A.ACCOUNT WHERE A.BILLWISE = 'Y' AND T.TYPE = 'R' AND T.DATE <= @DATE AND T.BILL = 'Y' AND D.BALANCE = 'Y' " +
                   "AND (D.DTYPE = 'SUO' OR D.DTYPE = 'DNO') AND ONEX.BILLDATEBALANCE(T.ID, @DATE) > 0;";
        }

        /// <summary>
        /// Mirror of RECEIVABLES for DTYPE 'SUI' or 'CNI'. BILLDATEBALANCE appears in both the
        /// column list and the WHERE clause, so it runs twice for every row that is returned.
        /// </summary>
        public static string Payables()
        {
            return "CREATE FUNCTION ONEX.PAYABLES (@DATE DATETIME) RETURNS TABLE AS RETURN " +
                   "SELECT T.ID AS HEADER, T.DOCUMENT, T.DATE, D.DTYPE AS DOCTYPE, T.NUMBER, T.ACCOUNT, T.SALESMAN, T.AMOUNT, T.CREDITPERIOD, ONEX.BILLDATEBALANCE(T.ID, @DATE) AS BALANCE, " +
                   "DATEADD(DAY, T.CREDITPERIOD, T.DATE) AS DUEDATE, DATEDIFF(DAY, T.DATE, @DATE) AS DAYS FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                   "INNER JOIN ONEX.ACCOUNTINFO AS A ON T.ACCOUNT = A.ACCOUNT WHERE A.BILLWISE = 'Y' AND T.TYPE = 'R' AND T.DATE <= @DATE AND T.BILL = 'Y' AND D.BALANCE = 'Y' " +
                   "AND (D.DTYPE = 'SUI' OR D.DTYPE = 'CNI') AND ONEX.BILLDATEBALANCE(T.ID, @DATE) > 0; ";
        }

        /// <summary>
        /// Returns a scalar function that nets the AOBAL rows of one account, adding SIDE 'D'
        /// amounts and subtracting every other side. Debits of 500 and credits of 200 give 300, and
        /// an account with no rows gives 0.
        /// </summary>
        public static string GetAOBal()
        {
            return "CREATE FUNCTION ONEX.GETAOBAL (@ACCOUNT INT) RETURNS DECIMAL(18,4) AS " +
                    "BEGIN DECLARE @BALANCE DECIMAL(18,4); " +
                    "SELECT @BALANCE = SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE (-1 * AMOUNT) END) FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT; " +
                    "SET @BALANCE = COALESCE(@BALANCE, 0); RETURN @BALANCE; END;";
        }

        public static string PriorPeriodBalance()
        {
            return "CREATE FUNCTION ONEX.PRIORPERIODBALANCE (@ACCOUNT INT, @DATE DATETIME) RETURNS DECIMAL(18,4) " +
                   "AS BEGIN " +
                   "DECLARE @BALANCE DECIMAL(18,4) = 0;  " +
                   "DECLARE @PRIORPERIOD DECIMAL(18,4);  " +
                   "SELECT @BALANCE = PRIORPERIOD FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;  " +
                   "SET @BALANCE = COALESCE(@BALANCE, 0);  " +
                   "SELECT @PRIORPERIOD = SUM(IIF(DOCUMENT = 1 OR DOCUMENT = 9, -1 * PRIORPERIOD, PRIORPERIOD))  " +
                   "FROM ONEX.TRANS WHERE TYPE = 'R' AND ACCOUNT = @ACCOUNT AND DATE <= @DATE AND BILL = 'Y'  " +
                   "AND DOCUMENT IN (1, 9, 2, 5); " +
                   "SET @BALANCE = @BALANCE + COALESCE(@PRIORPERIOD, 0);  " +
                   "RETURN @BALANCE; " +
                   "END;";
        }

        /// <summary>
        /// Returns a scalar function that prefers TRANSINFO.OINVDATE. When that is null or missing,
        /// it uses the DATE of the transaction found by ROOTINVOICE. It returns NULL when
        /// ROOTINVOICE gives 0.
        /// </summary>
        public static string RootInvoiceDate()
        {
            return "CREATE FUNCTION ONEX.ROOTINVOICEDATE (@TRANS INT) RETURNS DATETIME " +
                   "AS BEGIN " +
                   "DECLARE @DATE DATETIME; " +
                   "DECLARE @ID INT; " +
                   "SELECT @DATE = OINVDATE FROM ONEX.TRANSINFO WHERE TRANS = @TRANS; " +
                   "IF @DATE IS NULL " +
                   "BEGIN " +
                   "  SELECT @ID = ONEX.ROOTINVOICE(@TRANS); " +
                   "  IF @ID > 0 " +
                   "  BEGIN " +
                   "    SELECT @DATE = DATE FROM ONEX.TRANS WHERE ID = @ID; " +
                   "  END; " +
                   "END; " +
                   "RETURN @DATE; " +
                   "END;";
        }

        /// <summary>
        /// Returns a scalar function that prefers TRANSINFO.OINVNUMBER. When that is null, empty or
        /// only spaces, it uses the NUMBER of the ROOTINVOICE transaction. It returns '' rather
        /// than NULL when neither source has a value.
        /// </summary>
        public static string RootInvoiceNumber()
        {
            return "CREATE FUNCTION ONEX.ROOTINVOICENUMBER (@TRANS INT) RETURNS VARCHAR(20) " +
                   "AS BEGIN " +
                   "DECLARE @NUMBER VARCHAR(20) = ''; " +
                   "DECLARE @ID INT; " +
                   "SELECT @NUMBER = OINVNUMBER FROM ONEX.TRANSINFO WHERE TRANS = @TRANS; " +
                   "SET @NUMBER = COALESCE(@NUMBER, ''); " +
                   "IF LEN(LTRIM(RTRIM(@NUMBER))) = 0 " +
                   "BEGIN " +
                   "  SELECT @ID = ONEX.ROOTINVOICE(@TRANS); " +
                   "  IF @ID > 0 " +
                   "  BEGIN " +
                   "    SELECT @NUMBER = NUMBER FROM ONEX.TRANS WHERE ID = @ID; " +
                   "    SET @NUMBER = COALESCE(@NUMBER, ''); " +
                   "  END; " +
                   "END; " +
                   "RETURN @NUMBER; " +
                   "END;";
        }

        /// <summary>
        /// Returns a scalar function that finds the transaction a document was derived from, going
        /// up one link only. It matches a row in the same HID whose LID equals this row's PID.
        /// </summary>
        public static string RootInvoice()
        {
            // Only documents 5 or 6, whose parent must be document 4, and documents 8 or 9, whose
            // parent must be document 7, are resolved, and only TYPE 'R' parents count. Any other
            // document, a PID of 0 or null, or no matching parent returns 0. Callers test for a
            // value above 0 before using the result.
            return "CREATE FUNCTION ONEX.ROOTINVOICE (@TRANS INT) RETURNS INT AS " +
                   "BEGIN " +
                   "DECLARE @ID INT = 0; " +
                   "DECLARE @HID INT = 0; " +
                   "DECLARE @PID INT = 0; " +
                   "DECLARE @DOCUMENT INT = 0; " +
                   "SELECT @HID = HID, @PID = PID, @DOCUMENT = DOCUMENT FROM ONEX.TRANS WHERE ID = @TRANS; " +
                   "SET @PID = COALESCE(@PID, 0); " +
                   "IF @PID > 0 " +
                   "BEGIN " +
                   "  IF @DOCUMENT = 5 OR @DOCUMENT = 6 " +
                   "  BEGIN " +
                   "     SELECT @ID = ID FROM ONEX.TRANS WHERE HID = @HID AND LID = @PID AND DOCUMENT = 4 AND TYPE = 'R'; " +
                   "     SET @ID = COALESCE(@ID, 0); " +
                   "  END; " +
                   "  IF @DOCUMENT = 8 OR @DOCUMENT = 9 " +
                   "  BEGIN " +
                   "     SELECT @ID = ID FROM ONEX.TRANS WHERE HID = @HID AND LID = @PID AND DOCUMENT = 7 AND TYPE = 'R'; " +
                   "     SET @ID = COALESCE(@ID, 0); " +
                   "  END; " +
                   "END; " +
                   "RETURN @ID; " +
                   "END;";
        }

        public static string PeopleBalance()
        {
            return "CREATE FUNCTION ONEX.PEOPLEBALANCE(@PEOPLE INT, @DATE DATETIME) RETURNS DECIMAL(18,4) AS BEGIN " +
                   "DECLARE @DEBIT DECIMAL(18,4) = 0; " +
                   "DECLARE @CREDIT DECIMAL(18,4) = 0; " +
                   "DECLARE @DTEMP DECIMAL(18,4) = 0; " +
                   "DECLARE @CTEMP DECIMAL(18,4) = 0; " +
                   "DECLARE @BALANCE DECIMAL(18,4); " +
                   "SELECT @DEBIT = CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END, " +
                   "@CREDIT = CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END FROM ONEX.PEOPLE WHERE ID = @PEOPLE; " +
                   "SET @DEBIT = COALESCE(@DEBIT, 0); " +
                   "SET @CREDIT = COALESCE(@CREDIT, 0); " +
                   "SELECT @DTEMP = SUM(DEBIT), @CTEMP = SUM(CREDIT) FROM ONEX.FINTRANS AS F " +
                   "WHERE F.TRANSTYPE = 'R' AND F.DATE <= @DATE AND F.DOCUMENT <= 9 AND F.SUBACCOUNT = @PEOPLE; " +
                   "SET @DEBIT = @DEBIT + COALESCE(@DTEMP, 0); " +
                   "SET @CREDIT = @CREDIT + COALESCE(@CTEMP, 0); " +
                   "SET @BALANCE = @DEBIT - @CREDIT; " +
                   "RETURN @BALANCE; " +
                   "END;";
        }

        /// <summary>
        /// Returns a scalar function that picks one BATCH price column by letter: 'P', 'A' to 'D',
        /// 'M' or 'T'. Any other letter makes the CASE null and an unknown batch assigns nothing;
        /// in both cases COALESCE turns the result into 0.
        /// </summary>
        public static string GetGoodsRate()
        {
            return "CREATE FUNCTION ONEX.GETGOODSRATE(@BATCH INT, @TYPE CHAR(1)) RETURNS DECIMAL(18,4) AS " +
                    "BEGIN " +
                    "DECLARE @RATE DECIMAL(18,4) = 0; " +
                    "SELECT @RATE = " +
                    "CASE WHEN @TYPE = 'P' THEN PRATE WHEN @TYPE = 'A' THEN SRATEA WHEN @TYPE = 'B' THEN SRATEB " +
                    "WHEN @TYPE = 'C' THEN SRATEC WHEN @TYPE = 'D' THEN SRATED WHEN @TYPE = 'M' THEN MRP " +
                    "WHEN @TYPE = 'T' THEN COSTRATE " +
                    "END FROM ONEX.BATCH WHERE ID = @BATCH; SET @RATE = COALESCE(@RATE, 0); " +
                    "RETURN @RATE; " +
                    "END; ";
        }

        /// <summary>
        /// Returns a scalar function giving the TRANSINFO narration of a transaction, or '' when
        /// there is no row or the value is null, so string callers never receive NULL.
        /// </summary>
        public static string NarrationDocument()
        {
            return "CREATE FUNCTION ONEX.NARRATIONDOCUMENT(@TRANS INT) RETURNS VARCHAR(200) AS BEGIN " +
                    "DECLARE @NARRATION VARCHAR(200); SELECT @NARRATION = NARRATION FROM ONEX.TRANSINFO WHERE TRANS = @TRANS; " +
                    "SET @NARRATION = COALESCE(@NARRATION, ''); RETURN @NARRATION; END; ";
        }

        /// <summary>
        /// Returns a scalar function giving the FINYEAR column of a TRANS row, with 0 for an
        /// unknown ID or a null value.
        /// </summary>
        public static string FinYearDocument()
        {
            return "CREATE FUNCTION ONEX.FINYEARDOCUMENT(@TRANS INT) RETURNS INT AS BEGIN " +
                    "DECLARE @FINYEAR INT = 0; SELECT @FINYEAR = FINYEAR FROM ONEX.TRANS WHERE ID = @TRANS; " +
                    "SET @FINYEAR = COALESCE(@FINYEAR, 0); RETURN @FINYEAR; END; ";
        }

        public static string OperatorDocument()
        {
            return "CREATE FUNCTION ONEX.OPERATORDOCUMENT(@TRANS INT, @OPERATOR INT) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; DECLARE @CSESSION INT = 0; DECLARE @DSESSION INT = 0; " +
                    "SELECT @CSESSION = CSESSION, @DSESSION = DSESSION FROM ONEX.TRANSINFO WHERE TRANS = @TRANS; " +
                    "SET @CSESSION = COALESCE(@CSESSION, 0); SET @DSESSION = COALESCE(@DSESSION, 0); " +
                    "IF @CSESSION != 0 BEGIN IF EXISTS (SELECT ID FROM ONEX.SESSION WHERE ID = @CSESSION AND OPERATOR = @OPERATOR) " +
                    "BEGIN SET @PRESENT = 'Y'; END; END; " +
                    "IF @DSESSION != 0 BEGIN IF EXISTS (SELECT ID FROM ONEX.SESSION WHERE ID = @DSESSION AND OPERATOR = @OPERATOR) " +
                    "BEGIN SET @PRESENT = 'Y'; END; END; " +
                    "RETURN @PRESENT; END; ";
        }

        public static string TransporterDocument()
        {
            return "CREATE FUNCTION ONEX.TRANSPORTERDOCUMENT(@TRANS INT, @TRANSPORTER INT) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT TRANS FROM ONEX.TRANSINFO " +
                    "WHERE TRANS = @TRANS AND TRANSPORTER = @TRANSPORTER) BEGIN SET @PRESENT = 'Y'; END; " +
                    "RETURN @PRESENT; END; ";
        }

        public static string EWayDocument()
        {
            return "CREATE FUNCTION ONEX.EWAYDOCUMENT(@TRANS INT, @EWAY VARCHAR(20)) RETURNS CHAR(1) AS BEGIN " +
                    "DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT TRANS FROM ONEX.TRANSINFO " +
                    "WHERE TRANS = @TRANS AND EWAY LIKE '%' + @EWAY + '%') BEGIN SET @PRESENT = 'Y'; END; " +
                    "RETURN @PRESENT; END; ";
        }

        /// <summary>
        /// Returns a 'Y'/'N' scalar function with the same substring LIKE test as EWAYDOCUMENT,
        /// applied to the VEHICLE column.
        /// </summary>
        public static string VehicleDocument()
        {
            return "CREATE FUNCTION ONEX.VEHICLEDOCUMENT(@TRANS INT, @VEHICLE VARCHAR(20)) RETURNS CHAR(1) AS BEGIN " +
                    "DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT TRANS FROM ONEX.TRANSINFO " +
                    "WHERE TRANS = @TRANS AND VEHICLE LIKE '%' + @VEHICLE + '%') BEGIN SET @PRESENT = 'Y'; END; " +
                    "RETURN @PRESENT; END; ";
        }

        public static string MainTaxDocument()
        {
            return "CREATE FUNCTION ONEX.MAINTAXDOCUMENT(@TRANS INT, @MAINTAX INT) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT ID FROM ONEX.INVTRANS WHERE TRANS = @TRANS AND MAINTAX = @MAINTAX) " +
                    "BEGIN SET @PRESENT = 'Y'; END; RETURN @PRESENT; END; ";
        }

        /// <summary>
        /// Returns a 'Y'/'N' scalar function with the same substring LIKE test, applied to the
        /// CHEQUE column of TRANSINFO.
        /// </summary>
        public static string ChequeDocument()
        {
            return "CREATE FUNCTION ONEX.CHEQUEDOCUMENT(@TRANS INT, @CHEQUE VARCHAR(20)) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT TRANS FROM ONEX.TRANSINFO " +
                    "WHERE TRANS = @TRANS AND CHEQUE LIKE '%' + @CHEQUE + '%') BEGIN SET @PRESENT = 'Y'; END; " +
                    "RETURN @PRESENT; END; ";
        }

        public static string AccountDocument()
        {
            return "CREATE FUNCTION ONEX.ACCOUNTDOCUMENT(@TRANS INT, @ACCOUNT INT) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT ID FROM ONEX.FINTRANS WHERE TRANS = @TRANS AND ACCOUNT = @ACCOUNT) " +
                    "BEGIN SET @PRESENT = 'Y'; END; RETURN @PRESENT; END; ";
        }

        public static string GoodsDocument()
        {
            return "CREATE FUNCTION ONEX.GOODSDOCUMENT(@TRANS INT, @GOODS INT) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT ID FROM ONEX.INVTRANS WHERE TRANS = @TRANS AND GOODS = @GOODS) " +
                    "BEGIN SET @PRESENT = 'Y'; END; RETURN @PRESENT; END; ";
        }

        public static string BatchDocument()
        {
            return "CREATE FUNCTION ONEX.BATCHDOCUMENT(@TRANS INT, @BATCH INT) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT ID FROM ONEX.INVTRANS WHERE TRANS = @TRANS AND BATCH = @BATCH) " +
                    "BEGIN SET @PRESENT = 'Y'; END; RETURN @PRESENT; END; ";
        }

        public static string ItemDocument()
        {
            return "CREATE FUNCTION ONEX.ITEMDOCUMENT(@TRANS INT, @ITEM INT) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT ID FROM ONEX.ITEMTRANS WHERE TRANS = @TRANS AND ITEM = @ITEM) " +
                    "BEGIN SET @PRESENT = 'Y'; END; RETURN @PRESENT; END; ";
        }

        public static string TaxTypeDocument()
        {
            return "CREATE FUNCTION ONEX.TAXTYPEDOCUMENT(@TRANS INT, @TAXTYPE INT) RETURNS CHAR(1) AS " +
                    "BEGIN DECLARE @PRESENT CHAR(1) = 'N'; IF EXISTS (SELECT ID FROM ONEX.GSTTRANS WHERE TRANS = @TRANS AND TAXTYPE = @TAXTYPE) " +
                    "BEGIN SET @PRESENT = 'Y'; END; RETURN @PRESENT; END; ";
        }

        public static string GoodsMovement()
        {
            // Quantities are divided by CONVERSION when it is positive and left as they are
            // otherwise. Amounts are AMOUNT minus DPOSTED, counted only when AMDPOSTED is 'Y',
            // except for STI and STO, which take the raw AMOUNT. Example: 36 units with CONVERSION
            // 12 add 3 to SUIQ.
            return "CREATE FUNCTION ONEX.GOODSMOVEMENT (@LOCATION INT, @BEGIN DATETIME, @END DATETIME) RETURNS TABLE AS RETURN " +
                    "SELECT IV.GOODS AS GOODS,  " +
                    "SUM(IIF(D.DTYPE = 'SUI', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS SUIQ,  " +
                    "SUM(IIF(D.DTYPE = 'SUI', IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0), 0)) AS SUIA,  " +
                    "SUM(IIF(D.DTYPE = 'DNI', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS DNIQ,  " +
                    "SUM(IIF(D.DTYPE = 'DNI', IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0), 0)) AS DNIA,  " +
                    "SUM(IIF(D.DTYPE = 'CNI', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS CNIQ,  " +
                    "SUM(IIF(D.DTYPE = 'CNI', IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0), 0)) AS CNIA,  " +
                    "SUM(IIF(D.DTYPE = 'SUO', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS SUOQ,  " +
                    "SUM(IIF(D.DTYPE = 'SUO', IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0), 0)) AS SUOA,  " +
                    "SUM(IIF(D.DTYPE = 'DNO', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS DNOQ,  " +
                    "SUM(IIF(D.DTYPE = 'DNO', IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0), 0)) AS DNOA,  " +
                    "SUM(IIF(D.DTYPE = 'CNO', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS CNOQ,  " +
                    "SUM(IIF(D.DTYPE = 'CNO', IIF(I.AMDPOSTED = 'Y', I.AMOUNT - I.DPOSTED, 0), 0)) AS CNOA,  " +
                    "SUM(IIF(D.DTYPE = 'STI', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS STIQ,  " +
                    "SUM(IIF(D.DTYPE = 'STI', I.AMOUNT, 0)) AS STIA,  " +
                    "SUM(IIF(D.DTYPE = 'STO', I.QUANTITY / IIF(IV.CONVERSION > 0, IV.CONVERSION, 1), 0)) AS STOQ,  " +
                    "SUM(IIF(D.DTYPE = 'STO', I.AMOUNT, 0)) AS STOA  " +
                    "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID  " +
                    "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID  " +
                    "INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID  " +
                    "WHERE T.DATE >= @BEGIN AND T.DATE <= @END AND T.TYPE = 'R' AND T.BALANCE = 'Y'  " +
                    "AND IIF(@LOCATION > 0, IIF(IV.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y'  " +
                    "GROUP BY IV.GOODS; ";
        }

        public static string GetDocumentADT()
        {
            return "CREATE FUNCTION ONEX.GETDOCUMENTADT(@TRANS INT, @TYPE CHAR(1)) RETURNS DECIMAL(18,4) AS " +
                   "BEGIN " +
                   "  DECLARE @TOTAL DECIMAL(18,4) = 0; " +
                   "  IF @TYPE = 'A' " +
                   "  BEGIN " +
                   "    SELECT @TOTAL = SUM(CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END) FROM ONEX.INVTRANS AS I WHERE I.TRANS = @TRANS; " +
                   "  END; " +
                   "  IF @TYPE = 'D' " +
                   "  BEGIN " +
                   "    SELECT @TOTAL = SUM(CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END) FROM ONEX.INVTRANS AS I WHERE I.TRANS = @TRANS; " +
                   "  END; " +
                   "  IF @TYPE = 'T' " +
                   "  BEGIN " +
                   "    SELECT @TOTAL = SUM(CASE WHEN I.MAINTAX > 0 AND (I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y') " +
                   "    THEN I.TAXABLE ELSE 0 END) FROM ONEX.INVTRANS AS I WHERE I.TRANS = @TRANS; " +
                   "  END; " +
                   "  SET @TOTAL = COALESCE(@TOTAL, 0); " +
                   "  RETURN @TOTAL; " +
                   "END; ";
        }

        /// <summary>
        /// Returns a scalar function that totals GSTTRANS.TAX of one tax type over the
        /// transaction's lines, counting only lines with TAXPOSTED 'Y', with 0 when nothing
        /// matches.
        /// </summary>
        public static string GetDocumentTax()
        {
            return "CREATE FUNCTION ONEX.GETDOCUMENTTAX(@TRANS INT, @TAXTYPE INT) RETURNS DECIMAL(18,4) AS " +
                    "BEGIN DECLARE @TOTAL DECIMAL(18,4) = 0; SELECT @TOTAL = SUM(CASE WHEN I.TAXPOSTED = 'Y' THEN G.TAX ELSE 0 END) " +
                    "FROM ONEX.INVTRANS AS I INNER JOIN  ONEX.GSTTRANS AS G ON I.ID = G.INVTRANS WHERE I.TRANS = @TRANS AND G.TAXTYPE = @TAXTYPE; " +
                    "SET @TOTAL = COALESCE(@TOTAL, 0); RETURN @TOTAL; END; ";
        }

        /// <summary>
        /// Returns a scalar function that reads the GSTTRANS tax of one tax type on a single
        /// INVTRANS line, with 0 when the line has no such row.
        /// </summary>
        public static string GetRowTax()
        {
            return "CREATE FUNCTION ONEX.GETROWTAX(@INVTRANS INT, @TAXTYPE INT) RETURNS DECIMAL(18,4) AS " +
                    "BEGIN DECLARE @TAX DECIMAL(18,4) = 0; SELECT @TAX = G.TAX FROM ONEX.GSTTRANS AS G WHERE G.INVTRANS = @INVTRANS AND G.TAXTYPE = @TAXTYPE; " +
                    "SET @TAX = COALESCE(@TAX, 0); RETURN @TAX; END; ";
        }

        public static string HasProperties()
        {
            // Each pass cuts the prefix of @LIST up to and including the next '</P>' and looks for
            // it in @PROPERTIES. For '<P>RED</P><P>BIG</P>', '</P>' starts at 7, so the token is
            // the first 10 characters. RIGHT keeps the remaining 10 for the next pass. Leftover
            // text with no closing '</P>' also gives 'N'.
            return "CREATE FUNCTION ONEX.HASPROPERTIES (@PROPERTIES VARCHAR(MAX), @LIST VARCHAR(MAX)) RETURNS CHAR(1) AS " +
                   "BEGIN DECLARE @YES CHAR(1) = 'Y'; DECLARE @POS INT; DECLARE @TOKEN VARCHAR(MAX);" +
                   "IF @PROPERTIES IS NOT NULL AND LEN(@PROPERTIES) > 0 AND @LIST IS NOT NULL AND LEN(@LIST) > 0 BEGIN " +
                   "SET @PROPERTIES = UPPER(@PROPERTIES); SET @LIST = UPPER(@LIST); WHILE LEN(@LIST) > 0 BEGIN " +
                   "SET @POS = CHARINDEX('</P>', @LIST); IF @POS = 0 BEGIN SET @YES = 'N'; BREAK; END;" +
                   "SET @POS = @POS + 3; SET @TOKEN = SUBSTRING(@LIST, 1, @POS); SET @POS = LEN(@LIST) - @POS; SET @LIST = RIGHT(@LIST, @POS) " +
                   "SET @POS = CHARINDEX(@TOKEN, @PROPERTIES); IF @POS = 0 BEGIN SET @YES = 'N'; BREAK; END;  END; END;" +
                   "ELSE BEGIN SET @YES = 'N'; END; RETURN @YES; END; ";
        }

        /// <summary>
        /// Returns a scalar function that loads the PROPERTIES text of an account, goods, job, work
        /// order, project, item or transaction, chosen by the letters 'A', 'G', 'J', 'W', 'P', 'U'
        /// or 'D'. It then hands that text to HASPROPERTIES. An unknown letter, a missing row or
        /// empty properties give 'N' without calling it.
        /// </summary>
        public static string HaveProperties()
        {
            return "CREATE FUNCTION ONEX.HAVEPROPERTIES (@TYPE CHAR(1), @ID INT, @LIST VARCHAR(MAX)) RETURNS CHAR(1) AS " +
                   "BEGIN " +
                   "DECLARE @YES CHAR(1) = 'N'; DECLARE @PROPERTIES VARCHAR(MAX) = ''; " +
                   "IF @TYPE = 'A' BEGIN SELECT @PROPERTIES = CONVERT(VARCHAR(MAX), PROPERTIES) FROM ONEX.ACCOUNTINFO WHERE ACCOUNT = @ID; END; " +
                   "IF @TYPE = 'G' BEGIN SELECT @PROPERTIES = CONVERT(VARCHAR(MAX), PROPERTIES) FROM ONEX.GOODSINFO WHERE GOODS = @ID; END; " +
                   "IF @TYPE = 'J' BEGIN SELECT @PROPERTIES = CONVERT(VARCHAR(MAX), PROPERTIES) FROM ONEX.JOB WHERE ID = @ID; END; " +
                   "IF @TYPE = 'W' BEGIN SELECT @PROPERTIES = CONVERT(VARCHAR(MAX), PROPERTIES) FROM ONEX.WORKORDER WHERE ID = @ID; END; " +
                   "IF @TYPE = 'P' BEGIN SELECT @PROPERTIES = CONVERT(VARCHAR(MAX), PROPERTIES) FROM ONEX.PROJECT WHERE ID = @ID; END; " +
                   "IF @TYPE = 'U' BEGIN SELECT @PROPERTIES = CONVERT(VARCHAR(MAX), PROPERTIES) FROM ONEX.ITEMINFO WHERE ITEM = @ID; END; " +
                   "IF @TYPE = 'D' BEGIN SELECT @PROPERTIES = CONVERT(VARCHAR(MAX), PROPERTIES) FROM ONEX.TRANSINFO WHERE TRANS = @ID; END; " +
                   "SET @PROPERTIES = COALESCE(@PROPERTIES, ''); IF LEN(@PROPERTIES) > 0 BEGIN SELECT @YES = ONEX.HASPROPERTIES(@PROPERTIES, @LIST); END;" +
                   "RETURN @YES; END; ";
        }

        public static string RPOnAccount(string TableName, string RP = "R")
        {
            // RP "R" keeps bills of DTYPE 'SUO' or 'DNO'; any other value of RP selects 'SUI' or
            // 'CNI'.
            string DTYPES = RP == "R" ? "(D.DTYPE = 'SUO' OR D.DTYPE = 'DNO')" : "(D.DTYPE = 'SUI' OR D.DTYPE = 'CNI')";
            string VALID = "D.BALANCE = 'Y' AND " + DTYPES;
            // Balances come from GETACCOUNTBAL with type 'R' and the given grouping. Accounts are
            // kept only when ISACCOUNTINGROUP puts them in @GROUP. Zero balances and balances on
            // the wrong side are deleted: non-positive for "R", non-negative for "P".
            string SQL = "DECLARE @COUNT INT; DECLARE @COUNTER INT; DECLARE @ACCOUNT INT; DECLARE @BALANCE DECIMAL(18, 4); " +
                         "DECLARE @T TABLE(ACCOUNT INT, BALANCE DECIMAL(18, 4)); " +
                         "DECLARE @AB TABLE(SNO INT, ACCOUNT INT, BALANCE DECIMAL(18, 4)); " +
                         "DECLARE @AT TABLE(TRANS INT DEFAULT 0, AMOUNT DECIMAL(18, 4) DEFAULT 0, BALANCE DECIMAL(18, 4) DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT ''); " +
                         "DECLARE @AR TABLE(TRANS INT DEFAULT 0, AMOUNT DECIMAL(18, 4) DEFAULT 0, BALANCE DECIMAL(18, 4) DEFAULT 0, SORTCOL VARCHAR(30) DEFAULT ''); " +
                         "INSERT INTO @T (ACCOUNT, BALANCE) SELECT A.ID, ONEX.GETACCOUNTBAL(A.ID, @DATE, 'R', @GROUPING) " +
                         "FROM ONEX.ACCOUNT AS A WHERE ONEX.ISACCOUNTINGROUP(@GROUPING, @GROUP, A.ACCOUNTGROUP, A.ACCOUNTSGROUP) = 'Y';" +
                         "DELETE FROM @T WHERE BALANCE " + (RP == "R" ? "<= 0" : ">= 0") + "; ";
            // Payable balances are negative, so they are flipped to positive here, which lets the
            // allocation below use the same arithmetic for both sides.
            if (RP == "P") SQL += "UPDATE @T SET BALANCE = -1 * BALANCE; ";
            // For each account, the bills plus a sentinel row carrying minus the balance are
            // summed in descending SORTCOL order; the sentinel's key must sort above every
            // CONCAT(DATESORT, NUMBER). A bill whose running total is at least its amount is
            // already covered by newer bills and is dropped. Example: balance 150 and bills of
            // 100, 80 and 50 from newest to oldest give running totals −150, −50, 30 and 80. The
            // outcome is 100 for the newest bill, 80 − 30 = 50 for the next, and the oldest is
            // dropped.
            SQL += "INSERT INTO @AB (SNO, ACCOUNT, BALANCE) SELECT ROW_NUMBER() OVER(ORDER BY T.ACCOUNT), T.ACCOUNT, T.BALANCE FROM @T AS T; " +
                   "SELECT @COUNT = COUNT(*) FROM @AB; SET @COUNTER = 0; WHILE @COUNTER < @COUNT BEGIN " +
                   "SET @COUNTER = @COUNTER + 1; DELETE FROM @AT; DELETE FROM @AR; " +
                   "SELECT @ACCOUNT = ACCOUNT, @BALANCE = BALANCE FROM @AB AS A WHERE A.SNO = @COUNTER; " +
                   "INSERT INTO @AT (TRANS, AMOUNT, BALANCE, SORTCOL) SELECT T.ID, T.AMOUNT, T.AMOUNT, CONCAT(T.DATESORT, T.NUMBER) AS SORTCOL " +
                   "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID WHERE " +
                   "T.TYPE = 'R' AND T.ACCOUNT = @ACCOUNT AND T.DATE <= @DATE AND " + VALID + "; " +
                   "INSERT INTO @AT (TRANS, AMOUNT, BALANCE, SORTCOL) VALUES(0, 0, -1 * @BALANCE, '9999.99.99'); " +
                   "INSERT INTO @AR (TRANS, AMOUNT, BALANCE, SORTCOL) SELECT " +
                   "TRANS, AMOUNT, " +
                   "SUM(BALANCE) OVER(ORDER BY SORTCOL DESC ROWS UNBOUNDED PRECEDING) AS BALANCE, SORTCOL FROM @AT; " +
                   "DELETE FROM @AR WHERE TRANS = 0 OR BALANCE >= AMOUNT; " +
                   "UPDATE @AR SET BALANCE = CASE WHEN BALANCE <= 0 THEN AMOUNT ELSE AMOUNT - BALANCE END; " +
                   "INSERT INTO ONEX." + TableName + " (TRANS, DOCUMENT, DATE, DTYPE, NUMBER, ACCOUNT, SALESMAN, CONSULTANT, ROUTE, PEOPLE, " +
                   "AMOUNT, BALANCE, DAYS, TODAY, SORTCOL) " +
                   "SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, T.ACCOUNT, T.SALESMAN, T.CONSULTANT, T.ROUTE, T.PEOPLE, " +
                   "T.AMOUNT, R.BALANCE, DATEDIFF(DAY, T.DATE, @DATE), @DATE, CONCAT(T.DATESORT, T.NUMBER) " +
                   "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                   "INNER JOIN @AR AS R ON T.ID = R.TRANS; END; ";
            // The fragment is returned as built; no command is run here.
            return SQL;
        }

        public static string BillDateBalance()
        {
            return "CREATE FUNCTION ONEX.BILLDATEBALANCE (@BILL INT, @DATE DATETIME) RETURNS DECIMAL(18,4) AS " +
                    "BEGIN " +
                    "DECLARE @AMOUNT DECIMAL(18,4); " +
                    "SELECT @AMOUNT = SUM(B.AMOUNT) FROM ONEX.BILL AS B INNER JOIN ONEX.TRANS AS T ON B.PAYMENT = T.ID WHERE B.BILL = @BILL AND T.DATE <= @DATE; " +
                    "SET @AMOUNT = COALESCE(@AMOUNT, 0); " +
                    "SELECT @AMOUNT = T.AMOUNT - @AMOUNT - T.PRIORPERIOD FROM ONEX.TRANS AS T WHERE ID = @BILL; " +
                    "SET @AMOUNT = COALESCE(@AMOUNT, 0); " +
                    "RETURN @AMOUNT; " +
                    "END;";
        }

        public static string ReceivablePayable(string RP = "R")
        {
            string DTYPES = RP == "R" ? "(D.DTYPE = 'SUO' OR D.DTYPE = 'DNO')" : "(D.DTYPE = 'SUI' OR D.DTYPE = 'CNI')";
            string VALID = "D.BALANCE = 'Y' AND " + DTYPES;
            // Compared with the RECEIVABLES function, this adds CONSULTANT, TODAY, PEOPLE and the
            // SORTCOL key built from DATESORT and NUMBER.
            return "SELECT T.ID, T.DOCUMENT, T.DATE, D.DTYPE, T.NUMBER, T.ACCOUNT, T.SALESMAN, T.CONSULTANT, T.AMOUNT, T.CREDITPERIOD, ONEX.BILLDATEBALANCE(T.ID, @DATE) AS BALANCE, " +
                   "DATEADD(DAY, T.CREDITPERIOD, T.DATE) AS DUEDATE, DATEDIFF(DAY, T.DATE, @DATE) AS DAYS, @DATE AS TODAY, CONCAT(T.DATESORT, T.NUMBER) AS SORTCOL, T.PEOPLE " +
                   "FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID INNER JOIN ONEX.ACCOUNTINFO AS A ON T.ACCOUNT = A.ACCOUNT WHERE A.BILLWISE = 'Y' " +
                   "AND T.TYPE = 'R' AND T.DATE <= @DATE AND T.BILL = 'Y' AND " + VALID + ";";
        }

        public static string IsAccountInGroup()
        {
            return "CREATE FUNCTION ONEX.ISACCOUNTINGROUP (@GROUPING CHAR(1), @GROUP INT, @ACCOUNTGROUP INT, @ACCOUNTSGROUP INT) " +
                    "RETURNS CHAR(1) " +
                    "AS " +
                    "BEGIN " +
                    "DECLARE @INGROUP CHAR(1) = 'N'; " +
                    "IF @GROUPING = 'B' " +
                    "BEGIN " +
                    "  IF @ACCOUNTGROUP = @GROUP OR @ACCOUNTGROUP IN (SELECT ID FROM ONEX.ACCOUNTGROUPCHILDREN(@GROUP)) " +
                    "  BEGIN  " +
                    "    SET @INGROUP = 'Y'; " +
                    "  END; " +
                    "END " +
                    "ELSE " +
                    "BEGIN " +
                    "  IF @ACCOUNTSGROUP = @GROUP OR @ACCOUNTSGROUP IN (SELECT ID FROM ONEX.ACCOUNTSGROUPCHILDREN(@GROUP)) " +
                    "  BEGIN  " +
                    "    SET @INGROUP = 'Y'; " +
                    "  END; " +
                    "END; " +
                    "RETURN @INGROUP; " +
                    "END;";
        }

        /// <summary>
        /// Returns a scalar function that checks one transaction line against a set of optional
        /// criteria and gives 'Y' when none of them fails.
        /// </summary>
        public static string ITFilter()
        {
            // Each @P argument is the line's own value. A criterion is skipped when its ID filter
            // is 0 or less or its flag filter is 'X'. @TYPE is always compared, and @DATE must
            // fall within @BEGIN and @END inclusive. When @DOCUMENT is 0, only lines whose
            // @BALANCE is 'Y' pass. Example: @GOODS 0, @TYPE 'R' and @REGISTERED 'X' accept any
            // goods and registration, but reject a line whose type is not 'R'.
            return "CREATE FUNCTION ONEX.ITFILTER (@GOODS INT, @BATCH INT, @LOCATION INT, @DOCUMENT INT, @TYPE CHAR(1), " +
                   "@ACCOUNT INT, @BEGIN DATETIME, @END DATETIME, @SUPPLYTYPE INT, @STATE INT, @REGISTERED CHAR(1), @COMPOSIT CHAR(1), " +
                   "@ZERORATE CHAR(1), @EXEMPT CHAR(1), @RCM CHAR(1), " +
                   "@PGOODS INT, @PBATCH INT, @PLOCATION INT, @PDOCUMENT INT, @PTYPE CHAR(1), @PACCOUNT INT, @DATE DATETIME, @BALANCE CHAR(1), " +
                   "@PSUPPLYTYPE INT, @PSTATE INT, @PREGISTERED CHAR(1), @PCOMPOSIT CHAR(1), @PZERORATE CHAR(1), @PEXEMPT CHAR(1), @PRCM CHAR(1)) " +
                   "RETURNS CHAR(1) " +
                   "AS " +
                   "BEGIN " +
                   "DECLARE @VALID CHAR(1) = 'Y'; " +
                   "IF @GOODS > 0 AND @GOODS != @PGOODS " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @BATCH > 0 AND @BATCH != @PBATCH " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @LOCATION > 0 AND @LOCATION != @PLOCATION " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @DOCUMENT > 0 AND @DOCUMENT != @PDOCUMENT " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @DOCUMENT = 0 AND @BALANCE != 'Y' " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @TYPE != @PTYPE " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @ACCOUNT > 0 AND @ACCOUNT != @PACCOUNT " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @DATE < @BEGIN OR @DATE > @END " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @SUPPLYTYPE > 0 AND @SUPPLYTYPE != @PSUPPLYTYPE " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @STATE > 0 AND @STATE != @PSTATE " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @REGISTERED != 'X' AND @REGISTERED != @PREGISTERED " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @COMPOSIT != 'X' AND @COMPOSIT != @PCOMPOSIT " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @ZERORATE != 'X' AND @ZERORATE != @PZERORATE " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @EXEMPT != 'X' AND @EXEMPT != @PEXEMPT " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "IF @RCM != 'X' AND @RCM != @PRCM " +
                   "BEGIN " +
                   "  SET @VALID = 'N'; " +
                   "END; " +
                   "RETURN @VALID; " +
                   "END;";
        }

        /// <summary>
        /// Returns a scalar function that gives 'N' when the amount post flag is 'N' or the line is
        /// free ('Y'), and 'Y' otherwise. A null input does not equal either letter and so gives
        /// 'Y'.
        /// </summary>
        public static string AMDPosted()
        {
            return "CREATE FUNCTION ONEX.AMDPOSTED (@AMOUNTPOST CHAR(1), @FREE CHAR(1)) RETURNS CHAR(1) AS " +
                   "BEGIN DECLARE @POST CHAR(1) = 'Y'; IF @AMOUNTPOST = 'N' OR @FREE = 'Y' BEGIN SET @POST = 'N'; END; RETURN @POST; END;";
        }

        /// <summary>
        /// Returns a scalar function that gives 'N' when the line is not taxable or its tax post
        /// flag is 'N'. It also gives 'N' for a free line whose tax-free flag is 'N'. Example:
        /// taxable 'Y', post 'Y', free 'Y', tax-free 'Y' gives 'Y'.
        /// </summary>
        public static string TaxPosted()
        {
            return "CREATE FUNCTION ONEX.TAXPOSTED (@TAXABLE CHAR(1), @TAXPOST CHAR(1), @FREE CHAR(1), @TAXFREE CHAR(1)) RETURNS CHAR(1) AS " +
                   "BEGIN DECLARE @POST CHAR(1) = 'Y'; IF @TAXABLE = 'N' OR @TAXPOST = 'N' BEGIN SET @POST = 'N'; END; " +
                   "IF @FREE = 'Y' AND @TAXFREE = 'N' BEGIN SET @POST = 'N'; END; RETURN @POST; END;";
        }

        /// <summary>
        /// Returns an inline function listing inventory lines that pass ITFILTER over the date
        /// range. AMOUNT, DELTAVALUE and DPOSTED are zeroed unless AMDPOSTED is 'Y', TAXABLE unless
        /// TAXPOSTED is 'Y', and NET unless either flag is 'Y'. Lines that are not posted therefore
        /// still appear, with zero values.
        /// </summary>
        public static string GetFITtransactions()
        {
            return "CREATE FUNCTION ONEX.GETFITRANSACTIONS (@GOODS INT, @BATCH INT, @LOCATION INT, @DOCUMENT INT, @TYPE CHAR(1), @ACCOUNT INT, @BEGIN DATETIME, @END DATETIME, " +
                   "@SUPPLYTYPE INT, @STATE INT, @REGISTERED CHAR(1), @COMPOSIT CHAR(1), @ZERORATE CHAR(1), @EXEMPT CHAR(1), @RCM CHAR(1)) RETURNS TABLE AS RETURN " +
                   "SELECT T.ID AS TRANS, I.ID AS INVTRANS, I.INVENTORY, CONCAT(T.DATESORT, T.NUMBER) AS SORTCOL, T.DOCUMENT, T.DATE, T.NUMBER, T.ACCOUNT, " +
                   "IV.GOODS, I.DIVISION, IV.CONVERSION, I.QUANTITY, I.FREE, CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END AS AMOUNT, CASE WHEN I.AMDPOSTED = 'Y' THEN I.DELTAVALUE ELSE 0 END AS DELTAVALUE, " +
                   "CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END AS DPOSTED, CASE WHEN I.TAXPOSTED = 'Y' THEN I.TAXABLE ELSE 0 END AS TAXABLE, " +
                   "I.TAXPOSTED, I.MAINTAX, CASE WHEN I.AMDPOSTED = 'Y' OR I.TAXPOSTED = 'Y' THEN I.NET ELSE 0 END AS NET, I.ACCOUNT " +
                   "AS LACCOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID  " +
                   "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.DATE >= @BEGIN AND T.DATE <= @END  " +
                   "AND ONEX.ITFILTER(@GOODS, @BATCH, @LOCATION, @DOCUMENT, @TYPE, @ACCOUNT, @BEGIN, @END, @SUPPLYTYPE, @STATE, " +
                   "@REGISTERED, @COMPOSIT, @ZERORATE, @EXEMPT, @RCM, IV.GOODS, IV.BATCH, IV.LOCATION, T.DOCUMENT, T.TYPE, T.ACCOUNT, T.DATE, T.BALANCE, T.SUPPLYTYPE, " +
                   "T.STATE, T.REGISTERED, T.COMPOSIT, T.ZERORATE, T.EXEMPT, T.RCM) = 'Y';";
        }

        public static string GetGITtransactions()
        {
            return "CREATE FUNCTION ONEX.GETGITRANSACTIONS (@GOODS INT, @BATCH INT, @LOCATION INT, @DOCUMENT INT, @TYPE CHAR(1), @ACCOUNT INT, @BEGIN DATETIME, @END DATETIME, " +
                   "@SUPPLYTYPE INT, @STATE INT, @REGISTERED CHAR(1), @COMPOSIT CHAR(1), @ZERORATE CHAR(1), @EXEMPT CHAR(1), @RCM CHAR(1)) RETURNS TABLE AS RETURN " +
                   "SELECT T.ID AS TRANS, I.ID AS INVTRANS, I.INVENTORY, CONCAT(T.DATESORT, T.NUMBER) AS SORTCOL, T.DOCUMENT, T.DATE, T.NUMBER, T.ACCOUNT, " +
                   "IV.GOODS, I.DIVISION, IV.CONVERSION, I.QUANTITY, I.FREE, CASE WHEN I.AMDPOSTED = 'Y' THEN I.AMOUNT ELSE 0 END AS AMOUNT, CASE WHEN I.AMDPOSTED = 'Y' THEN I.DELTAVALUE ELSE 0 END AS DELTAVALUE, " +
                   "CASE WHEN I.AMDPOSTED = 'Y' THEN I.DPOSTED ELSE 0 END AS DPOSTED, CASE WHEN I.TAXPOSTED = 'Y' THEN I.TAXABLE ELSE 0 END AS TAXABLE, I.TAXPOSTED, I.MAINTAX, CASE WHEN I.AMDPOSTED = 'Y' " +
                   "OR I.TAXPOSTED = 'Y' THEN I.NET ELSE 0 END AS NET, I.ACCOUNT AS LACCOUNT FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID " +
                   "INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID WHERE T.DATE >= @BEGIN AND T.DATE <= @END AND I.GOODS = @GOODS  " +
                   "AND ONEX.ITFILTER(@GOODS, @BATCH, @LOCATION, @DOCUMENT, @TYPE, @ACCOUNT, @BEGIN, @END, @SUPPLYTYPE, @STATE, @REGISTERED, @COMPOSIT, @ZERORATE, @EXEMPT, @RCM, " +
                   "IV.GOODS, IV.BATCH, IV.LOCATION, T.DOCUMENT, T.TYPE, T.ACCOUNT, T.DATE, T.BALANCE, T.SUPPLYTYPE, T.STATE, T.REGISTERED, T.COMPOSIT, T.ZERORATE, T.EXEMPT, T.RCM) = 'Y';";
        }

        /// <summary>
        /// Returns an inline function listing the stock-affecting lines of one inventory record
        /// within an inclusive date range. It uses TYPE 'R', BALANCE 'Y' and NOSTOCK 'N'. The outer
        /// join keeps lines without an account, showing '' as the name.
        /// </summary>
        public static string GetITransactions()
        {
            return "CREATE FUNCTION ONEX.GETITRANSACTIONS (@INVENTORY INT, @BEGIN DATETIME, @END DATETIME) RETURNS TABLE AS RETURN " +
                   "SELECT T.ID AS TRANS, T.DOCUMENT, T.DATE, T.NUMBER, ISNULL(A.NAME, '') AS NAME, I.QUANTITY, I.AMOUNT, I.DELTAVALUE, I.DPOSTED, T.GOODSINOUT " +
                   "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID LEFT OUTER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID " +
                   "WHERE I.INVENTORY = @INVENTORY AND T.DATE >= @BEGIN AND T.DATE <= @END AND T.TYPE = 'R' AND T.BALANCE = 'Y' AND I.NOSTOCK = 'N';";
        }

        public static string AccountGroupChildren()
        {
            return "CREATE FUNCTION ONEX.ACCOUNTGROUPCHILDREN (@ID INT) RETURNS TABLE AS RETURN " +
                    "WITH CTE(ID, NAME, PARENT, LEVEL) AS " +
                    "(SELECT ID, NAME, PARENT, 1 AS LEVEL FROM ONEX.ACCOUNTGROUP WHERE PARENT = @ID " +
                    "UNION ALL SELECT C.ID, C.NAME, C.PARENT, P.LEVEL + 1 FROM ONEX.ACCOUNTGROUP AS C INNER JOIN CTE AS P " +
                    "ON C.PARENT = P.ID) SELECT ID, NAME, PARENT, LEVEL FROM CTE; ";
        }

        /// <summary>
        /// The same downward walk over the ACCOUNTSGROUP hierarchy. ISACCOUNTINGROUP and
        /// SETASGREPORT depend on its ID column.
        /// </summary>
        public static string AccountSGroupChildren()
        {
            return "CREATE FUNCTION ONEX.ACCOUNTSGROUPCHILDREN (@ID INT) RETURNS TABLE AS RETURN " +
                    "WITH CTE(ID, NAME, PARENT, LEVEL) AS " +
                    "(SELECT ID, NAME, PARENT, 1 AS LEVEL FROM ONEX.ACCOUNTSGROUP WHERE PARENT = @ID " +
                    "UNION ALL SELECT C.ID, C.NAME, C.PARENT, P.LEVEL + 1 FROM ONEX.ACCOUNTSGROUP AS C INNER JOIN CTE AS P " +
                    "ON C.PARENT = P.ID) SELECT ID, NAME, PARENT, LEVEL FROM CTE; ";
        }

        /// <summary>
        /// Returns a procedure that copies REPORT and REPORTSIDE from every TOPMOST group in
        /// ACCOUNTGROUP to all of its descendants. Topmost groups are numbered by ID into a
        /// temporary table and visited one per loop pass, and the table is removed when the
        /// procedure ends. Example: a topmost group with REPORT 'B' forces 'B' on every group found
        /// below it.
        /// </summary>
        public static string SetAGReport()
        {
            return "CREATE PROCEDURE ONEX.SETAGREPORT AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
                    "DECLARE @ID INT; " +
                    "DECLARE @REPORT CHAR(1); " +
                    "DECLARE @REPORTSIDE CHAR(1); " +
                    "DECLARE @COUNT INT; " +
                    "DECLARE @COUNTER INT; " +
                    "SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, ID, REPORT, REPORTSIDE INTO #GROUP FROM ONEX.ACCOUNTGROUP AS A WHERE A.TOPMOST = 'Y'; " +
                    "SELECT @COUNT = COUNT(*) FROM #GROUP; " +
                    "IF @COUNT > 0 BEGIN " +
                    "  SET @COUNTER = 0; " +
                    "  WHILE @COUNTER < @COUNT " +
                    "  BEGIN " +
                    "    SET @COUNTER = @COUNTER + 1; " +
                    "    SELECT @ID = ID, @REPORT = REPORT, @REPORTSIDE = REPORTSIDE FROM #GROUP WHERE SNO = @COUNTER; " +
                    "    UPDATE ONEX.ACCOUNTGROUP SET REPORT = @REPORT, REPORTSIDE = @REPORTSIDE FROM ONEX.ACCOUNTGROUP AS A WHERE " +
                    "    A.ID IN (SELECT ID FROM ONEX.ACCOUNTGROUPCHILDREN(@ID)); " +
                    "  END; " +
                    "END; " +
                    "RETURN;";
        }

        /// <summary>
        /// The same propagation as SETAGREPORT, run over the ACCOUNTSGROUP hierarchy and
        /// ACCOUNTSGROUPCHILDREN.
        /// </summary>
        public static string SetASGReport()
        {
            return "CREATE PROCEDURE ONEX.SETASGREPORT AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
                    "DECLARE @ID INT; " +
                    "DECLARE @REPORT CHAR(1); " +
                    "DECLARE @REPORTSIDE CHAR(1); " +
                    "DECLARE @COUNT INT; " +
                    "DECLARE @COUNTER INT; " +
                    "SELECT ROW_NUMBER() OVER(ORDER BY ID) AS SNO, ID, REPORT, REPORTSIDE INTO #GROUP FROM ONEX.ACCOUNTSGROUP AS A WHERE A.TOPMOST = 'Y'; " +
                    "SELECT @COUNT = COUNT(*) FROM #GROUP; " +
                    "IF @COUNT > 0 BEGIN " +
                    "  SET @COUNTER = 0; " +
                    "  WHILE @COUNTER < @COUNT " +
                    "  BEGIN " +
                    "    SET @COUNTER = @COUNTER + 1; " +
                    "    SELECT @ID = ID, @REPORT = REPORT, @REPORTSIDE = REPORTSIDE FROM #GROUP WHERE SNO = @COUNTER; " +
                    "    UPDATE ONEX.ACCOUNTSGROUP SET REPORT = @REPORT, REPORTSIDE = @REPORTSIDE FROM ONEX.ACCOUNTSGROUP AS A WHERE " +
                    "    A.ID IN (SELECT ID FROM ONEX.ACCOUNTSGROUPCHILDREN(@ID)); " +
                    "  END; " +
                    "END; " +
                    "RETURN;";
        }

        /// <summary>
        /// Returns an inline function listing the ancestors of a goods group. LEVEL 1 is the direct
        /// parent, and the walk stops at a PARENT of 0. Example: group 12 under 5 under 2 under 0
        /// yields (5, 1) and (2, 2); a top-level group yields nothing.
        /// </summary>
        public static string GoodsGroupParents()
        {
            return "CREATE FUNCTION ONEX.GOODSGROUPPARENTS (@ID INT) RETURNS TABLE AS RETURN WITH CTE(ID, LEVEL) AS " +
                   "(SELECT PARENT, 1 FROM ONEX.GOODSGROUP WHERE PARENT != 0 AND ID = @ID UNION ALL " +
                   "SELECT P.PARENT, C.LEVEL + 1 FROM ONEX.GOODSGROUP AS P INNER JOIN CTE AS C ON P.ID = C.ID WHERE P.PARENT != 0) " +
                   "SELECT * FROM CTE; ";
        }

        public static string GetTopGoodsGroup()
        {
            // Example: root 2 and group 12, whose parent is 5 and whose grandparent is 2. The
            // parent 5 is not 2, so the second branch runs. The children of 2 include 5, and the
            // ancestors of 12 are 5 and 2, so the join returns 5. The final COALESCE keeps −1 when
            // the join assigns nothing.
            return "CREATE FUNCTION ONEX.GETTOPGOODSGROUP (@ROOT INT, @GOODSGROUP INT) " +
                   "RETURNS INT " +
                   "AS " +
                   "BEGIN " +
                   "DECLARE @ID INT = -1; " +
                   "SELECT @ID = PARENT FROM ONEX.GOODSGROUP WHERE ID = @GOODSGROUP; " +
                   "IF @ID = @ROOT " +
                   "BEGIN " +
                   "	SET @ID = @GOODSGROUP; " +
                   "END " +
                   "ELSE " +
                   "BEGIN " +
                   "  SET @ID = -1; " +
                   "  IF @GOODSGROUP = @ROOT " +
                   "  BEGIN " +
                   "    SET @ID = 0; " +
                   "  END " +
                   "  ELSE " +
                   "  BEGIN " +
                   "    SELECT @ID = I.ID FROM " +
                   "    (SELECT ID FROM ONEX.GOODSGROUP WHERE PARENT = @ROOT) AS I " +
                   "    INNER JOIN " +
                   "    (SELECT ID FROM ONEX.GOODSGROUPPARENTS(@GOODSGROUP)) AS C " +
                   "    ON I.ID = C.ID; " +
                   "  END; " +
                   "END; " +
                   "SET @ID = COALESCE(@ID, -1); " +
                   "RETURN @ID; " +
                   "END;";
        }

        public static string DocumentChildren()
        {
            return "CREATE FUNCTION ONEX.DOCUMENTCHILDREN (@HID INT, @LID INT) RETURNS TABLE AS RETURN WITH CTEH AS " +
                   "(SELECT ID, LID, PID, DOCUMENT FROM ONEX.TRANS WHERE HID = @HID AND TYPE = 'R'), CTE(ID, LID, PID, DOCUMENT, LEVEL) AS " +
                   "(SELECT ID, LID, PID, DOCUMENT, 1 AS LEVEL FROM CTEH WHERE PID = @LID " +
                   "UNION ALL SELECT C.ID, C.LID, C.PID, C.DOCUMENT, P.LEVEL + 1 FROM CTEH AS C INNER JOIN CTE AS P ON C.PID = P.LID) SELECT * FROM CTE; ";
        }

        public static string DocumentParents()
        {
            return "CREATE FUNCTION ONEX.DOCUMENTPARENTS (@HID INT, @PID INT) RETURNS TABLE AS RETURN WITH CTEH AS " +
                   "(SELECT ID, LID, PID, DOCUMENT FROM ONEX.TRANS WHERE HID = @HID AND TYPE = 'R'), CTE(ID, LID, PID, DOCUMENT, LEVEL) AS " +
                   "(SELECT ID, LID, PID, DOCUMENT, 1 AS LEVEL FROM CTEH WHERE LID = @PID " +
                   "UNION ALL SELECT P.ID, P.LID, P.PID, P.DOCUMENT, C.LEVEL + 1 FROM CTEH AS P INNER JOIN CTE AS C ON P.LID = C.PID) SELECT * FROM CTE; ";
        }

        public static string DocumentTree()
        {
            return "CREATE FUNCTION ONEX.DOCUMENTTREE (@ID INT) RETURNS @TREE TABLE(TYPE CHAR(1), LEVEL INT, ID INT, " +
                   "LID INT, PID INT, DOCUMENT INT, DATE DATETIME, NUMBER VARCHAR(20)) AS " +
                   "BEGIN DECLARE @HID INT; DECLARE	@LID INT; DECLARE @PID INT; " +
                   "SELECT @HID = HID, @LID = LID, @PID = PID FROM ONEX.TRANS WHERE ID = @ID; " +
                   "INSERT INTO @TREE (TYPE, LEVEL, ID, LID, PID, DOCUMENT, DATE, NUMBER) SELECT 'P' AS TYPE, P.LEVEL, T.ID, T.LID, T.PID, T.DOCUMENT, T.DATE, T.NUMBER " +
                   "FROM ONEX.DOCUMENTPARENTS(@HID, @PID) AS P INNER JOIN ONEX.TRANS AS T ON P.ID = T.ID; " +
                   "INSERT INTO @TREE (TYPE, LEVEL, ID, LID, PID, DOCUMENT, DATE, NUMBER) SELECT 'A' AS TYPE, 0, ID, LID, PID, DOCUMENT, DATE, NUMBER FROM ONEX.TRANS WHERE ID = @ID; " +
                   "INSERT INTO @TREE (TYPE, LEVEL, ID, LID, PID, DOCUMENT, DATE, NUMBER) SELECT 'C' AS TYPE, C.LEVEL, T.ID, T.LID, T.PID, T.DOCUMENT, T.DATE, T.NUMBER " +
                   "FROM ONEX.DOCUMENTCHILDREN(@HID, @LID) AS C INNER JOIN " +
                   "ONEX.TRANS AS T ON C.ID = T.ID; " +
                   "RETURN; END; ";
        }

        /// <summary>
        /// Returns a scalar function giving the location name of an inventory record, with '' for a
        /// missing record, a location of 0 or less, or a missing name.
        /// </summary>
        public static string GetInventoryLocation()
        {
            return "CREATE FUNCTION ONEX.GETINVENTORYLOCATION (@ID INT) RETURNS VARCHAR(100) " +
                   "AS " +
                   "BEGIN " +
                   "DECLARE @LOCATION INT; " +
                   "DECLARE @NAME VARCHAR(100) = ''; " +
                   "SELECT @LOCATION = LOCATION FROM ONEX.INVENTORY WHERE ID = @ID; " +
                   "SET @LOCATION = COALESCE(@LOCATION, 0); " +
                   "IF @LOCATION > 0 " +
                   "BEGIN " +
                   "  SELECT @NAME = NAME FROM ONEX.LOCATION WHERE ID = @LOCATION; " +
                   "  SET @NAME = COALESCE(@NAME, ''); " +
                   "END; " +
                   "RETURN @NAME; " +
                   "END;";
        }

        public static string GetSchemeBegin()
        {
            return "CREATE FUNCTION ONEX.GETSCHEMEBEGIN (@GOODS INT, @GOODSGROUP INT, @STATE INT) RETURNS DATETIME " +
                   "AS " +
                   "BEGIN " +
                   "DECLARE @DATE DATETIME; " +
                   "IF @GOODS > 0  " +
                   "BEGIN  " +
                   "SELECT @DATE = BEGINDATE FROM ONEX.SCHEME WHERE GOODS = @GOODS AND STATE = @STATE; " +
                   "END  " +
                   "ELSE  " +
                   "BEGIN   " +
                   "SELECT @DATE = BEGINDATE FROM ONEX.SCHEME WHERE GOODSGROUP = @GOODSGROUP AND STATE = @STATE;   " +
                   "END; " +
                   "RETURN @DATE;  " +
                   "END;";
        }

        /// <summary>
        /// Same lookup as GETSCHEMEBEGIN, returning ENDDATE instead.
        /// </summary>
        public static string GetSchemeEnd()
        {
            return "CREATE FUNCTION ONEX.GETSCHEMEEND (@GOODS INT, @GOODSGROUP INT, @STATE INT) RETURNS DATETIME " +
                   "AS " +
                   "BEGIN " +
                   "DECLARE @DATE DATETIME; " +
                   "IF @GOODS > 0  " +
                   "BEGIN  " +
                   "SELECT @DATE = ENDDATE FROM ONEX.SCHEME WHERE GOODS = @GOODS AND STATE = @STATE; " +
                   "END  " +
                   "ELSE  " +
                   "BEGIN   " +
                   "SELECT @DATE = ENDDATE FROM ONEX.SCHEME WHERE GOODSGROUP = @GOODSGROUP AND STATE = @STATE;   " +
                   "END; " +
                   "RETURN @DATE;  " +
                   "END;";
        }

        public static string TransParents()
        {
            return "CREATE FUNCTION ONEX.TRANSPARENTS (@TRANS INT) RETURNS TABLE AS RETURN WITH " +
                   "CTE(HID, LID, PID, DOCUMENT) AS (SELECT HID, LID, PID, DOCUMENT FROM ONEX.TRANS WHERE ID = @TRANS UNION ALL " +
                   "SELECT P.HID, P.LID, P.PID, P.DOCUMENT FROM ONEX.TRANS AS P INNER JOIN CTE AS C ON P.HID = C.HID " +
                   "AND P.LID = C.PID WHERE P.TYPE = 'R') SELECT * FROM CTE; ";
        }

        public static string PaymentBalance()
        {
            return "CREATE FUNCTION ONEX.PAYMENTBALANCE (@PAYMENT INT, @BILL INT) RETURNS DECIMAL(18,4) " +
                    "AS " +
                    "BEGIN " +
                    "DECLARE @AMOUNT DECIMAL(18,4); " +
                    "SELECT @AMOUNT = SUM(AMOUNT) FROM ONEX.BILL WHERE PAYMENT = @PAYMENT AND BILL != @BILL; " +
                    "SET @AMOUNT = COALESCE(@AMOUNT, 0); " +
                    "SELECT @AMOUNT = @AMOUNT + PRIORPERIOD FROM ONEX.TRANS WHERE ID = @PAYMENT; " +
                    "SET @AMOUNT = COALESCE(@AMOUNT, 0); " +
                    "RETURN @AMOUNT; " +
                    "END;";
        }

        /// <summary>
        /// Returns an inline function listing payments allocated to a bill on the same account.
        /// ALLOCATION is the amount assigned to this bill, and BALANCE is what PAYMENTBALANCE
        /// reports as used elsewhere.
        /// </summary>
        public static string GetPayments()
        {
            return "CREATE FUNCTION ONEX.GETPAYMENTS (@ACCOUNT INT, @BILL INT) RETURNS TABLE AS RETURN SELECT T.ID, T.DATE, T.NUMBER, D.NAME, T.AMOUNT, ONEX.PAYMENTBALANCE(T.ID, @BILL) AS BALANCE, B.AMOUNT AS ALLOCATION " +
                   "FROM ONEX.BILL AS B INNER JOIN ONEX.TRANS AS T ON B.PAYMENT = T.ID INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                   "WHERE B.BILL = @BILL AND T.TYPE = 'R' AND D.BALANCE = 'Y' AND T.ACCOUNT = @ACCOUNT; ";
        }

        public static string BillBalance()
        {
            return "CREATE FUNCTION ONEX.BILLBALANCE (@BILL INT, @PAYMENT INT) RETURNS DECIMAL(18,4) " +
                    "AS " +
                    "BEGIN " +
                    "DECLARE @AMOUNT DECIMAL(18,4); " +
                    "SELECT @AMOUNT = SUM(AMOUNT) FROM ONEX.BILL WHERE BILL = @BILL AND PAYMENT != @PAYMENT; " +
                    "SET @AMOUNT = COALESCE(@AMOUNT, 0); " +
                    "SELECT @AMOUNT = @AMOUNT + PRIORPERIOD FROM ONEX.TRANS WHERE ID = @BILL; " +
                    "SET @AMOUNT = COALESCE(@AMOUNT, 0); " +
                    "RETURN @AMOUNT; " +
                    "END;";
        }

        /// <summary>
        /// Returns an inline function listing bills allocated to a payment on the same account.
        /// ALLOCATION is the amount assigned from this payment, and BALANCE comes from BILLBALANCE.
        /// </summary>
        public static string GetBills()
        {
            return "CREATE FUNCTION ONEX.GETBILLS (@ACCOUNT INT, @PAYMENT INT) RETURNS TABLE AS RETURN SELECT T.ID, T.DATE, T.CREDITPERIOD, T.NUMBER, D.NAME, T.AMOUNT, ONEX.BILLBALANCE(T.ID, @PAYMENT) AS BALANCE, B.AMOUNT AS ALLOCATION " +
                   "FROM ONEX.BILL AS B INNER JOIN ONEX.TRANS AS T ON B.BILL = T.ID INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID " +
                   "WHERE B.PAYMENT = @PAYMENT AND T.TYPE = 'R' AND D.BALANCE = 'Y' AND T.ACCOUNT = @ACCOUNT; ";
        }

        public static string GetAccountBal()
        {
            // AOBAL opening amounts count when REPORT is 'B' or in the first year. AYBAL totals of
            // earlier years count only when REPORT is 'B'. ADBAL always counts from the year start
            // up to @DATE, or to the day before when @TYPE is 'O'. Example, second year: opening
            // debit 1,000, earlier years +300/−200 and this year −150 give 950 when REPORT is 'B',
            // but −150 for any other REPORT.
            return "CREATE FUNCTION ONEX.GETACCOUNTBAL (@ACCOUNT INT, @DATE DATETIME, @TYPE CHAR(1), @GROUPING CHAR(1)) RETURNS DECIMAL(18,4) " +
                    "AS BEGIN DECLARE @FINYEAR INT;DECLARE @STARTDATE DATETIME; DECLARE @FIRSTYEAR CHAR(1) = 'Y'; " +
                    "DECLARE @GROUP INT; DECLARE @REPORT CHAR(1); DECLARE @DEBIT DECIMAL(18,4) = 0; DECLARE @CREDIT DECIMAL(18,4) = 0; " +
                    "DECLARE @DTEMP DECIMAL(18,4) = 0; DECLARE @CTEMP DECIMAL(18,4) = 0; DECLARE @BALANCE DECIMAL(18,4); " +
                    "SELECT @FINYEAR = ID, @STARTDATE = STARTDATE FROM ONEX.FINYEAR AS F WHERE @DATE >= F.STARTDATE AND @DATE <= F.ENDDATE; " +
                    "IF EXISTS (SELECT ID FROM ONEX.FINYEAR WHERE ID < @FINYEAR) BEGIN SET @FIRSTYEAR = 'N'; END; " +
                    "SELECT @GROUP = CASE WHEN @GROUPING = 'B' THEN ACCOUNTGROUP ELSE ACCOUNTSGROUP END FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT; " +
                    "IF @GROUPING = 'B' " +
                    "BEGIN SELECT @REPORT = REPORT FROM ONEX.ACCOUNTGROUP WHERE ID = @GROUP; END " +
                    "ELSE BEGIN SELECT @REPORT = REPORT FROM ONEX.ACCOUNTSGROUP WHERE ID = @GROUP; END; " +
                    "IF @REPORT = 'B' OR @FIRSTYEAR = 'Y' " +
                    "BEGIN SELECT @DTEMP = SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END), @CTEMP = SUM(CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END) " +
                    "FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT; SET @DEBIT = @DEBIT + COALESCE(@DTEMP, 0); " +
                    "SET @CREDIT = @CREDIT + COALESCE(@CTEMP, 0); END; " +
                    "IF @REPORT = 'B' " +
                    "BEGIN SET @DTEMP = 0; SET @CTEMP = 0; " +
                    "SELECT @DTEMP = SUM(DEBIT), @CTEMP = SUM(CREDIT) " +
                    "FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR < @FINYEAR; " +
                    "SET @DEBIT = @DEBIT + COALESCE(@DTEMP, 0); SET @CREDIT = @CREDIT + COALESCE(@CTEMP, 0); END; " +
                    "IF @TYPE = 'O' BEGIN SET @DATE = DATEADD(day, -1, @DATE); END; " +
                    "SET @DTEMP = 0; SET @CTEMP = 0; " +
                    "SELECT @DTEMP = SUM(DEBIT), @CTEMP = SUM(CREDIT) " +
                    "FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE >= @STARTDATE AND DATE <= @DATE; " +
                    "SET @DEBIT = @DEBIT + COALESCE(@DTEMP, 0); SET @CREDIT = @CREDIT + COALESCE(@CTEMP, 0); " +
                    "SET @BALANCE = @DEBIT - @CREDIT; " +
                    "RETURN @BALANCE; " +
                    "END;";
        }

        public static string DailyAccount()
        {
            return "CREATE FUNCTION ONEX.DAILYACCOUNT(@ACCOUNT INT, @FINYEAR INT) RETURNS @R TABLE(DATE DATETIME, DEBIT DECIMAL(18,4), CREDIT DECIMAL(18,4)) " +
                    "AS BEGIN DECLARE @STARTDATE DATETIME; DECLARE @ENDDATE DATETIME; SELECT @STARTDATE = STARTDATE, @ENDDATE = ENDDATE " +
                    "FROM ONEX.FINYEAR WHERE ID = @FINYEAR; INSERT INTO @R(DATE, DEBIT, CREDIT) SELECT DATE, DEBIT, CREDIT FROM ONEX.ADBAL WHERE " +
                    "ACCOUNT = @ACCOUNT AND DATE >= @STARTDATE AND DATE <= @ENDDATE; RETURN; END; ";
        }

        /// <summary>
        /// Returns a procedure that saves interface settings as rows of ONEX.SETTING, all inside
        /// one serializable transaction opened after ONEX.VALIDATESESSION is run.
        /// </summary>
        public static string SaveFeatures()
        {
            // Each of the first nine updates throws 'Invalid Settings !' when its PROPERTY row is
            // missing. POSFontSize and POSRows are first inserted with defaults 14 and 6 when
            // absent and then overwritten, so they never throw. With XACT_ABORT on, any error
            // reaches the CATCH, which rolls back when a transaction is open and rethrows the
            // original error.
            return "CREATE PROCEDURE ONEX.SAVEFEATURES (@OPERATOR INT, @SESSION INT, @GRIDFONTFAMILY VARCHAR(100), @GRIDFONTSIZE DECIMAL(18,4), " +
                   "@GRIDROWS INT, @GRIDHIGHLIGHTCOLOR VARCHAR(100), @GRIDODDROWS CHAR(1), @GRIDCOLOR VARCHAR(100), " +
                   "@WINDOWFONTFAMILY VARCHAR(100), @WINDOWFONTSIZE DECIMAL (18,4), @TITLEBAR CHAR(1), " +
                   "@POSFONTSIZE DECIMAL(18,4), @POSROWS INT) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
                   "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200) = 'Invalid Settings !'; " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
                   "BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   "UPDATE ONEX.SETTING SET STRINGVALUE = @GRIDFONTFAMILY WHERE PROPERTY = 'GridFontFamily'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.SETTING SET DECIMALVALUE = @GRIDFONTSIZE WHERE PROPERTY = 'GridFontSize'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.SETTING SET INTEGERVALUE = @GRIDROWS WHERE PROPERTY = 'GridRows'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.SETTING SET STRINGVALUE = @GRIDHIGHLIGHTCOLOR WHERE PROPERTY = 'GridRowBackground'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.SETTING SET BOOLEANVALUE = @GRIDODDROWS WHERE PROPERTY = 'GridOddRows'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.SETTING SET STRINGVALUE = @GRIDCOLOR WHERE PROPERTY = 'GridColor'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.SETTING SET STRINGVALUE = @WINDOWFONTFAMILY WHERE PROPERTY = 'FontFamily'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.SETTING SET DECIMALVALUE = @WINDOWFONTSIZE WHERE PROPERTY = 'FontSize'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.SETTING SET BOOLEANVALUE = @TITLEBAR WHERE PROPERTY = 'ShowWindowTitleBar'; " +
                   "IF @@ROWCOUNT = 0 BEGIN THROW @ENO, @ERROR, 51; END; " +
                   "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'POSFontSize') " +
                   "BEGIN INSERT INTO ONEX.SETTING (PROPERTY, TYPE, DECIMALVALUE) VALUES ('POSFontSize','M',14); END; " +
                   "UPDATE ONEX.SETTING SET DECIMALVALUE = @POSFONTSIZE WHERE PROPERTY = 'POSFontSize'; " +
                   "IF NOT EXISTS (SELECT CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'POSRows') " +
                   "BEGIN INSERT INTO ONEX.SETTING (PROPERTY, TYPE, INTEGERVALUE) VALUES ('POSRows','I', 6); END; " +
                   "UPDATE ONEX.SETTING SET INTEGERVALUE = @POSROWS WHERE PROPERTY = 'POSRows'; " +
                   "COMMIT TRANSACTION; END TRY BEGIN CATCH " +
                   "IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN; ";
        }

        public static string SaveImage()
        {
            return "CREATE PROCEDURE ONEX.SAVEIMAGE (@OPERATOR INT, @SESSION INT, @NAME VARCHAR(30), @DATA VARBINARY(MAX), @NID INT OUTPUT) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); " +
                   "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY BEGIN TRANSACTION; " +
                   "EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   "SELECT ID FROM ONEX.IMAGE WHERE NAME = @NAME; " +
                   "IF @@ROWCOUNT > 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; " +
                   "THROW @ENO, @ERROR, 51; END; " +
                   "INSERT INTO ONEX.IMAGE (NAME, DATA) OUTPUT INSERTED.ID INTO @T VALUES (@NAME, @DATA); " +
                   "SELECT @NID = ID FROM @T; " +
                   "COMMIT TRANSACTION; END TRY " +
                   "BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN; ";
        }

        /// <summary>
        /// Returns a procedure that deletes an image by name after validating the session. When no
        /// row is deleted it throws '… does not exist', and the transaction is rolled back.
        /// </summary>
        public static string RemoveImage()
        {
            return "CREATE PROCEDURE ONEX.REMOVEIMAGE (@OPERATOR INT, @SESSION INT, @NAME VARCHAR(30)) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; " +
                    "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                    "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
                    "BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                    "DELETE FROM ONEX.IMAGE WHERE NAME = @NAME; " +
                    "IF @@ROWCOUNT = 0 BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'does not exist !'; " +
                    "THROW @ENO, @ERROR, 51; END; " +
                    "COMMIT TRANSACTION; END TRY " +
                   "BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN; ";
        }

        public static string NewEditPrinterCode()
        {
            // An edit whose @ID matches no row throws after the uniqueness check. Both paths share
            // one transaction, so a throw from either one leaves PRINTERCODE unchanged.
            return "CREATE PROCEDURE ONEX.NEWEDITPRINTERCODE (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(30), " +
                   "@CONTROLCODE VARCHAR(100), @DESCRIPTION VARCHAR(50), @NID INT OUTPUT) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); " +
                   "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
                   "BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   "IF @ID = 0 BEGIN SELECT ID FROM ONEX.PRINTERCODE WHERE NAME = @NAME; IF @@ROWCOUNT > 0 " +
                   "BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; " +
                   "INSERT INTO ONEX.PRINTERCODE (NAME, CONTROLCODE, DESCRIPTION) OUTPUT INSERTED.ID INTO @T VALUES " +
                   "(@NAME, @CONTROLCODE, @DESCRIPTION); SELECT @NID = ID FROM @T; END; " +
                   "ELSE BEGIN SELECT ID FROM ONEX.PRINTERCODE WHERE NAME = @NAME AND ID != @ID; IF @@ROWCOUNT > 0 " +
                   "BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.PRINTERCODE SET NAME = @NAME, CONTROLCODE = @CONTROLCODE, DESCRIPTION = @DESCRIPTION WHERE ID = @ID; " +
                   "IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Print Control Code' + CHAR(13) + CHAR(10) + 'is not available now !'; " +
                   "THROW @ENO, @ERROR, 51; END; END; " +
                   "COMMIT TRANSACTION; END TRY " +
                   "BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN; ";
        }

        public static string NewPrintForm()
        {
            return "CREATE PROCEDURE ONEX.NEWPRINTFORM (@OPERATOR INT, @SESSION INT, @NAME VARCHAR(100), @REPORT CHAR(1), @DOCUMENT INT, @TYPE CHAR(1), @NID INT OUTPUT) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @T TABLE (ID INT); " +
                   "DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); SET @NID = 0; " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
                   "BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   "INSERT INTO ONEX.PRINTFORM (NAME, REPORT, DOCUMENT, TYPE) OUTPUT INSERTED.ID INTO @T " +
                   "VALUES (@NAME, @REPORT, @DOCUMENT, @TYPE); " +
                   "SELECT @NID = ID FROM @T; COMMIT TRANSACTION; END TRY " +
                   "BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN; ";
        }

        public static string DeletePrintForm()
        {
            return "CREATE PROCEDURE ONEX.DELETEPRINTFORM (@OPERATOR INT, @SESSION INT, @ID INT) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @NAME VARCHAR(100); DECLARE @MESSAGE VARCHAR(200); " +
                   "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
                   "BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   "SELECT @NAME = NAME FROM ONEX.PRINTFORM WHERE ID = @ID; IF @@ROWCOUNT = 0 " +
                   "BEGIN SET @ERROR = 'Print Form is not available now !'; THROW @ENO, @ERROR, 51; END; " +
                   "DELETE FROM ONEX.PRINTFORM WHERE ID = @ID; " +
                   "UPDATE ONEX.SUBDOCUMENT SET PRINTFORM = 0 FROM ONEX.SUBDOCUMENT WHERE PRINTFORM NOT IN (SELECT ID FROM ONEX.PRINTFORM); " +
                   "UPDATE ONEX.TRANS SET PRINTFORM = 0 FROM ONEX.TRANS WHERE PRINTFORM NOT IN (SELECT ID FROM ONEX.PRINTFORM); " +
                   "SET @MESSAGE = 'Deleted Print Form : ' + @NAME; EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "COMMIT TRANSACTION; END TRY " +
                   "BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN;";
        }

        public static string SavePrintFormText()
        {
            return "CREATE PROCEDURE ONEX.SAVEPRINTFORMTEXT (@OPERATOR INT, @SESSION INT, @ID INT, @NAME VARCHAR(100), @FORMTEXT NVARCHAR(MAX)) " +
                   "AS SET NOCOUNT ON; SET XACT_ABORT ON; DECLARE @ENO INT = 99999; DECLARE @ERROR VARCHAR(200); " +
                   "DECLARE @MESSAGE VARCHAR(200); SET TRANSACTION ISOLATION LEVEL SERIALIZABLE; BEGIN TRY " +
                   "BEGIN TRANSACTION; EXEC ONEX.VALIDATESESSION @OPERATOR, @SESSION; " +
                   "SELECT ID FROM ONEX.PRINTFORM WHERE NAME = @NAME AND ID != @ID; IF @@ROWCOUNT > 0 " +
                   "BEGIN SET @ERROR = @NAME + CHAR(13) + CHAR(10) + 'already exists !'; THROW @ENO, @ERROR, 51; END; " +
                   "UPDATE ONEX.PRINTFORM SET NAME = @NAME, FORMTEXT = @FORMTEXT WHERE ID = @ID; " +
                   "IF @@ROWCOUNT = 0 BEGIN SET @ERROR = 'Print Form is not available now !'; " +
                   "THROW @ENO, @ERROR, 51; END; SET @MESSAGE = 'Modified Print Form : ' + @NAME; " +
                   "EXEC ONEX.LOGMESSAGE @OPERATOR, @SESSION, @MESSAGE; " +
                   "COMMIT TRANSACTION; END TRY " +
                   "BEGIN CATCH IF @@TRANCOUNT > 0 BEGIN ROLLBACK TRANSACTION; END; THROW; END CATCH; RETURN; ";
        }

        public static string GetPartyBal()
        {
            return "CREATE FUNCTION ONEX.GETPARTYBAL (@ACCOUNT INT, @DATE DATETIME) RETURNS DECIMAL(18,4) " +
                    "AS BEGIN DECLARE @FINYEAR INT; " +
                    "DECLARE @STARTDATE DATETIME; DECLARE @DEBIT DECIMAL(18,4) = 0; DECLARE @CREDIT DECIMAL(18,4) = 0; " +
                    "DECLARE @DTEMP DECIMAL(18,4) = 0; DECLARE @CTEMP DECIMAL(18,4) = 0; DECLARE @BALANCE DECIMAL(18,4); " +
                    "SELECT @FINYEAR = ID, @STARTDATE = STARTDATE FROM ONEX.FINYEAR AS F WHERE @DATE >= F.STARTDATE AND @DATE <= F.ENDDATE; " +
                    "SELECT @DTEMP = SUM(CASE WHEN SIDE = 'D' THEN AMOUNT ELSE 0 END), @CTEMP = SUM(CASE WHEN SIDE = 'C' THEN AMOUNT ELSE 0 END) " +
                    "FROM ONEX.AOBAL WHERE ACCOUNT = @ACCOUNT; " +
                    "SET @DEBIT = @DEBIT + COALESCE(@DTEMP, 0); SET @CREDIT = @CREDIT + COALESCE(@CTEMP, 0); " +
                    "SET @DTEMP = 0; SET @CTEMP = 0; " +
                    "SELECT @DTEMP = SUM(DEBIT), @CTEMP = SUM(CREDIT) " +
                    "FROM ONEX.AYBAL WHERE ACCOUNT = @ACCOUNT AND FINYEAR < @FINYEAR; " +
                    "SET @DEBIT = @DEBIT + COALESCE(@DTEMP, 0); SET @CREDIT = @CREDIT + COALESCE(@CTEMP, 0); " +
                    "SET @DTEMP = 0; SET @CTEMP = 0; " +
                    "SELECT @DTEMP = SUM(DEBIT), @CTEMP = SUM(CREDIT) " +
                    "FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE >= @STARTDATE AND DATE <= @DATE; " +
                    "SET @DEBIT = @DEBIT + COALESCE(@DTEMP, 0); SET @CREDIT = @CREDIT + COALESCE(@CTEMP, 0); " +
                    "SET @BALANCE = @DEBIT - @CREDIT; RETURN @BALANCE; END;";
        }
    }
}
