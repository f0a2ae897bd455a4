/*
 * Lists work orders from ONEX.WORKORDER in a grid, filtered by a start date, an optional location
 * and the Finished check box. Window_Loaded builds the grid's columns and its SQLBrowse source
 * with the first filter, then sets Started. After that, changes to the date, the check box or the
 * location rebuild the WHERE clause through GetFilter and SetFilter and reset the grid. The three
 * click handlers read the current row's ID, NAME or SHORTADDRESS to open properties, an address
 * dialog or a transactions window, and then return focus to the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorleno.Locations;
using Dorleno.MainWindow;
using Dorleno.Reports;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for WOReport.xaml
    /// </summary>
    public partial class WOReport : Window
    {
        /// <summary>
        /// Selected location ID, where 0 means all locations; GetFilter adds a LOCATION condition
        /// only when this is above zero.
        /// </summary>
        public int Location;
        /// <summary>
        /// Set only at the end of Window_Loaded, so SetFilter does nothing before the grid has a
        /// browse source.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Dictionary key for the filter clause; StartGrid passes it to SQLBrowse, and SetFilter
        /// removes and re-adds the clause under the same key, so both must match.
        /// </summary>
        public string Key = "FILTER";
        public WOReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Seeded before StartGrid because GetFilter reads From.Date.Value when it builds the
            // first clause.
            From.OriginalDate = Settings.StartDate;
            AddContextMenu();
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);

            }
            Started = true;
        }
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }
        private void GetLocation()
        {
            // The dialog receives r as RetParams, preset with the current Location, and fills in
            // ID, Name and Cancelled; only a result that was not cancelled is applied.
            ReturnValue r = new();
            LocationSelection f = new();
            r.ID = Location;
            f.RetParams = r;
            f.Owner = this;
            f.ShowDialog();
            if (!r.Cancelled)
            {
                SetLocation(r);
            }
        }
        public void SetLocation(ReturnValue r)
        {
            // An ID of 0, as set by the "All" menu item, clears the location condition on the next
            // filter rebuild.
            Location = r.ID;
            LocationName.Text = r.Name;
            SetFilter();
        }
        /// <summary>
        /// Both items share Menu_Click and are told apart only by their Tag strings.
        /// </summary>
        private void AddContextMenu()
        {
            var fontFamilyConverter = new System.Windows.Media.FontFamilyConverter();
            ContextMenu c = new ContextMenu();
            MenuItem m = new MenuItem();
            m.Header = "Select a Location";
            m.FontFamily = (System.Windows.Media.FontFamily)fontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
            m.Tag = "Select";
            m.Click += Menu_Click;

            c.Items.Add(m);

            m = new MenuItem();
            m.Header = "Select All Locations";
            m.FontFamily = (System.Windows.Media.FontFamily)fontFamilyConverter.ConvertFromString(CommonProperties.FontFamily);
            m.Tag = "All";
            m.Click += Menu_Click;

            c.Items.Add(m);

            ChangeLocation.ContextMenu = c;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            string s;
            // "Select" opens the location dialog; any other tag, here only "All", applies ID 0
            // with the name "All".
            s = (string)((MenuItem)sender).Tag;
            if (s == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue r = new();
                r.ID = 0;
                r.Name = "All";
                SetLocation(r);
            }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }
        public void ConfirmClosing()
        {
            // Answering No keeps the window open and puts focus back on the grid.
            if (MessageBox.Show("Exit\n" + Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }
        public void PushFocus()
        {
            WORGrid.Focus();
        }
        public void StartGrid()
        {

            DGridColumn C;

            // Each FieldName names a result column that the handlers read back by that name;
            // columns must be added before BrowseData is set and Start is called.
            C = new(DGridColumnType.TextBox, WORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.FillGrid = true;
            WORGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, WORGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Location";
            C.Footer = "";
            C.FieldName = "LOC";
            // The displayed location comes from this SQL expression, aliased LOC to match
            // FieldName, rather than from a stored column.
            C.Function = "ONEX.GETLOCATION(LOCATION) AS LOC";
            WORGrid.Columns.Add(C);


            C = new(DGridColumnType.TextBox, WORGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Started";
            C.ToolTip = "Date Started";
            C.Footer = "";
            C.FieldName = "STARTED";
            C.FormatString = Settings.Global.DateFormatString;
            WORGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, WORGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Projected";
            C.ToolTip = "Date Expected to Finish";
            C.Footer = "";
            C.FieldName = "PROJECTED";
            C.FormatString = Settings.Global.DateFormatString;
            WORGrid.Columns.Add(C);

            C = new(DGridColumnType.TextBox, WORGrid);
            C.DataType = DGridDataType.DateTime;
            C.Header = "Finished";
            C.ToolTip = "Date Finished";
            C.Footer = "";
            C.FieldName = "ENDED";
            C.FormatString = Settings.Global.DateFormatString;
            WORGrid.Columns.Add(C);

            // Hidden, but Address_Click reads it as the address ID for the ShortAddress dialog.
            C = new(DGridColumnType.TextBox, WORGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "AD";
            C.Footer = "";
            C.FieldName = "SHORTADDRESS";
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            WORGrid.Columns.Add(C);

            // Hidden primary key; Properties_Click and Transactions_Click read it to identify the
            // current work order.
            C = new(DGridColumnType.TextBox, WORGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            WORGrid.Columns.Add(C);

            // The browse runs over ONEX.WORKORDER with the dictionary from GetFilter as its
            // initial WHERE clause.
            WORGrid.BrowseData = new SQLBrowse(WORGrid, ConnectionString.Database, "ONEX.WORKORDER", null, GetFilter());
            WORGrid.Start();
        }
        public Dictionary<string, string> GetFilter()
        {
            Dictionary<string, string> D = new();
            // Example: with Location 3 and the box checked, the clause is STARTED >= '<date>' AND
            // LOCATION = 3 AND ENDED  IS NOT NULL; with the box unchecked, the ending becomes AND
            // ENDED IS NULL.
            string s = ("STARTED >= '" + From.Date.Value.GetJustDateSQL() + "'");
            if (Location > 0)
            {
                s += (" AND LOCATION = " + Location.ToString());
            }
            // When IsChecked is null, no ENDED condition is added, so finished and unfinished
            // orders are both listed.
            if (Finished.IsChecked.HasValue)
            {
                s += " AND ENDED " + (Finished.IsChecked.Value ? " IS NOT NULL" : "IS NULL");
            }
            D.Add(Key, s);
            return D;
        }
        public void SetFilter()
        {
            if (Started)
            {
                // The old clause is removed before the new one is added, so the location, date and
                // finished conditions never stack up; Reset then reloads the rows.
                WORGrid.RemoveWhere(Key, true);
                WORGrid.AddWhere(Key, GetFilter()[Key]);
                WORGrid.Reset();
            }
        }
        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }
        private void Check_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            // The handler runs only for a valid window with at least one row; a missing ID or NAME
            // throws DorlenoException, which the catch shows as an error.
            if (WinExtension.IsValid(this) && WORGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string Name = "";
                    FieldValue F;
                    F = WORGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = WORGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // The code "W" and the work order ID identify the record; ReadProperties then
                    // takes over, with Name set for it.
                    PropertyParams P = new("W", ID)
                    {
                        Name = Name
                    };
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
            if (WinExtension.IsValid(this) && WORGrid.HasRows())
            {
                try
                {
                    IOParams P = new();
                    // The address opens read-only, keyed by the row's hidden SHORTADDRESS value.
                    P.IsReadOnly = true;
                    FieldValue F;
                    F = WORGrid.GetCurrentFieldValue("SHORTADDRESS");
                    if (F.Present)
                    {
                        P.ID = (int)F.Value;
                        ShortAddress SA = new()
                        {
                            Params = P,
                            Owner = this
                        };
                        // Modal, so focus returns to the grid only after the dialog closes.
                        SA.ShowDialog();

                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }
        private void Transactions_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this) && WORGrid.HasRows())
            {
                try
                {
                    // ID and NAME are both required; the first one missing stops the handler
                    // before the window opens.
                    ReportParams P = new();
                    FieldValue F;
                    F = WORGrid.GetCurrentFieldValue("ID");
                    if (F.Present)
                    {
                        P.ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    F = WORGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        P.Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    WOTransactions W = new WOTransactions()
                    {
                        Params = P,
                        Owner = this
                    };
                    // Owned by this window and shown modally with the current work order's
                    // parameters.
                    W.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            // Runs in every case, including when there were no rows, an error occurred or the
            // dialog was closed.
            PushFocus();
        }
    }
}
