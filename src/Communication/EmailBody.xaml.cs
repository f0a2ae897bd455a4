/*
 * Lets the user pick one of two message types, loads the stored e-mail body and HTML flag for that
 * type through EMAILBody.GetEmailBody, and writes them back through the ONEX.EMAILBODY procedure.
 * The combo box index chosen from TypeNames selects the matching code in Types. Window_Loaded
 * fills the controls itself before raising the Started flag, and after that Type_Changed reloads
 * on each new choice.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Communication
{
    /// <summary>
    /// Enter the Email body, used for Invoices and Cutsomer cards.
    /// </summary>
    public partial class EmailBody : Window
    {
        /// <summary>
        /// Parallel lists: index 0 is code "I", shown as "Invoice", and index 1 is code "C", shown
        /// as "Customer Card". Both must keep the same length and order.
        /// </summary>
        private List<string> Types, TypeNames;
        /// <summary>
        /// False until Window_Loaded ends and again while Type_Changed reloads, so selection events
        /// raised during setup do not start a second load.
        /// </summary>
        private bool Started;

        public EmailBody()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #region ---------------------------------------------------------------- Control events ----------------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Types = new List<string>(new string[] { "I", "C" });
                TypeNames = new List<string>(new string[] { "Invoice", "Customer Card" });
                Type.ItemsSource = TypeNames;
                // This raises Type_Changed, but Started is still false, so the GetData call below
                // does the only load.
                Type.SelectedIndex = 0;

                GetData();

                Help.ToolTip =
                    "Fields for Invoices\n" +
                    "\n" +
                    "<PARTY> : Customer or Supplier Name\n" +
                    "<DATE> : Invoice Date\n" +
                    "<NUMBER> : Invoice Number\n" +
                    "<CURRENCY> : Currency Symbol\n" +
                    "<AMOUNT> : Invoice Amount\n" +
                    "\n" +
                    "Fields for Customer Cards\n" +
                    "\n" +
                    "<CARD> : Card Number\n" +
                    "<POINTS> : Points";
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "");
            }

            // Set even when loading failed, so later type changes still try to reload.
            Started = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Text_Changed(object sender, TextChangedEventArgs e)
        {
            if (Started)
            {
                Type.IsEnabled = false;
            }
        }

        private void Type_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                Started = false;
                GetData();
                Started = true;
            }
        }

        #endregion ------------------------------------------------------------ Control events ------------------------------------------------------------

        #region ---------------------------------------------------------------- Function events ---------------------------------------------------------

        private void GetData()
        {
            // Cleared first, so a type with no stored row shows an empty, unchecked body instead
            // of the previous type's text.
            Body.Text = "";
            HTML.IsChecked = false;

            EMAILBody email = EMAILBody.GetEmailBody(Types[Type.SelectedIndex]);
            if (email != null)
            {
                Body.Text = email.Body;

                HTML.IsChecked = email.IsHTML;
            }
        }

        /// <summary>
        /// Returns true only when the procedure call completed. Any failure is shown to the user
        /// and yields false.
        /// </summary>
        public bool SaveBody()
        {
            bool save = false;
            SqlConnection conn = null;

            try
            {
                conn = ConnectionString.GetConnection();

                SqlCommand cmd = new SqlCommand("EXEC ONEX.EMAILBODY @OPERATOR, @SESSION, @TYPE, @BODY, @HTML; ", conn);
                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                cmd.Parameters.AddWithValue("@TYPE", Types[Type.SelectedIndex]);
                cmd.Parameters.AddWithValue("@BODY", Body.Text);
                // IsChecked is nullable, so an indeterminate box counts as unchecked and is stored
                // as "N".
                cmd.Parameters.AddWithValue("@HTML", HTML.IsChecked.GetValueOrDefault() ? "Y" : "N");
                cmd.ExecuteNonQuery();
                save = true;
            }
            catch (Exception ex)
            {
                save = false;
                ExceptionMessage.ShowError(ex, "");
            }
            finally
            {
                // Runs on every path, including when GetConnection threw and conn is still null.
                ConnectionString.CloseConnection(conn);
            }

            return save;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveBody())
            {
                this.Close();
            }
        }

        #endregion ------------------------------------------------------------- Function events --------------------------------------------------------
    }
}
