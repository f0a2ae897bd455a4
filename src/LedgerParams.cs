/*
 * Carries the account, date range and location for one ledger print run, plus flags the caller
 * reads and sets.
 */
using System;
using System.Windows;

namespace Dorleno
{
    /// <summary>
    /// Ledger Print Parameters
    /// </summary>
    public class LedgerParams
    {
        /// <summary>
        /// Takes the first entry of GeneralLists.TopAccounts and the Settings date range, so both
        /// must already be loaded.
        /// </summary>
        public LedgerParams()
        {
            Account = GeneralLists.TopAccounts[0].ID;
            AccountName = GeneralLists.TopAccounts[0].Name;
            Start = Settings.StartDate.Value;
            End = Settings.EndDate.Value;
            Editable = true;
            Ledger = true;
        }

        /// <summary>
        /// Leaves Editable, Ledger and DrawReport false and Location 0.
        /// </summary>
        public LedgerParams(int account, string accountName, DateTime start, DateTime end)
        {
            Account = account;
            AccountName = accountName;
            Start = start;
            End = end;
        }

        public int Account;
        public string AccountName;
        public DateTime Start;
        public DateTime End;
        public int Location;
        public string LocationName = "All";
        public bool Editable;        
        public bool Ledger;
        public bool IsValid = true;
        public bool DrawReport;
    }
}
