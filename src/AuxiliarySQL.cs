/*
 * Runs a fixed series of SQL batches through a caller-supplied SqlCommand, one batch per helper
 * method of this partial class. Each helper returns the text of one batch. The method assigns that
 * text to the shared command and awaits its execution before moving on, so the batches reach the
 * server strictly one after another in the order written. The command is the only state shared
 * between steps: its connection, transaction, timeout and any parameters carry over to every
 * batch. Execution stops at the first batch that throws, and the exception reaches the caller.
 */
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static partial class AuxiliarySQL
    {
        /// <summary>
        /// Command must be non-null and bound to an open connection, as SqlCommand requires for
        /// execution; a null Command throws at the first assignment below. Nothing is opened,
        /// closed or disposed here, so the caller keeps ownership of the command and its
        /// connection. The method returns true only when every batch has run and never returns
        /// false, because each failure surfaces as an exception instead.
        /// </summary>
        public static async Task<bool> CreateAuxiliarySQLAsync(SqlCommand Command)
        {
            // Overwriting CommandText is the whole hand-off between steps. The previous batch's
            // text is discarded, while any parameters already in Command.Parameters stay attached
            // and are sent again with this batch.
            Command.CommandText = CompanyData();
            // The row count from ExecuteNonQueryAsync is ignored, so a batch that affects zero
            // rows still counts as success; only a thrown exception interrupts the sequence. No
            // cancellation token is passed, so each batch runs until the server finishes it or the
            // command timeout expires.
            await Command.ExecuteNonQueryAsync();

            // Each batch is awaited before the next text is assigned. One SqlCommand cannot run
            // two executions at once, so new steps must keep this strict alternation of assign
            // then await.
            Command.CommandText = NewEditPeople();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ValidatePeoplePOS();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ValidatePeopleAddress();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditNameTable();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteNameTable();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditSubdocument();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteSubDocument();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdateCardSetting();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditPaymentTerm();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeletePaymentTerm();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ShortAddressWrite();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditConsultant();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteConsultant();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditMovement();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteMovement();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditCardHolder();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewCardDate();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteCardHolder();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditAreaSalesman();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteAreaSalesman();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = EditShipMethod();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditTransporter();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteTransporter();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveScheme();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteScheme();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditWorkOrder();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteWorkOrder();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditBOM();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddBOMDetail();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = RemoveBOMDetail();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteBOM();
            await Command.ExecuteNonQueryAsync();

            // Position in this list is the execution order on the server. If a batch relies on
            // something an earlier batch sets up, it must stay below that batch; otherwise it
            // fails, and every step after it is skipped.
            Command.CommandText = DeletePeople();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditNoteReason();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteNoteReason();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditInvoiceType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteInvoiceType();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditProject();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteProject();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteBJP();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditProduction();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteProduction();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdateProduction();
            await Command.ExecuteNonQueryAsync();

            // If a batch here throws, the batches above it have already executed, and this method
            // does not undo them. Whether they roll back depends on a transaction the caller
            // attached to Command.
            Command.CommandText = NewPeople();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditMachine();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddBOMMachines();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ApproveProduction();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddPlanning();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditForeman();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditMachineUsage();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteMachineUsage();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddMachineAllocation();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteMachineAllocation();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdateGoodsCost();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditMUReason();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdatePrices();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditPricingPolicy();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewPolicyPrice();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeletePolicyPrice();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditMessageFormat();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = IsValidRole();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = UpdateACName();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditBudgets();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddDeleteBAccount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = AddDeleteBAmount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = DeleteBudget();
            await Command.ExecuteNonQueryAsync();

            // Adding a batch means writing its helper and inserting an assign-and-await pair at
            // the point where any batches it depends on have already run.
            Command.CommandText = TillLogin();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TillLogout();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TillCash();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TillDeltaCash();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetTillSession();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GetTillLogin();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TillBalance();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TillCount();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TillCollection();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditTill();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = TillSelected();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditCoupon();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NewEditEmployee();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ReoFormula();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = ReoLevels();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveReorder();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GRNCounter();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = BatchAttributes();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = GDMCRUD();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveNewPrice();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = SaveLocationPrice();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = RunPriceUpdate();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = EnableRFID();
            await Command.ExecuteNonQueryAsync();

            Command.CommandText = NextSNO();
            await Command.ExecuteNonQueryAsync();

            // After this final step, CommandText still holds this batch's text. A caller that
            // reuses Command must assign its own text first and clear any parameters it does not
            // want sent.
            Command.CommandText = GetSNORange();
            await Command.ExecuteNonQueryAsync();

            // This line is reached only after every batch, from CompanyData through GetSNORange,
            // has completed without throwing.
            return true;
        }
    }
}
