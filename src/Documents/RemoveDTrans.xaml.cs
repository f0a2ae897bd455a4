/*
 * Asks for a date range and, after a Yes/No confirmation, runs a stored procedure that deletes
 * audit-trail transactions in that range. Save_Click checks the period and starts
 * RemoveTransactionsAsync without waiting for it. That method locks the panels and shows a wait
 * indicator while the command runs, restores them whatever the outcome, and closes the window only
 * on success.
 */
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;

namespace Dorleno.Documents
{
    public partial class RemoveDTrans : Window
    {

        public RemoveDTrans()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Caprtion.Text = "C A U T I O N\nPlease ensure that these records are no more required legally.\nThis process will delete all Audit Trail Transactions in the selected period\nfrom the database to conserve space. This operation will be logged.";
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure you want to\nremove all deleted transactions from the disk ?", Caption.Text, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                try
                {
                    // Equal dates are allowed; only a From date later than the To date is
                    // rejected.
                    DateTime AN = From.Date.Value.GetJustDate();
                    DateTime AP = To.Date.Value.GetJustDate();
                    if (AN > AP) throw new DorlenoException("Invalid Period !");
                    // Not awaited, so the click returns while the removal runs;
                    // RemoveTransactionsAsync shows its own errors and result.
                    _ = RemoveTransactionsAsync(AN, AP);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Caption.Text);
                }
        }
        public async Task<bool> RemoveTransactionsAsync(DateTime FromDate, DateTime ToDate)
        {
            bool R;
            TopPanel.IsEnabled = false;
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // CommandTimeout 0 removes SqlClient's time limit, so a long-running deletion is
                // not cut off.
                Microsoft.Data.SqlClient.SqlCommand C = new("EXEC ONEX.REMOVEDELETEDTRANS @OPERATOR, @SESSION, @FROM, @TO, @PERIOD; ", Connection)
                { CommandTimeout = 0 };
                // Operator and session go to the procedure along with the range; @PERIOD is a
                // readable text of the range, built with the current culture's long date format.
                C.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                C.Parameters.AddWithValue("@SESSION", Settings.Session);
                C.Parameters.AddWithValue("@FROM", FromDate);
                C.Parameters.AddWithValue("@TO", ToDate);
                C.Parameters.AddWithValue("@PERIOD", $"{FromDate.ToLongDateString()} To {ToDate.ToLongDateString()}");
                _ = await C.ExecuteNonQueryAsync();
                R = true;
            }
            catch (Exception ex)
            {
                R = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on success and failure alike, so the panels are never left disabled;
                // Connection is still null here if opening it failed.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Collapsed;
                TopPanel.IsEnabled = true;
                BottomPanel.IsEnabled = true;
            }
            // On failure the error has already been shown, and the window stays open for another
            // try.
            if (R)
            {
                AlertBox.MessageBoxEx("Process completed successfully.", Caption.Text, MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
            return R;
        }
    }
}
