using System;
using System.Data;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// Parameters handed by FinancialStatements to the trial balance, profit and loss, balance
    /// sheet and schedule windows: the tables and stock values built there, plus the group a
    /// schedule opens on.
    /// </summary>
    public class FSParams
    {
        /// <summary>"O" opening or "C" closing trial balance, "P" profit and loss, "B" balance sheet.</summary>
        public string Type;
        /// <summary>Report (closing) date.</summary>
        public DateTime Date;
        /// <summary>Start of the period: the financial year's start date.</summary>
        public DateTime StartDate = Settings.StartDate ?? DateTime.Today;
        public decimal OStock;
        public decimal CStock;
        public decimal DOStock;
        public decimal DCStock;
        public DataTable Accounts;
        public DataTable Adjustments;
        public DataTable Groups;
        /// <summary>Group (and its name) whose accounts a schedule lists.</summary>
        public int AccountGroup;
        public string AccountGroupName;

        /// <summary>The statement's title, from its Type.</summary>
        public string Name
        {
            get
            {
                switch (Type)
                {
                    case "O": return "Opening Trial Balance";
                    case "C": return "Closing Trial Balance";
                    case "P": return "Profit and Loss";
                    case "B": return "Balance Sheet";
                    default: return "Financial Statement";
                }
            }
        }
    }
}
