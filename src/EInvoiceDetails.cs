namespace Dorleno
{
    public class gstTransactionDetails
    {
    }
    public class gstSellerDetails
    {
    }
    public class gstBuyerDetails
    {
    }
    public class gstDespatchDetails
    {
    }
    public class gstShipDetails
    {
    }
}
