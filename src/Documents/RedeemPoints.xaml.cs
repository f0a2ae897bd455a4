/*
 * Lets the user turn points earned on a points card into a discount on the open document G. On
 * load it shows the card, the points available and any points already redeemed, and enables the
 * redeem button only when a set of settings and document checks all pass. Redeem_Click checks the
 * entered points against the points available and converts them to money at the
 * CardAmount/CardPoints rate. It then either spreads that sum over the goods rows through
 * PointsRedeem or posts it to the account in Settings.Redeem. G must be set before the window
 * loads, since every handler reads it.
 */
using System.Data;
using System.Windows;
namespace Dorleno.Documents
{
    public partial class RedeemPoints : Window
    {
        /// <summary>
        /// Results go back to the caller through this object: Redeemed and each row's ADiscount are
        /// written here, and no value is returned.
        /// </summary>
        public GenBox G;

        public RedeemPoints()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            if (Settings.IsPOS)
                FontSize = (double)Settings.POSFontSize;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Card.Text = $"Points Card : {G.Card.EntityName}";
                // Available points leave out G.LastPoints; e.g. 120 on the card with LastPoints 20
                // shows 100, and Redeem_Click caps redemption at that figure.
                Points.OriginalAmount = G.Card.Points - G.LastPoints;
                Redeem.OriginalAmount = G.Redeemed;
                // On POS the amount can only come from the numpad; elsewhere the numpad is hidden
                // and the box is typed into directly.
                if (Settings.IsPOS)
                    Redeem.IsReadOnly = true;
                else Numpad.Visibility = Visibility.Collapsed;
                // The button is enabled only when every condition holds, including a document ID
                // of 7 or 8 and positive CardPoints and CardAmount settings.
                if (Settings.CardBase == "P" && G.DocumentClass == default && G.Card.ID > 0 && G.Document.ID >= 7 && G.Document.ID <= 8 && G.Card.Points > 0 && Settings.CardPoints > 0 && Settings.CardAmount > 0)
                    RButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, "Error");
            }
            if (!Settings.IsPOS) Redeem.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Numpad_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Seeds the pad with the current amount and decimals; a cancelled pad leaves
                // Redeem unchanged.
                NumPad n = new()
                { Decimals = Redeem.Decimals, Caption = "Redeem Points", Amount = Redeem.Amount, Owner = this };
                n.ShowDialog();
                if (!n.IsCancelled) Redeem.OriginalAmount = n.Amount;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Redeem_Click(object sender, RoutedEventArgs e)
        {
            decimal P = Points.Amount;
            decimal R = Redeem.Amount;
            if (R <= P)
            {
                // Zero points undoes any earlier redemption: Reset clears G.Redeemed and every
                // row's ADiscount before closing.
                if (R == 0)
                {
                    Reset();
                    Close();
                    return;
                }
                // Converts points to money: 50 points with CardAmount 1 and CardPoints 10 give 5,
                // which is then rounded to the global amount precision.
                decimal Discount = R * Settings.CardAmount / Settings.CardPoints;
                Discount = Rounding.GetRounded(Discount, Settings.Global.AmountRoundOff);
                // A discount that rounds to zero is refused with a warning, and the window stays
                // open.
                if (Discount > 0)
                {
                    // RedeemDiscount chooses between spreading the sum over rows and posting it as
                    // one account line; on the spreading path the window closes only if
                    // PointsRedeem succeeds.
                    if (Settings.RedeemDiscount)
                    {
                        if (PointsRedeem(R, Discount))
                            Close();
                    }
                    else
                    {
                        if (Settings.Redeem > 0)
                        {
                            // Passes the Settings.Redeem account and the discount to
                            // GenBoxSupport.AddAccount; this path leaves G.Redeemed unchanged.
                            GenBoxSupport.AddAccount(G, Settings.Redeem, Discount, 0);
                            Close();
                        }
                        else 
                        {
                            AlertBox.MessageBoxEx($"Expense Account ( Redeem Points )\nis not selected !\nPlease go to menu Accounts > Special Accounts.", "Redeem Points", MessageBoxButton.OK, MessageBoxImage.Warning);
                            Close();
                        }
                    }
                }
                else
                    AlertBox.MessageBoxEx($"Special Discount : {Discount.ToString(Settings.Global.NumberFormat)}\nCan not redeem points now !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
                AlertBox.MessageBoxEx("Can not redeem\ngreater than the earned points !", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// A row takes a share only if it has goods, Free is "N", and its amount is present and
        /// positive.
        /// </summary>
        private bool ValidRow(InvetoryObject I)
        {
            return I.HasGoods && I.Free == "N" && I.Amount.HasValue && GenBoxSupport.GetValue(I.Amount) > 0;
        }

        /// <summary>
        /// Clears every row, valid or not, so no share from an earlier call survives.
        /// </summary>
        private void Reset()
        {
            G.Redeemed = 0;
            foreach (InvetoryObject I in G.MainList)
            {
                I.ADiscount = 0;
            }
        }

        /// <summary>
        /// Splits Discount over the valid rows in proportion to their amounts and records
        /// RedeemedPoints in G.Redeemed only on success; on any failure the error is shown, all
        /// shares are cleared again and false is returned.
        /// </summary>
        public bool PointsRedeem(decimal RedeemedPoints, decimal Discount)
        {
            bool R = false;
            try
            {
                int i = 0;
                decimal S = 0, ND = 0;
                Reset();
                foreach (InvetoryObject I in G.MainList)
                {
                    if (ValidRow(I))
                    {
                        S += GenBoxSupport.GetValue(I.Amount);
                        ND += I.ndiscount;
                        i++;
                    }
                }
                // Throwing here goes through the catch, so the user sees the message and the rows
                // are reset.
                if (i == 0 || S == 0) throw new DorlenoException("No valid row !");
                int j = 0;
                bool Proceed = true;
                // L is the part of Discount not yet handed out; the last valid row takes all of
                // it, so rounding leftovers are not lost.
                decimal L = Discount;
                foreach (InvetoryObject I in G.MainList)
                {
                    if (ValidRow(I))
                    {
                        j++;
                        if (j < i)
                        {
                            // Share = amount × Discount / S, rounded: Discount 10 over three rows
                            // of 10 (S 30) gives 3.33 and 3.33 at two decimals, leaving 3.34 for
                            // the last row.
                            I.ADiscount = Rounding.GetRounded(GenBoxSupport.GetValue(I.Amount) * Discount / S, Settings.Global.DiscountRoundOff);
                            L -= I.ADiscount;
                            // A share plus the row's existing ndiscount may not exceed the row's
                            // amount; one such row stops the loop and fails the whole call.
                            if (GenBoxSupport.GetValue(I.Amount) - (I.ADiscount + I.ndiscount) < 0)
                            {
                                Proceed = false;
                                break;
                            }
                            // Once the remainder goes negative, no further rows are given a share.
                            if (L < 0) break;
                        }
                        else
                        {
                            I.ADiscount = L;
                            if (GenBoxSupport.GetValue(I.Amount) - (I.ADiscount + I.ndiscount) < 0)
                            {
                                Proceed = false;
                                break;
                            }
                            break;
                        }
                    }
                }
                if (!Proceed) throw new DorlenoException("Amount after discount\nfor one or more rows\nwill become less than zero !");
                G.Redeemed = RedeemedPoints;
                R = true;
            }
            catch (Exception ex)
            {
                R = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            // Reset runs after the catch, so a partial split is never left on the rows.
            if (!R) Reset();
            return R;
        }
    }
}
