/*
 * Converts between 96-bit SGTIN EPC hex strings and GTIN digit strings, and builds GTIN-14 and
 * GTIN-12 codes with a check digit. GetGTIN turns hex into a bit string, slices out the header,
 * filter, partition, company prefix, item reference and serial, and rebuilds the GTIN-14; GetEPC
 * assembles the same layout in reverse. Field widths come from RFIDParameters built from the
 * partition value. The public static fields are shared defaults that callers may change, so
 * CompanyPrefix must be set before BuildGTIN14, BuildGTIN12 or own-product detection give results.
 * Every public conversion catches its own exceptions and reports failure as IsValid false or an
 * empty string.
 */
using System;
using System.Collections.Generic;

namespace Dorleno
{
    public static class RFIDDecoder
    {
        public static double Filter = 1; //Default to POS Uses
        public static double Partition = 5;
        /// <summary>
        /// Width of the batch field at the low end of the serial bits; 0 turns batch splitting off
        /// in both GetGTIN and GetSerialNumber.
        /// </summary>
        public static int BatchBits = 12;
        public static string Indicator = "0"; //GS1 Retail
        public static string CompanyPrefix = "";
        /// <summary>
        /// GetEPC writes these eight bits first, and GetGTIN accepts only this header, whose value
        /// is 48.
        /// </summary>
        public static string HeaderBits = "00110000";

        /// <summary>
        /// Parallel lists: the hex digit at index i matches the four-bit string at index i, which
        /// both conversion methods rely on.
        /// </summary>
        private static List<string> HexDigits;
        private static List<string> BinaryDigits;

        /// <summary>
        /// Values[j] is 2^j for j from 0 to 39, so GetValue can only read bit strings of at most 40
        /// characters.
        /// </summary>
        public static List<double> Values;

        static RFIDDecoder()
        {
            HexDigits = new List<string>() { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
            BinaryDigits = new List<string>() { "0000", "0001", "0010", "0011", "0100", "0101", "0110", "0111", "1000", "1001", "1010", "1011", "1100", "1101", "1110", "1111" };

            Values = new List<double>();
            for (int i = 0; i < 40; i++)
            {
                Values.Add(Math.Pow(2, i));
            }
        }

        /// <summary>
        /// Expands each hex character to four bits, so "3A" becomes "00111010". Input must be
        /// uppercase hex; any other character makes IndexOf return -1 and the lookup throw.
        /// </summary>
        private static string HexToBinary(string rfid)
        {
            string s = "";
            for (int i = 0; i < rfid.Length; i++)
            {
                s += BinaryDigits[HexDigits.IndexOf(rfid.Substring(i, 1))];
            }

            return s;
        }

        /// <summary>
        /// Maps each full group of four bits, from the left, to one hex digit; a trailing group of
        /// one to three bits is dropped, so 96 bits give 24 hex digits.
        /// </summary>
        private static string BinaryToHex(string bstring)
        {
            string s = "";
            while (bstring.Length >= 4)
            {
                s += HexDigits[BinaryDigits.IndexOf(bstring.Substring(0, 4))];
                if (bstring.Length <= 4)
                    break; //Last quad
                bstring = bstring.Substring(4);
            }
            return s;
        }

        /// <summary>
        /// Takes remainders mod 2 and prepends them: 5 yields 1, then 0, then 1, giving "101". Zero
        /// or negative input returns an empty string, which callers pad with zeros.
        /// </summary>
        public static string DoubleToBinary(double value)
        {
            string s = "";
            while (value > 0)
            {
                s = (value % 2 == 0 ? "0" : "1") + s;
                value = (value - (value % 2)) / 2;
            }
            return s;
        }

        /// <summary>
        /// The character at position i weighs 2^(length-1-i), so "101" gives 4 + 1 = 5; any
        /// character other than '1' counts as zero.
        /// </summary>
        public static double GetValue(string digits)
        {
            double d = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int j = digits.Length - i - 1;
                if (digits.Substring(i, 1) == "1")
                {
                    d += Values[j];
                }
            }
            return d;
        }

        /// <summary>
        /// Weights digits 3, 1, 3, ... from the rightmost, sums them and returns what must be added
        /// to reach the next multiple of ten. For "12345": 5*3 + 4 + 3*3 + 2 + 1*3 = 33, so the
        /// result is 7. A non-digit character makes int.Parse throw.
        /// </summary>
        private static int GetCheckDigit(string digits)
        {
            int s = 0, m = 3;
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                int d = int.Parse(digits[i].ToString());
                int v = d * m;
                s += v;
                m = m == 3 ? 1 : 3;
            }
            int c = 0;
            while (s % 10 != 0)
            {
                c++;
                s++;
                continue;
            }
            return c;
        }

