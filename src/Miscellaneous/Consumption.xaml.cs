/*
 * Records a production run as one inventory journal, posting consumed goods outward and produced
 * goods inward at each batch's standard cost. The BoMType combo picks a code from BoMTypes by
 * index. For B and C a BoM is chosen from ONEX.PRODBOM, its component lines fill the issue grid,
 * and they are rescaled whenever the produced quantity changes. For P each packed item is added by
 * hand, and its own packet BoM is expanded into components at posting time. Data lives in four
 * DataTable fields: T behind the issue grid, PT behind the component panel grid, and IT and OT,
 * the inward and outward rows that PostTransactionAsync passes to ONEX.PRODUCTIONJOURNAL.
 * Post_Trans starts BuildPayloadAsync, which posts at once for B and C; for P it opens the
 * component panel, where Continue_Save runs BuildIssuePayloadAsync to fill OT and post.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dorleno.Goods;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for Consumption.xaml
    /// </summary>
    public partial class Consumption : Window
    {
        /// <summary>
        /// Rows of the issue grid, one per BoM component (or per packed item for type P). Each
        /// holds the planned and entered quantity, the chosen batch with its conversion and
        /// standard cost, and the computed amount. Only rows with SELECTED "Y" go into the journal.
        /// </summary>
        private DataTable T;
        private DataTable IT;
        private DataTable OT;
        /// <summary>
        /// Components consumed by the packed items of a type P run, with one row per goods and
        /// batch pair, summed over all packets. QUANTITY is in undivided units and DQUANTITY in
        /// divided units.
        /// </summary>
        private DataTable PT;
        /// <summary>
        /// Choices for the BoM combo. Position 0 is always the "(None)" entry with ID 0, so a real
        /// BoM has index 1 or more.
        /// </summary>
        private ObservableCollection<GeneralClass> BoMList;
        /// <summary>
        /// Batches of the produced item, filled by GetBatches. BuildPayloadAsync indexes it with
        /// BatchList.SelectedIndex when it builds the inward row.
        /// </summary>
        private ObservableCollection<BatchItem> Batches;
        /// <summary>
        /// Output quantity of the loaded BoM header; the produced quantity must be a whole multiple
        /// of it. It is zero when no BoM is loaded.
        /// </summary>
        private decimal BoMQuantity;
        /// <summary>
        /// Last accepted produced quantity. Q_Changed puts it back into the Quantity box when a
        /// value is not a multiple of BoMQuantity.
        /// </summary>
        private decimal LastQuantity;
        /// <summary>
        /// Set at the end of Window_Loaded. The selection handlers do nothing while it is false, so
        /// events raised while the window is being built never reach tables that do not exist yet.
        /// </summary>
        private bool Started;
        /// <summary>
        /// BoM type codes, read by the BoMType combo's selected index. Index 0 means no type has
        /// been chosen and index 1 is packets. Only the codes at indexes 2 and 3 are looked up in
        /// ONEX.PRODBOM.
        /// </summary>
        private List<string> BoMTypes = ["X", "P", "B", "C"];

        public Consumption()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BoMList = [];
                Batches = [];
                // Issue grid columns. PLANNED keeps the BoM line quantity, so QUANTITY can later
                // be rescaled from it or checked against it.
                T = new DataTable();
                //Issue
                DataColumn Field = new DataColumn("SNO", typeof(Int32)); T.Columns.Add(Field);
                Field = new DataColumn("GOODS", typeof(Int32)); T.Columns.Add(Field);
                Field = new DataColumn("ISBATCH", typeof(string)); T.Columns.Add(Field);
                Field = new DataColumn("GNAME", typeof(string)); T.Columns.Add(Field);
                Field = new DataColumn("BATCH", typeof(Int32)); T.Columns.Add(Field);
                Field = new DataColumn("BNAME", typeof(string)); T.Columns.Add(Field);
                Field = new DataColumn("UNIT", typeof(string)); T.Columns.Add(Field);
                Field = new DataColumn("PLANNED", typeof(decimal)); T.Columns.Add(Field);
                Field = new DataColumn("SELECTED", typeof(string)); T.Columns.Add(Field);
                Field = new DataColumn("QUANTITY", typeof(decimal)); T.Columns.Add(Field);
                Field = new DataColumn("DIVISION", typeof(string)); T.Columns.Add(Field);
                Field = new DataColumn("CONVERSION", typeof(decimal)); T.Columns.Add(Field);
                Field = new DataColumn("RATE", typeof(decimal)); T.Columns.Add(Field);
                Field = new DataColumn("AMOUNT", typeof(decimal)); T.Columns.Add(Field);

                // Packet component columns. Unlike T, this table carries DQUANTITY, the
                // divided-unit quantity that is actually posted, and it has no PLANNED or SELECTED
                // column.
                PT = new DataTable();
                //Produced Batch
                Field = new DataColumn("SNO", typeof(Int32)); PT.Columns.Add(Field);
                Field = new DataColumn("GOODS", typeof(Int32)); PT.Columns.Add(Field);
                Field = new DataColumn("ISBATCH", typeof(string)); PT.Columns.Add(Field);
                Field = new DataColumn("GNAME", typeof(string)); PT.Columns.Add(Field);
                Field = new DataColumn("BATCH", typeof(Int32)); PT.Columns.Add(Field);
                Field = new DataColumn("BNAME", typeof(string)); PT.Columns.Add(Field);
                Field = new DataColumn("UNIT", typeof(string)); PT.Columns.Add(Field);
                Field = new DataColumn("QUANTITY", typeof(decimal)); PT.Columns.Add(Field);
                Field = new DataColumn("DIVISION", typeof(string)); PT.Columns.Add(Field);
                Field = new DataColumn("CONVERSION", typeof(decimal)); PT.Columns.Add(Field);
                Field = new DataColumn("DQUANTITY", typeof(decimal)); PT.Columns.Add(Field);
                Field = new DataColumn("RATE", typeof(decimal)); PT.Columns.Add(Field);
                Field = new DataColumn("AMOUNT", typeof(decimal)); PT.Columns.Add(Field);

                // Both export tables get the same layout because both are passed as the table type
                // ONEX.OLTRANSTYPE.
                IT = new DataTable();
                BuildExportTable(IT);
                OT = new DataTable();
                BuildExportTable(OT);

                // The combos are bound and the grids started only after every table exists,
                // because each grid is started on its DataTable.
                BoM.ItemsSource = BoMList;
                BatchList.ItemsSource = Batches;
                StartGrid();
                StartPacketGrid();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Started is set even if setup failed, so the handlers are active from here on. The
            // component panel starts hidden.
            Started = true;
            BatchBorder.Visibility = Visibility.Collapsed;
            PushFocus();
        }

        /// <summary>
        /// Adds the six columns of a journal row. SqlClient matches DataTable columns to a
        /// table-valued parameter by position, so this order has to follow the column order of
        /// ONEX.OLTRANSTYPE.
        /// </summary>
        public void BuildExportTable(DataTable IO)
        {
            IO.Columns.Add(new DataColumn("SNO",   typeof(Int32)));
            IO.Columns.Add(new DataColumn("GOODS", typeof(Int32)));
            IO.Columns.Add(new DataColumn("BATCH", typeof(Int32)));
            IO.Columns.Add(new DataColumn("QUANTITY", typeof(decimal)));
            IO.Columns.Add(new DataColumn("RATE", typeof(decimal)));
            IO.Columns.Add(new DataColumn("AMOUNT", typeof(decimal)));
        }

        private void PushFocus()
        {
            IssueGrid.Focus();
        }

        /// <summary>
        /// Shows the wait message, disables the main grid and sets the wait cursor. Each caller in
        /// this window pairs it with StopWait in a finally block.
        /// </summary>
        public void StartWait()
        {
            Message.Visibility = Visibility.Visible;
            Wait.StartWait();
            MainGrid.IsEnabled = false;
            this.Cursor = Cursors.Wait;
        }

        public void StopWait()
        {
            Message.Visibility = Visibility.Hidden;
            Wait.StopWait();
            // The main grid stays disabled while the component panel is open.
            MainGrid.IsEnabled = BatchBorder.Visibility != Visibility.Visible;
            this.Cursor = Cursors.Arrow;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reloads the produced item's batches into Batches. When no item is chosen (ID 0 or less),
        /// the list is just left empty.
        /// </summary>
        private void GetBatches()
        {
            Batches.Clear();
            if (Goods.ID > 0)
            {
                BatchItem.GetBatches(Goods.ID, Batches, false);
            }
        }

        /// <summary>
        /// Instructions shown when the packet type is chosen in BoMType_Selected.
        /// </summary>
        private string GetPacketMessage()
        {
            string Msg = "";
            Msg += "Select packed items one after the other" + "\n";
            Msg += "by clicking on the button Add a Packet Item" + "\n";
            Msg += "and enter the number of packets produced for each item." + "\n\n";
            Msg += "Once finished click on the button Post Transactions" + "\n";
            Msg += "to save the relevant inward and outward inventory transactions.";
            return Msg;
        }

        /// <summary>
        /// Defines the issue grid columns over T and hooks ProcessKey and ProcessData as its key
        /// and edit callbacks. Start is called after the columns, data source and callbacks are in
        /// place.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, IssueGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "No.";
            Column.ToolTip = "Serial Number";
            Column.FieldName = "SNO";
            Column.HorizontalContentAlignment = HorizontalAlignment.Left;
            IssueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, IssueGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Item";
            Column.Footer = "";
            Column.FieldName = "GNAME";
            Column.FillGrid = true;
            IssueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, IssueGrid);
            Column.Header = "B";
            Column.ToolTip = "Batch Maintained";
            Column.Footer = "";
            Column.FieldName = "ISBATCH";
            // ISBATCH holds "Y" or "N"; only "Y" shows as checked, and the box ignores the mouse.
            Column.GetBool = delegate (string Yn) { return Yn == "Y" ? true : false; };
            Column.AllowMouseClick = false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            IssueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, IssueGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Batch";
            Column.Footer = "";
            Column.FieldName = "BNAME";
            IssueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, IssueGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            IssueGrid.Columns.Add(Column);

            // Planned shows the BoM line quantity (scaled for packets only by the user); Quantity
            // is what will be posted.
            Column = new DGridColumn(DGridColumnType.TextBox, IssueGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Planned";
            Column.FieldName = "PLANNED";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            IssueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, IssueGrid);
            Column.Header = "S";
            Column.ToolTip = "Selected";
            Column.Footer = "";
            Column.FieldName = "SELECTED";
            // Mouse clicks are off, so SELECTED changes only through Enter or Space in ProcessKey,
            // which first checks that a batch is set.
            Column.GetBool = delegate (string Yn) { return Yn == "Y" ? true : false; };
            Column.AllowMouseClick = false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            IssueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, IssueGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.FieldName = "QUANTITY";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            IssueGrid.Columns.Add(Column);

            // Standard cost is the batch COSTRATE, taken per undivided unit, as GetRateAmount
            // shows.
            Column = new DGridColumn(DGridColumnType.TextBox, IssueGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Standard Cost";
            Column.FieldName = "RATE";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            IssueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, IssueGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "AMOUNT";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            IssueGrid.Columns.Add(Column);

            IssueGrid.BrowseData = new BrowseTable(IssueGrid, T);
            IssueGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            IssueGrid.ProcessData = new DGridProcessData(ProcessData);
            IssueGrid.Start();
        }

        /// <summary>
        /// Key callback of the issue grid for the current row. BNAME opens the batch picker,
        /// SELECTED toggles with Enter or Space, and QUANTITY opens a number box whose value comes
        /// back through ProcessData. Enter is always reported as handled. On an empty grid nothing
        /// happens and false is returned.
        /// </summary>
        public bool ProcessKey(DGrid grid, Key key)
        {
            bool Handled = false;
            bool Recalc = false;
            DataRow R = null;
            DGridColumn Column = grid.ActiveColumns[grid.CurrentColumn];

            if (grid.HasRows())
            {
                R = grid.BrowseData.GetRow(grid.CurrentRow);
            }

            if (R != null)
            {
                try
                {
                    bool IsEditKey = DGrid.IsEditKey(key);
                    // While F9 or F10 is held, no key counts as an edit key, so those shortcuts
                    // never open an editor. Enter still reaches the switch.
                    if (Keyboard.IsKeyDown(Key.F9) || Keyboard.IsKeyDown(Key.F10)) IsEditKey = false;

                    if (IsEditKey || key == Key.Enter)
                    {
                        switch (Column.FieldName)
                        {
                            // Only batch-maintained items get the picker. For other items the key
                            // is still swallowed, so their batch stays as it was loaded.
                            case "BNAME":
                                if ((string)R["ISBATCH"] == "Y")
                                {
                                    // The picker works on PR; afterwards the code reads
                                    // PR.Cancelled, PR.ID and PR.Name from it.
                                    ReturnValue PR = new ReturnValue();
                                    PR.ID = (int)R["BATCH"];
                                    PR.Goods = (int)R["GOODS"];
                                    PR.GoodsName = (string)R["GNAME"];

                                    SqlConnection Connection = null;
                                    try
                                    {
                                        Dorleno.Goods.FastBatch W = new Dorleno.Goods.FastBatch();
                                        W.RetParams = PR;
                                        W.Owner = this;
                                        W.ShowDialog();
                                        if (!(PR.Cancelled))
                                        {
                                            // The batch row is read again to get its CONVERSION
                                            // and COSTRATE, which become this row's CONVERSION and
                                            // RATE. Any count other than one row is an error, and
                                            // the row is then left unchanged.
                                            Connection = ConnectionString.GetConnection();
                                            SqlCommand Command = new SqlCommand("", Connection);
                                            Command.CommandText = "SELECT * FROM ONEX.BATCH WHERE ID = @ID";
                                            Command.Parameters.AddWithValue("@ID", PR.ID);
                                            DataSet DS = new DataSet();
                                            SqlDataAdapter DA = new SqlDataAdapter(Command);
                                            DA.Fill(DS, "T");

                                            DataTable TS = DS.Tables["T"];
                                            if (TS.Rows.Count == 1)
                                            {
                                                R["BATCH"] = PR.ID;
                                                R["BNAME"] = PR.Name;
                                                R["CONVERSION"] = TS.Rows[0]["CONVERSION"];
                                                R["RATE"] = TS.Rows[0]["COSTRATE"];
                                            }
                                            else
                                            {
                                                throw new DorlenoException("Invalid " + Settings.BatchCaption + " !");
                                            }
                                        }
                                        // Amounts are recalculated whether or not the picker was
                                        // cancelled; an exception above skips this.
                                        Recalc = true;
                                    }
                                    catch (Exception Ex)
                                    {
                                        ExceptionMessage.ShowError(Ex, this.Title);
                                    }
                                    finally
                                    {
                                        ConnectionString.CloseConnection(Connection);
                                    }
                                }
                                Handled = true;
                                break;

                            case "SELECTED":
                                if (key == Key.Enter || key == Key.Space)
                                {
                                    // A row can be toggled only once it has a batch, because
                                    // BuildPayloadAsync rejects selected rows with batch 0. The
                                    // thrown message is shown by the outer catch, and no
                                    // recalculation follows.
                                    if ((int)R["BATCH"] > 0)
                                    {
                                        R["SELECTED"] = (string)R["SELECTED"] == "Y" ? "N" : "Y";
                                    }
                                    else
                                    {
                                        throw new DorlenoException("Please select a " + Settings.BatchCaption + " first !");
                                    }
                                    Recalc = true;
                                    Handled = true;
                                }
                                break;

                            case "QUANTITY":
                                // Opens an inline number editor with the configured quantity
                                // decimals, passing along the key that was pressed.
                                IssueGrid.SetEditMode(DGridEditBoxType.NumberBox, null, true, Settings.Global.QuantityDecimals, key);
                                Handled = true;
                                break;
                        }

                        // Enter is consumed on every column, including those that have no action.
                        if (key == Key.Enter)
                        {
                            Handled = true;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }

                if (Recalc)
                {
                    Recalculate();
                }
            }
            return Handled;
        }

        private decimal GetStandardCost(int Id)
        {
            return 0;
        }

        /// <summary>
        /// Edit callback of the issue grid; it receives the value from the number box opened in
        /// ProcessKey. In packet mode (type index 1), a positive quantity must be a whole multiple
        /// of PLANNED: with PLANNED 12, 36 is accepted and 30 is rejected because 30 % 12 = 6. Zero
        /// is always accepted. On rejection the old value stays and an error is shown. Amounts are
        /// recalculated and true is returned either way.
        /// </summary>
        public bool ProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            try
            {
                DataRow R = grid.BrowseData.GetRow(grid.CurrentRow);

                switch (grid.EditColumn.FieldName)
                {
                    case "QUANTITY":
                        decimal Quantity = grid.NumberBox.Amount;
                        if (BoMType.SelectedIndex == 1)
                        {
                            if ((Quantity > 0) && ((Quantity % (decimal)grid.EditRow["PLANNED"]) > 0))
                            {
                                throw new DorlenoException("Quantity" + "\n" + "must be a multiple of the Planned Quantity !");
                            }
                            else
                            {
                                grid.EditRow["QUANTITY"] = Quantity;
                            }
                        }
                        else
                        {
                            grid.EditRow["QUANTITY"] = Quantity;
                        }
                        break;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            Recalculate();
            return true;
        }

        /// <summary>
        /// Recomputes AMOUNT for every issue row from its quantity, conversion and rate, then
        /// redraws and refocuses the grid. Called after any change to quantities, batches or
        /// selection.
        /// </summary>
        private void Recalculate()
        {
            foreach (DataRow R in T.Rows)
            {
                R["AMOUNT"] = GetRateAmount(R);
            }
            IssueGrid.RefreshGrid();
            PushFocus();
        }

        /// <summary>
        /// Cost of one row, rounded to RateRoundOff. RATE is per undivided unit, so a quantity in
        /// divided units (DIVISION "Y") is first divided by CONVERSION, with 0 taken as 1. Example:
        /// 500 divided units at conversion 1000 and rate 20 give 0.5 * 20 = 10; with DIVISION "N",
        /// 3 units at rate 20 give 60. Unselected rows are costed too, but only selected ones are
        /// posted.
        /// </summary>
        private decimal GetRateAmount(DataRow R)
        {
            decimal Quantity = (decimal)R["QUANTITY"];
            if ((string)R["DIVISION"] == "Y")
            {
                decimal Conversion = ((decimal)R["CONVERSION"] != 0 ? (decimal)R["CONVERSION"] : 1);
                Quantity /= Conversion;
            }

            decimal Rate;
            Rate = (decimal)R["RATE"];

            return Rounding.GetRounded(Quantity * Rate, Settings.Global.RateRoundOff);
        }

        /// <summary>
        /// Clears everything tied to the chosen BoM: the produced item, its batches, the BoM
        /// quantity and the issue rows. The add-goods button is enabled only for packets and the
        /// produced-item panel only for types B and C. The batch list stays locked until
        /// ReadBoMAsync decides whether the BoM fixes a batch.
        /// </summary>
        private void ResetControls()
        {
            Batches.Clear();
            Goods.ResetData();

            BoMQuantity = default;
            Quantity.OriginalAmount = BoMQuantity;
            LastQuantity = BoMQuantity;

            Multiple.Text = "";
            T.Rows.Clear();
            GoodsButton.IsEnabled = BoMTypes[BoMType.SelectedIndex] == "P" ? true : false;
            GoodsPanel.IsEnabled = BoMType.SelectedIndex > 1;
            BatchList.IsEnabled = false;
        }

        /// <summary>
        /// Runs when the BoM type changes. It resets the form and rebuilds the BoM list with
        /// "(None)" first; for types B and C it then adds that type's BoMs at the current location,
        /// ordered by name. Indexes 0 and 1 get only "(None)". Once index 0 is selected,
        /// ReadBoMAsync treats it as no BoM and only resets.
        /// </summary>
        private void BoMType_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started == true)
            {
                BoMList.Clear();
                ResetControls();

                BoMList.Add(new GeneralClass { ID = 0, Name = "(None)" });
                // In packet mode quantities are checked per row in ProcessData, and this hint
                // tells the user so.
                Multiple.Text = (BoMType.SelectedIndex == 1 ? "Quantity column should be a multiple of Planned column" : "");

                if (BoMType.SelectedIndex > 1)
                {
                    SqlConnection Connection = null;

                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        SqlCommand Command = new SqlCommand
                            (
                            "SELECT * FROM ONEX.PRODBOM WHERE TYPE = @TYPE AND LOCATION = @LOCATION" +
                            " ORDER BY NAME;", Connection
                            );
                        Command.Parameters.AddWithValue("@TYPE", BoMTypes[BoMType.SelectedIndex]);
                        Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                        DataSet DS = new DataSet();
                        SqlDataAdapter DA = new SqlDataAdapter(Command);
                        DA.Fill(DS, "T");
                        
                        foreach (DataRow R in DS.Tables["T"].Rows)
                        {
                            // If the query fails, the error is shown and only "(None)" stays in
                            // the list.
                            BoMList.Add(new GeneralClass { ID = (int)R["ID"], Name = (string)R["NAME"] });
                        }
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, "Error");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }

                if (BoMList.Count > 0) BoM.SelectedIndex = 0;
                if (BoMTypes[BoMType.SelectedIndex] == "P")
                {
                    AlertBox.MessageBoxEx(GetPacketMessage(), "Packets", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                PushFocus();
            }
        }

        /// <summary>
        /// Starts the read without awaiting it. The errors from its database work are caught and
        /// shown inside ReadBoMAsync.
        /// </summary>
        private void BoM_Selected(object sender, SelectionChangedEventArgs e)
        {
            _ = ReadBoMAsync();   
        }

        /// <summary>
        /// Loads the selected BoM. The header gives the produced item, an optional fixed batch and
        /// the BoM quantity, and the lines with INOUT 'O' become issue rows. Returns true only when
        /// the header is found and every later step succeeds. With "(None)" or an empty list it
        /// just resets the form. Recalculate runs after both success and failure, so amounts match
        /// whatever rows are in T.
        /// </summary>
        private async Task<bool> ReadBoMAsync()
        {
            bool Done = false;
            if (Started == true)
            {
                if ((BoMList.Count > 1) && (BoM.SelectedIndex > 0))
                {
                    ResetControls();
                    int BoMId = ((GeneralClass)BoM.SelectedValue).ID;
                    int BatchId = 0;
                    SqlConnection Connection = null;

                    try
                    {
                        StartWait();
                        Connection = await ConnectionString.GetConnectionAsync();
                        string Sql;
                        Sql =
                            "SELECT * FROM ONEX.PRODBOM WHERE ID = @ID;";
                        SqlCommand Command = new SqlCommand(Sql, Connection);
                        Command.Parameters.AddWithValue("@ID", BoMId);
                        DataSet DS = new DataSet();
                        SqlDataAdapter DA = new SqlDataAdapter(Command);
                        DataTable TS = await AsyncSQL.GetTable(DA);
                        if (TS.Rows.Count == 1)
                        {
                            DataRow R = TS.Rows[0];
                            Goods.ID = (int)R["GOODS"];
                            Goods.ReadData();

                            // A BATCH above 0 means the BoM fixes the produced batch: that batch
                            // must be present in Batches, and BatchList is then locked on it. With
                            // 0, the first batch is preselected and the user may change it.
                            BatchId = (int)R["BATCH"];
                            BoMQuantity = (decimal)R["QUANTITY"];
                            LastQuantity = BoMQuantity;
                            Quantity.OriginalAmount = BoMQuantity;
                            // Quantity starts at the BoM quantity, and this text states the
                            // multiple rule that Q_Changed enforces.
                            Multiple.Text = "Quantity produced must be a multiple of the BoM Quantity : " + Quantity.OriginalAmount.ToString(Settings.Global.NumberFormat);
                            GoodsPanel.IsEnabled = true;

                            GetBatches();
                            int Index = 0;
                            bool BFound = false;
                            if (BatchId > 0)
                            {
                                for(int I = 0; I < Batches.Count; I++)
                                {
                                    if(Batches[I].ID == BatchId)
                                    {
                                        Index = I;
                                        BFound = true;
                                        break;
                                    }
                                }
                                if (BFound == false)
                                {
                                    throw new DorlenoException("Selected" + "\n" + Settings.BatchCaption + " is missing !");
                                }
                            }
                            BatchList.SelectedIndex = Index;
                            BatchList.IsEnabled = (BatchId <= 0 ? true : false);

                            // Component lines of the BoM. The batch is the line's own batch if
                            // set; otherwise it is the item's default batch when the item is not
                            // batch-maintained; otherwise there is none (0, empty name, zero
                            // conversion and rate). The divided unit is shown unless DIVISION is
                            // 'N'. The command is reused, so @ID still holds the BoM ID.
                            Sql =
                                "SELECT P.GOODS, G.BATCH AS ISBATCH, IIF(B.ID IS NOT NULL, B.ID, 0) AS BATCH, G.NAME AS GNAME, " +
                                "IIF(B.NAME IS NOT NULL, B.NAME, '') AS BNAME, " +
                                "ONEX.GETUNIT(G.UNIT, IIF(P.DIVISION = 'N', 'U', 'D')) AS UNAME, " +
                                "P.QUANTITY, P.DIVISION, IIF(B.CONVERSION IS NOT NULL, B.CONVERSION, 0) AS CONVERSION, " +
                                "IIF(B.COSTRATE IS NOT NULL, B.COSTRATE, 0) AS RATE " +
                                "FROM ONEX.PRODBOMLINES AS P " +
                                "INNER JOIN ONEX.GOODS AS G ON P.GOODS = G.ID " +
                                "LEFT OUTER JOIN ONEX.BATCH AS B ON IIF(P.BATCH > 0, P.BATCH, IIF(G.BATCH = 'N', G.DEFBATCH, 0)) = B.ID " +
                                "WHERE P.PRODBOM = @ID" +
                                " AND P.INOUT = 'O';";
                            Command.CommandText = Sql;
                            DA = new SqlDataAdapter(Command);
                            TS = await AsyncSQL.GetTable(DA);

                            // Lines with zero or negative quantity are skipped, and serial numbers
                            // count only the rows that are kept. A row starts selected only when
                            // its batch is already known. PLANNED and QUANTITY both start at the
                            // line quantity, which Q_Changed later rescales.
                            int SlNo = 0;
                            foreach (DataRow S in TS.Rows)
                            {
                                decimal Q = (decimal)S["QUANTITY"];
                                if (Q > 0)
                                {
                                    DataRow SR = T.NewRow();
                                    SR["SNO"] = ++SlNo;
                                    SR["GOODS"] = (int)S["GOODS"];
                                    SR["ISBATCH"] = (string)S["ISBATCH"];
                                    SR["BATCH"] = (int)S["BATCH"];
                                    SR["GNAME"] = (string)S["GNAME"];
                                    SR["BNAME"] = (string)S["BNAME"];
                                    SR["UNIT"] = (string)S["UNAME"];
                                    SR["PLANNED"] = Q;
                                    SR["SELECTED"] = ((int)S["BATCH"] > 0 ? "Y" : "N");
                                    SR["QUANTITY"] = Q;
                                    SR["DIVISION"] = (string)S["DIVISION"];
                                    SR["CONVERSION"] = (decimal)S["CONVERSION"];
                                    SR["RATE"] = (decimal)S["RATE"];
                                    T.Rows.Add(SR);
                                }
                            }

                            Done = true;
                        }
                        else
                        {
                            throw new DorlenoException("Invalid BoM !");
                        }
                    }
                    catch (Exception Ex)
                    {
                        Done = false;
                        ExceptionMessage.ShowError(Ex, "Error");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                        // The grid is reset even after a failure, so it shows whatever rows were
                        // added before the error.
                        IssueGrid.Reset();
                        StopWait();
                    }
                }
                else
                {
                    ResetControls();
                }
                Recalculate();
                PushFocus();
            }
            return Done;
        }

        /// <summary>
        /// Add a Packet Item button. The task is discarded, and GetGoodsAsync shows its own errors.
        /// </summary>
        private void Add_Goods(object sender, RoutedEventArgs e)
        {
            _ = GetGoodsAsync();
        }

        /// <summary>
        /// Adds one packed item to T in packet mode. The goods picker is filtered to items with a
        /// packet BoM at this location. The query then joins the item to that BoM to get the batch,
        /// resolved as in ReadBoMAsync but from the BoM header, and the BoM quantity. Exactly one
        /// row must match and its quantity must be positive; zero or several rows both end in the
        /// no-BoM message. The BoM quantity fills both PLANNED and QUANTITY.
        /// </summary>
        private async Task<bool> GetGoodsAsync()
        {
            bool done = false;
            StartWait();
            SqlConnection Connection = null;

            try
            {
                ReturnValue PR = new ReturnValue();
                // The filter is an SQL condition that calls ONEX.HASBOM with the location, each
                // candidate ID and type 'P'.
                PR.Filter = "ONEX.HASBOM(" + Settings.Location.ToString() + ", ID, 'P') = 'Y'";

                Dorleno.Goods.FastGoods W = new Dorleno.Goods.FastGoods();
                W.RetParams = PR;
                W.Owner = this;
                W.ShowDialog();
                if (!(PR.Cancelled))
                {
                    string Sql =
                        "SELECT G.ID AS GOODS, G.BATCH AS ISBATCH, IIF(B.ID IS NOT NULL, B.ID, 0) AS BATCH, G.NAME AS GNAME, " +
                        "IIF(B.NAME IS NOT NULL, B.NAME, '') AS BNAME, ONEX.GETUNIT(G.UNIT, 'U') AS UNAME, " +
                        "IIF(B.CONVERSION IS NOT NULL, B.CONVERSION, 0) AS CONVERSION, " +
                        "IIF(B.COSTRATE IS NOT NULL, B.COSTRATE, 0) AS RATE, P.QUANTITY FROM ONEX.GOODS AS G " +
                        "INNER JOIN ONEX.PRODBOM AS P ON P.GOODS = @GOODS LEFT OUTER JOIN ONEX.BATCH AS B " +
                        "ON IIF(P.BATCH > 0, P.BATCH, IIF(G.BATCH = 'N', G.DEFBATCH, 0)) = B.ID WHERE G.ID = @GOODS" +
                        " AND P.TYPE = 'P' AND P.LOCATION = @LOCATION;";

                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Command = new SqlCommand(Sql, Connection);
                    Command.Parameters.AddWithValue("@GOODS", PR.ID);
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    DataSet DS = new DataSet();
                    SqlDataAdapter DA = new SqlDataAdapter(Command);
                    DataTable TS = await AsyncSQL.GetTable(DA);

                    if (TS.Rows.Count == 1)
                    {
                        DataRow R = TS.Rows[0];
                        decimal Quantity = (decimal)R["QUANTITY"];
                        if(Quantity > 0)
                        {
                            DataRow SR = T.NewRow();
                            // The serial number follows the current row count, so adding the same
                            // item twice gives two rows. BuildPayloadAsync later sums their
                            // components in PT.
                            SR["SNO"] = T.Rows.Count + 1;
                            SR["GOODS"] = (int)R["GOODS"];
                            SR["ISBATCH"] = (string)R["ISBATCH"];
                            SR["BATCH"] = (int)R["BATCH"];
                            SR["GNAME"] = (string)R["GNAME"];
                            SR["BNAME"] = (string)R["BNAME"];
                            SR["UNIT"] = (string)R["UNAME"];
                            SR["SELECTED"] = ((int)R["BATCH"] > 0 ? "Y" : "N");
                            SR["CONVERSION"] = (decimal)R["CONVERSION"];
                            SR["RATE"] = (decimal)R["RATE"];
                            SR["PLANNED"] = Quantity;
                            SR["QUANTITY"] = Quantity;
                            // Packed items are always counted in undivided units.
                            SR["DIVISION"] = "N";
                            T.Rows.Add(SR);
                            done = true;
                        }
                        else
                        {
                            throw new DorlenoException("BoM Quantity" + "\n" + "of the selected item is zero !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("The selected item" + "\n" + "has no BoM (Packet) !");
                    }
                }
            }
            catch (Exception Ex)
            {
                done = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // The grid is reset only when a row was added, so a cancelled or failed pick
                // leaves it as it was.
                if (done){
                    IssueGrid.Reset();
                }
                StopWait();
            }
            Recalculate();
            return done;
        }

        /// <summary>
        /// Handles changes to the produced quantity for types B and C once a BoM is loaded. A value
        /// that is not a multiple of BoMQuantity is refused, and the box goes back to LastQuantity.
        /// Otherwise every issue row is rescaled by produced / BoM quantity: with BoMQuantity 50,
        /// entering 150 gives factor 3, so a line planned at 2 becomes 6. Entering 120 leaves 20
        /// over and is refused. Rescaling overwrites any quantity typed in the grid.
        /// </summary>
        private void Q_Changed(object sender, RoutedEventArgs e)
        {
            if ((Started == true) && (BoMType.SelectedIndex > 1) && (BoMList.Count > 1) && (BoM.SelectedIndex > 0))
            {
                if (Quantity.Amount % BoMQuantity > 0)
                {
                    AlertBox.MessageBoxEx("Quantity" +
                        "\n" + "must be a multiple of the BoM Quantity !" +
                        "\n" + BoMQuantity.ToString(Settings.Global.QuantityFormat), "Quantity", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Quantity.OriginalAmount = LastQuantity;
                }
                else
                {
                    LastQuantity = Quantity.Amount;
                    decimal Factor = LastQuantity / BoMQuantity;

                    foreach (DataRow R in T.Rows)
                    {
                        R["QUANTITY"] = Factor * (decimal)R["PLANNED"];
                    }
                    Recalculate();
                }
            }  
            PushFocus();
        }

        /// <summary>
        /// Builds the journal rows from T and posts them. A validation error stops the build and is
        /// shown, and nothing is posted. For types B and C, selected rows go to OT and the produced
        /// item to IT, and posting follows at once. For packets, selected rows go to IT and their
        /// BoM components are expanded into PT; the component panel then opens, and posting waits
        /// for Continue_Save.
        /// </summary>
        public async Task<bool> BuildPayloadAsync()
        {
            string BT = "X";
            // All three tables are cleared first, so a new attempt after an error or a closed
            // panel starts from scratch.
            IT.Rows.Clear();
            OT.Rows.Clear();
            PT.Rows.Clear();

            int SlNo = 0;
            bool showConfirm = false;
            bool Done = false;
            SqlConnection Connection = null;

            try
            {
                StartWait();

                // Index 0 ("X") counts as no type; from here on the type code is read from
                // BoMTypes.
                if (BoMType.SelectedIndex > 0)
                {
                    BT = BoMTypes[BoMType.SelectedIndex];
                }
                else
                {
                    throw new DorlenoException("Select a BoM Type" + "\n" + "before continuing !");
                }

                // Packets have no BoM in the combo, so only types B and C need one selected.
                if ((BT != "P") && (BoM.SelectedIndex < 1))
                {
                    throw new DorlenoException("Select a BoM" + "\n" + "before continuing !");
                }

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand("", Connection);

                SlNo = 0;
                foreach (DataRow S in T.Rows)
                {
                    if ((string)S["SELECTED"] == "Y")
                    {
                        // Each selected row needs an item, a batch, a non-zero quantity and a
                        // non-zero cost. The first row that fails stops the whole build, and its
                        // serial number appears in the message.
                        if (((int)S["GOODS"] == 0) || ((int)S["BATCH"] == 0))
                        {
                            throw new DorlenoException(((int)S["SNO"]).ToString() + ". " +
                                (string)S["GNAME"] + "\n" + "Item or its" + " " + Settings.BatchCaption + " is not selected !");
                        }

                        if (((decimal)S["QUANTITY"] == 0) || ((decimal)S["RATE"] == 0))
                        {
                            throw new DorlenoException(((int)S["SNO"]).ToString() + ". " +
                                (string)S["GNAME"] + "\n" + "Quantity or Standard Cost can not be zero !");
                        }

                        // For packets the picked rows are the produced goods and go inward. For
                        // other recipe types they are the consumed components and go outward.
                        // BuildIssuePayloadAsync fills the outward side for packets later, from PT.
                        DataRow TO = (BT == "P" ? IT.NewRow() : OT.NewRow());
                        TO["SNO"] = ++SlNo;
                        TO["GOODS"] = S["GOODS"];
                        TO["BATCH"] = S["BATCH"];
                        TO["QUANTITY"] = S["QUANTITY"];
                        TO["RATE"] = S["RATE"];
                        // The amount uses the row's quantity before the unit change below, so it
                        // matches the grid.
                        TO["AMOUNT"] = GetRateAmount(S);

                        // Posted quantities are in divided units, so a row in undivided units is
                        // multiplied by CONVERSION (0 taken as 1). Example: 2 units at conversion
                        // 12 and rate 5 post as 24 with amount 10. The same goods entered as 24
                        // divided units also post as 24, with amount 24 / 12 * 5 = 10.
                        if ((string)S["DIVISION"] == "N")
                        {
                            TO["QUANTITY"] = (decimal)TO["QUANTITY"] *
                                ((decimal)S["CONVERSION"] > 0 ? (decimal)S["CONVERSION"] : 1);
                        }

                        if (BT == "P")
                        {
                            IT.Rows.Add(TO);
                        }
                        else
                        {
                            OT.Rows.Add(TO);
                        }

                        if (BT == "P")
                        {
                            // Finds the item's packet BoM at this location; without one the build
                            // stops. If several match, ExecuteScalar returns the ID from the first
                            // row returned.
                            string Sql = "SELECT ID FROM ONEX.PRODBOM WHERE GOODS = @GOODS AND TYPE = 'P' AND LOCATION = @LOCATION;";
                            Command.CommandText = Sql;
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@GOODS", (int)S["GOODS"]);
                            Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                            object RET = Command.ExecuteScalar();
                            int Id = 0;
                            if (RET != null)
                            {
                                Id = (int)RET;
                            }
                            else
                            {
                                throw new DorlenoException(((int)S["SNO"]).ToString() + ". " +
                                    (string)S["GNAME"] + "\n" + "does NOT have a BoM of type Packet !");
                            }

                            // Component lines (INOUT 'O') of that packet BoM, with batches
                            // resolved as in ReadBoMAsync. The unit name is read directly from
                            // ONEX.UNIT.
                            Sql =
                                "SELECT G.ID AS GOODS, G.BATCH AS ISBATCH, G.NAME AS GNAME, " +
                                "IIF(B.ID IS NOT NULL, B.ID, 0) AS BATCH, IIF(B.NAME IS NOT NULL, B.NAME, '') AS BNAME, " +
                                "U.UNIT AS UNAME, IIF(B.CONVERSION IS NOT NULL, B.CONVERSION, 0) AS CONVERSION, " +
                                "IIF(B.COSTRATE IS NOT NULL, B.COSTRATE, 0) AS RATE, P.QUANTITY, P.DIVISION, 0 AS AMOUNT " +
                                "FROM ONEX.PRODBOMLINES AS P " +
                                "INNER JOIN ONEX.GOODS AS G ON P.GOODS = G.ID " +
                                "INNER JOIN ONEX.UNIT AS U ON G.UNIT = U.ID " +
                                "LEFT OUTER JOIN ONEX.BATCH AS B ON IIF(P.BATCH > 0, P.BATCH, IIF(G.BATCH = 'N', G.DEFBATCH, 0)) = B.ID " +
                                "WHERE P.PRODBOM = @PRODBOM" +
                                " AND P.INOUT = 'O'";
                            Command.CommandText = Sql;
                            Command.Parameters.Clear();
                            Command.Parameters.AddWithValue("@PRODBOM", Id);

                            DataSet DS = new DataSet();
                            SqlDataAdapter DA = new SqlDataAdapter(Command);
                            DataTable TS = await AsyncSQL.GetTable(DA);

                            if (TS.Rows.Count == 0)
                            {
                                throw new DorlenoException(((int)S["SNO"]).ToString() + ". " +
                                    (string)S["GNAME"] + "\n" + "BoM has no components !");
                            }

                            // Each component is merged into PT by goods and batch. A component
                            // shared by several packed items, or listed twice, ends up in one row
                            // with summed quantities.
                            foreach (DataRow Q in TS.Rows)
                            {
                                // S is the packed-item row. Its quantity is already known to be
                                // non-zero from the check above, so only a negative quantity
                                // reaches the else branch.
                                if ((decimal)S["QUANTITY"] > 0)
                                {
                                    DataRow BR = null;
                                    foreach (DataRow R in PT.Rows)
                                    {
                                        if (((int)R["GOODS"] == (int)Q["GOODS"]) && ((int)R["BATCH"] == (int)Q["BATCH"]))
                                        {
                                            BR = R;
                                            break;
                                        }
                                    }

                                    if (BR == null)
                                    {
                                        BR = PT.NewRow();
                                        BR["GOODS"] = (int)Q["GOODS"];
                                        BR["ISBATCH"] = (string)Q["ISBATCH"];
                                        BR["BATCH"] = (int)Q["BATCH"];
                                        BR["GNAME"] = (string)Q["GNAME"];
                                        BR["BNAME"] = (string)Q["BNAME"];
                                        BR["UNIT"] = (string)Q["UNAME"];
                                        BR["CONVERSION"] = (decimal)Q["CONVERSION"];
                                        BR["RATE"] = (decimal)Q["RATE"];
                                        BR["QUANTITY"] = 0;
                                        BR["DQUANTITY"] = 0;
                                        PT.Rows.Add(BR);
                                    }
                                    // Qty is the line quantity in undivided units and DQty the
                                    // same in divided units. A divided line (DIVISION "Y") is
                                    // divided by CONVERSION to get Qty; an undivided line is
                                    // multiplied by it to get DQty. In both cases 0 is taken as 1.
                                    decimal Qty = (decimal)Q["QUANTITY"];
                                    decimal DQty = (decimal)Q["QUANTITY"];
                                    if ((string)Q["DIVISION"] == "Y")
                                    {
                                        Qty = Qty / ((decimal)Q["CONVERSION"] > 0 ? (decimal)Q["CONVERSION"] : 1);
                                    }
                                    else
                                    {
                                        DQty = Qty * ((decimal)Q["CONVERSION"] > 0 ? (decimal)Q["CONVERSION"] : 1);
                                    }

                                    // Both are scaled by produced / planned. Example: packet BoM
                                    // quantity 10 with 30 produced gives factor 3, so a line of 2
                                    // undivided units at conversion 12 adds 6 to QUANTITY and 72
                                    // to DQUANTITY.
                                    BR["QUANTITY"] = (decimal)BR["QUANTITY"] + Qty * ((decimal)S["QUANTITY"] / (decimal)S["PLANNED"]);
                                    BR["DQUANTITY"] = (decimal)BR["DQUANTITY"] + DQty * ((decimal)S["QUANTITY"] / (decimal)S["PLANNED"]);
                                }
                                else
                                {
                                    throw new DorlenoException(((int)S["SNO"]).ToString() + ". " +
                                        (string)S["GNAME"] + "\n" + "Quantity is zero !");
                                }
                            }
                        }
                    }
                    else
                    {
                        // For packets, an unselected row stops the build. Other types simply skip
                        // unselected components.
                        if (BT == "P")
                        {
                            throw new DorlenoException(((int)S["SNO"]).ToString() + ". " +
                                (string)S["GNAME"] + "\n" + "Plese select this item or remove it from the list !");
                        }
                    }
                }

                // Packets need at least one packed item and at least one component row.
                if (BT == "P")
                {
                    if ((IT.Rows.Count == 0) || (PT.Rows.Count == 0))
                    {
                        throw new DorlenoException("No data for posting transactions !");
                    }
                    int BNo = 0;
                    foreach (DataRow R in PT.Rows)
                    {
                        R["SNO"] = ++BNo;
                        // This amount is not rounded. BuildIssuePayloadAsync rounds the posted OT
                        // amount, and IssueRecalculate rounds it after an edit in the panel.
                        R["AMOUNT"] = (decimal)R["QUANTITY"] * (decimal)R["RATE"];

                        if (((int)R["BATCH"] == 0) || ((decimal)R["RATE"] == 0))
                        {
                            showConfirm = true;
                        }
                    }
                    ProBatchGrid.Reset();
                    // showConfirm is true on every packet path that gets here, so packets always
                    // go through the component panel.
                    showConfirm = true;
                }
                else
                {
                    // For types B and C, the produced item needs a chosen item, at least one
                    // batch, a positive batch cost and a positive quantity. Its amount is quantity
                    // times batch cost, rounded. Only then is the quantity multiplied by the batch
                    // conversion (0 taken as 1), so it posts in divided units like the components.
                    if((Goods.ID > 0) && (Batches.Count > 0) && (Batches[BatchList.SelectedIndex].COSTRATE > 0) && (Quantity.Amount > 0))
                    {
                        DataRow TO = IT.NewRow();
                        TO["SNO"] = 1;
                        TO["GOODS"] = Goods.ID;
                        TO["BATCH"] = Batches[BatchList.SelectedIndex].ID;
                        TO["QUANTITY"] = Quantity.Amount;
                        TO["RATE"] = Batches[BatchList.SelectedIndex].COSTRATE;
                        TO["AMOUNT"] = Rounding.GetRounded((decimal)TO["QUANTITY"] * (decimal)TO["RATE"], Settings.Global.RateRoundOff);
                        TO["QUANTITY"] = (decimal)TO["QUANTITY"] * (Batches[BatchList.SelectedIndex].Conversion > 0 ? Batches[BatchList.SelectedIndex].Conversion : 1);
                        IT.Rows.Add(TO);
                    }
                    else
                    {
                        throw new DorlenoException("Item produced is not selected" + "\n" +
                            "or its Quantity or Cost (Standard Cost) is zero !");
                    }

                    // The outward side needs at least one selected component.
                    if ((IT.Rows.Count == 0) || (OT.Rows.Count == 0))
                    {
                        throw new DorlenoException("No data for posting transactions !");
                    }
                }

                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                // StopWait runs before the panel is shown below, so it re-enables MainGrid; the
                // panel code then disables it again.
                StopWait();
            }

            // Types B and C post straight away. PostTransactionAsync sets and clears its own wait
            // state.
            if (Done && !showConfirm)
            {
                Done = await PostTransactionAsync();
            }

            // Opens the component panel over a disabled main grid. PCancel_Click closes it;
            // Continue_Save posts from it.
            if(showConfirm)
            {
                MainGrid.IsEnabled = false;
                BatchBorder.Visibility = Visibility.Visible;
                ProBatchGrid.Reset();
                PushIssueFocus();
            }
            return Done;
        }

        /// <summary>
        /// Post Transactions button. It asks for confirmation, showing the journal date, then
        /// starts BuildPayloadAsync without awaiting it. Answering No just returns focus to the
        /// issue grid.
        /// </summary>
        private void Post_Trans(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Are you sure you want to post" + "\n" +
                "Inventory Inward and Inventory Outward" + "\n" + 
                "transactions ?" + "\n\n" +
                "Date of Transactions : " + Date.Date.Value.ToString(Settings.Global.DateFormatString), "Post Transactions", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _ = BuildPayloadAsync();
            }
            else
            {
                PushFocus();
            }
        }

              
        /// <summary>
        /// Defines the component panel grid over PT, with ProcessIssueKey and ProcessIssueData as
        /// callbacks. Its Quantity column is QUANTITY in undivided units; the DQUANTITY that gets
        /// posted is not shown.
        /// </summary>
        public void StartPacketGrid()
        {
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, ProBatchGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "No.";
            Column.ToolTip = "Serial Number";
            Column.FieldName = "SNO";
            Column.HorizontalContentAlignment = HorizontalAlignment.Left;
            ProBatchGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProBatchGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Item";
            Column.Footer = "";
            Column.FieldName = "GNAME";
            Column.FillGrid = true;
            ProBatchGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.CheckBox, ProBatchGrid);
            Column.Header = "B";
            Column.ToolTip = "Batch Maintained";
            Column.Footer = "";
            Column.FieldName = "ISBATCH";
            Column.GetBool = delegate (string Yn) { return Yn == "Y" ? true : false; };
            Column.AllowMouseClick = false;
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            ProBatchGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProBatchGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Batch";
            Column.Footer = "";
            Column.FieldName = "BNAME";
            ProBatchGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProBatchGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Unit";
            Column.Footer = "";
            Column.FieldName = "UNIT";
            ProBatchGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProBatchGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Quantity";
            Column.FieldName = "QUANTITY";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.QuantityFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProBatchGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProBatchGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Cost";
            Column.FieldName = "RATE";
            Column.ToolTip = "Standard Cost";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProBatchGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ProBatchGrid);
            Column.DataType = DGridDataType.Decimal;
            Column.Header = "Amount";
            Column.FieldName = "AMOUNT";
            Column.Decimals = Settings.Global.Decimals;
            Column.FormatString = Settings.Global.NumberFormat;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ProBatchGrid.Columns.Add(Column);

            ProBatchGrid.BrowseData = new BrowseTable(ProBatchGrid, PT);
            ProBatchGrid.ProcessKey = new DGridProcessKey(ProcessIssueKey);
            ProBatchGrid.ProcessData = new DGridProcessData(ProcessIssueData);
            ProBatchGrid.Start();
        }

        private void PushIssueFocus()
        {
            ProBatchGrid.Focus();
        }

        /// <summary>
        /// Key callback of the component panel; only BNAME reacts. For a batch-maintained component
        /// it opens the batch picker and, unless the picker is cancelled, copies the chosen batch's
        /// ID, name, CONVERSION and COSTRATE into the row and recalculates. Enter is always
        /// consumed. On an empty grid false is returned.
        /// </summary>
        public bool ProcessIssueKey(DGrid grid, Key key)
        {
            bool Handled = false;
            bool Recalc = false;
            DataRow R = null;
            DGridColumn Column = grid.ActiveColumns[grid.CurrentColumn];

            if (grid.HasRows())
            {
                R = grid.BrowseData.GetRow(grid.CurrentRow);
            }

            if (R != null)
            {
                try
                {
                    bool IsEditKey = DGrid.IsEditKey(key);
                    // As in ProcessKey, a held F9 or F10 stops a key from counting as an edit key.
                    if (Keyboard.IsKeyDown(Key.F9) || Keyboard.IsKeyDown(Key.F10)) IsEditKey = false;

                    if (IsEditKey || key == Key.Enter)
                    {
                        if (Column.FieldName == "BNAME")
                        {
                            if ((string)R["ISBATCH"] == "Y")
                            {
                                ReturnValue PR = new ReturnValue();
                                PR.ID = (int)R["BATCH"];
                                PR.Goods = (int)R["GOODS"];
                                PR.GoodsName = (string)R["GNAME"];

                                SqlConnection Connection = null;
                                try
                                {
                                    Dorleno.Goods.FastBatch W = new Dorleno.Goods.FastBatch();
                                    W.RetParams = PR;
                                    W.Owner = this;
                                    W.ShowDialog();
                                    if (!(PR.Cancelled))
                                    {
                                        Connection = ConnectionString.GetConnection();
                                        SqlCommand Command = new SqlCommand("", Connection);
                                        Command.CommandText = "SELECT * FROM ONEX.BATCH WHERE ID = @ID";
                                        Command.Parameters.AddWithValue("@ID", PR.ID);
                                        DataSet DS = new DataSet();
                                        SqlDataAdapter DA = new SqlDataAdapter(Command);
                                        DA.Fill(DS, "T");

                                        DataTable TS = DS.Tables["T"];
                                        if (TS.Rows.Count == 1)
                                        {
                                            R["BATCH"] = PR.ID;
                                            R["BNAME"] = PR.Name;
                                            R["CONVERSION"] = TS.Rows[0]["CONVERSION"];
                                            R["RATE"] = TS.Rows[0]["COSTRATE"];
                                        }
                                        else
                                        {
                                            throw new DorlenoException("Invalid " + Settings.BatchCaption + " !");
                                        }
                                        Recalc = true;
                                    }
                                }
                                catch (Exception Ex)
                                {
                                    ExceptionMessage.ShowError(Ex, this.Title);
                                }
                                finally
                                {
                                    ConnectionString.CloseConnection(Connection);
                                }
                            }
                            Handled = true;
                        }

                        if (key == Key.Enter)
                        {
                            Handled = true;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Error");
                }

                if (Recalc)
                {
                    IssueRecalculate();
                }
            }
            return Handled;
        }

        /// <summary>
        /// Edit callback of the component panel. ProcessIssueKey opens no editor, and this method
        /// only recalculates the amounts and returns true.
        /// </summary>
        public bool ProcessIssueData(DGrid grid, DGridEditBoxType EditType)
        {
            try
            {
                DataRow R = grid.BrowseData.GetRow(grid.CurrentRow);
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }

            IssueRecalculate();
            return true;
        }

        /// <summary>
        /// Amount of each component is QUANTITY (undivided units) times RATE, rounded to
        /// RateRoundOff; the panel grid is then redrawn and refocused.
        /// </summary>
        private void IssueRecalculate()
        {
            foreach (DataRow R in PT.Rows)
            {
                R["AMOUNT"] = Rounding.GetRounded(((decimal)R["QUANTITY"] * (decimal)R["RATE"]), Settings.Global.RateRoundOff);
            }
            ProBatchGrid.RefreshGrid();
            PushIssueFocus();
        }

        /// <summary>
        /// Closes the component panel without posting. IT, OT and PT keep their rows until the next
        /// BuildPayloadAsync clears them.
        /// </summary>
        private void PCancel_Click(object sender, RoutedEventArgs e)
        {
            BatchBorder.Visibility = Visibility.Collapsed;
            MainGrid.IsEnabled = true;
        }

        /// <summary>
        /// Sends IT and OT together in one call to ONEX.PRODUCTIONJOURNAL, along with the operator,
        /// session, location and the form's journal date. The command has no client time limit
        /// (CommandTimeout 0). On success it shows a confirmation, closes the window and returns
        /// true. On failure the error is shown and the window stays open.
        /// </summary>
        public async Task<bool> PostTransactionAsync()
        {
            SqlConnection Connection = null;

            StartWait();
            bool Done = false;

            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                using SqlCommand Command =
                    new SqlCommand(
                        "EXEC ONEX.PRODUCTIONJOURNAL @OPERATOR, @SESSION, @LOCATION, @DATE, @REVERSEDATE, @INW, @OUT, @NID OUTPUT, @NNUMBER OUTPUT; ", Connection)
                    { CommandTimeout = 0 };
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                // The date is passed twice: as the date alone and as the string
                // GetReverseDateString builds from that same date.
                Command.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(Date.Date.Value));
                Command.Parameters.AddWithValue("@REVERSEDATE", DateExtension.GetReverseDateString(DateExtension.GetJustDate(Date.Date.Value)));

                // Both tables go as table-valued parameters of type ONEX.OLTRANSTYPE, so their
                // columns must keep the BuildExportTable layout.
                Command.Parameters.Add("@INW", SqlDbType.Structured);
                Command.Parameters["@INW"].TypeName = "ONEX.OLTRANSTYPE";
                Command.Parameters["@INW"].Value = IT;

                Command.Parameters.Add("@OUT", SqlDbType.Structured);
                Command.Parameters["@OUT"].TypeName = "ONEX.OLTRANSTYPE";
                Command.Parameters["@OUT"].Value = OT;

                Command.Parameters.Add("@NID", SqlDbType.Int);
                Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                Command.Parameters.Add("@NNUMBER", SqlDbType.VarChar, 20);
                Command.Parameters["@NNUMBER"].Direction = ParameterDirection.Output;

                await Command.ExecuteNonQueryAsync();
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Post Transactions");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
            }

            if (Done)
            {
                if (Done)
                {
                    AlertBox.MessageBoxEx("Posted" + '\n' +
                        "Production Documents.", "Success",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                this.Close();
            }

            return Done;
        }

        /// <summary>
        /// Second posting step for packets, run from the panel. It turns each PT row into an
        /// outward row and then posts. Every component needs goods, a batch, a non-zero quantity
        /// and a non-zero cost, so a batch or cost left at 0 in the panel must be filled in before
        /// continuing. No database connection is opened here; PostTransactionAsync opens its own.
        /// </summary>
        public async Task<bool> BuildIssuePayloadAsync()
        {
            // Only the outward table is rebuilt. The inward rows from BuildPayloadAsync are kept
            // and sent together with it in one journal.
            OT.Rows.Clear();
            int SlNo = 0;
            bool Done = false;

            try
            {
                StartWait();

                foreach (DataRow S in PT.Rows)
                {
                    if (((int)S["GOODS"] == 0) || ((int)S["BATCH"] == 0))
                    {
                        throw new DorlenoException(((int)S["SNO"]).ToString() + ". " +
                            (string)S["GNAME"] + "\n" + "Item or its" + " " + Settings.BatchCaption + " is not selected !");
                    }

                    if (((decimal)S["QUANTITY"] == 0) || ((decimal)S["RATE"] == 0))
                    {
                        throw new DorlenoException(((int)S["SNO"]).ToString() + ". " +
                            (string)S["GNAME"] + "\n" + "Quantity or Cost (Standard Cost) can not be zero !");
                    }

                    DataRow TO = OT.NewRow();
                    TO["SNO"] = ++SlNo;
                    TO["GOODS"] = S["GOODS"];
                    TO["BATCH"] = S["BATCH"];
                    // The posted quantity is DQUANTITY in divided units, while the amount is
                    // rounded from QUANTITY times RATE. Example: 6 undivided units at conversion
                    // 12 and cost 5 post as quantity 72 with amount 30.
                    TO["QUANTITY"] = S["DQUANTITY"];
                    TO["RATE"] = S["RATE"];
                    TO["AMOUNT"] = Rounding.GetRounded(((decimal)S["QUANTITY"] * (decimal)S["RATE"]), Settings.Global.RateRoundOff);
                    OT.Rows.Add(TO);
                }

                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                StopWait();
            }

            // Posting happens only when every row passed. If it fails, the panel stays open with
            // its rows so a batch can be fixed and Continue pressed again.
            if (Done)
            {
                Done = await PostTransactionAsync();
            }

            return Done;
        }

        /// <summary>
        /// Continue button of the component panel; the task is discarded, and
        /// BuildIssuePayloadAsync shows its own errors.
        /// </summary>
        private void Continue_Save(object sender, RoutedEventArgs e)
        {
            _ = BuildIssuePayloadAsync();
        }
    }
}
