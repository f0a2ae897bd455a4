/*
 * A WPF window for editing sales settings and rate slabs, where a slab is an amount threshold
 * paired with a percentage. There are two slab lists, commission slabs for salespersons (type "S")
 * and discount slabs for partners (type "P"). On load it reads the single settings row, and only
 * if that read succeeds does it read the slabs into two observable collections bound to the lists.
 * The Type field is shared state: the add and delete button handlers set it before opening the
 * new-slab overlay or deleting a slab, so the dialog text and the @TYPE parameter match the list
 * the user acted on. Each database action opens a connection, shows a wait state, and closes the
 * connection and clears the wait state in a finally block.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.SalesTeam
{
    public partial class SalesSettings
    {
        /// <summary>
        /// Bound to SList; index 0 always holds a header item ("Amount", "%"), so real slabs start
        /// at index 1.
        /// </summary>
        private ObservableCollection<GeneralClass> SSlabs;
        /// <summary>
        /// Bound to PList with the same header-at-index-0 layout as SSlabs.
        /// </summary>
        private ObservableCollection<GeneralClass> PSlabs;
        /// <summary>
        /// Either "S" (commission, salespersons) or "P" (discount, partners); read by ShowNewSlab,
        /// Add_SlabAsync and Delete_SlabAsync.
        /// </summary>
        private string Type = "S";

        public SalesSettings()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Text

                this.Help.Text = "Slabs Example\n\n   Amount      %\n     0.00 : 1.00\n100000.00 : 2.00\n200000.00 : 3.00\n400000.00 : 3.50\n\nFrom the above example, if the amount is 200000.00 and above but less than 400000.00, the rate applied is 3.00 %.";

                #endregion

                this.SSlabs = new ObservableCollection<GeneralClass>();
                // The collections are created and bound before any read, so ReadSlabsAsync can
                // clear and fill them later.
                this.SList.ItemsSource = this.SSlabs;

                this.PSlabs = new ObservableCollection<GeneralClass>();
                this.PList.ItemsSource = this.PSlabs;

                // Slabs are read only when the settings row was read; ReadSettingsAsync has
                // already shown any error and returns false.
                if (await this.ReadSettingsAsync())
                {
                    _ = await this.ReadSlabsAsync();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Runs even after a failed load, so the new-slab overlay starts hidden in every case.
            this.SlabBorder.Visibility = Visibility.Collapsed;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) => this.Close();

        private void Exit_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// Disables the whole window and shows the wait indicator; every caller pairs it with
        /// StopWait in a finally block so the window is re-enabled on failure too.
        /// </summary>
        public void StartWait()
        {
            this.Message.Visibility = Visibility.Visible;
            this.Wait.StartWait();
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
        }

        public void StopWait()
        {
            this.Wait.StopWait();
            this.Message.Visibility = Visibility.Collapsed;
            this.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
        }

        private async Task<bool> ReadSettingsAsync()
        {
            bool Done = false;
            SqlConnection? Connection = null;

            try
            {
                this.StartWait();

                Connection = await ConnectionString.GetConnectionAsync();
                // A CommandTimeout of 0 lets the query wait with no time limit.
                DataTable DT = await AsyncSQL.GetTable(new SqlDataAdapter(new SqlCommand("SELECT * FROM ONEX.S_SETTING WHERE ID = 1; ", Connection) { CommandTimeout = 0 }));

                // Any row count other than exactly one is treated as a failure and reported
                // through the catch below.
                if (DT.Rows.Count == 1)
                {
                    DataRow R = DT.Rows[0];

                    // Maps the stored code to a combo index: "P" gives 0, "S" gives 1, and any
                    // other code gives 2. Save_Settings maps index 2 back to "G".
                    this.CBase.SelectedIndex = (string)R["CBASE"] == "P" ? 0 : ((string)R["CBASE"] == "S" ? 1 : 2);
                    this.DBase.SelectedIndex = (string)R["DBASE"] == "P" ? 0 : ((string)R["DBASE"] == "S" ? 1 : 2);

                    this.CPercent.OriginalAmount = (decimal)R["COMMISSION"];
                    this.DPercent.OriginalAmount = (decimal)R["DISCOUNT"];
                    // GEOFENCE is unboxed as int, so the column must hold an integer type or the
                    // cast throws.
                    this.GeoFence.OriginalAmount = (int)R["GEOFENCE"];
                }
                else
                {
                    throw new DorlenoException("Could not read data !");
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
                ConnectionString.CloseConnection(Connection);
                this.StopWait();
            }

            return Done;
        }

        private async Task<bool> ReadSlabsAsync()
        {
            bool Done = false;

            // Both lists are reset to only their header item before the query, so on a failed read
            // they show no slabs.
            this.SSlabs.Clear();
            this.SSlabs.Add(new GeneralClass { AmountString = "Amount", PercentString = "%" });

            this.PSlabs.Clear();
            this.PSlabs.Add(new GeneralClass { AmountString = "Amount", PercentString = "%" });

            SqlConnection? Connection = null;

            try
            {
                this.StartWait();

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Cmd = new(@"SELECT * FROM ONEX.S_SLAB ORDER BY AMOUNT; ", Connection) { CommandTimeout = 0 };
                SqlDataAdapter Adapter = new(Cmd);

                DataTable DT = await AsyncSQL.GetTable(Adapter);
                foreach (DataRow R in DT.Rows)
                {
                    // Any TYPE other than "S" goes to the partner list.
                    if ((string)R["TYPE"] == "S")
                    {
                        // The amount uses the global number format and the rate is fixed to two
                        // decimals, for example 3.5 becomes "3.50".
                        this.SSlabs.Add(new GeneralClass { ID = (int)R["ID"], AmountString = ((decimal)R["AMOUNT"]).ToString(Settings.Global.NumberFormat), PercentString = ((decimal)R["RATE"]).ToString("F2") });
                    }
                    else
                    {
                        this.PSlabs.Add(new GeneralClass { ID = (int)R["ID"], AmountString = ((decimal)R["AMOUNT"]).ToString(Settings.Global.NumberFormat), PercentString = ((decimal)R["RATE"]).ToString("F2") });
                    }
                }

                // A count above 1 means at least one real slab beyond the header, so the first
                // real slab is selected.
                if (this.SSlabs.Count > 1)
                {
                    this.SList.SelectedIndex = 1;
                }

                if (this.PSlabs.Count > 1)
                {
                    this.PList.SelectedIndex = 1;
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
                ConnectionString.CloseConnection(Connection);
                this.StopWait();
            }

            return Done;
        }

        private void CAdd_Click(object sender, RoutedEventArgs e)
        {
            this.Type = "S";
            this.ShowNewSlab();
        }

        private void DAdd_Click(object sender, RoutedEventArgs e)
        {
            this.Type = "P";
            this.ShowNewSlab();
        }

        /// <summary>
        /// Opens the overlay for a new slab, titled by the current Type, with both inputs reset to
        /// 0.00. MainPanel is disabled so the main lists cannot change while the overlay is open.
        /// </summary>
        private void ShowNewSlab()
        {
            this.SubTitle.Text = this.Type == "S" ? "Commission - Salespersons" : "Discount - Partners";
            this.HExpander.IsExpanded = false;
            this.Amount.OriginalAmount = 0.00M;
            this.Percent.OriginalAmount = 0.00M;
            this.MainPanel.IsEnabled = false;
            this.SlabBorder.Visibility = Visibility.Visible;
            this.Amount.Focus();
        }

        /// <summary>
        /// Hides the overlay and re-enables the main panel; used by both cancel and a successful
        /// add.
        /// </summary>
        private void ReturnToMain()
        {
            this.SlabBorder.Visibility = Visibility.Collapsed;
            this.MainPanel.IsEnabled = true;
        }

        private void SCancel_Click(object sender, RoutedEventArgs e) => this.ReturnToMain();

        /// <summary>
        /// Uses the overlay's own wait indicator and disables only SlabBorder, because MainPanel is
        /// already disabled while the overlay is shown.
        /// </summary>
        private async void Add_SlabAsync(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            SqlConnection? Connection = null;

            try
            {
                this.SWait.StartWait();
                this.SlabBorder.IsEnabled = false;

                // Accepts an amount of at least 0 and a rate strictly between 0 and 100; for
                // example, a rate of 100 or of 0 is rejected with an error.
                if (this.Amount.Amount < 0.00M || this.Percent.Amount <= 0.00M || this.Percent.Amount >= 100)
                {
                    throw new DorlenoException("Invadid data !");
                }

                if (AlertBox.MessageBoxEx("Add new slab for\n" + (this.Type == "S" ? "Commission - Salespersons" : "Discount - Partners") + ".\n\nAre you sure you want to continue saving ?",
                    "Add Slab", MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
                {
                    // The same procedure handles add and delete; ACTION "A" with ID 0 means a new
                    // slab.
                    string Sql = "EXEC ONEX.S_NESLAB @OPERATOR, @SESSION, @ACTION, @TYPE, @ID, @AMOUNT, @RATE;";

                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Cmd = new(Sql, Connection) { CommandTimeout = 0 };
                    _ = Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    _ = Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    _ = Cmd.Parameters.AddWithValue("@ACTION", "A");
                    _ = Cmd.Parameters.AddWithValue("@TYPE", this.Type);
                    _ = Cmd.Parameters.AddWithValue("@ID", 0);
                    _ = Cmd.Parameters.AddWithValue("@AMOUNT", this.Amount.Amount);
                    _ = Cmd.Parameters.AddWithValue("@RATE", this.Percent.Amount);
                    _ = await Cmd.ExecuteNonQueryAsync();

                    Done = true;
                }
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                this.SWait.StopWait();
                this.SlabBorder.IsEnabled = true;
            }

            // If the user answered No, Done stays false and the overlay stays open with its values
            // for another try.
            if (Done == true)
            {
                this.ReturnToMain();
                // Reloading rebuilds both lists from the database, so the new slab appears in
                // amount order.
                await this.ReadSlabsAsync();
            }
        }

        private async Task<bool> Delete_SlabAsync(int Id)
        {
            bool Done = false;

            // Confirmation comes before any connection is opened; answering No returns false
            // without touching the database.
            if (AlertBox.MessageBoxEx("Delete the selected slab for\n" + (this.Type == "S" ? "Commission - Salespersons" : "Discount - Partners") + 
                ".\n\nAre you sure you want to continue saving ?", "Delete Slab", MessageBoxButton.YesNo, MessageBoxImage.Warning, false) == MessageBoxResult.Yes)
            {
                SqlConnection? Connection = null;

                try
                {
                    this.StartWait();

                    string Sql = "EXEC ONEX.S_NESLAB @OPERATOR, @SESSION, @ACTION, @TYPE, @ID, @AMOUNT, @RATE;";

                    Connection = await ConnectionString.GetConnectionAsync();
                    SqlCommand Cmd = new(Sql, Connection) { CommandTimeout = 0 };
                    _ = Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    _ = Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    // ACTION "D" deletes by ID; amount and rate are passed as 0 because they are
                    // not used to identify the slab.
                    _ = Cmd.Parameters.AddWithValue("@ACTION", "D");
                    _ = Cmd.Parameters.AddWithValue("@TYPE", this.Type);
                    _ = Cmd.Parameters.AddWithValue("@ID", Id);
                    _ = Cmd.Parameters.AddWithValue("@AMOUNT", 0);
                    _ = Cmd.Parameters.AddWithValue("@RATE", 0);
                    _ = await Cmd.ExecuteNonQueryAsync();

                    Done = true;
                }
                catch (Exception Ex)
                {
                    Done = false;
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                    this.StopWait();
                }

                if (Done == true)
                {
                    // Reloads both lists after a delete, which also moves the selection back to
                    // the first real slab.
                    _ = await this.ReadSlabsAsync();
                }
            }

            return Done;
        }

        private async void CDel_Click(object sender, RoutedEventArgs e)
        {
            // Requires a real slab to be selected; index 0 is the header item, which has no
            // database ID.
            if (this.SSlabs.Count > 1 && this.SList.SelectedIndex > 0)
            {
                this.Type = "S";
                _ = await this.Delete_SlabAsync(this.SSlabs[this.SList.SelectedIndex].ID);
            }
        }

        private async void DDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.PSlabs.Count > 1 && PList.SelectedIndex > 0)
            {
                this.Type = "P";
                _ = await this.Delete_SlabAsync(this.PSlabs[this.PList.SelectedIndex].ID);
            }
        }

        /// <summary>
        /// Writes the combo selections as codes ("P", "S", or "G" for index 2) along with the
        /// commission, discount and geofence values in one procedure call; a confirmation is shown
        /// only when the call completes.
        /// </summary>
        private async void Save_Settings(object sender, RoutedEventArgs e)
        {
            bool Done = false;
            SqlConnection? Connection = null;

            try
            {
                this.StartWait();

                string Sql = "EXEC ONEX.S_SAVESETTING @OPERATOR, @SESSION, @CBASE, @DBASE, @COMMISSION, @DISCOUNT, @GEOFENCE;";

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand Cmd = new(Sql, Connection) { CommandTimeout = 0 };
                _ = Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                _ = Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                _ = Cmd.Parameters.AddWithValue("@CBASE", this.CBase.SelectedIndex == 0 ? "P" : (this.CBase.SelectedIndex == 1 ? "S" : "G"));
                _ = Cmd.Parameters.AddWithValue("@DBASE", this.DBase.SelectedIndex == 0 ? "P" : (this.DBase.SelectedIndex == 1 ? "S" : "G"));
                _ = Cmd.Parameters.AddWithValue("@COMMISSION", this.CPercent.Amount);
                _ = Cmd.Parameters.AddWithValue("@DISCOUNT", this.DPercent.Amount);
                // The geofence value is cast to int before sending, which drops any fractional
                // part.
                _ = Cmd.Parameters.AddWithValue("@GEOFENCE", (int)this.GeoFence.Amount);
                _ = await Cmd.ExecuteNonQueryAsync();

                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
                this.StopWait();
            }

            if (Done == true)
            {
                _ = AlertBox.MessageBoxEx("Saved settings !", "Settings", MessageBoxButton.OK, MessageBoxImage.Information, false);
            }
        }
    }
}
