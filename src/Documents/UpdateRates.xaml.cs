/*
 * Edits every rate of one batch. Window_Loaded copies the batch's purchase rate, sale rates A to
 * D, cost and MRP into number boxes. Save_Click passes the edited amounts, with the operator and
 * session, to the ONEX.DIRECTPRICEUPDATE procedure. The new amounts are copied into the in-memory
 * batch only after the call succeeds, so the caller's object is left unchanged on failure or
 * Cancel.
 */
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
   public partial class UpdateRates : Window
   {
      /// <summary>
      /// The caller must set this before showing the window; its Goods.Batch is both read on load
      /// and written on save.
      /// </summary>
      public InvetoryObject InvetoryObject;

      public UpdateRates()
      {
         InitializeComponent();
         CommonProperties.SetWindowProperties(this);
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         Goods.Text = InvetoryObject.Name;
         Batch.Text = "Batch : " + InvetoryObject.Goods.Batch.Name;

         PRate.OriginalAmount = InvetoryObject.Goods.Batch.PRate;
         RateA.OriginalAmount = InvetoryObject.Goods.Batch.RateA;
         RateB.OriginalAmount = InvetoryObject.Goods.Batch.RateB;
         RateC.OriginalAmount = InvetoryObject.Goods.Batch.RateC;
         RateD.OriginalAmount = InvetoryObject.Goods.Batch.RateD;
         Cost.OriginalAmount = InvetoryObject.Goods.Batch.CostRate;
         MRP.OriginalAmount = InvetoryObject.Goods.Batch.MRP;

         PRate.Focus();
      }

      private void Cancel_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      private void Save_Click(object sender, RoutedEventArgs e)
      {
         bool Done = false;
         SqlConnection Connection = null;

         try
         {
            // Opens the connection and runs the procedure synchronously on the UI thread.
            Connection = ConnectionString.GetConnection();

            SqlCommand Command = new SqlCommand(@"EXEC ONEX.DIRECTPRICEUPDATE @OPERATOR, @SESSION, @BATCH, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @SRATED; ", Connection);
            Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            Command.Parameters.AddWithValue("@SESSION", Settings.Session);
            Command.Parameters.AddWithValue("@BATCH", InvetoryObject.Goods.Batch.ID);
            Command.Parameters.AddWithValue("@PRATE", PRate.Amount);
            Command.Parameters.AddWithValue("@MRP", MRP.Amount);
            Command.Parameters.AddWithValue("@COSTRATE", Cost.Amount);
            Command.Parameters.AddWithValue("@SRATEA", RateA.Amount);
            Command.Parameters.AddWithValue("@SRATEB", RateB.Amount);
            Command.Parameters.AddWithValue("@SRATEC", RateC.Amount);
            Command.Parameters.AddWithValue("@SRATED", RateD.Amount);
            Command.ExecuteNonQuery();
            Done = true;
         }
         catch (System.Exception X)
         {
            ExceptionMessage.ShowError(X, Title);
         }
         finally
         {
            ConnectionString.CloseConnection(Connection);
         }

         // Done is true only when ExecuteNonQuery returned without throwing. On failure the window
         // stays open with focus on PRate, so the user can try again.
         if (Done)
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
            PRate.Focus();
      }
   }
}
