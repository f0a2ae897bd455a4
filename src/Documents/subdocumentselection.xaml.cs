/*
 * Lets the user pick one subdocument of SourceDocument from the global Settings.SubDocuments list
 * and hands it back through ReturnSubDocument with Canceled cleared. With no matches it reports
 * this and closes still canceled; with exactly one match it chooses it at once.
 */
using System.Windows;
using Dorleno;

using System.Collections.Generic;

namespace Dorleno.Documents
{
    public partial class SubDocumentSelection : Window
    {
        /// <summary>
        /// Starts true, so closing by Cancel or by the window frame reports a cancel; only
        /// SelectSubDocument clears it.
        /// </summary>
        public bool Canceled = true;
        public Document SourceDocument;
        public SubDocument ReturnSubDocument;
        public List<SubDocument> SubDocuments;

        public SubDocumentSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ********************* Form Events **********************

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Caption.Text = "Document : " + SourceDocument.Name;

            SubDocuments = new List<SubDocument>();

            foreach (SubDocument SD in Settings.SubDocuments)
            {
                if (SD.Document == SourceDocument.ID)
                {
                    SubDocuments.Add(SD);
                }
            }

            SubDocumentList.ItemsSource = SubDocuments;

            if (SubDocuments.Count == 0)
            {
                Select.IsEnabled = false;
                MessageBox.Show("No Subdocuments !", "Transactions", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
            else
            {
                SubDocumentList.SelectedIndex = 0;
            }

            if (SubDocuments.Count == 1)
            {
                SelectSubDocument();
            }

            SubDocumentList.KeyDown += SubDocumentList_KeyDown;
            SubDocumentList.Focus();
        }

        private void SubDocumentList_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Enter)
            {
                // Marking the key handled keeps the list from acting on Enter; focus moves to
                // Select rather than choosing directly.
                e.Handled = true;
                Select.Focus();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            SelectSubDocument();
        }

        public void SelectSubDocument()
        {
            Canceled = false;
            // Returns the list's selection, which is the first item unless the user moved it.
            ReturnSubDocument = (SubDocument)SubDocumentList.SelectedItem;
            Close();
        }
    }
}
