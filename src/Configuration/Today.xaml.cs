/*
 * Sets the working date (Settings.Today) on the server and, when the server reports new prices for
 * that date, offers to run a price update. A caller may preset SysDate and hand in an open
 * Connection. Save_Click then marks that connection as external, and neither method closes it.
 * Save_Click writes the date through ONEX.TODAYWRITE and reads its PRICEUPDATE output flag. It
 * then either closes the window or starts UpdatePriceAsync, which disables the inputs, runs
 * ONEX.UPDATEPRICE with no time limit and reports the result in Message.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{    
    public partial class Today : Window
    {   
        /// <summary>
        /// Optional date from the caller; when set it replaces the default chosen in Window_Loaded.
        /// </summary>
        public DateTime? SysDate;
        public SqlConnection Connection;
        /// <summary>
        /// Becomes true once Save_Click finds Connection already set; from then on both methods
        /// leave that connection open.
        /// </summary>
        public bool ExternalConnection;

        public Today()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
            // Settings.Today is used only if it lies within StartDate..EndDate inclusive. For
            // example, a Today later than EndDate opens the picker on StartDate.
            Date.OriginalDate = (Settings.Today >= Settings.StartDate && Settings.Today <= Settings.EndDate) ? Settings.Today : Settings.StartDate;
            if (SysDate != null)
            {
                Date.OriginalDate = SysDate;
            }
        }
        
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            bool OpenPriceDialog = false;            
            try
            {
                if (Connection == null)
                {
                    Connection = ConnectionString.GetConnection();
                }
                else
                {
                    ExternalConnection = true;
                }
                SqlCommand Command = new SqlCommand("EXEC ONEX.TODAYWRITE @OPERATOR, @SESSION, @DATE, @PRICEUPDATE OUTPUT;", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                // The output flag is a single char; only "Y" leads to the price prompt.
                Command.Parameters.Add("@PRICEUPDATE", SqlDbType.Char, 1);
                Command.Parameters["@PRICEUPDATE"].Direction = ParameterDirection.Output;
                Command.ExecuteNonQuery();                
                // Settings.Today is updated only after the procedure succeeds; an exception skips
                // this and leaves Done false.
                Settings.Today = Date.Date.Value.Date.GetJustDate();
                if ((string)Command.Parameters["@PRICEUPDATE"].Value == "Y")
                {
                    OpenPriceDialog = true;
                }
                Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // A connection opened here is closed and cleared, so a later save or
                // UpdatePriceAsync opens a fresh one.
                if (!ExternalConnection)
                {
                    ConnectionString.CloseConnection(Connection);
                    Connection = null;
                }
            }
            if (Done)
            {
                if (OpenPriceDialog)
                {
                    if (AlertBox.MessageBoxEx("Date : " + Date.Date.Value.Date.GetJustDate().ToLongDateString() + "\nNew prices are available. Update prices ?", "Update prices", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The window stays open so UpdatePriceAsync can show its result message.
                        UpdatePriceAsync();
                    }
                    else
                    {
                        Close();
                    }
                }
                else
                {
                    Close();
                }
            }
            else
            {
                // After a failure the window stays open with focus back on the date so the user
                // can retry.
                Date.Focus();
            }
        }

        public async Task<bool> UpdatePriceAsync()
        {            
            bool Done = false;            
            MiddlePanel.IsEnabled = false;
            SaveButton.IsEnabled = false;
            CancelButton.Content = "_Exit";
            BottomPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            try
            {
                if (!ExternalConnection)
                {
                    // Save_Click has already closed and cleared its own connection, so a new one
                    // is opened here.
                    Connection = await ConnectionString.GetConnectionAsync();
                }
                SqlCommand Command = new SqlCommand("EXEC ONEX.UPDATEPRICE @OPERATOR, @SESSION, @DATE, @DATESTRING; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@DATE", Date.Date.Value.Date.GetJustDate());
                Command.Parameters.AddWithValue("@DATESTRING", Date.Date.Value.Date.GetJustDate().ToLongDateString());
                // A timeout of 0 removes the time limit, since the update can run long.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();                
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                if (!ExternalConnection)
                {
                    ConnectionString.CloseConnection(Connection);
                }
                // Only BottomPanel is re-enabled. MiddlePanel and SaveButton stay disabled, so the
                // date cannot be saved again in this window, and Message reports success or
                // failure.
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                BottomPanel.IsEnabled = true;
                Message.Text = "Update prices " + (Done ? "succeeded." : "failed.");
            }
            return Done;
        }
    }
}
