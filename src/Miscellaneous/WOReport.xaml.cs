/*
 * Shows work orders in a DGrid that browses ONEX.WORKORDER through SQLBrowse, with its columns
 * built in code when the window loads and all filtering held in one named where-clause. The start
 * date box, the three-state Finished check box and the location each rebuild that clause through
 * GetFilter, and SetFilter swaps it into the grid and resets it. Started is set only after
 * Window_Loaded has tried StartGrid, so filter changes before then never touch the grid. The
 * bottom buttons read ID, NAME or SHORTADDRESS from the current row, open a modal view for it, and
 * then return focus to the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for WOReport.xaml
    /// </summary>
    public partial class WOReport : Window
    {

        #region FIELDS

        /// <summary>
        /// Name under which the filter clause is stored; GetFilter files the clause under it and
        /// SetFilter removes and re-adds the clause by the same name, so it must not change after
        /// the grid starts.
        /// </summary>
        public string Key = "FILTER";
        /// <summary>
        /// Selected location ID; 0 means all locations and adds no location condition to the
        /// filter.
        /// </summary>
        public int Location = 0;
        /// <summary>
        /// Guard for SetFilter, false until loading has finished.
        /// </summary>
        public bool Started = false;

        #endregion

        #region LOADING

        public WOReport()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // StartGrid reads From.Date.Value to build the first filter, so the date box is set
            // before the grid starts.
            From.OriginalDate = Settings.StartDate;
            AddContextMenu();

            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Set after the try/catch, so it is true even when StartGrid failed, and later filter
            // changes still call SetFilter.
            Started = true;
        }

        #endregion

        #region LOCATION

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            // The dialog shares this object with the caller: it receives the current location as
            // its starting ID and reports the chosen ID, the name and Cancelled back through it.
            ReturnValue v = new ReturnValue();
            Locations.LocationSelection ls = new Locations.LocationSelection();

            v.ID = Location;
            ls.RetParams = v;
            ls.Owner = this;
            ls.ShowDialog();

            // A cancelled dialog leaves the location and the filter unchanged.
            if (!v.Cancelled)
                SetLocation(v);
        }

        /// <summary>
        /// Stores the ID, shows the name and rebuilds the filter; an ID of 0 drops the location
        /// condition.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilter();
        }

        /// <summary>
        /// Both items share Menu_Click and are told apart by their Tag.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter FontConverter = new System.Windows.Media.FontFamilyConverter();
            ContextMenu menu = new ContextMenu();
            MenuItem menuItem = new MenuItem();

            menuItem.Header = "Select a Location";
            menuItem.FontFamily = (System.Windows.Media.FontFamily)FontConverter.ConvertFromString(CommonProperties.FontFamily);
            menuItem.Tag = "Select";
            menuItem.Click += new RoutedEventHandler(Menu_Click);
            menu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Select All Locations";
            menuItem.FontFamily = (System.Windows.Media.FontFamily)FontConverter.ConvertFromString(CommonProperties.FontFamily);
            menuItem.Tag = "All";
            menuItem.Click += new RoutedEventHandler(Menu_Click);
            menu.Items.Add(menuItem);

            this.ChangeLocation.ContextMenu = menu;

            this.ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any Tag other than "Select" (only "All" is added) resets the location to ID 0 named
            // "All".
            if ((string)((MenuItem)sender).Tag == "Select")
                GetLocation();
            else
            {
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        #endregion 

        #region CLOSING

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        /// <summary>
        /// Answering No keeps the window open and puts focus back on the grid.
        /// </summary>
        public void ConfirmClosing()
        {
            if (MessageBox.Show("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                this.Close();
            else
                PushFocus();
        }

        public void PushFocus()
        {
            this.WORGrid.Focus();
        }

        #endregion

        #region GRID 

        /// <summary>
        /// Columns show in the order they are added. The hidden SHORTADDRESS and ID columns still
        /// have to be loaded, because the buttons read them from the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn col = new DGridColumn(DGridColumnType.TextBox, this.WORGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            col.IsSortColumn = true;
            col.FillGrid = true;
            WORGrid.Columns.Add(col);

            // There is no LOC field in the table; Function supplies a server-side expression
            // aliased LOC, which matches FieldName.
            col = new DGridColumn(DGridColumnType.TextBox, this.WORGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Location";
            col.Footer = "";
            col.FieldName = "LOC";
            col.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            WORGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, this.WORGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "Started";
            col.ToolTip = "Date Started";
            col.Footer = "";
            col.FieldName = "STARTED";
            col.FormatString = Settings.Global.DateFormatString;
            WORGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, this.WORGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "Projected";
            col.ToolTip = "Date Expected to Finish";
            col.Footer = "";
            col.FieldName = "PROJECTED";
            col.FormatString = Settings.Global.DateFormatString;
            WORGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, this.WORGrid);
            col.DataType = DGridDataType.DateTime;
            col.Header = "Finished";
            col.ToolTip = "Date Finished";
            col.Footer = "";
            col.FieldName = "ENDED";
            col.FormatString = Settings.Global.DateFormatString;
            WORGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, this.WORGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "AD";
            col.Footer = "";
            col.FieldName = "SHORTADDRESS";
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Center;
            WORGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, this.WORGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            col.FieldName = "ID";
            // ID is the grid's primary key and is what Properties and Transactions pass on.
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Center;
            WORGrid.Columns.Add(col);

            // The initial where-dictionary comes from GetFilter; after this, changes go through
            // SetFilter instead.
            this.WORGrid.BrowseData = new SQLBrowse(this.WORGrid, ConnectionString.Database, "ONEX.WORKORDER", null, GetFilter());

            this.WORGrid.Start();
        }

        /// <summary>
        /// Builds one clause from the three controls. For example, with Location 3 and Finished
        /// checked it gives "STARTED &gt;= 'd' AND LOCATION = 3 AND ENDED  IS NOT NULL", where d is
        /// the SQL date text from GetJustDateSQL.
        /// </summary>
        public Dictionary<string, string> GetFilter()
        {
            Dictionary<string, string> where = new Dictionary<string, string>();
            string whereString;

            // From.Date.Value is read without a null check, so an empty date box throws here.
            whereString = "STARTED >= '" + From.Date.Value.GetJustDateSQL() + "'";

            if (Location > 0)
            {
                whereString += " AND LOCATION = " + Location;
            }

            // The check box is three-state and starts null in the XAML: null adds no condition,
            // true keeps only finished orders and false keeps only unfinished ones.
            if (this.Finished.IsChecked.HasValue)
                whereString += " AND ENDED " + (this.Finished.IsChecked == true ? " IS NOT NULL" : "IS NULL");

            where.Add(this.Key, whereString);

            return where;
        }

        /// <summary>
        /// Before Started this does nothing; afterwards it replaces the keyed clause and reloads
        /// the grid through Reset.
        /// </summary>
        public void SetFilter()
        {
            if(Started)
            {
                WORGrid.RemoveWhere(Key, true);
                WORGrid.AddWhere(Key, GetFilter()[Key]);
                WORGrid.Reset();
            }
        }


        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Wired to Checked, Unchecked and Click; Click is what catches the change to the null
        /// state. One toggle may run SetFilter more than once, and each run builds the same clause.
        /// </summary>
        private void Check_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        #endregion

        #region BUTTONS

        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens only when IsValid passes and the grid has rows; focus returns to
            // the grid in every case.
            if (this.IsValid() && this.WORGrid.HasRows())
            {
                try
                {
                    int id = 0;
                    string name = "";

                    // A missing ID or NAME throws DataReadError, which the catch shows, and no
                    // properties are read.
                    var temp = this.WORGrid.GetCurrentFieldValue("ID");
                    if(temp.Present)
                        id = (int) temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    temp = this.WORGrid.GetCurrentFieldValue("NAME");
                    if(temp.Present)
                        name = (string) temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    PropertyParams P = new PropertyParams("W", id);
                    P.Name = name;

                    P.ReadProperties();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }

            PushFocus();
        }

        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.WORGrid.HasRows())
            {
                try
                {
                    // The address opens read-only, keyed by the hidden SHORTADDRESS value of the
                    // current row.
                    IOParams P = new IOParams();
                    P.IsReadOnly = true;

                    var temp = this.WORGrid.GetCurrentFieldValue("SHORTADDRESS");


                    // Without a SHORTADDRESS value, the error is shown and no dialog opens.
                    if (temp.Present)
                    {
                        P.ID = (int) temp.Value;
                        ShortAddress SA = new ShortAddress();
                        SA.Params = P;
                        SA.Owner = this;
                        SA.ShowDialog();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }

            PushFocus();
        }

        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.WORGrid.HasRows())
            {
                try
                {
                    // The current order's ID and NAME are passed through ReportParams to the modal
                    // WOTransactions window.
                    ReportParams P = new ReportParams();

                    FieldValue temp = this.WORGrid.GetCurrentFieldValue("ID");

                    if (temp.Present)
                        P.ID = (int) temp.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                     temp = this.WORGrid.GetCurrentFieldValue("NAME");

                    // The transactions window opens only after both the ID and the NAME have been
                    // read.
                    if (temp.Present)
                    {
                        P.Name = (string) temp.Value;
                        WOTransactions T = new WOTransactions();
                        T.Params = P;
                        T.Owner = this;
                        T.ShowDialog();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }

            PushFocus();
        }

        #endregion
    }
}
