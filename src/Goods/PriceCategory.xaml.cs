/*
 * Edits the display names of the four selling price categories A to D. On load it fills the boxes
 * from Settings.Global.SellingRates. On save it cleans and trims each name, rejects any that is
 * empty, and sends all four to ONEX.UPDATEPRICECATEGORY in one call. The window closes only when
 * that call succeeds.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class PriceCategory : Window
    {
        public PriceCategory()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the current names so that Save always sends all four, including the ones that
            // were not changed.
            CatA.Text = Settings.Global.SellingRates.SaleRateA;
            CatB.Text = Settings.Global.SellingRates.SaleRateB;
            CatC.Text = Settings.Global.SellingRates.SaleRateC;
            CatD.Text = Settings.Global.SellingRates.SaleRateD;
            CatA.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool Saved = false;

            SqlConnection C = null;
            try
            {
                // Each name is passed through GetValidatedSQLText and then trimmed; a box holding
                // only spaces becomes "" and throws here. The first empty name stops the save
                // before any connection is opened, so C is still null when the finally block runs.
                string SaleRateA = Utility.GetValidatedSQLText(CatA.Text).Trim();
                if (string.IsNullOrEmpty(SaleRateA) == true)
                {
                    throw new DorlenoException("Category name is empty !");
                }

                string SaleRateB = Utility.GetValidatedSQLText(CatB.Text).Trim();
                if (string.IsNullOrEmpty(SaleRateB) == true)
                {
                    throw new DorlenoException("Category name is empty !");
                }

                string SaleRateC = Utility.GetValidatedSQLText(CatC.Text).Trim();
                if (string.IsNullOrEmpty(SaleRateC) == true)
                {
                    throw new DorlenoException("Category name is empty !");
                }

                string SaleRateD = Utility.GetValidatedSQLText(CatD.Text).Trim();
                if (string.IsNullOrEmpty(SaleRateD) == true)
                {
                    throw new DorlenoException("Category name is empty !");
                }

                C = ConnectionString.GetConnection();
                SqlCommand Cmd = new("EXEC ONEX.UPDATEPRICECATEGORY @OPERATOR, @SESSION, @NAMEA, @NAMEB, @NAMEC, @NAMED; ", C);
                Cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                Cmd.Parameters.AddWithValue("@NAMEA", SaleRateA);
                Cmd.Parameters.AddWithValue("@NAMEB", SaleRateB);
                Cmd.Parameters.AddWithValue("@NAMEC", SaleRateC);
                Cmd.Parameters.AddWithValue("@NAMED", SaleRateD);
                Cmd.ExecuteNonQuery();
                // Saved is set only after ExecuteNonQuery returns without throwing, so any
                // validation or database error leaves it false.
                Saved = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(C);
            }

            // After an error the window stays open with the user's entries kept, so they can be
            // corrected and saved again.
            if (Saved == true)
            {
                Close();
            }
        }
    }
}
