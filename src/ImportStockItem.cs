/*
 * Carries one stock line: Code, Quantity and Amount, with integer Goods and Batch values and a
 * Conversion factor.
 */
namespace Dorleno
{
    public class ImportStockItem
    {
        public string Code { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }

        public int Goods { get; set; }
        public int Batch { get; set; }
        public decimal Conversion { get; set; }
    }
}
