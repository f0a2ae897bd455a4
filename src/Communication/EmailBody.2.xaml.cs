/*
 * Lets the user edit the stored email body template for one document type, invoice or customer
 * card, and save it through a stored procedure. On load and on each type change, GetData fills the
 * editor from EMAILBody.GetEmailBody. The Started flag keeps these programmatic fills from
 * triggering the change handlers. Once the user types, the type selector is locked, so the text is
 * saved against the type it was loaded for.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Communication
{
    public partial class EmailBody : Window
    {
        /// <summary>
        /// Codes sent to the database, kept in the same order as TypeNames so the combo box index
        /// picks the matching code; for example, index 1 shows Customer Card and sends C.
        /// </summary>
        private List<string> Types;
        private List<string> TypeNames;
        /// <summary>
        /// False while the window loads or reloads data, so the handlers ignore events raised by
        /// those programmatic changes.
        /// </summary>
        private bool Started;

        public EmailBody()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Types = new List<string>(new string[] { "I", "C" });
                TypeNames = new List<string>(new string[] { "Invoice", "Customer Card" });

                Type.ItemsSource = TypeNames;
                // Setting the index raises Type_Changed, but Started is still false, so the data
                // is loaded only once, by the GetData call below.
                Type.SelectedIndex = 0;

                GetData();

                Help.ToolTip =
                "Fields for Invoices" + "\n" + "\n" +
                "<PARTY> : Customer or Supplier Name" + "\n" +
                "<DATE> : Invoice Date" + "\n" +
                "<NUMBER> : Invoice Number" + "\n" +
                "<CURRENCY> : Currency Symbol" + "\n" +
                "<AMOUNT> : Invoice Amount" + "\n" + "\n" +

                "Fields for Customer Cards" + "\n" + "\n" +
                
                "<CARD> : Card Number" + "\n" +
                "<POINTS> : Points";
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex);
            }
            // Set even when loading failed, so later edits and type changes are still handled.
            Started = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Text_Changed(object sender, TextChangedEventArgs e)
        {
            if (Started)
            {
                // Locks the type after the first user edit, because switching types would run
                // GetData and overwrite the edited text.
                Type.IsEnabled = false;
            }
        }

        private void Type_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Cleared around the reload because GetData rewrites Body.Text, which would
                // otherwise fire Text_Changed and disable the selector.
                Started = false;
                GetData();
                Started = true;
            }
        }

        private void GetData()
        {
            // Cleared first so that a type with no stored body shows an empty, non-HTML template
            // instead of the previous type's text.
            Body.Text = "";
            HTML.IsChecked = false;

            EMAILBody emByte = EMAILBody.GetEmailBody(Types[Type.SelectedIndex]);

            if (emByte != null)
            {
                Body.Text = emByte.Body;
                HTML.IsChecked = emByte.IsHTML;
            }
        }

        public bool SaveBody()
        {
            bool Done = false;
            SqlConnection SqlConn = null;

            try
            {
                SqlConn = ConnectionString.GetConnection();

                SqlCommand SqlComm = new SqlCommand("EXEC ONEX.EMAILBODY @OPERATOR, @SESSION, @TYPE, @BODY, @HTML; ", SqlConn);

                SqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                SqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
                SqlComm.Parameters.AddWithValue("@TYPE", Types[Type.SelectedIndex]);
                SqlComm.Parameters.AddWithValue("@BODY", Body.Text);
                // An unset check box counts as not HTML.
                SqlComm.Parameters.AddWithValue("@HTML", HTML.IsChecked.GetValueOrDefault() ? "Y" : "N");

                SqlComm.ExecuteNonQuery();

                Done = true;
            }
            catch (Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex);
            }
            finally
            {
                ConnectionString.CloseConnection(SqlConn);
            }

            // False after any failure, which Save_Click uses to keep the window open.
            return Done;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveBody())
            {
                Close();
            }
        }
    }
}
