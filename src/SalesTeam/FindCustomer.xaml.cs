/*
 * Shows customers in a grid with their route, region, city and partner, filtered by four pickers,
 * and can display the selected customer's address. Window_Loaded builds the columns and data
 * source and runs SetFilter once. Only then does it set Started, so picker events begin to
 * refilter. Region, route and city are treated as alternatives: choosing one clears the other two,
 * and a region also passes its ID to the route and city pickers. The partner picker combines with
 * any of them. Address_Click reads the hidden address key of the current row, fetches its text
 * asynchronously and shows it with the customer name, keeping the window disabled while it waits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.SalesTeam
{
    /// <summary>
    /// Interaction logic for FindCustomer.xaml
    /// </summary>
    public partial class FindCustomer : Window
    {
        /// <summary>
        /// Stays false until the grid exists and while a handler clears other pickers. The change
        /// handlers skip all work while it is false.
        /// </summary>
        private bool Started = false;
        //-----------------------------------------------------------------------
        public FindCustomer()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        // Windows Functions
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If grid setup fails, the error is shown, but Started is still set and focus
                // still moves to the grid.
                StartGrid();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Set after StartGrid, so events raised during setup do not rebuild the filter already
            // built there.
            Started = true;
            PushFocus();
        }
        //---------------------------------------------------------------
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        //-----------------------------------------------------------------------
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //-----------------------------------------------------------------------
        private void PushFocus()
        {
            CLTGrid.Focus();
        }
        //-----------------------------------------------------------------------
        public void StartWait()
        {
            // Shows the message and wait indicator, then disables the whole window so no button or
            // picker can start another action while an address lookup is pending. StopWait must
            // follow, as Address_Click ensures in its finally block.
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }
        //-----------------------------------------------------------------------
        public void StopWait()
        {
            // Undoes StartWait, re-enabling the window and restoring the arrow cursor.
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }
        //-----------------------------------------------------------------------
        public void StartGrid()
        {
            DGridColumn Column;
            //------------------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CLTGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            CLTGrid.Columns.Add(Column);
            //------------------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CLTGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Route";
            Column.Footer = "";
            Column.FieldName = "RONAME";
            // Each computed column's alias after AS equals its FieldName; keep them in step.
            Column.Function = "ONEX.S_GETROUTE(ROUTE) AS RONAME";
            CLTGrid.Columns.Add(Column);
            //---------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CLTGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Region";
            Column.Footer = "";
            Column.FieldName = "RGNAME";
            // The customer's region is derived from its ID through ONEX.S_CUSTOMERREGION.
            // SetFilter compares this same expression with the region picker.
            Column.Function = "ONEX.S_GETREGION(ONEX.S_CUSTOMERREGION(ID)) AS RGNAME";
            CLTGrid.Columns.Add(Column);
            //------------------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CLTGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "City";
            Column.Footer = "";
            Column.FieldName = "CNAME";
            // The city name comes from ONEX.S_GETCITY ('C', ID), the same call SetFilter uses for
            // the city condition, so the shown city and the city filter agree.
            Column.Function = "ONEX.S_CITYNAME(ONEX.S_GETCITY ('C', ID)) AS CNAME";
            CLTGrid.Columns.Add(Column);
            //------------------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CLTGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Partner";
            Column.Footer = "";
            Column.FieldName = "PNAME";
            Column.Function = "ONEX.S_PARTNERNAME(PARTNER) AS PNAME";
            CLTGrid.Columns.Add(Column);
            //----------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CLTGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "AD";
            Column.Footer = "";
            // Hidden column holding the address key. Address_Click reads it by the name "ADDRESS"
            // and casts it to Int32.
            Column.FieldName = "ADDRESS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CLTGrid.Columns.Add(Column);
            //----------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, CLTGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden primary key of the customer rows, and also the argument to the region and
            // city expressions above.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CLTGrid.Columns.Add(Column);
            //---------------------------------------------------
            CLTGrid.BrowseData = new SQLBrowse(CLTGrid, ConnectionString.Database,
                "ONEX.S_CUSTOMER", null, null);
            // Start runs before SetFilter, so the first filter is applied to a grid that already
            // has its columns and data source.
            CLTGrid.Start();
            // Applies the initial filter. With no picker set, this removes the "RG" condition and
            // all customers are listed.
            SetFilter();
        }
        //-----------------------------------------------------------------------
        public void SetFilter()
        {
            // Adds a condition for each picker with a positive ID, joined with " AND " in the
            // order region, route, partner, city. For example, route 5 and partner 2 give "ROUTE =
            // 5 AND PARTNER = 2".
            string Condition = "";
            if (Region.ID > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                // Region is not a column of the customer rows, so the condition calls
                // ONEX.S_CUSTOMERREGION on each customer ID.
                Condition += "ONEX.S_CUSTOMERREGION(ID) = " + Region.ID.ToString();
            }
            if (Route.ID > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                Condition += "ROUTE = " + Route.ID.ToString();
            }
            if (Partner.ID > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                Condition += "PARTNER = " + Partner.ID.ToString();
            }
            if (City.ID > 0)
            {
                if (!string.IsNullOrEmpty(Condition))
                {
                    Condition += " AND ";
                }
                Condition += "ONEX.S_GETCITY ('C', ID) = " + City.ID.ToString();
            }
            // All four conditions share the single "RG" key. An empty condition removes it,
            // otherwise it is set, and Reset follows either way.
            if (string.IsNullOrEmpty(Condition))
            {
                CLTGrid.RemoveWhere("RG", true);
            }
            else
            {
                CLTGrid.AddWhere("RG", Condition);
            }
            CLTGrid.Reset();
            PushFocus();
        }
        //---------------------------------------------------------------
        private void Region_Changed(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                // Route and city are cleared while Started is false, so their own change events do
                // nothing. Both pickers then receive the new region ID before the filter is
                // rebuilt with the region alone.
                Started = false;
                Route.ResetData();
                City.ResetData();
                Route.Region = Region.ID;
                City.Region = Region.ID;
                Started = true;
                SetFilter();
            }
        }
        //-----------------------------------------------------------------------
        private void Route_Changed(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                // Choosing a route clears region and city, so the route combines only with a
                // partner.
                Started = false;
                Region.ResetData();
                City.ResetData();
                Started = true;
                SetFilter();
            }
        }
        //-----------------------------------------------------------------------
        private void City_Changed(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                // Choosing a city likewise clears region and route.
                Started = false;
                Region.ResetData();
                Route.ResetData();
                Started = true;
                SetFilter();
            }
        }
        //-----------------------------------------------------------------------
        private void Partner_Changed(object sender, RoutedEventArgs e)
        {
            // Partner clears nothing, so it narrows whichever of region, route or city is set.
            if (Started == true)
            {
                SetFilter();
            }
        }
        //-----------------------------------------------------------------------
        // Button Events
        //-----------------------------------------------------------------------
        private async void Address_Click(object sender, RoutedEventArgs e)
        {
            // The lookup needs a valid window and a current row; otherwise only focus is restored.
            if (this.IsValid() && CLTGrid.HasRows())
            {
                System.Int32 ADD = 0;
                string CName = "";
                try
                {
                    // StartWait comes before the first read, so the window is disabled before the
                    // await. The finally block re-enables it after success, a read error or a
                    // failed lookup alike.
                    StartWait();
                    FieldValue CNameValue = CLTGrid.GetCurrentFieldValue("NAME");
                    if (CNameValue.Present == true)
                    {
                        CName = (string)CNameValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // ADDRESS is read from the same current row as NAME, and a missing value
                    // throws DataReadError.
                    CNameValue = CLTGrid.GetCurrentFieldValue("ADDRESS");
                    if (CNameValue.Present == true)
                    {
                        ADD = (System.Int32)CNameValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // An address key of 0 or less means none is stored, so no lookup or message
                    // follows.
                    if (ADD > 0)
                    {
                        string Address = await SalesTeamSupport.GetAddressAsync(ADD);
                        // An empty or null result shows nothing. Otherwise the box shows the
                        // customer name on the first line and the address text below it.
                        if (!string.IsNullOrEmpty(Address))
                        {
                            AlertBox.MessageBoxEx(CName + "\n" + Address, "Address",
                                MessageBoxButton.OK, MessageBoxImage.Information, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    StopWait();
                }
            }
            // Runs only after the awaited lookup and StopWait have finished, because the await
            // sits inside the same method flow.
            PushFocus();
        }
        //------------------------------------------------------------------------
    }
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
}
