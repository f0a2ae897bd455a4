/*
 * A WPF dialog that creates or edits one address record for an account or a customer or vendor.
 * The record holds a name, tax identifiers, registration flags, relation, shipping and transporter
 * picks, postal and contact details, and two licence fields. On load it labels the window as new
 * or edit and chooses free-text or list entry for the state. ReadData then loads the country
 * details and, for an existing ID, every field from the output parameters of ONEX.POSADDRESSREAD.
 * Save_Click validates the form, lets CheckTIN confirm a registration mismatch, writes every field
 * through ONEX.POSADDRESSWRITE and reports back through Params. Get_Address can fill the address
 * from a TIN lookup, and SaveName_Click renames only the linked account or people record.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.Accounts
{
    public partial class NewEditPOS : Window
    {
        /// <summary>
        /// Set by the caller before the window loads. ID 0 means a new record. People above 0
        /// switches the wording to customer or vendor. Country decides how the state is entered.
        /// Save_Click writes the new ID and Done back here so the caller can see the outcome.
        /// </summary>
        public IOParams Params { get; set; }

        /// <summary>
        /// Starts as the global TIN name. ReadData replaces it with the address country's TIN name,
        /// or "TIN" when that name is empty. TIN_LostFocus reuses it as the fallback label.
        /// </summary>
        private string CountryTinName = Settings.Global.CountryTINName;

        public NewEditPOS()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// If Params is unset, the first access throws inside the try, the window is invalidated
        /// and the error is shown. Focus still moves to POSName because that call sits outside the
        /// try.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Example: People = 3 gives "Update Customer or Vendor Name", and People = 0 gives
                // "Update Account Name".
                EntityName.Content = "Update " + (Params.People > 0 ? "Customer or Vendor" : "Account") + " Name";

                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                }
                else
                {
                    Title = "New " + Title;

                    // Only a new record is prefilled with the caller's name; an existing record
                    // gets its name from ReadData.
                    POSName.Text = Params.Name;
                }

                // Only for a country other than the global one is the free-text StateName shown
                // and the State list collapsed. For the global country the visibility is left as
                // it is.
                if (Params.Country != Settings.Global.CountryId)
                {
                    StateName.Visibility = Visibility.Visible;
                    State.Visibility = Visibility.Collapsed;
                }
               
                // ReadData runs first so that State.ID and EntityName are already set, from the
                // global default or the stored record, when State.ReadData is called.
                ReadData();

                State.ReadData();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            POSName.Focus();
        }

        /// <summary>
        /// Opens one connection for the country lookup and the record read. The finally block
        /// closes it on success and on failure, even if GetConnection itself threw and Connection
        /// is still null.
        /// </summary>
        public void ReadData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                Country Country = Country.GetCountry(Params.Country, Connection, null);

                StateCaption.Text = Country.StateType;
                this.Country.Text = Country.Name;

                // Example: a country whose TINName is empty or null gives CountryTinName = "TIN",
                // which also becomes the label.
                CountryTinName = (!string.IsNullOrEmpty(Country.TINName) ? Country.TINName : "TIN");
                TinName.Text = CountryTinName;

                // The global country presets State to the global state. For an existing record
                // that value is overwritten later by @STATE.
                if (Country.ID == Settings.Global.CountryId)
                {
                    this.State.ID = Settings.Global.StateId;
                    this.State.EntityName = Settings.Global.StateName;
                }

                // Only an existing record is read from the database; a new record keeps the
                // defaults set above.
                if (Params.ID > 0)
                {
                    SqlCommand Command = new SqlCommand("EXEC ONEX.POSADDRESSREAD @ID, @NAME OUTPUT, @TINNAME OUTPUT, @TIN OUTPUT, @PAN OUTPUT, " +
                       "@REGISTERED OUTPUT, @COMPOSIT OUTPUT, @RELATION OUTPUT, @SHIPMETHOD OUTPUT, @TRANSPORTER OUTPUT, " +
                       "@ADDRESSA OUTPUT, @ADDRESSB OUTPUT, @CITY OUTPUT, @STATE OUTPUT, @STATENAME OUTPUT, @PIN OUTPUT, @PHONE OUTPUT, @MOBILE OUTPUT, " +
                       "@EMAIL OUTPUT, @WEBSITE OUTPUT, @CONTACTNAME OUTPUT, @CONTACTJOB OUTPUT, @CONTACTPHONE OUTPUT, @LICENCEA OUTPUT, @LICENCEB OUTPUT, " +
                       "@SHIPMETHODNAME OUTPUT, @TRANSPORTERNAME OUTPUT, @RELATIONNAME OUTPUT; ", Connection);

                    Command.Parameters.AddWithValue("@ID", Params.ID);

                    // Each variable-length output parameter is given a size here because ADO.NET
                    // needs a non-zero Size for string output parameters.
                    Command.Parameters.Add("@NAME", SqlDbType.VarChar, 50);
                    Command.Parameters["@NAME"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@TINNAME", SqlDbType.VarChar, 20);
                    Command.Parameters["@TINNAME"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@TIN", SqlDbType.VarChar, 20);
                    Command.Parameters["@TIN"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@PAN", SqlDbType.VarChar, 20);
                    Command.Parameters["@PAN"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@REGISTERED", SqlDbType.Char, 1);
                    Command.Parameters["@REGISTERED"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@COMPOSIT", SqlDbType.Char, 1);
                    Command.Parameters["@COMPOSIT"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@RELATION", SqlDbType.Int);
                    Command.Parameters["@RELATION"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@SHIPMETHOD", SqlDbType.Int);
                    Command.Parameters["@SHIPMETHOD"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@TRANSPORTER", SqlDbType.Int);
                    Command.Parameters["@TRANSPORTER"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@ADDRESSA", SqlDbType.VarChar, 100);
                    Command.Parameters["@ADDRESSA"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@ADDRESSB", SqlDbType.VarChar, 100);
                    Command.Parameters["@ADDRESSB"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@CITY", SqlDbType.VarChar, 50);
                    Command.Parameters["@CITY"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@STATE", SqlDbType.Int);
                    Command.Parameters["@STATE"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@STATENAME", SqlDbType.VarChar, 50);
                    Command.Parameters["@STATENAME"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@PIN", SqlDbType.VarChar, 10);
                    Command.Parameters["@PIN"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@PHONE", SqlDbType.VarChar, 50);
                    Command.Parameters["@PHONE"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@MOBILE", SqlDbType.VarChar, 50);
                    Command.Parameters["@MOBILE"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@EMAIL", SqlDbType.VarChar, 100);
                    Command.Parameters["@EMAIL"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@WEBSITE", SqlDbType.VarChar, 100);
                    Command.Parameters["@WEBSITE"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@CONTACTNAME", SqlDbType.VarChar, 50);
                    Command.Parameters["@CONTACTNAME"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@CONTACTJOB", SqlDbType.VarChar, 50);
                    Command.Parameters["@CONTACTJOB"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@CONTACTPHONE", SqlDbType.VarChar, 50);
                    Command.Parameters["@CONTACTPHONE"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@LICENCEA", SqlDbType.VarChar, 50);
                    Command.Parameters["@LICENCEA"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@LICENCEB", SqlDbType.VarChar, 50);
                    Command.Parameters["@LICENCEB"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@SHIPMETHODNAME", SqlDbType.VarChar, 50);
                    Command.Parameters["@SHIPMETHODNAME"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@TRANSPORTERNAME", SqlDbType.VarChar, 50);
                    Command.Parameters["@TRANSPORTERNAME"].Direction = ParameterDirection.Output;

                    Command.Parameters.Add("@RELATIONNAME", SqlDbType.VarChar, 100);
                    Command.Parameters["@RELATIONNAME"].Direction = ParameterDirection.Output;

                    // ExecuteNonQuery fills every output parameter. The casts below expect
                    // non-null values: a NULL comes back as DBNull, the cast throws, and the catch
                    // shows the error and invalidates the window.
                    Command.ExecuteNonQuery();

                    POSName.Text = (string)Command.Parameters["@NAME"].Value;

                    // The label stored with the record overrides the country's default label set
                    // above.
                    TinName.Text = (string)Command.Parameters["@TINNAME"].Value;
                    Tin.Text = (string)Command.Parameters["@TIN"].Value;
                    PAN.Text = (string)Command.Parameters["@PAN"].Value;

                    // If COMPOSIT is "Y", only Composit is checked even when REGISTERED is also
                    // "Y". If both are "N", neither box is checked here, and the controls keep
                    // whatever state they already had.
                    if ((string)Command.Parameters["@COMPOSIT"].Value == "Y")
                    {
                        Composit.IsChecked = true;
                    }
                    else if ((string)Command.Parameters["@REGISTERED"].Value == "Y")
                    {
                        Registered.IsChecked = true;
                    }

                    Relation.ID = (int)Command.Parameters["@RELATION"].Value;
                    Relation.EntityName = (string)Command.Parameters["@RELATIONNAME"].Value;

                    ShippingMethod.ID = (int)Command.Parameters["@SHIPMETHOD"].Value;
                    ShippingMethod.EntityName = (string)Command.Parameters["@SHIPMETHODNAME"].Value;

                    Transporter.ID = (int)Command.Parameters["@TRANSPORTER"].Value;
                    Transporter.EntityName = (string)Command.Parameters["@TRANSPORTERNAME"].Value;

                    AddressA.Text = (string)Command.Parameters["@ADDRESSA"].Value;
                    AddressB.Text = (string)Command.Parameters["@ADDRESSB"].Value;
                    City.Text = (string)Command.Parameters["@CITY"].Value;

                    // The stored state goes both to the list picker and to the free-text box, so
                    // whichever one is visible shows it.
                    State.ID = (int)Command.Parameters["@STATE"].Value;
                    State.EntityName = (string)Command.Parameters["@STATENAME"].Value;

                    StateName.Text = (string)Command.Parameters["@STATENAME"].Value;
                    Pin.Text = (string)Command.Parameters["@PIN"].Value;

                    Phone.Text = (string)Command.Parameters["@PHONE"].Value;
                    Mobile.Text = (string)Command.Parameters["@MOBILE"].Value;
                    EMail.Text = (string)Command.Parameters["@EMAIL"].Value;
                    Website.Text = (string)Command.Parameters["@WEBSITE"].Value;

                    ContactName.Text = (string)Command.Parameters["@CONTACTNAME"].Value;
                    ContactJob.Text = (string)Command.Parameters["@CONTACTJOB"].Value;
                    ContactPhone.Text = (string)Command.Parameters["@CONTACTPHONE"].Value;

                    LicenceA.Text = (string)Command.Parameters["@LICENCEA"].Value;
                    LicenceB.Text = (string)Command.Parameters["@LICENCEB"].Value;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The TIN label is edited in place. This handler unlocks it and focuses it, and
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

            // A label left blank falls back to the address country's TIN name, so Save_Click's
            // empty-name check rarely trips for this field.
            if (string.IsNullOrEmpty(TinName.Text))
            {
                TinName.Text = CountryTinName;
            }
        }

        /// <summary>
        /// Checks run in this order: form validation, then CheckTIN (which may prompt the user),
        /// then the empty-name checks inside the try. A database error is shown and leaves the
        /// dialog open with focus on POSName.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && CheckTIN())
            {
                SqlConnection Connection = null;

                try
                {
                    // Each text field passes through GetValidatedSQLText and then Trim. A name
                    // made only of spaces becomes empty and is rejected on the next line.
                    string Name = Utility.GetValidatedSQLText(POSName.Text).Trim();

                    if (string.IsNullOrEmpty(Name)) throw new DorlenoException("Name is empty !");

                    // The local variable shadows the control of the same name, so the control is
                    // reached through this.TinName.
                    string TinName = Utility.GetValidatedSQLText(this.TinName.Text).Trim();

                    if (string.IsNullOrEmpty(TinName)) throw new DorlenoException("Tax Identification Number name is empty !");

                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("EXEC ONEX.POSADDRESSWRITE @OPERATOR, @SESSION, @ACCOUNT, @PEOPLE, " +
                    "@ID, @NAME, @TINNAME, @TIN, @PAN, @REGISTERED, @COMPOSIT, @RELATION, @SHIPMETHOD, @TRANSPORTER, " +
                    "@ADDRESSA, @ADDRESSB, @CITY, @STATE, @STATENAME, @PIN, " +
                    "@PHONE, @MOBILE, @EMAIL, @WEBSITE, @CONTACTNAME, @CONTACTJOB, @CONTACTPHONE, @LICENCEA, @LICENCEB, @NID OUTPUT;", Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
                    Command.Parameters.AddWithValue("@PEOPLE", Params.People);
                    Command.Parameters.AddWithValue("@ID", Params.ID);
                    Command.Parameters.AddWithValue("@NAME", Name);
                    Command.Parameters.AddWithValue("@TINNAME", TinName);
                    Command.Parameters.AddWithValue("@TIN", Utility.GetValidatedSQLText(Tin.Text).Trim());
                    Command.Parameters.AddWithValue("@PAN", Utility.GetValidatedSQLText(PAN.Text).Trim());
                    // REGISTERED comes from the Unregistered box, not the Registered one. Example:
                    // Composit checked and Unregistered unchecked sends REGISTERED "Y" and
                    // COMPOSIT "Y", which ReadData shows as Composit only.
                    Command.Parameters.AddWithValue("@REGISTERED", Unregistered.IsChecked == true ? "N" : "Y");
                    Command.Parameters.AddWithValue("@COMPOSIT", Composit.IsChecked == true ? "Y" : "N");

                    Command.Parameters.AddWithValue("@RELATION", Relation.ID);
                    Command.Parameters.AddWithValue("@SHIPMETHOD", ShippingMethod.ID);
                    Command.Parameters.AddWithValue("@TRANSPORTER", Transporter.ID);

                    Command.Parameters.AddWithValue("@ADDRESSA", Utility.GetValidatedSQLText(AddressA.Text).Trim());
                    Command.Parameters.AddWithValue("@ADDRESSB", Utility.GetValidatedSQLText(AddressB.Text).Trim());
                    Command.Parameters.AddWithValue("@CITY", Utility.GetValidatedSQLText(City.Text).Trim());
                    // Both the picked state ID and the free-text state name are sent, whichever
                    // entry mode is visible.
                    Command.Parameters.AddWithValue("@STATE", State.ID);
                    Command.Parameters.AddWithValue("@STATENAME", Utility.GetValidatedSQLText(StateName.Text).Trim());
                    Command.Parameters.AddWithValue("@PIN", Utility.GetValidatedSQLText(Pin.Text).Trim());

                    Command.Parameters.AddWithValue("@PHONE", Utility.GetValidatedSQLText(Phone.Text).Trim());
                    Command.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                    Command.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(EMail.Text).Trim());
                    Command.Parameters.AddWithValue("@WEBSITE", Utility.GetValidatedSQLText(Website.Text).Trim());

                    Command.Parameters.AddWithValue("@CONTACTNAME", Utility.GetValidatedSQLText(ContactName.Text).Trim());
                    Command.Parameters.AddWithValue("@CONTACTJOB", Utility.GetValidatedSQLText(ContactJob.Text).Trim());
                    Command.Parameters.AddWithValue("@CONTACTPHONE", Utility.GetValidatedSQLText(ContactPhone.Text).Trim());

                    Command.Parameters.AddWithValue("@LICENCEA", Utility.GetValidatedSQLText(LicenceA.Text).Trim());
                    Command.Parameters.AddWithValue("@LICENCEB", Utility.GetValidatedSQLText(LicenceB.Text).Trim());

                    // @NID returns the record's ID from the procedure.
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Command.ExecuteNonQuery();

                    // Only a new record takes the returned ID, so a later save from the same
                    // Params edits that record instead of inserting again.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)Command.Parameters["@NID"].Value;
                    }

                    // Reached only when the write succeeds; an exception skips it, and the check
                    // below then keeps the window open.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (Params.Done) Close(); else POSName.Focus();
            }
        }

        /// <summary>
        /// Returns false only when the TIN and the registration choice disagree and the user
        /// declines to continue. Example: an empty TIN, Unregistered unchecked and the label "TIN"
        /// give "Registered dealer but TIN is empty !". A null IsChecked matches neither == false
        /// nor == true, so it raises no message.
        /// </summary>
        private bool CheckTIN()
        {
            string Failure = "";

            if (string.IsNullOrEmpty(Tin.Text))
            {
                if (Unregistered.IsChecked == false) // Registered - No TIN
                    Failure = "Registered dealer but " + (!string.IsNullOrEmpty(TinName.Text) ? TinName.Text : "TIN") + " is empty !";
            }
            else
            {
                if (Unregistered.IsChecked == true) // Unregistered - TIN provided
                    Failure = "Unregistered dealer but " + (!string.IsNullOrEmpty(TinName.Text) ? TinName.Text : "TIN") + " is not empty !";
            }

            if (!string.IsNullOrEmpty(Failure))
            {
                // No is the default button, so pressing Enter cancels the save.
                if (MessageBox.Show(Failure + "\nContinue saving ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Disables the whole window while the wait indicator runs. StopWait reverses this in the
        /// opposite order, and GetAddressAsync calls it from finally so the window is re-enabled
        /// after an error too.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Wait.StopWait();
            IsEnabled = true;
        }

        /// <summary>
        /// Looks up the address for the entered TIN and overwrites the name, address lines, city,
        /// PIN and state. A null result changes nothing. The method returns true in every path,
        /// including after a shown error.
        /// </summary>
        private async Task<bool> GetAddressAsync()
        {
            StartWait();

            try
            {
                if (!string.IsNullOrEmpty(Tin.Text))
                {
                    ClientAddress Client = await GSTNClient.GetAddressAsync(Tin.Text);

                    if (Client != null)
                    {
                        POSName.Text = Client.Name;

                        AddressA.Text = Client.ADA;
                        AddressB.Text = Client.ADB;
                        City.Text = Client.City;
                        Pin.Text = Client.PIN;
                        // Only the state ID is set; State.ReadData is then called to refresh the
                        // picker for that ID.
                        State.ID = Client.StateId;
                        State.ReadData();
                    }
                }
                else
                {
                    // The message uses the global TIN name, not the address country's label.
                    throw new DorlenoException("Please provide\na valid " + Settings.Global.TINName + " !");
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                StopWait();
            }

            return true;
        }

        private void Get_Address(object sender, RoutedEventArgs e)
        {
            // Starts the lookup without awaiting it. GetAddressAsync catches its own errors inside
            // the try and re-enables the window in finally.
            _ = GetAddressAsync();
        }

        /// <summary>
        /// Renames only the linked account or people record, apart from the address save. Nothing
        /// is written when Account and People are both 0, and focus returns to POSName in every
        /// case.
        /// </summary>
        private void SaveName_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (Params.Account > 0 || Params.People > 0)
                {
                    bool Done = false;
                    SqlConnection Connection = null;

                    try
                    {
                        string Name = Utility.GetValidatedSQLText(POSName.Text).Trim();

                        if (string.IsNullOrEmpty(Name)) throw new DorlenoException("Name is empty !");

                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("EXEC ONEX.UPDATEACNAME @OPERATOR, @SESSION, @ACCOUNT, @PEOPLE, @NAME; ", Connection);

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
                        Command.Parameters.AddWithValue("@PEOPLE", Params.People);
                        Command.Parameters.AddWithValue("@NAME", Name);
                        Command.ExecuteNonQuery();

                        Done = true;
                    }
                    catch (Exception ex)
                    {
                        Done = false;
                        ExceptionMessage.ShowError(ex, Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }

                    // The confirmation appears only when the update ran without an exception.
                    if (Done) AlertBox.MessageBoxEx("Name updated.", "Update", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            POSName.Focus();
        }
    }
}
