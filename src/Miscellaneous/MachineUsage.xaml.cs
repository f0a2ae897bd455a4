/*
 * Shows one day's usage of a chosen machine, both as grid rows and as a matching timeline.
 * Changing the machine or the date calls ReadDataAsync. It queries every usage that overlaps that
 * day, turns each row into a MachineUse in the Usage list the grid browses, and adds one DayLine
 * slot per row in the same random color as the row's legend dot. New, Edit and Delete each work
 * through a dialog or a stored procedure and then call ReadDataAsync again. MUsageId carries the
 * row to reselect across that reload, and InProcess keeps two reads from running at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;


namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for MachineUsage.xaml
    /// </summary>
    public partial class MachineUsage : System.Windows.Window
    {
        /// <summary>
        /// The grid's data source: StartGrid hands this list to BrowseList, and ReadDataAsync
        /// clears and refills the same list object before resetting the grid.
        /// </summary>
        List<Object> Usage = new List<Object>();
        /// <summary>
        /// ID returned by the last successful New dialog.
        /// </summary>
        int LastID = 0;
        /// <summary>
        /// 1 while a read is running and 0 otherwise; it changes only through Interlocked.Exchange
        /// in ReadDataAsync.
        /// </summary>
        int InProcess = 0;
        /// <summary>
        /// Id of the MachineUse row to reselect after the next read; 0 means none.
        /// </summary>
        int MUsageId = 0;

        public MachineUsage()
        {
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
            this.Close();

        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void PushFocus()
        {
            this.MUseGrid.Focus();
        }
        //	Busy Display
        private void StartWait()
        {
            // Disabling the whole window blocks clicks and changes of machine or date while data
            // is read.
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
            DGridColumn ColumnObj;

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MUseGrid);
            ColumnObj.DataType = DGridDataType.String;
            ColumnObj.Header = "Production Order";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "ProductionOrder";
            this.MUseGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MUseGrid);
            ColumnObj.DataType = DGridDataType.String;
            ColumnObj.Header = "Foreman";
            ColumnObj.ToolTip = "";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "Foreman";
            this.MUseGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MUseGrid);
            ColumnObj.DataType = DGridDataType.String;
            ColumnObj.Header = "Start";
            ColumnObj.ToolTip = "";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "Start";
            this.MUseGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MUseGrid);
            ColumnObj.DataType = DGridDataType.String;
            ColumnObj.Header = "Stop";
            ColumnObj.ToolTip = "";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "Stop";
            this.MUseGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MUseGrid);
            ColumnObj.DataType = DGridDataType.Decimal;
            ColumnObj.Header = "Input";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "IQuantity";
            ColumnObj.FormatString = Settings.Global.QuantityFormat;
            ColumnObj.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            ColumnObj.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.MUseGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MUseGrid);
            ColumnObj.DataType = DGridDataType.Decimal;
            ColumnObj.Header = "Output";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "Quantity";
            ColumnObj.FormatString = Settings.Global.QuantityFormat;
            ColumnObj.CoerceDecimal = new DGridCoerceDecimal(Utility.CoerceDecimal);
            ColumnObj.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.MUseGrid.Columns.Add(ColumnObj);

            // Draws the row's Color string as a solid ellipse, a legend that matches the row's
            // slot on UseLine.
            ColumnObj = new DGridColumn(DGridColumnType.PathBox, this.MUseGrid);
            ColumnObj.DataType = DGridDataType.String;
            ColumnObj.Header = "L";
            ColumnObj.ToolTip = "Legend";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "Color";
            ColumnObj.GeometryName = Geometries.Ellipse;
            ColumnObj.BrushType = DGridBrushType.Solid;
            this.MUseGrid.Columns.Add(ColumnObj);

            ColumnObj = new DGridColumn(DGridColumnType.TextBox, this.MUseGrid);
            ColumnObj.DataType = DGridDataType.String;
            ColumnObj.Header = "Reason";
            ColumnObj.Footer = "";
            ColumnObj.FieldName = "Reason";
            ColumnObj.FillGrid = true;
            this.MUseGrid.Columns.Add(ColumnObj);

            MUseGrid.BrowseData = new BrowseList(this.MUseGrid, Usage);
            MUseGrid.Start();
        }
        private void Machine_Changed(object sender, RoutedEventArgs e)
        {
            // The date picker stays disabled until a machine with a positive ID is chosen.
            Date.IsEnabled = (Machine.ID > 0);
            // Not awaited, so the handler returns while the read goes on.
            ReadDataAsync();
        }
        private void Date_Changed(object sender, RoutedEventArgs e)
        {
            ReadDataAsync();
        }
        public async Task<bool> ReadDataAsync()
        {
            bool Done = false;
            MachineUse MUsage = null;

            // Exchange sets the flag to 1 and returns the old value, so only a call that finds 0
            // reads; an overlapping call skips straight to PushFocus and returns false.
            if ((Interlocked.Exchange(ref InProcess, 1) == 0))
            {
                SqlConnection Connection = null;

                try
                {
                    // Old rows and slots are cleared first, so a failed read leaves an empty grid
                    // and an empty line.
                    Usage.Clear();
                    UseLine.Slots.Clear();
                    StartWait();

                    // A machine with ID 0, or from another location, raises an error that the
                    // catch shows; Done stays false and the buttons stay disabled.
                    if (Machine.ID == 0 || Machine.Location != Settings.Location)
                    {
                        throw new DorlenoException("Activity is not selected or" + "\n" + "it does not belong to Location " + Settings.Global.LocationName + " !");
                    }

                    Connection = await ConnectionString.GetConnectionAsync();

                    // Picks every usage that overlaps the selected day: one dated that day, an
                    // earlier one with no ENDED value, or an earlier one whose ENDED falls on or
                    // after the day. With the 10th selected, a row dated the 8th that ended on the
                    // 11th is included, while one that ended on the 9th is not. Rows come ordered
                    // by START, so the grid and the slots run in time order.
                    SqlCommand MUsageCommand = new SqlCommand("SELECT *, ONEX.GETPRODUCTIONNAME(PRODUCTION) AS PONAME, ONEX.GETFOREMANNAME(FOREMAN) AS FNAME, ONEX.GETMUREASON(MACHINEUSEREASON) AS REASON FROM ONEX.MACHINEUSAGE WHERE MACHINE = " + Machine.ID.ToString() + " AND (DATE = @DATE OR (ENDED IS NULL AND DATE < @DATE) OR (ENDED IS NOT NULL AND DATE < @DATE AND ENDED >= @DATE)) ORDER BY START;", Connection);
                    MUsageCommand.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());
                    // A CommandTimeout of 0 lets the query run without a time limit.
                    MUsageCommand.CommandTimeout = 0;

                    SqlDataAdapter MUsageAdapter = new SqlDataAdapter(MUsageCommand);
                    DataTable MUsageTable = await AsyncSQL.GetTable(MUsageAdapter);
                    foreach (DataRow R in MUsageTable.Rows)
                    {
                        // Start and Stop are text for the grid, while StartMinute and StopMinute
                        // place the slot on the day line. A start on an earlier day maps to 0, and
                        // a STOP of 0 or less, or one on any other day, maps to 1440. So a usage
                        // running through the whole day fills 0 to 1440, and one begun the day
                        // before and stopped at minute value m covers 0 to m. Stop text is empty
                        // when STOP is not positive.
                        Usage.Add(new MachineUse
                        {
                            Id = (int)R["ID"],
                            ProductionOrder = (string)R["PONAME"],
                            Foreman = (string)R["FNAME"],
                            Start = ((DateExtension.MomentToDate((int)R["START"]).ToString(Settings.Global.DateTimeFormatString))),
                            Stop = ((int)R["STOP"] > 0 ?
                                        (DateExtension.MomentToDate((int)R["STOP"]).ToString(Settings.Global.DateTimeFormatString)) :
                                        ("")),
                            IQuantity = (decimal)R["IQUANTITY"],
                            Quantity = (decimal)R["QUANTITY"],
                            StartMinute = ((DateExtension.MomentToDate((int)R["START"]).GetJustDate() == Date.Date.Value.GetJustDate()) ?
                                                (DateExtension.TimeToMinutes(DateExtension.MomentToDate((int)R["START"]))) :
                                                (0)),
                            StopMinute = ((int)R["STOP"] > 0 ?
                                                (DateExtension.MomentToDate((int)R["STOP"]).GetJustDate() == Date.Date.Value.GetJustDate() ?
                                                    (DateExtension.TimeToMinutes(DateExtension.MomentToDate((int)R["STOP"]))) :
                                                    (1440)
                                                ) :
                                                (1440)
                                            ),
                            Color = AllColors.GetRandomColorString(),
                            Reason = (string)R["REASON"]
                        });
                    }

                    // One slot per row, in the same order, with its brush parsed from the row's
                    // randomly chosen Color string, so colors change on every reload.
                    foreach (MachineUse Use in Usage)
                    {
                        UseLine.Slots.Add(new DayLineItem
                        {
                            Start = Use.StartMinute,
                            Stop = Use.StopMinute,
                            Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Use.Color))
                        });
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
                    // Runs on success and on failure: it closes the connection, removes the busy
                    // display and resets the grid to show whatever Usage now holds.
                    ConnectionString.CloseConnection(Connection);
                    StopWait();
                    MUseGrid.Reset();
                    // The New, Edit and Delete buttons are enabled only after a successful read.
                    ButtonPanel.IsEnabled = Done;

                    if (Date.Date.HasValue) UseLine.Date = Date.Date.Value.GetJustDate();
                    UseLine.Counter = UseLine.Counter += 1;
                    // After the grid reset, the cursor returns to the row whose Id equals
                    // MUsageId; if no such row came back, for example after a delete or a change
                    // of date, the grid keeps its reset position.
                    if (MUsageId > 0)
                    {
                        foreach (object Use in Usage)
                        {
                            if (((MachineUse)Use).Id == MUsageId)
                            {
                                MUsage = (MachineUse)Use;
                                break;
                            }
                        }
                        if (MUsage != null)
                        {
                            MUseGrid.RepositionObjectRow(MUsage);
                        }
                    }
                    // The flag is cleared last, inside finally, so a failed read still lets the
                    // next one run.
                    Interlocked.Exchange(ref InProcess, 0);
                }
            }
            // Runs even for a call that was skipped.
            PushFocus();

            return Done;
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && Machine.ID > 0)
            {
                try
                {
                    // MUsageId starts as the current row, so a cancelled dialog returns the cursor
                    // there; when the dialog reports Done it becomes the new ID.
                    MUsageId = 0;
                    if (MUseGrid.HasRows())
                    {
                        MUsageId = ((MachineUse)MUseGrid.GetCurrentDataObject()).Id;
                    }

                    // A new usage gets only the day and the machine; on Done the dialog's
                    // Params.ID holds the new ID.
                    IOParams Params = new IOParams();

                    Params.Date = Date.Date.Value.GetJustDate();
                    Params.Machine = Machine.ID;

                    new NewEditMachineUsage
                    {
                        Params = Params,
                        Owner = this
                    }.ShowDialog();
                    if (Params.Done)
                    {
                        LastID = Params.ID;
                        MUsageId = LastID;
                        MUseGrid.Reset();
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            // The reload runs whether or not anything was added, including on an invalid window or
            // with no machine.
            ReadDataAsync();
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && MUseGrid.HasRows())
            {
                try
                {
                    // Set before the dialog, so the reload afterwards reselects the edited row.
                    MUsageId = ((MachineUse)MUseGrid.GetCurrentDataObject()).Id;

                    IOParams Params = new IOParams();
                    MachineUse MUsage = (MachineUse)MUseGrid.GetCurrentDataObject();

                    // A row with an Id of 0 or less cannot be edited and raises DataReadError.
                    if (MUsage.Id > 0)
                    {
                        Params.ID = MUsage.Id;
                        new NewEditMachineUsage
                        {
                            Params = Params,
                            Owner = this
                        }.ShowDialog();
                        if (Params.Done)
                        {
                            MUseGrid.Reset();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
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
                MachineUse MUsage = (MachineUse)MUseGrid.GetCurrentDataObject();
                // Deletion needs a positive Id and a Yes to a prompt that names the production
                // order and its start and stop.
                if ((MUsage.Id > 0) && (AlertBox.MessageBoxEx("Delete" + "\n" + "Production Order : " + MUsage.ProductionOrder + "\n" + MUsage.Start + " - " + MUsage.Stop + "\n" + "Activity Usage ?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
                {
                    SqlConnection Connection = null;
                    try
                    {
                        // Cleared because the deleted row will not return, so the reload leaves
                        // the cursor where Reset puts it.
                        MUsageId = 0;
                        Connection = ConnectionString.GetConnection();
                        // Operator, session and row Id go to the stored procedure as parameters.
                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEMACHINEUSAGE " + "@OPERATOR, " + "@SESSION, " + "@ID; ", Connection);
                        Command.CommandTimeout = 0;
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", MUsage.Id);
                        Command.ExecuteNonQuery();
                    }
                    catch (Exception Ex)
                    {
                        // On failure the error is shown, and the reload below still runs.
                        ExceptionMessage.ShowError(Ex, "Delete Activity Usage");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            // The reload runs in every case, so the grid and the timeline match the database after
            // each click.
            ReadDataAsync();
        }
    }
}
