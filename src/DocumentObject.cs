/*
 * Pairs a UserControl with a DocumentObjectType value and holds no logic.
 */
using System.Windows.Controls;

namespace Dorleno
{
    public class DocumentObject
    {
        public DocumentObjectType DocumentObjectType;
        public UserControl Document;
        public DocumentObject() { }
    }
}
