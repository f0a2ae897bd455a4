/*
 * Holds goods, location, batch and date-range values that are passed together as one parameter
 * set. Begin and End are read from Settings each time an instance is created.
 */
using System;

namespace Dorleno
{
	public class StoresLedgerParams
    {
        public int Goods = 0;
        public string Name = "";
        public string Code = "";
        public string Unit = "";
        public int Location = 0;
        public int Inventory = 0;
        public string Batch = "";
        public DateTime Begin = Settings.StartDate.Value;
        public DateTime End = Settings.EndDate.Value;
        public decimal Conversion = 0;
        public decimal OStock = 0;
        public decimal OValue = 0;
    }
}
