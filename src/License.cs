/*
 * Window that applies the shared window settings when built, opens a clicked Hyperlink's
 * NavigateUri through the shell with UseShellExecute, and closes from its exit handler.
 */
using System.Windows;
using System.Windows.Documents;
using System.Diagnostics;

namespace Dorleno {
    public partial class License : Window {
        public License() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }

        void Link_Click(object sender, RoutedEventArgs e) {
            Process.Start(new ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()) { UseShellExecute = true });
        }

        private void Exit_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
