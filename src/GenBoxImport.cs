/*
 * Collects item lines in a local DataTable through AddItem, then ImportAsync replays them into a
 * GenBox entry screen. For each staged row, ImportAsync checks the quantity and IDs and reads
 * goods and batch through GetGoodsObjectAsync on one shared connection. It then calls
 * AddGoodsOrService, which creates a new grid row via GetNewInventoryObject and sets its rate,
 * discount and tax inclusion. The first bad row stops the import, but rows already added stay on
 * screen. The finally block re-enables the screen, recalculates totals and, unless NoMessage is
 * set, reports the added count. IsAdditive, IsPrimary and AddAmount must be set before ImportAsync
 * runs.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using Dorleno.Documents;
using System.Threading.Tasks;

namespace Dorleno
{
    public class GenBoxImport
    {
        /// <summary>
        /// Staging table; the constructor defines its columns, and ImportAsync reads them back by
        /// name with direct casts, so each column must hold a value.
        /// </summary>
        public DataTable T;
        public GenBox G;
        public bool NoMessage;
        /// <summary>
        /// False by default, which means ImportAsync clears the screen's existing lines and grid
        /// before adding.
        /// </summary>
        public bool IsAdditive;
        /// <summary>
        /// When true, the staged Amount, Discount and AppliedRate drive pricing. When false,
        /// GetRate and SetDiscount set them and the staged values are ignored.
        /// </summary>
        public bool AddAmount = true;
        /// <summary>
        /// When true, each staged quantity is multiplied by the batch's conversion before it is
        /// added.
        /// </summary>
        public bool IsPrimary = true;

        public GenBoxImport(GenBox g, bool addAmount = true, bool noMessage = false)
        {
            G = g;
            AddAmount = addAmount;
            NoMessage = noMessage;

            T = new DataTable();
            DataColumn C;

            C = new DataColumn("GOODS", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("BATCH", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("FREE", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("TAXINCLUDED", typeof(string));
            T.Columns.Add(C);

            C = new DataColumn("QUANTITY", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("AMOUNT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("DISCOUNT", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("APPLIEDRATE", typeof(decimal));
            T.Columns.Add(C);

            C = new DataColumn("SERIALNO", typeof(int));
            T.Columns.Add(C);

            C = new DataColumn("SERIALNAME", typeof(string));
            T.Columns.Add(C);
        }

        /// <summary>
        /// Only stages the row; all validation happens later in ImportAsync, which walks the rows
        /// in the order they were added.
        /// </summary>
        public void AddItem(int Goods, int Batch, decimal Quantity, decimal Amount = 0, string Free = "N", string TaxIncluded = "N", decimal Discount = 0, decimal AppliedRate = 0, int SerialNo = 0, string SerialName = "")
        {
            DataRow RR = T.NewRow();

            RR["GOODS"] = Goods;
            RR["BATCH"] = Batch;
            RR["FREE"] = Free;
            RR["TAXINCLUDED"] = TaxIncluded;
            RR["QUANTITY"] = Quantity;
            RR["AMOUNT"] = Amount;
            RR["DISCOUNT"] = Discount;
            RR["APPLIEDRATE"] = AppliedRate;
            RR["SERIALNO"] = SerialNo;
            RR["SERIALNAME"] = SerialName;

            T.Rows.Add(RR);
        }

        public async Task<bool> ImportAsync(bool NoStock = false, int Ohead = 0, bool AllowZeroQuantity = false, bool UseDefTaxIncluded = false)
        {
            bool Done = false;
            int Count = 0;
            SqlConnection Connection = null;

            // The screen is disabled for the whole import and re-enabled in finally, even on
            // failure.
            G.StartWait();
            G.IsEnabled = false;

            try
            {
                // An empty table throws, so the message still appears, reading "Imported 0 out of
                // 0".
                if (T.Rows.Count > 0)
                {
                    Connection = await ConnectionString.GetConnectionAsync();

                    // Existing lines are cleared only once there is something to import and a
                    // connection is open.
                    if (!IsAdditive)
                    {
                        G.MainList.Clear();
                        G.MainGrid.Reset();
                    }

                    foreach (DataRow R in T.Rows)
                    {
                        int Goods = (int)R["GOODS"];
                        int Batch = (int)R["BATCH"];
                        decimal Quantity = (decimal)R["QUANTITY"];
                        decimal Amount = (decimal)R["AMOUNT"];
                        string Free = (string)R["FREE"];
                        string TaxIncluded = (string)R["TAXINCLUDED"];
                        decimal Discount = (decimal)R["DISCOUNT"];
                        decimal AppliedRate = (decimal)R["APPLIEDRATE"];
                        int SerialNo = (int)R["SERIALNO"];
                        string SerialName = (string)R["SERIALNAME"];

                        // With AllowZeroQuantity false, a quantity of 0 or less aborts the import
                        // before the IDs are even checked.
                        if (!AllowZeroQuantity && Quantity <= 0M)
                        {
                            throw new DorlenoException("Quantity is zero or negative !");
                        }

                        if (Goods > 0 && Batch > 0)
                        {
                            // Negative amounts matter only when the amount is used for pricing.
                            if (AddAmount && Amount < 0M)
                            {
                                throw new DorlenoException("Can not Import !\nAmount is negative for one or more Items.");
                            }

                            GoodsObject M = await GetGoodsObjectAsync(Connection, Goods, Batch);

                            if (M.IsValid)
                            {
                                // A serial is attached only for goods that carry items and only
                                // when a positive SerialNo was staged.
                                if (M.HasItems && SerialNo > 0)
                                {
                                    ItemObject itemObject = new ItemObject();
                                    itemObject.ID = SerialNo;
                                    itemObject.Name = SerialName;

                                    M.Items.Add(itemObject);
                                }

                                // This overrides the staged TaxIncluded with the goods' own
                                // default.
                                if (UseDefTaxIncluded)
                                {
                                    TaxIncluded = M.IsTaxIncluded ? "Y" : "N";
                                }

                                if (IsPrimary)
                                {
                                    // Example: a staged 2 with a batch conversion of 12 becomes
                                    // 24. A conversion of 0 or less counts as 1, so the quantity
                                    // stays 2.
                                    Quantity = Quantity * (M.Batch.Conversion > 0M ? M.Batch.Conversion : 1M);
                                }

                                AddGoodsOrService(M, Quantity, Amount, NoStock, Free, TaxIncluded, Discount, AppliedRate);
                                Count++;
                            }
                            else
                            {
                                throw new DorlenoException("Invalid Item or Batch !");
                            }
                        }
                        else
                        {
                            throw new DorlenoException("Invalid Item or Batch !");
                        }
                    }
                }
                else
                {
                    throw new DorlenoException("No Item to Import !");
                }

                // Ohead is set only after every row has been added.
                G.Ohead = Ohead;
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, "Import Items");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                G.IsEnabled = true;
                G.StopWait();

                // Totals are recalculated even after a failure, so rows added before the error
                // show correct figures.
                GenBoxSupport.RecalculateAllUpdateDisplay(G);

                if (!NoMessage)
                {
                    // Count can be less than the row total when a row fails partway. The message
                    // task is not awaited.
                    _ = AlertBox.MessageBoxEx("Imported " + Count.ToString() + " out of " + T.Rows.Count + " Item(s).", "Import " + (Done ? "Succeeded" : "Failed"), MessageBoxButton.OK, MessageBoxImage.Information);
                }

                G.PushFocus();
            }

            return Done;
        }

        /// <summary>
        /// Method to sync read a chosen Goods / Service
        /// </summary>
        /// <param name="Goods">Goods / Service ID</param>
        /// <param name="Batch">Batch ID</param>
        /// <returns>Goods Object</returns>
        public async Task<GoodsObject> GetGoodsObjectAsync(SqlConnection Connection, int Goods, int Batch)
        {
            // IsSuccess is reset after the goods read, so the final validity depends on the batch
            // read.
            bool IsSuccess = false;
            GoodsObject M = new GoodsObject();

            try
            {
                IsSuccess = await M.ReadGoodsAsync(Goods, G, Connection);

                if (IsSuccess)
                {
                    IsSuccess = false;

                    // Checking if the transaction is a SUPPLIESOUTWARDS, then trying to read the scheme and update current scheme
                    // Done only if the transaction date is today

                    if (M.HasScheme && G.Mode == 0 && G.DocumentClass == DocumentClass.Regular && G.Document.DocumentType == DocumentType.SuppliesOutwards && G.DocDate.Date.Value == Settings.Today)
                    {
                        // A scheme survives only for Mode 0, Regular, SuppliesOutwards entries
                        // dated today. HasScheme is cleared first, so any failed check below
                        // leaves the goods without a scheme.
                        M.HasScheme = false;
                        int Scheme = EntityObjects.GetScheme(M.ID, InventoryLocation.GetState(M.Location), Connection);

                        if (Scheme > 0)
                        {
                            SchemeObject SchemeObject = new SchemeObject();
                            SchemeObject.ReadScheme(Scheme, Connection, G.Card.ID);

                            // The scheme must be valid and its begin and end dates must include
                            // the document date.
                            if (SchemeObject.IsValid && G.DocDate.Date >= SchemeObject.BeginDate && G.DocDate.Date <= SchemeObject.EndDate)
                            {
                                M.SchemeId = Scheme;
                                M.CurrentScheme = SchemeObject;
                                M.HasScheme = true;
                            }
                        }
                    }
                    else
                    {
                        M.HasScheme = false;
                    }

                    // Deposits are always switched off for imported goods.
                    M.HasDeposits = false;

                    M.BatchId = Batch;
                    BatchObject batchObject = new BatchObject();
                    // M.Batch is replaced only when the batch read succeeds.
                    IsSuccess = await batchObject.ReadBatchAsync(M.ID, M.BatchId, M.Location, Connection);

                    if (IsSuccess)
                    {
                        M.Batch = batchObject;
                    }
                }
            }
            catch (System.Exception ex)
            {
                IsSuccess = false;
                ExceptionMessage.ShowError(ex, "Add Goods or Service");
            }
            finally
            {
                // Example: Used 24 with conversion 12 becomes 2. With MaxQuantity 5, 3 remain;
                // with MaxQuantity 2, 0 remain and the scheme is dropped.
                if (M.HasScheme && M.CurrentScheme.Used > 0M)
                {
                    // Scheme quantity should be in the selected batch else recalculate

                    M.CurrentScheme.Used /= M.Batch.Conversion > 0M ? M.Batch.Conversion : 1M;
                    // MaxQuantity is overwritten with the remaining allowance, not kept as the
                    // scheme's original limit.
                    M.CurrentScheme.MaxQuantity = M.CurrentScheme.MaxQuantity - M.CurrentScheme.Used;

                    if (M.CurrentScheme.MaxQuantity <= 0M)
                    {
                        M.SchemeId = 0;
                        M.CurrentScheme = null;
                        M.HasScheme = false;
                    }
                }

                // Errors are shown here rather than thrown, so ImportAsync sees only IsValid false
                // and reports "Invalid Item or Batch !".
                M.IsValid = IsSuccess;
            }

            return M;
        }

        /// <summary>
        /// Method to add a new item to the Document
        /// </summary>
        /// <returns>InvetoryObject</returns>
        public InvetoryObject GetNewInventoryObject()
        {
            InvetoryObject I = InvetoryObject.AddObject(G.MainList, G);
            I.Reset();

            // The grid is fully reset while MainList is empty; otherwise it repositions to the new
            // row.
            if (G.MainList.Count == 0)
            {
                G.MainGrid.Reset();
            }
            else
            {
                G.MainGrid.RepositionObjectNewRow();
            }

            return I;
        }

        /// <summary>
        /// Method to Add Goods / Service to a Document using Import Method
        /// </summary>
        /// <param name="M">Goods / Service Object</param>
        public void AddGoodsOrService(GoodsObject M, decimal Quantity, decimal Amount, bool NoStock, string Free, string TaxIncluded, decimal Discount, decimal AppliedRate)
        {
            // Add Item

            InvetoryObject OG = GetNewInventoryObject();
            // Goods and quantity are assigned before the tax and rate calls below.
            OG.Goods = M;
            OG.quantity = Quantity;

            OG.NoStock = NoStock ? "Y" : "N";
            G.SetTotalTax(OG);
            GenBoxSupport.GetRate(G, OG, true);
            // Free is set after GetRate, so the rate lookup runs before the free flag changes.
            OG.Free = Free;

            if (AddAmount)
            {
                // A staged discount applies only to non-free lines. It replaces any percentage
                // discount and marks the discount as manual.
                if (OG.Free == "N" && Discount > 0M)
                {
                    OG.ndiscount = Discount;
                    OG.percent = 0M;
                    OG.ManualDiscount = "Y";
                }

                // An explicit rate wins. Otherwise rate = Amount ÷ quantity, rounded to
                // RateRoundOff; for example 100 ÷ 8 = 12.5 before rounding. With a zero quantity
                // the rate is left as GetRate set it.
                if (AppliedRate > 0M)
                {
                    OG.AppliedRate = AppliedRate;
                }
                else if (GenBoxSupport.GetValue(OG.Quantity) != 0M)
                {
                    OG.AppliedRate = Rounding.GetRounded(Amount / GenBoxSupport.GetValue(OG.Quantity), Settings.Global.RateRoundOff);
                }

                // The rate is marked manual whenever AddAmount is true, even if neither branch
                // above changed it.
                OG.ManualRate = "Y";

                // If supplyoutwards selected and Taxes > 0
                if (G.Document.InOut == "O" && OG.Goods.TotalTax > 0)
                {
                    // Applies only to "O" documents with tax. Any value other than "N", including
                    // "", counts as tax included.
                    OG.Goods.IsTaxIncluded = TaxIncluded == "N" ? false : true;
                }
            }
            else
            {
                // Without staged amounts, the discount comes from the usual discount logic.
                GenBoxSupport.SetDiscount(OG);
            }

            GenBoxSupport.RecalculateRowUpdateDisplay(G, OG);

            if (OG.HasGoods)
            {
                G.DashBoard.WriteStatusMessage("Last Item Selected : " + OG.SNO.ToString() + ". " + OG.Name);
            }
        }
    }
}
