/*
 * Holds the fields decoded from one tag, both as digit strings and as bit strings, and turns them
 * into a labelled text report. The defaults describe an invalid, empty result with partition 5 and
 * OwnProduct set to "N".
 */
using System.Text;

namespace Dorleno
{
    public class RFIDResult
    {
        public bool IsValid { get; set; }
        public string EPC { get; set; } = "";
        /// <summary>
        /// Defaults to 5, the same layout as the RFIDParameters field defaults, so a result that is
        /// never given a partition still names a value that class accepts.
        /// </summary>
        public double Partition { get; set; } = 5;
        public string GTIN14 { get; set; } = "";
        public string GTIN12 { get; set; } = "";
        public string Indicator { get; set; } = "";
        public string CompanyPrefix { get; set; } = "";
        public string ItemReference { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public double Goods { get; set; }
        public double SNO { get; set; }
        public double Batch { get; set; }
        public double BSNO { get; set; }
        public double Header { get; set; }
        public double Filter { get; set; }
        public string OwnProduct { get; set; } = "N";
        public string EPCBits { get; set; } = "";
        public string CompanyPrefixBits { get; set; } = "";
        public string ItemReferenceBits { get; set; } = "";
        public string SerialNumberBits { get; set; } = "";
        /// <summary>
        /// Builds one line per field in the form "value : label", each ending in
        /// Environment.NewLine. Numeric fields are formatted with the current culture, and an empty
        /// string gives a line that starts with " : ". IsValid and SerialNumberBits are not part of
        /// the report.
        /// </summary>
        public string RFIDValues()
        {
            var sb = new StringBuilder();
            {

                sb.AppendLine(EPC + " : EPC");
                sb.AppendLine(EPCBits + " : EPC Bits");
                sb.AppendLine(Header + " : Header");
                sb.AppendLine(Filter + " : Filter");
                sb.AppendLine(Partition + " : Partition");
                sb.AppendLine(Indicator + " : Indicator");
                sb.AppendLine(CompanyPrefixBits + " : Company Prefix Bits");
                sb.AppendLine(ItemReferenceBits + " : Item Reference Bits");
                sb.AppendLine(CompanyPrefix + " : Company Prefix Digits");
                // The indicator digit is held separately in Indicator and printed above, so this
                // line shows the item reference digits alone.
                sb.AppendLine(ItemReference + " : Item Reference Digits (without Indicator)");
                sb.AppendLine(SerialNumber + " : Serial Number");
                sb.AppendLine(OwnProduct + " : Own Product");
                sb.AppendLine(GTIN14 + " : GTIN-14");
                sb.AppendLine(GTIN12 + " : GTIN-12");
                sb.AppendLine(Goods + " : Goods");
                sb.AppendLine(SNO + " : SNO");
                sb.AppendLine(Batch + " : Batch");
                sb.AppendLine(BSNO + " : Batch Serial Number");
            }
            return sb.ToString();}
        public void GetBatch() 
        {
        }
    }
}
