/*
 * Keeps the current license state in static properties and fills it from one of two sources.
 * ReadLicense parses a Base64 XML license file whose trailing text must match a hash of the XML.
 * RegUserSet copies stored settings and checks them against ActRequest.GetHash and an expiry
 * string. Both fall back to Reset, so a failed check leaves ID at 0 and IsValid false. Derived
 * properties turn UserMode, IsSubscription and Expiry into display text and plan checks.
 * ValidateDate rejects dates outside the trial window or past the subscription grace period.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;
namespace Dorleno
{
    public static class RegUser
    {
        /// <summary>
        /// A relative path, so it resolves against the process's current directory.
        /// </summary>
        private static string FileName = "License.lic";
        public static int ID { get; set; } = 0;
        public static string Name { get; set; } = "";
        public static string eMail { get; set; } = "";

        /// <summary>
        /// Stored as an int and cast to UserModes. -1 means no mode, and both loaders turn anything
        /// outside 0–5 into -1 or a reset.
        /// </summary>
        public static int UserMode { get; set; } = -1;

        public static bool IsSubscription { get; set; } = false;

        public static DateTime StartDate { get; set; } = DateTime.Now;

        public static DateTime EndDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Null until RegUserSet or Subscription.ReadActivation sets it. Licensee, LicenseInfo and
        /// ValidateDate read Expiry.Value whenever IsSubscription is true, so the flag and this
        /// value must be set together.
        /// </summary>
        private static DateTime? expiry = default(DateTime?);
        public static DateTime? Expiry
        {
            get { return expiry; }
            set { expiry = value; }
        }

        public static string ISOTwoCode { get; set; } = "";

        public static int MCredit { get; set; } = 0;

        public static int ECredit { get; set; } = 0;

        /// <summary>
        /// Days added to Settings.TrialStart to get the last allowed trial date. Both the start day
        /// and that last day are inside the window.
        /// </summary>
        public static int TrialPeriod = 30;

        /// <summary>
        /// Any positive ID counts as activated, and Reset brings it back to 0.
        /// </summary>
        public static bool IsValid
        {
            get { return ID > 0; }
        }

        /// <summary>
        /// When not activated, returns the mode line, such as "Mode : Trial (…)". When activated,
        /// returns the name, plus the expiry date for subscriptions.
        /// </summary>
        public static string Licensee
        {
            get
            {
                string result = "";
                if (IsValid)
                {
                    result = "This company is activated by " + RegUser.Name;
                    if (IsSubscription)
                        result = result + " [ Expires on " + Expiry.Value.ToString(Settings.Global.DateFormatString) + " ]";
                }
                else
                    result = Mode;

                return result;
            }
        }

        public static string Mode
        {
            get
            {
                return "Mode : " + GetMode();
            }
        }

        /// <summary>
        /// Returns an empty string when not activated. The country comes from Country, which looks
        /// up ISOTwoCode.
        /// </summary>
        public static string LicenseInfo
        {
            get
            {
                string result = "";
                if (IsValid)
                {
                    result = "This company is activated by\n" + eMail + "\nCompany id : " + ID.ToString() + "\nCountry : " + RegUser.Country;
                    result += "\nMessage credit : " + MCredit.ToString();
                    result += "\nEway/eInvoice credit : " + ECredit.ToString();
                    if (IsSubscription)
                        result += "\nSubscription expires on : " + Expiry.Value.ToString(Settings.Global.DateFormatString);
                    result += "\n(Information updated at last login)";
                }
                return result;
            }
        }

        public static bool IsTrialMode
        {
            get
            {
                if (CurrentMode == UserModes.Trial)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// False in trial mode and when no code is stored. Otherwise it compares the license code
        /// with the configured country's code.
        /// </summary>
        public static bool IsSameCountry
        {
            get
            {
                if (!IsTrialMode && !string.IsNullOrEmpty(ISOTwoCode) && ISOTwoCode == Settings.Country.ISOTwoCode)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// An unchecked cast of UserMode, so any stored int becomes a UserModes value.
        /// </summary>
        public static UserModes CurrentMode
        {
            get { return (UserModes)UserMode; }
        }

        /// <summary>
        /// Searches Utility.GetRegions for the stored code. Returns "Unknown" in trial mode, for an
        /// empty code, or when no region matches.
        /// </summary>
        public static string Country
        {
            get
            {
                if (!IsTrialMode && !string.IsNullOrEmpty(ISOTwoCode))
                {
                    foreach (RegionData r in Utility.GetRegions())
                        if (r.ISOTwoCode == ISOTwoCode)
                            return r.Name;
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// Empty unless the user is in trial mode and a trial period is set. The range runs from
        /// TrialStart to TrialStart plus TrialPeriod days.
        /// </summary>
        public static string TrialPeriodString
        {
            get
            {
                if (IsTrialMode)
                    if (Settings.TrialPeriod)
                        return Settings.TrialStart.Value.ToLongDateString() + " to " + Settings.TrialStart.Value.AddDays(TrialPeriod).ToLongDateString();
                return "";
            }
        }

        public static bool IsSingleUser
        {
            get
            {
                if (CurrentMode == UserModes.BasicSingle || CurrentMode == UserModes.StandardSingle)
                    return true;
                return false;
            }
        }

        public static bool IsBasic
        {
            get
            {
                if (CurrentMode == UserModes.BasicSingle || CurrentMode == UserModes.BasicMulti)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Throws DorlenoException for a disallowed date and returns quietly otherwise, including
        /// for activated users who have no subscription. In trial mode the date must lie between
        /// TrialStart and TrialStart plus 30 days, and with no trial period chosen every date is
        /// rejected. For subscriptions, dates up to Expiry plus GracePeriod pass. With the default
        /// 3-day grace, a midnight date three days after expiry passes and one four days after
        /// throws.
        /// </summary>
        public static void ValidateDate(DateTime Date)
        {
            if (IsTrialMode)
            {
                if (Settings.TrialPeriod)
                {
                    if (Date < Settings.TrialStart.Value || Date > Settings.TrialStart.Value.AddDays(TrialPeriod))
                        throw new DorlenoException(Mode + "\nPlease select a date within this period !");
                }
                else
                    throw new DorlenoException(Mode + "\nTrial period is not selected !!!");
            }
            else if (IsSubscription)
            {
                if (Date > Expiry.Value.AddDays(Subscription.GracePeriod))
                    throw new DorlenoException("Subscription\nexpired on " + Expiry.Value.ToString(Settings.Global.DateFormatString) + " !\n\n" + "Please renew your subscription\nto add or edit new documents.");
            }
        }

        /// <summary>
        /// Leaves MCredit and ECredit unchanged, so credits loaded earlier survive a reset.
        /// </summary>
        public static void Reset()
        {
            ID = 0;
            Name = "";
            eMail = "";
            UserMode = -1;
            IsSubscription = false;
            StartDate = DateTime.Now;
            EndDate = DateTime.Now;
            Expiry = default(DateTime?);
            ISOTwoCode = "";
        }

        /// <summary>
        /// Fields missing from the file keep the values they had before the call, because no reset
        /// runs first. A missing file skips the parse, but the country check in finally still runs.
        /// </summary>
        public static void ReadLicense()
        {
            string Xml;
            string sData;
            string sHash;
            string sDecHash;

            try
            {
                if (File.Exists(FileName))
                {
                    Xml = File.ReadAllText(FileName);
                    sHash = "</LICENSE>";
                    // The file holds Base64 text. Decoded, it is XML followed directly by a hash
                    // string, and the split point is the end of the closing LICENSE tag.
                    Xml = Utility.Base64StringToString(Xml);

                    sDecHash = Xml.Substring(Xml.IndexOf(sHash) + sHash.Length);
                    sData = Xml.Substring(0, Xml.IndexOf(sHash) + sHash.Length);

                    // The recomputed hash of the XML part must equal the stored text exactly. Any
                    // mismatch throws, and the catch resets the state.
                    sHash = Utility.ComputeRawHash(sData);
                    if (sDecHash == sHash)
                    {
                        // Descendants visits elements at every depth, so a known tag name is
                        // applied wherever it appears. Unknown tags are ignored, and a repeated
                        // tag keeps its last value.
                        foreach (XElement d in XDocument.Parse(sData).Descendants())
                        {
                            switch (d.Name.LocalName)
                            {
                                case "KEY":
                                    // int.Parse throws on text that is not a number, and the whole
                                    // license is then reset through the catch.
                                    RegUser.ID = int.Parse(d.Value);
                                    break;
                                case "NAME":
                                    RegUser.Name = d.Value;
                                    break;
                                case "EMAIL":
                                    RegUser.eMail = d.Value;
                                    break;
                                case "MODE":
                                    RegUser.UserMode = int.Parse(d.Value);
                                    // An out-of-range mode becomes -1 instead of failing the load.
                                    if (RegUser.UserMode < 0 || RegUser.UserMode > 5)
                                        RegUser.UserMode = -1;
                                    break;
                                case "SUBSCRIPTION":
                                    RegUser.IsSubscription = d.Value == "Y" ? true : false;
                                    break;
                                case "STARTDATE":
                                    RegUser.StartDate = Utility.GetDateFromString(d.Value);
                                    break;
                                case "ENDDATE":
                                    RegUser.EndDate = Utility.GetDateFromString(d.Value);
                                    break;
                                case "COUNTRY":
                                    RegUser.ISOTwoCode = d.Value;
                                    break;
                            }
                        }
                    }
                    else
                        throw new DorlenoException("Invalid License File !");
                }
            }
            catch (Exception ex)
            {
                Reset();
                ExceptionMessage.ShowError(ex, "License");
            }
            finally
            {
                // Runs after success, failure or a missing file. Any mode other than Trial or
                // PremiumCA is kept only when the license country matches the configured country.
                // After a reset this clears the state again, which changes nothing.
                if (RegUser.CurrentMode != UserModes.Trial && !IsSameCountry && CurrentMode != UserModes.PremiumCA)
                    RegUser.Reset();
            }
        }

        /// <summary>
        /// Maps CurrentMode to a display name, and any value not listed gives "Unknown". Trial
        /// appends the trial date range when a trial period is set.
        /// </summary>
        public static string GetMode()
        {
            string m = "Unknown";
            switch (CurrentMode)
            {
                case UserModes.Trial:
                    m = "Trial" + (Settings.TrialPeriod ? " (" + RegUser.TrialPeriodString + ")" : "");
                    break;
                case UserModes.BasicSingle:
                    m = "Starter (Single User)";
                    break;
                case UserModes.BasicMulti:
                    m = "Starter";
                    break;
                case UserModes.StandardSingle:
                    m = "Growth (Single User)";
                    break;
                case UserModes.StandardMulti:
                    m = "Growth";
                    break;
                case UserModes.PremiumCA:
                    m = "Enterprise (Professionals)";
                    break;
                case UserModes.Premium:
                    m = "Enterprise";
                    break;
            }
            return m;
        }

        /// <summary>
        /// Compares the underlying integers, so it depends on the numeric order of UserModes. The
        /// no-mode value -1 fails any minimum of 0 or more.
        /// </summary>
        public static bool EqualOrAbove(UserModes minimum)
        {
            return (int)CurrentMode >= (int)minimum;
        }

        /// <summary>
        /// Checks only single-user plans. A user who is not the data administrator gets a warning,
        /// and the login's ErrorResult is set to Cancel. Otherwise the login is left untouched.
        /// </summary>
        public static void CheckMode(Login login)
        {
            bool canLog = true;
            string s = "P L E A S E   N O T E\n\n";
            if (canLog && IsSingleUser && !Settings.Global.IsDataAdministrator)
            {
                s += "Current User is " + Settings.UserName + "\nCurrent Mode is " + GetMode() + "\n\nYou must login using Administrator ID and Password\n" +
                        "to continue in " + GetMode() + " mode.";
                MessageBox.Show(s, "Single User Mode", MessageBoxButton.OK, MessageBoxImage.Warning);
                canLog = false;
            }
            if (!canLog)
                login.ErrorResult = ErrorReturnResult.Cancel;
        }

        /// <summary>
        /// Wraps RegUserSet so that any exception, such as an invalid expiry date, resets the state
        /// and is shown instead of propagating.
        /// </summary>
        public static void ReadActivation()
        {
            try
            {
                RegUser.RegUserSet();
            }
            catch (Exception ex)
            {
                RegUser.Reset();
                ExceptionMessage.ShowError(ex, "Activation");
            }
        }

        /// <summary>
        /// A chain of checks that starts from Reset and takes ID from Settings.UserNo. The mode
        /// range, the settings hash, the expiry format and the country can each reset the state in
        /// turn. Each later stage first checks IsValid, so a reset at one stage skips the rest.
        /// </summary>
        public static void RegUserSet()
        {
            int i;
            RegUser.Reset();
            if (!string.IsNullOrEmpty(Settings.UserNo) && int.TryParse(Settings.UserNo, out i))
                RegUser.ID = i;
            if (RegUser.IsValid)
            {
                RegUser.Name = Settings.UserEmail;
                RegUser.eMail = Settings.UserEmail;
                RegUser.UserMode = Settings.UserMode;
                RegUser.ISOTwoCode = Settings.ISO;
                if (RegUser.UserMode < 0 || RegUser.UserMode > 5)
                    RegUser.Reset();
                else if (string.IsNullOrEmpty(Settings.ModeHash) || ActRequest.GetHash() != Settings.ModeHash)
                    RegUser.Reset();
            }
            if (RegUser.IsValid)
            {
                // An empty expiry means an activation with no subscription. A non-empty value must
                // be eight characters: year, month and day as 4, 2 and 2 digits.
                if (!string.IsNullOrEmpty(Settings.Expiry))
                {
                    if (Settings.Expiry.Length != 8)
                        RegUser.Reset();
                    else
                    {
                        int y = 0, m = 0, d = 0;
                        // If any part is not a number, Expiry stays null from the earlier Reset
                        // and the next check resets. Numbers that make no valid date, such as
                        // month 13, throw from the DateTime constructor and are handled by
                        // ReadActivation.
                        if (int.TryParse(Settings.Expiry.Substring(0, 4), out y) && int.TryParse(Settings.Expiry.Substring(4, 2), out m) && int.TryParse(Settings.Expiry.Substring(6, 2), out d))
                            RegUser.Expiry = new DateTime(y, m, d);
                        if (!RegUser.Expiry.HasValue)
                            RegUser.Reset();
                        else
                            RegUser.IsSubscription = true;
                    }
                }
            }

            // Trial and PremiumCA skip the country match. Every other mode must carry the
            // configured country's ISO code, or it is reset with a warning.
            if (RegUser.IsValid && RegUser.CurrentMode != UserModes.Trial && RegUser.CurrentMode != UserModes.PremiumCA)
            {
                if (!RegUser.IsSameCountry)
                {
                    RegUser.Reset();
                    AlertBox.MessageBoxEx("Country does not match !\n[ " + Settings.Country.Name + " ]", "Activation", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            if (RegUser.IsValid && RegUser.IsSubscription)
            {
                // Counts whole days between the two GetJustDate values. For example, 10 gives
                // "will expire in 10 days", and 0 or less gives "expired". The warning appears
                // only below 30 days.
                int Days = (RegUser.Expiry.Value.GetJustDate() - DateTime.Now.GetJustDate()).Days;
                if (Days < 30)
                    AlertBox.MessageBoxEx("Subscription " + (Days <= 0 ? "expired" : "will expire in " + Days.ToString() + " days") + " !" + "\n[ Expiry date : " + RegUser.Expiry.Value.ToString(Settings.Global.DateFormatString) + " ]", "Subscription", MessageBoxButton.OK,
                            MessageBoxImage.Warning);
            }
        }
    }
}
