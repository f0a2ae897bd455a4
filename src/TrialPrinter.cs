/*
 * Adapts a TrialQBalance window to WPF's DocumentPaginator, with the page count and size fixed
 * when the object is built. Each GetPage call renders into a new DrawingVisual by passing this
 * paginator, the requested page number and the open drawing context to the trial balance's own
 * GetPage. The visual is then returned as a page whose bleed and content boxes equal the page
 * size.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Dorleno
{
    public class TrialPrinter : DocumentPaginator
    {
        private Size pageSize;
        private int pageCount;
        private QuickReports.TrialQBalance TrialBalance;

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

        public TrialPrinter(int Pages, Size pageSize, QuickReports.TrialQBalance trialQBalance)
        {
            pageCount = Pages;
            PageSize = pageSize;
            TrialBalance = trialQBalance;
        }

        public override bool IsPageCountValid
        {
            // Always reports the count as final, so print callers use the constructor's page count
            // without waiting for pagination.
            get { return true; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        public override DocumentPage GetPage(int PageNumber)
        {
            DrawingVisual v = new DrawingVisual();
            // Disposing the context closes it, which commits the drawing to the visual before the
            // page is built from it.
            using (DrawingContext dc = v.RenderOpen())
            {
                TrialBalance.GetPage(this, PageNumber, dc);
            }

            return new DocumentPage(v, pageSize, new Rect(pageSize), new Rect(pageSize));

        }

    }
}
