/*
 * Lists employees in a grid filtered by location and in-service state, and edits them in an
 * overlay panel (NEBorder) on the same window. New_Click and Edit_Click fill the panel, Id records
 * the record being edited with 0 meaning new, and Save_Click sends every field to
 * ONEX.NEWEDITEMPLOYEE, which returns the row's ID so the grid can move onto it. The location
 * picker, its context menu and the three-state In Service box all end in SetFilter, which rebuilds
 * the grid's WHERE clause. The top strip saves the colleague discount rate and expense account and
 * copies them into Settings.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;

using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

using Dorleno.Locations;

namespace Dorleno.Miscellaneous
{
    public partial class Employee : Window
    {
        /// <summary>
        /// ID of the employee open in the overlay panel; it is 0 while adding or when the panel is
        /// closed, and Save_Click treats 0 as a new record.
        /// </summary>
        private int Id;
        /// <summary>
        /// Starts at the location from Settings; 0 is the value the All Locations menu item sets.
        /// </summary>
        private int Location = Settings.Location;
        /// <summary>
        /// Set at the end of Window_Loaded, even when loading failed, and tested by Use_Click.
        /// </summary>
        private bool Started = false;
        public Employee()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Account and CDiscount are loaded from the saved Settings values before the grid
            // starts. If anything throws, the window goes through Invalidate, and the steps after
            // the catch still run, so the overlay is hidden and Started is set.
            try
            {
                AddContextMenu();
                Account.ID = Settings.ColAccount;
                Account.ReadData();
                CDiscount.OriginalAmount = Settings.ColDiscount;
                StartGrid();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }
            Started = true;
            // The edit panel sits over MainGrid in the same cell and is hidden here; MoveToMode
            // shows it again.
            NEBorder.Visibility = Visibility.Hidden;
            PushFocus();
        }
        private void StartWait()
        {
            // Disabling the whole window blocks further clicks while a save runs; StopWait, called
            // from Save_Click's finally, always re-enables it.
            IsEnabled = false;
            Wait.StartWait();
        }
        private void StopWait()
        {
            IsEnabled = true;
            Wait.StopWait();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }
        private void GetLocation()
        {
            // R works in both directions. It carries the current location into LocationSelection
            // and comes back with the chosen ID and Name; nothing changes when it reports
            // Cancelled.
            ReturnValue R = new ReturnValue();
            LocationSelection LS = new LocationSelection();
            R.ID = Location;
            LS.RetParams = R;
            LS.Owner = this;
            LS.ShowDialog();
            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }
        public void SetLocation(ReturnValue R)
        {
            // Changing location reloads the grid at once through SetFilter. LocationName also
            // supplies the text for the panel caption in New_Click and Edit_Click.
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilter();
        }
        private void AddContextMenu()
        {
            FontFamilyConverter FC = new FontFamilyConverter();
            ContextMenu ParentMenu = new ContextMenu();
            MenuItem M = new MenuItem();
            M.Header = "Select a Location";
            M.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            // The Tag strings are what Menu_Click compares, and every tag other than "Select"
            // falls to the All Locations branch, so a new item needs its own branch there.
            M.Tag = "Select";
            M.Click += Menu_Click;
            ParentMenu.Items.Add(M);
            M = new MenuItem();
            M.Header = "All Locations";
            M.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            M.Tag = "All";
            M.Click += Menu_Click;
            ParentMenu.Items.Add(M);
            ChangeLocation.ContextMenu = ParentMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                // All Locations is represented by ID 0 and the name "All"; SetFilter then builds
                // the clause LOCATION = 0.
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }
        public void PushFocus()
        {
            EmployeeGrid.Focus();
        }
        public void StartGrid()
        {
            DGridColumn C = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Number";
            C.Footer = "";
            C.FieldName = "EMPNO";
            C.IsSortColumn = true;
            EmployeeGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.FillGrid = true;
            EmployeeGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, EmployeeGrid);
            C.Header = "I";
            C.ToolTip = "In Service";
            C.Footer = "";
            C.FieldName = "ACTIVE";
            // The two flag columns read the stored text through GetBool: "Y" gives a ticked box,
            // and any other value, "N" included, gives an empty one.
            C.GetBool = (s) => { return s == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            EmployeeGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.CheckBox, EmployeeGrid);
            C.Header = "D";
            C.ToolTip = "Eligible for Colleague Discount";
            C.Footer = "";
            C.FieldName = "DISCOUNT";
            C.GetBool = (s) => { return s == "Y" ? true : false; };
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            EmployeeGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Mobile";
            C.Footer = "";
            C.FieldName = "MOBILE";
            EmployeeGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Email";
            C.Footer = "";
            C.FieldName = "EMAIL";
            EmployeeGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Contact";
            C.ToolTip = "Contact Person";
            C.Footer = "";
            C.FieldName = "CONTACT";
            EmployeeGrid.Columns.Add(C);
            C = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Mobile";
            C.ToolTip = "Mobile Number\nof the Contact Person";
            C.Footer = "";
            C.FieldName = "CMOBILE";
            EmployeeGrid.Columns.Add(C);
            // The hidden ID column is the primary key that Edit_Click reads and that RepositionNew
            // receives after an add.
            C = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            EmployeeGrid.Columns.Add(C);
            EmployeeGrid.BrowseData = new SQLBrowse(EmployeeGrid, ConnectionString.Database, "ONEX.EMPLOYEE", null, null);
            EmployeeGrid.Start();
            // SetFilter runs right after Start, so the rows shown are limited to the starting
            // location and the In Service setting.
            SetFilter();
        }
        public void SetFilter()
        {
            // For example, location 3 with In Service ticked gives "LOCATION = 3 AND ACTIVE = 'Y'"
            // and unticked gives ACTIVE = 'N'. The indeterminate state (IsChecked null) leaves the
            // ACTIVE test out, so both kinds show.
            string SQLFilter = "";
            SQLFilter = "LOCATION = " + Location.ToString();
            if (InUse.IsChecked.HasValue)
            {
                SQLFilter = SQLFilter + " AND ACTIVE = '" + (InUse.IsChecked.Value ? "Y" : "N") + "'";
            }
            EmployeeGrid.AddWhere("FILTER", SQLFilter);
            EmployeeGrid.Reset();
            PushFocus();
        }
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Id 0 marks the save as an insert; the caption names the current location, or
                    // All Locations when Location is 0.
                    Id = 0;
                    TCaption.Text = "New Employee " + (Location > 0 ? "( " + LocationName.Text + " )" : "( All Locations )");
                    ResetControls();
                    MoveToMode();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            else
            {
                PushFocus();
            }
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && EmployeeGrid.HasRows())
            {
                try
                {
                    // Id is cleared first so that a failed read of the current row cannot leave an
                    // older employee's ID in place.
                    Id = 0;
                    FieldValue F = EmployeeGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        Id = (int)F.Value;
                        TCaption.Text = "Edit Employee " + (Location > 0 ? "( " + LocationName.Text + " )" : "( All Locations )");
                        ResetControls();
                        // Unlike New_Click, this does not open the panel; GetData opens it only
                        // after it has read exactly one row.
                        GetData();
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            else
            {
                PushFocus();

            }
        }
        private void ResetControls()
        {
            // Blanks every field and sets the defaults a new employee starts with: not eligible
            // for discount, and in service.
            Number.Text = "";
            Discount.IsChecked = false;
            Active.IsChecked = true;
            Name.Text = "";
            Mobile.Text = "";
            Email.Text = "";
            Contact.Text = "";
            CMobile.Text = "";
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }
        private void ReturnToMain()
        {
            // Closing the panel clears Id and the fields and re-enables the main area, so the next
            // New or Edit starts from a clean state.
            Id = 0;
            ResetControls();
            MainGrid.IsEnabled = true;
            NEBorder.IsEnabled = false;
            NEBorder.Visibility = Visibility.Hidden;
        }
        private void MoveToMode()
        {
            MainGrid.IsEnabled = false;
            NEBorder.IsEnabled = true;
            NEBorder.Visibility = Visibility.Visible;
            Number.Focus();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool OK = false;
            int NEId = 0;
            SqlConnection Conn = null;
            try
            {
                StartWait();
                // Number and Name are required after validation and trimming. An empty one throws
                // before any connection is opened, and the catch shows the message while the panel
                // stays open.
                string Num = Number.Text.GetValidatedSQLText().Trim();
                if (string.IsNullOrEmpty(Num))
                {
                    throw new DorlenoException("Number is empty !");
                }
                string Nam = Name.Text.GetValidatedSQLText().Trim();
                if (string.IsNullOrEmpty(Nam))
                {
                    throw new DorlenoException("Name is empty !");
                }
                Conn = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.NEWEDITEMPLOYEE @OPERATOR, @SESSION, @ID, @LOCATION, @EMPNO, " +
                    "@NAME, @ACTIVE, @DISCOUNT, @MOBILE, @EMAIL, @CONTACT, @CMOBILE, @NID OUTPUT; ", Conn);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The procedure gets Id, where 0 stands for a new record in this window, and
                // returns the saved row's ID in the @NID output parameter.
                Cmd.Parameters.AddWithValue("@ID", Id);
                Cmd.Parameters.AddWithValue("@LOCATION", Location);
                Cmd.Parameters.AddWithValue("@EMPNO", Num);
                Cmd.Parameters.AddWithValue("@NAME", Nam);
                // Active and Discount are two-state boxes that ResetControls or GetData always
                // set, so IsChecked holds a value here.
                Cmd.Parameters.AddWithValue("@ACTIVE", (Active.IsChecked.Value ? "Y" : "N"));
                Cmd.Parameters.AddWithValue("@DISCOUNT", (Discount.IsChecked.Value ? "Y" : "N"));
                Cmd.Parameters.AddWithValue("@MOBILE", Mobile.Text.GetValidatedSQLText().Trim());
                Cmd.Parameters.AddWithValue("@EMAIL", Email.Text.GetValidatedSQLText().Trim());
                Cmd.Parameters.AddWithValue("@CONTACT", Contact.Text.GetValidatedSQLText().Trim());
                Cmd.Parameters.AddWithValue("@CMOBILE", CMobile.Text.GetValidatedSQLText().Trim());
                Cmd.Parameters.Add("@NID", SqlDbType.Int);
                Cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                Cmd.ExecuteNonQuery();
                NEId = (int)Cmd.Parameters["@NID"].Value;
                OK = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
                StopWait();
            }
            if (OK)
            {
                // IsNew must be read before ReturnToMain, which resets Id to 0 and would otherwise
                // make every save look like an add.
                bool IsNew = (Id == 0);
                ReturnToMain();
                if (IsNew)
                {
                    EmployeeGrid.RepositionNew(NEId.ToString());
                }
                else
                {
                    EmployeeGrid.RepositionRefresh();
                }
                PushFocus();
            }
            else
            {
                // On failure the panel stays open with the entered values, so the user can correct
                // them.
                Number.Focus();
            }
        }
        public void GetData()
        {
            bool OK = false;
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                // The row is read by the ID taken from the grid. Any result other than exactly one
                // row raises the "not available" message, and the panel stays closed.
                SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.EMPLOYEE WHERE ID = @ID;", Conn);
                Cmd.Parameters.AddWithValue("@ID", Id);
                DataSet DS = new DataSet();
                SqlDataAdapter SDR = new SqlDataAdapter(Cmd);
                SDR.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                if (DT.Rows.Count == 1)
                {
                    Number.Text = (string)DT.Rows[0]["EMPNO"];
                    // ACTIVE and DISCOUNT are stored as "Y" or "N" and turned into checkbox states
                    // here, the reverse of the mapping in Save_Click.
                    Active.IsChecked = ((string)DT.Rows[0]["ACTIVE"] == "Y" ? true : false);
                    Discount.IsChecked = ((string)DT.Rows[0]["DISCOUNT"] == "Y" ? true : false);
                    Name.Text = (string)DT.Rows[0]["NAME"];
                    Mobile.Text = (string)DT.Rows[0]["MOBILE"];
                    Email.Text = (string)DT.Rows[0]["EMAIL"];
                    Contact.Text = (string)DT.Rows[0]["CONTACT"];
                    CMobile.Text = (string)DT.Rows[0]["CMOBILE"];
                    MoveToMode();
                    OK = true;
                }
                else
                {
                    throw new DorlenoException("Selected Employee\nis not available now !");
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }
            // On failure focus goes back to the grid; on success MoveToMode has already moved it
            // to Number.
            if (!OK)
            {
                PushFocus();
            }
        }
        private void Use_Click(object sender, RoutedEventArgs e)
        {
            // Skips the filter until Window_Loaded has run, so the grid is not filtered before
            // StartGrid has built it.
            if (Started)
            {
                SetFilter();
            }
        }
        private void Save_Discount(object sender, RoutedEventArgs e)
        {
            bool OK = false;
            SqlConnection Conn = null;
            try
            {
                // An account must be chosen and the rate must lie strictly between 0 and 100. A
                // rate of 5 passes, while 0 or 100 raises the message and nothing is saved.
                if (Account.ID == 0 || CDiscount.Amount <= 0 || CDiscount.Amount >= 100)
                {
                    throw new DorlenoException("Invalid Colleague discount\nor Expense Account !");
                }
                else
                {
                    Conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVECOLDISCOUNT @OPERATOR, @SESSION, @ACCOUNT, @DISCOUNT; ",
                        Conn);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                    Cmd.Parameters.AddWithValue("@DISCOUNT", CDiscount.Amount);
                    Cmd.ExecuteNonQuery();
                }
                // Settings is updated only after the procedure returns without error.
                // Window_Loaded reads these same values, so the next opening of the window shows
                // the saved rate and account.
                Settings.ColAccount = Account.ID;
                Settings.ColDiscount = CDiscount.Amount;
                OK = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }
            if (OK)
            {
                // The confirmation appears only after a successful save; focus returns to the grid
                // either way.
                AlertBox.MessageBoxEx("Saved Colleague discount !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            PushFocus();
        }
    }
}
