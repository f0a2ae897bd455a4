/*
 * Shows an item's name read-only and its bin number for editing, both taken from Params, which the
 * caller must set before the window loads. On Save it runs a stored procedure with the operator,
 * session, goods ID, location and the entered bin text. The dialog closes only when that call
 * finishes without an exception.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Windows;
using System.Windows.Controls;

using static Dorleno.Utility;

namespace Dorleno.Goods
{
    public partial class BinNumber : Window
    {

        /// <summary>
        /// Must be assigned before the window is shown, because Window_Loaded reads Name and
        /// BinNumber from it and Save_Click sends its ID.
        /// </summary>
        public IOParams Params;

        public BinNumber()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Goods.Text = Params.Name;
            Bin.Text = Params.BinNumber;

            Bin.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                bool Done = false;
                SqlConnection Con = null;

                try
                {
                    // Trimmed so that spaces typed before or after the bin number are not stored.
                    string SC_BinNumber = Utility.GetValidatedSQLText(Bin.Text).Trim();

                    Con = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEBINNUMBER @OPERATOR, @SESSION, @GOODS, @LOCATION, @BIN; ", Con);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@GOODS", Params.ID);
                    Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
                    Command.Parameters.AddWithValue("@BIN", SC_BinNumber);

                    Command.ExecuteNonQuery();
                    // Set only after ExecuteNonQuery returns, so any exception leaves it false and
                    // keeps the dialog open.
                    Done = true;
                }
                catch (Exception ex) { ExceptionMessage.ShowError(ex, Title); }
                finally { ConnectionString.CloseConnection(Con); }

                if (Done)
                {
                    Close();
                    return;
                }

                // On failure the error has already been shown, and focus returns to the bin box
                // for another attempt.
                Bin.Focus();
            }
        }
    }
}
