/*
 * Takes payment for one bill, identified by TID, which the caller sets before the window loads. On
 * load, it reads the bill's date, number, amount and received figure and lists the names of the
 * goods on it. While the user edits Received, it shows Balance as Received minus the bill amount.
 * Save runs ONEX.PAIDBILL and sets Paid to true only if that call succeeds, then closes. The
 * caller can read Paid afterwards to learn whether payment was recorded.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data.Common;
namespace Dorleno.QuickReports
{
    public partial class BillPayment : Window
    {
        public int TID;
        /// <summary>
        /// Bound to ItemList in Window_Loaded, so adding names here updates the list on screen.
        /// </summary>
        private ObservableCollection<string> Items;
        private decimal BillAmount;
        public bool Paid;
        /// <summary>
        /// Set to true only after a successful load, so leaving Received does not recalculate
        /// against a bill that was never read.
        /// </summary>
        private bool Started;
        
		public BillPayment()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Items = new ObservableCollection<string>();
            ItemList.ItemsSource = Items;
            _ = GetDetailsAsync();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Paid = false;
            Close();
        }

        private void StartWait()
        {
            IsEnabled = false;
            Wait.StartWait();
        }

        private void StopWait()
        {
            Wait.StopWait();
            IsEnabled = true;
        }

        public async Task<bool> GetDetailsAsync()
        {
            StartWait();
            SqlConnection Connection = null;
            bool Done = false;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                // The same command and its @TID parameter are reused for the item query below,
                // with only the text changed.
                string Command = "SELECT DATE, NUMBER, AMOUNT, RECEIVED FROM ONEX.TRANS WHERE ID = @TID";
                SqlCommand Cmd = new SqlCommand(Command, Connection);
                Cmd.Parameters.AddWithValue("@TID", TID);
                // In SqlClient, a timeout of 0 means the command waits without limit.
                Cmd.CommandTimeout = 0;
                DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(Cmd));
                // Anything other than exactly one transaction row is treated as an invalid bill.
                if (T.Rows.Count == 1)
                {
                    DataRow Row = T.Rows[0];
                    Date.Text = ((DateTime)Row["DATE"]).ToString(Settings.Global.DateFormatString);
                    Number.Text = (string)Row["NUMBER"];
                    BillAmount = (decimal)Row["AMOUNT"];
                    Amount.OriginalAmount = BillAmount;
                    Received.OriginalAmount = (decimal)Row["RECEIVED"];
                    Command = "SELECT G.NAME AS NAME FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID WHERE I.TRANS = @TID";
                    Cmd.CommandText = Command;
                    T = await AsyncSQL.GetTable(new SqlDataAdapter(Cmd));
                    // A bill with no item rows is also rejected as invalid.
                    if (T.Rows.Count > 0)
                    {
                        foreach (DataRow Row2 in T.Rows)
                            Items.Add((string)Row2["NAME"]);
                        ItemCaption.Text = T.Rows.Count.ToString() + " Item(s)";
                        Done = true;
                    }
                    else
                        throw new DorlenoException("Invalid Transaction !");
                }
                else
                    throw new DorlenoException("Invalid Transaction !");
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                StopWait();
                // Save is enabled only after a full, successful load. The balance is still
                // recalculated, and focus moves to Received, even when loading failed.
                SaveButton.IsEnabled = Done;
                CalculateBalance();
                Started = Done;
                Received.Focus();
            }
            return Done;
        }

        private void Received_NumberBoxLeave(object sender, RoutedEventArgs e)
        {
            if (Started)
                CalculateBalance();
        }

        /// <summary>
        /// For example, a bill of 250.00 with 300.00 received gives 50.00 in the label brush, and
        /// 200.00 received gives -50.00 in red.
        /// </summary>
        private void CalculateBalance()
        {
            decimal Balance = Received.Amount - BillAmount;
            this.Balance.OriginalAmount = Balance;
            this.Balance.Foreground = Balance >= 0 ? Settings.Global.LabelBrush : Brushes.Red;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Paid = false;
            SqlConnection Connection = null;
            try
            {
                // Underpayment is refused before any database work. This uses the balance last
                // shown, which is refreshed when focus leaves Received.
                if (Balance.Amount < 0)
                    throw new DorlenoException("Bill is not paid in full !");
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("EXEC ONEX.PAIDBILL @OPERATOR, @SESSION, @TRANS, @RECEIVED; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TRANS", TID);
                Command.Parameters.AddWithValue("@RECEIVED", Received.Amount);
                Command.ExecuteNonQuery();
                Paid = true;
            }
            catch (Exception exc)
            {
                Paid = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // The window stays open after a failure so the user can correct the amount or cancel.
            if (Paid)
                Close();
        }
    }
}
