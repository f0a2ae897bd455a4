/*
 * Same confirm-then-delete flow for online receipts, calling ONEX.DELETEOLRECS. Deletion covers
 * either the receipt in Ohead or, with Current unchecked, receipts chosen by the selected option
 * up to the chosen date. The window closes only after a successful run.
 */
using System;
using System.Windows;

namespace Dorleno.Documents
{
    public partial class DeleteOlReceipt : Window
    {
        /// <summary>
        /// Head ID of the current online receipt. A value of 0 disables the Current choice.
        /// </summary>
        public int Ohead;

        public DeleteOlReceipt()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Ohead == 0)
                {
                    Current.IsEnabled = false;
                }

                // The cutoff date shown by default is one day before Settings.Today.
                Date.OriginalDate = (DateTime)Settings.Today.Value.AddDays(-1);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // For the current receipt the status stays "X" and the head is Ohead. Bulk deletion
            // sends head 0 and the option's first letter.
            bool IsOK = false;
            string Choice = "X";
            int Head = 0;

            string Message = "You are about to delete\n";

            if (Current.IsChecked == true)
            {
                Head = Ohead;
                Message += "the current Online Receipt.";
            }
            else
            {
                Message += ((System.Windows.Controls.ContentControl)Option.SelectedValue).Content + " Online Receipts on or before " +
                    Date.Date.Value.ToString(Settings.Global.DateFormatString) + ".";

                // Status comes from the first character of the selected option's content. For
                // example, an option reading "Posted" sends "P".
                Choice = ((string)((System.Windows.Controls.ContentControl)Option.SelectedValue).Content).Substring(0, 1);
            }

            Message += "\n\nAre you sure you want to proceed ?";

            // Nothing reaches the database unless the user answers Yes to the message built above.
            if (AlertBox.MessageBoxEx(Message, "Delete Receipts", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Microsoft.Data.SqlClient.SqlConnection con = null;

                try
                {
                    con = ConnectionString.GetConnection();

                    var cmd = new Microsoft.Data.SqlClient.SqlCommand("EXEC ONEX.DELETEOLRECS @OPERATOR, @SESSION, @OHEAD, @STATUS, @DATE; ", con);

                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@OHEAD", Head);
                    cmd.Parameters.AddWithValue("@STATUS", Choice);
                    // The cutoff is always passed, as a date-only value from GetJustDate, even
                    // when Current is checked.
                    cmd.Parameters.AddWithValue("@DATE", Date.Date.Value.GetJustDate());

                    cmd.ExecuteNonQuery();

                    IsOK = true;
                }
                catch (Exception ex)
                {
                    IsOK = false;
                    ExceptionMessage.ShowError(ex, Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(con);
                }

                // On an exception IsOK stays false, so the error has been shown and the window
                // remains open for another try.
                if (IsOK)
                {
                    AlertBox.MessageBoxEx("Process completed !", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
            }
        }
    }
}
