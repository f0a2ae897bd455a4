/*
 * Shows one salesperson's leave days for a month in a calendar. The caller may set RId and SId
 * before the window loads; the region goes to the Salesperson control, and when an ID is given the
 * control reads its data and the month's leave is loaded. Every later month or salesperson change
 * rereads the leave, with no flag gating these events.
 */
namespace Dorleno.SalesTeam
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Data.SqlClient;

    public partial class OnLeave : Window
    {
        /// <summary>
        /// Values of 0 or less are ignored on load; with no SId, nothing is read until the
        /// Salesperson control raises a change.
        /// </summary>
        public int SId = 0;
        public int RId = 0;

        public OnLeave()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RId > 0)
                {
                    Salesperson.Region = RId;
                }
                if (SId > 0)
                {
                    Salesperson.ID = SId;
                    Salesperson.ReadData();
                    await ReadLeaveAsync();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
        void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Disables the window while a query runs; ReadLeaveAsync pairs it with StopWait in a
        /// finally block so the window is re-enabled even after an error.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        private async Task<bool> ReadLeaveAsync()
        {
            bool Ret = false;
            ResetLeave();
            // The calendar is cleared first, so with no positive Salesperson.ID it stays empty and
            // the method returns false.
            if (Salesperson.ID > 0)
            {
                SqlConnection Conn = null;
                try
                {
                    StartWait();
                    string SQL;
                    Conn = await ConnectionString.GetConnectionAsync();
                    SQL = "SELECT * FROM ONEX.S_LEAVE WHERE DATE >= @MBEGIN AND DATE <= @MEND AND SALESMAN = @SALESMAN;";
                    SqlCommand CmdX = new SqlCommand(SQL, Conn) {CommandTimeout = 0};
                    CmdX.Parameters.Clear();
                    // The range runs from MonthBegin to MonthEnd of the calendar's current date,
                    // with both ends inclusive.
                    CmdX.Parameters.AddWithValue("@MBEGIN", MC.Date.Value.MonthBegin());
                    CmdX.Parameters.AddWithValue("@MEND", MC.Date.Value.MonthEnd());
                    CmdX.Parameters.AddWithValue("@SALESMAN", Salesperson.ID);
                    System.Data.DataTable Tbl = await AsyncSQL.GetTable(new SqlDataAdapter(CmdX));
                    List<GeneralClass> Leaves = new List<GeneralClass>();
                    foreach (System.Data.DataRow Row in Tbl.Rows)
                    {
                        Leaves.Add(new GeneralClass() { GeneralDate = (DateTime)Row["DATE"], Description = (string)Row["DESCRIPTION"] });
                    }
                    MC.SetHoliDays(Leaves);
                    Ret = true;
                }
                catch (Exception Ex)
                {
                    Ret = false;
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                    StopWait();
                }
            }
            return Ret;
        }

        private void ResetLeave()
        {
            List<GeneralClass> Leaves = new List<GeneralClass>();
            MC.SetHoliDays(Leaves);
        }

        private async void MC_MonthChanged(object sender, RoutedEventArgs e)
        {
            // No Started-style gate exists here, so each month change starts a new read.
            await ReadLeaveAsync();
        }

        private async void Salesperson_Changed(object sender, RoutedEventArgs e)
        {
            await ReadLeaveAsync();
        }
    }
}
