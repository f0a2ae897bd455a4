/*
 * Hosts the delivery (ship-to) section of a document editor and keeps its fields in step with the
 * GenBox that owns it. GenBox calls Init, ResetShipToData, ReadBillToData and ReadShipToData to
 * fill the fields from its EntityObjects. Changes made here go back through GenBox: picking a new
 * ship-to address, or reporting load completion. When the ship country equals Settings.CountryId,
 * a state picker is shown; for any other country, a free-text state name is shown. The distance
 * handlers look up or store a value keyed by the document location and a PIN.
 */
using Dorleno.Documents;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for DeliveryPanel.xaml
    /// </summary>
    public partial class DeliveryPanel : UserControl
    {
        /// <summary>
        /// Registered with a null default. Nearly every method here dereferences GenBox, so it must
        /// be assigned before the control loads or any of its methods run.
        /// </summary>
        public static DependencyProperty GenBoxProperty =
                                DependencyProperty.Register("GenBox",
                                typeof(GenBox), typeof(DeliveryPanel),
                                new FrameworkPropertyMetadata(null));

        public GenBox GenBox
        {
            get { return (GenBox)GetValue(GenBoxProperty); }
            set { SetValue(GenBoxProperty, value); }
        }

        public bool PanelLoaded;

        public DeliveryPanel()
        {
            InitializeComponent();
        }

        private void DeliveryPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Set before AllLoaded so that the flag already reads true during that call.
            PanelLoaded = true;
            this.GenBox.AllLoaded();
        }

        public void Init()
        {
            // The entity with ID 1 becomes the default vehicle type; if the lookup returns null,
            // the picker is left as it was.
            VehicleType V = Dorleno.VehicleType.GetVehicleType(1);
            if (V != null)
            {
                VehicleType.ID = V.ID;
                VehicleType.EntityName = V.Name;
            }
            ShipMethod.SetId(1);
            ResetShipToData();
            Despatch.ItemsSource = GeneralLists.DespatchAddresses;
            // Selects the last despatch address; for an empty list this is -1, which leaves
            // nothing selected.
            Despatch.SelectedIndex = GeneralLists.DespatchAddresses.Count - 1;
        }

        /// <summary>
        /// Clears every free-text field and puts back the document's country as the ship country.
        /// The state control then depends on that country: the home country gets a picker set to
        /// GenBox.State, and any other country gets an empty state-name box.
        /// </summary>
        public void ResetShipToData()
        {
            ShipName.Text = "";
            TINName.Text = this.GenBox.EntityObjects.Country.TINName;
            ShipTin.Text = "";
            ShipAddressA.Text = "";
            ShipAddressB.Text = "";
            ShipCity.Text = "";
            StateNameCaption.Text = this.GenBox.EntityObjects.Country.StateType;
            ShipStateName.Text = "";
            ShipCountry.ID = this.GenBox.EntityObjects.Country.ID;
            ShipCountry.EntityName = this.GenBox.EntityObjects.Country.Name;
            ShipPin.Text = "";
            ShipPhone.Text = "";
            if (ShipCountry.ID == Settings.CountryId)
            {
                ShipState.ID = this.GenBox.State.ID;
                ShipState.ReadMemoryData(true);
                ShowHideStateName(Visibility.Collapsed);
            }
            else
            {
                ShipState.ResetData();
                ShowHideStateName(Visibility.Visible);
            }

            ReadOnlyAddress(false);
        }

        private void Hide_Click(object sender, RoutedEventArgs e)
        {
            this.GenBox.DPanel.IsChecked = false;
        }

        /// <summary>
        /// Returns to the caller at once; the focus call runs about 100 ms later on the captured UI
        /// context. Because this is async void, an exception there does not reach the caller.
        /// </summary>
        public async void SetControlFocusAsync()
        {
            await Task.Delay(100);
            ShipMethod.Focus();
        }

        /// <summary>
        /// Exactly one of the two state controls is visible at a time. Visible shows the text box
        /// and hides the picker. Any other value (Collapsed or Hidden) is applied to the text box
        /// and shows the picker.
        /// </summary>
        public void ShowHideStateName(Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                ShipStateName.Visibility = visibility;
                ShipState.Visibility = Visibility.Collapsed;
            }
            else
            {
                ShipStateName.Visibility = visibility;
                ShipState.Visibility = Visibility.Visible;
            }
        }

        public void ReadOnlyAddress(bool ReadOnly)
        {

        }

        private void ShipMethod_EntityChanged(object sender, RoutedEventArgs e)
        {
            GetDocName();
        }

        private void GetDocName()
        {
            // Shows the selected method's own document-number caption, or a generic caption when
            // no method is chosen.
            if (ShipMethod.Entity != null)
            {
                ShipDocNumber.Text = ((ShipMethod)ShipMethod.Entity).DocName;
            }
            else
            {
                ShipDocNumber.Text = "Document Number";
            }
        }

        /// <summary>
        /// Copies the transporter's vehicle only when one is recorded. An unset transporter (ID 0
        /// or less) or a blank vehicle leaves the Vehicle text as typed.
        /// </summary>
        private void Transporter_Changed(object sender, RoutedEventArgs e)
        {
            if (this.Transporter.ID > 0)
            {
                Transport T = (Transport)Transporter.Entity;
                if (T != null)
                {
                    if (!string.IsNullOrEmpty(T.Vehicle))
                    {
                        this.Vehicle.Text = T.Vehicle;
                    }
                }
            }
        }

        private void ShipCountry_EntityChanged(object sender, RoutedEventArgs e)
        {
            // Home country: captions come from Settings, and the state falls back to
            // Settings.StateId when GenBox has no state (ID 0 or less).
            if (ShipCountry.ID == Settings.CountryId)
            {
                TINName.Text = Settings.Country.TINName;
                StateNameCaption.Text = Settings.Country.StateType;
                ShipState.ID = this.GenBox.State.ID > 0 ? this.GenBox.State.ID : Settings.StateId;
                ShipState.ReadMemoryData(true);
                ShipStateName.Text = "";
                ShowHideStateName(Visibility.Collapsed);
            }
            else
            {
                // Other countries: the captions come from the country record read over a fresh
                // connection. Any exception from the read or the caption update is reported and
                // may leave the captions partly changed. The finally block closes the connection
                // even when opening it failed.
                SqlConnection con = null;
                try
                {
                    con = ConnectionString.GetConnection();
                    Country C = Country.GetCountry(ShipCountry.ID, con, null);
                    TINName.Text = C.TINName;
                    StateNameCaption.Text = C.StateType;
                    ShipState.ResetData();
                    ShipStateName.Text = "";
                    ShowHideStateName(Visibility.Visible);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Reading Country");
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }
            }
        }

        public void ReadAccountData()
        {
            ResetShipToData();
        }

        public void ReadBillToData()
        {
            // Applies the bill-to account's defaults only when there is a bill-to. Each default is
            // applied only when it is greater than zero, so a zero keeps the current selection.
            if (this.GenBox.BillTo > 0)
            {
                if (this.GenBox.EntityObjects.BillTo.ShipMethod > 0)
                {
                    ShipMethod.SetId(this.GenBox.EntityObjects.BillTo.ShipMethod);
                }

                if (this.GenBox.EntityObjects.BillTo.Transporter > 0)
                {
                    Transporter.SetId(this.GenBox.EntityObjects.BillTo.Transporter);
                }
            }
        }

        public void ReadShipToData()
        {
            // Does nothing when GenBox.ShipTo is zero or less, so the fields keep whatever
            // ResetShipToData left. The captions and country come from EntityObjects.Country, not
            // from the ship-to record.
            if (this.GenBox.ShipTo > 0)
            {
                ShipName.Text = this.GenBox.EntityObjects.ShipTo.Name;
                TINName.Text = this.GenBox.EntityObjects.Country.TINName;
                ShipTin.Text = this.GenBox.EntityObjects.ShipTo.Tin;
                ShipAddressA.Text = this.GenBox.EntityObjects.ShipTo.AddressA;
                ShipAddressB.Text = this.GenBox.EntityObjects.ShipTo.AddressB;
                ShipCity.Text = this.GenBox.EntityObjects.ShipTo.City;
                StateNameCaption.Text = this.GenBox.EntityObjects.Country.StateType;
                ShipStateName.Text = this.GenBox.EntityObjects.ShipTo.StateName;
                ShipState.ID = this.GenBox.EntityObjects.ShipTo.State;
                ShipState.ReadMemoryData(true);
                ShipCountry.ID = this.GenBox.EntityObjects.Country.ID;
                ShipCountry.EntityName = this.GenBox.EntityObjects.Country.Name;
                ShipPin.Text = this.GenBox.EntityObjects.ShipTo.Pin;
                ShipPhone.Text = this.GenBox.EntityObjects.ShipTo.Mobile;
                Transporter.ID = this.GenBox.EntityObjects.ShipTo.Transporter;
                Transporter.ReadMemoryData(true);
                ShipMethod.ID = this.GenBox.EntityObjects.ShipTo.ShipMethod;
                ShipMethod.ReadMemoryData(true);
                ReadOnlyAddress(true);
            }
        }

        /// <summary>
        /// Hands the reset to EntityObjects rather than clearing the fields here directly.
        /// </summary>
        private void Reset_ShipTo(object sender, RoutedEventArgs e)
        {
            this.GenBox.EntityObjects.ResetShipToData();
        }

        private void Select_ShipTo(object sender, RoutedEventArgs e)
        {
            // Address selection needs a chosen account; without one the click is ignored.
            if (this.GenBox.Account.ID > 0)
            {
                // The dialog receives this object by reference and writes Cancelled and ID into
                // it. Those two values are read back after ShowDialog returns.
                ReturnValue param = new ReturnValue();
                param.AccountName = this.GenBox.Account.EntityName;
                param.Account = this.GenBox.Account.ID;
                param.ID = this.GenBox.ShipTo;
                param.AddressType = Accounts.AddressType.ShipTo;
                Accounts.AddressSelection dlg = new Accounts.AddressSelection();
                dlg.RetParams = param;
                dlg.Owner = this.GenBox.DashBoard.Owner;
                dlg.ShowDialog();
                if (!param.Cancelled)
                {
                    // Picking the address that is already current does nothing.
                    if (param.ID != this.GenBox.ShipTo)
                    {
                        SqlConnection con = null;
                        try
                        {
                            con = ConnectionString.GetConnection();
                            // The reset, the new ShipTo ID and the re-read of the fields happen
                            // only when the record reads successfully. A failed read leaves the
                            // current ship-to unchanged.
                            if (this.GenBox.EntityObjects.ShipTo.ReadShipTo(param.ID, con, null))
                            {
                                this.GenBox.EntityObjects.ResetShipToData();
                                this.GenBox.ShipTo = param.ID;
                                this.GenBox.EntityObjects.ReadShipToData();
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionMessage.ShowError(ex, "Shipping Address");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(con);
                        }
                    }
                }
            }
        }

        private void Go_Website(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The upper-cased comparison ignores case. For any other country the click does
                // nothing.
                if (Settings.Global.CountryName.ToUpper() == "INDIA")
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://ewaybillgst.gov.in/Others/P2PDistance.aspx") { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "PIN to PIN");
            }
        }

        private void Save_Distance(object sender, MouseButtonEventArgs e)
        {
            // Prefers the ship-to PIN and falls back to the billing address PIN. For example, a
            // ShipPin of "  " trims to an empty string, so AddressPanel.Pin is used.
            string pin = this.GenBox.DeliveryPanel.ShipPin.Text.Trim().Length > 0
                        ? this.GenBox.DeliveryPanel.ShipPin.Text.Trim() : this.GenBox.AddressPanel.Pin.Text.Trim();
            if (PINDistance.SaveDistance(this.GenBox.Location, pin, Distance.Amount))
            {
                MessageBox.Show("Saved distance !", "Distance",
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Get_Distance(object sender, MouseButtonEventArgs e)
        {
            string pin = this.GenBox.DeliveryPanel.ShipPin.Text.Trim().Length > 0
                       ? this.GenBox.DeliveryPanel.ShipPin.Text.Trim() : this.GenBox.AddressPanel.Pin.Text.Trim();
            decimal Dist = PINDistance.GetDistance(this.GenBox.Location, pin);
            // Only a positive distance is applied. Zero or a negative value shows a message and
            // leaves Distance unchanged.
            if (Dist > 0)
            {
                Distance.OriginalAmount = Dist;
            }
            else
            {
                MessageBox.Show("Distance not available !", "Distance",
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
