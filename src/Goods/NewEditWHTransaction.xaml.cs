/*
 * Edits, views or creates one warehouse transaction of the kind held in Params.WHTType, with its
 * header fields, a reference document and a grid of WarehouseObject lines kept in Lines. Lines get
 * goods from a barcode buffer flushed by BarcodeTimer, from the goods picker, by importing rows
 * from the reference document, or, for picking, from transactions chosen in a side panel. In that
 * panel, TList holds the listed transactions, Result holds the imported goods rows and RDTable
 * shows them. Edits to batch, expiry and MRP are marked with WarehouseObject.MarkDifference and
 * coloured by RowColor. SaveDocument sends the header and all lines to one stored procedure. The
 * Started flag silences the change handlers while values are set from code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Data.SqlClient;
using static Dorleno.Settings;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for NewEditWHTransaction.xaml
    /// </summary>
    public partial class NewEditWHTransaction : Window
    {
        /// <summary>
        /// Filled in by the opener before the window is shown; it supplies the transaction type,
        /// warehouse, OldID and GeneralClasses, and SaveDocument writes RetID, Number and Done back
        /// into it for the caller.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// One shared colour object that RowColor changes and returns for every highlighted cell,
        /// so its values are only valid until the next call.
        /// </summary>
        public DGridRowColor GridRowColor;
        public DGridRowColor PickGridRowColor;

        /// <summary>
        /// Reference document types shown in TCombo; ResetReference and GetRowsAsync index it by
        /// TCombo.SelectedIndex, so both lists must stay in step.
        /// </summary>
        private ObservableCollection<GeneralClass> TTypes = new();
        /// <summary>
        /// Source document types shown in TTCombo; GetTransAsync filters transactions by the ID at
        /// TTCombo.SelectedIndex.
        /// </summary>
        private ObservableCollection<GeneralClass> PTypes = new();

        /// <summary>
        /// Document IDs offered as reference types for a Receipt; PIds are the ones offered as
        /// picking sources.
        /// </summary>
        private List<int> Ids = new() { 4, 6, 9, 10, 13 };
        private List<int> PIds = new() { 5, 7, 8, 11, 14, 16 };
        /// <summary>
        /// Backing list of WHTGrid; every reader casts its entries to WarehouseObject. It is
        /// replaced in Window_Loaded and cleared and refilled by GetRowsAsync and SavePickAsync.
        /// </summary>
        private List<object> Lines = new();

        /// <summary>
        /// Text gathered for one barcode scan; Timer_Tick reads it and empties it.
        /// </summary>
        public string GoodsCode = "";
        public bool BarcodeStarted = false;
        public bool BarEnabled = true;
        public DispatcherTimer BarcodeTimer;

        /// <summary>
        /// The line being worked on by the goods, batch and expiry flows. GetExpiry sets it and
        /// Expiry_Click writes to it, while GridPanel stays disabled in between so no other flow
        /// can move it.
        /// </summary>
        private WarehouseObject CurrentObject;

        /// <summary>
        /// Display table for the bin stock panel; BuildTable gives it columns and BuildDisplayTable
        /// refills it from temp.
        /// </summary>
        private DataTable BinMaterial;
        /// <summary>
        /// Scratch result of the latest query, shared by GetGoodsAsync, GetItemAsync and
        /// GetTransAsync; BuildDisplayTable reads whatever query ran last.
        /// </summary>
        private DataTable temp;
        private DataTable TList;
        /// <summary>
        /// Goods rows from ImportPickRowsAsync that SavePickAsync turns into lines; Pick_Click sets
        /// it to null so a save needs a fresh import. Methods with a local named Result do not
        /// touch this field.
        /// </summary>
        private DataTable Result;
        /// <summary>
        /// Shown by PickGrid: Result converted into display units next to the quantity available in
        /// the warehouse.
        /// </summary>
        private DataTable RDTable;

        public bool IsViewMode = false;
        private int seqno = 0;
        /// <summary>
        /// False until ViewMode ends loading and while the loads below run; each change handler
        /// checks it, so values set from code do not reload or reset anything.
        /// </summary>
        private bool Started = false;

        public NewEditWHTransaction()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Builds the window in a set order: captions, combo lists, the line grid, the barcode
        /// state, the bin and picking grids, then the saved rows when OldID is above zero, and
        /// ViewMode last. Setup errors are shown but loading continues.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TopBar.Background = Settings.IsDark ? Global.ButtonBackground : new SolidColorBrush(Color.FromArgb(255, 242, 242, 242));

                // The settings list is indexed by the type's value minus 101, so a type whose
                // value is 103 reads entry 2. The suffix is "(View)" in view mode, "(New)" when
                // OldID is 0 and "(Edit)" otherwise.
                Title = Settings.WTransactions[(int)Params.WHTType - 101].Name + " (" + (IsViewMode ? "View" : (Params.OldID == 0 ? "New" : "Edit")) + ")";
                Caption.Text = Title;
                WCaption.Text = "Warehouse : " + Params.WarehouseName;
                CWCaption.Text = "Warehouse : " + Params.WarehouseName;

                BatchButton.Content = "Create " + Settings.BatchCaption;
                TCombo.ItemsSource = TTypes;
                TTCombo.ItemsSource = PTypes;

                FindButton.ToolTip = "Find an Item in the Warehouse " + Params.WarehouseName;

                BuildTable();

                // Only Receipt, PutAway and Inwards take a reference document type; for every
                // other type TTypes stays empty and TCombo and RefDocument stay as the XAML leaves
                // them.
                if (Params.WHTType == WHTTypes.Receipt || Params.WHTType == WHTTypes.PutAway || Params.WHTType == WHTTypes.Inwards)
                {
                    TCombo.IsEnabled = true;
                    RefDocument.IsEnabled = true;

                    if (Params.WHTType == WHTTypes.Receipt)
                    {
                        foreach (Document Document in Settings.Documents)
                        {
                            if (Ids.Contains(Document.ID))
                            {
                                TTypes.Add(new GeneralClass() { ID = Document.ID, Name = Document.Name });
                            }
                        }
                    }

                    // PutAway offers entries 0 and 3 of the transaction list as reference types
                    // and Inwards offers entry 4.
                    if (Params.WHTType == WHTTypes.PutAway)
                    {
                        TTypes.Add(new GeneralClass() { ID = Settings.WTransactions[0].ID, Name = Settings.WTransactions[0].Name });
                        TTypes.Add(new GeneralClass() { ID = Settings.WTransactions[3].ID, Name = Settings.WTransactions[3].Name });
                    }

                    if (Params.WHTType == WHTTypes.Inwards)
                    {
                        TTypes.Add(new GeneralClass() { ID = Settings.WTransactions[4].ID, Name = Settings.WTransactions[4].Name });
                    }
                }

                // This selection raises Document_Changed, but Started is still false here, so the
                // reference is reset only by the explicit ResetReference call further down.
                if (TTypes.Count > 0)
                {
                    TCombo.SelectedIndex = 0;
                }

                if (Params.WHTType == WHTTypes.Picking)
                {
                    foreach (Document Document in Settings.Documents)
                    {
                        if (PIds.Contains(Document.ID))
                        {
                            PTypes.Add(new GeneralClass() { ID = Document.ID, Name = Document.Name });
                        }
                    }
                }

                if (PTypes.Count > 0)
                {
                    TTCombo.SelectedIndex = 5;
                }

                WHCombo.ItemsSource = Params.GeneralClasses;
                // Only transfers in or out let the user choose the other warehouse; index 0 is set
                // now because ResetReference reads WHCombo.SelectedIndex.
                if (Params.WHTType == WHTTypes.Inwards || Params.WHTType == WHTTypes.Outwards)
                {
                    WHCombo.IsEnabled = true;
                    WHCombo.SelectedIndex = 0;
                    WHCaption.Text = Params.WHTType == WHTTypes.Inwards ? "Source Warehouse" : "Destination Warehouse";
                }

                // The grid starts with one blank line, which AddGoods fills first when a barcode
                // is read.
                Lines = new();
                WarehouseObject.AddObject(Lines);

                // RowColor colours only these three columns, and only when the matching changed
                // flag of the line is "Y".
                GridRowColor = new();
                GridRowColor.Targets.Add("NewBatchNumber");
                GridRowColor.Targets.Add("NewExpiry");
                GridRowColor.Targets.Add("NewMRP");

                WHTGrid.GetRowColor = new DGridGetRowColor(RowColor);

                PickGridRowColor = new();
                PickGridRowColor.Targets.Add("QUANTITY");

                PickGrid.GetRowColor = new DGridGetRowColor(PickRowColor);
                // ResetReference has to run after the TCombo and WHCombo selections are made,
                // because it reads both selected indexes.
                ResetReference();
                WarehouseObject.StartGrid(WHTGrid, Lines, Params.WHTType, IsViewMode);
                BarcodeSetup();
                
                // BarcodeSetup painted the reader from the initial BarEnabled value of true; the
                // stored setting replaces it here and DisplayBarcodeStatus repaints to match.
                BarEnabled = Settings.WBarcode;
                DisplayBarcodeStatus();
                StartItemGrid();

                // Each backing table is built before the grid that binds to it is started.
                BuildTLTable();
                StartSOSGrid();

                BuildRDTable();
                StartPickGrid();

                PickBorder.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }

            // Runs even after a setup error so the line grid always gets focus.
            PushFocus();

            // An OldID of 0 means a new document, so nothing is read and ViewMode follows at once.
            if (Params.OldID > 0)
            {
                // The load is awaited, so ViewMode and Started = true run only after the rows
                // and reference fields have arrived.
                await GetRowsAsync(Params.OldID, "W", true);
            }

            // ViewMode sets Started, so for a new document this is the first point at which the
            // change handlers respond.
            ViewMode();
        }

        /// <summary>
        /// Locks every input in view mode and turns Save into a hidden control with Cancel reading
        /// "OK"; outside view mode only Picking enables PickButton. Started is set true on both
        /// paths.
        /// </summary>
        private void ViewMode()
        {
            if (IsViewMode)
            {
                Date.IsEnabled = false;
                Number.IsReadOnly = true;
                WHCombo.IsEnabled = false;
                TCombo.IsEnabled = false;
                RefDocument.IsEnabled = false;
                Import.IsEnabled = false;
                Barcode.IsEnabled = false;
                Description.IsReadOnly = true;
                BatchButton.IsEnabled = false;
                ValidButton.IsEnabled = false;
                CancelButton.Content = "OK";
                SavelButton.IsEnabled = false;
                SavelButton.Visibility = Visibility.Collapsed;
            }
            else if (Params.WHTType == WHTTypes.Picking)
            {
                PickButton.IsEnabled = true;
            }

            Started = true;        }
        /// <summary>
        /// GOODSID and BINID have no grid columns; BuildDisplayTable uses them as the key when it
        /// merges rows by bin and goods.
        /// </summary>
        private void BuildTable()
        {
            BinMaterial = new DataTable();

            DataColumn dc = new DataColumn("WAREHOUSE", typeof(string));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("STORAGE", typeof(string));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("AISLE", typeof(string));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("RACK", typeof(string));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("BIN", typeof(string));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("BATCH", typeof(string));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("UNIT", typeof(string));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("QUANTITY", typeof(decimal));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("GOODSID", typeof(int));
            BinMaterial.Columns.Add(dc);

            dc = new DataColumn("BINID", typeof(int));
            BinMaterial.Columns.Add(dc);
        }

        /// <summary>
        /// The interval is Settings.BarReadDelay in milliseconds, the fifth TimeSpan argument, so a
        /// setting of 150 gives a 150 ms wait.
        /// </summary>
        public void BarcodeSetup()
        {
            BarcodeTimer = new DispatcherTimer();
            BarcodeTimer.Interval = new TimeSpan(0, 0, 0, 0, Settings.BarReadDelay);
            BarcodeTimer.Tick += new EventHandler(Timer_Tick);

            BarcodeReader.Background = BarEnabled ? Brushes.Transparent : Settings.Global.BorderBackground;
        }
        
        /// <summary>
        /// Stopping the timer first makes it fire once per scan. The buffer is emptied before the
        /// lookup so a new scan starts clean, and a code that is blank after trimming is dropped.
        /// </summary>
        private void Timer_Tick(object? sender, EventArgs e)
        {
            BarcodeTimer.Stop();
            BarcodeStarted = false;
            string code = GoodsCode.Trim();
            GoodsCode = "";
            if (!string.IsNullOrEmpty(code))
            {
                BarcodeGoods(code);
            }
        }

        private void Bar_Toggle(object sender, RoutedEventArgs e)
        {
            BarToggle();
        }

        /// <summary>
        /// Flips barcode reading, repaints the indicator and puts the grid cursor back on the start
        /// column of the lines.
        /// </summary>
        public void BarToggle()
        {
            BarEnabled = !BarEnabled;
            DisplayBarcodeStatus();
            PushFocus();
            WHTGrid.SetToColumnName(WarehouseObject.StartColumn);
            WHTGrid.RefreshGrid();
        }

        private void DisplayBarcodeStatus()
        {
            BarIndicator.IconType = BarEnabled ? IconType.Tick : IconType.Stop;
            BarcodeReader.Background = BarEnabled? Brushes.Transparent : Settings.Global.ControlBackground;
        }

        /// <summary>
        /// GetGoodsAsync is started without being awaited, so PushFocus runs at its first await;
        /// GetGoodsAsync focuses the grid again when it ends.
        /// </summary>
        public void BarcodeGoods(string code)
        {
            if (code.Length > 0)
            {
                GetGoodsAsync(code, 0);
            }

            PushFocus();
        }

        /// <summary>
        /// Opens the goods picker with the key that opened it. When a goods is chosen it is looked
        /// up by ID with an empty code, so AddGoods overwrites the current grid line instead of the
        /// first empty one. The local Params hides the field of the same name.
        /// </summary>
        public void GetGoods(Key key = Key.None)
        {
            ReturnValue RetParm = new();
            RetParm.Filter = "";
            RetParm.Key = key;

            FastGoods Params = new FastGoods();
            Params.RetParams = RetParm;
            Params.Owner = this;
            Params.ShowDialog();

            if (!RetParm.Cancelled)
            {
                GetGoodsAsync("", RetParm.ID);
            }
        }

        /// <summary>
        /// Returns the shared colour object in white on orange-red for a changed batch, expiry or
        /// MRP cell, and null for any other cell so the grid keeps its normal colours.
        /// </summary>
        public DGridRowColor RowColor(object o, DGridColumn column)
        {
            WarehouseObject w = (WarehouseObject)o;
            GridRowColor.IsItalic = false;
            
            if (column.FieldName == "NewBatchNumber" && w.BatchNumberChanged == "Y")
            {
                GridRowColor.Background = Brushes.OrangeRed;
                GridRowColor.Foreground = Brushes.White;
                return GridRowColor;
            }

            if (column.FieldName == "NewExpiry" && w.EXPChanged == "Y")
            {
                GridRowColor.Background = Brushes.OrangeRed;
                GridRowColor.Foreground = Brushes.White;
                return GridRowColor;
            }

            if (column.FieldName == "NewMRP" && w.MRPChanged == "Y")
            {
                GridRowColor.Background = Brushes.OrangeRed;
                GridRowColor.Foreground = Brushes.White;
                return GridRowColor;
            }

            return null;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PushFocus()
        {
            WHTGrid.Focus();
        }

        /// <summary>
        /// A new reference type makes the chosen reference document no longer fit, so it is
        /// cleared; before Started, the change came from code and is ignored.
        /// </summary>
        private void Document_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                ResetReference();
            }
        }
        /// <summary>
        /// Disables the whole window until StopWait; each caller runs StopWait in a finally block,
        /// so the window is enabled again after errors as well.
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
        /// Clears the reference document and its date and number. It then sets the type from TCombo
        /// for the three types that use one and the warehouse from WHCombo. PutAway is checked
        /// last, so it always refers to its own warehouse: with Params.Warehouse 7,
        /// RefDocument.Warehouse ends at 7 whatever WHCombo holds. Import is enabled only for the
        /// three reference types.
        /// </summary>
        private void ResetReference()
        {
            RefDocument.ResetData();
            RefDocument.Warehouse = 0;
            RefDocument.WarehouseName = "";
            RefDate.ClearDate();
            RefNumber.Text = "";
            Import.IsEnabled = false;

            if (Params.WHTType == WHTTypes.Receipt || Params.WHTType == WHTTypes.PutAway || Params.WHTType == WHTTypes.Inwards)
            {
                // TCombo.SelectedIndex must be a valid index into TTypes; Window_Loaded selects 0
                // whenever the list has entries.
                RefDocument.Document = TTypes[TCombo.SelectedIndex].ID;
                Import.IsEnabled = true;
            }

            // Skipped when GeneralClasses is empty, as it is for a window opened by
            // View_Reference.
            if (Params.GeneralClasses.Count > 0)
            {
                RefDocument.Warehouse = Params.GeneralClasses[WHCombo.SelectedIndex].ID;
                RefDocument.WarehouseName = Params.GeneralClasses[WHCombo.SelectedIndex].Name;
            }

            if (Params.WHTType == WHTTypes.PutAway)
            {
                RefDocument.Warehouse = Params.Warehouse;
                RefDocument.WarehouseName = Params.WarehouseName;
            }
        }

        /// <summary>
        /// A chosen document fills the read-only date and number from its AltDate and AltName; an
        /// ID of 0 means the choice was cleared, so the whole reference is reset.
        /// </summary>
        private void Doc_Selected(object sender, RoutedEventArgs e)
        {
            if (RefDocument.ID > 0)
            {
                RefDate.Date = RefDocument.AltDate;
                RefNumber.Text = RefDocument.AltName;
            }
            else
            {
                ResetReference();
            }
        }

        private void Warehouse_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                ResetReference();
            }
        }

        /// <summary>
        /// Finds a goods and puts it on a line. A non-empty code is first matched against the goods
        /// code; if no single row matches, it is matched through the barcode table. Without a code
        /// the goods is read by gid. The default batch of the goods is then read, and a missing
        /// batch row rejects the goods. Errors are shown and return false. Every path ends by
        /// marking differences and refreshing the grid.
        /// </summary>
        private async Task<bool> GetGoodsAsync(string code = "", int gid = 0)
        {
            int bid = 0;
            DataRow goodsRow = null;
            DataRow batchRow = null;
            bool Result = false;

            SqlConnection Connection = null;

            try
            {
                StartWait();

                if (!string.IsNullOrEmpty(code) || gid > 0)
                {
                    // The WHERE uses @CODE when a code is given and @GID otherwise. Both
                    // parameters are always added because the same command is used again for the
                    // barcode query, which needs @CODE.
                    string Sql = "SELECT *, ONEX.GETGOODSUNITNAME(ID, 'N') AS UNITNAME, ONEX.GETCONVERSION(UNIT) AS CONVERSION FROM ONEX.GOODS WHERE " +
                        (!string.IsNullOrEmpty(code) ? "CODE = @CODE" : "ID = @GID") + ";";

                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new(Sql, Connection);
                    Command.Parameters.AddWithValue("@CODE", code ?? "");
                    Command.Parameters.AddWithValue("@GID", gid);
                    temp = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // Only a single matching row counts as found; with a code, gid starts at 0, so
                    // no match or several matches leave it at 0 and the barcode search follows.
                    if (temp.Rows.Count == 1)
                    {
                        goodsRow = temp.Rows[0];
                        gid = (int)temp.Rows[0]["ID"];
                        bid = (int)temp.Rows[0]["DEFBATCH"];
                    }

                    // The fallback runs only for a code; a lookup by ID never goes through the
                    // barcode table.
                    if (gid == 0 && !string.IsNullOrEmpty(code))
                    {
                        Sql = "SELECT G.*, ONEX.GETGOODSUNITNAME(G.ID, 'N') AS UNITNAME, ONEX.GETCONVERSION(G.UNIT) AS CONVERSION " +
                              "FROM ONEX.GOODS AS G " +
                              "INNER JOIN (SELECT GOODS FROM ONEX.BARCODE WHERE CODE = @CODE) AS B ON G.ID = B.GOODS;";

                        Command.CommandText = Sql;
                        temp = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        if (temp.Rows.Count == 1)
                        {
                            goodsRow = temp.Rows[0];
                            gid = (int)temp.Rows[0]["ID"];
                            bid = (int)temp.Rows[0]["DEFBATCH"];
                        }
                    }

                    // DEFBATCH above zero names the default batch. If it does not give exactly one
                    // batch row, both IDs are cleared and the goods is rejected below.
                    if (bid > 0)
                    {
                        Sql = "SELECT * FROM ONEX.BATCH WHERE ID = " + bid.ToString() + ";";
                        Command.CommandText = Sql;
                        temp = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        if (temp.Rows.Count == 1)
                        {
                            batchRow = temp.Rows[0];
                        }
                        else
                        {
                            gid = 0;
                            bid = 0;
                        }
                    }

                    if (gid > 0)
                    {
                        // AddGoods chooses the line; the goods fields are then copied onto it, and
                        // batch values, when present, overwrite Conversion and Decimals with those
                        // of the batch.
                        CurrentObject = AddGoods(gid, code);
                        CurrentObject.HasBatch = (string)goodsRow["BATCH"];
                        CurrentObject.GoodsName = (string)goodsRow["NAME"];
                        CurrentObject.Unit = (string)goodsRow["UNITNAME"];
                        CurrentObject.Conversion = (decimal)goodsRow["CONVERSION"];
                        CurrentObject.Decimals = Utility.GetDecimalsInConversion(CurrentObject.Conversion);
                        CurrentObject.Type = (string)goodsRow["TYPE"];
                        CurrentObject.UnitId = (int)goodsRow["UNIT"];
                        CurrentObject.PCT = (int)goodsRow["PRICETABLE"];
                        CurrentObject.MainTax = (int)goodsRow["MAINTAX"];
                        CurrentObject.BatchMethod = (string)goodsRow["BATCHMETHOD"];

                        if (bid > 0)
                        {
                            CurrentObject.BatchId = (int)batchRow["ID"];
                            CurrentObject.BatchNumber = (string)batchRow["NAME"];
                            // The batch number is copied into NewBatchNumber only for goods with
                            // batches ("Y"), so the cell stays empty for other goods.
                            if (CurrentObject.HasBatch == "Y")
                            {
                                CurrentObject.NewBatchNumber = CurrentObject.BatchNumber;
                            }

                            // A null expiry in the database becomes a null date. The New values
                            // start equal to the batch values, so MarkDifference finds no change
                            // until the user edits them.
                            CurrentObject.Expiry = batchRow["EXPDATE"] == DBNull.Value ? null : (DateTime)batchRow["EXPDATE"];
                            CurrentObject.NewExpiry = CurrentObject.Expiry;
                            CurrentObject.MRP = (decimal)batchRow["MRP"];
                            CurrentObject.NewMRP = CurrentObject.MRP;
                            CurrentObject.Conversion = (decimal)batchRow["CONVERSION"];
                            CurrentObject.Decimals = Utility.GetDecimalsInConversion(CurrentObject.Conversion);
                        }

                        // The cursor moves to the Quantity column of the filled line, ready for
                        // entry.
                        WHTGrid.RepositionObjectNewRow();
                        WHTGrid.SetToColumnName("Quantity");
                        Result = true;
                    }
                    else
                    {
                        // Caught below and shown with the code that failed, so a wrong scan shows
                        // its own text.
                        throw new DorlenoException("Invalid Goods or Service Code !\n" + code);
                    }
                }
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                WarehouseObject.MarkDifference(Lines);
                WHTGrid.RefreshGrid();
            }

            PushFocus();
            return Result;
        }

        private WarehouseObject AddGoods(int gid, string code)
        {
            CurrentObject = null;
            if (!string.IsNullOrEmpty(code))
            {
                foreach (WarehouseObject o in Lines)
                {
                    if (!o.HasGoods())
                    {
                        CurrentObject = o;
                        break;
                    }
                }
                if (CurrentObject == null)
                {
                    CurrentObject = WarehouseObject.AddObject(Lines);
                }
            }
            else
            {
                CurrentObject = (WarehouseObject)WHTGrid.GetCurrentDataObject();
                CurrentObject.Reset();
                WarehouseObject.ReNumber(Lines);
            }

            CurrentObject.GoodsId = gid;
            return CurrentObject;
        }

        /// <summary>
        /// Opens the expiry panel for line w with its number, item and batch. The date box starts
        /// with the edited expiry or empty, and the main grid stays disabled until ReturnToMain.
        /// </summary>
        public void GetExpiry(WarehouseObject w)
        {
            CurrentObject = w;
            Info.Text = "Line Number : " + CurrentObject.SNO.ToString() +
                        "\nItem : " + CurrentObject.GoodsName + (!string.IsNullOrEmpty(CurrentObject.BatchNumber) ? "\n" + Settings.BatchCaption + " : " + CurrentObject.BatchNumber : "");

            Expiry.ClearDate();
            if (CurrentObject.NewExpiry.HasValue)
            {
                Expiry.Date = CurrentObject.NewExpiry;
            }

            GridPanel.IsEnabled = false;
            ExpiryBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stores the chosen date, or no date if the box was cleared, and marks differences again
        /// so the expiry cell changes colour at once.
        /// </summary>
        private void Expiry_Click(object sender, RoutedEventArgs e)
        {
            CurrentObject.NewExpiry = Expiry.Date;
            WarehouseObject.MarkDifference(Lines);
            ReturnToMain();
        }

        /// <summary>
        /// Shared by the OK and Cancel paths of the expiry panel: hides it, enables the grid and
        /// refreshes it so colour changes show.
        /// </summary>
        private void ReturnToMain()
        {
            ExpiryBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            WHTGrid.RefreshGrid();
            PushFocus();
        }

        private void Expiry_Cancel(object sender, RoutedEventArgs e)
        {
            ReturnToMain();
        }

        /// <summary>
        /// Lets the user change the batch of the current line through the batch picker and returns
        /// true when the new batch was loaded. Lines without batches are refused. In an existing
        /// document a line with delivered above zero also keeps its batch, because goods have
        /// already been put away or picked against it.
        /// </summary>
        public bool SelectBatch()
        {
            bool Result = false;

            if (Lines.Count > 0)
            {
                try
                {
                    CurrentObject = (WarehouseObject)WHTGrid.GetCurrentDataObject();

                    if (CurrentObject.IsBatch())
                    {
                        if (Params.OldID > 0 && CurrentObject.delivered > 0)
                        {
                            AlertBox.MessageBoxEx("Line Number : " + CurrentObject.SNO.ToString() + "\n" +
                                "Can not select another " + Settings.BatchCaption + "\nfor this line now.\n" +
                                "Put or Picked is greater than zero !", "Select " + Settings.BatchCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            ReturnValue RetParm = new();
                            RetParm.ID = CurrentObject.BatchId;
                            RetParm.Goods = CurrentObject.GoodsId;
                            RetParm.GoodsName = CurrentObject.GoodsName;

                            FastBatch Params = new();
                            Params.RetParams = RetParm;
                            Params.Owner = this;
                            Params.ShowDialog();

                            if (!RetParm.Cancelled)
                            {
                                Result = GetBatchDetails(RetParm.ID);
                            }
                        }
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Line Number : " + CurrentObject.SNO.ToString() + "\n" +
                            "Can not select another " + Settings.BatchCaption + "\nfor this line.", "Select " + Settings.BatchCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception ex)
                {
                    Result = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    WarehouseObject.MarkDifference(Lines);
                    WHTGrid.RefreshGrid();
                }
            }

            PushFocus();
            return Result;
        }

        /// <summary>
        /// Opens the new batch form for the current line; NewBatch runs the same batch check again
        /// and adds the delivered check.
        /// </summary>
        private void Create_Batch(object sender, RoutedEventArgs e)
        {
            CurrentObject = (WarehouseObject)WHTGrid.GetCurrentDataObject();

            if (CurrentObject.IsBatch())
            {
                NewBatch();
            }
            else
            {
                AlertBox.MessageBoxEx("Line Number : " + CurrentObject.SNO.ToString() + "\n" +
                    "Can not create a new " + Settings.BatchCaption + "\nfor this line.", "New " + Settings.BatchCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            PushFocus();
        }

        /// <summary>
        /// Creates a batch for the current line through NewEditBatch and loads it on success.
        /// Unlike SelectBatch, delivered above zero blocks this even in a new document.
        /// </summary>
        public void NewBatch()
        {
            if (Lines.Count > 0)
            {
                try
                {
                    CurrentObject = (WarehouseObject)WHTGrid.GetCurrentDataObject();

                    if (CurrentObject.IsBatch())
                    {
                        if (CurrentObject.delivered > 0)
                        {
                            AlertBox.MessageBoxEx("Line Number : " + CurrentObject.SNO.ToString() + "\n" +
                                "Can not create another " + Settings.BatchCaption + "\nfor this line now.\n" +
                                "Put or Picked is greater than zero !", "Create " + Settings.BatchCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            IOParams Params = new();
                            Params.Goods = CurrentObject.GoodsId;
                            Params.Name = CurrentObject.GoodsName;
                            Params.Type = CurrentObject.Type;
                            Params.Unit = CurrentObject.UnitId;
                            Params.PCT = CurrentObject.PCT;
                            Params.MainTax = CurrentObject.MainTax;

                            NewEditBatch BatchWindow = new NewEditBatch();
                            BatchWindow.Params = Params;
                            BatchWindow.Owner = this;
                            // The batch name is prefilled by BatchMethod. "T" uses the edited
                            // batch number, and "E" uses the edited expiry in the date format or
                            // empty. Any other method uses the edited MRP when it is above zero:
                            // an MRP of 45 becomes 45 in the number format and an MRP of 0 becomes
                            // empty.
                            BatchWindow.BatchName.Text = CurrentObject.BatchMethod == "T" ? CurrentObject.NewBatchNumber :
                                                        CurrentObject.BatchMethod == "E" ? (CurrentObject.NewExpiry.HasValue ? CurrentObject.NewExpiry.Value.ToString(Utility.GetDateFormatString()) : "") :
                                                        CurrentObject.NewMRP > 0 ? CurrentObject.NewMRP.ToString(Settings.Global.NumberFormat) : "";

                            if (CurrentObject.NewExpiry.HasValue)
                            {
                                BatchWindow.ExpDate.Date = CurrentObject.NewExpiry;
                            }

                            BatchWindow.MRP.OriginalAmount = CurrentObject.NewMRP;
                            BatchWindow.Margins.Visibility = Visibility.Hidden;
                            BatchWindow.ShowDialog();
                            // The form sets Done and ID on the local Params, which hides the field
                            // of the same name.
                            if (Params.Done)
                            {
                                GetBatchDetails(Params.ID);
                            }
                        }
                    }
                    else
                    {
                        AlertBox.MessageBoxEx("Line Number : " + CurrentObject.SNO.ToString() + "\n" +
                            "Can not create another " + Settings.BatchCaption + "\nfor this line.", "Create " + Settings.BatchCaption, MessageBoxButton.OK, MessageBoxImage.Warning);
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
        /// Reads one batch by ID synchronously and puts it on CurrentObject, which the caller must
        /// set first. The New values are reset to the batch values, so earlier edits on the line
        /// are dropped. A missing batch is shown as an error and gives false.
        /// </summary>
        private bool GetBatchDetails(int id)
        {
            bool Result = false;

            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("", Connection);
                Command.CommandText = "SELECT * FROM ONEX.BATCH WHERE ID = " + id.ToString();
                DataSet DataSet = new DataSet();
                SqlDataAdapter DataAdapter = new SqlDataAdapter(Command);

                DataAdapter.Fill(DataSet, "T");
                DataTable DataTable = DataSet.Tables["T"];
                if (DataTable.Rows.Count == 1)
                {
                    DataRow Row = DataTable.Rows[0];
                    CurrentObject.BatchId = (int)Row["ID"];
                    CurrentObject.BatchNumber = (string)Row["NAME"];
                    // Unlike GetGoodsAsync, NewBatchNumber is set even for goods without batches.
                    CurrentObject.NewBatchNumber = CurrentObject.BatchNumber;
                    CurrentObject.Expiry = Row["EXPDATE"] == DBNull.Value ? null : (DateTime)Row["EXPDATE"];
                    CurrentObject.NewExpiry = CurrentObject.Expiry;
                    CurrentObject.MRP = (decimal)Row["MRP"];
                    CurrentObject.NewMRP = (decimal)Row["MRP"];
                    CurrentObject.Conversion = (decimal)Row["CONVERSION"];
                    CurrentObject.Decimals = Utility.GetDecimalsInConversion(CurrentObject.Conversion);
                    Result = true;
                }
                else
                {
                    throw new DorlenoException("Invalid " + Settings.BatchCaption + " !");
                }
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                WarehouseObject.MarkDifference(Lines);
                WHTGrid.RefreshGrid();
            }
            return Result;
        }

        /// <summary>
        /// Runs the line checks first, then the reference rule. Receipt and Inwards must have a
        /// reference document. PutAway asks first and fails only if the user answers No. Every
        /// other type needs none. The grid is reset and put back on the start column on every
        /// outcome.
        /// </summary>
        private bool ValidateDocument()
        {
            bool Result = false;

            try
            {
                Result = WarehouseObject.Validate(Lines, Title);
                if (Result)
                {
                    if (Params.WHTType == WHTTypes.Receipt || Params.WHTType == WHTTypes.Inwards)
                    {
                        if (RefDocument.ID == 0 || RefDocument.Document == 0)
                        {
                            throw new DorlenoException("Please select a Reference Document !");
                        }
                    }
                    if (Params.WHTType == WHTTypes.PutAway)
                    {
                        if (RefDocument.ID == 0 || RefDocument.Document == 0)
                        {
                            if (AlertBox.MessageBoxEx("No Reference Document selected !\nAre you sure you want to continue without it ?",
                                Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                throw new DorlenoException("Please select a Reference Document !");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }

            WarehouseObject.MarkDifference(Lines);
            WHTGrid.Reset();
            WHTGrid.SetToColumnName(WarehouseObject.StartColumn);
            WHTGrid.RefreshGrid();
            return Result;
        }

        private void Validate_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateDocument())
            {
                AlertBox.MessageBoxEx("Document looks valid.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            PushFocus();
        }

        public async Task<bool> SaveDocument()
        {
            SqlConnection Connection = null;

            try
            {
                StartWait();

                Connection = await ConnectionString.GetConnectionAsync();
                string Sql = "EXEC ONEX.SAVEWHTRANS @OPERATOR, @SESSION, @TILL, @ID, @DOCUMENT, @LOCATION, @WAREHOUSE, @DATE, @NUMBER, @SERIES, @RDOCUMENT, @RID, @DESCRIPTION, @SEQNO, @INVTRANS, @NID OUTPUT, @NNUMBER OUTPUT";
                
                SqlCommand Command = new(Sql, Connection);
                Command.CommandTimeout = 0;

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TILL", Settings.Till);
                Command.Parameters.AddWithValue("@ID", Params.OldID);
                Command.Parameters.AddWithValue("@DOCUMENT", (int)Params.WHTType);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Command.Parameters.AddWithValue("@WAREHOUSE", Params.Warehouse);
                // A null date throws on this cast; the catch shows it and leaves Done false.
                Command.Parameters.AddWithValue("@DATE", (DateTime)Date.Date);
                Command.Parameters.AddWithValue("@NUMBER", Number.Text);
                Command.Parameters.AddWithValue("@SERIES", WarehouseMethods.GetSeries(Params.WHTType));
                Command.Parameters.AddWithValue("@RDOCUMENT", RefDocument.Document);
                Command.Parameters.AddWithValue("@RID", RefDocument.ID);
                Command.Parameters.AddWithValue("@DESCRIPTION", Description.Text);
                
                Command.Parameters.AddWithValue("@SEQNO", seqno);

                // The lines go in as one table-valued parameter, so the columns from
                // WarehouseObject.GetTable must match the ONEX.WHINVTRANSTYPE type.
                Command.Parameters.Add("@INVTRANS", SqlDbType.Structured);
                Command.Parameters["@INVTRANS"].TypeName = "ONEX.WHINVTRANSTYPE";
                Command.Parameters["@INVTRANS"].Value = WarehouseObject.GetTable(Lines);

                Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;
                Command.Parameters.Add("@NNUMBER", SqlDbType.VarChar, 20);
                Command.Parameters["@NNUMBER"].Direction = ParameterDirection.Output;

                await Command.ExecuteNonQueryAsync();

                Params.RetID = (int)Command.Parameters["@NID"].Value;
                Params.Number = (string)Command.Parameters["@NNUMBER"].Value;

                Params.Done = true;
            }
            catch (Exception ex)
            {
                Params.Done = false;
                ExceptionMessage.ShowError(ex, "Document");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                // The window closes only after a save that succeeded; after a failure it stays
                // open so the user can correct the document and save again.
                if (Params.Done)
                {
                    Close();
                }
            }
            return Params.Done;
        }

        /// <summary>
        /// Saving starts only when validation passes. SaveDocument shows its own errors and closes
        /// the window itself, so its task is discarded here.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateDocument())
            {
                _ = SaveDocument();
            }
            else
            {
                PushFocus();
            }
        }

        /// <summary>
        /// Reads stock of the item in this.Goods for each bin of the current warehouse into temp
        /// and, on success, shows it in the bin panel. Its Result is a local, not the field.
        /// </summary>
        public async Task<bool> GetItemAsync()
        {
            bool Result = false;

            SqlConnection connection = null;
            StartWait();
            try
            {
                string Sql = "SELECT * FROM ONEX.WAREHOUSEITEMS(@ID, @LOCATION, @TYPE, @GOODS); ";
                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new(Sql, connection)
                {
                    CommandTimeout = 0,
                    CommandText = Sql
                };
                Command.Parameters.AddWithValue("@ID", Params.Warehouse);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                Command.Parameters.AddWithValue("@TYPE", "W");
                Command.Parameters.AddWithValue("@GOODS", this.Goods.ID);
                
                temp = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopWait();
            }

            // The panel opens only after a successful query, because BuildDisplayTable copies from
            // temp.
            if (Result)
            {
                BuildDisplayTable();
                GridPanel.IsEnabled = false;
                BCaption.Text = "Warehouse : " + Params.WarehouseName + "    Item : " + this.Goods.EntityName;
                BinBorder.Visibility = Visibility.Visible;
                BINMatGrid.Reset();

                BINMatGrid.Focus();
            }

            return Result;
        }

        /// <summary>
        /// An item must be selected in Goods before the stock can be shown.
        /// </summary>
        private void Material_Click(object sender, RoutedEventArgs e)
        {
            if (this.Goods.ID > 0)
            {
                GetItemAsync();
            }
            else
            {
                AlertBox.MessageBoxEx("Please" + "\n" + "select an item first !", "Item", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Sets the columns of the bin stock grid in display order and binds it to BinMaterial. "T
        /// O T A L" goes in the batch footer and BuildDisplayTable writes the sum under QUANTITY.
        /// The panel starts collapsed.
        /// </summary>
        public void StartItemGrid()
        {
            DGridColumn column = new(DGridColumnType.TextBox, BINMatGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Warehouse";
            column.FieldName = "WAREHOUSE";

            BINMatGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, BINMatGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Storage";
            column.ToolTip = "Storage Location";
            column.FieldName = "STORAGE";

            BINMatGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, BINMatGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Aisle";
            column.FieldName = "AISLE";

            BINMatGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, BINMatGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Rack";
            column.FieldName = "RACK";
            column.FillGrid = true;

            BINMatGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, BINMatGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Bin";
            column.FieldName = "BIN";

            BINMatGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, BINMatGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.FieldName = "UNIT";

            BINMatGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, BINMatGrid);
            column.DataType = DGridDataType.String;
            column.Header = Settings.BatchCaption;
            column.FieldName = "BATCH";

            BINMatGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, BINMatGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.FieldName = "QUANTITY";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = new DGridCoerceDecimal(CoerceAmount);
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            BINMatGrid.Columns.Add(column);

            BINMatGrid.BrowseData = new BrowseTable(BINMatGrid, BinMaterial);
            BINMatGrid.Start();
            BINMatGrid.SetFooter("BATCH", "T O T A L");
            BINMatGrid.Reset();
            BinBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Makes a zero show as a blank cell in the quantity columns of the bin and picking grids.
        /// </summary>
        public void CoerceAmount(ref decimal Amount, ref bool IsNull)
        {
            if (Amount == 0)
            {
                IsNull = true;
            }
        }

        private void BINOk_Click(object sender, RoutedEventArgs e)
        {
            GridPanel.IsEnabled = true;
            BinBorder.Visibility = Visibility.Collapsed;
            PushFocus();
        }

        /// <summary>
        /// Copies temp into BinMaterial, reading AISLE from the ISLE column and a null quantity as
        /// 0. The total is summed before any merging, so the footer stays the same with NoBatch on
        /// or off. With NoBatch checked, batch names are blanked and rows for the same bin and
        /// goods are merged.
        /// </summary>
        private void BuildDisplayTable()
        {
            decimal sum = 0;
            BinMaterial.Rows.Clear();
            BINMatGrid.SetFooter("QUANTITY", sum.ToString(Settings.Global.QuantityFormat));
            BINMatGrid.Reset();

            foreach (DataRow r in temp.Rows)
            {
                DataRow rr = BinMaterial.NewRow();
                rr["WAREHOUSE"] = r["WAREHOUSE"];
                rr["STORAGE"] = r["STORAGE"];
                rr["AISLE"] = r["ISLE"];
                rr["RACK"] = r["RACK"];
                rr["BIN"] = r["BIN"];
                rr["BATCH"] = r["BATCH"];
                rr["UNIT"] = r["UNIT"];
                decimal quantity = r["QUANTITY"] != DBNull.Value ? (decimal)r["QUANTITY"] : 0;
                rr["QUANTITY"] = quantity;
                sum += quantity;
                rr["GOODSID"] = r["GOODSID"];
                rr["BINID"] = r["BINID"];
                BinMaterial.Rows.Add(rr);
            }

            if (NoBatch.IsChecked.Value)
            {
                foreach (DataRow r in BinMaterial.Rows)
                {
                    r["BATCH"] = "";
                }

                // Runs backwards so removing row i does not move rows still to be visited, and
                // merges each row into the first earlier row with the same bin and goods. Three
                // rows of 5, 2 and 1 for bin 7 and goods 3 end as one row of 8: the last row and
                // then the second are each added into the first.
                for (int i = BinMaterial.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow rr = BinMaterial.Rows[i];

                    for (int j = 0; j < i; j++)
                    {
                        DataRow r = BinMaterial.Rows[j];
                        if ((int)r["BINID"] == (int)rr["BINID"] && (int)r["GOODSID"] == (int)rr["GOODSID"])
                        {
                            r["QUANTITY"] = (decimal)r["QUANTITY"] + (decimal)rr["QUANTITY"];
                            BinMaterial.Rows.Remove(rr);
                            break;
                        }
                    }
                }
            }

            BINMatGrid.SetFooter("QUANTITY", sum.ToString(Settings.Global.QuantityFormat));
        }

        /// <summary>
        /// Rebuilds the panel from temp with the new NoBatch setting; no query runs.
        /// </summary>
        private void NoBatch_Clicked(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                BuildDisplayTable();
                BINMatGrid.Reset();

                BINMatGrid.Focus();
            }
        }

        /// <summary>
        /// Fills Lines from rows read from the database. Source "W" reads lines of a warehouse
        /// transaction, and any other source reads lines of a regular transaction of type 'R'. With
        /// fulldoc, the header of the warehouse transaction is read as well. Only goods of type "G"
        /// become lines. Every path ends by resetting the grid and setting Started true.
        /// </summary>
        private async Task<bool> GetRowsAsync(int id, string source, bool fulldoc = false)
        {
            bool Result = false;
            DataTable table = new();

            SqlConnection connection = null;
            // Started is cleared so that header values and the TCombo selection set below do not
            // raise ResetReference and wipe the reference just read.
            Started = false;
            StartWait();
            try
            {
                Lines.Clear();
                string sql = "";

                connection = await ConnectionString.GetConnectionAsync();

                SqlCommand command = new SqlCommand(sql, connection);
                command.CommandTimeout = 0;

                if (fulldoc && source == "W")
                {
                    sql = "SELECT * FROM ONEX.WHTRANS WHERE ID = " + id.ToString() + " AND LOCATION = " + Settings.Location.ToString();

                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@ID", id);
                    DataTable wtable = await AsyncSQL.GetTable(new SqlDataAdapter(command));
                    if (wtable.Rows.Count == 1)
                    {
                        DataRow r = wtable.Rows[0];
                        Date.Date = ((DateTime)r["DATE"]);
                        Number.Text = (string)r["NUMBER"];
                        RefDocument.ID = ((int)r["RID"]);
                        RefDocument.Document = ((int)r["RDOCUMENT"]);
                        Description.Text = (string)r["DESCRIPTION"];
                        seqno = (int)r["SEQNO"];

                        // ReadData needs the ID and Document set just above before it can load the
                        // reference details.
                        RefDocument.ReadData();

                        // Selects the TCombo entry whose ID matches the stored reference type;
                        // when no entry matches, the selection stays as it was.
                        if (TTypes.Count > 0 && RefDocument.Document > 0)
                        {
                            for (int i = 0; i < TTypes.Count; i++)
                            {
                                if (TTypes[i].ID == RefDocument.Document)
                                {
                                    TCombo.SelectedIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Document is missing !");
                    }
                }

                // The default query reads regular transaction lines; source "W" replaces it below.
                sql = "SELECT I.GOODS, I.BATCH, I.QUANTITY, G.NAME AS GNAME, G.BATCH AS GBATCH, G.TYPE AS GTYPE, G.UNIT AS GUNIT, G.PRICETABLE PCT, G.MAINTAX AS GMAINTAX, G.BATCHMETHOD AS GM, B.NAME AS BNAME, B.EXPDATE, B.MRP AS BMRP, B.CONVERSION, U.UNIT AS UNAME " +
                    "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                    "INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID WHERE I.TRANS = @ID AND T.TYPE = 'R' AND T.LOCATION = " + Settings.Location.ToString();

                if (source == "W")
                {
                    sql = "SELECT W.GOODS, W.BATCH, W.EXPIRY, W.MRP, W.QUANTITY, W.BOXES, W.BQUANTITY, W.QUANTITY, W.DELIVERED, W.DESCRIPTION, G.NAME AS GNAME, G.BATCH AS GBATCH, G.TYPE AS GTYPE, G.UNIT AS GUNIT, G.PRICETABLE PCT, G.MAINTAX AS GMAINTAX, G.BATCHMETHOD AS GM, B.NAME AS BNAME, B.EXPDATE, B.MRP AS BMRP, B.CONVERSION, U.UNIT AS UNAME " +
                        "FROM ONEX.WHINVTRANS AS W INNER JOIN ONEX.GOODS AS G ON W.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON W.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID  " +
                        "INNER JOIN ONEX.WHTRANS AS T ON W.WHTRANS = T.ID WHERE W.WHTRANS = @ID AND T.LOCATION = " + Settings.Location.ToString();
                }

                // The header query already added @ID to this command, so the parameters are
                // cleared before @ID is added again.
                command.Parameters.Clear();
                command.CommandText = sql;
                command.Parameters.AddWithValue("@ID", id);
                table = await AsyncSQL.GetTable(new SqlDataAdapter(command));

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    WarehouseObject w;
                    DataRow r = table.Rows[i];
                    if ((string)r["GTYPE"] == "G")
                    {
                        w = new WarehouseObject();
                        w.SNO = i + 1;
                        w.GoodsId = (int)r["GOODS"];
                        w.HasBatch = (string)r["GBATCH"];
                        w.GoodsName = (string)r["GNAME"];
                        w.Unit = (string)r["UNAME"];
                        w.Type = (string)r["GTYPE"];
                        w.UnitId = (int)r["GUNIT"];
                        w.PCT = (int)r["PCT"];
                        w.MainTax = (int)r["GMAINTAX"];
                        w.BatchMethod = (string)r["GM"];
                        w.BatchNumber = (string)r["BNAME"];
                        w.BatchId = (int)r["BATCH"];
                        if (w.HasBatch == "Y")
                        {
                            w.NewBatchNumber = w.BatchNumber;
                        }
                        w.Expiry = r["EXPDATE"] == DBNull.Value ? null : (DateTime)r["EXPDATE"];
                        // Rows of a regular transaction take their New values from the batch.
                        // Warehouse rows use their stored values when present: a stored MRP of 0
                        // with a batch MRP of 45 gives 45.
                        if (source == "R")
                        {
                            w.NewExpiry = w.Expiry;
                        }
                        else
                        {
                            w.NewExpiry = r["EXPIRY"] != DBNull.Value ? (DateTime)r["EXPIRY"] : w.Expiry;
                        }
                        w.MRP = (decimal)r["BMRP"];
                        if (source == "R")
                        {
                            w.NewMRP = w.MRP;
                        }
                        else
                        {
                            w.NewMRP = (decimal)r["MRP"] > 0 ? (decimal)r["MRP"] : w.MRP;
                        }
                        w.Conversion = (decimal)r["CONVERSION"];
                        w.Decimals = Utility.GetDecimalsInConversion(w.Conversion);
                        // Only warehouse rows carry boxes, box quantity, delivered quantity and a
                        // description; rows of a regular transaction get a quantity only.
                        if (source == "R")
                        {
                            w.quantity = (decimal)r["QUANTITY"];
                        }
                        else
                        {
                            w.Boxes = ((int)r["BOXES"]);
                            w.bquantity = ((decimal)r["BQUANTITY"]);
                            w.quantity = (decimal)r["QUANTITY"];
                            w.delivered = (decimal)r["DELIVERED"];
                            w.Description = (string)r["DESCRIPTION"];
                        }
                        Lines.Add(w);
                    }
                }

                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopWait();
                WHTGrid.Reset();
                WHTGrid.SetToColumnName(WarehouseObject.StartColumn);
                WarehouseObject.MarkDifference(Lines);
                WHTGrid.RefreshGrid();
                Started = true;
                PushFocus();
            }

            return Result;
        }

        /// <summary>
        /// A reference numbered below 100 opens in the regular document viewer. Higher numbers open
        /// another copy of this window in view mode, with the document number cast to the type, so
        /// 102 gives the type whose value is 102. An empty GeneralClasses makes ResetReference skip
        /// the WHCombo lookup.
        /// </summary>
        private void View_Reference(object sender, RoutedEventArgs e)
        {
            if (RefDocument.ID > 0 && RefDocument.Document > 0)
            {
                if (RefDocument.Document < 100)
                {
                    DocumentView.ViewDocument(Document.GetDocument(RefDocument.Document), DocumentClass.Regular, RefDocument.ID, this, true);
                }
                else
                {
                    IOParams Params = new IOParams();
                    Params.OldID = RefDocument.ID;
                    if (Params.OldID > 0)
                    {
                        Params.Document = RefDocument.Document;
                        Params.WHTType = (WHTTypes)Params.Document;
                        Params.Warehouse = RefDocument.Warehouse;
                        Params.WarehouseName = RefDocument.WarehouseName;
                        Params.GeneralClasses = new();
                        NewEditWHTransaction NewParams = new();
                        NewParams.Params = Params;
                        NewParams.Owner = this;
                        NewParams.IsViewMode = true;
                        NewParams.ShowDialog();
                    }
                }
            }
            PushFocus();
        }
        /// <summary>
        /// Replaces the lines with those of the reference document, using the same rule: below 100
        /// reads a regular transaction and otherwise a warehouse one.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            if (!IsViewMode && RefDocument.ID > 0)
            {
                _ = GetRowsAsync(RefDocument.ID, RefDocument.Document < 100 ? "R" : "W");
            }
        }

        //Transaction Selection
        private void BuildTLTable()
        {
            // PICKED holds the SEQNO of the transaction and SELECTED holds "Y" or "N", which the
            // check box column turns into a tick.
            TList = new DataTable();

            DataColumn dc = new DataColumn("TRANS", typeof(int));
            TList.Columns.Add(dc);

            dc = new DataColumn("DATE", typeof(DateTime));
            TList.Columns.Add(dc);

            dc = new DataColumn("NUMBER", typeof(string));
            TList.Columns.Add(dc);

            dc = new DataColumn("NAME", typeof(string));
            TList.Columns.Add(dc);

            dc = new DataColumn("DOCA", typeof(decimal));
            TList.Columns.Add(dc);

            dc = new DataColumn("PICKED", typeof(int));
            TList.Columns.Add(dc);

            dc = new DataColumn("SELECTED", typeof(string));
            TList.Columns.Add(dc);
        }

        private void BuildRDTable()
        {
            // PickRowColor compares QUANTITY with AVAILABLE, so both columns must hold values.
            RDTable = new DataTable();

            DataColumn dc = new DataColumn("NAME", typeof(string));
            RDTable.Columns.Add(dc);

            dc = new DataColumn("BATCH", typeof(string));
            RDTable.Columns.Add(dc);

            dc = new DataColumn("UNIT", typeof(string));
            RDTable.Columns.Add(dc);

            dc = new DataColumn("QUANTITY", typeof(decimal));
            RDTable.Columns.Add(dc);

            dc = new DataColumn("AVAILABLE", typeof(decimal));
            RDTable.Columns.Add(dc);
        }

        /// <summary>
        /// The picking panel's version of StartWait, using its own message and wait indicator.
        /// </summary>
        public void StartTWait()
        {
            TMessage.Visibility = Visibility.Visible;
            TWait.StartWait();
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        public void StopTWait()
        {
            TWait.StopWait();
            TMessage.Visibility = Visibility.Hidden;
            IsEnabled = true;
            Cursor = Cursors.Arrow;
        }

        private void PushSOSFocus()
        {
            SOSGrid.Focus();
        }

        /// <summary>
        /// Lists regular transactions of the chosen source type in the date range and location, in
        /// TRANSORT order. Unless Include Picked is checked, only rows with SEQNO 0 are listed. All
        /// selects every row and Not Picked selects those with SEQNO 0; otherwise every row starts
        /// unselected. Any earlier import preview is cleared because it no longer matches the list.
        /// </summary>
        private async Task<bool> GetTransAsync()
        {
            bool Result = false;
            SqlConnection connection = null;

            try
            {
                StartTWait();

                string sql = "SELECT *, ONEX.GETACCOUNT(ACCOUNT) AS ANAME, ONEX.GETDOCAMOUNT(ID) AS DOCA FROM ONEX.TRANS WHERE TYPE = 'R' " +
                    "AND DATE >= @FROM AND DATE <= @TO AND DOCUMENT = " + PTypes[TTCombo.SelectedIndex].ID.ToString() +
                    " AND LOCATION = " + Settings.Location.ToString() + " " + (IncludePicked.IsChecked.Value ? "" : "AND SEQNO = 0") + " ORDER BY TRANSORT;";

                connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new(sql, connection);
                // Both dates must be set; casting an empty date throws and the catch shows the
                // error.
                Command.Parameters.AddWithValue("@FROM", ((DateTime)From.Date).GetJustDate());
                Command.Parameters.AddWithValue("@TO", ((DateTime)To.Date).GetJustDate());
                temp = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                TList.Rows.Clear();
                RDTable.Rows.Clear();

                foreach (DataRow r1 in temp.Rows)
                {
                    DataRow r = TList.NewRow();
                    r["TRANS"] = r1["ID"];
                    r["DATE"] = r1["DATE"];
                    r["NUMBER"] = r1["NUMBER"];
                    r["NAME"] = r1["ANAME"];
                    r["DOCA"] = r1["DOCA"];
                    r["PICKED"] = r1["SEQNO"];
                    r["SELECTED"] = "N";
                    if (All.IsChecked.Value)
                    {
                        r["SELECTED"] = "Y";
                    }
                    else if (NotPicked.IsChecked.Value)
                    {
                        r["SELECTED"] = ((int)r1["SEQNO"]) == 0 ? "Y" : "N";
                    }
                    TList.Rows.Add(r);
                }
                SOSGrid.Reset();
                PickGrid.Reset();
                Result = true;
            }
            catch (Exception ex)
            {
                Result = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopTWait();
            }

            PushSOSFocus();
            return Result;
        }

        /// <summary>
        /// Sets the columns of the transaction list and binds it to TList. The selection column
        /// ignores mouse clicks, so it changes only through SOSProcessKey and the radio buttons.
        /// </summary>
        public void StartSOSGrid()
        {
            DGridColumn column = new(DGridColumnType.TextBox, SOSGrid);
            column.DataType = DGridDataType.DateTime;
            column.Header = "Date";
            column.Footer = "";
            column.FieldName = "DATE";
            column.FormatString = Settings.Global.DateFormatString;

            SOSGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, SOSGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Number";
            column.Footer = "";
            column.FieldName = "NUMBER";

            SOSGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, SOSGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "Picked";
            column.ToolTip = "Id of Picking List Used";
            column.Footer = "";
            column.FieldName = "PICKED";
            column.CoerceInteger = new DGridCoerceInteger(Utility.CoerceInteger);
            column.HorizontalContentAlignment = HorizontalAlignment.Left;

            SOSGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, SOSGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Particulars";
            column.Footer = "";
            column.FillGrid = true;
            column.FieldName = "NAME";

            SOSGrid.Columns.Add(column);

            column = new(DGridColumnType.CheckBox, SOSGrid);
            column.Header = "S";
            column.ToolTip = "Selected";
            column.Footer = "";
            column.FieldName = "SELECTED";
            column.GetBool = delegate (string Target) { return Target == "Y" ? true : false; };
            column.AllowMouseClick = false;
            column.HorizontalContentAlignment = HorizontalAlignment.Center;

            SOSGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, SOSGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Amount";
            column.ToolTip = "Document Amount";
            column.Footer = "";
            column.FieldName = "DOCA";
            column.FormatString = Settings.Global.NumberFormat;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            SOSGrid.Columns.Add(column);

            SOSGrid.BrowseData = new BrowseTable(SOSGrid, TList);
            SOSGrid.Start();

            SOSGrid.ProcessKey = new DGridProcessKey(SOSProcessKey);
            SOSGrid.ProcessData = new DGridProcessData(SOSProcessData);
        }

        /// <summary>
        /// Enter on the selection column flips "Y" and "N". Space does the same only when
        /// DGrid.IsEditKey accepts it and Alt is not held. Enter is reported as handled in every
        /// column; other keys go to the grid.
        /// </summary>
        public bool SOSProcessKey(DGrid grid, Key key)
        {
            bool Processed = false;
            DataRow r = null;
            DGridColumn column = grid.ActiveColumns[grid.CurrentColumn];

            if (grid.HasRows())
            {
                r = grid.BrowseData.GetRow(grid.CurrentRow);
            }

            if (r != null)
            {
                try
                {
                    bool EditMode = DGrid.IsEditKey(key);

                    if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    {
                        EditMode = false;
                    }

                    // Edit Mode
                    if (!Processed)
                    {
                        if (EditMode || key == Key.Enter)
                        {
                            if (column.FieldName == "SELECTED")
                            {
                                if (key == Key.Enter || key == Key.Space)
                                {
                                    r["SELECTED"] = (string)r["SELECTED"] == "Y" ? "N" : "Y";
                                    grid.RefreshGrid();
                                    Processed = true;
                                }
                            }

                            if (key == Key.Enter)
                            {
                                Processed = true;
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    ExceptionMessage.ShowError(e, "Error");
                }
            }

            return Processed;
        }

        /// <summary>
        /// Accepts every edit; the list has no field that is checked on edit.
        /// </summary>
        public bool SOSProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            return true;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _ = GetTransAsync();
        }

        private void Pick_Check(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                _ = GetTransAsync();
            }
        }

        /// <summary>
        /// Keeps To on or after From: From on the 10th with To on the 5th moves To to the 10th.
        /// Started is cleared around the change so To_Changed does not reload as well, and one
        /// reload follows.
        /// </summary>
        private void From_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                if (To.Date.Value < From.Date.Value)
                {
                    To.Date = From.Date;
                }
                Started = true;
                _ = GetTransAsync();
            }
        }

        /// <summary>
        /// The mirror of From_Changed: a To before From pulls From back to To, followed by one
        /// reload.
        /// </summary>
        private void To_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                if (To.Date.Value < From.Date.Value)
                {
                    From.Date = To.Date;
                }
                Started = true;
                _ = GetTransAsync();
            }
        }

        private void PickSource_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                _ = GetTransAsync();
            }
        }

        /// <summary>
        /// Builds the picking preview. A per-report table named by GetReportTableName("A") is
        /// dropped and created again. It is filled with goods, batch and quantity of every selected
        /// transaction through ONEX.TRANSGOODS. Those rows are joined with goods, batch, unit and
        /// the quantity in this warehouse into Result. RDTable shows the quantities converted by
        /// the batch conversion.
        /// </summary>
        private async Task<bool> ImportPickRowsAsync()
        {
            bool done = false;

            SqlConnection connection = null;
            Started = false;
            StartTWait();

            try
            {
                string picktable = Utility.GetReportTableName("A");

                string sql = "";

                connection = await ConnectionString.GetConnectionAsync();

                SqlCommand command = new SqlCommand(sql, connection);
                command.CommandTimeout = 0;

                // Dropping first means rows from an earlier import under the same table name
                // cannot add to this one.
                sql = "IF OBJECT_ID('ONEX." + picktable + "','U') IS NOT NULL DROP TABLE ONEX." + picktable + "; ";

                command.CommandText = sql;
                await command.ExecuteNonQueryAsync();

                sql = "CREATE TABLE ONEX." + picktable + " (GOODS INT, BATCH INT, QUANTITY DECIMAL(18, 4));";

                command.CommandText = sql;
                await command.ExecuteNonQueryAsync();

                // Collects the IDs of selected TList rows into a one-column table for ONEX.IDTYPE;
                // with nothing selected it is empty and no goods rows follow.
                DataTable table1 = new DataTable();
                DataColumn dtc = new DataColumn("ID", typeof(int));
                table1.Columns.Add(dtc);
                foreach (DataRow r in TList.Rows)
                {
                    if ((string)r["SELECTED"] == "Y")
                    {
                        DataRow rr = table1.NewRow();
                        rr["ID"] = (int)r["TRANS"];
                        table1.Rows.Add(rr);
                    }
                }

                sql = "INSERT INTO ONEX." + picktable + " SELECT GOODS, BATCH, QUANTITY FROM ONEX.TRANSGOODS(@IDS);";

                command.CommandText = sql;

                command.Parameters.Clear();
                command.Parameters.Add("@IDS", SqlDbType.Structured);
                command.Parameters["@IDS"].TypeName = "ONEX.IDTYPE";
                command.Parameters["@IDS"].Value = table1;

                await command.ExecuteNonQueryAsync();

                command.Parameters.Clear();
                sql = "SELECT I.GOODS, I.BATCH, I.QUANTITY, ONEX.WHGOODSQUANTITY(@LOCATION, @WAREHOUSE, I.GOODS, I.BATCH) AS WQUANTITY, G.NAME AS GNAME, G.BATCH AS GBATCH, G.TYPE AS GTYPE, G.UNIT AS GUNIT, G.PRICETABLE PCT, G.MAINTAX AS GMAINTAX, G.BATCHMETHOD AS GM, B.NAME AS BNAME, B.EXPDATE, B.MRP AS BMRP, B.CONVERSION, U.UNIT AS UNAME " +
                    "FROM ONEX." + picktable + " AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID INNER JOIN ONEX.BATCH AS B ON I.BATCH = B.ID INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID;";

                command.CommandText = sql;
                command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                command.Parameters.AddWithValue("@WAREHOUSE", Params.Warehouse);

                Result = await AsyncSQL.GetTable(new SqlDataAdapter(command));

                RDTable.Rows.Clear();
                foreach (DataRow r in Result.Rows)
                {
                    DataRow rr1 = RDTable.NewRow();
                    rr1["NAME"] = r["GNAME"];
                    rr1["BATCH"] = r["BNAME"];
                    rr1["UNIT"] = r["UNAME"];

                    decimal quantity = (decimal)r["QUANTITY"];
                    // A quantity of 24 with a conversion of 12 shows as 2, and a conversion of 0
                    // or less divides by 1. The result is rounded to the quantity format. Result
                    // keeps the raw quantity, and SavePickAsync uses that.
                    quantity = quantity / ((decimal)r["CONVERSION"] > 0 ? (decimal)r["CONVERSION"] : 1);
                    quantity = Rounding.GetRounded(quantity, RoundedFormats.Quantity);
                    rr1["QUANTITY"] = quantity;
                    rr1["AVAILABLE"] = r["WQUANTITY"];
                    RDTable.Rows.Add(rr1);
                }

                done = true;
            }
            catch (Exception ex)
            {
                done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopTWait();
                Started = true;
            }
            PickGrid.Reset();
            PushSOSFocus();
            return done;
        }

        /// <summary>
        /// Sets the columns of the import preview and binds it to RDTable; zeros show blank through
        /// CoerceAmount.
        /// </summary>
        public void StartPickGrid()
        {
            DGridColumn column = new(DGridColumnType.TextBox, PickGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Item";
            column.Footer = "";
            column.FieldName = "NAME";
            column.FillGrid = true;

            PickGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, PickGrid);
            column.DataType = DGridDataType.String;
            column.Header = Settings.BatchCaption;
            column.Footer = "";
            column.FieldName = "BATCH";

            PickGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, PickGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Unit";
            column.Footer = "";
            column.FieldName = "UNIT";

            PickGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, PickGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Quantity";
            column.FieldName = "QUANTITY";
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = new DGridCoerceDecimal(CoerceAmount);
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            PickGrid.Columns.Add(column);

            column = new(DGridColumnType.TextBox, PickGrid);
            column.DataType = DGridDataType.Decimal;
            column.Header = "Available";
            column.FieldName = "AVAILABLE";
            column.ToolTip = "Available Quantity\nin Warehouse : " + Params.WarehouseName;
            column.Decimals = Settings.Global.Decimals;
            column.FormatString = Settings.Global.QuantityFormat;
            column.CoerceDecimal = new DGridCoerceDecimal(CoerceAmount);
            column.HorizontalContentAlignment = HorizontalAlignment.Right;

            PickGrid.Columns.Add(column);

            PickGrid.BrowseData = new BrowseTable(PickGrid, RDTable);
            PickGrid.Start();
        }

        private void Pick_Import(object sender, RoutedEventArgs e)
        {
            _ = ImportPickRowsAsync();
        }

        /// <summary>
        /// Opens the picking panel with empty lists and a null Result, so Save needs a new import,
        /// then loads the transaction list.
        /// </summary>
        private void Pick_Click(object sender, RoutedEventArgs e)
        {
            GridPanel.IsEnabled = false;
            TList.Rows.Clear();
            RDTable.Rows.Clear();
            Result = null;

            SOSGrid.Reset();
            PickGrid.Reset();

            PickBorder.Visibility = Visibility.Visible;
            _ = GetTransAsync();
        }

        private void PickCancel_Click(object sender, RoutedEventArgs e)
        {
            PickBorder.Visibility = Visibility.Hidden;
            GridPanel.IsEnabled = true;
            PushFocus();
        }

        /// <summary>
        /// Saving needs imported rows and a Yes answer; otherwise focus goes back to the
        /// transaction list.
        /// </summary>
        private void SavePick_Click(object sender, RoutedEventArgs e)
        {
            if (Result != null && Result.Rows.Count > 0 && AlertBox.MessageBoxEx("Selected Transactions\nwill also get linked to the current Picking List.\n\n" +
                "Are you sure you want to continue ?",
                "Export Pickup Items to Picking List", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _ = SavePickAsync();
            }
            else
            {
                PushSOSFocus();
            }
        }

        /// <summary>
        /// A new picking list number is taken from the LEADSEQ sequence only while seqno is 0. An
        /// edited list keeps its number, so more transactions join the same list. The selected
        /// transactions are stamped with that number at once, before SaveDocument stores the
        /// picking document. Lines is then rebuilt from Result with New values equal to the batch
        /// values, and renumbered.
        /// </summary>
        private async Task<bool> SavePickAsync()
        {
            SqlConnection connection = null;
            bool done = false;
            Started = false;
            StartTWait();

            try
            {
                string sql = "";

                connection = await ConnectionString.GetConnectionAsync();

                SqlCommand command = new SqlCommand(sql, connection);
                command.CommandTimeout = 0;

                if (seqno == 0)
                {
                    sql = "SELECT NEXT VALUE FOR ONEX.LEADSEQ;";

                    command.CommandText = sql;
                    object o = await command.ExecuteScalarAsync();
                    if (o != null)
                    {
                        seqno = (int)o;
                    }
                }

                // If no number could be taken, nothing is stamped, done stays false and the panel
                // stays open.
                if (seqno > 0)
                {
                    DataTable table1 = new DataTable();
                    DataColumn dtc = new DataColumn("ID", typeof(int));
                    table1.Columns.Add(dtc);
                    foreach (DataRow r in TList.Rows)
                    {
                        if ((string)r["SELECTED"] == "Y")
                        {
                            DataRow rr = table1.NewRow();
                            rr["ID"] = (int)r["TRANS"];
                            table1.Rows.Add(rr);
                        }
                    }

                    command.Parameters.Clear();

                    sql = "UPDATE ONEX.TRANS SET SEQNO = " + seqno.ToString() + " FROM ONEX.TRANS AS T INNER JOIN @IDS AS I ON T.ID = I.ID;";

                    command.CommandText = sql;
                    command.Parameters.Add("@IDS", SqlDbType.Structured);
                    command.Parameters["@IDS"].TypeName = "ONEX.IDTYPE";
                    command.Parameters["@IDS"].Value = table1;

                    await command.ExecuteNonQueryAsync();

                    Lines.Clear();
                    for (int i = 0; i < Result.Rows.Count; i++)
                    {
                        WarehouseObject w;
                        DataRow r = Result.Rows[i];
                        if ((string)r["GTYPE"] == "G")
                        {
                            w = new WarehouseObject();
                            w.GoodsId = (int)r["GOODS"];
                            w.HasBatch = (string)r["GBATCH"];
                            w.GoodsName = (string)r["GNAME"];
                            w.Unit = (string)r["UNAME"];
                            w.Type = (string)r["GTYPE"];
                            w.UnitId = (int)r["GUNIT"];
                            w.PCT = (int)r["PCT"];
                            w.MainTax = (int)r["GMAINTAX"];
                            w.BatchMethod = (string)r["GM"];
                            w.BatchNumber = (string)r["BNAME"];
                            w.BatchId = (int)r["BATCH"];
                            if (w.HasBatch == "Y")
                            {
                                w.NewBatchNumber = w.BatchNumber;
                            }
                            w.Expiry = r["EXPDATE"] == DBNull.Value ? null : (DateTime)r["EXPDATE"];
                            w.NewExpiry = w.Expiry;
                            w.MRP = (decimal)r["BMRP"];
                            w.NewMRP = w.MRP;
                            w.Conversion = (decimal)r["CONVERSION"];
                            w.Decimals = Utility.GetDecimalsInConversion(w.Conversion);
                            w.quantity = (decimal)r["QUANTITY"];
                            Lines.Add(w);
                        }
                    }
                    WarehouseObject.ReNumber(Lines);
                    done = true;
                }
            }
            catch (Exception ex)
            {
                done = false;
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(connection);
                StopTWait();
                Started = true;
            }

            // On success the panel closes and the rebuilt lines are shown from the start column;
            // on failure focus stays in the panel.
            if (done)
            {
                PickBorder.Visibility = Visibility.Hidden;
                GridPanel.IsEnabled = true;

                WHTGrid.Reset();
                WHTGrid.SetToColumnName(WarehouseObject.StartColumn);
                WarehouseObject.MarkDifference(Lines);
                WHTGrid.RefreshGrid();
                PushFocus();
            }
            else
            {
                PushSOSFocus();
            }
            return done;
        }

        /// <summary>
        /// Clears the import preview so it cannot show goods for a selection that has since
        /// changed.
        /// </summary>
        private void ClearImportItems()
        {
            RDTable.Rows.Clear();
            PickGrid.Reset();
        }

        /// <summary>
        /// Applies the chosen radio button to every row. All sets "Y" and None sets "N". Otherwise
        /// only rows with PICKED 0 get "Y", so PICKED values 0, 12 and 0 give Y, N, Y. The preview
        /// is cleared because the selection changed.
        /// </summary>
        private void Radio_Clicked(object sender, RoutedEventArgs e)
        {
            foreach (DataRow r in TList.Rows)
            {
                r["SELECTED"] = "N";
                if (All.IsChecked.Value)
                {
                    r["SELECTED"] = "Y";
                }
                else if (None.IsChecked.Value)
                {
                    r["SELECTED"] = "N";
                }
                else
                {
                    if ((int)r["PICKED"] == 0)
                    {
                        r["SELECTED"] = "Y";
                    }
                }
            }
            ClearImportItems();
            SOSGrid.RefreshGrid();
            PushSOSFocus();
        }

        /// <summary>
        /// Colours a quantity cell white on orange-red when the imported quantity is above what the
        /// warehouse holds, as with 10 against 8; other cells get null and keep normal colours.
        /// </summary>
        public DGridRowColor PickRowColor(object o, DGridColumn column)
        {
            DataRow r = (DataRow)o;
            PickGridRowColor.IsItalic = false;

            if (column.FieldName == "QUANTITY" && (decimal)r["QUANTITY"] > (decimal)r["AVAILABLE"])
            {
                PickGridRowColor.Background = Brushes.OrangeRed;
                PickGridRowColor.Foreground = Brushes.White;
                return PickGridRowColor;
            }

            return null;
        }
    }
}
