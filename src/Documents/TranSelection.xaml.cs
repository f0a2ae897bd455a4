/*
 * Shows a browse grid of type 'R' rows from ONEX.TRANS or ONEX.WHTRANS, chosen by whether
 * RetParams.Document is below 100, limited to that document, the current location, the warehouse
 * (for documents of 100 or more) and the date range in the From and To boxes. The caller must fill
 * RetParams before the window loads, because loading reads it to build the columns, start the grid
 * and apply the first filter. Each date change or refresh converts both dates through the database
 * function GETDATESORT and rebuilds the WHERE clause. Enter or the Select button copies the
 * current row into RetParams, clears Cancelled and closes the window, so the caller reads the
 * result from that same object.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class TranSelection : Window
    {
        #region Variables
        /// <summary>
        /// Shared with the caller, which assigns it before showing the window and reads it back
        /// afterwards; Window_Loaded dereferences it without a null check, so it must be set first.
        /// </summary>
        public ReturnValue RetParams = null!;
        /// <summary>
        /// Stays false until Window_Loaded ends, so change and refresh handlers that fire while the
        /// controls start up do not run a filter before the grid has its columns.
        /// </summary>
        private bool Started = false;

        // From and To Dates of the Selection Filter
        private string FromDate = "";
        /// <summary>
        /// Both dates hold the DATESORT strings returned by the database, not the displayed dates,
        /// and the filter compares them as text.
        /// </summary>
        private string ToDate = "";

        // Filter name defaults to the SQL Transaction Object (TRansaction)
        private string FilterName = "TRA";
        #endregion

        public TranSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The warehouse caption appears only when a warehouse name was passed; otherwise
                // it stays collapsed.
                if (!String.IsNullOrEmpty(RetParams.WarehouseName))
                {
                    WCaption.Text = "Source Warehouse : " + RetParams.WarehouseName;
                    WCaption.Visibility = Visibility.Visible;
                }

                // StartGrid starts the first filter without awaiting it, so rows can arrive after
                // this method has returned.
                StartGrid();
            }
            catch (Exception ex)
            {
                // The window is marked invalid before the error is shown, and Select only proceeds
                // while IsValid holds.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Set even after a load failure, so later date changes and refreshes still try to
            // filter.
            Started = true;
            PushFocus();
        }
        #endregion

        #region Cancel
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Close the Form without a Transaction Selection
            Close();
        }
        #endregion

        #region PushFocus
        private void PushFocus()
        {
            // Focus to the Grid
            TranSelGrid.Focus();
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Used by the Escape key and the close handler; closing this way never touches
        /// RetParams.Cancelled.
        /// </summary>
        private void Cancel()
        {
            // Close the Form without a Transaction Selection
            Close();
        }
        #endregion

        #region Title Bar - MouseDown
        // Close on Click of X
        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }
        #endregion

        #region Selection Filter

        #region Set Filter
        /// <summary>
        /// Always returns true; when the date lookup fails, a filter that matches no rows replaces
        /// the previous one before the grid is reset.
        /// </summary>
        public async Task<bool> SetFilterAsync()
        {
            // A new Filter is created on every SetFilter, and Grid is reset

            string Filter = await GetFilterAsync();
            if (String.IsNullOrEmpty(Filter)) Filter = "1 = 0";

            TranSelGrid.AddWhere("FILTER", Filter);
            // Reset runs after the new condition is stored, so the grid that is reset uses it.
            TranSelGrid.Reset();

            return true;
        }
        #endregion

        #region Get Filter
        public async Task<string> GetFilterAsync()
        {
            // This is the SQL Where for the Grid's Browse Filter
            string Filter = "";

            // The WHERE clause is built only when both dates convert; otherwise an empty string is
            // returned.
            if (await GetDateSortAsync() == true)
            {
                // For document 12 at location 3 this gives TYPE = 'R' AND DATESORT between the two
                // converted dates AND DOCUMENT = 12 AND LOCATION = 3; for document 150 with
                // warehouse 7 it also ends with AND WAREHOUSE = 7.
                Filter = "TYPE = 'R'" +
                    " AND DATESORT >= '" + FromDate + "'" +
                    " AND DATESORT <= '" + ToDate + "'" +
                    " AND DOCUMENT = " + RetParams.Document.ToString() + 
                    " AND LOCATION = " + Settings.Location.ToString() + 
                    (RetParams.Document < 100 ? "" : " AND WAREHOUSE = " + RetParams.Warehouse.ToString());
            }

            // Return Filter
            return Filter;
        }
        #endregion

        #region Get DateSort
        /// <summary>
        /// One command on one connection serves both dates by swapping the parameter value between
        /// the two ExecuteScalarAsync calls, so FromDate is written before ToDate, and a failure on
        /// the second call leaves the new FromDate in place while returning false.
        /// </summary>
        public async Task<bool> GetDateSortAsync()
        {
            // DateSort is used instead of the Dates in the Browse
            // This routine takes the input dates and gets the DateSort values

            bool Done = false;
            // Declared outside the try so the finally block can hand it to CloseConnection even
            // when getting the connection or querying throws.
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                // Date Function to get the DateSort value
                string SQL = "SELECT ONEX.GETDATESORT(@DATE);";

                // SQL Command with Date Parameter
                SqlCommand Command = new SqlCommand(SQL, Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date);

                // Execute Scalar for Result
                var scalarResult = await Command.ExecuteScalarAsync();
                // The scalar is cast directly to string, so a DBNull or other non-string result
                // throws into the catch and the method returns false.
                FromDate = (string)scalarResult!;

                // Add New Date Value
                Command.Parameters[0].Value = To.Date;

                // Execute Scalar for Result
                scalarResult = await Command.ExecuteScalarAsync();
                ToDate = (string)scalarResult!;

                Done = true;
            }
            catch (Exception ex)
            {
                // The error is shown here and not rethrown; callers only see the false result.
                ExceptionMessage.ShowError(ex, "Transaction");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            return Done;
        }
        #endregion

        #endregion

        #region Options - Changed
        /// <summary>
        /// Starts the filter without awaiting it, so the handler returns at once while the query
        /// runs.
        /// </summary>
        private void Options_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started == true)
            {
                _ = SetFilterAsync();
            }
        }
        #endregion

        #region From - Changed
        private void From_Changed(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                // Keeps the range ordered: if From moves to day 10 while To is on day 5, To
                // becomes day 10 as well before filtering.
                if (To.Date.Value < From.Date.Value) To.Date = From.Date;
                _ = SetFilterAsync();
            }
        }
        #endregion

        #region To - Changed
        private void To_Changed(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                // Mirror of From_Changed: if To moves before From, From is pulled back to the same
                // date, so the filter never gets an inverted range.
                if (To.Date.Value < From.Date.Value) From.Date = To.Date;
                _ = SetFilterAsync();
            }
        }
        #endregion

        #region Refresh - Click
        private void Refresh_click(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                _ = SetFilterAsync();
            }
        }
        #endregion

        #region Process Key
        /// <summary>
        /// Returns true only for Enter and Escape, so the caller can treat every other key as
        /// unhandled.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            // Key Processing
            bool Handled = false;

            switch (Key)
            {
                case Key.Enter:    // Select
                    Select();
                    Handled = true;
                    break;
                case Key.Escape:   // Cancel
                    Cancel();
                    Handled = true;
                    break;
            }

            // Return Handled
            return Handled;
        }
        #endregion

        #region Select
        private void Select()
        {
            // Needs a valid window and at least one row; otherwise nothing happens and the window
            // stays open.
            if (this.IsValid() && TranSelGrid.HasRows())
            {
                try
                {
                    // Each column read must be present in the current row or a data read error is
                    // thrown; fields already copied into RetParams stay set, but Cancelled is not
                    // cleared and the window stays open.
                    FieldValue Column = TranSelGrid.GetCurrentFieldValue("ID");

                    if (Column.Present)
                    {
                        RetParams.ID = (int)Column.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Column = TranSelGrid.GetCurrentFieldValue("DATE");

                    if (Column.Present)
                    {
                        RetParams.Date = (DateTime)Column.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Column = TranSelGrid.GetCurrentFieldValue("NUMBER");

                    if (Column.Present)
                    {
                        RetParams.Number = (string)Column.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Column = TranSelGrid.GetCurrentFieldValue("REFDATE");

                    if (Column.Present)
                    {
                        // REFDATE may be null in the data, so it maps to a null AltDate, while ID,
                        // DATE and NUMBER are cast directly.
                        RetParams.AltDate = (Column.IsNull ? null : (DateTime)Column.Value);
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    Column = TranSelGrid.GetCurrentFieldValue("REFNUMBER");

                    if (Column.Present)
                    {
                        RetParams.AltNumber = (string)Column.Value;
                    }
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // ACCOUNT is read only below document 100, matching StartGrid, which adds that
                    // column only in that case.
                    if (RetParams.Document < 100)
                    {
                        Column = TranSelGrid.GetCurrentFieldValue("ACCOUNT");

                        if (Column.Present)
                        {
                            RetParams.Account = (int)Column.Value;
                        }
                        else throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Location comes from the same global setting used in the filter.
                    RetParams.Location = Settings.Location;
                    // Cancelled is cleared only on this path, after every field has been read.
                    RetParams.Cancelled = false;

                    Close();
                }
                catch (Exception ex)
                {
                    // A read failure invalidates the window, so later Select calls stop at the
                    // IsValid check.
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
        }
        #endregion

        #region Select Button - Click
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Focus goes back to the grid when the selection was skipped or failed; after a
            // successful one the window is already closing.
            Select();
            PushFocus();
        }
        #endregion

        #region Grid Functions

        #region StartGrid
        /// <summary>
        /// Columns are added in display order; the hidden ones still carry values that Select
        /// reads, so ID, DATE, NUMBER, REFNUMBER, REFDATE and, below 100, ACCOUNT must stay defined
        /// here.
        /// </summary>
        public void StartGrid()
        {
            // Date
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            TranSelGrid.Columns.Add(Column);

            // Number
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            TranSelGrid.Columns.Add(Column);

            // Particulars
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "PART";
            // The arguments depend on the document: ACWHPART(ACCOUNT, 0) below 100 and ACWHPART(0,
            // ID) otherwise.
            Column.Function = "ONEX.ACWHPART(" +
                (RetParams.Document < 100 ? "ACCOUNT" : "0") + ", " +
                (RetParams.Document < 100 ? "0" : "ID") + ")";

            TranSelGrid.Columns.Add(Column);

            // Amount and Name are added only below document 100, so the warehouse grid has fewer
            // visible columns.
            if (RetParams.Document < 100)
            {
                // Amount
                Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Amount";
                Column.Footer = "";
                Column.FieldName = "AMOUNT";
                Column.Width = 108;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                TranSelGrid.Columns.Add(Column);

                // Name
                Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
                Column.DataType = DGridDataType.String;
                Column.Header = "Name";
                Column.Footer = "";
                Column.FieldName = "CUSTOMER";
                Column.Function = "ONEX.GETTRANSNAME(ID) AS CUSTOMER";
                TranSelGrid.Columns.Add(Column);
            }

            // Approved
            Column = new DGridColumn(DGridColumnType.CheckBox, TranSelGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "A";
            Column.Footer = "";
            Column.ToolTip = "Approved";
            Column.FieldName = "APPROVED";
            // The APPROVED text shows as checked only when it is Y; any other value, including
            // empty, shows unchecked.
            Column.GetBool = (b) =>
            {
                return (b == "Y" ? true : false);
            };

            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            TranSelGrid.Columns.Add(Column);

            // R.Number
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "R. Number";
            Column.ToolTip = "Reference Number";
            Column.Footer = "";
            Column.FieldName = "REFNUMBER";
            Column.Function = "ONEX.REFNUMBER(ID, DOCUMENT) AS REFNUMBER";
            TranSelGrid.Columns.Add(Column);

            // R.Date
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "R. Date";
            Column.ToolTip = "Reference Date";
            Column.Footer = "";
            Column.FieldName = "REFDATE";
            Column.Function = "ONEX.REFDATE(ID, DOCUMENT) AS REFDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            TranSelGrid.Columns.Add(Column);

            // Description
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Description";
            Column.Footer = "";
            Column.FieldName = "DESCRIPTION";
            Column.FillGrid = true;
            TranSelGrid.Columns.Add(Column);

            // TRANSORT - Number for Sorting Transactions in Browse.Grid
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "TRANSORT";
            // TRANSORT is hidden but marked as the sort column, so rows are ordered by it rather
            // than by the visible Date or Number.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            TranSelGrid.Columns.Add(Column);

            // Document
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            TranSelGrid.Columns.Add(Column);

            if (RetParams.Document < 100)
            {
                // Account
                Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
                Column.DataType = DGridDataType.Integer;
                Column.Header = "A";
                Column.Footer = "";
                Column.FieldName = "ACCOUNT";
                Column.Hidden = true;
                Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                TranSelGrid.Columns.Add(Column);
            }

            //  Primary Key
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Select reads this hidden key back as an int for RetParams.ID.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            TranSelGrid.Columns.Add(Column);

            // Set BrowseData
            TranSelGrid.BrowseData = new SQLBrowse(TranSelGrid, ConnectionString.Database, RetParams.Document < 100 ? "ONEX.TRANS" : "ONEX.WHTRANS");

            // Start Grid
            TranSelGrid.Start();

            // Call Filter for TYPE, DATESORT, DOCUMENT, LOCATION, WAREHOUSE filters
            _ = SetFilterAsync();
        }
        #endregion

        #endregion

    }
}
