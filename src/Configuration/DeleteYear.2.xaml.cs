/*
 * Deletes the current financial year after warnings and a confirmation, then forces the session to
 * log out so the application must be restarted. Delete_Click refuses when the date for new
 * transactions falls inside the year, asks for confirmation, and starts DeleteYearAsync. That
 * method runs ONEX.DELETEFINYEAR and then ONEX.FORCELOGOUT on one connection. The outcome is kept
 * in ShutDown and shown in the message panel, where the buttons are swapped so only cancel or
 * close-application remains.
 */
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{
    public partial class DeleteYear : Window
    {
        /// <summary>
        /// True only after both procedures complete. DeleteYearAsync sets it and also returns it.
        /// </summary>
        public bool ShutDown;

        public DeleteYear()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the warning as one chain: the year heading in heavy weight, then the
            // cautions, with the phrase about the inventory-value flag drawn in red.
            Notice.AddText(GetYear(), System.Windows.FontStyles.Normal, FontWeights.Heavy, AllColors.LabelBrush, 11, "Arial").AddLineBreak().AddText("Take enough backups of the database before deleting a financial year. ", System.Windows.FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial").AddText("Please ensure that no other user is logged in until the process is completed. ", System.Windows.FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial").AddText("Make sure that all accounts are grouped correctly and ", System.Windows.FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial").AddText("Included in Inventory Value", System.Windows.FontStyles.Normal, FontWeights.Normal, System.Windows.Media.Brushes.Red, 11, "Arial").AddText(" is appropriately checked/unchecked for each item (Goods or Service).", System.Windows.FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial").AddLineBreak().AddText("Close the application after completing the process and restart it again to login.", System.Windows.FontStyles.Normal, FontWeights.Normal, AllColors.LabelBrush, 11, "Arial");
        }

        public string GetYear()
        {
            // Both dates use the global date format, joined by " To " after the "Financial Year :
            // " label.
            return "Financial Year : " + Settings.StartDate.Value.ToString(Settings.Global.DateFormatString) + " To " + Settings.EndDate.Value.ToString(Settings.Global.DateFormatString);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Both comparisons are inclusive, so a transaction date on either boundary counts as
            // inside; e.g. Today equal to StartDate is blocked.
            if (Settings.Today.Value >= Settings.StartDate && Settings.Today <= Settings.EndDate)
            {
                MessageBox.Show("Date of New Transactions is " + Settings.Today.Value.ToString(Settings.Global.DateFormatString) + ".\nThis can not be within the financial year to be deleted !\n\nClick on Select Date in Settings panel to change it.", Caption.Text, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (MessageBox.Show(GetYear() + "\nAre you sure you want to delete this financial year ?", Caption.Text, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The returned task is not awaited. The handler returns at once, and
                // DeleteYearAsync reports its own outcome in the window.
                DeleteYearAsync();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public async Task<bool> DeleteYearAsync()
        {
            // The wait indicator and the disabled bottom panel keep the buttons unusable while the
            // deletion runs.
            MessagePanel.Visibility = Visibility.Visible;
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            BottomPanel.IsEnabled = false;

            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEFINYEAR @OPERATOR, @SESSION, @FINYEAR, @GROUP, @METHOD, @PERIOD, @DECIMALS; ", Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@FINYEAR", Settings.FinYear);
                Command.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
                Command.Parameters.AddWithValue("@METHOD", Settings.GoodsSetting.Valuation);
                Command.Parameters.AddWithValue("@PERIOD", $"{Settings.StartDate.Value.ToLongDateString()} To {Settings.EndDate.Value.ToLongDateString()}");
                Command.Parameters.AddWithValue("@DECIMALS", Settings.Global.Decimals);

                // Zero removes the command timeout, so the deletion can run as long as it needs.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // The same command and connection are reused for the logout, so the old parameters
                // are cleared and the two needed are added again. This step is reached only if the
                // deletion did not throw.
                Command.Parameters.Clear();

                Command.CommandText = "EXEC ONEX.FORCELOGOUT @OPERATOR, @SESSION;";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                await Command.ExecuteNonQueryAsync();

                Settings.HasExited = true;
                ShutDown = true;
            }
            catch (System.Exception exception)
            {
                ShutDown = false;
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                // The delete button is hidden on both outcomes, so the deletion cannot be started
                // a second time from this window.
                DeleteButton.Visibility = Visibility.Collapsed;

                // On success the cancel button gives way to the exit button, because the session
                // has been force-logged out and the user is told to close the application.
                if (ShutDown)
                {
                    CancelButton.Visibility = Visibility.Collapsed;
                    ExitButton.Visibility = Visibility.Visible;
                    Message.Foreground = System.Windows.Media.Brushes.DarkGreen;
                    Message.Text = "Succeeded. Click on Close Application to exit.";
                }
                else
                {
                    Message.Foreground = System.Windows.Media.Brushes.Red;
                    Message.Text = "Failed. Click on Cancel to exit.";
                }

                BottomPanel.IsEnabled = true;
            }

            return ShutDown;
        }
    }
}
