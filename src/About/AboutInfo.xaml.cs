/*
 * Runs the about window. The constructor applies the shared window settings. On load, the mode
 * label changes to spaced extra-light text when the lead mode is Lite, and the global channel text
 * is appended to the link. Clicking the link opens its target URI through the shell. In debug mode
 * only, clicking the build area shows the logo dialog modally and runs the help hashing routine
 * after that dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Dorleno.About
{
    /// <summary>
    /// Interaction logic for AboutInfo.xaml
    /// </summary>
    public partial class AboutInfo : Window
    {
        public AboutInfo()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            if (Settings.Mode == LeadMode.Lite)
            {
                ModeBox.Text = "L  i  t  e";
                ModeBox.FontWeight = FontWeights.ExtraLight;
            }
            ComLink.Inlines.Add(Settings.Global.Channel);
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Build_Help(object sender, MouseButtonEventArgs e)
        {
            if (Settings.IsDebug)
            {
                Logo L = new Logo();
                L.Owner = this;
                L.ShowDialog();
                HelpWriter.HashHelp();
            }
        }

        private void ComLink_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()) { UseShellExecute = true });
        }
    }
}
