/*
 * Translates between document identities. A DocumentType enum maps to a fixed numeric ID, a type
 * code string maps to an ID by searching Settings.Documents, and an ID maps to the full name or
 * the short code from the same collection. The enum and string overloads of the name lookups
 * convert to an ID first and delegate to the int versions.
 */
namespace Dorleno
{
    public static class GlobalFunctions
    {
        //------------------------
        public static string GetDocumentName(DocumentType documentType)
        {
            return GetDocumentName(GlobalFunctions.GetDocumentID(documentType));
        }
        //------------------------
        public static string GetDocumentName(string dtype)
        {
            return GetDocumentName(GlobalFunctions.GetDocumentID(dtype));
        }
        //-------------------------
        public static string GetDocumentShortName(DocumentType documentType)
        {
            return GetDocumentShortName(GlobalFunctions.GetDocumentID(documentType));
        }
        //------------------------
        public static string GetDocumentShortName(string dtype)
        {
            return GetDocumentShortName(GlobalFunctions.GetDocumentID(dtype));
        }
        //-------------------
        public static string GetDocumentName(int ID)
        {
            string result = "";
            // The loop has no break, so if several documents share the ID the last one wins; no
            // match yields an empty string.
            foreach (Document doc in Settings.Documents)
            {
                if (doc.ID == ID)
                {
                    result = doc.Name;
                }
            }
            return result;
        }
        //-------------------
        public static string GetDocumentShortName(int ID)
        {
            // Returns DType, the short code, rather than Name, using the same last-match-wins
            // scan.
            string result = "";
            foreach (Document doc in Settings.Documents)
            {
                if (doc.ID == ID)
                {
                    result = doc.DType;
                }
            }
            return result;
        }
        //-------------
        public static int GetDocumentID(string dtype)
        {
            // Unknown codes fall back to ID 1, so an unmatched dtype resolves to the name of
            // document 1 rather than to an empty string.
            int result = 1;
            foreach (Document doc in Settings.Documents)
            {
                if (doc.DType == dtype)
                {
                    result = doc.ID;
                }
            }
            return result;
        }
        //--------------
        public static int GetDocumentID(DocumentType documentType)
        {
            int result = 1;
            // This is a fixed table from enum to ID, Receipt = 1 through Estimate = 17. Any value
            // not listed keeps the default 1, so GetDocumentShortName with such a value returns
            // the code of document 1.
            switch (documentType)
            {
                case DocumentType.Receipt: result = 1; break;
                case DocumentType.Payment: result = 2; break;
                case DocumentType.Journal: result = 3; break;
                case DocumentType.SuppliesInwards: result = 4; break;
                case DocumentType.DebitNoteInwards: result = 5; break;
                case DocumentType.CreditNoteInwards: result = 6; break;
                case DocumentType.SuppliesOutwards: result = 7; break;
                case DocumentType.DebitNoteOutwards: result = 8; break;
                case DocumentType.CreditNoteOutwards: result = 9; break;
                case DocumentType.InventoryInwards: result = 10; break;
                case DocumentType.InventoryOutwards: result = 11; break;
                case DocumentType.InventoryJournal: result = 12; break;
                case DocumentType.GoodsReceivedNote: result = 13; break;
                case DocumentType.DeliveryNote: result = 14; break;
                case DocumentType.PurchaseOrder: result = 15; break;
                case DocumentType.SalesOrder: result = 16; break;
                case DocumentType.Estimate: result = 17; break;
            }
            return result;
        }
    }
}
