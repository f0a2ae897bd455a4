/*
 * Dialog that edits one quantity as two parts, whole units and a remaining division count, linked
 * by the batch Conversion factor. The caller sets DualQuantity before showing it. On load the
 * quantity is split into the two fields; Accept recombines them into Quantity, while Cancel only
 * sets Cancelled. In POS mode the fields are read-only and each is filled through a NumPad dialog
 * instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents {

	public partial class GetDualQuantity : Window {
		public DualQuantity DualQuantity;

		public GetDualQuantity() {
			this.InitializeComponent();

			CommonProperties.SetWindowProperties(this);
			if (Settings.IsPOS) this.FontSize = (double)Settings.POSFontSize;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			if (Settings.IsPOS) {
				this.Unit.IsReadOnly = true;
				this.Division.IsReadOnly = true;
			} else {
				this.UnitButton.Visibility = Visibility.Collapsed;
				this.DivisionButton.Visibility = Visibility.Collapsed;
			}

			this.UnitCaption.Text = this.DualQuantity.Goods.GoodsUnit.Unit;
			this.DivisionCaption.Text = this.DualQuantity.Goods.GoodsUnit.Division;

			// With quantity 27 and conversion 12, units are (27 - 3) / 12 = 2 and divisions are 27
			// % 12 = 3.
			this.Unit.OriginalAmount = (this.DualQuantity.Quantity - (this.DualQuantity.Quantity % this.DualQuantity.Goods.Batch.Conversion)) / this.DualQuantity.Goods.Batch.Conversion;
			this.Division.OriginalAmount = (this.DualQuantity.Quantity % this.DualQuantity.Goods.Batch.Conversion);

			if (!Settings.IsPOS) this.Unit.Focus();
		}

		private void Accept_Click(object sender, RoutedEventArgs e) {
			// With conversion 12, 2 units and 3 divisions give 2 * 12 + 3 = 27. The division is
			// not capped below the conversion, so 0 units and 27 divisions give the same quantity.
			this.DualQuantity.Quantity = (this.Unit.Amount * this.DualQuantity.Goods.Batch.Conversion) + this.Division.Amount;
			this.Close();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e) {
			this.DualQuantity.Cancelled = true;
			this.Close();
		}

		private void Unit_Clicked(object sender, RoutedEventArgs e) {
			try {
				NumPad np = new NumPad();
				// Zero decimals limits entry to whole numbers; a cancelled pad leaves the field
				// unchanged.
				np.Decimals = 0;
				np.Caption = this.DualQuantity.Goods.GoodsUnit.Unit;
				np.Amount = (this.DualQuantity.Quantity - (this.DualQuantity.Quantity % this.DualQuantity.Goods.Batch.Conversion)) / this.DualQuantity.Goods.Batch.Conversion;
				np.Owner = this;
				np.ShowDialog();
				if (!np.IsCancelled) this.Unit.OriginalAmount = np.Amount;
			} catch (Exception ex) {
				ExceptionMessage.ShowError(ex, this.Title);
			}
		}

		private void Division_Clicked(object sender, RoutedEventArgs e) {
			try {
				NumPad np = new NumPad();
				np.Decimals = 0;
				np.Caption = this.DualQuantity.Goods.GoodsUnit.Division;
				// The pad starts from the remainder of the stored quantity, as computed on load.
				np.Amount = (this.DualQuantity.Quantity % this.DualQuantity.Goods.Batch.Conversion);
				np.Owner = this;
				np.ShowDialog();
				if (!np.IsCancelled) this.Division.OriginalAmount = np.Amount;
			} catch (Exception ex) {
				ExceptionMessage.ShowError(ex, this.Title);
			}
		}
	}
}
