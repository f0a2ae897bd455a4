using System;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// One period row (From..To) of the account-group balances and stock balances grids: the
    /// debit and credit (or quantity, free and amount) summed over the period, with the opening
    /// and closing balance shown unsigned and "Cr" in OSide/CSide for a credit balance.
    /// </summary>
    public class PeriodData
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public decimal Opening { get; set; }
        public string OSide { get; set; } = "";
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Closing { get; set; }
        public string CSide { get; set; } = "";
        public decimal Quantity { get; set; }
        public decimal Free { get; set; }
        public decimal Amount { get; set; }
        /// <summary>Empty filler column of the grids.</summary>
        public string Blank { get; set; } = "";
    }
}
