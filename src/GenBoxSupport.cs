/*
 * Static helpers for a GenBox inventory document screen. They set up and clear the party fields,
 * choose rates and discounts for item rows, recalculate each row's amount, taxable value and
 * GSTObject entries, and rebuild the document's tax, charge and other-account postings and totals.
 * The usual path is that PickRate, GetRate or SetDiscount set the row inputs, RecalculateRow
 * derives the row figures, and UpdateDisplay walks every row to rebuild GSTList, ChargeList and
 * OtherList and to set Net and DocTotal. Helpers that change several rows, such as TotalDiscount,
 * CreditToCash and AddAccount, finish with RecalculateAllUpdateDisplay, which recalculates every
 * row before a single UpdateDisplay. All state lives on the GenBox and its rows, including each
 * goods' TaxSlabIndex, which callers reset to 0 before recalculating.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Dorleno
{
    /// <summary>
    /// Holds no state of its own. Every member works on the GenBox passed in, or on a row that
    /// reaches its GenBox through its GenBox property, so two calls on the same document see each
    /// other's changes.
    /// </summary>
    public static class GenBoxSupport
    {

        /// <summary>
        /// Inserts a row through InvetoryObject.InsertObject, moves the grid to the column named by
        /// the sub-document's MoveToNew value, then refreshes the grid so the new row is shown
        /// there.
        /// </summary>
        public static void InsertRow(Documents.GenBox G)
        {
            InvetoryObject.InsertObject(G);
            G.MainGrid.SetToColumnName(G.SubDocument.MoveToNew.ToString());
            G.MainGrid.RefreshGrid();
        }

        /// <summary>
        /// Prepares a fresh document screen. It loads the default state, copies the sub-document's
        /// RCM, supply type and barcode flags, zeroes the displayed total and initialises each side
        /// panel before the tax types are set.
        /// </summary>
        public static void Init(Documents.GenBox G)
        {
            G.State.ID = Settings.StateId;
            G.State.ReadMemoryData(true);      // default state from .Ini file

            // SetSupplyType is called only for a positive SupplyType. With 0 the screen keeps
            // whatever supply type it already has.
            G.RCM.IsChecked = G.SubDocument.RCM;
            if (G.SubDocument.SupplyType > 0)
                G.SetSupplyType(G.SubDocument.SupplyType);

            // The card field is enabled only for outward documents. This method never disables it,
            // so an inward document keeps its prior enabled state.
            if (G.Document.InOut == "O")
                G.Card.IsEnabled = true;
            G.IsBarcodeEnabled = G.SubDocument.BarCode;

            G.Total.Content = Utility.GetFormattedAmount(0);

            G.AddressPanel.Init();
            G.DeliveryPanel.Init();
            G.GeneralPanel.Init();
            G.NarrationPanel.Init();
            G.PrintPanel.Init();
            G.TaxPanel.Init();

            // Tax types are set only after TaxPanel.Init, so the panel is ready when the candidate
            // tax types are built.
            G.SetTaxTypes(null);
        }

        /// <summary>
        /// Returns every party-dependent field to its empty or default value: account, sub-account,
        /// remarks, bill panel, bill-to and ship-to, state, TIN and registration flags, and the
        /// people, salesman and route pickers. Call it before ReadAccountData so no values from the
        /// previous party remain.
        /// </summary>
        public static void ResetAccountData(Documents.GenBox G)
        {
            G.Account.ID = 0;
            G.Account.EntityName = "";

            G.People.Account = 0;
            G.People.AccountName = "";

            G.Remarks.ToolTip = null;
            G.Remarks.Visibility = System.Windows.Visibility.Hidden;

            G.BillIcon.State = IconState.None;
            G.Bill.Visibility = System.Windows.Visibility.Hidden;

            G.BillTo = 0;
            G.ShipTo = 0;

            // The state label and default state come from the country settings and the settings
            // StateId, the same defaults Init uses, and the state picker is re-enabled in case a
            // foreign account disabled it.
            G.StateType.Content = G.EntityObjects.Country.StateType;
            G.State.ID = Settings.StateId;
            G.State.ReadMemoryData(true);      // default state from .Ini file
            G.State.IsEnabled = true;

            G.TINName.Content = G.EntityObjects.Country.TINName;
            G.GSTIN.Text = "";
            // Registered is ticked only when the sub-document's Registered code is "R" and
            // Composition only when it is "C". Any other code leaves both unticked.
            G.Registered.IsChecked = G.SubDocument.Registered == "R" ? true : false;
            G.Composition.IsChecked = G.SubDocument.Registered == "C" ? true : false;

            G.People.ResetData();
            G.Salesman.ResetData();
            G.Route.ResetData();
        }

        /// <summary>
        /// Copies the selected account from EntityObjects.Account onto the screen. It shows
        /// remarks, the bill panel, the foreign-currency marker and the default salesman and route,
        /// then reapplies every row's discount because the account can carry its own discount rate.
        /// </summary>
        public static void ReadAccountData(Documents.GenBox G)
        {
            G.Account.ID = G.EntityObjects.Account.ID;
            G.Account.EntityName = G.EntityObjects.Account.Name;

            if (!String.IsNullOrEmpty(G.EntityObjects.Account.Remarks))
            {
                G.Remarks.ToolTip = G.EntityObjects.Account.Remarks;
                G.Remarks.Visibility = System.Windows.Visibility.Visible;
            }

            // The bill panel shows only for a billwise account on a Regular document whose
            // Document.Balance is "Y". In New mode the account is also marked BillAllocated, and
            // BillStatus reads that flag to add " (Skipped)" when nothing is allocated.
            if (G.EntityObjects.Account.Billwise && G.DocumentClass == DocumentClass.Regular && G.Document.Balance == "Y")
            {
                G.Bill.Visibility = System.Windows.Visibility.Visible;
                if (G.Mode == DocumentEditMode.New)
                    G.EntityObjects.Account.BillAllocated = true;           // Allocate By Default
            }

            G.StateType.Content = G.EntityObjects.Country.StateType;
            // For a foreign account the state is cleared and locked. ReadBillToData later skips
            // setting the state for such accounts.
            if (G.EntityObjects.Account.IsForeign)
            {
                G.State.ResetData();
                G.State.IsEnabled = false;
            }

            // Salesman and route are loaded only when the account names a positive ID. Otherwise
            // the pickers keep whatever ResetAccountData or the user left.
            if (G.EntityObjects.Account.Salesman > 0)
            {
                G.Salesman.ID = G.EntityObjects.Account.Salesman;
                G.Salesman.ReadMemoryData(true);
            }

            if (G.EntityObjects.Account.Route > 0)
            {
                G.Route.ID = G.EntityObjects.Account.Route;
                G.Route.ReadMemoryData(true);
            }

            // People can't be edited once a bill-to party is set (BillTo > 0). With BillTo 0 the
            // picker is enabled again.
            if (G.BillTo > 0)
                G.People.IsEnabled = false;
            else
                G.People.IsEnabled = true;


            G.ForeignCurrency.Visibility = G.EntityObjects.Account.IsForeign ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

            // For an account flagged Subaccount, the people picker is pointed at this account so
            // it can list its entries.
            if (G.EntityObjects.Account.Subaccount)
            {
                G.People.Account = G.EntityObjects.Account.ID;
                G.People.AccountName = G.EntityObjects.Account.Name;
            }
            // SetAllDiscount runs last because SetDiscount reads EntityObjects.Account.Discount
            // only when Account.ID > 0, and the ID is set at the top of this method. It does
            // nothing until the document has Started.
            SetAllDiscount(G);
        }

        /// <summary>
        /// Applies the bill-to party's state, TIN label, TIN and registration flags. With BillTo 0
        /// nothing changes, so the values set by ResetAccountData stay.
        /// </summary>
        public static void ReadBillToData(Documents.GenBox G)
        {
            if (G.BillTo > 0)
            {
                // A foreign account keeps the cleared, disabled state that ReadAccountData gave
                // it. Only domestic accounts take the bill-to state.
                if (!G.EntityObjects.Account.IsForeign)
                {
                    G.State.ID = G.EntityObjects.BillTo.State;
                    G.State.ReadMemoryData(true);
                }

                G.TINName.Content = G.EntityObjects.BillTo.TinName;
                G.GSTIN.Text = G.EntityObjects.BillTo.Tin;
                G.Registered.IsChecked = G.EntityObjects.BillTo.Registered;
                G.Composition.IsChecked = G.EntityObjects.BillTo.Composit;
            }
        }

        /// <summary>
        /// Recalculates one row and then the whole document display. Any exception, including the
        /// DorlenoException that RecalculateRow throws for a negative taxable value or excess ITC,
        /// is shown in an error box and UpdateDisplay is then skipped.
        /// </summary>
        public static void RecalculateRowUpdateDisplay(Documents.GenBox G, InvetoryObject I)
        {
            try
            {
                //We need to recalculate tax slabs for this account 
                //in STR document type irrespective of whether tax slab is 
                //based on Billing state or store state

                if (I.HasGoods && I.Goods.TaxSlab > 0)
                {
                    // RecalculateRow walks the tax slabs upward from the current TaxSlabIndex and
                    // leaves the index past the slab it picks. Resetting it to 0 and reloading
                    // TotalTax from the first slab makes each recalculation start from the bottom
                    // slab.
                    I.Goods.TaxSlabIndex = 0;
                    SetTotalTax(I);
                }

                RecalculateRow(G, I);
                UpdateDisplay(G);
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Error");
            }
        }

        /// <summary>
        /// Same as RecalculateRowUpdateDisplay but for every row in MainList, with one
        /// UpdateDisplay at the end. An exception on any row stops the loop, and later rows keep
        /// their previous figures.
        /// </summary>
        public static void RecalculateAllUpdateDisplay(Documents.GenBox G)
        {
            try
            {
                foreach (InvetoryObject i in G.MainList)
                {
                    if (i.HasGoods && i.Goods.TaxSlab > 0)
                    {
                        i.Goods.TaxSlabIndex = 0;
                        SetTotalTax(i);
                    }
                    RecalculateRow(G, i);
                }
                UpdateDisplay(G);
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Error");
            }
        }

        /// <summary>
        /// Offers to turn a credit sale into a cash sale. It runs only when the cash setting is on,
        /// the party account ID is above 1, the document is Regular and its DType is "SUO". It then
        /// replaces the manual other-account lines with a single cash line for the net amount.
        /// </summary>
        public static void CreditToCash(Documents.GenBox G)
        {
            if ((Settings.IsCash) && (G.Account.ID > 1) && (G.DocumentClass == DocumentClass.Regular) && (G.Document.DType == "SUO"))
            {
                if (AlertBox.MessageBoxEx("Convert\nCredit Sale to Cash Sale\nbefore saving ?", "Credit Sale", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Manual (non-automatic) other-account lines posted to account ID 1 are reset
                    // first. The recalculation that follows then gives a Net that no longer
                    // includes them.
                    for (int i = 0; i < G.OtherList.Count; i++)
                    {
                        FinanceObject Fo = (FinanceObject)G.OtherList[i];
                        if (Fo.Account == 1 && Fo.Automatic != "Y")
                        {
                            Fo.Reset();     // Account No reset
                        }
                    }

                    RecalculateAllUpdateDisplay(G);

                    // The cash line is added only when the recalculated Net is positive. With a
                    // zero or negative Net the reset lines stay in the list and only the
                    // recalculation below runs.
                    if (G.Net > 0)
                    {
                        // The list is walked backwards so that Remove doesn't shift rows that are
                        // still to be visited. Every line whose Account is 0 is dropped.
                        for (int i = G.OtherList.Count - 1; i >= 0; i--)
                        {
                            FinanceObject Fo = (FinanceObject)G.OtherList[i];
                            if (Fo.Account == 0)
                            {
                                G.OtherList.Remove(Fo);    // cleanup - other account
                            }
                        }

                        // Example: with Net 1180, the new cash special account line gets Debit
                        // 1180 and Credit 0. It is marked Automatic "N", so UpdateDisplay keeps it
                        // as a manual line.
                        SpecialAccount SA = SpecialAccount.GetSpecialAccount(SpecialAccountType.Cash);
                        FinanceObject F = new FinanceObject();
                        F.Account = SA.ID;
                        F.Name = SA.Name;
                        F.Automatic = "N";
                        G.OtherList.Add(F);
                        F.Debit = G.Net;
                        F.Credit = 0;
                    }

                    // A second full recalculation folds the new cash line into the totals,
                    // DocTotal and bill status.
                    RecalculateAllUpdateDisplay(G);
                }
            }
        }

        /// <summary>
        /// Derives a goods row's amount, discount posted, taxable value and per-tax GSTObject
        /// entries. For tax-inclusive prices it backs the tax out of the gross, and it then walks
        /// the goods' tax slabs, calling itself again whenever the taxable rate reaches the next
        /// slab. Rows without goods are left untouched. It throws DorlenoException for a negative
        /// taxable value or when a row's ITC exceeds its tax.
        /// </summary>
        public static void RecalculateRow(Documents.GenBox G, InvetoryObject I)  // not auto posted items
        {
            if (I.HasGoods)
            {
                // A positive policy discount always overrides any percentage set earlier on the
                // row.
                if (I.Goods.PolicyDiscount > 0)
                {
                    I.percent = I.Goods.PolicyDiscount;
                }

                // Percentage and amount discounts are mutually exclusive, and the percentage wins.
                // With percent 5 and ndiscount 20, ndiscount becomes 0 and the second test then
                // leaves percent at 5.
                if (I.percent > 0)
                    I.ndiscount = 0;
                if (I.ndiscount > 0)
                    I.percent = 0;

                // DPosted is cleared here and set again only on the tax-inclusive path. For other
                // rows UpdateDisplay later fills it from Discount.
                I.DPosted = 0;

                decimal NetAmount = 0;
                // The stored quantity is set to 0 only while the Rate value is read and is
                // restored right after, so Rate is evaluated as if the row had no quantity.
                decimal q = I.quantity;
                I.quantity = 0;
                decimal R = I.Rate.Value;
                I.quantity = q;
                // Example: Quantity 3 at Rate 12.50 gives amount 37.50, rounded by
                // Rounding.GetRounded with the rate round-off setting.
                I.amount = Rounding.GetRounded(I.Quantity.Value * R, Settings.Global.RateRoundOff);

                // With scheme discounts on, the gap between the applied rate and the scheme rate
                // becomes an amount discount. Example: AppliedRate 50, SchemeRate 45 and
                // QuantityInUnit 10 give ndiscount 50 and percent 0.
                if (Settings.SchemeDiscount && I.SchemeRate > 0)
                {
                    I.ndiscount = Rounding.GetRounded((I.AppliedRate - I.SchemeRate) * I.QuantityInUnit, Settings.Global.AmountRoundOff); // 4
                    I.percent = 0;
                }

                // A zero amount clears both amount discounts, so a row with no value never carries
                // a discount.
                if (I.amount == 0)
                {
                    I.ndiscount = 0;
                    I.ADiscount = 0;
                }

                decimal tValue = 0;
                // For a tax-inclusive price the gross is applied rate divided by conversion, times
                // quantity. The discount comes off that gross, and the remainder is divided by
                // (100 + TotalTax)/100 to get the pre-tax amount.
                if (I.IsTaxIncluded)
                {
                    tValue = I.AppliedRate / I.Conversion;
                    NetAmount = Rounding.GetRounded(tValue * I.Quantity.Value, Settings.Global.AmountRoundOff); // 4

                    I.DPosted = I.GetDiscount(NetAmount);
                    NetAmount -= I.DPosted;

                    I.amount = NetAmount;
                    // Example: net 118 with TotalTax 18 gives 118 × 100 / 118 = 100. TotalTax is
                    // the per-100 tax from SetTotalTax.
                    I.amount = I.amount * 100 / (100 + I.Goods.TotalTax);
                    I.amount = Rounding.GetRounded(I.amount, Settings.Global.TaxRoundOff);      // 0 
                    tValue = I.amount;

                    // This snaps the taxable value to a whole per-unit rate. Example with a
                    // two-place rate round-off: amount 100, DPosted 0 and quantity 3 give 33.33
                    // per unit, so the amount becomes 99.99. The quantity check avoids dividing by
                    // zero.
                    if (Settings.SITApproximate)        //Qty * Rate
                    {
                        if (I.Quantity.Value > 0)
                        {
                            decimal actualTaxable = I.amount + I.DPosted;
                            decimal smoothTaxable = Rounding.GetRounded(actualTaxable / I.Quantity.Value, Settings.Global.RateRoundOff);    //2  
                            actualTaxable = smoothTaxable * I.Quantity.Value;

                            I.amount = actualTaxable - I.DPosted;
                            tValue = I.amount;
                        }
                    }
                }

                // Any row with a positive quantity, or whose goods are tax-inclusive, loses a
                // manually typed taxable value. Only a zero-quantity, tax-exclusive row can keep
                // ManualTaxable other than "N".
                if (I.quantity > 0 || I.Goods.IsTaxIncluded)
                {
                    I.ManualTaxable = "N";
                }

                if (I.ManualTaxable == "N")
                {
                    // On the tax-inclusive path the amount is already net of DPosted, so the
                    // discount is subtracted only for tax-exclusive rows. A null Discount counts
                    // as 0 through GetValue.
                    I.Taxable = I.amount - (I.IsTaxIncluded ? 0 : GetValue(I.Discount));
                }

                // Charges with Effect "A" raise the taxable value and every other effect lowers
                // it. Charges of zero or less are ignored.
                foreach (ChargeObject charge in I.Goods.Charges)
                {
                    if (charge.Amount > 0)
                    {
                        if (charge.Effect == "A")
                        {
                            I.Taxable += charge.Amount;
                        }
                        else
                        {
                            I.Taxable -= charge.Amount;
                        }
                    }
                }

                // The check comes after the charges, so a deduction charge larger than the amount
                // is rejected before any tax is computed.
                if (I.Taxable < 0)
                {
                    throw new DorlenoException("Taxable amount can not be less than zero !");
                }

                // Every GSTObject starts invalid. Only those matched below by TaxType to a
                // positive tax are marked valid again, and UpdateDisplay posts valid entries only.
                foreach (GSTObject gst in I.GSTS)
                {
                    gst.Valid = false;
                }

                // GetTaxes gets the goods, the final taxable value and a ManualCess carrying the
                // row's default, state and non-ad-valorem cess. Each TaxRate it returns is copied
                // onto the GSTObject with the same TaxType.
                foreach (TaxRate t in G.GetTaxes(I.Goods, I.Taxable, new ManualCess(0, 0, 0) { DefaultCess = I.DefaultCess, StateCess = I.StateCess, NonAdvolCess = I.NonAdvolCess }))
                {
                    if (t.Tax > 0)
                    {
                        foreach (GSTObject gst in I.GSTS)
                        {
                            if (gst.TaxType == t.TaxType)
                            {
                                gst.Account = t.Account;
                                gst.Rate = t.Rate;
                                gst.Taxable = t.Taxable;
                                gst.Tax = t.Tax;
                                // With the ITC control enabled, a FullITC row claims its whole
                                // tax. Otherwise a typed ITC above the tax throws, naming the
                                // goods and tax type. With the control disabled, ITC is forced to
                                // 0.
                                if (G.TaxPanel.ITC.IsEnabled)
                                {
                                    if (I.FullITC)
                                    {
                                        gst.ITC = gst.Tax;
                                    }
                                    else if (gst.ITC > gst.Tax)
                                    {
                                        throw new DorlenoException("Input Tax Credit is greater than " + Settings.TaxSystem?.ToString() + " !\n"
                                                                + I.Goods.Name + "\n" + gst.TaxType.ShortName);
                                    }
                                }
                                else
                                {
                                    gst.ITC = 0;
                                }
                                gst.Valid = true;
                                // tValue now collects the pre-tax amount plus each tax, so for a
                                // tax-inclusive row it can be compared with the gross NetAmount.
                                tValue += t.Tax;
                            }
                        }
                    }
                }

                // Without SIT approximation, any rounding gap between the gross and amount plus
                // taxes is pushed into the amount and taxable value. Example: NetAmount 100,
                // amount 84.75 and tax 15.26 give tValue 100.01, so both drop by 0.01.
                if (!Settings.SITApproximate && I.IsTaxIncluded)
                {
                    I.amount = I.amount + (NetAmount - tValue);
                    I.Taxable = I.Taxable + (NetAmount - tValue);
                }

                // The discount posted is added back so a tax-inclusive row shows its amount before
                // discount, just as a tax-exclusive row does.
                if (I.IsTaxIncluded)
                {
                    I.amount = I.amount + I.DPosted;
                }

                // GetDelta runs after the row figures are final and before the slab walk reads
                // TaxableRate.
                InvetoryObject.GetDelta(G, I);

                //We need to recalculate tax slabs for this account 
                //in STR document type irrespective of whether tax slab is 
                //based on Billing state or store state
                if (I.Goods.TaxSlab > 0)
                {
                    // Once past the first slab, a taxable rate below the current slab's threshold
                    // means the higher tax pushed the value back under it. That happens with
                    // tax-inclusive prices, so the user is warned and the walk stops with the row
                    // as just computed.
                    if (I.Goods.TaxSlabIndex > 0 && I.TaxableRate < I.Goods.TaxSlabs[I.Goods.TaxSlabIndex].Amount)
                    {
                        string msg = I.Name + "\n" + Settings.Global.TaxSystem + " rate is ambiguous !!!\n";
                        msg += "\nPrice : " + I.AppliedRate.ToString(Settings.Global.NumberFormat);
                        if (I.IsTaxIncluded)
                            msg += "\n(Price is Inclusive of Tax)";
                        msg += "\nCould not determine " + Settings.Global.TaxSystem + " rate\nfrom the tax slabs for this price and discount";
                        msg += "\n\nChange Price or Discount\nto select " + Settings.Global.TaxSystem + " rate without ambiguity from tax slabs.";

                        AlertBox.MessageBoxEx(msg, Settings.Global.TaxSystem + " Rate", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The walk moves to the next slab and recalculates only when one exists and
                    // the taxable rate reaches its Amount. Example: thresholds 0 and 1000 with a
                    // taxable rate of 1200 move to slab 1, and the index then finishes at 2.
                    I.Goods.TaxSlabIndex += 1;
                    if (I.Goods.TaxSlabIndex <= I.Goods.TaxSlabs.Count - 1 && I.TaxableRate >= I.Goods.TaxSlabs[I.Goods.TaxSlabIndex].Amount)
                    {
                        SetTotalTax(I);
                        RecalculateRow(G, I);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the main tax of the slab at the current TaxSlabIndex and sets TotalTax to the
        /// taxes GetTaxes returns on a taxable value of 100. Example: two taxes of 9 give TotalTax
        /// 18, which RecalculateRow uses as a percentage. TaxSlabIndex must point inside TaxSlabs.
        /// </summary>
        public static void SetTotalTax(InvetoryObject I)
        {
            I.Goods.MainTax = I.Goods.TaxSlabs[I.Goods.TaxSlabIndex].MainTax;
            I.Goods.TotalTax = 0;
            foreach (TaxRate t in I.GenBox.GetTaxes(I.Goods, 100, null))
            {
                I.Goods.TotalTax += t.Tax;
            }
        }

        /// <summary>
        /// Picks a fresh rate only while the row's rate hasn't been typed by hand (ManualRate "N").
        /// MarkSchemed is skipped when a caller looping over all rows has already called it once.
        /// </summary>
        public static void GetRate(Documents.GenBox G, InvetoryObject I, bool MarkSchemed = true)
        {
            if (I.ManualRate == "N")
            {
                if (MarkSchemed)
                    G.MarkSchemed();

                PickRate(G, I);
            }
        }

        /// <summary>
        /// Sets the row's AppliedRate. Inward documents other than "STI" take the batch purchase
        /// rate. All others take the batch rate for the price category, swapped for the scheme rate
        /// or scheme discount when a quantity scheme applies, and then optionally the last sale
        /// price. Policy pricing is applied last in every case.
        /// </summary>
        public static void PickRate(Documents.GenBox G, InvetoryObject I)
        {
            if (G.Document.InOut == "I" && G.Document.DType != "STI")
            {
                I.AppliedRate = I.Goods.Batch.PRate;
            }
            else
            {
                bool isScheme = false;
                I.Scheme = "N";
                I.RateScheme = "None";
                // Schemes apply only to the first entry of the goods (IsFirst) and only when
                // HasScheme finds a current scheme. SchemeType 0 is the quantity scheme, and any
                // other type only marks the row with Scheme "Y".
                if (HasScheme(I) && I.IsFirst)
                {
                    if (I.Goods.CurrentScheme.SchemeType == 0)		// x1 + 1 @ x2
                    {
                        // The scheme applies once the quantity reaches the minimum, with the
                        // minimum converted by GetQuantityInDivision into the row's unit.
                        if (I.quantity >= I.GetQuantityInDivision(I.Goods.CurrentScheme.MinQuantity))
                        {
                            isScheme = true;
                            I.RateScheme = "Schemes";
                        }

                        // A positive maximum caps the quantity at that maximum, converted the same
                        // way, and the user is told. The cap doesn't undo isScheme, so a capped
                        // row still gets the scheme rate.
                        if (I.Goods.CurrentScheme.MaxQuantity > 0 && I.quantity > I.GetQuantityInDivision(I.Goods.CurrentScheme.MaxQuantity))
                        {
                            I.quantity = I.GetQuantityInDivision(I.Goods.CurrentScheme.MaxQuantity);
                            AlertBox.MessageBoxEx("Sales Scheme\nMaximum allowed quantity is "
                                                + I.Goods.CurrentScheme.MaxQuantity.ToString(Dorleno.Settings.Global.QuantityFormat)
                                                + " "
                                                + I.Goods.GoodsUnit.Unit + ".\n\n" + "Quantity exceeded the limit set !", "Scheme", MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                    }
                    else
                    {
                        I.Scheme = "Y";
                    }
                }

                // The price category comes from the general panel unless a card is present and the
                // card setting uses a price category, in which case the card price category wins.
                int PriceCategory = G.GeneralPanel.PriceCategory.ID;
                if (G.Card.ID > 0 && Settings.Global.CardBase == CardBaseType.UsePriceCategory)
                {
                    PriceCategory = Settings.CardPrice;
                }

                decimal Rate = 0;
                I.SchemeRate = 0;
                // Categories 2 and 3 use RateB and RateC, and category 4 uses the batch cost rate
                // with no scheme rate. Any other value, including 0 and 1, falls back to RateA.
                switch (PriceCategory)
                {
                    case 2:
                        I.AppliedRate = I.Goods.Batch.RateB;
                        if (isScheme)
                        {
                            Rate = I.Goods.CurrentScheme.RateB;
                        }
                        break;
                    case 3:
                        I.AppliedRate = I.Goods.Batch.RateC;
                        if (isScheme)
                        {
                            Rate = I.Goods.CurrentScheme.RateC;
                        }
                        break;
                    case 4:
                        I.AppliedRate = I.Goods.Batch.CostRate;
                        break;
                    default:
                        I.AppliedRate = I.Goods.Batch.RateA;
                        if (isScheme)
                        {
                            Rate = I.Goods.CurrentScheme.RateA;
                        }
                        break;
                }

                // A positive scheme rate either becomes SchemeRate, which RecalculateRow turns
                // into an amount discount, or replaces the applied rate, depending on the
                // scheme-discount setting. A positive scheme discount is set as the row
                // percentage.
                if (isScheme)
                {
                    if (Rate > 0)
                    {
                        if (Settings.SchemeDiscount)
                        {
                            I.SchemeRate = Rate;
                        }
                        else
                        {
                            I.AppliedRate = Rate;
                        }
                    }

                    if (I.Goods.CurrentScheme.Discount > 0)
                    {
                        I.percent = I.Goods.CurrentScheme.Discount;
                    }
                }

                // With the last-sale-price setting on, GetLastSalePrice runs after scheme
                // handling, so whatever it sets comes after the scheme result.
                if (Settings.LastSalePrice)
                {
                    I.GetLastSalePrice();
                }
            }

            // PolicyDiscount is cleared before GetPolicyPrice so a discount from an earlier pick
            // can't survive. RecalculateRow and SetDiscount both let it override other
            // percentages.
            if (Settings.PricingPolicy)
            {
                if (I.HasGoods)
                    I.Goods.PolicyDiscount = 0;
                I.GetPolicyPrice();
            }
        }

        /// <summary>
        /// Re-picks rates for all goods rows once the document has Started. MarkSchemed runs once
        /// here instead of once per row, and rows with a manual rate keep it.
        /// </summary>
        public static void GetAllRate(Documents.GenBox G)
        {
            if (G.Started)
            {
                G.MarkSchemed();

                foreach (InvetoryObject i in G.MainList)
                {
                    if (i.HasGoods)
                    {
                        GetRate(G, i, false);
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies only policy prices, and only after the document has Started. Unlike GetAllRate
        /// it doesn't re-pick base rates.
        /// </summary>
        public static void GetPolicyRates(Documents.GenBox G)
        {
            if (G.Started)
            {
                foreach (InvetoryObject i in G.MainList)
                {
                    if (i.HasGoods)
                    {
                        i.GetPolicyPrice();
                    }
                }
            }
        }

        /// <summary>
        /// Extension used on nullable amounts such as a row's Discount. A null value reads as 0.
        /// </summary>
        public static decimal GetValue(this decimal? d)
        {
            if (d.HasValue)
                return d.Value;
            else
                return 0;
        }

        /// <summary>
        /// Only Regular documents of type SuppliesOutwards can carry schemes.
        /// </summary>
        public static bool IsSchemable(Documents.GenBox G)
        {
            if (G.Document.DocumentType == DocumentType.SuppliesOutwards && G.DocumentClass == DocumentClass.Regular)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True only when the row has goods with a current scheme, the document allows schemes, the
        /// document date lies within the scheme's begin and end dates inclusive, and the scheme
        /// either doesn't require a card holder or a card is selected.
        /// </summary>
        public static bool HasScheme(InvetoryObject I)            // using master set, for retail, need saved scheme
        {
            if (I.HasGoods && I.Goods.HasScheme && IsSchemable(I.GenBox))
            {
                if (I.Goods.CurrentScheme != null)
                {
                    if (I.GenBox.DocDate.Date >= I.Goods.CurrentScheme.BeginDate && I.GenBox.DocDate.Date <= I.Goods.CurrentScheme.EndDate)
                    {
                        if (!I.Goods.CurrentScheme.CardHolder || I.GenBox.Card.ID > 0)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Re-prices every goods row that has a scheme and then reapplies its discount. The amount
        /// discounts are cleared first so SetDiscount starts from a clean percentage. If an
        /// exception stops the loop, it is shown, and the rows already updated are still
        /// recalculated because the check on isUpdate comes after the catch.
        /// </summary>
        public static void GetSchemeRatesAndUpdate(Documents.GenBox G)
        {
            if (G.Started)
            {
                bool isUpdate = false;
                try
                {
                    G.MarkSchemed();

                    foreach (InvetoryObject i in G.MainList)
                    {
                        if (i.HasGoods)
                        {
                            if (i.Goods.HasScheme)
                            {
                                isUpdate = true;
                                GetRate(G, i, false);

                                i.ndiscount = 0;
                                i.ADiscount = 0;
                                SetDiscount(i);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionMessage.ShowError(e, "Error");
                }
                if (isUpdate)
                    RecalculateAllUpdateDisplay(G);
            }
        }

        /// <summary>
        /// Rebuilds the document's postings and totals from the recalculated rows. It posts tax per
        /// account into GSTList (reversed for reverse charge, with ITC and excess-tax lines), item
        /// amounts, discounts and charges into Net, net charges into ChargeList, and the automatic
        /// discount line into OtherList. It then sets Net, round-off, DocTotal, balance, points,
        /// bill status, row links and the quantity total. Rows must already be recalculated, since
        /// only their stored figures are read.
        /// </summary>
        public static void UpdateDisplay(Documents.GenBox G)
        {
            decimal NetTotal = 0;

            foreach (InvetoryObject I in G.MainList)
            {
                // Each row's Net is rebuilt from zero below from its taxes, amount and charges, so
                // it must be cleared first.
                I.Net = 0;
            }

            G.GSTList.Clear();
            // IsTaxed is cleared here and set below for rows with a posted tax. GetAllLinks,
            // called near the end, reads it to choose the main tax account set.
            ClearIsTaxed(G);

            if (G.IsTaxPosted())
            {
                bool isRCM = false;
                int Account = 0;
                string AccountName = "";

                // Reverse charge applies only to inward documents with RCM ticked. The per-type
                // Tax and ITC totals are zeroed so they can be summed afresh below.
                if (G.Document.InOut == "I")
                {
                    if (G.RCM.IsChecked.GetValueOrDefault())
                    {
                        isRCM = true;
                        foreach (CandidateTaxType TT in G.TaxTypesList)
                            TT.Tax = TT.ITC = 0;
                    }
                }

                foreach (InvetoryObject I in G.MainList)
                {
                    if (I.HasGoods)
                    {
                        // Free rows (Free other than "N") post no tax unless the TaxFree option is
                        // ticked.
                        if (I.Free != "N" && !G.TaxPanel.TaxFree.IsChecked.GetValueOrDefault())
                        {
                            continue;
                        }

                        foreach (GSTObject gst in I.GSTS)
                        {
                            if (gst.Valid)
                            {
                                FinanceObject F = null;
                                // Normal posting uses each tax type's outward account when
                                // Outwards is ticked and its inward account otherwise.
                                Account = G.TaxPanel.Outwards.IsChecked.GetValueOrDefault() ? gst.TaxType.OutAccount : gst.TaxType.InwAccount;
                                AccountName = G.TaxPanel.Outwards.IsChecked.GetValueOrDefault() ? gst.TaxType.OutAccountName : gst.TaxType.InwAccountName;

                                // Under reverse charge the account is swapped. An explicit false
                                // on Outwards selects the outward account, and true or unset
                                // selects the inward one.
                                if (isRCM)
                                {
                                    (Account, AccountName) =
                                        G.TaxPanel.Outwards.IsChecked == false
                                            ? (gst.TaxType.OutAccount, gst.TaxType.OutAccountName)
                                            : (gst.TaxType.InwAccount, gst.TaxType.InwAccountName);
                                }

                                // Taxes posting to the same account share one GSTList line, found
                                // by a linear search or created when missing.
                                foreach (FinanceObject fObj in G.GSTList)
                                {
                                    if (fObj.Account == Account)
                                    {
                                        F = fObj;
                                        break;
                                    }
                                }

                                if (F == null)
                                {
                                    F = new FinanceObject();
                                    F.Account = Account;
                                    F.Name = AccountName;
                                    G.GSTList.Add(F);
                                }

                                // Normally tax goes on the side opposite MainSide and adds to
                                // NetTotal. Under reverse charge it goes on the same side and is
                                // taken out of NetTotal, because the party isn't charged the tax.
                                if (G.Document.MainSide == "D")
                                {
                                    if (!isRCM)
                                    {
                                        F.Credit += gst.Tax;
                                        NetTotal += gst.Tax;
                                    }
                                    else
                                    {
                                        F.Debit += gst.Tax;
                                        NetTotal -= gst.Tax;
                                    }
                                }
                                else
                                {
                                    if (!isRCM)
                                    {
                                        F.Debit += gst.Tax;
                                        NetTotal += gst.Tax;
                                    }
                                    else
                                    {
                                        F.Credit += gst.Tax;
                                        NetTotal -= gst.Tax;
                                    }
                                }

                                I.Net += gst.Tax;

                                // Under reverse charge the tax and ITC of each tax type are also
                                // totalled in TaxTypesList for the ITC and expense lines below.
                                if (isRCM)
                                {
                                    foreach (CandidateTaxType TT in G.TaxTypesList)
                                    {
                                        if (TT.TaxType == gst.TaxType)
                                        {
                                            TT.Tax += gst.Tax;
                                            TT.ITC += gst.ITC;
                                            break;
                                        }
                                    }
                                }
                                I.IsTaxed = true;
                            }
                        }
                    }
                }

                // For each tax type with ITC, a separate new line (not merged with the lines
                // above) posts the ITC and adds it back to NetTotal. The uncredited rest, tax
                // minus ITC, goes to the tax expense account. Example: tax 18 with ITC 10 gives
                // -18 + 10 + 8, so NetTotal is unchanged.
                if (isRCM)
                {
                    decimal ExcessTax = 0;
                    foreach (CandidateTaxType TT in G.TaxTypesList)
                    {
                        if (TT.ITC > 0)
                        {
                            Account = G.TaxPanel.Outwards.IsChecked.GetValueOrDefault() ? TT.TaxType.OutAccount : TT.TaxType.InwAccount;
                            AccountName = G.TaxPanel.Outwards.IsChecked.GetValueOrDefault() ? TT.TaxType.OutAccountName : TT.TaxType.InwAccountName;

                            FinanceObject F = new FinanceObject();
                            F.Account = Account;
                            F.Name = AccountName;
                            G.GSTList.Add(F);

                            if (G.Document.MainSide == "D")
                            {
                                F.Credit += TT.ITC; NetTotal += TT.ITC;
                            }
                            else
                            {
                                F.Debit += TT.ITC; NetTotal += TT.ITC;
                            }
                        }
                        ExcessTax += (TT.Tax - TT.ITC);
                    }

                    if (ExcessTax > 0)
                    {
                        FinanceObject Fo = new FinanceObject();
                        Fo.Account = Settings.TaxExpense;
                        Fo.Name = Settings.Global.TaxExpenseName;
                        G.GSTList.Add(Fo);
                        if (G.Document.MainSide == "D")
                        {
                            Fo.Credit += ExcessTax; NetTotal += ExcessTax;
                        }
                        else
                        {
                            Fo.Debit += ExcessTax; NetTotal += ExcessTax;
                        }
                    }
                }
            }

            // Charge lines are rebuilt on every call. Item amounts, charges and other accounts
            // reach NetTotal only while AmountPost is ticked.
            G.ChargeList.Clear();
            if (G.TaxPanel.AmountPost.IsChecked.GetValueOrDefault())
            {
                decimal AR = 0;
                foreach (InvetoryObject I in G.MainList)
                {
                    if (I.HasGoods && I.Free == "N")
                    {
                        // A tax-exclusive row posts its Discount. A tax-inclusive row keeps the
                        // DPosted that RecalculateRow backed out of the gross. AR totals these for
                        // the automatic discount line.
                        I.DPosted = !I.IsTaxIncluded ? GetValue(I.Discount) : I.DPosted;
                        AR += I.DPosted;

                        NetTotal += I.amount - I.DPosted;
                        I.Net += I.amount - I.DPosted; //Fix Tax Incl , Tax Posting

                        // Charges are grouped by account in ChargeList. Effect "A" adds to
                        // NetTotal and the row's Net, and any other effect subtracts, with the
                        // debit or credit side chosen by MainSide.
                        foreach (ChargeObject CH in I.Goods.Charges)
                        {
                            if (CH.Amount > 0)
                            {
                                FinanceObject F = null;
                                foreach (FinanceObject ff in G.ChargeList)
                                {
                                    if (ff.Account == CH.Account)
                                    {
                                        F = ff;
                                        break;
                                    }
                                }

                                if (F == null)
                                {
                                    F = new FinanceObject();
                                    F.Account = CH.Account;
                                    F.Name = CH.Name;
                                    G.ChargeList.Add(F);
                                }

                                if (G.Document.MainSide == "D")
                                {
                                    if (CH.Effect == "A")
                                    {
                                        F.Credit += CH.Amount; NetTotal += CH.Amount;
                                    }
                                    else
                                    {
                                        F.Debit += CH.Amount; NetTotal -= CH.Amount;
                                    }
                                }
                                else
                                {
                                    if (CH.Effect == "A")
                                    {
                                        F.Debit += CH.Amount; NetTotal += CH.Amount;
                                    }

                                    else
                                    {
                                        F.Credit += CH.Amount; NetTotal -= CH.Amount;
                                    }
                                }

                                if (CH.Effect == "A")
                                {
                                    I.Net += CH.Amount;
                                }
                                else
                                {
                                    I.Net -= CH.Amount;
                                }
                            }
                        }
                    }
                }

                // Each charge account is netted to a single side. Example: Debit 30 and Credit 50
                // become Credit 20, and a line whose balance is exactly 0 is removed. The loop
                // runs backwards so removals don't skip lines.
                for (int i = G.ChargeList.Count - 1; i >= 0; i--)
                {
                    FinanceObject F = (FinanceObject)G.ChargeList[i];
                    decimal Balance = F.Debit - F.Credit;
                    if (Balance == 0)
                    {
                        G.ChargeList.Remove(F);
                    }
                    else
                    {
                        if (Balance > 0)
                        {
                            F.Debit = Balance;
                            F.Credit = 0;
                        }
                        else
                        {
                            F.Credit = Math.Abs(Balance);
                            F.Debit = 0;
                        }
                    }
                }

                // Blank lines (Account 0) and automatic lines from the previous pass are dropped,
                // so the automatic discount line is rebuilt rather than added twice.
                for (int i = G.OtherList.Count - 1; i >= 0; i--)
                {
                    FinanceObject F = (FinanceObject)G.OtherList[i];
                    if (F.Account == 0 || F.Automatic == "Y")
                    {
                        G.OtherList.Remove(F);
                    }
                }

                // Manual other-account lines adjust NetTotal with the sign opposite to tax lines.
                // For MainSide "D" a credit adds and a debit subtracts.
                for (int i = 0; i < G.OtherList.Count; i++)
                {
                    FinanceObject F = (FinanceObject)G.OtherList[i];
                    if (F.Account > 0)
                    {
                        if (G.Document.MainSide == "D")
                        {
                            NetTotal += F.Credit;
                            NetTotal -= F.Debit;
                        }
                        else
                        {
                            NetTotal += F.Debit;
                            NetTotal -= F.Credit;
                        }
                    }
                }

                // The total row discount is posted as one automatic line. It goes to the round-off
                // account on outward documents and to discount received on inward ones.
                SpecialAccount SA = SpecialAccount.GetSpecialAccount(G.Document.InOut == "O" ? SpecialAccountType.RoundOff : SpecialAccountType.DiscountReceived);

                FinanceObject F1 = null;
                // The automatic line is added after the OtherList total above, so it doesn't
                // change NetTotal. The discount already came off through amount minus DPosted, and
                // it is posted only when positive.
                if (AR > 0)
                {
                    F1 = new FinanceObject();
                    F1.Account = SA.ID;
                    F1.Name = SA.Name;
                    F1.Automatic = "Y";
                    G.OtherList.Add(F1);
                    if (G.Document.MainSide == "D")
                    {
                        F1.Debit = AR;
                        F1.Credit = 0;
                    }
                    else
                    {
                        F1.Credit = AR;
                        F1.Debit = 0;
                    }
                }
            }
            else
            {
                // Without AmountPost the other-account list is emptied entirely, manual lines
                // included.
                G.OtherList.Clear();
            }

            // AddObject runs only when no other-account line has both debit and credit at zero,
            // including when the list is empty.
            bool isNotZero = true;
            for (int i = 0; i < G.OtherList.Count; i++)
            {
                FinanceObject F = (FinanceObject)G.OtherList[i];
                if (F.Debit == 0 && F.Credit == 0)
                {
                    isNotZero = false;
                }
            }
            if (isNotZero)
                FinanceObject.AddObject(G.OtherList);

            // With round-off on, the rounding difference is kept in RoundOff. Example: if NetTotal
            // 1234.56 rounds to 1235, OriginalAmount is 0.44.
            G.Net = NetTotal;
            if (G.SubDocument.RoundOff)
            {
                G.Net = Rounding.GetRounded(G.Net, Settings.Global.AmountRoundOff);      //0
                G.RoundOff.OriginalAmount = G.Net - NetTotal;
            }

            // DocTotal starts at Net and adds the lines posted to cash or to the party account
            // itself. For MainSide "C" a credit adds and a debit subtracts, and for "D" the
            // reverse.
            G.DocTotal = G.Net;
            for (int i = 0; i < G.OtherList.Count; i++)
            {
                FinanceObject F = (FinanceObject)G.OtherList[i];
                if (F.Account > 0)
                {
                    if (F.Cash == "Y" || F.Account == G.Account.ID)
                    {
                        if (G.Document.MainSide == "C")
                        {
                            G.DocTotal += F.Credit;
                            G.DocTotal -= F.Debit;
                        }
                        else
                        {
                            G.DocTotal += F.Debit;
                            G.DocTotal -= F.Credit;
                        }
                    }
                }
            }

            G.DTotal.Content = Utility.GetFormattedAmount(G.DocTotal);
            G.Total.Content = Utility.GetFormattedAmount(G.Net);

            // Balance is the received amount minus Net, so an underpayment shows as a negative
            // value.
            G.Balance.OriginalAmount = G.Received.Amount - G.Net;
            G.GeneralPanel.Points.OriginalAmount = GetPoints(G);

            // These run last because BillStatus compares allocations with the new Net and
            // GetAllLinks needs the IsTaxed flags set above. PushFocus comes after the refresh.
            BillStatus(G);            // Bills Status
            GetAllLinks(G);
            G.RefreshAll();
            GetQTotal(G);

            G.PushFocus();
        }

        /// <summary>
        /// Runs only when the QTotal setting is on. It totals quantities only for goods of Type
        /// "G", treats a null quantity as 0, and writes the sum as text with the quantity format.
        /// </summary>
        public static void GetQTotal(Documents.GenBox G)
        {
            if (Settings.QTotal)
            {
                decimal QTotal = 0;

                foreach (InvetoryObject I in G.MainList)
                {
                    if (I.HasGoods && I.Goods.Type == "G")
                    {
                        QTotal += I.Quantity.HasValue ? I.Quantity.Value : 0;
                    }
                }

                G.QTotal.Text = "Total Quantity : " + QTotal.ToString(Dorleno.Settings.Global.QuantityFormat);
            }
        }

        /// <summary>
        /// Sets the row percentage when its discount isn't manual. Later sources override earlier
        /// ones: the settings default, then the goods, the sub-document and the party account, all
        /// for outward documents only. A scheme discount comes next, where a zero scheme discount
        /// forces 0. A document-wide manual discount follows, then any card discount, which
        /// replaces or adds, and finally any policy discount.
        /// </summary>
        public static void SetDiscount(InvetoryObject I)
        {
            decimal d = 0;
            if (I.HasGoods && I.ManualDiscount == "N")
            {
                if (I.GenBox.Document.InOut == "O")
                {
                    d = Settings.Discount;
                    if (I.Goods.Discount > 0)
                    {
                        d = I.Goods.Discount;
                    }

                    if (I.GenBox.SubDocument.Discount > 0)
                    {
                        d = I.GenBox.SubDocument.Discount;
                    }

                    if (I.GenBox.Account.ID > 0 && I.GenBox.EntityObjects.Account.Discount > 0)
                    {
                        d = I.GenBox.EntityObjects.Account.Discount;
                    }

                    // A row priced under a quantity scheme takes only the scheme's discount and
                    // loses any account or goods discount.
                    if (I.RateScheme == "Schemes")
                    {
                        if (I.Goods.CurrentScheme.Discount > 0)
                        {
                            d = I.Goods.CurrentScheme.Discount;
                        }
                        else
                        {
                            d = 0;
                        }
                    }
                }

                // A document-wide manual discount replaces everything above, for inward documents
                // too. TotalDiscount sets it.
                if (I.GenBox.ManualDiscount == "Y")
                {
                    d = I.GenBox.Discount;
                }

                // On outward documents with a card, using card discounts, and goods not excluded
                // from cards, the card rate replaces d or is added to it. Example: account
                // discount 10 and card discount 2 with AddDiscount give 12.
                if (I.GenBox.Document.InOut == "O" && I.GenBox.Card.ID > 0 && Settings.Global.CardBase == CardBaseType.AllowDiscount && !I.Goods.IsCardExcluded)
                {
                    decimal Discount = Settings.CardDiscount;
                    if (I.Goods.CardDiscount > 0)
                    {
                        Discount = I.Goods.CardDiscount;
                    }

                    if (Settings.AddDiscount)
                        Discount += d;
                    d = Discount;
                }

                // A positive policy discount always has the final word.
                if (I.Goods.PolicyDiscount > 0)
                {
                    d = I.Goods.PolicyDiscount;
                }

                I.percent = d;
            }
        }

        /// <summary>
        /// Applies SetDiscount to every goods row, but only after the document has Started. It only
        /// sets percentages, so callers must recalculate afterwards.
        /// </summary>
        public static void SetAllDiscount(Documents.GenBox G)
        {
            if (G.Started)
            {
                foreach (InvetoryObject i in G.MainList)
                {
                    if (i.HasGoods)
                    {
                        SetDiscount(i);
                    }
                }
            }
        }

        /// <summary>
        /// Computes card points from the non-free, non-excluded goods rows. Each row's amount after
        /// its amount discounts is multiplied by the goods' card factor or the default factor, and
        /// the sum is then multiplied by the card holder factor when it is positive.
        /// </summary>
        public static decimal GetPoints(Documents.GenBox G)
        {
            decimal Points = 0;
            // Points are earned only once the document has Started, the card base setting is "P",
            // a card is chosen, and Document.ID is between 7 and 9 inclusive. Otherwise 0 is
            // returned.
            if (G.Started && Settings.CardBase == "P" && G.Card.ID > 0 && (G.Document.ID >= 7 && G.Document.ID <= 9))
            {
                foreach (InvetoryObject I in G.MainList)
                {
                    if (I.HasGoods && I.Free == "N" && !I.Goods.IsCardExcluded)
                    {
                        decimal F = Settings.CardFactor;
                        if (I.Goods.CardFactor > 0)
                        {
                            F = I.Goods.CardFactor;
                        }
                        // ADiscount is deducted only when nothing is redeemed. Example: amount
                        // 1000, NDiscount 50, ADiscount 20, factor 0.01 and Redeemed 0 give 9.30
                        // points, and a holder factor of 2 doubles that to 18.60.
                        decimal Amount = I.amount - I.NDiscount - (G.Redeemed == 0 ? I.ADiscount : 0);
                        Points += Amount * F;
                    }
                }
                if (G.Card.CHFactor > 0)
                {
                    Points *= G.Card.CHFactor;
                }
            }

            return Points;
        }

        /// <summary>
        /// Chooses the posting account for a goods row whose link isn't manual by walking sources
        /// from general to specific, where each later match replaces the earlier one. The order is
        /// the default account set, the goods-setting set, the main tax's set when the row is
        /// taxed, the goods' own account or set, and the sub-document link. Non-mixed "STI" and
        /// "STO" documents finally use fixed top accounts.
        /// </summary>
        public static void GetLink(Documents.GenBox G, InvetoryObject I)
        {
            if (I.HasGoods && I.ManualLink == "N")
            {
                int Account = 0;
                string AccountName = "";

                AccountsSet AS = AccountsSet.GetAccountSet(1);	// Default set
                if (AS != null)
                {
                    if (AS.GetAccountID(G.Document.DType) > 0)
                    {
                        Account = AS.GetAccountID(G.Document.DType);
                        AccountName = AS.GetAccountName(G.Document.DType);
                    }
                }

                if (Settings.GoodsSetting.AccountSet > 0)
                {
                    AS = AccountsSet.GetAccountSet(Settings.GoodsSetting.AccountSet);
                    if (AS.GetAccountID(G.Document.DType) > 0)
                    {
                        Account = AS.GetAccountID(G.Document.DType);
                        AccountName = AS.GetAccountName(G.Document.DType);
                    }
                }

                // This source applies only when UpdateDisplay has marked the row IsTaxed in the
                // current pass, because ClearIsTaxed clears the flag first.
                if (I.IsTaxed && I.Goods.MainTax > 0 && MainTax.GetMainTaxObject(I.Goods.MainTax).AccountSet > 0)
                {
                    AS = AccountsSet.GetAccountSet(MainTax.GetMainTaxObject(I.Goods.MainTax).AccountSet);
                    if (AS.GetAccountID(G.Document.DType) > 0)
                    {
                        Account = AS.GetAccountID(G.Document.DType);
                        AccountName = AS.GetAccountName(G.Document.DType);
                    }
                }

                // A direct account on the goods takes precedence over the goods' account set. The
                // set is consulted only when no account is given.
                if (I.Goods.Account > 0)
                {
                    Account = I.Goods.Account;
                    AccountName = I.Goods.AccountName;
                }
                else if (I.Goods.AccountSet > 0)
                {
                    AS = AccountsSet.GetAccountSet(I.Goods.AccountSet);
                    if (AS.GetAccountID(G.Document.DType) > 0)
                    {
                        Account = AS.GetAccountID(G.Document.DType);
                        AccountName = AS.GetAccountName(G.Document.DType);
                    }
                }

                // A sub-document link account overrides every per-goods choice above.
                if (G.SubDocument.LinkAccount > 0)
                {
                    Account = G.SubDocument.LinkAccount;
                    AccountName = G.SubDocument.AccountName;
                }

                // On non-mixed documents the transfer types override even the sub-document link.
                // "STI" uses top account 2 and "STO" uses top account 3.
                if (G.IsMixed == false)
                {
                    if (G.Document.DType == "STI")
                    {
                        TopAccount TopAccount3 = TopAccount.GetTopAccount(2);
                        Account = TopAccount3.ID;
                        AccountName = TopAccount3.Name;
                    }
                    if (G.Document.DType == "STO")
                    {
                        TopAccount TopAccount3 = TopAccount.GetTopAccount(3);
                        Account = TopAccount3.ID;
                        AccountName = TopAccount3.Name;
                    }
                }
                I.Account = Account;
                I.AccountName = AccountName;
            }
        }

        /// <summary>
        /// Refreshes the link account of every goods row. UpdateDisplay calls it after tax posting
        /// so the IsTaxed flags are current.
        /// </summary>
        public static void GetAllLinks(Documents.GenBox G)
        {
            foreach (InvetoryObject I in G.MainList)
            {
                if (I.HasGoods)
                {
                    GetLink(G, I);
                }
            }
        }

        /// <summary>
        /// Clears IsTaxed on every row, goods or not, so flags from a previous pass can't steer
        /// GetLink.
        /// </summary>
        public static void ClearIsTaxed(Documents.GenBox G)
        {
            foreach (InvetoryObject I in G.MainList)
            {
                I.IsTaxed = false;
            }
        }

        /// <summary>
        /// Applies a document-wide discount. ResetDiscount clears it back to automatic discounts,
        /// and a positive Percent sets that percentage on every row. A zero Percent with a positive
        /// Discount amount spreads the amount over the rows in proportion to their amounts. Errors,
        /// including an amount larger than the total, are shown in an error box.
        /// </summary>
        public static void TotalDiscount(Documents.GenBox G, decimal Percent, decimal Discount, bool ResetDiscount)
        {
            try
            {
                // All row discounts and manual flags are cleared first, so each mode starts from
                // the same state.
                foreach (InvetoryObject m in G.MainList)
                {
                    m.percent = 0;
                    m.ndiscount = 0;
                    m.ManualDiscount = "N";
                }
                G.Discount = 0;
                G.ManualDiscount = "N";
                if (!ResetDiscount)
                {
                    G.Discount = Percent;
                    // The amount split needs undiscounted row amounts. A manual document discount
                    // of 0 zeroes the automatic percentages, and the full recalculation yields the
                    // amounts that are totalled below.
                    if (G.Discount == 0 && Discount > 0)
                    {
                        int n = 0;
                        decimal GTotal = 0;
                        G.ManualDiscount = "Y";
                        SetAllDiscount(G);
                        RecalculateAllUpdateDisplay(G);
                        foreach (InvetoryObject m in G.MainList)
                        {
                            if (m.HasGoods && m.Free == "N")
                            {
                                if (m.Amount != null)
                                {
                                    if (m.Amount.Value > 0)
                                    {
                                        GTotal += m.Amount.Value;
                                        n++;
                                    }
                                }
                            }
                        }
                        // The manual flag is turned off again right after the totals are taken. A
                        // thrown error therefore leaves the document with its automatic discounts.
                        G.ManualDiscount = "N";
                        SetAllDiscount(G);
                        // The split is refused when no row has a positive amount or the discount
                        // exceeds their total.
                        if (n == 0 || GTotal == 0 || GTotal < Discount)
                        {
                            throw new DorlenoException("Discount is greater than total amount !");
                        }

                        // Rows before the last qualifying one get a rounded proportional share,
                        // and the last one gets the remainder, so the shares add up to Discount
                        // exactly. Example: amounts 100, 200 and 300 with Discount 60 give 10, 20
                        // and the remaining 30.
                        int c = 0;
                        decimal Remainder = Discount;
                        foreach (InvetoryObject m in G.MainList)
                        {
                            m.percent = 0;
                            m.ndiscount = 0;
                            m.ManualDiscount = "Y";
                            if (m.HasGoods && m.Free == "N")
                            {
                                if (m.Amount != null)
                                {
                                    if (m.Amount.Value > 0)
                                    {
                                        c++;
                                        // The running remainder stops the split if rounding
                                        // overshoots before the last row.
                                        if (c < n)
                                        {
                                            m.ndiscount = Rounding.GetRounded(m.Amount.Value * Discount / GTotal, Settings.Global.DiscountRoundOff);   // 2
                                            Remainder -= m.ndiscount;
                                            if (Remainder < 0)
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            m.ndiscount = Remainder;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A manual document discount of Percent makes SetDiscount give every goods
                        // row that percentage, unless a card or policy discount overrides it.
                        G.ManualDiscount = "Y";
                        SetAllDiscount(G);
                    }
                }
                else
                {
                    // With ResetDiscount, each row goes back to its automatic discount sources.
                    SetAllDiscount(G);
                }

                RecalculateAllUpdateDisplay(G);
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Error");
            }
        }

        /// <summary>
        /// Shown only while the bill panel is visible. It compares the prior-period amount plus
        /// every bill allocation with Net to label the allocation as not, partially, fully or
        /// excess allocated, and clears the label when the panel is hidden.
        /// </summary>
        public static void BillStatus(Documents.GenBox G)
        {
            if (G.Bill.Visibility == System.Windows.Visibility.Visible)
            {
                decimal Allocated = G.EntityObjects.Account.PriorPeriod;
                foreach (BillObject O in G.EntityObjects.Account.Bills)
                {
                    Allocated += O.Allocation;
                }

                if (Allocated == 0)
                {
                    G.BillStatus.Text = "Bill : Not Allocated" + (G.EntityObjects.Account.BillAllocated ? "" : " (Skipped)");
                }
                else if (Allocated < G.Net)
                {
                    G.BillStatus.Text = "Bill : Partially Allocated";
                }
                else if (Allocated == G.Net)
                {
                    G.BillStatus.Text = "Bill : Fully Allocated";
                }
                else
                {
                    G.BillStatus.Text = "Bill : Excess Allocated";
                }
            }
            else
            {
                G.BillStatus.Text = "";
            }
        }

        /// <summary>
        /// Opens the transactions report for the current grid row's goods and batch. It covers the
        /// settings start date up to the document date, this document type and location, and the
        /// party account when one is chosen.
        /// </summary>
        public static void ShowTransactions(Documents.GenBox G)
        {
            InvetoryObject I = (InvetoryObject)G.MainGrid.GetCurrentDataObject();
            if (I.HasGoods)
            {
                try
                {
                    ReportParams Params = new ReportParams();

                    Params.PeriodFrom = Settings.StartDate.Value;
                    Params.PeriodTo = G.DocDate.Date.Value.GetJustDate();
                    Params.Document = G.Document.ID;
                    Params.Goods = I.Goods.ID;
                    Params.Name = I.Goods.Name;
                    Params.Batch = I.Goods.Batch.ID;
                    Params.Location = G.Location;
                    Params.LocationName = G.LocationCaption.Text;
                    if (G.Account.ID > 0)
                    {
                        Params.Account = G.Account.ID;
                        Params.AccountName = G.Account.EntityName;
                    }
                    Params.IsReady = true;

                    new Dorleno.FinancialReports.GSTransactions() { Params = Params, Owner = G.DashBoard.Owner }.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
        }

        /// <summary>
        /// Item details open only for users with the PriceUpdate permission. Others get an
        /// access-denied message, and rows without goods are ignored.
        /// </summary>
        public static void GoodsDetails(Documents.GenBox G)
        {
            if (AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate))
            {
                try
                {
                    InvetoryObject I = (InvetoryObject)G.MainGrid.GetCurrentDataObject();
                    if (I.HasGoods)
                    {
                        new Documents.GoodsDetails() { InvetoryObject = I, Owner = G.DashBoard.Owner }.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Access Denied !", "Item Details", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Shows the parked documents dialog and imports the chosen one into this GenBox when the
        /// dialog leaves a valid selection.
        /// </summary>
        public static void ParkedDocs(Documents.GenBox G)
        {
            try
            {
                Imports.ParkedTrans Pt = new Imports.ParkedTrans();
                Pt.Owner = G.DashBoard.Owner;
                Pt.ShowDialog();
                if (Pt.ParkedDoc.IsValid)
                {
                    Pt.ParkedDoc.ImportParkedDoc(G);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        /// <summary>
        /// Computes each goods row's landed cost per unit. Manual expense lines in OtherList and
        /// rows flagged as land expense are spread over landable goods rows in proportion to their
        /// amounts, and the result is divided by QuantityInUnit and rounded. All landed costs are
        /// zeroed first, so they stay 0 unless AutoLand and AmountPost are both ticked.
        /// </summary>
        public static void GetLand(Documents.GenBox G)
        {
            foreach (InvetoryObject I in G.MainList)
            {
                I.LandedCost = 0;
            }

            if (G.AutoLand.IsChecked.GetValueOrDefault())
            {
                if (G.TaxPanel.AmountPost.IsChecked.GetValueOrDefault())
                {
                    decimal Expense = 0;
                    decimal AutoLand = 0;

                    // Only manual lines flagged as expense with an account count, each as debit
                    // minus credit, so a credit reduces the expense.
                    foreach (FinanceObject F in G.OtherList)
                    {
                        if (F.Expense == "Y" && F.Account > 0 && (F.Automatic == "N"))
                        {
                            Expense += F.Debit - F.Credit;
                        }
                    }

                    foreach (InvetoryObject I in G.MainList)
                    {
                        if (I.HasGoods && I.Free == "N")
                        {
                            decimal Amount = I.amount - I.DPosted;
                            // With AutoLandGST on, the row's Net (tax and charges included)
                            // replaces amount minus DPosted as its base.
                            if (Settings.AutoLandGST)
                            {
                                Amount = I.Net;
                            }

                            if (I.Goods.IsLandExpense)
                            {
                                Expense += Amount;
                            }
                            else
                            {
                                if (I.Goods.Type == "G" && !I.Goods.IsLandExcluded)
                                {
                                    AutoLand += Amount;
                                    I.LandedCost = Amount;
                                }
                            }
                        }
                    }

                    // Example: an expense of 50 with landable amounts 100 and 300 (AutoLand 400)
                    // adds 12.5 and 37.5, giving 112.5 and 337.5.
                    if (Expense != 0 && AutoLand > 0)
                    {
                        foreach (InvetoryObject I in G.MainList)
                        {
                            if (I.HasGoods && I.Free=="N" && !I.Goods.IsLandExpense && !I.Goods.IsLandExcluded && (I.Goods.Type == "G") && (I.LandedCost > 0))
                            {
                                decimal Part = Expense * I.LandedCost / AutoLand;
                                I.LandedCost += Part;
                            }
                        }
                    }

                    // Totals become per-unit costs. Example: 112.5 over a QuantityInUnit of 10
                    // gives 11.25 before rounding. Rows with no positive total stay 0.
                    foreach (InvetoryObject I in G.MainList)
                    {
                        if (I.LandedCost > 0)
                        {
                            I.LandedCost = I.LandedCost / I.QuantityInUnit;
                            I.LandedCost = Rounding.GetRounded(I.LandedCost, Settings.Global.AmountRoundOff);     //0 
                        }
                        else
                        {
                            I.LandedCost = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets one other-account line for Account, replacing any existing lines for it, then
        /// renumbers the list and recalculates the whole document.
        /// </summary>
        public static void AddAccount(Documents.GenBox G, int Account, decimal Debit, decimal Credit)
        {
            //No duplicates
            for (int i = G.OtherList.Count - 1; i >= 0; i--)
            {
                FinanceObject F = (FinanceObject)G.OtherList[i];
                if (F.Account == Account)
                {
                    G.OtherList.Remove(F);
                }
            }

            // Zero debit and credit just removes the account's lines. If both are positive, only
            // the debit is kept.
            if (Debit > 0 || Credit > 0)
            {
                FinanceObject F = new FinanceObject();
                F.Account = Account;
                F.Name = Utility.GetAccount(Account);
                G.OtherList.Add(F);
                if (Debit > 0)
                {
                    F.Debit = Debit;
                    F.Credit = 0;
                }
                else
                {
                    F.Credit = Credit;
                    F.Debit = 0;
                }
            }
            // Renumbering comes after the removal and addition so the line numbers have no gaps
            // before the recalculation.
            FinanceObject.ReNumber(G.OtherList);
            RecalculateAllUpdateDisplay(G);
        }

    }
}
