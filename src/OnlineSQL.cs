/*
 * Installs and uninstalls a set of ONEX database objects (user-defined types, stored procedures
 * and functions) by running one generated SQL batch at a time through a SqlCommand the caller
 * supplies. CreateOnlineSQLAsync takes each batch from a builder method on this partial class and
 * executes it. RemoveOnlineSQLAsync asks CommonSQL for the removal statement that matches each
 * object name and kind, then executes it. Both methods reuse the same command and change only its
 * CommandText, so the caller's connection, transaction and other settings apply to every
 * statement. Statements run strictly in sequence, and the order matters because types must exist
 * before any object that uses them and must be dropped after it.
 */
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno {
    public static partial class OnlineSQL {
        // Begin Public Function
        public static async Task<bool> CreateOnlineSQLAsync(SqlCommand Command) {
            // Each builder returns the full text of one batch, and that batch finishes before the
            // next is assigned, so batches never overlap and a later object can rely on an earlier
            // one. The seven type builders come first because SQL Server cannot create a procedure
            // or function that declares a parameter of a user-defined type until that type exists.
            Command.CommandText = SNOType();
            // ExecuteNonQueryAsync needs the command's connection to be open already, and this
            // method never opens it. The returned row count is discarded, so success means only
            // that no exception was thrown. An exception from any batch propagates unchanged.
            // Batches that already ran stay applied unless the caller gave the command a
            // transaction and rolls it back.
            await Command.ExecuteNonQueryAsync();
            // CommandText is the only property reassigned between runs. CommandType,
            // CommandTimeout and any Parameters the caller added go out with every batch.
            // CommandType must stay Text, or the server will read the SQL text as a procedure
            // name.
            Command.CommandText = EPCType();
            await Command.ExecuteNonQueryAsync();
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
            // From here on come the procedures and functions. Moving any of them above the type
            // batches would make creation fail if it refers to one of those types.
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
            Command.CommandText = ValidateDerive();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddSerialNumbers();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = StartScan();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = StopScan();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = AddEPC();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = RemoveEPC();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = ScanEPC();
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CurrentScan();
            // CurrentScan is the last batch, so if it fails, every earlier object has already been
            // created. Rerunning the whole method then resubmits those batches as well, and
            // whether they succeed a second time depends on the text each builder produces.
            await Command.ExecuteNonQueryAsync();
            // True is the only value this method returns; any failure arrives as an exception
            // instead. A caller that checks the flag still needs a try/catch to learn about
            // errors.
            return true;
        }

        /// <summary>
        /// Removes the objects by their schema-qualified names. For each object it picks a
        /// CommonSQL helper by kind: procedure, function, table-valued function or type. The
        /// helpers only build text, and the drop happens when the command executes. The same
        /// open-connection and CommandType requirements as creation apply here.
        /// </summary>
        public static async Task<bool> RemoveOnlineSQLAsync(SqlCommand Command) {
            // Each name here must match the object its builder batch creates, including the ONEX
            // schema prefix. A name that differs would leave that object in the database, and a
            // later create batch for it might then collide with it.
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.STARTSCAN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.STOPSCAN");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDEPC");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.REMOVEEPC");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.SCANEPC");
            await Command.ExecuteNonQueryAsync();
            // CURRENTSCAN is removed through the function helper, not the procedure helper used
            // for its neighbours. If an object changes between procedure and function, the helper
            // that removes it here must change with it.
            Command.CommandText = CommonSQL.RemoveFunctionSQL("ONEX.CURRENTSCAN");
            await Command.ExecuteNonQueryAsync();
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
            // The removal order of procedures and functions does not follow the creation order.
            // Only the placement of the types at the end is tied to dependencies, so procedures
            // and functions can be rearranged among themselves without affecting that rule.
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
            // GETAMOUNTNG, GETPRICENG and GETCOUPONNG go through the table-valued helper, unlike
            // the other functions here. A function that switches between returning a value and
            // returning a table must also switch the helper that removes it.
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.GETAMOUNTNG");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.GETPRICENG");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveTableValuedFunctionSQL("ONEX.GETCOUPONNG");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.VALIDATEDERIVE");
            await Command.ExecuteNonQueryAsync();
            Command.CommandText = CommonSQL.RemoveProcedureSQL("ONEX.ADDSERIALNUMBERS");
            await Command.ExecuteNonQueryAsync();
            // Types are dropped last because SQL Server refuses to drop a user-defined type while
            // a procedure or function still references it. The procedures and functions above are
            // therefore removed first, and moving any type removal above them can make that drop
            // fail.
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
            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.EPCTYPE");
            await Command.ExecuteNonQueryAsync();
            // If any earlier drop throws, this sequence stops there, and the remaining objects,
            // including these types, stay in the database. A rerun repeats the drops that already
            // succeeded, and whether those succeed on missing objects depends on the text
            // CommonSQL builds.
            Command.CommandText = CommonSQL.RemoveTypeSQL("ONEX.SNOTYPE");
            await Command.ExecuteNonQueryAsync();
            // As with creation, true is the sole return value, and a failed removal is reported
            // only by the exception that ends the method early.
            return true;
        }
    }
}
