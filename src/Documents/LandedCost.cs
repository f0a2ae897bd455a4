/*
 * Works out the landed cost per unit of one purchase line and lets the user write new cost, MRP,
 * sale and purchase rates to its batch. Window_Loaded fills the boxes from the line and from
 * Settings, then calls CalculateCost, which applies discount, charges, GST and a share of the
 * document's expenses as the check boxes allow, divides by quantity and derives margins.
 * GetExpenses reads the whole document through GenBox to find that share. Started stays false
 * until loading ends, so change handlers skip recalculation while boxes are half filled.
 * Save_Click runs ONEX.UPDATECOST and copies values back only if it succeeds.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno.Configuration;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for LandedCost.xaml
    /// </summary>
    public partial class LandedCost : Window
    {
        #region Variables

        /// <summary>
        /// Document whose OtherList and MainList feed the expense pool in GetExpenses; it must be
        /// set before the window loads.
        /// </summary>
        public GenBox GenBox;
        /// <summary>
        /// Line being costed; it must be set before the window loads, because Window_Loaded reads
        /// it without a null check.
        /// </summary>
        public InvetoryObject I;
        public decimal RowQuantity;
        public decimal FreeQuantity;
        /// <summary>
        /// Signed sum of the line's charges: effect "A" adds and any other effect subtracts, so a
        /// value of 30 means charges add 30 to the total.
        /// </summary>
        public decimal ChargeAmount;
        /// <summary>
        /// Signed share of the document expenses given to this line; GetExpenses sets it on every
        /// recalculation.
        /// </summary>
        public decimal ExpenseAmount;
        /// <summary>
        /// RA to RD are filled only when UpdateSaleRates gets a successful price table result;
        /// otherwise they stay zero and are sent to the procedure as zero.
        /// </summary>
        decimal RA;
        decimal RB;
        decimal RC;
        decimal RD;
        /// <summary>
        /// Set at the end of Window_Loaded, even after a load error; change handlers do nothing
        /// while it is false.
        /// </summary>
        bool Started;

        #endregion

        #region Constructor

        public LandedCost()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the price update permission the settings control stays in whatever
                // enabled state the markup gives it.
                if (AccessControl.HasPermission(AccessEntity.General,AccessToken.PriceUpdate))
                    LCSettings.IsEnabled = true;

                Goods.Text = I.Name;
                Batch.Text = "Batch : " + I.Goods.Batch.Name;

                Amount.OriginalAmount = I.Amount ?? 0;
                Discount.OriginalAmount = I.Discount ?? 0;

                ChargeAmount = 0;

                // Charges with effect "A" raise the cost and all others lower it; the box shows
                // the magnitude and ChargeSign carries the direction.
                foreach (ChargeObject c in I.Goods.Charges)
                {
                    if (c.Effect == "A")
                        ChargeAmount += c.Amount;
                    else
                        ChargeAmount -= c.Amount;
                }

                Charges.OriginalAmount = Math.Abs(ChargeAmount);
                ChargeSign.SelectedIndex = ChargeAmount >= 0 ? 0 : 1;

                GSTCheck.Content = "Add" + " " + Settings.Global.TaxSystem;

                decimal GST = 0;

                // Only valid tax entries count toward GST.
                foreach (GSTObject g in I.GSTS)
                    if (g.Valid) GST += g.Tax;

                this.GST.OriginalAmount = GST;

                DiscountCheck.IsChecked = Settings.LandDiscount;
                GSTCheck.IsChecked = Settings.LandGST;
                ExpenseCheck.IsChecked = Settings.LandExpense;

                FOCCheck.IsChecked = Settings.LandFOC;
                UpdateMRP.IsChecked = Settings.LandMrp;
                UpdatePurchase.IsChecked = Settings.LandPurchase;

                // With a price table the sale rate is always written and cannot be edited, because
                // UpdateSaleRates computes it from the table.
                if (I.Goods.PriceTable > 0)
                {
                    UpdateSale.IsChecked = true;
                    UpdateSale.IsEnabled = false;
                    EditSale.IsEnabled = false;
                    Sale.IsEnabled = false;
                    SaleMarginP.IsEnabled = false;
                    PCT.Visibility = Visibility.Visible;
                }

                QCaption.Text = "Quantity" + " (" + MeasurementUnit.GetUnitName(I.Goods.Unit, false) + ")";

                RowQuantity = I.GetQuantity(I.quantity, false);
                FreeQuantity = I.GetQuantity(I.GetFree(), false);

                Quantity.OriginalAmount = RowQuantity;
                FOC.OriginalAmount = FreeQuantity;
                CurrentCost.OriginalAmount = I.Goods.Batch.CostRate;

                MRP.OriginalAmount = I.Goods.Batch.MRP;

                SaleCaption.Text = Settings.Global.SellingRates.SaleRateA + " Price";
                Sale.OriginalAmount = I.Goods.Batch.RateA;
                Purchase.OriginalAmount = I.Goods.Batch.PRate;

                // Runs before Started is set, so GetExpenses can still reset ExpenseCheck during
                // this first pass.
                CalculateCost();
            }
            catch (Exception x)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(x, "Error");
            }

            Started = true;
            MRP.Focus();
        }
        
        /// <summary>
        /// Example: amount 1000, discount 100 and GST 180 all checked give 1080; with 10 units plus
        /// 2 free and FOC checked, cost is 1080 / 12 = 90 before rounding.
        /// </summary>
        public void CalculateCost()
        {
            decimal TotalAmount = Amount.Amount;

            if (DiscountCheck.IsChecked ?? false)
                TotalAmount -= Discount.Amount;

            if (ChargesCheck.IsChecked ?? false)
                TotalAmount += ChargeAmount;

            if (GSTCheck.IsChecked ?? false)
                TotalAmount += GST.Amount;

            GetExpenses();

            if (ExpenseCheck.IsChecked ?? false)
                TotalAmount += ExpenseAmount;

            Total.OriginalAmount = TotalAmount;

            decimal TotalRate = 0;

            // Including free units spreads the same total over more units and lowers the unit
            // cost.
            decimal Qty = this.RowQuantity + (FOCCheck.IsChecked ?? false ? this.FreeQuantity : 0);

            TotalQuantity.OriginalAmount = Qty;

            // A zero quantity leaves the cost at zero and avoids dividing by zero.
            if (Qty > 0)
                TotalRate = Rounding.GetRounded(TotalAmount / Qty, Settings.Global.RateRoundOff);

            Cost.OriginalAmount = TotalRate;

            MRPMargin.OriginalAmount = 0;
            MRPMarginP.OriginalAmount = 0;
            MRPMarginPC.OriginalAmount = 0;

            // Margins stay zero unless an MRP is given; MRPMarginP is measured against the new
            // cost and MRPMarginPC against the batch's current cost. Example: MRP 120, cost 90
            // gives margin 30 and 33.33%.
            if (MRP.Amount > 0)
            {
                MRPMargin.OriginalAmount = MRP.Amount - Cost.Amount;

                if (Cost.Amount > 0)
                    MRPMarginP.OriginalAmount = (MRPMargin.Amount * 100) / Cost.Amount;

                if (CurrentCost.Amount > 0)
                {
                    decimal MP = MRP.Amount - CurrentCost.Amount;
                    MRPMarginPC.OriginalAmount = MP * 100 / CurrentCost.Amount;
                }
            }

            // Must run after Cost is set, since it reads Cost and may overwrite Sale before the
            // sale margins below are computed.
            UpdateSaleRates();
            SaleMargin.OriginalAmount = 0;
            SaleMarginP.OriginalAmount = 0;
            SaleMarginPC.OriginalAmount = 0;

            if (Sale.Amount > 0)
            {
                SaleMargin.OriginalAmount = Sale.Amount - Cost.Amount;

                if (Cost.Amount > 0)
                    SaleMarginP.OriginalAmount = (SaleMargin.Amount * 100) / Cost.Amount;

                if (CurrentCost.Amount > 0)
                {
                    decimal SP = Sale.Amount - CurrentCost.Amount;
                    SaleMarginPC.OriginalAmount = SP * 100 / CurrentCost.Amount;
                }
            }
        }

        private void GetExpenses()
        {
            decimal ExpenseBase = 0;

            ExpenseAmount = 0;

            // Manual expense entries that have an account add debit minus credit to the pool, so
            // the pool can be negative.
            foreach (FinanceObject x in GenBox.OtherList)
                if (x.Expense == "Y" && x.Account > 0 && x.Automatic == "N")
                    ExpenseBase = ExpenseBase + x.Debit - x.Credit;

            // Non-free goods lines flagged as land expense also join the pool, valued at Net when
            // GST is included and at Taxable otherwise.
            foreach (InvetoryObject x in GenBox.MainList)
                if (x.HasGoods == true && x.Free == "N" && x.Goods.IsLandExpense == true)
                    ExpenseBase += (GSTCheck.IsChecked ?? false) ? x.Net : x.Taxable;

            // This item takes a share only when it belongs to the pool itself: not excluded, not an
            // expense item, and of type "G".
            if (ExpenseBase != 0 && this.I.Goods.IsLandExcluded == false
                && this.I.Goods.IsLandExpense == false && this.I.Goods.Type == "G")
            {
                decimal TotalNet = 0;

                foreach (InvetoryObject x in GenBox.MainList)
                    if (x.HasGoods == true && x.Free == "N" && x.Goods.IsLandExcluded == false
                        && x.Goods.IsLandExpense == false && x.Goods.Type == "G")
                        TotalNet += ((GSTCheck.IsChecked ?? false) ? x.Net : x.Taxable);

                // Guards the division below when no eligible line has a positive value.
                if (TotalNet > 0)
                {
                    int ExpenseSign = 1;

                    // The share is computed and rounded on the absolute pool and the sign is
                    // applied afterward, so negative pools round the same way as positive ones.
                    if (ExpenseBase < 0)
                    {
                        ExpenseSign = -1;
                        ExpenseBase = Math.Abs(ExpenseBase);
                    }

                    ExpenseAmount = ExpenseBase * ((GSTCheck.IsChecked ?? false) ? this.I.Net : this.I.Taxable) / TotalNet;
                    ExpenseAmount = Rounding.GetRounded(ExpenseAmount, Settings.Global.AmountRoundOff);
                    ExpenseAmount = ExpenseSign * ExpenseAmount;
                }
            }

            Expense.OriginalAmount = Math.Abs(ExpenseAmount);
            ExpenseSign.SelectedIndex = ExpenseAmount >= 0 ? 0 : 1;

            // Only on the first pass is the expense box reset: it follows the saved setting, but
            // is cleared when the line has an InvTrans, a nonzero share exists and the line's
            // stored Expenses is zero.
            if (Started != true)
            {
                ExpenseCheck.IsChecked = Settings.LandExpense;

                if (this.I.InvTrans > 0 && ExpenseAmount != 0 && this.I.Expenses == 0)
                    ExpenseCheck.IsChecked = false;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ChangeCost(object sender, RoutedEventArgs e)
        {
            if (Started == true)
                CalculateCost();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == true)
            {
                // At least one update box must be checked, or a message is shown and nothing is
                // saved.
                if ((UpdateCost.IsChecked ?? false) || (UpdateMRP.IsChecked ?? false) ||
                    (UpdateSale.IsChecked ?? false) || (UpdatePurchase.IsChecked ?? false))
                {
                    bool Success = false;

                    SqlConnection oConnection = null;

                    try
                    {
                        oConnection = ConnectionString.GetConnection();

                        SqlCommand oCommand = new("EXEC ONEX.UPDATECOST " +
                            "@OPERATOR, " +
                            "@SESSION, " +
                            "@ID, " +
                            "@UCOST, @COST, " +
                            "@UMRP, @MRP, " +
                            "@USALE, @SALE, " +
                            "@UPURCHASE, @PURCHASE, " +
                            "@PCT, @RA, @RB, @RC, @RD; ",
                            oConnection);

                        oCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);

                        oCommand.Parameters.AddWithValue("@SESSION", Settings.Session);

                        oCommand.Parameters.AddWithValue("@ID", I.Goods.Batch.ID);

                        oCommand.Parameters.AddWithValue("@UCOST", (UpdateCost.IsChecked ?? false) ? "Y" : "N");

                        oCommand.Parameters.AddWithValue("@COST", Cost.Amount);

                        oCommand.Parameters.AddWithValue("@UMRP", (UpdateMRP.IsChecked ?? false) ? "Y" : "N");

                        oCommand.Parameters.AddWithValue("@MRP", MRP.Amount);

                        oCommand.Parameters.AddWithValue("@USALE", (UpdateSale.IsChecked ?? false) ? "Y" : "N");

                        oCommand.Parameters.AddWithValue("@SALE", Sale.Amount);

                        oCommand.Parameters.AddWithValue("@UPURCHASE", (UpdatePurchase.IsChecked ?? false) ? "Y" : "N");

                        oCommand.Parameters.AddWithValue("@PURCHASE", Purchase.Amount);

                        oCommand.Parameters.AddWithValue("@PCT", I.Goods.PriceTable);

                        oCommand.Parameters.AddWithValue("@RA", RA);

                        oCommand.Parameters.AddWithValue("@RB", RB);

                        oCommand.Parameters.AddWithValue("@RC", RC);

                        oCommand.Parameters.AddWithValue("@RD", RD);

                        oCommand.ExecuteNonQuery();

                        Success = true;
                    }
                    catch (Exception x)
                    {
                        ExceptionMessage.ShowError(x, this.Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(oConnection);
                    }

                    // The line and batch change only after the procedure succeeds; on failure the
                    // window stays open with focus on Expense.
                    if (Success)
                    {
                        // The expense share is stored on the line whatever boxes are checked, and
                        // is zero when ExpenseCheck is off.
                        I.Expenses = (ExpenseCheck.IsChecked ?? false) ? ExpenseAmount : 0;

                        if (UpdateCost.IsChecked ?? false)
                            I.Goods.Batch.CostRate = Cost.Amount;

                        if (UpdateMRP.IsChecked ?? false)
                            I.Goods.Batch.MRP = MRP.Amount;

                        if (UpdateSale.IsChecked ?? false)
                            I.Goods.Batch.RateA = Sale.Amount;

                        if (UpdatePurchase.IsChecked ?? false)
                            I.Goods.Batch.PRate = Purchase.Amount;

                        this.Close();
                    }
                    else
                        Expense.Focus();
                }
                else
                    MessageBox.Show("None selected !", "Update Rates", MessageBoxButton.OK,
                        MessageBoxImage.Information);
            }
        }

        private void Amount_Leave(object sender, RoutedEventArgs e)
        {
            if (Started == true)
                CalculateCost();
        }

        private void MRPPercent(object sender, RoutedEventArgs e)
        {
            if (Started==true)
            {
                // Sets MRP from the margin percent on the new cost, e.g. cost 90 and 20% give 108,
                // then recalculates so the other margins follow.
                decimal I = this.Cost.Amount*(100 + this.MRPMarginP.Amount)/100;

                this.MRP.OriginalAmount = Rounding.GetRounded(I, Settings.Global.RateRoundOff);

                CalculateCost();
            }
        }

        private void SalePercent(object sender, RoutedEventArgs e)
        {
            if (Started==true)
            {
                // Same as MRPPercent but for the sale rate; with a price table the recalculation
                // can replace Sale again.
                decimal I = this.Cost.Amount*(100 + this.SaleMarginP.Amount)/100;

                this.Sale.OriginalAmount = Rounding.GetRounded(I, Settings.Global.RateRoundOff);

                CalculateCost();
            }
        }

        public void UpdateSaleRates()
        {
            // Needs a price table and a positive cost; otherwise Sale and RA to RD keep their
            // values.
            if (this.I.Goods.PriceTable>0 && this.Cost.Amount>0)
            {
                RatesFromPCT RFP = RatesFromPCT.GetRatesFromPCT(this.I.Goods.PriceTable, this.Cost.Amount, this.MRP.Amount);

                if (RFP.Success)
                {
                    this.RA = RFP.RateA;
                    this.Sale.OriginalAmount = this.RA;
                    this.RB = RFP.RateB;
                    this.RC = RFP.RateC;
                    this.RD = RFP.RateD;
                }
            }
        }

        private void LS_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                LandSettings MD = new()
                {
                    Owner = this,
                };

                MD.ShowDialog();
            }
            catch (Exception x)
            {
                ExceptionMessage.ShowError(x, "Settings");
            }
        }
        #endregion
    }
}
