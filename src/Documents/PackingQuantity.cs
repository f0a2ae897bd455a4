/*
 * Dialog that shows a quantity of goods split into whole packs and loose units, and writes the
 * edited split back into the DualQuantity the opener supplied. Window_Loaded derives the split
 * from the goods' OFactor and the batch Conversion, Accept multiplies it back, and Cancel only
 * marks the DualQuantity as cancelled. On POS the two fields are read-only and are edited through
 * NumPad dialogs; elsewhere those buttons are hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class PackingQuantity : Window
    {
        /// <summary>
        /// Must be set, together with Goods, Batch, Conversion and GoodsUnit, before the window
        /// loads, since Window_Loaded dereferences them without checks.
        /// </summary>
        public DualQuantity? DualQuantity;
        // Packs and loose units as first shown, so Accept can tell when nothing was changed.
        private decimal ShownPacking, ShownUnit;

        public PackingQuantity()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            if (Settings.IsPOS)
            {
                this.FontSize = (double)Settings.POSFontSize;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Unit.Decimals = Utility.GetDecimalsInConversion(this.DualQuantity!.Goods!.Batch!.Conversion!);
            if (Settings.IsPOS)
            {
                Packing.IsReadOnly = true;
                Unit.IsReadOnly = true;
            }
            else
            {
                UnitButton.Visibility = Visibility.Hidden;
                DivisionButton.Visibility = Visibility.Hidden;
            }
            PacketCaption.Text = (!string.IsNullOrEmpty(this.DualQuantity!.Goods!.OptionalUnit) ? 
                this.DualQuantity!.Goods!.OptionalUnit : "Boxes");
            UnitCaption.Text = this.DualQuantity!.Goods!.GoodsUnit!.Unit;
            // Base units per pack are OFactor times the conversion, with a non-positive conversion
            // counted as 1. Example: OFactor 4 and conversion 2.5 give 10.
            decimal PackingQuantity = this.DualQuantity!.Goods!.OFactor * (this.DualQuantity!.Goods!.Batch!.Conversion! > 0.0m ? 
                this.DualQuantity!.Goods!.Batch!.Conversion! : 1.0m);
            // Whole packs: a quantity of 27 with the example above floors to 2.
            decimal PackingAmt = Math.Floor(this.DualQuantity!.Quantity! / PackingQuantity);
            Packing.OriginalAmount = PackingAmt;
            // Remainder in base units, later divided by the conversion into loose units: 27 − 20 =
            // 7, and 7 / 2.5 = 2.8.
            PackingAmt = this.DualQuantity!.Quantity! - PackingQuantity * PackingAmt;
            PackingAmt = PackingAmt / (this.DualQuantity!.Goods!.Batch!.Conversion! > 0.0m ? 
                this.DualQuantity!.Goods!.Batch!.Conversion! : 1.0m);
            
            // round OFF the packing units, in case if any decimals due to conversion factor is present

            if (Unit.Decimals == 0)
            {
                // Example: a remainder of 2.4 becomes 3 units, so the displayed split can exceed
                // the original quantity; Accept keeps the original while the split is unchanged.
                PackingAmt = Math.Ceiling(PackingAmt);
            }

            Unit.OriginalAmount = PackingAmt;
            // Read back after OriginalAmount is set, so these hold what the controls actually
            // display.
            ShownPacking = Packing.Amount;
            ShownUnit = Unit.Amount;
            if (!Settings.IsPOS)
            {
                Packing.Focus();
            }
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            // An unchanged split keeps the quantity, since its loose units may have been rounded up.
            if (this.Packing.Amount == ShownPacking && this.Unit.Amount == ShownUnit)
            {
                this.Close();
                return;
            }
            // Reverses the split: packs times OFactor, plus loose units, times the conversion.
            // Example: 2 packs and 3 units give (8 + 3) × 2.5 = 27.5.
            decimal PackingQuantity = (this.Packing.Amount * this.DualQuantity!.Goods!.OFactor) + 
                this.Unit.Amount;
            // The int cast truncates, so 27.5 is stored as 27.
            this.DualQuantity!.Quantity = (int)(PackingQuantity * (this.DualQuantity!.Goods!.Batch!.Conversion! > 0.0m ?
                this.DualQuantity!.Goods!.Batch!.Conversion! : 1.0m));
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only Cancel sets this flag. Accept leaves it unchanged and overwrites Quantity
            // instead, unless the split was left as shown.
            this.DualQuantity!.Cancelled = true;
            this.Close();
        }

        private void Packing_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pack count is entered with no decimals; a cancelled pad leaves the field
                // unchanged.
                NumPad NumberPad = new NumPad();
                NumberPad.Decimals = 0;
                NumberPad.Caption = this.PacketCaption.Text;
                NumberPad.Amount = this.Packing.Amount;
                NumberPad.Owner = this;
                NumberPad.ShowDialog();
                if (!NumberPad.IsCancelled)
                {
                    this.Packing.OriginalAmount = NumberPad.Amount;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        private void Unit_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                NumPad NumberPad = new NumPad();
                // Loose units use the decimal places derived from the batch conversion in
                // Window_Loaded.
                NumberPad.Decimals = this.Unit.Decimals;
                NumberPad.Caption = this.UnitCaption.Text;
                NumberPad.Amount = this.Unit.Amount;
                NumberPad.Owner = this;
                NumberPad.ShowDialog();
                if (!NumberPad.IsCancelled)
                {
                    this.Unit.OriginalAmount = NumberPad.Amount;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }
    }
}
