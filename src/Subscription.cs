/*
 * Holds the current company's subscription data in static properties. ReadActivation copies that
 * data into RegUser as a subscription. ActivationMessage reports the days left before expiry or,
 * once expired, the end of the viewing period. RegUser.ValidateDate reads GracePeriod to accept
 * document dates a few days past expiry.
 */
using System;
using System.Windows;
namespace Dorleno
{
    public static class Subscription
    {
        public static int GracePeriod { get; set; } = 3;
        public static int TerminationPeriod { get; set; } = 30;

        public static int ComId { get; set; } = 0;
        public static int ComKey { get; set; } = 0;
        public static string eMail { get; set; } = "";
        public static string ConnectionString { get; set; } = "";
        public static int UserMode { get; set; } = -1;
        public static int Users { get; set; } = 0;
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
        /// Needs a non-empty connection string and an expiry date. Neither value is checked beyond
        /// being present.
        /// </summary>
        public static bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(ConnectionString))
                    return false;
                return Expiry.HasValue;
            }
        }

        /// <summary>
        /// Sets Users to 1, although its initial value is 0.
        /// </summary>
        public static void Reset()
        {
            ComId = 0;
            ComKey = 0;
            eMail = "";
            ConnectionString = "";
            UserMode = -1;
            Users = 1;
            Expiry = default(DateTime?);
            ISOTwoCode = "";
            MCredit = 0;
            ECredit = 0;
        }

        /// <summary>
        /// Replaces all of RegUser's state with this class's values and always marks it as a
        /// subscription. BootStrap also shows the expiry message.
        /// </summary>
        public static void ReadActivation(bool BootStrap)
        {
            RegUser.Reset();
            RegUser.ID = Subscription.ComId;
            RegUser.eMail = Subscription.eMail;
            RegUser.Name = Subscription.eMail;
            RegUser.UserMode = Subscription.UserMode;
            RegUser.IsSubscription = true;
            RegUser.Expiry = Subscription.Expiry;
            RegUser.ISOTwoCode = Subscription.ISOTwoCode;
            RegUser.MCredit = Subscription.MCredit;
            RegUser.ECredit = Subscription.ECredit;
            if (BootStrap)
                ActivationMessage();
        }

        /// <summary>
        /// Expects Expiry to have a value, since both branches read Expiry.Value. An expiry 12 days
        /// after today shows "(in 12 days)", and an expiry of today still counts as not expired.
        /// After expiry, viewing is offered until Expiry plus TerminationPeriod, which is 30 days
        /// by default.
        /// </summary>
        public static void ActivationMessage()
        {
            DateTime dt = DateTime.Now.GetJustDate();
            string s = "";
            if (Expiry >= dt)
                s = "Subscription expires" + "\non " + Expiry.Value.ToString(Settings.Global.DateFormatString) + " (in " + (Expiry.Value - dt).Days.ToString() + " days)";
            else
                s = "Subscription expired" + "\non " + Expiry.Value.ToString(Settings.Global.DateFormatString) + "." + "\n\nThe compamy may be available for viewing" +
                    "\ndata until " + Expiry.Value.AddDays(TerminationPeriod).ToString(Settings.Global.DateFormatString) + " but you will not be" +
                    "\nable to add or edit new documents.";

            s += "\n\nPlease renew your subscription in time" +
                 "\nto continue working without interruption.";

            AlertBox.MessageBoxEx(s, "Subscription", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
