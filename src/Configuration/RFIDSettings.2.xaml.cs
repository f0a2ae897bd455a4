/*
 * Lets the operator view and change the RFID encoding settings kept in Settings, save them through
 * a stored procedure, and try EPC and GTIN-14 conversions using the values currently on screen. On
 * load the controls are filled from Settings, and then EnableControls decides which ones can be
 * edited, based on Settings.RFIDEnabled. While RFID is not enabled, only the enable button works.
 * Enabling runs a database procedure behind a wait indicator and, on success, sets
 * Settings.RFIDEnabled and reruns EnableControls. Saving validates the inputs, may ask for
 * confirmation, and closes the window only when the database call succeeds.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Configuration
{
    public partial class RFIDSettings : Window
    {
        public RFIDSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        /// <summary>
        /// Every field is loaded from Settings before EnableControls runs, because EnableControls
        /// may reset the RFID checkbox and Settings.RFID when RFID is not enabled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BCaption.Text = "Number of Bits for " + Settings.BatchesCaption;
            RFID.IsChecked = Settings.RFID;
            Filter.Amount = Settings.Filter;
            Partition.Amount = Settings.Partition;
            BatchBits.Amount = Settings.BatchBits;
            Indicator.Text = Settings.Indicator;
            CompanyPrefix.Text = Settings.CompanyPrefix;
            EnableControls();
        }
        /// <summary>
        /// Turns the editing controls and the enable button on and off in opposite directions, so
        /// only one path is open: editing and saving when RFID is enabled, the enable button
        /// otherwise.
        /// </summary>
        private void EnableControls()
        {
            RFID.IsEnabled = Settings.RFIDEnabled;
            Filter.IsEnabled = Settings.RFIDEnabled;
            Partition.IsEnabled = Settings.RFIDEnabled;
            BatchBits.IsEnabled = Settings.RFIDEnabled;
            Indicator.IsEnabled = Settings.RFIDEnabled;
            CompanyPrefix.IsEnabled = Settings.RFIDEnabled;
            RFIDButton.IsEnabled = !Settings.RFIDEnabled;
            SaveButton.IsEnabled = Settings.RFIDEnabled;

            if (Settings.RFIDEnabled)
                RFID.IsChecked = Settings.RFID;
            else
            {
                // When RFID is not enabled, the flag in Settings is cleared along with the
                // checkbox, so a stored true does not stay in memory.
                Settings.RFID = false;
                RFID.IsChecked = Settings.RFID;
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Disables the whole window and shows the wait state. StopWait must follow, and
        /// EnableRFIDAsync calls it from its finally block.
        /// </summary>
        private void StartWait()
        {
            IsEnabled = false;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
        }
        private void StopWait()
        {
            Message.Visibility = Visibility.Collapsed;
            Wait.StopWait();
            IsEnabled = true;
        }
        /// <summary>
        /// A failed validation throws a DorlenoException, which the same catch as database errors
        /// shows to the user. Result stays false, so the window closes only after the procedure has
        /// run. If validation fails or the user declines, Connection is still null when it reaches
        /// CloseConnection.
        /// </summary>
        private void SaveSettings()
        {
            bool Result = false;
            SqlConnection Connection = null;
            try
            {
                int F = (int)Filter.Amount;
                if (F < 0 || F > 7)
                    throw new DorlenoException("Filter should be between 0-7 !");

                int P = (int)Partition.Amount;
                if (P < 0 || P > 6)
                    throw new DorlenoException("Partition should be between 0-6 !");

                int B = (int)BatchBits.Amount;
                if (B < 0 || B > 20)
                    throw new DorlenoException("Number of Bits for " + Settings.BatchesCaption + " should be betwen 0-20 !");
                // After trimming, the indicator must be exactly one character, so both an empty
                // box and "AB" fail. The company prefix is not checked.
                string ID = Indicator.Text.Trim();
                if (ID.Length != 1)
                    throw new DorlenoException("Please provide the value of Indicator !");

                string Company = CompanyPrefix.Text.Trim();

                bool Continue = true;
                // The 36 bits are split into B bits for batches and 36 - B for serial numbers
                // within a batch. For example, B = 20 passes strings of twenty and sixteen '1'
                // characters to GetValue. When B is 0, no split is shown and saving goes ahead
                // without a question.
                if (B > 0)
                {
                    double Batches = RFIDDecoder.GetValue(new string('1', B));
                    double S = RFIDDecoder.GetValue(new string('1', 36 - B));
                    string Message = "Possible number of " + Settings.BatchesCaption + " for each item : " + Batches.ToString();
                    Message += "\nPossible number of Serial Numbers for each " + Settings.BatchCaption + " : " + S.ToString();
                    Message += "\n\nAre you sure you want to continue saving ?";
                    Continue = AlertBox.MessageBoxEx(Message, Settings.BatchesCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                }

                // If the user declines, the database call is skipped, Result stays false and the
                // window stays open for changes.
                if (Continue)
                {
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new("EXEC ONEX.RFIDSETTING @OPERATOR, @SESSION, @RFID, @FILTER, @PARTITION, @BATCHBITS, @INDICATOR, @COMPANYPREFIX;", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // IsChecked is a nullable bool, so comparing it with true sends "N" for both
                    // unchecked and indeterminate.
                    Command.Parameters.AddWithValue("@RFID", RFID.IsChecked == true ? "Y" : "N");
                    Command.Parameters.AddWithValue("@FILTER", F);
                    Command.Parameters.AddWithValue("@PARTITION", P);
                    Command.Parameters.AddWithValue("@BATCHBITS", B);
                    Command.Parameters.AddWithValue("@INDICATOR", ID);
                    Command.Parameters.AddWithValue("@COMPANYPREFIX", Company);
                    Command.ExecuteNonQuery();
                    Result = true;
                }
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (Result)
                Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }
        /// <summary>
        /// Empty input leaves the previous result text as it was. In debug mode the decoder's raw
        /// values are shown even when the EPC is not recognized.
        /// </summary>
        private void Get_GTN(object sender, RoutedEventArgs e)
        {
            string EPC = this.EPC.Text.Trim();
            if (EPC.Length > 0)
            {
                RFIDResult Result = RFIDDecoder.GetGTIN(EPC);
                if (Result.IsValid)
                    this.GTINResult.Text = Result.GTIN14 + " Serial Number : " + Result.SerialNumber;
                else
                    this.GTINResult.Text = "Unrecognized EPC";
                if (Settings.IsDebug)
                    AlertBox.MessageBoxEx(Result.RFIDValues(), "RFID", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Uses the serial number, filter and partition currently on screen rather than the saved
        /// settings, so unsaved edits can be tried out.
        /// </summary>
        private void Get_EPC(object sender, RoutedEventArgs e)
        {
            string GTIN = this.GTIN.Text.Trim();
            if (GTIN.Length > 0)
            {
                EPCResult Result = RFIDDecoder.GetEPC(GTIN, (int)SerialNumber.Amount, 0, (double)Filter.Amount, (double)Partition.Amount);
                if (Result.IsValid)
                    this.EPCResult.Text = Result.EPC;
                else
                    this.EPCResult.Text = "Invalid GTIN-14 or RFID Settings";
                if (Settings.IsDebug)
                    AlertBox.MessageBoxEx(Result.RFIDValues(), "RFID", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// On failure the error is reported and false is returned. The finally block always closes
        /// the connection and lifts the wait state. CommandTimeout 0 lets the procedure run with no
        /// time limit.
        /// </summary>
        public async Task<bool> EnableRFIDAsync()
        {
            bool Result = false;
            SqlConnection connection = null;
            try
            {
                StartWait();
                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new("EXEC ONEX.ENABLERFID @OPERATOR, @SESSION;", connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                Result = true;
            }
            catch (Exception Error)
            {
                Result = false;
                ExceptionMessage.ShowError(Error, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopWait();
            }
            if (Result)
            {
                AlertBox.MessageBoxEx("RFID is enabled !", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                Settings.RFIDEnabled = true;
                EnableControls();
            }
            return Result;
        }
        private async void RFID_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Enable RFID ?", "RFID", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                await EnableRFIDAsync();
        }
    }
}
