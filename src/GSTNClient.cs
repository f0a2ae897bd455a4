/*
 * Fetches a business's registered name and address for a GSTIN from an external API and maps it
 * into a ClientAddress. It first posts an AuthClass payload to get an access token, then sends a
 * GET request for the GSTIN carrying that token and the same client_id. It then looks up the
 * state's ID in the ONEX.STATE table. Every failure is caught inside the method, shown through
 * ExceptionMessage.ShowError, and turned into a null result, so callers only need to check for
 * null.
 */
using System;
using System.Net.Http;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Dorleno
{
    public static class GSTNClient
    {
        public static string authurl = "https://commonapi.mastersindia.co/oauth/access_token";
        /// <summary>
        /// The {0} placeholder is filled with the gstin argument through string.Format when the
        /// lookup request is built.
        /// </summary>
        public static string addressurl = "https://commonapi.mastersindia.co/commonapis/searchgstin?gstin={0}";

        /// <summary>
        /// One shared client is reused for both the token request and the lookup request on every
        /// call.
        /// </summary>
        private static HttpClient httpClient = new HttpClient();

        public static async Task<ClientAddress> GetAddressAsync(string gstin)
        {
            ClientAddress address = null;
            // Declared outside the try so the finally block can close it; it stays null when the
            // state lookup is never reached.
            SqlConnection conn = null;

            try
            {
                // The same message is thrown both when the token is empty and when the API's error
                // flag is not false.
                string ermsg = $"Could not download data from GSTN !\nPlease enter a valid GSTIN or check your internet connection.";

                // A null or empty gstin throws before any network call; the catch below shows the
                // message and the method returns null.
                if (string.IsNullOrEmpty(gstin))
                    throw new DorlenoException("Please provide\na valid " + Settings.Global.TINName + " !");

                // STEP 1: Get access token from GSTN
                AuthClass authClass = new AuthClass();
                // The token request body is serialized with System.Text.Json, while both responses
                // are parsed with Newtonsoft.Json.
                using (var jsonContent = new StringContent(System.Text.Json.JsonSerializer.Serialize(authClass), System.Text.Encoding.UTF8, "application/json"))
                {
                    // STEP 2: Send the POST request to get the access token
                    using (HttpResponseMessage response = await httpClient.PostAsync(authurl, jsonContent))
                    {
                        // Ensure the response is successful
                        response.EnsureSuccessStatusCode();

                        // Read the response content
                        string responseContent = await response.Content.ReadAsStringAsync();

                        // STEP 3: Deserialize the response to extract the access token using Newtonsoft.Json
                        dynamic temp = JsonConvert.DeserializeObject(responseContent);
                        string access_token = temp.access_token.ToString().Trim();

                        // Only a token that is non-empty after trimming leads to the lookup;
                        // otherwise ermsg is thrown.
                        if (!string.IsNullOrEmpty(access_token))
                        {
                            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, string.Format(addressurl, gstin));

                            // Add the access token as a header for authentication
                            request.Headers.Add("Authorization", "Bearer " + access_token);
                            // The client_id header comes from the same AuthClass instance that was
                            // posted for the token.
                            request.Headers.Add("client_id", authClass.client_id);

                            // STEP 4: Send the request to retrieve address data
                            using HttpResponseMessage responseDetails = await httpClient.SendAsync(request);

                            // Ensure the response is successful
                            responseDetails.EnsureSuccessStatusCode();

                            // Read the response content
                            string responseContentDetails = await responseDetails.Content.ReadAsStringAsync();

                            // STEP 5: Deserialize the response to extract address details using Newtonsoft.Json
                            if (!string.IsNullOrEmpty(responseContentDetails))
                            {
                                // An empty lookup body skips this block without throwing, so
                                // address stays null and no error is shown.
                                dynamic obj = JsonConvert.DeserializeObject(responseContentDetails);

                                // The error field is compared after lowercasing, so "False" and
                                // "false" both count as success; any other value throws ermsg.
                                if ((obj.error.ToString()).ToLower() == "false")
                                {
                                    address = new ClientAddress();
                                    // The trade name is preferred, and the legal name lgnm is used
                                    // when the trade name is empty.
                                    address.Name = obj.data.tradeNam.ToString();

                                    if (string.IsNullOrEmpty(address.Name))
                                        address.Name = obj.data.lgnm.ToString();

                                    // Parts are joined with single spaces, so an empty bnm with
                                    // bno "12" and st "Main Rd" gives "12  Main Rd".
                                    address.ADA = obj.data.pradr.addr.bno.ToString() + " " + obj.data.pradr.addr.bnm.ToString() + " " + obj.data.pradr.addr.st.ToString();
                                    address.ADB = obj.data.pradr.addr.locality.ToString() + " " + obj.data.pradr.addr.loc.ToString();
                                    address.City = obj.data.pradr.addr.dst.ToString();
                                    address.State = obj.data.pradr.addr.stcd.ToString();
                                    address.PIN = obj.data.pradr.addr.pncd.ToString();

                                    if (!string.IsNullOrEmpty(address.State))
                                    {
                                        // The state name from the API must match a NAME row
                                        // exactly for an ID to be found.
                                        conn = await ConnectionString.GetConnectionAsync();
                                        var cmdDetails = new SqlCommand("SELECT ID FROM ONEX.STATE WHERE NAME = @name;", conn);
                                        cmdDetails.Parameters.AddWithValue("@name", address.State);
                                        // A timeout of 0 lets the query wait with no time limit.
                                        cmdDetails.CommandTimeout = 0;

                                        var tempID = await cmdDetails.ExecuteScalarAsync();

                                        // A missing row gives null and a NULL column gives DBNull,
                                        // and in both cases StateId keeps its default value.
                                        if (tempID != null && tempID != DBNull.Value)
                                            address.StateId = (int)tempID;
                                    }

                                    // StateId 0 also covers an empty State, so an address is
                                    // returned only when its state was resolved.
                                    if (address.StateId == 0)
                                        throw new DorlenoException("Could not match\nState name !");
                                }
                                else
                                {
                                    throw new DorlenoException(ermsg);
                                }
                            }
                        }
                        else
                        {
                            throw new DorlenoException(ermsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from HTTP status checks, dynamic JSON access, SQL and the validation
                // checks above all end here, so the caller gets null.
                address = null;

                ExceptionMessage.ShowError(ex, "TIN");
            }
            finally
            {
                // Runs on success and on failure, and receives null when no connection was opened.
                ConnectionString.CloseConnection(conn);
            }

            return address;
        }
    }
}
