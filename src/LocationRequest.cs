/*
 * Posts an email and a company id as indented JSON to the locations endpoint and deserializes the
 * reply into a LocationResponse. Any exception is shown to the user and replaced by a fresh
 * default response, whose status is "fail".
 */
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System;
namespace Dorleno
{
    public class LocationRequest
    {
        /// <summary>
        /// Does not throw for network or parse errors. The catch reports the problem under the
        /// "Upgrade Locations" caption and returns a new default response.
        /// </summary>
        public async static Task<LocationResponse> GetLocationsAsync(string email, string comid)
        {
            LocationResponse actRsp = new LocationResponse();
            try
            {
                LocationRequest act = new LocationRequest()
                {
                    email = email,
                    comid = comid,
                };
                var settings = new JsonSerializerSettings();
                settings.Formatting = Formatting.Indented;
                string json = JsonConvert.SerializeObject(act, settings);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // The HTTP status is not checked. Whatever body comes back is deserialized, and a
                // non-JSON error body ends up in the catch.
                using (HttpResponseMessage response = await sharedClient.PostAsync(url, content))
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    actRsp = JsonConvert.DeserializeObject<LocationResponse>(responseBody);
                }
            }
            catch (Exception ex)
            {
                actRsp = new LocationResponse();
                ExceptionMessage.ShowError(ex, "Upgrade Locations");
            }
            return actRsp;
        }

        public string email { get; set; } = "";

        public string comid { get; set; } = "";

        public static string url = "https://subscription-service.example/api/getlocations";

        /// <summary>
        /// A single client serves every call instead of a new one per request.
        /// </summary>
        private static readonly HttpClient sharedClient = new HttpClient();
    }
}
