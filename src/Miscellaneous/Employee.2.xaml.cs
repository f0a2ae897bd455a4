/*
 * Maintains employees for a chosen location and stores the colleague-discount rate with its
 * expense account. The main grid lists ONEX.EMPLOYEE rows filtered by location and by in-service
 * state. New and Edit fill an inline panel (NEBorder), and MoveToMode disables the main grid while
 * that panel is open. Save runs ONEX.NEWEDITEMPLOYEE, after which ReturnToMain restores the grid
 * and the grid is repositioned to the saved row. The handlers share the Id, Location and Started
 * fields: Id 0 means a new record, and Location 0 is the "All" choice.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using System.Data;
using System;

namespace Dorleno.Miscellaneous
{
    public partial class Employee : Window
    {
        private int Id;
        /// <summary>
        /// Set at the end of Window_Loaded even when loading failed. Use_Click ignores InUse
        /// changes until it is set.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// Starts from the session's location. Menu_Click sets it to 0 for "All", and the captions
        /// test Location &gt; 0 to show "( All Locations )".
        /// </summary>
        private int Location = Settings.Location;

        public Employee()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Account.ID must be set before Account.ReadData. StartGrid comes last because it applies
        /// the first filter, which uses Location and InUse. The edit panel is hidden whatever the
        /// outcome.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddContextMenu();
                Account.ID = Settings.ColAccount;
                Account.ReadData();
                CDiscount.OriginalAmount = Settings.ColDiscount;
                StartGrid();
            }
            catch (Exception exc)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(exc, Title);
            }

            Started = true;
            NEBorder.Visibility = Visibility.Hidden;
            PushFocus();
        }

        /// <summary>
        /// Disables the whole window while a save runs. StopWait, called from Save's finally block,
        /// re-enables it even after an error.
        /// </summary>
        private void StartWait()
        {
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

        /// <summary>
        /// The current Location is passed in through RetVal.ID and the dialog writes its choice
        /// back to the same object. A cancelled dialog leaves the location and filter unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue RetVal = new ReturnValue();
            Locations.LocationSelection LSel = new Locations.LocationSelection();
            RetVal.ID = Location;
            LSel.RetParams = RetVal;
            LSel.Owner = this;
            LSel.ShowDialog();

            if (!RetVal.Cancelled)
            {
                SetLocation(RetVal);
            }
        }

        /// <summary>
        /// Updates the field and its label, then calls SetFilter, which resets the grid and
        /// refocuses it.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilter();
        }

        /// <summary>
        /// Right-clicking ChangeLocation opens a two-item menu. Menu_Click tells the items apart by
        /// their Tag strings, so a Tag and its test must be changed together. The font name from
        /// CommonProperties is converted to a FontFamily for each item.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FC = new FontFamilyConverter();
            ContextMenu CM = new ContextMenu();

            MenuItem CMI = new MenuItem();
            CMI.Header = "Select a Location";
            CMI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            CMI.Tag = "Select";
            CMI.Click += Menu_Click;
            CM.Items.Add(CMI);

            CMI = new MenuItem();
            CMI.Header = "All Locations";
            CMI.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            CMI.Tag = "All";
            CMI.Click += Menu_Click;
            CM.Items.Add(CMI);

            ChangeLocation.ContextMenu = CM;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // "Select" opens the location dialog. Any other tag, which here is only "All", sets
            // Location 0 with the name "All" without showing a dialog.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue RetVal = new ReturnValue();
                RetVal.ID = 0;
                RetVal.Name = "All";
                SetLocation(RetVal);
            }
        }

        public void PushFocus()
        {
            EmployeeGrid.Focus();
        }

        /// <summary>
        /// Column order sets the display order. ID is hidden but serves as the primary key that
        /// Edit_Click reads. SetFilter runs right after Start, so the grid is narrowed to the
        /// current location straight away.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col;

            Col = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Number";
            Col.Footer = "";
            Col.FieldName = "EMPNO";
            Col.IsSortColumn = true;
            EmployeeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.FillGrid = true;
            EmployeeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, EmployeeGrid);
            Col.Header = "I";
            Col.ToolTip = "In Service";
            Col.Footer = "";
            Col.FieldName = "ACTIVE";
            // Maps the stored text to the checkbox: "Y" gives checked, while "N", an empty string
            // or any other value gives unchecked.
            Col.GetBool = delegate (string V) { return V == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            EmployeeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.CheckBox, EmployeeGrid);
            Col.Header = "D";
            Col.ToolTip = "Eligible for Colleague Discount";
            Col.Footer = "";
            Col.FieldName = "DISCOUNT";
            Col.GetBool = delegate (string V) { return V == "Y" ? true : false; };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            EmployeeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Mobile";
            Col.Footer = "";
            Col.FieldName = "MOBILE";
            EmployeeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Email";
            Col.Footer = "";
            Col.FieldName = "EMAIL";
            EmployeeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Contact";
            Col.ToolTip = "Contact Person";
            Col.Footer = "";
            Col.FieldName = "CONTACT";
            EmployeeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Mobile";
            Col.ToolTip = "Mobile Number\nof the Contact Person";
            Col.Footer = "";
            Col.FieldName = "CMOBILE";
            EmployeeGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, EmployeeGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            EmployeeGrid.Columns.Add(Col);

            EmployeeGrid.BrowseData = new SQLBrowse(EmployeeGrid, ConnectionString.Database, "ONEX.EMPLOYEE", null, null);
            EmployeeGrid.Start();
            SetFilter();
        }

        /// <summary>
        /// Builds the WHERE text for the grid. For example, Location 3 with InUse checked gives
        /// "LOCATION = 3 AND ACTIVE = 'Y'", and with InUse unchecked the last part is 'N'. When
        /// InUse is indeterminate (IsChecked is null), only "LOCATION = 3" is used, so both states
        /// are listed.
        /// </summary>
        public void SetFilter()
        {
            string filter = "";

            filter = "LOCATION = " + Location.ToString();

            if (InUse.IsChecked.HasValue)
            {
                filter += " AND ACTIVE = '" + (InUse.IsChecked.Value ? "Y" : "N") + "'";
            }

            EmployeeGrid.AddWhere("FILTER", filter);
            EmployeeGrid.Reset();
            PushFocus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    // Id 0 makes Save insert a new record and use the @NID output to reposition
                    // the grid.
                    Id = 0;
                    TCaption.Text = "New Employee " + (Location > 0 ? "( " + LocationName.Text + " )" : "( All Locations )");
                    ResetControls();
                    // The panel opens empty except for Active, which ResetControls leaves checked.
                    MoveToMode();
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && EmployeeGrid.HasRows())
            {
                try
                {
                    // Id is cleared first, so a failed read of the current row never leaves a
                    // stale ID behind.
                    Id = 0;
                    FieldValue GetFieldValue = EmployeeGrid.GetCurrentFieldValue("ID");

                    if (GetFieldValue.Present)
                    {
                        Id = (int)GetFieldValue.Value;
                        TCaption.Text = "Edit Employee " + (Location > 0 ? "( " + LocationName.Text + " )" : "( All Locations )");
                        ResetControls();
                        // GetData opens the panel itself, and only when the row is still found.
                        GetData();
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Sets the defaults for a new employee: all text empty, Active checked and Discount
        /// unchecked.
        /// </summary>
        private void ResetControls()
        {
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

        /// <summary>
        /// Shared by Cancel and by a successful Save. It clears Id and the fields, re-enables the
        /// main grid and hides the edit panel.
        /// </summary>
        private void ReturnToMain()
        {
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

        /// <summary>
        /// Number and Name are required after GetValidatedSQLText and Trim, so input of only spaces
        /// counts as empty. A validation or database error is shown, the panel stays open and focus
        /// returns to Number. A success closes the panel and repositions the grid.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool ReturnNOk = false;
            int NewId = 0;
            SqlConnection cn = null;

            try
            {
                StartWait();

                string enterednumber = Utility.GetValidatedSQLText(Number.Text).Trim();

                if (string.IsNullOrEmpty(enterednumber))
                {
                    throw new DorlenoException("Number is empty !");
                }

                string enteredname = Utility.GetValidatedSQLText(Name.Text).Trim();

                if (string.IsNullOrEmpty(enteredname))
                {
                    throw new DorlenoException("Name is empty !");
                }

                cn = ConnectionString.GetConnection();
                SqlCommand cm = new SqlCommand("EXEC ONEX.NEWEDITEMPLOYEE @OPERATOR, @SESSION, @ID, @LOCATION, @EMPNO, @NAME, @ACTIVE, @DISCOUNT, @MOBILE, @EMAIL, @CONTACT, @CMOBILE, @NID OUTPUT; ", cn);

                cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                cm.Parameters.AddWithValue("@ID", Id);
                cm.Parameters.AddWithValue("@LOCATION", Location);
                cm.Parameters.AddWithValue("@EMPNO", enterednumber);
                cm.Parameters.AddWithValue("@NAME", enteredname);
                cm.Parameters.AddWithValue("@ACTIVE", Active.IsChecked.Value ? "Y" : "N");
                cm.Parameters.AddWithValue("@DISCOUNT", Discount.IsChecked.Value ? "Y" : "N");
                cm.Parameters.AddWithValue("@MOBILE", Utility.GetValidatedSQLText(Mobile.Text).Trim());
                cm.Parameters.AddWithValue("@EMAIL", Utility.GetValidatedSQLText(Email.Text).Trim());
                cm.Parameters.AddWithValue("@CONTACT", Utility.GetValidatedSQLText(Contact.Text).Trim());
                cm.Parameters.AddWithValue("@CMOBILE", Utility.GetValidatedSQLText(CMobile.Text).Trim());
                // The procedure returns the saved row's ID through @NID, which is declared as an
                // Int output and read after ExecuteNonQuery.
                cm.Parameters.Add("@NID", SqlDbType.Int);
                cm.Parameters["@NID"].Direction = ParameterDirection.Output;

                cm.ExecuteNonQuery();

                NewId = (int)cm.Parameters["@NID"].Value;
                ReturnNOk = true;
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
                StopWait();
            }

            if (ReturnNOk)
            {
                // This must be captured before ReturnToMain, because ReturnToMain resets Id to 0
                // and every save would then look like an insert. A new record moves the grid to
                // NewId, and an edit refreshes in place.
                bool NewRecord = Id == 0 ? true : false;
                ReturnToMain();

                if (NewRecord)
                {
                    EmployeeGrid.RepositionNew(NewId.ToString());
                }
                else
                {
                    EmployeeGrid.RepositionRefresh();
                }

                PushFocus();
            }
            else
            {
                Number.Focus();
            }
        }

        /// <summary>
        /// Loads the row whose ID equals Id. Exactly one row is required: zero rows raises "not
        /// available", the window is invalidated, and focus goes back to the grid. On success the
        /// fields are filled and the panel opens through MoveToMode.
        /// </summary>
        public void GetData()
        {
            bool Success = false;
            SqlConnection cn = null;

            try
            {
                cn = ConnectionString.GetConnection();
                SqlCommand cm = new SqlCommand("SELECT * FROM ONEX.EMPLOYEE WHERE ID = " + Id.ToString() + ";", cn);
                DataSet ds = new DataSet();
                SqlDataAdapter sda = new SqlDataAdapter(cm);
                sda.Fill(ds, "Table");
                DataTable dt = ds.Tables["Table"];

                if (dt.Rows.Count == 1)
                {
                    Number.Text = (string)dt.Rows[0]["EMPNO"];
                    // ACTIVE and DISCOUNT store "Y" for checked. Any other text unchecks the box,
                    // matching the grid's checkbox columns.
                    Active.IsChecked = (string)dt.Rows[0]["ACTIVE"] == "Y" ? true : false;
                    Discount.IsChecked = (string)dt.Rows[0]["DISCOUNT"] == "Y" ? true : false;
                    Name.Text = (string)dt.Rows[0]["NAME"];
                    Mobile.Text = (string)dt.Rows[0]["MOBILE"];
                    Email.Text = (string)dt.Rows[0]["EMAIL"];
                    Contact.Text = (string)dt.Rows[0]["CONTACT"];
                    CMobile.Text = (string)dt.Rows[0]["CMOBILE"];
                    MoveToMode();
                    Success = true;
                }
                else
                {
                    throw new DorlenoException("Selected Employee\nis not available now !");
                }
            }
            catch (Exception exc)
            {
                // The failure invalidates the window through the same WinExtension.Invalidate call
                // that Window_Loaded makes on a startup failure.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }

            if (!Success)
            {
                PushFocus();
            }
        }

        /// <summary>
        /// InUse is tri-state in practice, since SetFilter handles a null IsChecked. Each change
        /// re-runs the filter once loading has finished.
        /// </summary>
        private void Use_Click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        /// <summary>
        /// Account.ID must be non-zero and the discount must lie strictly between 0 and 100: 5.5 is
        /// accepted, while 0 and 100 are rejected. Settings.ColAccount and ColDiscount are updated
        /// only after the procedure succeeds, and Window_Loaded reads them the next time the window
        /// opens.
        /// </summary>
        private void Save_Discount(object sender, RoutedEventArgs e)
        {
            bool ReturnNOk = false;

            SqlConnection cn = null;

            try
            {
                if (Account.ID == 0 || CDiscount.Amount <= 0.00m || CDiscount.Amount >= 100m)
                {
                    throw new DorlenoException("Invalid Colleague discount\nor Expense Account !");
                }

                cn = ConnectionString.GetConnection();
                SqlCommand cm = new SqlCommand("EXEC ONEX.SAVECOLDISCOUNT @OPERATOR, @SESSION, @ACCOUNT, @DISCOUNT; ", cn);

                cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                cm.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                cm.Parameters.AddWithValue("@DISCOUNT", CDiscount.Amount);

                cm.ExecuteNonQuery();

                Settings.ColAccount = Account.ID;
                Settings.ColDiscount = CDiscount.Amount;
                ReturnNOk = true;
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(cn);
            }

            if (ReturnNOk)
            {
                // The confirmation is shown only when the save succeeded. Errors have already been
                // reported by the catch block.
                AlertBox.MessageBoxEx("Saved Colleague discount !", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            PushFocus();
        }
    }
}
