/*
 * Plain pair of a decimal amount and an integer MainTax value.
 */
namespace Dorleno
{
    public class TaxSlab
    {
        public decimal Amount { get; set; }
        public int MainTax { get; set; }
    }
}
