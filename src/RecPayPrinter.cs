/*
 * Paginates a fixed number of pages and hands the drawing of each page to RecPayFS.GetPage,
 * passing this paginator, the page number and a drawing context.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Dorleno.OtherReports;

namespace Dorleno
{
    public class RecPayPrinter(int Pages, Size pageSize, RecPayFS recpay) : DocumentPaginator
    {
        private Size pageSize = pageSize;
        private int pageCount = Pages;
        private RecPayFS RecPay = recpay;

        public override Size PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }
        public override int PageCount
        {
            get { return pageCount; }
        }
        public override bool IsPageCountValid
        {
            // The page count is given up front, so it is always reported as valid.
            get { return true; }
        }
        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }
        public override DocumentPage GetPage(int PageNumber)
        {
            var PageVisual = new DrawingVisual();
            // Disposing the context finishes the drawing before the visual is wrapped in a page.
            using (DrawingContext dc = PageVisual.RenderOpen())
            {
                RecPay.GetPage(this, PageNumber, dc);
            }
            // The bleed box and the content box both cover the whole page.
            return new DocumentPage(PageVisual, pageSize, new Rect(pageSize), new Rect(pageSize));
        }
    }
}
