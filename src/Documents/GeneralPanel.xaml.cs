/*
 * Side panel of a GenBox editor holding document-level settings: invoice type, stock flag, price
 * category, exchange rate, subaccount and work order. The owning GenBox comes through the GenBox
 * dependency property and is read by nearly every method, so it must be set before Init or any
 * handler runs. Init resets the account-related controls from the SubDocument, then copies its
 * invoice type and stock flag into the controls. ReadAccountData later applies the chosen
 * account's currency, price category and subaccount on top of that. Changes go back to the
 * document through GenBoxSupport.GetAllRate, the SubDocument stock flag and a work-order import.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static Dorleno.Documents.GenBox;

namespace Dorleno.Documents {
	public partial class GeneralPanel : UserControl {
		public static DependencyProperty GenBoxProperty = DependencyProperty.Register(nameof(GenBox), typeof(GenBox), typeof(GeneralPanel), new FrameworkPropertyMetadata(null));
		public GenBox GenBox { get => (GenBox)GetValue(GenBoxProperty); set => SetValue(GenBoxProperty, value); }
		public bool PanelLoaded = false;

		public GeneralPanel() {
			this.InitializeComponent();
		}

		private void GeneralPanel_Loaded(object sender, RoutedEventArgs e) {
			this.PanelLoaded = true;
			// PanelLoaded is set before AllLoaded is called, so GenBox already sees this panel as
			// loaded during that call.
			this.GenBox.AllLoaded();
		}

		public void Init() {
			this.ResetAccountData();
			// The price category can be changed only when the document's InOut is "O".
			if (this.GenBox.Document.InOut != "O") this.PriceCategory.IsEnabled = false;

			this.ReadFromSubdocument();
		}

		public void ReadFromSubdocument() {
			this.InvoiceType.ID = this.GenBox.SubDocument.InvoiceType;
			// An invoice type of 0 on the subdocument falls back to ID 1.
			if (this.InvoiceType.ID == 0) this.InvoiceType.ID = 1;
			this.InvoiceType.ReadMemoryData(true);

			this.InStock.IsChecked = this.GenBox.SubDocument.Stock;
		}

		private void Hide_Click(object sender, RoutedEventArgs e) {
			this.GenBox.GPanel.IsChecked = false;
		}

		public async void SetControlFocusAsync() {
			// Focus is set 100 ms later, after the caller has returned; as async void, this method
			// cannot be awaited.
			await Task.Delay(100);
			this.Commission.Focus();
		}

		public void ResetAccountData() {
			this.ExRateCaption.Visibility = Visibility.Collapsed;
			this.Exchange.OriginalAmount = 0;
			this.Exchange.Visibility = Visibility.Collapsed;

			// A subdocument price category of zero or below falls back to category 1.
			this.PriceCategory.ID = this.GenBox.SubDocument.PriceCategory > 0 ? this.GenBox.SubDocument.PriceCategory : 1;
			this.PriceCategory.ReadMemoryData(true);

			this.Subaccount.ResetData();
			this.Subaccount.Account = 0;
			this.Subaccount.AccountName = "";
		}

		public void ReadAccountData() {
			if (this.GenBox.EntityObjects.Account.IsForeign) {
				this.ExRateCaption.Visibility = Visibility.Visible;

				this.Exchange.OriginalAmount = this.GenBox.EntityObjects.Country.ExchangeRate;
				this.Exchange.Visibility = Visibility.Visible;
			}

			// The account's price category replaces the current one only when it is positive and
			// the document type is neither STI nor STO.
			if (this.GenBox.EntityObjects.Account.PriceCategory > 0 && this.GenBox.Document.DType != "STI" && this.GenBox.Document.DType != "STO") {
				this.PriceCategory.ID = this.GenBox.EntityObjects.Account.PriceCategory;
				this.PriceCategory.ReadMemoryData(true);
			}

			this.Subaccount.Account = this.GenBox.EntityObjects.Account.ID;
			this.Subaccount.AccountName = this.GenBox.EntityObjects.Account.Name;
			if (this.GenBox.EntityObjects.Account.Subaccount) {
				this.SubaccountCaption.ToolTip = "Select Subaccount of\n" + this.GenBox.EntityObjects.Account.Name;
			} else {
				this.SubaccountCaption.ToolTip = null;
			}
		}

		private void Change_PriceCategory(object sender, RoutedEventArgs e) {
			GenBoxSupport.GetAllRate(this.GenBox);
		}

		private void WO_Selected(object sender, RoutedEventArgs e) {
			if (this.GenBox.Document.DType == "SUO" || this.GenBox.Document.DType == "DNO" || this.GenBox.Document.DType == "CNO" || this.GenBox.Document.DType == "ETM") {
				// The subaccount switches to the work order's People only when both are set and
				// differ from the current subaccount, which avoids rereading the same one.
				if (this.WorkOrder.ID > 0 && this.WorkOrder.People > 0 && this.Subaccount.ID != this.WorkOrder.People) {
					try {
						this.Subaccount.ID = this.WorkOrder.People;
						this.Subaccount.ReadData();
					} catch (Exception ex) {
						ExceptionMessage.ShowError(ex, "Subaccount");
					}
				}
			}
		}

		private void WO_Import(object sender, RoutedEventArgs e) {
			if (this.WorkOrder.ID > 0) {
				// Import goes ahead only when StickyBoard.WOImport holds rows exported from this
				// same work order. The user's answer about amounts becomes the second GenBoxImport
				// argument.
				if (this.WorkOrder.ID == StickyBoard.WOImport.ID) {
					MessageBoxResult result = AlertBox.MessageBoxEx("Import Amounts also ?", "Import", MessageBoxButton.YesNo, MessageBoxImage.Warning);
					GenBoxImport gbImport = new GenBoxImport(this.GenBox, (result == MessageBoxResult.Yes), false);
					gbImport.IsPrimary = false;

					foreach (DataRow dr in StickyBoard.WOImport.T.Rows) {
						gbImport.AddItem((int)dr["GOODS"], (int)dr["BATCH"], (decimal)dr["QUANTITY"], (decimal)dr["AMOUNT"], "N", "N", 0, 0, 0, "");
					}

					gbImport.ImportAsync();
				} else {
					AlertBox.MessageBoxEx("Export Items\nfrom the Selected Work Order before Importing !", "Work Order", MessageBoxButton.OK, MessageBoxImage.Information);
				}
			} else {
				MessageBox.Show("Work Order is not Selected !", "Work Order", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void Checked(object sender, RoutedEventArgs e) {
			// Checkbox changes reach the SubDocument only after GenBox.Started is true.
			if (this.GenBox.Started) this.GenBox.SubDocument.Stock = this.InStock.IsChecked.Value;
		}
	}
}
