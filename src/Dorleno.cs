/*
 * Wraps JSON calls to a remote e-invoice service: fetching an access token, generating and
 * cancelling an IRN, creating an e-way bill from an IRN, and reading back a stored invoice. Each
 * async method serialises a request object, sends it with its own HttpClient, and keeps the raw
 * text in Request and Response. If the transport succeeds, it passes Response to a matching parse
 * method that fills public fields and sets IsValid. The token lives in static fields shared by all
 * instances, so GetTokenAsync should run before FillData copies it into an e-way request.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Dorleno.Properties;
using System.Threading.Tasks;

namespace Dorleno
{
    /// <summary>
    /// Each instance keeps the outcome of its latest call in instance fields, so one instance
    /// reused for several calls overwrites the earlier results.
    /// </summary>
    public class mileInvoice
    {
        /// <summary>
        /// Caption passed to ExceptionMessage.ShowError when a request fails to send.
        /// </summary>
        public static string Title = "e-Invoice";
        /// <summary>
        /// Set only by AccessToken. An empty value forces GetTokenAsync to request a fresh token.
        /// </summary>
        public static string Token = "";
        public static int Expires = 0;
        /// <summary>
        /// MinValue means any check against the current UTC time reads as expired, so the first
        /// GetTokenAsync call always goes to the network.
        /// </summary>
        private static System.DateTime TokenExpiry = System.DateTime.MinValue;
        /// <summary>
        /// Raw request body (or URI, for GetInvoiceAsync) and raw reply text from the latest call,
        /// kept so they can be inspected after a failure.
        /// </summary>
        public string Request = "", Response = "";

        /// <summary>
        /// On the network path the result comes from AccessToken, which sets IsValid true once the
        /// reply parses, even when it carries only error fields. Check access_token or error to
        /// tell whether a token was actually issued.
        /// </summary>
        public async Task<bool> GetTokenAsync()
        {
            // Once a token is cached and has not yet expired this skips the request and reports
            // success.
            if (string.IsNullOrEmpty(Token) || System.DateTime.UtcNow >= TokenExpiry)
            {
                try
                {
                    var token = new milToken();

                    // The body is built from milToken, whose credentials are read from Settings
                    // when it is constructed.
                    Request = JsonConvert.SerializeObject(token, Formatting.None);
                    var content = new StringContent(Request, System.Text.Encoding.UTF8, "application/json");

                    string sUri = "https://pro.mastersindia.co/oauth/access_token";

                    // Any transport or read exception skips the parse below, so Token and
                    // TokenExpiry keep their previous values.
                    using (HttpClient httpClient = new HttpClient())
                    using (HttpResponseMessage result = await httpClient.PostAsync(sUri, content))
                        Response = await result.Content.ReadAsStringAsync();
                    Done = true;
                }
                catch (System.Exception e)
                {
                    Done = false;
                    ExceptionMessage.ShowError(e, Title);
                }
                // Parsing only runs after the whole reply has been read without an exception.
                if (Done) AccessToken(Response);
            }
            else IsValid = true;

            return IsValid;
        }
        /// <summary>
        /// The result is IsValid from GenerateIRN. True only means the status block parsed, so
        /// callers compare status with "Success" and read errorMessage otherwise.
        /// </summary>
        public async Task<bool> GetIRNAsync(milInvoice I)
        {
            try
            {
                Request = JsonConvert.SerializeObject(I, Formatting.Indented);
                // With detailed errors turned on, the indented request JSON is also written to a
                // text file before it is sent.
                if (Settings.Global.DetailedError) Utility.SaveTextFile(Request, "TextData");
                var content = new StringContent(Request, System.Text.Encoding.UTF8, "application/json");

                string sUri = "https://pro.mastersindia.co/generateEinvoice";

                using (HttpClient httpClient = new HttpClient())
                using (HttpResponseMessage result = await httpClient.PostAsync(sUri, content))
                    Response = await result.Content.ReadAsStringAsync();
                Done = true;
            }
            catch (System.Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            // GenerateIRN fills AckNo, Irn, SignedQRCode and, when an e-way bill came back with
            // the IRN, EwbNo and its dates.
            if (Done) GenerateIRN(Response);
            return IsValid;
        }
        /// <summary>
        /// Sends the milCancelInvoice body as-is. On a "Success" status, CancelIRN copies the
        /// echoed Irn and CancelDate.
        /// </summary>
        public async Task<bool> CancelIRNAsync(milCancelInvoice I)
        {
            try
            {
                Request = JsonConvert.SerializeObject(I, Formatting.Indented);
                var content = new StringContent(Request, System.Text.Encoding.UTF8, "application/json");

                string sUri = "https://pro.mastersindia.co/cancelEinvoice";

                using (HttpClient httpClient = new HttpClient())
                using (HttpResponseMessage result = await httpClient.PostAsync(sUri, content))
                    Response = await result.Content.ReadAsStringAsync();
                Done = true;
            }
            catch (System.Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            if (Done) CancelIRN(Response);
            return IsValid;
        }
        /// <summary>
        /// Posts a milIrnEWay body, usually prepared by its FillData, and hands the reply to
        /// EWayIRN.
        /// </summary>
        public async Task<bool> GetEwayIrnAsync(milIrnEWay I)
        {
            try
            {
                Request = JsonConvert.SerializeObject(I, Formatting.Indented);
                var content = new StringContent(Request, System.Text.Encoding.UTF8, "application/json");

                string sUri = "https://pro.mastersindia.co/generateEwaybillByIrn";

                using (HttpClient httpClient = new HttpClient())
                using (HttpResponseMessage result = await httpClient.PostAsync(sUri, content))
                    Response = await result.Content.ReadAsStringAsync();
                Done = true;
            }
            catch (System.Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            if (Done) EWayIRN(Response);
            return IsValid;
        }
        /// <summary>
        /// Unlike the other calls, this one is a GET. The token, the GSTIN from Settings and the
        /// IRN all travel in the query string.
        /// </summary>
        public async Task<bool> GetInvoiceAsync(string IRN)
        {
            try
            {
                // Uses the shared static Token as it stands. Nothing here checks TokenExpiry.
                string sUri = $"https://pro.mastersindia.co/getEinvoiceData?access_token={Token}&gstin={Settings.TIN}&irn={IRN}";
                Request = sUri;

                using (HttpClient httpClient = new HttpClient())
                using (HttpResponseMessage result = await httpClient.GetAsync(sUri))
                    Response = await result.Content.ReadAsStringAsync();
                Done = true;
            }
            catch (System.Exception e)
            {
                Done = false;
                ExceptionMessage.ShowError(e, Title);
            }
            // GetInvoice reads the same acknowledgement and e-way fields as GenerateIRN, except
            // the PDF links, remarks, alert and error.
            if (Done) GetInvoice(Response);
            return IsValid;
        }

        /// <summary>
        /// Done records whether the latest HTTP exchange finished. IsValid records what the latest
        /// parse method concluded.
        /// </summary>
        public bool Done, IsValid;
        public int expires_in, code;
        public string access_token = "", error = "", error_description = "";
        /// <summary>
        /// Parses the token reply and copies it into both the instance fields and the shared
        /// statics. Any exception, including a null result from the JSON text "null", sets IsValid
        /// false and shows an error.
        /// </summary>
        public void AccessToken(string json)
        {
            try
            {
                // With DeserializeAnonymousType, the template's values only fix the property
                // types. They are not defaults for missing JSON members.
                var template = new { access_token = "", expires_in = 0, error = "", error_description = "" };
                var tokenResponse = JsonConvert.DeserializeAnonymousType(json, template);

                access_token = tokenResponse.access_token;
                expires_in = tokenResponse.expires_in;
                error = tokenResponse.error;
                error_description = tokenResponse.error_description;

                // The token and its lifetime are kept in static fields shared by every instance.
                // TokenExpiry is worked out from the lifetime, and GetTokenAsync asks for a new
                // token once Token is empty or that time has passed.
                Token = access_token;
                Expires = expires_in;
                // For example, expires_in = 3600 puts TokenExpiry one hour after now. If
                // expires_in is missing or 0, TokenExpiry is now, so the next GetTokenAsync
                // requests again.
                TokenExpiry = System.DateTime.UtcNow.AddSeconds(expires_in);

                IsValid = true;
            }
            catch (System.Exception e)
            {
                IsValid = false;
                ExceptionMessage.ShowError(e, "Access Token");
            }
        }
        /// <summary>
        /// errorMessage, status and code are overwritten by the first parsing stage of every reply
        /// handler below. The other fields change only on a "Success" reply.
        /// </summary>
        public string errorMessage = "", status = "";
        public string AckDt = "", Irn = "", SignedQRCode = "", EwbNo = "", EwbDt = "", EwbValidTill = "", EinvoicePdf = "", EwaybillPdf = "", Remarks = "", alert = "";
        public long AckNo;
        /// <summary>
        /// Parses in two stages. First comes the results status block, whose failure stays silent
        /// and leaves IsValid false. Only when status is "Success" is the message block read into
        /// the result fields.
        /// </summary>
        public void GenerateIRN(string json)
        {
            try
            {
                var template = new { results = new { errorMessage = "", status = "", code = 0 } };
                var results = JsonConvert.DeserializeAnonymousType(json, template).results;
                errorMessage = results.errorMessage;
                status = results.status;

                code = results.code;

                IsValid = true;
            }
            catch (System.Exception)
            {
                // No message is shown here, so a reply without a parsable results block is
                // reported only through the false return value.
                IsValid = false;
            }
            // IsValid is false when the status block fails to parse.
            if (IsValid && status == "Success")
            {
                // Reset first, so IsValid returns to true only after every field below has been
                // assigned.
                IsValid = false;

                try
                {
                    long num = 0;

                    // EwbNo is typed as a string in this template so this pass does not depend on
                    // its JSON form. The numeric value is read separately below.
                    var template = new { results = new { message = new { AckNo = long.MinValue, AckDt = "", Irn = "", SignedQRCode = "", EwbNo = "", EwbDt = "", EwbValidTill = "", EinvoicePdf = "", EwaybillPdf = "", Remarks = "", alert = "", error = "" } } };
                    var results = JsonConvert.DeserializeAnonymousType(json, template).results;

                    // The e-way number is read as a long only when the reply carries a non-empty
                    // e-way date. Otherwise num stays 0.
                    if (!string.IsNullOrEmpty(results.message.EwbDt))
                    {
                        var ewbNoTemplate = new { results = new { message = new { EwbNo = long.MaxValue } } };
                        num = JsonConvert.DeserializeAnonymousType(json, ewbNoTemplate).results.message.EwbNo;
                    }

                    AckNo = results.message.AckNo;
                    AckDt = results.message.AckDt;
                    Irn = results.message.Irn;
                    SignedQRCode = results.message.SignedQRCode;
                    // For example, EwbNo 123456789012 with EwbDt present gives "123456789012".
                    // With EwbDt empty, or a number of 0 or less, EwbNo becomes "".
                    EwbNo = num > 0 ? num.ToString() : "";
                    EwbDt = results.message.EwbDt;
                    EwbValidTill = results.message.EwbValidTill;
                    EinvoicePdf = results.message.EinvoicePdf;
                    EwaybillPdf = results.message.EwaybillPdf;
                    Remarks = results.message.Remarks;
                    alert = results.message.alert;
                    error = results.message.error;

                    IsValid = true;
                }
                catch (System.Exception e)
                {
                    IsValid = false;
                    ExceptionMessage.ShowError(e, "Generate IRN");
                }
            }
        }
        public string CancelDate = "";
        /// <summary>
        /// Uses the same two-stage pattern as GenerateIRN. A non-"Success" status leaves Irn and
        /// CancelDate as they were and returns with IsValid true.
        /// </summary>
        public void CancelIRN(string json)
        {
            try
            {
                var template = new { results = new { errorMessage = "", status = "", code = 0 } };
                var results = JsonConvert.DeserializeAnonymousType(json, template).results;
                errorMessage = results.errorMessage;
                status = results.status;
                code = results.code;

                IsValid = true;
            }
            catch (System.Exception)
            {
                IsValid = false;
            }
            if (IsValid && status == "Success")
            {
                IsValid = false;

                try
                {
                    // Only Irn and CancelDate are taken from the message. Other members of the
                    // reply are ignored.
                    var template = new { results = new { message = new { Irn = "", CancelDate = "" } } };
                    var results = JsonConvert.DeserializeAnonymousType(json, template).results;

                    Irn = results.message.Irn;
                    CancelDate = results.message.CancelDate;

                    IsValid = true;
                }
                catch (System.Exception e)
                {
                    IsValid = false;
                    ExceptionMessage.ShowError(e, "Cancel IRN");
                }
            }
        }
        /// <summary>
        /// Uses the same two-stage pattern. Here EwbNo is read straight from the long-typed
        /// template, with no check on EwbDt or on the sign of the number.
        /// </summary>
        public void EWayIRN(string json)
        {
            try
            {
                var template = new { results = new { errorMessage = "", status = "", code = 0 } };
                var results = JsonConvert.DeserializeAnonymousType(json, template).results;

                errorMessage = results.errorMessage;
                status = results.status;
                code = results.code;

                IsValid = true;
            }
            catch (System.Exception)
            {
                IsValid = false;
            }

            if (IsValid && status == "Success")
            {
                IsValid = false;

                try
                {
                    var template = new { results = new { message = new { EwbNo = long.MaxValue, EwbDt = "", EwbValidTill = "", EwaybillPdf = "" } } };
                    var results = JsonConvert.DeserializeAnonymousType(json, template).results.message;

                    // A JSON null or a non-numeric EwbNo makes deserialisation throw into the
                    // catch below, which sets IsValid false and shows the error.
                    EwbNo = results.EwbNo.ToString();
                    EwbDt = results.EwbDt;
                    EwbValidTill = results.EwbValidTill;
                    EwaybillPdf = results.EwaybillPdf;

                    IsValid = true;
                }
                catch (System.Exception e)
                {
                    IsValid = false;
                    ExceptionMessage.ShowError(e, "eWay Bill");
                }
            }
        }
        /// <summary>
        /// Fills the fields from a stored-invoice lookup. The status stage and the EwbDt-guarded
        /// e-way number match GenerateIRN.
        /// </summary>
        public void GetInvoice(string json)
        {
            try
            {
                var template = new { results = new { errorMessage = "", status = "", code = 0 } };
                var results = JsonConvert.DeserializeAnonymousType(json, template).results;
                errorMessage = results.errorMessage;
                status = results.status;
                code = results.code;

                IsValid = true;
            }
            catch (System.Exception)
            {
                IsValid = false;
            }

            if (IsValid && status == "Success")
            {
                IsValid = false;

                try
                {
                    long num = 0;

                    // Message members not listed in this template are not read. EinvoicePdf,
                    // EwaybillPdf, Remarks, alert and error keep the values from any earlier call
                    // on this instance.
                    var template = new { results = new { message = new { AckNo = long.MinValue, AckDt = "", Irn = "", SignedQRCode = "", EwbNo = "", EwbDt = "", EwbValidTill = "" } } };
                    var results = JsonConvert.DeserializeAnonymousType(json, template).results;

                    if (!string.IsNullOrEmpty(results.message.EwbDt))
                    {
                        var ewbNoTemplate = new { results = new { message = new { EwbNo = long.MaxValue } } };
                        num = JsonConvert.DeserializeAnonymousType(json, ewbNoTemplate).results.message.EwbNo;
                    }

                    AckNo = results.message.AckNo;
                    AckDt = results.message.AckDt;
                    Irn = results.message.Irn;
                    SignedQRCode = results.message.SignedQRCode;
                    // Follows the same rule as GenerateIRN: a number that is not positive, or that
                    // has no e-way date, gives an empty EwbNo.
                    EwbNo = num > 0 ? num.ToString() : "";
                    EwbDt = results.message.EwbDt;
                    EwbValidTill = results.message.EwbValidTill;

                    IsValid = true;
                }
                catch (System.Exception e)
                {
                    IsValid = false;
                    ExceptionMessage.ShowError(e, "Get eInvoice");
                }
            }
        }
    }
    
    /// <summary>
    /// Property initialisers read the credentials from Settings each time an instance is created,
    /// so changes to Settings apply to the next token request.
    /// </summary>
    public class milToken
    {
        public string username { get; set; } = Settings.E_UserName;
        public string password { get; set; } = Settings.E_Password;
        public string client_id { get; set; } = Settings.E_ClientID;
        public string client_secret { get; set; } = Settings.E_ClientSecret;
        public string grant_type { get; set; } = "password";
    }
    /// <summary>
    /// The default reason and remarks are serialised unless the caller replaces them. access_token,
    /// user_gstin and irn must be set before the call.
    /// </summary>
    public class milCancelInvoice
    {
        public string access_token { get; set; }
        public string user_gstin { get; set; }
        public string irn { get; set; }
        public string cancel_reason { get; set; } = "1";
        public string cancel_remarks { get; set; } = "Wrong entry";
    }
    /// <summary>
    /// Property names match the JSON keys sent to the e-way endpoint. A distance left null is
    /// serialised as JSON null.
    /// </summary>
    public class milIrnEWay
    {
        public string data_source { get; set; } = "erp";
        public string access_token { get; set; }
        public string user_gstin { get; set; }
        public string irn { get; set; }
        public string transporter_id { get; set; }
        public string transportation_mode { get; set; }
        public string transporter_document_number { get; set; }
        public string transporter_document_date { get; set; }
        
        public string vehicle_number { get; set; }
        public int? distance { get; set; }
        public string vehicle_type { get; set; }
        public string transporter_name { get; set; }

        /// <summary>
        /// This needs D.TransInfoRow to hold SHIPMETHOD, DISTANCE, TRANSDOC and VEHICLE. A DBNull
        /// value leaves the matching field null.
        /// </summary>
        public void FillData(DocumentData D)
        {
            // Copies the shared static token as it is at this moment. If GetTokenAsync has not yet
            // run, this is an empty string.
            access_token = mileInvoice.Token;
            user_gstin = Settings.Global.eInvoiceSubscriber;
            data_source = "erp";
            irn = D.IRN;
            // Without a transporter, transporter_id and transporter_name keep their current
            // values, which is null on a new instance.
            if (D.Transporter != null)
            {
                transporter_id = D.Transporter.TransIN;
                transporter_name = D.Transporter.Name;
            }

            // ToString turns a DBNull into an empty string, so SHIPMETHOD never leaves
            // transportation_mode null.
            transportation_mode = D.TransInfoRow["SHIPMETHOD"].ToString();
            // The unboxing cast needs the column to hold a boxed int. A value of any other type
            // throws InvalidCastException.
            if (D.TransInfoRow["DISTANCE"] != System.DBNull.Value) distance = (int)D.TransInfoRow["DISTANCE"];
            // The as cast gives null for DBNull or for any non-string value instead of throwing.
            transporter_document_number = D.TransInfoRow["TRANSDOC"] as string;

            if (D.TransInfoRow["TRANSDATE"] != System.DBNull.Value) transporter_document_date = milInvoice.GetDate((System.DateTime)D.TransInfoRow["TRANSDATE"]);

            vehicle_number = D.TransInfoRow["VEHICLE"] as string;
            vehicle_type = "R";
            // Falls back to "R" when no vehicle type is attached. Otherwise the type's ShortName
            // is sent with surrounding whitespace trimmed.
            if (D.VehicleType != null) vehicle_type = D.VehicleType.ShortName.Trim();
        }
    }
}
