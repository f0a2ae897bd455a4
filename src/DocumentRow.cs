namespace Dorleno
{
    public class DocumentRow
    {
        public int SlNo { get; set; }
        public int Goods { get; set; }
        public string GoodsName { get; set; } = "";
        public int Batch { get; set; }
        public string BatchName { get; set; } = "";
        public int PriceTable { get; set; }
        public string Type { get; set; } = "";
        public decimal Conversion { get; set; }
        public string Unit { get; set; } = "";

        public decimal Quantity { get; set; }
        public decimal Free { get; set; }

        public decimal Price { get; set; }
        public decimal Amount { get; set; }

        public decimal Discount { get; set; }
        public decimal Tax { get; set; }
        public decimal Expense { get; set; }

        public decimal Cost { get; set; }
        public decimal MRP { get; set; }

        /// <summary>
        /// These three flags all start as "N"; nothing in this class changes them.
        /// </summary>
        public string Selected { get; set; } = "N";
        public string Replaced { get; set; } = "N";
        public string Updated { get; set; } = "N";

        /// <summary>
        /// Null until set; the row does not create its own InvetoryObject.
        /// </summary>
        public InvetoryObject I { get; set; }
    }
}