        /// <summary>
        /// Bits 0-7 are the header, 8-10 the filter and 11-13 the partition; the next
        /// CompanyPrefixBits and ItemReferenceBits come from RFIDParameters for that partition, and
        /// everything after them is the serial. Wrong length, wrong header and any parse error all
        /// end as IsValid false, keeping the fields set before the failing step.
        /// </summary>
        public static RFIDResult GetGTIN(string digits)
        {
            RFIDResult r = new RFIDResult();
            try
            {
                r.EPC = digits;
                r.EPCBits = HexToBinary(digits.Trim().ToUpper());
                if (r.EPCBits.Length != 96)
                {
                    throw new Exception("Unknown SGTIN !"); 
                }
                r.Header = GetValue(r.EPCBits.Substring(0, 8));
                if (r.Header != 48)
                {
                    throw new Exception("Invalid Header !"); 
                }
                r.Filter = GetValue(r.EPCBits.Substring(8, 3));
                r.Partition = GetValue(r.EPCBits.Substring(11, 3));
                RFIDParameters p = new RFIDParameters(r.Partition);
                r.CompanyPrefixBits = r.EPCBits.Substring(14, p.CompanyPrefixBits);
                r.ItemReferenceBits = r.EPCBits.Substring(14 + p.CompanyPrefixBits, p.ItemReferenceBits);
                r.SerialNumberBits = r.EPCBits.Substring(14 + p.CompanyPrefixBits + p.ItemReferenceBits);
                double cp = GetValue(r.CompanyPrefixBits);
                double ir = GetValue(r.ItemReferenceBits);
                double sn = GetValue(r.SerialNumberBits);
                // Leading zeros are lost in the numeric value, so the prefix is padded back to its
                // digit count.
                r.CompanyPrefix = cp.ToString().PadLeft(p.CompanyPrefixLength, '0');
                // The code counts as the company's own product when the decoded prefix equals the
                // static CompanyPrefix padded the same way.
                if (r.CompanyPrefix == CompanyPrefix.PadLeft(p.CompanyPrefixLength, '0'))
                {
                    r.OwnProduct = "Y";
                }
                // The item reference field carries the indicator as its first digit; after
                // padding, that digit is split off and the rest is the item reference.
                r.ItemReference = ir.ToString().PadLeft(p.ItemReferenceLength, '0');
                r.Indicator = r.ItemReference.Substring(0, 1);
                r.ItemReference = r.ItemReference.Substring(1);
                r.Goods = double.Parse(r.ItemReference);
                r.SNO = sn;
                r.SerialNumber = sn.ToString();
                r.GTIN14 = r.Indicator + r.CompanyPrefix + r.ItemReference;
                // Indicator, prefix and item reference give 13 digits when the partition widths
                // add up; the check digit makes 14, and any other length is rejected.
                int c = GetCheckDigit(r.GTIN14);
                r.GTIN14 += c.ToString();
                if (r.GTIN14.Length != 14)
                {
                    throw new Exception("Could not read SGTIN !"); 
                }
                r.GTIN12 = r.OwnProduct == "Y" ? BuildGTIN12(int.Parse(r.ItemReference)) : "";
                // The low BatchBits bits of the serial are the batch and the bits above them are
                // the serial proper. With a 38-bit serial and BatchBits 12, Batch is read from the
                // last 12 bits and BSNO from the first 26.
                if (BatchBits > 0 && r.SerialNumberBits.Length > BatchBits)
                {
                    r.Batch = GetValue(r.SerialNumberBits.Substring(r.SerialNumberBits.Length - BatchBits));
                    r.BSNO = GetValue(r.SerialNumberBits.Substring(0, r.SerialNumberBits.Length - BatchBits));
                }
                r.IsValid = true;
            }
            catch(Exception Ex)
            {
                r.IsValid = false;
            }
            return r;
        }

