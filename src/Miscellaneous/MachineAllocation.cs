/*
 * Shows one production order and lets the user book time on its machines day by day. Loading runs
 * ReadDataAsync, which fills the order caption, the allowed date range and the Machines list from
 * the database, then calls ReadScheduling. Each time the selected machine or the shown day
 * changes, GetScheduling refills Usage (the machine's bookings on that day), the day line slots,
 * each machine's allocated minutes and the Schedule list of this order's bookings on the selected
 * machine. The grids and the schedule list are built once over the Machines, Usage and Schedule
 * collections, which are later cleared and refilled in place rather than replaced. Adding goes
 * through a dialog and deleting through a stored procedure, and both are followed by
 * ReadScheduling.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class MachineAllocation : Window
    {
        // ** Init

        // Private
        private Machine Machine;
        /// <summary>
        /// First and last days the date picker may reach, set from the order's STARTED and ENDED
        /// columns; EndDate falls back to Settings.Global.EndAllDate while the order is still open.
        /// </summary>
        private DateTime StartDate;
        private DateTime EndDate;
        // Public
        public Int32 Production;
        /// <summary>
        /// Together with IsEnded and a successful load, this decides whether ButtonPanel is
        /// enabled: only approved orders that have not ended can be changed.
        /// </summary>
        private Boolean IsApproved;
        private Boolean IsEnded;
        /// <summary>
        /// Machine rows of this order for MPSHGrid; filled once in ReadDataAsync, with their
        /// Allocated values recomputed on each GetScheduling.
        /// </summary>
        private List<Object> Machines;
        /// <summary>
        /// Bookings of the selected machine on the shown day, for all orders, shown in MDSHGrid.
        /// </summary>
        private List<Object> Usage;
        /// <summary>
        /// All bookings of this order on the selected machine, bound to SchList; its first item is
        /// a heading row with literal captions.
        /// </summary>
        private ObservableCollection<MachineUse> Schedule;
        /// <summary>
        /// Guard for GetScheduling: 1 while a read is running and 0 otherwise, switched only
        /// through Interlocked.Exchange.
        /// </summary>
        private Int32 InProcess;
        private Boolean Started;

        // ** Constructor

        public MachineAllocation()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ** Window/Form Events

        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            try
            {
                // The collections must exist before the grids are started, because StartUseGrid
                // and StartMachineGrid pass Usage and Machines to their BrowseList, and the code
                // afterwards only clears and refills these same objects.
                Machines = new();
                Usage = new();
                Schedule = new();
                // A fresh Machine gives GridAfterPaint an old Id to compare with on the first
                // paint.
                Machine = new();
                SchList.ItemsSource = Schedule;
                this.StartUseGrid();
                this.StartMachineGrid();
            }
            catch (Exception Except)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Except, this.Title);
            }
            // This runs outside the try and is not awaited, so the data load starts even when grid
            // setup failed; ReadDataAsync catches and shows its own errors.
            this.ReadDataAsync();
        }

        private void Window_Close(Object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // ** Methods

        private void PushFocus() => MPSHGrid.Focus();

        // ** GUI

        private void StartWait()
        {
            // Disables the whole window while a query runs, so the date arrows, grids and buttons
            // can't start another action; StopWait reverses each step.
            this.IsEnabled = false;
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
        }

        private void StopWait()
        {
            this.IsEnabled = true;
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;
            Message.Visibility = Visibility.Hidden;
        }

        private void Prev_Date(Object sender, MouseButtonEventArgs e)
        {
            // Moves back one day only while the shown day is after StartDate. With StartDate on
            // the 3rd, a shown 4th goes to the 3rd and a shown 3rd stays put, so navigation stays
            // inside the order's range.
            if (Date.Date.Value.GetJustDate() > StartDate)
            {
                Date.Date = Date.Date.Value.AddDays(-1);
                this.ReadScheduling();
            }
        }

        private void Next_Date(Object sender, MouseButtonEventArgs e)
        {
            // Mirror of Prev_Date: steps forward only while the shown day is before EndDate, which
            // for an open order is Settings.Global.EndAllDate.
            if (Date.Date.Value.GetJustDate() < EndDate)
            {
                Date.Date = Date.Date.Value.AddDays(1);
                this.ReadScheduling();
            }
        }

        private void ReadScheduling()
        {
            // Updates the weekday label, then starts GetScheduling without awaiting it. That
            // method returns at once when no machine is selected or another read is still running.
            WeekDay.Text = Date.Date.Value.DayOfWeek.ToString();
            this.GetScheduling();
        }


        // ** Grids

        public void StartMachineGrid()
        {
            // Activity
            DGridColumn Col = new(DGridColumnType.TextBox, MPSHGrid);
            // Columns bind by FieldName to the Name, Minutes, Duration and Allocated properties of
            // the Machine objects in Machines.
            Col.DataType = DGridDataType.String;
            Col.Header = "Activity";
            Col.Footer = "";
            Col.FieldName = "Name";
            Col.FillGrid = true;
            MPSHGrid.Columns.Add(Col);

            // Minutes
            Col = new(DGridColumnType.TextBox, MPSHGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "Required";
            Col.ToolTip = "In Minutes";
            // Minutes is the machine time the order requires, read from PRODUCTIONMACHINE.MINUTES.
            // Allocated is the booked total computed in GetScheduling, so the two can be compared
            // side by side.
            Col.FieldName = "Minutes";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MPSHGrid.Columns.Add(Col);

            // Duration
            Col = new(DGridColumnType.TextBox, MPSHGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Duration";
            Col.FieldName = "Duration";
            MPSHGrid.Columns.Add(Col);

            // Allocated
            Col = new(DGridColumnType.TextBox, MPSHGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "Allocated";
            Col.ToolTip = "In Minutes";
            Col.FieldName = "Allocated";
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MPSHGrid.Columns.Add(Col);

            // Grid Basics
            MPSHGrid.BrowseData = new BrowseList(MPSHGrid, Machines);
            // GridAfterPaint runs after each paint and is where the current row becomes the
            // selected Machine.
            MPSHGrid.AfterPaintAction = new DGridAfterPaintAction(this.GridAfterPaint);
            MPSHGrid.Start();
        }

        public void GridAfterPaint(DGrid Grid)
        {
            // The captions fall back to (None) when the window is invalid or the grid has no rows;
            // Machine keeps its previous value in that case.
            MCaption.Text = "(None)";
            MachineSchedule.Header = "(None)";
            if (this.IsValid() && MPSHGrid.HasRows())
            {
                try
                {
                    // Scheduling is reloaded only when the current row's machine Id differs from
                    // the previous one, so repaints on the same row cause no queries. Day changes
                    // reload through Prev_Date and Next_Date instead.
                    Int32 OldID = Machine.Id;
                    Machine = (Machine)MPSHGrid.GetCurrentDataObject();
                    MCaption.Text = Machine.Name;
                    MachineSchedule.Header = " Scheduling : " + Machine.Name;
                    if (OldID != Machine.Id)
                    {
                        this.ReadScheduling();
                    }
                }
                catch (Exception Except)
                {
                    ExceptionMessage.ShowError(Except, this.Title);
                }
            }
        }

        public void StartUseGrid()
        {
            // Production Order Name
            DGridColumn Col = new(DGridColumnType.TextBox, MDSHGrid);
            // Columns bind to MachineUse properties filled in GetScheduling. The Color column
            // draws an ellipse in the booking's colour, which matches its slot on the day line.
            Col.DataType = DGridDataType.String;
            Col.Header = "Production Order";
            Col.Footer = "";
            Col.FieldName = "ProductionOrder";
            Col.FillGrid = true;
            MDSHGrid.Columns.Add(Col);

            // Start
            Col = new(DGridColumnType.TextBox, MDSHGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Start";
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "Start";
            MDSHGrid.Columns.Add(Col);

            // Stop
            Col = new(DGridColumnType.TextBox, MDSHGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Stop";
            Col.ToolTip = "";
            Col.Footer = "";
            Col.FieldName = "Stop";
            MDSHGrid.Columns.Add(Col);

            // Legend
            Col = new(DGridColumnType.PathBox, MDSHGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "L";
            Col.ToolTip = "Legend";
            Col.Footer = "";
            Col.FieldName = "Color";
            Col.GeometryName = Geometries.Ellipse;
            Col.BrushType = DGridBrushType.Solid;
            MDSHGrid.Columns.Add(Col);

            // Grid Basics
            MDSHGrid.BrowseData = new BrowseList(MDSHGrid, Usage);
            MDSHGrid.Start();
        }

        // ** Data Functions

        public async Task<Boolean> ReadDataAsync()
        {
            // Returns true only when the order row and its machines were loaded. On any error the
            // window is invalidated and the message is shown instead of being thrown.
            Boolean Done = false;
            SqlConnection Connection = null;

            this.StartWait();
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // Reads the order together with its item, batch and unit names. These come from
                // database functions and are returned as the extra columns GNAME, BNAME and UNAME.
                string SQLString = "SELECT *, ONEX.GETGOODSNAME(GOODS) AS GNAME, ONEX.GETBATCHNAME(BATCH) AS BNAME, ONEX.GETGOODSUNITNAME(GOODS, 'N') AS UNAME FROM ONEX.PRODUCTION " +
                    "WHERE ID = @PRODUCTION";
                SqlCommand Command = new SqlCommand(SQLString, Connection);
                Command.Parameters.AddWithValue("@PRODUCTION", Production);
                // A CommandTimeout of 0 lets the query run without a time limit. The same command,
                // with this timeout and its @PRODUCTION parameter, is reused for the machine query
                // below.
                Command.CommandTimeout = 0;
                DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Exactly one row is expected for an Id; zero or several rows end in the Could not
                // find error.
                if (Table.Rows.Count == 1)
                {
                    DataRow Row = Table.Rows[0];
                    Caption.Text = "Production Order : " + (string)Row["NAME"];
                    Caption.Text += "\nItem : " + (string)Row["GNAME"];
                    // The batch part is added only when BNAME is not empty.
                    if (!string.IsNullOrEmpty((string)Row["BNAME"]))
                    {
                        Caption.Text += " ( " + (string)Row["BNAME"] + " )";
                    }
                    Decimal Qty = (Decimal)Row["QUANTITY"];
                    Caption.Text += "\nQuantity : " + Qty.ToString(Settings.Global.NumberFormat) + " " + (string)Row["UNAME"];
                    StartDate = (DateTime)Row["STARTED"];
                    Caption.Text += "\nStart Date : " + StartDate.ToString(Settings.Global.DateFormatString);
                    // The picker's original and earliest dates are both the order's start date,
                    // and StartDate also bounds Prev_Date.
                    Date.OriginalDate = StartDate;
                    Date.StartDate = StartDate;
                    if (Row["PROJECTED"] != DBNull.Value)
                    {
                        Caption.Text += "\nDate Expected to Complete : " + ((DateTime)Row["PROJECTED"]).ToString(Settings.Global.DateFormatString);
                    }
                    // A completed order ends the picker at its ENDED date and sets IsEnded, which
                    // later disables ButtonPanel; an open order uses the global end date instead.
                    if (Row["ENDED"] != DBNull.Value)
                    {
                        EndDate = (DateTime)Row["ENDED"];
                        Date.EndDate = EndDate;
                        Caption.Text += "\nDate Completed : " + EndDate.ToString(Settings.Global.DateFormatString);
                        IsEnded = true;
                    }
                    else
                    {
                        EndDate = Settings.Global.EndAllDate.Value;
                        Date.EndDate = EndDate;
                        Caption.Text += "\nDate Completed : ( Not Completed )";
                        IsEnded = false;
                    }
                    // Only the exact value Y counts as approved; any other text leaves the buttons
                    // disabled.
                    IsApproved = ((string)Row["APPROVED"] == "Y") ? true : false;
                    Caption.Text += "\nApproved : " + (IsApproved == true ? "Yes" : "No");

                    // Machines
                    Command.CommandText = "SELECT *, ONEX.GETMACHINENAME(MACHINE) AS MNAME FROM ONEX.PRODUCTIONMACHINE WHERE PRODUCTION = @PRODUCTION";
                    // Command is reused, so @PRODUCTION is already bound. Each row becomes a
                    // Machine with its required MINUTES, and its Allocated value is filled later
                    // by GetScheduling.
                    Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    foreach (DataRow NewRow in Table.Rows)
                    {
                        Machines.Add(new Machine { Id = (Int32)NewRow["MACHINE"], Name = (string)NewRow["MNAME"], Minutes = (int)NewRow["MINUTES"] });
                    }
                }
                else
                {
                    throw new DorlenoException("Could not find the Production Order !");
                }
                Done = true;
            }
            catch (Exception Except)
            {
                Done = false;
                this.Invalidate();
                ExceptionMessage.ShowError(Except, this.Title);
            }
            finally
            {
                // The finally block runs on success and failure alike: it closes the connection,
                // removes the wait overlay, sets the buttons and reads scheduling.
                ConnectionString.CloseConnection(Connection);
                this.StopWait();
                // Editing is allowed only when the load succeeded, the order has not ended and it
                // is approved. For example, an approved order with an ENDED date stays read-only.
                if (Done && IsEnded == false && IsApproved == true)
                {
                    ButtonPanel.IsEnabled = true;
                }
                else
                {
                    ButtonPanel.IsEnabled = false;
                }
                // Reset shows the machines just added, and GridAfterPaint then takes the current
                // row as Machine. ReadScheduling runs in every case, but does nothing while
                // Machine.Id is not above zero.
                MPSHGrid.Reset();
                this.ReadScheduling();
            }
            return Done;
        }

        private async Task<Boolean> GetScheduling()
        {
            Boolean Done = false;

            // Returns false without doing anything when no machine with an Id above zero is
            // selected.
            if (Machine.Id > 0)
            {
                // Exchange sets InProcess to 1 and returns its old value, so only a call that
                // finds 0 runs. A call made while a read is in progress returns false and leaves
                // the lists untouched.
                if (Interlocked.Exchange(ref InProcess, 1) == 0)
                {
                    // All three displays are emptied before the queries, so a failed query leaves
                    // them empty or partly filled rather than showing the previous day's data.
                    Usage.Clear();
                    Schedule.Clear();
                    UseLine.Slots.Clear();

                    this.StartWait();
                    SqlConnection Connection = null;
                    try
                    {
                        Connection = await ConnectionString.GetConnectionAsync();

                        // Machine Use          
                        string SQLString = "SELECT *, ONEX.GETPRODUCTIONNAME(PRODUCTION) AS PONAME, ONEX.GETMACHINENAME(MACHINE) AS MNAME FROM ONEX.MACHINEALLOCATION " +
                            "WHERE MACHINE = @MACHINE AND DATE = @DATE ORDER BY START;";
                        // Gets the bookings of the selected machine on the shown day, for every
                        // production order, sorted by starting minute.
                        SqlCommand Command = new SqlCommand(SQLString, Connection);
                        Command.Parameters.AddWithValue("@MACHINE", Machine.Id.ToString());
                        Command.Parameters.AddWithValue("@DATE", (Date.Date.Value).GetJustDate());
                        Command.CommandTimeout = 0;
                        DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        foreach (DataRow Row in Table.Rows)
                        {
                            // START and STOP are kept both as raw minutes for the day line and as
                            // GetTime text for the grid. Each booking gets a random colour on
                            // every read.
                            Usage.Add(new MachineUse
                            {
                                Id = (Int32)Row["ID"],
                                ProductionOrder = (string)Row["PONAME"],
                                Start = ((Int32)Row["START"]).GetTime(),
                                Stop = ((Int32)Row["STOP"]).GetTime(),
                                StartMinute = (Int32)Row["START"],
                                StopMinute = (Int32)Row["STOP"],
                                Color = AllColors.GetRandomColorString()
                            });
                        }
                        // Setup Day Line
                        foreach (MachineUse NewItem in Usage)
                        {
                            // Each slot reuses its booking's colour string, so the day line and
                            // the legend column of MDSHGrid match.
                            UseLine.Slots.Add(new DayLineItem
                            {
                                Start = NewItem.StartMinute,
                                Stop = NewItem.StopMinute,
                                Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(NewItem.Color))
                            });
                        }

                        // Allocated
                        SQLString = "SELECT MACHINE, SUM(STOP - START) AS ALLOCATED FROM ONEX.MACHINEALLOCATION " +
                            "WHERE PRODUCTION = @PRODUCTION GROUP BY MACHINE;";
                        // Parameters are cleared before each new query because the parameter names
                        // differ, and the earlier ones would otherwise stay bound.
                        Command.Parameters.Clear();
                        Command.Parameters.AddWithValue("@PRODUCTION", Production);
                        Command.CommandText = SQLString;
                        Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        // Every Allocated value is reset to zero first, so a machine with no
                        // bookings for this order shows 0 rather than a stale total.
                        foreach (Machine Item in Machines)
                        {
                            Item.Allocated = 0;
                        }
                        // ALLOCATED is the sum of STOP minus START over all bookings of this order
                        // on that machine. For example, bookings from 480 to 600 and from 780 to
                        // 840 give 120 + 60 = 180 minutes.
                        foreach (DataRow Row in Table.Rows)
                        {
                            foreach (Machine Item in Machines)
                            {
                                if (Item.Id == (Int32)Row["MACHINE"])
                                {
                                    Item.Allocated = (Int32)Row["ALLOCATED"];
                                }
                            }
                        }

                        // Schedule Use          
                        SQLString = "SELECT * FROM ONEX.MACHINEALLOCATION WHERE PRODUCTION = @PRODUCTION AND MACHINE = " + 
                            "@MACHINE ORDER BY DATE, START;";
                        // Lists this order's bookings on the selected machine over all dates,
                        // ordered by date and then by start.
                        Command.Parameters.Clear();
                        Command.Parameters.AddWithValue("@PRODUCTION", Production);
                        Command.Parameters.AddWithValue("@MACHINE", Machine.Id);
                        Command.CommandText = SQLString;
                        DataTable UseTable = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                        // The first Schedule item holds the column captions as text, so SchList
                        // shows a heading row ahead of the data.
                        Schedule.Add(new MachineUse { Date = "Date", Start = "Start", Stop = "Stop", Minutes = "Minutes" });
                        foreach (DataRow Row in UseTable.Rows)
                        {
                            Schedule.Add(new MachineUse
                            {
                                Date = ((DateTime)Row["DATE"]).ToString(Settings.Global.DateFormatString),
                                Start = ((Int32)Row["START"]).GetTime(),
                                Stop = ((Int32)Row["STOP"]).GetTime(),
                                Minutes = ((Int32)Row["STOP"] - (Int32)Row["START"]).ToString()
                            });
                        }
                        Done = true;
                    }
                    catch (Exception Except)
                    {
                        Done = false;
                        ExceptionMessage.ShowError(Except, this.Title);
                    }
                    finally
                    {
                        // The finally block always closes the connection, lifts the wait state,
                        // redraws the usage grid and the day line, and clears InProcess, so later
                        // calls can run even after an error.
                        ConnectionString.CloseConnection(Connection);
                        this.StopWait();
                        MDSHGrid.Reset();
                        UseLine.Date = Date.Date.Value.GetJustDate();
                        UseLine.Counter++;
                        // The guard is cleared before RefreshGrid, so a scheduling read that the
                        // refresh leads to through GridAfterPaint is not blocked.
                        Interlocked.Exchange(ref InProcess, 0);
                        MPSHGrid.RefreshGrid();
                    }
                }
            }
            return Done;
        }

        // ** Add/Edit/Delete

        private void Add_Click(Object sender, RoutedEventArgs e)
        {
            // Bookings are added only for a selected machine. The AddSchedule dialog receives the
            // order, the machine and the shown day through IOParams.
            if (Machine.Id > 0)
            {
                IOParams Params = new IOParams();

                Params.Production = Production;
                Params.Machine = Machine.Id;
                Params.Date = Date.Date.Value;

                try
                {
                    AddSchedule NewSchedule = new AddSchedule();
                    NewSchedule.Params = Params;
                    NewSchedule.Owner = this;
                    NewSchedule.ShowDialog();
                }
                catch (Exception Except)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Except, this.Title);
                }
                finally
                {
                    // Scheduling is reread only when the dialog reports Done, so a cancelled
                    // dialog causes no query.
                    if (Params.Done)
                        this.ReadScheduling();
                }
            }
        }

        private void Delete_Click(Object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && MDSHGrid.HasRows())
            {
                MachineUse ThisUse = (MachineUse)MDSHGrid.GetCurrentDataObject();
                // Only rows with a positive Id are deleted, and only after the user confirms with
                // a Yes/No box naming the order and the time span.
                if (ThisUse.Id > 0)
                {
                    String M = "Delete\nProduction Order : " + ThisUse.ProductionOrder + "\n" + ThisUse.Start + " - " + ThisUse.Stop + "\nActivity Scheduling ?";
                    MessageBoxResult Result = AlertBox.MessageBoxEx(M, "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (Result == MessageBoxResult.Yes)
                    {
                        SqlConnection Connection = null;
                        try
                        {
                            // Unlike the reads, the delete runs synchronously through
                            // GetConnection and ExecuteNonQuery. It passes the operator and
                            // session, together with the booking Id, to the stored procedure.
                            Connection = ConnectionString.GetConnection();

                            // Delete 
                            SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEMACHINEALLOCATION @OPERATOR, @SESSION, @ID; ", Connection);
                            Command.CommandTimeout = 0;
                            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                            Command.Parameters.AddWithValue("@ID", ThisUse.Id);
                            Command.ExecuteNonQuery();
                        }
                        catch (Exception Except)
                        {
                            ExceptionMessage.ShowError(Except, "Delete Activity Scheduling");
                        }
                        finally
                        {
                            ConnectionString.CloseConnection(Connection);
                        }
                    }
                }
            }
            // Scheduling is reread after every click, whether or not anything was deleted.
            this.ReadScheduling();
        }
    }
}
