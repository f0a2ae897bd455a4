/*
 * Plain holder carrying one string, integer, decimal and date value together through settable
 * properties.
 */
using System;

namespace Dorleno
{
    public class DataPacket
    {
        public string StringData { get; set; }
        public int IntegerData { get; set; }
        public decimal DecimalData { get; set; }
        public DateTime DateTimeData { get; set; } 
        public DataPacket()
        {

        }
    }
}
