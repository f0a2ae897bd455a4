/*
 * Plain data holder for transaction, document and location IDs, location name, date and number,
 * plus a DataTable.
 */
using System;
using System.Data;

namespace Dorleno
{
    public class DocGoodsExport
    {
        public int Trans { get; set; }
        public int Document { get; set; }
        public int Location { get; set; }
        public string LocationName { get; set; }
        public DateTime Date { get; set; }
        public string Number { get; set; }
        public DataTable T;
    }
}
