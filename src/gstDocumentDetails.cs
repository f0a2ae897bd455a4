/*
 * Holds a document's type, number and date as text for the invoice JSON.
 */
namespace Dorleno
{
    public class gstDocumentDetails
    {
        public string Typ { get; set; }
        public string No { get; set; }
        public string Dt { get; set; }
    }
}
