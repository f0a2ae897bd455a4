/*
 * A WPF report window lists inventory items with their opening and closing quantity and value, and
 * can narrow the list to items flagged as negative or zero-rated. On load it drops and recreates a
 * working table named by Params.ErrorList and binds the grid to that table through SQLBrowse. It
 * then fills the table in the background from the table named by Params.StockList, joined to the
 * inventory, goods, batch, unit and location tables, and can limit the rows to one location.
 * Refresh runs that fill again, and the location choice only takes effect on the next fill. The
 * stores ledger action reads the selected row back and opens a ledger window for it. Params must
 * be assigned before the window loads, because Window_Loaded reads it at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dorleno.FinancialReports
{
    public partial class InventoryValue
    {
        /// <summary>
        /// Zero means all locations: BuildErrorList adds a location filter only when this is
        /// positive. SetLocation changes it, but the grid stays as it is until the list is rebuilt.
        /// </summary>
        public int Location = 0;
        public InventoryParams Params;
        /// <summary>
        /// Keeps Negative_Checked from calling SetFilters before the grid exists. It is set even
        /// when setup in Window_Loaded fails.
        /// </summary>
        public bool Started = false;

        public InventoryValue()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AddContextMenu();
                Date.OriginalDate = Params.Date;

                // The old working table is dropped first so that the CREATE below does not fail on
                // a table of the same name that is still there.
                SqlCommand Command = new SqlCommand("IF OBJECT_ID('ONEX." + Params.ErrorList + "','U') IS NOT NULL DROP TABLE ONEX." + Params.ErrorList + "; ", Params.Connection);
                Command.ExecuteNonQuery();

                // ErrorListTable defines the columns that the grid's field names and the INSERT in
                // BuildErrorList both rely on.
                Command.CommandText = ErrorListTable();
                Command.ExecuteNonQuery();

                // The grid is set up only after the table exists, because its SQLBrowse source
                // reads from that table.
                StartGrid();
            }
            catch (Exception ex)
            {
                // Errors are shown but do not stop the method: Started is still set and the fill
                // below still runs.
                ExceptionMessage.ShowError(ex, Title);
            }

            Started = true;
            // Fire-and-forget. The returned flag is discarded, and BuildStockListAsync catches and
            // shows its own errors.
            _ = BuildStockListAsync();
        }

        private void Change_Location(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GetLocation();
        }

        /// <summary>
        /// Opens the location picker as a modal dialog with the current Location passed in through
        /// R.ID. On cancel the location is left unchanged.
        /// </summary>
        private void GetLocation()
        {
            var R = new ReturnValue();
            var F = new Dorleno.Locations.LocationSelection();

            R.ID = Location;
            F.RetParams = R;
            F.Owner = this;
            F.ShowDialog();

            if (!R.Cancelled)
            {
                SetLocation(R);
            }
        }

        /// <summary>
        /// Updates only the field and the label. The rows shown change only after the next
        /// BuildStockListAsync, for example through Refresh.
        /// </summary>
        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Adds a right-click menu on ChangeLocation with two items, which Menu_Click tells apart
        /// by their Tag strings "Select" and "All".
        /// </summary>
        private void AddContextMenu()
        {
            var converter = new System.Windows.Media.FontFamilyConverter();
            var ContextMenu = new ContextMenu();
            var MenuItem = new MenuItem();

            MenuItem.Header = "Select a Location";
            MenuItem.FontFamily = (System.Windows.Media.FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "Select";
            MenuItem.Click += Menu_Click;
            ContextMenu.Items.Add(MenuItem);

            MenuItem = new MenuItem();
            MenuItem.Header = "Select All Locations";
            MenuItem.FontFamily = (System.Windows.Media.FontFamily)converter.ConvertFromString(CommonProperties.FontFamily);
            MenuItem.Tag = "All";
            MenuItem.Click += Menu_Click;
            ContextMenu.Items.Add(MenuItem);

            ChangeLocation.ContextMenu = ContextMenu;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any tag other than "Select" counts as "All". It sets ID 0, which BuildErrorList
            // reads as no location filter.
            if (((MenuItem)sender).Tag.ToString() == "Select")
            {
                GetLocation();
            }
            else
            {
                var R = new ReturnValue();
                R.ID = 0;
                R.Name = "All";
                SetLocation(R);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each column's FieldName matches a column of the working table. The hidden ID column is
        /// the primary key that StoresLedgerAsync reads to find the selected row. The quantity
        /// columns show OSTOCK and CSTOCK, the values divided by the batch conversion, not DOSTOCK
        /// and DCSTOCK.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "GOODSNAME";
            C.IsSortColumn = true;
            C.FillGrid = true;
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Batch";
            C.Footer = "";
            C.FieldName = "BATCHNAME";
            // A batch named GlobalStrings.DefaultBatch is shown as a blank cell.
            C.CoerceString = new DGridCoerceString(b => b == GlobalStrings.DefaultBatch ? "" : b);
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Location";
            C.Footer = "";
            C.FieldName = "LOCATIONNAME";
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Unit";
            C.Footer = "";
            C.FieldName = "UNITNAME";
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, InventoryValueGrid);
            C.Header = "N";
            C.ToolTip = "Quantity or Value is Negative\nin the current or previous period(s).";
            C.Footer = "";
            C.FieldName = "NEGATIVE";
            // Only "Y" shows as checked. "N", the table default, and any other value show as
            // unchecked.
            C.GetBool = new DGridGetBool(b => b == "Y" ? true : false);
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.CheckBox, InventoryValueGrid);
            C.Header = "Z";
            C.ToolTip = "Rate is Zero";
            C.Footer = "";
            C.FieldName = "ZERORATE";
            C.GetBool = new DGridGetBool(b => b == "Y" ? true : false);
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Op. Qty";
            C.ToolTip = "Opening Quantity\n" + Settings.StartDate.Value.ToString(Settings.Global.DateFormatString);
            C.Footer = "";
            C.FieldName = "OSTOCK";
            C.FormatString = Settings.Global.QuantityFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Op. Value";
            C.ToolTip = "Opening Value\n" + Settings.StartDate.Value.ToString(Settings.Global.DateFormatString);
            C.Footer = "";
            C.FieldName = "OVALUE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Cl. Qty";
            C.ToolTip = "Closing Quantity\n" + Params.Date.ToString(Settings.Global.DateFormatString);
            C.Footer = "";
            C.FieldName = "CSTOCK";
            C.FormatString = Settings.Global.QuantityFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.Decimal;
            C.Header = "Cl. Value";
            C.ToolTip = "Closing Value\n" + Params.Date.ToString(Settings.Global.DateFormatString);
            C.Footer = "";
            C.FieldName = "CVALUE";
            C.FormatString = Settings.Global.NumberFormat;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            InventoryValueGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, InventoryValueGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Right;
            InventoryValueGrid.Columns.Add(C);

            // The grid shows whatever rows the working table holds at the moment, so callers Reset
            // it after they change the table.
            InventoryValueGrid.BrowseData = new SQLBrowse(InventoryValueGrid, ConnectionString.Database, "ONEX." + Params.ErrorList, Params.Connection, null);
            InventoryValueGrid.Start();
        }

        public void PushFocus()
        {
            InventoryValueGrid.Focus();
        }

        private void Negative_Checked(object sender, RoutedEventArgs e)
        {
            if (Started == true)
            {
                SetFilters();
            }
        }

        /// <summary>
        /// With the checkbox on, one where clause under the key "NEGATIVE" keeps rows where either
        /// flag is "Y". When it is off, that same key is removed.
        /// </summary>
        public void SetFilters()
        {
            try
            {
                if (Negative.IsChecked == true)
                {
                    string Condition = "(NEGATIVE = 'Y' OR ZERORATE = 'Y')";
                    InventoryValueGrid.AddWhere("NEGATIVE", Condition);
                }
                else
                {
                    InventoryValueGrid.RemoveWhere("NEGATIVE", true);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs even if changing the filter threw, so the grid always reloads and gets the
            // focus back.
            InventoryValueGrid.Reset();
            PushFocus();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = BuildStockListAsync();
        }

        public string ErrorListTable()
        {
            // DOSTOCK and DCSTOCK hold the quantities as read from the stock list, and OSTOCK and
            // CSTOCK hold them divided by the batch conversion. The ID identity column is the
            // grid's key.
            return $"CREATE TABLE ONEX.{Params.ErrorList} (ID INT IDENTITY PRIMARY KEY CLUSTERED, INVENTORY INT DEFAULT 0, GOODSNAME VARCHAR(50) DEFAULT '', BATCHNAME VARCHAR(30) DEFAULT '', UNITNAME VARCHAR(20) DEFAULT '', LOCATIONNAME VARCHAR(100) DEFAULT '', NEGATIVE CHAR(1) DEFAULT 'N', ZERORATE CHAR(1) DEFAULT 'N', DOSTOCK DECIMAL(18,4) DEFAULT 0, OSTOCK DECIMAL(18,4) DEFAULT 0, OVALUE DECIMAL(18,4) DEFAULT 0, DCSTOCK DECIMAL(18,4) DEFAULT 0, CSTOCK DECIMAL(18,4) DEFAULT 0, CVALUE DECIMAL(18,4) DEFAULT 0)";
        }

        public string BuildErrorList()
        {
            // Source stock columns shift into different target names: S.OSTOCK goes into DOSTOCK,
            // and its converted value goes into OSTOCK. For example, with stock 120 and conversion
            // 12, DOSTOCK gets 120 and OSTOCK gets 10; with conversion 0, both get 120. Inner
            // joins drop stock rows that have no matching inventory, goods, batch, unit or
            // location row.
            var SQLText = $"INSERT INTO ONEX.{Params.ErrorList} (INVENTORY, GOODSNAME, BATCHNAME, UNITNAME, LOCATIONNAME, NEGATIVE, ZERORATE, DOSTOCK, OSTOCK, OVALUE, DCSTOCK, CSTOCK, CVALUE) " +
                          $"SELECT S.INVENTORY, G.NAME, B.NAME, U.UNIT, L.NAME, S.NEGATIVE, S.ZERORATE, S.OSTOCK, CASE WHEN B.CONVERSION != 0 THEN S.OSTOCK / B.CONVERSION ELSE S.OSTOCK END, S.OVALUE, S.CSTOCK, CASE WHEN B.CONVERSION != 0 THEN S.CSTOCK / B.CONVERSION ELSE S.CSTOCK END, S.CVALUE FROM ONEX.{Params.StockList} AS S INNER JOIN ONEX.INVENTORY AS I ON S.INVENTORY = I.ID INNER JOIN " +
                          "ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID INNER JOIN ONEX.LOCATION AS L ON I.LOCATION = L.ID";
            // Location is an int, so it goes into the text directly as a number.
            if (Location > 0)
            {
                SQLText += $" WHERE I.LOCATION = {Location}";
            }

            SQLText += ";";
            return SQLText;
        }

        /// <summary>
        /// Disables both panels and shows the wait message while it empties the working table and
        /// refills it. It returns true only if both statements succeed. The finally block always
        /// restores the UI and resets the grid, so a failed insert after a successful delete leaves
        /// an empty list.
        /// </summary>
        public async Task<bool> BuildStockListAsync()
        {
            bool Done = false;
            Top_Panel.IsEnabled = false;
            Bottom_Panel.IsEnabled = false;
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();

            try
            {
                // DELETE keeps the table the grid is bound to. In SQL Server it does not reset the
                // identity, so row IDs keep growing across refreshes.
                var SQLText = $"DELETE FROM  ONEX.{Params.ErrorList};";
                SqlCommand Command = new SqlCommand(SQLText, Params.Connection);
                // A timeout of 0 lets the commands run without a time limit, which matters for
                // large stock lists.
                Command.CommandTimeout = 0;
                await Command.ExecuteNonQueryAsync();

                Command.CommandText = BuildErrorList();
                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                Wait.StopWait();
                Message.Visibility = Visibility.Hidden;
                Top_Panel.IsEnabled = true;
                Bottom_Panel.IsEnabled = true;
                InventoryValueGrid.Reset();
                PushFocus();
            }

            return Done;
        }

        private void Stores_Ledger(object sender, RoutedEventArgs e)
        {
            _ = StoresLedgerAsync();
        }

        /// <summary>
        /// The local Params of type StoresLedgerParams hides the field. The working table name, the
        /// connection and the report date come from this.Params.
        /// </summary>
        private async Task<bool> StoresLedgerAsync()
        {
            bool Done = false;
            StoresLedgerParams Params = new StoresLedgerParams();

            // Without rows nothing opens and only the focus is reset.
            if (InventoryValueGrid.HasRows())
            {
                Top_Panel.IsEnabled = false;
                Bottom_Panel.IsEnabled = false;
                Message.Visibility = Visibility.Visible;
                Wait.StartWait();

                try
                {
                    int ID = 0;
                    // Reads the hidden ID of the current grid row. If no value is present, an
                    // error is raised and the catch below shows it.
                    FieldValue O = InventoryValueGrid.GetCurrentFieldValue("ID");
                    if (O.Present == true)
                    {
                        ID = (int)O.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Reads the row back by its ID and joins it to add the goods ID and code and
                    // the batch dates and conversion. It takes DOSTOCK and DCSTOCK, the quantities
                    // before conversion, for the ledger.
                    var SQLText = "SELECT I.ID AS INVENTORY, G.ID GOODS, G.NAME, G.CODE, S.UNITNAME AS UNIT, I.LOCATION, S.BATCHNAME, B.MANDATE, B.EXPDATE, " +
                                  $"B.CONVERSION, S.LOCATIONNAME, S.DOSTOCK, S.OVALUE, S.DCSTOCK, S.CVALUE, S.NEGATIVE, S.ZERORATE FROM ONEX.{this.Params.ErrorList} AS S INNER JOIN ONEX.INVENTORY AS I ON I.ID = S.INVENTORY INNER JOIN " +
                                  $"ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID WHERE S.ID = {ID};";
                    SqlDataAdapter SDA = new SqlDataAdapter(SQLText, this.Params.Connection);
                    SDA.SelectCommand.CommandTimeout = 0;

                    DataTable Ledger = await AsyncSQL.GetTable(SDA);
                    // If the row is missing, for example because the table was refilled after the
                    // selection, no window opens and no message is shown.
                    if (Ledger.Rows.Count == 1)
                    {
                        var R = Ledger.Rows[0];

                        Params.Goods = (int)R["GOODS"];
                        Params.Name = ((string)R["NAME"]).Trim();
                        Params.Code = ((string)R["CODE"]).Trim();
                        Params.Unit = ((string)R["UNIT"]).Trim();
                        Params.Location = (int)R["LOCATION"];
                        // The ledger covers the period from the global start date to this report's
                        // date.
                        Params.Begin = Settings.StartDate.Value;
                        Params.End = this.Params.Date;

                        // The ledger gets a collection that holds only the selected batch.
                        ObservableCollection<BatchInfo> Batches = new ObservableCollection<BatchInfo>();
                        BatchInfo B = new BatchInfo();
                        B.Inventory = (int)R["INVENTORY"];
                        B.Batch = (string)R["BATCHNAME"];
                        // The batch dates may be NULL. In that case ManDate and ExpDate keep their
                        // default values.
                        if (R["MANDATE"] != DBNull.Value)
                        {
                            B.ManDate = ((DateTime)R["MANDATE"]).ToString(Settings.Global.DateFormatString);
                        }

                        if (R["EXPDATE"] != DBNull.Value)
                        {
                            B.ExpDate = ((DateTime)R["EXPDATE"]).ToString(Settings.Global.DateFormatString);
                        }

                        B.Conversion = (decimal)R["CONVERSION"];
                        B.Location = (string)R["LOCATIONNAME"];
                        B.OStock = (decimal)R["DOSTOCK"];
                        B.OValue = (decimal)R["OVALUE"];
                        B.CStock = (decimal)R["DCSTOCK"];
                        B.CValue = (decimal)R["CVALUE"];
                        B.Negative = (string)R["NEGATIVE"] == "Y" ? true : false;
                        B.ZeroRate = (string)R["ZERORATE"] == "Y" ? true : false;
                        Batches.Add(B);

                        var StoresLedgerWindow = new StoresLedger();
                        StoresLedgerWindow.Params = Params;
                        StoresLedgerWindow.Batches = Batches;
                        StoresLedgerWindow.Owner = this;
                        // ShowDialog blocks inside the try, so the panels stay disabled and the
                        // wait message stays up until the ledger window closes.
                        StoresLedgerWindow.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    Wait.StopWait();
                    Message.Visibility = Visibility.Hidden;
                    Top_Panel.IsEnabled = true;
                    Bottom_Panel.IsEnabled = true;
                }
            }

            PushFocus();
            return Done;
        }
    }
}
