/*
 * Lets the user pick which document type to derive from a source document. The caller sets
 * SourceDocument, shows the window and, after it closes, reads Canceled and ReturnDocument. On
 * load, the source's DeriveTo IDs become the list of choices. When there are none, the window
 * tells the user and closes itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Data.SqlClient;
using Dorleno.Documents;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for Derivation.xaml
    /// </summary>
    public partial class Derivation : Window
    {
        /// <summary>
        /// Starts true, so closing by Cancel or by the window frame reports a cancel. Only Select
        /// clears it.
        /// </summary>
        public bool Canceled = true;
        public Document SourceDocument;
        public Document ReturnDocument;
        public List<Document> Documents;

        public Derivation()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SourceDocumentList.ItemsSource = new List<Document>() { SourceDocument };
            Documents = new List<Document>();
            // A null DeriveTo is treated like an empty one, which leads to the "cannot derive"
            // path below.
            if (SourceDocument.DeriveTo != null)
            {
                foreach (string ID in SourceDocument.DeriveTo)
                {
                    Documents.Add(Document.GetDocument(ID));
                }
            }

            DocumentList.ItemsSource = Documents;
            if (Documents.Count == 0)
            {
                Select.IsEnabled = false;
                MessageBox.Show("Can not derive from\n" + SourceDocument.Name + " !", "Derive",
                                 MessageBoxButton.OK, MessageBoxImage.Information);
                // Close does not stop this handler, so the Focus call below still runs.
                this.Close();
            }

            DocumentList.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Canceled = false;
            // This is null if nothing is selected, even though Canceled is already false.
            ReturnDocument = (Document)DocumentList.SelectedItem;
            this.Close();
        }
    }
}
