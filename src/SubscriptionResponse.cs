/*
 * Holds the subscription reply with every field kept as a string, numeric and date values
 * included, so callers must convert them. status starts as "fail", so a reply without one reads as
 * failed.
 */
namespace Dorleno
{
    public class SubscriptionResponse
    {
        public string status { get; set; } = "fail";

        public string message { get; set; } = "";

        public string comid { get; set; } = "";

        public string comkey { get; set; } = "";

        public string countryiso { get; set; } = "";

        public string email { get; set; } = "";

        public string mobile { get; set; } = "";

        public string api { get; set; } = "";

        public string trial { get; set; } = "";

        public string partner { get; set; } = "";

        public string constring { get; set; } = "";

        public string dbname { get; set; } = "";

        public string paymentdate { get; set; } = "";

        public string amount { get; set; } = "";

        public string expiry { get; set; } = "";

        public string usermode { get; set; } = "";

        public string users { get; set; } = "";

        public string notes { get; set; } = "";

        public string lastdate { get; set; } = "";

        public string accesscount { get; set; } = "";

        public string apicount { get; set; } = "";

        public string mcount { get; set; } = "";

        public string ecount { get; set; } = "";
    }
}
