/*
 * Lets the user delete the current financial year after a written warning and two checks, then
 * runs ONEX.FORCELOGOUT. Window_Loaded writes the warning text. Delete_Click refuses when the
 * new-transaction date lies inside the year and otherwise asks for confirmation. DeleteYearAsync
 * then runs ONEX.DELETEFINYEAR and the logout on one connection. The outcome is kept in the public
 * ShutDown field and in Settings.HasExited. After any attempt Delete is no longer offered, and
 * after a success only the Close Application button remains.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
namespace Dorleno.Configuration
{
    public partial class DeleteYear : Window
    {
        /// <summary>
        /// Set true only when both procedures complete. The finally block in DeleteYearAsync reads
        /// it to choose the success or failure layout, and DeleteYearAsync returns it.
        /// </summary>
        public bool ShutDown;
        public DeleteYear()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The notice is built as one chain of styled runs, all at size 11. Only the name of
            // the inventory value flag is drawn in red.
            this.Notice.AddText(GetYear(), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Heavy, AllColors.LabelBrush, 11)
                .AddLineBreak()
                .AddText("Take enough backups of the database before deleting a financial year. ", System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, AllColors.LabelBrush, 11)
                .AddText("Please ensure that no other user is logged in until the process is completed. ", System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, AllColors.LabelBrush, 11)
                .AddText("Make sure that all accounts are grouped correctly and ", System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, AllColors.LabelBrush, 11)
                .AddText("Included in Inventory Value", System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.Media.Brushes.Red, 11)
                .AddText(" is appropriately checked/unchecked for each item (Goods or Service).", System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, AllColors.LabelBrush, 11)
                .AddLineBreak()
                .AddText("Close the application after completing the process and restart it again to login.", System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, AllColors.LabelBrush, 11);
        }
        public string GetYear()
        {
            // StartDate and EndDate are nullable and .Value throws if either is unset, so this
            // text needs both period bounds loaded. Both dates use the program's own date format
            // string.
            return "Financial Year : " + Settings.StartDate.Value.ToString(Settings.Global.DateFormatString) + " To " + Settings.EndDate.Value.ToString(Settings.Global.DateFormatString);
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Comparisons on nullable dates are false when either side is null, so a missing
            // Today, StartDate or EndDate lets the request go on to confirmation. Example: if
            // Today falls between the period's first and last day, both tests are true and the
            // delete is refused.
            if (Settings.Today >= Settings.StartDate && Settings.Today <= Settings.EndDate)
            {
                _ = MessageBox.Show("Date of New Transactions is " + Settings.Today.Value.ToString(Settings.Global.DateFormatString) + ".\nThis can not be within the financial year to be deleted !\n\nClick on Select Date in Settings panel to change it.", Caption.Text, MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }

            if (MessageBox.Show(GetYear() + "\nAre you sure you want to delete this financial year ?", Caption.Text, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The task is discarded, so Delete_Click returns at once. Results reach the user
                // only through the message panel and ShutDown, because DeleteYearAsync catches its
                // own exceptions.
                _ = this.DeleteYearAsync();
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public async Task<bool> DeleteYearAsync()
        {
            // Disabling BottomPanel while the calls are awaited stops Cancel and Delete from being
            // clicked mid-run. The finally block enables the panel again.
            this.MessagePanel.Visibility = Visibility.Visible;
            this.Wait.Visibility = Visibility.Visible;
            this.Wait.StartWait();
            this.BottomPanel.IsEnabled = false;

            SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new("EXEC ONEX.DELETEFINYEAR @OPERATOR, @SESSION, @FINYEAR, @GROUP, @METHOD, @PERIOD, @DECIMALS; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                Command.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
                Command.Parameters.AddWithValue("@METHOD", Settings.GoodsSetting.Valuation);
                // Unlike GetYear, @PERIOD uses ToLongDateString, which follows the current culture
                // rather than Settings.Global.DateFormatString.
                Command.Parameters.AddWithValue("@PERIOD", Settings.StartDate.Value.ToLongDateString() + " To " + Settings.EndDate.Value.ToLongDateString());
                Command.Parameters.AddWithValue("@DECIMALS", Settings.Global.Decimals);
                // A timeout of 0 removes the time limit, so a long-running deletion is not cut off
                // by the default command timeout.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                // The same command and open connection are reused for the logout. Clearing drops
                // the seven delete parameters before the two logout ones are added again. The
                // logout runs only if the delete did not throw.
                Command.Parameters.Clear();
                Command.CommandText = "EXEC ONEX.FORCELOGOUT @OPERATOR, @SESSION;";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                await Command.ExecuteNonQueryAsync();
                Settings.HasExited = true;
                this.ShutDown = true;
            }
            catch (Exception exception)
            {
                this.ShutDown = false;
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                this.Wait.StopWait();
                this.Wait.Visibility = Visibility.Collapsed;
                // Delete is hidden after every attempt, success or failure, so it cannot be
                // repeated from this window. On failure Cancel remains the only way out.
                this.DeleteButton.Visibility = Visibility.Collapsed;
                if (this.ShutDown)
                {
                    this.CancelButton.Visibility = Visibility.Collapsed;
                    this.ExitButton.Visibility = Visibility.Visible;
                    this.Message.Foreground = System.Windows.Media.Brushes.DarkGreen;
                    this.Message.Text = "Succeeded. Click on Close Application to exit.";
                }
                else
                {
                    this.Message.Foreground = System.Windows.Media.Brushes.Red;
                    this.Message.Text = "Failed. Click on Cancel to exit.";
                }
                this.BottomPanel.IsEnabled = true;
            }
            return this.ShutDown;
        }
    }
}
