/*
 * Collects a SQL Server connection string in a dialog, can test-open it, and saves it to
 * ConnectionString.FileName. Window_Loaded fills the combo box with two local defaults and then
 * sets Started, which gates the Server_Checked icon updates. Save_Click asks for confirmation when
 * the text and the Premise/Cloud choice disagree, then appends a machine tag and a hash before
 * writing the encoded result. CheckConnection disables both buttons while an asynchronous open
 * runs and reports pass or fail through Message and Wait.
 */
using Microsoft.Data.SqlClient;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Dorleno
{
    public partial class NewConnection : System.Windows.Window
    {
        /// <summary>
        /// Stays false until the end of Window_Loaded, so Server_Checked ignores Checked events
        /// raised earlier, such as those raised while InitializeComponent applies the XAML.
        /// </summary>
        public bool Started;

        /// <summary>
        /// Starts true and is cleared only after a successful save, so closing by Cancel or the
        /// title bar reports a cancel to the caller.
        /// </summary>
        public bool IsCancelled = true;

        public NewConnection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ConString.Items.Add("Data Source=.\\SQLEXPRESS;Integrated Security=SSPI;TrustServerCertificate=true;Connection Timeout=120");
            ConString.Items.Add("Server=(localdb)\\MSSQLLocalDB;Integrated Security=true;TrustServerCertificate=true;Connection Timeout=120");
            ConString.SelectedIndex = 0;
            ConString.Focus();
            Started = true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            string Con = ConString.Text.Trim();
            if (Con.Length > 0)
            {
                bool Answer = true;
                // Text containing "windows.net" with Premise checked, or any other text with Cloud
                // checked, must be confirmed; the other combinations save without asking.
                if (Con.Contains("windows.net"))
                {
                    if (Premise.IsChecked ?? false)
                    {
                        Answer = System.Windows.MessageBox.Show(Premise.Content + " is selected !\nAre you sure you want to continue saving ?", "Connection String", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                    }
                }
                else if (Cloud.IsChecked ?? false)
                {
                    Answer = System.Windows.MessageBox.Show(Cloud.Content + " is selected !\nAre you sure you want to continue saving ?", "Connection String", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                }
                if (Answer)
                {
                    // Premise checked gives prefix "L"; anything else, including neither button
                    // checked, gives "A". The hash is computed over this prefix, the string, the
                    // machine tag, the machine name and the hash tag together, so all of them must
                    // be appended before it.
                    Con = ((Premise.IsChecked ?? false) ? "L" : "A") + Con;
                    Con += GlobalStrings.MachineTag + Environment.MachineName + GlobalStrings.HashTag;
                    Con += Utility.ComputeHash(Con);
                    File.WriteAllText(ConnectionString.FileName, Utility.StringToBase64String(Con));
                    IsCancelled = false;
                    Close();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Connection String is empty !", "Connection String", MessageBoxButton.OK, MessageBoxImage.Information);
                ConString.Focus();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Check_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ConString.Text.Trim()))
            {
                // The returned task is not awaited here; CheckConnection itself updates the
                // buttons and status when the open finishes.
                CheckConnection();
            }
        }

        public async Task<bool> CheckConnection()
        {
            bool Done = false;
            CheckButton.IsEnabled = false;
            SaveButton.IsEnabled = false;
            Message.Text = "Checking connectivity. Please wait . . .";
            Wait.IconType = IconType.Wait;
            Wait.StartWait();
            SqlConnection Connection = null;
            try
            {
                // The constructor can throw on a malformed string, which lands in the same catch
                // as a failed open.
                Connection = new SqlConnection(ConString.Text.Trim());
                await Connection.OpenAsync();
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on success and failure alike, so the buttons are re-enabled and the wait
                // indicator stopped whatever the outcome.
                ConnectionString.CloseConnection(Connection);
                CheckButton.IsEnabled = true;
                SaveButton.IsEnabled = true;
                Wait.StopWait();
                if (Done)
                {
                    Message.Text = "Connection succeeded.";
                    Wait.IconType = IconType.Pass;
                }
                else
                {
                    Message.Text = "Connection failed !";
                    Wait.IconType = IconType.Fail;
                }
            }

            return Done;
        }

        private void Server_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Server.IconType = (Premise.IsChecked ?? false) ? IconType.Server : IconType.Cloud;
            }
        }
    }
}
