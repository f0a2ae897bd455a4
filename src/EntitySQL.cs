/*
 * Installs and removes a set of SQL Server objects in the ONEX schema: scalar functions,
 * table-valued functions and one stored procedure. Together they look up names, flags, prices,
 * stock quantities and document numbers. Each script method only builds and returns a CREATE
 * statement as a string. CreateEntitySQLAsync puts those strings one by one into the caller's
 * SqlCommand and executes them, and RemoveEntitySQLAsync does the same with drop statements built
 * by CommonSQL. The caller owns the command, its connection and any transaction, and every
 * statement reuses them. Functions that call other ONEX functions are created after the ones they
 * call, and existing objects must be dropped before the create pass can run again, since CREATE
 * fails on an existing name.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;

namespace Dorleno
{
    /// <summary>
    /// Holds no state: the script getters touch no database, so they can be called in any order and
    /// any number of times; only the two async methods execute anything.
    /// </summary>
    public static class EntitySQL
    {
        /// <summary>
        /// Runs the CREATE scripts in a fixed order on the caller's command, with one
        /// ExecuteNonQueryAsync per script, because SQL Server requires CREATE FUNCTION and CREATE
        /// PROCEDURE to be the only statement in their batch. The command needs an open connection
        /// before the call. If any statement fails, the exception propagates and the remaining
        /// scripts never run, leaving only the objects created so far. The method returns true only
        /// when the last script has run.
        /// </summary>
        public static async Task<bool> CreateEntitySQLAsync(SqlCommand Command)
        {
            // CommandText is replaced before every execution; nothing else on the command is
            // changed between steps.
            Command.CommandText = EntitySQL.GetSupplyType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetAccountGrouping();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetDisplayGoodsGroup();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsCode();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetParticulars();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetParticularsEX();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetCountry();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetTransporter();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetOperator();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetUserName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetAccountGroup();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetCheque();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsBin();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetAccount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetTransAccount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPeople();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetState();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetStateCode();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetDocument();
            await Command.ExecuteNonQueryAsync();
            // GETHSN is created here, ahead of GETGOODSHSNCODE further down, which calls it to
            // turn a goods' HSN id into its code.
            Command.CommandText = EntitySQL.GetHSN();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetDtype();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsGroup();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsLongCompany();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsMainTax();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetRate();
            await Command.ExecuteNonQueryAsync();
            // GETUNIT is created before GETGOODSUNITNAME, which calls it to fetch either the unit
            // or the division name.
            Command.CommandText = EntitySQL.GetUnit();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetConversion();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetLocation();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetDocName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetEntity();
            await Command.ExecuteNonQueryAsync();
            // GETTRANSNAME falls back on GETPEOPLE and GETACCOUNT, and both are already created at
            // this point in the sequence.
            Command.CommandText = EntitySQL.GetTransName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsHSNCode();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsUnitName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetAttributeName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetWorkOrderName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetBin();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsShortCompany();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetBatchName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.ValidHSN();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetHSNDescription();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetMainTaxFromHSN();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetItemDescription();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetItemProperties();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.IsCash();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetTax();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetVendor();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetTransLocation();
            await Command.ExecuteNonQueryAsync();
            // SMSEMAIL is a multi-statement table-valued function that fills and returns a one-row
            // table variable, unlike the scalar functions around it.
            Command.CommandText = EntitySQL.SMSEmail();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.EInvoiced();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.EWayBillNo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.AckNo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.RONumber();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.RODate();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.DocType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.VehicleType();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsGS();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.IsWOInvoiced();
            await Command.ExecuteNonQueryAsync();
            // GETNEXTNUMBER is the only stored procedure in the set; it hands its result back
            // through an OUTPUT parameter instead of a return value.
            Command.CommandText = EntitySQL.GetNextNumber();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPartNumber();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetNote();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.PeopleMobile();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetStamp();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetOlRate();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsCategory();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetDocAmount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetSchemeId();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetUname();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetAccountRelation();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetAnyRate();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetMachineName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetProductionName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetForemanName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetMUReason();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPOName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPolicyPrice();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPolicyDiscount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetStock();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetCommitted();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetCommittedOnline();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.SortString();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.CardMobile();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.MonthEnd();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.MonthSort();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPolicyStart();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPolicyEnd();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPolicyPurchase();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPolicySales();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPolicySalesDiscount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetPolicyPurchaseDiscount();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.HasBOM();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetBrandName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GoodsBrand();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.WarehouseName();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.REFNumber();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.REFDate();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.ACWHPart();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.DateOnly();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetGoodsConversion();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetCardFactor();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetTillNo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.AlphaNumberEx();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetVarCon();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetNoOverlap();
            await Command.ExecuteNonQueryAsync();
            // GETREO and, two steps later, GOODSDAYSTOCK are both created before ROVARIANCE, whose
            // body calls each of them.
            Command.CommandText = EntitySQL.GetReo();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetReoManual();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetReoLead();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.IsInDocList();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GoodsDayStock();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.ROVariance();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetMUnit();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.TopVendors();
            await Command.ExecuteNonQueryAsync();
            // ANYBASEDIGIT and PADLEFT are created before GTREE, which builds every group's sort
            // key from their output.
            Command.CommandText = EntitySQL.AnyBaseDigit();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.PadLeft();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GTree();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GoodsImage();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.IsPOSLock();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GoodsVendor();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetLocPrice();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetNewPrice();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.IsLPrice();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.DocNet();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.DocLine();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.IsRFID();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = EntitySQL.GetCategory();
            await Command.ExecuteNonQueryAsync();
            // Reached only after the last script has run; a failure shows up as an exception from
            // ExecuteNonQueryAsync, so false is never returned.
            return true;
        }

        /// <summary>
        /// Drops the objects by their SQL names through CommonSQL helpers, one statement per
        /// execution on the caller's command. Some SQL names differ from the C# method that creates
        /// them: VehicleType creates ONEX.VEHTYPE and GetVarCon creates ONEX.VARCON, and these
        /// names must match the CREATE scripts. A failing statement propagates as an exception and
        /// leaves the later objects in place.
        /// </summary>
        public static async Task<bool> RemoveEntitySQLAsync(SqlCommand Command)
        {
            // GETGOODSUNITNAME, GETGOODSHSNCODE and GETTRANSNAME are dropped ahead of GETUNIT,
            // GETHSN, GETPEOPLE and GETACCOUNT, the functions their bodies call.
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSUNITNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSHSNCODE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETDISPLAYGOODSGROUP");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTRANSNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSCODE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPARTICULARS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPARTICULARSEX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETCOUNTRY");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTRANSPORTER");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETOPERATOR");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETUSERNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETACCOUNTGROUP");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETCHEQUE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSBIN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETACCOUNT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTRANSACCOUNT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPEOPLE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETSTATE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETSTATECODE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETDOCUMENT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETHSN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETDTYPE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSGROUP");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSLONGCOMPANY");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSMAINTAX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETRATE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETUNIT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETCONVERSION");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETLOCATION");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETDOCNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETENTITY");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETATTRIBUTENAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETWORKORDERNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETBIN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSSHORTCOMPANY");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETBATCHNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.VALIDHSN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETHSNDESCRIPTION");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETMAINTAXFROMHSN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETITEMDESCRIPTION");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETITEMPROPERTIES");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISCASH");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTAX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETVENDOR");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTRANSLOCATION");
            await Command.ExecuteNonQueryAsync();
            // SMSEMAIL and, later, GTREE return a declared table variable, so they are removed
            // with RemoveTableValuedFunctionSQL rather than the scalar helper.
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.SMSEMAIL");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.EINVOICED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.EWAYBILLNO");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ACKNO");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.RONUMBER");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.RODATE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.DOCTYPE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.VEHTYPE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSGS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISWOINVOICED");
            await Command.ExecuteNonQueryAsync();
            // GETNEXTNUMBER is created with CREATE PROCEDURE, so its drop statement comes from
            // RemoveProcedureSQL.
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.GETNEXTNUMBER");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPARTNUMBER");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETNOTE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.PEOPLEMOBILE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETSTAMP");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETOLRATE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSCATEGORY");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETDOCAMOUNT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETSCHEMEID");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETUNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETACCOUNTRELATION");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETANYRATE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETMACHINENAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPRODUCTIONNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETFOREMANNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETMUREASON");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPONAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLICYPRICE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLICYDISCOUNT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETSTOCK");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETCOMMITTED");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETCOMMITTEDONLINE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.SORTSTRING");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.CARDMOBILE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.MONTHEND");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.MONTHSORT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLICYSTART");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLICYEND");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLICYPURCHASE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLICYSALES");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLICYSALESDISCOUNT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETPOLICYPURCHASEDISCOUNT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.GTREE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.HASBOM");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETBRANDNAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GOODSBRAND");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.WAREHOUSENAME");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.REFNUMBER");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.REFDATE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ACWHPART");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.DATEONLY");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETGOODSCONVERSION");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETACCOUNTGROUPING");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETSUPPLYTYPE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETCARDFACTOR");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETTILLNO");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ALPHANUMBEREX");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETNOOVERLAP");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.VARCON");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETREO");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETREOMANUAL");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETREOLEAD");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISINDOCLIST");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ROVARIANCE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GOODSDAYSTOCK");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETMUNIT");
            await Command.ExecuteNonQueryAsync();
            // TOPVENDORS, DOCNET and DOCLINE are declared RETURNS TABLE with a single RETURN
            // query, and each goes through the inline table-valued helper.
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.TOPVENDORS");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ANYBASEDIGIT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.PADLEFT");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GOODSIMAGE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISPOSLOCK");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GOODSVENDOR");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETLOCPRICE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETNEWPRICE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISLPRICE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.DOCNET");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveInlineTableValuedFunctionSQL("ONEX.DOCLINE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.ISRFID");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.GETCATEGORY");
            await Command.ExecuteNonQueryAsync();
            // Returns true only once the last drop has run; errors arrive as exceptions.
            return true;
        }

        public static string GetCategory()
        {
            return
@"
CREATE FUNCTION ONEX.GETCATEGORY (@GOODS INT) RETURNS INT
AS
BEGIN
  DECLARE @CATEGORY INT;
  SELECT @CATEGORY = GOODSGROUP FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @CATEGORY = COALESCE(@CATEGORY, 0);
  RETURN @CATEGORY;
END;";
        }

        /// <summary>
        /// ONEX.ISRFID reads the BOOLEANVALUE of the 'RFIDEnabled' setting row. With no such row
        /// the variable keeps its initial 'N', and a NULL value is also turned into 'N', so the
        /// feature reads as off unless the setting says otherwise.
        /// </summary>
        public static string IsRFID()
        {
            return
@"
CREATE FUNCTION ONEX.ISRFID ()
RETURNS CHAR(1) AS
BEGIN
  DECLARE @ISRFID CHAR(1) = 'N';
  SELECT @ISRFID = BOOLEANVALUE FROM ONEX.SETTING WHERE PROPERTY = 'RFIDEnabled'; 
  SET @ISRFID = COALESCE(@ISRFID, 'N');
  RETURN @ISRFID;
END;";
        }

        /// <summary>
        /// ONEX.DOCNET is an inline table-valued function that walks a tree of 'R' rows in
        /// ONEX.TRANS sharing one HID. Level 0 is the rows with PID = 0. Each recursion adds rows
        /// whose PID equals the LID of a row already found, one level deeper: a root with LID 5
        /// brings in its rows with PID 5 at level 1. Recursion stops when no more children match.
        /// SQL Server's default recursion limit of 100 levels applies, and deeper chains raise an
        /// error.
        /// </summary>
        public static string DocNet()
        {
            return
@"
CREATE FUNCTION ONEX.DOCNET (@HID INT) RETURNS TABLE
AS
RETURN
WITH CTE(ID, HID, LID, PID, DOCUMENT, LEVEL) AS
(SELECT ID, HID, LID, PID, DOCUMENT, 0 AS LEVEL FROM ONEX.TRANS WHERE TYPE = 'R' AND HID = @HID AND PID = 0
 UNION ALL
 SELECT P.ID, P.HID, P.LID, P.PID, P.DOCUMENT, C.LEVEL + 1 FROM ONEX.TRANS AS P INNER JOIN CTE AS C ON P.PID = C.LID WHERE P.TYPE = 'R' AND P.HID = @HID)
SELECT * FROM CTE; ";
        }

        /// <summary>
        /// ONEX.DOCLINE is the reverse walk of DOCNET. It starts from the single 'R' row with the
        /// given ID at level 0, then repeatedly adds the row in the same HID whose LID equals the
        /// current row's PID. The result is the chain from that row up towards its root, with LEVEL
        /// counting steps upward. The walk ends when a PID matches no LID in that HID.
        /// </summary>
        public static string DocLine()
        {
            return
@"
CREATE FUNCTION ONEX.DOCLINE (@ID INT) RETURNS TABLE
AS
RETURN
WITH CTE(ID, HID, LID, PID, DOCUMENT, LEVEL) AS
(SELECT ID, HID, LID, PID, DOCUMENT, 0 AS LEVEL FROM ONEX.TRANS WHERE TYPE = 'R' AND ID = @ID
 UNION ALL
 SELECT P.ID, P.HID, P.LID, P.PID, P.DOCUMENT, C.LEVEL + 1 FROM ONEX.TRANS AS P INNER JOIN CTE AS C ON P.LID = C.PID WHERE P.TYPE = 'R' AND P.HID = C.HID)
SELECT * FROM CTE; ";
        }

        /// <summary>
        /// ONEX.ISLPRICE reads the 'LPrice' setting's BOOLEANVALUE and returns 'N' when the row is
        /// absent or the value is NULL.
        /// </summary>
        public static string IsLPrice()
        {
            return
@"
CREATE FUNCTION ONEX.ISLPRICE ()
RETURNS CHAR(1) AS
BEGIN
  DECLARE @LPRICE CHAR(1) = 'N';
  SELECT @LPRICE = BOOLEANVALUE FROM ONEX.SETTING WHERE PROPERTY = 'LPrice'; 
  SET @LPRICE = COALESCE(@LPRICE, 'N');
  RETURN @LPRICE;
END;";
        }

        public static string GetLocPrice()
        {
            return
@"
CREATE FUNCTION ONEX.GETLOCPRICE (@LOCATION INT, @GOODS INT, @TYPE CHAR(1))
RETURNS DECIMAL(18,4) AS
BEGIN
  DECLARE @PRICE DECIMAL(18,4) = 0;
  SELECT @PRICE = IIF(@TYPE = 'A', SRATEA, IIF(@TYPE = 'B', SRATEB, SRATEC))
  FROM ONEX.LOCPRICE WHERE LOCATION = @LOCATION AND GOODS = @GOODS;
  SET @PRICE = COALESCE(@PRICE, 0);
  RETURN @PRICE;
END;";
        }

        public static string GetNewPrice()
        {
            return
@"
CREATE FUNCTION ONEX.GETNEWPRICE (@DATE DATETIME, @LOCATION INT, @GOODS INT, @TYPE CHAR(1))
RETURNS DECIMAL(18,4) AS
BEGIN
  DECLARE @PRICE DECIMAL(18,4) = 0;
  SELECT @PRICE = IIF(@TYPE = 'A', SRATEA, IIF(@TYPE = 'B', SRATEB, SRATEC))
  FROM ONEX.NEWPRICE WHERE DATE = @DATE AND LOCATION = @LOCATION AND GOODS = @GOODS;
  SET @PRICE = COALESCE(@PRICE, 0);
  RETURN @PRICE;
END;";
        }

        /// <summary>
        /// ONEX.GOODSVENDOR returns the VENDOR id kept in GOODSINFO for the goods, or 0 when there
        /// is no GOODSINFO row or the column is NULL.
        /// </summary>
        public static string GoodsVendor()
        {
            return
@"
CREATE FUNCTION ONEX.GOODSVENDOR (@GOODS INT) RETURNS INT
AS
BEGIN
  DECLARE @VENDOR INT = 0;
  SELECT @VENDOR = VENDOR FROM ONEX.GOODSINFO WHERE GOODS = @GOODS;
  SET @VENDOR = COALESCE(@VENDOR, 0);
  RETURN @VENDOR;
END;";
        }

        /// <summary>
        /// ONEX.ISPOSLOCK reads the 'POSLock' setting. Unlike the RFID and LPrice flags it defaults
        /// to 'Y', so a missing or NULL setting is reported as locked.
        /// </summary>
        public static string IsPOSLock()
        {
            return
@"
CREATE FUNCTION ONEX.ISPOSLOCK ()
RETURNS CHAR(1) AS
BEGIN
  DECLARE @ISPOSLOCK CHAR(1) = 'Y';
  SELECT @ISPOSLOCK = BOOLEANVALUE FROM ONEX.SETTING WHERE PROPERTY = 'POSLock'; 
  SET @ISPOSLOCK = COALESCE(@ISPOSLOCK, 'Y');
  RETURN @ISPOSLOCK;
END;";
        }

        /// <summary>
        /// ONEX.GOODSIMAGE returns the goods' PICTURE string, or an empty string when the goods row
        /// is missing or the column is NULL.
        /// </summary>
        public static string GoodsImage()
        {
            return
@"
CREATE FUNCTION ONEX.GOODSIMAGE (@GOODS INT) RETURNS VARCHAR(1000)
AS
BEGIN
  DECLARE @PICTURE VARCHAR(1000);
  SELECT @PICTURE = PICTURE FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @PICTURE = COALESCE(@PICTURE, '');
  RETURN @PICTURE;
END;";
        }

        /// <summary>
        /// ONEX.GTREE returns the goods-group tree followed by the goods under it, with an ORDINAL
        /// sort key per row. CTEA numbers siblings by NAME under each PARENT and turns the number
        /// into a 3-character base-36 string, so the 10th sibling becomes '00A'. CTEB starts from
        /// groups with PARENT = 0 at level 1 and appends each child's string to its parent's key:
        /// the third child of the first root gets '001003'. Sorting by ORDINAL therefore lists each
        /// group right after its parent. A sibling count above 46655 gives a 4-character string,
        /// which PADLEFT leaves as it is.
        /// </summary>
        public static string GTree()
        {
            // Group rows are tagged 'C' with CATEGORY = parent id. Goods rows are tagged 'G' with
            // CATEGORY = their group, ORDINAL = group key + 'AA' + goods name, and LEVEL one
            // deeper than the group. Goods or groups not reachable from a root group are left out
            // by the inner joins, and UNION drops duplicate rows.
            return
@"
CREATE FUNCTION ONEX.GTREE()
RETURNS @RESULT TABLE(ID INT, NAME VARCHAR(50), CATEGORY INT, ORDINAL VARCHAR(1000), LEVEL INT, TYPE CHAR(1))
AS
BEGIN;
  WITH CTEA (ID, NAME, PARENT, ORDINAL) AS
  (SELECT ID, NAME, PARENT,
  CAST(ONEX.PADLEFT(ONEX.ANYBASEDIGIT(ROW_NUMBER() OVER(PARTITION BY PARENT ORDER BY NAME), 36), 3) AS VARCHAR(1000))
  FROM ONEX.GOODSGROUP),
  CTEB (ID, NAME, PARENT, ORDINAL, LEVEL) AS
  (SELECT ID, NAME, PARENT, ORDINAL, 1 AS LEVEL FROM CTEA WHERE PARENT = 0
  UNION ALL
  SELECT C.ID, C.NAME, C.PARENT, CAST(P.ORDINAL + C.ORDINAL AS VARCHAR(1000)), P.LEVEL + 1 FROM CTEA AS C
  INNER JOIN CTEB AS P
  ON C.PARENT = P.ID)
  INSERT INTO @RESULT (ID, NAME, CATEGORY, ORDINAL, LEVEL, TYPE)
  SELECT ID, NAME, PARENT, ORDINAL, LEVEL, 'C' AS TYPE FROM CTEB
  UNION
  SELECT G.ID, G.NAME, G.GOODSGROUP AS CATEGORY, CAST(C.ORDINAL + 'AA' + G.NAME AS VARCHAR(200)) AS ORDINAL,
  C.LEVEL + 1, 'G'
  FROM CTEB AS C INNER JOIN ONEX.GOODS AS G ON G.GOODSGROUP = C.ID;
  RETURN;
END;";
        }

        public static string PadLeft()
        {
            return
@"
CREATE FUNCTION ONEX.PADLEFT (@NUMBER VARCHAR(50), @WIDTH INT) RETURNS VARCHAR(50)
AS
BEGIN
  SET @NUMBER = LTRIM(RTRIM(@NUMBER));
  IF LEN(@NUMBER) < @WIDTH
  BEGIN
    SET @NUMBER = REPLICATE('0', (@WIDTH - LEN(@NUMBER))) + @NUMBER;
  END;
  RETURN @NUMBER;
END; ";
        }

        /// <summary>
        /// ONEX.ANYBASEDIGIT writes a non-negative BIGINT in the given base, using digits 0-9 then
        /// A-Z. Each pass takes the remainder as the next digit from the right, subtracts it so the
        /// division is exact, and divides by the base. With 100 in base 36: 100 % 36 = 28 gives
        /// 'S', (100 - 28) / 36 = 2 gives '2', result '2S'. Zero or a negative number skips the
        /// loop and returns an empty string. Bases above 36 behave as 36 because SUBSTRING cannot
        /// return more than the 36 listed digits.
        /// </summary>
        public static string AnyBaseDigit()
        {
            return
@"
CREATE FUNCTION ONEX.ANYBASEDIGIT (@NUMBER BIGINT, @BASE INT) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @DIGIT BIGINT;
  DECLARE @COUNT BIGINT;
  DECLARE @DIGITS CHAR(36) = '0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ';
  DECLARE @RESULT VARCHAR(20) = '';
  SET @DIGITS = SUBSTRING(@DIGITS, 1, @BASE);
  SET @COUNT = LEN(@DIGITS);  WHILE @NUMBER > 0
  BEGIN
    SET @DIGIT = @NUMBER % @COUNT;
    SET @RESULT = SUBSTRING(@DIGITS, @DIGIT + 1, 1) + @RESULT;
    SET @NUMBER = @NUMBER - @DIGIT;
    SET @NUMBER = @NUMBER / @COUNT;
  END;
  RETURN @RESULT;
END; ";
        }

        public static string TopVendors()
        {
            return
@"
CREATE FUNCTION ONEX.TOPVENDORS (@LOCATION INT, @GOODS INT, @BATCH INT, @DOCUMENT INT, @DATE DATETIME)
RETURNS TABLE
AS
RETURN
SELECT COUNT(*) AS TIMES, T.ACCOUNT, SUM(IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY)) AS QUANTITY,
SUM(IIF(I.AMDPOSTED = 'Y', I.AMOUNT, 0)) AS AMOUNT, SUM(IIF(I.AMDPOSTED = 'Y', I.DPOSTED, 0)) AS DISCOUNT
FROM ONEX.INVTRANS AS I INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID
INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID
INNER JOIN ONEX.ACCOUNT AS A ON T.ACCOUNT = A.ID
WHERE
T.TYPE = 'R' AND T.DOCUMENT = @DOCUMENT AND T.DATE >= @DATE AND
IIF(@LOCATION > 0, IIF(T.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' AND
I.GOODS = @GOODS AND IIF(@BATCH > 0, IIF(I.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y'
GROUP BY T.ACCOUNT;";
        }

        public static string GetMUnit()
        {
            return
@"
CREATE FUNCTION ONEX.GETMUNIT (@ID INT, @WHAT CHAR(1)) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @UNIT VARCHAR(20) = '';
  IF @ID > 0
  BEGIN
    SELECT @UNIT = IIF(@WHAT = 'U', UNIT, IIF(LEN(DIVISION) > 0, DIVISION, UNIT)) FROM ONEX.UNIT WHERE ID = @ID;
  END;
  SET @UNIT = COALESCE(@UNIT, '');
  RETURN @UNIT;
END;";
        }

        /// <summary>
        /// ONEX.ROVARIANCE returns how far the day's stock sits above or below the reorder level,
        /// as a percentage of that level. Both quantities are asked for in the base quantity ('D'),
        /// so no unit conversion enters the ratio. With stock 120 and reorder 100 the result is 20;
        /// with stock 50 it is -50. When no positive reorder level exists the division is skipped
        /// and 0 is returned.
        /// </summary>
        public static string ROVariance()
        {
            return
@"
CREATE FUNCTION ONEX.ROVARIANCE (@LOCATION INT, @GOODS INT, @BATCH INT, @DATE DATETIME, @UNIT CHAR(1))
RETURNS DECIMAL(18,4) AS
BEGIN
  DECLARE @STOCK DECIMAL(18,4) = 0;
  DECLARE @REORDER DECIMAL(18,4) = 0;
  DECLARE @DIFSTOCK DECIMAL(18,4) = 0;
  DECLARE @PERCENT DECIMAL(18,4) = 0;
  SELECT @STOCK = ONEX.GOODSDAYSTOCK(@LOCATION, @GOODS, @BATCH, @DATE, 'D');
  SET @STOCK = COALESCE(@STOCK, 0);
  SELECT @REORDER = ONEX.GETREO('R', 'D', @LOCATION, @GOODS, @BATCH);
  SET @REORDER = COALESCE(@REORDER, 0);
  SET @DIFSTOCK = @STOCK - @REORDER;
  IF @REORDER > 0
  BEGIN
    SET @PERCENT = ((@DIFSTOCK * 100) / @REORDER);
  END;
  RETURN @PERCENT;
END;";
        }

        public static string GoodsDayStock()
        {
            return
@"
CREATE FUNCTION ONEX.GOODSDAYSTOCK (@LOCATION INT, @GOODS INT, @BATCH INT, @DATE DATETIME, @UNIT CHAR(1))
RETURNS DECIMAL(18,4) AS
BEGIN
  DECLARE @QUANTITY DECIMAL(18,4) = 0;
  DECLARE @BALANCE DECIMAL(18,4) = 0;
  DECLARE @CONVERSION DECIMAL(18,4) = 0;
  /* Opening Stock */
  SELECT @BALANCE = SUM(I.OSTOCK) FROM ONEX.INVENTORY AS I WHERE I.GOODS = @GOODS AND
  IIF(@BATCH > 0, IIF(I.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND
  IIF(@LOCATION > 0, IIF(I.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y';
  SET @QUANTITY = COALESCE(@BALANCE, 0);
  SET @BALANCE = 0;
  /* Daily Movement Summary */
  SELECT @BALANCE = SUM(IIF(D.SIDE = 'D', D.QUANTITY, -1 * D.QUANTITY))
  FROM ONEX.GDBAL AS D INNER JOIN ONEX.INVENTORY AS I ON D.INVENTORY = I.ID WHERE I.GOODS = @GOODS AND
  IIF(@BATCH > 0, IIF(I.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND
  IIF(@LOCATION > 0, IIF(I.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' AND D.DATE <= @DATE;
  SET @QUANTITY = @QUANTITY + COALESCE(@BALANCE, 0);
  /* Convert to Primary Unit */
  IF @UNIT = 'U'
  BEGIN
    SELECT @CONVERSION = U.CONVERSION FROM ONEX.GOODS AS G INNER JOIN UNIT AS U ON G.UNIT = U.ID
    WHERE G.ID = @GOODS;
    SET @CONVERSION = COALESCE(@CONVERSION, 0);
    IF @CONVERSION > 0
    BEGIN
      SET @QUANTITY = @QUANTITY / @CONVERSION;
    END;
  END;
  RETURN @QUANTITY;
END;";
        }

        public static string IsInDocList()
        {
            return
@"
CREATE FUNCTION ONEX.ISINDOCLIST (@DOCUMENT INT, @DLIST VARCHAR(11))
RETURNS CHAR(1) AS
BEGIN
  DECLARE @ISPRESENT CHAR(1) = 'N';
  DECLARE @DOCSTRING VARCHAR(11) = 'ABCDEFGHIJK';
  SELECT @ISPRESENT = IIF(CHARINDEX(SUBSTRING(@DOCSTRING, @DOCUMENT, 1), @DLIST) > 0, 'Y', 'N');
  RETURN @ISPRESENT;
END;";
        }

        /// <summary>
        /// ONEX.GETREOMANUAL reads the ROMANUAL flag of the REO row of type 'R' for the exact
        /// location, goods and batch. There is no wildcard, so batch 0 matches only rows stored
        /// with batch 0. The flag defaults to 'N'.
        /// </summary>
        public static string GetReoManual()
        {
            return
@"
CREATE FUNCTION ONEX.GETREOMANUAL (@LOCATION INT, @GOODS INT, @BATCH INT) RETURNS CHAR(1)
AS
BEGIN
  DECLARE @MANUAL CHAR(1) = 'N';
  SELECT @MANUAL = ROMANUAL FROM ONEX.REO WHERE TYPE = 'R' AND LOCATION = @LOCATION
  AND GOODS = @GOODS AND BATCH = @BATCH;
  SET @MANUAL = COALESCE(@MANUAL, 'N');
  RETURN @MANUAL;
END;";
        }

        /// <summary>
        /// ONEX.GETREOLEAD returns LEADTIME from the same exact REO match used by GETREOMANUAL,
        /// with 0 when no row or a NULL column.
        /// </summary>
        public static string GetReoLead()
        {
            return
@"
CREATE FUNCTION ONEX.GETREOLEAD (@LOCATION INT, @GOODS INT, @BATCH INT) RETURNS INT
AS
BEGIN
  DECLARE @LEAD INT = 0;
  SELECT @LEAD = LEADTIME FROM ONEX.REO WHERE TYPE = 'R' AND LOCATION = @LOCATION AND GOODS = @GOODS AND BATCH = @BATCH;
  SET @LEAD = COALESCE(@LEAD, 0);
  RETURN @LEAD;
END;";
        }

        public static string GetReo()
        {
            return
@"
CREATE FUNCTION ONEX.GETREO (@TYPE CHAR(1), @UNIT CHAR(1), @LOCATION INT, @GOODS INT, @BATCH INT) RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @QUANTITY DECIMAL(18,4) = 0;
  DECLARE @CONVERSION DECIMAL(18,4) = 0;
  SELECT @QUANTITY =
  IIF(@TYPE = 'R', REORDER,
  IIF(@TYPE = 'S', SAFETY,
  IIF(@TYPE = 'L', LOTSIZE,
  IIF(@TYPE = 'X', MAXIMUM, MINIMUM))))
  FROM ONEX.REO WHERE TYPE = 'R' AND LOCATION = @LOCATION AND GOODS = @GOODS AND BATCH = @BATCH;
  SET @QUANTITY = COALESCE(@QUANTITY, 0);
  IF @UNIT = 'U'
  BEGIN
    SELECT @CONVERSION = U.CONVERSION FROM ONEX.GOODS AS G INNER JOIN UNIT AS U ON G.UNIT = U.ID
    WHERE G.ID = @GOODS;
    SET @CONVERSION = COALESCE(@CONVERSION, 0);
    IF @BATCH > 0
    BEGIN
      SELECT @CONVERSION = CONVERSION FROM ONEX.BATCH WHERE ID = @BATCH;
      SET @CONVERSION = COALESCE(@CONVERSION, 0);
    END;
    IF @CONVERSION > 0
    BEGIN
      SET @QUANTITY = @QUANTITY / @CONVERSION;
    END;
  END;
  RETURN @QUANTITY;
END;";
        }

        /// <summary>
        /// ONEX.GETNOOVERLAP reads the 'NoOverlap' setting and, like ISPOSLOCK, treats a missing or
        /// NULL value as 'Y'.
        /// </summary>
        public static string GetNoOverlap()
        {
            return
@"
CREATE FUNCTION ONEX.GETNOOVERLAP ()
RETURNS CHAR(1) AS
BEGIN
  DECLARE @NOOVERLAP CHAR(1) = 'Y';
  SELECT @NOOVERLAP = BOOLEANVALUE FROM ONEX.SETTING WHERE PROPERTY = 'NoOverlap'; 
  SET @NOOVERLAP = COALESCE(@NOOVERLAP, 'Y');
  RETURN @NOOVERLAP;
END;";
        }

        /// <summary>
        /// ONEX.VARCON returns 'Y' when any batch of the goods has a CONVERSION different from the
        /// goods unit's conversion. A goods row without a unit is compared against 0. Batches whose
        /// CONVERSION is NULL never satisfy the != test and so never count as different.
        /// </summary>
        public static string GetVarCon()
        {
            return
@"
CREATE FUNCTION ONEX.VARCON (@GOODS INT) RETURNS CHAR(1)
AS
BEGIN
  DECLARE @VARCON CHAR(1) = 'N';
  DECLARE @UNIT INT = 0;
  DECLARE @CONVERSION DECIMAL(18,4) = 0;
  SELECT @UNIT = UNIT FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @UNIT = COALESCE(@UNIT, 0);
  IF @UNIT > 0
  BEGIN
    SELECT @CONVERSION = CONVERSION FROM ONEX.UNIT WHERE ID = @UNIT;
  END;
  SET @CONVERSION = COALESCE(@CONVERSION, 0);
  IF EXISTS (SELECT ID FROM ONEX.BATCH WHERE GOODS = @GOODS AND CONVERSION != @CONVERSION)
  BEGIN
    SET @VARCON = 'Y';
  END;
  RETURN @VARCON;
END;";
        }

        public static string AlphaNumberEx()
        {
            return
@"
CREATE FUNCTION ONEX.ALPHANUMBEREX (@NUMBER INT, @MAX INT)
RETURNS VARCHAR(15) AS BEGIN
  DECLARE @STRING VARCHAR(15);
  SET @STRING = LTRIM(RTRIM(STR(@NUMBER)));
  IF LEN(@STRING) > @MAX
  BEGIN
    SET @MAX = LEN(@STRING);
  END;
  SET @STRING = REPLICATE('0', @MAX - LEN(@STRING)) + @STRING;
  RETURN @STRING;
END; ";
        }

        /// <summary>
        /// ONEX.GETTILLNO turns a TILL row id into that till's NUMBER, returning 0 when the row is
        /// missing or NULL.
        /// </summary>
        public static string GetTillNo()
        {
            return
@"
CREATE FUNCTION ONEX.GETTILLNO (@TILL INT) RETURNS INT
AS
BEGIN
  DECLARE @TILLNO INT = 0;
  SELECT @TILLNO = NUMBER FROM ONEX.TILL WHERE ID = @TILL;
  SET @TILLNO = COALESCE(@TILLNO, 0);
  RETURN @TILLNO;
END;";
        }

        /// <summary>
        /// ONEX.GETCARDFACTOR returns the 'CardFactor' decimal setting only when the 'CardBase'
        /// setting is 'P'. A missing CardBase is replaced by 'X' so that it can never equal 'P',
        /// and any other base yields 0 without reading the factor.
        /// </summary>
        public static string GetCardFactor()
        {
            return
@"
CREATE FUNCTION ONEX.GETCARDFACTOR () RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @CBASE CHAR(1);
  DECLARE @FACTOR DECIMAL(18,4) = 0;
  SELECT @CBASE = CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CardBase';
  SET @CBASE = COALESCE(@CBASE, 'X');
  IF @CBASE = 'P'
  BEGIN
    SELECT @FACTOR = DECIMALVALUE FROM ONEX.SETTING WHERE PROPERTY = 'CardFactor';
    SET @FACTOR = COALESCE(@FACTOR, 0);
  END;
  RETURN @FACTOR;
END;";
        }

        public static string GetSupplyType()
        {
            return
@"
CREATE FUNCTION ONEX.GETSUPPLYTYPE (@LOCATION INT, @ACCOUNT INT, @PEOPLE INT, @USTATE INT) RETURNS INT
AS
BEGIN
  DECLARE @STATE INT;
  DECLARE @BILLSTATE INT;
  DECLARE @BILLTO INT = 0;
  DECLARE @SUPPLYTYPE INT = 2;
  IF @LOCATION > 0
  BEGIN
    SELECT @STATE = STATE FROM ONEX.LOCATION WHERE ID = @LOCATION;
    IF @USTATE = 0
    BEGIN
      IF @PEOPLE > 0
      BEGIN
        SELECT @BILLTO = POSADDRESS FROM ONEX.PEOPLE WHERE ID = @PEOPLE;
        SET @BILLTO = COALESCE(@BILLTO, 0);
      END;
      IF @BILLTO = 0 AND @ACCOUNT > 1
      BEGIN
        SELECT TOP(1) @BILLTO = ID FROM ONEX.POSADDRESS WHERE ACCOUNT = @ACCOUNT;
        SET @BILLTO = COALESCE(@BILLTO, 0);
      END;
      IF @BILLTO > 0
      BEGIN
        SELECT @BILLSTATE = STATE FROM ONEX.POSADDRESS WHERE ID = @BILLTO;
        SET @BILLSTATE = COALESCE(@BILLSTATE, 0);
        IF @BILLSTATE != @STATE
        BEGIN
          SET @SUPPLYTYPE = 1;
        END;
      END;
    END;
    ELSE
    BEGIN
      IF @USTATE != @STATE
      BEGIN
        SET @SUPPLYTYPE = 1;
      END;
    END;
  END;
  RETURN @SUPPLYTYPE;
END;";
        }

        /// <summary>
        /// ONEX.GETACCOUNTGROUPING reads the 'AccountGrouping' character setting and defaults to
        /// 'B', the value GETACCOUNTGROUP tests to choose ONEX.ACCOUNTGROUP over
        /// ONEX.ACCOUNTSGROUP.
        /// </summary>
        public static string GetAccountGrouping()
        {
            return
@"
CREATE FUNCTION ONEX.GETACCOUNTGROUPING ()
RETURNS CHAR(1) AS
BEGIN
  DECLARE @GROUPING CHAR(1);
  SELECT @GROUPING = CHARVALUE FROM ONEX.SETTING WHERE PROPERTY = 'AccountGrouping';
  SET @GROUPING = COALESCE(@GROUPING, 'B');
  RETURN @GROUPING;
END;";
        }

        public static string GetGoodsConversion()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSCONVERSION (@GOODS INT, @BATCH INT)
RETURNS DECIMAL(18,4) AS
BEGIN
  DECLARE @UNIT INT = 0;
  DECLARE @CONVERSION DECIMAL(18,4) = 0;
  SELECT @UNIT = UNIT FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @UNIT = COALESCE(@UNIT, 0);
  IF @UNIT > 0
  BEGIN
    SELECT @CONVERSION = CONVERSION FROM ONEX.UNIT WHERE ID = @UNIT;
  END;
  SET @CONVERSION = COALESCE(@CONVERSION, 0);
  IF @BATCH IS NOT NULL AND @BATCH > 0
  BEGIN
    SELECT @CONVERSION = CONVERSION FROM ONEX.BATCH WHERE ID = @BATCH;
  END;
  SET @CONVERSION = COALESCE(@CONVERSION, 0);
  RETURN @CONVERSION;
END;";
        }

        /// <summary>
        /// ONEX.DATEONLY drops the time of day by rebuilding the value from its year, month and day
        /// parts, so any time on a given day becomes midnight of that day. DATEFROMPARTS yields a
        /// DATE, which is widened back to DATETIME on return, and a NULL input gives NULL.
        /// </summary>
        public static string DateOnly()
        {
            return
@"
CREATE FUNCTION ONEX.DATEONLY (@DATE DATETIME)
RETURNS	DATETIME AS
BEGIN
  DECLARE @RDATE DATETIME;
  DECLARE @YEAR INT = 0;
  DECLARE @MONTH INT = 0;
  DECLARE @DAY INT = 0;
  SET @YEAR = DATEPART(year, @DATE);
  SET @MONTH = DATEPART(month, @DATE);
  SET @DAY = DATEPART(day, @DATE);
  SET @RDATE = DATEFROMPARTS(@YEAR, @MONTH, @DAY);
  RETURN @RDATE;
END;";
        }

        public static string ACWHPart()
        {
            return
@"
CREATE FUNCTION ONEX.ACWHPART (@ACCOUNT INT, @ID INT)
RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50) = '';
  IF @ACCOUNT > 0
  BEGIN
    SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;
    SET @NAME = COALESCE(@NAME, '');
  END;
  ELSE
  BEGIN
    SELECT @NAME = NUMBER FROM ONEX.WHTRANS WHERE ID = @ID;
    SET @NAME = COALESCE(@NAME, '');
  END;
  RETURN @NAME;
END;";
        }

        public static string REFNumber()
        {
            return
@"
CREATE FUNCTION ONEX.REFNUMBER (@ID INT, @DOCUMENT INT)
RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @NUMBER VARCHAR(20) = '';
  IF @DOCUMENT < 100
  BEGIN
    SELECT @NUMBER = REFNUMBER FROM ONEX.TRANSINFO WHERE TRANS = @ID;
    SET @NUMBER = COALESCE(@NUMBER, '');
  END;
  ELSE
  BEGIN
    SELECT @NUMBER = NUMBER FROM ONEX.WHTRANS WHERE ID = @ID;
    SET @NUMBER = COALESCE(@NUMBER, '');
  END;
  RETURN @NUMBER;
END;";
        }

        /// <summary>
        /// ONEX.REFDATE follows the same below-100 split as REFNUMBER, returning REFDATE or the
        /// WHTRANS DATE. Nothing is coalesced here, so a missing row gives NULL and callers must
        /// handle it.
        /// </summary>
        public static string REFDate()
        {
            return
@"
CREATE FUNCTION ONEX.REFDATE (@ID INT, @DOCUMENT INT)
RETURNS DATETIME
AS
BEGIN
  DECLARE @DATE DATETIME;
  IF @DOCUMENT < 100
  BEGIN
    SELECT @DATE = REFDATE FROM ONEX.TRANSINFO WHERE TRANS = @ID;
  END;
  ELSE
  BEGIN
    SELECT @DATE = DATE FROM ONEX.WHTRANS WHERE ID = @ID;
  END;
  RETURN @DATE;
END;";
        }

        /// <summary>
        /// ONEX.WAREHOUSENAME returns the warehouse NAME for the id, or an empty string when none
        /// is found.
        /// </summary>
        public static string WarehouseName()
        {
            return
@"
CREATE FUNCTION ONEX.WAREHOUSENAME (@WAREHOUSE INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100);
  SELECT @NAME = NAME FROM ONEX.WAREHOUSE WHERE ID = @WAREHOUSE;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GOODSBRAND reads the goods' BRAND id and then looks up that brand's NAME. It
        /// returns an empty string when no name is found.
        /// </summary>
        public static string GoodsBrand()
        {
            return
@"
CREATE FUNCTION ONEX.GOODSBRAND (@GOODS INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @BRAND INT = 0;
  DECLARE @NAME VARCHAR(100);
  SELECT @BRAND = BRAND FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @GOODS = COALESCE(@GOODS, 0);
  IF @GOODS > 0
  BEGIN
    SELECT @NAME = NAME FROM ONEX.BRAND WHERE ID = @BRAND;
  END;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETBRANDNAME returns a brand NAME directly from a brand id, with an empty string
        /// for a missing row.
        /// </summary>
        public static string GetBrandName()
        {
            return
@"
CREATE FUNCTION ONEX.GETBRANDNAME (@BRAND INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100);
  SELECT @NAME = NAME FROM ONEX.BRAND WHERE ID = @BRAND;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.HASBOM returns 'Y' as soon as any PRODBOM row exists for the exact location, goods
        /// and TYPE, and 'N' otherwise; it does not count or read the rows.
        /// </summary>
        public static string HasBOM()
        {
            return
@"
CREATE FUNCTION ONEX.HASBOM (@LOCATION INT, @GOODS INT, @TYPE CHAR(1)) RETURNS CHAR(1)
AS
BEGIN
  DECLARE @RESULT CHAR(1) = 'N';
  IF EXISTS (SELECT ID FROM ONEX.PRODBOM WHERE LOCATION = @LOCATION AND GOODS = @GOODS AND TYPE = @TYPE)
  BEGIN
    SET @RESULT = 'Y';
  END;
  RETURN @RESULT;
END;";
        }

        /// <summary>
        /// ONEX.GETPOLICYSTART returns STARTED from the PRICING row for the policy and goods, with
        /// no date filter. It gives NULL when no row matches.
        /// </summary>
        public static string GetPolicyStart()
        {
            return
@"
CREATE FUNCTION ONEX.GETPOLICYSTART (@POLICY INT, @GOODS INT)
RETURNS DATETIME
AS
BEGIN
  DECLARE @DATE DATETIME;
  SELECT @DATE = STARTED  FROM ONEX.PRICING WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS;
  RETURN @DATE;
END;";
        }

        /// <summary>
        /// ONEX.GETPOLICYEND returns ENDED in the same way as GETPOLICYSTART. NULL can mean either
        /// no row or an open-ended row.
        /// </summary>
        public static string GetPolicyEnd()
        {
            return
@"
CREATE FUNCTION ONEX.GETPOLICYEND (@POLICY INT, @GOODS INT)
RETURNS DATETIME
AS
BEGIN
  DECLARE @DATE DATETIME;
  SELECT @DATE = ENDED  FROM ONEX.PRICING WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS;
  RETURN @DATE;
END;";
        }

        /// <summary>
        /// ONEX.GETPOLICYPURCHASE returns the PURCHASE price of the policy row for the goods, or 0.
        /// It ignores STARTED and ENDED, unlike GETPOLICYPRICE.
        /// </summary>
        public static string GetPolicyPurchase()
        {
            return
@"
CREATE FUNCTION ONEX.GETPOLICYPURCHASE (@POLICY INT, @GOODS INT)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @PRICE DECIMAL(18,4) = 0;
  SELECT @PRICE = PURCHASE FROM ONEX.PRICING WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS;
  SET @PRICE = COALESCE(@PRICE, 0);
  RETURN @PRICE;
END;";
        }

        /// <summary>
        /// ONEX.GETPOLICYSALES returns the SALES price of the policy row for the goods, or 0,
        /// regardless of the validity dates.
        /// </summary>
        public static string GetPolicySales()
        {
            return
@"
CREATE FUNCTION ONEX.GETPOLICYSALES (@POLICY INT, @GOODS INT)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @PRICE DECIMAL(18,4) = 0;
  SELECT @PRICE = SALES FROM ONEX.PRICING WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS;
  SET @PRICE = COALESCE(@PRICE, 0);
  RETURN @PRICE;
END;";
        }

        /// <summary>
        /// ONEX.GETPOLICYSALESDISCOUNT returns the DISCOUNT column, the sales-side counterpart that
        /// GETPOLICYDISCOUNT also picks for sales documents. It defaults to 0 and has no date
        /// check.
        /// </summary>
        public static string GetPolicySalesDiscount()
        {
            return
@"
CREATE FUNCTION ONEX.GETPOLICYSALESDISCOUNT (@POLICY INT, @GOODS INT)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @PRICE DECIMAL(18,4) = 0;
  SELECT @PRICE = DISCOUNT FROM ONEX.PRICING WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS;
  SET @PRICE = COALESCE(@PRICE, 0);
  RETURN @PRICE;
END;";
        }

        /// <summary>
        /// ONEX.GETPOLICYPURCHASEDISCOUNT returns PDISCOUNT, the purchase-side column, or 0 when
        /// the policy has no row for the goods.
        /// </summary>
        public static string GetPolicyPurchaseDiscount()
        {
            return
@"
CREATE FUNCTION ONEX.GETPOLICYPURCHASEDISCOUNT (@POLICY INT, @GOODS INT)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @PRICE DECIMAL(18,4) = 0;
  SELECT @PRICE = PDISCOUNT FROM ONEX.PRICING WHERE PRICINGPOLICY = @POLICY AND GOODS = @GOODS;
  SET @PRICE = COALESCE(@PRICE, 0);
  RETURN @PRICE;
END;";
        }

        public static string MonthEnd()
        {
            return
@"
CREATE FUNCTION ONEX.MONTHEND(@F DATETIME, @T DATETIME)
RETURNS DATETIME
AS
BEGIN
  DECLARE @R DATETIME;
  SET @R = DATEADD(MONTH, 1, @F);
  WHILE DATEPART(DAY, @R) > 1
  BEGIN
    SET @R = DATEADD(DAY, -1, @R);
  END;
  SET @R = DATEADD(DAY, -1, @R);
  WHILE @R > @T
  BEGIN
    SET @R = DATEADD(DAY, -1, @R);
  END;
  RETURN @R;
END;";
        }

        /// <summary>
        /// ONEX.MONTHSORT packs year and month into one integer as year * 100 + month, so month 3
        /// of a year gives that year times 100 plus 3, and the values sort in calendar order.
        /// </summary>
        public static string MonthSort()
        {
            return "CREATE FUNCTION ONEX.MONTHSORT(@D DATETIME) RETURNS INT AS BEGIN RETURN (DATEPART(YEAR, @D) * 100) + DATEPART(MONTH, @D); END;";
        }

        public static string CardMobile()
        {
            return
@"
CREATE FUNCTION ONEX.CARDMOBILE (@CARD INT, @PEOPLE INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @POSADDRESS INT;
  DECLARE @MOBILE VARCHAR(50) = '';
  IF @PEOPLE = 0
  BEGIN
    SELECT @PEOPLE = PEOPLE FROM ONEX.CARDHOLDER WHERE ID = @CARD;
	  SET @PEOPLE = COALESCE(@PEOPLE, 0);
  END;
  IF @PEOPLE > 0
  BEGIN
    SELECT @POSADDRESS = POSADDRESS FROM ONEX.PEOPLE WHERE ID = @PEOPLE;
	  SET @POSADDRESS = COALESCE(@POSADDRESS, 0);
    IF @POSADDRESS > 0
    BEGIN
      SELECT @MOBILE = MOBILE FROM ONEX.POSADDRESS WHERE ID = @POSADDRESS;
	  SET @MOBILE = COALESCE(@MOBILE, '');
    END;   
  END;
  RETURN @MOBILE;
END;";
        }

        public static string SortString()
        {
            return
@"
CREATE FUNCTION ONEX.SORTSTRING (@D DECIMAL(18,4), @SO CHAR(1)) RETURNS VARCHAR(30)
AS
BEGIN
  DECLARE @S VARCHAR(30);
  IF @SO = 'D'
  BEGIN
    SET @D = 9999999999.9999 - @D;
  END;
  SET @S = LTRIM(RTRIM(STR(@D, 30, 4)));
  SET @S = REPLICATE('0', 30 - LEN(@S)) + @S;
  RETURN @S;
END;";
        }

        public static string GetCommittedOnline()
        {
            return
@"
CREATE FUNCTION ONEX.GETCOMMITTEDONLINE(@GOODS INT, @DATE DATETIME)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @QUANTITY DECIMAL(18,4) = 0;
  SELECT @QUANTITY = SUM(D.QUANTITY) FROM ONEX.OHEAD AS H
  INNER JOIN ONEX.ODETAIL AS D ON D.OHEAD = H.ID
  WHERE H.DATE <= @DATE AND D.GOODS = @GOODS AND H.STATUS = 'C';
  SET @QUANTITY = COALESCE(@QUANTITY, 0);
  RETURN @QUANTITY;
END;";
        }

        public static string GetCommitted()
        {
            return
@"
CREATE FUNCTION ONEX.GETCOMMITTED (@GOODS INT, @BATCH INT, @LOCATION INT, @DATE DATETIME)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @QUANTITY DECIMAL(18,4) = 0;
  SELECT @QUANTITY = SUM(IIF(IV.CONVERSION > 0, I.QUANTITY / IV.CONVERSION, I.QUANTITY))
  FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID
  INNER JOIN ONEX.INVENTORY AS IV ON I.INVENTORY = IV.ID
  WHERE T.TYPE = 'R' AND T.DOCUMENT = 16 AND T.DATE <= @DATE AND
  IV.GOODS = @GOODS AND
  IIF(@BATCH > 0, IIF(IV.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND
  IIF(@LOCATION > 0, IIF(IV.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y';
  SET @QUANTITY = COALESCE(@QUANTITY, 0);
  RETURN @QUANTITY;
END;";
        }

        public static string GetStock()
        {
            return
@"
CREATE FUNCTION ONEX.GETSTOCK(@GOODS INT, @BATCH INT, @LOCATION INT, @DATE DATETIME)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @STOCK DECIMAL(18,4) = 0;
  DECLARE @QUANTITY DECIMAL(18,4) = 0;
  SELECT @QUANTITY = SUM(I.OSTOCK / IIF(B.CONVERSION > 0, B.CONVERSION, 1))
  FROM ONEX.INVENTORY AS I INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID WHERE
  I.GOODS = @GOODS AND
  IIF(@BATCH > 0, IIF(I.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND
  IIF(@LOCATION > 0, IIF(I.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y';
  SET @QUANTITY = COALESCE(@QUANTITY, 0);
  SET @STOCK += @QUANTITY;
  SET @QUANTITY = 0;
  SELECT @QUANTITY = SUM(IIF(SIDE = 'D', QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1), 0) -
  IIF(SIDE = 'C', QUANTITY / IIF(B.CONVERSION > 0, B.CONVERSION, 1), 0))
  FROM ONEX.GDBAL AS G INNER JOIN ONEX.BATCH AS B ON G.BATCH = B.ID WHERE
  G.GOODS = @GOODS AND
  IIF(@BATCH > 0, IIF(G.BATCH = @BATCH, 'Y', 'N'), 'Y') = 'Y' AND
  IIF(@LOCATION > 0, IIF(G.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y' AND
  G.TYPE = 'T' AND G.DATE <= @DATE;
  SET @QUANTITY = COALESCE(@QUANTITY, 0);
  SET @STOCK += @QUANTITY;
  RETURN @STOCK;
END;";
        }

        public static string GetPolicyPrice()
        {
            return
@"
CREATE FUNCTION ONEX.GETPOLICYPRICE (@PRICINGPOLICY INT, @GOODS INT, @DOCUMENT INT, @DATE DATETIME)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @RATE DECIMAL(18,4) = 0;
  IF @DOCUMENT <= 9 OR @DOCUMENT >= 13
  BEGIN
    SELECT @RATE = IIF(@DOCUMENT <= 6 OR @DOCUMENT = 13 OR @DOCUMENT = 15, PURCHASE, SALES) FROM ONEX.PRICING 
    WHERE PRICINGPOLICY = @PRICINGPOLICY AND GOODS = @GOODS AND STARTED <= @DATE AND (ENDED IS NULL OR ENDED >= @DATE);
    SET @RATE = COALESCE(@RATE, 0);
  END;
  RETURN @RATE;
END;";
        }

        /// <summary>
        /// ONEX.GETPOLICYDISCOUNT mirrors GETPOLICYPRICE's document ranges and validity window,
        /// returning PDISCOUNT where that function would pick PURCHASE, and DISCOUNT where it would
        /// pick SALES.
        /// </summary>
        public static string GetPolicyDiscount()
        {
            return
@"
CREATE FUNCTION ONEX.GETPOLICYDISCOUNT (@PRICINGPOLICY INT, @GOODS INT, @DOCUMENT INT, @DATE DATETIME)
RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @RATE DECIMAL(18,4) = 0;
  IF @DOCUMENT <= 9 OR @DOCUMENT >= 13
  BEGIN
    SELECT @RATE = IIF(@DOCUMENT <= 6 OR @DOCUMENT = 13 OR @DOCUMENT = 15, PDISCOUNT, DISCOUNT) FROM ONEX.PRICING 
    WHERE PRICINGPOLICY = @PRICINGPOLICY AND GOODS = @GOODS AND STARTED <= @DATE AND (ENDED IS NULL OR ENDED >= @DATE);
    SET @RATE = COALESCE(@RATE, 0);
  END;
  RETURN @RATE;
END;";
        }

        /// <summary>
        /// ONEX.GETPONAME returns the NAME of the ONEX.PRODUCTION row with the id, or an empty
        /// string.
        /// </summary>
        public static string GetPOName()
        {
            return
@"
CREATE FUNCTION ONEX.GETPONAME (@ID INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.PRODUCTION WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETMUREASON returns the NAME of a MACHINEUSEREASON row, or an empty string when it
        /// is missing.
        /// </summary>
        public static string GetMUReason()
        {
            return
@"
CREATE FUNCTION ONEX.GETMUREASON (@REASON INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.MACHINEUSEREASON WHERE ID = @REASON;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETFOREMANNAME returns the FOREMAN NAME for the id, defaulting to an empty string.
        /// </summary>
        public static string GetForemanName()
        {
            return
@"
CREATE FUNCTION ONEX.GETFOREMANNAME (@FOREMAN INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.FOREMAN WHERE ID = @FOREMAN;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        public static string GetProductionName()
        {
            return
@"
CREATE FUNCTION ONEX.GETPRODUCTIONNAME (@PRODUCTION INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.PRODUCTION WHERE ID = @PRODUCTION;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETMACHINENAME returns the MACHINE NAME for the id, or an empty string.
        /// </summary>
        public static string GetMachineName()
        {
            return
@"
CREATE FUNCTION ONEX.GETMACHINENAME (@MACHINE INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.MACHINE WHERE ID = @MACHINE;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        public static string GetAnyRate()
        {
            return
@"
CREATE FUNCTION ONEX.GETANYRATE (@GOODS INT, @BATCH INT, @WHAT CHAR(1)) RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @RATE DECIMAL(18,4) = 0;
  IF @BATCH = 0
  BEGIN
    SELECT @BATCH = DEFBATCH FROM ONEX.GOODS WHERE ID = @GOODS;
    SET @BATCH = COALESCE(@BATCH, 0);
    IF @BATCH = 0
    BEGIN
      SELECT @BATCH = MAX(ID) FROM ONEX.BATCH WHERE GOODS = @GOODS;
    END;
    SET @BATCH = COALESCE(@BATCH, 0);
  END;
  IF @BATCH > 0
  BEGIN
    SELECT @RATE = CASE WHEN @WHAT = 'P' THEN PRATE
    WHEN @WHAT = 'M' THEN MRP
    WHEN @WHAT = 'O' THEN COSTRATE
    WHEN @WHAT = 'A' THEN SRATEA
    WHEN @WHAT = 'B' THEN SRATEB
    WHEN @WHAT = 'C' THEN SRATEC
    WHEN @WHAT = 'D' THEN SRATED
    ELSE 0 END FROM ONEX.BATCH WHERE ID = @BATCH;
  END;
  SET @RATE = COALESCE(@RATE, 0);
  RETURN @RATE;
END;";
        }

        /// <summary>
        /// ONEX.GETACCOUNTRELATION takes the account's POSADDRESS with the lowest ID and returns
        /// the name of its RELATION. The outer join keeps an address with no relation, and the
        /// COALESCE turns that NULL name into an empty string.
        /// </summary>
        public static string GetAccountRelation()
        {
            return
@"
CREATE FUNCTION ONEX.GETACCOUNTRELATION (@ACCOUNT INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100) = '';
  SELECT TOP(1) @NAME = R.NAME FROM ONEX.POSADDRESS AS P LEFT OUTER JOIN ONEX.RELATION AS R ON P.RELATION = R.ID
  WHERE P.ACCOUNT = @ACCOUNT ORDER BY P.ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETSCHEMEID looks for a SCHEME for the state in three steps, stopping at the first
        /// hit. First a scheme tied to the goods itself. Then one tied to the goods' own group.
        /// Then one whose group is among those returned by GOODSGROUPPARENTS for that group. A
        /// goods without a group stops after the first step, and 0 means no scheme was found.
        /// </summary>
        public static string GetSchemeId()
        {
            return
@"
CREATE FUNCTION ONEX.GETSCHEMEID (@GOODS INT, @STATE INT) RETURNS INT
AS
BEGIN
  DECLARE @SID INT = 0;
  DECLARE @GOODSGROUP INT = 0;
  SELECT @SID = ID FROM ONEX.SCHEME WHERE GOODS = @GOODS AND STATE = @STATE;
  SET @SID = COALESCE(@SID, 0);
  IF @SID = 0
  BEGIN
    SELECT @GOODSGROUP = GOODSGROUP FROM ONEX.GOODS WHERE ID = @GOODS;
    SET @GOODSGROUP = COALESCE(@GOODSGROUP, 0);
    IF @GOODSGROUP > 0
    BEGIN
      SELECT @SID = ID FROM ONEX.SCHEME WHERE GOODSGROUP = @GOODSGROUP AND STATE = @STATE;
      SET @SID = COALESCE(@SID, 0);
      IF @SID = 0
      BEGIN
        SELECT TOP(1) @SID = ID FROM ONEX.SCHEME WHERE STATE = @STATE AND GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPPARENTS(@GOODSGROUP));
        SET @SID = COALESCE(@SID, 0);
      END;
    END;
  END;
  RETURN @SID;
END;";
        }

        /// <summary>
        /// ONEX.GETDOCAMOUNT starts from the transaction's AMOUNT and its document's MAINSIDE.
        /// Documents 3 and below return the amount unchanged. For later documents it nets DEBIT -
        /// CREDIT of the 'O' FINTRANS rows that post either to the transaction's own account or to
        /// a cash account. It adds that net when MAINSIDE is 'D' and subtracts it otherwise, so
        /// amount 1000 with a net of -300 on a 'D' document gives 700. A missing transaction, or
        /// one whose document row is missing, gives 0.
        /// </summary>
        public static string GetDocAmount()
        {
            return
@"
CREATE FUNCTION ONEX.GETDOCAMOUNT (@TRANS INT) RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @TID INT;
  DECLARE @ACCOUNT INT;
  DECLARE @DOCUMENT INT;
  DECLARE @AMOUNT DECIMAL(18, 4);
  DECLARE @MAINSIDE CHAR(1);
  DECLARE @DOCAMOUNT DECIMAL(18, 4) = 0;
  DECLARE @PAID DECIMAL(18, 4);
  SELECT @TID = T.ID, @DOCUMENT = T.DOCUMENT, @ACCOUNT = T.ACCOUNT, @AMOUNT = T.AMOUNT, @MAINSIDE = D.MAINSIDE
  FROM ONEX.TRANS AS T INNER JOIN ONEX.DOCUMENT AS D ON T.DOCUMENT = D.ID WHERE T.ID = @TRANS;
  IF @TID IS NOT NULL
  BEGIN
    SET @DOCAMOUNT = @AMOUNT;
    IF @DOCUMENT > 3
    BEGIN
      SELECT @PAID = SUM(F.DEBIT - F.CREDIT) FROM ONEX.FINTRANS AS F INNER JOIN ONEX.ACCOUNT AS A ON F.ACCOUNT = A.ID
      WHERE F.TRANS = @TRANS AND F.TYPE = 'O' AND (F.ACCOUNT = @ACCOUNT OR A.CASH = 'Y');
      SET @PAID = COALESCE(@PAID, 0);
      IF @MAINSIDE = 'D'
      BEGIN
        SET @DOCAMOUNT = @DOCAMOUNT + @PAID;
      END
      ELSE
      BEGIN
        SET @DOCAMOUNT = @DOCAMOUNT - @PAID;
      END;
    END;
  END;
  RETURN @DOCAMOUNT;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSCATEGORY resolves the goods' GOODSGROUP id to that group's NAME. A goods
        /// row with no group, or a missing group, yields an empty string.
        /// </summary>
        public static string GetGoodsCategory()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSCATEGORY (@GOODS INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @CATEGORY INT;
  DECLARE @NAME VARCHAR(100) = '';
  SELECT @CATEGORY = GOODSGROUP FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @CATEGORY = COALESCE(@CATEGORY, 0);
  IF @CATEGORY > 0
  BEGIN
    SELECT @NAME = NAME FROM ONEX.GOODSGROUP WHERE ID = @CATEGORY;
    SET @NAME = COALESCE(@NAME, '');
  END;
  RETURN @NAME;
END;";
        }

        public static string GetOlRate()
        {
            return
@"
CREATE FUNCTION ONEX.GETOLRATE (@GOODS INT, @WHAT CHAR(1)) RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @BATCH INT;
  DECLARE @RATE DECIMAL(18,4) = 0;
  SELECT @BATCH = DEFBATCH FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @BATCH = COALESCE(@BATCH, 0);
  IF @BATCH = 0
  BEGIN
    SELECT @BATCH = MAX(ID) FROM ONEX.BATCH WHERE GOODS = @GOODS;
  END;
  SET @BATCH = COALESCE(@BATCH, 0);
  IF @BATCH > 0
  BEGIN 
    SELECT @RATE = CASE WHEN @WHAT = 'P' THEN PRATE 
    WHEN @WHAT = 'M' THEN MRP
    WHEN @WHAT = 'O' THEN COSTRATE
    WHEN @WHAT = 'A' THEN SRATEA
    WHEN @WHAT = 'B' THEN SRATEB
    WHEN @WHAT = 'C' THEN SRATEC 
    WHEN @WHAT = 'D' THEN SRATED
    ELSE 0 END FROM ONEX.BATCH WHERE ID = @BATCH;
  END;
  SET @RATE = COALESCE(@RATE, 0);
  RETURN @RATE; 
END;";
        }

        /// <summary>
        /// ONEX.GETSTAMP summarises 'R' rows in ONEX.TRANS as 'count-maxid'. For example, 250 rows
        /// whose largest ID is 310 give '250-310', and an empty table gives '0-0'. The value
        /// changes when such rows are inserted or deleted, but not when existing rows are edited.
        /// </summary>
        public static string GetStamp()
        {
            return
@"
CREATE FUNCTION ONEX.GETSTAMP()
RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @COUNT INT = 0;
  DECLARE @MAXID INT = 0;
  DECLARE @STAMP VARCHAR(50);
  SELECT @COUNT = COUNT(*) FROM ONEX.TRANS WHERE TYPE = 'R';
  SET @COUNT = COALESCE(@COUNT, 0);
  SELECT @MAXID = MAX(ID) FROM ONEX.TRANS WHERE TYPE = 'R';
  SET @MAXID = COALESCE(@MAXID, 0);
  SET @STAMP = LTRIM(RTRIM(STR(@COUNT))) + '-' + LTRIM(RTRIM(STR(@MAXID)));
  RETURN @STAMP; 
END;";
        }

        /// <summary>
        /// ONEX.PEOPLEMOBILE returns MOBILE straight from a POSADDRESS id, without going through a
        /// person or card as CARDMOBILE does.
        /// </summary>
        public static string PeopleMobile()
        {
            return
@"
CREATE FUNCTION ONEX.PEOPLEMOBILE (@POSADDRESS INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @MOBILE VARCHAR(50);
  SELECT @MOBILE = MOBILE FROM ONEX.POSADDRESS WHERE ID = @POSADDRESS;
  SET @MOBILE = COALESCE(@MOBILE, '');
  RETURN @MOBILE;
END;";
        }

        /// <summary>
        /// ONEX.GETNOTE returns the NOTE text attached to an inventory line in NOTETRANS, or an
        /// empty string.
        /// </summary>
        public static string GetNote()
        {
            return
@"
CREATE FUNCTION ONEX.GETNOTE (@INVTRANS INT)
RETURNS VARCHAR(MAX)
AS
BEGIN
  DECLARE @NOTE VARCHAR(MAX);
  SELECT @NOTE = NOTE FROM ONEX.NOTETRANS WHERE INVTRANS = @INVTRANS;
  SET @NOTE = COALESCE(@NOTE, '');
  RETURN @NOTE;
END;";
        }

        /// <summary>
        /// ONEX.GETUNAME returns the NVARCHAR UNAME from GOODSINFO, so non-ASCII text survives,
        /// unlike the VARCHAR lookups around it.
        /// </summary>
        public static string GetUname()
        {
            return
@"
CREATE FUNCTION ONEX.GETUNAME (@GOODS INT) RETURNS NVARCHAR(100)
AS
BEGIN
  DECLARE @UNAME NVARCHAR(100) = '';
  SELECT @UNAME = UNAME FROM ONEX.GOODSINFO WHERE GOODS = @GOODS;
  SET @UNAME = COALESCE(@UNAME, '');
  RETURN @UNAME;
END;";
        }

        /// <summary>
        /// ONEX.GETPARTNUMBER returns PARTNUMBER from GOODSINFO for the goods, or an empty string.
        /// </summary>
        public static string GetPartNumber()
        {
            return
@"
CREATE FUNCTION ONEX.GETPARTNUMBER (@GOODS INT) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @PART VARCHAR(20) = '';
  SELECT @PART = PARTNUMBER FROM ONEX.GOODSINFO WHERE GOODS = @GOODS;
  SET @PART = COALESCE(@PART, '');
  RETURN @PART;
END;";
        }

        /// <summary>
        /// ONEX.GETNEXTNUMBER builds the next document number for a series and financial year. The
        /// number is the series PREFIX, plus the last two digits of the year's ENDDATE year, plus a
        /// running SUFFIX. A series with no row or zero WIDTH, or whose prefix leaves no width,
        /// raises error 99999 before any counter changes. For example, prefix 'S' and a year ending
        /// in 07 give 'S07'; width 8 leaves 5, so suffix 42 becomes 'S0700042' with ZERO = 'Y' and
        /// 'S0742' without it.
        /// </summary>
        public static string GetNextNumber()
        {
            // XACT_ABORT makes any runtime error roll back the open transaction. The UPDLOCK,
            // HOLDLOCK read keeps the YEARSERIES row, or its missing key range, locked until
            // commit, so two concurrent callers for the same series and year cannot read the same
            // suffix. A first call inserts the row and starts counting from 1. The too-long check
            // runs after COMMIT, so by the time it throws the counter has already moved on.
            return
@"
CREATE PROCEDURE ONEX.GETNEXTNUMBER (@FINYEAR INT, @SERIES INT, @NUMBER VARCHAR(20) OUTPUT)
AS
SET NOCOUNT ON;
SET XACT_ABORT ON;
DECLARE @DATE DATETIME;
DECLARE @PREFIX VARCHAR(15) = '';
DECLARE @ZERO CHAR(1);
DECLARE @WIDTH INT;
DECLARE @SUFFIX INT;
DECLARE @FINPART VARCHAR(4);
DECLARE @ENO INT = 99999;
DECLARE @ERROR VARCHAR(200);
SET @NUMBER = '';
SELECT @PREFIX = PREFIX, @WIDTH = WIDTH, @ZERO = ZERO FROM ONEX.SERIES WHERE ID = @SERIES;
SET @WIDTH = COALESCE(@WIDTH, 0);
IF @WIDTH = 0
BEGIN
  SET @ERROR = 'Number Series is not availble now !';
  THROW @ENO, @ERROR, 51;
END;
SELECT @DATE = ENDDATE FROM ONEX.FINYEAR WHERE ID = @FINYEAR;
SET @FINPART = RIGHT(LTRIM(RTRIM(STR(YEAR(@DATE)))),2);
SET @PREFIX = @PREFIX + @FINPART;
SET @WIDTH = @WIDTH - LEN(@PREFIX);
IF @WIDTH <= 0
BEGIN
  SET @ERROR = 'Number width is not sufficient !';
  THROW @ENO, @ERROR, 51;
END;
BEGIN TRANSACTION;
SELECT @SUFFIX = SUFFIX FROM ONEX.YEARSERIES WITH (UPDLOCK, HOLDLOCK) WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;
IF @@ROWCOUNT = 0
BEGIN
  INSERT INTO ONEX.YEARSERIES (SERIES, FINYEAR) VALUES (@SERIES, @FINYEAR);
  SET @SUFFIX = 0;
END;
SET @SUFFIX = @SUFFIX + 1;
UPDATE ONEX.YEARSERIES SET SUFFIX = @SUFFIX WHERE SERIES = @SERIES AND FINYEAR = @FINYEAR;
COMMIT TRANSACTION;
SET @NUMBER = LTRIM(RTRIM(STR(@SUFFIX)));
IF LEN(@NUMBER) > @WIDTH
BEGIN
  SET @ERROR = 'Number width is not sufficient !';
  THROW @ENO, @ERROR, 51;
END;
SET @NUMBER = @PREFIX + IIF(@ZERO = 'Y', REPLICATE('0', @WIDTH - LEN(@NUMBER)), '') + @NUMBER;
SET @NUMBER = LTRIM(RTRIM(@NUMBER));
RETURN;";
        }

        /// <summary>
        /// ONEX.ISWOINVOICED returns 'Y' when any 'R' transaction of document 7 carries the given
        /// work order, and 'N' otherwise.
        /// </summary>
        public static string IsWOInvoiced()
        {
            return
@"
CREATE FUNCTION ONEX.ISWOINVOICED (@WORKORDER INT)
RETURNS CHAR(1) AS
BEGIN
  DECLARE @PRESENT CHAR(1) = 'N';
  IF EXISTS (SELECT ID FROM ONEX.TRANS WHERE TYPE = 'R' AND DOCUMENT = 7 AND WORKORDER = @WORKORDER)
  BEGIN
    SET @PRESENT = 'Y';
  END;
  RETURN @PRESENT;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSGS returns the goods' TYPE code and falls back to 'G' for a missing row or
        /// NULL type.
        /// </summary>
        public static string GetGoodsGS()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSGS (@GOODS INT)
RETURNS CHAR(1) AS
BEGIN
  DECLARE @GS CHAR(1) = 'G';
  SELECT @GS = TYPE FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @GS = COALESCE(@GS, 'G');
  RETURN @GS;
END;";
        }

        /// <summary>
        /// ONEX.DOCTYPE returns the INVOICETYPE SHORTNAME for the id, with 'INV' when no row or a
        /// NULL name is found.
        /// </summary>
        public static string DocType()
        {
            return
@"
CREATE FUNCTION ONEX.DOCTYPE (@ID INT) RETURNS VARCHAR(10)
AS
BEGIN
  DECLARE @DOCTYPE VARCHAR(10) = 'INV';
  SELECT @DOCTYPE = SHORTNAME FROM ONEX.INVOICETYPE WHERE ID = @ID;
  SET @DOCTYPE = COALESCE(@DOCTYPE, 'INV');
  RETURN @DOCTYPE;
END;";
        }

        /// <summary>
        /// The C# method VehicleType creates a function named ONEX.VEHTYPE, and that name is the
        /// one the removal list drops. The function returns the VEHICLETYPE SHORTNAME, or 'R' when
        /// there is none.
        /// </summary>
        public static string VehicleType()
        {
            return
@"
CREATE FUNCTION ONEX.VEHTYPE (@ID INT) RETURNS VARCHAR(10)
AS
BEGIN
  DECLARE @VTYPE VARCHAR(10) = 'R';
  SELECT @VTYPE = SHORTNAME FROM ONEX.VEHICLETYPE WHERE ID = @ID;
  SET @VTYPE = COALESCE(@VTYPE, 'R');
  RETURN @VTYPE;
END;";
        }

        public static string RONumber()
        {
            return
@"
CREATE FUNCTION ONEX.RONUMBER (@TRANS INT, @RO CHAR(1)) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @NUMBER VARCHAR(20) = '';
  SELECT @NUMBER = IIF(@RO = 'R', REFNUMBER, ORDNUMBER) FROM ONEX.TRANSINFO WHERE TRANS = @TRANS;
  SET @NUMBER = COALESCE(@NUMBER, '');
  RETURN @NUMBER;
END;";
        }

        /// <summary>
        /// ONEX.RODATE picks REFDATE for 'R' and ORDDATE otherwise, with no default, so a missing
        /// row or column gives NULL.
        /// </summary>
        public static string RODate()
        {
            return
@"
CREATE FUNCTION ONEX.RODATE (@TRANS INT, @RO CHAR(1)) RETURNS DATETIME
AS
BEGIN
  DECLARE @DATE DATETIME;
  SELECT @DATE = IIF(@RO = 'R', REFDATE, ORDDATE) FROM ONEX.TRANSINFO WHERE TRANS = @TRANS;
  RETURN @DATE;
END;";
        }

        /// <summary>
        /// ONEX.EINVOICED returns 'Y' when the transaction's TRANSCOMM row holds a non-empty IRN.
        /// LEN ignores trailing spaces, so an IRN of only spaces counts as not invoiced.
        /// </summary>
        public static string EInvoiced()
        {
            return
@"
CREATE FUNCTION ONEX.EINVOICED (@TRANS INT) RETURNS CHAR(1)
AS
BEGIN
  DECLARE @EINVOICED CHAR(1) = 'N';
  DECLARE @IRN VARCHAR(100) = '';
  SELECT @IRN = IRN FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS;
  SET @IRN = COALESCE(@IRN, '');
  IF LEN(@IRN) > 0
  BEGIN
    SET @EINVOICED = 'Y';
  END;
  RETURN @EINVOICED;
END;";
        }

        /// <summary>
        /// ONEX.EWAYBILLNO returns EWBNO from the transaction's TRANSCOMM row, or an empty string.
        /// </summary>
        public static string EWayBillNo()
        {
            return
@"
CREATE FUNCTION ONEX.EWAYBILLNO (@TRANS INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @EWBNO VARCHAR(50) = '';
  SELECT @EWBNO = EWBNO FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS;
  SET @EWBNO = COALESCE(@EWBNO, '');
  RETURN @EWBNO;
END;";
        }

        /// <summary>
        /// ONEX.ACKNO returns ACKNO from TRANSCOMM for the transaction, defaulting to an empty
        /// string.
        /// </summary>
        public static string AckNo()
        {
            return
@"
CREATE FUNCTION ONEX.ACKNO (@TRANS INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @ACKNO VARCHAR(50) = '';
  SELECT @ACKNO = ACKNO FROM ONEX.TRANSCOMM WHERE TRANS = @TRANS;
  SET @ACKNO = COALESCE(@ACKNO, '');
  RETURN @ACKNO;
END;";
        }

        /// <summary>
        /// ONEX.GETTRANSLOCATION returns the LOCATION of a transaction, or 0 when the transaction
        /// is missing or has no location.
        /// </summary>
        public static string GetTransLocation()
        {
            return
@"
CREATE FUNCTION ONEX.GETTRANSLOCATION (@TRANS INT) RETURNS INT
AS
BEGIN
  DECLARE @LOCATION INT;
  SELECT @LOCATION = LOCATION FROM ONEX.TRANS WHERE ID = @TRANS;
  SET @LOCATION = COALESCE(@LOCATION, 0);
  RETURN @LOCATION;
END;";
        }

        /// <summary>
        /// ONEX.GETVENDOR groups the goods' document-4 'R' lines by transaction date, optionally
        /// within one location. It keeps only dates whose highest ACCOUNT id is above 8 and returns
        /// that highest id for the latest such date. If the latest date has accounts 5 and 20 the
        /// result is 20. A date with only accounts 3 and 8 is skipped, and the search falls back to
        /// earlier dates. It returns 0 when no date qualifies.
        /// </summary>
        public static string GetVendor()
        {
            return
@"
CREATE FUNCTION ONEX.GETVENDOR (@GOODS INT, @LOCATION INT) RETURNS INT
AS
BEGIN
  DECLARE @VENDOR INT = 0;
  SELECT @VENDOR = (SELECT TOP(1) MAX(T.ACCOUNT) FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID
  WHERE T.DOCUMENT = 4 AND T.TYPE = 'R' AND I.GOODS = @GOODS AND IIF(@LOCATION > 0, IIF(T.LOCATION = @LOCATION, 'Y', 'N'), 'Y') = 'Y'
  GROUP BY T.DATE HAVING MAX(T.ACCOUNT) > 8 ORDER BY T.DATE DESC);
  SET @VENDOR = COALESCE(@VENDOR, 0);
  RETURN @VENDOR;
END;";
        }

        public static string GetTax()
        {
            return
@"
CREATE FUNCTION ONEX.GETTAX (@INVTRANS INT, @TAXTYPE INT, @TAXPOSTED CHAR(1)) RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @GST DECIMAL(18,4) = 0;
  IF @TAXPOSTED = 'Y'
  BEGIN 
    SELECT @GST = G.TAX FROM ONEX.GSTTRANS AS G WHERE G.INVTRANS = @INVTRANS AND G.TAXTYPE = @TAXTYPE;
  END;
  SET @GST = COALESCE(@GST, 0);
  RETURN @GST;
END;";
        }

        /// <summary>
        /// ONEX.ISCASH returns the account's CASH flag, treating a missing account or NULL flag as
        /// 'N'.
        /// </summary>
        public static string IsCash()
        {
            return
@"
CREATE FUNCTION ONEX.ISCASH (@ACCOUNT INT)
RETURNS CHAR(1) AS
BEGIN
  DECLARE @CASH CHAR(1);
  SELECT @CASH = CASH FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;
  SET @CASH = COALESCE(@CASH, 'N');
  RETURN @CASH;
END;";
        }

        /// <summary>
        /// ONEX.GETITEMDESCRIPTION returns the ITEMINFO DESCRIPTION only when exactly one ITEMTRANS
        /// row is linked to the inventory line. With zero or several items, or no description, it
        /// returns an empty string.
        /// </summary>
        public static string GetItemDescription()
        {
            return
@"
CREATE FUNCTION ONEX.GETITEMDESCRIPTION (@INVTRANS INT) RETURNS VARCHAR(MAX)
AS
BEGIN
  DECLARE @COUNT INT;
  DECLARE @ITEM INT;
  DECLARE @DESCRIPTION VARCHAR(MAX);
  SELECT @COUNT = COUNT(*) FROM ONEX.ITEMTRANS WHERE INVTRANS = @INVTRANS;
  IF @COUNT = 1 
  BEGIN
    SELECT @ITEM = ITEM FROM ONEX.ITEMTRANS WHERE INVTRANS = @INVTRANS;
    SET @ITEM = COALESCE(@ITEM, 0);
    IF @ITEM > 0
    BEGIN
      SELECT @DESCRIPTION = DESCRIPTION FROM ONEX.ITEMINFO WHERE ITEM = @ITEM;
    END;
  END;
  SET @DESCRIPTION = COALESCE(@DESCRIPTION, '');
  RETURN @DESCRIPTION;
END;";
        }

        public static string GetItemProperties()
        {
            return
@"
CREATE FUNCTION ONEX.GETITEMPROPERTIES (@INVTRANS INT) RETURNS XML
AS
BEGIN
  DECLARE @GOODS INT;
  DECLARE @UNIT CHAR(1);
  DECLARE @COUNT INT;
  DECLARE @ITEM INT;
  DECLARE @PROPERTIES XML = NULL;
  SELECT @GOODS = G.ID, @UNIT = G.ITEM FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID WHERE I.ID = @INVTRANS;
  IF @UNIT = 'N'
  BEGIN
    SELECT @PROPERTIES = PROPERTIES FROM ONEX.GOODSINFO WHERE GOODS = @GOODS;
  END
  ELSE
  BEGIN
    SELECT @COUNT = COUNT(*) FROM ONEX.ITEMTRANS WHERE INVTRANS = @INVTRANS;
    IF @COUNT = 1 
    BEGIN
      SELECT @ITEM = ITEM FROM ONEX.ITEMTRANS WHERE INVTRANS = @INVTRANS;
      SET @ITEM = COALESCE(@ITEM, 0);
      IF @ITEM > 0
      BEGIN
        SELECT @PROPERTIES = PROPERTIES FROM ONEX.ITEMINFO WHERE ITEM = @ITEM;
      END;
    END;
  END;
  RETURN @PROPERTIES;
END;";
        }

        public static string GetMainTaxFromHSN()
        {
            return
@"
CREATE FUNCTION ONEX.GETMAINTAXFROMHSN (@HSN INT, @MAINTAX INT) RETURNS INT
AS
BEGIN
  DECLARE @GST INT;
  SELECT @GST = MAINTAX FROM ONEX.HSN WHERE ID = @HSN;
  SET @GST = COALESCE(@GST, 0);
  IF @GST = 0
  BEGIN
    SET @GST = @MAINTAX;
  END;
  RETURN @GST;
END;";
        }

        /// <summary>
        /// ONEX.VALIDHSN returns 'Y' when a HSNSAC row with the code exists with a non-zero ID, so
        /// a row stored with ID 0 also reads as 'N'.
        /// </summary>
        public static string ValidHSN()
        {
            return
@"
CREATE FUNCTION ONEX.VALIDHSN (@CODE VARCHAR(20))
RETURNS CHAR(1) AS
BEGIN
  DECLARE @ID INT;
  DECLARE @PRESENT CHAR(1) = 'Y';
  SELECT @ID = ID FROM ONEX.HSNSAC WHERE CODE = @CODE;
  SET @ID = COALESCE(@ID, 0);
  IF @ID = 0 
  BEGIN
    SET @PRESENT = 'N';
  END;
  RETURN @PRESENT;
END;";
        }

        /// <summary>
        /// ONEX.GETHSNDESCRIPTION looks up the HSNSAC DESCRIPTION by code text rather than by id,
        /// returning an empty string when absent.
        /// </summary>
        public static string GetHSNDescription()
        {
            return
@"
CREATE FUNCTION ONEX.GETHSNDESCRIPTION (@CODE VARCHAR(20))
RETURNS VARCHAR(MAX)
AS
BEGIN
  DECLARE @DESCRIPTION VARCHAR(MAX);
  SELECT @DESCRIPTION = DESCRIPTION FROM ONEX.HSNSAC WHERE CODE = @CODE;
  SET @DESCRIPTION = COALESCE(@DESCRIPTION, '');
  RETURN @DESCRIPTION;
END;";
        }

        /// <summary>
        /// ONEX.GETBATCHNAME returns the BATCH NAME for the id, or an empty string.
        /// </summary>
        public static string GetBatchName()
        {
            return
@"
CREATE FUNCTION ONEX.GETBATCHNAME (@BATCH INT) RETURNS VARCHAR(30)
AS
BEGIN
  DECLARE @NAME VARCHAR(30);
  SELECT @NAME = NAME FROM ONEX.BATCH WHERE ID = @BATCH;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSSHORTCOMPANY goes from the goods to its GOODSCOMPANY id and returns that
        /// company's SHORTNAME. A goods row with no company skips the second lookup and returns an
        /// empty string.
        /// </summary>
        public static string GetGoodsShortCompany()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSSHORTCOMPANY (@GOODS INT) RETURNS VARCHAR(15)
AS
BEGIN
  DECLARE @COMPANY INT = 0;
  DECLARE @SHORTNAME VARCHAR(15) = '';
  SELECT @COMPANY = GOODSCOMPANY FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @COMPANY = COALESCE(@COMPANY, 0);
  IF @COMPANY > 0
  BEGIN
    SELECT @SHORTNAME = SHORTNAME FROM ONEX.GOODSCOMPANY WHERE ID = @COMPANY;
    SET @SHORTNAME = COALESCE(@SHORTNAME, '');
  END;
  RETURN @SHORTNAME;
END;";
        }

        /// <summary>
        /// ONEX.GETBIN returns the BIN text stored for the goods at the location, or an empty
        /// string.
        /// </summary>
        public static string GetBin()
        {
            return
@"
CREATE FUNCTION ONEX.GETBIN (@GOODS INT, @LOCATION INT) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @BIN VARCHAR(20);
  SELECT @BIN = BIN FROM ONEX.BIN WHERE GOODS = @GOODS AND LOCATION = @LOCATION;
  SET @BIN = COALESCE(@BIN, '');
  RETURN @BIN;
END;";
        }

        /// <summary>
        /// ONEX.GETWORKORDERNAME returns the WORKORDER NAME, defaulting to an empty string.
        /// </summary>
        public static string GetWorkOrderName()
        {
            return
@"
CREATE FUNCTION ONEX.GETWORKORDERNAME (@WORKORDER INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.WORKORDER WHERE ID = @WORKORDER;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETATTRIBUTENAME reads NAME from ATTRIBUTEDOMAIN by id, with an empty string for no
        /// match.
        /// </summary>
        public static string GetAttributeName()
        {
            return
@"
CREATE FUNCTION ONEX.GETATTRIBUTENAME (@ATTRIBUTE INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.ATTRIBUTEDOMAIN WHERE ID = @ATTRIBUTE;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        public static string GetDisplayGoodsGroup()
        {
            return
@"
CREATE FUNCTION ONEX.GETDISPLAYGOODSGROUP(@GOODS INT)
RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100) = '';
  DECLARE @EXIT CHAR(1) = 'N';
  DECLARE @GROUP INT;
  DECLARE @PARENT INT;
  DECLARE @ID INT;
  DECLARE @DISPLAY CHAR(1);
  SELECT @GROUP = GOODSGROUP FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @GROUP = COALESCE(@GROUP, 0);
  IF @GROUP = 0
  BEGIN
    SET @EXIT = 'Y';
  END;
  WHILE @EXIT = 'N'
  BEGIN
    SET @ID = 0;
    SET @PARENT = 0;
    SET @NAME = '';
    SELECT @ID = ID, @NAME = NAME, @PARENT = PARENT, @DISPLAY = DISPLAY FROM ONEX.GOODSGROUP WHERE ID = @GROUP;
    SET @ID = COALESCE(@ID, 0);
    IF @ID = 0
    BEGIN
      SET @EXIT = 'Y';
    END;
    ELSE
    BEGIN
      IF @PARENT = 0 OR @DISPLAY = 'Y'
      BEGIN
        SET @EXIT = 'Y';
      END;
      ELSE
      BEGIN
        SET @GROUP = @PARENT;
      END;
    END;
  END;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETTRANSNAME uses the transaction's own NAME when it is not empty. Otherwise it
        /// uses the person's name, and then the account's name. LEN ignores trailing spaces, so a
        /// blank NAME also falls through to the next source.
        /// </summary>
        public static string GetTransName()
        {
            return
@"
CREATE FUNCTION ONEX.GETTRANSNAME (@TRANS INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @ACCOUNT INT;
  DECLARE @PEOPLE INT;
  DECLARE @NAME VARCHAR(100) = '';
  SELECT @NAME = NAME, @ACCOUNT = ACCOUNT, @PEOPLE = PEOPLE FROM ONEX.TRANS WHERE ID = @TRANS;
  SET @NAME = COALESCE(@NAME, '');
  SET @ACCOUNT = COALESCE(@ACCOUNT, 0);
  SET @PEOPLE = COALESCE(@PEOPLE, 0);
  IF LEN(@NAME) = 0 AND @PEOPLE > 0
  BEGIN
    SELECT @NAME = ONEX.GETPEOPLE(@PEOPLE);
    SET @NAME = COALESCE(@NAME, '');
  END;
  IF LEN(@NAME) = 0 AND @ACCOUNT > 0
  BEGIN
    SELECT @NAME = ONEX.GETACCOUNT(@ACCOUNT);
    SET @NAME = COALESCE(@NAME, '');
  END;
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSNAME returns the goods NAME, or an empty string for an unknown id.
        /// </summary>
        public static string GetGoodsName()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSNAME (@GOODS INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSCODE returns the goods CODE, or an empty string for an unknown id or NULL
        /// code.
        /// </summary>
        public static string GetGoodsCode()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSCODE (@GOODS INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @CODE VARCHAR(50);
  SELECT @CODE = CODE FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @CODE = COALESCE(@CODE, '');
  RETURN @CODE;
END;";
        }

        public static string GetParticulars()
        {
            return
@"
CREATE FUNCTION ONEX.GETPARTICULARS (@TRANS INT, @OACCOUNT INT, @DOCUMENT INT)
RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @ACCOUNT INT = 0;
  DECLARE @NAME VARCHAR(50) = '';
  DECLARE @PARTICULARS VARCHAR(50) = '';
  IF @OACCOUNT > 0
  BEGIN
    SELECT @PARTICULARS = NAME FROM ONEX.ACCOUNT WHERE ID = @OACCOUNT;
    SET @PARTICULARS = COALESCE(@PARTICULARS, '');
  END;
  ELSE
  BEGIN
    SELECT @NAME = NAME FROM ONEX.DOCUMENT WHERE ID = @DOCUMENT;
    SET @NAME = COALESCE(@NAME, '');
    SET @PARTICULARS = 'Sundries [ ' + @NAME + ' ]';
  END;
  RETURN @PARTICULARS;
END;";
        }

        public static string GetParticularsEX()
        {
            return
@"
CREATE FUNCTION ONEX.GETPARTICULARSEX (@TRANS INT, @ACCOUNT INT, @OACCOUNT INT, @DOCUMENT INT)
RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(50) = '';
  DECLARE @PARTICULARS VARCHAR(100) = '';
  IF @OACCOUNT > 0
  BEGIN
    SELECT @PARTICULARS = NAME FROM ONEX.ACCOUNT WHERE ID = @OACCOUNT;
    SET @PARTICULARS = COALESCE(@PARTICULARS, '');
  END;
  ELSE
  BEGIN
    IF @DOCUMENT <= 2
    BEGIN
      SELECT @OACCOUNT = ACCOUNT FROM ONEX.FINTRANS WHERE TRANS = @TRANS AND ACCOUNT != @ACCOUNT AND TYPE = 'B';
      SET @OACCOUNT = COALESCE(@OACCOUNT, 0);
      IF @OACCOUNT = 0
      BEGIN
        SELECT @OACCOUNT = ACCOUNT FROM ONEX.FINTRANS WHERE TRANS = @TRANS AND ACCOUNT != @ACCOUNT AND TYPE = 'P';
        SET @OACCOUNT = COALESCE(@OACCOUNT, 0);
      END;
    END; 
    IF @OACCOUNT > 0
    BEGIN
      SELECT @PARTICULARS = NAME FROM ONEX.DOCUMENT WHERE ID = @DOCUMENT;
      SET @PARTICULARS = COALESCE(@PARTICULARS, '');
      SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @OACCOUNT;
      SET @NAME = COALESCE(@NAME, '');
      SET @PARTICULARS = @PARTICULARS + ' [ ' + @NAME + ' ]';
    END
    ELSE
    BEGIN
      SELECT @NAME = NAME FROM ONEX.DOCUMENT WHERE ID = @DOCUMENT;
      SET @NAME = COALESCE(@NAME, '');
      SET @PARTICULARS = 'Sundries [ ' + @NAME + ' ]';
    END; 
  END;
  RETURN @PARTICULARS;
END;";
        }

        /// <summary>
        /// ONEX.GETCOUNTRY returns the COUNTRY NAME for the id, or an empty string.
        /// </summary>
        public static string GetCountry()
        {
            return
@"
CREATE FUNCTION ONEX.GETCOUNTRY (@ID INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100) = '';
  SELECT @NAME = NAME FROM ONEX.COUNTRY WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETTRANSPORTER returns the TRANSPORTER NAME, defaulting to an empty string.
        /// </summary>
        public static string GetTransporter()
        {
            return
@"
CREATE FUNCTION ONEX.GETTRANSPORTER (@ID INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50) = '';
  SELECT @NAME = NAME FROM ONEX.TRANSPORTER WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETOPERATOR returns the OPERATOR id recorded on a SESSION row, or 0; GETUSERNAME
        /// turns that id into a name.
        /// </summary>
        public static string GetOperator()
        {
            return
@"
CREATE FUNCTION ONEX.GETOPERATOR (@ID INT) RETURNS INT
AS
BEGIN
  DECLARE @OPERATOR INT = 0;
  SELECT @OPERATOR = OPERATOR FROM ONEX.SESSION WHERE ID = @ID;
  SET @OPERATOR = COALESCE(@OPERATOR, 0);
  RETURN @OPERATOR;
END;";
        }

        /// <summary>
        /// ONEX.GETUSERNAME reads NAME from ONEX.OPERATOR by id, with an empty string for no match.
        /// </summary>
        public static string GetUserName()
        {
            return
@"
CREATE FUNCTION ONEX.GETUSERNAME (@ID INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50) = '';
  SELECT @NAME = NAME FROM ONEX.OPERATOR WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        public static string GetAccountGroup()
        {
            return
@"
CREATE FUNCTION ONEX.GETACCOUNTGROUP (@GROUP CHAR(1), @BID INT, @AID INT)
RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100);
  IF @GROUP = 'B'
  BEGIN 
    SELECT @NAME = NAME FROM ONEX.ACCOUNTGROUP WHERE ID = @BID;
  END;
  ELSE
  BEGIN
    SELECT @NAME = NAME FROM ONEX.ACCOUNTSGROUP WHERE ID = @AID;
  END;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETCHEQUE returns the CHEQUE text from the transaction's TRANSINFO row, or an empty
        /// string.
        /// </summary>
        public static string GetCheque()
        {
            return
@"
CREATE FUNCTION ONEX.GETCHEQUE (@TRANS INT) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @CHEQUE VARCHAR(20);
  SELECT @CHEQUE = CHEQUE FROM ONEX.TRANSINFO WHERE TRANS = @TRANS;
  SET @CHEQUE = COALESCE(@CHEQUE, '');
  RETURN @CHEQUE;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSBIN runs the same BIN lookup by goods and location as GETBIN, under its own
        /// name.
        /// </summary>
        public static string GetGoodsBin()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSBIN (@GOODS INT, @LOCATION INT) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @BIN VARCHAR(20);
  SELECT @BIN = BIN FROM ONEX.BIN WHERE GOODS = @GOODS AND LOCATION = @LOCATION;
  SET @BIN = COALESCE(@BIN, '');
  RETURN @BIN;
END;";
        }

        /// <summary>
        /// ONEX.GETACCOUNT returns the account NAME; GETTRANSNAME uses it as its last fallback.
        /// </summary>
        public static string GetAccount()
        {
            return
@"
CREATE FUNCTION ONEX.GETACCOUNT (@ID INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        public static string GetTransAccount()
        {
            return
@"
CREATE FUNCTION ONEX.GETTRANSACCOUNT (@ID INT, @MIXED CHAR(1)) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50) = '';
  IF @MIXED = 'Y'
  BEGIN 
    SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @ID;
  END;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETPEOPLE returns the PEOPLE NAME, with an empty string for no match; GETTRANSNAME
        /// calls it before trying the account.
        /// </summary>
        public static string GetPeople()
        {
            return
@"
CREATE FUNCTION ONEX.GETPEOPLE (@PEOPLE INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100);
  SELECT @NAME = NAME FROM ONEX.PEOPLE WHERE ID = @PEOPLE;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETSTATE returns the STATE NAME for the id, or an empty string.
        /// </summary>
        public static string GetState()
        {
            return
@"
CREATE FUNCTION ONEX.GETSTATE (@ID INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.STATE WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETSTATECODE returns the STATE CODE column instead of its name, defaulting to an
        /// empty string.
        /// </summary>
        public static string GetStateCode()
        {
            return
@"
CREATE FUNCTION ONEX.GETSTATECODE (@ID INT) RETURNS VARCHAR(10)
AS
BEGIN
  DECLARE @CODE VARCHAR(10);
  SELECT @CODE = CODE FROM ONEX.STATE WHERE ID = @ID;
  SET @CODE = COALESCE(@CODE, '');
  RETURN @CODE;
END;";
        }

        /// <summary>
        /// ONEX.GETDOCUMENT returns the DOCUMENT NAME for the id, or an empty string.
        /// </summary>
        public static string GetDocument()
        {
            return
@"
CREATE FUNCTION ONEX.GETDOCUMENT (@ID INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.DOCUMENT WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETHSN returns the HSN code text from ONEX.HSN by id; GETGOODSHSNCODE depends on
        /// it.
        /// </summary>
        public static string GetHSN()
        {
            return
@"
CREATE FUNCTION ONEX.GETHSN (@ID INT) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @NAME VARCHAR(20);
  SELECT @NAME = HSN FROM ONEX.HSN WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETDTYPE returns the document's DTYPE code, with an empty string when the row or
        /// value is missing.
        /// </summary>
        public static string GetDtype()
        {
            return
@"
CREATE FUNCTION ONEX.GETDTYPE (@DOCUMENT INT) RETURNS CHAR(3)
AS
BEGIN
  DECLARE @DTYPE CHAR(3);
  SELECT @DTYPE = DTYPE FROM ONEX.DOCUMENT WHERE ID = @DOCUMENT;
  SET @DTYPE = COALESCE(@DTYPE, '');
  RETURN @DTYPE;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSGROUP returns a group NAME from a group id, unlike GETGOODSCATEGORY, which
        /// starts from a goods id.
        /// </summary>
        public static string GetGoodsGroup()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSGROUP (@GOODSGROUP INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100);
  SELECT @NAME = NAME FROM ONEX.GOODSGROUP WHERE ID = @GOODSGROUP;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSLONGCOMPANY returns the full NAME of a goods company from the company id;
        /// GETGOODSSHORTCOMPANY gives the SHORTNAME instead.
        /// </summary>
        public static string GetGoodsLongCompany()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSLONGCOMPANY (@GOODSCOMPANY INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100);
  SELECT @NAME = NAME FROM ONEX.GOODSCOMPANY WHERE ID = @GOODSCOMPANY;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSMAINTAX returns the MAINTAX NAME for the id, or an empty string.
        /// </summary>
        public static string GetGoodsMainTax()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSMAINTAX (@MAINTAX INT) RETURNS VARCHAR(25)
AS
BEGIN
  DECLARE @NAME VARCHAR(25);
  SELECT @NAME = NAME FROM ONEX.MAINTAX WHERE ID = @MAINTAX;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        public static string GetRate()
        {
            return
@"
CREATE FUNCTION ONEX.GETRATE (@BATCH CHAR(1), @DEFBATCH INT, @WHAT CHAR(1)) RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @RATE DECIMAL(18,4) = 0;
  IF @BATCH = 'N' AND @DEFBATCH > 0
  BEGIN
    SELECT @RATE = CASE WHEN @WHAT = 'P' THEN PRATE
    WHEN @WHAT = 'M' THEN MRP
    WHEN @WHAT = 'O' THEN COSTRATE
    WHEN @WHAT = 'A' THEN SRATEA
    WHEN @WHAT = 'B' THEN SRATEB
    WHEN @WHAT = 'C' THEN SRATEC 
    WHEN @WHAT = 'D' THEN SRATED
    ELSE 0 END FROM ONEX.BATCH WHERE ID = @DEFBATCH;
  END;
  SET @RATE = COALESCE(@RATE, 0);
  RETURN @RATE; 
END;";
        }

        public static string GetUnit()
        {
            return
@"
CREATE FUNCTION ONEX.GETUNIT (@ID INT, @WHAT CHAR(1)) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @UNIT VARCHAR(20) = '';
  IF @ID > 0
  BEGIN
    SELECT @UNIT = CASE WHEN @WHAT = 'U' THEN UNIT ELSE DIVISION END FROM ONEX.UNIT WHERE ID = @ID;
  END;
  SET @UNIT = COALESCE(@UNIT, '');
  RETURN @UNIT;
END;";
        }

        public static string GetGoodsUnitName()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSUNITNAME (@GOODS INT, @DIVISION CHAR(1)) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @UNIT INT = 0;
  DECLARE @UNITNAME VARCHAR(20) = '';
  DECLARE @WHAT CHAR(1) = 'U';
  IF @DIVISION = 'Y'
  BEGIN
    SET @WHAT = 'D';
  END;
  SELECT @UNIT = UNIT FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @UNIT = COALESCE(@UNIT, 0);
  IF @UNIT > 0
  BEGIN
    SELECT @UNITNAME = ONEX.GETUNIT(@UNIT, @WHAT);
  END;
  SET @UNITNAME = COALESCE(@UNITNAME, '');
  RETURN @UNITNAME;
END;";
        }

        /// <summary>
        /// ONEX.GETCONVERSION returns a unit's CONVERSION factor, with 0 for an id of 0 or less, a
        /// missing row or a NULL value.
        /// </summary>
        public static string GetConversion()
        {
            return
@"
CREATE FUNCTION ONEX.GETCONVERSION (@ID INT) RETURNS DECIMAL(18,4)
AS
BEGIN
  DECLARE @CONVERSION DECIMAL(18,4) = 0;
  IF @ID > 0
  BEGIN
    SELECT @CONVERSION = CONVERSION FROM ONEX.UNIT WHERE ID = @ID;
  END;
  SET @CONVERSION = COALESCE(@CONVERSION, 0);
  RETURN @CONVERSION;
END;";
        }

        /// <summary>
        /// ONEX.GETLOCATION returns the LOCATION NAME, or an empty string.
        /// </summary>
        public static string GetLocation()
        {
            return
@"
CREATE FUNCTION ONEX.GETLOCATION (@ID INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100);
  SELECT @NAME = NAME FROM ONEX.LOCATION WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETDOCNAME reads NAME from ONEX.DOCNAME, a separate table from ONEX.DOCUMENT used
        /// by GETDOCUMENT.
        /// </summary>
        public static string GetDocName()
        {
            return
@"
CREATE FUNCTION ONEX.GETDOCNAME (@ID INT) RETURNS VARCHAR(50)
AS
BEGIN
  DECLARE @NAME VARCHAR(50);
  SELECT @NAME = NAME FROM ONEX.DOCNAME WHERE ID = @ID;
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETENTITY uses a letter to choose the lookup table: 'S' salesman, 'R' route, 'D'
        /// consultant, 'J' and 'B' both BOM, 'W' work order, 'P' project, 'M' movement type, 'N'
        /// note reason. For 'C' it returns the card holder's CODE, or else the MOBILE, or else the
        /// NAME, taking the first that is not empty. An unknown letter or missing row gives an
        /// empty string.
        /// </summary>
        public static string GetEntity()
        {
            return
@"
CREATE FUNCTION ONEX.GETENTITY (@ENTITY CHAR(1), @ID INT) RETURNS VARCHAR(100)
AS
BEGIN
  DECLARE @NAME VARCHAR(100) = '';
  IF @ENTITY = 'S'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.SALESMAN WHERE ID = @ID;
  END;
  IF @ENTITY = 'R'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.ROUTE WHERE ID = @ID;
  END;
  IF @ENTITY = 'C'
  BEGIN
    SELECT @NAME = IIF(LEN(CODE) > 0, CODE, IIF(LEN(MOBILE) > 0, MOBILE, NAME)) FROM ONEX.CARDHOLDER WHERE ID = @ID;
  END;
  IF @ENTITY = 'D'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.CONSULTANT WHERE ID = @ID;
  END;
  IF @ENTITY = 'J'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.BOM WHERE ID = @ID;
  END;
  IF @ENTITY = 'W'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.WORKORDER WHERE ID = @ID;
  END;
  IF @ENTITY = 'P'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.PROJECT WHERE ID = @ID;
  END;
  IF @ENTITY = 'B'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.BOM WHERE ID = @ID;
  END;
  IF @ENTITY = 'M'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.MOVEMENTTYPE WHERE ID = @ID;
  END;   
  IF @ENTITY = 'N'
  BEGIN
    SELECT @NAME = NAME FROM ONEX.NOTEREASON WHERE ID = @ID;
  END;   
  SET @NAME = COALESCE(@NAME, '');
  RETURN @NAME;
END;";
        }

        /// <summary>
        /// ONEX.GETGOODSHSNCODE turns the goods' HSN id into its code through GETHSN, and returns
        /// an empty string when the goods has no HSN.
        /// </summary>
        public static string GetGoodsHSNCode()
        {
            return
@"
CREATE FUNCTION ONEX.GETGOODSHSNCODE (@GOODS INT) RETURNS VARCHAR(20)
AS
BEGIN
  DECLARE @HSN INT = 0;
  DECLARE @HSNCODE VARCHAR(20) = '';
  SELECT @HSN = HSN FROM ONEX.GOODS WHERE ID = @GOODS;
  SET @HSN = COALESCE(@HSN, 0);
  IF @HSN > 0
  BEGIN
    SELECT @HSNCODE = ONEX.GETHSN(@HSN);
  END;
  SET @HSNCODE = COALESCE(@HSNCODE, '');
  RETURN @HSNCODE;
END;";
        }

        /// <summary>
        /// ONEX.SMSEMAIL returns one row of contact and amount data for a transaction. Date,
        /// number, amount and account name come from the transaction, and points and phone from
        /// TRANSINFO. The mobile number and email are then overridden by the bill-to address, then
        /// by the person's address, then by the card holder's short address. Only non-empty values
        /// override, so the last non-empty source wins. For example, with a phone in TRANSINFO, a
        /// bill-to mobile and an empty card mobile, the bill-to mobile is returned. A person also
        /// replaces the name, and a card supplies CARD; a missing transaction still yields a row
        /// with a NULL date.
        /// </summary>
        public static string SMSEmail()
        {
            return
@"
CREATE FUNCTION ONEX.SMSEMAIL(@TRANS INT)
RETURNS @R TABLE(DATE DATETIME, NUMBER VARCHAR(20), NAME VARCHAR(100), AMOUNT DECIMAL(18,4), CARD VARCHAR(20),
                 POINTS DECIMAL(18,4), MOBILE VARCHAR(100), EMAIL VARCHAR(100))
AS
BEGIN
  DECLARE @DATE DATETIME;
  DECLARE @NUMBER VARCHAR(20) = '';
  DECLARE @NAME VARCHAR(100) = '';
  DECLARE @AMOUNT DECIMAL(18,4) = 0;
  DECLARE @CODE VARCHAR(20) = '';
  DECLARE @POINTS DECIMAL(18,4) = 0;
  DECLARE @MOBILE VARCHAR(100) = '';
  DECLARE @EMAIL VARCHAR(100) = '';
  DECLARE @ACCOUNT INT = 0;
  DECLARE @PEOPLE INT = 0;
  DECLARE @CARD INT = 0;
  DECLARE @BILLTO INT = 0;
  DECLARE @TEMAIL VARCHAR(100) = '';
  DECLARE @TMOBILE VARCHAR(100) = '';
  SELECT @DATE = DATE, @NUMBER = NUMBER, @ACCOUNT = ACCOUNT, @AMOUNT = AMOUNT, @PEOPLE = PEOPLE,
  @CARD = CARDHOLDER, @BILLTO = BILLTO FROM ONEX.TRANS WHERE ID = @TRANS;
  SELECT @NAME = NAME FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;
  SELECT @POINTS = POINTS, @MOBILE = PHONE FROM ONEX.TRANSINFO WHERE TRANS = @TRANS;
  SET @MOBILE = LTRIM(RTRIM(@MOBILE));
  IF @BILLTO > 0
  BEGIN
    SELECT @TMOBILE = MOBILE, @EMAIL = EMAIL FROM ONEX.POSADDRESS WHERE ID = @BILLTO;
    SET @TMOBILE = COALESCE(@TMOBILE, '');
    IF LEN(@TMOBILE) > 0
    BEGIN
      SET @MOBILE = @TMOBILE;
    END;
    SET @EMAIL = COALESCE(@EMAIL, '');
  END;
  IF @PEOPLE > 0
  BEGIN
    SELECT @NAME = C.NAME, @TMOBILE = P.MOBILE, @TEMAIL = P.EMAIL FROM ONEX.PEOPLE AS C
    LEFT OUTER JOIN ONEX.POSADDRESS AS P ON C.POSADDRESS = P.ID WHERE C.ID = @PEOPLE;
    SET @NAME = COALESCE(@NAME, '');
    SET @TMOBILE = COALESCE(@TMOBILE, '');
    IF LEN(@TMOBILE) > 0
    BEGIN
      SET @MOBILE = @TMOBILE;
    END;
    SET @TEMAIL = COALESCE(@TEMAIL, '');
    IF LEN(@TEMAIL) > 0
    BEGIN
      SET @EMAIL = @TEMAIL;
    END;
  END;
  IF @CARD > 0
  BEGIN
    SELECT @CODE = C.CODE, @TMOBILE = S.MOBILE, @TEMAIL = S.EMAIL FROM ONEX.CARDHOLDER AS C
    LEFT OUTER JOIN ONEX.SHORTADDRESS AS S ON C.SHORTADDRESS = S.ID WHERE C.ID = @CARD;
    SET @TMOBILE = COALESCE(@TMOBILE, '');
    IF LEN(@TMOBILE) > 0
    BEGIN
      SET @MOBILE = @TMOBILE;
    END;
    SET @TEMAIL = COALESCE(@TEMAIL, '');
    IF LEN(@TEMAIL) > 0
    BEGIN
      SET @EMAIL = @TEMAIL;
    END;
  END;
  INSERT INTO @R(DATE, NUMBER, NAME, AMOUNT, CARD, POINTS, MOBILE, EMAIL) VALUES
  (@DATE, @NUMBER, @NAME, @AMOUNT, @CODE, @POINTS, @MOBILE, @EMAIL);
  RETURN;
END; ";
        }
    }
}
