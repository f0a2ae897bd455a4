/*
 * Lets a user view and record leave days for salespeople in a month calendar. On load it reads the
 * regions in the tree of the salesman given by Salesman. UpdateCalendarAsync then fills the
 * salesman list for the selected region, and ReadLeaveAsync marks that salesman's leave days in MC
 * for the month shown. The Started flag stops selection and month events from reloading while a
 * load is setting list selections itself. Clicking a date sends it with the Reason text to a
 * stored procedure and then rereads the month; each database step disables the window through
 * StartWait and re-enables it in a finally block.
 */
namespace Dorleno.SalesTeam
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Data.SqlClient;

    public partial class Leave : Window
    {
        /// <summary>
        /// The caller sets this and Salesman before the window loads; the name only fills the User
        /// text, while Salesman is the ID used to read the region tree.
        /// </summary>
        public string SalesmanName = "";
        public int Salesman = 0;
        /// <summary>
        /// Bound to RegionList and SalesmanList in Window_Loaded; the code indexes these by the
        /// lists' SelectedIndex, so each collection must keep the same order as its list.
        /// </summary>
        private ObservableCollection<GeneralClass> Regions;
        private ObservableCollection<GeneralClass> Salesmen;
        /// <summary>
        /// False until the first region read succeeds and while a region change reloads, so that
        /// setting SelectedIndex in code does not start a second, overlapping reload through the
        /// change handlers.
        /// </summary>
        private bool Started = false;
        
        public Leave()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                User.Text = SalesmanName;
                Regions = new ObservableCollection<GeneralClass>();
                RegionList.ItemsSource = Regions;
                Salesmen = new ObservableCollection<GeneralClass>();
                SalesmanList.ItemsSource = Salesmen;
                // Set here because the calendar's ActualWidth is only known after layout, which
                // has run by the time Loaded fires.
                Reason.Width = MC.ActualWidth;
                await ReadDataAsync();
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
        /// Disabling the whole window blocks input while a query runs, so selections cannot change
        /// mid-load; StopWait must follow in a finally block or the window stays disabled.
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

        private async Task<bool> ReadDataAsync()
        {
            bool Ret = false;
            SqlConnection Conn = null;
            try
            {
                StartWait();
                string SQL;
                Conn = await ConnectionString.GetConnectionAsync();
                // Only tree rows with TYPE 'R' that belong to this salesman are kept, sorted by
                // name, so the region selected first is the alphabetically first one.
                SQL = "SELECT R.ID, R.NAME FROM ONEX.S_SALESMANTREE(@SALESMAN) AS RS INNER JOIN ONEX.S_REGION AS R ON RS.REGION = R.ID WHERE RS.TYPE = 'R' AND RS.SALESMAN = @SALESMAN ORDER BY R.NAME;";
                // A CommandTimeout of 0 lets the query run without a time limit.
                SqlCommand Cmd = new SqlCommand(SQL, Conn) {CommandTimeout = 0};
                Cmd.Parameters.Clear();
                Cmd.Parameters.AddWithValue("@SALESMAN", Salesman);
                System.Data.DataTable Tbl = await AsyncSQL.GetTable(new SqlDataAdapter(Cmd));
                foreach (System.Data.DataRow Row in Tbl.Rows)
                {
                    // The casts need a non-null ID and NAME; a DBNull value throws and is reported
                    // by the catch, leaving only the regions read so far.
                    Regions.Add(new GeneralClass() { ID = (int)Row["ID"], Name = (string)Row["NAME"] });
                }
                RegionList.ItemsSource = Regions;
                // Selecting index 0 fires Region_Changed, but Started is still false here, so that
                // handler does nothing and UpdateCalendarAsync below does the load once.
                if (Regions.Count > 0)
                {
                    RegionList.SelectedIndex = 0;
                }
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
            // The calendar loads only after this connection is closed and the wait state has
            // ended, because UpdateCalendarAsync opens its own. Started becomes true even if that
            // load fails, so later selections can retry.
            if (Ret)
            {
                Ret = await UpdateCalendarAsync();
                Started = true;
            }
            return Ret;
        }

        /// <summary>
        /// Salesmen must be read before leave, because ReadLeaveAsync uses the salesman that
        /// GetSalesmenAsync selects; a region with no salesmen makes this return false with the
        /// calendar cleared.
        /// </summary>
        private async Task<bool> UpdateCalendarAsync()
        {
            bool Ret = false;
            Ret = await GetSalesmenAsync();
            if (Ret)
            {
                Ret = await ReadLeaveAsync();
            }
            return Ret;
        }

        private async void Region_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Started is cleared for the whole reload, so the SelectedIndex change made by
            // GetSalesmenAsync does not also run Salesman_Changed.
            if (Started)
            {
                Started = false;
                await UpdateCalendarAsync();
                Started = true;
            }
        }

        private async void Salesman_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                await ReadLeaveAsync();
            }
        }

        private async Task<bool> ReadLeaveAsync()
        {
            bool Ret = false;
            // The calendar is cleared first, so a failed read or a missing selection never shows
            // the previous salesman's days.
            ResetLeave();
            if (Salesmen.Count > 0 && SalesmanList.SelectedIndex >= 0)
            {
                SqlConnection Conn = null;
                try
                {
                    StartWait();
                    string SQL;
                    Conn = await ConnectionString.GetConnectionAsync();
                    // Both month bounds are inclusive, so the selected salesman's leave rows for
                    // the whole shown month are read in one query.
                    SQL = "SELECT * FROM ONEX.S_LEAVE WHERE DATE >= @MBEGIN AND DATE <= @MEND AND SALESMAN = @SALESMAN;";
                    SqlCommand Cmd = new SqlCommand(SQL, Conn) {CommandTimeout = 0};
                    Cmd.Parameters.Clear();
                    Cmd.Parameters.AddWithValue("@MBEGIN", MC.Date.Value.MonthBegin());
                    Cmd.Parameters.AddWithValue("@MEND", MC.Date.Value.MonthEnd());
                    Cmd.Parameters.AddWithValue("@SALESMAN", Salesmen[SalesmanList.SelectedIndex].ID);
                    System.Data.DataTable Tbl = await AsyncSQL.GetTable(new SqlDataAdapter(Cmd));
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

        private async Task<bool> GetSalesmenAsync()
        {
            bool Ret = false;
            // The list and calendar are emptied before the query, so with no region selected the
            // method returns false and nothing is shown.
            Salesmen.Clear();
            ResetLeave();
            if (Regions.Count > 0 && RegionList.SelectedIndex >= 0)
            {
                SqlConnection Conn = null;
                try
                {
                    StartWait();
                    string SQL;
                    SQL = "SELECT S.ID, S.NAME FROM ONEX.S_REGIONSALESMAN AS RS INNER JOIN ONEX.S_SALESMAN AS S ON RS.SALESMAN = S.ID WHERE RS.REGION = @REGION ORDER BY S.NAME; ";
                    Conn = await ConnectionString.GetConnectionAsync();
                    SqlCommand Cmd = new SqlCommand(SQL, Conn) {CommandTimeout = 0};
                    Cmd.Parameters.AddWithValue("@REGION", Regions[RegionList.SelectedIndex].ID);
                    System.Data.DataTable Tbl = await AsyncSQL.GetTable(new SqlDataAdapter(Cmd));
                    foreach (System.Data.DataRow Row in Tbl.Rows)
                    {
                        Salesmen.Add(new GeneralClass() { ID = (int)Row["ID"], Name = (string)Row["NAME"] });
                    }
                    if (Salesmen.Count > 0)
                    {
                        // This fires Salesman_Changed, which does nothing because Started is false
                        // during both loads that call this method.
                        SalesmanList.SelectedIndex = 0;
                    }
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

        private async void MC_MonthChanged(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                await ReadLeaveAsync();
            }
        }

        /// <summary>
        /// Records leave for the clicked date for the selected salesman, sending the operator and
        /// session from Settings along with the validated, trimmed Reason text.
        /// </summary>
        private async void Date_Clicked(object sender, RoutedEventArgs e)
        {
            bool Ret = false;
            if (Salesmen.Count > 0 && SalesmanList.SelectedIndex >= 0)
            {
                SqlConnection Conn = null;
                try
                {
                    StartWait();
                    string SQL;
                    SQL = "EXEC ONEX.S_SETLEAVE @OPERATOR, @SESSION, @SOURCE, @SALESMAN, @DATE, @DESCRIPTION;";
                    Conn = await ConnectionString.GetConnectionAsync();
                    SqlCommand Cmd = new SqlCommand(SQL, Conn) {CommandTimeout = 0};
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@SOURCE", "D");
                    Cmd.Parameters.AddWithValue("@SALESMAN", Salesmen[SalesmanList.SelectedIndex].ID);
                    Cmd.Parameters.AddWithValue("@DATE", MC.CurrentDate.GetJustDateSQL());
                    Cmd.Parameters.AddWithValue("@DESCRIPTION", Utility.GetValidatedSQLText(Reason.Text).Trim());
                    await Cmd.ExecuteNonQueryAsync();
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
                // Rereading the month after a successful call makes the calendar show what is
                // stored, not what was clicked.
                if (Ret)
                {
                    Ret = await ReadLeaveAsync();
                }
            }
        }
    }
}
