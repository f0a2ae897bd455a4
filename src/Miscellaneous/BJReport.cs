/*
 * Lists jobs, projects or bills of materials from the table chosen by Type, filtered by start
 * date, location and finished state, and opens a report, address or properties for the selected
 * row. The caller sets Type before the window loads. Window_Loaded hides the buttons that don't
 * apply, builds the grid with the filter from GetFilter, then sets Started. Every filter control
 * calls SetFilter, which replaces the grid's WHERE entry stored under Key and resets the grid.
 * Calls made before Started is set are ignored, so the grid is never touched before it is built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for BJReport.xaml
    /// </summary>
    public partial class BJReport : Window
    {
        /// <summary>
        /// Location ID used by the filter. Zero means all locations.
        /// </summary>
        public int Location;
        /// <summary>
        /// Stays false until Window_Loaded has built the grid. SetFilter checks it before touching
        /// the grid.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Name under which the filter clause is stored in the grid's WHERE list. GetFilter and
        /// SetFilter must use the same key so the old clause is removed before the new one is
        /// added.
        /// </summary>
        public string Key = "FILTER";
        /// <summary>
        /// Selects the table and the visible buttons: "J" reads jobs, "P" reads projects and any
        /// other value reads the BOM table. It is also passed to the report and property dialogs.
        /// </summary>
        public string Type = "J";

        public BJReport()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The date box starts at the global start date, which becomes the lower bound of the
            // STARTED filter.
            From.OriginalDate = Settings.StartDate;
            AddContextMenu();
            // Bills of materials get neither Address nor Properties, and projects keep Properties
            // but not Address. Only jobs have the hidden SHORTADDRESS column that Address_Click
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
            catch (Exception ex)
            {
                // If the grid could not be built, the window is marked with
                // WinExtension.Invalidate. The row buttons check IsValid before acting.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            Started = true;
            PushFocus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Passes the current ID in a shared ReturnValue, and the dialog writes its choice back
        /// into the same object. A cancelled dialog leaves the filter unchanged.
        /// </summary>
        private void GetLocation()
        {
            ReturnValue Return = new ReturnValue();
            Dorleno.Locations.LocationSelection Selection = new Dorleno.Locations.LocationSelection
            {
                RetParams = Return,
                Owner = this
            };
            Return.ID = Location;
            Selection.ShowDialog();
            if (!Return.Cancelled)
            {
                SetLocation(Return);
            }
        }

        /// <summary>
        /// Stores the new location and refreshes the grid. An ID of zero, as from the All menu
        /// item, drops the location condition.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
            SetFilter();
        }
        /// <summary>
        /// The right-click menu on the location icon offers either the picker or a reset to all
        /// locations. The Tag string tells Menu_Click which one was chosen.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FontFamilyConvertor = new FontFamilyConverter();
            ContextMenu Menu = new ContextMenu();
            MenuItem Item = new MenuItem
            {
                Header = "Select a Location",
                FontFamily = (FontFamily)FontFamilyConvertor.ConvertFromString(CommonProperties.FontFamily),
                Tag = "Select"
            };
            Item.Click += Menu_Click;
            Menu.Items.Add(Item);
            Item = new MenuItem
            {
                Header = "Select All Locations",
                FontFamily = (FontFamily)FontFamilyConvertor.ConvertFromString(CommonProperties.FontFamily),
                Tag = "All"
            };
            Item.Click += Menu_Click;
            Menu.Items.Add(Item);
            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" is treated as the All choice.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue Return = new ReturnValue()
                {
                    ID = 0,
                    Name = "All"
                };
                SetLocation(Return);
            }
        }
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true
            };
            BJRGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.String,
                Header = "Location",
                Footer = "",
                FieldName = "LOC",
                Function = "ONEX.GETLOCATION(LOCATION) AS LOC"
            };
            BJRGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Started",
                ToolTip = "Date Started",
                Footer = "",
                FieldName = "STARTED",
                FormatString = Settings.Global.DateFormatString
            };
            BJRGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Projected",
                ToolTip = "Date Expected to Finish",
                Footer = "",
                FieldName = "PROJECTED",
                FormatString = Settings.Global.DateFormatString
            };
            BJRGrid.Columns.Add(Col);
            Col = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Finished",
                ToolTip = "Date Finished",
                Footer = "",
                FieldName = "ENDED",
                FormatString = Settings.Global.DateFormatString
            };
            BJRGrid.Columns.Add(Col);
            // Only jobs carry a SHORTADDRESS key, which Address_Click uses to open the address.
            if (Type == "J")
            {
                Col = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
                {
                    DataType = DGridDataType.Integer,
                    Header = "AD",
                    Footer = "",
                    FieldName = "SHORTADDRESS",
                    Hidden = true,
                    HorizontalContentAlignment = HorizontalAlignment.Right
                };
                BJRGrid.Columns.Add(Col);
            }
            Col = new DGridColumn(DGridColumnType.TextBox, BJRGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            BJRGrid.Columns.Add(Col);
            // The initial WHERE entry comes from GetFilter under Key, so SetFilter can later
            // replace it by the same name.
            BJRGrid.BrowseData = new SQLBrowse(BJRGrid, ConnectionString.Database, "ONEX." + (Type == "J" ? "JOB" : Type == "P" ? "PROJECT" : "BOM"), null, GetFilter());
            BJRGrid.Start();
        }
        /// <summary>
        /// Builds one clause from the three controls. For example, Location 7 with Finished checked
        /// gives STARTED &gt;= 'date' AND LOCATION = 7 AND ENDED IS NOT NULL. With the check box in
        /// its third, null state the ENDED condition is dropped, and with Location 0 the location
        /// condition is dropped.
        /// </summary>
        public Dictionary<string, string> GetFilter()
        {
            Dictionary<string, string> Filter = new Dictionary<string, string>();
            // From.Date.Value is read without a null check, so the date box must hold a date when
            // this runs.
            string F = "STARTED >= '" + From.Date.Value.GetJustDateSQL() + "'";
            if (Location > 0)
            {
                F += " AND LOCATION = " + Location;
            }
            if (Finished.IsChecked.HasValue)
            {
                // Checked keeps finished rows, where ENDED is set. Unchecked keeps open rows,
                // where ENDED is null.
                F += " AND ENDED " + ((bool)Finished.IsChecked ? " IS NOT NULL" : "IS NULL");
            }
            Filter.Add(Key, F);
            return Filter;
        }
        /// <summary>
        /// Removes the old clause under Key before adding the new one, then resets the grid so it
        /// queries again with the new filter.
        /// </summary>
        public void SetFilter()
        {
            if (Started)
            {
                BJRGrid.RemoveWhere(Key, true);
                BJRGrid.AddWhere(Key, GetFilter()[Key]);
                BJRGrid.Reset();
            }
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        /// <summary>
        /// Bound to Checked, Unchecked and Click, so one click can rebuild the filter more than
        /// once. Each rebuild yields the same clause.
        /// </summary>
        private void Check_Changed(object sender, RoutedEventArgs e)
        {
            SetFilter();
        }

        private void PushFocus()
        {
            _ = BJRGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Jobs and bills of materials open BOMJobReport, and projects open ProjectReport. Both get
        /// the row's ID and NAME plus the window's Type and Title.
        /// </summary>
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BJRGrid.HasRows())
            {
                try
                {
                    ReportParams RepParams = new ReportParams
                    {
                        Type = Type,
                        Title = Title
                    };
                    FieldValue Value = BJRGrid.GetCurrentFieldValue("ID");
                    FieldValue NameValue = BJRGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present && NameValue.Present)
                    {
                        RepParams.ID = (int)Value.Value;
                        RepParams.Name = (string)NameValue.Value;
                        if (Type != "P")
                        {
                            new BOMJobReport() { Params = RepParams, Owner = this }.ShowDialog();
                        }
                        else
                        {
                            new ProjectReport() { Params = RepParams, Owner = this }.ShowDialog();
                        }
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

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the job's short address read-only, using the hidden SHORTADDRESS ID of the current
        /// row. The button is hidden for other types.
        /// </summary>
        private void Address_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BJRGrid.HasRows())
            {
                try
                {
                    IOParams C = new IOParams
                    {
                        IsReadOnly = true
                    };
                    FieldValue Value = BJRGrid.GetCurrentFieldValue("SHORTADDRESS");
                    if (Value.Present)
                    {
                        C.ID = (int)Value.Value;
                        _ = new ShortAddress() { Params = C, Owner = this }.ShowDialog();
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

        /// <summary>
        /// Builds PropertyParams from Type and the current row's ID and name, then calls
        /// ReadProperties. A missing ID or NAME is reported as a read error.
        /// </summary>
        private void Properties_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && BJRGrid.HasRows())
            {
                try
                {
                    int ID = 0;
                    string Text = "";
                    FieldValue Value = BJRGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = BJRGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        Text = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    PropertyParams Params = new PropertyParams(Type, ID)
                    {
                        Name = Text
                    };
                    Params.ReadProperties();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Error");
                }
            }
            PushFocus();
        }
    }
}
