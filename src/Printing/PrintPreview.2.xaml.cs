using System.Windows;

namespace Dorleno.Printing
{
    /// <summary>
    /// Interaction logic for PrintPreview.xaml
    /// </summary>
    public partial class PrintPreview : Window
    {
        public PrintPreview()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Set this before the window is shown; the viewer only reads it once, on Loaded, so later
        /// changes are not displayed.
        /// </summary>
        public System.Windows.Documents.FixedDocumentSequence Document;

        /// <summary>
        /// After the window is loaded, set the document in the DocumentViewer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //and set it to the viewer
            DocViewer.Document = Document;
        }
    }
}
