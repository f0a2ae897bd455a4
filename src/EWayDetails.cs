namespace Dorleno
{
    public class milSellerDetails
    {
    }
    public class milBuyerDetails
    {
    }
    public class milDespatchDetails
    {
    }
    public class milShipDetails
    {
    }
    public class milExportDetails
    {
    }
    public class milPaymentDetails
    {
    }
    public class milEWayDetails
    {
    }
    public class milContractDetails
    {
    }
}
