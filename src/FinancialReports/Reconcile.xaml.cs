/*
 * Saves a cheque number and reconciliation state for one transaction by running
 * ONEX.RECONCILIATION. It passes the caller-set Trans and FinTrans keys along with the operator
 * and session from Settings. The window closes only after the command succeeds; on failure the
 * error is shown and the window stays open so the user can retry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports;

public partial class Reconcile : Window
{
    public int Trans;

    public int FinTrans;

    public Reconcile()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Reconciled.Focus();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        bool flag = false;
        SqlConnection sqlConnection = null;
        try
        {
            string validatedSQLText = Utility.GetValidatedSQLText(Cheque.Text).Trim();
            sqlConnection = ConnectionString.GetConnection();
            SqlCommand sqlCommand = new SqlCommand("EXEC ONEX.RECONCILIATION @OPERATOR, @SESSION, @TRANS, @FINTRANS, @CHEQUE, @RECONCILED, @RECONDATE; ", sqlConnection);
            sqlCommand.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            sqlCommand.Parameters.AddWithValue("@SESSION", Settings.Session);
            sqlCommand.Parameters.AddWithValue("@TRANS", Trans);
            sqlCommand.Parameters.AddWithValue("@FINTRANS", FinTrans);
            sqlCommand.Parameters.AddWithValue("@CHEQUE", validatedSQLText);
            // Sends "Y" only when the box is ticked and a date is chosen. A ticked box with an
            // empty date is saved as "N" with a null date.
            if (Reconciled.IsChecked.GetValueOrDefault() && ReconDate.Date.HasValue)
            {
                sqlCommand.Parameters.AddWithValue("@RECONCILED", "Y");
                sqlCommand.Parameters.AddWithValue("@RECONDATE", ReconDate.Date);
            }
            else
            {
                sqlCommand.Parameters.AddWithValue("@RECONCILED", "N");
                sqlCommand.Parameters.AddWithValue("@RECONDATE", DBNull.Value);
            }
            sqlCommand.ExecuteNonQuery();
            flag = true;
        }
        catch (Exception x)
        {
            ExceptionMessage.ShowError(x, Title);
        }
        finally
        {
            // Runs whether or not the command threw, so the connection is released before the
            // window decides whether to close.
            ConnectionString.CloseConnection(sqlConnection);
        }
        if (flag)
        {
            Close();
        }
    }
}
