/*
 * Shows how one machine was used on one date, both as grid rows and as coloured slots on a day
 * timeline. Changing the machine or the date calls ReadDataAsync. It queries ONEX.MACHINEUSAGE,
 * turns each row into a MachineUse held in the Usage list that backs the grid, and adds one
 * timeline slot per record in a matching colour. New and Edit open NewEditMachineUsage, and Delete
 * runs a stored procedure. Each of these handlers ends by calling ReadDataAsync again, and
 * MUsageId tells the reload which record to reselect. The InProcess flag stops a second load from
 * starting while one is still running across its awaits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class MachineUsage : Window
    {
        /// <summary>
        /// The grid's BrowseList is built over this instance, so ReadDataAsync clears and refills
        /// it in place and never replaces it.
        /// </summary>
        private List<object> Usage;

        /// <summary>
        /// Set only in New_Click, to the ID of the record the dialog just created.
        /// </summary>
        private int LastID;
        /// <summary>
        /// Load gate: 1 while ReadDataAsync is running, 0 otherwise, swapped with
        /// Interlocked.Exchange.
        /// </summary>
        private int InProcess;
        /// <summary>
        /// Id of the record to reselect after the next reload; 0 means reselect nothing.
        /// </summary>
        private int MUsageId;

        public MachineUsage()
        {
            this.Usage = new List<object>();

            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception Ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(Ex, this.Title);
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
            MUseGrid.Focus();
        }

        private void StartWait()
        {
            // Disables the whole window while a load runs; StopWait is called from ReadDataAsync's
            // finally, so the window is re-enabled on failure too.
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

        public void StartGrid()
        {
            DGridColumn X;

            X = new DGridColumn(DGridColumnType.TextBox, MUseGrid);
            X.DataType = DGridDataType.String;
            X.Header = "Production Order";
            X.Footer = "";
            // Each FieldName matches a MachineUse property that ReadDataAsync fills.
            X.FieldName = "ProductionOrder";
            MUseGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MUseGrid);
            X.DataType = DGridDataType.String;
            X.Header = "Foreman";
            X.ToolTip = "";
            X.Footer = "";
            X.FieldName = "Foreman";
            MUseGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MUseGrid);
            X.DataType = DGridDataType.String;
            X.Header = "Start";
            X.ToolTip = "";
            X.Footer = "";
            // Start and Stop are string columns because ReadDataAsync already formats them as
            // text.
            X.FieldName = "Start";
            MUseGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MUseGrid);
            X.DataType = DGridDataType.String;
            X.Header = "Stop";
            X.ToolTip = "";
            X.Footer = "";
            X.FieldName = "Stop";
            MUseGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MUseGrid);
            X.DataType = DGridDataType.Decimal;
            X.Header = "Input";
            X.Footer = "";
            X.FieldName = "IQuantity";
            X.FormatString = Settings.Global.QuantityFormat;
            X.CoerceDecimal = Utility.CoerceDecimal;
            X.HorizontalContentAlignment = HorizontalAlignment.Right;
            MUseGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MUseGrid);
            X.DataType = DGridDataType.Decimal;
            X.Header = "Output";
            X.Footer = "";
            X.FieldName = "Quantity";
            X.FormatString = Settings.Global.QuantityFormat;
            X.CoerceDecimal = Utility.CoerceDecimal;
            X.HorizontalContentAlignment = HorizontalAlignment.Right;
            MUseGrid.Columns.Add(X);

            // Draws a solid ellipse from each record's Color string, the same string used for that
            // record's timeline slot, so the grid works as a legend for the timeline.
            X = new DGridColumn(DGridColumnType.PathBox, MUseGrid);
            X.DataType = DGridDataType.String;
            X.Header = "L";
            X.ToolTip = "Legend";
            X.Footer = "";
            X.FieldName = "Color";
            X.GeometryName = Geometries.Ellipse;
            X.BrushType = DGridBrushType.Solid;
            MUseGrid.Columns.Add(X);

            X = new DGridColumn(DGridColumnType.TextBox, MUseGrid);
            X.DataType = DGridDataType.String;
            X.Header = "Reason";
            X.Footer = "";
            X.FieldName = "Reason";
            X.FillGrid = true;
            MUseGrid.Columns.Add(X);

            MUseGrid.BrowseData = new BrowseList(MUseGrid, this.Usage);

            MUseGrid.Start();
        }

        private void Machine_Changed(object sender, RoutedEventArgs e)
        {
            // The date can only be picked once a machine is chosen.
            Date.IsEnabled = (Machine.ID > 0);
            // The task is not awaited, so the handler returns while the load goes on.
            ReadDataAsync();
        }

        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            ReadDataAsync();
        }

        public async Task<bool> ReadDataAsync()
        {
            bool Done = false;
            SqlConnection? Connection = null;

            MachineUse? MUsage = null;

            // Exchange returns the old value, so only a caller that finds 0 loads. A call that
            // arrives during a load skips straight to PushFocus and returns false.
            if (Interlocked.Exchange(ref this.InProcess, 1) == 0)
            {
                try
                {
                    // Clearing happens before the validity check, so a rejected machine leaves an
                    // empty grid and timeline.
                    this.Usage.Clear();

                    this.UseLine.Slots.Clear();

                    StartWait();

                    // The exception is caught below and shown, and Done stays false.
                    if (Machine.ID == 0 || Machine.Location != Settings.Location)
                        throw new DorlenoException("Activity is not selected or\nit does not belong to Location " + Settings.Global.LocationName + " !");

                    Connection = await ConnectionString.GetConnectionAsync();

                    SqlCommand Command;

                    // Matches records that start on the date, or started earlier and have no end,
                    // or started earlier and end on or after the date. For the 10th, a record from
                    // the 8th to the 11th is included, while one from the 8th to the 9th is not.
                    Command = new SqlCommand("SELECT *, ONEX.GETPRODUCTIONNAME(PRODUCTION) AS PONAME, ONEX.GETFOREMANNAME(FOREMAN) AS FNAME, ONEX.GETMUREASON(MACHINEUSEREASON) AS REASON FROM ONEX.MACHINEUSAGE " +
                        "WHERE MACHINE = @MACHINE AND (DATE = @DATE OR (ENDED IS NULL AND DATE < @DATE) OR (ENDED IS NOT NULL AND DATE < @DATE AND ENDED >= @DATE)) " +
                        "ORDER BY START;", Connection);

                    Command.Parameters.AddWithValue("@MACHINE", Machine.ID);
                    Command.Parameters.AddWithValue("@DATE", Date.Date!.Value.GetJustDate());

                    // A timeout of 0 lets the query run without a time limit.
                    Command.CommandTimeout = 0;

                    DataTable Table = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                    foreach (DataRow Row in Table.Rows)
                    {
                        // A STOP of 0 or less counts as still running, with empty Stop text and
                        // StopMinute 1440, the end of the day. Records that start on an earlier
                        // day get StartMinute 0, so one started yesterday and still running spans
                        // 0 to 1440. A NULL in any cast column throws and ends the whole load in
                        // the catch.
                        this.Usage.Add(
                            new MachineUse
                            {
                                Id = (int)Row["ID"],
                                ProductionOrder = (string)Row["PONAME"],
                                Foreman = (string)Row["FNAME"],
                                Start = ((int)Row["START"]).MomentToDate().ToString(Settings.Global.DateTimeFormatString),
                                Stop = (int)Row["STOP"] <= 0 ? "" : ((int)Row["STOP"])!.MomentToDate().ToString(Settings.Global.DateTimeFormatString),
                                IQuantity = (decimal)Row["IQUANTITY"],
                                Quantity = (decimal)Row["QUANTITY"],
                                StartMinute = ((int)Row["START"]).MomentToDate().GetJustDate() == Date.Date!.Value.GetJustDate() ? ((int)Row["START"]).MomentToDate().TimeToMinutes() : 0,
                                StopMinute = (int)Row["STOP"] <= 0 ? 1440 : ((int)Row["STOP"])!.MomentToDate().GetJustDate() == Date.Date!.Value.GetJustDate() ? ((int)Row["STOP"]).MomentToDate().TimeToMinutes() : 1440,
                                Color = AllColors.GetRandomColorString(),
                                Reason = (string)Row["REASON"]
                            }
                        );

                    }


                    // Slots are built only after every row has been read, each filled with a brush
                    // parsed from the record's colour string.
                    foreach (MachineUse U in this.Usage)
                    {
                        this.UseLine.Slots.Add(
                            new DayLineItem
                            {
                                Start = U.StartMinute,
                                Stop = U.StopMinute,
                                Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(U.Color))
                            }
                        );
                    }

                    Done = true;
                }
                catch (Exception Ex)
                {
                    Done = false;

                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    // Runs whether or not the load succeeded: the connection is closed, the wait
                    // overlay is hidden, and the grid is redrawn from Usage.
                    ConnectionString.CloseConnection(Connection);

                    StopWait();

                    MUseGrid.Reset();

                    // The buttons are usable only after a successful load.
                    ButtonPanel.IsEnabled = Done;

                    if (Date.Date.HasValue)
                        this.UseLine.Date = Date.Date.Value.GetJustDate();

                    // Bumped last, after Slots and Date are in place.
                    this.UseLine.Counter++;

                    // If the remembered record is no longer in the list, for example after a
                    // delete, no reposition is done.
                    if (this.MUsageId > 0)
                    {
                        foreach (object O in this.Usage)
                        {
                            if (((MachineUse)O).Id == this.MUsageId)
                            {
                                MUsage = (MachineUse)O;
                                break;
                            }
                        }

                        if (MUsage != null)
                            MUseGrid.RepositionObjectRow(MUsage);
                    }

                    // Released only after all UI updates, so no other load can interleave with
                    // this finally block.
                    Interlocked.Exchange(ref this.InProcess, 0);
                }
            }

            PushFocus();

            return Done;
        }
        /// <summary>
        /// Creating a record needs a machine. Focus is restored by the ReadDataAsync call at the
        /// end.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && Machine.ID > 0)
            {
                try
                {
                    this.MUsageId = 0;

                    // Remembers the current row first, so a cancelled dialog still reselects it
                    // after the reload.
                    if (MUseGrid.HasRows())
                        this.MUsageId = ((MachineUse)MUseGrid.GetCurrentDataObject()).Id;

                    IOParams Params;

                    Params = new IOParams();
                    // The new record is pre-filled with the shown date and machine.
                    Params.Date = Date.Date!.Value.GetJustDate();
                    Params.Machine = Machine.ID;

                    new NewEditMachineUsage
                    {
                        Params = Params,
                        Owner = this
                    }.ShowDialog();

                    if (Params.Done)
                    {
                        this.LastID = Params.ID;
                        // Makes the reload select the newly created record.
                        this.MUsageId = LastID;

                        MUseGrid.Reset();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            // Runs whatever the dialog outcome, even when the preconditions failed.
            ReadDataAsync();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && MUseGrid.HasRows())
            {
                try
                {
                    // The edited record is reselected after the reload.
                    this.MUsageId = ((MachineUse)MUseGrid.GetCurrentDataObject()).Id;

                    IOParams Params;

                    Params = new IOParams();

                    MachineUse Use = (MachineUse)MUseGrid.GetCurrentDataObject();

                    // An Id of 0 or less is treated as a read error rather than opening the
                    // dialog.
                    if (Use.Id > 0)
                    {
                        Params.ID = Use.Id;

                        new NewEditMachineUsage
                        {
                            Params = Params,
                            Owner = this
                        }.ShowDialog();

                        if (Params.Done)
                            MUseGrid.Reset();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }

            ReadDataAsync();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && MUseGrid.HasRows())
            {
                MachineUse Use = (MachineUse)MUseGrid.GetCurrentDataObject();

                // The prompt shows the production order and the start and stop times, so the user
                // can confirm the right row.
                if (Use.Id > 0 && AlertBox.MessageBoxEx("Delete\nProduction Order : " + Use.ProductionOrder + "\n" + Use.Start + " - " + Use.Stop + "\nActivity Usage ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SqlConnection? Connection = null;

                    try
                    {
                        // Cleared because the deleted record will not come back, so there is
                        // nothing to reselect.
                        this.MUsageId = 0;

                        // The connection and the delete run synchronously on the UI thread.
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEMACHINEUSAGE @OPERATOR, @SESSION, @ID; ", Connection);

                        Command.CommandTimeout = 0;

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);

                        Command.Parameters.AddWithValue("@ID", Use.Id);

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, "Delete Activity Usage");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            // Reloads after every click, including a declined prompt or a failed delete.
            ReadDataAsync();
        }
    }
}
