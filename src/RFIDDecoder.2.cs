/*
 * Converts between SGTIN-style EPC hex codes and GTIN-14 digit strings. GetGTIN expands the hex
 * EPC into a 96-bit string, reads the header, filter and partition fields, and splits the
 * remaining bits into company prefix, item reference and serial using sizes that RFIDParameters
 * gives for the partition. It then rebuilds the GTIN-14 with its check digit. GetEPC reverses the
 * process: it packs header, filter, partition, prefix, item reference and serial bits, then
 * converts them back to hex. The public static fields act as shared defaults. Failures are
 * reported through the result's IsValid flag or an empty string rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dorleno
{
    public static class RFIDDecoder
    {
        /// <summary>
        /// Default filter used by GetEPC when its filter argument is negative. It is written as a
        /// 3-bit field, so only values 0 to 7 keep that field at 3 bits.
        /// </summary>
        public static double Filter = 1;
        /// <summary>
        /// Default partition used by GetEPC and BuildGTIN14 when their argument is negative.
        /// RFIDParameters turns it into the widths and digit counts of the prefix and item
        /// reference fields.
        /// </summary>
        public static double Partition = 5;
        /// <summary>
        /// Number of low-order serial bits that carry a batch number. Setting it to 0 turns off
        /// batch packing in GetSerialNumber and batch splitting in GetGTIN.
        /// </summary>
        public static int BatchBits = 12;
        /// <summary>
        /// Indicator digit that BuildGTIN14 puts in front when none is passed.
        /// </summary>
        public static string Indicator = "0";
        /// <summary>
        /// Own company prefix. GetGTIN marks a decoded code as an own product when the prefixes
        /// match after zero padding, and BuildGTIN14 and BuildGTIN12 fail while this is empty.
        /// </summary>
        public static string CompanyPrefix = "";
        /// <summary>
        /// Header bits placed at the front of every generated EPC. GetGTIN accepts only a decoded
        /// header value of 48, which is the value of these 8 bits.
        /// </summary>
        public static string HeaderBits = "00110000";
        /// <summary>
        /// HexDigits and BinaryDigits are parallel lists: the same index links a hex digit to its
        /// 4-bit pattern. Conversions find the index with IndexOf on one list and read the other
        /// list at that index.
        /// </summary>
        private static List<string> HexDigits = new List<string>() { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
        private static List<string> BinaryDigits = new List<string>() { "0000", "0001", "0010", "0011", "0100", "0101", "0110", "0111", "1000", "1001", "1010", "1011", "1100", "1101", "1110", "1111" };
        /// <summary>
        /// Values[i] holds 2 to the power i, filled by the static constructor. GetValue reads this
        /// list by bit position, so it can only read strings of at most 40 digits.
        /// </summary>
        public static List<double> Values = new List<double>();
        static RFIDDecoder()
        {
           // create a list of binary values matching the digits...
            for (int i = 0; i < 40; i++) // maximum 40 digits in Serial Bits...
                Values.Add(Math.Pow(2, i));
        }

        /// <summary>
        /// Replaces each hex character with its 4 bits; for example "3A" becomes "00111010". Only
        /// uppercase hex digits are found. Any other character gives IndexOf -1 and an indexing
        /// exception, which GetGTIN catches.
        /// </summary>
        private static string HexToBinary(string rfid)
        {
            string result = "";
            for (int i =0; i < rfid.Length; i++)
                result += BinaryDigits[HexDigits.IndexOf(rfid.Substring(i, 1))];
            return result;
        }

        /// <summary>
        /// Takes four bits at a time from the front; "00111010" gives "3" and then "A". The break
        /// stops the loop once the last full group is used, and a trailing group shorter than 4
        /// bits is dropped.
        /// </summary>
        private static string BinaryToHex(string bstring)
        {
            string result = "";
            string digit = "";
            while (bstring.Length >= 4)
            {
                digit = bstring.Substring(0, 4);
                result += HexDigits[BinaryDigits.IndexOf(digit)];
                if (bstring.Length <= 4) break;
                bstring = bstring.Substring(4);
            }
            return result;
        }

        /// <summary>
        /// Builds the digits from the least significant end by taking value mod 2 and then halving.
        /// For 6: remainder 0 leaves 3, remainder 1 leaves 1, remainder 1 leaves 0, giving "110".
        /// Zero returns an empty string, so callers depend on PadLeft to supply the zeros.
        /// </summary>
        public static string DoubleToBinary(double value)
        {
            string result = "";
            while (value > 0)
            {
                result = ((value % 2 == 0) ? "0" : "1") + result;
                value = (value - value % 2) / 2;
            }
            return result;
        }

        /// <summary>
        /// The last character is bit 0: the character at position i is weighted Values[length - i -
        /// 1]. "101" gives 4 + 1 = 5. Any character other than '1' counts as zero.
        /// </summary>
        public static double GetValue(string digits)
        {
            double sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                if (digits.Substring(i, 1) == "1")
                    sum += RFIDDecoder.Values[digits.Length - i - 1];
            }
            return sum;
        }

        /// <summary>
        /// Weights the digits 3, 1, 3, ... starting from the rightmost, then counts up to the next
        /// multiple of ten. For "12": 2*3 + 1*1 = 7, so the check digit is 3. The result is always
        /// 0 to 9. A non-digit character makes int.Parse throw.
        /// </summary>
        private static int GetCheckDigit(string digits)
        {
            int sum = 0;
            int value = 3;
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                sum += int.Parse(digits.Substring(i, 1)) * value;
                value = (value == 3) ? 1 : 3;
            }
            int check = 0;
            while (sum % 10 != 0)
            {
                ++check;
                ++sum;
            }
            return check;
        }

        /// <summary>
        /// The bit layout is header (8 bits at 0), filter (3 bits at 8) and partition (3 bits at
        /// 11), followed by prefix and item reference fields of the partition's widths; the serial
        /// takes whatever bits remain. Any failure leaves IsValid false with the fields filled up
        /// to the failing step. Failures include a length other than 96 bits, a header other than
        /// 48, non-hex input and bit ranges past the end.
        /// </summary>
        public static RFIDResult GetGTIN(string digits)
        {
            RFIDResult result = new RFIDResult();
            try
            {
                // EPC keeps the input exactly as given; only the bit conversion uses the trimmed
                // uppercase form.
                result.EPC = digits;
                result.EPCBits = HexToBinary(digits.Trim().ToUpper());
                if (result.EPCBits.Length != 96)
                    throw new Exception("Unknown SGTIN !");
                result.Header = GetValue(result.EPCBits.Substring(0, 8));
                if (result.Header != 48)
                    throw new Exception("Invalid Header !");
                result.Filter = GetValue(result.EPCBits.Substring(8, 3));
                result.Partition = GetValue(result.EPCBits.Substring(11, 3));
                RFIDParameters parameter = new RFIDParameters(result.Partition);
                result.CompanyPrefixBits = result.EPCBits.Substring(14, parameter.CompanyPrefixBits);
                result.ItemReferenceBits = result.EPCBits.Substring(14 + parameter.CompanyPrefixBits, parameter.ItemReferenceBits);
                result.SerialNumberBits = result.EPCBits.Substring(14 + parameter.CompanyPrefixBits + parameter.ItemReferenceBits);

                double cp = GetValue(result.CompanyPrefixBits);
                double ir = GetValue(result.ItemReferenceBits);
                double sn = GetValue(result.SerialNumberBits);
                // Padding restores the leading zeros lost in the numeric conversion, so the prefix
                // has the digit count set by the partition.
                result.CompanyPrefix = cp.ToString().PadLeft(parameter.CompanyPrefixLength, '0');
                if (result.CompanyPrefix == RFIDDecoder.CompanyPrefix.PadLeft(parameter.CompanyPrefixLength, '0'))
                    result.OwnProduct = "Y";
                result.ItemReference = ir.ToString().PadLeft(parameter.ItemReferenceLength, '0');
                // The first digit of the padded item reference is the GTIN indicator. The rest is
                // the item reference proper, and it is also parsed into Goods.
                result.Indicator = result.ItemReference.Substring(0, 1);
                result.ItemReference = result.ItemReference.Substring(1);
                result.Goods = double.Parse(result.ItemReference);
                result.SNO = sn;
                result.SerialNumber = sn.ToString();
                // Exactly one check digit is appended. The length test below therefore passes only
                // when indicator, prefix and item reference total 13 digits.
                result.GTIN14 = result.Indicator + result.CompanyPrefix + result.ItemReference;
                int check = GetCheckDigit(result.GTIN14);
                result.GTIN14 += check.ToString();
                if (result.GTIN14.Length != 14) // not GTIN-14...
                    throw new Exception("Could not read SGTIN !");
                // GTIN12 is built only for own products. It stays empty when the prefix and item
                // reference do not fit in 12 digits.
                result.GTIN12 = result.OwnProduct == "Y" ? BuildGTIN12(int.Parse(result.ItemReference)) : "";
                // The low BatchBits bits are the batch and the higher bits are the serial within
                // that batch (BSNO), while SNO keeps the value of the whole field. With BatchBits
                // 12, serial 5 and batch 3 read back as 5*4096 + 3.
                if (BatchBits > 0 && result.SerialNumberBits.Length > BatchBits)
                {
                    result.Batch = GetValue(result.SerialNumberBits.Substring(result.SerialNumberBits.Length - BatchBits));
                    result.BSNO = GetValue(result.SerialNumberBits.Substring(0, result.SerialNumberBits.Length - BatchBits));
                }
                result.IsValid = true;
            }
            catch (Exception ex)
            {
                result.IsValid = false;
            }
            return result;
        }

        /// <summary>
        /// A negative Filter or Partition means the static default is used. The GTIN is split by
        /// position: the first digit is the indicator, the next CompanyPrefixLength digits are the
        /// prefix, and the next ItemReferenceLength - 1 digits are the item reference. The last
        /// (check) digit of the GTIN is not read.
        /// </summary>
        public static EPCResult GetEPC(string GTIN, int SerialNumber, int Batch = 0, double Filter = -1, double Partition = -1)
        {
            EPCResult result = new EPCResult();
            try
            {
                GTIN = GTIN.Trim();
                if (GTIN.Length != 14)
                    throw new Exception("Given SGTIN is not in GTIN-14 format !");
                Filter = (Filter < 0) ? RFIDDecoder.Filter : Filter;
                Partition = (Partition < 0) ? RFIDDecoder.Partition : Partition;
                if (Filter < 0 || Partition < 0)
                    throw new Exception("Invalid Filter or Partition !");
                RFIDParameters parameter = new RFIDParameters(Partition);
                result.Indicator = GTIN.Substring(0, 1);
                result.CompanyPrefix = GTIN.Substring(1, parameter.CompanyPrefixLength);
                result.ItemReference = GTIN.Substring(parameter.CompanyPrefixLength + 1, parameter.ItemReferenceLength - 1);
                result.CompanyPrefixBits = DoubleToBinary(double.Parse(result.CompanyPrefix)).PadLeft(parameter.CompanyPrefixBits, '0');
                // The indicator goes back in front of the item reference digits so it is encoded
                // as their leading digit, matching the way GetGTIN splits it off.
                result.ItemReferenceBits = DoubleToBinary(double.Parse(result.Indicator + result.ItemReference)).PadLeft(parameter.ItemReferenceBits, '0');
                result.SerialNumberBits = GetSerialNumber(SerialNumber, Batch);
                // Filter and partition are 3-bit fields after the 8 header bits. A zero value
                // becomes "000" through the padding, because DoubleToBinary(0) is empty.
                result.EPCBits = HeaderBits + DoubleToBinary(Filter).PadLeft(3, '0') + DoubleToBinary(Partition).PadLeft(3, '0');
                result.EPCBits += result.CompanyPrefixBits + result.ItemReferenceBits + result.SerialNumberBits;
                // Any trailing bits that do not form a full hex digit are dropped, so fields
                // totalling 96 bits give 24 hex digits.
                result.EPC = BinaryToHex(result.EPCBits);
                result.IsValid = true;
            }
            catch (Exception ex)
            {
                result.IsValid = false;
            }
            return result;
        }

        /// <summary>
        /// Returns a 38-bit serial field. When a batch is given, the serial bits come first and are
        /// followed by the batch padded to BatchBits, so the batch sits in the low bits that
        /// GetGTIN reads back. With BatchBits 12, serial 1 and batch 2, the field is "1" +
        /// "000000000010" padded to 38. PadLeft only adds digits, so larger values give a longer
        /// field.
        /// </summary>
        public static string GetSerialNumber(int SerialNumber, int Batch)
        {
            string result = "";
            if (Batch == 0 || BatchBits == 0)
                result = DoubleToBinary(SerialNumber).PadLeft(38, '0');
            else
            {
                result = DoubleToBinary(Batch).PadLeft(BatchBits, '0');
                result = (DoubleToBinary(SerialNumber) + result).PadLeft(38, '0');
            }
            return result;
        }

        /// <summary>
        /// Returns "" on any failure. The code is the indicator, then the own prefix padded to the
        /// partition's prefix length, then Goods padded to ItemReferenceLength - 1 digits, plus the
        /// check digit. The total length is not checked.
        /// </summary>
        public static string BuildGTIN14(int Goods, string Indicator = "", double Partition = -1)
        {
            string result = "";
            try
            {
                Indicator = (String.IsNullOrEmpty(Indicator)) ? RFIDDecoder.Indicator : Indicator;
                Partition = (Partition < 0) ? RFIDDecoder.Partition : Partition;
                if (String.IsNullOrEmpty(RFIDDecoder.CompanyPrefix) || String.IsNullOrEmpty(Indicator) || Partition < 0)
                    throw new Exception("Invalid Company Prefix or Indicator or Partition !");
                RFIDParameters parameter = new RFIDParameters(Partition);
                result = Indicator + CompanyPrefix.PadLeft(parameter.CompanyPrefixLength, '0') + Goods.ToString().PadLeft(parameter.ItemReferenceLength - 1, '0');
                result += GetCheckDigit(result).ToString();
            }
            catch (Exception ex)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Pads Goods so that prefix plus goods makes exactly 11 digits, then appends the check
        /// digit. With prefix "12345" and goods 7 this gives "12345000007" plus its check digit.
        /// Returns "" when the prefix is empty or the combined digits exceed 11.
        /// </summary>
        public static string BuildGTIN12(int Goods)
        {
            string result = "";
            try
            {
                if (String.IsNullOrEmpty(CompanyPrefix))
                    throw new Exception("Invalid Company Prefix !");
                string digits = Goods.ToString();
                if ((CompanyPrefix + digits).Length <= 11)
                {
                    digits = digits.PadLeft(11 - CompanyPrefix.Length, '0');
                    result = CompanyPrefix + digits;
                    int check = GetCheckDigit(result);
                    result += check.ToString();
                }
                else
                    throw new Exception("Code exceeds the 12 digit limit !");
            }
            catch (Exception ex)
            {
                result = "";
            }
            return result;
        }
    }

    /// <summary>
    /// Output of GetEPC. Every string defaults to empty, so RFIDValues also works on a failed
    /// result.
    /// </summary>
    public class EPCResult
    {
        public bool IsValid { get; set; }
        /// <summary>
        /// One line per field, value first and label after. Fields that were never set print as
        /// empty values.
        /// </summary>
        public string RFIDValues()
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine(EPC + " : EPC");
            result.AppendLine(Indicator + " : Indicator");
            result.AppendLine(CompanyPrefix + " : Company Prefix Digits");
            result.AppendLine(ItemReference + " : Item Reference Digits (without Indicator)");
            result.AppendLine(CompanyPrefixBits + " : Company Prefix Bits");
            result.AppendLine(ItemReferenceBits + " : Item Reference Bits");
            result.AppendLine(SerialNumberBits + " : Serial Number Bits");
            result.AppendLine(EPCBits + " : EPC Bits");
            return result.ToString();
        }
        public string EPC { get; set; } = "";
        public string Indicator { get; set; } = "";
        public string CompanyPrefix { get; set; } = "";
        public string ItemReference { get; set; } = "";
        public string CompanyPrefixBits { get; set; } = "";
        public string ItemReferenceBits { get; set; } = "";
        public string SerialNumberBits { get; set; } = "";
        public string EPCBits { get; set; } = "";
    }
}
