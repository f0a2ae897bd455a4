/*
 * Lets staff browse work orders for the current location, narrow them by client ID or mobile text,
 * finished state and customer, and return the chosen order to the caller. Window_Loaded builds the
 * grid, sets Started and applies the first filter, then moves to any order the caller already
 * named in RetParams. Every filter control funnels into SetFilter, which rebuilds one WHERE clause
 * and resets the grid. Select copies the current row's ID, NAME and PEOPLE into RetParams and
 * closes, while New, Address, Properties and Report open other windows for the current row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous;

/// <summary>
/// Interaction logic for WorkOrderSelection.xaml
/// </summary>
public partial class WorkOrderSelection : Window
{
    /// <summary>
    /// Set by the caller before showing the window. An ID above zero makes the grid open on that
    /// order, and a successful Select fills ID, Name and People and clears Cancelled. Cancel leaves
    /// it untouched, so the caller sees whatever Cancelled value it set itself.
    /// </summary>
    public ReturnValue RetParams;
    /// <summary>
    /// Each new window starts from Settings.Location, and this value becomes the fixed first term
    /// of every filter SetFilter builds.
    /// </summary>
    public int Location = Settings.Location;
    /// <summary>
    /// Stays false until Window_Loaded has built the grid, so filter handlers fired while the
    /// window is still being built, such as the combo box's initial SelectedIndex, do nothing.
    /// </summary>
    public bool Started = false;
    public WorkOrderSelection()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            StartGrid();
            Started = true;
            // The first filter is applied here, after Started is true, because SetFilter does
            // nothing before then. It comes before the move, since its Reset would undo it.
            SetFilter();
            if (RetParams.ID > 0)
            {
                WOSGrid.RepositionNew(RetParams.ID.ToString());
            }
        }
        catch (Exception ex)
        {
            // Invalidate is called before reporting, and the action handlers all check IsValid
            // before they read the grid. If StartGrid failed, Started stays false, so the filter
            // handlers leave the grid alone.
            this.Invalidate();
            ExceptionMessage.ShowError(ex, Title);
        }

        PushFocus();
    }

    public void StartGrid()
    {
        DGridColumn column;

        // Column order sets the display order. Columns with a Function are computed by that SQL
        // expression, whose alias matches FieldName, rather than read directly from a table
        // column.
        column = new (DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.String,
            Header = "Number",
            Footer = "",
            FieldName = "NUMBER",
            IsSortColumn = true,
        };
        WOSGrid.Columns.Add(column);

        column = new (DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.String,
            Header = "Name",
            Footer = "",
            FieldName = "NAME",
            FillGrid = true,
        };
        WOSGrid.Columns.Add(column);

        column = new (DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.String,
            Header = "Customer",
            Footer = "",
            FieldName = "CUSTOMER",
            Function = "ONEX.GETPEOPLE(PEOPLE) AS CUSTOMER"
        };
        WOSGrid.Columns.Add(column);

        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.String,
            Header = Settings.ClientID,
            Footer = "",
            FieldName = "CLIENTID"
        };
        WOSGrid.Columns.Add(column);

        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.String,
            Header = "Mobile",
            Footer = "",
            FieldName = "MOBILE"
        };
        WOSGrid.Columns.Add(column);

        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.String,
            Header = "Location",
            Footer = "",
            FieldName = "LOC",
            Function = "ONEX.GETLOCATION(LOCATION) AS LOC"
        };
        WOSGrid.Columns.Add(column);

        // The invoiced flag comes back as text; GetBool shows "Y" as checked and any other value,
        // including an empty one, as unchecked.
        column = new(DGridColumnType.CheckBox, WOSGrid)
        {
            Header = "I",
            ToolTip = "Invoiced",
            Footer = "",
            FieldName = "INVOICED",
            Function = "ONEX.ISWOINVOICED(ID) AS INVOICED",
            GetBool = (b => b == "Y" ? true : false),
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        WOSGrid.Columns.Add(column);

        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.DateTime,
            Header = "Started",
            ToolTip = "Date Started",
            Footer = "",
            FieldName = "STARTED",
            FormatString = Settings.Global.DateFormatString,
        };
        WOSGrid.Columns.Add(column);

        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.DateTime,
            Header = "Projected",
            ToolTip = "Date Expected to Finish",
            Footer = "",
            FieldName = "PROJECTED",
            FormatString = Settings.Global.DateFormatString,
        };
        WOSGrid.Columns.Add(column);

        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.DateTime,
            Header = "Finished",
            ToolTip = "Date Finished",
            Footer = "",
            FieldName = "ENDED",
            FormatString = Settings.Global.DateFormatString,
        };
        WOSGrid.Columns.Add(column);

        // SHORTADDRESS, PEOPLE and ID are hidden but still loaded, because Address_Display, Select
        // and the other actions read them from the current row.
        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "AD",
            Footer = "",
            FieldName = "SHORTADDRESS",
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right,
        };
        WOSGrid.Columns.Add(column);

        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "P",
            Footer = "",
            FieldName = "PEOPLE",
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right,
        };
        WOSGrid.Columns.Add(column);

        // ID is the primary key that RepositionNew uses to find a row, both for the caller's
        // starting ID and for a newly created order.
        column = new(DGridColumnType.TextBox, WOSGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "ID",
            Footer = "",
            FieldName = "ID",
            IsPrimaryKey = true,
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right,
        };
        WOSGrid.Columns.Add(column);
        
        WOSGrid.ProcessKey = new DGridProcessKey(ProcessKey);

        WOSGrid.BrowseData = new SQLBrowse(WOSGrid, ConnectionString.Database, "ONEX.WORKORDER", null, null);

        // Start runs last, once the columns, key handler and data source are all in place.
        WOSGrid.Start();
    }

    /// <summary>
    /// Returns true only for keys it handles: Return selects the current row and Escape closes the
    /// window. Every other key returns false and is left to the grid.
    /// </summary>
    public bool ProcessKey(DGrid Grid, Key Key)
    {
        bool Handled = false;

        switch(Key)
        {
            case Key.Return:
                Select();
                Handled = true;
                break;
            case Key.Escape:
                Cancel();
                Handled = true;
                break;

        }
        return Handled;
    }

    private void Select()
    {
        // Does nothing when the grid is empty. If any of the three fields is missing, the thrown
        // error is caught below, so the window stays open and Cancelled is not cleared, though
        // earlier fields may already be in RetParams.
        if (this.IsValid() && WOSGrid.HasRows())
        {
            try
            {
                FieldValue f;
                
                f = WOSGrid.GetCurrentFieldValue("ID");
                if (f.Present)
                {
                    RetParams.ID = (int)f.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                f = WOSGrid.GetCurrentFieldValue("NAME");
                if (f.Present)
                {
                    RetParams.Name = (string)f.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                f = WOSGrid.GetCurrentFieldValue("PEOPLE");
                if (f.Present)
                {
                    RetParams.People = (int)f.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                RetParams.Cancelled = false;
                Close();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, Title);
            }
        }
    }

    private void Cancel()
    {
        Close();
    }

    public void PushFocus()
    {
        WOSGrid.Focus();
    }
    
    #region Title and Button Bar functions

    private void Close_Click(object sender, MouseButtonEventArgs e)
    {
        Cancel();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Cancel();
    }

    private void Select_Click(object sender, RoutedEventArgs e)
    {
        Select();
        PushFocus();
    }

    private void New_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            WorkOrders n = new WorkOrders();
            n.Owner = this;
            n.AutoSelect = Settings.AutoSelect;
            n.ShowDialog();

            // A LastID above zero means the dialog produced an order. The grid moves to it, and
            // TrySelect may then close this window with it. Otherwise the grid is refreshed at its
            // current position.
            if (n.LastID > 0)
            {
                WOSGrid.RepositionNew(n.LastID.ToString());
                TrySelect(n.LastID);
            }
            else
            {
                WOSGrid.RepositionRefresh();
            }
        }
        catch (Exception x)
        {
            ExceptionMessage.ShowError(x, "Error");
        }

        PushFocus();
    }

    private void Properties_Click(object sender, RoutedEventArgs e)
    {
        Properties_Display();
    }

    private void Address_Click(object sender, RoutedEventArgs e)
    {
        Address_Display();
    }
    #endregion

    private void Properties_Display()
    {
        if (this.IsValid() && WOSGrid.HasRows())
        {
            try
            {
                int ID = 0;
                string Name = "";

                FieldValue f = WOSGrid.GetCurrentFieldValue("ID");
                if (f.Present)
                {
                    ID = (int)f.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }

                f = WOSGrid.GetCurrentFieldValue("NAME");
                if (f.Present)
                {
                    Name = (string)f.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                // The property set is built from the current row's ID and name before
                // ReadProperties is called.
                var p = new PropertyParams("W", ID);
                p.Name = Name;
                p.ReadProperties();
            }
            catch (Exception x)
            {
                ExceptionMessage.ShowError(x, "Error");
            }
        }
        PushFocus();
    }

    private void Address_Display()
    {
        if (this.IsValid() && WOSGrid.HasRows())
        {
            try
            {
                int People = 0;
                FieldValue f = WOSGrid.GetCurrentFieldValue("PEOPLE");
                if (f.Present)
                {
                    People = (int)f.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                // An order with a customer shows that customer's address. An order without one,
                // where PEOPLE is zero or less, opens its own short address read-only instead.
                if (People > 0)
                {
                    QuickInfo.PeopleAddress(People, this);
                }
                else
                {
                    IOParams p = new IOParams();
                    p.IsReadOnly = true;

                    f = WOSGrid.GetCurrentFieldValue("SHORTADDRESS");
                    if (f.Present)
                    {
                        p.ID = (int)f.Value;

                        new ShortAddress
                        {
                            Params = p,
                            Owner = this
                        }.ShowDialog();
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
            }
            catch (Exception x)
            {
                ExceptionMessage.ShowError(x, Title);
            }
        }
        PushFocus();
    }

    #region Filter functions

    private void ID_Changed(object sender, TextChangedEventArgs e)
    {
        if (Started)
        {
            SetFilter();
        }
    }

    /// <summary>
    /// Switching between client ID and mobile clears the search text and returns focus to the grid.
    /// </summary>
    private void Filter_Changed(object sender, SelectionChangedEventArgs e)
    {
        if (Started)
        {
            ClientID.Text = "";
            PushFocus();
        }
    }

    /// <summary>
    /// Builds the filter from every control each time, so the order of changes does not matter.
    /// Example: Location 3, text "A'B" under Client ID, Open unchecked and customer 12 give
    /// "LOCATION = 3 AND CLIENTID LIKE '%A''B%' AND ENDED IS NULL AND PEOPLE = 12".
    /// </summary>
    public void SetFilter()
    {
        if (Started)
        {
            var filter = $"LOCATION = {Location}";
            var txt = ClientID.Text.Trim();
            if (!string.IsNullOrEmpty(txt))
            {
                var field = SearchOption.SelectedIndex == 0 ? "CLIENTID" : "MOBILE";
                // Single quotes in the text are doubled so the value stays inside the SQL string
                // literal, and the % on both sides matches the text anywhere in the field.
                filter += $" AND {field} LIKE '%{txt.Replace("'", "''")}%'";
            }

            // The three-state box gives three choices: indeterminate adds no finished-state
            // condition, unchecked keeps only orders with no ENDED date, and checked keeps only
            // finished ones.
            if(Open.IsChecked.HasValue)
            {
                if (Open.IsChecked.GetValueOrDefault() == false)
                {
                    filter += " AND ENDED IS NULL";
                }
                else
                {
                    filter += " AND ENDED IS NOT NULL";
                }
            }

            // A customer ID of zero or less means no customer filter.
            if (Customer.ID > 0)
            {
                filter += $" AND PEOPLE = {Customer.ID}";
            }

            // The filter is stored under the "WO" key, and Reset then reloads the grid with it.
            WOSGrid.AddWhere("WO", filter);
            WOSGrid.Reset();
        }
    }

    #endregion

    /// <summary>
    /// Runs only when Settings.AutoSelect is on. It selects only if the current row's ID equals the
    /// given ID, which confirms that repositioning actually reached the new order before the window
    /// closes with it.
    /// </summary>
    public void TrySelect(int ID)
    {
        if (Settings.AutoSelect && this.IsValid())
        {
            if (WOSGrid.HasRows())
            {
                try
                {
                    FieldValue f = WOSGrid.GetCurrentFieldValue("ID");

                    if (f.Present && (int)f.Value == ID)
                    {
                        Select();
                    }
                }
                catch (Exception x)
                {
                    ExceptionMessage.ShowError(x, Title);
                }
            }
        }
    }

    private void Report_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid() && WOSGrid.HasRows())
        {
            try
            {
                int ID = 0;

                FieldValue f = WOSGrid.GetCurrentFieldValue("ID");
                if (f.Present)
                {
                    ID = (int)f.Value;
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
                new WoOrReport
                {
                    ID = ID,
                    Owner = this
                }.ShowDialog();
            }
            catch (Exception x)
            {
                ExceptionMessage.ShowError(x, Title);
            }
        }
        PushFocus();
    }

    /// <summary>
    /// Both this and the Open box re-filter only after loading has finished, then return focus to
    /// the grid.
    /// </summary>
    private void People_Changed(object sender, RoutedEventArgs e)
    {
        if(Started)
        {
            SetFilter();
            PushFocus();
        }
    }

    private void Open_Clicked(object sender, RoutedEventArgs e)
    {
        if (Started)
        {
            SetFilter();
            PushFocus();
        }
    }
}
