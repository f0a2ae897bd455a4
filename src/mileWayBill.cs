/*
 * Talks to the e-way bill web service. Each async method serializes a request object and posts it,
 * except the lookup, which sends a GET with the token in the query. It keeps the raw Request and
 * Response and hands the response to a matching parser that fills the result fields. Token and its
 * expiry are static, so GetTokenAsync must succeed before the other calls, which carry Token in
 * their bodies or query. Each parser reads results.status first and then reads message as an
 * object on "Success" or as plain text otherwise.
 */
using System.Net.Http;
using System.Text;

using Newtonsoft.Json;

namespace Dorleno;

public class mileWayBill
{
	public static string Title = "e-Way Bill";
	/// <summary>
	/// Shared by all instances, so one successful token request serves every later call. An
	/// empty Token, or one whose lifetime has passed, leads to a new token request.
	/// </summary>
	public static string Token = "";
	/// <summary>
	/// Seconds from the last token response; TokenExpiry is the UTC time derived from it.
	/// </summary>
	public static int Expires = 0;
	private static System.DateTime TokenExpiry = System.DateTime.MinValue;

	public string Request = "";
	public string Response = "";

	/// <summary>
	/// False when the HTTP step threw. In that case no parser runs and the method returns IsValid
	/// unchanged.
	/// </summary>
	public bool Done;

	public string access_token = "";
	public int expires_in;
	public string token_type = "";
	public string error = "";
	public string error_description = "";

	public long ewayBillNo;
	public string ewayBillDate = "";
	public string validUpto = "";
	public string alert = "";
	public string url = "";

	public string status = "";
	public int code;
	public string requestId = "";
	public string message = "";
	public string vehUpdDate = "";

	public string cancelDate = "";
	public string ewaybillstatus = "";

	/// <summary>
	/// True once a response has been parsed, even when its status is not "Success", so callers must
	/// also check status. It is not reset at the start of a call, so after a failed request it
	/// still holds the previous result.
	/// </summary>
	public bool IsValid;

	/// <summary>
	/// With an unexpired Token already held, this returns true without any network call.
	/// Otherwise it posts the credentials and lets AccessToken set IsValid.
	/// </summary>
	public async Task<bool> GetTokenAsync()
	{
		// A token is reused until the UTC clock passes TokenExpiry; with expires_in 3600, calls in
		// the next hour skip the request.
		if (string.IsNullOrEmpty(Token) || System.DateTime.UtcNow >= TokenExpiry)
		{
			try
			{
				milEwayToken EW = new milEwayToken();
				Request = JsonConvert.SerializeObject(EW, Formatting.Indented);

				var Request_ = new StringContent(Request, Encoding.UTF8, "application/json");

				string URL = "https://pro.mastersindia.co/oauth/access_token";

				// With DetailedError on, the URL is saved through Utility.SaveTextFile before
				// posting.
				if (Settings.Global.DetailedError)
				{
					Utility.SaveTextFile("URL\n" + URL, "TextData");
				}

				using var httpClient = new HttpClient();
				using var response = await httpClient.PostAsync(URL, Request_);
				Response = await response.Content.ReadAsStringAsync();

				// Done only means a response body was read; PostAsync does not throw on an HTTP
				// error status, so such a body still reaches the parser.
				Done = true;
			}
			catch (System.Exception ex)
			{
				Done = false;
				ExceptionMessage.ShowError(ex, mileInvoice.Title);
			}
			if (Done)
			{
				this.AccessToken(Response);
			}
		}
		else
		{
			IsValid = true;
		}
		return IsValid;
	}

	public async Task<bool> GenerateEwayAsync(milBill B)
	{
		try
		{
			Request = JsonConvert.SerializeObject(B, Formatting.Indented);

			var Request_ = new StringContent(Request, Encoding.UTF8, "application/json");

			string URL = "https://pro.mastersindia.co/ewayBillsGenerate";

			if (Settings.Global.DetailedError)
			{
				Utility.SaveTextFile("URL\n" + URL + "\nJSON\n"
					+ Request, "TextData");
			}

			using var httpClient = new HttpClient();
			using var response = await httpClient.PostAsync(URL, Request_);
			Response = await response.Content.ReadAsStringAsync();

			Done = true;
		}
		catch (System.Exception ex)
		{
			Done = false;
			ExceptionMessage.ShowError(ex, mileInvoice.Title);
		}
		if (Done)
		{
			GenerateEway(Response);
		}
		return IsValid;
	}

