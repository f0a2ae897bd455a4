/*
 * Startup window that picks how the user reaches a company database and then hands over to the
 * full application window. Without a subscription it reads and checks a stored connection string,
 * then either asks for a new server connection, shows the cloud login, or lists on-premises
 * companies for login, creation, backup, restore, deletion or direct entry by database name. With
 * a subscription it reads a saved company id and key, asks a web service for the subscription, and
 * logs in to the cloud connection it returns. ConnectionString, Subscription and Settings hold the
 * state shared with the dialogs; ConnectionString.Database is cleared before each action and set
 * only for the chosen company.
 */
using Microsoft.Data.SqlClient;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Relative path, so the id and key file is read and written in the process's current
        /// directory.
        /// </summary>
        private string FileName = "Com.key";

        /// <summary>
        /// Stays null until Window_Loaded creates it; the company dialogs get this same instance,
        /// so they see the list they change.
        /// </summary>
        public ObservableCollection<CompanyData> CompanyList;
        /// <summary>
        /// Set only after Window_Loaded has filled the controls.
        /// </summary>
        public bool Started = false;


        public MainWindow()
        {
            DarkTheme.SetDarkTheme();
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Version.Text = Settings.Global.Version;
            // The list is bound to the Companies control before SetControls runs, because
            // GetCompanies fills it and then sets Companies.SelectedIndex.
            CompanyList = [];
            Companies.ItemsSource = CompanyList;
            SetControls();
            if (Settings.Mode == LeadMode.Lite)
            {
                ModeBox.Text = "L  i  t  e";
                ModeBox.FontWeight = FontWeights.ExtraLight;
            }
            Started = true;
        }

        /// <summary>
        /// Database is the name GetCompanies should select after reloading; with the default empty
        /// string the first company is selected.
        /// </summary>
        public void SetControls(string Database = "")
        {
            if (!Settings.IsSubscription)
            {
                // ReadConnectionString also sets ConnectionString.IsCloud, which this branch
                // depends on.
                if (ReadConnectionString())
                {
                    ConnectionPanel.Visibility = Visibility.Collapsed;
                    if (ConnectionString.IsCloud)
                    {
                        ServerType.Text = "Cloud Database";
                        CloudPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ServerType.Text = "On Premises or Remote Server";
                        PremisePanel.Visibility = Visibility.Visible;
                        DirectConnect.Visibility = Visibility.Visible;
                        // GetCompanies runs asynchronously, so the panel is shown while the list
                        // is still loading.
                        GetCompanies(Database);
                    }
                }
                else
                {
                    ServerType.Text = "Connect to Server";
                    ConnectionPanel.Visibility = Visibility.Visible;
                }
            }
            else
            {

                LastPanel.Visibility = Visibility.Collapsed;
                SubPanel.Visibility = Visibility.Visible;
                ReadFile();
            }
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears any earlier connection before the dialog builds a new one; if the dialog
                // is cancelled SetControls is not rerun.
                ConnectionString.Reset();
                NewConnection Window = new()
                {
                    Owner = this
                };
                Window.ShowDialog();
                if (!Window.IsCancelled)
                {
                    SetControls();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title!);
            }
        }

        /// <summary>
        /// Returns true when the stored file exists and passes its checks, and sets
        /// ConnectionString.SQLConnectionString and IsCloud from it. The decoded text is a
        /// one-character kind flag, the connection string, then optionally MachineTag, the machine
        /// name, HashTag and a hash of everything up to the end of HashTag.
        /// </summary>
        public bool ReadConnectionString()
        {
            ConnectionString.Reset();
            var ReturnValue = File.Exists(ConnectionString.FileName);
            if (ReturnValue)
            {
                var dcss = Utility.Base64StringToString(File.ReadAllText(ConnectionString.FileName));
                int mti = dcss.IndexOf(GlobalStrings.MachineTag);
                int hti = dcss.IndexOf(GlobalStrings.HashTag);
                // If neither tag is present the whole decoded text is used as the connection
                // string without machine or hash checks.
                if (mti > 0 || hti > 0)
                {
                    //Both should be found to be ok !
                    if (mti > 0 && hti > 0)
                    {
                        // The machine name lies between the end of MachineTag and the start of
                        // HashTag, so it is read as hti - mti characters from the advanced mti.
                        mti = mti + GlobalStrings.MachineTag.Length;
                        string ms = dcss.Substring(mti, hti - mti);
                        if (ms == Environment.MachineName)
                        {
                            hti = hti + GlobalStrings.HashTag.Length;
                            string hs = dcss.Substring(hti);
                            // The hash covers dcss[..hti], which now ends just after HashTag, so
                            // the hash text itself is excluded. On a match, everything from
                            // MachineTag onward is dropped.
                            if (hs == Utility.ComputeHash(dcss[..hti]))
                            {
                                dcss = dcss[..dcss.IndexOf(GlobalStrings.MachineTag)];
                            }
                            else
                            {
                                ReturnValue = false;
                            }
                        }
                        else
                        {
                            ReturnValue = false;
                        }
                    }
                    else
                    {
                        ReturnValue = false;
                    }
                }
                if (ReturnValue)
                {
                    // The first character is the kind flag and the rest is the connection string.
                    // For example, text starting with "L" gives IsCloud false; any other first
                    // character gives IsCloud true.
                    ConnectionString.SQLConnectionString = dcss[1..];
                    ConnectionString.IsCloud = dcss[..1] != "L";
                    Server.IconType = ConnectionString.IsCloud ? IconType.Cloud : Dorleno.IconType.Server;
                }
            }
            return ReturnValue;
        }

        private void New_Company(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared so the dialog starts without a selected database; its Database result is
                // then passed to GetCompanies so the new company is selected.
                ConnectionString.Database = "";
                NewCompany Window = new()
                {
                    CompanyList = CompanyList,
                    Owner = this
                };
                Window.ShowDialog();
                if (!Window.IsCancelled)
                {
                    GetCompanies(Window.Database);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title!);
            }
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            ConnectionString.Database = "";
            string CompanyName = "";
            // Cloud connections ignore the company list; on premises the database comes from the
            // selected row. If nothing is selected, Database stays empty and Login shows no
            // dialog.
            if (!ConnectionString.IsCloud && CompanyList.Count > 0 && Companies.SelectedIndex >= 0)
            {
                ConnectionString.Database = CompanyList[Companies.SelectedIndex].Database;
                CompanyName = CompanyList[Companies.SelectedIndex].CompanyName;
            }

            Login(CompanyName);
        }

        public void Login(string CompanyName = "", bool IsDirect = false)
        {
            try
            {
                // On premises a database must already be chosen; otherwise the method returns
                // without doing anything.
                if (ConnectionString.IsCloud || !string.IsNullOrEmpty(ConnectionString.Database))
                {
                    Login Window = new()
                    {
                        IsDirect = IsDirect,
                        CompanyName = CompanyName,
                        Owner = this
                    };
                    Window.ShowDialog();
                    if (Window.ErrorResult == ErrorReturnResult.NoError)
                    {
                        StartMainWindow();
                    }
                    else
                    {
                        // Any result other than NoError closes this startup window instead of
                        // going on.
                        Close();
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title!);
            }
        }

        /// <summary>
        /// The new window becomes the application's MainWindow before this one closes, and
        /// ShutdownMode is set to OnMainWindowClose, so closing this window does not end the
        /// application and closing FullMode does.
        /// </summary>
        public void StartMainWindow()
        {
            FullMode Window = new();
            Settings.FullModeWindow = Window;
            App.Current.MainWindow = Window;
            App.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            Close();
            Window.SetTitle();
            Window.ShowDialog();
        }

        public void EnableButtonPanel(bool IsEnabled = true)
        {
            PremiseLogin.IsEnabled = IsEnabled;
            PremiseNew.IsEnabled = IsEnabled;
            DelCom.IsEnabled = IsEnabled;
            BakCom.IsEnabled = IsEnabled;
            ResCom.IsEnabled = IsEnabled;
        }

        /// <summary>
        /// Turns off the action buttons and shows the wait indicator, then opens a connection and
        /// has CompanyData.GetCompanyData fill CompanyList. Returns true on success; on failure the
        /// error is shown and false is returned.
        /// </summary>
        public async Task<bool> GetCompanies(string Database = "")
        {
            bool Done = false;
            EnableButtonPanel(false);
            DirectConnect.IsEnabled = false;
            Message.Visibility = Visibility.Visible;
            Wait.IconType = Dorleno.IconType.Wait;
            Wait.StartWait();
            // Cleared so the connection is opened without a particular company database.
            ConnectionString.Database = "";
            SqlConnection? Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                await CompanyData.GetCompanyData(Connection, CompanyList);
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title!);
            }
            finally
            {
                // The finally block restores the controls whether loading worked or not; the
                // connection is closed here even when it was never opened and is still null.
                ConnectionString.CloseConnection(Connection);
                EnableButtonPanel();
                DirectConnect.IsEnabled = true;
                Message.Visibility = Visibility.Hidden;
                Wait.StopWait();
                if (Done)
                {
                    // Ix is the row of the requested database, or 0 when Database is empty or not
                    // in the list. For example, with a list of three companies where the requested
                    // one is third, Ix is 2; with an unknown name the first company is selected.
                    int Ix = 0;
                    if (!string.IsNullOrEmpty(Database))
                    {
                        for (int i = 0; i < CompanyList.Count; i++)
                        {
                            if (CompanyList[i].Database == Database)
                            {
                                Ix = i;
                                break;
                            }
                        }
                    }

                    if (CompanyList.Count > 0)
                    {
                        Companies.SelectedIndex = Ix;
                    }
                }
            }
            return Done;
        }

        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectionString.Database = "";
                // Backup needs a selected company; with an empty list or no selection nothing
                // happens.
                if (CompanyList.Count > 0 && Companies.SelectedIndex >= 0)
                {
                    BackupDatabase Window = new()
                    {
                        CompanyData = CompanyList[Companies.SelectedIndex],
                        Owner = this
                    };
                    Window.ShowDialog();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title!);
            }
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectionString.Database = "";
                RestoreDatabase Window = new()
                {
                    CompanyList = CompanyList,
                    Owner = this
                };
                Window.ShowDialog();
                // The list is reloaded even if the restore dialog was cancelled.
                GetCompanies();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title!);
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectionString.Database = "";
                if (CompanyList.Count > 0 && Companies.SelectedIndex >= 0)
                {
                    DeleteCompany Window = new()
                    {
                        CompanyData = CompanyList[Companies.SelectedIndex],
                        Owner = this
                    };
                    Window.ShowDialog();
                    // The list is reloaded only when the delete dialog was not cancelled.
                    if (!Window.IsCancelled)
                    {
                        GetCompanies();
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title!);
            }
        }

        /// <summary>
        /// Checks a typed database name before a direct login. The name is trimmed and upper-cased,
        /// must start with COREBA, and must be followed by a positive whole number.
        /// </summary>
        private void Direct_Click(object sender, RoutedEventArgs e)
        {
            ConnectionString.Database = "";

            try
            {
                string DBName = DBase.Text.Trim().ToUpper();
                if (string.IsNullOrEmpty(DBName))
                {
                    throw new DorlenoException("Database name is empty !");
                }

                if (DBName.Length < 6 || DBName[..6] != "COREBA")
                {
                    throw new DorlenoException("Database name should start with COREBA !");
                }

                int Id = 0;
                // For example, "coreba12" becomes "COREBA12" and gives Id 12, which passes;
                // "COREBA0" or "COREBAX" fails here.
                if (!int.TryParse(DBName[6..], out Id) || Id <= 0)
                {
                    throw new DorlenoException("Invalid database number !");
                }

                ConnectionString.Database = DBName;
                // IsDirect true tells the login dialog that no company was picked from the list,
                // so no company name is passed.
                Login("", true);
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title!);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Checks the entered company id and key, fetches the subscription, decrypts its connection
        /// string and fills Subscription, then stores the id and key and logs in. Returns true only
        /// when all steps passed; any failure, including an int.Parse of a bad field, is caught and
        /// shown.
        /// </summary>
        public async Task<bool> GetCompanyAsync()
        {
            ComId.Focus();
            SWait.StartWait();
            // The whole window is disabled while the request runs and is enabled again in finally.
            IsEnabled = false;
            bool Done = false;
            try
            {
                int cid = 0, ckey = 0;
                if (string.IsNullOrEmpty(ComId.Text) || !int.TryParse(ComId.Text.Trim(), out cid))
                {
                    throw new DorlenoException("Please enter\nvalid company id and key !");
                }

                if (string.IsNullOrEmpty(ComKey.Text) || !int.TryParse(ComKey.Text.Trim(), out ckey))
                {
                    throw new DorlenoException("Please enter\nvalid company id and key !");
                }

                // Zero counts as a missing id or key even though it parses.
                if (cid == 0 || ckey == 0)
                {
                    throw new DorlenoException("Please enter\nvalid company id and key !");
                }

                Subscription.Reset();
                var Status = await SubscriptionRequest.GetSubscriptionAsync(cid.ToString(), ckey.ToString());
                if (Status.status != "success")
                {
                    throw new DorlenoException("Please enter\nvalid company id and key !");
                }

                // Subscriptions with api set to "Y" are rejected here with the same message as
                // other invalid input.
                if (Status.api == "Y")
                {
                    throw new DorlenoException("Please enter\nvalid company id and key !");
                }

                // Decrypt gives a success flag in Item1 and the plain text in Item2; Subscription
                // is filled only on success.
                var d = AESEncryptor.Decrypt(AESEncryptor.StringToBytes(Status.constring));
                if (d.Item1)
                {
                    Subscription.ComId = int.Parse(Status.comid);
                    Subscription.ComKey = int.Parse(Status.comkey);
                    Subscription.eMail = Status.email;
                    Subscription.ConnectionString = d.Item2;
                    Subscription.UserMode = int.Parse(Status.usermode);
                    Subscription.Users = int.Parse(Status.users);
                    Subscription.Expiry = Status.expiry.DateFromSQLString();
                    Subscription.ISOTwoCode = Status.countryiso;
                    Subscription.MCredit = int.Parse(Status.mcount);
                    Subscription.ECredit = int.Parse(Status.ecount);
                }
                else
                {
                    throw new DorlenoException("Could not get company !");
                }

                var n = DateExtension.GetJustDate(DateTime.Now);
                // Access ends TerminationPeriod days after expiry. For example, with a period of
                // 30, a subscription that expired 30 days ago still passes and one that expired 31
                // days ago is refused.
                if (Subscription.Expiry!.Value.AddDays(Subscription.TerminationPeriod) < n)
                {
                    throw new DorlenoException("Subscription expired\non " + Subscription.Expiry.Value.ToString("dd MMM, yyyy") + " (more than " + Subscription.TerminationPeriod.ToString() + " days ago).\n\nThe company is no longer available !");
                }

                // The id and key are saved as "id#key" in Base64 only after every check passed, so
                // ReadFile prefills them next time.
                File.WriteAllText(FileName, Utility.StringToBase64String(cid.ToString() + "#" + ckey.ToString()));
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, Title!);
            }
            finally
            {
                SWait.StopWait();
                IsEnabled = true;
            }

            // The cloud login runs outside the try block, after the window is enabled again, and
            // only when Subscription.IsValid also holds.
            if (Done && Subscription.IsValid)
            {
                ConnectionString.SQLConnectionString = Subscription.ConnectionString;
                ConnectionString.IsCloud = true;
                Login();
            }
            return Done;
        }

        /// <summary>
        /// Prefills the id and key boxes from the file written by GetCompanyAsync. Content that
        /// does not split into exactly two parts on '#' is skipped, and any read or decode error is
        /// ignored, which leaves the boxes empty.
        /// </summary>
        private void ReadFile()
        {
            try
            {
                if (File.Exists(FileName))
                {
                    var d = Utility.Base64StringToString(File.ReadAllText(FileName));
                    if (!string.IsNullOrEmpty(d))
                    {
                        var ds = d.Split('#');
                        if (ds.Length == 2)
                        {
                            ComId.Text = ds[0];
                            ComKey.Text = ds[1];
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Ignore
            }
        }

        private void Get_Company(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited, so this handler returns while the request is still
            // running; errors are handled inside GetCompanyAsync.
            GetCompanyAsync();
        }
    }
}
