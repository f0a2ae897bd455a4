/*
 * Edits one opening stock entry for an item, and its batch when batch-tracked, at the current
 * location. Window_Loaded fills the captions from the shared Params object and uses
 * Params.Conversion to decide whether quantity is entered as main units alone or as main units
 * plus sub units. ReadData then preloads the stored quantity and value, and SetAmounts derives the
 * rate from them; while the user edits, SetAmounts keeps rate and value consistent with the
 * quantity. Save_Click converts the entry back to sub units, checks it, writes it through
 * ONEX.SAVEGOODSOS and sets Params.Done, which the caller reads after the dialog closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for GoodsOB.xaml
    /// </summary>
    public partial class GoodsOB : Window
    {
        /// <summary>
        /// Set by the caller before ShowDialog. Window_Loaded reads it at once, and Save_Click sets
        /// its Done flag only after a successful save.
        /// </summary>
        public GoodsOpeningBalance Params;
        /// <summary>
        /// True when quantity is split into a whole Unit box plus a Division box of sub units.
        /// Window_Loaded sets it before ReadData and SetAmounts depend on it.
        /// </summary>
        private bool IsDivision = true;
        public GoodsOB()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Goods.Text = Params.Goods;
                if (Params.IsBatch)
                {
                    Batch.Text = Params.Batch;
                }
                else
                {
                    BatchCaption.Visibility = Visibility.Collapsed;
                    Batch.Visibility = Visibility.Collapsed;
                }
                Location.Text = Settings.Global.LocationName;
                UnitName.Text = Params.Unit;
                DivisionName.Text = Params.Division;

                // Without the split, Unit alone carries the quantity, with enough decimals for sub
                // units: a conversion of 1000 gives Log10(1000) = 3 places, and a conversion of 1
                // uses the global quantity decimals.
                if (!Utility.IsDual(Params.Conversion))
                {
                    Division.Visibility = Visibility.Collapsed;
                    DivisionName.Visibility = Visibility.Collapsed;
                    IsDivision = false;
                    Unit.Decimals = Params.Conversion == 1 ? Settings.Global.QuantityDecimals : (int)Math.Log10(Convert.ToDouble(Params.Conversion));
                }
                else
                {
                    // With the split, both boxes take whole numbers and any fraction of a main
                    // unit goes into Division.
                    IsDivision = true;
                    Unit.Decimals = 0;
                    Division.Decimals = 0;
                }

                // The value is loaded first and the rate is derived from it ("V"), so the stored
                // value stays exact and only the rate is rounded.
                ReadData();
                SetAmounts("V");
            }
            catch (System.Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            Unit.Focus();
        }
        public void ReadData()
        {
            SqlConnection conn = null;

            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("EXEC ONEX.READGOODSOS @GOODS, @BATCH, @LOCATION, @QUANTITY OUTPUT, @AMOUNT OUTPUT; ", conn);

                // Figures are preloaded only for a new entry (ID 0) with the OBBreakUp setting
                // off; otherwise the boxes are left untouched.
                if (Params.ID == 0 && !Settings.GoodsSetting.OBBreakUp)
                {
                    cmd.Parameters.AddWithValue("@GOODS", Params.GoodsId);
                    cmd.Parameters.AddWithValue("@BATCH", Params.BatchId);
                    cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);

                    cmd.Parameters.Add("@QUANTITY", SqlDbType.Decimal);
                    cmd.Parameters["@QUANTITY"].Direction = ParameterDirection.Output;
                    cmd.Parameters["@QUANTITY"].Precision = 18;
                    cmd.Parameters["@QUANTITY"].Scale = 4;

                    cmd.Parameters.Add("@AMOUNT", SqlDbType.Decimal);
                    cmd.Parameters["@AMOUNT"].Direction = ParameterDirection.Output;
                    cmd.Parameters["@AMOUNT"].Precision = 18;
                    cmd.Parameters["@AMOUNT"].Scale = 4;

                    cmd.ExecuteNonQuery();

                    // The stored quantity is in sub units, and nothing is filled when it is zero
                    // or less.
                    if ((decimal)cmd.Parameters["@QUANTITY"].Value > 0)
                    {
                        decimal qty = (decimal)cmd.Parameters["@QUANTITY"].Value;

                        if (!IsDivision)
                        {
                            // Without the split the quantity is divided down, so 2500 at
                            // conversion 1000 gives 2.5.
                            Unit.OriginalAmount = qty / Params.Conversion;
                        }
                        else
                        {
                            // With conversion 12 and a stored 30, Unit gets (30 - 6) / 12 = 2 and
                            // Division gets 30 % 12 = 6.
                            Unit.OriginalAmount = (qty - qty % Params.Conversion) / Params.Conversion;
                            Division.OriginalAmount = qty % Params.Conversion;
                        }
                        Value.OriginalAmount = (decimal)cmd.Parameters["@AMOUNT"].Value;
                    }
                }
            }
            catch (System.Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
        }
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Change_Amounts(object sender, RoutedEventArgs e)
        {
            SetAmounts((string)((NumberBox)sender).Tag);
        }
        /// <summary>
        /// Unit and Division are combined into main units, e.g. 2 + 6 / 12 = 2.5. A change to
        /// quantity or rate recomputes the value; a change to value, the default, recomputes the
        /// rate.
        /// </summary>
        private void SetAmounts(string Source = "V")
        {
            decimal Qty = Unit.Amount;
            if (IsDivision)
                Qty = Qty + (Division.Amount / Params.Conversion);
            switch (Source)
            {
                case "U":
                case "D":
                case "R":
                    // For example, 2.5 main units at rate 10 give a value of 25, rounded with the
                    // rate round-off setting.
                    Value.OriginalAmount = Rounding.GetRounded(Qty * Rate.Amount, Settings.Global.RateRoundOff);
                    break;
                case "V":
                default:
                    // A quantity of zero or less is skipped to avoid dividing by zero, and the
                    // rate keeps its previous figure.
                    if (Qty > 0)
                    {
                        Rate.OriginalAmount = Rounding.GetRounded(Value.Amount / Qty, Settings.Global.RateRoundOff);
                    }
                    break;
            }
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                SqlConnection conn = null;

                try
                {
                    // The entry is saved in sub units: 2 main units and 6 sub units at conversion
                    // 12 become 24 + 6 = 30.
                    decimal qty = Rounding.GetRounded(Unit.Amount * Params.Conversion, RoundedFormats.Quantity);
                    if (IsDivision)
                        qty = qty + Division.Amount;

                    // A quantity without a value, or a value without a quantity, is rejected
                    // before any connection is opened.
                    if (qty == 0 && Value.Amount > 0 || qty > 0 && Value.Amount == 0)
                    {
                        throw new DorlenoException("Invalid Quantity or Value !");
                    }

                    conn = ConnectionString.GetConnection();

                    SqlCommand cmd = new SqlCommand("EXEC ONEX.SAVEGOODSOS @OPERATOR, @SESSION, @GOODS, @BATCH, @LOCATION, @CONVERSION, @QUANTITY, @AMOUNT; ", conn);

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@GOODS", Params.GoodsId);
                    cmd.Parameters.AddWithValue("@BATCH", Params.BatchId);
                    cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    cmd.Parameters.AddWithValue("@CONVERSION", Params.Conversion != 1 ? Params.Conversion : 0);
                    cmd.Parameters.AddWithValue("@QUANTITY", qty);
                    cmd.Parameters.AddWithValue("@AMOUNT", Value.Amount);

                    cmd.ExecuteNonQuery();

                    // Done is set only after the procedure returns without error.
                    Params.Done = true;
                }
                catch (System.Exception ex)
                {
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(conn);
                }
                // On success the dialog closes so the caller can read Params.Done; on failure
                // focus returns to Unit for correction.
                if (Params.Done)
                {
                    Close();
                }
                else
                {
                    Unit.Focus();
                }
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
