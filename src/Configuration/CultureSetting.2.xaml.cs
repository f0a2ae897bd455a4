/*
 * Lets the user pick a culture (LCID), two encodings and four yes/no options, loaded from Settings
 * and saved through one ONEX.CULTURESETTING call for the current operator and session. The window
 * closes only after the call succeeds. On failure the error is shown and the window stays open
 * with the user's choices intact.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.Configuration
{
    public partial class CultureSetting : Window
    {
        public CultureSetting()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each list is filled before its stored value is selected from it; the two encoding
            // lists get separate GetEncodings results.
            LCID.ItemsSource = Utility.GetLCID();
            LCID.SelectedValue = Settings.LCID;

            LocalItem.IsChecked = Settings.LocalItem;
            LocalAmount.IsChecked = Settings.LocalAmount;
            PageBreak.IsChecked = Settings.IsPageBreak;
            LocalName.IsChecked = Settings.LocalName;
            DEncoding.ItemsSource = Utility.GetEncodings();
            DEncoding.SelectedValue = Settings.DEncoding;
            BEncoding.ItemsSource = Utility.GetEncodings();
            BEncoding.SelectedValue = Settings.BEncoding;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();

                SqlCommand Command = new SqlCommand("EXEC ONEX.CULTURESETTING @OPERATOR, @SESSION, @LCID, @LOCALITEM, @LOCALAMOUNT, @DENCODING, @BENCODING, @PAGEBREAK, @LOCALNAME; ", Connection);

                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // The casts assume the LCID and encoding lists hold strings, and the chosen item
                // itself is sent.
                Command.Parameters.AddWithValue("@LCID", (string)LCID.SelectedItem);
                // GetValueOrDefault turns an unchecked or indeterminate (null) box into false, so
                // the procedure gets "N". Only a ticked box sends "Y".
                Command.Parameters.AddWithValue("@LOCALITEM", LocalItem.IsChecked.GetValueOrDefault() ? "Y" : "N");
                Command.Parameters.AddWithValue("@LOCALAMOUNT", LocalAmount.IsChecked.GetValueOrDefault() ? "Y" : "N");
                Command.Parameters.AddWithValue("@PAGEBREAK", PageBreak.IsChecked.GetValueOrDefault() ? "Y" : "N");
                Command.Parameters.AddWithValue("@LOCALNAME", LocalName.IsChecked.GetValueOrDefault() ? "Y" : "N");
                // PAGEBREAK and LOCALNAME are added ahead of the encodings although the EXEC text
                // lists them after. Binding is by name, so this order does not matter.
                Command.Parameters.AddWithValue("@DENCODING", (string)DEncoding.SelectedItem);
                Command.Parameters.AddWithValue("@BENCODING", (string)BEncoding.SelectedItem);
                Command.ExecuteNonQuery();

                success = true;
            }
            catch (System.Exception exception)
            {
                success = false;
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }

            if (success)
            {
                Close();
            }
        }
    }
}
