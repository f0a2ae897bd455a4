/*
 * Shows the page or file named in FileName in its Web control, navigating once when the window
 * loads and disposing the control when the window closes.
 */
using System.ComponentModel;
using System.Windows;

namespace Dorleno.Communication
{
    // <summary>
    // Interaction logic for Browser.xaml
    // </summary>
    public partial class Browser : Window
    {
        public string FileName = "";

        public Browser()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Web.Navigate(FileName);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Web.Dispose();
        }
    }
}
