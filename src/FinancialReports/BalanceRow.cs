using System;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// One row of LedgerBalances: an account's movement over From..To, with the opening and
    /// closing balances shown unsigned and their side ("Dr"/"Cr") in OSide and CSide.
    /// </summary>
    public class BalanceRow
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public decimal Opening { get; set; }
        public string OSide { get; set; } = "";
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Closing { get; set; }
        public string CSide { get; set; } = "";
    }
}
