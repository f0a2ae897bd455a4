namespace Dorleno.OtherReports
{
    public class ReportPeriod
    {
    }
}
