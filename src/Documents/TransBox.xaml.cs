/*
 * Lists the transactions of one document for a date range and location in a grid, and hosts the
 * buttons that open, edit, derive, convert, delete, lock, approve, print, email and export the
 * selected row. StartGridAsync has to run first. It sets the default dates, opens the shared
 * Connection, builds the columns and browse source through Start_GridAsync, and sets Started so
 * later radio and combo events take effect. Later reloads go through ResetGridAsync, which
 * rebuilds the WHERE clause with GetFilterAsync and resets the grid; the Processing flag guards
 * it. Row actions read the current row with GetCurrentFieldValue or GetTrans. Those that change
 * data open their own short-lived connection to run a stored procedure, then refresh the grid and
 * return focus to it.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Communication;
using Dorleno.FinancialReports;
using Dorleno.Miscellaneous;
using Dorleno.Printing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Documents
{
    public partial class TransBox : System.Windows.Controls.UserControl
    {
        #region Fields
        /// <summary>
        /// When true the box lists contra entries. For REC documents GetFilterAsync adds TRANSFER =
        /// 'Y' instead of 'N', and captions, tab headers and prompts use the GlobalStrings contra
        /// text instead of the document name.
        /// </summary>
        public bool IsContra = false;
        /// <summary>
        /// Key under which the built WHERE clause is handed to the grid. Both the initial SQLBrowse
        /// and every later SetFiltersAsync call use this same key.
        /// </summary>
        public string FilterName = "FILTER";
        /// <summary>
        /// Caption for error boxes raised while loading or reloading the grid and for the invalid
        /// period alert; row actions pass their own literal captions instead.
        /// </summary>
        public string ErrorCaption = "Transactions";
        /// <summary>
        /// Sort-key strings that ONEX.GETDATESORT returns for the From and To pickers.
        /// GetDateSortAsync fills them, and GetFilterAsync compares them against the DATESORT
        /// column.
        /// </summary>
        public string FromDate;
        public string ToDate;
        /// <summary>
        /// Class being viewed, taken from the radio button Tag in Type_Checked. It chooses the TYPE
        /// value in the filter, which buttons SetControls shows, and the class given to editors
        /// opened by CreateDocument when not deriving.
        /// </summary>
        public DocumentClass DocumentClass;
        /// <summary>
        /// Copied from Settings.Location each time a filter is built, then passed to every editor
        /// CreateDocument creates.
        /// </summary>
        public int Location;
        /// <summary>
        /// Holds the ID of the row last copied by CopyMenu; nothing else in this class reads it.
        /// </summary>
        public int ClipBoardDocument;
        /// <summary>
        /// Cleared by any failure in StartGridAsync, GetDateSortAsync or ResetGridAsync, and
        /// nothing here sets it back. While false, the finally blocks skip SetControls, and
        /// GetParams and CopyMenu do nothing.
        /// </summary>
        public bool Valid = true;
        /// <summary>
        /// Starts true so ResetGridAsync ignores calls until StartGridAsync finishes. After that it
        /// is set for the duration of each reload, so a second reload request arriving meanwhile is
        /// dropped rather than run in parallel.
        /// </summary>
        public bool Processing = true;
        /// <summary>
        /// Definition of the document whose transactions are listed. It must be assigned before
        /// StartGridAsync, because SetCaption, the column set in Start_GridAsync and the filter all
        /// read it.
        /// </summary>
        public Document Document;
        public System.Windows.Controls.TabItem ParentTab;
        /// <summary>
        /// Supplies the owner window for dialogs, the list of open editors, the tab pane, the
        /// status line, and removal of this box on close.
        /// </summary>
        public DashBoard DashBoard;
        /// <summary>
        /// Opened once in StartGridAsync and used by GetDateSortAsync and by the grid's SQLBrowse.
        /// It is closed only in Close_Click; every other database call opens and closes its own
        /// connection.
        /// </summary>
        SqlConnection Connection;
        /// <summary>
        /// Stays false until StartGridAsync has finished. Until then the type, week, month and year
        /// handlers do nothing, so setting the initial combo selections cannot overwrite the
        /// pickers or trigger a reload.
        /// </summary>
        bool Started = false;
        #endregion
        /// <summary>
        /// In POS mode the control's FontSize comes from settings; WPF font size inheritance
        /// carries it to the child controls that do not set their own.
        /// </summary>
        public TransBox()
        {
            InitializeComponent();
            if (Settings.IsPOS)
            {
                FontSize = (double)Settings.POSFontSize;
            }
        }
        #region Grid

        /// <summary>
        /// One-time initialisation. Fills the week and month combos and the default dates, opens
        /// the shared connection, then builds and loads the grid. On failure the error is shown and
        /// Valid is cleared, but the method still hides the wait indicator and marks the box as
        /// started.
        /// </summary>
        public async Task StartGridAsync()
        {
            try
            {
                // The wait spinner and text are visible while loading; the finally block hides
                // both whether or not loading succeeded.
                WaitBox.StartWait();

                SetCaption();

                LocLabel.Text = Settings.Global.LocationName;

                // The combos are filled before the dates are chosen so that the week and month
                // containing today can be selected by index below.
                WeekBox.ItemsSource = Week.GetWeeks();
                MonthBox.ItemsSource = Month.GetMonths();

                // If today lies inside the settings period, both pickers are set to today and the
                // combos point at the week and month containing it. Otherwise the pickers span the
                // whole period, for example From = StartDate and To = EndDate, and the combos are
                // left unselected.
                if (Settings.Today >= Settings.StartDate && Settings.Today <= Settings.EndDate)
                {
                    From.Date = Settings.Today;
                    To.Date = Settings.Today;

                    // Started is still false here, so the SelectionChanged handlers for these
                    // combos return early and the single-day range just set is kept.
                    List<Week> Weeks = (List<Week>)WeekBox.ItemsSource;

                    // The first week whose range contains today wins because of the break; if no
                    // week matches, WeekBox keeps no selection.
                    for (int i = 0; i < Weeks.Count; i++)
                    {
                        if (Settings.Today >= Weeks[i].StartDate && Settings.Today <= Weeks[i].EndDate)
                        {
                            WeekBox.SelectedIndex = i;
                            break;
                        }
                    }

                    List<Month> Months = (List<Month>)MonthBox.ItemsSource;

                    for (int i = 0; i < Months.Count; i++)
                    {
                        if (Settings.Today >= Months[i].StartDate && Settings.Today <= Months[i].EndDate)
                        {
                            MonthBox.SelectedIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    From.Date = Settings.StartDate;
                    To.Date = Settings.EndDate;
                }

                // Yields to the dispatcher for 100 ms before the database work starts.
                await Task.Delay(100);

                // The connection has to be open before Start_GridAsync, because GetFilterAsync
                // (through GetDateSortAsync) and the SQLBrowse both use it.
                Connection = await ConnectionString.GetConnectionAsync();

                await Start_GridAsync();
            }
            catch (Exception exc)
            {
                // The catch swallows the exception, so the statements after the finally block
                // still run on failure.
                Valid = false;
                ExceptionMessage.ShowError(exc, ErrorCaption);
            }
            finally
            {
                WaitBox.StopWait();
                WaitBox.Visibility = Visibility.Hidden;
                WaitText.Visibility = Visibility.Hidden;
                // Buttons are laid out only when loading succeeded; after a failure SetControls is
                // skipped.
                if (Valid)
                {
                    SetControls();
                }
                // Clearing Processing is what lets ResetGridAsync act from now on.
                Processing = false;
            }
            // Runs even when loading failed. Started becomes true in both cases, so the type and
            // period handlers respond afterwards.
            Console.ToolTip = DocumentConsoleControl.GetToolTip();
            Started = true;
            PushFocus();
        }
        /// <summary>
        /// Returns keyboard focus to the grid. Nearly every handler calls it last so keyboard
        /// navigation continues after a dialog closes.
        /// </summary>
        public void PushFocus()
        {
            TransGrid.Focus();
        }
        /// <summary>
        /// async void, so callers cannot await it. It waits 100 ms, focuses the grid and, if asked,
        /// waits another 100 ms before opening a new editor for the given sub-document through
        /// NewDocument.
        /// </summary>
        public async void TransBoxFocusAsync(bool AddNewDocument = false, SubDocument subDocument = null)
        {
            await Task.Delay(100);
            TransGrid.Focus();
            if (AddNewDocument)
            {
                await Task.Delay(100);
                NewDocument(subDocument);
            }
        }
        /// <summary>
        /// Converts both picker dates to sort strings by running ONEX.GETDATESORT twice on the
        /// shared connection. The second run reuses the command and only changes parameter 0.
        /// Returns false and clears Valid on any error, which makes GetFilterAsync return an empty
        /// filter.
        /// </summary>
        public async Task<bool> GetDateSortAsync()
        {
            bool Done = false;
            try
            {
                // One scalar query per date, each returning the sort string for @DATE.
                string GetSort = "SELECT ONEX.GETDATESORT(@DATE);";
                SqlCommand Command = new(GetSort, Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date);
                object Result = await Command.ExecuteScalarAsync();
                FromDate = (string)Result;
                // Changing only the value of the existing parameter keeps the command text and
                // parameter list from the first call.
                Command.Parameters[0].Value = To.Date;
                Result = await Command.ExecuteScalarAsync();
                ToDate = (string)Result;
                Done = true;
            }
            catch (Exception exc)
            {
                Valid = false;
                ExceptionMessage.ShowError(exc, ErrorCaption);
            }
            return Done;
        }
        /// <summary>
        /// Shows the filter panel. Its GetFilter text is appended in GetFilterAsync, and applying
        /// it raises SetFilter, handled by SetFilter_SetFilter.
        /// </summary>
        private void Filter_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Filter.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// The radio button's Tag string is turned into a DocumentClass. The grid is then reloaded
        /// and the buttons recomputed. ResetGridAsync is not awaited, so SetControls runs here with
        /// the new class and again in ResetGridAsync's finally once the reload ends.
        /// </summary>
        private void Type_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Started)
            {
                DocumentClass = Document.GetDocumentClass((string)((System.Windows.Controls.RadioButton)sender).Tag);
                ResetGridAsync();
                SetControls();
                PushFocus();
            }
        }
        /// <summary>
        /// Builds the WHERE clause for ONEX.TRANS. For document 5 at location 2 it reads "DATESORT
        /// &gt;= '&lt;from&gt;' AND DATESORT &lt;= '&lt;to&gt;' AND DOCUMENT = 5 AND TYPE =
        /// '&lt;class&gt;' AND LOCATION = 2", followed by the panel's text, plus " AND TRANSFER =
        /// 'N'" for a non-contra REC document. Returns an empty string when date conversion failed,
        /// and callers treat that as no filter.
        /// </summary>
        public async Task<string> GetFilterAsync()
        {
            string Filter = "";

            if (await GetDateSortAsync())
            {
                // Location and its label are refreshed from Settings on every build, so a location
                // change elsewhere takes effect at the next reload.
                Location = Settings.Location;
                LocLabel.Text = Settings.Global.LocationName;

                // The local variable Filter hides the panel field, hence this.Filter for the
                // panel. Its GetFilter text follows the LOCATION number with no separator, so it
                // must be empty or begin with its own connector such as " AND".
                Filter = "DATESORT >= '" + FromDate +
                    "' AND DATESORT <= '" + ToDate +
                    "' AND DOCUMENT = " + Document.ID +
                    " AND TYPE = '" + Document.GetDocumentClassString(DocumentClass) +
                    "' AND LOCATION = " + Settings.Location +
                    this.Filter.GetFilter();

                // Only REC documents split rows between regular and contra entries through the
                // TRANSFER column.
                if (Document.DType == "REC")
                {
                    Filter += " AND TRANSFER = '" + (IsContra ? "Y" : "N") + "'";
                }

                // In the Deleted view only rows whose NEXTTRANS is 0 are listed.
                if (DocumentClass == DocumentClass.Deleted)
                {
                    Filter += " AND NEXTTRANS = 0";
                }
            }

            return Filter;
        }
        public void DocumentChanged()
        {
            ResetGridAsync();
        }
        /// <summary>
        /// Contra mode changes the caption only for REC documents; every other document always
        /// shows its own name.
        /// </summary>
        public void SetCaption()
        {
            if (Document.DType == "REC")
            {
                Caption.Text = (IsContra == false ? Document.Name : GlobalStrings.ContraEntries);
            }
            else
            {
                Caption.Text = Document.Name;
            }
        }
        /// <summary>
        /// Reloads after the filter panel applies its conditions.
        /// </summary>
        private void SetFilter_SetFilter(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetGridAsync();
        }
        /// <summary>
        /// Rejects a range whose start is after its end. If either picker is empty, the lifted
        /// comparison is false and the same alert appears.
        /// </summary>
        private void Refresh_Grid(object sender, System.Windows.RoutedEventArgs e)
        {
            if (From.Date <= To.Date)
            {
                ResetGridAsync();
            }
            else
            {
                AlertBox.MessageBoxEx("Invalid period !", ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// async void reload; every exception is caught inside. When Processing is already set, the
        /// call is dropped, not queued, and only focus is restored. Otherwise it disables the
        /// buttons and the radio panel, shows the wait indicator, pauses 100 ms, rebuilds the
        /// filter, and resets the grid only if a filter was produced.
        /// </summary>
        public async void ResetGridAsync()
        {
            if (!Processing)
            {
                try
                {
                    Processing = true;

                    DisableControls();
                    RadioPanel.IsEnabled = false;
                    WaitBox.Visibility = Visibility.Visible;
                    WaitBox.StartWait();
                    WaitText.Visibility = Visibility.Visible;

                    await Task.Delay(100);

                    // When the filter comes back empty, the caption, grid contents and updated
                    // time stay as they were.
                    if (await SetFiltersAsync())
                    {
                        SetCaption();

                        // Reset reloads the grid using the WHERE clause that SetFiltersAsync just
                        // registered.
                        TransGrid.Reset();

                        UpdatedMessage();
                    }
                }
                catch (Exception exc)
                {
                    Valid = false;
                    ExceptionMessage.ShowError(exc, ErrorCaption);
                }
                finally
                {
                    WaitBox.StopWait();
                    WaitBox.Visibility = Visibility.Hidden;
                    WaitText.Visibility = Visibility.Hidden;
                    // The radio panel is re-enabled only when Valid. After a failure it stays
                    // disabled along with the buttons that DisableControls hid.
                    if (Valid)
                    {
                        SetControls();
                        RadioPanel.IsEnabled = true;
                    }
                    Processing = false;
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Passes the rebuilt clause to the grid under FilterName. Returns false and registers
        /// nothing when the clause is empty, so ResetGridAsync skips the reset.
        /// </summary>
        public async Task<bool> SetFiltersAsync()
        {
            string Filter = await GetFilterAsync();
            if (!string.IsNullOrEmpty(Filter))
            {
                TransGrid.AddWhere(FilterName, Filter);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Shows the time of the last load in the Updated label.
        /// </summary>
        private void UpdatedMessage()
        {
            Updated.Text = Utility.GetUpdatedTime();
        }
        /// <summary>
        /// Defines the grid columns in display order, registers the context-menu actions, then
        /// creates the SQLBrowse on ONEX.TRANS over the shared connection and starts the grid. It
        /// always returns true; exceptions propagate to StartGridAsync. Each call appends columns
        /// and actions, so it is meant to run only once.
        /// </summary>
        public async Task<bool> Start_GridAsync()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            // FieldName is the key later code reads through GetCurrentFieldValue, for example
            // "DATE" in GetParams and Delete_Click.
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.IconBox, TransGrid);
            Column.Header = "P";
            Column.Footer = "";
            Column.ToolTip = "Processed" +
                "\nCan not Edit / Delete / Derive";
            Column.FieldName = "PICON";
            // Computed column: the SQL expression ends with an alias equal to FieldName. Here it
            // yields the icon name 'Processed' or 'None'.
            Column.Function = "IIF(PROCESSED = 'Y', 'Processed', 'None') PICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "PART";
            // Particulars text comes from ONEX.GETTRANSACCOUNT applied to ACCOUNT and MIXED;
            // ShowLedger later uses it as the account name.
            Column.Function = "ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS PART";
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.Footer = "";
            Column.FieldName = "AMOUNT";
            Column.Width = 108;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "L";
            Column.Footer = "";
            Column.ToolTip = "Locked";
            Column.FieldName = "LOCKED";
            // Check box columns hold strings; only "Y" shows as checked, and any other value,
            // including null, shows unchecked.
            Column.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "T";
            Column.Footer = "";
            Column.ToolTip = "Stock Transfer Document";
            Column.FieldName = "TLOC";
            Column.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.IconBox, TransGrid);
            Column.Header = "E";
            Column.Footer = "";
            Column.ToolTip = "Sent" +
                "\nMessage or Email";
            Column.FieldName = "ICON";
            // E icon column: 'EMail' once SentEmail has marked the row, otherwise 'None'.
            Column.Function = "CASE WHEN EMAIL = 'Y' THEN 'EMail' ELSE 'None' END AS ICON";
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "O. Number";
            Column.ToolTip = "Order Number";
            Column.Footer = "";
            Column.FieldName = "ORDNUM";
            // ONEX.RONUMBER and ONEX.RODATE are called with 'O' for the order pair of columns and
            // 'R' for the reference pair, matching their headers.
            Column.Function = "ONEX.RONUMBER(ID, 'O') AS ORDNUM";
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "O. Date";
            Column.ToolTip = "Order Date";
            Column.Footer = "";
            Column.FieldName = "ORDDATE";
            Column.Function = "ONEX.RODATE(ID, 'O') AS ORDDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "R. Number";
            Column.ToolTip = "Reference Number";
            Column.Footer = "";
            Column.FieldName = "REFNUM";
            Column.Function = "ONEX.RONUMBER(ID, 'R') AS REFNUM";
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "R. Date";
            Column.ToolTip = "Reference Date";
            Column.Footer = "";
            Column.FieldName = "REFDATE";
            Column.Function = "ONEX.RODATE(ID, 'R') AS REFDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "CUSTOMER";
            Column.Function = "ONEX.GETTRANSNAME(ID) AS CUSTOMER";
            TransGrid.Columns.Add(Column);

            //Sales & Purchase Doc Amount
            if (Document.ID >= 4 && Document.ID <= 9)
            {
                // Document IDs 4 to 9 inclusive get this column; the audit query uses the same
                // range to choose GETDOCAMOUNT over AMOUNT.
                Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
                Column.DataType = DGridDataType.Decimal;
                Column.Header = "Doc. Amount";
                Column.ToolTip = "Document Amount";
                Column.Footer = "";
                Column.FieldName = "DOCA";
                Column.Function = "ONEX.GETDOCAMOUNT(ID) AS DOCA";
                Column.FormatString = Settings.Global.NumberFormat;
                Column.HorizontalContentAlignment = HorizontalAlignment.Right;
                TransGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Work Order";
            Column.Footer = "";
            Column.FieldName = "WOR";
            // Rows with WORKORDER 0 or below show an empty string, and ONEX.GETWORKORDERNAME is
            // not called for them.
            Column.Function = "CASE WHEN WORKORDER > 0 THEN ONEX.GETWORKORDERNAME(WORKORDER) ELSE '' END AS WOR";
            TransGrid.Columns.Add(Column);

            //POS
            Column = new DGridColumn(DGridColumnType.CheckBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "O";
            Column.Footer = "";
            Column.ToolTip = "Source : POS/API";
            Column.FieldName = "STILL";
            // Flags rows whose TILL is 9999, the value the tooltip describes as the POS/API
            // source.
            Column.Function = "IIF(TILL = 9999, 'Y', 'N') AS STILL";
            Column.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TransGrid.Columns.Add(Column);

            //Post Production
            if (Document.ID == 10 || Document.ID == 11)
            {
                Column = new DGridColumn(DGridColumnType.CheckBox, TransGrid);
                Column.DataType = DGridDataType.String;
                Column.Header = "J";
                Column.Footer = "";
                Column.ToolTip = "Source : Post Production Transactions";
                Column.FieldName = "PTILL";
                // Documents 10 and 11 also flag rows whose TILL is 9998, described by the tooltip
                // as post-production transactions.
                Column.Function = "IIF(TILL = 9998, 'Y', 'N') AS PTILL";
                Column.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
                Column.HorizontalContentAlignment = HorizontalAlignment.Center;
                TransGrid.Columns.Add(Column);
            }

            // Document IDs up to 11 get the Edited flag, true when PREVTRANS is above 0.
            if (Document.ID <= 11)
            {
                Column = new DGridColumn(DGridColumnType.CheckBox, TransGrid);
                Column.DataType = DGridDataType.String;
                Column.Header = "E";
                Column.Footer = "";
                Column.ToolTip = "Edited";
                Column.FieldName = "EDITED";
                Column.Function = "IIF(PREVTRANS > 0, 'Y', 'N') AS EDITED";
                Column.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
                Column.HorizontalContentAlignment = HorizontalAlignment.Center;
                TransGrid.Columns.Add(Column);
            }

            Column = new DGridColumn(DGridColumnType.CheckBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "A";
            Column.Footer = "";
            Column.ToolTip = "Approved";
            Column.FieldName = "APPROVED";
            Column.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "I";
            Column.Footer = "";
            Column.ToolTip = "Invoiced or Delivered";
            Column.FieldName = "INVOICED";
            Column.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "C";
            Column.Footer = "";
            Column.ToolTip = "Commit as Completed";
            Column.FieldName = "COMPLETED";
            Column.GetBool = delegate (string b) { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            TransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.ToolTip = "Transaction ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the grid's primary key and the value GetTrans returns for the current row.
            Column.IsPrimaryKey = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Description";
            Column.Footer = "";
            Column.FieldName = "DESCRIPTION";
            // Description takes up the remaining width.
            Column.FillGrid = true;
            TransGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "TRANSORT";
            // Hidden column used only to order the rows.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            TransGrid.Columns.Add(Column);
            // The hidden columns below are loaded only so handlers can read them from the current
            // row: PROCESSED in Processed_Click, SUBDOCUMENT in Properties_Click, ACCOUNT in
            // ShowLedger, WORKORDER in ShowWorkOrder and LID in Attach_Click.
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "PRO";
            Column.Footer = "";
            Column.FieldName = "PROCESSED";
            Column.Hidden = true;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "SD";
            Column.Footer = "";
            Column.FieldName = "SUBDOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "AC";
            Column.Footer = "";
            Column.FieldName = "ACCOUNT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "WO";
            Column.Footer = "";
            Column.FieldName = "WORKORDER";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TransGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, TransGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "LID";
            Column.Footer = "";
            Column.FieldName = "LID";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TransGrid.Columns.Add(Column);

            // Context-menu entries; each handler receives the menu text and the grid.
            TransGrid.Actions.Add("Show Ledger", ShowLedger);
            TransGrid.Actions.Add("Financial Data", Financial_Info);
            TransGrid.Actions.Add("Inventory Data", Inventory_Info);
            TransGrid.Actions.Add("Work Order Report", ShowWorkOrder);
            TransGrid.Actions.Add("User Information", Session_Info);

            // The filter is built only after the columns exist, because it calls GetDateSortAsync
            // on the connection opened in StartGridAsync.
            string Filter = await GetFilterAsync();
            if (!string.IsNullOrEmpty(Filter))
            {
                Dictionary<string, string> Wheres = new Dictionary<string, string>();
                Wheres.Add(FilterName, Filter);
                TransGrid.BrowseData = new SQLBrowse(TransGrid, ConnectionString.Database, "ONEX.TRANS", Connection, Wheres);
            }
            else
            {
                // With an empty filter the browse is created with no WHERE dictionary, so the grid
                // starts without the date, document and location conditions.
                TransGrid.BrowseData = new SQLBrowse(TransGrid, ConnectionString.Database, "ONEX.TRANS", Connection, null);
            }
            TransGrid.Start();
            UpdatedMessage();
            return true;
        }

        /// <summary>
        /// Packs the current row's ID, DATE and NUMBER plus the document name into ReportParams for
        /// the info dialogs. IsReady is set only when all three fields were read. With an invalid
        /// box or an empty grid it returns unready without a message; a missing field shows an
        /// error and also returns unready.
        /// </summary>
        public ReportParams GetParams()
        {
            ReportParams ParamsReader = new ReportParams();

            if (Valid && TransGrid.HasRows())
            {
                try
                {
                    FieldValue FV = TransGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        ParamsReader.ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        ParamsReader.Date = (DateTime)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        ParamsReader.Number = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    ParamsReader.DocumentName = Document.Name;

                    ParamsReader.IsReady = true;
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Transactions");
                }
            }
            return ParamsReader;
        }
        /// <summary>
        /// Opens the financial data dialog for the current row, modal to the dashboard window, only
        /// when GetParams produced ready parameters.
        /// </summary>
        public void Financial_Info(string menu, DGrid grid)
        {
            try
            {
                ReportParams ParamsReader = GetParams();
                if (ParamsReader.IsReady)
                {
                    FinancialData F = new FinancialData
                    {
                        Params = ParamsReader,
                        Owner = DashBoard.FullModeWindow
                    };
                    F.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Transactions");
            }
            PushFocus();
        }
        /// <summary>
        /// Same flow as Financial_Info but opens the inventory data dialog.
        /// </summary>
        public void Inventory_Info(string menu, DGrid grid)
        {
            try
            {
                ReportParams ParamsReader = GetParams();
                if (ParamsReader.IsReady)
                {
                    InventoryData I = new InventoryData
                    {
                        Params = ParamsReader,
                        Owner = DashBoard.FullModeWindow
                    };
                    I.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Transactions");
            }
            PushFocus();
        }
        /// <summary>
        /// Same flow as Financial_Info but opens the session information dialog.
        /// </summary>
        public void Session_Info(string menu, DGrid grid)
        {
            try
            {
                ReportParams ParamsReader = GetParams();
                if (ParamsReader.IsReady)
                {
                    SessionsInfo Wo = new SessionsInfo
                    {
                        Params = ParamsReader,
                        Owner = DashBoard.FullModeWindow
                    };
                    Wo.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Transactions");
            }
            PushFocus();
        }
        /// <summary>
        /// Stores the current row's ID in ClipBoardDocument. It does nothing when the box is
        /// invalid or the grid has no rows.
        /// </summary>
        public void CopyMenu(string menu, DGrid grid)
        {
            if (Valid && TransGrid.HasRows())
            {
                try
                {
                    FieldValue FV = TransGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        ClipBoardDocument = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Transactions");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Only reports the menu text and grid name in a message box.
        /// </summary>
        public void PasteMenu(string menu, DGrid grid)
        {
            AlertBox.MessageBoxEx(menu + "\n" + grid.GridName);
        }
        /// <summary>
        /// Opens the work order report for the row's hidden WORKORDER value. A value of 0 or below
        /// is ignored silently; a missing field raises a read error shown under "Work Order".
        /// </summary>
        public void ShowWorkOrder(string menu, DGrid grid)
        {
            if (TransGrid.HasRows())
            {
                try
                {
                    int WorkOrder = 0;

                    FieldValue FV = TransGrid.GetCurrentFieldValue("WORKORDER");
                    if (FV.Present)
                    {
                        WorkOrder = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (WorkOrder > 0)
                    {
                        WoOrReport Wo = new WoOrReport
                        {
                            ID = WorkOrder,
                            Owner = DashBoard.FullModeWindow
                        };
                        Wo.ShowDialog();
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Work Order");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Opens a read-only ledger for the row's account. The account comes from the hidden
        /// ACCOUNT column and its name from the computed PART column. The ledger opens only when
        /// the account is above 0 and the name is not empty, and it spans the same dates as the
        /// pickers.
        /// </summary>
        public void ShowLedger(string menu, DGrid grid)
        {
            if (TransGrid.HasRows())
            {
                try
                {
                    LedgerParams Params = new LedgerParams();

                    FieldValue FV = TransGrid.GetCurrentFieldValue("ACCOUNT");
                    if (FV.Present)
                    {
                        Params.Account = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("PART");
                    if (FV.Present)
                    {
                        Params.AccountName = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (Params.Account > 0 && !string.IsNullOrEmpty(Params.AccountName))
                    {
                        // Value throws when a picker is empty; the catch then shows it under
                        // "Ledger".
                        Params.Start = From.Date.Value.Date.GetJustDate();
                        Params.End = To.Date.Value.Date.GetJustDate();

                        Params.Editable = false;

                        Ledger Led = new Ledger
                        {
                            Params = Params,
                            Owner = DashBoard.FullModeWindow
                        };
                        Led.ShowDialog();
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Ledger");
                }
            }
            PushFocus();
        }
        #endregion
        #region Functions
        /// <summary>
        /// Decides whether the operator may change documents at all. Example: Settings.Locked gives
        /// false. If unlocked, an operator without the DocumentCRUD Date permission gets false when
        /// today is outside the settings period. Otherwise the result is the Document permission
        /// for this document's type, cast to an AccessToken.
        /// </summary>
        private bool Editable()
        {
            bool Editable = !Settings.Locked;
            if (Editable)
            {
                if (!AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Date))
                {
                    if (Settings.Today < Settings.StartDate || Settings.Today > Settings.EndDate)
                    {
                        Editable = false;
                    }
                }
                if (Editable)
                {
                    Editable = AccessControl.HasPermission(AccessEntity.Document, (AccessToken)Document.DocumentType);
                }
            }
            return Editable;
        }
        /// <summary>
        /// Hides every row-action button; SetControls starts from this state. Draft, Template,
        /// Pending and Audit are not touched here.
        /// </summary>
        private void DisableControls()
        {
            New.Visibility = Visibility.Hidden;
            Edit.Visibility = Visibility.Hidden;
            Delete.Visibility = Visibility.Hidden;
            Derive.Visibility = Visibility.Hidden;
            View.Visibility = Visibility.Hidden;
            Print.Visibility = Visibility.Hidden;
            Email.Visibility = Visibility.Hidden;
            Tree.Visibility = Visibility.Hidden;
            Properties.Visibility = Visibility.Hidden;
            LockDoc.Visibility = Visibility.Hidden;
            ApproveDoc.Visibility = Visibility.Hidden;
            ProcessedDoc.Visibility = Visibility.Hidden;
            NoInvoice.Visibility = Visibility.Hidden;
            ExportButton.Visibility = Visibility.Hidden;
            Attached.Visibility = Visibility.Hidden;
            GRNCounter.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Recomputes button visibility from permissions, the selected class and the document.
        /// Order matters. Permission checks first show buttons. The DCNote, Deleted, DenyRegular
        /// and SetPOS steps only hide them. The final steps settle NoInvoice, Audit and GRNCounter.
        /// Example: an operator with New but not Edit permission sees New, Derive and Properties
        /// but not Edit or Attached.
        /// </summary>
        private void SetControls()
        {
            DisableControls();
            Draft.Visibility = Visibility.Visible;
            Template.Visibility = Visibility.Visible;
            Pending.Visibility = Visibility.Visible;
            // None of the editing buttons appear unless Editable() passes; View, Print and Email
            // are shown further down regardless.
            if (Editable())
            {
                if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.New))
                {
                    New.Visibility = Visibility.Visible;
                    Derive.Visibility = Visibility.Visible;
                    Properties.Visibility = Visibility.Visible;
                }
                if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Edit))
                {
                    Edit.Visibility = Visibility.Visible;
                    Properties.Visibility = Visibility.Visible;
                    // Attachments are offered only in the Regular view and only to operators with
                    // Edit permission.
                    if (DocumentClass == DocumentClass.Regular)
                    {
                        Attached.Visibility = Visibility.Visible;
                    }
                }
                if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Delete))
                {
                    Delete.Visibility = Visibility.Visible;
                }
                // The single Unlock permission controls all three status toggles: lock, approve
                // and processed.
                if (AccessControl.HasPermission(AccessEntity.DocumentCRUD, AccessToken.Unlock))
                {
                    LockDoc.Visibility = Visibility.Visible;
                    ApproveDoc.Visibility = Visibility.Visible;
                    ProcessedDoc.Visibility = Visibility.Visible;
                }
                // For DCNote documents, New stays hidden unless FreeDCNotes is set. Regular is
                // checked when neither Regular nor Deleted is, and the Draft, Template and Pending
                // choices are hidden.
                if (Document.DCNote)
                {
                    if (!Settings.FreeDCNotes)
                    {
                        New.Visibility = Visibility.Hidden;
                    }
                    if (Regular.IsChecked == false && Deleted.IsChecked == false)
                    {
                        Regular.IsChecked = true;
                    }
                    Draft.Visibility = Visibility.Hidden;
                    Template.Visibility = Visibility.Hidden;
                    Pending.Visibility = Visibility.Hidden;
                }
            }
            // The Deleted view hides every modifying action whatever the permissions.
            if (Deleted.IsChecked == true)
            {
                New.Visibility = Visibility.Hidden;
                Edit.Visibility = Visibility.Hidden;
                Delete.Visibility = Visibility.Hidden;
                Derive.Visibility = Visibility.Hidden;
                LockDoc.Visibility = Visibility.Hidden;
                ApproveDoc.Visibility = Visibility.Hidden;
                ProcessedDoc.Visibility = Visibility.Hidden;
                NoInvoice.Visibility = Visibility.Hidden;
            }
            View.Visibility = Visibility.Visible;
            Print.Visibility = Visibility.Visible;
            Email.Visibility = Visibility.Visible;
            // Tree and Export appear only in the Regular view of documents whose Inventory flag is
            // "Y", then SetPOS may hide Tree again.
            if (DocumentClass == DocumentClass.Regular && Document.Inventory == "Y")
            {
                Tree.Visibility = Visibility.Visible;
                ExportButton.Visibility = Visibility.Visible;
            }
            if (!AccessControl.Administrator)
            {
                DenyRegular();
            }
            SetPOS();
            // NoInvoice appears only for document 16, and there only for data administrators. This
            // runs after SetPOS and the Deleted block, so it decides the button's final state.
            if (Document.ID != 16)
            {
                NoInvoice.Visibility = Visibility.Hidden;
            }
            else
            {
                if (Settings.Global.IsDataAdministrator)
                {
                    NoInvoice.Visibility = Visibility.Visible;
                }
            }
            // Audit needs the Regular view, a document ID up to 11 and a non-POS session.
            if (Regular.IsChecked == true && Document.ID <= 11 && !Settings.IsPOS)
            {
                Audit.Visibility = Visibility.Visible;
            }
            else
            {
                Audit.Visibility = Visibility.Hidden;
            }
            // GRNCounter is shown only for GRN documents; this runs after SetPOS, so POS mode does
            // not hide it.
            if (Document.DType == "GRN")
            {
                GRNCounter.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// POS sessions never see the tree, properties, lock, approve, processed or reset-invoiced
        /// buttons.
        /// </summary>
        private void SetPOS()
        {
            if (Settings.IsPOS)
            {
                Tree.Visibility = Visibility.Hidden;
                Properties.Visibility = Visibility.Hidden;
                LockDoc.Visibility = Visibility.Hidden;
                ApproveDoc.Visibility = Visibility.Hidden;
                ProcessedDoc.Visibility = Visibility.Hidden;
                NoInvoice.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Runs only for non-administrators, and only acts when they hold the Document
        /// Administrator token. Derive is then always hidden, and New, Edit and Delete are hidden
        /// in the Regular view.
        /// </summary>
        private void DenyRegular()
        {
            if (AccessControl.HasPermission(AccessEntity.Document, AccessToken.Administrator))
            {
                Derive.Visibility = Visibility.Hidden;
                if (Regular.IsChecked == true)
                {
                    New.Visibility = Visibility.Hidden;
                    Edit.Visibility = Visibility.Hidden;
                    Delete.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion
        #region Month,Week, Year

        /// <summary>
        /// Copies the selected month's range into the pickers without reloading; the grid changes
        /// only when Refresh_Grid runs. Before StartGridAsync has finished it does nothing.
        /// </summary>
        public void SetMonth()
        {
            if (Started)
            {
                From.Date = ((Month)MonthBox.SelectedItem).StartDate;
                To.Date = ((Month)MonthBox.SelectedItem).EndDate;
            }
        }

        public void SetWeek()
        {
            if (Started)
            {
                From.Date = ((Week)WeekBox.SelectedItem).StartDate;
                To.Date = ((Week)WeekBox.SelectedItem).EndDate;
            }
        }
        /// <summary>
        /// Both choosing the month option and changing the month selection apply the selected
        /// month's range.
        /// </summary>
        private void Month_Checked(object sender, RoutedEventArgs e)
        {
            SetMonth();
        }
        private void Month_Changed(object sender, SelectionChangedEventArgs e)
        {
            SetMonth();
        }

        /// <summary>
        /// Both choosing the week option and changing the week selection apply the selected week's
        /// range.
        /// </summary>
        private void Week_Checked(object sender, RoutedEventArgs e)
        {
            SetWeek();
        }
        private void Week_Changed(object sender, SelectionChangedEventArgs e)
        {
            SetWeek();
        }
        /// <summary>
        /// Sets the pickers to the whole settings period; like the week and month handlers it does
        /// not reload.
        /// </summary>
        private void Year_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                From.Date = Settings.StartDate;
                To.Date = Settings.EndDate;
            }
        }
        #endregion
        #region Document Control

        /// <summary>
        /// Closes the shared grid connection before asking the dashboard to remove this box.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ConnectionString.CloseConnection(Connection);
            DashBoard.RemoveTransBox();
        }
        /// <summary>
        /// Builds an editor for this document type and shows it in a new selected tab. Payment,
        /// Receipt and Journal get a FinBox, InventoryJournal gets no editor, and every other type
        /// gets a GenBox. When Derived, the editor uses the passed document in the Regular class;
        /// otherwise it uses this box's document and class. Callers then set the mode and call
        /// Start.
        /// </summary>
        public DocumentObject CreateDocument(bool Derived = false, Document document = null)
        {
            DocumentObject DN = new DocumentObject();

            TabItem tabItem = new TabItem();

            switch (Document.DocumentType)
            {
                case DocumentType.Payment:
                case DocumentType.Receipt:
                case DocumentType.Journal:
                    FinBox fb = new FinBox();
                    if (!Derived)
                    {
                        fb.Document = Document;
                        fb.DocumentClass = DocumentClass;
                    }
                    else
                    {
                        fb.Document = document;
                        fb.DocumentClass = DocumentClass.Regular;
                    }
                    // Each editor receives its own DashBoardWrapper around the shared dashboard.
                    fb.DashBoard = new DashBoardWrapper(DashBoard);
                    fb.ParentTab = tabItem;
                    // The editor and the DocumentObject refer to each other, and the dashboard
                    // later reads ParentId through DN.Document in Edit_Click.
                    fb.DocumentObject = DN;
                    fb.Location = Location;
                    // For FinBox the header uses the contra string in contra mode; GenBox headers
                    // always use the document's short name.
                    tabItem.Header = (IsContra == false ? fb.Document.ShortName : GlobalStrings.ContraEntry);
                    tabItem.Content = fb;
                    DN.DocumentObjectType = DocumentObjectType.FinBox;
                    DN.Document = fb;
                    break;
                // No editor is built here, so DN has no Document, and the tab added below has no
                // content.
                case DocumentType.InventoryJournal:
                    break;
                default:
                    GenBox sb = new GenBox();
                    if (!Derived)
                    {
                        sb.Document = Document;
                        sb.DocumentClass = DocumentClass;
                    }
                    else
                    {
                        sb.Document = document;
                        sb.DocumentClass = DocumentClass.Regular;
                    }
                    sb.DashBoard = new DashBoardWrapper(DashBoard);
                    sb.ParentTab = tabItem;
                    sb.DocumentObject = DN;
                    sb.Location = Location;
                    tabItem.Header = sb.Document.ShortName;
                    tabItem.Content = sb;
                    DN.DocumentObjectType = DocumentObjectType.GenBox;
                    DN.Document = sb;
                    break;
            }

            // The object is added to the dashboard's open-editor list, which Edit_Click scans for
            // duplicates. The tab is added and selected in the same statement.
            DashBoard.Documents.Add(DN);
            DashBoard.MainPane.SelectedIndex = DashBoard.MainPane.Items.Add(tabItem);

            return DN;
        }
        /// <summary>
        /// Opens an editor in New mode for the chosen sub-document. Start is called only after
        /// every property is set; IsContra is passed only to a FinBox. Errors are shown under
        /// "Transaction".
        /// </summary>
        public void NewDocument(SubDocument subDocument)
        {
            try
            {
                DocumentObject DN = CreateDocument();

                switch (DN.DocumentObjectType)
                {
                    case DocumentObjectType.FinBox:
                        FinBox fb = (FinBox)DN.Document;
                        fb.SubDocument = subDocument;
                        fb.Mode = DocumentEditMode.New;
                        fb.IsContra = IsContra;
                        fb.Start();
                        break;
                    case DocumentObjectType.GenBox:
                        GenBox sb = (GenBox)DN.Document;
                        sb.SubDocument = subDocument;
                        sb.Mode = DocumentEditMode.New;
                        sb.Start();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Transaction");
            }
        }
        /// <summary>
        /// Opens the transaction ID in an Edit-mode editor with a fresh SubDocument. The editor
        /// records ID as ParentId and expects the parent to be in the class this box is showing.
        /// </summary>
        public void EditDocument(int ID)
        {
            try
            {
                DocumentObject DN = CreateDocument();

                switch (DN.DocumentObjectType)
                {
                    case DocumentObjectType.FinBox:
                        FinBox fb = (FinBox)DN.Document;
                        fb.SubDocument = new SubDocument();
                        fb.Mode = DocumentEditMode.Edit;
                        fb.ParentId = ID;
                        fb.ExpectedParentDocumentClass = fb.DocumentClass;
                        fb.IsContra = IsContra;
                        fb.Start();
                        break;
                    case DocumentObjectType.GenBox:
                        GenBox sb = (GenBox)DN.Document;
                        sb.SubDocument = new SubDocument();
                        sb.Mode = DocumentEditMode.Edit;
                        sb.ParentId = ID;
                        sb.ExpectedParentDocumentClass = sb.DocumentClass;
                        sb.Start();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Transaction");
            }
        }
        /// <summary>
        /// Opens an editor on the target document in Derive mode, with ID as the parent, which must
        /// be Regular. Only a GenBox is configured and started; for a FinBox the tab is still
        /// created by CreateDocument.
        /// </summary>
        public void DeriveDocument(int ID, Document document, SubDocument subDocument)
        {
            try
            {
                DocumentObject DN = CreateDocument(true, document);

                switch (DN.DocumentObjectType)
                {
                    case DocumentObjectType.FinBox:
                        break;
                    case DocumentObjectType.GenBox:
                        GenBox sb = (GenBox)DN.Document;
                        sb.SubDocument = subDocument;
                        sb.Mode = DocumentEditMode.Derive;
                        sb.ParentId = ID;
                        sb.ExpectedParentDocumentClass = DocumentClass.Regular;
                        sb.Start();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Transaction");
            }
        }
        /// <summary>
        /// Converts a row of the class being viewed into a Regular document of the same type
        /// through a Derive-mode editor. ExpectedParentDocumentClass is taken from the editor's
        /// current class before that class is switched to Regular, so the parent keeps its original
        /// class while the new document is Regular.
        /// </summary>
        public void ConvertDocument(int ID)
        {
            try
            {
                DocumentObject DN = CreateDocument();

                switch (DN.DocumentObjectType)
                {
                    case DocumentObjectType.FinBox:
                        {
                            FinBox fb = (FinBox)DN.Document;
                            fb.SubDocument = new SubDocument();
                            fb.Mode = DocumentEditMode.Derive;
                            fb.ParentId = ID;
                            fb.ExpectedParentDocumentClass = fb.DocumentClass;
                            fb.DocumentClass = DocumentClass.Regular;
                            fb.Start();
                            break;
                        }
                    case DocumentObjectType.GenBox:
                        {
                            GenBox sb = (GenBox)DN.Document;
                            sb.SubDocument = new SubDocument();
                            sb.Mode = DocumentEditMode.Derive;
                            sb.ParentId = ID;
                            sb.ExpectedParentDocumentClass = sb.DocumentClass;
                            sb.DocumentClass = DocumentClass.Regular;
                            sb.Start();
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Transaction");
            }
        }
        /// <summary>
        /// Returns the current row's ID, or 0 when the grid is empty, the ID cannot be read, or,
        /// outside view mode, DocumentUtility.IsLocked reports true for that ID and Derive flag. In
        /// the last case the ReEnterString message is shown. Callers act only on a positive result,
        /// so 0 always means do nothing.
        /// </summary>
        public int GetTrans(bool IsViewMode = false, bool Derive = false)
        {
            int ID = 0;
            if (TransGrid.HasRows())
            {
                try
                {
                    FieldValue FV = TransGrid.GetCurrentFieldValue("ID");
                    if (FV.Present)
                    {
                        ID = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    if (!IsViewMode)
                    {
                        if (DocumentUtility.IsLocked(ID, Derive))
                        {
                            // Thrown so the catch both shows the message and resets ID to 0.
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                        }
                    }
                }
                catch (Exception exc)
                {
                    ID = 0;
                    ExceptionMessage.ShowError(exc, "Transaction");
                }
            }
            return ID;
        }
        /// <summary>
        /// Returns true when editing must be blocked. Only documents 10 and 11 in the Regular view
        /// are checked; everything else returns false at once. STD starts true so that any failure
        /// while reading blocks the edit. The row is re-read on its own connection; a missing row
        /// or a TLOC of "Y" throws with a message, and only a clean read reaches STD = false.
        /// </summary>
        public bool IsSTD(int ID)
        {
            bool STD = false;
            if (Document.ID == 10 || Document.ID == 11)
            {
                if (DocumentClass == DocumentClass.Regular)
                {
                    STD = true;
                    SqlConnection Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        string CommandText = "SELECT TYPE, DOCUMENT, TLOC FROM ONEX.TRANS WHERE ID = " + ID + ";";
                        SqlCommand Command = new(CommandText, Connection);
                        DataSet DS = new();
                        SqlDataAdapter Adapter = new(Command);
                        Adapter.Fill(DS, "T");
                        DataTable Table = DS.Tables[0];
                        if (Table.Rows.Count == 1)
                        {
                            DataRow Row = Table.Rows[0];
                            // The TLOC check applies only when the re-read row still has TYPE 'R'
                            // and belongs to document 10 or 11.
                            if ((string)Row["TYPE"] == "R" && ((int)Row["DOCUMENT"] == 10 || (int)Row["DOCUMENT"] == 11))
                            {
                                if ((string)Row["TLOC"] == "Y")
                                {
                                    throw new DorlenoException("Can not edit a\nStock Transfer Document !\n\nBut you can delete it if permitted.");
                                }
                            }
                        }
                        else
                        {
                            throw new DorlenoException("Selected Transaction is not available now !");
                        }

                        STD = false;
                    }
                    catch (Exception exc)
                    {
                        STD = true;
                        ExceptionMessage.ShowError(exc, "Transaction");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            return STD;
        }
        /// <summary>
        /// Asks for a sub-document, then opens a New editor for it. When the dialog is cancelled,
        /// focus returns to the grid; otherwise focus moves to the new editor tab.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            SubDocumentSelection s = new SubDocumentSelection();
            s.SourceDocument = Document;
            s.Owner = DashBoard.FullModeWindow;
            s.ShowDialog();
            if (!s.Canceled)
            {
                NewDocument(s.ReturnSubDocument);
            }
            else
            {
                PushFocus();
            }
        }
        /// <summary>
        /// Opens the selected row for editing after three checks. GetTrans applies the lock check,
        /// IsSTD rejects stock transfer rows, and the open editors are scanned so one transaction
        /// is not edited twice.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            int ID = GetTrans(false, false);
            if (ID > 0)
            {
                if (!IsSTD(ID))
                {
                    Done = true;
                    if (DashBoard.Documents.Count > 0)
                    {
                        int ExistID = 0;
                        // ExistID holds the last ParentId seen. Example: with editors for 12 and
                        // 30 open, editing 30 breaks out with ExistID 30 and shows "already open",
                        // while editing 40 ends with ExistID 30 and opens the editor.
                        foreach (DocumentObject Document in DashBoard.Documents)
                        {
                            switch (Document.DocumentObjectType)
                            {
                                case DocumentObjectType.FinBox:
                                    ExistID = ((FinBox)Document.Document).ParentId;
                                    break;
                                case DocumentObjectType.GenBox:
                                    ExistID = ((GenBox)Document.Document).ParentId;
                                    break;
                                case DocumentObjectType.InvBox:
                                    MessageBox.Show("Error");
                                    break;
                                default:
                                    break;
                            }
                            // Stops at the first editor already holding this transaction, so the
                            // check after the loop sees the match.
                            if (ExistID > 0 && ExistID == ID)
                            {
                                break;
                            }
                        }
                        if (ExistID > 0 && ExistID == ID)
                        {
                            Done = false;
                            AlertBox.MessageBoxEx("Document is already open !", "Edit", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                if (Done)
                {
                    EditDocument(ID);
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Regular rows go through two dialogs, one for the target document and one for its
        /// sub-document, and DeriveDocument runs only if both are confirmed. Other classes ask
        /// whether to convert the row into a Regular document. Focus returns to the grid unless a
        /// derived editor was opened; the convert path leaves Done false, so focus is pushed even
        /// after ConvertDocument.
        /// </summary>
        private void Derive_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            // Derive is passed to the lock check so DocumentUtility.IsLocked can treat derivation
            // separately from editing.
            int ID = GetTrans(false, true);
            if (ID > 0)
            {
                if (DocumentClass == DocumentClass.Regular)
                {
                    Derivation D = new Derivation();
                    D.Owner = DashBoard.FullModeWindow;
                    D.SourceDocument = Document;
                    D.ShowDialog();
                    if (!D.Canceled)
                    {
                        SubDocumentSelection s = new SubDocumentSelection();
                        s.SourceDocument = D.ReturnDocument;
                        s.Owner = DashBoard.FullModeWindow;
                        s.ShowDialog();
                        if (!s.Canceled)
                        {
                            DeriveDocument(ID, D.ReturnDocument, s.ReturnSubDocument);
                            Done = true;
                        }
                    }
                }
                else
                {
                    if (AlertBox.MessageBoxEx("Derive (Convert)\n" + DocumentClass.ToString() + " Document\nto\nRegular Document ?", "Derive (Convert)", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ConvertDocument(ID);
                    }
                }
            }
            if (!Done)
            {
                PushFocus();
            }
        }
        /// <summary>
        /// Deletes the selected row after confirmation. DATE and NUMBER are read for the prompt and
        /// the status message. NegativeStock.GetSerialStamp must not return "N", or the delete
        /// stops without a message. On success the grid repositions after the removed row and the
        /// status line records the deletion.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            // Placeholder only; replaced by the row's DATE before use.
            DateTime Dt = DateTime.Now;
            string Number = "";
            int ID = GetTrans(false, false);
            if (ID > 0)
            {
                SqlConnection Connection = null;
                try
                {
                    FieldValue FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        Dt = (DateTime)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        Number = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    MessageBoxResult Res = AlertBox.MessageBoxEx("Document : " +
                    (IsContra == false ? Document.Name : GlobalStrings.ContraEntry) +
                    "\nType : " + DocumentClass.ToString() +
                    "\nDate : " + Dt.ToLongDateString() +
                    "\nNumber : " + Number + "\n\nAre you sure you want to delete this document ?", "Delete Document",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                    string SerialStamp = "";

                    if (Res == MessageBoxResult.Yes)
                    {
                        SerialStamp = NegativeStock.GetSerialStamp(ID);
                        if (SerialStamp != "N")
                        {
                            Connection = ConnectionString.GetConnection();
                            string CommandText = "EXEC ONEX.DELETEGENBOX @OPERATOR, @SESSION, @TRANS, @TYPE, @SERIALSTAMP; ";
                            // Document IDs up to 3 run ONEX.DELETEFINBOX, which takes no serial
                            // stamp; all others run ONEX.DELETEGENBOX.
                            if (Document.ID <= 3)
                            {
                                CommandText = "EXEC ONEX.DELETEFINBOX @OPERATOR, @SESSION, @TRANS, @TYPE; ";
                            }
                            SqlCommand Command = new(CommandText, Connection);
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@TRANS", ID);
                            Command.Parameters.AddWithValue("@TYPE", Document.GetDocumentClassString(DocumentClass));
                            // @SERIALSTAMP is added only for the GenBox procedure, so each
                            // procedure receives exactly the parameters its command text names.
                            if (Document.ID > 3)
                            {
                                Command.Parameters.AddWithValue("@SERIALSTAMP", SerialStamp);
                            }
                            Command.ExecuteNonQuery();
                            Done = true;
                        }
                    }

                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Delete Document");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (Done)
                {
                    TransGrid.RepositionDelete();
                    DashBoard.WriteStatusMessage("Document Deleted. (Document : " +
                    (IsContra == false ? Document.Name : GlobalStrings.ContraEntry) +
                    " Type : " + DocumentClass.ToString() +
                    " Date : " + Dt.ToString(Settings.Country.DateFormat) +
                    " Number : " + Number + ")");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// View mode skips the lock check, so locked rows can still be viewed.
        /// </summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                DocumentView.ViewDocument(Document, DocumentClass, ID, DashBoard.FullModeWindow, true);
            }
            PushFocus();
        }
        /// <summary>
        /// Shows the document tree dialog for the selected row; view mode, so locked rows are
        /// allowed.
        /// </summary>
        private void Tree_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                try
                {
                    DocumentTree Dt = new DocumentTree
                    {
                        ID = ID,
                        Owner = DashBoard.FullModeWindow
                    };
                    Dt.ShowDialog();
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Document Tree");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Opens the property dialog for the selected row, labelled "Document : &lt;date&gt; :
        /// &lt;number&gt;". The row's hidden SUBDOCUMENT value is passed along with the ID.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                try
                {
                    string N = "Document : ";

                    FieldValue FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        N += ((DateTime)FV.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        N += " : " + (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    int SubDocument = 0;
                    FV = TransGrid.GetCurrentFieldValue("SUBDOCUMENT");
                    if (FV.Present)
                    {
                        SubDocument = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    PropertyParams ParamsReader = new
                                                    (
                                                        N, "D", ID, 0, SubDocument
                                                    );

                    PropertySystem.GetProperty Gp = new PropertySystem.GetProperty
                    {
                        IOParams = ParamsReader,
                        Owner = DashBoard.FullModeWindow
                    };
                    Gp.ShowDialog();
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Properties");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Toggles the row's LOCKED flag after confirmation. Example: LOCKED "N" gives the prompt
        /// "Unlocked ... Lock it ?", and Yes calls LockDocument(ID, "Y"); any value other than "Y"
        /// counts as unlocked. GetTrans runs in view mode, so no IsLocked check runs before the
        /// toggle.
        /// </summary>
        private void Lock_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                try
                {
                    string N = (IsContra == false ? Document.Name : GlobalStrings.ContraEntry) + "\nDate : ";
                    FieldValue FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        N += ((DateTime)FV.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        N += "\nNumber : " + (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    string Locked = "";
                    FV = TransGrid.GetCurrentFieldValue("LOCKED");
                    if (FV.Present)
                    {
                        Locked = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    N += "\n\nThis Document is " + (Locked == "Y" ? "Locked" : "Unlocked") +
                        ".\nDo you want to " + (Locked == "Y" ? "Unlock" : "Lock") + " it ?";

                    if (AlertBox.MessageBoxEx(N, "Lock", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        LockDocument(ID, (Locked == "Y" ? "N" : "Y"));
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Lock");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Runs ONEX.LOCKDOCUMENT with the operator, session, transaction and new flag on its own
        /// connection. The grid is refreshed only when the call succeeded; the connection is closed
        /// either way.
        /// </summary>
        public void LockDocument(int TransId, string Locked)
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                string CommandText = "EXEC ONEX.LOCKDOCUMENT @OPERATOR, @SESSION, @TRANS, @LOCKED; ";
                SqlCommand Command = new(CommandText, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TRANS", TransId);
                Command.Parameters.AddWithValue("@LOCKED", Locked);
                Command.ExecuteNonQuery();
                Done = true;
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Lock Document");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (Done)
            {
                TransGrid.RepositionRefresh();
            }
        }
        /// <summary>
        /// Builds the message or email data for the row and sends it through PrintDocument. Only
        /// when the data is valid and PrintDocument reports success is the row marked as sent. The
        /// grid is then refreshed so its E icon updates; the result of SentEmail itself is not
        /// checked.
        /// </summary>
        private void Email_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                TransSMSEmail SE = new(ID, false);
                SE.ReadData();
                if (SE.IsValid && PrintDocument(ID, false, SE))
                {
                    SentEmail(ID);
                    TransGrid.RepositionRefresh();
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Prints the selected row; PrintDocument shows any error itself.
        /// </summary>
        private void Print_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                PrintDocument(ID);
            }
            PushFocus();
        }
        /// <summary>
        /// Wraps DocumentUtility.Print. Passing SE turns the call into the email path used by
        /// Email_Click. Any exception is shown under "Print or Email" and reported as false.
        /// </summary>
        public bool PrintDocument(int ID, bool DefaultAction = false, TransSMSEmail SE = null)
        {
            bool Returned = false;
            try
            {
                Returned = DocumentUtility.Print(ID, DashBoard.FullModeWindow, DefaultAction, SE);
            }
            catch (Exception exc)
            {
                Returned = false;
                ExceptionMessage.ShowError(exc, "Print or Email");
            }
            return Returned;
        }
        /// <summary>
        /// Runs ONEX.SENTEMAIL for the transaction on its own connection. Returns true only when
        /// the procedure ran without error; failures are shown under "Email".
        /// </summary>
        private bool SentEmail(int ID)
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                string CommandText = "EXEC ONEX.SENTEMAIL @OPERATOR, @SESSION, @TRANS; ";
                SqlCommand Command = new(CommandText, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TRANS", ID);
                Command.ExecuteNonQuery();
                Done = true;
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, "Email");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return Done;
        }
        /// <summary>
        /// Opens the document console for this document over the picker range with times stripped.
        /// The picker values are cast straight to DateTime, so both pickers must hold a date.
        /// </summary>
        private void Call_Console(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ReportParams Params = new()
            {
                ID = Document.ID,
                From = ((DateTime)From.Date).Date,
                To = ((DateTime)To.Date).Date
            };
            DocumentConsoleControl.CallDocumentConsole(DashBoard.FullModeWindow, Params);
            PushFocus();
        }
        /// <summary>
        /// Copies the item lines of the selected row to StickyBoard after confirmation. GetTrans is
        /// called with its defaults, so the lock check applies. The lines come from ONEX.INVTRANS
        /// joined to GOODS and BATCH, each marked SELECTED 'Y'. Because the joins are inner joins,
        /// lines without a matching goods or batch row are left out.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            DocGoodsExport DocToGoodsInfo = new()
            {
                Trans = GetTrans(),
                Document = Document.ID,
                Location = Settings.Location,
                LocationName = Settings.Global.LocationName
            };
            if (DocToGoodsInfo.Trans > 0)
            {
                SqlConnection Connection = null;
                try
                {
                    FieldValue FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        DocToGoodsInfo.Date = (DateTime)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        DocToGoodsInfo.Number = ((string)FV.Value);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    MessageBoxResult Res = AlertBox.MessageBoxEx("Document : " +
                    Document.Name +
                    "\nType : " + DocumentClass.ToString() +
                    "\nDate : " + DocToGoodsInfo.Date.ToLongDateString() +
                    "\nNumber : " + DocToGoodsInfo.Number +
                    "\nLocation : " + DocToGoodsInfo.LocationName +
                    "\n\nAre you sure you want to export Items in this document ?", "Export Items",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (Res == MessageBoxResult.Yes)
                    {
                        Connection = ConnectionString.GetConnection();
                        string CommandText = "SELECT I.*, G.NAME AS GOODSNAME, B.NAME AS BATCHNAME, 'Y' AS SELECTED FROM ONEX.INVTRANS " +
                            "AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID WHERE I.TRANS = " + DocToGoodsInfo.Trans + ";";
                        SqlCommand Command = new(CommandText,
                            Connection);
                        DataSet Dset = new();
                        SqlDataAdapter Adapter = new(Command);
                        Adapter.Fill(Dset, "T");
                        // The filled table is taken by its name "T", the name given to Fill just
                        // above.
                        DocToGoodsInfo.T = Dset.Tables["T"];
                        Done = true;
                    }
                }
                catch (Exception exc)
                {
                    Done = false;
                    ExceptionMessage.ShowError(exc, "Export Items");
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (Done)
                {
                    // Replaces any earlier export on StickyBoard with this one, then reports how
                    // many rows it holds.
                    StickyBoard.DocGoodsExport = DocToGoodsInfo;
                    AlertBox.MessageBoxEx("Exported " + StickyBoard.DocGoodsExport.T.Rows.Count + " Items.", "Export Items");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Opens the attachment dialog for the selected row. It passes the hidden LID value as EId,
        /// the type "D" and a "Document : &lt;date&gt; : &lt;number&gt;" label.
        /// </summary>
        private void Attach_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                try
                {
                    string N = "Document : ";

                    FieldValue FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        N += ((DateTime)FV.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        N += " : " + (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    int EId = 0;

                    FV = TransGrid.GetCurrentFieldValue("LID");
                    if (FV.Present)
                    {
                        EId = (int)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Attachments Attached = new()
                    {
                        EId = EId,
                        Type = "D",
                        EntityName = N,
                        Owner = DashBoard.FullModeWindow
                    };
                    Attached.ShowDialog();
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Attached Documents");
                }
            }

            PushFocus();
        }
        /// <summary>
        /// Toggles the row's APPROVED flag after confirmation. Granting approval, when APPROVED is
        /// "N" and Settings.Committal is on, also requires COMPLETED not to be "N". Example: with
        /// Committal on and both flags "N", an exception is shown and nothing changes. Revoking an
        /// approval skips that check.
        /// </summary>
        private void Approve_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                try
                {
                    string N = (IsContra == false ? Document.Name : GlobalStrings.ContraEntry) + "\nDate : ";
                    FieldValue FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        N += ((DateTime)FV.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        N += "\nNumber : " + (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    string Approved = "";
                    FV = TransGrid.GetCurrentFieldValue("APPROVED");
                    if (FV.Present)
                    {
                        Approved = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    N += "\n\nThis Document is " + (Approved == "Y" ? "Approved" : "not Approved") +
                        ".\nDo you want to " + (Approved == "Y" ? "revoke its Approval" : "Approve it") + " ?";

                    if (AlertBox.MessageBoxEx(N, "Approve", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (Settings.Committal && Approved == "N")
                        {
                            FV = TransGrid.GetCurrentFieldValue("COMPLETED");
                            if (FV.Present)
                            {
                                if ((string)FV.Value == "N")
                                {
                                    throw new DorlenoException("Selected document is not yet\nCommited as Completed !\nOnly completed documents are eligibile for approval.");
                                }
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                        }
                        ApproveDocument(ID, (Approved == "Y" ? "N" : "Y"));
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Error");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Runs ONEX.APPROVEDOCUMENT on its own connection and refreshes the grid only when the
        /// call succeeded.
        /// </summary>
        public void ApproveDocument(int TransId, string Approval)
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                string CommandText = "EXEC ONEX.APPROVEDOCUMENT @OPERATOR, @SESSION, @TRANS, @APPROVED; ";
                SqlCommand Command = new(CommandText, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TRANS", TransId);
                Command.Parameters.AddWithValue("@APPROVED", Approval);
                Command.ExecuteNonQuery();
                Done = true;
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Approve Document");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (Done)
            {
                TransGrid.RepositionRefresh();
            }
        }
        /// <summary>
        /// Offers to reset the Invoiced/Delivered status only when INVOICED is "Y"; for any other
        /// value nothing is shown.
        /// </summary>
        private void NoInvoice_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                try
                {
                    string N = (IsContra == false ? Document.Name : GlobalStrings.ContraEntry) + "\nDate : ";
                    FieldValue FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        N += ((DateTime)FV.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        N += "\nNumber : " + (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    string Delivered = "";
                    FV = TransGrid.GetCurrentFieldValue("INVOICED");
                    if (FV.Present)
                    {
                        Delivered = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (Delivered == "Y")
                    {
                        N += "\n\nThis Document has been Invoiced/Delivered.\nDo you want to reset this status ?";

                        if (AlertBox.MessageBoxEx(N, "Reset Invoiced/Delivered", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            ResetInvoiced(ID);
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Error");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Runs ONEX.RESETINVOICED on its own connection and refreshes the grid only when the call
        /// succeeded.
        /// </summary>
        public void ResetInvoiced(int TransId)
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                string CommandText = "EXEC ONEX.RESETINVOICED @OPERATOR, @SESSION, @TRANS; ";
                SqlCommand Command = new(CommandText, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TRANS", TransId);
                Command.ExecuteNonQuery();
                Done = true;
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Reset Invoiced/Delivered");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (Done)
            {
                TransGrid.RepositionRefresh();
            }
        }
        /// <summary>
        /// Shows every ONEX.TRANS row sharing the selected row's LID, newest ID first, with STATUS
        /// 'Y' on the selected row. The row's date and number form the dialog caption. With an
        /// empty grid id stays 0, so nothing is queried or shown and no message appears. The dialog
        /// opens after the finally block, when the connection is closed and the wait indicator has
        /// stopped.
        /// </summary>
        public async Task<bool> GetAuditTrailAsync()
        {
            bool Done = false;

            int id = 0;
            string Caption = "";
            DataTable audittable = null;
            SqlConnection connection = null;

            WaitBox.StartWait();
            try
            {
                // ID, DATE and NUMBER are all read before any query; a missing field aborts with a
                // read error.
                if (TransGrid.HasRows())
                {
                    FieldValue fv = TransGrid.GetCurrentFieldValue("ID");
                    if (fv.Present)
                    {
                        id = (int)fv.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fv = TransGrid.GetCurrentFieldValue("DATE");
                    if (fv.Present)
                    {
                        Caption = "Document   [ Date : " + ((DateTime)fv.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    fv = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (fv.Present)
                    {
                        Caption += "   Number : " + (string)fv.Value + " ]";
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                if (id > 0)
                {
                    string CommandText = "";
                    connection = await ConnectionString.GetConnectionAsync();
                    // A CommandTimeout of 0 lets the query run with no time limit. The command is
                    // created with empty text, and the text is assigned below.
                    SqlCommand Command = new(CommandText, connection)
                    {
                        CommandTimeout = 0
                    };

                    // The creating and deleting sessions come from TRANSINFO through left joins,
                    // so a missing session, operator or account gives an empty string instead of
                    // dropping the row. Amounts for document IDs 4 to 9 come from
                    // ONEX.GETDOCAMOUNT, matching the grid's Doc. Amount column.
                    CommandText = "SELECT T.ID, T.DOCUMENT, IIF(T.ID = @ID, 'Y', 'N') AS STATUS, T.DATE, T.NUMBER, IIF(A.NAME IS NOT NULL, A.NAME, '') AS PARTY, IIF(T.DOCUMENT >= 4 AND T.DOCUMENT <= 9, ONEX.GETDOCAMOUNT(T.ID), AMOUNT) AS AMOUNT, IIF(CO.NAME IS NOT NULL, CO.NAME, '') AS CUSERNAME, T.TIMESTAMP, IIF(CS.MACHINE IS NOT NULL, CS.MACHINE, '') AS CMACHINE, IIF(DO.NAME IS NOT NULL, DO.NAME, '') AS DUSERNAME, I.DELDATE, IIF(DS.MACHINE IS NOT NULL, DS.MACHINE, '') AS DMACHINE FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON I.TRANS = T.ID LEFT OUTER JOIN ONEX.SESSION AS CS ON CS.ID = I.CSESSION LEFT OUTER JOIN ONEX.OPERATOR AS CO ON CO.ID = CS.OPERATOR LEFT OUTER JOIN ONEX.SESSION AS DS ON DS.ID = I.DSESSION LEFT OUTER JOIN ONEX.OPERATOR AS DO ON DO.ID = DS.OPERATOR LEFT OUTER JOIN ONEX.ACCOUNT AS A ON A.ID = T.ACCOUNT WHERE T.LID = (SELECT LID FROM ONEX.TRANS WHERE ID = @ID) ORDER BY T.ID DESC; ";

                    Command.CommandText = CommandText;

                    Command.Parameters.AddWithValue("@ID", id);

                    // The adapter runs the parameterised command asynchronously through
                    // AsyncSQL.GetTable.
                    audittable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    Done = true;
                }
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                WaitBox.StopWait();
            }

            if (Done)
            {
                AuditTrail A = new AuditTrail
                {
                    T = audittable,
                    Caption = Caption,
                    Owner = DashBoard.FullModeWindow
                };
                A.ShowDialog();
            }

            PushFocus();
            return Done;
        }
        /// <summary>
        /// This is fire-and-forget. Errors are handled inside GetAuditTrailAsync, so the ignored
        /// task never faults.
        /// </summary>
        private void Audit_Trail(object sender, RoutedEventArgs e)
        {
            GetAuditTrailAsync();
        }
        /// <summary>
        /// Toggles the row's PROCESSED flag after confirmation. Setting it, when PROCESSED is "N",
        /// requires APPROVED not to be "N". Together with Approve_Click this gives the chain
        /// completed, then approved, then processed, when Committal is on. Revoking skips the
        /// check. The dialog title reads "Processed" or "Not Processed" according to the current
        /// value.
        /// </summary>
        private void Processed_Click(object sender, RoutedEventArgs e)
        {
            int ID = GetTrans(true, false);
            if (ID > 0)
            {
                try
                {
                    string N = (IsContra == false ? Document.Name : GlobalStrings.ContraEntry) + "\nDate : ";
                    FieldValue FV = TransGrid.GetCurrentFieldValue("DATE");
                    if (FV.Present)
                    {
                        N += ((DateTime)FV.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    FV = TransGrid.GetCurrentFieldValue("NUMBER");
                    if (FV.Present)
                    {
                        N += "\nNumber : " + (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    string Processed = "";

                    FV = TransGrid.GetCurrentFieldValue("PROCESSED");
                    if (FV.Present)
                    {
                        Processed = (string)FV.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    N += "\n\nThis document has " + (Processed == "Y" ? "been Processed" : "not been Processed") + " completely." +
                        "\nDo you want to set its Processed status as " + (Processed == "Y" ? "revoked" : "set") + "  ?";

                    // Only a Yes answer goes on to the approval check and the procedure call; No
                    // leaves the row unchanged.
                    if (AlertBox.MessageBoxEx(N, (Processed == "Y" ? "" : "Not ") + "Processed", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (Processed == "N")
                        {
                            FV = TransGrid.GetCurrentFieldValue("APPROVED");
                            if (FV.Present)
                            {
                                if ((string)FV.Value == "N")
                                {
                                    throw new DorlenoException("Selected document is not yet Approved !\nOnly Approved documents are eligibile for change in Processed status.");
                                }
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }
                        }
                        ProcessedDocument(ID, (Processed == "Y" ? "N" : "Y"));
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, "Error");
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Runs ONEX.PROCESSED on its own connection and refreshes the grid only when the call
        /// succeeded.
        /// </summary>
        public void ProcessedDocument(int TransId, string Processed)
        {
            bool Done = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                string CommandText = "EXEC ONEX.PROCESSED @OPERATOR, @SESSION, @TRANS, @PROCESSED; ";
                SqlCommand Command = new(CommandText, Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TRANS", TransId);
                Command.Parameters.AddWithValue("@PROCESSED", Processed);
                Command.ExecuteNonQuery();
                Done = true;
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Set Processed");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (Done)
            {
                TransGrid.RepositionRefresh();
            }
        }
        /// <summary>
        /// Opens the barcode printing dialog for the selected transaction; GetTrans runs in view
        /// mode, so locked rows are accepted.
        /// </summary>
        private void Bar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ID = GetTrans(true);
                if (ID > 0)
                {
                    PrintBarcode PB = new()
                    {
                        Trans = ID,
                        Owner = DashBoard.FullModeWindow
                    };
                    PB.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Set Processed");
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the GRN receipt counts dialog for the selected transaction in view mode; errors
        /// are shown under "GRN Counts".
        /// </summary>
        private void GRN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ID = GetTrans(true);
                if (ID > 0)
                {
                    GRNReceipts GR = new()
                    {
                        Trans = ID,
                        Owner = DashBoard.FullModeWindow
                    };
                    GR.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "GRN Counts");
            }
            PushFocus();
        }


        #endregion
    }
}
