/*
 * Validates spreadsheet-style account rows held in AccountsImport.T and then creates those
 * accounts in the database. StartGrid binds the grid to the same table, so every status column
 * that ValidateAsync and ImportAccountsAsync write shows up in the grid. ValidateAsync loads
 * groups, accounts, states, countries, salesmen, routes and mobile numbers, and trims and
 * upper-cases their names. It then resolves each row's names to ids, or marks the row with ERROR
 * and MESSAGE, and collects the unknown names for Error_Click to print. In the shown code
 * ImportButton is enabled only by a validation that finds no errors. Import then runs
 * SaveAccountsAsync for each row, followed by the opening balance, address and billing steps,
 * which depend on the ids that validation filled in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Collections.ObjectModel;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using Dorleno.Accounts;
using Dorleno.Printing;

namespace Dorleno.Imports
{
    public partial class AccountImport : Window
    {
        //GLOBAL VARIABLES

        DataTable GROUPS;
        /// <summary>
        /// Lookup tables that ValidateAsync fills. Their NAME, CODE and MOBILE values are trimmed
        /// and upper-cased in place, so plain equality works against the import values, which are
        /// normalized the same way.
        /// </summary>
        DataTable ACCOUNTS;
        DataTable STATES;
        DataTable COUNTRIES;
        DataTable MOBILES;
        DataTable SALESMEN;
        DataTable ROUTES;
        /// <summary>
        /// Distinct group, salesman and route names that validation could not match. They are
        /// rebuilt on every validation and only read by Error_Click.
        /// </summary>
        List<string> Groups;
        List<string> Salesman;
        List<string> Route;
        /// <summary>
        /// Groups whose ADDACCOUNT is "Y", bound to the DefGroup combo box. SaveAccountsAsync uses
        /// the selected entry as the parent for rows whose GROUPID is 0.
        /// </summary>
        ObservableCollection<GeneralClass> DefGroups;

        /// <summary>
        /// Holds the table T with the rows to import. It must be set before the window loads,
        /// because StartGrid binds the grid to AccountsImport.T.
        /// </summary>
        public AccountsImport AccountsImport;
        /// <summary>
        /// Set by ValidateAsync when at least one row ends with ERROR "Y". It decides whether the
        /// error list or the import button gets enabled.
        /// </summary>
        bool IsErrors;

        public AccountImport() { InitializeComponent(); CommonProperties.SetWindowProperties(this); }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try // PREVENT ERRORS
            {
                // DEFAULT GROUP

                DefGroups = new ObservableCollection<GeneralClass>();
                // The collection is bound here but stays empty until ValidateAsync loads the
                // groups, so no default group can be chosen before validation.
                DefGroup.ItemsSource = DefGroups;

                //DATA GRID

                StartGrid();
            }

            // SHOW ERRORS

            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
        }

        void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //PUSH FOCUS INTO GRID

        void PushFocus()
        {
            AIGrid.Focus();                                                                       // FOCUS GOES TO GRID
        }

        #region DATA GRID

        /// <summary>
        /// Builds the grid columns in display order. The data source and the Start call come last,
        /// after every column has been added.
        /// </summary>
        public void StartGrid()                                                                   // DEFINE DATAGRID
        {
            //ACCOUNT NAME

            DGridColumn IDC = new DGridColumn(DGridColumnType.TextBox, AIGrid) { DataType = DGridDataType.String, Header = "Name", Footer = "", FieldName = "NAME" };
            AIGrid.Columns.Add(IDC);

            //ACCOUNT CODE

            IDC = new DGridColumn(DGridColumnType.TextBox, AIGrid) { DataType = DGridDataType.String, Header = "Code", Footer = "", FieldName = "CODE" };
            AIGrid.Columns.Add(IDC);

            //PAYMENT TRACKING  BOOL

            IDC = new DGridColumn(DGridColumnType.CheckBox, AIGrid) { Header = "B", Footer = "", ToolTip = "Payment Tracking", FieldName = "BILL", HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, GetBool = t => t == "Y" ? true : false, };
            // The check box columns store text: only "Y" shows as checked, and "N", an empty
            // string or any other value shows as unchecked.
            AIGrid.Columns.Add(IDC);

            //IMPORT BOOL

            IDC = new DGridColumn(DGridColumnType.CheckBox, AIGrid) { Header = "I", Footer = "", ToolTip = "Account Imported", FieldName = "IMPORT", HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, GetBool = t => t == "Y" ? true : false, };
            AIGrid.Columns.Add(IDC);

            //OPENING BALANCE BOOL

            IDC = new DGridColumn(DGridColumnType.CheckBox, AIGrid) { Header = "O", Footer = "", ToolTip = "Opening Balance Imported", FieldName = "OPEN", HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, GetBool = t => t == "Y" ? true : false, };
            AIGrid.Columns.Add(IDC);

            //ADDRESS BOOL

            IDC = new DGridColumn(DGridColumnType.CheckBox, AIGrid) { Header = "A", Footer = "", ToolTip = "Address Imported", FieldName = "ADDRESS", HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, GetBool = t => t == "Y" ? true : false, };
            AIGrid.Columns.Add(IDC);

            //PAYMENT TRACKING

            IDC = new DGridColumn(DGridColumnType.CheckBox, AIGrid) { Header = "P", Footer = "", ToolTip = "Payment Tracking Imported", FieldName = "BILLWISE", HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, GetBool = t => t == "Y" ? true : false, };
            AIGrid.Columns.Add(IDC);

            //ACCOUNT GROUP

            IDC = new DGridColumn(DGridColumnType.TextBox, AIGrid) { DataType = DGridDataType.String, Header = "Account Group", Footer = "", FieldName = "GROUPNAME" };
            AIGrid.Columns.Add(IDC);

            //OPEN DEBIT GRID

            IDC = new DGridColumn(DGridColumnType.TextBox, AIGrid) { DataType = DGridDataType.Decimal, Header = "Debit", ToolTip = "Opening Balance", Footer = "", FieldName = "DEBIT", FormatString = Settings.Global.NumberFormat, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right };
            AIGrid.Columns.Add(IDC);

            //OPEN CREDIT GRID

            IDC = new DGridColumn(DGridColumnType.TextBox, AIGrid) { DataType = DGridDataType.Decimal, Header = "Credit", ToolTip = "Opening Balance", Footer = "", FieldName = "CREDIT", FormatString = Settings.Global.NumberFormat, CoerceDecimal = Utility.CoerceDecimal, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right };
            AIGrid.Columns.Add(IDC);

            //ERROR BOOL

            IDC = new DGridColumn(DGridColumnType.CheckBox, AIGrid) { Header = "E", Footer = "", ToolTip = "Error", FieldName = "ERROR", HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, GetBool = t => t == "Y" ? true : false, };
            AIGrid.Columns.Add(IDC);

            //MESSAGE

            IDC = new DGridColumn(DGridColumnType.TextBox, AIGrid) { DataType = DGridDataType.String, Header = "Error Message", ToolTip = "", Footer = "", FieldName = "MESSAGE", FillGrid = true };
            AIGrid.Columns.Add(IDC);

            // The grid shows the rows of AccountsImport.T itself, so the status columns that later
            // steps write into those rows are what the user sees.
            AIGrid.BrowseData = new BrowseTable(AIGrid, AccountsImport.T);

            AIGrid.Start();
        }

        #endregion

        #region VALIDATE

        /// <summary>
        /// The task is started without awaiting it. ValidateAsync catches its own errors and
        /// restores the controls itself, and its result is dropped here.
        /// </summary>
        void Validate_Data(object sender, RoutedEventArgs e)
        {
            ValidateAsync();
        }

        /// <summary>
        /// Returns true once the lookups are loaded and every row has been checked, even when rows
        /// have errors. It returns false only when an exception stops the run. The buttons and the
        /// panel stay disabled while it works.
        /// </summary>
        public async Task<bool> ValidateAsync()
        {
            bool Done = false;

            // CONTROL BUTTONS

            ErrorButton.IsEnabled = false;
            ImportButton.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            // ON WAIT

            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            StringBuilder SB = new StringBuilder();

            // The missing-name lists and the default groups are rebuilt from scratch, so names
            // from an earlier run don't carry over after the rows are edited and checked again.
            Groups = new List<string>(); Salesman = new List<string>(); Route = new List<string>(); DefGroups.Clear(); IsErrors = false;

            SqlConnection? Connection = null;

            try
            {
                // Clears every value that validation or import derives, so a repeat run starts
                // clean. An id of 0 means not resolved, and "N" means the step has not been done.
                foreach (DataRow R in AccountsImport.T.Rows)
                {
                    R["GROUPID"] = 0;
                    R["STATEID"] = 0;
                    R["COUNTRYID"] = 0;
                    R["REGISTERED"] = "N";
                    R["SALESMANID"] = 0;
                    R["ROUTEID"] = 0;
                    R["IMPORT"] = "N";
                    R["OPEN"] = "N";
                    R["ADDRESS"] = "N";
                    R["BILLWISE"] = "N";
                    R["ERROR"] = "N";
                    R["MESSAGE"] = "";
                }

                // CONNECTION

                Connection = await ConnectionString.GetConnectionAsync();

                // COMMAND

                SqlCommand Command = new SqlCommand("SELECT ID, NAME, ADDACCOUNT FROM ONEX." + (Settings.AccountGrouping == "B" ? "ACCOUNTGROUP" : "ACCOUNTSGROUP") + " ORDER BY NAME;", Connection);

                // GROUPS

                Command.CommandTimeout = 0;

                // The group table is ONEX.ACCOUNTGROUP when Settings.AccountGrouping is "B" and
                // ONEX.ACCOUNTSGROUP otherwise. CommandTimeout 0 means no time limit, and it holds
                // for every later query because the same Command is reused.
                GROUPS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in GROUPS.Rows)
                {
                    // Only groups that allow accounts can become defaults. The entry is added
                    // before the next line upper-cases NAME, so the combo box shows the stored
                    // spelling.
                    if ((string)R["ADDACCOUNT"] == "Y")
                    {
                        DefGroups.Add(new GeneralClass() { ID = (int)R["ID"], Name = (string)R["NAME"] });
                    }

                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                }

                // The first allowed group, in name order, becomes the default unless the user
                // picks another one before importing.
                DefGroup.SelectedIndex = 0;

                // ACCOUNTS

                Command.CommandText = "SELECT ID, NAME, CODE FROM ONEX.ACCOUNT";

                // Existing names and codes, used to reject import rows that would duplicate them.
                ACCOUNTS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in ACCOUNTS.Rows)
                {
                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                    R["CODE"] = ((string)R["CODE"]).Trim().ToUpper();
                }

                // STATES

                Command.CommandText = "SELECT ID, NAME FROM ONEX.STATE";

                STATES = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in STATES.Rows)
                {
                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                }

                // COUNTRIES

                Command.CommandText = "SELECT ID, NAME FROM ONEX.COUNTRY";

                COUNTRIES = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in COUNTRIES.Rows)
                {
                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                }

                // SALESMEN

                Command.CommandText = "SELECT ID, NAME FROM ONEX.SALESMAN";

                SALESMEN = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in SALESMEN.Rows)
                {
                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                }

                // ROUTES

                Command.CommandText = "SELECT ID, NAME FROM ONEX.ROUTE";

                ROUTES = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in ROUTES.Rows)
                {
                    R["NAME"] = ((string)R["NAME"]).Trim().ToUpper();
                }

                // MOBILES

                Command.CommandText = "SELECT DISTINCT MOBILE FROM ONEX.POSADDRESS WHERE LEN(MOBILE) > 0 ";

                // Distinct non-empty mobile numbers already stored on addresses. A row whose
                // mobile number matches one of them is flagged.
                MOBILES = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow R in MOBILES.Rows)
                {
                    R["MOBILE"] = ((string)R["MOBILE"]).Trim().ToUpper();
                }

                // CHECK DATA

                foreach (DataRow R in AccountsImport.T.Rows)
                {
                    SB.Clear();

                    // Each value is trimmed and upper-cased like the lookups, so "  acme " matches
                    // a stored "Acme". These columns must hold strings: a DBNull makes the cast
                    // throw, and the outer catch then ends the whole validation.
                    string AccountName = ((string)R["NAME"]).Trim().ToUpper();
                    string AccountCode = ((string)R["CODE"]).Trim().ToUpper();
                    string GroupName = ((string)R["GROUPNAME"]).Trim().ToUpper();
                    string SalesmanName = ((string)R["SALESMAN"]).Trim().ToUpper();
                    string RouteName = ((string)R["ROUTE"]).Trim().ToUpper();
                    string StateName = ((string)R["STATE"]).Trim().ToUpper();
                    string CountryName = ((string)R["COUNTRY"]).Trim().ToUpper();
                    string TaxNumber = ((string)R["TIN"]).Trim().ToUpper();
                    string Mobile = ((string)R["MOBILE"]).Trim().ToUpper();

                    // There is no break, so every existing account is compared. A name matching
                    // one account and a code matching another append both messages. An empty code
                    // is never compared.
                    foreach (DataRow A in ACCOUNTS.Rows)
                    {
                        if ((string)A["NAME"] == AccountName)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Name already exists ");
                        }

                        if (!string.IsNullOrEmpty(AccountCode) && (string)A["CODE"] == AccountCode)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Code already exists ");
                        }
                    }

                    // A blank group leaves GROUPID at 0, and import then uses the default group. A
                    // group that exists but has ADDACCOUNT other than "Y" is reported the same way
                    // as a missing one.
                    if (!string.IsNullOrEmpty(GroupName))
                    {
                        bool Exist = false;

                        foreach (DataRow A in GROUPS.Rows)
                        {
                            if ((string)A["NAME"] == GroupName && (string)A["ADDACCOUNT"] == "Y")
                            {
                                R["GROUPID"] = A["ID"];

                                Exist = true;

                                break;
                            }
                        }

                        if (!Exist)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Missing or Disallowed Account Group ");

                            // The names are kept distinct, so ten rows with the same unknown group
                            // list it only once.
                            if (!Groups.Contains(GroupName))
                            {
                                Groups.Add(GroupName);
                            }
                        }
                    }

                    // COUNTRY

                    int CountryId = Settings.CountryId;
                    int StateId = Settings.StateId;

                    // With a blank country the row keeps Settings.CountryId and Settings.StateId
                    // as defaults and counts as domestic. A named country that isn't found becomes
                    // id 0 and is flagged.
                    if (!string.IsNullOrEmpty(CountryName))
                    {
                        CountryId = 0;

                        foreach (DataRow A in COUNTRIES.Rows)
                        {
                            if ((string)A["NAME"] == CountryName)
                            {
                                CountryId = (int)A["ID"];

                                break;
                            }
                        }

                        if (CountryId == 0)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Invalid Country Name ");
                        }
                    }

                    // DOMESTIC

                    if (CountryId == Settings.CountryId)
                    {
                        // STATE

                        if (!string.IsNullOrEmpty(StateName))
                        {
                            // The state is looked up only when a name is given. A blank state
                            // keeps Settings.StateId, and an unknown name gives id 0 and an error.
                            StateId = 0;

                            foreach (DataRow A in STATES.Rows)
                            {
                                if ((string)A["NAME"] == StateName)
                                {
                                    StateId = (int)A["ID"];

                                    break;
                                }
                            }

                            if (StateId == 0)
                            {
                                R["ERROR"] = "Y";
                                SB.Append("Invalid State Name ");
                            }
                        }

                        // TAX

                        R["REGISTERED"] = string.IsNullOrEmpty(TaxNumber) ? "N" : "Y";
                    }

                    // EXPORTS

                    else
                    {
                        // Any country other than Settings.CountryId gets no state and no tax
                        // number. REGISTERED stays "N" from the reset at the start.
                        StateId = 0;

                        TaxNumber = "";
                    }

                    // The resolved ids and the cleaned tax number are written back to the row,
                    // because the address save reads STATEID, COUNTRYID, TIN and REGISTERED from
                    // it.
                    R["STATEID"] = StateId;
                    R["COUNTRYID"] = CountryId;
                    R["TIN"] = TaxNumber;

                    // MOBILE

                    if (!string.IsNullOrEmpty(Mobile))
                    {
                        // Only numbers already in the database are compared, not the numbers of
                        // other rows in this import.
                        foreach (object Obj in MOBILES.Rows)
                        {
                            if ((string)((DataRow)Obj)["MOBILE"] == Mobile)
                            {
                                R["ERROR"] = "Y";
                                SB.Append("Mobile Number already exists ");

                                break;
                            }
                        }
                    }

                    // SALESMAN

                    if (!string.IsNullOrEmpty(SalesmanName))
                    {
                        // Same pattern as the group check: a blank name leaves SALESMANID at 0,
                        // and an unmatched name flags the row and adds it once to the missing
                        // list.
                        bool Exist = false;

                        foreach (DataRow A in SALESMEN.Rows)
                        {
                            if ((string)A["NAME"] == SalesmanName)
                            {
                                R["SALESMANID"] = A["ID"];

                                Exist = true;

                                break;
                            }
                        }

                        if (!Exist)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Missing Salesman ");

                            if (!Salesman.Contains(SalesmanName))
                            {
                                Salesman.Add(SalesmanName);
                            }
                        }
                    }

                    // ROUTE

                    if (!string.IsNullOrEmpty(RouteName))
                    {

                        // Same pattern for routes: a blank name leaves ROUTEID at 0, and an
                        // unmatched name is flagged and collected once.
                        bool Exist = false;

                        foreach (DataRow A in ROUTES.Rows)
                        {
                            if ((string)A["NAME"] == RouteName)
                            {
                                R["ROUTEID"] = A["ID"];

                                Exist = true;

                                break;
                            }
                        }

                        if (!Exist)
                        {
                            R["ERROR"] = "Y";
                            SB.Append("Missing Route or Area ");

                            if (!Route.Contains(RouteName))
                            {
                                Route.Add(RouteName);
                            }
                        }
                    }

                    // One flagged row is enough to keep ImportButton disabled after this run.
                    if ((string)R["ERROR"] == "Y")
                    {
                        IsErrors = true;
                    }

                    // All the messages for a row are joined, each ending in a space, for example
                    // "Name already exists Invalid State Name ". A valid row gets an empty
                    // message.
                    R["MESSAGE"] = SB.ToString();
                }

                // Set only when every row was processed, whether or not rows were flagged.
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;

                ExceptionMessage.ShowError(Ex, Title);
            }

            // CLOSE CONNECTION

            finally
            {
                // Runs after success or failure, so CloseConnection is also called when
                // GetConnectionAsync failed and Connection is still null.
                ConnectionString.CloseConnection(Connection);

                // OFF WAIT

                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;

                // CONTROL BUTTONS

                BottomPanel.IsEnabled = true;

                // The buttons are set only after a completed run. After an exception, ErrorButton
                // and ImportButton stay disabled from the start of the method, so the user has to
                // validate again.
                if (Done)
                {
                    if (IsErrors)
                    {
                        ErrorButton.IsEnabled = true;
                        ImportButton.IsEnabled = false;

                        AlertBox.MessageBoxEx("Errors Found !\n\nClick on Missing List to view missing Account Group(s).\nFind all errors in Error Message column.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    else
                    {
                        ErrorButton.IsEnabled = false;
                        ImportButton.IsEnabled = true;

                        AlertBox.MessageBoxEx("Data is valid.\nClick on Import Accounts to complete the process.\n\nChoose Account Group in\nDefault Group for any account without it.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            // The grid is reset and focused after the finally block, whatever the outcome.
            AIGrid.Reset();

            PushFocus();

            return Done;
        }

        #endregion

        #region IMPORT

        /// <summary>
        /// The task is started without awaiting it. ImportAccountsAsync handles its own errors and
        /// the state of the controls.
        /// </summary>
        void Import_Click(object sender, RoutedEventArgs e)
        {
            ImportAccountsAsync();
        }

        /// <summary>
        /// Imports every row in order over one connection, with no transaction around the steps. A
        /// failure in one row's step is recorded on that row and the loop goes on. Only an
        /// exception outside the helpers, such as a failed connection or a bad DEBIT cast, stops
        /// the loop. Only BottomPanel is re-enabled in finally.
        /// </summary>
        public async Task<bool> ImportAccountsAsync()
        {
            bool Done = false;

            //CONTROL BUTTONS

            ValidateButton.IsEnabled = false;
            ErrorButton.IsEnabled = false;
            ImportButton.IsEnabled = false;
            BottomPanel.IsEnabled = false;

            // ON WAIT

            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;

            // The total is taken once, for the progress text.
            int Count = AccountsImport.T.Rows.Count;
            int Counter = 0;

            SqlConnection? Connection = null;

            try
            {
                // CONNECTION

                Connection = await ConnectionString.GetConnectionAsync();

                for (int i = 0; i < AccountsImport.T.Rows.Count; i++)
                {
                    DataRow R = AccountsImport.T.Rows[i];

                    // A result of 0 means the account was not created, because any failure inside
                    // is caught and its message put on the row. The balance, address and terms
                    // steps are then skipped for that row.
                    int Account = await SaveAccountsAsync(R, Connection);

                    if (Account > 0)
                    {
                        // Counter counts only accounts that were created. With 5 rows and 2
                        // failures, the final text reads "Imported 3 of 5 Account(s)".
                        Counter++; R["IMPORT"] = "Y";

                        // OPENING BALANCE

                        if ((decimal)R["DEBIT"] > 0 || (decimal)R["CREDIT"] > 0)
                        {
                            // A failed opening-balance save leaves OPEN = "N" for that row only.
                            if (await SaveOpenAsync(Account, R, Connection))
                            {
                                R["OPEN"] = "Y";
                            }
                        }

                        // SAVE ADDRESS

                        if (await SaveAddressAsync(Account, R, Connection) > 0)
                        {
                            // An address is saved for every account that was created, even when
                            // its address columns are empty. ADDRESS becomes "Y" when the
                            // procedure returns a positive id.
                            R["ADDRESS"] = "Y";
                        }

                        // SAVE ACCOUNT INFO

                        if (await SaveBillAsync(Account, (string)R["BILL"], (int)R["SALESMANID"], (int)R["ROUTEID"], (int)R["CREDITPERIOD"], (decimal)R["CREDITLIMIT"], Connection))
                        {
                            // BILLWISE takes the row's own BILL value, not "Y". A successful save
                            // for a row whose BILL is "N" writes "N", so that check box stays
                            // unchecked.
                            R["BILLWISE"] = (string)R["BILL"];
                        }
                    }

                    // STATUS

                    Status.Text = "Imported " + Counter.ToString() + " of " + Count.ToString() + " Account(s)";
                }

                // True once the loop ends, even if individual rows failed. Failed rows show ERROR
                // and MESSAGE instead.
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;

                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);

                // OFF WAIT

                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                Message.Visibility = Visibility.Collapsed;

                // CONTROL BUTTONS

                BottomPanel.IsEnabled = true;

                // Shows the last progress text. After an exception this is the count reached
                // before the failure.
                AlertBox.MessageBoxEx(Status.Text, Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            AIGrid.Reset();

            PushFocus();

            return Done;
        }

        async Task<int> SaveAccountsAsync(DataRow R, SqlConnection Connection)
        {
            int Id = 0;

            try
            {
                //DEFAULT GROUP

                int GroupId = 0;

                if (DefGroup.SelectedIndex >= 0)
                {
                    GroupId = DefGroups[DefGroup.SelectedIndex].ID;
                }

                // A default group is required for every row, even rows that have their own
                // GROUPID. Without a selection every row fails with this message.
                if (GroupId == 0)
                {
                    throw new DorlenoException("Default Account Group is not selected !");
                }

                // COMMAND

                SqlCommand Command = new SqlCommand("", Connection);

                // COMMAND STRING

                string C = "EXEC ONEX.NEWACCOUNT @OPERATOR, @SESSION, @ACCOUNTNAME, @CODE, @GROUP, @PARENT, @COUNTRY, @ID OUTPUT; ";

                // DATA

                Command.CommandText = C;

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ACCOUNTNAME", (string)R["NAME"]);
                Command.Parameters.AddWithValue("@CODE", (string)R["CODE"]);
                Command.Parameters.AddWithValue("@GROUP", Settings.AccountGrouping);
                // The group found during validation wins, and the default is used only when there
                // is none. For example, GROUPID 7 sends 7, and GROUPID 0 sends the selected
                // default's ID.
                Command.Parameters.AddWithValue("@PARENT", (int)R["GROUPID"] > 0 ? (int)R["GROUPID"] : GroupId);
                Command.Parameters.AddWithValue("@COUNTRY", (int)R["COUNTRYID"]);
                Command.Parameters.Add("@ID", SqlDbType.Int); Command.Parameters["@ID"].Direction = ParameterDirection.Output;

                // EXECUTE

                await Command.ExecuteNonQueryAsync();

                // If the procedure leaves @ID as DBNull, this cast throws and the row is recorded
                // as failed with id 0.
                Id = (int)Command.Parameters["@ID"].Value;
            }
            catch (Exception Ex)
            {
                R["ERROR"] = "Y";
                R["MESSAGE"] = Ex.Message;
            }

            return Id;
        }

        /// <summary>
        /// Saves the opening balance, dated on the date part of Settings.StartAllDate. It returns
        /// false on any exception without touching ERROR or MESSAGE, so only OPEN stays "N".
        /// </summary>
        public async Task<bool> SaveOpenAsync(int Account, DataRow R, SqlConnection Connection)
        {
            bool Done = false;

            try
            {
                decimal D = (decimal)R["DEBIT"];
                decimal C = (decimal)R["CREDIT"];

                string DML = "EXEC ONEX.SAVEACCOUNTOB @OPERATOR, @SESSION, @ACCOUNT, @OID, @DATE, @AMOUNT, @SIDE, @EXCHANGE, @RECONCILED, @RECONDATE, @DESCRIPTION, @ID OUTPUT; ";

                SqlCommand Command = new SqlCommand(DML, Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ACCOUNT", Account);
                Command.Parameters.AddWithValue("@OID", 0);
                Command.Parameters.AddWithValue("@DATE", Settings.StartAllDate.Value.GetJustDate());
                // Debit is used when it is positive and credit otherwise. Debit 0 and credit 250
                // gives amount 250 on side "C", while debit 100 and credit 40 sends only 100 as
                // "D".
                Command.Parameters.AddWithValue("@AMOUNT", D > 0 ? D : C);
                Command.Parameters.AddWithValue("@SIDE", D > 0 ? "D" : "C");
                Command.Parameters.AddWithValue("@EXCHANGE", 0);
                Command.Parameters.AddWithValue("@RECONCILED", "N");
                Command.Parameters.AddWithValue("@RECONDATE", DBNull.Value);
                Command.Parameters.AddWithValue("@DESCRIPTION", "");
                Command.Parameters.Add("@ID", SqlDbType.Int); Command.Parameters["@ID"].Direction = ParameterDirection.Output;

                // EXECUTE

                await Command.ExecuteNonQueryAsync();

                int Id = (int)Command.Parameters["@ID"].Value;

                Done = true;
            }
            catch (Exception)
            {
                Done = false;
            }

            return Done;
        }

        /// <summary>
        /// Writes the three missing-name lists from the last validation to MISSING.TXT in the data
        /// folder, replacing any earlier file. An empty list gets a "No missing ..." line instead
        /// of names. The file is then shown in a modal print preview.
        /// </summary>
        void Error_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Printer.CheckDataPath();

                string Path = Settings.Global.DataPath + "\\MISSING.TXT";

                if (File.Exists(Path)) File.Delete(Path);

                StringBuilder SB = new StringBuilder();

                SB.AppendLine("Missing or Disallowed Account Groups");

                if (Groups.Count > 0)
                { foreach (string G in Groups) { SB.AppendLine(G); } }

                else SB.AppendLine("No missing Account Group(s)");

                // SALESMAN

                SB.AppendLine("");
                SB.AppendLine("Missing Salesman");

                if (Salesman.Count > 0)
                { foreach (string SalesmanName in Salesman) { SB.AppendLine(SalesmanName); } }

                else SB.AppendLine("No missing Salesman");

                // ROUTE

                SB.AppendLine("");
                SB.AppendLine("Missing Route");

                if (Route.Count > 0)
                { foreach (string RouteName in Route) { SB.AppendLine(RouteName); } }

                else SB.AppendLine("No missing Route");

                File.WriteAllText(Path, SB.ToString());

                new TextPrintPreview() { FileName = Path, Owner = this }.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
        }

        /// <summary>
        /// Opens the account group editor modally. ValidateAsync reloads GROUPS on every run, so
        /// groups added here count from the next validation.
        /// </summary>
        void Group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new AccountGroups() { Owner = this }.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            PushFocus();
        }

        async Task<int> SaveAddressAsync(int Account, DataRow R, SqlConnection Connection)
        {
            int Id = 0;

            try
            {
                string DML = "EXEC ONEX.POSADDRESSWRITE @OPERATOR, @SESSION, @ACCOUNT, @PEOPLE, @ID, @NAME, @TINNAME, @TIN, @PAN, @REGISTERED, @COMPOSIT, @RELATION, @SHIPMETHOD, @TRANSPORTER, @ADDRESSA, @ADDRESSB, @CITY, @STATE, @STATENAME, @PIN, @PHONE, @MOBILE, @EMAIL, @WEBSITE, @CONTACTNAME, @CONTACTJOB, @CONTACTPHONE, @LICENCEA, @LICENCEB, @NID OUTPUT;";

                SqlCommand Command = new SqlCommand(DML, Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@ACCOUNT", Account);
                Command.Parameters.AddWithValue("@PEOPLE", 0);
                Command.Parameters.AddWithValue("@ID", 0);
                Command.Parameters.AddWithValue("@NAME", (string)R["NAME"]);
                Command.Parameters.AddWithValue("@TINNAME", "GSTIN");
                Command.Parameters.AddWithValue("@TIN", (string)R["TIN"]);
                Command.Parameters.AddWithValue("@PAN", "");
                Command.Parameters.AddWithValue("@REGISTERED", (string)R["REGISTERED"]);
                Command.Parameters.AddWithValue("@COMPOSIT", "N");
                Command.Parameters.AddWithValue("@RELATION", 0);
                Command.Parameters.AddWithValue("@SHIPMETHOD", 0);
                Command.Parameters.AddWithValue("@TRANSPORTER", 0);
                Command.Parameters.AddWithValue("@ADDRESSA", (string)R["ADA"]);
                Command.Parameters.AddWithValue("@ADDRESSB", (string)R["ADB"]);
                Command.Parameters.AddWithValue("@CITY", (string)R["CITY"]);
                Command.Parameters.AddWithValue("@STATE", (int)R["STATEID"]);
                Command.Parameters.AddWithValue("@STATENAME", "");
                Command.Parameters.AddWithValue("@PIN", (string)R["PIN"]);
                Command.Parameters.AddWithValue("@PHONE", "");
                Command.Parameters.AddWithValue("@MOBILE", (string)R["MOBILE"]);
                Command.Parameters.AddWithValue("@EMAIL", "");
                Command.Parameters.AddWithValue("@WEBSITE", "");
                Command.Parameters.AddWithValue("@CONTACTNAME", "");
                Command.Parameters.AddWithValue("@CONTACTJOB", "");
                Command.Parameters.AddWithValue("@CONTACTPHONE", "");
                Command.Parameters.AddWithValue("@LICENCEA", "");
                Command.Parameters.AddWithValue("@LICENCEB", "");
                Command.Parameters.Add("@NID", SqlDbType.Int); Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                // EXECUTE

                await Command.ExecuteNonQueryAsync();

                Id = (int)Command.Parameters["@NID"].Value;
            }
            catch (Exception Ex)
            {
                R["ERROR"] = "Y";
                R["MESSAGE"] = Ex.Message;
            }

            return Id;
        }

        /// <summary>
        /// Updates the account's billing flag, salesman, route, credit period and credit limit in
        /// ONEX.ACCOUNTINFO. The integer ids and the period go into the SQL text, while the flag
        /// and the limit are parameters. It returns true whenever the statement runs without an
        /// exception, even if no row matched, and false on any exception without marking the row.
        /// </summary>
        async Task<bool> SaveBillAsync(int Account, string Bill, int Salesman, int Route, int CreditPeriod, decimal CreditLimit, SqlConnection Connection)
        {
            bool Done = false;

            try
            {
                // SAVE BILL

                SqlCommand Command = new SqlCommand("UPDATE ONEX.ACCOUNTINFO SET BILLWISE = @BILL" +
                        ", SALESMAN = " + Salesman.ToString() + ", ROUTE = " + Route.ToString() + ", CREDITPERIOD = " + CreditPeriod.ToString() + ", CREDITLIMIT = @LIMIT WHERE ACCOUNT = " + Account.ToString() + ";", Connection);

                // The flag is upper-cased, so "y" is stored as "Y".
                Command.Parameters.AddWithValue("@BILL", Bill.ToUpper());
                Command.Parameters.AddWithValue("@LIMIT", CreditLimit);

                await Command.ExecuteNonQueryAsync();

                Done = true;
            }
            catch (Exception)
            {
                Done = false;
            }

            return Done;
        }

        #endregion
    }
}
