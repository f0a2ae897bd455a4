/*
 * Shows a grid of stored records for one document type and lets the user pick one, copying its
 * fields into RetParams for the caller. The caller must set RetParams before the window loads,
 * because loading reads it to choose the source view, the columns and the filter. Window_Loaded
 * builds the columns in StartGrid, starts the grid and applies the first filter. Each change to
 * the options or dates rebuilds the filter: both picker dates are first turned into DATESORT
 * strings by a database function, then combined with the document, location and, for document
 * numbers of 100 and above, the warehouse. Enter or the Select button fills RetParams and clears
 * Cancelled; Escape and Cancel only close the window.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for TranSelection.xaml
    /// </summary>
    public partial class TranSelection : Window
    {
        /// <summary>
        /// DATESORT strings for the From and To pickers, written by GetDateSortAsync and read by
        /// GetFilterAsync right after it returns.
        /// </summary>
        string FromDate = "", ToDate = "";
        string FilterName = "TRA";
        /// <summary>
        /// Supplied by the caller before the window is shown; Window_Loaded and StartGrid read it,
        /// and Select writes the chosen row back into it for the caller to read after the window
        /// closes.
        /// </summary>
        public ReturnValue RetParams;

        public TranSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Stays false until Window_Loaded ends, so change events that fire while the controls
        /// initialize don't rebuild the filter before the grid has columns.
        /// </summary>
        private bool Started;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The warehouse caption is shown only when the caller gave a warehouse name;
                // otherwise it keeps its XAML visibility.
                if (!string.IsNullOrEmpty(RetParams.WarehouseName))
                {
                    WCaption.Text = "Source Warehouse : " + RetParams.WarehouseName;
                    WCaption.Visibility = Visibility.Visible;
                }
                StartGrid();
            }
            catch (Exception ex)
            {
                // Marks the window through Invalidate; Select only proceeds when IsValid holds, so
                // a failed load can't return a row.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            // Set even after a load failure, so the change handlers become active either way.
            Started = true;
            PushFocus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PushFocus()
        {
            TranSelGrid.Focus();
        }

        private void Cancel()
        {
            Close();
        }

        private void Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Stores the filter under the "FILTER" key and then resets the grid to reload with it.
        /// When the date lookup failed, the stored filter is an empty string.
        /// </summary>
        public async Task<bool> SetFilterAsync()
        {
            string Filter = await GetFilterAsync();
            TranSelGrid.AddWhere("FILTER", Filter);
            TranSelGrid.Reset();
            return true;
        }

        /// <summary>
        /// Builds the WHERE text. For example, with Document 5 the text ends at the LOCATION test;
        /// with Document 120 and Warehouse 3 it gains " AND WAREHOUSE = 3". The DATESORT bounds are
        /// quoted strings and are inclusive at both ends.
        /// </summary>
        public async Task<string> GetFilterAsync()
        {
            string Filter = "";

            if (await GetDateSortAsync() == true)
            {
                Filter = "TYPE = 'R' AND " +
                          "DATESORT >= '" + FromDate + "' AND " +
                          "DATESORT <= '" + ToDate + "' AND " +
                          "DOCUMENT = " + RetParams.Document + " AND " +
                          "LOCATION = " + Settings.Location + (RetParams.Document < 100 ? "" : " AND WAREHOUSE = " + RetParams.Warehouse);
            }

            return Filter;
        }

        /// <summary>
        /// Runs one scalar command twice, swapping only the parameter value between the From and To
        /// dates. It returns true only when both strings were read. Any exception is shown to the
        /// user and gives false.
        /// </summary>
        public async Task<bool> GetDateSortAsync()
        {
            bool Done = false;
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                string SQLText = "SELECT ONEX.GETDATESORT(@DATE);";
                SqlCommand Command = new SqlCommand(SQLText, Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date);

                // From date
                object result = await Command.ExecuteScalarAsync();
                // A direct cast, so a result that is not a string throws InvalidCastException,
                // which the catch below reports.
                FromDate = (string)result;

                // To date
                Command.Parameters[0].Value = To.Date;
                result = await Command.ExecuteScalarAsync();
                ToDate = (string)result;
                Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Transaction");
            }
            finally
            {
                // Runs on success and on failure; if GetConnection threw, Connection is still null
                // here.
                ConnectionString.CloseConnection(Connection);
            }

            return Done;
        }

        private void Options_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetFilterAsync();
            }
        }

        private void From_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Started)
            {
                // Keeps the range ordered. If From moves to day 10 while To is on day 5, To is
                // moved to day 10 before the filter is rebuilt.
                if (To.Date.Value < From.Date.Value)
                {
                    To.Date = From.Date;
                }
                SetFilterAsync();
            }
        }

        private void To_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Started)
            {
                if (To.Date.Value < From.Date.Value)
                {
                    // The same rule from the other side: a To earlier than From pulls From back to
                    // the To date.
                    From.Date = To.Date;
                }
                SetFilterAsync();
            }
        }

        private void Refresh_click(object sender, RoutedEventArgs e)
        {
            if (Started) SetFilterAsync();
        }

        /// <summary>
        /// Reports whether the key was handled. Enter selects the current row, Escape closes the
        /// window, and every other key returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Result = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Result = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Result = true;
                    break;
            }

            return Result;
        }

        /// <summary>
        /// Reads ID, DATE, NUMBER, REFDATE and REFNUMBER, plus ACCOUNT when Document is below 100,
        /// from the current row. A missing field throws DataReadError, and the catch keeps the
        /// window open with RetParams partly filled and Cancelled unchanged. Nothing happens when
        /// the window is invalid or the grid is empty.
        /// </summary>
        private void Select()
        {
            if (this.IsValid())
            {
                if (TranSelGrid.HasRows())
                {
                    try
                    {
                        FieldValue fieldValue = TranSelGrid.GetCurrentFieldValue("ID");
                        if (fieldValue.Present)
                        {
                            RetParams.ID = (int)fieldValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        fieldValue = TranSelGrid.GetCurrentFieldValue("DATE");
                        if (fieldValue.Present)
                        {
                            RetParams.Date = (DateTime)fieldValue.Value;
                       }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        fieldValue = TranSelGrid.GetCurrentFieldValue("NUMBER");
                        if (fieldValue.Present)
                        {
                            RetParams.Number = (string)fieldValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        fieldValue = TranSelGrid.GetCurrentFieldValue("REFDATE");
                        if (fieldValue.Present)
                        {
                            // REFDATE comes from a database function and may be null, so it is
                            // mapped to a nullable DateTime instead of being cast directly like
                            // DATE.
                            RetParams.AltDate = (fieldValue.IsNull ? null : (DateTime?)fieldValue.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        fieldValue = TranSelGrid.GetCurrentFieldValue("REFNUMBER");
                        if (fieldValue.Present)
                        {
                            RetParams.AltNumber = (string)fieldValue.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        // StartGrid adds the ACCOUNT column only for documents below 100, so
                        // reading it for other documents would find it absent and throw.
                        if (RetParams.Document < 100)
                        {
                            fieldValue = TranSelGrid.GetCurrentFieldValue("ACCOUNT");
                            if (fieldValue.Present)
                            {
                                RetParams.Account = (int)fieldValue.Value;
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                        }
                        // Matches the LOCATION test in the filter, so the returned location is the
                        // one the rows were read from.
                        RetParams.Location = Settings.Location;
                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
        }

        /// <summary>
        /// Focus goes back to the grid so the keyboard still works if Select failed and the window
        /// stayed open.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }

        /// <summary>
        /// Columns are shown in the order they are added. Hidden columns carry the sort key,
        /// DOCUMENT, ACCOUNT and ID, which the function columns and Select need. Each call appends
        /// a new set of columns, so this runs once, from Window_Loaded.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            // Date
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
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
            // Passes either the account or the ID and zeroes the other. Document 5 gives
            // "ONEX.ACWHPART(ACCOUNT, 0)", and Document 150 gives "ONEX.ACWHPART(0, ID)".
            Column.Function = "ONEX.ACWHPART(" + (RetParams.Document < 100 ? "ACCOUNT" : "0") + ", " +
                                (RetParams.Document < 100 ? "0" : "ID") + ")";
            TranSelGrid.Columns.Add(Column);

            // Amount
            if (RetParams.Document < 100)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Amount";
                Column.Footer = "";
                Column.FieldName = "AMOUNT";
                Column.Width = 108;
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                TranSelGrid.Columns.Add(Column);
            }

            // Customer/Vendor
            if (RetParams.Document < 100)
            {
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
            // APPROVED is stored as text; only "Y" shows as checked, and any other value,
            // including null, shows as unchecked.
            Column.GetBool = (b) => b == "Y" ? true : false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TranSelGrid.Columns.Add(Column);

            // Ref Number
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "R. Number";
            Column.ToolTip = "Reference Number";
            Column.Footer = "";
            Column.FieldName = "REFNUMBER";
            Column.Function = "ONEX.REFNUMBER(ID, DOCUMENT) AS REFNUMBER";
            TranSelGrid.Columns.Add(Column);

            // Ref date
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

            // TranSort
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "TRANSORT";
            // Hidden, but it sets the grid's row order.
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
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TranSelGrid.Columns.Add(Column);

            // Account
            if (RetParams.Document < 100)
            {
                Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
                Column.DataType = DGridDataType.Integer;
                Column.Header = "A";
                Column.Footer = "";
                Column.FieldName = "ACCOUNT";
                Column.Hidden = true;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                TranSelGrid.Columns.Add(Column);
            }

            // TranID
            Column = new DGridColumn(DGridColumnType.TextBox, TranSelGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the key the grid uses for rows, and Select returns it as RetParams.ID.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TranSelGrid.Columns.Add(Column);

            // Common settings
            TranSelGrid.BrowseData = new SQLBrowse(TranSelGrid, ConnectionString.Database,
                                        RetParams.Document < 100 ? "ONEX.TRANS" : "ONEX.WHTRANS", null, null);
            // The grid is started before the filter is applied, so SetFilterAsync resets a grid
            // that already has its columns and source.
            TranSelGrid.Start();
            SetFilterAsync();
        }
    }
}
