/*
 * Shows and saves the RFID encoding settings and offers two on-screen converters between an EPC
 * and a GTIN-14 with serial number. On load the controls are filled from the shared Settings
 * object, and EnableControls locks or unlocks them from Settings.RFIDEnabled. EnableRFIDAsync must
 * succeed before editing is possible. Saving first checks the field ranges, may ask for
 * confirmation, and then sends every value to the ONEX.RFIDSETTING procedure. The two converters
 * read the on-screen Filter and Partition values, not the saved ones.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{
    public partial class RFIDSettings : Window
    {
        public RFIDSettings() { InitializeComponent(); CommonProperties.SetWindowProperties(this); }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BCaption.Text = "Number of Bits for " + Settings.BatchesCaption;
            RFID.IsChecked = Settings.RFID;
            Filter.Amount = (decimal)Settings.Filter;
            Partition.Amount = (decimal)Settings.Partition;
            BatchBits.Amount = Settings.BatchBits;
            Indicator.Text = Settings.Indicator;
            CompanyPrefix.Text = Settings.CompanyPrefix;
            // The stored code maps to a list position: "L" to 2 and "W" to 1. Any other value,
            // including null, selects 0, which SaveSettings writes back as "B".
            EPCLocation.SelectedIndex = Settings.EPCLocation == "L" ? 2 : (Settings.EPCLocation == "W" ? 1 : 0);
            EnableControls();
        }
        /// <summary>
        /// The editable fields and Save are enabled only when RFID is enabled. The Enable button
        /// works the other way. While RFID is disabled, the in-memory RFID flag is forced to false
        /// so the checkbox can never show it as on.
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
            if (Settings.RFIDEnabled) { RFID.IsChecked = Settings.RFID; }
            else { Settings.RFID = false; RFID.IsChecked = Settings.RFID; }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }
        /// <summary>
        /// Disabling the whole window stops any clicks while the long database call is running.
        /// StopWait reverses these steps in the opposite order.
        /// </summary>
        private void StartWait() { IsEnabled = false; Message.Visibility = Visibility.Visible; Wait.StartWait(); }
        private void StopWait() { Message.Visibility = Visibility.Hidden; Wait.StopWait(); IsEnabled = true; }
        private void SaveSettings()
        {
            bool Done = false; SqlConnection Connection = null;
            try
            {
                // Casting the decimal to int drops the fraction toward zero, so 7.9 becomes 7 and
                // passes this check. Every failed check throws a DorlenoException; the catch below
                // shows it, Done stays false and the window stays open.
                int Filter = (int)this.Filter.Amount; if (Filter < 0 || Filter > 7) { throw new DorlenoException("Filter should be between 0-7 !"); }
                int Partition = (int)this.Partition.Amount; if (Partition < 0 || Partition > 6) { throw new DorlenoException("Partition should be between 0-6 !"); }
                int BatchBits = (int)this.BatchBits.Amount; if (BatchBits < 0 || BatchBits > 20) { throw new DorlenoException("Number of Bits for " + Settings.BatchesCaption + " should be betwen 0-20 !"); }
                // After trimming, the Indicator must be exactly one character. An empty value or
                // one of two or more characters is rejected.
                string Indicator = this.Indicator.Text.Trim(); if (Indicator.Length != 1) { throw new DorlenoException("Please provide the value of Indicator !"); }
                string CompanyPrefix = this.CompanyPrefix.Text.Trim();
                bool Valid = true;
                // The question is asked only when some bits go to batches. With BatchBits 0, Valid
                // stays true and saving goes ahead without asking. Both counts come from strings
                // made only of '1' characters, BatchBits long and 36 - BatchBits long.
                if (BatchBits > 0)
                {
                    double PossibleBatches = RFIDDecoder.GetValue(new('1', BatchBits));
                    double PossibleSerialNumbers = RFIDDecoder.GetValue(new('1', 36 - BatchBits));
                    string Message = "Possible number of " + Settings.BatchesCaption + " for each item : " + PossibleBatches.ToString() + "\n";
                    Message += "Possible number of Serial Numbers for each " + Settings.BatchCaption + " : " + PossibleSerialNumbers.ToString() + "\n\n";
                    Message += "Are you sure you want to continue saving ?";
                    // Answering No leaves Done false, so nothing is written and the window stays
                    // open.
                    Valid = AlertBox.MessageBoxEx(Message, Settings.BatchesCaption, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes ? true : false;
                }
                if (Valid)
                {
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new("EXEC ONEX.RFIDSETTING @OPERATOR, @SESSION, @RFID, @FILTER, @PARTITION, @BATCHBITS, @INDICATOR, @COMPANYPREFIX, @LOCATION, @EPCLOCATION;", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@RFID", (RFID.IsChecked.GetValueOrDefault() ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@FILTER", Filter);
                    Command.Parameters.AddWithValue("@PARTITION", Partition);
                    Command.Parameters.AddWithValue("@BATCHBITS", BatchBits);
                    Command.Parameters.AddWithValue("@INDICATOR", Indicator);
                    Command.Parameters.AddWithValue("@COMPANYPREFIX", CompanyPrefix);
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    string LocType = EPCLocation.SelectedIndex == 0 ? "B" : (EPCLocation.SelectedIndex == 1 ? "W" : "L");
                    Command.Parameters.AddWithValue("@EPCLOCATION", LocType);
                    Command.ExecuteNonQuery();
                    // Only the EPC location is copied back into Settings here, and only after the
                    // procedure has succeeded. A failure keeps the earlier value.
                    Settings.EPCLocation = LocType;
                    Done = true;
                }
            }
            catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
            finally { ConnectionString.CloseConnection(Connection); }
            if (Done) { Close(); }
        }
        private void Save_Click(object sender, RoutedEventArgs e) { SaveSettings(); }
        private void Get_GTN(object sender, RoutedEventArgs e)
        {
            // If the field is empty or holds only spaces, nothing happens and the result text is
            // left as it was.
            string EPC = this.EPC.Text.Trim();
            if (EPC.Length > 0)
            {
                RFIDResult Result = RFIDDecoder.GetGTIN(EPC);
                GTINResult.Text = Result.IsValid ? Result.GTIN14 + " Serial Number : " + Result.SerialNumber : "Unrecognized EPC";
                if (Settings.IsDebug) { AlertBox.MessageBoxEx(Result.RFIDValues(), "RFID", MessageBoxButton.OK, MessageBoxImage.Information, false); }
            }
        }
        private void Get_EPC(object sender, RoutedEventArgs e)
        {
            string GTIN = this.GTIN.Text.Trim();
            if (GTIN.Length > 0)
            {
                // The conversion uses the Filter and Partition now on screen, even if they have
                // not been saved. The serial number is cut to an int.
                EPCResult Result = RFIDDecoder.GetEPC(GTIN, (int)SerialNumber.Amount, 0, (double)Filter.Amount, (double)Partition.Amount);
                EPCResult.Text = Result.IsValid ? Result.EPC : "Invalid GTIN-14 or RFID Settings";
                if (Settings.IsDebug) { AlertBox.MessageBoxEx(Result.RFIDValues(), "RFID", MessageBoxButton.OK, MessageBoxImage.Information, false); }
            }
        }
        public async Task<bool> EnableRFIDAsync()
        {
            bool Done = false; SqlConnection connection = null;
            try
            {
                StartWait();
                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new("EXEC ONEX.ENABLERFID @OPERATOR, @SESSION;", connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // A CommandTimeout of 0 lets the procedure run with no time limit.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception ex) { Done = false; ExceptionMessage.ShowError(ex, Title); }
            finally { ConnectionString.CloseConnection(connection); StopWait(); }
            if (Done)
            {
                AlertBox.MessageBoxEx("RFID is enabled !", Title, MessageBoxButton.OK, MessageBoxImage.Information, false);
                // The settings flag is set before EnableControls, because EnableControls reads
                // that flag to unlock the fields.
                Settings.RFIDEnabled = true; EnableControls();
            }
            return Done;
        }
        private async void RFID_Click(object sender, RoutedEventArgs e) { if (AlertBox.MessageBoxEx("Enable RFID ?", "RFID", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes) { await EnableRFIDAsync(); } }
    }
}
