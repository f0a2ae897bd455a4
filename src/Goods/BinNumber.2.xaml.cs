/*
 * Lets the user change the bin number stored for one goods item at the current location. The
 * caller sets Params before showing the window. Loading copies the item name and current bin into
 * the fields. Saving passes the trimmed bin text, with operator, session, goods ID and location,
 * to the ONEX.SAVEBINNUMBER procedure, and the window closes only when that call succeeds.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;

namespace Dorleno.Goods
{
    public partial class BinNumber : Window
    {
        public IOParams Params;

        public BinNumber()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Params must be assigned before the window loads, since its Name and BinNumber are read
        /// here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = Params.Name;
            Bin.Text = Params.BinNumber;
            Bin.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                bool OKClose = false;
                SqlConnection Connect = null;

                try
                {
                    string NewBin = Utility.GetValidatedSQLText(Bin.Text).Trim();
                    Connect = ConnectionString.GetConnection();

                    string sql;
                    sql = "EXEC ONEX.SAVEBINNUMBER @OPERATOR, @SESSION, @GOODS, @LOCATION, @BIN; ";

                    SqlCommand command = new SqlCommand(sql, Connect);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@GOODS", Params.ID);
                    command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    command.Parameters.AddWithValue("@BIN", NewBin);
                    command.ExecuteNonQuery();
                    // Reached only if ExecuteNonQuery did not throw, so a failed save keeps the
                    // window open and puts focus back on the bin field.
                    OKClose = true;
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
                finally
                {
                    // Runs on success and failure alike, so the connection is released before the
                    // window closes or refocuses.
                    ConnectionString.CloseConnection(Connect);
                }

                if (OKClose)
                {
                    Close();
                }
                else
                {
                    Bin.Focus();
                }
            }
        }
    }
}
