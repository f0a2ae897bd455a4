/*
 * Shows an inventory line's name, batch and unit, and lets the user edit the batch's PRate, RateA
 * to RateD, CostRate and MRP values. The amount boxes are seeded from the batch on load. Save
 * sends the box values to the stored procedure ONEX.DIRECTPRICEUPDATE and, only after it succeeds,
 * copies the same values into the in-memory batch and closes. OK closes without saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.Common;

using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
    public partial class GoodsDetails : Window
    {
        #region Declarations

        /// <summary>
        /// Must be set before the window loads; its batch is both the source and the target of the
        /// rates.
        /// </summary>
        public InvetoryObject InvetoryObject;

        #endregion

        #region Constructors

        public GoodsDetails()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion

        #region Methods

        // Window
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = "Name : " + InvetoryObject.Name;
            Batch.Text = "Batch : " + InvetoryObject.Goods.Batch.Name;
            Unit.Text = "Unit : " + InvetoryObject.Goods.GoodsUnit.Unit;

            // Only OriginalAmount is set here; Save reads each box's Amount.
            PRate.OriginalAmount = InvetoryObject.Goods.Batch.PRate;
            
            RateA.OriginalAmount = InvetoryObject.Goods.Batch.RateA;
            RateB.OriginalAmount = InvetoryObject.Goods.Batch.RateB;
            RateC.OriginalAmount = InvetoryObject.Goods.Batch.RateC;
            RateD.OriginalAmount = InvetoryObject.Goods.Batch.RateD;

            Cost.OriginalAmount = InvetoryObject.Goods.Batch.CostRate;
            MRP.OriginalAmount = InvetoryObject.Goods.Batch.MRP;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Ret = false;
            SqlConnection C = null;

            try
            {
                // Get Connection
                C = ConnectionString.GetConnection();

                // Values go in as named parameters, with the operator and session from Settings
                // next to the batch ID and the seven rate boxes.
                SqlCommand CS = new SqlCommand("EXEC ONEX.DIRECTPRICEUPDATE @OPERATOR, @SESSION, @BATCH, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @SRATED; ", C);
                CS.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                CS.Parameters.AddWithValue("@SESSION", Settings.Session);
                CS.Parameters.AddWithValue("@BATCH", InvetoryObject.Goods.Batch.ID);
                CS.Parameters.AddWithValue("@PRATE", PRate.Amount);
                CS.Parameters.AddWithValue("@MRP", MRP.Amount);
                CS.Parameters.AddWithValue("@COSTRATE", Cost.Amount);
                CS.Parameters.AddWithValue("@SRATEA", RateA.Amount);
                CS.Parameters.AddWithValue("@SRATEB", RateB.Amount);
                CS.Parameters.AddWithValue("@SRATEC", RateC.Amount);
                CS.Parameters.AddWithValue("@SRATED", RateD.Amount);
                CS.ExecuteNonQuery();

                // Reached only when ExecuteNonQuery returns without throwing.
                Ret = true;
            }
            catch (Exception ae) { ExceptionMessage.ShowError(ae, Title); }
            finally { ConnectionString.CloseConnection(C); }

            // The connection is closed in finally before this point; on failure the error was
            // already shown, the batch keeps its old rates, and focus goes back to the PRate box
            // for another try.
            if (Ret == true)
            {
                InvetoryObject.Goods.Batch.PRate = PRate.Amount;
                
                InvetoryObject.Goods.Batch.RateA = RateA.Amount;
                InvetoryObject.Goods.Batch.RateB = RateB.Amount;
                InvetoryObject.Goods.Batch.RateC = RateC.Amount;
                InvetoryObject.Goods.Batch.RateD = RateD.Amount;
                
                InvetoryObject.Goods.Batch.CostRate = Cost.Amount;
                InvetoryObject.Goods.Batch.MRP = MRP.Amount;

                Close();
            }
            else
            {
                PRate.Focus();
            }
        }

        #endregion
    }
}
