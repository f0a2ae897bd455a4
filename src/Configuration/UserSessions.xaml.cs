/*
 * Shows one operator's login sessions in a grid limited to a date range, and opens the documents
 * of the chosen session in a dialog. On load, StartGrid defines the columns and gives the grid a
 * browse source whose where clause comes from GetFilter. Refresh rebuilds that clause under the
 * same FilterName key and resets the grid. GetFilter asks the database, through GetDateSort, to
 * turn the From and To dates into DATESORT strings, and uses the operator test alone if that call
 * fails. Operator, and Session if wanted, must be set before the window loads, because the first
 * filter and the initial row are taken from them then.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dorleno.Configuration
{
    /// <summary>
    /// Interaction logic for UserSessions.xaml
    /// </summary>
    public partial class UserSessions : System.Windows.Window
    {
        #region " Variable "

        /// <summary>
        /// Operator whose sessions are listed; every filter includes it as a number.
        /// </summary>
        public int Operator;
        /// <summary>
        /// Session row to select when the window opens; zero or less skips the repositioning.
        /// </summary>
        public int Session;

        /// <summary>
        /// DATESORT bounds filled by GetDateSort from the From and To controls; they keep their
        /// earlier text when that call fails.
        /// </summary>
        public string FromDate = "";
        public string ToDate = "";

        /// <summary>
        /// Key of the single where-clause entry, so that RefreshLog's AddWhere replaces the entry
        /// StartGrid registered rather than adding a second one.
        /// </summary>
        public string FilterName = "SSN";

        #endregion

        #region " Initialize Component "

        public UserSessions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region " Form Events "

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                if (Session > 0)
                { 
                    SessionGrid.RepositionNew(Session.ToString());
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Focus is set outside the try, so the grid gets it even when loading failed.
            PushFocus();
        }

        private void Window_Close(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            SessionGrid.Focus();
        }

        #endregion

        #region " Other Methods "

        /// <summary>
        /// Converts both dates with the database function ONEX.GETDATESORT, running one command
        /// twice and changing only its parameter value between the calls. Returns true only when
        /// both conversions ran. Any error is shown to the user and gives false, and the connection
        /// is closed in every case.
        /// </summary>
        public bool GetDateSort()
        {
            bool rval = false;

            SqlConnection con = null;

            try
            {
                con = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("SELECT ONEX.GETDATESORT(@DATE);", con);
                cmd.Parameters.AddWithValue("@DATE", From.Date);

                FromDate = (string)cmd.ExecuteScalar();

                // Parameters[0] is the @DATE parameter added above; the second call reuses it with
                // the To date.
                cmd.Parameters[0].Value = To.Date;

                ToDate = (string)cmd.ExecuteScalar();

                rval = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }

            return rval;
        }

        /// <summary>
        /// Columns appear in the order they are added. The hidden DATESORT column is the sort
        /// column, and the hidden ID column is the primary key that Count_Clicked reads back. Start
        /// runs last, after the columns and the browse source are in place.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn dGridColumn = new DGridColumn(DGridColumnType.TextBox, SessionGrid);

            dGridColumn.DataType = DGridDataType.DateTime;
            dGridColumn.Header = "Login";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "LOGIN";
            dGridColumn.FormatString = Settings.Global.DateTimeFormatString;

            SessionGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SessionGrid);

            dGridColumn.DataType = DGridDataType.DateTime;
            dGridColumn.Header = "Logout";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "LOGOUT";
            dGridColumn.FormatString = Settings.Global.DateTimeFormatString;

            SessionGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SessionGrid);

            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "Machine";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "MACHINE";
            dGridColumn.FillGrid = true;

            SessionGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SessionGrid);

            dGridColumn.DataType = DGridDataType.String;
            dGridColumn.Header = "SORT";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "DATESORT";
            dGridColumn.IsSortColumn = true;
            dGridColumn.Hidden = true;

            SessionGrid.Columns.Add(dGridColumn);

            dGridColumn = new DGridColumn(DGridColumnType.TextBox, SessionGrid);

            dGridColumn.DataType = DGridDataType.Integer;
            dGridColumn.Header = "ID";
            dGridColumn.Footer = "";
            dGridColumn.FieldName = "ID";
            dGridColumn.IsPrimaryKey = true;
            dGridColumn.Hidden = true;
            dGridColumn.HorizontalContentAlignment = HorizontalAlignment.Right;

            SessionGrid.Columns.Add(dGridColumn);

            // The where map holds one entry under FilterName, and RefreshLog later overwrites it
            // with a fresh filter.
            string filter = GetFilter();
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add(FilterName, filter);

            SessionGrid.BrowseData = new SQLBrowse(SessionGrid, ConnectionString.Database, "ONEX.SESSION", null, where);

            SessionGrid.Start();
        }

        /// <summary>
        /// Builds the where text by joining strings. For Operator 7, with the dates converted to A
        /// and B, it gives OPERATOR = 7 AND DATESORT &gt;= 'A' AND DATESORT &lt;= 'B'. If
        /// GetDateSort fails, the date part is left out and every session of the operator is
        /// listed.
        /// </summary>
        public string GetFilter()
        {
            string filter = "OPERATOR = " + Operator.ToString();

            if (GetDateSort())
            {
                filter += " AND DATESORT >= '" + FromDate + "' AND DATESORT <= '" + ToDate + "'";
            }

            return filter;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshLog();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        /// <summary>
        /// Reads the From and To dates again through GetFilter, replaces the where entry and then
        /// calls Reset on the grid.
        /// </summary>
        public void RefreshLog()
        {
            string filter = GetFilter();
            SessionGrid.AddWhere(FilterName, filter);

            SessionGrid.Reset();
            PushFocus();
        }

        /// <summary>
        /// Opens UserDocuments for the selected row after reading its LOGIN, LOGOUT and ID values.
        /// If a column is absent from the row, a DorlenoException is raised and shown like any
        /// other error. With no rows, nothing opens and focus simply returns to the grid.
        /// </summary>
        private void Count_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SessionGrid.HasRows())
            {
                try
                {
                    int session = 0;
                    DateTime? from = null;
                    DateTime? to = null;

                    FieldValue fieldValue = SessionGrid.GetCurrentFieldValue("LOGIN");

                    if (fieldValue.Present)
                    {
                        from = (DateTime?)fieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fieldValue = SessionGrid.GetCurrentFieldValue("LOGOUT");

                    // LOGOUT may hold DBNull for a session with no logout; to then stays null and
                    // the caption shows ". . ." as the end.
                    if (fieldValue.Present)
                    {
                        if (fieldValue.Value != DBNull.Value)
                        {
                            to = (DateTime?)fieldValue.Value;
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fieldValue = SessionGrid.GetCurrentFieldValue("ID");

                    if (fieldValue.Present)
                    {
                        // The ID value is unboxed straight to int, matching the Integer data type
                        // given to that column.
                        session = (int)fieldValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    UserDocuments documentsCount = new UserDocuments();
                    documentsCount.Session = session;
                    // The caption is the user text followed by the session range, for example
                    // "name [ login To logout ]", with both times in the global date-time format.
                    documentsCount.Caption.Text = User.Text;
                    documentsCount.Caption.Text += " [ " + from.Value.ToString(Settings.Global.DateTimeFormatString) + " To " + (to.HasValue ? to.Value.ToString(Settings.Global.DateTimeFormatString) : ". . .") + " ]";
                    // With this window as Owner, ShowDialog blocks until the documents window
                    // closes, and then focus goes back to the grid.
                    documentsCount.Owner = this;

                    documentsCount.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }
        #endregion
    }
}
