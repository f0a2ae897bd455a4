/*
 * Lists coupons in a browse grid filtered by location and by the three-state In Use box, and edits
 * one coupon at a time in the NEBorder panel that overlays the grid. New_Click and Edit_Click set
 * Id, which is zero for a new coupon, and clear the panel. New_Click then shows the panel at once,
 * while Edit_Click first loads the row through GetData, which shows the panel only on success.
 * Save_Click validates the panel, sends every field to ONEX.NEWEDITCOUPON and, on success, hides
 * the panel and moves the grid to the saved row. Location and Id are shared by these handlers, and
 * SetFilter must run again whenever Location or In Use changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using Dorleno.Locations;

namespace Dorleno.Miscellaneous
{
    public partial class Coupons : Window
    {
        int Id;
        /// <summary>
        /// Location whose coupons are listed and under which coupons are saved. The value 0 stands
        /// for all locations, as set by the All Locations menu item.
        /// </summary>
        int Location = Settings.Location;
        /// <summary>
        /// Stays false until Window_Loaded has run, so Use_Click does not filter the grid before
        /// StartGrid has built it.
        /// </summary>
        bool Started = false;

        public Coupons()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // Form related

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddContextMenu();
                StartGrid();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Set after the try, so it becomes true whether or not grid setup succeeded. From here
            // on, In Use clicks refresh the filter.
            Started = true;
            NEBorder.Visibility = Visibility.Hidden;
            PushFocus();
        }

        /// <summary>
        /// Disables the whole window and shows the wait icon while a database call runs. Each call
        /// must be matched by StopWait, which Save_Click does in its finally block.
        /// </summary>
        void StartWait()
        {
            this.IsEnabled = false;
            Wait.StartWait();
        }

        void StopWait()
        {
            this.IsEnabled = true;
            Wait.StopWait();
        }

        void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        void GetLocation()
        {
            // The dialog reports back through R. It receives the current Location in R.ID and,
            // unless Cancelled is set, returns the chosen ID and Name in the same object.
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
            Location = R.ID;
            LocationName.Text = R.Name;
            // Changing Location reloads the grid through SetFilter, so the list matches the
            // location shown in LocationName.
            SetFilter();
        }

        /// <summary>
        /// Builds the right-click menu on the location icon, offering either the location dialog or
        /// all locations. Menu_Click tells the two items apart by their Tag strings.
        /// </summary>
        void AddContextMenu()
        {
            FontFamilyConverter FC = new FontFamilyConverter();
            ContextMenu M = new ContextMenu();
            MenuItem I = new MenuItem();
            I.Header = "Select a Location";
            I.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            I.Tag = "Select";
            I.Click += Menu_Click;
            M.Items.Add(I);
            I = new MenuItem();
            I.Header = "All Locations";
            I.FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily);
            I.Tag = "All";
            I.Click += Menu_Click;
            M.Items.Add(I);
            ChangeLocation.ContextMenu = M;
            ChangeLocation.ToolTip = "Select Location." + "\n" + "To display a menu of options right click here.";
        }

        void Menu_Click(object sender, RoutedEventArgs e)
        {
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                // All Locations is stored as location 0. SetFilter turns it into LOCATION = 0, and
                // new coupons are saved under it.
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        public void PushFocus()
        {
            CouponGrid.Focus();
        }

        // Browser Grid

        public void StartGrid()
        {
            // Columns are bound by FieldName to ONEX.COUPON. The hidden ID column, marked as
            // primary key, is what Edit_Click reads to find the selected coupon.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, CouponGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Number";
            Column.Footer = "";
            Column.FieldName = "NUMBER";
            Column.IsSortColumn = true;
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, CouponGrid);
            Column.Header = "U";
            Column.ToolTip = "In Use";
            Column.Footer = "";
            Column.FieldName = "ACTIVE";
            // The table stores flags as Y or N. Any value other than Y, including null, shows
            // unchecked.
            Column.GetBool = (string V) => { if (V == "Y") return true; else return false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, CouponGrid);
            Column.Header = "S";
            Column.ToolTip = "Serial Numbered";
            Column.Footer = "";
            Column.FieldName = "SERIES";
            Column.GetBool = (string V) => { if (V == "Y") return true; else return false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CouponGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "From";
            Column.ToolTip = "";
            Column.Footer = "";
            Column.FieldName = "BEGINDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CouponGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "To";
            Column.ToolTip = "";
            Column.Footer = "";
            Column.FieldName = "ENDDATE";
            Column.FormatString = Settings.Global.DateFormatString;
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CouponGrid);
            Column.DataType = DGridDataType.Decimal;
            // Fixed and percentage discounts have separate columns, and Save_Click writes 0 to
            // whichever one is not in use.
            Column.Header = "Percent";
            Column.Footer = "";
            Column.ToolTip = "Discount in %";
            Column.FieldName = "DPERCENT";
            Column.FormatString = "F2";
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CouponGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Discount";
            Column.Footer = "";
            Column.ToolTip = "Discount in Amount";
            Column.FieldName = "DISCOUNT";
            Column.FormatString = Settings.Global.NumberFormat;
            Column.CoerceDecimal = Utility.CoerceDecimal;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CouponGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Account";
            Column.Footer = "";
            Column.FieldName = "ANAME";
            // ANAME is not a table field. It is selected as the result of ONEX.GETACCOUNT applied
            // to the ACCOUNT column.
            Column.Function = "ONEX.GETACCOUNT(ACCOUNT) AS ANAME";
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CouponGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Description";
            Column.Footer = "";
            Column.FieldName = "DESCRIPTION";
            Column.FillGrid = true;
            CouponGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, CouponGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CouponGrid.Columns.Add(Column);
            // Browses ONEX.COUPON directly, so rows are limited only by the where clause that
            // SetFilter adds.
            CouponGrid.BrowseData = new SQLBrowse(CouponGrid, ConnectionString.Database, "ONEX.COUPON", null, null);
            CouponGrid.Start();
            // Applies the first location filter, so the initial load shows only coupons of
            // Settings.Location.
            SetFilter();
        }

        public void SetFilter()
        {
            // Builds the where clause from Location and the three-state In Use box. Checked adds
            // ACTIVE = 'Y', unchecked adds ACTIVE = 'N', and the indeterminate state (null) adds
            // nothing. For example, Location 3 with the box checked gives LOCATION = 3 AND ACTIVE
            // = 'Y'.
            string Where = "";
            Where = "LOCATION = " + Location.ToString();
            if (InUse.IsChecked != null)
            {
                Where = Where + " AND ACTIVE = '" + ((bool)InUse.IsChecked ? "Y" : "N" ) + "'";
            }
            // The clause is stored under the name FILTER, and Reset then reloads the grid with it.
            CouponGrid.AddWhere("FILTER", Where);
            CouponGrid.Reset();
            PushFocus();
        }

        void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Id 0 makes Save_Click treat the save as an insert and move the grid to the
                    // key returned in @NID.
                    Id = 0;
                    TCaption.Text = "New Coupon " + ((Location > 0) ? "( " + LocationName.Text + " )" : "( All Locations )");
                    ResetControls();
                    MoveToMode();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && CouponGrid.HasRows())
            {
                try
                {
                    // Cleared first, so a failed ID read leaves no stale key behind.
                    Id = 0;
                    FieldValue F;
                    F = CouponGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        Id = (int)F.Value;
                        TCaption.Text = "Edit Coupon " + ((Location > 0) ? "( " + LocationName.Text + " )" : "( All Locations )");
                        ResetControls();
                        // GetData shows the panel itself only when the row is found. Otherwise the
                        // grid stays active.
                        GetData();
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            else
            {
                PushFocus();
            }
        }

        void ResetControls()
        {
            Number.Text = "";
            Series.IsChecked = false;
            // New coupons default to active, not serial numbered, with a fixed-amount discount.
            Active.IsChecked = true;
            BeginDate.OriginalDate = DateExtension.GetJustDate(DateTime.Now);
            // The default period is the single day today, which already passes the
            // From-not-after-To check in Save_Click.
            EndDate.OriginalDate = (DateTime)BeginDate.OriginalDate;
            MinAmount.OriginalAmount = 0;
            Discount.OriginalAmount = 0;
            Percent.IsChecked = false;
            Account.ResetData();
            Description.Text = "";
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        void ReturnToMain()
        {
            // Because Id is reset here, Save_Click must read Id before calling this method.
            Id = 0;
            ResetControls();
            MainGrid.IsEnabled = true;
            NEBorder.IsEnabled = false;
            NEBorder.Visibility = Visibility.Hidden;
        }

        void MoveToMode()
        {
            // The panel works as a modal overlay: the grid and its buttons are disabled while it
            // is open. ReturnToMain reverses these three steps.
            MainGrid.IsEnabled = false;
            NEBorder.IsEnabled = true;
            NEBorder.Visibility = Visibility.Visible;
            Number.Focus();
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            int NewId = 0;
            SqlConnection connection = null;
            try
            {
                StartWait();
                //Validate Data
                string XNumber = Number.Text.GetValidatedSQLText().Trim();
                if (string.IsNullOrEmpty(XNumber))
                {
                    throw new DorlenoException("Number is empty !");
                }
                string XDescription = Description.Text.GetValidatedSQLText().Trim();
                // Both dates must be present. From may equal To but may not come after it.
                if (BeginDate.Date == null || EndDate.Date == null || (DateTime)BeginDate.Date > (DateTime)EndDate.Date)
                {
                    throw new DorlenoException("Invalid period !");
                }
                // A zero or negative value is rejected whether it is an amount or a percentage.
                // The minimum amount is not checked.
                if (Discount.Amount <= 0)
                {
                    throw new DorlenoException("Invalid discount !");
                }
                // An account ID of 0 means no account has been chosen.
                if (Account.ID == 0)
                {
                    throw new DorlenoException("Account is not selected !");
                }
                // Validation failures throw before a connection is opened, so their messages reach
                // the user through the same catch as database errors.
                connection = ConnectionString.GetConnection();
                SqlCommand command = new SqlCommand("EXEC ONEX.NEWEDITCOUPON " +
                    "@OPERATOR, @SESSION, @ID, @LOCATION, @NUMBER, @ACCOUNT, @ACTIVE, @SERIES, @BDATE, @EDATE, @AMOUNT, " +
                    "@DISCOUNT, @PERCENT, @DESCRIPTION, @NID OUTPUT; ", connection);
                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                command.Parameters.AddWithValue("@SESSION", Settings.Session);
                command.Parameters.AddWithValue("@ID", Id);
                command.Parameters.AddWithValue("@LOCATION", Location);
                command.Parameters.AddWithValue("@NUMBER", XNumber);
                command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
                command.Parameters.AddWithValue("@ACTIVE", (bool)Active.IsChecked ? "Y" : "N");
                command.Parameters.AddWithValue("@SERIES", (bool)Series.IsChecked ? "Y" : "N");
                // Times are stripped so the stored dates are whole days, matching the dates
                // ResetControls sets.
                command.Parameters.AddWithValue("@BDATE", ((DateTime)BeginDate.Date).GetJustDate());
                command.Parameters.AddWithValue("@EDATE", ((DateTime)EndDate.Date).GetJustDate());
                command.Parameters.AddWithValue("@AMOUNT", MinAmount.Amount);
                // The one Discount box feeds either column. With Percent checked, a value of 15 is
                // sent as @PERCENT 15 with @DISCOUNT 0. Unchecked, it is sent as @DISCOUNT 15 with
                // @PERCENT 0. GetData relies on this to tell the two apart.
                if (Percent.IsChecked == false)
                {
                    command.Parameters.AddWithValue("@DISCOUNT", Discount.Amount);
                    command.Parameters.AddWithValue("@PERCENT", 0);
                }
                else
                {
                    command.Parameters.AddWithValue("@DISCOUNT", 0);
                    command.Parameters.AddWithValue("@PERCENT", Discount.Amount);
                }
                command.Parameters.AddWithValue("@DESCRIPTION", XDescription);
                // @NID is an output parameter that returns the coupon's key. For a new coupon, it
                // is used to move the grid onto the added row.
                command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                command.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;
                command.ExecuteNonQuery();
                NewId = (int)command.Parameters["@NID"].Value;
                Done = true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                // Runs on success and on failure alike, so the window never stays disabled.
                StopWait();
            }
            if (Done)
            {
                // Captured before ReturnToMain, which resets Id to 0 and would otherwise make
                // every save look like a new coupon.
                bool New = Id == 0;
                ReturnToMain();
                if (New)
                {
                    CouponGrid.RepositionNew(NewId.ToString());
                }
                else
                {
                    CouponGrid.RepositionRefresh();
                }
                PushFocus();
            }
            else
            {
                // On failure the panel stays open with its entries, so the user can correct them.
                Number.Focus();
            }
        }

        public void GetData()
        {
            bool Done = false;
            SqlConnection connection = null;
            try
            {
                connection = ConnectionString.GetConnection();
                // Exactly one row is expected for Id. Zero rows, for example a coupon removed
                // since the grid loaded, is reported as unavailable.
                SqlCommand command = new SqlCommand("SELECT * FROM ONEX.COUPON WHERE ID = " + Id.ToString() + ";", connection);
                System.Data.DataSet dataSet = new System.Data.DataSet();
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                dataAdapter.Fill(dataSet, "T");
                System.Data.DataTable data = dataSet.Tables["T"];
                if (data.Rows.Count == 1)
                {
                    Number.Text = (string)data.Rows[0]["NUMBER"];
                    Active.IsChecked = ((string)data.Rows[0]["ACTIVE"] == "Y" ? true : false);
                    Series.IsChecked = ((string)data.Rows[0]["SERIES"] == "Y" ? true : false);
                    BeginDate.OriginalDate = (DateTime)data.Rows[0]["BEGINDATE"];
                    EndDate.OriginalDate = (DateTime)data.Rows[0]["ENDDATE"];
                    MinAmount.OriginalAmount = (decimal)data.Rows[0]["MINAMOUNT"];
                    // A positive DISCOUNT marks a fixed-amount coupon. Otherwise the value comes
                    // from DPERCENT and Percent is checked. ResetControls has already unchecked
                    // Percent, so the fixed case needs no assignment.
                    if ((decimal)data.Rows[0]["DISCOUNT"] > 0)
                    {
                        Discount.OriginalAmount = (decimal)data.Rows[0]["DISCOUNT"];
                    }
                    else
                    {
                        Discount.OriginalAmount = (decimal)data.Rows[0]["DPERCENT"];
                        Percent.IsChecked = true;
                    }
                    Account.ID = (int)data.Rows[0]["ACCOUNT"];
                    Account.ReadData();
                    Description.Text = (string)data.Rows[0]["DESCRIPTION"];
                    // Reached only when every column was read. A failed cast on any column skips
                    // this step and leaves the panel hidden.
                    MoveToMode();
                    Done = true;
                }
                else
                {
                    throw new DorlenoException("Selected Coupon\nis not available now !");
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
            }
            if (!Done)
            {
                PushFocus();
            }
        }

        void Use_Click(object sender, RoutedEventArgs e)
        {
            // Each click moves the three-state box to its next state and refilters the grid.
            if (Started)
            {
                SetFilter();
            }
        }
    }
}
