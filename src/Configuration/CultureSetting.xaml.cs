/*
 * Shows the current locale, encoding and four Y/N preferences from Settings, and writes the user's
 * choices back through the ONEX.CULTURESETTING procedure. Window_Loaded fills the three combo
 * boxes from Utility lists and then selects the stored values. Save_Click reads the selections
 * back and closes the window only after the procedure call completes without an exception.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;
namespace Dorleno.Configuration
{
    public partial class CultureSetting : Window
    {
        public CultureSetting()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.LCID.ItemsSource = Utility.GetLCID();
            this.LCID.SelectedValue = Settings.LCID;
            this.LocalItem.IsChecked = Settings.LocalItem;
            this.LocalAmount.IsChecked = Settings.LocalAmount;
            this.PageBreak.IsChecked = Settings.IsPageBreak;
            this.LocalName.IsChecked = Settings.LocalName;
            // The two encoding boxes each get their own list from GetEncodings, so each can be
            // selected to its own stored value independently.
            this.DEncoding.ItemsSource = Utility.GetEncodings();
            this.DEncoding.SelectedValue = Settings.DEncoding;
            this.BEncoding.ItemsSource = Utility.GetEncodings();
            this.BEncoding.SelectedValue = Settings.BEncoding;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            bool IsDone = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // Parameters are matched by name, so adding them in a different order from the
                // EXEC text does not change which value each receives. @PAGEBREAK and @LOCALNAME
                // are added in a different order here.
                SqlCommand Command = new("EXEC ONEX.CULTURESETTING @OPERATOR, @SESSION, @LCID, @LOCALITEM, @LOCALAMOUNT, @DENCODING, @BENCODING, @PAGEBREAK, @LOCALNAME; ", Connection);
                Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                // SelectedItem is cast to string, so the lists from GetLCID and GetEncodings are
                // expected to hold strings. Any other item type makes the cast throw, which the
                // catch reports while the window stays open.
                Command.Parameters.AddWithValue("@LCID", (string)this.LCID.SelectedItem);
                // IsChecked is a nullable bool. Comparing it with true maps both unchecked (false)
                // and indeterminate (null) to "N", so only a ticked box sends "Y".
                Command.Parameters.AddWithValue("@LOCALITEM", (this.LocalItem.IsChecked == true) ? "Y" : "N");
                Command.Parameters.AddWithValue("@LOCALAMOUNT", (this.LocalAmount.IsChecked == true) ? "Y" : "N");
                Command.Parameters.AddWithValue("@PAGEBREAK", (this.PageBreak.IsChecked == true) ? "Y" : "N");
                Command.Parameters.AddWithValue("@LOCALNAME", (this.LocalName.IsChecked == true) ? "Y" : "N");
                Command.Parameters.AddWithValue("@DENCODING", (string)this.DEncoding.SelectedItem);
                Command.Parameters.AddWithValue("@BENCODING", (string)this.BEncoding.SelectedItem);
                Command.ExecuteNonQuery();
                IsDone = true;
            }
            catch (Exception exception)
            {
                IsDone = false;
                ExceptionMessage.ShowError(exception, Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (IsDone)
            {
                this.Close();
            }
        }
    }
}
