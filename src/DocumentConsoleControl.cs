/*
 * Decides whether the document console is offered and maps configured service codes to CommAPI
 * values. The tooltip and the dialog are both gated on Settings.Global.CountryName matching INDIA
 * in any letter case. GetToolTip returns empty text elsewhere, and CallDocumentConsole then does
 * nothing.
 */
using System.Windows;

namespace Dorleno
{
    public static class DocumentConsoleControl
    {
        #region Call Document Console Window

        public static string GetToolTip()
        {
            string TT = @"";
            // ToUpper makes the test case-insensitive, so "India" and "india" both pass.
            if (Settings.Global.CountryName.ToUpper() == @"INDIA")
            {
                TT = @"Document Console" + "\n\n" + @"Utility to Print, Send eMail," + "\n" + @"Generate IRN or eWay Bill";
            }
            return TT;
        }

        public static void CallDocumentConsole(Window window, ReportParams reportParams)
        {
            if (Settings.Global.CountryName.ToUpper() == @"INDIA")
            {
                var TC = new Communication.TransComm
                {
                    Params = reportParams,
                    Owner = window
                };
                // ShowDialog blocks until the TransComm window closes, and the window is owned by
                // the caller's window.
                TC.ShowDialog();
            }
        }

        public static CommAPI GeteInvoiceAPI()
        {
            var NAPI = CommAPI.None;
            // Only the exact, case-sensitive code MIL selects MILIndia; null, empty or any other
            // value stays None.
            if (!string.IsNullOrEmpty(Settings.E_API) && (Settings.E_API == @"MIL"))
            {
                NAPI = CommAPI.MILIndia;
            }
            return NAPI;
        }
        public static CommAPI GeteWayBillAPI()
        {
            var EAPI = CommAPI.None;
            if (!string.IsNullOrEmpty(Settings.W_API) && (Settings.W_API == @"MIL"))
            {
                EAPI = CommAPI.MILIndia;
            }
            return EAPI;
        }
        #endregion
    }
}
