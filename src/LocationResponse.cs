/*
 * Holds the locations reply as strings. status starts as "fail", so it reads as failed until a
 * reply sets it.
 */
namespace Dorleno
{
    public class LocationResponse
    {
        public string status { get; set; } = "fail";

        public string message { get; set; } = "";

        public string usercount { get; set; } = "";

        public string locationcount { get; set; } = "";
    }
}
