/*
 * Builds a list of mobile numbers and passes it, with the current message format, template values,
 * an optional uploaded file and an image URL, to a SendMessage dialog. The numbers live in the
 * Mobiles collection, which Window_Loaded binds to PhoneList. They come either from manual entry
 * in Add_Click or from the database queries in GetPhonesAsync. Both paths skip duplicates and end
 * in CheckList, so the Send button and the count stay in step with the list. Attaching a file
 * uploads it at once through MessagingClient and keeps the local and upload names in fields that
 * Send_Message reads later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
namespace Dorleno.Communication
{
    public partial class BulkMessaging : Window
    {
        /// <summary>
        /// Loaded once in Window_Loaded; if it stays null, Send_Message refuses to open the send
        /// dialog and shows an error instead.
        /// </summary>
        private WMessageFormat WMF;
        /// <summary>
        /// Local path of the attached file; UploadFile resets it to "" on any failure, so
        /// Send_Message only ever passes a path whose upload succeeded, or "".
        /// </summary>
        private string FileName = "";
        private string UploadFileName = "";

        /// <summary>
        /// An observable collection, so Add, RemoveAt and Clear show in PhoneList without
        /// rebinding.
        /// </summary>
        private ObservableCollection<string> Mobiles = new ObservableCollection<string>();

        public BulkMessaging()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                WMF = WMessageFormat.GetCurrentWMFormat();
                if (WMF != null)
                {
                    MsgTemplate.Text = WMF.Variables;
                }
                // Default look-back window in days that GetPhonesAsync uses for the document
                // query.
                Days.OriginalAmount = 30;
                PhoneList.ItemsSource = Mobiles;
                // With the list still empty, this disables Send and shows "Selected : 0".
                CheckList();
            }
            catch (Exception error)
            {
                ExceptionMessage.ShowError(error, Title);
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void StartWait()
        {
            Wait.Visibility = Visibility.Visible;
            Wait.StartWait();
            Message.Visibility = Visibility.Visible;
            // Disabling the whole window blocks further clicks while an operation runs; StopWait
            // turns it back on.
            IsEnabled = false;
        }
        private void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }
        private void Attach_File(object sender, RoutedEventArgs e)
        {
            try
            {
                // The previous attachment is cleared before the picker opens, so cancelling the
                // picker leaves no file attached.
                FileName = "";
                UploadFileName = "";
                FilePath.Text = "";
                FileName = Utility.FileExplorer(this, true, "*.*");
                if (!string.IsNullOrEmpty(FileName))
                {
                    // The call is not awaited, so the handler returns at the first await inside
                    // UploadFile. UploadFile shows its own errors.
                    UploadFile();
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, Title);
            }
        }
        /// <summary>
        /// Asks MessagingClient for the server-side name and then uploads under that name. On
        /// success the upload name is shown in FilePath; on failure both names are cleared.
        /// </summary>
        private async Task<bool> UploadFile()
        {
            bool Done = false;
            StartWait();
            try
            {
                UploadFileName = MessagingClient.UploadFileName(FileName);
                Done = await MessagingClient.Upload(FileName, UploadFileName);
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                // This runs after success and after an exception alike, so the fields never keep
                // the names of an upload that did not complete.
                if (Done)
                {
                    FilePath.Text = UploadFileName;
                }
                else
                {
                    FileName = "";
                    UploadFileName = "";
                }
                StopWait();
            }
            return Done;
        }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string Mobile = Number.Text.Trim();
            // Length is the only test: a trimmed "0123456789" passes, "12345" is rejected with an
            // alert.
            if (Mobile.Length >= 10)
            {
                // The duplicate check is an exact string comparison, so the same number written in
                // two different formats is kept twice.
                if (!Mobiles.Contains(Mobile))
                {
                    Mobiles.Add(Mobile);
                }
                else
                {
                    AlertBox.MessageBoxEx("Duplicate Mobile Number !", "Add", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                AlertBox.MessageBoxEx("Invalid Mobile Number !", "Add", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            CheckList();
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. Because PhoneList is bound to Mobiles,
            // the index points to the same entry in both.
            if (Mobiles.Count > 0 && PhoneList.SelectedIndex >= 0)
            {
                Mobiles.RemoveAt(PhoneList.SelectedIndex);
            }
            CheckList();
        }
        private void CheckList()
        {
            SendButton.IsEnabled = Mobiles.Count > 0;
            Count.Text = "Selected : " + Mobiles.Count.ToString();
        }
        /// <summary>
        /// Clears the list, then runs up to three queries over one connection, each only if its
        /// checkbox is ticked, and adds each number not already present. Returns true only if every
        /// selected query finished.
        /// </summary>
        public async Task<bool> GetPhonesAsync()
        {
            bool Done = false;
            // Clearing first means a fetch replaces any numbers entered by hand rather than adding
            // to them.
            Mobiles.Clear();
            StartWait();
            Microsoft.Data.SqlClient.SqlConnection Connection = null;
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();
                string Sql = "SELECT MOBILE FROM ONEX.POSADDRESS WHERE ACCOUNT > 0 AND LEN(LTRIM(RTRIM(MOBILE))) > 0;";
                Microsoft.Data.SqlClient.SqlCommand Command = new Microsoft.Data.SqlClient.SqlCommand(Sql, Connection);
                // A timeout of 0 lets the query run with no time limit.
                Command.CommandTimeout = 0;
                Microsoft.Data.SqlClient.SqlDataAdapter Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                if (Account.IsChecked == true)
                {
                    foreach (System.Data.DataRow Row in (await AsyncSQL.GetTable(Adapter)).Rows)
                    {
                        // A direct cast is used here; the LEN(...) > 0 filter already excludes
                        // NULL values, because LEN of NULL is NULL and the comparison is not true.
                        string Mobile = (string)Row["MOBILE"];
                        if (!Mobiles.Contains(Mobile))
                        {
                            Mobiles.Add(Mobile);
                        }
                    }
                }
                // The same command object is reused with new text, and a fresh adapter wraps it.
                // The text is set even when the matching checkbox is unticked.
                Sql = "SELECT MOBILE FROM ONEX.POSADDRESS WHERE PEOPLE > 0 AND LEN(LTRIM(RTRIM(MOBILE))) > 0;";
                Command.CommandText = Sql;
                Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                if (Customer.IsChecked == true)
                {
                    foreach (System.Data.DataRow Row in (await AsyncSQL.GetTable(Adapter)).Rows)
                    {
                        string Mobile = (string)Row["MOBILE"];
                        if (!Mobiles.Contains(Mobile))
                        {
                            Mobiles.Add(Mobile);
                        }
                    }
                }
                Sql = "SELECT I.PHONE AS MOBILE FROM ONEX.TRANSINFO AS I INNER JOIN ONEX.TRANS AS T ON I.TRANS = T.ID WHERE T.TYPE = 'R' AND T.DOCUMENT = 7 AND T.DATE >= @DATE AND LEN(LTRIM(RTRIM(I.PHONE))) > 0;";
                Command.CommandText = Sql;
                // With Days at 30, @DATE is GetJustDate(DateTime.Now) moved back 30 days, so only
                // documents dated on or after that point supply phone numbers.
                Command.Parameters.AddWithValue("@DATE", DateExtension.GetJustDate(DateTime.Now).AddDays(-1 * (int)Days.Amount));
                Adapter = new Microsoft.Data.SqlClient.SqlDataAdapter(Command);
                if (Document.IsChecked == true)
                {
                    foreach (System.Data.DataRow Row in (await AsyncSQL.GetTable(Adapter)).Rows)
                    {
                        string Mobile = (string)Row["MOBILE"];
                        if (!Mobiles.Contains(Mobile))
                        {
                            Mobiles.Add(Mobile);
                        }
                    }
                }
                Done = true;
            }
            catch (Exception exc)
            {
                Done = false;
                ExceptionMessage.ShowError(exc, Title);
            }
            finally
            {
                // The finally block closes the connection, re-enables the window and refreshes the
                // count even after a failure. Numbers added before an error stay in the list.
                ConnectionString.CloseConnection(Connection);
                StopWait();
                CheckList();
            }
            return Done;
        }
        private void Get_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited; GetPhonesAsync reports its own errors.
            GetPhonesAsync();
        }
        private void Send_Message(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> Values = new List<string>();
                if (!string.IsNullOrEmpty(MessageText.Text.Trim()))
                {
                    // Values are separated by '#': "Alice#25" gives ["Alice", "25"]. Blank text
                    // leaves an empty list.
                    Values = new List<string>(MessageText.Text.Trim().Split('#'));
                }
                if (WMF != null)
                {
                    SendMessage SM = new SendMessage();
                    SM.WMF = WMF;
                    // ToList hands the dialog a separate list, so later edits to Mobiles do not
                    // change the receivers already passed.
                    SM.Receivers = Mobiles.ToList();
                    SM.Values = Values;
                    SM.FileName = FileName;
                    SM.imageUrl = Url.Text.Trim();
                    SM.Owner = this;
                    SM.ShowDialog();
                }
                else
                {
                    // Thrown inside the try, so the catch below shows it under the title
                    // "Messaging".
                    throw new DorlenoException("No message format available !\nSelect Settings > Messaging and Email");
                }
            }
            catch (Exception exc)
            {
                ExceptionMessage.ShowError(exc, "Messaging");
            }
        }
    }
}
