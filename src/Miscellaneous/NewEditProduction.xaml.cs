/*
 * Shows a dialog for creating or editing a production order, which links an item, a bill of
 * materials, an optional batch, dates and quantities. On load, edit mode locks the fixed fields
 * and GetData fills them from ONEX.PRODUCTION. New mode proposes a name and start date and can
 * preselect the item passed in Params.Goods. The HasStarted flag silences the change handlers
 * while code is filling controls. Once it is set, choosing an item, a BOM or a batch keeps the
 * other two consistent and resets the number of decimal places. Save_Click validates the fields,
 * asks for confirmation the first time a completion date is given, and calls
 * ONEX.NEWEDITPRODUCTION.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using Microsoft.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditProduction : Window
    {
        /// <summary>
        /// Set by the caller before showing; ID above 0 means edit, and ID and Done are read back
        /// after closing.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Starts as the current setting, is replaced by the stored LOCATION in edit mode, and is
        /// sent with every save.
        /// </summary>
        public int Location = Settings.Location;
        /// <summary>
        /// Bound to BatchList; Save_Click and SetDecimals read a batch only when SelectedIndex &gt;
        /// 0, so index 0 stands for no specific batch.
        /// </summary>
        private ObservableCollection<BatchItem> Batches;
        /// <summary>
        /// Batch to preselect when the list is rebuilt; it comes from the stored row or the chosen
        /// BOM, is reset to 0 on an item change, and is recomputed from the selection on save.
        /// </summary>
        private int BatchId;
        /// <summary>
        /// True when the stored order already has an ENDED date, so saving it again does not repeat
        /// the completion prompt.
        /// </summary>
        private Boolean IsCompleted;
        /// <summary>
        /// While false, Goods_Changed, Batch_Changed and BOM_Selected do nothing, so events raised
        /// by code filling controls are ignored.
        /// </summary>
        private bool HasStarted;

        public NewEditProduction()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try 
            {
                Caption.Text = "Select a " + Settings.BatchCaption + " only if Production is " + Settings.BatchCaption + " Specific";
                EditButton.ToolTip = "Edit Quantity.\nYou may need to do Planning again if its value is changed.";
                Notes.Text = "Item, " + Settings.BatchCaption + ", Start Date and Date Completed once saved can NOT be changed later.";

                Batches = new ObservableCollection<BatchItem>();
                BatchList.ItemsSource = Batches;

                // Item, BOM, batch, start date and quantity are fixed once an order exists; only
                // the Edit button can unlock Quantity.
                if (Params.ID > 0)
                {
                    Title = "Edit " + Title;
                    BOM.IsEnabled = false;
                    Goods.IsEnabled = false;
                    BatchList.IsEnabled = false;
                    Started.IsEnabled = false;
                    Quantity.IsEnabled = false;
                    EditButton.Visibility = Visibility.Visible;
                    GetData();
                }
                else
                {
                    Title = "New " + Title;
                    ProuctionName.Text = "Production : " + DateTime.Now.ToString(Settings.Global.DateTimeFormatString);
                    Started.OriginalDate = DateTime.Now.GetJustDate();
                    Ended.IsEnabled = false;

                    // Setting BOM.Goods to the same item means a later Goods_Changed for this item
                    // sees no mismatch and keeps the BOM.
                    if (Params.Goods > 0)
                    {
                        Goods.ID = Params.Goods;
                        Goods.ReadData();
                        BOM.Goods = Params.Goods;
                    }
                }
                // Runs after either branch because it depends on Goods.ID and BatchId, which
                // GetData may just have set.
                GetBatches();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
            }
            SetDecimals();
            // GetBatches already sets the flag, but this also covers a load that threw before
            // reaching it.
            HasStarted = true;
            ProuctionName.Focus();
        }

        private void GetBatches()
        {
            // Cleared while the list is rebuilt and reselected, so Batch_Changed does not run
            // SetDecimals on a half-filled list.
            HasStarted = false;
            Batches.Clear();
            
            if (Goods.ID > 0)
            {
                BatchList.IsEnabled = Goods.IsBatch;

                if (Goods.IsBatch)
                {
                    BatchItem.GetBatches(Goods.ID, Batches, true);
                    // Defaults to the first entry; for example, with BatchId 7 found at position 3
                    // the list selects index 3, and with 7 absent it selects 0.
                    Int32 Index = 0;

                    if (BatchId > 0)
                    {
                        for (Int32 i = 0; i < Batches.Count; i++)
                        {
                            if (Batches[i].ID == BatchId)
                            {
                                Index = i;
                                break;
                            }
                        }
                    }
                    BatchList.SelectedIndex = Index;
                }
            }
            // In edit mode the batch stays locked even for batch items.
            if (Params.ID > 0)
            {
                BatchList.IsEnabled = false;
            }

            HasStarted = true;
        }

        public void GetData()
        {
            SqlConnection Con = null;
            try
            {
                Con = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.PRODUCTION WHERE ID = @ID;", Con);
                Cmd.Parameters.AddWithValue("@ID", Params.ID);
                DataSet Ds = new DataSet();
                SqlDataAdapter Da = new SqlDataAdapter(Cmd);
                Da.Fill(Ds, "T");
                DataTable Tbl = Ds.Tables["T"];
            
                if (Tbl.Rows.Count == 1)
                {
                    ProuctionName.Text = (String)Tbl.Rows[0]["NAME"];
                    ShortName.Text = (String)Tbl.Rows[0]["SHORTNAME"];

                    // A stored start or end date locks its picker; a stored end date also marks
                    // the order as completed.
                    if (Tbl.Rows[0]["STARTED"] != DBNull.Value)
                    {
                        Started.OriginalDate = (DateTime?)Tbl.Rows[0]["STARTED"];
                        Started.IsEnabled = false;
                    }
                    if (Tbl.Rows[0]["PROJECTED"] != DBNull.Value)
                    {
                        Projected.OriginalDate = (DateTime?)Tbl.Rows[0]["PROJECTED"];
                    }
                    if (Tbl.Rows[0]["ENDED"] != DBNull.Value)
                    {
                        Ended.OriginalDate = (DateTime?)Tbl.Rows[0]["ENDED"];
                        Ended.IsEnabled = false;
                        IsCompleted = true;
                    }
                    Location = ((int)Tbl.Rows[0]["LOCATION"]);
                    LName.Text = InventoryLocation.GetLocation(Location);
                    BatchId = (int)Tbl.Rows[0]["BATCH"];
                    Goods.ID = (int)Tbl.Rows[0]["GOODS"];
                    BOM.ID = (int)Tbl.Rows[0]["PRODBOM"];
                    Quantity.OriginalAmount = (decimal)Tbl.Rows[0]["QUANTITY"];
                    Production.OriginalAmount = (decimal)Tbl.Rows[0]["PQUANTITY"];
                    // GetBatches, called after GetData returns, reads Goods.IsBatch for this item.
                    Goods.ReadData();
                    Goods.IsEnabled = false;

                    // An order stored with PRODBOM 0 gets its BOM from the one matching its item,
                    // batch and location. The same command is reused with fresh parameters while
                    // the connection is still open.
                    if (BOM.ID == 0)
                    {
                        Cmd.CommandText = "SELECT ID FROM ONEX.PRODBOM WHERE GOODS = @GOODS AND BATCH = @BATCH AND LOCATION = @LOCATION;";
                        Cmd.Parameters.Clear();
                        Cmd.Parameters.AddWithValue("@GOODS", Goods.ID);
                        Cmd.Parameters.AddWithValue("@BATCH", BatchId);
                        Cmd.Parameters.AddWithValue("@LOCATION", Location);
                        Object Value = Cmd.ExecuteScalar();
                        
                        // ExecuteScalar returns null when no row matches and DBNull when the
                        // column is NULL; either case means no BOM exists.
                        if (Value != null && Value != DBNull.Value)
                        {
                            BOM.ID = (Int32)Value;
                        }
                        else
                        {
                            throw new DorlenoException("Bill of Materials\nfor this Production Order is not available !");
                        }
                    }

                    BOM.ReadData();
                    BOM.IsEnabled = false;
                }
                else
                {
                    throw new DorlenoException("Selected Production Order\nis not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ex.ShowError(Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Con);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Edit_Click(object sender, MouseButtonEventArgs e)
        {
            // Unlocks only the quantity in edit mode; the button hides so this happens once per
            // opening.
            Quantity.IsEnabled = true;
            EditButton.Visibility = Visibility.Hidden;
            Quantity.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                Boolean Proceed = true;
                Boolean ToLog = false;
                SqlConnection Con = null;

                try
                {
                    String AName = Utility.GetValidatedSQLText(ProuctionName.Text).Trim();
                    if (String.IsNullOrEmpty(AName))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    String AShortName = Utility.GetValidatedSQLText(ShortName.Text).Trim();
                    if (String.IsNullOrEmpty(AShortName))
                    {
                        throw new DorlenoException("Short Name is empty !");
                    }

                    if (BOM.ID == 0)
                    {
                        throw new DorlenoException("BoM not selected !");
                    }
                    if (Goods.ID == 0)
                    {
                        throw new DorlenoException("Item not selected !");
                    }
                    if (Quantity.Amount <= 0)
                    {
                        throw new DorlenoException("Invalid quantity !"); 
                    }
                    if (!Started.Date.HasValue)
                    {
                        throw new DorlenoException("Start Date is not provided !");
                    }
                    if (Ended.Date != null)
                    {
                        // Compared by date only, so finishing on the start day passes; a start on
                        // the 10th with an end on the 9th is rejected.
                        if (Started.Date.Value.Date.GetJustDate() > Ended.Date.Value.Date.GetJustDate())
                        {
                            throw new DorlenoException("Date Completed is invalid !");
                        }

                        // The prompt appears only when the end date is new. Declining sets Proceed
                        // false, so nothing is saved, Done stays false and the window stays open.
                        if (!IsCompleted)
                        {
                            if (AlertBox.MessageBoxEx("You are about to mark\nthis Production Order as Completed.\nCan not revert this later once saved.\n\nAre you sure you want to proceed ?",
                                "Completed", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            {
                                Proceed = false;
                            }
                            else
                            {
                                ToLog = true;
                            }
                        }
                    }
                    if (Proceed)
                    {
                        // Recomputed from the current selection; an empty list or index 0 sends
                        // batch 0.
                        BatchId = 0;

                        if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                        {
                            BatchId = Batches[BatchList.SelectedIndex].ID;
                        }

                        Con = ConnectionString.GetConnection();
                        SqlCommand Cmd = new SqlCommand("EXEC ONEX.NEWEDITPRODUCTION @OPERATOR, @SESSION, @ID, @NAME, @SHORTNAME, @LOCATION, @STARTED, @PROJECTED, @ENDED, @PRODBOM, @GOODS, @BATCH, @QUANTITY, @PRODUCTION, @LOG, @NID OUTPUT; ", Con);
                        Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Cmd.Parameters.AddWithValue("@ID", Params.ID);
                        Cmd.Parameters.AddWithValue("@NAME", AName);
                        Cmd.Parameters.AddWithValue("@SHORTNAME", AShortName);
                        Cmd.Parameters.AddWithValue("@LOCATION", Location);

                        if (Started.Date != null)
                        {
                            Cmd.Parameters.AddWithValue("@STARTED", Started.Date.Value.Date.GetJustDate());
                        }
                        else
                        {
                            Cmd.Parameters.AddWithValue("@STARTED", DBNull.Value);
                        }

                        if (Projected.Date != null)
                        {
                            Cmd.Parameters.AddWithValue("@PROJECTED", Projected.Date.Value.Date.GetJustDate());
                        }
                        else
                        {
                            Cmd.Parameters.AddWithValue("@PROJECTED", DBNull.Value);
                        }
                        if (Ended.Date != null)
                        {
                            Cmd.Parameters.AddWithValue("@ENDED", Ended.Date.Value.Date.GetJustDate());
                        }
                        else
                        {
                            Cmd.Parameters.AddWithValue("@ENDED", DBNull.Value);
                        }

                        Cmd.Parameters.AddWithValue("@PRODBOM", BOM.ID);
                        Cmd.Parameters.AddWithValue("@GOODS", Goods.ID);
                        Cmd.Parameters.AddWithValue("@BATCH", BatchId);
                        Cmd.Parameters.AddWithValue("@QUANTITY", Quantity.Amount);
                        Cmd.Parameters.AddWithValue("@PRODUCTION", Production.Amount);
                        // "Y" only when this save newly marks the order completed and the user
                        // confirmed it.
                        Cmd.Parameters.AddWithValue("@LOG", (ToLog ? "Y" : "N"));
                        Cmd.Parameters.Add("@NID", SqlDbType.Int);
                        Cmd.Parameters["@NID"].Direction = ParameterDirection.Output;

                        Cmd.ExecuteNonQuery();

                        // A new order takes its generated key from @NID; an edit keeps its
                        // existing ID.
                        if (Params.ID == 0)
                        {
                            Params.ID = (Int32)Cmd.Parameters["@NID"].Value;
                        }
                        Params.Done = true;
                    }
                }
                catch (Exception ex)
                {
                    ex.ShowError(Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Con);
                }
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    ProuctionName.Focus();
                }
            }
        }

        private void Goods_Changed(object sender, RoutedEventArgs e)
        {
            if (HasStarted)
            {
                // A different item invalidates the chosen BOM, so the BOM is cleared and tied to
                // the new item.
                if (Goods.ID > 0 && Goods.ID != BOM.Goods)
                {
                    BOM.ResetData();
                    BOM.Goods = Goods.ID;
                }

                // Reset so the rebuilt batch list falls back to its first entry.
                BatchId = 0;
                GetBatches();
                SetDecimals();
            }
        }

        private void SetDecimals()
        {
            // Places are chosen in order: the global default, then the item's own setting, then
            // the selected batch's conversion. For example, an item with 2 places but a selected
            // batch whose conversion gives 3 ends with 3.
            Int32 Places = Settings.GoodsSetting.Decimals;

            if (Goods.ID > 0)
            {
                Places = Goods.GetDecimals();
                if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                {
                    Places = Batches[BatchList.SelectedIndex].Conversion.GetDecimals();
                }
            }
            Quantity.Decimals = Places;
            Production.Decimals = Places;
        }

        private void Batch_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (HasStarted)
            {
                SetDecimals();
            }
        }

        private void BOM_Selected(object sender, RoutedEventArgs e)
        {
            // A chosen BOM drives the form: its item replaces the current one if different, and
            // its batch is preselected in the rebuilt list.
            if (HasStarted && BOM.Goods > 0)
            {
                if (Goods.ID != BOM.Goods)
                {
                    Goods.ID = BOM.Goods;
                    Goods.ReadData();
                }
                BatchId = BOM.Batch;
                GetBatches();
                SetDecimals();
            }
        }
    }
}
