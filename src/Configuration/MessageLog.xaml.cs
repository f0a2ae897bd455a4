/*
 * Shows a browsable grid of ONEX.LOG entries filtered by date range, user and message text, and
 * shows the full text of the current entry and its linked document below the grid. On load,
 * StartGrid defines the columns, asks GetFilter for a condition and starts the grid. GetFilter
 * calls GetDateSort, which fills the user list once and turns the two picker dates into DATESORT
 * strings through the database. Started is set only after that first pass, so later GetDateSort
 * calls skip reloading users and User_Changed ignores the selection made during load. Refresh
 * reapplies the filter under the FilterName key, and the Sessions and Count buttons open modal
 * windows for the selected user and date range.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Text;

namespace Dorleno.Configuration
{
    public partial class MessageLog : Window
    {
        /// <summary>
        /// Key for the filter condition, both in the dictionary handed to SQLBrowse and in AddWhere
        /// on refresh, so both uses share this one value.
        /// </summary>
        public string      FilterName = "ML";
        /// <summary>
        /// DATESORT strings for the From and To pickers, as returned by ONEX.GETDATESORT in
        /// GetDateSort; GetFilter compares DATESORT against them as quoted strings.
        /// </summary>
        public string      FromDate   = "";
        public string      ToDate     = "";
        /// <summary>
        /// User list bound to the Users combo box; after the first successful GetDateSort it holds
        /// the rows of ONEX.OPERATOR followed by an "(All Users)" entry with ID 0 as the last item.
        /// </summary>
        public ObservableCollection<GeneralClass> Operators;
        /// <summary>
        /// Reused buffer for the text shown in MessageText; LogAfterPaint clears and rebuilds it on
        /// each repaint.
        /// </summary>
        private StringBuilder MB;
        /// <summary>
        /// False until Window_Loaded has run StartGrid; it guards the one-time user load in
        /// GetDateSort and the Sessions toggle in User_Changed.
        /// </summary>
        public bool        Started    = false;

        public MessageLog()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The default range runs from Settings.StartDate to the report date, and these are the
            // dates GetDateSort converts for the first filter.
            From.OriginalDate = Settings.StartDate;
            To.OriginalDate   = Utility.GetReportDate();

            // The collection must exist and be bound before StartGrid, because GetDateSort adds
            // users to it and GetFilter reads the selected one.
            Operators = new ObservableCollection<GeneralClass>();
            Users.ItemsSource = Operators;

            // MB must exist before StartGrid hooks up LogAfterPaint, which uses it on every paint.
            MB = new StringBuilder();

            // A failure while building the grid is shown to the user and the window stays open.
            try
            {
                StartGrid();
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }

            // Set after StartGrid whether or not it succeeded, so later refreshes never load the
            // user list again.
            Started = true;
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
            // For action buttons to push focus.

            LogGrid.Focus();
        }    
        
        /// <summary>
        /// Returns true only when both dates were converted. Any failure, including the first-time
        /// user query, is shown and yields false, which makes GetFilter return an empty filter.
        /// </summary>
        public bool GetDateSort()
        {
            bool Flag = false;
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();

                // The same command object is reused for the date conversion below by swapping its
                // CommandText.
                SqlCommand SCmd = new SqlCommand("SELECT ID, NAME FROM ONEX.OPERATOR;", Conn);
                if (!Started)
                {
                    SqlDataAdapter SDA = new SqlDataAdapter(SCmd);
                    DataSet DS = new DataSet();
                    SDA.Fill(DS, "T");
                    foreach (DataRow R in DS.Tables["T"].Rows)
                    {
                        GeneralClass GC = new GeneralClass {
                                                            ID   = (int)R["ID"],
                                                            Name = (string)R["NAME"]
                                                           };

                        Operators.Add(GC);
                    }

                    // The "(All Users)" entry goes last and is selected, so the initial filter has
                    // no user condition; User_Changed relies on it being last and GetFilter relies
                    // on its ID being 0.
                    Operators.Add(new GeneralClass { ID = 0, Name = "(All Users)" });
                    Users.SelectedIndex = Operators.Count - 1;
                }

                SCmd.CommandText = "SELECT ONEX.GETDATESORT(@DATE);";
                // The parameter is added once and only its value is replaced for the To date, so
                // both calls run the same one-parameter query; the cast needs the function to
                // return a string.
                SCmd.Parameters.AddWithValue("@DATE", From.Date);
                FromDate = (string)SCmd.ExecuteScalar();
                SCmd.Parameters[0].Value = To.Date;
                ToDate = (string)SCmd.ExecuteScalar();

                Flag = true;
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }

            return Flag;
        }

        /// <summary>
        /// Columns are added in display order. The hidden ones still carry data that LogAfterPaint
        /// and Sessions_Click read from the current row by FieldName, so they must stay in the
        /// list.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn gridColumn;

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType                = DGridDataType.DateTime;
            gridColumn.Header                  = "Date and Time";
            gridColumn.Footer                  = "";
            gridColumn.FieldName               = "DATE";
            gridColumn.FormatString            = Settings.Global.DateTimeFormatString;
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType                = DGridDataType.String;
            gridColumn.Header                  = "User";
            gridColumn.Footer                  = "";
            gridColumn.FieldName               = "USERNAME";
            // FieldName matches the AS alias in Function, so the value computed from OPERATOR is
            // read back under USERNAME.
            gridColumn.Function                = "ONEX.GETUSERNAME(OPERATOR) AS USERNAME";
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType                = DGridDataType.DateTime;
            gridColumn.Header                  = "Date";
            gridColumn.ToolTip                 = "Document Date";
            gridColumn.Footer                  = "";
            gridColumn.FieldName               = "DOCDATE";
            gridColumn.FormatString            = Settings.Global.DateFormatString;
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType                = DGridDataType.String;
            gridColumn.Header                  = "Number";
            gridColumn.ToolTip                 = "Document Number";
            gridColumn.Footer                  = "";
            gridColumn.FieldName               = "NUMBER";
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType                = DGridDataType.String;
            gridColumn.Header                  = "Message";
            gridColumn.Footer                  = "";
            gridColumn.FieldName               = "MESSAGE";
            gridColumn.FillGrid                = true;
            // Messages of up to 50 characters show whole, and longer ones keep 44 characters plus
            // " . . ." (6 characters). A 60-character message therefore shows as exactly 50, while
            // MessageText below the grid shows the full text.
            gridColumn.CoerceString            = m => m.Length <= 50 ? m : (m.Substring(0, 44) + " . . .");
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType = DGridDataType.String;
            gridColumn.Header    = "SORT";
            gridColumn.Footer    = "";
            gridColumn.FieldName = "DATESORT";
            // The hidden DATESORT column is the grid's sort key and the field that the date-range
            // filter compares.
            gridColumn.IsSortColumn = true;
            gridColumn.Hidden = true;
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType  = DGridDataType.String;
            gridColumn.Header    = "T";
            gridColumn.Footer    = "";
            gridColumn.FieldName = "TYPE";
            gridColumn.Hidden    = true;
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType = DGridDataType.Integer;
            gridColumn.Header    = "D";
            gridColumn.Footer    = "";
            gridColumn.FieldName = "DOCUMENT";
            gridColumn.Hidden = true;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType                   = DGridDataType.Integer;
            gridColumn.Header                     = "S";
            gridColumn.Footer                     = "";
            gridColumn.FieldName                  = "SESSION";
            gridColumn.Hidden                     = true;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            LogGrid.Columns.Add(gridColumn);

            gridColumn = new DGridColumn(DGridColumnType.TextBox, LogGrid);
            gridColumn.DataType = DGridDataType.Integer;
            gridColumn.Header    = "ID";
            gridColumn.Footer    = "";
            gridColumn.FieldName = "ID";
            // ID is the row's key for the grid even though it is never shown.
            gridColumn.IsPrimaryKey = true;
            gridColumn.Hidden = true;
            gridColumn.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            LogGrid.Columns.Add(gridColumn);

            // An empty filter, which means GetDateSort failed, starts the browse with no condition
            // dictionary at all.
            string Filter = GetFilter();
            if (!string.IsNullOrEmpty(Filter))
            {
                System.Collections.Generic.Dictionary<string, string> D = new System.Collections.Generic.Dictionary<string, string>();
                D.Add(FilterName, Filter);
                LogGrid.BrowseData = new SQLBrowse(LogGrid, ConnectionString.Database, "ONEX.LOG", null, D);
            }
            else
            {
                LogGrid.BrowseData = new SQLBrowse(LogGrid, ConnectionString.Database, "ONEX.LOG", null, null);
            }

            // LogAfterPaint runs after each grid paint to update MessageText for the current row.
            LogGrid.AfterPaintAction  = LogAfterPaint;
            LogGrid.Start();
        }

        /// <summary>
        /// Rebuilds MessageText from the current row: the MESSAGE value, plus a second line when
        /// DOCUMENT is above zero. Any field that is not present raises DataReadError, which the
        /// catch shows; MessageText was cleared first, so it stays empty then.
        /// </summary>
        public void LogAfterPaint(DGrid Grid)
        {
            FieldValue FV;

            try
            {
                MessageText.Text = "";
                MB.Clear();

                if (LogGrid.HasRows())
                {
                    FV = LogGrid.GetCurrentFieldValue("MESSAGE");
                    if (FV.Present)
                    {
                        MB.Append((string)FV.Value);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    int       DocumentID = 0;
                    string    Type       = "";
                    // These defaults are used only when DocumentID > 0, where each one is
                    // overwritten from the row or an exception is thrown.
                    DateTime  Date       = DateTime.Now;
                    string    Number     = "";

                    FV = LogGrid.GetCurrentFieldValue("DOCUMENT");
                    if (FV.Present)
                    {
                        DocumentID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // For a DOCUMENT of 0 or below, only the message text is shown.
                    if (DocumentID > 0)
                    {
                        FV = LogGrid.GetCurrentFieldValue("TYPE");
                        if (FV.Present)
                        {
                            Type = (string)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FV = LogGrid.GetCurrentFieldValue("DOCDATE");
                        if (FV.Present)
                        {
                            Date = (DateTime)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        FV = LogGrid.GetCurrentFieldValue("NUMBER");
                        if (FV.Present)
                        {
                            Number = (string)FV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        // The result is the message, a line break, then "<class> Document [ Date :
                        // <DOCDATE> ][ Number : <NUMBER> ]", with the class taken from TYPE and
                        // the date in the global date format.
                        MB.AppendLine("").Append(Document.GetDocumentClass(Type).ToString() + " Document [ Date : " + Date.ToString(Settings.Global.DateFormatString) + " ][ Number : " + Number + " ]");
                    }

                    MessageText.Text = MB.ToString();
                }
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
        }

        /// <summary>
        /// Builds the SQL condition text, or returns an empty string when GetDateSort fails. On
        /// success the date range is always included; OPERATOR is added only for a user ID above 0,
        /// and MESSAGE LIKE only when the validated, trimmed Message text is non-empty. For
        /// example, user ID 7 and text "stock" append AND OPERATOR = 7 AND MESSAGE LIKE'%stock%'.
        /// </summary>
        public string GetFilter()
        {
            string Filter = "";
            
            if (GetDateSort())
            {
                Filter = "DATESORT >= '" + FromDate + "' AND DATESORT <= '" + ToDate + "'";
                if (Operators.Count > 0)
                {
                    int ID = ((GeneralClass)Users.SelectedValue).ID;
                    if (ID > 0)
                    {
                        Filter = Filter + " AND OPERATOR = " + ID;
                    }

                    // The Message text goes through Utility.GetValidatedSQLText before it is
                    // placed inside the LIKE pattern.
                    string Text = Utility.GetValidatedSQLText(this.Message.Text).Trim();
                    if (!string.IsNullOrEmpty(Text))
                    {
                        Filter = Filter + " AND MESSAGE LIKE'%" + Text + "%'";
                    }
                }
            }

            return Filter;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshLog();
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
        }

        /// <summary>
        /// GetFilter runs GetDateSort again, so the current picker dates, selected user and message
        /// text all take effect. With an empty filter AddWhere is skipped and the grid is reset
        /// without a new condition.
        /// </summary>
        public void RefreshLog()
        {
            string Filter = GetFilter();
            if (!string.IsNullOrEmpty(Filter))
            {
                LogGrid.AddWhere(FilterName, Filter);
            }

            LogGrid.Reset();
            PushFocus();
        }

        private void User_Changed(object sender, SelectionChangedEventArgs e)
        {
            // During load, selecting "(All Users)" fires this handler before Started is true, so
            // Sessions is left as it was. Afterwards Sessions is enabled only for a specific user,
            // since "(All Users)" is the last item.
            if (Started)
            {
                Sessions.IsEnabled = Users.SelectedIndex < (Operators.Count - 1);
            }
        }

        /// <summary>
        /// Opens UserSessions for the selected user with the SESSION of the current log row, or 0
        /// when the grid is empty, and the date-only parts of the range. An empty date makes .Value
        /// throw, which the catch shows.
        /// </summary>
        private void Sessions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ID      = ((GeneralClass)Users.SelectedValue).ID;
                int Session = 0;

                if (LogGrid.HasRows())
                {
                    FieldValue FV = LogGrid.GetCurrentFieldValue("SESSION");
                    if (FV.Present)
                    {
                        Session = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                
                UserSessions US = new UserSessions
                                  {
                                      Operator = ID,
                                      Session  = Session,
                                      User     = { Text = ((GeneralClass)Users.SelectedValue).Name },
                                      From     = { OriginalDate = From.Date.Value.Date },
                                      To       = { OriginalDate = To.Date.Value.Date },
                                      Owner    = this
                                  };
                US.ShowDialog();
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
        }

        /// <summary>
        /// Opens UserDocuments for the selected user ID, which is 0 for "(All Users)", and the date
        /// range. The caption gets the user name only for a specific user, and the range is
        /// appended in either case, e.g. "&lt;name&gt; [ &lt;from&gt; To &lt;to&gt; ]".
        /// </summary>
        private void Count_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                UserDocuments US = new UserDocuments();
                US.Operator = ((GeneralClass)Users.SelectedValue).ID;
                if (US.Operator > 0)
                {
                    US.Caption.Text = ((GeneralClass)Users.SelectedValue).Name;
                }

                US.From = From.Date.Value.Date;
                US.To   = To.Date.Value.Date;

                US.Caption.Text = US.Caption.Text + " [ " + US.From.ToString(Settings.Global.DateFormatString) + " To " + US.To.ToString(Settings.Global.DateFormatString) +" ]";

                US.Owner        = this;

                US.ShowDialog();
            }
            catch (Exception exception)
            {
                ExceptionMessage.ShowError(exception, Title);
            }
        }
    }
}
