/*
 * Carries the name, email and company id of an activation request. GetHash joins the stored user
 * settings and hashes them, so RegUserSet can check them against Settings.ModeHash.
 */
using Newtonsoft.Json;
namespace Dorleno
{
    public class ActRequest
    {
        public string name { get; set; }

        public string email { get; set; }

        public string comid { get; set; }

        public static string GetHash()
        {
            return Utility.ComputeHash(Settings.UserEmail + Settings.ComId + Settings.UserNo + Settings.UserMode.ToString() + Settings.ISO + Settings.Expiry);
        }
    }
}
