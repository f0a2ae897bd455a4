/*
 * Lists the subdocuments in Settings.SubDocuments whose Document matches SourceDocument's ID and
 * lets the user pick one. The choice is returned in ReturnSubDocument, with Canceled cleared. With
 * no matches the window shows a notice and closes while still canceled; with exactly one match it
 * picks that one without waiting for input.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.Documents
{
    public partial class SubDocumentSelection : Window
    {
        public Document SourceDocument;
        public SubDocument ReturnSubDocument;

        public List<SubDocument> SubDocuments;
        /// <summary>
        /// Stays true unless SelectSubDocument runs, so closing through Cancel or the window frame
        /// counts as canceled.
        /// </summary>
        public bool Canceled = true;

        public SubDocumentSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Caption.Text = "Document : " + SourceDocument.Name;
            
            SubDocuments = [];

            foreach (SubDocument SubDocument in Settings.SubDocuments)
            {
                if (SubDocument.Document == SourceDocument.ID)
                {
                    SubDocuments.Add(SubDocument);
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
                // Preselecting the first row is what lets the single-match case below read a
                // selected item when it calls SelectSubDocument.
                SubDocumentList.SelectedIndex = 0;
            }
            if (SubDocuments.Count == 1)
            {
                SelectSubDocument();
            }

            SubDocumentList.KeyDown += SubDocumentList_KeyDown;
            SubDocumentList.Focus();
        }

        private void SubDocumentList_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter only moves focus to the Select button; it does not choose the highlighted item
            // by itself.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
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
            ReturnSubDocument = (SubDocument)SubDocumentList.SelectedItem;

            Close();
        }

    }
}
