/*
 * Shows one bill transaction, identified by TID, and records its payment. Window_Loaded starts
 * GetDetailsAsync, which reads the transaction's date, number, amount and received value plus the
 * names of its goods. Saving is enabled only when both reads succeed. CalculateBalance keeps
 * Balance equal to received minus the bill amount, and Save_Click refuses a negative balance
 * before running ONEX.PAIDBILL. Paid becomes true only after that call succeeds, and the window
 * then closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Dorleno.QuickReports
{
    public partial class BillPayment : Window
    {
        /// <summary>
        /// Must be set before the window loads, since GetDetailsAsync queries with it.
        /// </summary>
        public int TID;                                                 // Transaction ID to pay
        private ObservableCollection<string> Items;                     // List of items
        private decimal BillAmount;                                     // Bill Amount of Transaction
        public bool Paid;                                               // Bill Paid indicator
        /// <summary>
        /// False until GetDetailsAsync succeeds, so leaving Received before then does not recompute
        /// the balance.
        /// </summary>
        private bool Started;                                           // Indicates all data has been fetched

        // Constructor
        public BillPayment()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // Window Load
        // All is essentials are set in this event
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Created here because ItemList binds to it and GetDetailsAsync fills it.
            Items = new ObservableCollection<string>();
            ItemList.ItemsSource = Items;
            // The task is not awaited; GetDetailsAsync catches and shows its own errors.
            _ = GetDetailsAsync();
        }

        // Cancel Click
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Paid = false;
            this.Close();
        }

        // Start Wait
        private void StartWait()
        {
            this.IsEnabled = false;
            Wait.StartWait();
        }

        // Stop Wait
        private void StopWait()
        {
            Wait.StopWait();
            this.IsEnabled = true;
        }

        // Get Transaction Details
        public async Task<bool> GetDetailsAsync()
        {
            StartWait();
            SqlConnection Connection = null;
            bool Done = false;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string Statement = "SELECT DATE, NUMBER, AMOUNT, RECEIVED FROM ONEX.TRANS WHERE ID = @TID";
                SqlCommand Command = new SqlCommand(Statement, Connection);
                Command.Parameters.AddWithValue("@TID", TID);
                // A timeout of 0 lets the query wait without limit.
                Command.CommandTimeout = 0;
                DataTable T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                // Exactly one row must match; no row or several rows is treated as an invalid
                // transaction.
                if (T.Rows.Count == 1)
                {
                    DataRow R = T.Rows[0];
                    Date.Text = ((DateTime)R["DATE"]).ToString(Settings.Global.DateFormatString);
                    Number.Text = (string)R["NUMBER"];
                    BillAmount = (decimal)R["AMOUNT"];
                    Amount.OriginalAmount = BillAmount;
                    Received.OriginalAmount = (decimal)R["RECEIVED"];

                    Statement =
                        "SELECT G.NAME AS NAME " +
                        "FROM ONEX.INVTRANS AS I INNER JOIN ONEX.GOODS AS G ON I.GOODS = G.ID " +
                        "WHERE I.TRANS = @TID";
                    // The same command and its @TID parameter are reused for the goods query.
                    Command.CommandText = Statement;
                    T = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
                    // A transaction with no goods rows is also rejected, so Done is true only when
                    // both queries return data.
                    if (T.Rows.Count > 0)
                    {
                        foreach (DataRow R1 in T.Rows)
                        {
                            Items.Add((string)R1["NAME"]);
                        }
                        ItemCaption.Text = T.Rows.Count.ToString() + " Item(s)";
                        Done = true;
                    }
                    else
                        throw new DorlenoException("Invalid Transaction !");
                }
                else
                    throw new DorlenoException("Invalid Transaction !");
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                // Runs on success and failure alike: the connection closes, Save stays disabled
                // unless Done, and the balance is computed from whatever was loaded.
                ConnectionString.CloseConnection(Connection);
                StopWait();
                SaveButton.IsEnabled = Done;
                CalculateBalance();
                Started = Done;
                Received.Focus();
            }
            return Done;
        }

        // Recalculate Balance
        private void Received_NumberBoxLeave(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                CalculateBalance();
            }
        }

        // Update Balance and Change Format accordingly
        private void CalculateBalance()
        {
            // For example, 500 received against a bill of 450 gives 50 in the label colour. 400
            // received gives -50 in red, which Save_Click then refuses.
            decimal B = Received.Amount - BillAmount;
            Balance.OriginalAmount = B;
            Balance.Foreground = B >= 0 ? Settings.Global.LabelBrush : Brushes.Red;
        }

        // Save Click
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Reset first so that a failed attempt leaves Paid false.
            Paid = false;
            SqlConnection Connection = null;
            try
            {
                if (Balance.Amount < 0)
                {
                    throw new DorlenoException("Bill is not paid in full !");
                }
                // Unlike the load, saving runs synchronously.
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("EXEC ONEX.PAIDBILL @OPERATOR, @SESSION, @TRANS, @RECEIVED; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                Command.Parameters.AddWithValue("@TRANS", TID);
                Command.Parameters.AddWithValue("@RECEIVED", Received.Amount);
                // The stored procedure gets the operator, the session, the transaction ID and the
                // received amount.
                Command.ExecuteNonQuery();
                Paid = true;
            }
            catch (Exception ex)
            {
                Paid = false;
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            // The window closes only after a successful save; otherwise it stays open so the
            // amount can be corrected.
            if (Paid)
            {
                this.Close();
            }
        }

    }
}
