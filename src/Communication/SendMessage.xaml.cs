/*
 * Previews a templated message and sends it to one or more receivers. Before showing the window,
 * the caller sets Receivers, Values (the template variables), WMF and, optionally, FileName and
 * imageUrl. Window_Loaded builds the receiver summary, message preview and attachment line, and
 * enables Send only when all of that succeeds. SendMessageAsync creates one WSender per receiver,
 * counts the successes and sets IsSent only when every message went out.
 */
namespace Dorleno.Communication;

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

/// <summary>
/// Interaction logic for SendMessage.xaml
/// </summary>
public partial class SendMessage : Window
{
    private int Max = 25;
    public List<string> Receivers;
    public List<string> Values;
    public WMessageFormat WMF;
    public string FileName = "";
    public string imageUrl = "";
    public bool IsSent = false;

    public SendMessage()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // A null or empty list throws, so the method stops before Send is enabled.
            if (Receivers != null && Receivers.Count > 0)
            {
                if (Receivers.Count == 1)
                {
                    Receiver.Text = "Receiver : " + Receivers[0];
                }
                else
                {
                    Receiver.Text = "Receivers : ";
                    int I = 0;
                    foreach (string C in Receivers)
                    {
                        Receiver.Text += (I > 0 ? ", " : "") + C;
                        I++;
                        if (I >= 4 && Receivers.Count > I)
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
            StringBuilder SB = new();
            // Each value goes on its own line; a null Values throws into the catch and Send stays
            // disabled.
            foreach (string S in Values)
            {
                _ = SB.AppendLine(S);
            }
            MessageContent.Text = SB.ToString();
            Attachment.Text = string.IsNullOrEmpty(FileName) ? "No Attachment" : "Attachment : " + FileName;
            SendButton.IsEnabled = true;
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
        IsEnabled = false;
    }

    private void StopWait()
    {
        Wait.StopWait();
        Wait.Visibility = Visibility.Hidden;
        Message.Visibility = Visibility.Hidden;
        IsEnabled = true;
    }

    private async Task<bool> SendMessageAsync()
    {
        int count = 0;
        // Send is never re-enabled, so one window sends its batch only once.
        SendButton.IsEnabled = false;
        try
        {
            StartWait();
            // Receivers are sent one at a time, each awaited; a false result is only left out of
            // the count, but an exception stops the remaining sends.
            foreach (string r in Receivers)
            {
                WSender Sender = new()
                {
                    MessageFormat = WMF,
                    recipientNumber = r,
                    filePath = FileName,
                    variables = Values,
                    imageUrl = imageUrl,
                    isbulk = true
                };
                if (await Sender.SendMessage())
                {
                    count++;
                }
            }
        }
        catch (Exception error)
        {
            ExceptionMessage.ShowError(error, mileInvoice.Title);
        }
        finally
        {
            // Set in finally, so an exception still leaves IsSent reflecting the partial count: 3
            // of 5 sent gives IsSent false and the warning "3/5 message(s) sent !".
            IsSent = count == Receivers.Count;
            StopWait();
            _ = AlertBox.MessageBoxEx(count + "/" + Receivers.Count + " message(s) sent !", "Messaging", MessageBoxButton.OK, count == Receivers.Count ? MessageBoxImage.Information : MessageBoxImage.Warning, false);
        }
        return IsSent;
    }

    private void Send_Click(object sender, RoutedEventArgs e)
    {
        _ = SendMessageAsync();
    }
}
