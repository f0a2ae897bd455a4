/*
 * Carries the output of RFIDDecoder.GetEPC: the hex EPC, the GTIN pieces it was split into, each
 * field's bit string, and whether encoding succeeded. When IsValid is false, the fields set before
 * the failing step keep their values and the rest stay empty.
 */
using System.Text;

namespace Dorleno
{
    public class EPCResult
    {
        public string EPC { get; set; } = "";
        public bool IsValid { get; set; }

        public string Indicator { get; set; } = "";
        public string CompanyPrefix { get; set; } = "";
        public string ItemReference { get; set; } = "";

        public string CompanyPrefixBits { get; set; } = "";
        public string ItemReferenceBits { get; set; } = "";
        public string SerialNumberBits { get; set; } = "";
        public string EPCBits { get; set; } = "";
        /// <summary>
        /// Returns one line per field, with the value first and its label after it, for display.
        /// </summary>
        public string RFIDValues()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(EPC + " : EPC");
            sb.AppendLine(Indicator + " : Indicator");
            sb.AppendLine(CompanyPrefix + " : Company Prefix Digits");
            sb.AppendLine(ItemReference + " : Item Reference Digits (without Indicator)");
            sb.AppendLine(CompanyPrefixBits + " : Company Prefix Bits");
            sb.AppendLine(ItemReferenceBits + " : Item Reference Bits");
            sb.AppendLine(SerialNumberBits + " : Serial Number Bits");
            sb.AppendLine(EPCBits + " : EPC Bits");
            return sb.ToString();
        }

    }
}
