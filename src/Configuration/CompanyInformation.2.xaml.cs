/*
 * Edits the company profile held in Settings. On load, the fields are filled from Settings and
 * Settings.Global. Save_Click trims each text field, rejects an empty company or display name, and
 * writes everything in one ONEX.SETTINGSWRITE call tagged with the current operator, session and
 * location. The window closes only after that call succeeds; any failure is shown with the window
 * title, and focus returns to the company field.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{
    public partial class CompanyInformation : Window
    {
        public CompanyInformation()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Company.Text = Settings.Name;
                Ada.Text = Settings.AddressA;
                Adb.Text = Settings.AddressB;
                City.Text = Settings.City;
                State.ID = Settings.StateId;
                // ReadData runs after ID is assigned, so it works from the stored state id.
                State.ReadData();
                // Country and TIN come from Settings.Global. Country is shown here but is not
                // among the values Save_Click sends.
                Country.Text = Settings.Global.CountryName;
                Pin.Text = Settings.Pin;
                Phone.Text = Settings.Phone;
                Email.Text = Settings.EMail;
                Website.Text = Settings.Website;
                Tin.Text = Settings.Global.TIN;
                DisplayName.Text = Settings.DisplayCompanyName;
            }
            catch (System.Exception exception)
            {
                // If reading a setting throws, the fields after it are not filled. The window is
                // invalidated and the error shown, but focus still moves to Company below.
                this.Invalidate();
                ExceptionMessage.ShowError(exception, Title);
            }

            Company.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The whole save, including the connection, is skipped unless IsValid returns true.
            if (this.IsValid())
            {
                bool success = false;
                SqlConnection Connection = null;

                try
                {
                    // The name is checked after trimming, so a value of only spaces, e.g. "   ",
                    // becomes "" and is rejected. The exception lands in the catch below and
                    // leaves success false.
                    string name = Utility.GetValidatedSQLText(Company.Text).Trim();

                    if (string.IsNullOrEmpty(name))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    string displayName = Utility.GetValidatedSQLText(DisplayName.Text).Trim();

                    if (string.IsNullOrEmpty(displayName))
                    {
                        throw new DorlenoException("Display Name is empty !");
                    }

                    // Connection stays null if either name check throws, and CloseConnection in
                    // finally is still called with it.
                    Connection = ConnectionString.GetConnection();

                    // Values are bound by parameter name, so the order of the AddWithValue calls
                    // need not match this EXEC text. The text alone decides which procedure
                    // argument each value fills.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.SETTINGSWRITE @OPERATOR, @SESSION, @LOCATION, @NAME, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @PIN, @PHONE, @EMAIL, @WEBSITE, @TIN, @DISPLAY;", Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Command.Parameters.AddWithValue("@NAME", name);
                    Command.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(Ada.Text).Trim());
                    Command.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(Adb.Text).Trim());
                    Command.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                    Command.Parameters.AddWithValue("@STATE", State.ID);
                    Command.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());
                    Command.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(Phone.Text).Trim());
                    Command.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(Email.Text).Trim());
                    Command.Parameters.AddWithValue("@WEBSITE", Utility.GetValidatedSQLText(Website.Text).Trim());
                    Command.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    Command.Parameters.AddWithValue("@DISPLAY", displayName);
                    Command.ExecuteNonQuery();

                    success = true;
                }
                catch (System.Exception exception)
                {
                    ExceptionMessage.ShowError(exception, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                // Closing only on success keeps the entered values on screen after a failure, with
                // focus back on the company name.
                if (success)
                {
                    Close();
                }
                else
                {
                    Company.Focus();
                }
            }
        }
    }
}
