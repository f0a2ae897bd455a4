/*
 * Creates or edits a production BOM header through ONEX.NEWEDITBOM. A positive Params.ID means
 * edit: GetData loads that row from ONEX.PRODBOM, and goods, batch list and type are locked.
 * Otherwise the dialog starts with the goods from Params.Goods, quantity 1 and type index 0.
 * GetBatches then fills the batch list and preselects the stored BatchId. HasStarted, set at the
 * end of Window_Loaded, keeps Goods_Changed and Batch_Selected from reacting to this loading. Save
 * validates the input, asks for confirmation before creating a "P" type, writes the row and stores
 * a new ID back into Params.ID before setting Done.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditBJP
    {
        public IOParams Params;
        private ObservableCollection<BatchItem> Batches;
        private int BatchId;
        private bool HasStarted;

        /// <summary>
        /// Position in this list equals the BoMType combo index. Index 0, "X", is refused on save,
        /// so a new BOM must have a type chosen explicitly.
        /// </summary>
        private readonly List<string> BTypes =
        [
            "X",
            "R",
            "B",
            "C",
            "P"
        ];

        public NewEditBJP()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The caption takes the batch wording from Settings.BatchCaption.
                this.Caption.Text = "Select a " + Settings.BatchCaption + " if the BOM is " + Settings.BatchCaption + " specific";

                this.Batches = new ObservableCollection<BatchItem>();
                this.BatchList.ItemsSource = this.Batches;

                // In edit mode GetData runs first and sets Goods.ID and BatchId. The goods and
                // batch controls are then disabled so they cannot be changed.
                if (Params.ID > 0)
                {
                    this.Title = "Edit " + this.Title;
                    GetData();
                    this.Goods.IsEnabled = false;
                    this.BatchList.IsEnabled = false;
                }
                else
                {
                    this.Title = "New " + this.Title;
                    // In new mode the goods come from the caller and are loaded here; quantity
                    // defaults to 1 and the type to index 0 ("X").
                    this.Goods.ID = Params.Goods;
                    this.Goods.ReadData();
                    this.Quantity.OriginalAmount = 1.0m;
                    this.BoMType.SelectedIndex = 0;
                }
                // Runs in both modes. In edit mode the BatchId loaded by GetData is preselected.
                GetBatches();
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            // Set after the try/catch, so the change handlers become active even when loading
            // failed.
            this.HasStarted = true;

            this.BJPName.Focus();
        }

        private void GetBatches()
        {
            Batches.Clear();

            if (Goods.ID > 0)
            {
                this.BatchList.IsEnabled = this.Goods.IsBatch;
                if (this.Goods.IsBatch)
                {
                    BatchItem.GetBatches(Goods.ID, Batches, true);
                    // Without a match the selection stays at index 0 (no batch). Example: a
                    // BatchId of 17 found at position 3 selects index 3.
                    int i = 0;
                    if (this.BatchId > 0)
                    {
                        for (int j = 0; j < this.Batches.Count; j++)
                        {
                            if (Batches[j].ID == this.BatchId)
                            {
                                i = j;
                                break;
                            }
                        }
                    }
                    this.BatchList.SelectedIndex = i;
                }
            }

            if (Params.ID > 0)
            {
                this.BatchList.IsEnabled = false;
            }
        }

        public void GetData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.PRODBOM WHERE ID = @ID;", Connection);
                Command.Parameters.AddWithValue("@ID", Params.ID);
                DataSet DS = new DataSet();
                SqlDataAdapter DA = new SqlDataAdapter(Command);
                DA.Fill(DS, "T");
                DataTable DT = DS.Tables["T"];
                // Exactly one row is required; any other count throws the "not available" error,
                // which marks the window invalid.
                if (DT.Rows.Count == 1)
                {
                    this.BJPName.Text = (string)DT.Rows[0]["NAME"];
                    this.Goods.ID = (int)DT.Rows[0]["GOODS"];
                    // A DBNull in any of these columns makes its cast throw, which goes to the
                    // catch below.
                    this.BatchId = (int)DT.Rows[0]["BATCH"];
                    this.Quantity.OriginalAmount = (decimal)DT.Rows[0]["QUANTITY"];
                    // IndexOf maps the stored type letter back to its combo position, and the type
                    // is then locked for editing.
                    this.BoMType.SelectedIndex = BTypes.IndexOf((string)DT.Rows[0]["TYPE"]);
                    this.BoMType.IsEnabled = false;
                    // Only "Y" counts as active; any other stored value leaves the box unchecked.
                    this.Active.IsChecked = (string)DT.Rows[0]["ACTIVE"] == "Y" ? true : false;
                    this.Goods.ReadData();
                }
                else { throw new DorlenoException("Selected Bill of Material\nis not available now !"); }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally { ConnectionString.CloseConnection(Connection); }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;

                try
                {
                    // The name is passed through GetValidatedSQLText and trimmed; a name that is
                    // empty after trimming is refused.
                    string Name = Utility.GetValidatedSQLText(this.BJPName.Text).Trim();
                    if (string.IsNullOrEmpty(Name)) { throw new DorlenoException("Name is empty !"); }
                    if (this.Goods.ID == 0) { throw new DorlenoException("Please select an Item !"); }
                    if (this.Quantity.Amount <= 0) { throw new DorlenoException("Invalid quantity !"); }
                    if (this.BTypes[this.BoMType.SelectedIndex] == "X") { throw new DorlenoException("Please select a valid BoM Type !"); }

                    // Index 0 of the batch list means no batch, so BatchId stays 0 unless a later
                    // entry is selected.
                    BatchId = 0;
                    if (this.Batches.Count > 0 && this.BatchList.SelectedIndex > 0)
                    {
                        BatchId = this.Batches[this.BatchList.SelectedIndex].ID;
                    }

                    bool DoSave = true;
                    // The warning appears only when creating a "P" type BOM. Any answer other than
                    // Yes skips the save, Done stays false and focus returns to the name.
                    if (Params.ID == 0 && this.BTypes[this.BoMType.SelectedIndex] == "P")
                    {
                        var Result = AlertBox.MessageBoxEx("BoM type is Packet !\n" +
                            "If saved, you can not create\n" +
                            "more BoM of ANY type for the selected item\n" +
                            this.Goods.EntityName + " in Location " + Settings.Global.LocationName + " henceforth !\n\n" +
                            "Are you sure you want to continue saving ?", "Packet BoM", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                        if (Result != MessageBoxResult.Yes) { DoSave = false; }
                    }

                    if (DoSave)
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITBOM " +
                            "@OPERATOR, @SESSION, @ID, @NAME, @GOODS, @BATCH, @LOCATION, @QUANTITY, @TYPE, @ACTIVE, @NID OUTPUT; "
                            , Connection);

                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        // ID 0 asks the procedure for a new row; a positive ID targets the row
                        // being edited.
                        Command.Parameters.AddWithValue("@ID", Params.ID);
                        Command.Parameters.AddWithValue("@NAME", Name);
                        Command.Parameters.AddWithValue("@GOODS", this.Goods.ID);
                        Command.Parameters.AddWithValue("@BATCH", this.BatchId);
                        Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                        Command.Parameters.AddWithValue("@QUANTITY", this.Quantity.Amount);
                        Command.Parameters.AddWithValue("@TYPE", this.BTypes[this.BoMType.SelectedIndex]);
                        Command.Parameters.AddWithValue("@ACTIVE", (this.Active.IsChecked.Value ? "Y" : "N"));
                        Command.Parameters.Add("@NID", SqlDbType.Int);
                        Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                        Command.ExecuteNonQuery();

                        // The output ID is stored only for a new BOM, so the caller gets the
                        // created row's ID back in Params.ID.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)Command.Parameters["@NID"].Value;
                        }
                        this.Params.Done = true;
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally { ConnectionString.CloseConnection(Connection); }

                // Every failure or refusal keeps the window open with focus on the name field.
                if (this.Params.Done) { this.Close(); }
                else { this.BJPName.Focus(); }
            }
        }

        private void Goods_Changed(object sender, RoutedEventArgs e)
        {
            if (this.HasStarted)
            {
                // BatchId is cleared before reloading so that GetBatches selects index 0 for the
                // new goods instead of searching for the old batch.
                BatchId = 0;
                this.GetBatches();
                this.Quantity.Decimals = this.Goods.GetDecimals();
            }
        }

        private void Batch_Selected(object sender, SelectionChangedEventArgs e)
        {
            // Only an entry past index 0 changes the decimals; going back to index 0 keeps the
            // decimals of the previous batch.
            if (this.HasStarted && this.Goods.ID > 0 && this.Batches.Count > 0 && this.BatchList.SelectedIndex > 0)
            {
                this.Quantity.Decimals = Utility.GetDecimals(this.Batches[this.BatchList.SelectedIndex].Conversion);
            }
        }
    }
}