	public async Task<bool> CancelEwayAsync(mileWayCancel B)
	{
		try
		{
			Request = JsonConvert.SerializeObject(B, Formatting.Indented);

			var Request_ = new StringContent(Request, Encoding.UTF8, "application/json");

			string URL = "https://pro.mastersindia.co/ewayBillCancel";

			if (Settings.Global.DetailedError)
			{
				Utility.SaveTextFile("URL\n" + URL + "\nJSON\n"
					+ Request, "TextData");
			}

			using var httpClient = new HttpClient();
			using var response = await httpClient.PostAsync(URL, Request_);
			Response = await response.Content.ReadAsStringAsync();

			Done = true;
		}
		catch (System.Exception ex)
		{
			Done = false;
			ExceptionMessage.ShowError(ex, mileInvoice.Title);
		}
		if (Done)
		{
			CancelEway(Response);
		}
		return IsValid;
	}

	public async Task<bool> EwayVehicleAsync(mileWayVehicle B)
	{
		try
		{
			Request = JsonConvert.SerializeObject(B, Formatting.Indented);
			// This call also writes the request to J.TXT in the current directory when
			// DetailedError is on.
			if (Settings.Global.DetailedError) System.IO.File.WriteAllText("J.TXT", Request);

			var Request_ = new StringContent(Request, Encoding.UTF8, "application/json");

			string URL = "https://pro.mastersindia.co/updateVehicleNumber";

			if (Settings.Global.DetailedError)
			{
				Utility.SaveTextFile("URL\n" + URL + "\nJSON\n"
					+ Request, "TextData");
			}

			using var httpClient = new HttpClient();
			using var response = await httpClient.PostAsync(URL, Request_);
			Response = await response.Content.ReadAsStringAsync();

			Done = true;
		}
		catch (System.Exception ex)
		{
			Done = false;
			ExceptionMessage.ShowError(ex, mileInvoice.Title);
		}
		if (Done)
		{
			EwayVehicle(Response);
		}
		return IsValid;
	}

	public async Task<bool> GetEwayAsync(string eWayBillNo)
	{
		try
		{
			// Token, subscriber GSTIN and bill number are inserted into the query string as given
			// by string.Format.
			string URL = string.Format(
				"https://pro.mastersindia.co/getEwayBillData?" +
				"access_token={0}&action=GetEwayBill&gstin={1}&eway_bill_number={2}",
				Token, Settings.Global.eWaySubscriber, eWayBillNo);

			Request = URL;

			if (Settings.Global.DetailedError)
			{
				Utility.SaveTextFile("URL\n" + URL, "TextData");
			}

			using var httpClient = new HttpClient();
			using var response = await httpClient.GetAsync(URL);
			Response = await response.Content.ReadAsStringAsync();

			Done = true;
		}
		catch (System.Exception ex)
		{
			Done = false;
			ExceptionMessage.ShowError(ex, mileInvoice.Title);
		}
		if (Done)
		{
			GetEway(Response);
		}
		return IsValid;
	}

	public void AccessToken(string json)
	{
		try
		{
			var abc = new
			{
				access_token = "",
				expires_in = 0,
				error = "",
				error_description = ""
			};
			// Only these four properties are read; the template object fixes their types, not
			// their values.
			var result = JsonConvert.DeserializeAnonymousType(json, abc);

			access_token = result.access_token;
			expires_in = result.expires_in;
			error = result.error;
			error_description = result.error_description;

			// IsValid becomes true whenever the JSON parses, even if it holds error and
			// error_description, and TokenExpiry is set to now plus expires_in seconds.
			Token = access_token;
			Expires = expires_in;
			TokenExpiry = System.DateTime.UtcNow.AddSeconds(expires_in);

			IsValid = true;
		}
		catch (System.Exception ex)
		{
			IsValid = false;
			ExceptionMessage.ShowError(ex, "Access Token");
		}
	}

	public void GenerateEway(string json)
	{
		try
		{
			var anon = new
			{
				results = new
				{
					status = "",
					code = 0,
					requestId = ""
				}
			};
			// The first pass reads only status, code and requestId. A parse failure here is
			// swallowed and leaves IsValid as it was, so the second pass runs only if IsValid is
			// already true.
			var result = JsonConvert.DeserializeAnonymousType(json, anon);

			status = result.results.status;
			code = result.results.code;
			requestId = result.results.requestId;

			IsValid = true;
		}
		catch (System.Exception) { }

		// IsValid is cleared and set again only when the status-specific second pass parses.
		if (IsValid)
		{
			IsValid = false;
			try
			{
				// Only the exact text "Success" reads message as an object; any other status reads
				// it as a string into message.
				if (status == "Success")
				{
					var anon = new
					{
						results = new
						{
							message = new
							{
								ewayBillNo = long.MinValue,
								ewayBillDate = "",
								validUpto = "",
								alert = "",
								error = "",
								url = ""
							}
						}
					};
					var result = JsonConvert.DeserializeAnonymousType(json, anon);

					ewayBillNo = result.results.message.ewayBillNo;
					ewayBillDate = result.results.message.ewayBillDate;
					validUpto = result.results.message.validUpto;
					alert = result.results.message.alert;
					error = result.results.message.error;
					url = result.results.message.url;

					IsValid = true;
				}
				else
				{
					var anon = new
					{
						results = new
						{
							message = ""
						}
					};
					var result = JsonConvert.DeserializeAnonymousType(json, anon);

					message = result.results.message;
					IsValid = true;
				}
			}
			catch (System.Exception ex)
			{
				IsValid = false;
				ExceptionMessage.ShowError(ex, "Generate eWay Bill");
			}
		}
	}

