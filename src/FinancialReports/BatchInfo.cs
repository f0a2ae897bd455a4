namespace Dorleno.FinancialReports
{
    public class BatchInfo
    {
    }
}
