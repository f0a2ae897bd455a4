/*
 * Bundles an ID, a document, the expected parent document class and a view-mode flag; the
 * constructor leaves ReturnID at zero until it is assigned.
 */
namespace Dorleno
{
    public class FinBoxParams
    {
        public int ID, ReturnID;
        public Document Document;
        public DocumentClass ExpectedParentDocumentClass;
        public bool IsViewMode;

        public FinBoxParams(int id, Document document, DocumentClass documentClass, bool isViewMode)
        {
            ID = id;
            Document = document;
            ExpectedParentDocumentClass = documentClass;
            IsViewMode = isViewMode;
        }
    }
}
