/*
 * Adapts a LedgerQPrint window to WPF's DocumentPaginator so a print pipeline can ask for pages
 * one at a time. The page count and size are fixed when the object is built. Each GetPage call
 * opens a new DrawingVisual and passes this paginator, the requested page number and the visual's
 * drawing context to the ledger's own GetPage, which does all the drawing.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Dorleno
{
    public class LedgerPrinter : DocumentPaginator
    {
        private Size pageSize;
        private int pageCount;
        private QuickReports.LedgerQPrint Ledger;

        public override Size PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                pageSize = value;
            }
        }

        public override int PageCount
        {
            get
            {
                return pageCount;
            }
        }

        public LedgerPrinter(int Pages, Size pageSize, QuickReports.LedgerQPrint ledger)
        {
            pageCount = Pages;
            PageSize = pageSize;
            Ledger = ledger;
        }

        public override bool IsPageCountValid
        {
            // Always reports the count as final, so callers take the constructor's page count as
            // is and never wait for more pages.
            get { return true; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        public override DocumentPage GetPage(int PageNumber)
        {

            DrawingVisual v = new DrawingVisual();
            // The using block closes the context before the visual is wrapped in a page, because a
            // DrawingVisual's content is only committed when its context is closed.
            using (DrawingContext dc = v.RenderOpen())
            {
                Ledger.GetPage(this, PageNumber, dc);
            }

            // The one page size serves as the page size and as both the bleed box and the content
            // box, so no bleed area is left around the content.
            return new DocumentPage(v, pageSize, new Rect(pageSize), new Rect(pageSize));

        }

    }

}
