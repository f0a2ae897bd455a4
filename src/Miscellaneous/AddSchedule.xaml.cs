/*
 * Books a production order on an activity for one date, between a start and a stop time, through
 * the ONEX.ADDMACHINEALLOCATION procedure. Params must be assigned before the window loads: its
 * production, machine and date fill the selectors, and its Done flag is set only after the
 * procedure has run without an exception. Both times are sent as the Item2 values that the time
 * pickers return.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for AddSchedule.xaml
    /// </summary>
    public partial class AddSchedule : Window
    {
        /// <summary>
        /// Read in Window_Loaded, so it has to be set before the window is shown. When it is null,
        /// loading throws and the window is invalidated.
        /// </summary>
        public IOParams Params = null;

        public AddSchedule()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The IDs are assigned before ReadData is called on each selection box.
                Production.ID = Params.Production;
                Machine.ID = Params.Machine;
                Date.OriginalDate = Params.Date;

                Production.ReadData();
                Machine.ReadData();
            }
            catch (Exception ex)
            {
                // Save_Click returns at its IsValid check before doing any work.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsValid())
            {
                return;
            }

            SqlConnection SQLConnection = null;

            try
            {
                //Validation
                if (Machine.ID == 0)
                    throw new DorlenoException("Activity not selected !");

                if (Production.ID == 0)
                    throw new DorlenoException("Production Order not selected !");

                // Item1 must be true for both pickers, and Start's Item2 must be strictly below
                // Stop's. For example, 480 to 540 passes, while 540 to 540 or 600 to 540 fails.
                if (!Start.GetMinutes().Item1 || !Stop.GetMinutes().Item1 || Start.GetMinutes().Item2 >= Stop.GetMinutes().Item2)
                    throw new DorlenoException("Invalid Period !");

                SQLConnection = ConnectionString.GetConnection();

                // Operator and session are sent with the booking, and every value goes in as a
                // parameter rather than as SQL text.
                SqlCommand SQLCommand = new SqlCommand("EXEC ONEX.ADDMACHINEALLOCATION @OPERATOR, @SESSION, @PRODUCTION, @MACHINE, @DATE, @START, @STOP; ", SQLConnection);

                SQLCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                SQLCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                SQLCommand.Parameters.AddWithValue("@PRODUCTION", Production.ID);
                SQLCommand.Parameters.AddWithValue("@MACHINE", Machine.ID);
                SQLCommand.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
                SQLCommand.Parameters.AddWithValue("@START", Start.GetMinutes().Item2);
                SQLCommand.Parameters.AddWithValue("@STOP", Stop.GetMinutes().Item2);

                // If the procedure throws, control jumps to the catch, Done is not set here, and
                // the error is shown.
                SQLCommand.ExecuteNonQuery();

                Params.Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally { ConnectionString.CloseConnection(SQLConnection); }

            // After an error the dialog stays open, so the user can change the values and save
            // again.
            if (Params.Done)
                Close();
        }
    }
}
