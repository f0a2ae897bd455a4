/*
 * Shows the header of the document held in StickyBoard.DocGoodsExport and lets the user confirm or
 * cancel importing its goods. The caller reads IsCancelled and IsAmount after the window closes.
 * View opens the document itself, and Item_Select opens the SelectImportItems dialog modally.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Documents
{
    public partial class ImportDocGoods : Window
    {
        /// <summary>
        /// Starts true, so closing the window any way other than Import counts as a cancel.
        /// </summary>
        public bool IsCancelled = true;
        /// <summary>
        /// Copied from the Amount checkbox only when Import is clicked.
        /// </summary>
        public bool IsAmount = false;

        public ImportDocGoods()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // StickyBoard.DocGoodsExport must already be filled before this window loads.
            DocGoodsExport T = StickyBoard.DocGoodsExport;
            StringBuilder SB = new StringBuilder();
            SB.AppendLine("Document : " + Document.GetDocument(T.Document).Name);
            SB.AppendLine("Date : " + T.Date.ToLongDateString());
            SB.AppendLine("Number : " + T.Number);
            SB.AppendLine("Location : " + T.LocationName);
            Info.Text = SB.ToString();
            SubCaption.Text = "Items";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = true;
            Close();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            IsAmount = Amount.IsChecked.Value;
            IsCancelled = false;
            Close();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            DocGoodsExport T = StickyBoard.DocGoodsExport;
            try
            {
                int Trans = T.Trans;
                int Document = T.Document;
                // The view opens only when both the transaction and document ids are positive;
                // otherwise the click does nothing.
                if (Trans > 0 && Document > 0)
                {
                    DocumentView.ViewDocument(Dorleno.Document.GetDocument(Document), DocumentClass.Regular, Trans, this, true);
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }

        private void Item_Select(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dorleno.Documents.SelectImportItems S = new SelectImportItems();
                S.Owner = this;
                S.ShowDialog();
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, this.Title);
            }
        }
    }
}
