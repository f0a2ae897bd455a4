namespace Dorleno.FinancialReports
{
    public class FSParams
    {
    }
}
