/*
 * Maps an SGTIN partition value to how many bits and decimal digits the company prefix and item
 * reference take in an encoded tag. The constructor picks one of seven fixed layouts, and any
 * other value throws.
 */
using System;

namespace Dorleno
{
    public class RFIDParameters
    {
        //Partition - 5 - 24 Bits for Company Prefix , 20 for Item Reference
        public int CompanyPrefixBits = 24;
        public int CompanyPrefixLength = 7;
        public int ItemReferenceBits = 20;
        public int ItemReferenceLength = 6;
        public RFIDParameters(double Partition)
        { 
            // In every case the two bit widths add up to 44 and the two digit lengths to 13. For
            // example, partition 3 gives the prefix 30 bits and 9 digits, and the reference 14
            // bits and 4 digits. The value is a double, so 5.0 matches case 5, but 5.5 or 7
            // reaches the default and throws.
            switch (Partition)
            {
                case 0:
                    this.CompanyPrefixBits = 40; this.ItemReferenceBits = 4; this.CompanyPrefixLength = 12; this.ItemReferenceLength = 1;
                    break;
                case 1:
                    this.CompanyPrefixBits = 37; this.ItemReferenceBits = 7; this.CompanyPrefixLength = 11; this.ItemReferenceLength = 2;
                    break;
                case 2:
                    this.CompanyPrefixBits = 34; this.ItemReferenceBits = 10; this.CompanyPrefixLength = 10; this.ItemReferenceLength = 3;
                    break;
                case 3:
                    this.CompanyPrefixBits = 30; this.ItemReferenceBits = 14; this.CompanyPrefixLength = 9; this.ItemReferenceLength = 4;
                    break;
                case 4:
                    this.CompanyPrefixBits = 27; this.ItemReferenceBits = 17; this.CompanyPrefixLength = 8; this.ItemReferenceLength = 5;
                    break;
                case 5:
                    this.CompanyPrefixBits = 24; this.ItemReferenceBits = 20; this.CompanyPrefixLength = 7; this.ItemReferenceLength = 6;
                    break;
                case 6:
                    this.CompanyPrefixBits = 20; this.ItemReferenceBits = 24; this.CompanyPrefixLength = 6; this.ItemReferenceLength = 7;
                    break;
                default:
                    throw new Exception("Unknown SGTIN partition !");
            }
        }
    }
}
