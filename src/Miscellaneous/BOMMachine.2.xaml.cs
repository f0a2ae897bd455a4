/*
 * Lists, edits and saves the ordered machine steps of one bill of material, identified by
 * Params.ID. On load, GetData fills the Machines collection that MachineList is bound to.
 * Add_Click and Remove_Click change only that collection, and each time they re-sort it by
 * Sequence and select its last entry. Nothing reaches the database until Save_Click sends the
 * whole list in one stored procedure call and then closes the window. Leaving by Cancel or the
 * close handler asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Media;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Dorleno.Miscellaneous
{
    public partial class BOMMachine : Window
    {
        /// <summary>
        /// The caller must set this before the window loads: Window_Loaded reads Name, BatchName,
        /// UnitName and Quantity from it, and both queries use its ID.
        /// </summary>
        public IOParams Params;

        #region Properties

        /// <summary>
        /// Bound once as MachineList.ItemsSource, so it is always cleared and refilled in place;
        /// assigning a new collection here would leave the list showing the old one.
        /// </summary>
        ObservableCollection<Machine> Machines;

        #endregion
        public BOMMachine()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region Control Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Bill of Material (BoM) - Activities";

            // A batch name is shown in brackets after the goods name, e.g. "Bread" with batch "B1"
            // becomes "Bread ( B1 )"; an empty or null batch adds nothing.
            Goods.Text = Params.Name + (string.IsNullOrEmpty(Params.BatchName) ? "" : " ( " + Params.BatchName + " )");
            Unit.Text = Params.UnitName;

            Quantity.OriginalAmount = Params.Quantity;

            try
            {
                Machines = [];

                MachineList.ItemsSource = Machines;

                GetData();
                SetIndex();
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }

        }

        /// <summary>
        /// After OrderList, the last row is the one with the highest Sequence; on an empty list the
        /// selection is left as it is.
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
            SqlConnection? Connection = null;
            try
            {
                Machines.Clear();

                Connection = ConnectionString.GetConnection();

                // Rows arrive ordered by SEQUENCE, so the list needs no sort after loading.
                SqlCommand sqlCommand = new("SELECT M.ID, M.NAME, B.SEQUENCE, B.MINUTES FROM ONEX.BOMMACHINE AS B INNER JOIN ONEX.MACHINE AS M ON B.MACHINE = M.ID WHERE B.PRODBOM = @PRODBOM ORDER BY B.SEQUENCE;", Connection);
                sqlCommand.Parameters.AddWithValue("@PRODBOM", Params.ID);

                DataSet DataSet = new();
                SqlDataAdapter SQLAdapter = new(sqlCommand);

                SQLAdapter.Fill(DataSet, "T");
                foreach (DataRow Row in DataSet.Tables["T"].Rows)
                {
                    // Each column is cast directly, so a NULL in any of them throws and is
                    // reported by the catch below, leaving the rows read so far in the list.
                    Machines.Add(new() { Id = (int)Row["ID"], Name = (string)Row["NAME"], Sequence = (string)Row["SEQUENCE"], Minutes = (int)Row["MINUTES"] });
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();

                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Shared by the close handler and Cancel; the window stays open unless the user answers
        /// Yes, so edits are dropped only after a Yes.
        /// </summary>
        public void ConfirmClosing()
        {
            if (AlertBox.MessageBoxEx("Exit\n" + Title + "\nwithout saving ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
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
                    AddMachine Machine = new()
                    {
                        Owner = this
                    };

                    Machine.ShowDialog();

                    if (!Machine.IsCancelled)
                    {
                        // A machine already in the list is replaced rather than duplicated, so
                        // each Id appears at most once; break is required because removing inside
                        // foreach would make the next iteration throw.
                        foreach (var m in Machines)
                        {
                            if (m.Id == Machine.NewMachine.Id)
                            {
                                Machines.Remove(m);

                                break;
                            }
                        }

                        Machines.Add(Machine.NewMachine);

                        // The new entry was appended at the end, so the list is re-sorted before
                        // its last row is selected.
                        OrderList();

                        SetIndex();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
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
            // Sequence is a string, so the order is textual: "10" sorts before "9". The copy is
            // taken first because the source is cleared next.
            List<Machine> Items = [.. Machines.OrderBy(m => m.Sequence)];

            Machines.Clear();

            foreach (Machine m in Items)
            {
                Machines.Add(m);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                bool Changed = false;

                SqlConnection? Connection = null;

                try
                {
                    // Each machine becomes one row with MACHINE, MINUTES and SEQUENCE; an empty
                    // list sends an empty table.
                    DataTable T = CommonSQL.GetGeneralTable();

                    foreach (Machine m in Machines)
                    {
                        DataRow Row = T.NewRow();

                        Row["MACHINE"] = m.Id;
                        Row["MINUTES"] = m.Minutes;
                        Row["SEQUENCE"] = m.Sequence;

                        T.Rows.Add(Row);
                    }

                    Connection = ConnectionString.GetConnection();

                    // A CommandTimeout of 0 removes the time limit on the procedure.
                    SqlCommand Command = new("EXEC ONEX.ADDBOMMACHINES @OPERATOR, @SESSION, @PRODBOM, @T; ", Connection) { CommandTimeout = 0 };

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@PRODBOM", Params.ID);
                    // All rows go as one table-valued parameter of server type ONEX.GENERALTYPE,
                    // whose columns the table must match.
                    Command.Parameters.Add("@T", SqlDbType.Structured);
                    Command.Parameters["@T"].TypeName = "ONEX.GENERALTYPE";
                    Command.Parameters["@T"].Value = T;

                    Command.ExecuteNonQuery();

                    Changed = true;
                }
                catch (Exception ex)
                {
                    Changed = false;

                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            
                // Closes only after the procedure ran without error; on failure the window stays
                // open with the edits so saving can be retried.
                if (Changed)
                {
                    Close();
                }
            }
        }

        #endregion

    }
}
