/*
 * Shows a caller-supplied fixed document sequence in a document viewer once the window has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace Dorleno.Printing {
    // Interaction logic for PrintPreview.xaml
    public partial class PrintPreview {
        public FixedDocumentSequence Document;
        public PrintPreview() {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Document must be assigned before the window is shown, because it is read only here and
        /// never again.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            DocViewer.Document = Document;
        }

    }
}
