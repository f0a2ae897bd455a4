/*
 * Dialog that records machine usage: the machine, production order and foreman, a start date and
 * time, an optional stop, input and output quantities, and a reason. On load it fills the reason
 * list. It then either loads an existing ONEX.MACHINEUSAGE row through GetData, locking the
 * pickers, the start and any recorded stop, or seeds the start date and machine from Params. On
 * Save, ValidateData checks the choices against the current location and the production order's
 * state, and turns each date and time into an integer moment. Save_Click then passes these moments
 * to ONEX.NEWEDITMACHINEUSAGE. The Started flag makes StartNow and StopNow ignore events raised
 * before loading finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Miscellaneous
{
    /// <summary>
    /// Interaction logic for NewEditMachineUsage.xaml
    /// </summary>
    public partial class NewEditMachineUsage : Window
    {
        /// <summary>
        /// Supplied by the caller. Date and Machine seed a new entry; on success, ID (for inserts)
        /// and Done are written back.
        /// </summary>
        public IOParams Params;

        /// <summary>
        /// Set only by ValidateData and read by Save_Click. StopMoment stays 0 when no stop date is
        /// entered, the same value GetData reads as "no stop yet".
        /// </summary>
        private int StartMoment;
        private int StopMoment;

        /// <summary>
        /// Backs the Reason combo box. GetData and Save_Click both rely on the combo index matching
        /// the position in this list.
        /// </summary>
        private ObservableCollection<MUReason> Reasons;

        /// <summary>
        /// False until Window_Loaded has run, so the "now" handlers do nothing while the controls
        /// are being filled.
        /// </summary>
        private bool Started;

        public NewEditMachineUsage()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The reasons must be loaded before GetData, because GetData searches this list
                // for the stored reason ID.
                Reasons = new ObservableCollection<MUReason>();
                MUReason.GetList(Reasons);
                Reason.ItemsSource = Reasons;
                
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                }
                else
                {
                    // For a new entry, the caller's date and machine are preselected.
                    StartDate.OriginalDate = Params.Date;
                    Machine.ID = Params.Machine;
                    Machine.ReadData();
                    Title = "New " + Title;
                }
            }
            catch (Exception exc)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(exc, Title);
            }
            // Set even when loading fails, so the "now" handlers work from this point on.
            Started = true;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void GetData()
        {
            SqlConnection con = null;
            try
            {
                con = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand("SELECT * FROM ONEX.MACHINEUSAGE WHERE ID = @ID;", con);
                cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds, "T");
                DataTable dt = ds.Tables["T"];
                if (dt.Rows.Count == 1)
                {
                    Machine.ID = (int)dt.Rows[0]["MACHINE"];
                    Production.ID = (int)dt.Rows[0]["PRODUCTION"];
                    Foreman.ID = (int)dt.Rows[0]["FOREMAN"];
                    // The stored moment is split into a date and the minutes since midnight. For
                    // example, 14:30 becomes the day's date plus 870 minutes.
                    int moment = (int)dt.Rows[0]["START"];
                    DateTime dt2 = DateExtension.MomentToDate(moment);
                    StartDate.Date = DateExtension.GetJustDate(dt2);
                    TimeSpan ts = dt2 - DateExtension.GetJustDate(dt2);
                    int minutes = (int)ts.TotalMinutes;
                    StartTime.SetMinutes(minutes);
                    // Once saved, the start cannot be changed.
                    StartPanel.IsEnabled = false;
                    moment = (int)dt.Rows[0]["STOP"];
                    // A stop of 0 means the usage is still open. The stop fields then stay
                    // editable so the entry can be closed later.
                    if (moment > 0)
                    {
                        dt2 = DateExtension.MomentToDate(moment);
                        StopDate.Date = DateExtension.GetJustDate(dt2);
                        ts = dt2 - DateExtension.GetJustDate(dt2);
                        minutes = (int)ts.TotalMinutes;
                        StopTime.SetMinutes(minutes);
                        StopPanel.IsEnabled = false;
                    }
                    IQuantity.OriginalAmount = (decimal)dt.Rows[0]["IQUANTITY"];
                    Quantity.OriginalAmount = (decimal)dt.Rows[0]["QUANTITY"];
                    int mur_id = (int)dt.Rows[0]["MACHINEUSEREASON"];
                    // A reason ID of 0 means no reason. If no list entry matches the ID, the combo
                    // selection is left as it is.
                    if (mur_id > 0 && Reasons.Count > 0)
                    {
                        for (int i = 0; i < Reasons.Count; i++)
                            if (Reasons[i].Id == mur_id)
                            {
                                Reason.SelectedIndex = i;
                                break;
                            }
                    }
                    // The pickers are read only after their IDs are assigned. They are then
                    // disabled so an existing entry keeps its machine, order and foreman.
                    Machine.ReadData();
                    Production.ReadData();
                    Foreman.ReadData();
                    Machine.IsEnabled = false;
                    Production.IsEnabled = false;
                    Foreman.IsEnabled = false;
                }
                else
                    throw new DorlenoException("Selected Machine Usage is not available now !");
            }
            catch (Exception exc)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(con);
            }
        }

        /// <summary>
        /// Returns false only when the user declines the zero-quantity warning. Every other failure
        /// throws a DorlenoException, which Save_Click catches and shows. The moments are reset
        /// first so values from an earlier failed attempt are not reused.
        /// </summary>
        private bool ValidateData()
        {
            bool ok = true;
            StartMoment = 0;
            StopMoment = 0;
            if (Machine.ID == 0)
                throw new DorlenoException("Machine is not selected !");
            if (Machine.Location != Settings.Location)
                throw new DorlenoException("Selected Machine\ndoes not belong to the current Location !");
            if (Production.ID == 0)
                throw new DorlenoException("Production Order is not selected !");
            if (Production.Ended != null)
                throw new DorlenoException("Selected Production Order\nhas completed on " + ((DateTime)Production.Ended).ToString(Settings.Global.DateFormatString) + " !");
            if (Production.Location != Settings.Location)
                throw new DorlenoException("Selected Production Order\ndoes not belong to the current Location !");
            if (!Production.IsApproved)
                throw new DorlenoException("Production Order is not yet Approved !");
            if (Foreman.ID == 0)
                throw new DorlenoException("Foreman is not selected !");
            if (Foreman.Location != Settings.Location)
                throw new DorlenoException("Selected Foreman\ndoes not belong to the current Location !");
            if (StartDate.Date == null)
                throw new DorlenoException("Invalid Start Date !");
            DateTime d1 = DateExtension.GetJustDate((DateTime)StartDate.Date);
            // The check works at date level, so starting on the same day the order started passes.
            // It casts Production.Started to DateTime.
            if (d1 < (DateTime)Production.Started)
                throw new DorlenoException("Selected Production Order\nstarted only on " + ((DateTime)Production.Started).ToString(Settings.Global.DateFormatString) + " !");
            if (!StartTime.GetMinutes().Item1)
                throw new DorlenoException("Invalid Start Time !");
            // The moment is the start day plus the entered minutes. For example, 02:15 adds 135
            // minutes to the start date.
            StartMoment = DateExtension.DateToMoment(d1.AddMinutes(StartTime.GetMinutes().Item2));
            // The stop is optional. When a stop date is given, its time must be valid and must
            // produce a moment strictly after the start. Because the stop date is separate, a run
            // from 22:00 on one day to 02:00 on the next is accepted.
            if (StopDate.Date != null)
            {
                DateTime d2 = DateExtension.GetJustDate((DateTime)StopDate.Date);
                if (!StopTime.GetMinutes().Item1)
                    throw new DorlenoException("Invalid Stop Time !");
                StopMoment = DateExtension.DateToMoment(d2.AddMinutes(StopTime.GetMinutes().Item2));
                if (StartMoment >= StopMoment)
                    throw new DorlenoException("Invalid Duration !");
            }
            // A zero input or output quantity only triggers a warning. Answering No returns false,
            // nothing is saved, and the window stays open.
            if (IQuantity.Amount == 0 || Quantity.Amount == 0)
                if (AlertBox.MessageBoxEx("Input/Output quantity is zero !\nAre you sure you want to continue saving ?", "Quantity", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    ok = false;
            return ok;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection con = null;
                try
                {
                    if (ValidateData())
                    {
                        con = ConnectionString.GetConnection();
                        SqlCommand cmd = new SqlCommand("EXEC ONEX.NEWEDITMACHINEUSAGE @OPERATOR, @SESSION, @ID, @MACHINE, @PRODUCTION, @FOREMAN, @DATE, @ENDED, @START, @STOP, @IQUANTITY, @QUANTITY, @REASON, @NID OUTPUT; ", con);
                        cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        cmd.Parameters.AddWithValue("@ID", Params.ID);
                        cmd.Parameters.AddWithValue("@MACHINE", Machine.ID);
                        cmd.Parameters.AddWithValue("@PRODUCTION", Production.ID);
                        cmd.Parameters.AddWithValue("@FOREMAN", Foreman.ID);
                        // DATE is the start day; ENDED is the stop day, or DBNull when the usage
                        // is still open.
                        cmd.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate((DateTime)StartDate.Date));
                        if (StopDate.Date != null)
                            cmd.Parameters.AddWithValue("@ENDED", DateExtension.GetJustDate(((DateTime)StopDate.Date).Date));
                        else
                            cmd.Parameters.AddWithValue("@ENDED", DBNull.Value);
                        cmd.Parameters.AddWithValue("@START", StartMoment);
                        cmd.Parameters.AddWithValue("@STOP", StopMoment);
                        cmd.Parameters.AddWithValue("@IQUANTITY", IQuantity.Amount);
                        cmd.Parameters.AddWithValue("@QUANTITY", Quantity.Amount);
                        // Sends 0 when no reason is selected or the list is empty.
                        cmd.Parameters.AddWithValue("@REASON", Reasons.Count > 0 && Reason.SelectedIndex >= 0 ? Reasons[Reason.SelectedIndex].Id : 0);
                        cmd.Parameters.Add("@NID", SqlDbType.Int);
                        cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                        cmd.ExecuteNonQuery();
                        // Only inserts take the output ID.
                        if (Params.ID == 0)
                            Params.ID = (int)cmd.Parameters["@NID"].Value;
                        Params.Done = true;
                    }
                }
                catch (Exception exc)
                {
                    ExceptionMessage.ShowError(exc, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }
                // On failure, or when the user declines the warning, the window simply stays open.
                if (Params.Done)
                    Close();
            }
        }

        /// <summary>
        /// Sets only the start date to today and leaves the time as it is; does nothing before
        /// loading finishes.
        /// </summary>
        private void StartNow(object sender, RoutedEventArgs e)
        {
            if (Started)
                StartDate.Date = DateExtension.GetJustDate(DateTime.Now);
        }

        /// <summary>
        /// Sets only the stop date to today. Because StopDate then has a value, ValidateData will
        /// require a valid stop time.
        /// </summary>
        private void StopNow(object sender, RoutedEventArgs e)
        {
            if (Started)
                StopDate.Date = DateExtension.GetJustDate(DateTime.Now);
        }
    }
}
