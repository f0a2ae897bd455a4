/*
 * Shows one operator's login sessions in a grid, limited to the date range picked in the From and
 * To controls, and opens a session's documents on request. Callers set Operator, and optionally
 * Session, before the window loads. On load, StartGrid defines the columns, builds the filter
 * through GetFilter and starts the browse. GetFilter in turn calls GetDateSort, which asks the
 * database to turn each picked date into the string stored in DATESORT. RefreshLog rebuilds the
 * same filter under the same FilterName key and resets the grid, and Count_Clicked reads the
 * current row to open a UserDocuments dialog.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Configuration
{
    public partial class UserSessions : Window
    {
        /// <summary>
        /// Operator ID placed into every filter, so it must be set before the window loads.
        /// </summary>
        public int Operator;
        /// <summary>
        /// When positive, the grid moves to the row with this ID after loading; zero or less leaves
        /// the grid where it starts.
        /// </summary>
        public int Session;
        /// <summary>
        /// Set by GetDateSort and read by GetFilter only after GetDateSort reports success.
        /// </summary>
        public string FromDate = "";
        public string ToDate = "";
        /// <summary>
        /// Filter key given to SQLBrowse in StartGrid and passed again to AddWhere by RefreshLog.
        /// </summary>
        public string FilterName = "SSN";

        public UserSessions()
        {
            InitializeComponent();            
            CommonProperties.SetWindowProperties(this);            
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // Runs after StartGrid, because repositioning needs the grid's columns and data
                // source in place.
                if (Session > 0)
                {                    
                    SessionGrid.RepositionNew(Session.ToString());
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            
            // Focus is set even when loading failed and the error was shown.
            PushFocus();
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void PushFocus()
        {
            (SessionGrid as UIElement).Focus();
        }
        /// <summary>
        /// Runs the database function once for each picked date on one command, changing only the
        /// parameter value between calls. Returns false after showing any error, leaving FromDate
        /// and ToDate unchanged.
        /// </summary>
        public bool GetDateSort()
        {
            bool Response = false;
            
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date);

                FromDate = (string)Command.ExecuteScalar();

                // Parameter 0 is @DATE, so the second call converts the To date.
                Command.Parameters[0].Value = To.Date;

                ToDate = (string)Command.ExecuteScalar();
                Response = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally 
            {
                // Runs on success and on failure, so the connection is released either way.
                ConnectionString.CloseConnection(Connection);
            }

            return Response;
        }
        public void StartGrid()
        {
            DGridColumn column = null;
            
            //
            // [LOGIN]
            //
            column = new DGridColumn(DGridColumnType.TextBox, SessionGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Login";
            column.Footer = "";
            column.FieldName = "LOGIN";
            column.FormatString = Settings.Global.DateTimeFormatString;
            SessionGrid.Columns.Add(column);

            //
            // [LOGOUT]
            //
            column = new DGridColumn(DGridColumnType.TextBox, SessionGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Logout";
            column.Footer = "";
            column.FieldName = "LOGOUT";
            column.FormatString = Settings.Global.DateTimeFormatString;
            SessionGrid.Columns.Add(column);

            //
            // [MACHINE]
            //
            column = new DGridColumn(DGridColumnType.TextBox, SessionGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Machine";
            column.Footer = "";
            column.FieldName = "MACHINE";
            column.FillGrid = true;
            SessionGrid.Columns.Add(column);

            //
            // [DATESORT]
            //
            column = new DGridColumn(DGridColumnType.TextBox, SessionGrid);
            column.DataType = DGridDataType.String;
            column.Header = "SORT";
            column.Footer = "";
            column.FieldName = "DATESORT";
            // Rows are ordered by the hidden DATESORT string, the same column the date filter
            // compares against.
            column.IsSortColumn = true;
            column.Hidden = true;
            
            SessionGrid.Columns.Add(column);
            
            //
            // [ID]
            //
            column = new DGridColumn(DGridColumnType.TextBox, SessionGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // Hidden key column that Count_Clicked reads to get the session passed to
            // UserDocuments.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            SessionGrid.Columns.Add(column);
            
            // The filter is built before the browse is created, so even the first load is limited
            // to this operator and range.
            string Filter = GetFilter();

            Dictionary<string, string> Filters = new Dictionary<string, string>();
            Filters.Add(FilterName, Filter);

            SessionGrid.BrowseData = new SQLBrowse(SessionGrid, ConnectionString.Database, "ONEX.SESSION", null, Filters);

            SessionGrid.Start();
        }
        /// <summary>
        /// With Operator 5 this gives "OPERATOR = 5 AND DATESORT &gt;= 'from' AND DATESORT &lt;=
        /// 'to'", both ends inclusive. If GetDateSort fails, only the operator clause is kept, so
        /// every session of that operator is listed.
        /// </summary>
        public string GetFilter()
        {
            string Filter = "OPERATOR = " + Operator.ToString();

            if (GetDateSort())
            {
                Filter += " AND DATESORT >= '" + FromDate + "'";
                Filter += " AND DATESORT <= '" + ToDate + "'";
            }

            return Filter;
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshLog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
        /// <summary>
        /// Reads the current From and To values again, so changed dates take effect only when this
        /// runs.
        /// </summary>
        public void RefreshLog()
        {
            string Filter = GetFilter();
            SessionGrid.AddWhere(FilterName, Filter);
            SessionGrid.Reset();
            PushFocus();
        }
        /// <summary>
        /// Does nothing but refocus when the grid has no rows. A missing LOGIN, LOGOUT or ID field
        /// throws DataReadError, which the catch shows as an error.
        /// </summary>
        private void Count_Clicked(object sender, RoutedEventArgs e)
        {
            if (SessionGrid.HasRows())
            {
                try
                {
                    // Local variable that hides the Session field, so opening a dialog leaves the
                    // window's Session unchanged.
                    int Session = 0;

                    DateTime? Login = null;
                    DateTime? Logout = null;

                    FieldValue Response = SessionGrid.GetCurrentFieldValue("LOGIN");
                    if (Response.Present)
                    {
                        Login = (DateTime ?)Response.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Response = SessionGrid.GetCurrentFieldValue("LOGOUT");
                    if (Response.Present)
                    {
                        // A null LOGOUT marks a session that is still open, so Logout stays null.
                        // LOGIN has no such check and is cast directly.
                        if (Response.Value != DBNull.Value)
                        {
                            Logout = (DateTime?)Response.Value;
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Response = SessionGrid.GetCurrentFieldValue("ID");
                    if (Response.Present)
                    {
                        Session = (int)Response.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    UserDocuments Transactions = new UserDocuments();
                    Transactions.Session = Session;
                    // Builds a caption such as "name [ login To logout ]", with ". . ." in place
                    // of the logout time while the session is open.
                    Transactions.Caption.Text = User.Text + " [ " + Login.Value.ToString(Settings.Global.DateTimeFormatString) + " To " + (Logout.HasValue ? Logout.Value.ToString(Settings.Global.DateTimeFormatString) : ". . .") + " ]";
                    Transactions.Owner = this;
                    Transactions.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }

            // Returns focus to the grid after the dialog closes, or when there was no row to open.
            PushFocus();
        }        
    }
}
