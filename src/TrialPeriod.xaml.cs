/*
 * Shows a dialog where the user picks a trial start date, confirms the resulting period, and
 * records it in the database. On acceptance one command runs three statements against the
 * connection: the SQL from CommonSQL.RemoveProcedureSQL for ONEX.TRIALSTART, the SQL from
 * SettingsSQL.TrialStart, and an EXEC of that procedure with the operator, session and chosen
 * date. Settings.TrialStart and IsCancelled change only when all three succeed, so the caller
 * reads IsCancelled after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public partial class TrialPeriod
    {
        /// <summary>
        /// Starts true so that closing through Exit or the title bar reports cancellation; only a
        /// successful Accept clears it.
        /// </summary>
        public bool IsCancelled = true;

        public TrialPeriod()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Version.Text = Settings.Global.Version;
            BeginDate.OriginalDate = DateExtension.GetJustDate(DateTime.Now);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            var date = BeginDate.Date.Value.Date;
            // The end date is the chosen date plus RegUser.TrialPeriod days, so a value of 30
            // shows an end date thirty days after the start.
            if (AlertBox.MessageBoxEx("Trial Mode Period\n" + "From " + date.ToLongDateString() + " To " + date.AddDays(RegUser.TrialPeriod).ToLongDateString() + "\n\n" + "Accept Trial Mode Period ?", "Trial Mode Period", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                var isError = false;
                SqlConnection con = null;

                try
                {
                    con = ConnectionString.GetConnection();

                    var comm = new SqlCommand(CommonSQL.RemoveProcedureSQL("ONEX.TRIALSTART"), con);
                    comm.ExecuteNonQuery();

                    comm.CommandText = SettingsSQL.TrialStart();
                    comm.ExecuteNonQuery();

                    // Parameters are added only for this third statement; the two earlier
                    // statements run with an empty parameter collection.
                    comm.CommandText = "EXEC ONEX.TRIALSTART @OPERATOR, @SESSION, @DATE; ";
                    comm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    comm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    comm.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(BeginDate.Date.Value.Date));
                    comm.ExecuteNonQuery();

                    // Any exception above skips this assignment, so the setting never holds a date
                    // the procedure did not accept.
                    Settings.TrialStart = DateExtension.GetJustDate(BeginDate.Date.Value.Date);

                    isError = false;
                }
                catch (Exception ex)
                {
                    isError = true;
                    ExceptionMessage.ShowError(ex, "Trial Period");
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }

                // On error the window stays open, so the user can change the date and retry or
                // leave through Exit.
                if (!isError)
                {
                    IsCancelled = false;
                    Close();
                }
            }
        }
    }
}
