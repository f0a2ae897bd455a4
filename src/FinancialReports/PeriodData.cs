namespace Dorleno.FinancialReports
{
    /// <summary>
    /// One period row (From..To) of the account-group balances and stock balances grids: the
    /// debit and credit (or quantity, free and amount) summed over the period, with the opening
    /// and closing balance shown unsigned and "Cr" in OSide/CSide for a credit balance. The
    /// period and balance fields are those of a ledger balance row.
    /// </summary>
    public class PeriodData : BalanceRow
    {
        public decimal Quantity { get; set; }
        public decimal Free { get; set; }
        public decimal Amount { get; set; }
        /// <summary>Empty filler column of the grids.</summary>
        public string Blank { get; set; } = "";
    }
}
