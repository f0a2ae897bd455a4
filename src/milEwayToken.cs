/*
 * Credential body for GetTokenAsync, copied from Settings when an instance is created and posted
 * as JSON with a fixed password grant type.
 */
using Newtonsoft.Json;

namespace Dorleno;

public class milEwayToken
{
	public string username { get; set; } = Settings.W_UserName;
	public string password { get; set; } = Settings.W_Password;
	public string client_id { get; set; } = Settings.W_ClientID;
	public string client_secret { get; set; } = Settings.W_ClientSecret;
	public string grant_type { get; set; } = "password";
}