	public void CancelEway(string json)
	{
		try
		{
			var anon = new
			{
				results = new
				{
					status = "",
					code = 0
				}
			};
			var result = JsonConvert.DeserializeAnonymousType(json, anon);

			status = result.results.status;
			code = result.results.code;

			IsValid = true;
		}
		catch (System.Exception) { }

		if (IsValid)
		{
			IsValid = false;
			try
			{
				if (status == "Success")
				{
					var anon = new
					{
						results = new
						{
							message = new
							{
								ewayBillNo = "",
								cancelDate = ""
							}
						}
					};
					var result = JsonConvert.DeserializeAnonymousType(json, anon);

					// Cancel returns the bill number as text, and a long.Parse failure lands in
					// the catch, which clears IsValid and shows the error.
					ewayBillNo = long.Parse(result.results.message.ewayBillNo);
					cancelDate = result.results.message.cancelDate;

					IsValid = true;
				}
				else
				{
					var anon = new
					{
						results = new
						{
							message = ""
						}
					};
					var result = JsonConvert.DeserializeAnonymousType(json, anon);

					message = result.results.message;
					IsValid = true;
				}
			}
			catch (System.Exception ex)
			{
				IsValid = false;
				ExceptionMessage.ShowError(ex, "Cancel eWay Bill");
			}
		}
	}

	public void GetEway(string json)
	{
		try
		{
			var anon = new
			{
				results = new
				{
					status = "",
					code = 0
				}
			};
			var result = JsonConvert.DeserializeAnonymousType(json, anon);

			status = result.results.status;
			code = result.results.code;

			IsValid = true;
		}
		catch (System.Exception) { }

		if (IsValid)
		{
			IsValid = false;
			try
			{
				if (status == "Success")
				{
					// The lookup response uses its own names, such as eway_bill_number, which are
					// mapped into the same result fields that generation fills.
					var anon = new
					{
						results = new
						{
							message = new
							{
								eway_bill_number = long.MinValue,
								eway_bill_date = "",
								eway_bill_valid_date = "",
								eway_bill_status = ""
							}
						}
					};
					var result = JsonConvert.DeserializeAnonymousType(json, anon);

					ewayBillNo = result.results.message.eway_bill_number;
					ewayBillDate = result.results.message.eway_bill_date;
					validUpto = result.results.message.eway_bill_valid_date;
					ewaybillstatus = result.results.message.eway_bill_status;

					IsValid = true;
				}
				else
				{
					var anon = new
					{
						results = new
						{
							message = ""
						}
					};
					var result = JsonConvert.DeserializeAnonymousType(json, anon);

					message = result.results.message;
					IsValid = true;
				}
			}
			catch (System.Exception ex)
			{
				IsValid = false;
				ExceptionMessage.ShowError(ex, "Get eWay Bill");
			}
		}
	}

	public void EwayVehicle(string json)
	{
		try
		{
			var anon = new
			{
				results = new
				{
					status = "",
					code = 0
				}
			};
			var result = JsonConvert.DeserializeAnonymousType(json, anon);

			status = result.results.status;
			code = result.results.code;

			IsValid = true;
		}
		catch (System.Exception) { }

		if (IsValid)
		{
			IsValid = false;
			try
			{
				if (status == "Success")
				{
					var anon = new
					{
						results = new
						{
							message = new
							{
								vehUpdDate = "",
								validUpto = "",
								url = ""
							}
						}
					};
					var result = JsonConvert.DeserializeAnonymousType(json, anon);

					// A vehicle update yields its own update date plus a new validUpto and url.
					vehUpdDate = result.results.message.vehUpdDate;
					validUpto = result.results.message.validUpto;
					url = result.results.message.url;

					IsValid = true;
				}
				else
				{
					var anon = new
					{
						results = new
						{
							message = ""
						}
					};
					var result = JsonConvert.DeserializeAnonymousType(json, anon);

					message = result.results.message;
					IsValid = true;
				}
			}
			catch (System.Exception ex)
			{
				IsValid = false;
				ExceptionMessage.ShowError(ex, "Vehicle Details");
			}
		}
	}
}
