/*
 * Shows a WPF dialog that creates a new operator or edits an existing one. On load it fills the
 * location and financial-year combo boxes from Settings and the user-type list. When Params.ID is
 * above 0 it reads the row from ONEX.OPERATOR through GetData and puts the window into edit mode.
 * Save_Click checks the input and runs ONEX.NEWEDITUSER. For a new user it writes the generated ID
 * back into Params.ID, and it sets Params.Done so the caller can tell the save succeeded. The
 * Started flag stops the type and API-user handlers from acting while the form is still being
 * filled.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Users
{
    public partial class NewEditUser : Window
    {
        /// <summary>
        /// Set only at the end of Window_Loaded, so Type_Changed and API_Clicked ignore the
        /// selection and check changes made while loading and in GetData.
        /// </summary>
        bool Started;

        /// <summary>
        /// Supplied by the caller: ID 0 means a new user and an ID above 0 means edit. After a
        /// successful save Done is set, and a new user's generated ID is written into ID.
        /// </summary>
        public IOParams Params;

        public NewEditUser()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Items are added in the same order as Settings.InventoryLocations, so
            // Location.SelectedIndex maps straight back to a list entry in GetData and Save_Click.
            for (int i = 0; i < Settings.InventoryLocations.Count; i++)
            {
                Location.Items.Add(Settings.InventoryLocations[i].Name);
            }

            Location.SelectedIndex = 0;

            for (int i = 0; i < Settings.FinYears.Count; i++)
            {
                FinYear.Items.Add(
                    Settings.FinYears[i].StartDate.ToLongDateString() +
                    " - " + Settings.FinYears[i].EndDate.ToLongDateString());
            }

            // The extra last entry sits at index Settings.FinYears.Count. With 3 financial years,
            // for example, index 3 is this entry, and Save_Click sends it as @FINYEAR 0.
            FinYear.Items.Add(("(Current Financial Year)"));
            FinYear.SelectedIndex = FinYear.Items.Count - 1;

            UserType.ItemsSource = ListType.GetTypeList(ListTypes.UserType);
            // Preselects type "A" for a new user; in edit mode GetData replaces it with the stored
            // type.
            UserType.SetIndex("A");

            try
            {
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;

                    // GetData catches and shows its own errors, so the lines after it still run
                    // even when the row could not be read.
                    GetData();

                    //----- Call Role Lookup Read Data to set parameters
                    this.Role.ReadData();
                    // Runs after GetData has assigned Role.ID and Salesman.ID, so the lookups read
                    // the stored values.
                    this.Salesman.ReadData();

                    // Passwords cannot be changed in edit mode; Save_Click reads them only when
                    // Params.ID is 0.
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

            // Set after every initial value is in place, so later selection changes count as user
            // actions.
            Started = true;
            UserName.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reads the single operator row for Params.ID and copies each column into its control. The
        /// direct casts expect non-null values of the shown types; a DBNull column raises
        /// InvalidCastException, which the catch below shows.
        /// </summary>
        public void GetData()
        {
            SqlConnection conn = null;

            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand cmd = new("SELECT * FROM ONEX.OPERATOR WHERE ID = @ID;", conn);
                cmd.Parameters.AddWithValue("@ID", Params.ID);

                DataSet ds = new();

                SqlDataAdapter adap = new(cmd);
                adap.Fill(ds, "T");

                DataTable dt = ds.Tables["T"];

                if (dt.Rows.Count == 1)
                {
                    UserName.Text = (string)dt.Rows[0]["NAME"];
                    // Flags are stored as "Y"/"N" strings, and any value other than "Y" leaves the
                    // box unchecked.
                    Active.IsChecked = (string)dt.Rows[0]["ACTIVE"] == "Y" ? true : false;
                    UserId.Text = (string)dt.Rows[0]["USERID"];
                    POSManager.IsChecked = (string)dt.Rows[0]["POSMANAGER"] == "Y" ? true : false;
                    PIN.Text = (string)dt.Rows[0]["PIN"];
                    Online.IsChecked = (string)dt.Rows[0]["ONLINE"] == "Y" ? true : false;
                    Price.IsChecked = (string)dt.Rows[0]["PRICE"] == "Y" ? true : false;
                    Discount.IsChecked = (string)dt.Rows[0]["DISCOUNT"] == "Y" ? true : false;
                    UserType.SetIndex((string)dt.Rows[0]["USERTYPE"]);
                    // Salesman.ID is set before SetSalesman, which hides and resets the lookup
                    // when the stored type is not "S".
                    Salesman.ID = (int)dt.Rows[0]["SALESMAN"];
                    SetSalesman();
                    APIUser.IsChecked = (string)dt.Rows[0]["APIUSER"] == "Y" ? true : false;

                    // Account is read back here, while Role and Salesman are read in
                    // Window_Loaded.
                    Account.ID = (int)dt.Rows[0]["ACCOUNT"];
                    Account.ReadData();

                    // Administrator rows hide the role and active controls and force the API-user
                    // flag off. Because APIUser is cleared here first, the API-user block below
                    // never runs for an administrator.
                    if ((string)dt.Rows[0]["ADMIN"] == "Y")
                    {
                        Title = Title + " (Administrator)";
                        RoleCaption.Visibility = Visibility.Collapsed; ;
                        Role.IsEnabled = false;
                        Role.Visibility = Visibility.Collapsed; ;
                        Active.IsEnabled = false;
                        Active.Visibility = Visibility.Collapsed; ;
                        APIUser.IsChecked = false;
                        APIUser.IsEnabled = false;
                    }

                    // An API user cannot be online. This matches API_Clicked, but it also disables
                    // APIUser, so a stored API user cannot be switched back in edit mode.
                    if (APIUser.IsChecked == true)
                    {
                        Online.IsChecked = false;
                        Online.IsEnabled = false;
                        APIUser.IsEnabled = false;
                        Message.Visibility = Visibility.Visible;
                    }

                    Role.ID = (int)dt.Rows[0]["ROLE"];

                    // Finds the combo index of the stored location ID. If nothing matches, curr
                    // stays 0 and the first location is shown; with no break, the last match wins.
                    int loc = (int)dt.Rows[0]["LOCATION"];
                    int curr = 0;

                    for (int i = 0; i < Settings.InventoryLocations.Count; i++)
                    {

                        if (Settings.InventoryLocations[i].ID == loc)
                        {
                            curr = i;
                        }
                    }

                    Location.SelectedIndex = curr;

                    // Defaults to the "(Current Financial Year)" entry when the stored FINYEAR
                    // matches no listed year.
                    curr = FinYear.Items.Count - 1;
                    int year = (int)dt.Rows[0]["FINYEAR"];

                    for (int i = 0; i < Settings.FinYears.Count; i++)
                    {
                        if (Settings.FinYears[i].ID == year)
                        {
                            curr = i;
                            break;
                        }
                    }

                    FinYear.SelectedIndex = curr;
                }
                else
                {
                    // Thrown inside the try, so any row count other than exactly one is shown by
                    // the catch below and does not reach the caller.
                    throw new DorlenoException("Selected User is not available now !");
                }
            }
            catch (Exception e)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(e, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
        }

        /// <summary>
        /// Checks the name, the user ID, the password (new users only), the role, the inactive
        /// confirmation and the salesman, in that order. Each failure throws a DorlenoException
        /// that the catch shows, and the window then stays open with focus on UserName.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // Cleared when the user declines to save an inactive user; then no database call
                // is made, but the checks after it still run.
                bool flag = true;
                SqlConnection conn = null;

                try
                {
                    string name = Utility.GetValidatedSQLText(UserName.Text).Trim();

                    if (string.IsNullOrEmpty(name))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    string userid = Utility.GetValidatedSQLText(UserId.Text).Trim();

                    if (string.IsNullOrEmpty(userid))
                    {
                        throw new DorlenoException("User ID is empty !");
                    }

                    // Stays empty in edit mode, and its hash is still passed as @PASSWORD.
                    string password = "";

                    if (Params.ID == 0)
                    {
                        password = Password.Password.Trim();

                        if (string.IsNullOrEmpty(password))
                        {
                            throw new DorlenoException("Password is empty !");
                        }

                        // Strength rules apply only in subscription mode and run before the match
                        // check, so a weak password is reported before a mismatch.
                        if (Settings.IsSubscription == true)
                        {
                            CheckPasswordStrength(password);
                        }

                        if (password != ConfirmPassword.Password.Trim())
                        {
                            throw new DorlenoException("Passwords do not match !");
                        }
                    }

                    if (Role.ID == 0)
                    {
                        throw new DorlenoException("Role is not selected !");
                    }

                    if (Active.IsChecked == false)
                    {
                        if (AlertBox.MessageBoxEx(
                            "User is nor enabled !\n" +
                            "Are you sure you want to continue saving ?",
                            "User", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            flag = false;
                        }
                    }

                    int salesman = Salesman.ID;
                    // Takes the type code from the bound list at the selected index; with no
                    // selection the index is -1 and the lookup throws.
                    string type = ((ObservableCollection<ListType>)UserType.ItemsSource)[UserType.SelectedIndex].Type;

                    // A salesman is required only for type "S"; every other type saves 0 even if a
                    // salesman was chosen.
                    if (type == "S")
                    {
                        if(salesman == 0)
                        {
                            throw new DorlenoException("Salesman is not selected !");
                        }
                    }
                    else
                    {
                        salesman = 0;
                    }

                    if (flag)
                    {
                        conn = ConnectionString.GetConnection();

                        SqlCommand cmd = new(
                            "EXEC ONEX.NEWEDITUSER @OPERATOR, @SESSION, @ID, @NAME, @USERID, @PASSWORD, @ROLE, @LOCATION, @FINYEAR, " +
                            "@ACTIVE, @ONLINE, @PRICE, @DISCOUNT, @USERTYPE, @SALESMAN, @APIUSER, @USERS, @POS, @PIN, @ACCOUNT, @NID OUTPUT; ", conn);

                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", Params.ID);
                        cmd.Parameters.AddWithValue("@NAME", name);
                        cmd.Parameters.AddWithValue("@USERID", userid);
                        cmd.Parameters.AddWithValue("@PASSWORD", Utility.GetPasswordHash(password));
                        cmd.Parameters.AddWithValue("@ROLE", Role.ID);
                        // Valid because Location items were added in Settings.InventoryLocations
                        // order.
                        cmd.Parameters.AddWithValue("@LOCATION", Settings.InventoryLocations[Location.SelectedIndex].ID);

                        // This index is the "(Current Financial Year)" entry appended last in
                        // Window_Loaded, stored as 0.
                        if (FinYear.SelectedIndex == Settings.FinYears.Count)
                        {
                            cmd.Parameters.AddWithValue("@FINYEAR", 0);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@FINYEAR", Settings.FinYears[FinYear.SelectedIndex].ID);
                        }

                        cmd.Parameters.AddWithValue("@ACTIVE", Active.IsChecked == true ? "Y" : "N");
                        cmd.Parameters.AddWithValue("@ONLINE", Online.IsChecked == true ? "Y" : "N");
                        cmd.Parameters.AddWithValue("@PRICE", Price.IsChecked == true ? "Y" : "N");
                        cmd.Parameters.AddWithValue("@DISCOUNT", Discount.IsChecked == true ? "Y" : "N");
                        cmd.Parameters.AddWithValue("@USERTYPE", type);
                        cmd.Parameters.AddWithValue("@SALESMAN", salesman);
                        // .Value on these nullable checks requires a two-state box; a null state
                        // would throw.
                        cmd.Parameters.AddWithValue("@APIUSER", APIUser.IsChecked.Value ? "Y" : "N");
                        cmd.Parameters.AddWithValue("@USERS", Settings.IsSubscription ? Subscription.Users : 0);
                        cmd.Parameters.AddWithValue("@POS", POSManager.IsChecked.Value ? "Y" : "N");
                        // The PIN is stored only for POS managers; otherwise an empty string is
                        // saved.
                        cmd.Parameters.AddWithValue("@PIN", POSManager.IsChecked.Value ? PIN.Text : "");                        
                        cmd.Parameters.AddWithValue("@ACCOUNT", Account.ID);

                        // Output parameter that receives the ID assigned by the procedure; it is
                        // read back only for a new user.
                        cmd.Parameters.Add("@NID", SqlDbType.Int);
                        cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                        cmd.ExecuteNonQuery();

                        // In edit mode Params.ID is left as it was.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)cmd.Parameters["@NID"].Value;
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
                    ConnectionString.CloseConnection(conn);
                }

                // Done is set only after ExecuteNonQuery succeeds, so an error or a declined save
                // keeps the window open for correction.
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
        /// Needs at least 8 characters, no space and at least one of ! @ # $. For example
        /// "secret12" fails for lacking a special character, "pass word!" fails for the space, and
        /// "secret#12" passes. Save_Click trims the password first, so only inner spaces reach this
        /// check.
        /// </summary>
        private void CheckPasswordStrength(string pwd)
        {
            char[] SpecialCharacters = new char[] { '!', '@', '#', '$' };

            if (pwd.Length < 8)
            {
                throw new DorlenoException("Password must be\nat least 8 characters wide !");
            }

            bool Special = false;

            foreach (char ch in pwd)
            {
                if (ch == ' ')
                {
                    throw new DorlenoException("Password can not\ncontain space character !");
                }
                
                foreach (char chs in SpecialCharacters)
                {
                    if (ch == chs)
                    {
                        Special = true;
                    }
                }
            }

            if (!Special)
            {
                throw new DorlenoException("Password must contain\none or more special characters like !@#$.");
            }
        }

        /// <summary>
        /// Enter moves from Password to ConfirmPassword; marking the key handled stops its default
        /// processing.
        /// </summary>
        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                ConfirmPassword.Focus();
            }
        }

        /// <summary>
        /// Enter moves on to Location, continuing the keyboard path through the password fields.
        /// </summary>
        private void ConfirmPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                e.Handled = true;
                Location.Focus();
            }
        }

        private void Type_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Started == true)
            {
                SetSalesman();
            }
        }

        /// <summary>
        /// Shows the salesman lookup only for type "S"; for any other type it hides the lookup and
        /// resets it, so no stale salesman is kept.
        /// </summary>
        private void SetSalesman()
        {
            try
            {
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
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, Title);
            }
        }

        /// <summary>
        /// Checking API user clears and disables Online and shows Message. Unchecking enables
        /// Online again but does not restore its earlier value.
        /// </summary>
        private void API_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {                
                if (APIUser.IsChecked == true)
                {
                    Online.IsChecked = false;
                }

                Online.IsEnabled = !APIUser.IsChecked.Value;
                Message.Visibility = APIUser.IsChecked.Value ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
