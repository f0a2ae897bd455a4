/*
 * A WPF window for reviewing the RFID tags (EPCs) recorded for a warehouse, bin or location. On
 * load it reads the location's active warehouses, then the bins of the selected warehouse, then
 * the EPCs stored for the chosen scan area. Each EPC is decoded to a GTIN and matched to a goods
 * record, so the left grid shows per-goods counts and the right grid shows the tags of the
 * selected goods row. Two overlay panels list unconfirmed EPCs and scan sessions that have not
 * stopped. Every loader clears and refills the shared lists in place, then resets the grid bound
 * to them.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZXing;
using ZXing.Common;

namespace Dorleno.RFID
{
    public partial class PhysicalEPC : Window
    {
        /// <summary>
        /// Gate for Warehouse_Changed and Bin_Changed: it stays false until ReadDataAsync has
        /// loaded everything, and it is dropped while a handler reloads. Selection changes made by
        /// the loaders themselves therefore do not start a second, overlapping load.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// Active warehouses of the current location, bound to the Warehouse selector; an item's
        /// index matches Warehouse.SelectedIndex.
        /// </summary>
        private ObservableCollection<GeneralClass> Warehouses = new ObservableCollection<GeneralClass>();
        /// <summary>
        /// Bins of the selected warehouse, bound to the Bin selector and rebuilt by GetBinsAsync.
        /// </summary>
        private ObservableCollection<GeneralClass> Bins = new ObservableCollection<GeneralClass>();
        /// <summary>
        /// Per-goods EPCClass rows (Goods, Name, GTIN, Count) shown in LeftGrid; only goods with at
        /// least one EPC appear.
        /// </summary>
        private List<object> Goods = new List<object>();
        /// <summary>
        /// Every EPC of the current scan area, tagged with its matched goods ID, or 0 when no goods
        /// matched; GridAfterPaint filters this list into EPCList.
        /// </summary>
        private ObservableCollection<EPCClass> EPCs = new ObservableCollection<EPCClass>();
        /// <summary>
        /// EPCs of the goods row selected in LeftGrid, shown in RightGrid. Like the other lists it
        /// is only cleared and refilled, never replaced, so the BrowseList built over it in
        /// StartEPCGrid keeps seeing current data.
        /// </summary>
        private List<object> EPCList = new List<object>();
        /// <summary>
        /// Unconfirmed EPCs shown in CenterGrid by the missing panel.
        /// </summary>
        private List<object> MissingList = new List<object>();
        /// <summary>
        /// GeneralClass rows of scan sessions that have not stopped, shown in ASGrid.
        /// </summary>
        private List<object> ActiveScans = new List<object>();

        public PhysicalEPC()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Builds all four grids first and loads data after. GetEPCAsync resets LeftGrid and
        /// RightGrid when it finishes, so those grids are set up before the load. The overlays are
        /// hidden only after the load. Focus goes to LeftGrid even when loading throws.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LName.Text = "Location : " + Settings.Global.LocationName;
                Warehouse.ItemsSource = Warehouses;
                Bin.ItemsSource = Bins;
                StartMissingGrid();
                StartEPCGrid();
                StartGrid();
                StartScanGrid();
                await ReadDataAsync();
                MissingBorder.Visibility = Visibility.Hidden;
                ScanBorder.Visibility = Visibility.Hidden;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
            }

            PushFocus();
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
            LeftGrid.Focus();
        }

        private void CenterPushFocus()
        {
            CenterGrid.Focus();
        }

        private void ActivePushFocus()
        {
            ASGrid.Focus();
        }

        /// <summary>
        /// Puts the window in a busy state: shows the message and wait indicator and disables the
        /// whole window, so no input can start another load. Each loader calls it and pairs it with
        /// StopWait in its finally block.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        /// <summary>
        /// Reverses StartWait. ReadDataAsync chains several loaders, each with its own Start/Stop
        /// pair, so the window briefly re-enables between steps.
        /// </summary>
        public void StopWait()
        {
            Wait.StopWait();
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Initial load chain: warehouses, then bins, then EPCs. Each step runs only if the step
        /// before it returned true. The warehouse connection is closed in the finally block before
        /// GetBinsAsync opens its own. Returns false on the first failure, and the error is shown.
        /// </summary>
        public async Task<bool> ReadDataAsync()
        {
            bool Ok = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                // Location is appended to the SQL text, so only warehouses of the current location
                // with TYPE 'W' and INUSE 'Y' are read.
                string Sql = "SELECT * FROM ONEX.WAREHOUSE" +
                             " WHERE TYPE = 'W' AND INUSE = 'Y' AND LOCATION = " + Settings.Location;
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection)
                {
                    CommandTimeout = 0
                };
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                DataTable T = await AsyncSQL.GetTable(Adapter);
                foreach (DataRow dr in T.Rows)
                {
                    Warehouses.Add(new GeneralClass()
                    {
                        ID = (int)dr["ID"],
                        Name = (string)dr["NAME"],
                    });
                }
                // Selecting the first warehouse fixes which warehouse GetBinsAsync reads next. Any
                // selection event raised here is ignored because Started is still false.
                if (Warehouses.Count > 0)
                {
                    Warehouse.SelectedIndex = 0;
                }
                Ok = true;
            }
            catch (Exception Ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // Bins and EPCs load only after the warehouse list succeeded. A failure anywhere
            // leaves Ok false.
            if (Ok)
            {
                Ok = await GetBinsAsync();
                if (Ok)
                {
                    Ok = await GetEPCAsync();
                }
            }
            // Started becomes true only when the whole chain succeeded. After a failed load the
            // warehouse and bin selectors do not trigger reloads.
            Started = Ok;
            return Ok;
        }

        /// <summary>
        /// Rebuilds Bins for the selected warehouse and selects the first bin. With no warehouse
        /// selected the list stays empty and the method still returns true. Returns false only when
        /// the query throws.
        /// </summary>
        private async Task<bool> GetBinsAsync()
        {
            bool Ok = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                // Cleared before the warehouse check, so a missing warehouse leaves the bin
                // selector empty rather than showing another warehouse's bins.
                Bins.Clear();
                if ((Warehouses.Count > 0) && (Warehouse.SelectedIndex >= 0))
                {
                    // Reads the WAREHOUSETREE table function for the selected warehouse and
                    // current location, keeping only rows of TYPE 'B'.
                    string Sql = "SELECT * FROM ONEX.WAREHOUSETREE (@ID, @LOCATION, 'W') WHERE TYPE = 'B';";
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand(Sql, Connection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@ID", Warehouses[Warehouse.SelectedIndex].ID);
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                    DataTable T = await AsyncSQL.GetTable(Adapter);
                    foreach (DataRow dr in T.Rows)
                    {
                        Bins.Add(new GeneralClass()
                        {
                            ID = (int)dr["ID"],
                            Name = (string)dr["NAME"],
                        });
                    }
                    if (Bins.Count > 0)
                    {
                        Bin.SelectedIndex = 0;
                    }
                }
                Ok = true;
            }
            catch (Exception Ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            return Ok;
        }

        /// <summary>
        /// Reloads bins and then EPCs for the newly chosen warehouse. Started is cleared during the
        /// reload so the bin selection made by GetBinsAsync does not also fire Bin_Changed's EPC
        /// load. Both steps run even if the bin load fails, and Started is restored either way.
        /// </summary>
        private async void Warehouse_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                await GetBinsAsync();
                await GetEPCAsync();
                Started = true;
            }
        }

        /// <summary>
        /// Reloads only the EPC lists, since the warehouse and its bins are unchanged. Started
        /// guards against re-entry while the load runs.
        /// </summary>
        private async void Bin_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                await GetEPCAsync();
                Started = true;
            }
        }

        /// <summary>
        /// Loads the EPCs of the current scan area and summarises them per goods. Each EPC is
        /// decoded to a GTIN-14 and matched against the goods table. Matches add to that goods
        /// row's NUMBER; the rest add to a sentinel row with ID 0. Goods with a non-zero count
        /// become LeftGrid rows, and every EPC goes into EPCs with its goods ID. Both grids are
        /// reset afterwards whether or not the load succeeded.
        /// </summary>
        private async Task<bool> GetEPCAsync()
        {
            bool Ok = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                // All three lists are cleared up front, so a failed or skipped query leaves empty
                // grids rather than stale data.
                Goods.Clear();
                EPCs.Clear();
                EPCList.Clear();
                // Scan area ID by Settings.EPCLocation: "W" uses the selected warehouse ID, "B"
                // the selected bin ID, and any other value the location ID. With W or B and
                // nothing selected, LocId stays 0.
                int LocId = Settings.Location;       /* Location */
                if (Settings.EPCLocation == "W")
                {
                    LocId = 0;
                    if ((Warehouses.Count > 0) && (Warehouse.SelectedIndex >= 0))
                    {
                        LocId = Warehouses[Warehouse.SelectedIndex].ID;
                    }
                }
                if (Settings.EPCLocation == "B")
                {
                    LocId = 0;
                    if ((Bins.Count > 0) && (Bin.SelectedIndex >= 0))
                    {
                        LocId = Bins[Bin.SelectedIndex].ID;
                    }
                }

                // With no scan area the queries are skipped: the grids end up empty and the method
                // still reports success.
                if (LocId > 0)
                {
                    string Sql = "SELECT *, ONEX.GETUSERNAME(OPERATOR) AS USERNAME FROM ONEX.EPCS" +
                                 " WHERE LOCATION = @LOCATION AND LOCTYPE = @LOCTYPE AND LOCID = @LOCID;";
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand(Sql, Connection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Command.Parameters.AddWithValue("@LOCTYPE", Settings.EPCLocation);
                    Command.Parameters.AddWithValue("@LOCID", LocId);
                    DataTable EPCTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    // The same command and connection are reused for the goods query, with the EPC
                    // parameters removed. NUMBER is EXPDAYS minus itself, so it starts at zero
                    // wherever EXPDAYS holds a value, and it serves as each row's tally. Only
                    // goods with a non-blank GTIN are read, ordered by name.
                    Sql = "SELECT ID, NAME, GTIN, (EXPDAYS - EXPDAYS) AS NUMBER FROM ONEX.GOODS WHERE LEN(LTRIM(RTRIM(GTIN))) > 0 ORDER BY NAME; ";
                    Command.CommandText = Sql;
                    Command.Parameters.Clear();
                    DataTable GoodsTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Sentinel goods row with ID 0 that collects EPCs whose GTIN is invalid or
                    // matches no goods. It is added last, so it follows the name-ordered goods.
                    DataRow NewRow = GoodsTable.NewRow();
                    NewRow["ID"] = 0;
                    NewRow["NAME"] = "(Invalid EPC-GTIN)";
                    NewRow["GTIN"] = string.Empty;
                    NewRow["NUMBER"] = 0;
                    GoodsTable.Rows.Add(NewRow);

                    /* Get EPC details */
                    foreach (DataRow dr in EPCTable.Rows)
                    {
                        int GoodsID = 0;
                        string EPC = (string)dr["EPC"];
                        
                        // GetGTIN decodes the EPC string. Only a valid result is looked up among
                        // goods, by comparing its GTIN14 with the goods GTIN text.
                        RFIDResult R = RFIDDecoder.GetGTIN(EPC);
                        if (R.IsValid)
                        {
                            foreach (DataRow gr in GoodsTable.Rows)
                            {
                                // The first goods row with an equal GTIN wins and the search
                                // stops. If two goods share a GTIN, only the first in name order
                                // is counted.
                                if ((string)gr["GTIN"] == R.GTIN14)
                                {
                                    gr["NUMBER"] = (int)gr["NUMBER"] + 1;
                                    GoodsID = (int)gr["ID"];
                                    break;
                                }
                            }
                        }
                        // Example: three EPCs, two decoding to goods A's GTIN and one invalid,
                        // leave A with NUMBER 2 and the sentinel with NUMBER 1.
                        if (GoodsID == 0)
                        {
                            NewRow["NUMBER"] = (int)NewRow["NUMBER"] + 1;
                        }
                        // Each EPC is kept with its goods ID, so GridAfterPaint can later show the
                        // tags behind each count. Unmatched EPCs carry ID 0 and appear under the
                        // sentinel row.
                        EPCs.Add(new EPCClass()
                        {
                            Goods = GoodsID,
                            EPC = EPC,
                            Date = (DateTime)dr["DATE"],
                            User = (string)dr["USERNAME"],
                        });
                    }

                    /* Put in Grid */
                    foreach (DataRow gr in GoodsTable.Rows)
                    {
                        // Goods with no EPCs, including the sentinel when every EPC matched, are
                        // left out of LeftGrid.
                        if ((int)gr["NUMBER"] > 0)
                        {
                            Goods.Add(new EPCClass()
                            {
                                Goods = (int)gr["ID"],
                                Name = (string)gr["NAME"],
                                GTIN = (string)gr["GTIN"],
                                Count = (int)gr["NUMBER"]
                            });
                        }
                    }
                }
                Ok = true;
            }
            catch (Exception Ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // The grids are reset outside the try, so they are redrawn from the cleared or
            // refilled lists even after an error.
            LeftGrid.Reset();
            RightGrid.Reset();
            PushFocus();
            return Ok;
        }

        /// <summary>
        /// Sets up LeftGrid with Name, GTIN and Count columns over Goods. GridAfterPaint is
        /// attached so that RightGrid follows the current row.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, LeftGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            LeftGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LeftGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "GTIN";
            Column.Footer = "";
            Column.FieldName = "GTIN";
            LeftGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, LeftGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Count";
            Column.Footer = "";
            Column.FieldName = "Count";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            LeftGrid.Columns.Add(Column);

            LeftGrid.BrowseData = new BrowseList(LeftGrid, Goods);
            // After each paint of LeftGrid, GridAfterPaint rebuilds EPCList for the current row,
            // which keeps RightGrid in step with selection changes.
            LeftGrid.AfterPaintAction = new DGridAfterPaintAction(GridAfterPaint);
            LeftGrid.Start();
        }

        /// <summary>
        /// Sets the caption to "EPC" plus the current goods name, and refills EPCList with the EPCs
        /// whose goods ID equals the current row's. Selecting the sentinel row (ID 0) therefore
        /// lists every unmatched EPC. With no rows only the caption is reset; RightGrid is not
        /// reset.
        /// </summary>
        public void GridAfterPaint(DGrid grid)
        {
            GoodsName.Text = "EPC";
            if (grid.HasRows())
            {
                try
                {
                    EPCList.Clear();
                    // LeftGrid rows are EPCClass objects built in GetEPCAsync, so the cast holds
                    // for data from this window.
                    EPCClass GoodsEPC = (EPCClass)grid.GetCurrentDataObject();
                    GoodsName.Text += " : " + GoodsEPC.Name;
                    // Rebuild container
                    foreach (EPCClass EPC in EPCs)
                    {
                        if (EPC.Goods == GoodsEPC.Goods)
                        {
                            EPCList.Add(EPC);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Image");
                }
                finally
                {
                    // RightGrid is reset even if building EPCList threw, so it shows whatever the
                    // list holds.
                    RightGrid.Reset();
                }
            }
        }

        /// <summary>
        /// Sets up RightGrid with EPC, formatted date/time and user columns over EPCList.
        /// </summary>
        public void StartEPCGrid()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, RightGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "EPC";
            Column.Footer = "";
            Column.FieldName = "EPC";
            RightGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RightGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date and Time";
            Column.Footer = "";
            Column.FieldName = "Date";
            Column.FormatString = Settings.Global.DateTimeFormatString;
            RightGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, RightGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "User";
            Column.Footer = "";
            Column.FieldName = "User";
            Column.FillGrid = true;
            RightGrid.Columns.Add(Column);

            RightGrid.BrowseData = new BrowseList(RightGrid, EPCList);
            RightGrid.Start();
        }

        /// <summary>
        /// Opens the missing-EPC overlay: the main grid panel is disabled so only the overlay can
        /// be used, and focus moves to CenterGrid.
        /// </summary>
        private void ShowMissing()
        {
            GridPanel.IsEnabled = false;
            MissingBorder.Visibility = Visibility.Visible;
            CenterPushFocus();
        }

        /// <summary>
        /// Hides both the missing and the active-scan overlays and re-enables the main panel, so
        /// one call closes whichever overlay is open.
        /// </summary>
        private void HideMissing()
        {
            GridPanel.IsEnabled = true;
            MissingBorder.Visibility = Visibility.Hidden;
            ScanBorder.Visibility = Visibility.Hidden;
            PushFocus();
        }

        private void MClose_Click(object sender, RoutedEventArgs e)
        {
            HideMissing();
        }

        /// <summary>
        /// Fills MissingList with the scan area's EPCs whose CONFIRMED flag is 'N', numbered from 1
        /// in read order. It resolves the scan area the same way GetEPCAsync does and also sets
        /// MCaption to the area's kind and name. When no warehouse or bin is selected, the caption
        /// stays on the location name and the list stays empty. An EPC that matches no goods keeps
        /// an empty name and the GTIN text "(Unknown)".
        /// </summary>
        private async Task<bool> GetMissingEPCAsync()
        {
            int SNO = 0;
            bool Ok = false;
            SqlConnection Connection = null;
            try
            {
                StartWait();
                MissingList.Clear();

                MCaption.Text = "Location : " + Settings.Global.LocationName;
                int LocId = Settings.Location;       /* Location */
                if (Settings.EPCLocation == "W")
                {
                    LocId = 0;
                    if ((Warehouses.Count > 0) && (Warehouse.SelectedIndex >= 0))
                    {
                        LocId = Warehouses[Warehouse.SelectedIndex].ID;
                        MCaption.Text = "Warehouse : " + Warehouses[Warehouse.SelectedIndex].Name;
                    }
                }
                if (Settings.EPCLocation == "B")
                {
                    LocId = 0;
                    if ((Bins.Count > 0) && (Bin.SelectedIndex >= 0))
                    {
                        LocId = Bins[Bin.SelectedIndex].ID;
                        MCaption.Text = "Bin : " + Bins[Bin.SelectedIndex].Name;
                    }
                }

                if (LocId > 0)
                {
                    string Sql = "SELECT *, ONEX.GETUSERNAME(OPERATOR) AS USERNAME FROM ONEX.EPCS" +
                                 " WHERE LOCATION = @LOCATION AND LOCTYPE = @LOCTYPE AND LOCID = @LOCID AND CONFIRMED = 'N';";
                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand(Sql, Connection)
                    {
                        CommandTimeout = 0
                    };
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Command.Parameters.AddWithValue("@LOCTYPE", Settings.EPCLocation);
                    Command.Parameters.AddWithValue("@LOCID", LocId);
                    DataTable EPCTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    // Unlike GetEPCAsync, no counter column or sentinel row is needed, because
                    // each EPC becomes its own row.
                    Sql = "SELECT ID, NAME, GTIN FROM ONEX.GOODS WHERE LEN(LTRIM(RTRIM(GTIN))) > 0 ORDER BY NAME; ";
                    Command.CommandText = Sql;
                    Command.Parameters.Clear();
                    DataTable GoodsTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    /* Get EPC details */
                    foreach (DataRow dr in EPCTable.Rows)
                    {
                        int GoodsID = 0;
                        string GGTIN = "(Unknown)";
                        string GName = "";
                        string EPC = (string)dr["EPC"];
                        
                        RFIDResult R = RFIDDecoder.GetGTIN(EPC);
                        if (R.IsValid)
                        {
                            foreach (DataRow gr in GoodsTable.Rows)
                            {
                                if ((string)gr["GTIN"] == R.GTIN14)
                                {
                                    GoodsID = (int)gr["ID"];
                                    GName = (string)gr["NAME"];
                                    GGTIN = (string)gr["GTIN"];
                                    break;
                                }
                            }
                        }
                        // SNO is pre-incremented, so the first row gets 1 and the numbering has no
                        // gaps.
                        MissingList.Add(new EPCClass()
                        {
                            SNO = ++SNO,
                            Goods = GoodsID,
                            Name = GName,
                            GTIN = GGTIN,
                            EPC = EPC,
                            Date = (DateTime)dr["DATE"],
                            User = (string)dr["USERNAME"],
                        });
                    }
                }
                Ok = true;
            }
            catch (Exception Ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }
            // CenterGrid is reset even after an error, so it shows the cleared list.
            CenterGrid.Reset();
            return Ok;
        }

        /// <summary>
        /// The overlay opens only after a successful load. On error the message is shown and the
        /// main view stays active.
        /// </summary>
        private async void Missing_Click(object sender, RoutedEventArgs e)
        {
            bool Ok;
            Ok = await GetMissingEPCAsync();
            if (Ok)
            {
                ShowMissing();
            }
        }

        /// <summary>
        /// Sets up CenterGrid with serial number, goods name, GTIN, EPC, date/time and user columns
        /// over MissingList.
        /// </summary>
        public void StartMissingGrid()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, CenterGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "#";
            Column.Footer = "";
            Column.FieldName = "SNO";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            CenterGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CenterGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            CenterGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CenterGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "GTIN";
            Column.Footer = "";
            Column.FieldName = "GTIN";
            CenterGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CenterGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "EPC";
            Column.Footer = "";
            Column.FieldName = "EPC";
            CenterGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CenterGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Date and Time";
            Column.Footer = "";
            Column.FieldName = "Date";
            Column.FormatString = Settings.Global.DateTimeFormatString;
            CenterGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, CenterGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "User";
            Column.Footer = "";
            Column.FieldName = "User";
            Column.FillGrid = true;
            CenterGrid.Columns.Add(Column);

            CenterGrid.BrowseData = new BrowseList(CenterGrid, MissingList);
            CenterGrid.Start();
        }

        /// <summary>
        /// Loads the current location's scan sessions whose STOPPED value is null. LOCTYPE 'W', 'B'
        /// and any other value map to the labels Warehouse, Bin and Location. The name comes from
        /// GETLOCATION for 'L' and from WAREHOUSENAME otherwise, so bins and warehouses are named
        /// by the same function.
        /// </summary>
        private async Task<bool> GetActiveAsync()
        {
            bool Ok = false;
            SqlConnection Connection = null;
            // Cleared before the try, so a failed query leaves ASGrid empty.
            ActiveScans.Clear();
            try
            {
                StartWait();
                string Sql = "SELECT ID, IIF(LOCTYPE = 'W', 'Warehouse', IIF(LOCTYPE = 'B', 'Bin', 'Location')) AS TYPE, " +
                             "LOCID, IIF(LOCTYPE = 'L', ONEX.GETLOCATION(LOCID), ONEX.WAREHOUSENAME(LOCID)) AS NAME, CONFIRM, " +
                             "ONEX.GETUSERNAME(OPERATOR) AS UNAME, STARTED " +
                             "FROM ONEX.EPCSCAN WHERE LOCATION = @LOCATION AND STOPPED IS NULL; ";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection)
                {
                    CommandTimeout = 0
                };
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                SqlDataAdapter Adapter = new SqlDataAdapter(Command);
                DataTable T = await AsyncSQL.GetTable(Adapter);
                foreach (DataRow dr in T.Rows)
                {
                    ActiveScans.Add(new GeneralClass()
                    {
                        ID = (int)dr["ID"],
                        Type = (string)dr["TYPE"],
                        ScanArea = (int)dr["LOCID"],
                        Name = (string)dr["NAME"],
                        Confirm = (string)dr["CONFIRM"],
                        User = (string)dr["UNAME"],
                        GDate = (DateTime)dr["STARTED"]
                    });
                }
                Ok = true;
            }
            catch (Exception Ex)
            {
                Ok = false;
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                // The updated-time label is refreshed in the finally block, so it changes even
                // when the query fails.
                Updated.Text = Utility.GetUpdatedTime();
            }
            ASGrid.Reset();
            return Ok;
        }

        /// <summary>
        /// Sets up ASGrid over ActiveScans with scan ID, area type, area ID, area name, confirm
        /// flag, start time and user columns.
        /// </summary>
        public void StartScanGrid()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, ASGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Id";
            Column.ToolTip = "Scan Id";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ASGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ASGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.ToolTip = "Scan Area Type";
            Column.Footer = "";
            Column.FieldName = "Type";
            ASGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ASGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "Scan Area";
            Column.ToolTip = "Scan Area Id";
            Column.Footer = "";
            Column.FieldName = "ScanArea";
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ASGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ASGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.ToolTip = "Scan Area Name";
            Column.Footer = "";
            Column.FieldName = "Name";
            Column.FillGrid = true;
            ASGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ASGrid);
            Column.Header = "C";
            Column.ToolTip = "Check EPC";
            Column.Footer = "";
            Column.FieldName = "Confirm";
            // The confirm flag is stored as text: only "Y" shows as checked, and any other value
            // shows unchecked.
            Column.GetBool = (b) => { return (b == "Y") ? true : false; };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ASGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ASGrid);
            Column.DataType = DGridDataType.DateTime;
            Column.Header = "Started";
            Column.Footer = "";
            Column.FieldName = "GDate";
            Column.FormatString = Settings.Global.DateTimeFormatString;
            ASGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ASGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "User";
            Column.Footer = "";
            Column.FieldName = "User";
            Column.FillGrid = true;
            ASGrid.Columns.Add(Column);

            ASGrid.BrowseData = new BrowseList(ASGrid, ActiveScans);
            ASGrid.Start();
        }

        /// <summary>
        /// Reloads the active scans each time the panel is opened and shows it only if that load
        /// succeeded.
        /// </summary>
        private async void Active_Click(object sender, RoutedEventArgs e)
        {
            bool Ok;
            Ok = await GetActiveAsync();
            if (Ok)
            {
                ShowActive();
            }
        }

        /// <summary>
        /// Opens the active-scan overlay the same way ShowMissing opens its own, disabling the main
        /// panel and focusing ASGrid.
        /// </summary>
        private void ShowActive()
        {
            GridPanel.IsEnabled = false;
            ScanBorder.Visibility = Visibility.Visible;
            ActivePushFocus();
        }
    }
}
