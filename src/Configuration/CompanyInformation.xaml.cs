/*
 * Loads the company details held in Settings into the form when the window opens and, on Save,
 * sends the edited values to the ONEX.SETTINGSWRITE procedure in one call together with
 * Settings.Operator, Settings.Session and Settings.Location. Every text field passes through
 * Utility.GetValidatedSQLText and is trimmed before it is sent, and the name and display name must
 * still be non-empty after that. The window closes only when the procedure call finishes without
 * an exception. On any failure the error is shown and focus returns to the Company box so the user
 * can correct it and retry.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;
namespace Dorleno.Configuration
{
    public partial class CompanyInformation : Window
    {
        public CompanyInformation()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Company.Text = Settings.Name;
                this.Ada.Text = Settings.AddressA;
                this.Adb.Text = Settings.AddressB;
                this.City.Text = Settings.City;
                // ID is assigned before ReadData is called, and Save_Click later sends this same
                // ID property as @STATE, so the state is saved as an ID, not as displayed text.
                this.State.ID = Settings.StateId;
                this.State.ReadData();
                // Country and the TIN come from Settings.Global rather than Settings. Country is
                // only displayed and is not part of the save, while the Tin box value is sent as
                // @TIN.
                this.Country.Text = Settings.Global.CountryName;
                this.Pin.Text = Settings.Pin;
                this.Phone.Text = Settings.Phone;
                this.Email.Text = Settings.EMail;
                this.Website.Text = Settings.Website;
                this.Tin.Text = Settings.Global.TIN;
                this.DisplayName.Text = Settings.DisplayCompanyName;
            }
            catch (Exception exception)
            {
                // If reading any setting throws, the window is passed to Invalidate before the
                // error is shown. Save_Click checks IsValid first and returns without saving when
                // it is false.
                this.Invalidate();
                ExceptionMessage.ShowError(exception, Title);
            }
            this.Company.Focus();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsValid())
            {
                // invalid data should not allow save
                return;
            }
            bool IsDone = false;
            SqlConnection Connection = null;
            try
            {
                // The emptiness checks run after validation and trimming, so a name of only spaces
                // becomes length 0 and throws "Name is empty !". That throw lands in the catch
                // below, which shows it, and the method then focuses Company instead of closing.
                string company = Utility.GetValidatedSQLText(this.Company.Text).Trim();
                if (company.Length == 0) throw new DorlenoException("Name is empty !");

                string displayName = Utility.GetValidatedSQLText(this.DisplayName.Text).Trim();
                if (displayName.Length == 0) throw new DorlenoException("Display Name is empty !");

                // All values are bound as named parameters rather than placed in the command text.
                // The connection opened here is handed to CloseConnection in finally whether or
                // not the call succeeds. It is still null there when a validation check threw
                // before this line.
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new("EXEC ONEX.SETTINGSWRITE @OPERATOR, @SESSION, @LOCATION, @NAME, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @PIN, @PHONE, @EMAIL, @WEBSITE, @TIN, @DISPLAY;", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Command.Parameters.AddWithValue("@NAME", company);
                Command.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(this.Ada.Text).Trim());
                Command.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(this.Adb.Text).Trim());
                Command.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(this.City.Text).Trim());
                Command.Parameters.AddWithValue("@STATE", this.State.ID);
                Command.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(this.Pin.Text).Trim());
                Command.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(this.Phone.Text).Trim());
                Command.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(this.Email.Text).Trim());
                Command.Parameters.AddWithValue("@WEBSITE", Utility.GetValidatedSQLText(this.Website.Text).Trim());
                Command.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(this.Tin.Text).Trim());
                Command.Parameters.AddWithValue("@DISPLAY", displayName);
                Command.ExecuteNonQuery();
                IsDone = true;
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (IsDone)
            {
                this.Close();
                return;
            }
            this.Company.Focus();
        }
    }
}
