/*
 * Shows a message box and returns the user's choice, using a custom dialog on STA threads and the
 * standard WPF MessageBox elsewhere. The static method packs its arguments into an AlertBox
 * instance, hands that instance to a CustomMessageBox as M, shows it modally, and reads
 * MessageBoxResult back from the instance once the dialog closes.
 */
using MessageBoxResult = System.Windows.MessageBoxResult;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Button = System.Windows.Controls.Button;
using System;
using System.Threading;
using System.Windows;

namespace Dorleno
{
    public class AlertBox
    {
        public string Message = "";
        public string Title = "";
        public MessageBoxButton MessageBoxButton = MessageBoxButton.OK;
        public MessageBoxImage MessageBoxImage = MessageBoxImage.Information;
        public MessageBoxResult MessageBoxResult = MessageBoxResult.No;

        public static MessageBoxResult MessageBoxEx(string message, string title = "", MessageBoxButton messageBoxButton = MessageBoxButton.OK, MessageBoxImage messageBoxImage = MessageBoxImage.Information)
        {
            // WPF windows need an STA thread, so the custom dialog is built only there, and other
            // threads fall back to MessageBox.Show.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                AlertBox M = new AlertBox()
                {
                    Message = message,
                    Title = title,
                    MessageBoxButton = messageBoxButton,
                    MessageBoxImage = messageBoxImage,
                };
                try
                {
                    CustomMessageBox m = new CustomMessageBox()
                    {
                        M = M,
                    };
                    m.ShowDialog();
                }
                catch (Exception ex)
                {
                    // Any failure while creating or showing the dialog reports the error and makes
                    // the call return No.
                    M.MessageBoxResult = MessageBoxResult.No;
                    ExceptionMessage.ShowError(ex, "Alert Box Error");
                }
                return M.MessageBoxResult;
            }
            else
            {
                return MessageBox.Show(message, title, messageBoxButton, messageBoxImage);
            }
        }
    }
}
