/*
 * A modal window that edits a document's total discount either as an amount (Discount) or as a
 * percentage (Percent). The caller must set GenBox before showing it, because Window_Loaded fills
 * Percent from GenBox.Discount. After it closes, Cancelled tells the caller whether to take the
 * values: Save leaves it false and Cancel sets it true. The two fields exclude each other, since a
 * positive value in one zeroes the other. In POS mode both fields are read-only and are set
 * through NumPad dialogs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for TotalDiscount.xaml
    /// </summary>
    public partial class TotalDiscount : Window

    {

        public GenBox GenBox;

        public bool Cancelled = false;

        public TotalDiscount()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            // POSFontSize is cast to double because FontSize is a double.
            if (Settings.IsPOS) this.FontSize = (double)Settings.POSFontSize;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Percent.OriginalAmount = GenBox.Discount;

            // In POS mode the fields can only be changed through the NumPad buttons. Otherwise
            // those buttons are hidden and focus goes to Percent if a discount already exists,
            // else to Discount.
            if (Settings.IsPOS)
            {
                Discount.IsReadOnly = true;
                Percent.IsReadOnly = true;

                Caption.FontSize = 20;
            }
            else
            {
                DiscountButton.Visibility = Visibility.Collapsed;
                PercentButton.Visibility = Visibility.Collapsed;
                if (GenBox.Discount > 0) Percent.Focus();
                else Discount.Focus();
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            Close();
        }

        private void Discount_Leave(object sender, RoutedEventArgs e)
        {
            DiscountLeave();
        }

        /// <summary>
        /// Example: typing 50 in Discount and leaving the field sets Percent to 0. A value of 0
        /// leaves Percent as it was.
        /// </summary>
        private void DiscountLeave()
        {
            if (Discount.Amount > 0) Percent.OriginalAmount = 0;
        }

        private void Percent_Leave(object sender, RoutedEventArgs e)
        {
            PercentLeave();
        }

        private void PercentLeave()
        {
            if (Percent.Amount > 0) Discount.OriginalAmount = 0;
        }

        private void Reset_Checked(object sender, RoutedEventArgs e)
        {
            // Reset zeroes both fields and locks all four inputs. Unchecking it restores Percent
            // from GenBox.Discount and leaves Discount at 0.
            if (ResetDiscount.IsChecked == true)
            {
                Percent.OriginalAmount = 0; ;
                Discount.OriginalAmount = 0;

                Percent.IsEnabled = false;
                Discount.IsEnabled = false;
                DiscountButton.IsEnabled = false;
                PercentButton.IsEnabled = false;
            }
            else
            {
                Percent.OriginalAmount = GenBox.Discount;

                Percent.IsEnabled = true;
                Discount.IsEnabled = true;
                DiscountButton.IsEnabled = true;
                PercentButton.IsEnabled = true;
            }
        }

        private void Discount_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                NumPad NumPad = new NumPad();
                NumPad.Decimals = 0;
                NumPad.Caption = "Total Discount";

                // Decimals comes from the field, so the keypad rounds the same way the field does.
                NumPad.Decimals = Discount.Decimals;
                NumPad.Amount = Discount.Amount;
                NumPad.Owner = this;
                NumPad.ShowDialog();
                // A cancelled keypad leaves the field unchanged. An accepted value goes through
                // the same exclusivity rule as leaving the field.
                if (!NumPad.IsCancelled)
                {
                    Discount.OriginalAmount = NumPad.Amount;
                    DiscountLeave();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }

        private void Percent_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                NumPad NumPad = new NumPad();
                NumPad.Decimals = 0;
                NumPad.Caption = "Discount in %";

                NumPad.Decimals = Percent.Decimals;
                NumPad.Amount = Percent.Amount;
                NumPad.Owner = this;
                NumPad.ShowDialog();
                if (!NumPad.IsCancelled)
                {
                    Percent.OriginalAmount = NumPad.Amount;
                    PercentLeave();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
    }
}
