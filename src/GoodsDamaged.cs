/*
 * Plain holder for a goods id, its name and a quantity.
 */
namespace Dorleno
{
    public class GoodsDamaged
    {
        public int Goods { get; set; }
        public string Name { get; set; }
        public decimal Quantity { get; set; }
    }
}
