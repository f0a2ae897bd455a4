/*
 * Plain data holder for one tagged item: its EPC string with the GTIN, goods id, serial number,
 * count, date, name and user.
 */
using System;

namespace Dorleno
{
    public class EPCClass
    {
        public int SNO { get; set; }
        public int Goods { get; set; }
        public int Count { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; } = "";
        public string GTIN { get; set; } = ""; 
        public string EPC { get; set; } = "";
        public string User { get; set; } = "";
    }
}
