/*
 * Bundles an ID, a document, the expected parent document class and a view-mode flag; ReturnID is
 * not set by the constructor and stays zero until assigned.
 */
namespace Dorleno
{
    public class GenBoxParams
    {
        public int ID, ReturnID;
        public Document Document;
        public DocumentClass ExpectedParentDocumentClass;
        public bool IsViewMode;

        public GenBoxParams(int id, Document document, DocumentClass documentClass, bool isViewMode)
        {
            ID = id;
            Document = document;
            ExpectedParentDocumentClass = documentClass;
            IsViewMode = isViewMode;
        }
    }
}
