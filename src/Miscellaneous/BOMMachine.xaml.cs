/*
 * Edits the ordered list of machine activities attached to one bill of materials and writes the
 * whole list back in a single call. The caller fills Params before showing the window, and
 * Window_Loaded shows its goods, unit and quantity. Window_Loaded then creates the Machines
 * collection bound to the list box and fills it through GetData. Add and Remove change only that
 * in-memory collection, re-sort it by Sequence and select its last item. Nothing reaches the
 * database until Save_Click sends every row as one table-valued parameter and closes the window,
 * while Cancel and the title bar ask before discarding changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class BOMMachine : Window
    {
        /// <summary>
        /// Read in Window_Loaded, GetData and Save_Click; its ID picks the bill of materials whose
        /// activities are loaded and saved, so it must be assigned before the window loads.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Working copy of the activities, bound to MachineList; it holds at most one entry per
        /// machine Id, and only Save_Click writes it to the database.
        /// </summary>
        private ObservableCollection<Machine> Machines;

        public BOMMachine()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Bill of Material (BoM) - Activities";

            // The batch name is shown in parentheses only when one is set, e.g. name "Bolt" with
            // batch "B7" gives "Bolt ( B7 )", and an empty batch gives just "Bolt".
            Goods.Text = Params.Name + (string.IsNullOrEmpty(Params.BatchName) ? "" : " ( " + Params.BatchName + " )");
            Unit.Text = Params.UnitName;

            Quantity.OriginalAmount = Params.Quantity;

            try
            {
                // The collection must exist before GetData runs, since GetData clears and fills
                // it; binding it first lets the list box follow every later change.
                Machines = new ObservableCollection<Machine>();
                MachineList.ItemsSource = Machines;

                GetData();

                SetIndex();
            }
            catch (Exception error)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(error, Title);
            }
        }

        /// <summary>
        /// Called after every load or change so the last row in sequence order is highlighted; an
        /// empty list leaves the list box's selection as it is.
        /// </summary>
        private void SetIndex()
        {
            if (Machines.Count > 0)
            {
                MachineList.SelectedIndex = Machines.Count - 1;
            }
        }

        public void GetData()
        {
            SqlConnection SqlCon = null;

            try
            {
                // Clearing first keeps a repeated call from duplicating rows; if the query then
                // fails, the list stays empty.
                Machines.Clear();

                SqlCon = ConnectionString.GetConnection();

                SqlCommand SqlCmd = new SqlCommand("SELECT M.ID, M.NAME, B.SEQUENCE, B.MINUTES FROM ONEX.BOMMACHINE AS B INNER JOIN ONEX.MACHINE AS M ON B.MACHINE = M.ID WHERE B.PRODBOM = @PRODBOM ORDER BY B.SEQUENCE;", SqlCon);

                SqlCmd.Parameters.AddWithValue("@PRODBOM", Params.ID);

                DataSet TempData = new DataSet();

                SqlDataAdapter TempAdapter = new SqlDataAdapter(SqlCmd);

                TempAdapter.Fill(TempData, "T");

                foreach (DataRow Data in TempData.Tables["T"].Rows)
                {
                    // The casts expect non-null columns of exactly these types; a NULL or other
                    // type throws and lands in the catch below, which invalidates the window.
                    Machines.Add(new Machine() { Id = (int)Data["ID"], Name = (string)Data["NAME"], Sequence = (string)Data["SEQUENCE"], Minutes = (int)Data["MINUTES"] });
                }
            }
            catch (Exception error)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(error, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(SqlCon);
            }
        }

        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + "\nwithout saving ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ConfirmClosing();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ConfirmClosing();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    AddMachine _AddMachine = new AddMachine
                    {
                        Owner = this
                    };

                    _AddMachine.ShowDialog();

                    if (!_AddMachine.IsCancelled)
                    {
                        // An earlier entry for the same machine is removed so the new one replaces
                        // it; the break right after the removal is required, because changing the
                        // collection while the foreach continues would throw.
                        foreach (Machine Mac in Machines)
                        {
                            if (Mac.Id == _AddMachine.NewMachine.Id)
                            {
                                Machines.Remove(Mac);

                                break;
                            }
                        }

                        Machines.Add(_AddMachine.NewMachine);

                        // Re-sorts so the new entry takes its place by Sequence instead of staying
                        // at the end.
                        OrderList();

                        SetIndex();
                    }
                }
                catch (Exception error)
                {
                    ExceptionMessage.ShowError(error, Title);
                }
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && Machines.Count > 0 && MachineList.SelectedIndex >= 0)
            {
                Machines.RemoveAt(MachineList.SelectedIndex);

                OrderList();

                SetIndex();
            }
        }

        private void OrderList()
        {
            // Sequence is a string, so the sort is textual: "10" comes before "9". The sorted copy
            // is taken first because the same bound collection is then cleared and refilled.
            List<Machine> temp = Machines.OrderBy(m => m.Sequence).ToList();

            Machines.Clear();

            foreach (Machine Mac in temp)
            {
                Machines.Add(Mac);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                bool success = false;

                SqlConnection SqlCon = null;

                try
                {
                    // Every row of the current list goes into the table, so the procedure receives
                    // the full set; an empty list sends an empty table.
                    DataTable T = CommonSQL.GetGeneralTable();

                    foreach (Machine Mac in Machines)
                    {
                        DataRow R = T.NewRow();

                        R["MACHINE"] = Mac.Id;
                        R["MINUTES"] = Mac.Minutes;
                        R["SEQUENCE"] = Mac.Sequence;

                        T.Rows.Add(R);
                    }

                    SqlCon = ConnectionString.GetConnection();

                    // A CommandTimeout of 0 lets the procedure run with no time limit.
                    SqlCommand cmd = new SqlCommand("EXEC ONEX.ADDBOMMACHINES @OPERATOR, @SESSION, @PRODBOM, @T; ", SqlCon)
                    {
                        CommandTimeout = 0
                    };

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@PRODBOM", Params.ID);

                    cmd.Parameters.Add("@T", SqlDbType.Structured);
                    cmd.Parameters["@T"].TypeName = "ONEX.GENERALTYPE";
                    cmd.Parameters["@T"].Value = T;

                    cmd.ExecuteNonQuery();

                    success = true;
                }
                catch (Exception error)
                {
                    success = false;

                    ExceptionMessage.ShowError(error, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(SqlCon);
                }

                // The window closes only after the procedure succeeded, and without the exit
                // prompt; on an error it stays open with the unsaved list intact.
                if (success)
                {
                    Close();
                }
            }
        }
    }
}
