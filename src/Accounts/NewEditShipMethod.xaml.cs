/*
 * Dialog that creates or edits one shipping address, driven by the IOParams it is given. On load,
 * Params.ID greater than zero selects edit mode and Params.Country picks either the state picker
 * or a free-text state box. ReadData then fills the country captions and, when editing, every
 * field from ONEX.SHIPADDRESSREAD output parameters. Save_Click trims all fields and sends them to
 * ONEX.SHIPADDRESSWRITE, stores the new ID from @NID for a new record and sets Params.Done, so a
 * caller holding the same IOParams sees the result. countryTinName is the fallback TIN caption
 * shared by ReadData and TIN_LostFocus.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Accounts
{
    public partial class NewEditShipMethod : Window
    {
        /// <summary>
        /// Read for ID, Name, Country, Account and People, and written with ID and Done by a
        /// successful save; it must be set before the window loads, since Window_Loaded reads it at
        /// once.
        /// </summary>
        public IOParams Params { get; set; }

        /// <summary>
        /// Starts from the global setting and is replaced in ReadData by the address country's
        /// caption, so a cleared caption falls back to the country actually shown.
        /// </summary>
        private string countryTinName = Settings.Global.CountryTINName;

        public NewEditShipMethod()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// The Name prefill only matters for new addresses, because ReadData overwrites ShipName
        /// when editing. ReadData runs before State.ReadData, so the home-country default State.ID
        /// and EntityName are already set when the picker loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Params.ID > 0)
                    Title = "Edit " + Title;
                else
                {
                    Title = "New " + Title;
                    ShipName.Text = Params.Name;
                }
                // For any country other than the global one, the free-text StateName box is shown
                // instead of the State picker; Save_Click still sends both values.
                if (Params.Country != Settings.Global.CountryId)
                {
                    StateName.Visibility = Visibility.Visible;
                    State.Visibility = Visibility.Collapsed;
                }
                ReadData();
                State.ReadData();
            }
            catch (Exception er)
            { this.Invalidate(); ExceptionMessage.ShowError(er, Title); }
            // Runs whether or not loading failed, because the catch above does not leave the
            // method.
            ShipName.Focus();
        }

        /// <summary>
        /// Uses one connection for both the country lookup and the address read, and always
        /// releases it through CloseConnection in finally. Errors are shown and the window
        /// invalidated rather than rethrown, so Window_Loaded still goes on to State.ReadData.
        /// </summary>
        public void ReadData()
        {
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                Country country = Dorleno.Country.GetCountry(Params.Country, connection, null);
                StateCaption.Text = country.StateType;
                Country.Text = country.Name;
                // Example: a country whose TINName is null or empty shows "TIN", while one with
                // TINName "VAT No" shows "VAT No".
                countryTinName = !string.IsNullOrEmpty(country.TINName) ? country.TINName : "TIN";
                TinName.Text = countryTinName;
                // Home-country addresses default to the global state; when editing, the stored
                // state read below overrides this default.
                if (country.ID == Settings.Global.CountryId)
                {
                    State.ID = Settings.Global.StateId;
                    State.EntityName = Settings.Global.StateName;
                }
                if (Params.ID > 0)
                {
                    // Every field comes back as an output parameter rather than a result set, so
                    // ExecuteNonQuery is enough. The declared sizes limit how much of each output
                    // value is returned.
                    SqlCommand command = new SqlCommand("EXEC ONEX.SHIPADDRESSREAD @ID, @NAME OUTPUT, @TINNAME OUTPUT, @TIN OUTPUT, @PAN OUTPUT, @SHIPMETHOD OUTPUT, @TRANSPORTER OUTPUT, @COMPANY OUTPUT, @ADDRESSA OUTPUT, @ADDRESSB OUTPUT, @CITY OUTPUT, @STATE OUTPUT, @STATENAME OUTPUT, @PIN OUTPUT, @PHONE OUTPUT, @MOBILE OUTPUT, @EMAIL OUTPUT, @SHIPMETHODNAME OUTPUT, @TRANSPORTERNAME OUTPUT; ", connection);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.Add("@NAME", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@TINNAME", SqlDbType.VarChar, 20).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@TIN", SqlDbType.VarChar, 20).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@PAN", SqlDbType.VarChar, 20).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@SHIPMETHOD", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@TRANSPORTER", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@COMPANY", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@ADDRESSA", SqlDbType.VarChar, 100).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@ADDRESSB", SqlDbType.VarChar, 100).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@CITY", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@STATE", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@STATENAME", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@PIN", SqlDbType.VarChar, 10).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@PHONE", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@MOBILE", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@EMAIL", SqlDbType.VarChar, 100).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@SHIPMETHODNAME", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    command.Parameters.Add("@TRANSPORTERNAME", SqlDbType.VarChar, 50).Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();

                    // Each output is cast directly, so a NULL output (DBNull) throws
                    // InvalidCastException. The catch below reports it, and the fields after that
                    // point stay as they were.
                    ShipName.Text = (string)command.Parameters["@NAME"].Value;
                    TinName.Text = (string)command.Parameters["@TINNAME"].Value;
                    Tin.Text = (string)command.Parameters["@TIN"].Value;
                    PAN.Text = (string)command.Parameters["@PAN"].Value;
                    ShippingMethod.ID = (int)command.Parameters["@SHIPMETHOD"].Value;
                    ShippingMethod.EntityName = (string)command.Parameters["@SHIPMETHODNAME"].Value;
                    Transporter.ID = (int)command.Parameters["@TRANSPORTER"].Value;
                    Transporter.EntityName = (string)command.Parameters["@TRANSPORTERNAME"].Value;
                    Company.Text = (string)command.Parameters["@COMPANY"].Value;
                    AddressA.Text = (string)command.Parameters["@ADDRESSA"].Value;
                    AddressB.Text = (string)command.Parameters["@ADDRESSB"].Value;
                    City.Text = (string)command.Parameters["@CITY"].Value;
                    State.ID = (int)command.Parameters["@STATE"].Value;
                    // The one @STATENAME value feeds both the picker's display name and the
                    // free-text box, so whichever of the two is visible shows the stored state.
                    State.EntityName = (string)command.Parameters["@STATENAME"].Value;
                    StateName.Text = (string)command.Parameters["@STATENAME"].Value;
                    Pin.Text = (string)command.Parameters["@PIN"].Value;
                    Phone.Text = (string)command.Parameters["@PHONE"].Value;
                    Mobile.Text = (string)command.Parameters["@MOBILE"].Value;
                    EMail.Text = (string)command.Parameters["@EMAIL"].Value;
                }
            }
            catch (Exception er)
            { this.Invalidate(); ExceptionMessage.ShowError(er, Title); }
            finally
            { ConnectionString.CloseConnection(connection); }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        { Close(); }

        /// <summary>
        /// A click on the TIN caption unlocks it, so this address can use its own caption;
        /// TIN_LostFocus locks it again.
        /// </summary>
        private void TIN_Change(object sender, MouseButtonEventArgs e)
        {
            TinName.IsReadOnly = false;
            TinName.Focus();
        }

        private void TIN_LostFocus(object sender, RoutedEventArgs e)
        {
            TinName.IsReadOnly = true;
            // Leaving the caption empty restores the address country's caption, so the later
            // empty-caption check only fails if no caption could be loaded.
            if (string.IsNullOrEmpty(TinName.Text)) TinName.Text = countryTinName;
        }

        /// <summary>
        /// Does nothing unless the window's IsValid check passes. Name and TIN caption are checked
        /// after trimming, so a value of only spaces counts as empty; the thrown DorlenoException
        /// is shown the same way as a database error. The window closes only when this call sets
        /// Params.Done, otherwise focus returns to the name for correction.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection connection = null;
                try
                {
                    string address = Utility.GetValidatedSQLText(ShipName.Text).Trim();
                    if (string.IsNullOrEmpty(address)) throw new DorlenoException("Name is empty !");
                    string tinname = Utility.GetValidatedSQLText(TinName.Text).Trim();
                    if (string.IsNullOrEmpty(tinname)) throw new DorlenoException("Tax Identification Number name is empty !");

                    connection = ConnectionString.GetConnection();
                    // @OPERATOR and @SESSION come from the global Settings rather than from this
                    // form; @NID is read back only for a new address.
                    SqlCommand command = new SqlCommand("EXEC ONEX.SHIPADDRESSWRITE @OPERATOR, @SESSION, @ACCOUNT, @PEOPLE, @ID, @NAME, @TINNAME, @TIN, @PAN, @SHIPMETHOD, @TRANSPORTER, @COMPANY, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @STATENAME, @COUNTRY, @PIN, @PHONE, @MOBILE, @EMAIL, @NID OUTPUT;", connection);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
                    command.Parameters.AddWithValue("@PEOPLE", Params.People);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@NAME", address);
                    command.Parameters.AddWithValue("@TINNAME", tinname);
                    command.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    command.Parameters.AddWithValue("@PAN", Utility.GetValidatedSQLText(PAN.Text).Trim());
                    command.Parameters.AddWithValue("@SHIPMETHOD", ShippingMethod.ID);
                    command.Parameters.AddWithValue("@TRANSPORTER", Transporter.ID);
                    command.Parameters.AddWithValue("@COMPANY", Utility.GetValidatedSQLText(Company.Text).Trim());
                    command.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(AddressA.Text).Trim());
                    command.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(AddressB.Text).Trim());
                    command.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                    // Both the picker's State.ID and the free-text StateName are sent, whichever
                    // of them is visible.
                    command.Parameters.AddWithValue("@STATE", State.ID);
                    command.Parameters.AddWithValue("@STATENAME", Utility.GetValidatedSQLText(StateName.Text).Trim());
                    // The country is taken from Params, not from the Country text box that
                    // ReadData filled.
                    command.Parameters.AddWithValue("@COUNTRY", Params.Country);
                    command.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());
                    command.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(Phone.Text).Trim());
                    command.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    command.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(EMail.Text).Trim());
                    command.Parameters.Add("@NID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // Edits keep their ID. For a new address, ID 0 becomes the @NID value, e.g.
                    // 57, which the caller can then use to find the new row.
                    if (Params.ID == 0)
                        Params.ID = (int)command.Parameters["@NID"].Value;
                    Params.Done = true;
                }
                catch (Exception er)
                { ExceptionMessage.ShowError(er, Title); }
                finally
                { ConnectionString.CloseConnection(connection); }
                // This is checked after finally, so the connection is already closed when the
                // window closes.
                if (Params.Done)
                    Close();
                else ShipName.Focus();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        { Close(); }
    }
}
