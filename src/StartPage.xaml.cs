/*
 * Fills the start page's document selector and opens report windows from it. AddDocBoxes adds one
 * DocBox for each entry in Settings.Documents and gives each its document as data context, a
 * stroke colour and a two-way binding to the shared DocSelBits on Settings.Global. It then nudges
 * that value so the new boxes pick it up. The mouse handlers open modal report dialogs over the
 * full-mode window, and selecting a till stores and saves it.
 */
using Dorleno.OtherReports;
using Dorleno.QuickReports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for StartPage.xaml
    /// </summary>
    public partial class StartPage : UserControl
    {
        #region Constructors

        public StartPage()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void AddDocBoxes(FullMode fullMode)
        {
            SolidColorBrush[] Colors =
               [
              Brushes.Green,
              Brushes.Red,
              Brushes.DarkCyan,
              Brushes.DarkGreen,
              Brushes.Coral,
              Brushes.Olive,
              Brushes.OrangeRed,
              Brushes.Firebrick,
              Brushes.DarkOliveGreen,
              Brushes.ForestGreen,
              Brushes.DarkOrange,
              Brushes.LimeGreen,
              Brushes.DarkGoldenrod,
              Brushes.Navy,
              Brushes.Chocolate,
              Brushes.SaddleBrown
             ];

            for (int i = 0; i < Settings.Documents.Count; i++)
            {
                DocBox D = new()
                {
                    FullMode = fullMode,
                    DataContext = Settings.Documents[i]
                };

                // Colors has sixteen entries; from the seventeenth document on they repeat.
                D.DocIcon.Stroke = Colors[i % Colors.Length];
                D.SetBinding(DocBox.DocSelBitProperty, new Binding { Source = Settings.Global, Path = new PropertyPath("DocSelBits"), Mode = BindingMode.TwoWay });

                DocSelPanel.Children.Add(D);
            }

            // The current bits are saved, replaced by 1 and announced, then restored and announced
            // again. Each freshly bound box therefore sees a change and then settles on the
            // original selection.
            int bits = Settings.DocSelBits;
            Settings.DocSelBits = 1;
            Settings.Global.NotifyChange();
            Settings.DocSelBits = bits;
            Settings.Global.NotifyChange();
        }

        /// <summary>
        /// Both report handlers open their window modally with the full-mode window as owner, so
        /// the start page waits until the dialog closes.
        /// </summary>
        private void AI_Reports(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            new AIReport { Owner = Settings.FullModeWindow }.ShowDialog();
        }

        private void FIFO_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            new TurboFIFO { Owner = Settings.FullModeWindow }.ShowDialog();
        }

        #endregion

        /// <summary>
        /// Copies the chosen till's ID into Settings.Till and persists it straight away through
        /// Utility.SaveTill.
        /// </summary>
        private void Till_Selected(object sender, RoutedEventArgs e)
        {
            Settings.Till = Till.ID;
            Utility.SaveTill();
        }
    }
}
