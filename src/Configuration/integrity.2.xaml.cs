/*
 * Runs a database integrity restore as soon as the window loads, then reports the result. One
 * command object runs three texts in order: SQL from CommonSQL.RemoveProcedureSQL for
 * ONEX.RESTOREINTEGRITY, the script from MaintenanceFunctions.RestoreIntegrity, and finally that
 * procedure with the operator and session. Whatever the outcome, the wait indicator stops, the
 * message and icon are set, and Exit is enabled. On success, settings are reloaded through a
 * WaitReadSettings dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for Integrity.xaml
    /// </summary>
    public partial class Integrity : Window
    {
        public Integrity()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Wait.StartWait();

            // Not awaited. Window_Loaded returns at the first await inside ReStore, and the rest
            // continues later on the UI context.
            ReStore();
        }

        public async Task<bool> ReStore()
        {
            bool Done = false;
            
            Wait.StartWait();

            SqlConnection Connection = null;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                // A CommandTimeout of 0 lets each step run without a time limit.
                SqlCommand Command = new SqlCommand()
                {
                    Connection = Connection,
                    CommandText = CommonSQL.RemoveProcedureSQL("ONEX.RESTOREINTEGRITY"),
                    CommandTimeout = 0
                };

                await Command.ExecuteNonQueryAsync();

                Command.CommandText = MaintenanceFunctions.RestoreIntegrity();
                await Command.ExecuteNonQueryAsync();

                // Parameters are added only now, because the two earlier texts take none.
                Command.CommandText = "EXEC ONEX.RESTOREINTEGRITY @OPERATOR, @SESSION;";
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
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
                ConnectionString.CloseConnection(Connection);

                // These run in finally so the window always leaves its waiting state and Exit
                // becomes usable, even after an error.
                Wait.StopWait();
                Wait.IconType = Done ? IconType.Yes : IconType.No;
                Message.Text = "Restore data integrity" + (Done == true ? " completed." : " failed. Please try again.");
                ExitButton.IsEnabled = true;
            }

            if (Done == true)
            {                
                ReadSettings();
            }

            // Returns true in both outcomes; success or failure is shown only through Message and
            // the icon.
            return true;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void ReadSettings()
        {
            WaitReadSettings OpenWindow = new WaitReadSettings() { Owner = this };
            OpenWindow.ShowDialog();
        }
    }
}
