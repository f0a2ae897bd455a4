/*
 * Shows which operators are still logged in: each operator's most recent session that has no
 * logout, with its location, machine, login time and hours elapsed, optionally limited to one
 * location. On load the window builds the DataTable T, binds it to CurrentUserGrid through a
 * BrowseTable, then fills it asynchronously, and Refresh reruns the same fill. The Location field
 * is shared by the location picker, the context menu and GetSql, where 0 means all locations.
 * Changing the location only updates the label; the rows change on the next refresh.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Data.SqlClient;

using Dorleno.Locations;

namespace Dorleno.Users
{
    /// <summary>
    /// Interaction logic for CurrentUsers.xaml
    /// </summary>
    public partial class CurrentUsers : Window
    {
        // Data
        int Location;
        /// <summary>
        /// The grid is bound to this table in StartGrid, and BuildReportAsync later refills the
        /// same instance. Location, declared above, starts at 0, which GetSql treats as all
        /// locations.
        /// </summary>
        DataTable T;

        public CurrentUsers()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: StartGrid binds T, so BuildTable must run first.
            try
            {
                AddContextMenu();
                BuildTable();
                StartGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }

            // The fill is started after setup and not awaited, and it runs even when setup threw.
            // BuildReportAsync shows its own errors and re-enables the window when it ends.
            _ = BuildReportAsync();
        }

        private void PushFocus()
        {
            CurrentUserGrid.Focus();
        }

        #region BUTTON CLICKS

        // EXIT
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // CHANGE LOCATION
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            // The dialog receives the current Location through RetParams.ID and writes its result
            // back into this same object, which is read after ShowDialog returns.
            ReturnValue RetParams = new ReturnValue();
            LocationSelection L = new LocationSelection();

            RetParams.ID = Location;
            L.RetParams = RetParams;
            L.Owner = this;
            L.ShowDialog();

            // On cancel, Location and the label stay as they were.
            if (!RetParams.Cancelled)
            {
                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Updates only the filter and its label; the grid is not reloaded until BuildReportAsync
        /// runs again.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both items share Menu_Click and are told apart by their Tag strings, which must match
        /// the check in that handler.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FF = new FontFamilyConverter();

            ContextMenu CM = new ContextMenu();

            MenuItem Item = new MenuItem();

            Item.Header = "Select a Location";
            Item.FontFamily = (FontFamily)FF.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "Select";
            Item.Click += new RoutedEventHandler(Menu_Click);
            CM.Items.Add(Item);

            Item = new MenuItem();
            Item.Header = "Select All Locations";
            Item.FontFamily = (FontFamily)FF.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += new RoutedEventHandler(Menu_Click);
            CM.Items.Add(Item);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem M = (MenuItem)sender;

            // Any tag other than "Select" is treated as "All". ID 0 removes the location filter in
            // GetSql.
            if ((string)M.Tag == "Select")
            {
                // Get Location
                GetLocation();
                return;
            }

            ReturnValue R = new ReturnValue();
            R.ID = 0;
            R.Name = "All";
            SetLocation(R);
        }

        #endregion

        #region BUILD

        public void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();

            Message.Visibility = Visibility.Visible;

            // Disabling the whole window blocks refresh and location changes while a query is
            // running. BuildReportAsync pairs this with StopWait in its finally block.
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;

            Message.Visibility = Visibility.Hidden;

            IsEnabled = true;
        }

        /// <summary>
        /// Column names and types match the aliases selected by GetSql and the FieldName of each
        /// grid column.
        /// </summary>
        public void BuildTable()
        {
            T = new DataTable();

            DataColumn R = new DataColumn("NAME", typeof(string));

            T.Columns.Add(R);

            R = new DataColumn("ICON", typeof(string));
            T.Columns.Add(R);

            R = new DataColumn("LOCATION", typeof(string));
            T.Columns.Add(R);

            R = new DataColumn("LOGIN", typeof(DateTime));
            T.Columns.Add(R);

            R = new DataColumn("MACHINE", typeof(string));
            T.Columns.Add(R);
            
            R = new DataColumn("HOURS", typeof(int));
            T.Columns.Add(R);
        }

        public void StartGrid()
        {
            // User
            DGridColumn NAME = new DGridColumn(DGridColumnType.TextBox, CurrentUserGrid);
            NAME.DataType = DGridDataType.String;
            NAME.Header = "User";
            NAME.Footer = "";
            NAME.FieldName = "NAME";
            NAME.FillGrid = true;

            CurrentUserGrid.Columns.Add(NAME);

            // Icon
            DGridColumn Icon = new DGridColumn(DGridColumnType.IconBox, CurrentUserGrid);
            Icon.Header = "!";
            Icon.ToolTip = "Still logged in !!!.\nSeems to have exited abnormally.";
            Icon.FieldName = "ICON";
            Icon.HorizontalContentAlignment = HorizontalAlignment.Center;

            CurrentUserGrid.Columns.Add(Icon);

            // Location
            DGridColumn LOCATION = new DGridColumn(DGridColumnType.TextBox, CurrentUserGrid);
            LOCATION.DataType = DGridDataType.String;
            LOCATION.Header = "Location";
            LOCATION.ToolTip = "Inventory Location";
            LOCATION.Footer = "";
            LOCATION.FieldName = "LOCATION";

            CurrentUserGrid.Columns.Add(LOCATION);

            // Login
            DGridColumn LOGIN = new DGridColumn(DGridColumnType.TextBox, CurrentUserGrid);
            LOGIN.DataType = DGridDataType.DateTime;
            LOGIN.Header = "Login";
            LOGIN.Footer = "";
            LOGIN.FieldName = "LOGIN";
            LOGIN.FormatString = Settings.Global.DateTimeFormatString;

            CurrentUserGrid.Columns.Add(LOGIN);

            // Machine
            DGridColumn MACHINE = new DGridColumn(DGridColumnType.TextBox, CurrentUserGrid);
            MACHINE.DataType = DGridDataType.String;
            MACHINE.Header = "Machine";
            MACHINE.ToolTip = "";
            MACHINE.Footer = "";
            MACHINE.FieldName = "MACHINE";

            CurrentUserGrid.Columns.Add(MACHINE);

            // Hours
            DGridColumn HOURS = new DGridColumn(DGridColumnType.TextBox, CurrentUserGrid);
            HOURS.DataType = DGridDataType.Integer;
            HOURS.Header = "Hours";
            HOURS.ToolTip = "";
            HOURS.Footer = "";
            HOURS.FieldName = "HOURS";
            HOURS.HorizontalContentAlignment = HorizontalAlignment.Right;

            CurrentUserGrid.Columns.Add(HOURS);

            // The grid is handed T itself, so BuildReportAsync can fill it without rebinding.
            CurrentUserGrid.BrowseData = new BrowseTable(CurrentUserGrid, T);
            CurrentUserGrid.Start();
        }

        #endregion

        #region SQL

        public string GetSql()
        {
            // The derived table M finds each operator's latest LOGIN, and joining S on it keeps
            // only that session; the WHERE clause then keeps it only if it has no LOGOUT. HOURS is
            // DATEDIFF in hours against the local time from ONEX.TOLOCALDATETIME, and ICON becomes
            // 'Caution' above 9. A login at 08:15 seen at 18:05 crosses 10 hour boundaries and is
            // flagged; one at 08:15 seen at 17:59 crosses 9 and is not.
            string SQ = "SELECT O.NAME, IIF(DATEDIFF(HOUR, S.LOGIN, ONEX.TOLOCALDATETIME(GETDATE())) > 9,'Caution','None') AS ICON, L.NAME AS LOCATION, S.LOGIN, S.MACHINE, DATEDIFF(HOUR, S.LOGIN, ONEX.TOLOCALDATETIME(GETDATE())) AS HOURS " +
                "FROM ONEX.OPERATOR AS O " +
                "INNER JOIN ONEX.SESSION AS S ON S.OPERATOR = O.ID " +
                "INNER JOIN (SELECT DISTINCT OPERATOR, MAX(LOGIN) AS MAXLOGIN FROM ONEX.SESSION GROUP BY OPERATOR) AS M ON O.ID = M.OPERATOR AND S.LOGIN = M.MAXLOGIN " +
                "LEFT OUTER JOIN ONEX.LOCATION AS L ON O.LOCATION = L.ID " +
                "WHERE S.LOGOUT IS NULL";

            // Location 0, the initial value and the "All" choice, omits the filter. A positive ID
            // keeps only operators assigned to that location.
            if (Location > 0)
            {
                SQ += " AND O.LOCATION = " + Location.ToString();
            }

            // Oldest logins come first.
            SQ += " ORDER BY S.LOGIN;";

            return SQ;
        }


        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = BuildReportAsync();
        }

        #endregion

        #region BUILD

        public async Task<bool> BuildReportAsync()
        {
            bool Done = false;
            StartWait();
            SqlConnection Connection = null;

            try
            {
                // Rows are cleared before connecting, so a failed query leaves the grid empty
                // rather than showing the previous rows.
                T.Rows.Clear();

                Connection = await ConnectionString.GetConnectionAsync();

                SqlCommand Command = new SqlCommand(GetSql(), Connection);
                // A timeout of 0 lets the query run without a time limit.
                Command.CommandTimeout = 0;

                SqlDataAdapter A = new SqlDataAdapter(Command);

                Utility.CopyTable(await AsyncSQL.GetTable(A), T);
                Done = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and failure alike, so the window is always re-enabled.
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            // Reset and focus run whether or not the fill succeeded; the returned flag is the only
            // sign of success.
            CurrentUserGrid.Reset();
            PushFocus();

            return Done;
        }
        #endregion        
    }
}
