/*
 * Dialog for choosing or entering the customer of a GenBox document, in both normal and POS
 * layouts. On load it copies phone, name, person, account, consultant and card from GenBox into
 * its own pickers. Each later pick writes back into GenBox and then refreshes the dialog from it.
 * The free-text name and mobile panel can be edited only while neither a person nor a card is
 * chosen. Search and Add query the database by mobile number or create a new person. When either
 * one sets People.ID, the result is sent through SetPeople just like a manual pick.
 */
using System;
using System.Data;
using System.Windows;

namespace Dorleno.Documents
{
    public partial class CustomerData : Window
    {
        /// <summary>
        /// The document being edited. It must be set before the window loads, since Window_Loaded
        /// reads from it at once.
        /// </summary>
        public GenBox GenBox;
        /// <summary>
        /// Stays false while Window_Loaded copies values into the pickers. The Selected handlers
        /// act only on picks made after loading, so the initial copy is not pushed back into
        /// GenBox.
        /// </summary>
        private bool Started;

        public CustomerData()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);

            // POS mode uses a larger font and pins the window 12 units from the top-left corner
            // instead of using the default startup placement.
            if (Settings.IsPOS)
            {
                FontSize = Settings.POSFontSize;
                WindowStartupLocation = WindowStartupLocation.Manual;
                Top = 12;
                Left = 12;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.IsPOS)
            {
                Caption.FontSize = 20;
                User.Width = 40;
                User.Height = 40;
            }

            // An exception while copying from GenBox is shown to the user. Focus and Started are
            // still set afterwards, so the dialog stays usable.
            try
            {
                Mobile.Text = GenBox.AddressPanel.Phone.Text;
                CustomerName.Text = GenBox.CustomerName.Text;

                if (GenBox.People.ID > 0)
                {
                    People.ID = GenBox.People.ID;
                    People.EntityName = GenBox.People.EntityName;
                }

                // The People picker's account is filled in only when GenBox's entity account is a
                // subaccount.
                if (GenBox.EntityObjects.Account.Subaccount)
                {
                    People.Account = GenBox.EntityObjects.Account.ID;
                    People.AccountName = GenBox.EntityObjects.Account.Name;
                }

                if (GenBox.Consultant.ID > 0)
                {
                    Consultant.ID = GenBox.Consultant.ID;
                    Consultant.EntityName = GenBox.Consultant.EntityName;
                }

                if (GenBox.Card.ID > 0)
                {
                    Card.ID = GenBox.Card.ID;
                    Card.EntityName = GenBox.Card.EntityName;
                }

                CustomerPanelSet();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            Mobile.Focus();

            Started = true;
        }

        /// <summary>
        /// Typed name and mobile are written back only for a walk-in customer. When a person or
        /// card is chosen, the panel is disabled and its text came from GenBox.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (People.ID == 0 && Card.ID == 0)
            {
                GenBox.CustomerName.Text = CustomerName.Text;
                GenBox.AddressPanel.Phone.Text = Mobile.Text;
            }

