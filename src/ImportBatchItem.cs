/*
 * Holds one batch line for a goods import, with codes, batch, expiry, prices, quantity, amount and
 * an error flag.
 */
using System;

namespace Dorleno
{
    public class ImportBatchItem
    {
        public static int Counter { get; set; }
        public int Id { get; set; }
        public int Goods { get; set; }
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public int Batch { get; set; }
        public DateTime? Expiry { get; set; }
        public decimal Conversion { get; set; }
        public decimal MRP { get; set; }
        public decimal Purchase { get; set; }
        public decimal Sales { get; set; }
        public decimal Cost { get; set; }
        public decimal Whole { get; set; }
        public decimal Card { get; set; }
        public decimal Quantity { get; set; }
        public decimal Amount { get; set; }
        public bool IsError { get; set; }

        /// <summary>
        /// Each new instance takes the next value of the shared static Counter as its Id, so ids
        /// run 1, 2, 3 from zero until Counter is set again.
        /// </summary>
        public ImportBatchItem()
        {
            int N = Counter + 1;
            Counter = N;
            Id = N;
        }
    }
}
