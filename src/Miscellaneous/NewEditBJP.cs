/*
 * Creates a bill of materials for an item when Params.ID is zero, or edits the stored one
 * otherwise. In edit mode GetData loads the row, and the item, batch and type are locked. In new
 * mode the item comes from Params.Goods and the quantity starts at 1. Both paths then call
 * GetBatches, which refills the batch list and reselects the stored batch. HasStarted stays false
 * until loading ends, so the item and batch handlers ignore setup changes. Save validates the
 * form, asks for confirmation before a new Packet BoM, runs ONEX.NEWEDITBOM, and returns the ID
 * and Done flag through Params.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditBJP : Window
    {
        public IOParams Params;
        /// <summary>
        /// Codes by position in the BoMType list: X for "-- Select --", then R Regular, B Bulk, C
        /// Conversion and P Packet. GetData maps a stored code to an index with IndexOf and Save
        /// maps the index back, so both lists must keep the same order.
        /// </summary>
        private List<string> BTypes = new List<string> { "X", "R", "B", "C", "P" };

        private ObservableCollection<BatchItem> Batches;
        /// <summary>
        /// Carries the stored batch from GetData into GetBatches so it can be reselected. Save
        /// recomputes it from the current selection.
        /// </summary>
        private int BatchId;
        private bool HasStarted;

        public NewEditBJP()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Caption.Text = "Select a " + Settings.BatchCaption + " if the BOM is " + Settings.BatchCaption + " specific";

                Batches = new ObservableCollection<BatchItem>();
                BatchList.ItemsSource = Batches;

                // If GetData fails, the window is invalidated and Save does nothing, but the
                // controls are still locked here.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    GetData();
                    Goods.IsEnabled = false;
                    BatchList.IsEnabled = false;
                }
                else
                {
                    Title = "New " + Title;
                    // A new BoM starts on "-- Select --", which Save refuses until another type is
                    // picked.
                    Goods.ID = Params.Goods;
                    Goods.ReadData();
                    Quantity.OriginalAmount = 1.0m;
                    BoMType.SelectedIndex = 0;
                }

                GetBatches();
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }

            HasStarted = true;
            BJPName.Focus();
        }

        /// <summary>
        /// Entry 0 is selected when BatchId is 0 or matches no listed batch. For example, a stored
        /// batch 57 found at entry 3 selects index 3. In edit mode the list is always disabled at
        /// the end, whatever IsBatch set above.
        /// </summary>
        private void GetBatches()
        {
            Batches.Clear();
            if (Goods.ID > 0)
            {
                BatchList.IsEnabled = Goods.IsBatch;
                if (Goods.IsBatch)
                {
                    BatchItem.GetBatches(Goods.ID, Batches, true);
                    int i = 0;
                    if (BatchId > 0)
                    {
                        for (int j = 0; j < Batches.Count; j++)
                        {
                            if (Batches[j].ID == BatchId)
                            {
                                i = j;
                                break;
                            }
                        }
                    }
                    BatchList.SelectedIndex = i;
                }
            }

            if (Params.ID > 0)
            {
                BatchList.IsEnabled = false;
            }
        }

        /// <summary>
        /// Exactly one row must come back; otherwise the not-available message is shown and the
        /// window is invalidated. The type is locked as well, and Goods.ReadData runs only after
        /// Goods.ID is set from the row.
        /// </summary>
        public void GetData()
        {
            SqlConnection Conn = null;

            try
            {
                Conn = ConnectionString.GetConnection();

                string SQL = "SELECT * FROM ONEX.PRODBOM WHERE ID = " + Params.ID.ToString() + ";";

                DataSet Ds = new DataSet();
                SqlDataAdapter Da = new SqlDataAdapter(new SqlCommand(SQL, Conn));
                _ = Da.Fill(Ds, "T");
                var Dt = Ds.Tables["T"];
                if (Dt.Rows.Count == 1)
                {
                    BJPName.Text = (string)Dt.Rows[0]["NAME"];
                    Goods.ID = (int)Dt.Rows[0]["GOODS"];
                    BatchId = (int)Dt.Rows[0]["BATCH"];
                    Quantity.OriginalAmount = (decimal)Dt.Rows[0]["QUANTITY"];
                    BoMType.SelectedIndex = BTypes.IndexOf((string)Dt.Rows[0]["TYPE"]);
                    BoMType.IsEnabled = false;
                    Active.IsChecked = (string)Dt.Rows[0]["ACTIVE"] == "Y" ? true : false;
                    Goods.ReadData();
                }
                else
                {
                    throw new DorlenoException("Selected Bill of Material\nis not available now !");
                }
            }
            catch (Exception Ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }

            return;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Validation runs in the order name, item, quantity, type, and the first failure shows its
        /// message and returns focus to the name. The name is passed through GetValidatedSQLText
        /// and trimmed before the empty check, so a name of only spaces is refused.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                SqlConnection Conn = null;

                try
                {
                    string Name = Utility.GetValidatedSQLText(BJPName.Text).Trim();
                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    if (Goods.ID == 0)
                    {
                        throw new DorlenoException("Please select an Item !");
                    }

                    if (Quantity.Amount <= 0m)
                    {
                        throw new DorlenoException("Invalid quantity !");
                    }

                    if (BTypes[BoMType.SelectedIndex] == "X")
                    {
                        throw new DorlenoException("Please select a valid BoM Type !");
                    }

                    // Entry 0, or an item without batches, saves batch 0.
                    BatchId = 0;
                    if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                    {
                        BatchId = Batches[BatchList.SelectedIndex].ID;
                    }

                    bool CanSave = true;
                    // The warning appears only for a new Packet BoM. Any answer but Yes skips the
                    // save and leaves Done false, so the window stays open.
                    if (Params.ID == 0 && BTypes[BoMType.SelectedIndex] == "P")
                    {
                        if (AlertBox.MessageBoxEx("BoM type is Packet !\nIf saved, you can not create\nmore BoM of ANY type for the selected item\n" + Goods.EntityName + " in Location " + Settings.Global.LocationName + " henceforth !\n\nAre you sure you want to continue saving ?", "Packet BoM", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        {
                            CanSave = false;
                        }
                    }

                    if (CanSave)
                    {
                        Conn = ConnectionString.GetConnection();

                        string SQL = "EXEC ONEX.NEWEDITBOM @OPERATOR, @SESSION, @ID, @NAME, @GOODS, @BATCH, @LOCATION, @QUANTITY, @TYPE, @ACTIVE, @NID OUTPUT; ";

                        SqlCommand Cmnd = new SqlCommand(SQL, Conn);
                        Cmnd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Cmnd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Cmnd.Parameters.AddWithValue("@ID", Params.ID);
                        Cmnd.Parameters.AddWithValue("@NAME", Name);
                        Cmnd.Parameters.AddWithValue("@GOODS", Goods.ID);
                        Cmnd.Parameters.AddWithValue("@BATCH", BatchId);
                        // The location comes from Settings, not from the form.
                        Cmnd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                        Cmnd.Parameters.AddWithValue("@QUANTITY", Quantity.Amount);
                        Cmnd.Parameters.AddWithValue("@TYPE", BTypes[BoMType.SelectedIndex]);
                        Cmnd.Parameters.AddWithValue("@ACTIVE", Active.IsChecked.Value ? "Y" : "N");
                        Cmnd.Parameters.Add("@NID", SqlDbType.Int);
                        Cmnd.Parameters["@NID"].Direction = ParameterDirection.Output;
                        Cmnd.ExecuteNonQuery();

                        // Only a new BoM takes its ID from @NID. On edit, Params.ID already names
                        // the row.
                        if (Params.ID == 0)
                        {
                            Params.ID = (int)Cmnd.Parameters["@NID"].Value;
                        }

                        Params.Done = true;
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }

                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    BJPName.Focus();
                }
            }
        }

        /// <summary>
        /// After loading, a new item clears the remembered batch, refills the list and resets the
        /// decimals to the item's own.
        /// </summary>
        private void Goods_Changed(object sender, RoutedEventArgs e)
        {
            if (HasStarted)
            {
                BatchId = 0;
                GetBatches();
                Quantity.Decimals = Goods.GetDecimals();
            }
        }

        /// <summary>
        /// Only a batch past entry 0 changes the decimals. Going back to entry 0 keeps the previous
        /// setting.
        /// </summary>
        private void Batch_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (HasStarted && Goods.ID > 0)
            {
                if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                {
                    Quantity.Decimals = Utility.GetDecimals(Batches[BatchList.SelectedIndex].Conversion);
                }
            }
        }
    }
}
