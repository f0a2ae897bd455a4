/*
 * Pairs a goods object with a quantity and a Cancelled flag that starts false.
 */
namespace Dorleno
{
    public class DualQuantity
    {
        public decimal Quantity;
        public GoodsObject Goods;
        public bool Cancelled;

        public DualQuantity(GoodsObject goods, decimal quantity)
        {
            Goods = goods;
            Quantity = quantity;
        }
    }
}