            this.Close();
        }

        /// <summary>
        /// The panel is enabled only when both People.ID and Card.ID are 0.
        /// </summary>
        private void CustomerPanelSet()
        {
            if (People.ID == 0 && Card.ID == 0)
            {
                CustomerPanel.IsEnabled = true;
            }
            else
            {
                CustomerPanel.IsEnabled = false;
            }
        }

        private void People_Selected(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetPeople();
            }
        }

        /// <summary>
        /// Pushes the picked person into GenBox, reloads its data and runs GenBox.PeopleSelected.
        /// It then copies GenBox's phone back into Mobile, so the box shows the chosen person's
        /// number. Search and Add also reach this path.
        /// </summary>
        private void SetPeople()
        {
            try
            {
                GenBox.People.ID = People.ID;
                GenBox.People.ReadData();
                GenBox.PeopleSelected();
                Mobile.Text = GenBox.AddressPanel.Phone.Text;
                CustomerPanelSet();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        /// <summary>
        /// A card pick is written to GenBox first, and GenBox.CardSelected may change
        /// GenBox.People. The People picker is then matched to GenBox: set when a person is
        /// present, otherwise reset.
        /// </summary>
        private void Card_Selected(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                try
                {
                    GenBox.Card.ID = Card.ID;
                    GenBox.Card.ReadData();
                    GenBox.CardSelected();

                    if (GenBox.People.ID > 0)
                    {
                        People.ID = GenBox.People.ID;
                        People.EntityName = GenBox.People.EntityName;
                    }
                    else
                    {
                        People.ResetData();
                    }

                    CustomerPanelSet();
                    Mobile.Text = GenBox.AddressPanel.Phone.Text;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        /// <summary>
        /// Consultant only updates GenBox. It does not affect the customer panel or the phone.
        /// </summary>
        private void Consultant_Selected(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                try
                {
                    GenBox.Consultant.ID = Consultant.ID;
                    GenBox.Consultant.ReadData();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        /// <summary>
        /// A blank or whitespace-only mobile does nothing. Searching is refused while a person or
        /// card is already chosen. GetPeople reports its own errors, so success is judged by
        /// People.ID afterwards.
        /// </summary>
        private void Search_click(object sender, RoutedEventArgs e)
        {
            string phone = Mobile.Text.Trim();

            if (!string.IsNullOrEmpty(phone))
            {
                if (People.ID > 0 || Card.ID > 0)
                {
                    AlertBox.MessageBoxEx("Can not search !\nCustomer or Customer Card is already selected.", "Search", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    GetPeople(phone);

                    if (People.ID > 0)
                    {
                        SetPeople();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up people whose address mobile matches Phone, using a parameterized query. Exactly
        /// one match fills the People picker, none shows a warning and several raise a
        /// DorlenoException. All exceptions are caught here and shown, so the caller never sees
        /// them.
        /// </summary>
        public void GetPeople(string Phone)
        {
            Microsoft.Data.SqlClient.SqlConnection con = null;

            try
            {
                con = ConnectionString.GetConnection();

                var cmd = new Microsoft.Data.SqlClient.SqlCommand("SELECT P.ID, P.NAME FROM ONEX.PEOPLE AS P INNER JOIN ONEX.POSADDRESS AS A ON P.POSADDRESS = A.ID " +
                    "WHERE A.MOBILE = @MOBILE;", con);
                cmd.Parameters.AddWithValue("@MOBILE", Phone);

                var MyData = new DataSet();
                var DA = new Microsoft.Data.SqlClient.SqlDataAdapter(cmd);
                DA.Fill(MyData, "T");

                ConnectionString.CloseConnection(con);

                DataTable dt = MyData.Tables["T"];

                // Two or more matches are treated as an error rather than guessing one, and
                // nothing is selected.
                if (dt.Rows.Count > 1)
                {
                    throw new DorlenoException("More than one customer have this mobile number !");
                }
                else if (dt.Rows.Count == 1)
                {
                    People.ID = (int)dt.Rows[0]["ID"];
                    People.EntityName = (string)dt.Rows[0]["NAME"];
                }
                else
                {
                    AlertBox.MessageBoxEx("No customer with this mobile number exists !\n\nTo create one, enter the name of the customer and\nclick on the + button next to it.", "Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }
        }

        /// <summary>
        /// Both the trimmed mobile and the trimmed name must be non-empty. As with search, adding
        /// is refused when a person or card is already chosen.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string phone = Mobile.Text.Trim();
            string name = CustomerName.Text.Trim();

            if (!string.IsNullOrEmpty(phone) && !string.IsNullOrEmpty(name))
            {
                if (People.ID > 0 || Card.ID > 0)
                {
                    AlertBox.MessageBoxEx("Can not add !\nCustomer or Customer Card is already selected.", "Search", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    AddCustomer(phone, name);

                    if (People.ID > 0)
                    {
                        SetPeople();
                    }
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Mobile Number or Name is empty !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AddCustomer(string Phone, string PeopleName)
        {
            Microsoft.Data.SqlClient.SqlConnection con = null;

            try
            {
                PeopleName = Utility.GetValidatedSQLText(PeopleName);
                Phone = Utility.GetValidatedSQLText(Phone);

                con = ConnectionString.GetConnection();

                var cmd = new Microsoft.Data.SqlClient.SqlCommand("EXEC ONEX.NEWPEOPLE @OPERATOR, @SESSION, @NAME, @MOBILE, @TINNAME, @STATE, @COUNTRY, @DUP, @NID OUTPUT; ", con);

                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@NAME", PeopleName);
                cmd.Parameters.AddWithValue("@MOBILE", Phone);
                cmd.Parameters.AddWithValue("@TINNAME", "TIN");
                cmd.Parameters.AddWithValue("@STATE", Settings.Global.StateId);
                cmd.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                // Settings.Customer is sent as the single character "Y" or "N".
                cmd.Parameters.AddWithValue("@DUP", Settings.Customer? "Y": "N");
                cmd.Parameters.Add("@NID", SqlDbType.Int);
                cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();

                // If the output is DBNull the cast throws, the error is shown and People.ID stays
                // 0.
                People.ID = (int)cmd.Parameters["@NID"].Value;
                People.EntityName = PeopleName;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);

                // Add_Click calls this only when People.ID is 0, so a positive ID here means the
                // procedure returned a new one. The success message is then shown after the
                // connection is closed.
                if (People.ID > 0)
                {
                    AlertBox.MessageBoxEx("Customer added !", "Add Customer", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Fills Mobile from a whole-number NumPad dialog owned by this window. The amount is cast
        /// to long, so it prints without a decimal part. Cancelling leaves Mobile unchanged.
        /// </summary>
        private void Mobile_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var nump = new NumPad();

                nump.Decimals = 0;
                nump.Caption = "Mobile Number";
                nump.Amount = 0;
                nump.Owner = this;
                nump.ShowDialog();

                if (!nump.IsCancelled)
                {
                    Mobile.Text = ((long)nump.Amount).ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
    }
}
