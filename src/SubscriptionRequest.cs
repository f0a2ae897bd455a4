/*
 * Posts a company id and key as indented JSON to the subscription endpoint and deserializes the
 * reply into a SubscriptionResponse. Errors are shown under "Get Company" and replaced by a
 * default response whose status is "fail".
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;
using System.Net.Http;
using System;

namespace Dorleno
{
    public class SubscriptionRequest
    {
        public async static Task<SubscriptionResponse> GetSubscriptionAsync(string comid, string comkey)
        {
            SubscriptionResponse actRsp = new SubscriptionResponse();
            try
            {
                // Only comid and comkey are filled in. email stays empty and source stays "u", but
                // all four properties are serialized.
                SubscriptionRequest act = new SubscriptionRequest()
                {
                    comid = comid,
                    comkey = comkey,
                };
                var settings = new JsonSerializerSettings();
                settings.Formatting = Formatting.Indented;
                string json = JsonConvert.SerializeObject(act, settings);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // Creates a new client for each call rather than sharing one.
                HttpClient client = new HttpClient();
                // The status code is not checked. The body is deserialized whatever it holds, and
                // a non-JSON body ends up in the catch.
                HttpResponseMessage response = await client.PostAsync(url, content);
                var responseBody = await response.Content.ReadAsStringAsync();
                actRsp = JsonConvert.DeserializeObject<SubscriptionResponse>(responseBody);
            }
            catch (Exception ex)
            {
                actRsp = new SubscriptionResponse();
                ExceptionMessage.ShowError(ex, "Get Company");
            }
            return actRsp;
        }

        public string comid { get; set; } = "";

        public string comkey { get; set; } = "";

        public string email { get; set; } = "";

        public string source { get; set; } = "u";

        public static string url = "https://subscription-service.example/api/getsubscription";
    }
}
