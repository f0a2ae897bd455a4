/*
 * Creates or edits one shipping address through the ONEX.SHIPADDRESSREAD and ONEX.SHIPADDRESSWRITE
 * stored procedures. The caller fills Params before showing the window. On load, the title and
 * state input are chosen, then ReadData fills the form from the country record and, for an
 * existing address, from the stored row. Save_Click sends every field back, stores a newly issued
 * ID in Params.ID and sets Params.Done, which tells the caller the write succeeded. Each database
 * call opens its own connection and closes it in a finally block.
 */
using Microsoft.Data.SqlClient;

using System;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Accounts
{
    public partial class NewEditShipMethod : Window
    {
        /// <summary>
        /// Input and output for the dialog, and it must be set before the window loads. ID is the
        /// address (0 for new, above 0 to edit), Account and People go to the write, Country picks
        /// the country, and Name seeds a new record. Done reports success back to the caller.
        /// </summary>
        public IOParams Params { get; set; }

        private string CountryTinName = Settings.Global.CountryTINName;
        public NewEditShipMethod()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With the XAML title "Shipping Address", an ID of 12 gives "Edit Shipping
                // Address" and an ID of 0 gives "New Shipping Address" with the name box prefilled
                // from Params.Name.
                if (this.Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                }
                else
                {
                    this.Title = "New " + this.Title;
                    this.ShipName.Text = this.Params.Name;
                }
                // For any country other than the global home country, the free-text StateName box
                // takes the place of the State selector in the same grid cell.
                if (this.Params.Country != Settings.Global.CountryId)
                {
                    this.StateName.Visibility = Visibility.Visible;
                    this.State.Visibility = Visibility.Collapsed;
                }
                // State.ReadData runs after ReadData, which has already assigned State.ID and
                // EntityName, either from the home-state defaults or from the stored row.
                this.ReadData();
                this.State.ReadData();
            }
            catch (Exception Ex)
            {
                // Any load failure marks the window through WinExtension.Invalidate before the
                // error is shown. Save_Click acts only while WinExtension.IsValid(this) holds.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            this.ShipName.Focus();
        }
        /// <summary>
        /// Fills the form in two layers. Country data sets the defaults first: the state caption,
        /// the country name, the TIN label (falling back to "TIN"), and for the home country the
        /// global state. When Params.ID is above 0, the stored address then overwrites these
        /// values, including the TIN label and the state.
        /// </summary>
        public void ReadData()
        {
            // Cnn starts as null so the finally block can call CloseConnection even when
            // GetConnection throws.
            SqlConnection Cnn = null;
            try
            {
                Cnn = ConnectionString.GetConnection();
                Country Ctry = Dorleno.Country.GetCountry(this.Params.Country, Cnn);
                this.StateCaption.Text = Ctry.StateType;
                this.Country.Text = Ctry.Name;
                this.CountryTinName = !string.IsNullOrEmpty(Ctry.TINName) ? Ctry.TINName : "TIN";
                this.TinName.Text = this.CountryTinName;
                if (Ctry.ID == Settings.Global.CountryId)
                {
                    this.State.ID = Settings.Global.StateId;
                    this.State.EntityName = Settings.Global.StateName;
                }
                if (this.Params.ID > 0)
                {
                    // Every column comes back through OUTPUT parameters rather than a result set,
                    // so no reader is needed. The declared sizes must match the procedure's
                    // parameter sizes, or SqlClient will truncate the returned text.
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.SHIPADDRESSREAD @ID, @NAME OUTPUT, @TINNAME OUTPUT, @TIN OUTPUT, @PAN OUTPUT, @SHIPMETHOD OUTPUT, @TRANSPORTER OUTPUT, @COMPANY OUTPUT, @ADDRESSA OUTPUT, @ADDRESSB OUTPUT, @CITY OUTPUT, @STATE OUTPUT, @STATENAME OUTPUT, @PIN OUTPUT, @PHONE OUTPUT, @MOBILE OUTPUT, @EMAIL OUTPUT, @SHIPMETHODNAME OUTPUT, @TRANSPORTERNAME OUTPUT; ", Cnn);
                    Cmd.Parameters.AddWithValue("@ID", this.Params.ID);
                    Cmd.Parameters.Add("@NAME", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@TINNAME", SqlDbType.VarChar, 20).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@TIN", SqlDbType.VarChar, 20).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@PAN", SqlDbType.VarChar, 20).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@SHIPMETHOD", SqlDbType.Int).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@TRANSPORTER", SqlDbType.Int).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@COMPANY", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@ADDRESSA", SqlDbType.VarChar, 100).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@ADDRESSB", SqlDbType.VarChar, 100).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@CITY", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@STATE", SqlDbType.Int).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@STATENAME", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@PIN", SqlDbType.VarChar, 10).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@PHONE", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@MOBILE", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@EMAIL", SqlDbType.VarChar, 100).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@SHIPMETHODNAME", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    Cmd.Parameters.Add("@TRANSPORTERNAME", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    Cmd.ExecuteNonQuery();
                    this.ShipName.Text = (string)Cmd.Parameters["@NAME"].Value;
                    this.TinName.Text = (string)Cmd.Parameters["@TINNAME"].Value;
                    this.Tin.Text = (string)Cmd.Parameters["@TIN"].Value;
                    this.PAN.Text = (string)Cmd.Parameters["@PAN"].Value;
                    this.ShippingMethod.ID = (int)Cmd.Parameters["@SHIPMETHOD"].Value;
                    this.ShippingMethod.EntityName = (string)Cmd.Parameters["@SHIPMETHODNAME"].Value;
                    this.Transporter.ID = (int)Cmd.Parameters["@TRANSPORTER"].Value;
                    this.Transporter.EntityName = (string)Cmd.Parameters["@TRANSPORTERNAME"].Value;
                    this.Company.Text = (string)Cmd.Parameters["@COMPANY"].Value;
                    this.AddressA.Text = (string)Cmd.Parameters["@ADDRESSA"].Value;
                    this.AddressB.Text = (string)Cmd.Parameters["@ADDRESSB"].Value;
                    this.City.Text = (string)Cmd.Parameters["@CITY"].Value;
                    // The stored state name fills both the selector and the free-text box, so
                    // whichever input is visible shows it.
                    this.State.ID = (int)Cmd.Parameters["@STATE"].Value;
                    this.State.EntityName = (string)Cmd.Parameters["@STATENAME"].Value;
                    this.StateName.Text = (string)Cmd.Parameters["@STATENAME"].Value;
                    this.Pin.Text = (string)Cmd.Parameters["@PIN"].Value;
                    this.Phone.Text = (string)Cmd.Parameters["@PHONE"].Value;
                    this.Mobile.Text = (string)Cmd.Parameters["@MOBILE"].Value;
                    this.EMail.Text = (string)Cmd.Parameters["@EMAIL"].Value;
                }
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Cnn);
            }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Lets the user rename the tax number label by making the normally read-only TinName box
        /// editable and moving focus to it.
        /// </summary>
        private void TIN_Change(object sender, MouseButtonEventArgs e)
        {
            this.TinName.IsReadOnly = false;
            this.TinName.Focus();
        }
        /// <summary>
        /// Locks the label again. An empty label is replaced by the address country's TIN name, so
        /// Save_Click's check on the TIN name can only fail if no name could be loaded.
        /// </summary>
        private void TIN_LostFocus(object sender, RoutedEventArgs e)
        {
            this.TinName.IsReadOnly = true;
            if (string.IsNullOrEmpty(this.TinName.Text))
            {
                this.TinName.Text = this.CountryTinName;
            }
        }
        /// <summary>
        /// Validates the name and TIN label first. The DorlenoException thrown for either goes to
        /// the same catch as database errors, so the window stays open and focus returns to
        /// ShipName. State.ID and StateName are both always sent, whichever input is visible.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                SqlConnection Cnn = null;
                try
                {
                    string EnteredName = Utility.GetValidatedSQLText(this.ShipName.Text).Trim();
                    if (string.IsNullOrEmpty(EnteredName))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    string EnteredTinName = Utility.GetValidatedSQLText(this.TinName.Text).Trim();
                    if (string.IsNullOrEmpty(EnteredTinName))
                    {
                        throw new DorlenoException("Tax Identification Number name is empty !");
                    }
                    Cnn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.SHIPADDRESSWRITE @OPERATOR, @SESSION, @ACCOUNT, @PEOPLE, @ID, @NAME, @TINNAME, @TIN, @PAN, @SHIPMETHOD, @TRANSPORTER, @COMPANY, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @STATENAME, @COUNTRY, @PIN, @PHONE, @MOBILE, @EMAIL, @NID OUTPUT;", Cnn);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@ACCOUNT", this.Params.Account);
                    Cmd.Parameters.AddWithValue("@PEOPLE", this.Params.People);
                    Cmd.Parameters.AddWithValue("@ID", this.Params.ID);
                    Cmd.Parameters.AddWithValue("@NAME", EnteredName);
                    Cmd.Parameters.AddWithValue("@TINNAME", EnteredTinName);
                    Cmd.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    Cmd.Parameters.AddWithValue("@PAN", Utility.GetValidatedSQLText(PAN.Text).Trim());
                    Cmd.Parameters.AddWithValue("@SHIPMETHOD", this.ShippingMethod.ID);
                    Cmd.Parameters.AddWithValue("@TRANSPORTER", this.Transporter.ID);
                    Cmd.Parameters.AddWithValue("@COMPANY", Utility.GetValidatedSQLText(this.Company.Text).Trim());
                    Cmd.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(this.AddressA.Text).Trim());
                    Cmd.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(this.AddressB.Text).Trim());
                    Cmd.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(this.City.Text).Trim());
                    Cmd.Parameters.AddWithValue("@STATE", this.State.ID);
                    Cmd.Parameters.AddWithValue("@STATENAME", Utility.GetValidatedSQLText(this.StateName.Text).Trim());
                    Cmd.Parameters.AddWithValue("@COUNTRY", this.Params.Country);
                    Cmd.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(this.Pin.Text).Trim());
                    Cmd.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(this.Phone.Text).Trim());
                    Cmd.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(this.Mobile.Text).Trim());
                    Cmd.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(this.EMail.Text).Trim());
                    // @NID is the ID the procedure reports. It is read only for a new record (ID
                    // == 0), so an edit keeps its original Params.ID.
                    Cmd.Parameters.Add("@NID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    Cmd.ExecuteNonQuery();
                    if (this.Params.ID == 0)
                    {
                        this.Params.ID = (int)Cmd.Parameters["@NID"].Value;
                    }
                    // Done is reached only after ExecuteNonQuery returns, so a thrown error leaves
                    // it false and the dialog open.
                    this.Params.Done = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Cnn);
                }
                if (this.Params.Done)
                {
                    this.Close();
                }
                else
                {
                    this.ShipName.Focus();
                }
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
