/*
 * Shows a message and returns the chosen MessageBoxResult. It uses a custom dialog when called on
 * an STA thread and the standard WPF MessageBox otherwise.
 */
using System;
using System.Windows;

namespace Dorleno
{
	public class AlertBox
    {
        public string Message = "";
        public string Title = "";
        public MessageBoxButton MessageBoxButton;
        public MessageBoxImage MessageBoxImage = MessageBoxImage.Information;
        public MessageBoxResult MessageBoxResult = MessageBoxResult.No;
        public bool IsFixedFont = false;

        public static MessageBoxResult MessageBoxEx(string message, string title = "", MessageBoxButton messageBoxButton = MessageBoxButton.OK, MessageBoxImage messageBoxImage = MessageBoxImage.Information, bool IsFixedFont = false)
        {
            // WPF windows can only be created on STA threads. Other threads fall back to
            // MessageBox.Show, which ignores IsFixedFont.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                AlertBox A = new AlertBox
                {
                    Message = message,
                    Title = title,
                    MessageBoxButton = messageBoxButton,
                    MessageBoxImage = messageBoxImage,
                    IsFixedFont = IsFixedFont

                };

                try
                {
                    CustomMessageBox CM = new CustomMessageBox();
                    // The dialog receives this same AlertBox instance. A.MessageBoxResult starts
                    // as No, and whatever the dialog stores in it before closing is what the
                    // caller gets; an exception also leaves it as No.
                    CM.M = A;
                    CM.ShowDialog();
                }
                catch (Exception N)
                {
                    A.MessageBoxResult = MessageBoxResult.No;
                    ExceptionMessage.ShowError(N, "Alert Box Error");
                }

                return A.MessageBoxResult;

            }
            else return MessageBox.Show(message, title, messageBoxButton, messageBoxImage);
        }
    }
}
