/*
 * Shows a message window whose title, text, icon and buttons come from the AlertBox held in M, and
 * writes the user's choice back into M. M must be assigned before the window loads, because
 * Window_Loaded reads every display value from it. Each button click stores its own
 * MessageBoxResult in M and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Carries both the request (title, message, image, button set) and the answer; it is read
        /// on load and written on each button click.
        /// </summary>
        public AlertBox M;
    
        public CustomMessageBox()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Throws if M was not set before the window was shown.
            Title.Text = M.Title;
            Message.Text = M.Message;

            switch (M.MessageBoxImage)
            {
                case MessageBoxImage.Warning:
                case MessageBoxImage.Asterisk:
                    Icon.IconType = IconType.Exclamation;
                    break;
                case MessageBoxImage.Stop:
                    Icon.IconType = IconType.Stop;
                    break;
            }

            // Runs after the first switch, so for the images it lists, its icon replaces any icon
            // set above.
            switch (M.MessageBoxImage)
            {
                case MessageBoxImage.Warning:
                    Icon.IconType = IconType.Caution;
                    break;
                case MessageBoxImage.Information:
                    Icon.IconType = IconType.Information;
                    break;
                case MessageBoxImage.Error:
                    Icon.IconType = IconType.Error;
                    break;
                case MessageBoxImage.Question:
                    Icon.IconType = IconType.Question;
                    break;
            }

            // Each check only makes buttons visible and none hides any, so the visible set is
            // whichever buttons the markup shows plus the ones for the requested MessageBoxButton.
            if (M.MessageBoxButton == MessageBoxButton.YesNo)
            {
                NoButton.Visibility = Visibility.Visible;
                YesButton.Visibility = Visibility.Visible;
            }

            if (M.MessageBoxButton == MessageBoxButton.OKCancel)
            {
                CancelButton.Visibility = Visibility.Visible;
                OKButton.Visibility = Visibility.Visible;
            }

            if (M.MessageBoxButton == MessageBoxButton.YesNoCancel)
            {
                CancelButton.Visibility = Visibility.Visible;
                NoButton.Visibility = Visibility.Visible;
                YesButton.Visibility = Visibility.Visible;
            }

            if (M.MessageBoxButton == MessageBoxButton.OK)
            {
                OKButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// If the window is closed without a button, none of these handlers runs and
        /// M.MessageBoxResult keeps the value it already had.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            M.MessageBoxResult = MessageBoxResult.Cancel;
            Close();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            M.MessageBoxResult = MessageBoxResult.OK;
            Close();
        }
        private void No_Click(object sender, RoutedEventArgs e)
        {
            M.MessageBoxResult = MessageBoxResult.No;
            Close();
        }
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            M.MessageBoxResult = MessageBoxResult.Yes;
            Close();
        }       
    }
}