        /// <summary>
        /// Encodes a GTIN-14 plus a serial and an optional batch into a hex EPC in GetGTIN's
        /// layout. A negative Filter or Partition takes the static default. The indicator is put
        /// back in front of the item reference before conversion, and the GTIN's final check digit
        /// is not encoded.
        /// </summary>
        public static EPCResult GetEPC(string GTIN, int SerialNumber, int Batch = 0, double Filter = -1, double Partition = -1)
        {
            EPCResult r = new EPCResult();
            try
            {
                GTIN = GTIN.Trim();
                if (GTIN.Length != 14)
                {
                    throw new Exception("Given SGTIN is not in GTIN-14 format !");
                }
                Filter = Filter < 0 ? RFIDDecoder.Filter : Filter;
                Partition = Partition < 0 ? RFIDDecoder.Partition : Partition;
                if (Filter < 0 || Partition < 0)
                    throw new Exception("Invalid Filter or Partition !");
                RFIDParameters p = new RFIDParameters(Partition);
                r.Indicator = GTIN.Substring(0, 1);
                r.CompanyPrefix = GTIN.Substring(1, p.CompanyPrefixLength);
                // The item reference length includes the indicator, so one digit fewer is taken
                // here.
                r.ItemReference = GTIN.Substring(p.CompanyPrefixLength + 1, p.ItemReferenceLength - 1);
                r.CompanyPrefixBits = DoubleToBinary(double.Parse(r.CompanyPrefix)).PadLeft(p.CompanyPrefixBits, '0');
                r.ItemReferenceBits = DoubleToBinary(double.Parse(r.Indicator + r.ItemReference)).PadLeft(p.ItemReferenceBits, '0');
                r.SerialNumberBits = GetSerialNumber(SerialNumber, Batch);
                // With Filter 1 and Partition 5 the bits begin 00110000 001 101, so the EPC starts
                // with "303".
                r.EPCBits = HeaderBits + DoubleToBinary(Filter).PadLeft(3, '0') + DoubleToBinary(Partition).PadLeft(3, '0');
                r.EPCBits += (r.CompanyPrefixBits + r.ItemReferenceBits + r.SerialNumberBits);
                r.EPC = BinaryToHex(r.EPCBits);
                r.IsValid = true;
            }
            catch(Exception Ex)
            {
                r.IsValid = false;
            }
            return r;
        }

        /// <summary>
        /// Serial 5, batch 3 and BatchBits 12 give "101" + "000000000011", padded to 38 bits, which
        /// GetGTIN splits back into 5 and 3. PadLeft never shortens, so a value that needs more
        /// than 38 bits yields a longer string.
        /// </summary>
        public static string GetSerialNumber(int SerialNumber, int Batch)
        {
            string s = "";
            if (Batch == 0 || BatchBits == 0)
            {
                s = DoubleToBinary(SerialNumber).PadLeft(38, '0');
            }
            else
            {
                s = DoubleToBinary(Batch).PadLeft(BatchBits, '0');
                s = (DoubleToBinary(SerialNumber) + s).PadLeft(38, '0');
            }
            return s;
        }

        /// <summary>
        /// Joins the indicator, the configured company prefix padded to the partition's prefix
        /// length, and the goods number padded to the item reference length minus the indicator,
        /// then appends the check digit. Returns an empty string when CompanyPrefix is unset or any
        /// step throws.
        /// </summary>
        public static string BuildGTIN14(int Goods, string Indicator = "", double Partition = -1)
        {
            string code = "";
            try
            {
                Indicator = string.IsNullOrEmpty(Indicator) ? RFIDDecoder.Indicator : Indicator;
                Partition = Partition < 0 ? RFIDDecoder.Partition : Partition;
                if (string.IsNullOrEmpty(RFIDDecoder.CompanyPrefix) || string.IsNullOrEmpty(Indicator) || Partition < 0)
                    throw new Exception("Invalid Company Prefix or Indicator or Partition !");
                RFIDParameters p = new RFIDParameters(Partition);
                code = Indicator + CompanyPrefix.PadLeft(p.CompanyPrefixLength, '0') + Goods.ToString().PadLeft(p.ItemReferenceLength - 1, '0');
                int d = GetCheckDigit(code);
                code += d.ToString();
            }
            catch(Exception Ex)
            {
                code = "";
            }
            return code;
        }

        /// <summary>
        /// Prefix "12345" with goods 42 gives "12345000042"; its weighted sum 43 makes the check
        /// digit 7, so the result is "123450000427". Returns an empty string if the prefix is unset
        /// or prefix plus goods exceed 11 digits.
        /// </summary>
        public static string BuildGTIN12(int Goods)
        {
            string code = "";
            try
            {
                if (string.IsNullOrEmpty(RFIDDecoder.CompanyPrefix))
                {
                    throw new Exception("Invalid Company Prefix !");
                }
                string txt = Goods.ToString();
                if ((CompanyPrefix + txt).Length <= 11)
                {
                    txt = txt.PadLeft(11 - CompanyPrefix.Length, '0');
                    code = CompanyPrefix + txt;
                    int d = GetCheckDigit(code);
                    code += d.ToString();
                }
                else
                {
                    throw new Exception("Code exceeds the 12 digit limit !");
                }
            }
            catch (Exception Ex)
            {
                code = "";
            }
            return code;
        }

    }
}
