/*
 * This window configures online access: it chooses which of four selling rates applies to account,
 * card and people sales, sets online passwords for five kinds of entity, and adds an application
 * pool login to the sysadmin server role. Each save clears Status, runs one SQL procedure on a
 * connection from ConnectionString, reports any failure through ExceptionMessage, closes the
 * connection in finally, and writes a timestamped message to Status only on success. In the
 * password section, each entity's change event calls EntityChanged, which shows a display ID and
 * unlocks that entity's password box and Save button. Save_Click then picks the entity from the
 * first letter of the clicked button's name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace Dorleno.Configuration
{
    public partial class ManageOnline : Window
    {
        /// <summary>
        /// Set by EntityChanged, but Save_Click reloads it from the entity's ID before saving, so
        /// the saved value never depends on what EntityChanged left here.
        /// </summary>
        private int Id;
        /// <summary>
        /// Added to an entity's ID to form the displayed ID. It changes only the display, not the
        /// ID sent to the database.
        /// </summary>
        private int BaseNumber = 1962;

        public ManageOnline()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The four rates are added in A, B, C, D order in every combo, so index 0 to 3 always
            // maps to the same rate. Save_Price stores that index rather than the rate itself, so
            // this order must not change.
            APrice.Items.Add(Settings.Global.SellingRates.SaleRateA);
            APrice.Items.Add(Settings.Global.SellingRates.SaleRateB);
            APrice.Items.Add(Settings.Global.SellingRates.SaleRateC);
            APrice.Items.Add(Settings.Global.SellingRates.SaleRateD);
            APrice.SelectedIndex = Settings.OlAccount;

            CPrice.Items.Add(Settings.Global.SellingRates.SaleRateA);
            CPrice.Items.Add(Settings.Global.SellingRates.SaleRateB);
            CPrice.Items.Add(Settings.Global.SellingRates.SaleRateC);
            CPrice.Items.Add(Settings.Global.SellingRates.SaleRateD);
            CPrice.SelectedIndex = Settings.OlCard;

            PPrice.Items.Add(Settings.Global.SellingRates.SaleRateA);
            PPrice.Items.Add(Settings.Global.SellingRates.SaleRateB);
            PPrice.Items.Add(Settings.Global.SellingRates.SaleRateC);
            PPrice.Items.Add(Settings.Global.SellingRates.SaleRateD);
            PPrice.SelectedIndex = Settings.OlPeople;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Price
        private void Save_Price(object sender, RoutedEventArgs e)
        {
            // Status is cleared first so that a failed save leaves it empty instead of showing an
            // older success message.
            bool isValid = false; Status.Text = "";
            SqlConnection cn = null;
            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cm = new("EXEC ONEX.ONLINESETTING @OPERATOR, @SESSION, @ACCOUNT, @CARD, @PEOPLE;", cn);
                cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The selected positions are sent, not the displayed rate values. Window_Loaded
                // reads them back into SelectedIndex from Settings.OlAccount, OlCard and OlPeople.
                cm.Parameters.AddWithValue("@ACCOUNT", APrice.SelectedIndex);
                cm.Parameters.AddWithValue("@CARD", CPrice.SelectedIndex);
                cm.Parameters.AddWithValue("@PEOPLE", PPrice.SelectedIndex);
                cm.ExecuteNonQuery();
                isValid = true;
            }
            catch (Exception ex)
            {
                isValid = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }

            // isValid is set only after ExecuteNonQuery returns, so any exception, from the
            // connection or from the procedure, skips this message.
            if (isValid)
                Status.Text = "Saved Selling Price. " + Utility.GetUpdatedTime();
        }
        #endregion Price

        #region Password
        private void User_EntityChanged(object sender, RoutedEventArgs e)
        {
            EntityChanged("U");
        }

        private void Account_EntityChanged(object sender, RoutedEventArgs e)
        {
            EntityChanged("A");
        }

        private void Card_EntityChanged(object sender, RoutedEventArgs e)
        {
            EntityChanged("C");
        }

        private void People_EntityChanged(object sender, RoutedEventArgs e)
        {
            EntityChanged("P");
        }

        private void Salesman_EntityChanged(object sender, RoutedEventArgs e)
        {
            EntityChanged("S");
        }

        /// <summary>
        /// Type is one of "U", "A", "C", "P" or "S", and each selects its own ID box, password box
        /// and Save button. An entity with an ID above zero unlocks its controls and returns early.
        /// Otherwise the controls are cleared and locked. Any other string changes nothing except
        /// resetting Id.
        /// </summary>
        public void EntityChanged(string Type)
        {
            // Reset first, so Id stays 0 when the entity has no ID above zero or when Type is not
            // recognised.
            Id = 0;

            switch (Type)
            {
                case "U":
                    if (User.ID > 0)
                    {
                        // The displayed ID is the type letter followed by BaseNumber plus the ID.
                        // For example, User.ID 5 gives 1962 + 5 = 1967, shown as "U1967".
                        UID.Text = Type + (BaseNumber + User.ID);
                        UPass.IsReadOnly = false;
                        USave.IsEnabled = true;
                        Id = User.ID;
                        // The password box is emptied on every change, so a password typed for one
                        // entity is never saved for the next one.
                        UPass.Text = "";
                        return;
                    }
                    UID.Text = "";
                    UPass.Text = "";
                    UPass.IsReadOnly = true;
                    USave.IsEnabled = false;
                    break;
                case "A":
                    if (Account.ID > 0)
                    {
                        AID.Text = Type + (BaseNumber + Account.ID);
                        APass.IsReadOnly = false;
                        ASave.IsEnabled = true;
                        Id = Account.ID;
                        APass.Text = "";
                        return;
                    }
                    AID.Text = "";
                    APass.Text = "";
                    APass.IsReadOnly = true;
                    ASave.IsEnabled = false;
                    break;
                case "C":
                    if (Card.ID > 0)
                    {
                        CID.Text = Type + (BaseNumber + Card.ID);
                        CPass.IsReadOnly = false;
                        CSave.IsEnabled = true;
                        Id = Card.ID;
                        CPass.Text = "";
                        return;
                    }
                    CID.Text = "";
                    CPass.Text = "";
                    CPass.IsReadOnly = true;
                    CSave.IsEnabled = false;
                    break;
                case "P":
                    if (People.ID > 0)
                    {
                        PID.Text = Type + (BaseNumber + People.ID);
                        PPass.IsReadOnly = false;
                        PSave.IsEnabled = true;
                        Id = People.ID;
                        PPass.Text = "";
                        return;
                    }
                    PID.Text = "";
                    PPass.Text = "";
                    PPass.IsReadOnly = true;
                    PSave.IsEnabled = false;
                    break;
                case "S":
                    if (Salesman.ID > 0)
                    {
                        SID.Text = Type + (BaseNumber + Salesman.ID);
                        SPass.IsReadOnly = false;
                        SSave.IsEnabled = true;
                        Id = Salesman.ID;
                        SPass.Text = "";
                        return;
                    }
                    SID.Text = "";
                    SPass.Text = "";
                    SPass.IsReadOnly = true;
                    SSave.IsEnabled = false;
                    break;
                default:
                    break;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The entity letter comes from the first character of the clicked button's name, for
            // example "U" from USave. A Save button whose name does not start with one of the five
            // letters leaves Id at 0, and the save is rejected below.
            string sType = ((Button)e.Source).Name.Substring(0, 1);
            Id = 0; string Password = "";
            switch (sType)
            {
                case "U":
                    Id = User.ID;
                    Password = UPass.Text.Trim();
                    break;
                case "A":
                    Id = Account.ID;
                    Password = APass.Text.Trim();
                    break;
                case "C":
                    Id = Card.ID;
                    Password = CPass.Text.Trim();
                    break;
                case "P":
                    Id = People.ID;
                    Password = PPass.Text.Trim();
                    break;
                case "S":
                    Id = Salesman.ID;
                    Password = SPass.Text.Trim();
                    break;
                default:
                    break;
            }

            bool isValid = false; Status.Text = "";
            SqlConnection cn = null;
            try
            {
                // This check runs inside the try, so a missing selection is shown through the same
                // error path as a database failure.
                if (Id == 0)
                    throw new DorlenoException("Entity not selected !");

                // The length check applies to the text after GetValidatedSQLText and a second
                // trim, not to what was typed. If that call changes the text, the result can pass
                // or fail on a different length.
                Password = Utility.GetValidatedSQLText(Password).Trim();
                // Only lengths from 8 to 10 are accepted. For example, 7 or 11 characters are
                // rejected before any connection is opened.
                if (Password.Length < 8 || Password.Length > 10)
                    throw new DorlenoException("Password must be 8 to 10 characters long !");

                for (int i = 0; i < Password.Length; i++)
                {
                    // Each character is uppercased and must appear in DGrid.ColumnIDs. The check
                    // stops at the first character that does not.
                    if (!DGrid.ColumnIDs.Contains(Password.ToUpper().Substring(i, 1)))
                        throw new DorlenoException("Alphabets and Numbers only are allowed !");
                }

                cn = ConnectionString.GetConnection();
                SqlCommand cm = new("EXEC ONEX.ONLINEPASSWORD @OPERATOR, @SESSION, @TYPE, @ID, @PASSWORD;", cn);
                cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The same letter that chose the controls above is passed as the entity type, so
                // the procedure receives "U", "A", "C", "P" or "S".
                cm.Parameters.AddWithValue("@TYPE", sType);
                cm.Parameters.AddWithValue("@ID", Id);
                cm.Parameters.AddWithValue("@PASSWORD", Password);
                cm.ExecuteNonQuery();
                isValid = true;
            }
            catch (Exception ex)
            {
                isValid = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }

            if (isValid)
                Status.Text = "Saved Password. " + Utility.GetUpdatedTime();
        }
        #endregion Password

        #region Common
        /// <summary>
        /// The dialog is modal with this window as its owner. Any exception raised while opening it
        /// is shown rather than propagated.
        /// </summary>
        private void GoodsOnline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new Dorleno.Goods.GoodsOnline() { Owner = this }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Save_Pool(object sender, RoutedEventArgs e)
        {
            bool isValid = false; Status.Text = "";
            SqlConnection cn = null;
            try
            {
                // Names shorter than 5 characters after validation and trimming are rejected
                // before any connection is opened.
                string AppPool = Utility.GetValidatedSQLText(Pool.Text).Trim();
                if (AppPool.Length < 5)
                    throw new DorlenoException("Please provide a valid Application Pool Name !");

                cn = ConnectionString.GetConnection();
                // The pool name goes in as a parameter to sp_addsrvrolemember, and the role is
                // fixed to sysadmin. Success depends on the connecting login being allowed to add
                // members to that role.
                SqlCommand cm = new("EXEC sp_addsrvrolemember @LOGINAME = @POOL, @ROLENAME = N'sysadmin';", cn);
                cm.Parameters.AddWithValue("@POOL", AppPool);
                cm.ExecuteNonQuery();
                isValid = true;
            }
            catch (Exception ex)
            {
                isValid = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }

            if (isValid)
                Status.Text = "Saved IIS Credentials. " + Utility.GetUpdatedTime();
        }

        /// <summary>
        /// Opens the OnlineUser dialog modally, owned by this window, and reports any failure the
        /// same way as GoodsOnline_Click.
        /// </summary>
        private void Manage_Users(object sender, RoutedEventArgs e)
        {
            try
            {
                new OnlineUser() { Owner = this }.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
        #endregion Common
    }
}
