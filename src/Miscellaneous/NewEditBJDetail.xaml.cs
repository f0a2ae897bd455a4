/*
 * Adds one input or output line to the bill of materials named by Params.ID. Picking an item loads
 * its batches and unit names, sets the quantity's decimal places and fetches a rate from
 * ONEX.GETANYRATE for the item and batch. Changes to quantity, unit or batch then recompute Amount
 * in QRChanged. Started is cleared while the code itself changes the batch or unit selection, so
 * their handlers stay quiet during setup. Save checks item, quantity and rate, runs
 * ONEX.ADDBOMDETAIL and reports back through Params.RetID and Params.Done.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditBJDetail : Window
    {
        /// <summary>
        /// Filled by BatchItem.GetBatches. Every use treats entry 0 as no batch, so a batch ID is
        /// taken only from a later entry.
        /// </summary>
        private ObservableCollection<BatchItem> Batches;
        private int BatchId;
        public IOParams Params;
        /// <summary>
        /// Entry 0 of the unit list is its Unit and entry 1 is its Division when that is non-empty.
        /// Its Conversion divides a quantity entered in entry 1.
        /// </summary>
        private MeasurementUnit U = new MeasurementUnit();
        private ObservableCollection<string> UnitNames = new();
        /// <summary>
        /// While false, QR_Changed, Batch_Selected and Unit_Changed do nothing.
        /// </summary>
        private bool Started;

        public NewEditBJDetail()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Units.ItemsSource = UnitNames;
            Batches = new ObservableCollection<BatchItem>();
            BatchList.ItemsSource = Batches;
            // Scrap and Inwards can be chosen only when Params.Type is R. Otherwise the line stays
            // Outwards, which the layout checks by default.
            Scrap.IsEnabled = Params.Type == "R" ? true : false;
            Inwards.IsEnabled = Params.Type == "R" ? true : false;
            Goods.Focus();
            Started = true;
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
        /// Batch_Selected is silenced inside GetBatches, so the rate fetched here is for batch 0
        /// until the user picks another batch.
        /// </summary>
        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            BatchId = 0;
            GetBatches();

            if (Goods.ID > 0)
            {
                // GetBatches set Started back to true, so it is cleared again here. Without this,
                // setting Units.SelectedIndex would run Unit_Changed before the rate is fetched.
                Started = false;
                U = MeasurementUnit.GetUnit(Goods.Unit);
                UnitNames.Clear();
                UnitNames.Add(U.Unit);
                if (!string.IsNullOrEmpty(U.Division))
                {
                    UnitNames.Add(U.Division);
                }
                Units.SelectedIndex = 0;
                Quantity.Decimals = Goods.GetDecimals();
                GetRate();
                Started = true;
            }
        }

        private void GetBatches()
        {
            Started = false;

            Batches.Clear();
            if (Goods.ID > 0)
            {
                // For an item with no ID the list is emptied but keeps its previous enabled state.
                BatchList.IsEnabled = Goods.IsBatch;
                if (Goods.IsBatch)
                {
                    BatchItem.GetBatches(Goods.ID, Batches, true);
                    BatchList.SelectedIndex = 0;
                }
            }

            Started = true;
        }

        private void Batch_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started && Goods.ID > 0)
            {
                BatchId = 0;
                // Choosing entry 0 clears BatchId and leaves Quantity.Decimals unchanged, but it
                // still refreshes the rate.
                if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                {
                    BatchId = Batches[BatchList.SelectedIndex].ID;
                    Quantity.Decimals = Utility.GetDecimals(Batches[BatchList.SelectedIndex].Conversion);
                }

                GetRate();
            }
        }

        /// <summary>
        /// A NULL result gives a rate of 0; any failure clears Rate and Amount and shows a
        /// message.
        /// </summary>
        public void GetRate()
        {
            SqlConnection Conn = null;

            try
            {
                Conn = ConnectionString.GetConnection();

                string SQL = "SELECT ONEX.GETANYRATE (" + Goods.ID.ToString() + ", " + BatchId.ToString() + ", 'O');";
                SqlCommand Cmnd = new SqlCommand(SQL, Conn);
                object Result = Cmnd.ExecuteScalar();
                Rate.OriginalAmount = (Result == null || Result == DBNull.Value) ? 0 : (decimal)Result;

                QRChanged();
            }
            catch (Exception Ex)
            {
                Rate.OriginalAmount = 0;
                QRChanged();
                ExceptionMessage.ShowError(Ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }

            return;
        }

        private void QR_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                QRChanged();
            }
        }

        /// <summary>
        /// When unit entry 1 is chosen, the quantity is first divided by the conversion. A selected
        /// batch past entry 0 supplies that conversion instead of the unit, and a conversion of
        /// zero or less counts as 1. For example, 24 in entry 1 with conversion 12 and rate 50
        /// gives 2 × 50 = 100, which is then rounded with RateRoundOff.
        /// </summary>
        private void QRChanged()
        {
            decimal q = Quantity.OriginalAmount;

            if (Units.SelectedIndex == 1)
            {
                decimal conv = U.Conversion;

                if (Goods.IsBatch)
                {
                    if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                    {
                        conv = Batches[BatchList.SelectedIndex].Conversion;
                    }
                }

                q = q / (conv > 0m ? conv : 1m);
            }

            decimal r = Rate.OriginalAmount;
            Amount.OriginalAmount = Rounding.GetRounded(q * r, Settings.Global.RateRoundOff);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                SqlConnection Conn = null;

                try
                {
                    if (Goods.ID == 0)
                    {
                        throw new DorlenoException("Item is not selected !");
                    }

                    if (Quantity.Amount <= 0)
                    {
                        throw new DorlenoException("Invalid Quantity !");
                    }

                    if (Rate.Amount == 0m)
                    {
                        throw new DorlenoException("Invalid Rate !");
                    }

                    // BatchId is rebuilt from the current selection rather than trusted from
                    // earlier handlers.
                    BatchId = 0;
                    if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                    {
                        BatchId = Batches[BatchList.SelectedIndex].ID;
                    }

                    Conn = ConnectionString.GetConnection();

                    string SQL = "EXEC ONEX.ADDBOMDETAIL @OPERATOR, @SESSION, @PRODBOM, @GOODS, @BATCH, @INOUT, @SCRAP, @DIVISION, @QUANTITY, @RATE, @AMOUNT, @NID OUTPUT; ";

                    SqlCommand Cmnd = new SqlCommand(SQL, Conn);
                    Cmnd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmnd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmnd.Parameters.AddWithValue("@PRODBOM", Params.ID);
                    Cmnd.Parameters.AddWithValue("@GOODS", Goods.ID);
                    Cmnd.Parameters.AddWithValue("@BATCH", BatchId);
                    Cmnd.Parameters.AddWithValue("@INOUT", Outwards.IsChecked.GetValueOrDefault() ? "O" : "I");
                    Cmnd.Parameters.AddWithValue("@SCRAP", Scrap.IsChecked.GetValueOrDefault() ? "Y" : "N");
                    Cmnd.Parameters.AddWithValue("@DIVISION", Units.SelectedIndex > 0 ? "Y" : "N");
                    Cmnd.Parameters.AddWithValue("@QUANTITY", Quantity.Amount);
                    Cmnd.Parameters.AddWithValue("@RATE", Rate.Amount);
                    Cmnd.Parameters.AddWithValue("@AMOUNT", Amount.Amount);
                    Cmnd.Parameters.Add("@NID", SqlDbType.Int);
                    Cmnd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    Cmnd.ExecuteNonQuery();

                    // RetID takes the new line's ID only when the caller passed zero, so a value
                    // the caller supplied is kept.
                    if (Params.RetID == 0)
                    {
                        Params.RetID = (int)Cmnd.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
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
                    Goods.Focus();
                }
            }
        }

        /// <summary>
        /// The base unit uses the item's decimals, or those derived from the selected batch's
        /// conversion when a batch past entry 0 is chosen. Unit entry 1 allows zero decimal places.
        /// </summary>
        private void Unit_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                if (Units.SelectedIndex == 0)
                {
                    if (Goods.ID > 0)
                    {
                        Quantity.Decimals = Goods.GetDecimals();
                        if (Batches.Count > 0 && BatchList.SelectedIndex > 0)
                        {
                            Quantity.Decimals = Utility.GetDecimals(Batches[BatchList.SelectedIndex].Conversion);
                        }
                    }
                }
                else
                {
                    Quantity.Decimals = 0;
                }

                QRChanged();
            }
        }
    }
}
