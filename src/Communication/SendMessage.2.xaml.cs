/*
 * Confirms and sends one message to a list of receivers. The caller fills Receivers, Values,
 * FileName, imageUrl and WMF before showing it. On load it builds a receiver summary and a content
 * preview, and enables Send only when there is at least one receiver and no error occurred.
 * Sending walks the receivers in turn, builds a WSender for each, counts the successes and sets
 * IsSent only when all of them succeed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Dorleno.Communication
{
    public partial class SendMessage : Window
    {
        private int Max = 25;
        public List<string> Receivers;
        public List<string> Values;
        public string FileName = "";
        public string imageUrl = "";
        public WMessageFormat WMF;
        /// <summary>
        /// Set after a send attempt: true only when every receiver's send succeeded.
        /// </summary>
        public bool IsSent;

        public SendMessage()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null or empty list throws; the catch then skips enabling SendButton.
                if (Receivers != null && Receivers.Count > 0)
                {
                    if (Receivers.Count == 1)
                    {
                        Receiver.Text = "Receiver : " + Receivers[0];
                    }
                    else
                    {
                        Receiver.Text = "Receivers : ";
                        // Lists at most four names. Example: A to F gives "Receivers : A, B, C, D
                        // . . ."; with exactly four names, 4 > 4 is false, so no ellipsis is
                        // added.
                        int i = 0;
                        foreach (string ReceiverName in Receivers)
                        {
                            Receiver.Text += ( ( i > 0 ? ", " : "" ) + ReceiverName );
                            i++;
                            if (i >= 4 && Receivers.Count > i)
                            {
                                Receiver.Text += " . . .";
                                break;
                            }
                        }
                    }
                }
                else
                {
                    throw new DorlenoException("No receiver(s) !");
                }

                StringBuilder Content = new StringBuilder();
                // Each value goes on its own line; a null Values throws here and Send stays
                // disabled.
                foreach (string Value in Values)
                {
                    Content.AppendLine(Value);
                }

                MessageContent.Text = Content.ToString();
                Attachment.Text = ( string.IsNullOrEmpty(FileName) ? "No Attachment" : "Attachment : " + FileName );

                SendButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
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
            IsEnabled = false;
        }
        private void StopWait()
        {
            Wait.StopWait();
            Wait.Visibility = Visibility.Hidden;
            Message.Visibility = Visibility.Hidden;
            IsEnabled = true;
        }

        /// <summary>
        /// Sends run one after another; an exception stops the loop, but earlier successes stay
        /// counted.
        /// </summary>
        private async Task<bool> SendMessageAsync()
        {
            int count = 0;
            SendButton.IsEnabled = false;

            try
            {
                StartWait();
                foreach (string Receiver in Receivers)
                {
                    WSender sender = new WSender();
                    sender.MessageFormat = WMF;
                    sender.recipientNumber = Receiver;
                    sender.filePath = FileName;
                    sender.variables = Values;
                    sender.imageUrl = imageUrl;
                    // Every receiver gets the same format, values, file and image URL.
                    sender.isbulk = true;

                    if (await sender.SendMessage())
                    {
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
            finally
            {
                // In finally so a partial count is still reported. Example: 3 of 5 sent shows "3/5
                // message(s) sent !" with a warning icon and leaves IsSent false.
                IsSent = count == Receivers.Count;

                StopWait();
                AlertBox.MessageBoxEx(count.ToString() + "/" + Receivers.Count.ToString() + " message(s) sent !",
                    "Messaging", MessageBoxButton.OK, count == Receivers.Count ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }

            return IsSent;
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // Not awaited; the result reaches the caller through IsSent.
            SendMessageAsync();
        }
    }
}
