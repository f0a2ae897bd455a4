namespace Dorleno.FinancialReports
{
    public class InventoryParams
    {
    }
}
