/*
 * Lets the operator link a customer, consultant or customer card to a GenBox document, or find or
 * create a customer by mobile number. Loading copies the document's phone, name and linked
 * entities into the form; each selection handler then writes the choice back to GenBox, reloads it
 * and mirrors the result in the form. Search and add both refuse to run once a customer or card is
 * linked, and on success they finish through SetPeople. The free-text name box is editable only
 * while neither customer nor card is linked, and OK copies it and the mobile number back only in
 * that case.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Documents
{
    public partial class CustomerData : Window
    {
        public GenBox GenBox;
        /// <summary>
        /// False while Window_Loaded fills the boxes from GenBox; the selection handlers do nothing
        /// until it is set, so events raised during loading are ignored.
        /// </summary>
        bool Started;

        public CustomerData()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
            // In point-of-sale mode the window uses the POS font size and opens at a fixed spot
            // near the top-left corner.
            if (Settings.IsPOS)
            {
                this.FontSize = (double)Settings.POSFontSize;
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Top = 12;
                this.Left = 12;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.IsPOS)
            {
                this.Caption.FontSize = 20;
                this.User.Width = 40;
                this.User.Height = 40;
            }
            try
            {
                this.Mobile.Text = this.GenBox.AddressPanel.Phone.Text;
                this.CustomerName.Text = this.GenBox.CustomerName.Text;

                // Only IDs above 0 count as linked; 0 leaves the box empty.
                if (this.GenBox.People.ID > 0)
                {
                    this.People.ID = this.GenBox.People.ID;
                    this.People.EntityName = this.GenBox.People.EntityName;
                }

                // When the document's account is a subaccount, the customer box is given that
                // account's ID and name.
                if (this.GenBox.EntityObjects.Account.Subaccount)
                {
                    this.People.Account = this.GenBox.EntityObjects.Account.ID;
                    this.People.AccountName = this.GenBox.EntityObjects.Account.Name;
                }

                if (this.GenBox.Consultant.ID > 0)
                {
                    this.Consultant.ID = this.GenBox.Consultant.ID;
                    this.Consultant.EntityName = this.GenBox.Consultant.EntityName;
                }

                if (this.GenBox.Card.ID > 0)
                {
                    this.Card.ID = this.GenBox.Card.ID;
                    this.Card.EntityName = this.GenBox.Card.EntityName;
                }

                // Runs after all boxes are filled, because it reads People.ID and Card.ID.
                CustomerPanelSet();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Focus and Started are set even when copying failed, so the window stays usable.
            this.Mobile.Focus();
            this.Started = true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // When a customer or card is linked, GenBox already holds its data from the selection
            // handlers, so the typed name and mobile are not copied over it.
            if (this.People.ID == 0 && this.Card.ID == 0)
            {
                this.GenBox.CustomerName.Text = this.CustomerName.Text;
                this.GenBox.AddressPanel.Phone.Text = this.Mobile.Text;
            }
            Close();
        }
        #region PEOPLE
        /// <summary>
        /// With People.ID 0 and Card.ID 0 the name panel is enabled; linking any customer or card
        /// disables it.
        /// </summary>
        private void CustomerPanelSet()
        {
            if (this.People.ID == 0 && this.Card.ID == 0)
            {
                this.CustomerPanel.IsEnabled = true;
            }
            else
            {
                this.CustomerPanel.IsEnabled = false;
            }
        }
        private void People_Selected(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                SetPeople();
            }
        }

        private void SetPeople()
        {
            try
            {
                // Order matters: the ID is set first, ReadData loads that customer, PeopleSelected
                // applies it to the document, and only then is the mobile box refreshed from the
                // document's phone.
                this.GenBox.People.ID = this.People.ID;
                this.GenBox.People.ReadData();
                this.GenBox.PeopleSelected();
                this.Mobile.Text = this.GenBox.AddressPanel.Phone.Text;
                CustomerPanelSet();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }
        #endregion

        #region CARD
        private void Card_Selected(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                try
                {
                    // Same order as SetPeople; afterwards the customer box mirrors whichever
                    // customer GenBox holds once the card is applied, or is cleared when it holds
                    // none.
                    this.GenBox.Card.ID = this.Card.ID;
                    this.GenBox.Card.ReadData();
                    this.GenBox.CardSelected();

                    if (this.GenBox.People.ID > 0)
                    {
                        this.People.ID = this.GenBox.People.ID;
                        this.People.EntityName = this.GenBox.People.EntityName;
                    }
                    else
                    {
                        this.People.ResetData();
                    }
                    CustomerPanelSet();
                    this.Mobile.Text = this.GenBox.AddressPanel.Phone.Text;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        #endregion

        #region CONSULTANT
        private void Consultant_Selected(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                try
                {
                    // A consultant does not affect the name panel or the mobile box, so only
                    // GenBox is updated.
                    this.GenBox.Consultant.ID = this.Consultant.ID;
                    this.GenBox.Consultant.ReadData();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }

        #endregion

        private void Search_click(object sender, RoutedEventArgs e)
        {
            // Surrounding spaces are trimmed; a blank box does nothing and shows no message.
            string Phone = this.Mobile.Text.Trim();
            if (string.IsNullOrEmpty(Phone) == false)
            {
                // Search is blocked once a customer or card is linked, so a lookup never replaces
                // an existing link.
                if (this.People.ID > 0 || this.Card.ID > 0)
                {
                    AlertBox.MessageBoxEx("Can not search !\nCustomer or Customer Card is already selected.", "Search", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                GetPeople(Phone);
                // GetPeople sets People.ID only on a single match, so SetPeople runs only then.
                if (this.People.ID > 0)
                {
                    SetPeople();
                }
            }
        }

        /// <summary>
        /// Looks up customers whose POS address has exactly this mobile number, sent as a
        /// parameter. Two or more matches raise an error that is caught and shown, one match fills
        /// the customer box, and none shows a hint to add the customer instead.
        /// </summary>
        public void GetPeople(string Phone)
        {
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand
                    ("SELECT P.ID, P.NAME " + 
                     "FROM ONEX.PEOPLE AS P " +
                     "INNER JOIN ONEX.POSADDRESS AS A ON P.POSADDRESS = A.ID " +
                     "WHERE A.MOBILE = @MOBILE;", 
                    Connection);
                Command.Parameters.AddWithValue("@MOBILE", Phone);

                DataSet Data = new DataSet();
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                Adapter.Fill(Data, "T");
                // The connection is released as soon as the data is read; the finally block calls
                // CloseConnection again to cover the error path.
                ConnectionString.CloseConnection(Connection);

                DataTable Table = Data.Tables["T"];
                if (Table.Rows.Count > 1)
                {
                    throw new DorlenoException("More than one customer have this mobile number !");
                }
                else if (Table.Rows.Count == 1)
                {
                    // The casts expect ID as an int column and NAME as a non-null string.
                    this.People.ID = (int)Table.Rows[0]["ID"];
                    this.People.EntityName = (string)Table.Rows[0]["NAME"];
                }
                else
                {
                    AlertBox.MessageBoxEx("No customer with this mobile number exists !\n\nTo create one, enter the name of the customer and\nclick on the + button next to it.", "Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Mobile and name must both be non-blank after trimming; that check comes before the link
        /// check, so an empty form gets the empty-field message.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string Phone = this.Mobile.Text.Trim();
            string Name = this.CustomerName.Text.Trim();
            
            if (string.IsNullOrEmpty(Phone) == false && string.IsNullOrEmpty(Name) == false)
            {
                if (this.People.ID > 0 || this.Card.ID > 0)
                {
                    AlertBox.MessageBoxEx("Can not add !\nCustomer or Customer Card is already selected.", "Search", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                AddCustomer(Phone, Name);
                if (this.People.ID > 0)
                {
                    SetPeople();
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Mobile Number or Name is empty !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AddCustomer(string Phone, string PeopleName)
        {
            SqlConnection Connection = null;
            try
            {
                // Both texts pass through Utility.GetValidatedSQLText before being sent.
                PeopleName = Utility.GetValidatedSQLText(PeopleName);
                Phone = Utility.GetValidatedSQLText(Phone);

                Connection = ConnectionString.GetConnection();
                // The procedure returns the new customer's ID in @NID, which is declared as an
                // output parameter before the call.
                SqlCommand Command = new SqlCommand("EXEC ONEX.NEWPEOPLE @OPERATOR, @SESSION, @NAME, @MOBILE, @TINNAME, @STATE, @COUNTRY, @DUP, @NID OUTPUT; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@NAME", PeopleName);
                Command.Parameters.AddWithValue("@MOBILE", Phone);
                Command.Parameters.AddWithValue("@TINNAME", "TIN");
                Command.Parameters.AddWithValue("@STATE", Settings.Global.StateId);
                Command.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
                // Settings.Customer is sent as a "Y" or "N" flag.
                Command.Parameters.AddWithValue("@DUP", Settings.Customer ? "Y": "N");
                Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();

                this.People.ID = (int)Command.Parameters["@NID"].Value;
                this.People.EntityName = PeopleName;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // Add_Click only calls this while People.ID is 0, so a positive ID here means the
                // output ID was stored.
                if (this.People.ID > 0)
                {
                    AlertBox.MessageBoxEx("Customer added !", "Add Customer", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void Mobile_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Decimals 0 keeps the pad to whole numbers.
                NumPad NumPad = new NumPad();
                NumPad.Decimals = 0;
                NumPad.Caption = "Mobile Number";
                NumPad.Amount = 0;
                NumPad.Owner = this;
                NumPad.ShowDialog();
                if (!NumPad.IsCancelled)
                {
                    // The amount is cast to Int64 so it prints without decimals; a ten-digit
                    // number such as 9876543210 would not fit in an int.
                    this.Mobile.Text = ((Int64)NumPad.Amount).ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

    }
}
