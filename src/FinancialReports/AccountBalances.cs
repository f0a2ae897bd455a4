namespace Dorleno.FinancialReports
{
    public class AccountBalances
    {
    }
}
