/*
 * Saves the reconciliation state of one transaction by running the stored procedure
 * ONEX.RECONCILIATION with the operator, the session, the Trans and FinTrans values set by the
 * caller, the cheque text, a Y/N flag and a date. The window closes only when the command
 * completes without an exception. On an error the message is shown and the window stays open, so
 * the user can retry. The connection is closed in finally on both paths.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Interaction logic for Reconcile.xaml
    /// </summary>
    public partial class Reconcile : Window
    {
        public int Trans = 0;
        public int FinTrans = 0;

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
            bool Saved = false;
            // This is declared outside the try so finally can pass it to CloseConnection, still
            // null if GetConnection threw.
            SqlConnection Connection = null;
            try
            {
                string Chq = Utility.GetValidatedSQLText(Cheque.Text).Trim();
                Connection = ConnectionString.GetConnection();

                SqlCommand Reconcile = new ("EXEC ONEX.RECONCILIATION @OPERATOR, @SESSION, @TRANS, @FINTRANS, @CHEQUE, @RECONCILED, @RECONDATE; ", Connection);

                Reconcile.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Reconcile.Parameters.AddWithValue("@SESSION", Settings.Session);
                Reconcile.Parameters.AddWithValue("@TRANS", Trans);
                Reconcile.Parameters.AddWithValue("@FINTRANS", FinTrans);
                Reconcile.Parameters.AddWithValue("@CHEQUE", Chq);

                // "Y" is sent only when the box is ticked and a date is entered. A ticked box with
                // no date is saved exactly like an unticked one, as "N" with a null date.
                if (Reconciled.IsChecked == true)
                {
                    if (ReconDate.Date.HasValue)
                    {
                        Reconcile.Parameters.AddWithValue("@RECONCILED", "Y");
                        Reconcile.Parameters.AddWithValue("@RECONDATE", ReconDate.Date);
                    }
                    else
                    {
                        Reconcile.Parameters.AddWithValue("@RECONCILED", "N");
                        Reconcile.Parameters.AddWithValue("@RECONDATE", DBNull.Value);
                    }
                }
                else
                {
                    Reconcile.Parameters.AddWithValue("@RECONCILED", "N");
                    Reconcile.Parameters.AddWithValue("@RECONDATE", DBNull.Value);
                }

                // No result is read. Success means only that no exception was raised.
                Reconcile.ExecuteNonQuery();
                Saved = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            // Saved is false after an exception, which keeps the window open.
            if (Saved)
            {
                Close();
            }
        }
    }
}
