/*
 * Shows the documents related to the document ID as a tree loaded asynchronously when the window
 * opens, and lets the user open a selected node's document or the status window for the same ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorleno.QuickReports;

namespace Dorleno.Documents
{
    public partial class DocumentTree : Window
    {
        #region Private Data Members
        /// <summary>
        /// Document whose tree is shown; the caller sets it before the window loads, and
        /// Status_Click passes the same value on.
        /// </summary>
        public int ID;
        #endregion

        #region Constructor
        public DocumentTree()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        #endregion

        #region Window Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetTree();
        }
        #endregion

        #region Button Events
        public async void GetTree()
        {
            var list = await DocumentTreeObject.GetDocumentTree(ID);

            // An empty result leaves the tree's existing ItemsSource untouched.
            if (list.Count > 0)
            {
                DocTree.ItemsSource = list;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void View_Document(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selection; otherwise the node's DocumentID loads the document
            // and the node's own ID is passed along, with this window as owner.
            if (DocTree.SelectedItem != null)
            {
                DocumentTreeObject Obj = (DocumentTreeObject)DocTree.SelectedItem;

                DocumentView.ViewDocument( Document.GetDocument(Obj.DocumentID), DocumentClass.Regular, Obj.ID, this, true);
            }
        }
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            new DStatus() { ID = ID, Owner = this }.ShowDialog();
        }
        #endregion
    }
}
