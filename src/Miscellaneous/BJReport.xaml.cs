/*
 * Lists BOMs, jobs or projects from one database table chosen by Type, filtered by start date,
 * location and finished state, and opens a report, address or properties for the current row.
 * Window_Loaded hides buttons by Type, builds the grid with its first filter from GetFilter, then
 * sets Started so later date, check and location changes rebuild the filter through SetFilter. A
 * location comes either from the selection dialog or from the "All" menu item, and both paths go
 * through SetLocation. The button handlers read the current row's ID, NAME or SHORTADDRESS and
 * open a dialog owned by this window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace Dorleno.Miscellaneous
{
    public partial class BJReport : Window
    {
        /// <summary>
        /// Key names the single WHERE entry this window keeps in the grid, so SetFilter replaces
        /// that one entry instead of adding another clause on each change.
        /// </summary>
        public string Key = "FILTER";
        /// <summary>
        /// Type picks the table: "J" is JOB, "P" is PROJECT and any other value is BOM. It also
        /// decides which buttons and columns exist and which report opens, so it must be set before
        /// the window loads.
        /// </summary>
        public string Type = "J";
        /// <summary>
        /// Location 0 stands for all locations, because GetFilter adds a LOCATION test only when
        /// the value is above 0.
        /// </summary>
        public int Location;
        /// <summary>
        /// Started stays false until Window_Loaded has built the grid, and SetFilter does nothing
        /// before then, so change events raised earlier cannot touch a grid that has no browse data
        /// yet.
        /// </summary>
        public bool Started;
        public BJReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This date is the lower bound of the STARTED test that GetFilter builds.
            From.OriginalDate = Settings.StartDate;
            AddContextMenu();
            // Type "B" hides both the address and property buttons, "P" hides only the address
            // button, and "J" keeps both. Only jobs get the SHORTADDRESS column that Address_Click
            // reads.
            if (Type == "B")
            {
                AddressButton.Visibility = Visibility.Collapsed;
                PropertyButton.Visibility = Visibility.Collapsed;
            }
            if (Type == "P")
            {
                AddressButton.Visibility = Visibility.Collapsed;
            }
            try
            {
                StartGrid();
            }
            catch (Exception Exc)
            {
                // Marking the window invalid makes Report, Address and Properties do nothing,
                // since each checks IsValid first. Started is still set below.
                this.Invalidate();
                ExceptionMessage.ShowError(Exc, Title);
            }
            Started = true;
            PushFocus();
        }
        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }
        //---------------------------------------
        #region GetLocation
        //---------------------------------------
        private void GetLocation()
        {
            // R.ID starts at the current Location, so the dialog is handed the present choice. If
            // the dialog is cancelled, Location and the filter stay as they were.
            ReturnValue R = new ReturnValue();
            Locations.LocationSelection LocB = new Locations.LocationSelection();
            R.ID = Location;
            LocB.RetParams = R;
            LocB.Owner = this;
            LocB.ShowDialog();
            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }
        //---------------------------------------
        #region Location Set
        //---------------------------------------
        public void SetLocation(ReturnValue R)
        {
            // The filter is rebuilt straight away, so a new location reloads the grid at once, and
            // an ID of 0 drops the LOCATION test.
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilter();
        }
        #endregion
        //-------------------------------
        #endregion
        //---------------------------------------
        #region ContextMenu
        //---------------------------------------
        private void AddContextMenu()
        {
            // Both menu items share Menu_Click and are told apart only by their Tag strings, so
            // the Tag values here and the test in Menu_Click must match.
            FontFamilyConverter FontConverter = new FontFamilyConverter();
            ContextMenu Menu1 = new ContextMenu();
            MenuItem Sel = new MenuItem
            {
                Header = "Select a Location",
                FontFamily = (FontFamily)FontConverter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "Select"
            };
            Sel.Click += Menu_Click;
            Menu1.Items.Add(Sel);
            Sel = new MenuItem
            {
                Header = "Select All Locations",
                FontFamily = (FontFamily)FontConverter.ConvertFromString(CommonProperties.FontFamily),
                Tag = "All"
            };
            Sel.Click += Menu_Click;
            Menu1.Items.Add(Sel);
            ChangeLocation.ContextMenu = Menu1;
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
                // An ID of 0 named "All" makes GetFilter leave out the location test.
                ReturnValue R = new ReturnValue
                {
                    ID = 0,
                    Name = "All"
                };
                SetLocation(R);
            }
        }
        //---------------------------------------
        #endregion
        //---------------------------------------
        //---------------------------------------
        #region DGrid
        //---------------------------------------
        public void StartGrid()
        {
            // NAME sets the row order and takes the grid's spare width. Report_Click and
            // Properties_Click read it from the current row.
            DGridColumn NewColumn = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            BJRGrid.Columns.Add(NewColumn);
            // LOC is not a stored column; the database function turns the LOCATION number into a
            // name for display.
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.String,
                Header = "Location",
                Footer = "",
                FieldName = "LOC",
                Function = "ONEX.GETLOCATION(LOCATION) AS LOC"
            };
            BJRGrid.Columns.Add(NewColumn);
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Started",
                ToolTip = "Date Started",
                Footer = "",
                FieldName = "STARTED",
                FormatString = Settings.Global.DateFormatString
            };
            BJRGrid.Columns.Add(NewColumn);
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Projected",
                ToolTip = "Date Expected to Finish",
                Footer = "",
                FieldName = "PROJECTED",
                FormatString = Settings.Global.DateFormatString
            };
            BJRGrid.Columns.Add(NewColumn);
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Finished",
                ToolTip = "Date Finished",
                Footer = "",
                FieldName = "ENDED",
                FormatString = Settings.Global.DateFormatString
            };
            BJRGrid.Columns.Add(NewColumn);
            // SHORTADDRESS is added only for jobs, which is why the address button is hidden for
            // other types.
            if (Type == "J")
            {
                NewColumn = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
                {
                    DataType = DGridDataType.Integer,
                    Header = "AD",
                    Footer = "",
                    FieldName = "SHORTADDRESS",
                    Hidden = true,
                    HorizontalContentAlignment = HorizontalAlignment.Right
                };
                BJRGrid.Columns.Add(NewColumn);
            }
            // ID is the hidden row key, and Report_Click and Properties_Click read it to identify
            // the chosen record.
            NewColumn = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJRGrid.Columns.Add(NewColumn);
            // The table name follows the same Type mapping as the Type field, and the first WHERE
            // entry comes from GetFilter under Key.
            BJRGrid.BrowseData = new SQLBrowse(BJRGrid, ConnectionString.Database, "ONEX." + (Type == "J" ? "JOB" : (Type == "P" ? "PROJECT" : "BOM")), null, GetFilter());
            BJRGrid.Start();
        }
        //---------------------------------------
        #region Filter
        //---------------------------------------
        public Dictionary<string, string> GetFilter()
        {
            // With Location 5 and Finished checked, the text becomes STARTED >= the From date AND
            // LOCATION = 5 AND ENDED IS NOT NULL. Finished is three-state: null adds no ENDED
            // test, true keeps finished rows and false keeps unfinished ones.
            Dictionary<string, string> W = new Dictionary<string, string>();
            string Wh = "STARTED >= '" + DateExtension.GetJustDateSQL(From.Date.Value) + "'";
            if (Location > 0)
            {
                Wh += " AND LOCATION = " + Location.ToString();
            }
            if (Finished.IsChecked.HasValue)
            {
                Wh += " AND ENDED " + (Finished.IsChecked.Value ? " IS NOT NULL" : "IS NULL");
            }
            W.Add(Key, Wh);
            return W;
        }
        public void SetFilter()
        {
            if (Started)
            {
                // Removing and re-adding under the same Key swaps the clause, and Reset reloads
                // the rows with it.
                BJRGrid.RemoveWhere(Key, true);
                BJRGrid.AddWhere(Key, GetFilter()[Key]);
                BJRGrid.Reset();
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
        //-------------------------------
        #endregion
        //---------------------------------------
        //---------------------------------------
        #region PushFocus
        //---------------------------------------
        private void PushFocus()
        {
            BJRGrid.Focus();
        }
        //---------------------------------------
        #endregion
        //---------------------------------------
        #endregion
        //---------------------------------------
        #region Window Close
        //---------------------------------------
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        //---------------------------------------
        #endregion
        //---------------------------------------
        #region Button Click
        //---------------------------------------
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            // IsValid is false after StartGrid failed in Window_Loaded, and with no rows nothing
            // is opened, though focus still returns to the grid.
            if (this.IsValid())
            {
                if (BJRGrid.HasRows())
                {
                    try
                    {
                        // Type travels with the report parameters. Type "P" opens ProjectReport
                        // and every other type opens BOMJobReport.
                        ReportParams R = new ReportParams
                        {
                            Type = Type,
                            Title = Title
                        };
                        FieldValue IDField = BJRGrid.GetCurrentFieldValue("ID");
                        FieldValue NameField = BJRGrid.GetCurrentFieldValue("NAME");
                        // If either field is missing from the current row, DataReadError is thrown
                        // and the catch below shows it.
                        if (IDField.Present && NameField.Present)
                        {
                            R.ID = (int)IDField.Value;
                            R.Name = (string)NameField.Value;
                            if (Type != "P")
                            {
                                BOMJobReport Rp = new BOMJobReport
                                {
                                    Params = R,
                                    Owner = this
                                };
                                Rp.ShowDialog();
                            }
                            else
                            {
                                ProjectReport Rp = new ProjectReport
                                {
                                    Params = R,
                                    Owner = this
                                };
                                Rp.ShowDialog();
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, Title);
                    }
                }
            }
            PushFocus();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (BJRGrid.HasRows())
                {
                    try
                    {
                        // The address dialog is opened read-only for the SHORTADDRESS value of the
                        // current job.
                        IOParams R = new IOParams()
                        {
                            IsReadOnly = true
                        };
                        // This field exists only when Type is "J". For other types the button is
                        // hidden, and a missing field ends in DataReadError.
                        FieldValue AddrField = BJRGrid.GetCurrentFieldValue("SHORTADDRESS");
                        if (AddrField.Present)
                        {
                            R.ID = (int)AddrField.Value;
                            ShortAddress Ad = new ShortAddress
                            {
                                Params = R,
                                Owner = this
                            };
                            Ad.ShowDialog();
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, Title);
                    }
                }
            }
            PushFocus();
        }
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                if (BJRGrid.HasRows())
                {
                    try
                    {
                        int ID = 0;
                        string Name = "";
                        FieldValue IDField = BJRGrid.GetCurrentFieldValue("ID");
                        if (IDField.Present)
                        {
                            ID = (int)IDField.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        IDField = BJRGrid.GetCurrentFieldValue("NAME");
                        if (IDField.Present)
                        {
                            Name = (string)IDField.Value;
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        // The properties are read for this Type and ID together. Any failure here
                        // is shown under the caption "Error" rather than the window title.
                        PropertyParams MasterParams = new PropertyParams(Type, ID)
                        {
                            Name = Name
                        };
                        MasterParams.ReadProperties();
                    }
                    catch (Exception Exc)
                    {
                        ExceptionMessage.ShowError(Exc, "Error");
                    }
                }
            }
            PushFocus();
        }
        //---------------------------------------
        #endregion
        //---------------------------------------
    }
}
