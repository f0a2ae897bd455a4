/*
 * Edits every stored rate of one item's batch: the window opens with the batch's purchase rate,
 * four sale rates, cost rate and MRP. Save passes the edited amounts, with Settings.Operator and
 * Settings.Session, to the ONEX.DIRECTPRICEUPDATE procedure. Only when that call completes without
 * an exception are the new values copied onto InvetoryObject.Goods.Batch and the window closed;
 * otherwise the error is shown and focus returns to PRate.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    public partial class UpdateRates : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads its Name and
        /// Goods.Batch directly.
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

            // OriginalAmount seeds each box with the stored value, and Save reads the edited
            // figure back through Amount.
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
                Connection = ConnectionString.GetConnection();
                // EXEC arguments are positional, so the order of names in this text must follow
                // the procedure's parameter order; the names only tie each slot to its
                // AddWithValue below.
                SqlCommand Command = new SqlCommand("EXEC ONEX.DIRECTPRICEUPDATE " +
                "@OPERATOR, " +
                "@SESSION, " +
                "@BATCH, " +
                "@PRATE, " +
                "@MRP, " +
                "@COSTRATE, " +
                "@SRATEA, " +
                "@SRATEB, " +
                "@SRATEC, " +
                "@SRATED; ", Connection);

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

                // Runs synchronously, so the window blocks until the procedure returns.
                Command.ExecuteNonQuery();
                Done = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Copying only after success leaves the in-memory batch with its old rates when the
            // procedure fails.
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
            {
                PRate.Focus();
            }
        }
    }
}
