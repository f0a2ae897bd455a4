/*
 * Shows the transactions posted to one account in a grid read from ONEX.FINTRANS, with opening and
 * closing balances for a date range, and lets a permitted user view, edit, delete or reconcile the
 * selected transaction. The caller fills Params before the window loads. Window_Loaded applies the
 * location permission, SetDisplayMode picks ledger or plain-transactions mode, StartGrid builds
 * the columns and a filter from account, dates and location, and CallGetBalances fetches the
 * balances on a separate connection. The account's UPDATED stamp is read into LastUpdate when the
 * filter is built and into CurrentUpdate on each paint, so the update panel appears when the two
 * differ.
 */
using Dorleno.Locations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    public partial class Ledger : Window
    {
        /// <summary>
        /// Zero means all locations: GetFilter adds a location condition only when this is above
        /// zero, and "Select All Locations" sets it back to zero. A new value only reaches the grid
        /// on the next RefreshLedger.
        /// </summary>
        public int Location = 0;

        /// <summary>
        /// Strings returned by ONEX.GETDATESORT for the From and To dates. GetDateSort sets them,
        /// and GetFilter puts them in quotes and compares them with the DATESORT column.
        /// </summary>
        public string FromDate;
        public string ToDate;
        /// <summary>
        /// Must be assigned by the caller before the window loads. Window_Loaded and SetDisplayMode
        /// read and also rewrite its Ledger, Editable and Location fields.
        /// </summary>
        public LedgerParams Params;
        /// <summary>
        /// Null until Window_Loaded assigns it, so StartGrid, GetFilter and GetDateSort can only
        /// run after that point.
        /// </summary>
        private Microsoft.Data.SqlClient.SqlConnection Connection;
        /// <summary>
        /// Descriptor for the document of the selected row. GetTrans and DoReconcile set it, and
        /// GetPermission and Delete_Click read it, so one of those two must run before they do.
        /// </summary>
        public Document Document;
        /// <summary>
        /// Lets only one balance fetch run at a time. CallGetBalances sets it and GetBalancesAsync
        /// clears it in its finally block. A request made while a fetch is running is dropped, not
        /// queued.
        /// </summary>
        public bool InProcess = false;
        /// <summary>
        /// Stays false until the end of Window_Loaded. Until then LedgerAfterPaint and Nar_Checked
        /// do nothing, so paints during StartGrid and checkbox events during InitializeComponent
        /// run no queries. It is set even when loading failed.
        /// </summary>
        public bool Started = false;
        /// <summary>
        /// Key under which the WHERE fragment is given to SQLBrowse at start and replaced through
        /// AddWhere on each refresh.
        /// </summary>
        public string FilterName = "FILTER";
        public string ErrorCaption = "Ledger";
        /// <summary>
        /// LastUpdate holds the account's UPDATED stamp as of the last filter build or balance
        /// refresh. CurrentUpdate holds the stamp read at the latest paint. When they differ,
        /// UpdatePanel is shown.
        /// </summary>
        public DateTime LastUpdate = DateTime.Now;
        public DateTime CurrentUpdate = DateTime.Now;
        /// <summary>
        /// Text put in StatusBox whenever a read fails.
        /// </summary>
        private string ErrorMsg = "Could not read data !";
        /// <summary>
        /// Set by OnClosed. Window_Loaded tests it so it can stop when SetDisplayMode has closed
        /// the window.
        /// </summary>
        private bool WindowClosed = false;

        public Ledger()
        {
            InitializeComponent();
            // Params is not touched here, so the caller can still assign it between construction
            // and load.
            Dorleno.CommonProperties.SetWindowProperties(this);
        }
        //  ################################################ WINDOW EVENTS ###############################################

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the ChangeLocation permission the window is forced into transactions
                // mode, not editable, pinned to the configured location. The values are written
                // back into Params because the non-ledger branch of SetDisplayMode copies Location
                // and LocationName from Params again.
                if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
                {
                    Params.Ledger = false;
                    Params.Editable = false;
                    Location = Settings.Location;
                    LocationName.Text = Settings.Global.LocationName;
                    ChangeLocation.Visibility = System.Windows.Visibility.Collapsed;
                    Params.Location = Location;
                    Params.LocationName = LocationName.Text;
                }

                // Built before SetDisplayMode, which may collapse the ChangeLocation element that
                // carries this menu.
                AddContextMenu();

                // SetDisplayMode may close the window for a top account of type A or I. The rest
                // of this handler is skipped after that close.
                SetDisplayMode();
                if (WindowClosed) return;


                // Account.ID is what GetFilter and the balance queries use. The UPDATED checks use
                // Params.Account instead.
                Account.ID = Params.Account;
                Account.EntityName = Params.AccountName;


                // In ledger mode both pickers are limited to Settings.StartDate..EndDate,
                // otherwise to StartAllDate..EndAllDate. OriginalDate keeps the caller's range for
                // Restore_Click.
                From.StartDate = Params.Ledger ? Settings.StartDate : Settings.StartAllDate;
                From.EndDate = Params.Ledger ? Settings.EndDate : Settings.EndAllDate;
                From.OriginalDate = Params.Start;

                To.StartDate = Params.Ledger ? Settings.StartDate : Settings.StartAllDate;
                To.EndDate = Params.Ledger ? Settings.EndDate : Settings.EndAllDate;
                To.OriginalDate = Params.End;


                RestoreDate.ToolTip = "Show Transactions" + "\nFrom " + Params.Start.ToLongDateString() + " To " + Params.End.ToLongDateString();
                // This connection stays open for the window's lifetime. The grid browse,
                // GetDateSort and GetFinID use it, and OnClosed releases it.
                Connection = ConnectionString.GetConnection();

                // Must follow the Connection assignment, because StartGrid calls GetFilter, which
                // queries the shared connection through GetDateSort.
                StartGrid();

                // Not awaited: the balances load in the background while help and focus are set.
                CallGetBalances();

                SetHelp();
            }
            catch (Exception Ex)
            {
                // The View, Edit, Delete and Balances handlers each test IsValid before acting.
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Outside the try, so paint handling and Nar_Checked come alive even after a failed
            // load.
            this.Started = true;
            PushFocus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }
        /// <summary>
        /// Opens the location picker with the current Location preselected. A cancelled dialog
        /// leaves the location as it was.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetParams = new ReturnValue();

            LocationSelection OurForm = new LocationSelection();

            RetParams.ID = Location;

            OurForm.RetParams = RetParams;
            OurForm.Owner = this;
            OurForm.ShowDialog();

            if (!RetParams.Cancelled)
            {
                SetLocation(RetParams);
            }

        }
        /// <summary>
        /// Changes only the field and label. The grid filter picks the new location up on the next
        /// RefreshLedger.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both items share Menu_Click and are told apart by their Tag string.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter converter = new FontFamilyConverter();

            ContextMenu ButtonMenu = new ContextMenu();

            MenuItem Item = new MenuItem();

            Item.Header = "Select a Location";
            Item.FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "Select";
            Item.Click += Menu_Click;

            ButtonMenu.Items.Add(Item);

            Item = new MenuItem();

            Item.Header = "Select All Locations";
            Item.FontFamily = (FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            Item.Tag = "All";
            Item.Click += Menu_Click;

            ButtonMenu.Items.Add(Item);

            ChangeLocation.ContextMenu = ButtonMenu;
            ChangeLocation.ToolTip = "Select Location." + "\nTo display a menu of options right click here.";

        }
        /// <summary>
        /// Tag "Select" opens the picker. Any other tag selects all locations as ID 0 named "All".
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RetParams = new ReturnValue();
                RetParams.ID = 0;
                RetParams.Name = "All";

                SetLocation(RetParams);
            }
        }

        /// <summary>
        /// Outside ledger mode this is always false. In ledger mode the AccessControl check
        /// decides.
        /// </summary>
        private bool Editable()
        {

            bool Value = Params.Ledger;

            if (Value) Value = AccessControl.IsDocumentEditable();

            return Value;
        }
        /// <summary>
        /// Same pattern as Editable, using the reconcile permission instead.
        /// </summary>
        private bool Reconcilable()
        {
            bool Value = Params.Ledger;

            if (Value) Value = AccessControl.IsReconcilable();

            return Value;
        }

        /// <summary>
        /// Ledger mode hides the location changer, limits the account picker to the letter set
        /// shown and refuses some top accounts. Otherwise the window retitles itself, hides the
        /// balance, print and restore controls and takes its location from Params. Both modes then
        /// settle Params.Editable and the Edit, Delete and Reconcile controls.
        /// </summary>
        public void SetDisplayMode()
        {
            if (Params.Ledger)
            {
                ChangeLocation.Visibility = System.Windows.Visibility.Collapsed;

                Account.AllowedTypes = "CPVSDRO";

                // When no top account is found, no type check is made and the ledger opens
                // normally.
                TopAccount TempAccount = TopAccount.GetTopAccount(Params.Account);

                if (TempAccount != null)
                {
                    // A top account whose type letter appears in "AI" is refused. Close runs
                    // OnClosed, which sets WindowClosed, and Window_Loaded checks that flag right
                    // after this method returns.
                    if ("AI".IndexOf(TempAccount.Type) >= 0)
                    {
                        MessageBox.Show(TempAccount.Name + "\nCan not display Ledger for this account." + "\nTo view transactions select" + "\n\n" + "Reports > Accounts > Transactions", "Ledger", MessageBoxButton.OK, MessageBoxImage.Information);
                        this.Close();
                    }
                }
            }
            else
            {
                Account.AllowedTypes = "CPVSDROAI";

                this.Title = "Accounts - Transactions";

                OpenPanel.Visibility = System.Windows.Visibility.Hidden;
                ClosePanel.Visibility = System.Windows.Visibility.Hidden;

                Print.Visibility = System.Windows.Visibility.Collapsed;

                Balances.Visibility = System.Windows.Visibility.Collapsed;

                RestoreButton.Visibility = System.Windows.Visibility.Collapsed;

                Location = Params.Location;
                LocationName.Text = Params.LocationName;
            }

            // Tested before Params.Editable is narrowed below, so the caller's original request
            // decides whether Reconcile is shown, together with NoOpenDocuments and Reconcilable.
            if (Params.Editable)
            {
                if (Settings.Global.NoOpenDocuments)
                {
                    if (Reconcilable())
                    {
                        Reconcile.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }

            // Example: the caller asks for editing, the window is in ledger mode and
            // IsDocumentEditable is true, but NoOpenDocuments is off. Editable() returns true,
            // then the setting forces false, and Edit and Delete are hidden.
            if (Params.Editable)
            {
                Params.Editable = Editable();

                if (!Settings.Global.NoOpenDocuments)
                {
                    Params.Editable = false;
                }
            }

            // When the window is read-only, Enter in the grid views the document (ProcessKey) and
            // Escape closes the window (Window_KeyDown).
            if (!Params.Editable)
            {
                Edit.Visibility = System.Windows.Visibility.Collapsed;
                Delete.Visibility = System.Windows.Visibility.Collapsed;

                Message.Visibility = System.Windows.Visibility.Visible;
            }



        }
        private void SetHelp()
        {

            HelpBox.ToolTip = Dorleno.Document.GetVisuals();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            CloseWindow();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        public void CloseWindow()
        {
            this.Close();
        }

        // The shared connection is released here however the window closes, through
        // CloseWindow or the title bar.
        protected override void OnClosed(EventArgs e)
        {
            WindowClosed = true;
            ConnectionString.CloseConnection(this.Connection);
            base.OnClosed(e);
        }
        //  ################################################ GRID EVENTS #################################################

        public void PushFocus()
        {
            this.LedgerGrid.Focus();
        }

        /// <summary>
        /// Adds fifteen columns in display order. Each FieldName matches either a FINTRANS column
        /// or the alias of its Function expression. The filter is then registered, the key and
        /// paint hooks are attached, and the grid starts loading.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//1
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date";
            Column.Footer = "";
            Column.FieldName = "DATE";
            Column.FormatString = Settings.Global.DateFormatString;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//2
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Document Type";
            Column.Footer = "";
            Column.FieldName = "DTYPE";
            // A Function replaces the plain column with a SQL expression whose alias matches
            // FieldName.
            Column.Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE";
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//3
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//4
            Column.DataType = DGridDataType.String;
            Column.Header = "Particulars";
            Column.Footer = "";
            Column.FieldName = "PART";
            // When OACCOUNT is above zero the row shows that account's name. Otherwise
            // GETPARTICULARS builds the text from the transaction, OACCOUNT and the document.
            Column.Function = "CASE WHEN OACCOUNT > 0 THEN ONEX.GETACCOUNT(OACCOUNT) ELSE ONEX.GETPARTICULARS (TRANS, OACCOUNT, DOCUMENT) END AS PART";
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid); //5
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Debit";
            Column.Footer = "";
            Column.FieldName = "DEBIT";
            Column.Width = 108;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid); //6
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Credit";
            Column.Footer = "";
            Column.FieldName = "CREDIT";
            Column.Width = 108;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//7
            Column.DataType = DGridDataType.String;
            Column.Header = "Cheque";
            Column.Footer = "";
            Column.FieldName = "CHEQUE";
            // Function holds the expression for the checkbox's current state, and FunctionDelegate
            // gives the grid GetCheque itself.
            Column.Function = GetCheque();
            Column.FunctionDelegate = GetCheque;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, LedgerGrid); //8  RECONCILED
            Column.Header = "R";
            Column.ToolTip = "Reconciled";
            Column.Footer = "";
            Column.FieldName = "RECONCILED";
            // Only the exact text "Y" is shown as checked. Any other value, null included, is
            // unchecked.
            Column.GetBool = delegate (string Text)
            {
                return Text == "Y" ? true : false;
            };
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid); //9  RECONDATE
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "R. Date";
            Column.ToolTip = "Date of Reconciliation";
            Column.Footer = "";
            Column.FieldName = "RECONDATE";
            // This column uses Settings.Country.DateFormat, while the Date column uses
            // Settings.Global.DateFormatString.
            Column.FormatString = Settings.Country.DateFormat;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//10
            Column.DataType = DGridDataType.String;
            Column.Header = "Narration";
            Column.Footer = "";
            Column.FieldName = "NARRATION";
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//11
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "TRANSNAME";
            Column.Function = GetTransName();
            Column.FunctionDelegate = GetTransName;
            Column.FillGrid = true;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//12
            Column.DataType = DGridDataType.String;
            Column.Header = "SORT";
            Column.Footer = "";
            Column.FieldName = "TRANSORT";
            // Hidden column that the browse uses for ordering rows.
            Column.IsSortColumn = true;
            Column.Hidden = true;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//13
            Column.DataType = DGridDataType.Integer;
            Column.Header = "DOC";
            Column.Footer = "";
            Column.FieldName = "DOCUMENT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);//14
            Column.DataType = DGridDataType.Integer;
            Column.Header = "TRANS";
            Column.Footer = "";
            Column.FieldName = "TRANS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            LedgerGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LedgerGrid);  //15
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Row key. Edit_Click passes a FINTRANS ID as text to RepositionNew to land on the
            // edited row.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            LedgerGrid.Columns.Add(Column);

            // GetFilter also runs GetDateSort, so building the grid reads the account's UPDATED
            // stamp and the date-sort strings first.
            string FilterText = GetFilter();

            if (!String.IsNullOrEmpty(FilterText))
            {
                Dictionary<string, string> Filters = [];
                Filters.Add(FilterName, FilterText);

                LedgerGrid.BrowseData = new SQLBrowse(LedgerGrid, ConnectionString.Database, "ONEX.FINTRANS", Connection, Filters);

            }
            else
            {
                LedgerGrid.BrowseData = new SQLBrowse(LedgerGrid, ConnectionString.Database, "ONEX.FINTRANS", Connection);
            }

            // ProcessKey can consume a grid key, and LedgerAfterPaint runs after each repaint to
            // refresh the detail panel and the update check.
            LedgerGrid.ProcessKey = ProcessKey;
            LedgerGrid.AfterPaintAction = LedgerAfterPaint;
            LedgerGrid.Start();

            UpdatedMessage();
        }
        /// <summary>
        /// An unchecked box yields an empty literal, so the CHEQUE column exists but no function
        /// runs per row. IsChecked is a nullable bool, so an indeterminate state (null) is not
        /// equal to false and takes the GETCHEQUE branch.
        /// </summary>
        public string GetCheque()
        {
            if (Cheque.IsChecked == false)
            {
                return "'' AS CHEQUE";
            }
            else
            {
                return "ONEX.GETCHEQUE(TRANS) AS CHEQUE";
            }
        }
        /// <summary>
        /// Same scheme as GetCheque, for the transaction name column.
        /// </summary>
        public string GetTransName()
        {
            if (ShowName.IsChecked == false)
            {
                return "'' AS TRANSNAME";
            }
            else
            {
                return "ONEX.GETTRANSNAME(TRANS) AS TRANSNAME";
            }

        }
        /// <summary>
        /// After every repaint this clears the detail fields and the update panel. Once loading has
        /// finished, it opens its own short connection, compares the account's UPDATED stamp with
        /// LastUpdate and, when descriptions are enabled, loads the description and narration of
        /// the current row's transaction.
        /// </summary>
        public void LedgerAfterPaint(DGrid Grid)
        {
            this.Narration.Text = "";
            this.Description.Text = "";
            this.UpdatePanel.Visibility = System.Windows.Visibility.Hidden;
            if (this.Started)
            {
                WriteMessage();

                Microsoft.Data.SqlClient.SqlConnection Connection = null;

                try
                {
                    Connection = ConnectionString.GetConnection();

                    string CommandText = "SELECT UPDATED FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;";

                    Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(CommandText, Connection);
                    Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
                    // Unboxing a null result to DateTime throws, as does a DBNull cast. Both are
                    // reported by the catch below.
                    CurrentUpdate = (DateTime)Command.ExecuteScalar();

                    // Example: LastUpdate is 10:00 from the last filter build, and another session
                    // posts so UPDATED becomes 10:05. The panel shows until UpdateLedger refreshes
                    // the balances with 10:05.
                    if (LastUpdate != CurrentUpdate)
                    {
                        this.UpdatePanel.Visibility = System.Windows.Visibility.Visible;
                    }

                    if (ShowDescription.IsChecked.GetValueOrDefault())
                    {
                        int TransID = 0;
                        FieldValue Temp = LedgerGrid.GetCurrentFieldValue("TRANS");

                        if (Temp.Present)
                        {
                            TransID = (int)Temp.Value;
                        }

                        if (TransID > 0)
                        {
                            // The same command object is reused. Its leftover @ACCOUNT parameter
                            // is not referenced by this text, and since a new command is created
                            // on each paint, @TRANS is added only once.
                            CommandText = "SELECT T.DESCRIPTION, I.NARRATION FROM ONEX.TRANS AS T INNER JOIN ONEX.TRANSINFO AS I ON T.ID = I.TRANS WHERE T.ID = @TRANS;";

                            Command.CommandText = CommandText;
                            Command.Parameters.AddWithValue("@TRANS", TransID);

                            var DS = new DataSet();
                            var Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                            Adapter.Fill(DS, "T");

                            DataTable TransTable = DS.Tables["T"];

                            // The inner join returns no row when TRANSINFO has no match. The
                            // fields then stay blank, as cleared at the top of the method.
                            if (TransTable.Rows.Count == 1)
                            {
                                if (TransTable.Rows[0]["DESCRIPTION"] != DBNull.Value)
                                {
                                    this.Description.Text = (string)TransTable.Rows[0]["DESCRIPTION"];
                                }
                                if (TransTable.Rows[0]["NARRATION"] != DBNull.Value)
                                {
                                    this.Narration.Text = (string)TransTable.Rows[0]["NARRATION"];
                                }
                            }
                        }
                    }

                }
                catch (Exception Ex)
                {
                    WriteMessage(ErrorMsg);
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    // Releases the connection for this paint on success and on failure.
                    ConnectionString.CloseConnection(Connection);
                }
            }
        }
        /// <summary>
        /// Returning true tells the grid the key was handled. In editable mode, Enter on the
        /// Cheque, R or R. Date column opens reconciliation, and on other columns it falls through
        /// to the grid. In read-only mode, Enter views the document.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Cancel = false;

            // CurrentColumn indexes the visible columns, so hidden columns such as ID are never
            // matched here.
            DGridColumn Column = Grid.ActiveColumns[Grid.CurrentColumn];

            if (Key == Key.Enter)
            {
                if (this.Params.Editable)
                {
                    if (Column.FieldName == "CHEQUE" || Column.FieldName == "RECONCILED" || Column.FieldName == "RECONDATE")
                    {
                        DoReconcile();
                        Cancel = true;
                    }
                }
                else
                {
                    if (this.LedgerGrid.HasFocus)
                    {
                        ViewDocument();
                        Cancel = true;
                    }
                }
            }

            return Cancel;
        }

        private void WriteMessage(string Message = "")
        {
            this.StatusBox.Text = Message;
        }

        private void UpdateDisplay(object sender, MouseButtonEventArgs e)
        {
            UpdateLedger();
        }
        /// <summary>
        /// Reached by clicking the update panel. It reloads the grid without losing position and
        /// passes CurrentUpdate, so LastUpdate catches up with the stamp the paint saw and the
        /// panel hides.
        /// </summary>
        public void UpdateLedger()
        {
            LedgerGrid.RepositionRefresh();
            CallGetBalances(CurrentUpdate);

            PushFocus();
        }
        private void UpdatedMessage()
        {
            this.Updated.Text = Utility.GetUpdatedTime();
        }
        private void Account_Changed(object sender, RoutedEventArgs e)
        {
            RefreshLedger();
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshLedger();
        }

        /// <summary>
        /// The filter is rebuilt and swapped in under FilterName, and Reset reloads the rows.
        /// GetDateSort re-reads LastUpdate along the way, and the balances are fetched without a
        /// new stamp.
        /// </summary>
        public void RefreshLedger()
        {
            string FilterText = GetFilter();

            if (!String.IsNullOrEmpty(FilterText))
            {
                LedgerGrid.AddWhere(FilterName, FilterText);
            }

            LedgerGrid.Reset();

            CallGetBalances();

            PushFocus();
        }

        /// <summary>
        /// Example: account 42, both dates converted, location 3 gives "DOCUMENT &lt;= 9 AND
        /// ACCOUNT = 42 AND DATESORT &gt;= 'f' AND DATESORT &lt;= 't' AND TRANSTYPE = 'R' AND
        /// ONEX.GETTRANSLOCATION(TRANS) = 3", with f and t the converted strings. When GetDateSort
        /// fails, the date and TRANSTYPE conditions are left out.
        /// </summary>
        public string GetFilter()
        {
            string FilterText = "DOCUMENT <= 9 AND ACCOUNT = " + Account.ID.ToString();

            if (GetDateSort())
            {
                FilterText += " AND DATESORT >= '" + FromDate + "' AND DATESORT <= '" + ToDate + "' AND TRANSTYPE = 'R'";
            }

            if (Location > 0)
            {
                FilterText += " AND ONEX.GETTRANSLOCATION(TRANS) = " + Location.ToString();
            }

            return FilterText;
        }

        public bool GetDateSort()
        {
            bool Cancel = false;
            try
            {
                WriteMessage();

                string CommandText = "SELECT UPDATED FROM ONEX.ACCOUNT WHERE ID = @ACCOUNT;";

                var Command = new Microsoft.Data.SqlClient.SqlCommand(CommandText, Connection);
                Command.Parameters.AddWithValue("@ACCOUNT", Params.Account);
                LastUpdate = (DateTime)Command.ExecuteScalar();

                Command.CommandText = "SELECT ONEX.GETDATESORT(@DATE);";

                Command.Parameters.AddWithValue("@DATE", From.Date);
                FromDate = (string)Command.ExecuteScalar();

                // Only the parameter value changes, so the second call converts To.Date with the
                // same command text.
                Command.Parameters["@DATE"].Value = To.Date;
                ToDate = (string)Command.ExecuteScalar();

                Cancel = true;
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                WriteMessage(ErrorMsg);
                ExceptionMessage.ShowError(Ex, ErrorCaption);
            }

            return Cancel;
        }

        /// <summary>
        /// Fire-and-forget: the task is discarded because GetBalancesAsync catches and reports its
        /// own errors.
        /// </summary>
        public void CallGetBalances(DateTime? NewUpdate = null)
        {
            if (!InProcess)
            {
                InProcess = true;
                _ = GetBalancesAsync(NewUpdate);
            }
        }
        /// <summary>
        /// Shows the wait box, opens a fresh connection, fills both balances and, when a stamp is
        /// given, adopts it as LastUpdate and hides the update panel. The finally block closes the
        /// connection, stops the wait box and clears InProcess. It returns true even after a
        /// reported error. The awaits carry no ConfigureAwait(false), so in WPF the code after them
        /// resumes on the UI thread and can touch controls.
        /// </summary>
        public async Task<bool> GetBalancesAsync(DateTime? NewUpdate = null)
        {
            WaitBox.StartWait();

            Microsoft.Data.SqlClient.SqlConnection NConnection = null;

            try
            {
                WriteMessage();

                NConnection = await ConnectionString.GetConnectionAsync();
                await Get_BalancesAsync(NConnection);

                if (NewUpdate != null)
                {
                    LastUpdate = (DateTime)NewUpdate;
                    this.UpdatePanel.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception Ex)
            {
                WriteMessage(ErrorMsg);
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(NConnection);
                WaitBox.StopWait();
                InProcess = false;
            }

            return true;
        }

        /// <summary>
        /// Calls GETACCOUNTBAL twice on one command: type "O" at the From date gives the opening
        /// balance, and type "R" at the To date gives the closing balance. A non-negative amount is
        /// shown as Dr.; a negative one is shown as its absolute value with Cr. Example: -1500 is
        /// displayed as 1500 Cr, and zero as 0 Dr.
        /// </summary>
        public async Task<bool> Get_BalancesAsync(Microsoft.Data.SqlClient.SqlConnection NConnection)
        {
            string CommandText;

            CommandText = "SELECT ONEX.GETACCOUNTBAL (@ACCOUNT, @DATE, @TYPE, @GROUPING)";

            Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(CommandText, NConnection);

            Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
            // From.Date is nullable. Reading Value with no date selected throws, and
            // GetBalancesAsync reports it.
            Command.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(From.Date.Value.Date));
            Command.Parameters.AddWithValue("@TYPE", "O");
            Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);

            decimal Amount = (decimal)await Command.ExecuteScalarAsync();

            if (Amount >= 0)
            {
                Opening.Content = Amount.ToString(Settings.Global.NumberFormat);
                OSide.Text = "Dr.";
            }
            else
            {
                Opening.Content = Math.Abs(Amount).ToString(Settings.Global.NumberFormat);
                OSide.Text = "Cr.";
            }

            // Only the date and type change; the account and grouping parameters are kept from the
            // first call.
            Command.Parameters["@DATE"].Value = DateExtension.GetJustDate(To.Date.Value.Date);
            Command.Parameters["@TYPE"].Value = "R";

            Amount = (decimal)await Command.ExecuteScalarAsync();

            if (Amount >= 0)
            {
                Closing.Content = Amount.ToString(Settings.Global.NumberFormat);
                CSide.Text = "Dr.";
            }
            else
            {
                Closing.Content = Math.Abs(Amount).ToString(Settings.Global.NumberFormat);
                CSide.Text = "Cr.";
            }

            UpdatedMessage();

            return true;
        }

        /// <summary>
        /// Returns the selected row's TRANS, or 0 when the grid is empty or any step fails, with
        /// the error shown. It also sets Document from the row's DOCUMENT. For editing or deleting
        /// (IsView false), a locked transaction is refused.
        /// </summary>
        public int GetTrans(bool IsView = false)
        {
            int Trans = 0;

            if (LedgerGrid.HasRows())
            {
                try
                {
                    FieldValue Temp = LedgerGrid.GetCurrentFieldValue("TRANS");

                    if (Temp.Present)
                    {
                        Trans = (int)Temp.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    Temp = LedgerGrid.GetCurrentFieldValue("DOCUMENT");

                    if (Temp.Present)
                    {
                        this.Document = Dorleno.Document.GetDocument((int)Temp.Value);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    if (!IsView)
                    {
                        if (DocumentUtility.IsLocked(Trans, false))
                        {
                            throw new DorlenoException(ExceptionMessage.ReEnterString);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    Trans = 0;
                    ExceptionMessage.ShowError(Ex, "Transaction");
                }
            }

            return Trans;
        }
        /// <summary>
        /// Needs both the permission for this document's type (the type value is used as a token)
        /// and the requested CRUD token. Document must already be set by GetTrans or DoReconcile.
        /// </summary>
        public bool GetPermission(AccessToken Token)
        {
            bool Value = AccessControl.HasPermission(AccessEntity.Document, (AccessToken)this.Document.DocumentType);

            if (Value) Value = AccessControl.HasPermission(AccessEntity.DocumentCRUD, Token);

            if (!Value)
            {
                MessageBox.Show("Access Denied !", "Transaction", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return Value;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            ViewDocument();
        }
        /// <summary>
        /// Passing true in GetTrans skips the lock check, so a locked document can still be viewed.
        /// </summary>
        public void ViewDocument()
        {
            if (this.IsValid())
            {
                int TransID = GetTrans(true);

                if (TransID > 0)
                {
                    DocumentView.ViewDocument(this.Document, DocumentClass.Regular, TransID, this, true);
                }
            }

            PushFocus();
        }

        /// <summary>
        /// After the document editor returns a transaction ID, the matching FINTRANS row for this
        /// account is looked up. The grid jumps to it only when its date still falls within
        /// From..To; otherwise it reloads in place. Example: range 1 to 30 April and the edit moves
        /// the date to 5 May gives RepositionRefresh.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                int Trans = GetTrans();

                if (Trans > 0)
                {
                    if (GetPermission(AccessToken.Edit))
                    {
                        int ReturnID = DocumentView.ViewDocument(this.Document, DocumentClass.Regular, Trans, this);

                        if (ReturnID > 0)
                        {
                            (int FinID, DateTime NDate) = GetFinID(ReturnID);

                            if (FinID > 0)
                            {
                                if (NDate >= From.Date)
                                {
                                    if (NDate <= To.Date)
                                    {
                                        LedgerGrid.RepositionNew(FinID.ToString());
                                    }
                                    else
                                    {
                                        LedgerGrid.RepositionRefresh();
                                    }
                                }
                                else
                                {
                                    LedgerGrid.RepositionRefresh();
                                }
                            }
                            else
                            {
                                LedgerGrid.RepositionRefresh();
                            }

                            // Passing CurrentUpdate hides the update panel, since this window's
                            // own edit changed the account's stamp.
                            CallGetBalances(CurrentUpdate);

                        }
                    }
                }
            }

            PushFocus();
        }
        /// <summary>
        /// Returns the ID and DATE of the first FINTRANS row for the transaction and account. When
        /// no row is found, or the query fails (the error is shown), it returns ID 0 with the
        /// current time, and Edit_Click then simply refreshes.
        /// </summary>
        public Tuple<int, DateTime> GetFinID(int ReturnID)
        {
            int FinTrans = 0;
            DateTime NDate = DateTime.Now;

            try
            {
                string CommandText = "SELECT ID, DATE FROM ONEX.FINTRANS WHERE TRANS = @TRANS AND ACCOUNT = @ACCOUNT;";
                var Command = new Microsoft.Data.SqlClient.SqlCommand(CommandText, Connection);
                Command.Parameters.AddWithValue("@TRANS", ReturnID);
                Command.Parameters.AddWithValue("@ACCOUNT", this.Params.Account);

                var DS = new DataSet();
                var Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                Adapter.Fill(DS, "T");

                DataTable ReturnValue = DS.Tables["T"];

                if (ReturnValue.Rows.Count > 0)
                {
                    FinTrans = (int)ReturnValue.Rows[0]["ID"];
                    NDate = (DateTime)ReturnValue.Rows[0]["DATE"];
                }

            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }



            return new Tuple<int, DateTime>(FinTrans, NDate);
        }

        /// <summary>
        /// Reads the row's date and number for the confirmation text, then asks for confirmation.
        /// After Yes, a serial stamp of "N" stops without deleting or showing anything. Cancel
        /// becomes true only after the procedure runs without error, and only then is the row
        /// removed from the grid and the balances refreshed.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                bool Cancel = false;
                DateTime DocDate = DateTime.Now;
                string Number = "";

                var Trans = GetTrans();

                if (Trans > 0)
                {
                    if (this.GetPermission(AccessToken.Delete))
                    {
                        Microsoft.Data.SqlClient.SqlConnection Connection = null;

                        try
                        {
                            FieldValue Temp = LedgerGrid.GetCurrentFieldValue("DATE");

                            if (Temp.Present)
                            {
                                DocDate = (DateTime)Temp.Value;
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }

                            Temp = LedgerGrid.GetCurrentFieldValue("NUMBER");
                            if (Temp.Present)
                            {
                                Number = (string)Temp.Value;
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }

                            MessageBoxResult ButtonPress;
                            ButtonPress = MessageBox.Show("Document : " + this.Document.Name + "\nType : " + DocumentClass.Regular.ToString() + "\nDate : " + DocDate.ToLongDateString() + "\nNumber : " + Number + "\n" + "\n" + "Are you sure you want to delete this document ?", "Delete Document", MessageBoxButton.YesNo, MessageBoxImage.Question);

                            string SerialStamp = "";
                            if (ButtonPress == MessageBoxResult.Yes)
                            {
                                SerialStamp = NegativeStock.GetSerialStamp(Trans);

                                if (SerialStamp != "N")
                                {
                                    Connection = ConnectionString.GetConnection();

                                    string CommandText = "EXEC ONEX.DELETEGENBOX @OPERATOR, @SESSION, @TRANS, @TYPE, @SERIALSTAMP; ";

                                    // Documents with ID 3 or less use DELETEFINBOX, which takes no
                                    // serial stamp. The parameter is added only for the others, to
                                    // match the command text chosen.
                                    if (this.Document.ID <= 3)
                                    {
                                        CommandText = "EXEC ONEX.DELETEFINBOX @OPERATOR, @SESSION, @TRANS, @TYPE; ";
                                    }

                                    var Command = new Microsoft.Data.SqlClient.SqlCommand(CommandText, Connection);

                                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                                    Command.Parameters.AddWithValue("@TRANS", Trans);
                                    Command.Parameters.AddWithValue("@TYPE", Document.GetDocumentClassString(DocumentClass.Regular));

                                    if (this.Document.ID > 3)
                                    {
                                        Command.Parameters.AddWithValue("@SERIALSTAMP", SerialStamp);
                                    }

                                    Command.ExecuteNonQuery();

                                    Cancel = true;
                                }
                            }
                        }
                        catch (Exception Ex)
                        {
                            ExceptionMessage.ShowError(Ex, "Delete Document");
                        }
                        finally
                        {
                            // The delete connection is opened only after confirmation. Closing is
                            // in finally, so a null connection reaches CloseConnection when the
                            // user says No.
                            ConnectionString.CloseConnection(Connection);
                        }


                        if (Cancel)
                        {
                            LedgerGrid.RepositionDelete();
                            CallGetBalances(CurrentUpdate);
                        }
                    }
                }
            }

            PushFocus();

        }

        /// <summary>
        /// Builds the balance summary for the current account and financial year and shows it only
        /// when Start leaves it valid. When the dialog asks to show transactions, its range is
        /// copied into the pickers and the grid is refreshed.
        /// </summary>
        private void Balances_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    AccountBalances BalancesParams = new AccountBalances(Account.ID, this.Account.EntityName, Settings.FinYear);
                    BalancesParams.Start();
                    if (BalancesParams.IsValid)
                    {
                        LedgerBalances Balances = new LedgerBalances();
                        Balances.AccountBalances = BalancesParams;

                        Balances.Owner = this;
                        Balances.ShowDialog();

                        if (BalancesParams.ShowTransactions)
                        {
                            this.From.Date = BalancesParams.From;
                            this.To.Date = BalancesParams.To;
                            RefreshLedger();
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Balances");
                }
            }

            PushFocus();
        }

        /// <summary>
        /// Asks the grid to rebuild its column fields, so the Cheque and Name expressions follow
        /// the new checkbox state.
        /// </summary>
        private void Options_Checked(object sender, RoutedEventArgs e)
        {
            LedgerGrid.ResetColumnFields();
            PushFocus();
        }

        /// <summary>
        /// Works only when the Cheque option is on, since otherwise the CHEQUE column holds an
        /// empty literal. It copies the row's ID, TRANS, date, number and document into the dialog,
        /// checks edit permission, then fills the amount, cheque and reconciliation state. Whatever
        /// the outcome, the grid reloads in place afterwards.
        /// </summary>
        public void DoReconcile()
        {
            if (Cheque.IsChecked.GetValueOrDefault())
            {
                if (LedgerGrid.HasRows())
                {
                    try
                    {
                        Reconcile Temp = new Reconcile();

                        FieldValue TransV = LedgerGrid.GetCurrentFieldValue("ID");

                        if (TransV.Present)
                        {
                            Temp.FinTrans = (int)TransV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        TransV = LedgerGrid.GetCurrentFieldValue("TRANS");

                        if (TransV.Present)
                        {
                            Temp.Trans = (int)TransV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        TransV = LedgerGrid.GetCurrentFieldValue("DATE");
                        if (TransV.Present)
                        {
                            Temp.DocDate.Date = (DateTime)TransV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        TransV = LedgerGrid.GetCurrentFieldValue("NUMBER");
                        if (TransV.Present)
                        {
                            Temp.DocNumber.Text = (string)TransV.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }

                        TransV = LedgerGrid.GetCurrentFieldValue("DOCUMENT");

                        if (TransV.Present)
                        {
                            this.Document = Dorleno.Document.GetDocument((int)TransV.Value);
                            Temp.Document.Text = this.Document.Name;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        if (GetPermission(AccessToken.Edit))
                        {
                            decimal Amount = 0;

                            TransV = LedgerGrid.GetCurrentFieldValue("DEBIT");

                            if (TransV.Present)
                            {
                                if (TransV.Value != DBNull.Value)
                                {
                                    Amount = (decimal)TransV.Value;
                                }
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }

                            // The debit is used when it is non-zero; otherwise the credit is used
                            // and the side is marked Cr. Example: debit null and credit 250 gives
                            // 250 Cr. With both zero, the dialog shows 0 Cr.
                            if (Amount == 0)
                            {
                                TransV = LedgerGrid.GetCurrentFieldValue("CREDIT");

                                if (TransV.Present)
                                {
                                    if (TransV.Value != DBNull.Value)
                                    {
                                        Amount = (decimal)TransV.Value;
                                    }
                                }
                                else
                                {
                                    throw new DorlenoException(ErrorStrings.DataReadError);
                                }
                                Temp.Side.Content = "Cr.";
                            }

                            Temp.Amount.OriginalAmount = Amount;

                            TransV = LedgerGrid.GetCurrentFieldValue("CHEQUE");
                            if (TransV.Present)
                            {
                                Temp.Cheque.Text = (string)TransV.Value;
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }

                            TransV = LedgerGrid.GetCurrentFieldValue("RECONCILED");
                            if (TransV.Present)
                            {
                                // The as cast turns a non-string or null value into null, which
                                // leaves the box unchecked.
                                Temp.Reconciled.IsChecked = ((TransV.Value as string) == "Y" ? true : false);
                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }

                            TransV = LedgerGrid.GetCurrentFieldValue("RECONDATE");
                            if (TransV.Present)
                            {
                                // A null reconciliation date leaves the dialog's own default date
                                // in place.
                                if (TransV.Value != DBNull.Value)
                                {
                                    Temp.ReconDate.Date = (DateTime)TransV.Value;
                                }

                            }
                            else
                            {
                                throw new DorlenoException(ErrorStrings.DataReadError);
                            }

                            Temp.Owner = this;
                            Temp.ShowDialog();
                        }
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, "Balances");
                    }
                    // Runs after errors and refusals too, so the grid always reflects any change
                    // saved by the dialog.
                    LedgerGrid.RepositionRefresh();
                }
            }
            else
            {
                MessageBox.Show("Please check" + "\n" + (string)Cheque.Content + "\n" + "to enable reconciliation.", "Reconciliation", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void Reconcile_Click(object sender, RoutedEventArgs e)
        {
            DoReconcile();

            PushFocus();
        }

        /// <summary>
        /// Escape closes only a read-only window; in editable mode the key is left unhandled here.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (!this.Params.Editable)
            {
                if (e.Key == Key.Escape)
                {
                    CloseWindow();
                    e.Handled = true;
                }
            }
        }



        /// <summary>
        /// Returns both pickers to the range the caller passed in Params.Start and Params.End, then
        /// reloads.
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            this.From.Date = this.From.OriginalDate;
            this.To.Date = this.To.OriginalDate;

            RefreshLedger();
        }

        /// <summary>
        /// Before loading finishes this does nothing. After that it toggles the narration panel and
        /// repaints the grid, so LedgerAfterPaint fills or clears the detail text.
        /// </summary>
        private void Nar_Checked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                this.NPanel.Visibility = ShowDescription.IsChecked.GetValueOrDefault() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.LedgerGrid.RefreshGrid();
            }
        }
    }
}
