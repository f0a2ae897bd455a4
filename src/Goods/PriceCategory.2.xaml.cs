/*
 * Edits the display names of the four price categories, A to D, starting from the values in
 * Settings.Global.SellingRates. Save checks all four names, sends them in one
 * ONEX.UPDATEPRICECATEGORY call along with the operator and session, and closes the window only
 * after that call succeeds.
 */
namespace Dorleno.Goods;

using System;
using Microsoft.Data.SqlClient;
using System.Windows;
using Dorleno.Strings;

/// <summary>
/// Interaction logic for PriceCategory.xaml
/// </summary>
public partial class PriceCategory : Window
{
    public PriceCategory()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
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
        bool Done = false;
        SqlConnection SQLConn = null;

        try
        {
            // Each name is passed through GetValidatedSQLText and then trimmed, so an entry of
            // only spaces becomes empty. An empty name aborts the whole save before any connection
            // is opened, and no category is sent.
            string CategoryA = Utility.GetValidatedSQLText(CatA.Text).Trim();
            if (string.IsNullOrEmpty(CategoryA))
            {
                throw new DorlenoException("Category name is empty !");
            }

            string CategoryB = Utility.GetValidatedSQLText(CatB.Text).Trim();
            if (string.IsNullOrEmpty(CategoryB))
            {
                throw new DorlenoException("Category name is empty !");
            }

            string CategoryC = Utility.GetValidatedSQLText(CatC.Text).Trim();
            if (string.IsNullOrEmpty(CategoryC))
            {
                throw new DorlenoException("Category name is empty !");
            }

            string CategoryD = Utility.GetValidatedSQLText(CatD.Text).Trim();
            if (string.IsNullOrEmpty(CategoryD))
            {
                throw new DorlenoException("Category name is empty !");
            }

            SQLConn = ConnectionString.GetConnection();

            SqlCommand SQLCmd = new("EXEC ONEX.UPDATEPRICECATEGORY @OPERATOR, @SESSION, @NAMEA, @NAMEB, @NAMEC, @NAMED; ", SQLConn);

            SQLCmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            SQLCmd.Parameters.AddWithValue("@SESSION", Settings.Session);
            SQLCmd.Parameters.AddWithValue("@NAMEA", CategoryA);
            SQLCmd.Parameters.AddWithValue("@NAMEB", CategoryB);
            SQLCmd.Parameters.AddWithValue("@NAMEC", CategoryC);
            SQLCmd.Parameters.AddWithValue("@NAMED", CategoryD);

            SQLCmd.ExecuteNonQuery();

            // Set only after ExecuteNonQuery returns without throwing.
            Done = true;
        }
        catch (Exception Excep)
        {
            ExceptionMessage.ShowError(Excep, this.Title);
        }
        finally
        {
            ConnectionString.CloseConnection(SQLConn);
        }


        // After an error the window stays open with the user's text, so it can be corrected and
        // saved again.
        if (Done)
        {
            Close();
        }
    }
}
