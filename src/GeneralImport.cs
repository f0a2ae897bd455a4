using Dorleno.Documents;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno
{
    /// <summary>
    /// A general import method for importing units with Qty and Goods ID
    /// </summary>
    public static class GeneralImport
    {
        /// <summary>
        /// Method to import items to the transaction
        /// </summary>
        /// <param name="G">Transaction Screen</param>
        /// <param name="T">Datatable with Goods and Qty</param>
        /// <param name="IsAdditive">Flag to denote if additive or not</param>
        /// <param name="IsPrimary">Flag to denote if the Data is Primary Units or else Purchase / Sales</param>
        public static async Task<bool> ImportAsync(GenBox G, DataTable T, bool IsAdditive = true, bool IsPrimary = false)
        {
            bool Done = false;

            try
            {
                // Amounts are off, so each row's rate comes from the form.
                GenBoxImport Import = new GenBoxImport(G, false);
                Import.IsAdditive = IsAdditive;
                Import.IsPrimary = IsPrimary;

                foreach (DataRow R in T.Rows)
                {
                    // Only goods, batch and quantity are read; the other columns take AddItem's
                    // defaults.
                    Import.AddItem((int)R["GOODS"], (int)R["BATCH"], (decimal)R["QUANTITY"]);
                }

                // Stock is used, Ohead is 0, zero quantities are rejected and tax-included comes
                // from each item's default.
                Done = await Import.ImportAsync(false, 0, false, true);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }

            // False when building the import throws or when the import itself fails.
            return Done;
        }
    }
}
