/*
 * Shows a document's country, state and bill-to address in a panel that takes all its data from
 * the GenBox set through the GenBox dependency property. Reset methods clear the fields and load
 * defaults from GenBox's country and sub-document. Read methods copy values from
 * GenBox.EntityObjects into the text boxes. Change_BillTo opens an address picker, then
 * GetBillingAddress loads the chosen address over a SQL connection and stores its ID back on
 * GenBox.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;
using Dorleno.Accounts;

namespace Dorleno.Documents
{
	public partial class AddressPanel : UserControl
	{
		/// <summary>
		/// Registered with a null default, so GenBox stays null until it is set or bound.
		/// </summary>
		public static readonly DependencyProperty GenBoxProperty = DependencyProperty.Register("GenBox", typeof(GenBox), typeof(AddressPanel), new FrameworkPropertyMetadata(null));

		public GenBox GenBox { get => (GenBox)GetValue(GenBoxProperty); set => SetValue(GenBoxProperty, value); }

		/// <summary>
		/// Becomes true when the Loaded handler runs, just before GenBox is notified.
		/// </summary>
		public bool PanelLoaded;

		public AddressPanel()
		{
			InitializeComponent();
		}
		private void AddressPanel_Loaded(object sender, RoutedEventArgs e)
		{
			PanelLoaded = true;
			// GenBox is used here without a null check, so it must be set before the control
			// loads.
			GenBox.AllLoaded();
		}
		#region "Functions"
		public void Init()
		{
			ResetAccountData();
		}
		//--...>Reset Account Data
		public void ResetAccountData()
		{
			StateNameCaption.Text = GenBox.EntityObjects.Country.StateType;
			Country.Text = GenBox.EntityObjects.Country.Name;
			// Clearing the bill-to fields also returns the relation selector to the sub-document's
			// relation.
			ResetBillToData();
			ShowHideStateName(Visibility.Collapsed);
		}
		public void ReadAccountData()
		{
			StateNameCaption.Text = GenBox.EntityObjects.Country.StateType;
			Country.Text = GenBox.EntityObjects.Country.Name;
			// The state name is shown only for foreign accounts; for other accounts both the
			// caption and the box stay collapsed.
			if (GenBox.EntityObjects.Account.IsForeign)
			{
				ShowHideStateName(Visibility.Visible);
			} else
				ShowHideStateName(Visibility.Collapsed);
		}
		//--...>Reset BillTo Data
		public void ResetBillToData()
		{
			AddressA.Text = "";
			AddressB.Text = "";
			City.Text = "";
			StateName.Text = "";
			Pin.Text = "";
			Phone.Text = "";

			Relation.ID = GenBox.SubDocument.Relation;
			Relation.ReadMemoryData(true);

			ReadOnlyAddress(false);
		}
		public void ReadBillToData()
		{
			// A BillTo of zero or less leaves every field as it is.
			if (GenBox.BillTo > 0)
			{
				AddressA.Text = GenBox.EntityObjects.BillTo.AddressA;
				AddressB.Text = GenBox.EntityObjects.BillTo.AddressB;
				City.Text = GenBox.EntityObjects.BillTo.City;
				StateName.Text = GenBox.EntityObjects.BillTo.StateName;
				Pin.Text = GenBox.EntityObjects.BillTo.Pin;
				Phone.Text = GenBox.EntityObjects.BillTo.Mobile;

				LicenceA.Text = GenBox.EntityObjects.BillTo.LicenceA;
				LicenceB.Text = GenBox.EntityObjects.BillTo.LicenceB;
				PAN.Text = GenBox.EntityObjects.BillTo.PAN;
				// A relation of zero keeps whatever the selector already holds.
				if (GenBox.EntityObjects.BillTo.Relation > 0)
				{
					Relation.ID = GenBox.EntityObjects.BillTo.Relation;
					Relation.ReadMemoryData(true);
				}
				ReadOnlyAddress(true);
			}
		}
		public void ShowHideStateName(Visibility visibility)
		{
			StateNameCaption.Visibility = visibility;
			StateName.Visibility = visibility;
		}
		//--...>Hide
		private void Hide_Click(object sender, RoutedEventArgs e)
		{
			GenBox.APanel.IsChecked = false;
		}
		public async void SetControlFocusAsync()
		{
			// Awaiting on the UI thread defers the focus change until after the work the
			// dispatcher is currently running.
			await System.Threading.Tasks.Task.Delay(100);
			AddressA.Focus();
		}
		public void ReadOnlyAddress(bool ReadOnly)
		{
		}
		#endregion
		#region "BillTo"
		private void Change_BillTo(object sender, RoutedEventArgs e)
		{
			// Needs both an account and an existing bill-to address; the dialog writes its choice
			// back into the same ReturnValue object.
			if (GenBox.Account.ID > 0 && GenBox.BillTo > 0)
			{
				var Ret = new ReturnValue();
				Ret.AccountName = GenBox.Account.EntityName;
				Ret.Account = GenBox.Account.ID;
				Ret.ID = GenBox.BillTo;
				Ret.AddressType = AddressType.BillTo;
				new Accounts.AddressSelection { RetParams = Ret, Owner = GenBox.DashBoard.Owner }.ShowDialog();
				// Cancelling, or picking the current address again, changes nothing.
				if (!Ret.Cancelled && Ret.ID != GenBox.BillTo)
				{
					GetBillingAddress(Ret.ID);
				}
			}
		}
		public void GetBillingAddress(int Id)
		{
			SqlConnection Mcon = null;
			try
			{
				Mcon = ConnectionString.GetConnection();
				// GenBox.BillTo and the entity data change only when the read returns true; the
				// connection is closed in finally on success, failure or exception.
				if (GenBox.EntityObjects.BillTo.ReadBillTo(Id, Mcon))
				{
					GenBox.EntityObjects.ResetBillToData();
					GenBox.BillTo = Id;
					GenBox.EntityObjects.ReadBillToData();
				}
			} catch (Exception x)
			{
				ExceptionMessage.ShowError(x, "Billing Address");
			} finally
			{
				ConnectionString.CloseConnection(Mcon);
			}
		}
		#endregion
	}
}
