/*
 * A dialog that books a production order against an activity for one date and a start–stop period
 * by running ONEX.ADDMACHINEALLOCATION. The caller supplies an IOParams holding the production,
 * machine and date. Window_Loaded copies these into the selector controls and loads their data.
 * Save_Click checks the selections and the period, runs the procedure, and sets Params.Done, which
 * the caller reads after the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class AddSchedule : Window
    {
        /// <summary>
        /// Must be assigned before the window is shown, because Window_Loaded reads it immediately.
        /// </summary>
        public IOParams Params;
        public AddSchedule()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Production.ID = Params.Production;
                this.Machine.ID = Params.Machine;
                this.Date.OriginalDate = Params.Date;

                this.Production.ReadData();
                this.Machine.ReadData();
            }
            catch (Exception ex)
            {
                // The form is invalidated when loading fails, and Save_Click only acts when
                // IsValid returns true.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection sqlConnection = null;
                try
                {
                    if (Machine.ID == 0) { throw new DorlenoException("Activity not selected !"); }

                    if (Production.ID == 0) { throw new DorlenoException("Production Order not selected !"); }

                    // GetMinutes returns a pair whose Item1 must be true for both times and whose
                    // Item2 values are compared. For example, 540 to 600 passes, while 600 to 600
                    // and 600 to 540 are rejected.
                    if ((!Start.GetMinutes().Item1 || !Stop.GetMinutes().Item1) || Start.GetMinutes().Item2 >= Stop.GetMinutes().Item2) { throw new DorlenoException("Invalid Period !"); }

                    sqlConnection = ConnectionString.GetConnection();
                    string text = "EXEC ONEX.ADDMACHINEALLOCATION @OPERATOR, @SESSION, @PRODUCTION, @MACHINE, @DATE, @START, @STOP; ";
                    SqlCommand sqlCommand = new SqlCommand(text, sqlConnection);
                    sqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    sqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
                    sqlCommand.Parameters.AddWithValue("@PRODUCTION", Production.ID);
                    sqlCommand.Parameters.AddWithValue("@MACHINE", Machine.ID);
                    // If the date control holds no value, .Value throws and the catch below
                    // reports it, so nothing is sent.
                    sqlCommand.Parameters.AddWithValue("@DATE", this.Date.Date!.Value.GetJustDate());
                    sqlCommand.Parameters.AddWithValue("@START", this.Start.GetMinutes().Item2);
                    sqlCommand.Parameters.AddWithValue("@STOP", this.Stop.GetMinutes().Item2);
                    sqlCommand.ExecuteNonQuery();

                    // Reached only if ExecuteNonQuery returned without throwing, so Done marks a
                    // completed booking.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    // Runs on both success and failure. sqlConnection is still null if
                    // GetConnection threw.
                    ConnectionString.CloseConnection(sqlConnection);
                }

                // Done is only ever set to true here, so the window relies on the caller passing
                // it in as false.
                if (Params.Done) { this.Close(); }

            }
        }

    }
}
