/*
 * Manages which salespeople visit a route on a given date. The window lists the regions of one
 * salesman, set through Salesman and SalesmanName before it is shown. The selected region filters
 * the route grid, and the current route together with the chosen date filters the visit grid. Add
 * and remove both call the ONEX.S_ROUTEVISIT procedure with a different action letter and then
 * refresh the visit grid. The Started flag keeps the change handlers from filtering until
 * ReadDataAsync has finished loading regions; its finally block then applies both filters once.
 */
using System;
using System.Data;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno.SalesTeam
{
    public partial class RouteVisits : Window
    {
        public int Salesman = 0;
        public string SalesmanName = "";

        /// <summary>
        /// Bound as RegionList's ItemsSource, so RegionList.SelectedIndex indexes straight into
        /// this collection in SetFilter and Add_Salesman.
        /// </summary>
        private ObservableCollection<GeneralClass> Regions;

        public RouteVisits()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Both grids are set up before the data load, because ReadDataAsync ends by filtering and
        /// resetting them.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                User.Text = this.SalesmanName;

                Regions = new ObservableCollection<GeneralClass>();

                StartGrid();
                StartVGrid();

                await ReadDataAsync();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
  
        private void PushFocus()
        {
            this.RCLGrid.Focus();
        }

        public void StartWait()
        {
            this.Message.Visibility = Visibility.Visible;
            this.Wait.StartWait();
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            this.Wait.StopWait();
            this.Message.Visibility = Visibility.Hidden;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Stays false during loading. Setting SelectedIndex in ReadDataAsync raises
        /// Region_Changed, and this flag makes that call do nothing until the final filters are
        /// applied.
        /// </summary>
        private bool Started = false;

        /// <summary>
        /// Loads the regions of type R linked to this salesman, ordered by name, and selects the
        /// first one if any exist.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            bool Res = false;
            SqlConnection CN = null;

            try
            {
                this.StartWait();
                CN = await ConnectionString.GetConnectionAsync();

                SqlCommand CMD = new SqlCommand("SELECT R.ID, R.NAME FROM ONEX.S_SALESMANTREE(@SALESMAN) AS RS INNER JOIN ONEX.S_REGION AS R ON RS.REGION = R.ID WHERE RS.TYPE = 'R' AND RS.SALESMAN = @SALESMAN ORDER BY R.NAME;", CN) { CommandTimeout = 0 };
                CMD.Parameters.Clear();
                CMD.Parameters.AddWithValue("@SALESMAN", this.Salesman);

                DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(CMD));

                foreach (DataRow R in Table.Rows)
                {
                    Regions.Add(new GeneralClass() { ID = (int)R["ID"], Name = (string)R["NAME"] });
                }

                RegionList.ItemsSource = Regions;
                if (Regions.Count > 0) RegionList.SelectedIndex = 0;

                RegionList.ItemsSource = Regions;
                if (Regions.Count > 0) RegionList.SelectedIndex = 0;

                Res = true;
            }
            catch (Exception Ex)
            {
                Res = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(CN);
                this.StopWait();
                // These steps run even when the load failed. With no regions, SetFilter removes
                // the route filter rather than leaving the route grid unfiltered by region.
                Started = true;
                SetFilter();
                SetVisitFilter();
            }

            return Res;
        }

        public void StartGrid()
        {
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, this.RCLGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Routes";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            RCLGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.RCLGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RCLGrid.Columns.Add(Column);

            // Each paint of the route grid calls GridAfterPaint, so the visit list follows
            // whichever route row is current.
            RCLGrid.BrowseData = new Dorleno.SQLBrowse(RCLGrid, ConnectionString.Database, "ONEX.S_ROUTE");
            RCLGrid.AfterPaintAction = GridAfterPaint;
            RCLGrid.Start();
        }

        /// <summary>
        /// Ignored until loading is finished; after that, every repaint of the route grid rebuilds
        /// the visit filter.
        /// </summary>
        public void GridAfterPaint(DGrid Grid)
        {
            if (Started)
            {
                this.SetVisitFilter();
            }
        }

        /// <summary>
        /// Builds the RT where clause for the visit grid. With no valid window or no route rows, it
        /// stays ROUTE = 0.
        /// </summary>
        private void SetVisitFilter()
        {
            string WString = "ROUTE = 0";
            
            if (this.IsValid() && this.RCLGrid.HasRows())
            {
                try
                {
                    FieldValue V = this.RCLGrid.GetCurrentFieldValue("ID");
                    if (V.Present) WString = "ROUTE = " + ((int)V.Value).ToString();
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // For a route with ID 12, the clause becomes ROUTE = 12 AND DATE = followed by
                    // the date as returned by GetJustDateSQL, in quotes.
                    WString = WString + " AND DATE = '" + this.Date.Date.Value.GetJustDateSQL() + "'";
                }
                catch (Exception Ex)
                {
                    WString = "ROUTE = 0";
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            // The filter is applied even after an error, falling back to route 0 with no date
            // clause.
            RSVGrid.AddWhere("RT", WString);
            RSVGrid.Reset();
        }

        /// <summary>
        /// For a selected region with ID 5, the route grid gets REGION = 5. The visit filter is
        /// then rebuilt because the current route may have changed.
        /// </summary>
        private void SetFilter()
        {
            if (Regions.Count > 0 && this.RegionList.SelectedIndex >= 0)
            {
                string WString = "REGION = " + (Regions[this.RegionList.SelectedIndex].ID).ToString();
                RCLGrid.AddWhere("RT", WString);
            }
            else RCLGrid.RemoveWhere("RT", true);

            RCLGrid.Reset();
            this.SetVisitFilter();
            this.PushFocus();
        }

        /// <summary>
        /// Skipped while loading, because ReadDataAsync applies the filter itself once regions are
        /// in place.
        /// </summary>
        private void Region_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started) this.SetFilter();
        }

        /// <summary>
        /// Only the visit grid depends on the date, so the route filter is left as it is.
        /// </summary>
        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            if (Started) this.SetVisitFilter();
            this.PushFocus();
        }

        //-------------------------  Route Visit Grid ------------------------

        public void StartVGrid()
        {
            // The salesperson name is not a stored column; it is computed per row by the Function
            // expression and exposed as SNAME, which Remove_Salesman reads.
            DGridColumn Column = new DGridColumn(DGridColumnType.TextBox, this.RSVGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Salespersons";
            Column.Footer = "";
            Column.FieldName = "SNAME";
            Column.FillGrid = true;
            Column.Function = "ONEX.S_GETSALESMAN(SALESMAN) AS SNAME";
            RSVGrid.Columns.Add(Column);


            Column = new DGridColumn(DGridColumnType.TextBox, this.RSVGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "S";
            Column.Footer = "";
            // The hidden VSORT column sets the visit order, and the hidden SALESMAN column
            // supplies the ID used when removing a visit.
            Column.FieldName = "VSORT";
            Column.IsSortColumn = true;
            Column.Hidden = true;
            RSVGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.RSVGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "RT";
            Column.Footer = "";
            Column.FieldName = "ROUTE";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RSVGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.RSVGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "SL";
            Column.Footer = "";
            Column.FieldName = "SALESMAN";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RSVGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, this.RSVGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            RSVGrid.Columns.Add(Column);

            RSVGrid.BrowseData = new Dorleno.SQLBrowse(RSVGrid, ConnectionString.Database, "ONEX.S_RVISIT");
            RSVGrid.Start();
        }

        /// <summary>
        /// Needs a current route and a selected region, because the region is passed to the
        /// salesperson picker and the route ID goes to the procedure.
        /// </summary>
        private void Add_Salesman(object sender, RoutedEventArgs e)
        {
            if (this.RCLGrid.HasRows() && Regions.Count > 0 && this.RegionList.SelectedIndex >= 0)
            {
                bool okay = false;
                SqlConnection CN = null;

                try
                {
                    int ID = 0;
                    string Route = "";

                    StartWait();

                    FieldValue v = RCLGrid.GetCurrentFieldValue("ID");
                    if (v.Present) ID = (int)v.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    v = RCLGrid.GetCurrentFieldValue("NAME");
                    if (v.Present) Route = (string)v.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // Ret carries the region into SMSalesmanSelection and brings back the picked
                    // salesperson's ID and Name.
                    ReturnValue Ret = new ReturnValue();
                    Ret.Region = Regions[this.RegionList.SelectedIndex].ID;

                    SMSalesmanSelection SS = new SMSalesmanSelection();
                    SS.RetParams = Ret;
                    SS.Owner = this;
                    SS.ShowDialog();

                    // Nothing is saved if the picker was cancelled, so okay stays false and the
                    // grid is not reset.
                    if (!Ret.Cancelled)
                    {
                        string Mess = "Date : " + this.Date.Date.Value.ToString(Settings.Global.DateFormatString)
                                  + "\nRoute : " + Route
                                  + "\nSalesperson : " + Ret.Name
                                  + "\n\nAre you sure you want to continue saving ?";

                        // The save goes ahead only on Yes; answering No leaves okay false.
                        MessageBoxResult YN = AlertBox.MessageBoxEx(Mess, "Add Route Visit", MessageBoxButton.YesNo, MessageBoxImage.Question, false);
                        if (YN == MessageBoxResult.Yes)
                        {
                            // The action letter A adds a visit; Remove_Salesman sends R with the
                            // same parameters.
                            string SQL = "EXEC ONEX.S_ROUTEVISIT @OPERATOR, @SESSION, @SOURCE, 'A', @DATE, @ROUTE, @SALESMAN;";

                            // The connection is opened synchronously here, unlike ReadDataAsync,
                            // and is closed in the finally block whether or not the command fails.
                            CN = ConnectionString.GetConnection();
                            SqlCommand CMD = new SqlCommand(SQL, CN) { CommandTimeout = 0 };

                            CMD.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            CMD.Parameters.AddWithValue("@SESSION", Settings.Session);
                            CMD.Parameters.AddWithValue("@SOURCE", "D");
                            CMD.Parameters.AddWithValue("@DATE", this.Date.Date.Value.GetJustDateSQL());
                            CMD.Parameters.AddWithValue("@ROUTE", ID);
                            CMD.Parameters.AddWithValue("@SALESMAN", Ret.ID);

                            CMD.ExecuteNonQuery();
                            okay = true;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    okay = false;
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(CN);
                    StopWait();
                }

                // The visit grid is refreshed only after the procedure ran without error.
                if (okay) this.RSVGrid.Reset();
            }

            this.PushFocus();
        }

        /// <summary>
        /// Needs a current row in both grids. The route comes from the route grid, and the
        /// salesperson from the current visit row.
        /// </summary>
        private void Remove_Salesman(object sender, RoutedEventArgs e)
        {
            if (this.RCLGrid.HasRows() && this.RSVGrid.HasRows())
            {
                bool Done = false;
                SqlConnection CN = null;

                try
                {
                    int ID = 0;
                    string Route = "";
                    int Salesman = 0;
                    string Name = "";

                    StartWait();

                    FieldValue v = RCLGrid.GetCurrentFieldValue("ID");
                    if (v.Present) ID = (int)v.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    v = RCLGrid.GetCurrentFieldValue("NAME");
                    if (v.Present) Route = (string)v.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // The salesperson ID comes from the hidden SALESMAN column, and the name shown
                    // in the prompt comes from the computed SNAME column.
                    v = RSVGrid.GetCurrentFieldValue("SALESMAN");
                    if (v.Present) Salesman = (int)v.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    v = RSVGrid.GetCurrentFieldValue("SNAME");
                    if (v.Present) Name = (string)v.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    string Mess = "Date : " + this.Date.Date.Value.ToString(Settings.Global.DateFormatString)
                                  + "\nRoute : " + Route
                                  + "\nSalesperson : " + Name
                                  + "\n\nAre you sure you want to continue saving ?";

                    MessageBoxResult YN = AlertBox.MessageBoxEx(Mess, "Remove Route Visit", MessageBoxButton.YesNo, MessageBoxImage.Question, false);
                    if (YN == MessageBoxResult.Yes)
                    {
                        string SQL = "EXEC ONEX.S_ROUTEVISIT @OPERATOR, @SESSION, @SOURCE, 'R', @DATE, @ROUTE, @SALESMAN;";

                        CN = ConnectionString.GetConnection();
                        SqlCommand CMD = new SqlCommand(SQL, CN) { CommandTimeout = 0 };

                        CMD.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        CMD.Parameters.AddWithValue("@SESSION", Settings.Session);
                        CMD.Parameters.AddWithValue("@SOURCE", "D");
                        CMD.Parameters.AddWithValue("@DATE", this.Date.Date.Value.GetJustDateSQL());
                        CMD.Parameters.AddWithValue("@ROUTE", ID);
                        CMD.Parameters.AddWithValue("@SALESMAN", Salesman);

                        CMD.ExecuteNonQuery();
                        Done = true;
                    }
                }
                catch (Exception Ex)
                {
                    Done = false;
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(CN);
                    StopWait();
                }

                // The visit grid is reset only when the removal procedure completed.
                if (Done) this.RSVGrid.Reset();
            }

            this.PushFocus();
        }
    }
}
