/*
 * XAML markup extension that resolves to a document's display name through GlobalFunctions. The
 * name is chosen from one of three keys: a type code string, a numeric document ID, or a
 * DocumentType value.
 */
using System;
using System.Windows.Markup;

namespace Dorleno 
{
    class DocNameExtension : MarkupExtension
    {
        // Fields
        //-----------------------
        private int id;
        private string dtype;
        private DocumentType documentType ;
// Properties
//-----------------------
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        //-----------
        public string Dtype
        {
            get { return dtype; }
            set { dtype = value; }
        }
        //-----------
        public DocumentType DocumentType
        {
            get { return documentType; }
            set { documentType = value; }
        }
//-----------------
         public DocNameExtension()
        {
            // Without arguments the extension resolves to the SuppliesOutwards name, because Dtype
            // is empty and ID is 0.
            ID = 0;
            Dtype = "";
            DocumentType = DocumentType.SuppliesOutwards;
        }
//----------------
        public DocNameExtension(int docid)
        {
            ID = docid;
        }
//--------------
        public DocNameExtension(string doctype)
        {
            Dtype = doctype;
        }
//----------
        public DocNameExtension(DocumentType document)
        {
            DocumentType = document;
        }
//-----------------
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Precedence is Dtype, then a positive ID, then DocumentType. An ID of 0 or less falls
            // through to DocumentType, which holds the enum default unless a constructor or the
            // property set it.
            if (!string.IsNullOrEmpty(Dtype))
            {
                return GlobalFunctions.GetDocumentName(Dtype);
            }
            if (ID > 0)
            {
                return GlobalFunctions.GetDocumentName(ID);
            }
            return GlobalFunctions.GetDocumentName(DocumentType);
        }
    }
}
