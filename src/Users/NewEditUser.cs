/*
 * Lets an administrator create a user account or edit an existing one, and Params.ID decides
 * which: zero means new, anything above zero loads that row. Window_Loaded fills the location and
 * financial year lists from Settings first. GetData then copies the stored row into the controls
 * and picks list entries by matching IDs. Save_Click checks the inputs, turns the controls back
 * into Y/N flags and IDs, and sends them all to one stored procedure; on success it sets
 * Params.Done, with the new ID for a new user. The Started flag keeps the change handlers quiet
 * until loading has finished.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Users
{
    public partial class NewEditUser : Window
    {
        #region Variables
        /// <summary>
        /// Stays false until Window_Loaded ends, so Type_Changed and API_Clicked ignore selection
        /// and check changes made while the controls are being filled; GetData calls SetSalesman
        /// itself instead.
        /// </summary>
        bool Started = false;

        #region Public
        /// <summary>
        /// Set by the caller before the window is shown: ID picks new (0) or edit mode, and after a
        /// successful save Done is true and, for a new user, ID holds the value the procedure
        /// returned.
        /// </summary>
        public IOParams Params;
        #endregion
        #endregion

        #region Constructor
        public NewEditUser()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Form Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Items are added in the same order as Settings.InventoryLocations, so Save_Click can
            // use the combo index directly as an index into that list.
            for (int i = 0; i < Settings.InventoryLocations.Count; i++)
            {
                Location.Items.Add(Settings.InventoryLocations[i].Name);
            }
            Location.SelectedIndex = 0;
            for (int i = 0; i < Settings.FinYears.Count; i++)
            {
                FinYear.Items.Add(Settings.FinYears[i].StartDate.ToLongDateString() + " - " + Settings.FinYears[i].EndDate.ToLongDateString());
            }
            // The extra last entry stands for the current financial year; with three years in
            // Settings it sits at index 3, and Save_Click sends 0 for it.
            FinYear.Items.Add("(Current Financial Year)");
            FinYear.SelectedIndex = FinYear.Items.Count - 1;
            UserType.ItemsSource = ListType.GetTypeList(ListTypes.UserType);
            UserType.SetIndex("A");
            try
            {
                // In edit mode GetData must run after the lists above are filled because it
                // selects their entries by index, and Role and Salesman only read their data after
                // GetData has set their IDs.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                    Role.ReadData();
                    Salesman.ReadData();
                    // Passwords can only be entered for a new user; in edit mode both boxes stay
                    // disabled.
                    Password.IsEnabled = false;
                    ConfirmPassword.IsEnabled = false;
                }
                else
                {
                    Title = "New " + Title;
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
            // Set even when loading failed, so the handlers respond from here on.
            Started = true;

            UserName.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void GetData()
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = ConnectionString.GetConnection();
                // Parameterised by ID; exactly one row is expected, and anything else is reported
                // as an unavailable user.
                SqlCommand sqlCommand = new SqlCommand("SELECT * FROM ONEX.OPERATOR WHERE ID = @ID;", sqlConnection);
                sqlCommand.Parameters.AddWithValue("@ID", Params.ID);
                DataSet dataSet = new DataSet();
                SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlCommand);
                sqlAdapter.Fill(dataSet, "T");
                DataTable dataTable = dataSet.Tables["T"];
                if (dataTable.Rows.Count == 1)
                {
                    UserName.Text = (string)dataTable.Rows[0]["NAME"];
                    // Flag columns hold "Y" or "N"; any other value reads as unchecked.
                    Active.IsChecked = ((string)dataTable.Rows[0]["ACTIVE"]) == "Y" ? true : false;
                    UserId.Text = (string)dataTable.Rows[0]["USERID"];

                    POSManager.IsChecked = ((string)dataTable.Rows[0]["POSMANAGER"]) == "Y" ? true : false;
                    PIN.Text = (string)dataTable.Rows[0]["PIN"];

                    Online.IsChecked = ((string)dataTable.Rows[0]["ONLINE"]) == "Y" ? true : false;
                    Price.IsChecked = ((string)dataTable.Rows[0]["PRICE"]) == "Y" ? true : false;
                    Discount.IsChecked = ((string)dataTable.Rows[0]["DISCOUNT"]) == "Y" ? true : false;
                    UserType.SetIndex((string)dataTable.Rows[0]["USERTYPE"]);
                    Salesman.ID = (int)dataTable.Rows[0]["SALESMAN"];
                    // Called directly because Type_Changed does nothing while Started is still
                    // false.
                    SetSalesman();

                    APIUser.IsChecked = ((string)dataTable.Rows[0]["APIUSER"]) == "Y" ? true : false;
                    Account.ID = (int)dataTable.Rows[0]["ACCOUNT"];
                    Account.ReadData();

                    // An administrator account cannot have its role or active state changed here
                    // and is never an API user; this runs before the API check below, so that
                    // check then finds the box unchecked.
                    if (((string)dataTable.Rows[0]["ADMIN"]) == "Y")
                    {
                        Title += " (Administrator)";
                        RoleCaption.Visibility = Visibility.Collapsed;
                        Role.IsEnabled = false;
                        Role.Visibility = Visibility.Collapsed;
                        Active.IsEnabled = false;
                        Active.Visibility = Visibility.Collapsed;
                        APIUser.IsChecked = false;
                        APIUser.IsEnabled = false;
                    }
                    // An API user cannot log in online: Online is cleared and locked, the API box
                    // itself is locked, and the warning message is shown.
                    if (APIUser.IsChecked == true)
                    {
                        Online.IsChecked = false;
                        Online.IsEnabled = false;
                        APIUser.IsEnabled = false;
                        Message.Visibility = Visibility.Visible;
                    }
                    Role.ID = (int)dataTable.Rows[0]["ROLE"];

                    // With no matching location the first entry stays selected.
                    int SelectedLocation = (int)dataTable.Rows[0]["LOCATION"];
                    int SelectedIndex = 0;
                    int FinId;
                    for (int i = 0; i < Settings.InventoryLocations.Count; i++)
                    {
                        if (Settings.InventoryLocations[i].ID == SelectedLocation)
                        {
                            SelectedIndex = i;
                        }
                    }
                    Location.SelectedIndex = SelectedIndex;
                    // Defaults to the trailing "(Current Financial Year)" entry, which is kept
                    // when the stored FINYEAR matches no year in Settings, for example 0.
                    SelectedIndex = FinYear.Items.Count - 1;
                    FinId = (int)dataTable.Rows[0]["FINYEAR"];
                    for (int i = 0; i < Settings.FinYears.Count; i++)
                    {
                        if (Settings.FinYears[i].ID == FinId)
                        {
                            SelectedIndex = i;
                            break;
                        }
                    }
                    FinYear.SelectedIndex = SelectedIndex;
                }
                else
                {
                    throw new DorlenoException("Selected User is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs after an error as well, so the connection is closed either way.
                ConnectionString.CloseConnection(sqlConnection);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless IsValid returns true.
            if (this.IsValid())
            {
                bool Continue = true;
                SqlConnection sqlConnection = null;
                try
                {
                    // Each check throws a DorlenoException, which the catch below shows;
                    // Params.Done then stays false, so the window stays open with focus back on
                    // the name.
                    string Name = Utility.GetValidatedSQLText(UserName.Text).Trim();
                    if (string.IsNullOrEmpty(Name)) throw new DorlenoException("Name is empty !");
                    string User = Utility.GetValidatedSQLText(UserId.Text).Trim();
                    if (string.IsNullOrEmpty(User)) throw new DorlenoException("User ID is empty !");
                    string Pwd = "";
                    // Password rules only apply to a new user; when editing, Pwd stays empty and
                    // its hash is what is sent as @PASSWORD.
                    if (Params.ID == 0)
                    {
                        Pwd = Password.Password.Trim();
                        if (string.IsNullOrEmpty(Pwd)) throw new DorlenoException("Password is empty !");
                        // The strength rules apply only under a subscription and are checked
                        // before the confirmation match, so a weak password is reported first even
                        // if the two boxes differ.
                        if (Settings.IsSubscription) CheckPasswordStrength(Pwd);
                        if (Pwd != ConfirmPassword.Password.Trim()) throw new DorlenoException("Passwords do not match !");
                    }
                    if (Role.ID == 0)
                    {
                        throw new DorlenoException("Role is not selected !");
                    }
                    // Saving an inactive user asks first; answering No skips the database call but
                    // leaves the window open.
                    if (Active.IsChecked == false)
                    {
                        if (AlertBox.MessageBoxEx("User is nor enabled !\nAre you sure you want to continue saving ?", "User", MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.No) Continue = false;
                    }
                    int SalesmanId = Salesman.ID;
                    // Reads the code of the selected entry from the list loaded in Window_Loaded.
                    string UsrType = ((ObservableCollection<ListType>)UserType.ItemsSource)[UserType.SelectedIndex].Type;
                    // Only type "S" keeps a salesman and must have one; every other type is saved
                    // with salesman 0, whatever the hidden box still holds.
                    if (UsrType == "S")
                    {
                        if (SalesmanId == 0)
                        {
                            throw new DorlenoException("Salesman is not selected !");
                        }
                    }
                    else
                    {
                        SalesmanId = 0;
                    }
                    if (Continue)
                    {
                        sqlConnection = ConnectionString.GetConnection();
                        SqlCommand sqlCommand = new SqlCommand("EXEC ONEX.NEWEDITUSER @OPERATOR, @SESSION, @ID, @NAME, @USERID, @PASSWORD, @ROLE, @LOCATION, @FINYEAR, @ACTIVE, @ONLINE, @PRICE, @DISCOUNT, @USERTYPE, @SALESMAN, @APIUSER, @USERS, @POS, @PIN, @ACCOUNT, @NID OUTPUT; ", sqlConnection);

                        sqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        sqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                        sqlCommand.Parameters.AddWithValue("@ID", Params.ID);
                        sqlCommand.Parameters.AddWithValue("@NAME", Name);
                        sqlCommand.Parameters.AddWithValue("@USERID", User);
                        sqlCommand.Parameters.AddWithValue("@PASSWORD", Utility.GetPasswordHash(Pwd));
                        sqlCommand.Parameters.AddWithValue("@ROLE", Role.ID);
                        sqlCommand.Parameters.AddWithValue("@LOCATION", Settings.InventoryLocations[Location.SelectedIndex].ID);
                        // An index equal to the year count is the trailing current-year entry;
                        // with 3 years, index 3 sends 0 and index 1 sends the ID of the second
                        // year.
                        if (FinYear.SelectedIndex == Settings.FinYears.Count)
                        {
                            sqlCommand.Parameters.AddWithValue("@FINYEAR", 0);

                        }
                        else
                        {
                            sqlCommand.Parameters.AddWithValue("@FINYEAR", Settings.FinYears[FinYear.SelectedIndex].ID);
                        }
                        sqlCommand.Parameters.AddWithValue("@ACTIVE", Active.IsChecked == true ? "Y" : "N");
                        sqlCommand.Parameters.AddWithValue("@ONLINE", Online.IsChecked == true ? "Y" : "N");
                        sqlCommand.Parameters.AddWithValue("@PRICE", Price.IsChecked == true ? "Y" : "N");
                        sqlCommand.Parameters.AddWithValue("@DISCOUNT", Discount.IsChecked == true ? "Y" : "N");
                        sqlCommand.Parameters.AddWithValue("@USERTYPE", UsrType);
                        sqlCommand.Parameters.AddWithValue("@SALESMAN", SalesmanId);
                        sqlCommand.Parameters.AddWithValue("@APIUSER", APIUser.IsChecked == true ? "Y" : "N");
                        // Sends the subscription's user count, or 0 when not on a subscription.
                        sqlCommand.Parameters.AddWithValue("@USERS", Settings.IsSubscription == true ? Subscription.Users : 0);
                        sqlCommand.Parameters.AddWithValue("@POS", POSManager.IsChecked == true ? "Y" : "N");
                        // The PIN is only sent for a POS manager; otherwise an empty string is
                        // stored.
                        sqlCommand.Parameters.AddWithValue("@PIN", POSManager.IsChecked == true ? PIN.Text : "");
                        sqlCommand.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                        // Output parameter that receives the ID of a newly created user.
                        sqlCommand.Parameters.Add("@NID", SqlDbType.Int);
                        sqlCommand.Parameters["@NID"].Direction = ParameterDirection.Output;

                        _ = sqlCommand.ExecuteNonQuery();

                        // For an existing user the ID is kept as it was.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)sqlCommand.Parameters["@NID"].Value;
                        }
                        Params.Done = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(sqlConnection);
                }
                // Done is only set when the procedure ran without error, so a failure or a No to
                // the inactive warning keeps the window open.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    UserName.Focus();
                }
            }
        }

        /// <summary>
        /// Throws on the first broken rule: fewer than 8 characters, any space, or none of ! @ # $.
        /// For example "secret12" fails for lacking a special character, "secret1!" passes, and
        /// "secret 1!" fails on the space even though it has one.
        /// </summary>
        void CheckPasswordStrength(string pwd)
        {
            char[] Specials = new char[] { '!', '@', '#', '$' };
            if (pwd.Length < 8) throw new DorlenoException("Password must be\nat least 8 characters wide !");
            bool HaveSpecial = false;
            foreach (char c in pwd)
            {
                if (c == ' ') throw new DorlenoException("Password can not\ncontain space character !");
                foreach (char s in Specials)
                {
                    if (c == s) HaveSpecial = true;
                }
            }
            if (!HaveSpecial) throw new DorlenoException("Password must contain\none or more special characters like !@#$.");
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Enter)
            {
                // Enter moves on to the confirmation box and is marked handled so no other handler
                // acts on the key.
                e.Handled = true;
                ConfirmPassword.Focus();
            }
        }
        private void ConfirmPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Enter)
            {
                e.Handled = true;
                // Enter in the confirmation box jumps to Location.
                Location.Focus();
            }
        }

        private void Type_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started) SetSalesman();
        }

        void SetSalesman()
        {
            try
            {
                // Type "S" shows the salesman caption and box; any other type hides them and
                // resets the box.
                if (UserType.GetItemType() == "S")
                {
                    SCaption.Visibility = Visibility.Visible;
                    Salesman.Visibility = Visibility.Visible;
                }
                else
                {
                    SCaption.Visibility = Visibility.Collapsed;
                    Salesman.Visibility = Visibility.Collapsed;
                    Salesman.ResetData();
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        /// <summary>
        /// Ticking API User clears and locks Online and shows the warning; unticking unlocks Online
        /// but leaves it unchecked.
        /// </summary>
        private void API_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                if (APIUser.IsChecked.Value)
                {
                    Online.IsChecked = false;
                }
                Online.IsEnabled = !APIUser.IsChecked.Value;
                Message.Visibility = APIUser.IsChecked.Value ? Visibility.Visible : Visibility.Hidden;
            }
        }
        #endregion
    }
}
