/*
 * Mutable record of a document's identifiers, dates, amounts and names, filled in and read back by
 * callers.
 */
using System;

using Dorleno.Accounts;

namespace Dorleno
{
    public class ReturnDocument
    {
        //Int
        public int ID = 0;
        public int HID = 0;
        public int LID = 0;
        public int PID = 0;
        public int Document = 0;

        public DateTime Date;
        public int Account = 0;
        public DateTime DueDate;

        public decimal Amount = 0;
        public decimal Balance = 0;
        public string DocumentName = "";

        public string Type = "";
        public string Number = "";
        public string AccountName = "";
        /// <summary>
        /// Cancelled starts true, so it reads as cancelled until code clears it.
        /// </summary>
        public bool Cancelled = true;
    }
}
