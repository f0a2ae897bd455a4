/*
 * Window for the batch options: whether batches are simple, which batch name choice is used,
 * expiry and manufacturing dates, the VarCon flag, the singular and plural batch captions, and
 * five custom attribute names. Window_Loaded copies the current Settings into the controls and
 * then sets Started. Save_Click checks the captions and names and writes everything through the
 * ONEX.BATCHSETTINGS procedure. Only when that succeeds does it copy the same values back into
 * Settings and close the window.
 */
namespace Dorleno.Configuration
{
    using Microsoft.Data.SqlClient;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    /// <summary>
    /// Interaction logic for BatchSettings.xaml
    /// </summary>
    public partial class BatchSettings : Window, IComponentConnector
    {
        /// <summary>
        /// Stays false until Window_Loaded has copied the settings into the controls, so change
        /// handlers such as Simple_Checked can ignore events raised by those assignments.
        /// </summary>
        public bool Started;

        public BatchSettings()
        {
            this.InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Simple.IsChecked = Settings.SimpleBatch;

            // The stored BatchName is an index into the list's items, and it is saved back from
            // SelectedIndex.
            this.BatchName.SelectedIndex = Settings.BatchName;

            this.Expiry.IsChecked = Settings.UseExpiry;

            this.ManDate.IsChecked = Settings.UseManDate;

            this.VarCon.IsChecked = Settings.VarCon;

            this.DetailsVisibility();

            this.CaptionBatch.Text = Settings.BatchCaption;

            this.Plural.Text = Settings.BatchesCaption;

            this.BFields.IsChecked = Settings.BFields;

            this.BLength.Text = Settings.BLength;
            this.BWidth.Text = Settings.BWidth;
            this.BHeight.Text = Settings.BHeight;

            this.BWeight.Text = Settings.BWeight;
            this.BVolume.Text = Settings.BVolume;

            this.Started = true;
        }

        private void DetailsVisibility()
        {
        }

        private void Simple_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                this.DetailsVisibility();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Validates, saves to the database, then updates Settings, in that order. If validation or
        /// the procedure fails, the error is shown, Settings keep their old values and the window
        /// stays open.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;

            SqlConnection connection = null;

            try
            {
                string batch = this.CaptionBatch.Text.Trim();

                string batches = this.Plural.Text.Trim();

                // Captions are trimmed first, so a caption of only spaces counts as empty.
                if (string.IsNullOrEmpty(batch) == true || string.IsNullOrEmpty(batches) == true)
                {
                    throw new DorlenoException("Batch Caption(s) are empty !");
                }

                // Each of the five attribute names must have text after trimming; one blank name
                // rejects the whole save.
                if (string.IsNullOrEmpty(this.BLength.Text.Trim()) || string.IsNullOrEmpty(this.BWidth.Text.Trim()) || string.IsNullOrEmpty(this.BHeight.Text.Trim()) || string.IsNullOrEmpty(this.BWeight.Text.Trim()) || string.IsNullOrEmpty(this.BVolume.Text.Trim()))
                {
                    throw new DorlenoException("Custom Attribute(s) Name\ncan not be empty !");
                }

                connection = ConnectionString.GetConnection();

                SqlCommand command = new SqlCommand("EXEC ONEX.BATCHSETTINGS @OPERATOR, @SESSION, @SIMPLEBATCH, @BATCHNAME, @USEEXPIRY, @USEMANDATE, @VARCON, @BATCH, @BATCHES, @BFIELDS, @BLENGTH, @BWIDTH, @BHEIGHT, @BWEIGHT, @BVOLUME;", connection);

                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);

                command.Parameters.AddWithValue("@SESSION", Settings.Session);

                // Check box states are sent as 'Y' or 'N', and GetValueOrDefault turns an unset
                // (null) state into 'N'.
                command.Parameters.AddWithValue("@SIMPLEBATCH", this.Simple.IsChecked.GetValueOrDefault() ? "Y" : "N");

                command.Parameters.AddWithValue("@BATCHNAME", this.BatchName.SelectedIndex);

                command.Parameters.AddWithValue("@USEEXPIRY", this.Expiry.IsChecked.GetValueOrDefault() ? "Y" : "N");

                command.Parameters.AddWithValue("@USEMANDATE", this.ManDate.IsChecked.GetValueOrDefault() ? "Y" : "N");

                command.Parameters.AddWithValue("@VARCON", this.VarCon.IsChecked.GetValueOrDefault() ? "Y" : "N");

                command.Parameters.AddWithValue("@BATCH", batch);

                command.Parameters.AddWithValue("@BATCHES", batches);

                command.Parameters.AddWithValue("@BFIELDS", this.BFields.IsChecked.GetValueOrDefault() ? "Y" : "N");

                command.Parameters.AddWithValue("@BLENGTH", this.BLength.Text.Trim());

                command.Parameters.AddWithValue("@BWIDTH", this.BWidth.Text.Trim());

                command.Parameters.AddWithValue("@BHEIGHT", this.BHeight.Text.Trim());

                command.Parameters.AddWithValue("@BWEIGHT", this.BWeight.Text.Trim());

                command.Parameters.AddWithValue("@BVOLUME", this.BVolume.Text.Trim());

                command.ExecuteNonQuery();

                // Settings are updated only after ExecuteNonQuery returns, so the in-memory values
                // match what the procedure accepted.
                Settings.SimpleBatch = this.Simple.IsChecked.Value;

                Settings.BatchName = this.BatchName.SelectedIndex;

                Settings.UseExpiry = this.Expiry.IsChecked.Value;

                Settings.UseManDate = this.ManDate.IsChecked.Value;

                Settings.VarCon = this.VarCon.IsChecked.Value;

                Settings.BatchCaption = batch;

                Settings.BatchesCaption = batches;

                Settings.BFields = this.BFields.IsChecked.Value;

                Settings.BLength = this.BLength.Text.Trim();
                Settings.BWidth = this.BWidth.Text.Trim();
                Settings.BHeight = this.BHeight.Text.Trim();
                Settings.BWeight = this.BWeight.Text.Trim();
                Settings.BVolume = this.BVolume.Text.Trim();

                success = true;
            }
            catch (Exception ex)
            {
                success = false;

                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }

            // The window closes only on success, which lets the user correct the input after an
            // error.
            if (success == true)
            {
                this.Close();
            }
        }
    }
}
