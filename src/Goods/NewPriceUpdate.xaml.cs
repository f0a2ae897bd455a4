/*
 * Code-behind for a window that records a price update for one item and one of its batches.
 * Selecting an item reloads its batches, latest expiry first, and zeroes every price box. Leaving
 * the cost or MRP box works out four sale rates from the item's price table. Saving runs
 * ONEX.NEWPRICEUPDATE, keeps the returned ID and sets Done for the caller, then closes.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;

namespace Dorleno.Goods
{
    public partial class NewPriceUpdate
    {
        #region || Class Variables ||

        /// <summary>
        /// Done and ID are read by the opener after closing and are set only by a successful save.
        /// </summary>
        public bool Done;
        public int ID;

        /// <summary>
        /// Batches of the selected item, cleared and refilled on every selection.
        /// </summary>
        public ObservableCollection<BatchItem> BatchList { get; set; } = new ObservableCollection<BatchItem>();
        /// <summary>
        /// Keeps UpdateRates from computing before the window has loaded.
        /// </summary>
        public bool Started;
        #endregion

        #region || Window Initiations ||
        public NewPriceUpdate()
        {
            InitializeComponent();
            this.SetWindowProperties();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Focus();
            Started = true;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        private void Goods_Selected(object sender, RoutedEventArgs e)
        {
            AddBatches();
            ResetPrice();
        }
        /// <summary>
        /// Always clears the list and only queries the database when an item is selected; an empty
        /// EXPDATE becomes a null Expiry.
        /// </summary>
        public void AddBatches()
        {
            BatchList.Clear();
            if (Goods.ID > 0)
            {
                SqlConnection cn = null;
                try
                {
                    cn = ConnectionString.GetConnection();
                    // In SQL Server, NULL expiry dates sort last under DESC, after every dated
                    // batch.
                    SqlCommand cm = new SqlCommand("SELECT * FROM ONEX.BATCH WHERE GOODS = @GOODS ORDER BY EXPDATE DESC;", cn);
                    cm.Parameters.AddWithValue("@GOODS", Goods.ID);
                    DataSet ds = new DataSet();
                    SqlDataAdapter sda = new SqlDataAdapter(cm);
                    sda.Fill(ds, "T");
                    foreach (DataRow row in ds.Tables["T"].Rows)
                    {
                        BatchList.Add(new BatchItem()
                        {
                            ID = (int)row["ID"],
                            Name = (string)row["NAME"],
                            Expiry = row["EXPDATE"] == DBNull.Value ? null : (DateTime?)row["EXPDATE"]
                        });
                    }
                }
                catch (Exception ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(cn);
                }
            }
            // Selects the first batch, which is the one with the latest expiry date.
            Batches.SelectedIndex = 0;
        }
        public void UpdateRates()
        {
            // All four conditions must hold; with a Cost of 0, for example, the rates are left
            // unchanged.
            if (Started && Goods.ID > 0 && Goods.PriceTable > 0 && Cost.Amount > 0)
            {
                RatesFromPCT rates = RatesFromPCT.GetRatesFromPCT(Goods.PriceTable, Cost.Amount, MRP.Amount);
                // When the lookup fails, the rates already entered stay as they are.
                if (rates.Success)
                {
                    RateA.OriginalAmount = rates.RateA;
                    RateB.OriginalAmount = rates.RateB;
                    RateC.OriginalAmount = rates.RateC;
                    RateD.OriginalAmount = rates.RateD;
                }
            }
        }
        private void CostMRP_NumberBoxLeave(object sender, RoutedEventArgs e)
        {
            UpdateRates();
        }
        /// <summary>
        /// Zeroes all seven amounts so that prices from the previously selected item don't carry
        /// over.
        /// </summary>
        private void ResetPrice()
        {
            MRP.OriginalAmount = 0;
            Cost.OriginalAmount = 0;
            PRate.OriginalAmount = 0;
            RateA.OriginalAmount = 0;
            RateB.OriginalAmount = 0;
            RateC.OriginalAmount = 0;
            RateD.OriginalAmount = 0;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if(this.IsValid())
            {
                SqlConnection cn = null;
                try
                {
                    // The check is inside the try, so the message is shown and the window stays
                    // open.
                    if(Goods.ID == 0) { throw new DorlenoException("Item is not selected !"); }
                    cn = ConnectionString.GetConnection();
                    SqlCommand cm = new SqlCommand(@"EXEC ONEX.NEWPRICEUPDATE @OPERATOR, @SESSION, @GOODS, @BATCH, @DATE, @PRATE, @MRP, @COSTRATE, 
                        @SRATEA, @SRATEB, @SRATEC, @SRATED, @NID OUTPUT; ", cn);
                    cm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cm.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cm.Parameters.AddWithValue("@GOODS", Goods.ID);
                    cm.Parameters.AddWithValue("@BATCH", ((BatchItem)Batches.SelectedValue).ID);
                    cm.Parameters.AddWithValue("@DATE", Date.Date.Value);
                    cm.Parameters.AddWithValue("@PRATE", PRate.Amount);
                    cm.Parameters.AddWithValue("@MRP", MRP.Amount);
                    cm.Parameters.AddWithValue("@COSTRATE", Cost.Amount);
                    cm.Parameters.AddWithValue("@SRATEA", RateA.Amount);
                    cm.Parameters.AddWithValue("@SRATEB", RateB.Amount);
                    cm.Parameters.AddWithValue("@SRATEC", RateC.Amount);
                    cm.Parameters.AddWithValue("@SRATED", RateD.Amount);
                    cm.Parameters.Add("@NID", SqlDbType.Int);
                    cm.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cm.ExecuteNonQuery();
                    // The procedure returns the new update's key through @NID.
                    ID = (int)cm.Parameters["@NID"].Value;
                    Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(cn);
                }
                // Closes only after a successful save.
                if (Done)
                {
                    this.Close();
                }
            }
        }

    }
}
