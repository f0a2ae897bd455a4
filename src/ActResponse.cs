/*
 * Holds an activation reply as strings. mode defaults to "-1" and every other field to an empty
 * string when the reply omits it.
 */
using Newtonsoft.Json;
namespace Dorleno
{
    public class ActResponse
    {
        public string otp { get; set; } = "";

        public string actid { get; set; } = "";

        public string mode { get; set; } = "-1";

        public string expiry { get; set; } = "";

        public string iso { get; set; } = "";
        public string error { get; set; } = "";
    }
}
