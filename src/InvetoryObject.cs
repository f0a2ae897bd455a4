/*
 * Models one line of an inventory document grid and turns a list of such lines into grid columns,
 * saved tables and detail views. Each line holds its own quantity, rate, amount and discount
 * fields, while most displayed values are worked out on read from the attached GoodsObject, its
 * batch and the owning GenBox. The static helpers keep the shared GenBox.MainList numbered from 1
 * and make sure it always has at least one row. Before saving, GetTable and GetNoteTable turn the
 * lines that have goods into DataTables. The grid is bound to the properties by name, so FieldName
 * and EditField strings in StartInventoryGrid must match the property names exactly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Windows;
using Dorleno.Documents;

namespace Dorleno
{
    /// <summary>
    /// One grid row. Reset leaves it without goods, and almost every computed property then returns
    /// an empty string, zero or null until Goods is set to a valid GoodsObject.
    /// </summary>
    public class InvetoryObject
    {
        #region Columns
        /// <summary>
        /// Set only by ReNumber to the 1-based position in the list. GetFree uses it to tell this
        /// line from the others, and GetTable and GetNoteTable use it to tie saved rows back to
        /// grid rows.
        /// </summary>
        public int SNO { get; set; }
        public string Name
        {
            get { return HasGoods ? Goods.Name : ""; }
        }
        public string Code
        {
            get { return HasGoods ? Goods.Code : ""; }
        }
        public string BatchNumber
        {
            // Batch fields are read only when the goods use batches, so goods without batches show
            // an empty batch and a null expiry.
            get { return (HasGoods && Goods.HasBatches) ? Goods.Batch.Name : ""; }
        }
        public DateTime? Expiry
        {
            get { return (HasGoods && Goods.HasBatches) ? Goods.Batch.ExpDate : null; }
        }
        public string Unit
        {
            // The unit name depends on IsDivision, so the same goods can show either the main unit
            // or the division unit.
            get { return HasGoods ? MeasurementUnit.GetUnitName(Goods.Unit, Goods.IsDivision) : ""; }
        }
        public decimal? Quantity
        {
            // The backing field holds quantity in division units for dual-unit goods, so a line
            // entered in main units is shown divided back: quantity 24 with batch conversion 12
            // shows 2. Lines in division mode show the raw value. The setter stores the value as
            // given.
            get { return HasGoods ? (Goods.GoodsUnit.Dual && !Goods.IsDivision ? quantity / Goods.Batch.Conversion : quantity) : null; }
            set { quantity = (decimal)value; }
        }
        public decimal TaxableRate
        {
            // Rate per unit of the taxable value. Zero or negative quantity gives zero, which
            // avoids dividing by zero, and the result is rounded to the global rate round-off.
            get 
            {
                decimal r = 0;
                if (GenBoxSupport.GetValue(this.Quantity) > 0)
                {
                    r = Taxable / GenBoxSupport.GetValue(this.Quantity);
                }
                r = Rounding.GetRounded(r, Settings.Global.RateRoundOff);
                return r;
            }
        }
        public decimal QuantityInUnit
        {
            // Unlike Quantity, this converts for every dual-unit goods, even in division mode, so
            // it always gives main units: 30 stored with conversion 12 gives 2.5. Alert and
            // GetCost multiply unit prices by this value.
            get { return HasGoods ? (Goods.GoodsUnit.Dual ? quantity / Goods.Batch.Conversion : quantity) : 0; }
        }
        public decimal OldQuantityInUnit
        {
            // Same conversion as QuantityInUnit, applied to the quantity the line had before
            // editing.
            get { return HasGoods ? (Goods.GoodsUnit.Dual ? OldQuantity / Goods.Batch.Conversion : OldQuantity) : 0; }
        }
        public decimal Conversion
        {
            // Divisor that turns a main-unit price into a price for the unit shown. It is the
            // batch conversion only when dual-unit goods are entered in division mode; otherwise
            // it is 1, so prices stay unchanged.
            get { return HasGoods ? (Goods.GoodsUnit.Dual && Goods.IsDivision ? Goods.Batch.Conversion : 1) : 1; }
        }
        public decimal ReverseConversion
        {
            // The opposite case to Conversion: the batch conversion for dual-unit goods entered in
            // main units, and 1 in every other case.
            get { return HasGoods ? (Goods.GoodsUnit.Dual && !Goods.IsDivision ? Goods.Batch.Conversion : 1) : 1; }
        }
        /// <summary>
        /// Raw quantity in division units for dual-unit goods. GetTable saves it as is, and Packs,
        /// Units, QDeno and GetDelta read it directly.
        /// </summary>
        public decimal quantity = 0;
        /// <summary>
        /// The getter hides the stored rate once the line has no goods, while the setter always
        /// writes the backing field.
        /// </summary>
        public decimal AppliedRate { get { return HasGoods ? this.appliedRate : 0; } set { this.appliedRate = value; } }
        /// <summary>
        /// Rate per main unit before any division conversion. GetLastSalePrice and GetPolicyPrice
        /// overwrite it through AppliedRate.
        /// </summary>
        public decimal appliedRate = 0;
        /// <summary>
        /// Line amount as stored. The Amount property hides it for free lines, but Rate, Alert and
        /// GetDelta read it directly.
        /// </summary>
        public decimal amount = 0;
        /// <summary>
        /// Explicitly entered normal discount. A positive value takes priority over percent in
        /// NDiscount.
        /// </summary>
        public decimal ndiscount = 0;
        public decimal EditRate
        {
            // Value put in the Rate cell when editing: the main-unit rate turned into the shown
            // unit. Applied rate 120 with a division conversion of 12 gives 10.
            get { return Rounding.GetRounded(AppliedRate / Conversion, Settings.Global.RateRoundOff); }
        }
        public decimal? Rate 
        {
            get 
            {
                if (HasGoods)
                {
                    decimal rate = 0;
                    // When nothing has been priced yet (zero quantity or zero amount), the rate
                    // comes from AppliedRate. Otherwise it is worked back from the amount, so the
                    // shown rate matches what was actually charged.
                    if (quantity == 0 || amount == 0)
                    {
                        rate = AppliedRate;
                        // Tax-inclusive outward prices are reduced to the pre-tax rate: 118 with a
                        // total tax of 18 gives 118 × 100 / 118 = 100, then it is divided by
                        // Conversion for the shown unit.
                        if (IsTaxIncluded)
                        {
                            rate = (rate * 100) / (100 + Goods.TotalTax);
                        }
                        rate /= Conversion;
                        // FourDigits switches rounding from the global rate round-off to four
                        // decimal places. The grid column uses the same switch for its decimals.
                        return Settings.FourDigits ? Rounding.FourDigit(rate) : Rounding.GetRounded(rate, Settings.Global.RateRoundOff);
                    }
                    else
                    {
                        // Amount 500 over a shown quantity of 4 gives 125. Quantity is already in
                        // the shown unit, so no Conversion is applied here.
                        rate = amount / GenBoxSupport.GetValue(this.Quantity);
                        return Settings.FourDigits ? Rounding.FourDigit(rate) : Rounding.GetRounded(rate, Settings.Global.RateRoundOff);
                    }
                }
                return null;
            }
            // Writing a rate sets the stored main-unit rate; the getter does not read it back
            // directly once an amount exists.
            set { AppliedRate = (decimal)value; }
        }

        public decimal? DisplayMRP
        {
            get
            {
                if (HasGoods)
                {
                    // Starts from the batch MRP. When editing a saved document, a positive MRP
                    // stored on the line takes priority, so a later change to the batch price does
                    // not alter what an existing document shows.
                    decimal displayMrp = Goods.Batch.MRP;
                    if (GenBox.Mode == DocumentEditMode.Edit && MRP > 0)
                    {
                        displayMrp = MRP;
                    }
                    return Rounding.GetRounded(displayMrp / Conversion, Settings.Global.RateRoundOff);
                }
                return null;
            }
        }
        public decimal? DisplayRateA
        {
            get
            {
                if (HasGoods)
                {
                    // Batch sale rate A, scaled to the shown unit the same way as MRP.
                    return Rounding.GetRounded(Goods.Batch.RateA / Conversion, Settings.Global.RateRoundOff);
                }
                return null;
            }
        }
        public bool IsTaxIncluded
        {
            // True only on documents whose InOut is "O", where the goods are flagged tax-inclusive
            // and carry a positive total tax. Rate, NDiscount and TaxIncluded all rely on this
            // test.
            get { return GenBox.Document.InOut == "O" && Goods.IsTaxIncluded && Goods.TotalTax > 0 ? true : false; }
        }
        public string TaxIncluded
        {
            // String form for the tax-inclusive checkbox column, where "Y" means checked.
            get { return HasGoods ? (IsTaxIncluded ? "Y" : "N") : "N"; }
        }
        public decimal? Amount
        {
            // Free lines show no amount, so the Amount cell is blank for them. The setter still
            // stores whatever is typed.
            get { return HasGoods && this.Free == "N" ? amount : null; }
            set { this.amount = (decimal)value; }
        }
        public decimal NDiscount
        {
            get
            {
                if (HasGoods)
                {
                    // An explicit discount wins. Otherwise a percent gives a discount: amount 1000
                    // at 5 percent is 50, rounded to the discount round-off. For tax-inclusive
                    // lines the already posted discount (DPosted) is returned instead.
                    if (this.ndiscount > 0)
                    {
                        return this.ndiscount;
                    }
                    else if (this.percent > 0)
                    {
                        return IsTaxIncluded ? DPosted : Rounding.GetRounded(amount * percent / 100, Settings.Global.DiscountRoundOff);
                    }
                }
                return 0;
            }
            // Also called by Reset to clear the explicit discount.
            set { this.ndiscount = value; }
        }
        public decimal EditDiscount
        {
            get { return NDiscount; }
        }
        public decimal ADiscount { get; set; }
        /// <summary>
        /// Total of normal and special discount, used by Discount and in the line detail.
        /// </summary>
        public decimal discount
        {
            get
            {
                return NDiscount + ADiscount;
            }
        }
        public decimal? Discount
        {
            get { return HasGoods ? discount : null; }
        }
        public decimal percent { get; set; }
        public decimal EditPercent
        {
            get { return percent; }
        }
        /// <summary>
        /// Shows the stored percent when set; otherwise it is worked back from an explicit
        /// discount, for example 50 on an amount of 1000 shows 5. It is null when neither applies
        /// or when the amount is zero, so no division by zero can happen.
        /// </summary>
        public decimal? Percent
        {
            get{ return HasGoods ? ( percent > 0 ? percent : (ndiscount > 0 && amount != 0 ? (ndiscount * 100 / amount) : null)) : null; }
            set { this.percent = (decimal)value; }
        }
        /// <summary>
        /// Filled by the caller. This class only saves it, shows it and divides it in TaxableRate.
        /// </summary>
        public decimal Taxable { get; set; }
        /// <summary>
        /// The next four properties give the fixed text used by icon columns. "None" marks a row
        /// without goods.
        /// </summary>
        public string GST
        {
            get { return HasGoods ? "Taxation" : "None"; }
        }
        public string Charge
        {
            get { return HasGoods ? "Charge" : "None"; }
        }
        public string Attributes
        {
            get { return HasGoods ? "Attributes" : "None"; }
        }
        public string LineDetails
        {
            get { return HasGoods ? "Margin" : "None"; }
        }
        public string MainTax
        {
            get { return HasGoods ? Dorleno.MainTax.GetMainTax(Goods.MainTax) : ""; }
        }
        public decimal? NetRate
        {
            // Net amount divided by shown quantity. It is null for free lines, for non-positive
            // quantity or net, and when the line has no goods, because Quantity is then null.
            get { return (Quantity != null && Quantity > 0 && Free == "N" && Net > 0) ? Rounding.GetRounded((Net / (decimal)Quantity), Settings.Global.RateRoundOff) : null; }
        }
        /// <summary>
        /// Holds whatever was typed into the foreign-currency rate cell. RateFC always recomputes
        /// its getter from Rate and does not read this back.
        /// </summary>
        public decimal EditRateFC { get; set; }
        public decimal? RateFC
        {
            // Converts the local rate to the foreign currency only for foreign accounts with a
            // positive exchange amount: rate 150 at exchange 75 gives 2.
            get { return (HasGoods && GenBox.EntityObjects.Account.IsForeign && GenBox.GeneralPanel.Exchange.Amount > 0) ? (Rate != null && Rate > 0 ? Rate / GenBox.GeneralPanel.Exchange.Amount : null) : null; }
            set { EditRateFC = (decimal)value; }
        }
        public decimal RateBeforeTax
        {
            // Strips the total tax from the main-unit applied rate whether or not the line is
            // tax-inclusive: 236 with 18 percent tax gives 200.
            get { return HasGoods ? (AppliedRate * 100) / (100 + Goods.TotalTax) : 0; }
        }
        public decimal AmountBeforeTax
        {
            // Rounds the pre-tax rate in the shown unit first, then multiplies by the shown
            // quantity, so rounding takes place per unit and not on the total.
            get { return HasGoods ? (Rounding.GetRounded(RateBeforeTax / Conversion, Settings.Global.RateRoundOff) * (decimal)Quantity) : 0; }
        }
        #endregion

        #region Extra
        public string Alert
        {
            get
            {
                // Returns "Y" only when rate alerts are on, the document type is "SUO", the amount
                // is posted and there is a positive quantity, and the net amount after posted
                // discount falls below a bumped base price.
                if (Settings.RateAlert)
                {
                    if (HasGoods)
                    {
                        if (GenBox.Document.DType == "SUO" && AMDPosted() == "Y" && quantity > 0)
                        {
                            // The base price is the batch purchase rate, or the cost rate when
                            // CostAlert is set and a cost rate exists.
                            var basePrice = Goods.Batch.PRate;
                            if (Settings.CostAlert && Goods.Batch.CostRate > 0)
                            {
                                basePrice = Goods.Batch.CostRate;
                            }
                            if (basePrice > 0)
                            {
                                // Worked case: base 100 with AlertBump 110 gives 110 per unit,
                                // times 2 units in main unit gives 220. Amount 250 less DPosted 40
                                // is 210, which is below 220, so the row is flagged.
                                basePrice = ((basePrice * System.Convert.ToDecimal(Settings.AlertBump)) / 100);
                                basePrice *= QuantityInUnit;
                                basePrice = Rounding.GetRounded(basePrice, Settings.Global.RateRoundOff);
                                if ((amount - DPosted - basePrice) < 0)
                                {
                                    return "Y";
                                }
                            }
                        }
                    }
                }
                return "N";
            }
        }
        /// <summary>
        /// Flag strings in this class use "Y" and "N". The grid checkbox columns map "Y" to checked
        /// through GetBool.
        /// </summary>
        public string Free { get; set; } = "N";
        public string Replaced { get; set; } = "N";
        public string Scheme { get; set; } = "N";
        public bool FullITC { get; set; }
        /// <summary>
        /// The four Manual flags are set to "N" by Reset and saved as they are by GetTable. This
        /// class does not read them otherwise.
        /// </summary>
        public string ManualRate { get; set; }
        public string ManualDiscount { get; set; }
        public string ManualLink { get; set; }
        public string ManualTaxable { get; set; }
        public int FirstAttribute { get; set; }
        public int SecondAttribute { get; set; }
        public bool IsTaxed { get; set; }
        public int Account { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// Saved as DELTAVALUE. For outward credit notes GetDelta recomputes it just before saving.
        /// </summary>
        public decimal DeltaValue { get; set; }
        public decimal Ordered { get; set; }
        public decimal? Packs
        {
            get
            {
                // Packing split applies only when the goods have an outer factor other than 0 or
                // 1. Otherwise Packs, Units and Packing return null or an empty string.
                if (HasGoods && Goods.OFactor > 0 && Goods.OFactor != 1)
                {
                    // Whole packs from the raw quantity: 30 with batch conversion 1 and OFactor 12
                    // gives floor(2.5) = 2. A batch conversion of zero or less is treated as 1.
                    return Math.Floor(quantity / ((Goods.Batch.Conversion > 0 ? Goods.Batch.Conversion : 1) * Goods.OFactor));
                }
                return null;
            }
        }
        public decimal? Units
        {
            get
            {
                if (HasGoods && Goods.OFactor > 0 && Goods.OFactor != 1)
                {
                    // What is left after the whole packs: 30 − 2 × 12 = 6. The ?? 0 only matters
                    // if Packs were null, which cannot happen inside this branch.
                    decimal pq = quantity / (Goods.Batch.Conversion > 0 ? Goods.Batch.Conversion : 1);
                    return pq - (Packs * Goods.OFactor ?? 0);
                }
                return null;
            }
        }
        public string Packing
        {
            get
            {
                if (HasGoods && Goods.OFactor > 0 && Goods.OFactor != 1)
                {
                    // Builds text like "2 : 6.000" from the two values above. Both have values
                    // here because they test the same condition.
                    return Packs.Value.ToString("F0") + " : " + Units.Value.ToString("F3");
                }
                return "";
            }
        }
        public string Narration { get; set; }
        public decimal CostRate { get; set; }
        public decimal OldCostRate { get; set; }
        public decimal MRP { get; set; }
        public decimal SRate { get; set; }
        public decimal Expenses { get; set; }
        /// <summary>
        /// Discount already posted for the line. NDiscount returns it for tax-inclusive percent
        /// discounts, and Alert and GetDelta subtract it from the amount.
        /// </summary>
        public decimal DPosted { get; set; }
        public decimal Net { get; set; }
        public int CardID { get; set; }
        public int SchemeID { get; set; }
        public decimal DefaultCess { get; set; }
        public decimal StateCess { get; set; }
        public decimal NonAdvolCess { get; set; }
        public decimal LandedCost { get; set; }
        public decimal OldQuantity { get; set; }
        public string UpdatePrice { get; set; }
        public decimal CurrentPrice { get; set; }
        public decimal DiffPrice { get; set; }
        public decimal LastPrice { get; set; }
        public decimal DiffLastPrice { get; set; }
        public bool IsFirst { get; set; }
        public string NoStock { get; set; } = "N";
        public string RateScheme { get; set; }
        public int InvTrans { get; set; }
        public string Notes { get; set; } = "";
        public string NewPrice { get; set; } = "N";
        /// <summary>
        /// Owning document context. Reset and the constructor read its tax panel, so it must be set
        /// before Reset runs.
        /// </summary>
        public GenBox GenBox { get; set; }
        public GoodsObject Goods { get; set; }
        /// <summary>
        /// One GSTObject per tax type, built in the constructor. GetLineDetail lists the valid ones
        /// when tax is posted.
        /// </summary>
        public List<GSTObject> GSTS { get; set; }
        public bool HasGoods
        {
            // Gate for nearly every computed value and for which rows are saved. A row whose goods
            // are set but not valid counts as empty.
            get { return this.Goods != null && this.Goods.IsValid; }
        }
        public decimal LineBase { get; set; }
        public decimal LineMargin { get; set; }
        public decimal LineMarginPercent { get; set; }
        public decimal LineGST { get; set; }
        public decimal LineTaxable { get; set; }
        public decimal LineSales { get; set; }
        public decimal SchemeRate { get; set; }
        public string PrimaryUnit
        {
            // Always the main unit name, whatever the division mode.
            get { return HasGoods ? (MeasurementUnit.GetUnitName(Goods.Unit, false)) : ""; }
        }
        public int Counted { get; set; }
        public decimal? QDeno
        {
            // Raw stored quantity, which for dual-unit goods is the division-unit count. It is
            // shown in its own column when the QDeno setting is on.
            get { return HasGoods ? quantity : null; }
        }
        #endregion
        public InvetoryObject(GenBox genBox)
        {
            // GenBox has to be assigned before Reset, because Reset reads GenBox.TaxPanel.
            GenBox = genBox;
            Reset();
            FullITC = GenBox.TaxPanel.ITC.IsChecked.Value;
            GSTS = new List<GSTObject>();
            // Builds the tax list once. Reset does not rebuild it, so a reset line keeps its
            // GSTObject instances.
            foreach (var tax in Settings.TaxSystem.TaxTypes)
            {
                GSTS.Add(new GSTObject(tax, genBox));
            }
        }
        public void Reset()
        {
            // Clears the line to an empty state, including Goods = null, so HasGoods becomes
            // false. SNO, GSTS, the Line* figures and EditRate-related values are left as they
            // are.
            quantity = 0;
            appliedRate = 0;
            Free = "N";
            Replaced = "N";
            amount = 0;
            NDiscount = 0;
            ADiscount = 0;
            percent = 0;
            Taxable = 0;
            Scheme = "N";
            EditRateFC = 0;
            // FullITC is reset to the current state of the ITC checkbox, not to false.
            FullITC = GenBox.TaxPanel.ITC.IsChecked.Value;
            ManualRate = "N";
            ManualDiscount = "N";
            ManualLink = "N";
            ManualTaxable = "N";
            FirstAttribute = 0;
            SecondAttribute = 0;
            IsTaxed = false;
            Account = 0;
            AccountName = "";
            DeltaValue = 0;
            Ordered = 0;
            Narration = "";
            CostRate = 0;
            OldCostRate = 0;
            MRP = 0;
            SRate = 0;
            Expenses = 0;
            DPosted = 0;
            Net = 0;
            CardID = 0;
            SchemeID = 0;
            DefaultCess = 0;
            StateCess = 0;
            NonAdvolCess = 0;
            LandedCost = 0;
            NoStock = "N"; ;
            Notes = "";
            OldQuantity = 0;
            IsFirst = true;
            // "None" is also the text that icon columns read as having no content.
            RateScheme = "None";
            InvTrans = 0;
            Goods = null;
            NewPrice = "N";
            SchemeRate = 0;
            Counted = 0;
        }
        /// <summary>
        /// Appends a fresh line and renumbers the whole list, so the new line gets the last serial
        /// number.
        /// </summary>
        public static InvetoryObject AddObject(List<object> list, GenBox genBox)
        {
            InvetoryObject invetory = new InvetoryObject(genBox);
            list.Add(invetory);
            ReNumber(list);
            return invetory;
        }
        /// <summary>
        /// Inserts at the grid's current row index, which pushes the current row down, then
        /// renumbers so serial numbers follow the new order.
        /// </summary>
        public static InvetoryObject InsertObject(GenBox genBox)
        {
            InvetoryObject invetory = new InvetoryObject(genBox);
            genBox.MainList.Insert(genBox.MainGrid.BrowseData.CurrentRow, invetory);
            ReNumber(genBox.MainList);
            return invetory;
        }
        public static void ReNumber(List<object> list)
        {
            // Numbers every element consecutively from 1. Every list entry is cast to
            // InvetoryObject, so the list must contain only lines of this type.
            int sn = 0;
            for (int index = 0; index < list.Count; index++)
            {
                ((InvetoryObject)list[index]).SNO = ++sn;
            }
        }
        /// <summary>
        /// Stops at the first line with goods. An empty list, or one with only blank rows, gives
        /// false.
        /// </summary>
        public static bool HasValidRows(List<object> list)
        {
            for (int index = 0; index < list.Count; index++)
            {
                if (((InvetoryObject)list[index]).HasGoods)
                {
                    return true;
                }
            }
            return false;
        }
        public static void RemoveInvalidRows(List<object> list, GenBox genBox)
        {
            // Walks backwards so that removing a row does not shift the index of rows still to be
            // checked.
            for (int index = list.Count - 1; index >= 0; index--)
            {
                if (((InvetoryObject)list[index]).HasGoods == false)
                {
                    list.Remove(list[index]);
                }
            }
            // A list is never left empty: when every row was blank, one new blank line is added so
            // the grid still has a row to edit.
            if (list.Count == 0)
            {
                AddObject(list, genBox);
            }
            ReNumber(list);
        }
        /// <summary>
        /// Adds to the raw quantity, for example from a scan. Goods with HasItems, or a line
        /// without goods, are left unchanged.
        /// </summary>
        public void AddQuantity(decimal q, bool BarWeight = false)
        {
            if (HasGoods && Goods.HasItems == false)
            {
                // Division-mode lines, single-unit goods and bar-weight input are already in
                // stored units. Otherwise a main-unit count is scaled: 2 with a unit conversion of
                // 12 adds 24.
                if (Goods.GoodsUnit.Dual == false || Goods.IsDivision == true || BarWeight == true)
                {
                    quantity += q;
                }
                else
                {
                    quantity += q * Goods.GoodsUnit.Conversion;
                }
            }
        }
        /// <summary>
        /// Turns a main-unit quantity into division units, using 1 when the batch conversion is
        /// zero or less. Unlike most members it does not check HasGoods.
        /// </summary>
        public decimal GetQuantityInDivision(decimal QuantityInUnit)
        {
            return QuantityInUnit * (Goods.Batch.Conversion > 0 ? Goods.Batch.Conversion : 1);
        }
        /// <summary>
        /// Side effect: when a percent is set, the explicit ndiscount is overwritten with the
        /// percent of the given amount (1000 at 5 percent stores 50). The return value is the
        /// normal plus special discount.
        /// </summary>
        public decimal GetDiscount(decimal Amount)
        {
            if (HasGoods)
            {
                if (percent > 0)
                {
                    ndiscount = Rounding.GetRounded((Amount * percent / 100), Settings.Global.DiscountRoundOff);
                }
                return ndiscount + ADiscount;
            }
            return 0;
        }
        public string AMDPosted()
        {
            // Amounts are posted ("Y") unless the AmountPost checkbox is unchecked or the line is
            // free.
            string amdPosted = "Y";
            if (GenBox.TaxPanel.AmountPost.IsChecked == false || Free == "Y")
            {
                amdPosted = "N";
            }
            return amdPosted;
        }
        public string TaxPosted()
        {
            // Starts from the document-wide tax setting. Free lines keep it only when the TaxFree
            // checkbox is checked, and goods with MainTax 0 are never taxed.
            string taxPosted = GenBox.IsTaxPosted() ? "Y" : "N";
            if (Free == "Y")
            {
                if (GenBox.TaxPanel.TaxFree.IsChecked == false)
                {
                    taxPosted = "N";
                }
            }
            if (HasGoods && Goods.MainTax == 0)
            {
                taxPosted = "N";
            }
            return taxPosted;
        }
        /// <summary>
        /// Reads COSTRATE from the row being built, so GetTable must have written that column,
        /// including any edit-mode override, before calling this.
        /// </summary>
        public decimal GetCost(DataRow R)
        {
            decimal cost = 0;
            decimal costRate = (decimal)R["COSTRATE"];
            // A cost is recorded only for "SUO" or "DNO" documents with posted amounts and
            // positive quantity and cost rate: 2.5 units at 40 gives 100. Every other case gives
            // 0.
            if (GenBox.Document.DType == "SUO" || GenBox.Document.DType == "DNO")
            {
                if (AMDPosted() == "Y")
                {
                    if (Quantity > 0 && costRate > 0)
                    {
                        cost = QuantityInUnit * costRate;
                    }
                }
            }
            return cost;
        }
        /// <summary>
        /// Defines the grid columns in the order they are added, binding each to a property by
        /// FieldName. Some columns depend on document InOut, ID or Movement and on settings. After
        /// that it binds the list and the handlers and starts the grid.
        /// </summary>
        public static void StartInventoryGrid(GenBox genBox, DGrid grid, List<object> list)
        {
            DGridColumn column;
            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Integer;
            column.Header = "No.";
            column.ToolTip = "Serial Number";
            column.FieldName = "SNO";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);
            

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "Items";
            column.FieldName = "Name";
            column.FillGrid = true;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = Settings.BatchCaption;
            column.FieldName = "BatchNumber";
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Expiry";
            column.ToolTip = "Date of Expiry";
            column.FieldName = "Expiry";
            switch (Settings.Global.DateFormat)
            {
                case DateFormat.MonthYear:
                    column.FormatString = "MM-yyyy";
                    break;
                case DateFormat.YearMonth:
                    column.FormatString = "yyyy-MM";
                    break;
                default:
                    column.FormatString = Settings.Country.DateFormat;
                    break;
            }
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.FieldName = "Unit";
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.FieldName = "Quantity";
            column.MinWidth = 50;
            column.Decimals = Settings.Global.QuantityDecimals;
            column.FormatString = Settings.Global.QuantityFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.CheckBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "U";
            column.ToolTip = "Do NOT Update Inventory";
            column.FieldName = "NoStock";
            // Checkbox columns read their string flag through GetBool: "Y" is checked, and any
            // other value, null included, is unchecked.
            column.GetBool = new DGridGetBool(delegate (string g)
            {
                return (g == "Y" ? true : false);
            });
            column.AllowMouseClick = false;
            column.VerticalContentAlignment = VerticalAlignment.Center;
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Rate";
            column.FieldName = "Rate";
            // EditField makes the cell edit a different property from the one it shows: Rate is
            // shown, EditRate is edited.
            column.EditField = "EditRate";
            column.MinWidth = 60;
            // Rate decimals follow the same FourDigits switch as the rounding in Rate, so the
            // column shows every digit the value carries.
            if (Settings.FourDigits == false)
            {
                column.Decimals = Settings.Global.Decimals;
                column.FormatString = Settings.Global.NumberFormat;
            }
            else
            {
                column.Decimals = 4;
            }
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.CheckBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "F";
            column.ToolTip = "Free of Cost";
            column.FieldName = "Free";
            column.GetBool = new DGridGetBool(delegate (string g)
            {
                return (g == "Y" ? true : false);
            });
            column.AllowMouseClick = false;
            column.VerticalContentAlignment = VerticalAlignment.Center;
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.CheckBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "R";
            column.ToolTip = "Replacement\nof Damaged Goods";
            column.FieldName = "Replaced";
            column.GetBool = new DGridGetBool(delegate (string g)
            {
                return (g == "Y" ? true : false);
            });
            column.AllowMouseClick = false;
            column.VerticalContentAlignment = VerticalAlignment.Center;
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Amount";
            column.FieldName = "Amount";
            column.MinWidth = 70;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Dis. %";
            column.ToolTip = "Discount in %";
            column.FieldName = "Percent";
            column.EditField = "EditPercent";
            column.Decimals = 2;
            column.FormatString = "F2";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Discount";
            column.FieldName = "NDiscount";
            column.EditField = "EditDiscount";
            column.ToolTip = "Normal Discount";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Spl. Disc.";
            column.FieldName = "ADiscount";
            column.ToolTip = "Special Discount";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Total Disc.";
            column.FieldName = "Discount";
            column.ToolTip = "Total Discount";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Taxable";
            column.ToolTip = "Taxable Amount";
            column.FieldName = "Taxable";
            column.Decimals = Settings.Global.Decimals;
            // Zero taxable amounts are passed to CoerceDecimal, which marks them as null so the
            // cell is treated as empty.
            column.CoerceDecimal = new DGridCoerceDecimal(CoerceDecimal);
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            // The tax-inclusive column appears only on documents whose InOut is "O", which matches
            // the InOut test in IsTaxIncluded.
            if(genBox.Document.InOut == "O")
            {
                column = new DGridColumn(DGridColumnType.CheckBox, grid);
                column.DataType = DGridDataType.String;
                column.Header = "T";
                column.ToolTip = "Sale Price is Inclusive of Tax";
                column.FieldName = "TaxIncluded";
                column.GetBool = new DGridGetBool(delegate (string g)
                {
                    return (g == "Y" ? true : false);
                });
                column.AllowMouseClick = false;
                column.VerticalContentAlignment = VerticalAlignment.Center;
                column.HorizontalContentAlignment = HorizontalAlignment.Center;
                grid.Columns.Add(column);
            }

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = Settings.Global.TaxSystem + " %";
            column.FieldName = "MainTax";
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.IconBox, grid);
            // Uses the first letter of the tax system name as the icon header.
            column.Header = Settings.Global.TaxSystem.Substring(0, 1);
            column.FieldName = "GST";
            column.ToolTip = "View or Edit " + Settings.Global.TaxSystem;
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.IconBox, grid);
            column.Header = "C";
            column.FieldName = "Charge";
            column.ToolTip = "Edit Charges";
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Net";
            column.ToolTip = "Net Amount";
            column.FieldName = "Net";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Net Rate";
            column.FieldName = "NetRate";
            column.Decimals = Settings.Global.Decimals;
            column.CoerceDecimal = new DGridCoerceDecimal(CoerceDecimal);
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            if (Settings.RateFC)
            {
                column = new DGridColumn(DGridColumnType.TextBox, grid);
                column.DataType = DGridDataType.Decimal;
                column.Header = "Rate #";
                column.ToolTip = "Rate in Foreign Currency";
                column.FieldName = "RateFC";
                column.Decimals = 4;
                column.FormatString = "F4";
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                grid.Columns.Add(column);
            }

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "M.R.P";
            column.ToolTip = "Maximum Retail Price";
            column.FieldName = "DisplayMRP";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            grid.Columns.Add(column);

            // Sale rate A is shown only for the document ID range 4 to 6.
            if (genBox.Document.ID >= 4 && genBox.Document.ID <= 6)
            {
                column = new DGridColumn(DGridColumnType.TextBox, grid);
                column.DataType = DGridDataType.Decimal;
                column.Header = Settings.SellingRates.SaleRateA;
                column.ToolTip = "";
                column.FieldName = "DisplayRateA";
                column.Decimals = Settings.Global.Decimals;
                column.FormatString = Settings.Global.NumberFormat;
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                grid.Columns.Add(column);
            }

            column = new DGridColumn(DGridColumnType.CheckBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "S";
            column.ToolTip = "Sales Scheme\nFree Goods or Service";
            column.FieldName = "Scheme";
            column.GetBool = new DGridGetBool(delegate (string g)
            {
                return (g == "Y" ? true : false);
            });
            column.AllowMouseClick = false;
            column.VerticalContentAlignment = VerticalAlignment.Center;
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.IconBox, grid);
            column.Header = "R";
            column.FieldName = "RateScheme";
            column.ToolTip = "Sales Scheme\nSpecial Rate";
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "Account";
            column.ToolTip = "Amount is Posted\nto this Account";
            column.FieldName = "AccountName";
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.IconBox, grid);
            column.Header = "A";
            column.FieldName = "Attributes";
            column.ToolTip = "Attributes";
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            // Adjustment and ordered-quantity columns are added only for documents with Movement
            // "I".
            if (genBox.Document.Movement == "I")
            {
                column = new DGridColumn(DGridColumnType.TextBox, grid);
                column.DataType = DGridDataType.Decimal;
                column.Header = "Adjustment";
                column.FieldName = "DeltaValue";
                column.ToolTip = "Amount\nadded or deducted\nto get the actual inventory value";
                column.Decimals = Settings.Global.Decimals;
                column.FormatString = Settings.Global.NumberFormat;
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                grid.Columns.Add(column);

                column = new DGridColumn(DGridColumnType.TextBox, grid);
                column.DataType = DGridDataType.Decimal;
                column.Header = "Ordered";
                column.ToolTip = "Ordered Quantity";
                column.FieldName = "Ordered";
                column.Decimals = Settings.Global.QuantityDecimals;
                column.CoerceDecimal = new DGridCoerceDecimal(CoerceDecimal);
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                grid.Columns.Add(column);
            }

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "Packing";
            column.FieldName = "Packing";
            column.ToolTip = "Quantity in Packing Units";
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "Narration";
            column.FieldName = "Narration";
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.IconBox, grid);
            column.Header = "M";
            column.FieldName = "LineDetails";
            column.ToolTip = "Amounts and Margin";
            column.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, grid);
            column.DataType = DGridDataType.String;
            column.Header = "Code";
            column.FieldName = "Code";
            grid.Columns.Add(column);

            if (Settings.QDeno)
            {
                column = new DGridColumn(DGridColumnType.TextBox, grid);
                column.DataType = DGridDataType.Decimal;
                column.Header = "Q-Deno";
                column.ToolTip = "Quantity\nin Denomination Unit";
                column.FieldName = "QDeno";
                column.MinWidth = 50;
                column.Decimals = 0;
                column.HorizontalContentAlignment = HorizontalAlignment.Right;
                grid.Columns.Add(column);
            }

            // Binds the list and routes key handling, data changes and row add and clear to
            // GenBox.ProcessKeys. Handlers are assigned before grid.Start.
            grid.BrowseData = new BrowseList(grid, list);
            grid.ProcessKey = new DGridProcessKey(genBox.ProcessKeys.MainGridProcessKey);
            grid.ProcessData = new DGridProcessData(genBox.ProcessKeys.MainGridProcessData);
            grid.AddListRow = new DGridDataAction(genBox.ProcessKeys.AddRow);
            grid.ClearListRow = new DGridDataAction(genBox.ProcessKeys.ClearRow);
            grid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            // Row colouring is hooked up only where Alert can be set: rate alerts on and a "SUO"
            // document.
            if (Settings.RateAlert && grid.GenBox.Document.DType == "SUO")
            {
                grid.GetRowColor = new DGridGetRowColor(grid.GenBox.RowColor);
            }
            grid.Start();
            // After start, moves the cursor to the column named by the sub-document's MoveToNew
            // setting, then repaints.
            grid.SetToColumnName(grid.GenBox.SubDocument.MoveToNew.ToString());
            grid.RefreshGrid();
        }
        /// <summary>
        /// Called after each paint. Shows the current row's goods picture when images are enabled.
        /// A picture counts only when its text contains "http".
        /// </summary>
        public static void GridAfterPaint(DGrid grid)
        {
            if (Settings.ShowImages && grid.GenBox.ShowImages)
            {
                bool IsImage = false;
                if (grid.HasRows())
                {
                    try
                    {
                        InvetoryObject io = (InvetoryObject)grid.GetCurrentDataObject();
                        if (io.HasGoods && string.IsNullOrEmpty(io.Goods.Picture) == false && io.Goods.Picture.Contains("http") == true)
                        {
                            // ImageId caches the goods already shown, so the image is loaded only
                            // when the current goods change and not on every repaint.
                            if (grid.GenBox.ImageId != io.Goods.ID)
                            {
                                io.GenBox.ImageBox.Source = Utility.GetImage(io.Goods.Picture);
                                io.GenBox.ImageId = io.Goods.ID;
                            }
                            IsImage = true;
                        }
                    }
                    catch (Exception exception)
                    {
                        // Errors are shown to the user. IsImage then stays false, so the image box
                        // is cleared below.
                        ExceptionMessage.ShowError(exception, "Image");
                    }
                }
                // Clears the image and the cache whenever there is no usable picture, including an
                // empty grid.
                if (!IsImage)
                {
                    grid.GenBox.ImageBox.Source = null;
                    grid.GenBox.ImageId = 0;
                }
            }
        }
        /// <summary>
        /// Matches the DGridCoerceDecimal delegate. Zero is flagged as null and the value itself is
        /// left unchanged.
        /// </summary>
        public static void CoerceDecimal(ref decimal Rate, ref bool IsNull)
        {
            if (Rate == 0)
            {
                IsNull = true;
            }
        }
        /// <summary>
        /// Sets DeltaValue only for outward credit notes when AdjustDelta is on and the line has
        /// goods. Otherwise the existing value is kept.
        /// </summary>
        public static void GetDelta(GenBox G, InvetoryObject Io)
        {
            if (G.Document.DocumentType == DocumentType.CreditNoteOutwards && Settings.AdjustDelta && Io.HasGoods)
            {
                // Uses the batch cost rate, falling back to the purchase rate. If neither is
                // positive, DeltaValue is left unchanged.
                decimal costOrPurchaseRate = Io.Goods.Batch.CostRate > 0 ? Io.Goods.Batch.CostRate : Io.Goods.Batch.PRate;
                if(costOrPurchaseRate > 0)
                {
                    // Worked case: cost 100 × raw quantity 24 ÷ conversion 12 = 200. Amount 250
                    // less DPosted 30 is 220, so DeltaValue = 200 − 220 = −20.
                    Io.DeltaValue = costOrPurchaseRate * Io.quantity;
                    if (Io.Goods.Batch.Conversion > 0)
                    {
                        Io.DeltaValue = Io.DeltaValue / Io.Goods.Batch.Conversion;
                    }
                    Io.DeltaValue = Rounding.GetRounded(Io.DeltaValue, Settings.Global.RateRoundOff);
                    Io.DeltaValue = Io.DeltaValue - (Io.amount - Io.DPosted);
                }                
            }
        }
        /// <summary>
        /// Builds the note rows for saving: one row for each line that has goods and a non-empty
        /// note, keyed by SNO.
        /// </summary>
        public static DataTable GetNoteTable(GenBox G)
        {
            DataTable D = new DataTable();
            DataColumn C;

            C = new DataColumn("SNO", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("TRANS", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("INVENTORY", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("INVTRANS", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("NOTE", typeof(string));
            D.Columns.Add(C);

            foreach(InvetoryObject Io in G.MainList)
            {
                if(Io.HasGoods && !string.IsNullOrEmpty(Io.Notes))
                {
                    DataRow R = D.NewRow();
                    R["SNO"] = Io.SNO;
                    // TRANS, INVENTORY and INVTRANS are written as 0 here.
                    R["TRANS"] = 0;
                    R["INVENTORY"] = 0;
                    R["INVTRANS"] = 0;
                    R["NOTE"] = Io.Notes;
                    D.Rows.Add(R);
                }
            }
            return D;
        }
        /// <summary>
        /// Builds the table of line rows for saving, with one row for each line that has goods.
        /// Values come from the raw fields, the computed properties, the goods and batch, and the
        /// posting helpers.
        /// </summary>
        public static DataTable GetTable(GenBox G)
        {
            DataTable D = new DataTable();
            DataColumn C;
            
            C = new DataColumn("COUNTER", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("SNO", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("TRANS", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("INVTRANS", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("GOODS", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("BATCH", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("INVENTORY", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("DIVISION", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("CONVERSION", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("QUANTITY", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("APPLIEDRATE", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("TAXINCLUDED", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("FREE", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("REPLACED", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("AMOUNT", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("DISCOUNT", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("DPERCENT", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("NDISCOUNT", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("ADISCOUNT", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("TAXABLE", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("DPOSTED", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("NET", typeof(decimal));
            D.Columns.Add(C);        
            C = new DataColumn("CARDID", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("SCHEMEID", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("SCHEME", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("DEFAULTCESS", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("STATECESS", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("NONADVOLCESS", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("NOSTOCK", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("MAINTAX", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("FULLITC", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("MANUALRATE", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("MANUALDISCOUNT", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("MANUALLINK", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("MANUALTAXABLE", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("FIRSTAT", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("SECONDAT", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("TAXED", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("ACCOUNT", typeof(int));
            D.Columns.Add(C);
            C = new DataColumn("DELTAVALUE", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("LAND", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("ORDERED", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("ALTQUANTITY", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("UNITS", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("COSTRATE", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("OLDCOSTRATE", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("MRP", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("SRATE", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("EXPENSES", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("AMDPOSTED", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("TAXPOSTED", typeof(string));
            D.Columns.Add(C);
            C = new DataColumn("COST", typeof(decimal));
            D.Columns.Add(C);
            C = new DataColumn("NARRATION", typeof(string));
            D.Columns.Add(C);



            // COUNTER counts only saved rows, while SNO keeps grid numbering. Blank rows are
            // skipped, so the two can differ: a blank row at SNO 2 makes SNO 3 get COUNTER 2.
            int counter = 0;
            foreach (InvetoryObject Io in G.MainList)
            {
                if(Io.HasGoods)
                {
                    DataRow R = D.NewRow();
                    R["COUNTER"] = ++counter;
                    R["SNO"] = Io.SNO;
                    R["TRANS"] = 0;
                    R["INVTRANS"] = 0;
                    R["GOODS"] = Io.Goods.ID;
                    R["BATCH"] = Io.Goods.Batch.ID;
                    R["INVENTORY"] = 0;
                    R["DIVISION"] = Io.Goods.IsDivision ? "Y" : "N";
                    R["CONVERSION"] = Io.Goods.Batch.Conversion;
                    R["QUANTITY"] = Io.quantity;
                    R["APPLIEDRATE"] = Io.appliedRate;
                    // Saves the goods' own tax-inclusive flag, not IsTaxIncluded, so the InOut and
                    // tax-rate tests do not apply here.
                    R["TAXINCLUDED"] = Io.Goods.IsTaxIncluded ? "Y" : "N";
                    R["FREE"] = Io.Free;
                    R["REPLACED"] = Io.Replaced;
                    R["AMOUNT"] = Io.amount;
                    // DISCOUNT holds the raw entered discount, while NDISCOUNT holds the computed
                    // normal discount, which may come from percent or DPosted.
                    R["DISCOUNT"] = Io.ndiscount;
                    R["DPERCENT"] = Io.percent;
                    R["NDISCOUNT"] = Io.NDiscount;
                    R["ADISCOUNT"] = Io.ADiscount;
                    R["TAXABLE"] = Io.Taxable;
                    R["DPOSTED"] = Io.DPosted;
                    R["NET"] = Io.Net;
                    R["CARDID"] = Io.CardID;
                    R["SCHEMEID"] = Io.SchemeID;
                    R["SCHEME"] = Io.Scheme;
                    R["DEFAULTCESS"] = Io.DefaultCess;
                    R["STATECESS"] = Io.StateCess;
                    R["NONADVOLCESS"] = Io.NonAdvolCess;
                    R["NOSTOCK"] = Io.NoStock;
                    R["MAINTAX"] = Io.Goods.MainTax;
                    R["FULLITC"] = Io.FullITC ? "Y" : "N";
                    R["MANUALRATE"] = Io.ManualRate;
                    R["MANUALDISCOUNT"] = Io.ManualDiscount;
                    R["MANUALLINK"] = Io.ManualLink;
                    R["MANUALTAXABLE"] = Io.ManualTaxable;
                    R["FIRSTAT"] = Io.FirstAttribute;
                    R["SECONDAT"] = Io.SecondAttribute;
                    R["TAXED"] = Io.IsTaxed ? "Y" : "N";
                    R["ACCOUNT"] = Io.Account;
                    // Recomputes DeltaValue right before it is written, so credit-note rows save a
                    // fresh adjustment.
                    GetDelta(G, Io);
                    R["DELTAVALUE"] = Io.DeltaValue;
                    R["LAND"] = Io.LandedCost;
                    R["ORDERED"] = Io.Ordered;
                    R["ALTQUANTITY"] = Io.Packs.HasValue ? Io.Packs.Value : 0;
                    R["UNITS"] = Io.Units ?? 0;
                    // Batch values are the default. In edit mode, positive values stored on the
                    // line replace them, so saved documents keep their original rates.
                    R["COSTRATE"] = Io.Goods.Batch.CostRate > 0 ? Io.Goods.Batch.CostRate : 0;
                    R["OLDCOSTRATE"] = Io.Goods.Batch.OldCostRate;
                    R["MRP"] = Io.Goods.Batch.MRP;
                    R["SRATE"] = Io.Goods.Batch.RateA;

                    if(G.Mode == DocumentEditMode.Edit)
                    {
                        if(Io.CostRate > 0)
                        {
                            R["COSTRATE"] = Io.CostRate;
                        }
                        if (Io.OldCostRate > 0)
                        {
                            R["OLDCOSTRATE"] = Io.OldCostRate;
                        }
                        if (Io.MRP > 0)
                        {
                            R["MRP"] = Io.MRP;
                        }
                        if (Io.SRate > 0)
                        {
                            R["SRATE"] = Io.SRate;
                        }
                    }

                    R["EXPENSES"] = Io.Expenses;
                    R["AMDPOSTED"] = Io.AMDPosted();
                    R["TAXPOSTED"] = Io.TaxPosted();
                    // Must stay after the COSTRATE assignment and the edit-mode overrides, because
                    // GetCost reads COSTRATE from this row.
                    R["COST"] = Io.GetCost(R);
                    R["NARRATION"] = Io.Narration;
                    
                    D.Rows.Add(R);
                }
            }
            return D;
        }
        /// <summary>
        /// Builds the label and value pairs for the line detail view, ending with margin figures.
        /// Two running totals are kept: taxableAmount for the shown net, and netAmount as the base
        /// used for margin.
        /// </summary>
        public List<LineObject> GetLineDetail()
        {
            decimal netAmount = 0;
            decimal taxableAmount = 0;

            List<LineObject> L = new List<LineObject>();

            L.Add(new LineObject("Serial Number", SNO.ToString(), true, false));
            L.Add(new LineObject("Goods or Service", Name, true, true));
            L.Add(new LineObject("Batch Number", BatchNumber, true, false));
            L.Add(new LineObject("Expiry Date", Expiry.HasValue ? Expiry.Value.ToString(Settings.Country.DateFormat) : "", true, false));
            L.Add(new LineObject(Settings.Global.TaxSystem, MainTax + (!string.IsNullOrEmpty(MainTax) ? " %" : ""), true, false));
            L.Add(new LineObject("Free of Cost", Free == "Y" ? "Yes" : "No", true, false));
            L.Add(new LineObject("Unit", Unit, true, false));
            L.Add(new LineObject("Quantity", GenBoxSupport.GetValue(Quantity).ToString(Settings.Global.QuantityFormat), true, false));
            L.Add(new LineObject("Rate", GenBoxSupport.GetValue(Rate).ToString(Settings.Global.NumberFormat), true, false));
            L.Add(new LineObject("Amount", GenBoxSupport.GetValue(Amount).ToString(Settings.Global.NumberFormat), true, false));

            // Discount and charges are added only for non-free lines with posted amounts. In any
            // other case both totals stay 0 and the margin section is skipped.
            if (Free == "N")
            {
                if (GenBox.TaxPanel.AmountPost.IsChecked == true)
                {
                    L.Add(new LineObject("Discount", GenBoxSupport.GetValue(Discount).ToString(Settings.Global.NumberFormat), true, false));
                    decimal chargeAmount = 0;
                    foreach (ChargeObject C in Goods.Charges)
                    {
                        if (C.Amount > 0)
                        {
                            // Charges with Effect "A" add to the total. Any other effect is shown
                            // negated and subtracted.
                            if (C.Effect == "A")
                            {
                                L.Add(new LineObject(C.Name, C.Amount.ToString(Settings.Global.NumberFormat), true, false));
                                chargeAmount += C.Amount;
                            }
                            else
                            {
                                L.Add(new LineObject(C.Name, ((-1) * C.Amount).ToString(Settings.Global.NumberFormat), true, false));
                                chargeAmount -= C.Amount;
                            }
                        }
                    }
                    netAmount = amount - GenBoxSupport.GetValue(Discount);
                    taxableAmount = netAmount;
                    // Charges always count towards the shown net but add to the margin base only
                    // for documents whose InOut is "I".
                    if (GenBox.Document.InOut == "I")
                    {
                        netAmount += chargeAmount;
                    }
                    taxableAmount += chargeAmount;
                }
            }

            // Shows the stored Taxable property, which is separate from the taxableAmount total
            // built here.
            L.Add(new LineObject("Taxable Amount", Taxable.ToString(Settings.Global.NumberFormat), true, false));
            if (GenBox.IsTaxPosted())
            {
                foreach (GSTObject G in GSTS)
                {
                    if (G.Valid)
                    {
                        L.Add(new LineObject(G.TaxType.ShortName, G.Tax.ToString(Settings.Global.NumberFormat), true, false));
                        // Each valid tax adds to the shown net. It goes into the margin base only
                        // for inward documents with the LandGST setting on.
                        if (GenBox.Document.InOut == "I" && Settings.LandGST == true)
                        {
                            netAmount += G.Tax;
                        }
                        taxableAmount += G.Tax;
                    }
                }
            }
            L.Add(new LineObject("Net Amount", taxableAmount.ToString(Settings.Global.NumberFormat), true, true));
            
            if (netAmount > 0)
            {
                decimal basePrice = 0;
                decimal marginAmount = 0;
                // Outward case: margin is what was charged less cost. A cost rate of 80 on 5 units
                // with Conversion 1 gives a base of 400, so a net of 500 gives a margin of 100, or
                // 25.00 percent.
                if (GenBox.Document.InOut == "O")
                {
                    basePrice = Goods.Batch.CostRate > 0 ? Goods.Batch.CostRate : Goods.Batch.PRate;
                    L.Add(new LineObject("Cost/Purchase Rate (" + MeasurementUnit.GetUnitName(Goods.Unit, false) + ")", basePrice.ToString(Settings.Global.NumberFormat), true, false));
                    basePrice = (basePrice * GenBoxSupport.GetValue(Quantity) ) / Conversion;
                    marginAmount = netAmount - basePrice;
                    // Margin lines are added only for a positive base, which keeps the percent
                    // division away from zero.
                    if (basePrice > 0)
                    {
                        L.Add(new LineObject("Margin", marginAmount.ToString(Settings.Global.NumberFormat), true, true));
                        L.Add(new LineObject("Margin in %", (marginAmount * 100 / basePrice).ToString("F2"), true, true));
                    }
                }
                else
                {
                    // Inward case: the landed net becomes the base and is compared against selling
                    // prices. netAmount is reused for rate A, then for MRP, each scaled by
                    // Quantity ÷ Conversion.
                    basePrice = netAmount;

                    netAmount = Goods.Batch.RateA;
                    L.Add(new LineObject(Settings.SellingRates.SaleRateA + " (" + MeasurementUnit.GetUnitName(Goods.Unit, false) + ")", netAmount.ToString(Settings.Global.NumberFormat), true, false));
                    netAmount = (netAmount * GenBoxSupport.GetValue(Quantity)) / Conversion;
                    marginAmount = netAmount - basePrice;
                    if (basePrice > 0)
                    {
                        L.Add(new LineObject("Margin", marginAmount.ToString(Settings.Global.NumberFormat), true, true));
                        L.Add(new LineObject("Margin in %", (marginAmount * 100 / basePrice).ToString("F2"), true, true));
                    }

                    netAmount = Goods.Batch.MRP;
                    L.Add(new LineObject("Maximum Retail Price (" + MeasurementUnit.GetUnitName(Goods.Unit, false) + ")", netAmount.ToString(Settings.Global.NumberFormat), true, false));
                    netAmount = (netAmount * GenBoxSupport.GetValue(Quantity)) / Conversion;
                    marginAmount = netAmount - basePrice;
                    if (basePrice > 0)
                    {
                        L.Add(new LineObject("Margin", marginAmount.ToString(Settings.Global.NumberFormat), true, true));
                        L.Add(new LineObject("Margin in %", (marginAmount * 100 / basePrice).ToString("F2"), true, true));
                    }
                }
            }
            return L;
        }
        /// <summary>
        /// Turns a division-unit quantity into the shown unit by dividing by the batch conversion
        /// for dual-unit goods. InDivision skips the conversion, and a line without goods gives 0.
        /// </summary>
        public decimal GetQuantity(decimal QuantityInDivision, bool InDivision = false)
        {
            decimal quantity = 0;
            if (HasGoods)
            {
                if (!Goods.GoodsUnit.Dual || InDivision)
                {
                    quantity = QuantityInDivision;
                }
                else
                {
                    quantity = (QuantityInDivision / Goods.Batch.Conversion);
                }
            }
            return quantity;
        }
        /// <summary>
        /// Looks for another line with the same goods and batch that is marked free, and returns
        /// that line's raw quantity. The current line is excluded by comparing SNO, and only the
        /// first match counts; 0 means none was found.
        /// </summary>
        public decimal GetFree()
        {
            decimal tradeOut = 0;
            int Current = SNO;
            foreach (InvetoryObject Io in GenBox.MainList)
            {
                if (Io.SNO != Current)
                {
                    if (Io.HasGoods)
                    {
                        if(Goods.ID == Io.Goods.ID)
                        {
                            if(Goods.Batch.ID == Io.Goods.Batch.ID)
                            {
                                if (Io.Free == "Y")
                                {
                                    tradeOut = Io.quantity;
                                    break;
                                }
                            }
                        }                        
                    }
                }
            }
            return tradeOut;
        }

        public void GetLastSalePrice()
        {
            // Runs only when the LastSalePrice setting is on, the document is SuppliesOutwards,
            // and the account ID is above 1.
            if (Settings.LastSalePrice && HasGoods && GenBox.Document.DocumentType==DocumentType.SuppliesOutwards && GenBox.Account.ID > 1)
            {
                decimal LastSalePrice = 0;
                SqlConnection con = null;
                try
                {
                    con = ConnectionString.GetConnection();
                    // Fetches the most recent applied rate, by TRANSORT, for this account and
                    // goods dated on or before the document date, limited to non-free lines with
                    // posted amounts. Values are passed as parameters.
                    string Cmd = "SELECT TOP(1) I.APPLIEDRATE FROM ONEX.INVTRANS AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID WHERE T.TYPE = 'R' AND T.DOCUMENT = 7 AND T.BALANCE = 'Y' AND T.DATE <= @DATE AND T.ACCOUNT = @ACCOUNT AND I.GOODS = @GOODS AND I.FREE = 'N' AND I.AMDPOSTED = 'Y' ORDER BY T.TRANSORT DESC;";
                    SqlCommand Com = new SqlCommand(Cmd, con);
                    Com.CommandTimeout = 0;
                    Com.Parameters.AddWithValue("@ACCOUNT", GenBox.Account.ID);
                    Com.Parameters.AddWithValue("@GOODS", Goods.ID);
                    Com.Parameters.AddWithValue("@DATE", GenBox.DocDate.Date.Value.GetJustDate());
                    object Scalar = Com.ExecuteScalar();
                    if (Scalar != null)
                    {
                        LastSalePrice = (decimal)Scalar;
                    }
                }
                catch (Exception)
                {
                    LastSalePrice = 0;
                }
                finally
                {
                    // Closes the connection whether the query succeeded or failed.
                    ConnectionString.CloseConnection(con);
                }
                // Only a positive price replaces the applied rate. A missing or zero result leaves
                // it unchanged.
                if (LastSalePrice > 0)
                {
                    AppliedRate = LastSalePrice;
                }
            }
        }
        /// <summary>
        /// Applies the account's pricing policy to the line's rate and discount. It needs the
        /// PricingPolicy setting and goods, a mode other than View, one of the listed document IDs,
        /// and an account with a policy.
        /// </summary>
        public void GetPolicyPrice()
        {
            if (Settings.PricingPolicy == true && HasGoods)
            {
                if (GenBox.Mode != DocumentEditMode.View)
                {
                    if (GenBox.Document.ID <= 9 || GenBox.Document.ID == 14 || GenBox.Document.ID == 16 || GenBox.Document.ID == 17)
                    {
                        if (GenBox.Account.ID > 0 && GenBox.EntityObjects.Account.PricingPolicy > 0)
                        {
                            decimal policyPrice = 0;
                            decimal policyDiscount = 0;
                            SqlConnection con = null;
                            try
                            {
                                con = ConnectionString.GetConnection();
                                string Cmd = "SELECT ONEX.GETPOLICYPRICE(@PRICINGPOLICY, @GOODS, @DOCUMENT, @DATE);";
                                SqlCommand Com = new SqlCommand(Cmd, con);
                                Com.CommandTimeout = 0;
                                Com.Parameters.AddWithValue("@PRICINGPOLICY", GenBox.EntityObjects.Account.PricingPolicy);
                                Com.Parameters.AddWithValue("@GOODS", Goods.ID);
                                Com.Parameters.AddWithValue("@DOCUMENT", GenBox.Document.ID);
                                Com.Parameters.AddWithValue("@DATE", GenBox.DocDate.Date.Value.GetJustDate());
                                object Scalar = Com.ExecuteScalar();
                                // The discount is queried only when the price function returns a
                                // non-null value. The same command and its parameters are reused
                                // for the second function call.
                                if (Scalar != null && (Scalar != DBNull.Value))
                                {
                                    policyPrice = (decimal)Scalar;
                                    Cmd = "SELECT ONEX.GETPOLICYDISCOUNT(@PRICINGPOLICY, @GOODS, @DOCUMENT, @DATE);";
                                    Com.CommandText = Cmd;
                                    Scalar = Com.ExecuteScalar();
                                    if (Scalar != null && (Scalar != DBNull.Value))
                                    {
                                        policyDiscount = (decimal)Scalar;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                policyPrice = 0;
                                policyDiscount = 0;
                            }
                            finally
                            {
                                ConnectionString.CloseConnection(con);
                            }

                            // Price and discount are applied independently, each only when
                            // positive.
                            if (policyPrice > 0)
                            {
                                AppliedRate = policyPrice;
                            }
                            if(policyDiscount > 0 && HasGoods)
                            {
                                // The policy discount is stored on the goods, and the explicit
                                // discount is cleared so that NDiscount no longer returns an
                                // earlier entered value.
                                Goods.PolicyDiscount = policyDiscount;
                                this.ndiscount = 0;
                            }
                        }
                    }
                }
            }
        }
    }
}
