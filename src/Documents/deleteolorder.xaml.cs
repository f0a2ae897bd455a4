/*
 * Deletes online orders, either the one open in the caller, identified by Ohead, or in bulk by
 * status up to a chosen date, after a yes/no confirmation. The choice becomes three values for the
 * ONEX.DELETEOLPOS procedure: an order ID, a one-letter status and a date. The window closes only
 * when the procedure runs without error, so a failure leaves it open to try again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Documents
{
    public partial class DeleteOlOrder : Window
    {
        /// <summary>
        /// ID of the caller's current order; 0 means none, which disables the Current option.
        /// </summary>
        public int Ohead;

        public DeleteOlOrder()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Ohead == 0)
                {
                    this.Current.IsEnabled = false;
                }
                // The bulk date starts at the day before Settings.Today; if that fails the error
                // is shown and the window stays open.
                this.Date.OriginalDate = Settings.Today.Value.AddDays(-1);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, this.Title);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            bool Deleted = false;
            // In current mode Order carries Ohead and Option stays "N"; in bulk mode Order stays 0
            // and Option takes the first character of the selected status caption, so a caption
            // starting with "P" sends "P".
            string Option = "N";
            int Order = 0;
            string Confirm = "You are about to delete\n";
            if (this.Current.IsChecked.GetValueOrDefault())
            {
                Order = this.Ohead;
                Confirm = Confirm + "the current Online Order.";
            }
            else
            {
                // The confirmation repeats the full status caption and the date in the global date
                // format.
                Confirm = Confirm + (string)((ComboBoxItem)this.Option.SelectedValue).Content + " Online Orders on or before " + this.Date.Date.Value.ToString(Settings.Global.DateFormatString) + ".";
                Option = ((string)((ComboBoxItem)this.Option.SelectedValue).Content).Substring(0, 1);
            }
            Confirm += "\n\nAre you sure you want to proceed ?";
            if (AlertBox.MessageBoxEx(Confirm, "Delete Orders", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SqlConnection Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();
                    SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEOLPOS @OPERATOR, @SESSION, @OHEAD, @STATUS, @DATE; ", Connection);
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@OHEAD", Order);
                    Command.Parameters.AddWithValue("@STATUS", Option);
                    // The date is sent in both modes, with its time part removed.
                    Command.Parameters.AddWithValue("@DATE", this.Date.Date.Value.GetJustDate());
                    Command.ExecuteNonQuery();
                    Deleted = true;
                }
                catch (Exception ex)
                {
                    // Deleted stays false on any error, so the success message and Close are
                    // skipped.
                    Deleted = false;
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
                if (Deleted)
                {
                    AlertBox.MessageBoxEx("Process completed !", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    Close();
                }
            }
        }
    }
}
