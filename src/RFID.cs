/*
 * Describes one decoded RFID tag read and the SGTIN partition table used to split its bits.
 * RFIDResult holds the raw bit strings alongside the decoded digits, GTIN forms and linked goods,
 * serial and batch numbers, and RFIDValues renders them as text. RFIDParameters turns a partition
 * number into the bit width and digit length of the company prefix and item reference.
 */
namespace Dorleno
{
 /// <summary>
 /// Strings start empty rather than null; Partition defaults to 5 and OwnProduct to "N".
 /// </summary>
 public class RFIDResult
 {
  public bool IsValid { get; set; }
  public double Goods { get; set; }
  public double SNO { get; set; }
  public double Batch { get; set; }
  public double BSNO { get; set; }
  public double Header { get; set; }
  public double Filter { get; set; }
  public string EPC { get; set; } = "";
  public double Partition { get; set; } = 5;
  public string GTIN14 { get; set; } = "";
  public string GTIN12 { get; set; } = "";
  public string OwnProduct { get; set; } = "N";
  public string Indicator { get; set; } = "";
  public string CompanyPrefix { get; set; } = "";
  public string ItemReference { get; set; } = "";
  public string SerialNumber { get; set; } = "";
  public string EPCBits { get; set; } = "";
  public string CompanyPrefixBits { get; set; } = "";
  public string ItemReferenceBits { get; set; } = "";
  public string SerialNumberBits { get; set; } = "";
  /// <summary>
  /// Emits one line per field as value then label, e.g. "5 : Partition"; double fields use
  /// ToString() and so follow the current culture's number format.
  /// </summary>
  public string RFIDValues()
  {
   System.Text.StringBuilder builder = new System.Text.StringBuilder();
   builder.AppendLine(this.EPC + " : EPC");
   builder.AppendLine(this.EPCBits + " : EPC Bits");
   builder.AppendLine(this.Header.ToString() + " : Header");
   builder.AppendLine(this.Filter.ToString() + " : Filter");
   builder.AppendLine(this.Partition.ToString() + " : Partition");
   builder.AppendLine(this.Indicator + " : Indicator");
   builder.AppendLine(this.CompanyPrefixBits + " : Company Prefix Bits");
   builder.AppendLine(this.ItemReferenceBits + " : Item Reference Bits");
   builder.AppendLine(this.CompanyPrefix + " : Company Prefix Digits");
   builder.AppendLine(this.ItemReference + " : Item Reference Digits (without Indicator)");
   builder.AppendLine(this.SerialNumber + " : Serial Number");
   builder.AppendLine(this.OwnProduct + " : Own Product");
   builder.AppendLine(this.GTIN14 + " : GTIN-14");
   builder.AppendLine(this.GTIN12 + " : GTIN-12");
   builder.AppendLine(this.Goods.ToString() + " : Goods");
   builder.AppendLine(this.SNO.ToString() + " : SNO");
   builder.AppendLine(this.Batch.ToString() + " : Batch");
   builder.AppendLine(this.BSNO.ToString() + " : Batch Serial Number");
   return builder.ToString();
  }
  public void GetBatch()
  {
  }
 }

 public class RFIDParameters
 {
  /// <summary>
  /// Initial values equal the partition 5 row, and the constructor overwrites all four for every
  /// accepted partition.
  /// </summary>
  public int CompanyPrefixBits = 24;
  public int CompanyPrefixLength = 7;
  public int ItemReferenceBits = 20;
  public int ItemReferenceLength = 6;
  /// <summary>
  /// Across every case the two bit widths add to 44 and the two digit lengths add to 13, so a lower
  /// partition shifts bits and digits from item reference to company prefix; partition 3, for
  /// instance, gives a 30-bit, 9-digit prefix and a 14-bit, 4-digit item reference.
  /// </summary>
  public RFIDParameters(double Partition)
  {
   switch (Partition)
   {
    case 0:
     this.CompanyPrefixBits = 40;
     this.ItemReferenceBits = 4;
     this.CompanyPrefixLength = 12;
     this.ItemReferenceLength = 1;
     break;
    case 1:
     this.CompanyPrefixBits = 37;
     this.ItemReferenceBits = 7;
     this.CompanyPrefixLength = 11;
     this.ItemReferenceLength = 2;
     break;
    case 2:
     this.CompanyPrefixBits = 34;
     this.ItemReferenceBits = 10;
     this.CompanyPrefixLength = 10;
     this.ItemReferenceLength = 3;
     break;
    case 3:
     this.CompanyPrefixBits = 30;
     this.ItemReferenceBits = 14;
     this.CompanyPrefixLength = 9;
     this.ItemReferenceLength = 4;
     break;
    case 4:
     this.CompanyPrefixBits = 27;
     this.ItemReferenceBits = 17;
     this.CompanyPrefixLength = 8;
     this.ItemReferenceLength = 5;
     break;
    case 5:
     this.CompanyPrefixBits = 24;
     this.ItemReferenceBits = 20;
     this.CompanyPrefixLength = 7;
     this.ItemReferenceLength = 6;
     break;
    case 6:
     this.CompanyPrefixBits = 20;
     this.ItemReferenceBits = 24;
     this.CompanyPrefixLength = 6;
     this.ItemReferenceLength = 7;
     break;
    // The switch is on a double, so only the exact whole values 0 to 6 match; 7, -1 or 2.5 land
    // here and throw.
    default:
     throw new System.Exception("Unknown SGTIN partition !");
   }
  }
 }
}
