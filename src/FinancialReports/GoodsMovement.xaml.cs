/*
 * Builds a per-item stock movement report in a working report table and shows it in a grid. On
 * load, the window creates that table through GoodsMovementSQL and defines the grid columns,
 * including a quantity and amount pair for each entry in SQL.Documents, before binding the grid to
 * the table. Refresh empties the table and copies in the goods rows that match the conditions
 * built by GetFilter. GoodsMovementSQL then fills in movements and totals, and opening and closing
 * stock are set per row. Location, FilterProperties and InputXML are shared state read at refresh
 * time, and Trans_Click passes the current row's goods ID, the period and the location to the
 * ledger window.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Goods;
using Dorleno.Locations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno.FinancialReports
{
    public partial class GoodsMovement : Window
    {
        /// <summary>
        /// Created in Window_Loaded. StartGrid and GetMovementsAsync both read Documents and
        /// Movement from it, so it must be set before either runs.
        /// </summary>
        public GoodsMovementSQL SQL;
        /// <summary>
        /// Starts at the configured location. The "Select All Locations" menu sets it to 0, and the
        /// value goes unchanged into SQL.GetMovementsAsync and every GETSTOCK call.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Inner content of the last property dialog output with the Properties wrapper removed.
        /// While it is empty, GetFilter adds no property condition.
        /// </summary>
        public string FilterProperties = "";
        /// <summary>
        /// Full XML returned by the property dialog. It is passed back in on the next call, so the
        /// dialog opens with the previous selection.
        /// </summary>
        public string InputXML = "";

        public GoodsMovement()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the change-location permission the selector is hidden, and Location stays at
            // Settings.Location.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation))
            {
                ChangeLocation.Visibility = Visibility.Collapsed;
            }

            // CreateTable further down must run before StartGrid, because StartGrid binds the grid
            // to the table named in this object.
            SQL = new GoodsMovementSQL(Utility.GetReportTableName("A"));
            From.OriginalDate = Settings.StartDate;
            To.OriginalDate = Utility.GetReportDate();

            SqlConnection Connection = null;
            try
            {
                AddContextMenu();
                // The connection is used only for CreateTable. StartGrid binds the grid through
                // ConnectionString.Database instead.
                Connection = ConnectionString.GetConnection();
                SQL.CreateTable(Connection);
                StartGrid();
            }
            catch(Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // Runs whether CreateTable or StartGrid failed or not. Connection is still null
                // here if GetConnection threw before assigning it.
                ConnectionString.CloseConnection(Connection);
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
            // The title bar close and the Exit button both end here. Answering No keeps the window
            // open and returns focus to the grid.
            if(AlertBox.MessageBoxEx("Exit\n" + Title +" ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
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
            MMGrid.Focus();
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            // R carries the current location into the modal picker and the chosen ID and name back
            // out. Location changes only when the picker was not cancelled.
            ReturnValue R = new ReturnValue();
            LocationSelection SW = new LocationSelection();
            R.ID = Location;
            SW.RetParams = R;
            SW.Owner = this;
            SW.ShowDialog();

            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        /// <summary>
        /// Changes only the stored location and its label. The grid keeps its old figures until the
        /// next refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// The Tag of each item tells Menu_Click which action was chosen.
        /// </summary>
        private void AddContextMenu()
        {
            FontFamilyConverter FontConverter = new FontFamilyConverter();
            ContextMenu Menu = new ContextMenu();
            MenuItem Add = new MenuItem();

            Add.Header = "Select a Location";
            Add.FontFamily = (FontFamily)FontConverter.ConvertFromString(CommonProperties.FontFamily);
            Add.Tag = "Select";
            Add.Click += new RoutedEventHandler(Menu_Click);
            Menu.Items.Add(Add);

            Add = new MenuItem();
            Add.Header = "Select All Locations";
            Add.FontFamily = (FontFamily)FontConverter.ConvertFromString(CommonProperties.FontFamily);
            Add.Tag = "All";
            Add.Click += new RoutedEventHandler(Menu_Click);
            Menu.Items.Add(Add);

            ChangeLocation.ContextMenu = Menu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            string Opt = (string)((MenuItem)sender).Tag;

            // Any tag other than "Select" is treated as the all-locations choice.
            if (Opt == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        private void Filter_Click(object sender, MouseButtonEventArgs e)
        {
            // The filter panel sits in the same grid row as the report and overlays it while
            // visible.
            Filter.Visibility = Visibility.Visible;
        }

        private void Filter_Goods(object sender, MouseButtonEventArgs e)
        {
            PropertySystem.GetProperty P;

            try
            {
                P = new PropertySystem.GetProperty();
                PropertyParams Params = new PropertyParams("Items", InputXML);
                P.IOParams = Params;
                P.Owner = this;
                P.ShowDialog();

                // FilterProperties keeps only the inner XML. For example,
                // "<Properties><P/></Properties>" becomes "<P/>" after the replacements and the
                // trim.
                InputXML = Params.OutputXML;
                FilterProperties = Params.OutputXML;
                FilterProperties = FilterProperties.Replace("<Properties>", "");
                FilterProperties = FilterProperties.Replace("</Properties>", "");
                FilterProperties = FilterProperties.Trim();
            }
            catch (Exception Ex)
            {
                // Both values are cleared on failure, so the next refresh runs without a property
                // condition and the dialog opens empty.
                InputXML = "";
                FilterProperties = "";
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Joins the group, property and filter-panel conditions with AND over ONEX.GOODS columns,
        /// and returns an empty string when none apply. For example, group 5 with SubGroup checked
        /// and no other filters gives "(GOODSGROUP = 5 OR GOODSGROUP IN (SELECT ID FROM
        /// ONEX.GOODSGROUPCHILDREN(5)))".
        /// </summary>
        public string GetFilter()
        {
            string WhereClause = "";

            // An ID of 0 or less means no group, and then the SubGroup checkbox has no effect.
            if (Groups.ID > 0)
            {
                WhereClause = $"GOODSGROUP = {Groups.ID}";

                if (SubGroup.IsChecked.GetValueOrDefault())
                {
                    WhereClause = $"(GOODSGROUP = {Groups.ID} OR GOODSGROUP IN (SELECT ID FROM ONEX.GOODSGROUPCHILDREN({Groups.ID})))";
                }
            }

            if (!string.IsNullOrEmpty(FilterProperties))
            {
                if (!string.IsNullOrEmpty(WhereClause))
                {
                    WhereClause += " AND ";
                }

                // Single quotes are doubled so that the property XML stays one SQL string literal.
                WhereClause += $"ONEX.HAVEPROPERTIES('G', ID, '{FilterProperties.Replace("'", "''")}') = 'Y'";
            }

            // The filter panel's condition is appended as it is returned.
            string InnerCondition = Filter.GetFilter();

            if (!string.IsNullOrEmpty(InnerCondition))
            {
                if (!string.IsNullOrEmpty(WhereClause))
                {
                    WhereClause += " AND ";
                }

                WhereClause += InnerCondition;
            }

            return WhereClause;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // The task is not awaited. GetMovementsAsync itself handles errors and restores the UI
            // state.
            GetMovementsAsync();
        }

        /// <summary>
        /// Runs in order: empty the report table, insert the filtered goods, fill movements and
        /// totals, then set stock. It returns true only when every step finished.
        /// </summary>
        public async Task<bool> GetMovementsAsync()
        {
            bool Status = false;

            // The top panel is disabled during the run, so the period, location and filter cannot
            // change and Refresh cannot be clicked again.
            TopPanel.IsEnabled = false;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            SqlConnection Connection = null;

            try
            {
                // Time parts are dropped, so whole days are compared.
                DateTime FromDate = From.Date.Value.Date.GetJustDate(), ToDate = To.Date.Value.Date.GetJustDate();

                // Equal dates pass, which gives a single-day report.
                if (FromDate > ToDate)
                {
                    throw new DorlenoException("Invalid Period !");
                }

                Connection = await ConnectionString.GetConnectionAsync();
                // The table is emptied first so that no rows from the previous refresh remain. A
                // CommandTimeout of 0 means the command waits without a time limit, and the same
                // command object is reused for every later step.
                SqlCommand Command = new SqlCommand($"DELETE FROM ONEX.{SQL.Movement}", Connection);
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                // Only the identifying goods columns are copied here. Movement and stock columns
                // are filled by the later steps.
                string SQLString = $"INSERT INTO ONEX.{SQL.Movement} (GOODS, NAME, CODE, UNIT, TYPE, MAINTAX) " +
                                      "SELECT ID, NAME, CODE, UNIT, TYPE, MAINTAX FROM ONEX.GOODS";

                string WhereClause = GetFilter();
                if (!string.IsNullOrEmpty(WhereClause))
                {
                    SQLString += " WHERE " + WhereClause;
                }

                Command.CommandText = SQLString;
                await Command.ExecuteNonQueryAsync();

                await SQL.GetMovementsAsync(Connection, Location, FromDate, ToDate);

                // Every amount footer is reset to zero first, so a document type with no entry in
                // Totals shows 0 rather than the figure from the previous refresh.
                foreach (Document U in SQL.Documents)
                {
                    string ColumnName = U.DType + "A";
                    MMGrid.GetColumn(ColumnName).Footer = 0.ToString(Settings.Global.NumberFormat);
                }

                foreach (KeyValuePair<string, decimal> M in SQL.Totals)
                {
                    // Each key in Totals is used as a grid field name, and its value overwrites
                    // the zero set above.
                    MMGrid.GetColumn(M.Key).Footer = M.Value.ToString(Settings.Global.NumberFormat);
                }

                // Opening stock is taken at the day before FromDate and closing stock at ToDate.
                // For example, a FromDate on the 1st of a month gives an ODATE on the last day of
                // the previous month.
                SQLString = $"UPDATE ONEX.{SQL.Movement} " +
                              $"SET OSTOCK = ONEX.GETSTOCK (GOODS, 0, {Location}, @ODATE), " +
                              $"CSTOCK = ONEX.GETSTOCK (GOODS, 0, {Location}, @CDATE); ";

                Command.CommandText = SQLString;
                Command.Parameters.AddWithValue("@ODATE",  FromDate.AddDays(-1));
                Command.Parameters.AddWithValue("@CDATE", ToDate);
                await Command.ExecuteNonQueryAsync();
                Status = true;
            }
            catch (Exception Ex)
            {
                Status = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                // Runs on success and on failure alike, so the panel is always re-enabled and the
                // wait indicator stopped.
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                TopPanel.IsEnabled = true;
            }
            
            // Runs after the finally block on every path, so the grid rereads the table even after
            // an error and shows whatever rows the table holds at that point.
            MMGrid.Reset();
            Updated.Text = Utility.GetUpdatedTime();
			PushFocus();
			return Status;
        }

        /// <summary>
        /// Column order here is the display order. Each document type adds a pair of columns named
        /// DType followed by "Q" or "A", and GetMovementsAsync addresses the amount footers by
        /// those same names.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";

            // GoodsSort "N" makes the grid sort on name, and "C" on code.
            if (Settings.GoodsSort == "N")
            {
                Col.IsSortColumn = true;
            }

            Col.FillGrid = true;
            MMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Unit";
            Col.Footer = "";
            Col.FieldName = "UNITNAME";
            // Function holds an SQL expression computed per row, whose alias matches FieldName.
            Col.Function = "ONEX.GETUNIT(UNIT, 'U') AS UNITNAME";
            MMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Code";
            Col.Footer = "";
            Col.FieldName = "CODE";

            if (Settings.GoodsSort == "C")
            {
                Col.IsSortColumn = true;
            }

            MMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.IconBox, MMGrid);
            Col.Header = "T";
            Col.Footer = "";
            Col.ToolTip = "Goods or Service";
            Col.FieldName = "ICON";
            Col.Function = "CASE WHEN TYPE = 'G' THEN 'Goods' WHEN TYPE = 'S' THEN 'Service' ELSE 'None' END AS ICON";
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            MMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = Settings.Global.TaxSystem;
            Col.Footer = "";
            Col.FieldName = "TNAME";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            Col.Function = "ONEX.GETGOODSMAINTAX (MAINTAX) AS TNAME";
            MMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Op.Stock";
            Col.ToolTip = "Opening Stock";
            Col.Footer = "";
            Col.FieldName = "OSTOCK";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MMGrid.Columns.Add(Col);

            foreach (Document U in SQL.Documents)
            {
                Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
                Col.DataType = DGridDataType.Decimal;
                Col.Header = Document.GetColumnName(U) + "-Q";
                Col.ToolTip = U.Name + "\nQuantity";
                Col.Footer = "";
                Col.FieldName = U.DType + "Q";
                Col.FormatString = Settings.Global.QuantityFormat;
                Col.CoerceDecimal = Utility.CoerceDecimal;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                MMGrid.Columns.Add(Col);

                Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
                Col.DataType = DGridDataType.Decimal;
                Col.Header = Document.GetColumnName(U) + "-A";
                Col.ToolTip = U.Name + "\nAmount";
                Col.Footer = "";
                Col.FieldName = U.DType + "A";
                Col.FormatString = Settings.Global.NumberFormat;
                Col.CoerceDecimal = Utility.CoerceDecimal;
                Col.HorizontalContentAlignment = HorizontalAlignment.Right;
                MMGrid.Columns.Add(Col);
            }

            Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Col.DataType = DGridDataType.Decimal;
            Col.Header = "Cl.Stock";
            Col.ToolTip = "Closing Stock";
            Col.Footer = "";
            Col.FieldName = "CSTOCK";
            Col.FormatString = Settings.Global.QuantityFormat;
            Col.CoerceDecimal = Utility.CoerceDecimal;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MMGrid.Columns.Add(Col);

            // This hidden column holds the goods ID that Trans_Click reads from the current row.
            Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "GID";
            Col.Footer = "";
            Col.FieldName = "GOODS";
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MMGrid.Columns.Add(Col);

            Col = new DGridColumn(DGridColumnType.TextBox, MMGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MMGrid.Columns.Add(Col);

            // The grid is bound to the report table in ONEX and started only after every column
            // has been added.
            MMGrid.BrowseData = new SQLBrowse(MMGrid, ConnectionString.Database, "ONEX." + SQL.Movement, null, null);
            MMGrid.Start();
        }

        private void Trans_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid, nothing opens and only focus is restored.
            if(MMGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    // The ledger gets the same period and location the report uses, taken from the
                    // controls at the moment of the click.
                    Params.From = From.Date.Value.Date.GetJustDate();
                    Params.To = To.Date.Value.Date.GetJustDate();
                    Params.Location = Location;
                    Params.LocationName = LocationName.Text;
                    FieldValue Item = MMGrid.GetCurrentFieldValue("GOODS");

                    // A missing goods value raises the data read error, which the catch below
                    // shows instead of opening the ledger.
                    if(Item.Present)
                    {
                        Params.Goods = (int)Item.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    OtherReports.GoodsLedger GL = new OtherReports.GoodsLedger();
                    GL.Params = Params;
                    GL.Owner = this;
                    GL.ShowDialog();
                }
                catch(Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }

            PushFocus();
        }
    }
}
