using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Goods
{
#if COPY_ELSEWHERE // joined into the class Dorleno.GoodsOpeningBalance (Warehouse.cs), which holds every member the callers use
    /// <summary>
    /// Carries the item, batch and unit data from the break-up list into GoodsOB and back. It is a
    /// struct, so the caller must reassign the same field (Params) to see Done and ID after the
    /// dialog closes.
    /// </summary>
    public struct GoodsOpeningBalance
    {
        public Boolean Done, IsBatch, Break, IsGroup;
        public String Goods, Batch, Unit, Division;
        public Int32 ID, GoodsId, BatchId;
        public Decimal Conversion, Rate;
    }
#endif

#if COPY_ELSEWHERE // this type is built from its own file
    public partial class GoodsOB : Window
    {
        /// <summary>
        /// True when the item has a sub unit, so quantity is entered as whole main units plus a
        /// remainder in the Division box.
        /// </summary>
        Boolean IsDivision = true;
        public GoodsOpeningBalance Params;
        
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
                    Batch.Text = Params.Batch;
                else
                {
                    BatchCaption.Visibility = Visibility.Collapsed;
                    Batch.Visibility = Visibility.Collapsed;
                }
                Location.Text = Settings.Global.LocationName;
                UnitName.Text = Params.Unit;
                DivisionName.Text = Params.Division;
                if (!Utility.IsDual(Params.Conversion))
                {
                    Division.Visibility = Visibility.Collapsed;
                    DivisionName.Visibility = Visibility.Collapsed;
                    IsDivision = false;
                    // Without a sub unit, decimals come from the conversion: 1 uses the global
                    // quantity decimals, 100 gives Log10(100) = 2 places.
                    Unit.Decimals = Params.Conversion == Decimal.One ? Settings.Global.QuantityDecimals : (Int32)Math.Log10(Convert.ToDouble(Params.Conversion));
                }
                else
                {
                    IsDivision = true;
                    // With a sub unit both boxes take whole numbers, since fractions of a main
                    // unit go into Division.
                    Unit.Decimals = 0;
                    Division.Decimals = 0;
                }
                // ReadData must run after IsDivision is set, because it splits the stored quantity
                // differently in each mode.
                ReadData();
                // Derives Rate from the loaded Value, so the rate box is filled on open.
                SetAmounts();
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            Unit.Focus();
        }

        public void ReadData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                SqlCommand Cmd = new SqlCommand("EXEC ONEX.READGOODSOS @GOODS, @BATCH, @LOCATION, @QUANTITY OUTPUT, @AMOUNT OUTPUT; ", Conn);
                // The current balance is read only for a new entry when break-up is off; editing
                // or break-up mode starts with empty boxes.
                if (Params.ID == 0 && !Settings.GoodsSetting.OBBreakUp)
                {
                    Cmd.Parameters.AddWithValue("@GOODS", Params.GoodsId);
                    Cmd.Parameters.AddWithValue("@BATCH", Params.BatchId);
                    Cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Cmd.Parameters.Add("@QUANTITY", SqlDbType.Decimal);
                    Cmd.Parameters["@QUANTITY"].Direction = ParameterDirection.Output;
                    Cmd.Parameters["@QUANTITY"].Precision = 18;
                    Cmd.Parameters["@QUANTITY"].Scale = 4;
                    Cmd.Parameters.Add("@AMOUNT", SqlDbType.Decimal);
                    Cmd.Parameters["@AMOUNT"].Direction = ParameterDirection.Output;
                    Cmd.Parameters["@AMOUNT"].Precision = 18;
                    Cmd.Parameters["@AMOUNT"].Scale = 4;

                    Cmd.ExecuteNonQuery();
                    // A zero stored quantity leaves all boxes at their defaults.
                    if ((Decimal)Cmd.Parameters["@QUANTITY"].Value > 0)
                    {
                        // Quantity is stored in sub units; with conversion 12, Q = 30 gives 2 main
                        // units and a remainder of 6.
                        Decimal Q = (Decimal)Cmd.Parameters["@QUANTITY"].Value;
                        if (!IsDivision)
                            Unit.OriginalAmount = Q / Params.Conversion;
                        else
                        {
                            Unit.OriginalAmount = (Q - Q % Params.Conversion) / Params.Conversion;
                            Division.OriginalAmount = Q % Params.Conversion;
                        }
                        Value.OriginalAmount = (Decimal)Cmd.Parameters["@AMOUNT"].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Conn);
            }
        }

        void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


        private void Change_Amounts(object sender, RoutedEventArgs e)
        {
            SetAmounts((String)((NumberBox)sender).Tag);
        }

        /// <summary>
        /// Tag of the edited box decides the direction: quantity or rate changes recompute Value, a
        /// Value change recomputes Rate. The default "V" is used on load.
        /// </summary>
        private void SetAmounts(String Source = "V")
        {
            Decimal Q = Unit.Amount;
            // Sub units are converted back to main units, so 2 units and 6 of 12 gives Q = 2.5.
            if (IsDivision)
                Q += Division.Amount / Params.Conversion;
            switch (Source)
            {
                case "U":
                case "D":
                case "R":
                    Value.OriginalAmount = Rounding.GetRounded(Q * Rate.Amount, Settings.Global.RateRoundOff);
                    break;
                case "V":
                default:
                    // Rate is left unchanged when quantity is zero, which avoids dividing by zero.
                    if (Q > 0)
                        Rate.OriginalAmount = Rounding.GetRounded(Value.Amount / Q, Settings.Global.RateRoundOff);
                    break;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Conn = null;
                try
                {
                    // Quantity is saved in sub units: main units times conversion, plus the
                    // Division remainder.
                    Decimal Quantity = Rounding.GetRounded(Unit.Amount * Params.Conversion, RoundedFormats.Quantity);
                    if (IsDivision)
                        Quantity += Division.Amount;
                    // Quantity and value must both be zero or both be set; a zero pair is still
                    // saved.
                    if (Quantity == 0 && Value.Amount > 0 || Quantity > 0 && Value.Amount == 0)
                        throw new DorlenoException("Invalid Quantity or Value !");
                    Conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("EXEC ONEX.SAVEGOODSOS @OPERATOR, @SESSION, @GOODS, @BATCH, @LOCATION, @CONVERSION, @QUANTITY, @AMOUNT; ", Conn);
                    Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Cmd.Parameters.AddWithValue("@GOODS", Params.GoodsId);
                    Cmd.Parameters.AddWithValue("@BATCH", Params.BatchId);
                    Cmd.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    // A conversion of one is sent as 0, so the procedure receives 0 for items
                    // without a sub unit.
                    Cmd.Parameters.AddWithValue("@CONVERSION", Params.Conversion == Decimal.One ? 0 : Params.Conversion);
                    Cmd.Parameters.AddWithValue("@QUANTITY", Quantity);
                    Cmd.Parameters.AddWithValue("@AMOUNT", Value.Amount);
                    Cmd.ExecuteNonQuery();
                    // Done tells the caller the save went through; on failure the window stays
                    // open for correction.
                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                if (Params.Done)
                    this.Close();
                else
                    Unit.Focus();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
#endif
}
