/*
 * Shows a wait indicator while settings are reloaded on a background task, then rebinds the
 * full-mode board's document list and message list to the refreshed collections. Window_Loaded
 * starts the indicator and calls ReadData, which awaits ReadSettings. The code after the await
 * runs back on the UI thread through the WPF synchronization context, where the lists are touched.
 * The indicator stops and the window closes on both outcomes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public partial class WaitReadSettings
    {
        public WaitReadSettings()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Wait.StartWait();
            ReadData();
        }

        public async void ReadData()
        {
            // A false result means the connection or Settings.ResetAll threw; ReadSettings has
            // already shown that error.
            if (!await Task.Factory.StartNew(ReadSettings))
            {
                AlertBox.MessageBoxEx("Please save error messages" + "\n" + "and try to login again !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // The selection is saved first because clearing ItemsSource resets it. Setting
                // null before reassigning makes the list re-read Settings.Documents even when it
                // is the same instance.
                var index = Settings.FullModeWindow.Board.DocumentList.SelectedIndex;
                Settings.FullModeWindow.Board.DocumentList.ItemsSource = null;
                Settings.FullModeWindow.Board.DocumentList.ItemsSource = Settings.Documents;
                Settings.FullModeWindow.Board.DocumentList.SelectedIndex = index;

                Settings.FullModeWindow.Board.WMessages.ItemsSource = null;
                Settings.FullModeWindow.Board.WMessages.ItemsSource = Settings.MFormats;

                // The first message format is selected only when at least one exists.
                if (Settings.MFormats.Count > 0)
                {
                    Settings.FullModeWindow.Board.WMessages.SelectedIndex = 0;
                }
            }

            Wait.StopWait();
            Close();
        }
        
        public bool ReadSettings()
        {
            var isOK = false;
            SqlConnection con = null;
            
            try
            {
                con = ConnectionString.GetConnection();
                Settings.ResetAll(con, false);

                isOK = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Reading Saved Settings");
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }

            // Returns true only when ResetAll finished without throwing; the connection is closed
            // either way.
            return isOK;
        }
    }
}
