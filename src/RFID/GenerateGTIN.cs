/*
 * Assigns GTIN-14 codes to goods rows of type 'G' and marks each updated row with RFID = 'Y'. On
 * load, the generate button is disabled when the RFID company prefix is empty. Gen_Click asks for
 * confirmation and then calls GenerateGTINAsync. That method reads the goods ordered by name and
 * builds a code for each row with RFIDDecoder.BuildGTIN14. It writes each code back by reusing the
 * command that ran the select, and reports how many rows were updated and how many were skipped.
 */
using System;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;


namespace Dorleno.RFID
{
    /// <summary>
    /// Interaction logic for GenerateGTIN.xaml
    /// </summary>

    public partial class GenerateGTIN : Window
    {
        public GenerateGTIN()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // No GTIN can be built without a company prefix, so the button is disabled and the
            // reason is left in Message.
            if (string.IsNullOrEmpty(RFIDDecoder.CompanyPrefix))
            {
                Message.Text = "Invalid RFID settings.";
                Progress.Visibility = Visibility.Visible;
                GButton.IsEnabled = false;
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void Gen_Click(object sender, RoutedEventArgs e)
        {
            if (AlertBox.MessageBoxEx("Generate GTIN.\nAre you sure you want to proceed ?", "GTIN", MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                await GenerateGTINAsync();
        }

        /// <summary>
        /// Returns true once every row has been processed, or false after an exception has been
        /// shown. The finally block closes the connection, stops the wait indicator and reports
        /// counts even after a failure, so those counts cover only the rows finished before the
        /// error.
        /// </summary>
        public async Task<bool> GenerateGTINAsync()
        {
            int Count = 0;
            int Errors = 0;
            SqlConnection Connection = null;

            try
            {
                GButton.IsEnabled = false;
                Progress.Visibility = Visibility.Visible;
                Wait.Visibility = Visibility.Visible;
                Wait.StartWait();

                // With All unchecked, only goods whose GTIN is blank or whitespace are selected.
                // Ordering by NAME means the progress text in Message moves alphabetically.
                string Sql = "SELECT ID, NAME, GTIN, INDICATOR, PARTITION FROM ONEX.GOODS WHERE TYPE = 'G' " + (All.IsChecked.Value ? "" : "AND LEN(LTRIM(RTRIM(GTIN))) = 0 ") + "ORDER BY NAME;";
                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Command = new SqlCommand(Sql, Connection);
                // A timeout of 0 lets the select run without a time limit.
                Command.CommandTimeout = 0;

                DataTable dt = await AsyncSQL.GetTable(new SqlDataAdapter(Command));

                foreach (DataRow Row in dt.Rows)
                {
                    Message.Text = (string)Row["NAME"];
                    // Every negative PARTITION is passed as -1, so -5 becomes -1 while 3 stays 3.
                    // INDICATOR is trimmed before use.
                    string GTIN14 = RFIDDecoder.BuildGTIN14((int)Row["ID"], ((string)Row["INDICATOR"]).Trim(), (int)Row["PARTITION"] < 0 ? -1 : (int)Row["PARTITION"]);

                    // A null or empty result counts as skipped, and that row is left unchanged.
                    if (!string.IsNullOrEmpty(GTIN14))
                    {
                        Sql = "UPDATE ONEX.GOODS SET RFID = 'Y', GTIN = @GTIN WHERE ID = @ID;";
                        Command.CommandText = Sql;
                        // The command is reused for each row, so its parameters are cleared each
                        // time and only the current @GTIN and @ID are bound.
                        Command.Parameters.Clear();
                        Command.Parameters.AddWithValue("@GTIN", GTIN14);
                        Command.Parameters.AddWithValue("@ID", (int)Row["ID"]);
                        await Command.ExecuteNonQueryAsync();
                        Count++;
                    }
                    else
                        Errors++;
                }

                return true;
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, Title);
                return false;
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                Wait.StopWait();
                Wait.Visibility = Visibility.Collapsed;
                // For example, 10 rows with 8 codes built and 2 empty results give "8 GTIN
                // generated. 2 skipped."
                Message.Text = Count.ToString() + " GTIN generated. " + Errors.ToString() + " skipped.";
            }
        }
    }
}
