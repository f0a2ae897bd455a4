/*
 * Accepts a 15-character TIN whose first two characters equal a non-empty StateCode, and only when
 * TINBox.GetGSTINWithCheckSum succeeds and returns exactly the same string.
 */
namespace Dorleno
{
    public static class ValidateTIN
    {
        public static bool India(string TIN, string StateCode)
        {
            bool Valid = false;
            string GSTIN;
            if (TIN.Length == 15 && !string.IsNullOrEmpty(StateCode) && TIN.Substring(0, 2) == StateCode)
            {
                if (TINBox.GetGSTINWithCheckSum(TIN, out GSTIN))
                {
                    if (TIN == GSTIN)
                    {
                        Valid = true;
                    }
                }
            }
            return Valid;
        }
    }
}
