/*
 * Lets a salesperson browse customers filtered by region, route, a date range and whether visits
 * exist, then open one customer's visits to change a visit's status and notes or to record a new
 * visit. Loading builds both grids' columns and then reads the salesperson's regions and all of
 * their routes in one pass. RegionChanged rebuilds the per-region route list from that cached set,
 * and SetFilter turns the current selections into a WHERE fragment on the customer grid. The
 * Started flag stops selection, date and check events from refiltering until loading ends and
 * while routes are being rebuilt. The customer and visit IDs picked in the overlays are kept in
 * fields that the later filters and saves reuse.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.SalesTeam
{
    /// <summary>
    /// Interaction logic for SalesCall.xaml
    /// </summary>
    public partial class SalesCall : Window
    {
        #region Variables

        public int Salesman = 0;
        /// <summary>
        /// Shown in the User text when the window loads.
        /// </summary>
        public string SalesmanName = "";
        /// <summary>
        /// Bound to RegionList, so its indexes match RegionList.SelectedIndex; the code reads
        /// Regions[SelectedIndex] to get the chosen region's ID.
        /// </summary>
        ObservableCollection<GeneralClass> Regions;
        /// <summary>
        /// Routes of the selected region only, rebuilt by RegionChanged. It always ends with an
        /// "All" entry with ID 0, and SetFilter treats that last index as meaning no route filter.
        /// </summary>
        ObservableCollection<GeneralClass> Routes;
        /// <summary>
        /// Bound to SalespersonList and refilled for the selected region by GetSalesmen; Save_Call
        /// and Leave_Click index it by the list's selection.
        /// </summary>
        ObservableCollection<GeneralClass> Salesmen;
        /// <summary>
        /// Every route of every region in the salesperson's tree, loaded once, with Parent holding
        /// the route's region ID so RegionChanged can filter it without another query.
        /// </summary>
        private List<GeneralClass> AllRoutes;
        /// <summary>
        /// Customer whose visits are open; set by SCalls_Click. NewCall_Click does nothing while it
        /// is still 0.
        /// </summary>
        private int CustomerId = 0;
        private string CustomerName = "";
        private int HId = 0;
        /// <summary>
        /// Copied from the selected visit's hidden EDITCOUNT column by Status_Click.
        /// </summary>
        private int EditCount = 0;
        /// <summary>
        /// Visit TYPE from the selected row; SetRadio shows all four status choices only when it is
        /// "C".
        /// </summary>
        private string RowType = "";
        /// <summary>
        /// Visit STATUS from the selected row; SetRadio uses it to choose which radio starts
        /// checked and which can be changed.
        /// </summary>
        private string CurrentStatus = "";
        /// <summary>
        /// Copied from the selected visit's hidden DRCOUNT column by Status_Click.
        /// </summary>
        private int DRCount = 0;

        /// <summary>
        /// False until ReadDataAsync ends. The region, route, date and sales handlers ignore events
        /// while it is false, so setting the initial selections does not run SetFilter before the
        /// lists are filled. Region_Changed also clears it for a moment while routes are rebuilt.
        /// </summary>
        private bool Started = false;

        #endregion Variables

        #region Constructors

        public SalesCall()
        {
            InitializeComponent();
            // Applies the shared window settings after InitializeComponent has created the XAML
            // controls.
            CommonProperties.SetWindowProperties(this);
        }

        #endregion Constructors

        #region Window Events

        /// <summary>
        /// Event handler, so it is async void; setup errors are shown in a message instead of being
        /// thrown.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                User.Text = SalesmanName;
                // The collections are created here and not where they are declared, so they exist
                // before any list is bound or filled below.
                Regions = [];
                Routes = [];
                Salesmen = [];
                // Only Salesmen is bound here; Regions and Routes are bound inside ReadDataAsync
                // once they hold data.
                SalespersonList.ItemsSource = Salesmen;
                AllRoutes = [];
                // Three-state check: null means no visit filter, while true or false keep
                // customers whose S_ISCALL result is "Y" or "N" for the date range.
                Sales.IsChecked = null;
                // Both grids need their columns before loading, because the finally block of
                // ReadDataAsync calls SetFilter, which resets SCLGrid.
                StartGrid();
                StartCallGrid();
                // The result is discarded because ReadDataAsync already shows its own errors.
                _ = await ReadDataAsync();
                // The overlays stay hidden after loading, so only the customer list is visible.
                CallBorder.Visibility = Visibility.Hidden;
                StatusBorder.Visibility = Visibility.Hidden;
                NewCallBorder.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PushFocus()
        {
            // Returns keyboard focus to the customer grid after a button or filter change.
            _ = SCLGrid.Focus();
        }

        private void PushCallFocus()
        {
            // Returns keyboard focus to the visit grid.
            _ = SCallGrid.Focus();
        }

        #endregion Window Events

        #region Utilities

        /// <summary>
        /// Disables the whole window and shows the wait message. Callers pair it with StopWait;
        /// ReadDataAsync calls StopWait in its finally block so the window is enabled again even
        /// when loading fails.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Defines the customer grid on ONEX.S_CUSTOMER. A column with a Function supplies an SQL
        /// expression whose alias equals its FieldName; a column without one reads the field of
        /// that name directly.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn _Column = new(DGridColumnType.TextBox, SCLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Customer",
                Footer = "",
                FieldName = "NAME",
                IsSortColumn = true,
                FillGrid = true,
            };
            SCLGrid.Columns.Add(_Column);
            // The visit flag column. Function holds the S_ISCALL expression for the dates set at
            // setup, and GetCall is also passed as FunctionDelegate; Date_Changed calls
            // ResetColumnFields so the column follows new From and To dates. GetBool checks the
            // box only for "Y".
            _Column = new DGridColumn(DGridColumnType.CheckBox, SCLGrid)
            {
                Header = "E",
                ToolTip = "Field Visits\nexist in the selected period",
                Footer = "",
                FieldName = "ISCALL",
                Function = GetCall(),
                FunctionDelegate = GetCall,
                GetBool = (b) => { return b == "Y"; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            SCLGrid.Columns.Add(_Column);
            _Column = new DGridColumn(DGridColumnType.TextBox, SCLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Route",
                Footer = "",
                FieldName = "RONAME",
                Function = "ONEX.S_GETROUTE(ROUTE) AS RONAME"
            };
            SCLGrid.Columns.Add(_Column);
            _Column = new DGridColumn(DGridColumnType.TextBox, SCLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Region",
                Footer = "",
                FieldName = "RGNAME",
                Function = "ONEX.S_GETREGION(ONEX.S_CUSTOMERREGION(ID)) AS RGNAME"
            };
            SCLGrid.Columns.Add(_Column);
            _Column = new DGridColumn(DGridColumnType.TextBox, SCLGrid)
            {
                DataType = DGridDataType.String,
                Header = "City",
                Footer = "",
                FieldName = "CNAME",
                Function = "ONEX.S_CITYNAME(ONEX.S_GETCITY ('C', ID)) AS CNAME"
            };
            SCLGrid.Columns.Add(_Column);
            _Column = new DGridColumn(DGridColumnType.TextBox, SCLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Partner",
                Footer = "",
                FieldName = "PNAME",
                Function = "ONEX.S_PARTNERNAME(PARTNER) AS PNAME"
            };
            SCLGrid.Columns.Add(_Column);
            // The last visit is formatted in SQL with the global date-time format, and a NULL
            // becomes an empty string so the column stays text.
            _Column = new DGridColumn(DGridColumnType.TextBox, SCLGrid)
            {
                DataType = DGridDataType.String,
                Header = "Last Call",
                Footer = "",
                FieldName = "LCALL",
                Function = "IIF(LASTVISIT IS NOT NULL, FORMAT(LASTVISIT, '" + Settings.Global.DateTimeFormatString + "'), '') AS LCALL"
            };
            SCLGrid.Columns.Add(_Column);
            _Column = new DGridColumn(DGridColumnType.TextBox, SCLGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "AD",
                Footer = "",
                FieldName = "ADDRESS",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SCLGrid.Columns.Add(_Column);
            // Hidden primary key; SCalls_Click reads it as the customer ID.
            _Column = new DGridColumn(DGridColumnType.TextBox, SCLGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SCLGrid.Columns.Add(_Column);
            // The browse is attached and started only after every column has been added.
            SCLGrid.BrowseData = new SQLBrowse(SCLGrid, ConnectionString.Database, "ONEX.S_CUSTOMER");
            SCLGrid.Start();
        }

        /// <summary>
        /// Loads regions and then routes with one command and one adapter, changing the CommandText
        /// and parameters between the two reads. It returns false after showing any error. The
        /// finally block always enables the window and runs the first filter.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            bool _Success = false;
            SqlConnection _Connection = null;
            try
            {
                StartWait();
                _Connection = await ConnectionString.GetConnectionAsync();

                string _SQLText = "SELECT R.ID, R.NAME FROM ONEX.S_SALESMANTREE(@SALESMAN) AS RS INNER JOIN ONEX.S_REGION AS R ON RS.REGION = R.ID WHERE RS.TYPE = 'R' AND RS.SALESMAN = @SALESMAN ORDER BY R.NAME;";
                SqlCommand _Command = new(_SQLText, _Connection)
                {
                    CommandTimeout = 0
                };
                _Command.Parameters.Clear();
                _ = _Command.Parameters.AddWithValue("@SALESMAN", Salesman);
                // The adapter keeps _Command as its select command, so the CommandText changed
                // later also changes what the second GetTable call fills.
                SqlDataAdapter _Adapter = new(_Command);
                DataTable _Table = await AsyncSQL.GetTable(_Adapter);
                foreach (DataRow _Row in _Table.Rows)
                {
                    // The casts need a non-null int ID and string NAME; a DBNull value throws, and
                    // the catch shows the error.
                    Regions.Add(new GeneralClass()
                    {
                        ID = (int)_Row["ID"],
                        Name = (string)_Row["NAME"]
                    });
                }
                RegionList.ItemsSource = Regions;
                if (Regions.Count > 0)
                {
                    // Choosing the first region here does not refilter, because Started is still
                    // false; RegionChanged runs for it explicitly below.
                    RegionList.SelectedIndex = 0;
                }
                // Routes of the same regions, read together with each route's REGION so they can
                // be split per region in memory.
                _SQLText = "SELECT O.ID, O.NAME, O.REGION FROM ONEX.S_SALESMANTREE(@SALESMAN) AS RS INNER JOIN ONEX.S_REGION AS R ON RS.REGION = R.ID INNER JOIN ONEX.S_ROUTE AS O ON O.REGION = R.ID WHERE RS.TYPE = 'R' AND RS.SALESMAN = @SALESMAN ORDER BY O.NAME;";
                // The parameter is cleared and added again with the same value because the command
                // object is reused.
                _Command.Parameters.Clear();
                _Command.CommandText = _SQLText;
                _ = _Command.Parameters.AddWithValue("@SALESMAN", Salesman);
                _Table = await AsyncSQL.GetTable(_Adapter);
                foreach (DataRow _Row in _Table.Rows)
                {
                    AllRoutes.Add(new GeneralClass()
                    {
                        Parent = (int)_Row["REGION"],
                        ID = (int)_Row["ID"],
                        Name = (string)_Row["NAME"]
                    });
                }
                // Routes is bound while it is still empty, and RegionChanged then fills it for the
                // selected region.
                RouteList.ItemsSource = Routes;
                RegionChanged();
                _Success = true;
            }
            catch (Exception ex)
            {
                _Success = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs on success and on failure: it closes the connection, enables the window,
                // sets Started so the handlers respond, and applies the filter to whatever was
                // loaded.
                ConnectionString.CloseConnection(_Connection);
                StopWait();
                Started = true;
                SetFilter();
            }
            return _Success;
        }

        /// <summary>
        /// Copies the selected region's routes from AllRoutes into Routes and appends "All".
        /// Example: region ID 7 is selected and AllRoutes holds two routes with Parent 7 and one
        /// with Parent 4; Routes gets the two, then "All", and index 2 ("All") is selected. With no
        /// region selected, only "All" is added.
        /// </summary>
        private void RegionChanged()
        {
            Routes.Clear();
            if (Regions.Count > 0 && RegionList.SelectedIndex >= 0)
            {
                foreach (GeneralClass _Class in AllRoutes)
                {
                    if (_Class.Parent == Regions[RegionList.SelectedIndex].ID)
                    {
                        Routes.Add(new GeneralClass() { ID = _Class.ID, Name = _Class.Name });
                    }
                }
            }
            // "All" must stay last, because SetFilter treats the last index as no route filter.
            Routes.Add(new GeneralClass() { ID = 0, Name = "All" });
            // Always true here because "All" was just added; selecting it makes the full region
            // the default.
            if (Routes.Count > 0)
            {
                RouteList.SelectedIndex = Routes.Count - 1;
            }
        }

        /// <summary>
        /// Builds the S_ISCALL call on the customer ID column, with From and To as date-only SQL
        /// literals. Reading Date.Value throws InvalidOperationException if either date picker is
        /// empty.
        /// </summary>
        public string GetCall()
        {
            return "ONEX.S_ISCALL(ID, '" + From.Date.Value.GetJustDateSQL() + "', '" + To.Date.Value.GetJustDateSQL() + "')";
        }

        /// <summary>
        /// Builds the customer filter from up to two parts and stores it under the key "FIL". The
        /// parts are the visit flag when Sales is not null, and then either the chosen route or,
        /// when "All" is chosen, the selected region. For example, with Sales checked and a route
        /// of ID 12 selected, it yields the S_ISCALL comparison with 'Y', then " AND ROUTE = 12".
        /// </summary>
        private void SetFilter()
        {
            string _Filter = "";
            if (Sales.IsChecked != null)
            {
                if (!string.IsNullOrEmpty(_Filter))
                {
                    _Filter += " AND ";
                }
                // This is the first part added, so it sets the filter directly; 'Y' or 'N' comes
                // from the check state.
                _Filter = "ONEX.S_ISCALL(ID, '" + From.Date.Value.GetJustDateSQL() + "', '" + To.Date.Value.GetJustDateSQL() + "') = '" + (Sales.IsChecked.Value ? "Y" : "N") + "'";
            }
            // Any index before the last is a real route; the last one is "All" and falls through
            // to the region test.
            if (Routes.Count > 0 && RouteList.SelectedIndex < Routes.Count - 1)
            {
                if (!string.IsNullOrEmpty(_Filter))
                {
                    _Filter += " AND ";
                }
                _Filter += "ROUTE = " + Routes[RouteList.SelectedIndex].ID.ToString();
            }
            else if (Regions.Count > 0 && RegionList.SelectedIndex >= 0)
            {
                if (!string.IsNullOrEmpty(_Filter))
                {
                    _Filter += " AND ";
                }
                // With "All" chosen, customers are limited to the selected region through
                // S_CUSTOMERINREGION, passing the region ID.
                _Filter += "ONEX.S_CUSTOMERINREGION (ID, " + Regions[RegionList.SelectedIndex].ID.ToString() + ") = 'Y'";
            }
            // If no part applies, the "FIL" condition is removed instead of being stored empty.
            if (string.IsNullOrEmpty(_Filter))
            {
                SCLGrid.RemoveWhere("FIL", true);
            }
            else
            {
                SCLGrid.AddWhere("FIL", _Filter);
            }
            // Reloads the grid with the new conditions.
            SCLGrid.Reset();
            PushFocus();
        }

        private void Region_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Started is cleared while Routes is cleared and refilled, so the Route_Changed
                // events raised by that rebuild skip SetFilter; one SetFilter then runs after the
                // rebuild.
                Started = false;
                RegionChanged();
                Started = true;
                SetFilter();
            }
        }

        private void Route_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                // A From date later than To moves To up to From, so the range never runs
                // backwards. For example, From on the 10th and To on the 5th both become the 10th.
                if (From.Date.Value > To.Date.Value)
                {
                    To.Date = From.Date;
                }
                // The visit flag column's expression holds the dates, so the column fields are
                // rebuilt before the filter is reapplied.
                SCLGrid.ResetColumnFields();
                SetFilter();
            }
        }

        private void Sales_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
            }
        }

        /// <summary>
        /// Sets the four status radios for a visit. D starts checked and every radio starts
        /// disabled. For type "C", all four are shown and the status decides which are enabled: D
        /// enables D, C and L; C enables all four; A enables C, A and L; L enables D and L. An
        /// unknown status leaves them all disabled with D checked. For any other type, C and A are
        /// collapsed, D and L are enabled, and L is checked only for status "L".
        /// </summary>
        private void SetRadio(string Type, string Status)
        {
            DRadio.IsChecked = true;
            DRadio.IsEnabled = false;
            CRadio.IsEnabled = false;
            ARadio.IsEnabled = false;
            LRadio.IsEnabled = false;
            if (Type == "C")
            {
                CRadio.Visibility = Visibility.Visible;
                ARadio.Visibility = Visibility.Visible;
                if (Status == "D")
                {
                    DRadio.IsEnabled = true;
                    CRadio.IsEnabled = true;
                    LRadio.IsEnabled = true;
                    DRadio.IsChecked = true;
                }
                else if (Status == "C")
                {
                    DRadio.IsEnabled = true;
                    CRadio.IsEnabled = true;
                    ARadio.IsEnabled = true;
                    LRadio.IsEnabled = true;
                    CRadio.IsChecked = true;
                }
                else if (Status == "A")
                {
                    CRadio.IsEnabled = true;
                    ARadio.IsEnabled = true;
                    LRadio.IsEnabled = true;
                    ARadio.IsChecked = true;
                }
                else if (Status == "L")
                {
                    DRadio.IsEnabled = true;
                    LRadio.IsEnabled = true;
                    LRadio.IsChecked = true;
                }
            }
            else
            {
                CRadio.Visibility = Visibility.Collapsed;
                ARadio.Visibility = Visibility.Collapsed;
                DRadio.IsEnabled = true;
                LRadio.IsEnabled = true;
                if (Status == "D")
                {
                    DRadio.IsChecked = true;
                }
                else if (Status == "L")
                {
                    LRadio.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Defines the visit grid on ONEX.S_HEADER. The hidden TYPE, STATUS, NOTES, EDITCOUNT and
        /// DRCOUNT columns carry values that Status_Click and GridAfterPaint read from the current
        /// row. HSORT is the hidden sort column, and ID is the key that RepositionNew moves to.
        /// </summary>
        public void StartCallGrid()
        {
            DGridColumn _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER"
            };
            SCallGrid.Columns.Add(_Column);
            // TYPE "C" is shown as "Sales" and any other value as "Other"; Save_Call writes "C" or
            // "O".
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                Footer = "",
                FieldName = "CTYPE",
                Function = "IIF(TYPE = 'C', 'Sales', 'Other') AS CTYPE"
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new DGridColumn(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "Salesperson",
                Footer = "",
                FieldName = "SNAME",
                FillGrid = true,
                Function = "ONEX.S_GETSALESMAN(SALESMAN) AS SNAME"
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.CheckBox, SCallGrid)
            {
                Header = "P",
                ToolTip = "Field Visit over the Phone",
                Footer = "",
                FieldName = "PHONE",
                GetBool = (b) => { return b == "Y"; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            SCallGrid.Columns.Add(_Column);
            // A visit counts as done when CHECKIN is set; the execution time column below uses the
            // same test.
            _Column = new(DGridColumnType.CheckBox, SCallGrid)
            {
                Header = "D",
                ToolTip = "Field Visit Done",
                Footer = "",
                FieldName = "CALLED",
                Function = "IIF(CHECKIN IS NOT NULL, 'Y', 'N') AS CALLED",
                GetBool = (b) => { return b == "Y"; },
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "Date and Time",
                ToolTip = "Date and Time of Execution",
                Footer = "",
                FieldName = "CDT",
                Function = "IIF(CHECKIN IS NOT NULL, FORMAT(CHECKIN, '" + Settings.Global.DateTimeFormatString + "'), '') AS CDT"
            };
            SCallGrid.Columns.Add(_Column);
            // The order amount is formatted with the global number format and passed through
            // Utility.CoerceDecimal.
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                ToolTip = "Order Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                CoerceDecimal = Utility.CoerceDecimal,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "Status",
                ToolTip = "Status of the Field Visit",
                Footer = "",
                FieldName = "STS",
                Function = "ONEX.S_STATUS(STATUS) AS STS"
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "Y",
                Footer = "",
                FieldName = "TYPE",
                Hidden = true
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "S",
                Footer = "",
                FieldName = "STATUS",
                Hidden = true
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "N",
                Footer = "",
                FieldName = "NOTES",
                Hidden = true
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "E",
                Footer = "",
                FieldName = "EDITCOUNT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "DR",
                Footer = "",
                FieldName = "DRCOUNT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "HSORT",
                IsSortColumn = true,
                Hidden = true
            };
            SCallGrid.Columns.Add(_Column);
            _Column = new(DGridColumnType.TextBox, SCallGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            SCallGrid.Columns.Add(_Column);
            SCallGrid.BrowseData = new SQLBrowse(SCallGrid, ConnectionString.Database, "ONEX.S_HEADER");
            // After each paint, GridAfterPaint shows the current row's notes.
            SCallGrid.AfterPaintAction = GridAfterPaint;
            SCallGrid.Start();
        }

        /// <summary>
        /// Clears TMessage first, so an empty grid shows no notes. When the current row has no
        /// NOTES value it throws DataReadError, which is caught here and shown after
        /// this.Invalidate runs.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            TMessage.Text = "";
            if (SCallGrid.HasRows())
            {
                try
                {
                    FieldValue _Value = SCallGrid.GetCurrentFieldValue("NOTES");
                    if (_Value.Present)
                    {
                        TMessage.Text = (string)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
        }

        /// <summary>
        /// Opens the visit overlay for the current customer. ID and NAME must both be present, or
        /// DataReadError is shown and the overlay stays closed. The customer date range is copied
        /// into CFrom and CTo before the first visit filter is applied.
        /// </summary>
        private void SCalls_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && SCLGrid.HasRows())
            {
                try
                {
                    FieldValue _Value = SCLGrid.GetCurrentFieldValue("ID");
                    if (_Value.Present)
                    {
                        CustomerId = (int)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    _Value = SCLGrid.GetCurrentFieldValue("NAME");
                    if (_Value.Present)
                    {
                        CustomerName = (string)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    CName.Text = CustomerName;
                    // The customer panel stays disabled under the overlay until ReturnToMain
                    // enables it again.
                    MainPanel.IsEnabled = false;
                    CFrom.Date = From.Date;
                    CTo.Date = To.Date;
                    CallBorder.Visibility = Visibility.Visible;
                    CallFilter();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Replaces the visit grid's "FIL" condition with the customer and an inclusive date range.
        /// For example, customer 42 gives "CUSTOMER = 42 AND DATE &gt;= 'from' AND DATE &lt;= 'to'"
        /// with both dates as date-only SQL literals.
        /// </summary>
        private void CallFilter()
        {
            string _Filter = "CUSTOMER = " + CustomerId.ToString() + " AND DATE >= '" + CFrom.Date.Value.GetJustDateSQL() + "' AND DATE <= '" + CTo.Date.Value.GetJustDateSQL() + "'";
            SCallGrid.AddWhere("FIL", _Filter);
            SCallGrid.Reset();
            PushCallFocus();
        }

        /// <summary>
        /// Closes the visit overlay and gives the customer panel back its input and focus.
        /// </summary>
        private void ReturnToMain()
        {
            CallBorder.Visibility = Visibility.Hidden;
            MainPanel.IsEnabled = true;
            PushFocus();
        }

        private void Call_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Hides the remarks panel and shows the button that reopens it; M_Show does the reverse.
        /// </summary>
        private void M_Down(object sender, MouseButtonEventArgs e)
        {
            RemarksBorder.Visibility = Visibility.Hidden;
            RButton.Visibility = Visibility.Visible;
        }

        private void M_Show(object sender, RoutedEventArgs e)
        {
            RemarksBorder.Visibility = Visibility.Visible;
            RButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the status panel for the current visit. It reads eight fields from the row in
        /// order, and any missing one throws DataReadError before the panel opens. The header text
        /// gets customer, date and number, for example "Customer : name", then a new line with
        /// "Date : d   Number : n". SetRadio runs last so the radios match the row's type and
        /// status.
        /// </summary>
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && SCallGrid.HasRows())
            {
                try
                {
                    FieldValue _Value = SCallGrid.GetCurrentFieldValue("ID");
                    if (_Value.Present)
                    {
                        HId = (int)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    DANDN.Text = "Customer : " + CustomerName;
                    _Value = SCallGrid.GetCurrentFieldValue("DATE");
                    if (_Value.Present)
                    {
                        DANDN.Text += "\nDate : " + ((DateTime)_Value.Value).ToString(Settings.Global.DateFormatString);
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    _Value = SCallGrid.GetCurrentFieldValue("NUMBER");
                    if (_Value.Present)
                    {
                        DANDN.Text += "   Number : " + (string)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    _Value = SCallGrid.GetCurrentFieldValue("DRCOUNT");
                    if (_Value.Present)
                    {
                        DRCount = (int)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    _Value = SCallGrid.GetCurrentFieldValue("EDITCOUNT");
                    if (_Value.Present)
                    {
                        EditCount = (int)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    _Value = SCallGrid.GetCurrentFieldValue("STATUS");
                    if (_Value.Present)
                    {
                        CurrentStatus = (string)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    _Value = SCallGrid.GetCurrentFieldValue("TYPE");
                    if (_Value.Present)
                    {
                        RowType = (string)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    _Value = SCallGrid.GetCurrentFieldValue("NOTES");
                    if (_Value.Present)
                    {
                        Remarks.Text = (string)_Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // The visit overlay is disabled under the status panel; ReturnToCalls enables
                    // it again.
                    CallBorder.IsEnabled = false;
                    StatusBorder.Visibility = Visibility.Visible;
                    SetRadio(RowType, CurrentStatus);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushCallFocus();
        }

        /// <summary>
        /// Shared by the status panel and the new-visit panel, so it hides both and enables the
        /// visit overlay again.
        /// </summary>
        private void ReturnToCalls()
        {
            NewCallBorder.Visibility = Visibility.Hidden;
            StatusBorder.Visibility = Visibility.Hidden;
            CallBorder.IsEnabled = true;
            PushCallFocus();
        }

        private void Status_Exit(object sender, RoutedEventArgs e)
        {
            ReturnToCalls();
        }

        /// <summary>
        /// Saves the chosen status and notes for HId after a Yes answer. The work runs on the UI
        /// thread with SWait shown and the panel disabled. On success the grid refreshes in place
        /// and the panel closes; on failure the error is shown and the panel stays open with its
        /// edits.
        /// </summary>
        private void Save_Status(object sender, RoutedEventArgs e)
        {
            bool _Success = false;
            if (AlertBox.MessageBoxEx("Save Status.\nAre you sure you want to continue saving ?",
                "Save Status", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SqlConnection _Connection = null;
                try
                {
                    SWait.StartWait();
                    StatusBorder.IsEnabled = false;
                    // The radios are checked in D, C, A order, and L is the fallback when none of
                    // those three is checked.
                    string _Status = (bool)DRadio.IsChecked ? "D" : (bool)CRadio.IsChecked ? "C" : (bool)ARadio.IsChecked ? "A" : "L";
                    _Connection = ConnectionString.GetConnection();
                    SqlCommand _Command = new("EXEC ONEX.S_UPDATESTATUS @OPERATOR, @SESSION, @SOURCE, @ID, @SALESMAN, @STATUS, @NOTES;", _Connection)
                    {
                        CommandTimeout = 0
                    };
                    _ = _Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    _ = _Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // Source "D" is sent for every save from this window.
                    _ = _Command.Parameters.AddWithValue("@SOURCE", "D");
                    _ = _Command.Parameters.AddWithValue("@ID", HId);
                    _ = _Command.Parameters.AddWithValue("@SALESMAN", Salesman);
                    _ = _Command.Parameters.AddWithValue("@STATUS", _Status);
                    // Notes go through GetValidatedSQLText and are trimmed before they are stored.
                    _ = _Command.Parameters.AddWithValue("@NOTES", Remarks.Text.GetValidatedSQLText().Trim());
                    _ = _Command.ExecuteNonQuery();
                    _Success = true;
                }
                catch (Exception ex)
                {
                    _Success = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(_Connection);
                    SWait.StopWait();
                    StatusBorder.IsEnabled = true;
                }
                if (_Success)
                {
                    SCallGrid.RepositionRefresh();
                    ReturnToCalls();
                }
            }
        }

        /// <summary>
        /// Fills Salesmen for the selected region and selects the first one. With no region
        /// selected it throws before the try, so NewCall_Click's catch shows that message. An empty
        /// result throws inside the try; the error is shown and the method returns false.
        /// </summary>
        private bool GetSalesmen()
        {
            bool _Success = false;
            // Cleared first, so the list never keeps the previous region's salespeople after a
            // failure.
            Salesmen.Clear();
            if (Regions.Count > 0 && RegionList.SelectedIndex >= 0)
            {
                SqlConnection _Connection = null;
                try
                {
                    string _SQLText = "SELECT S.ID, S.NAME FROM ONEX.S_REGIONSALESMAN AS RS INNER JOIN ONEX.S_SALESMAN AS S ON RS.SALESMAN = S.ID WHERE RS.REGION = @REGION ORDER BY S.NAME; ";
                    _Connection = ConnectionString.GetConnection();
                    SqlCommand _Command = new(_SQLText, _Connection);
                    _ = _Command.Parameters.AddWithValue("@REGION", Regions[RegionList.SelectedIndex].ID);
                    SqlDataAdapter _Adapter = new(_Command);
                    DataSet _Ds = new();
                    _ = _Adapter.Fill(_Ds, "T");
                    foreach (DataRow _Row in _Ds.Tables["T"].Rows)
                    {
                        Salesmen.Add(new GeneralClass()
                        {
                            ID = (int)_Row["ID"],
                            Name = (string)_Row["NAME"]
                        });
                    }
                    if (Salesmen.Count > 0)
                    {
                        SalespersonList.SelectedIndex = 0;
                        _Success = true;
                    }
                    else
                    {
                        throw new DorlenoException("No Salesperson\nin the region " + Regions[RegionList.SelectedIndex].Name + " !");
                    }
                }
                catch (Exception ex)
                {
                    _Success = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(_Connection);
                }
                return _Success;
            }
            else
            {
                throw new DorlenoException("Please select a Region first !");
            }
        }

        /// <summary>
        /// Opens the new-visit panel only after a customer has been opened, since CustomerId is 0
        /// until then, and only when the region has at least one salesperson.
        /// </summary>
        private void NewCall_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && CustomerId > 0)
            {
                try
                {
                    if (GetSalesmen())
                    {
                        VCName.Text = CustomerName;
                        // Index 1 is the default; Save_Call sends "O" only for index 0 and "C" for
                        // any other index.
                        TList.SelectedIndex = 1;
                        VRemarks.Text = "";
                        CallBorder.IsEnabled = false;
                        NewCallBorder.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
            }
            PushCallFocus();
        }

        private void Save_Call(object sender, RoutedEventArgs e)
        {
            bool _Success = false;
            int _Id = 0;
            if (AlertBox.MessageBoxEx("Save Field Visit.\nAre you sure you want to continue saving ?",
                "Save Field Visit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SqlConnection _Connection = null;
                try
                {
                    CWait.StartWait();
                    NewCallBorder.IsEnabled = false;
                    _Connection = ConnectionString.GetConnection();
                    SqlCommand _Command = new("EXEC ONEX.S_NEWCALL @OPERATOR, @SESSION, @SOURCE, @TYPE, @DATE, @SALESMAN, @CUSTOMER, @PREPARED, @NOTES, @NID OUTPUT; ", _Connection)
                    {
                        CommandTimeout = 0
                    };
                    _ = _Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    _ = _Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    _ = _Command.Parameters.AddWithValue("@SOURCE", "D");
                    // Index 0 of the type list means "O"; any other index means "C".
                    _ = _Command.Parameters.AddWithValue("@TYPE", TList.SelectedIndex == 0 ? "O" : "C");
                    _ = _Command.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDateSQL());
                    // The chosen salesperson owns the visit, while @PREPARED records the window's
                    // own Salesman.
                    _ = _Command.Parameters.AddWithValue("@SALESMAN", Salesmen[SalespersonList.SelectedIndex].ID);
                    _ = _Command.Parameters.AddWithValue("@CUSTOMER", CustomerId);
                    _ = _Command.Parameters.AddWithValue("@PREPARED", Salesman);
                    _ = _Command.Parameters.AddWithValue("@NOTES", VRemarks.Text.GetValidatedSQLText().Trim());
                    _ = _Command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    _Command.Parameters["@NID"].Direction = System.Data.ParameterDirection.Output;
                    _ = _Command.ExecuteNonQuery();
                    // The output value is read after ExecuteNonQuery. A DBNull value fails the int
                    // cast, and the failure is reported like any other error with _Success false.
                    _Id = (int)_Command.Parameters["@NID"].Value;
                    _Success = true;
                }
                catch (Exception ex)
                {
                    _Success = false;
                    ExceptionMessage.ShowError(ex, "");
                }
                finally
                {
                    ConnectionString.CloseConnection(_Connection);
                    CWait.StopWait();
                    NewCallBorder.IsEnabled = true;
                }
                if (_Success)
                {
                    // RepositionNew takes the new visit's ID as a string so the grid can find the
                    // new row by its key.
                    SCallGrid.RepositionNew(_Id.ToString());
                    ReturnToCalls();
                }
            }
        }

        /// <summary>
        /// Closes the new-visit panel without saving.
        /// </summary>
        private void Cancel_Call(object sender, RoutedEventArgs e)
        {
            ReturnToCalls();
        }

        #endregion Utilities

        /// <summary>
        /// Opens the OnLeave dialog modally for the selected salesperson, owned by this window.
        /// Salesmen is filled only by GetSalesmen, so nothing happens until the new-visit panel has
        /// loaded salespeople for a region.
        /// </summary>
        private void Leave_Click(object sender, RoutedEventArgs e)
        {
            if (Salesmen.Count > 0 && SalespersonList.SelectedIndex >= 0)
            {
                OnLeave _OnLeave = new()
                {
                    SId = Salesmen[SalespersonList.SelectedIndex].ID,
                    Owner = this
                };
                _ = _OnLeave.ShowDialog();
            }
        }
    }
}
