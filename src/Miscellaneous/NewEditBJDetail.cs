/*
 * Adds one detail line to the production BOM given by Params.ID through the stored procedure
 * ONEX.ADDBOMDETAIL. Picking goods resets the batch, reloads the batch list and fills the unit
 * choices with the base unit and, if there is one, its division. It also sets the quantity
 * decimals and fetches a rate from ONEX.GETANYRATE. QRChanged recomputes Amount as quantity times
 * rate, dividing the quantity by a conversion factor when the second unit is chosen. The Started
 * flag is cleared while code changes lists and selections, so Batch_Selected, Unit_Changed and
 * QR_Changed skip the events those changes raise. On a successful save the new ID goes to
 * Params.RetID when it is still zero, Done is set and the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class NewEditBJDetail
    {
        /// <summary>
        /// Unit data of the selected goods; its Conversion is the default divisor when the division
        /// unit (index 1) is chosen.
        /// </summary>
        private MeasurementUnit U = new MeasurementUnit();
        private ObservableCollection<string> UnitNames = new ObservableCollection<string>();
        /// <summary>
        /// Created in Window_Loaded and bound to BatchList. Every read skips index 0, so the first
        /// entry never yields a batch ID.
        /// </summary>
        private ObservableCollection<BatchItem> Batches;
        /// <summary>
        /// A value of 0 means no batch, both for GETANYRATE and for the saved line.
        /// </summary>
        private int BatchId;
        /// <summary>
        /// Guards the selection and amount handlers against events raised while the code itself
        /// repopulates controls.
        /// </summary>
        private bool Started;
        public IOParams Params;

        public NewEditBJDetail()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Units.ItemsSource = UnitNames;

            this.Batches = new ObservableCollection<BatchItem>();
            BatchList.ItemsSource = this.Batches;

            // Scrap and Inwards can be used only when Params.Type is "R"; for any other type they
            // stay disabled.
            Scrap.IsEnabled = (Params.Type == "R" ? true : false);
            Inwards.IsEnabled = (Params.Type == "R" ? true : false);

            this.Goods.Focus();

            // Started becomes true only after both lists are bound, so selection events raised
            // during binding are ignored.
            this.Started = true;
        }

        private void Window_Close(object sender, MouseButtonEventArgs e) { Close(); }
        private void Cancel_Click(object sender, RoutedEventArgs e) { Close(); }

        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            // The batch is reset first so that a batch of the previously chosen goods is never
            // sent to GetRate or kept for the new goods.
            this.BatchId = 0;

            GetBatches();

            if (this.Goods.ID > 0)
            {
                // Started is cleared again here because GetBatches sets it back to true on exit.
                // Refilling UnitNames and setting SelectedIndex would otherwise run Unit_Changed
                // halfway through.
                this.Started = false;

                U = MeasurementUnit.GetUnit(this.Goods.Unit);

                UnitNames.Clear();
                UnitNames.Add(U.Unit);
                if (!string.IsNullOrEmpty(U.Division))
                {
                    UnitNames.Add(U.Division);
                }
                // Index 0 is always the base unit; index 1 exists only when the unit has a
                // non-empty Division.
                this.Units.SelectedIndex = 0;

                this.Quantity.Decimals = this.Goods.GetDecimals();

                // BatchId is 0 at this point, so the rate fetched is the one without a batch.
                GetRate();

                this.Started = true;
            }
        }

        private void GetBatches()
        {
            // Clearing and reselecting the list raises Batch_Selected, which this flag suppresses.
            // The method sets Started back to true unconditionally, so a caller that needs the
            // guard longer must clear it again.
            this.Started = false;

            Batches.Clear();

            if (Goods.ID > 0)
            {
                this.BatchList.IsEnabled = this.Goods.IsBatch;
                if (this.Goods.IsBatch)
                {
                    BatchItem.GetBatches(Goods.ID, Batches, true);
                    // Selects the first entry, which maps to no batch (BatchId 0).
                    this.BatchList.SelectedIndex = 0;
                }
            }

            this.Started = true;
        }

        private void Batch_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (this.Started && Goods.ID > 0)
            {
                this.BatchId = 0;

                // Example: SelectedIndex 2 sets BatchId to Batches[2].ID and takes the decimals
                // from that batch's Conversion. Index 0 keeps BatchId at 0 and leaves the decimals
                // as they were.
                if (this.Batches.Count > 0 && this.BatchList.SelectedIndex > 0)
                {
                    this.BatchId = Batches[this.BatchList.SelectedIndex].ID;
                    this.Quantity.Decimals = Utility.GetDecimals(this.Batches[this.BatchList.SelectedIndex].Conversion);
                }

                this.GetRate();
            }
        }

        public void GetRate()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                // The goods and batch IDs are passed as parameters; BatchId 0 asks for the rate
                // without a batch.
                SqlCommand Command = new SqlCommand("SELECT ONEX.GETANYRATE (@GOODS, @BATCH, 'O');", Connection);
                Command.Parameters.AddWithValue("@GOODS", this.Goods.ID);
                Command.Parameters.AddWithValue("@BATCH", this.BatchId);

                // ExecuteScalar returns a boxed value; a NULL result gives a rate of 0, and a
                // failure clears the rate and shows a message.
                object Result = Command.ExecuteScalar();
                // The unboxing cast requires the scalar to be decimal; a value of any other type
                // throws InvalidCastException and ends in the catch below.
                this.Rate.OriginalAmount = (Result == null || Result == DBNull.Value) ? 0 : (decimal)Result;

                QRChanged();
            }
            catch (Exception Ex)
            {
                // The rate is zeroed and the amount recomputed before the message, so the form
                // shows 0 instead of a stale amount.
                this.Rate.OriginalAmount = 0;
                QRChanged();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            finally { ConnectionString.CloseConnection(Connection); }
        }

        private void QR_Changed(object sender, RoutedEventArgs e) { if (this.Started) { QRChanged(); } }

        private void QRChanged()
        {
            var Q = this.Quantity.OriginalAmount;

            // Example: 250 entered in the division unit with a conversion of 1000 gives Q = 0.25,
            // and at a rate of 40 the amount is 10 before rounding. A selected batch's Conversion
            // replaces U.Conversion, and a conversion of 0 or less is treated as 1 to avoid
            // dividing by zero.
            if (this.Units.SelectedIndex == 1)
            {
                decimal Conv = this.U.Conversion;
                if (this.Goods.IsBatch && this.Batches.Count > 0 && this.BatchList.SelectedIndex > 0)
                {
                    Conv = this.Batches[this.BatchList.SelectedIndex].Conversion;
                }
                Q = Q / (Conv > 0 ? Conv : 1);
            }

            decimal R = this.Rate.OriginalAmount;
            // The product is rounded with the global RateRoundOff setting.
            this.Amount.OriginalAmount = Rounding.GetRounded(Q * R, Settings.Global.RateRoundOff);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;

                try
                {
                    if (this.Goods.ID == 0) { throw new DorlenoException("Item is not selected !"); }
                    if (this.Quantity.Amount <= 0) { throw new DorlenoException("Invalid Quantity !"); }
                    if (this.Rate.Amount == 0) { throw new DorlenoException("Invalid Rate !"); }

                    // BatchId is recomputed from the current list selection, using the same rule
                    // that index 0 means no batch.
                    this.BatchId = 0;
                    if (this.Batches.Count > 0 && this.BatchList.SelectedIndex > 0)
                    {
                        this.BatchId = Batches[this.BatchList.SelectedIndex].ID;
                    }

                    Connection = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("EXEC ONEX.ADDBOMDETAIL " +
                        "@OPERATOR, @SESSION, @PRODBOM, @GOODS, @BATCH, @INOUT, @SCRAP, @DIVISION, @QUANTITY, @RATE, @AMOUNT, @NID OUTPUT; "
                        , Connection);

                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@PRODBOM", Params.ID);
                    Command.Parameters.AddWithValue("@GOODS", this.Goods.ID);
                    Command.Parameters.AddWithValue("@BATCH", this.BatchId);
                    // The flags are single letters: Outwards checked sends "O", otherwise "I".
                    // Scrap sends "Y" or "N", and DIVISION is "Y" when any unit other than the
                    // base unit is selected. QUANTITY goes out as entered in that unit.
                    Command.Parameters.AddWithValue("@INOUT", (this.Outwards.IsChecked == true ? "O" : "I"));
                    Command.Parameters.AddWithValue("@SCRAP", (this.Scrap.IsChecked == true ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@DIVISION", (this.Units.SelectedIndex > 0 ? "Y" : "N"));
                    Command.Parameters.AddWithValue("@QUANTITY", this.Quantity.Amount);
                    Command.Parameters.AddWithValue("@RATE", this.Rate.Amount);
                    Command.Parameters.AddWithValue("@AMOUNT", this.Amount.Amount);
                    Command.Parameters.Add("@NID", SqlDbType.Int);
                    Command.Parameters["@NID"].Direction = ParameterDirection.Output;

                    Command.ExecuteNonQuery();

                    // RetID is filled only when it is still zero, so a non-zero value supplied by
                    // the caller is kept. A DBNull output value makes the cast throw, and Done
                    // then stays false.
                    if (Params.RetID == 0)
                    {
                        Params.RetID = (int)Command.Parameters["@NID"].Value;
                    }

                    // Done is set only after the procedure and the ID read succeeded without an
                    // exception.
                    this.Params.Done = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
                finally { ConnectionString.CloseConnection(Connection); }

                // If the save failed, the window stays open with focus on Goods.
                if (this.Params.Done) { this.Close(); }
                else { this.Goods.Focus(); }
            }
        }

        private void Unit_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (this.Started)
            {
                // For the base unit, the decimals come from the goods, overridden by the selected
                // batch's Conversion when there is one. Any other unit forces whole numbers (0
                // decimals). In both cases the amount is recomputed.
                if (this.Units.SelectedIndex == 0)
                {
                    if (this.Goods.ID > 0)
                    {
                        this.Quantity.Decimals = this.Goods.GetDecimals();
                        if (this.Batches.Count > 0 && this.BatchList.SelectedIndex > 0)
                        {
                            this.Quantity.Decimals = Utility.GetDecimals(this.Batches[this.BatchList.SelectedIndex].Conversion);
                        }
                    }
                }
                else { this.Quantity.Decimals = 0; }

                this.QRChanged();
            }
        }
    }
}
