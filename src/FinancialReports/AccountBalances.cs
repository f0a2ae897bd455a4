using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.FinancialReports
{
    /// <summary>
    /// An account's balances over one financial year, for LedgerBalances. Start loads the
    /// opening balance and the daily debits and credits; Daily and Periodical turn them into
    /// rows. LedgerBalances hands the chosen row back in From and To with ShowTransactions set.
    /// </summary>
    public class AccountBalances
    {
        public int Account;
        public string AccountName;
        public DateTime StartDate;
        public DateTime EndDate;
        /// <summary>Signed balance (debit positive) at the start of StartDate.</summary>
        public decimal OpeningBalance;
        /// <summary>Daily movements: DATE, DEBIT, CREDIT.</summary>
        public DataTable Movements;
        public bool IsValid = false;
        public bool ShowTransactions = false;
        public DateTime From;
        public DateTime To;

        /// <summary>
        /// The period is that of the financial year with the given ID, or the current one when
        /// the year is not in the list.
        /// </summary>
        public AccountBalances(int account, string accountName, int finYear)
        {
            Account = account;
            AccountName = accountName;
            StartDate = Settings.StartDate ?? DateTime.Today;
            EndDate = Settings.EndDate ?? DateTime.Today;
            if (Settings.FinYears != null)
                foreach (FinancialYear Year in Settings.FinYears)
                    if (Year.ID == finYear)
                    {
                        StartDate = Year.StartDate;
                        EndDate = Year.EndDate;
                    }
            From = StartDate;
            To = EndDate;
        }

        /// <summary>
        /// Reads the opening balance and the daily movements of the period; IsValid tells whether
        /// it succeeded.
        /// </summary>
        public void Start()
        {
            IsValid = false;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new SqlCommand("SELECT ONEX.GETACCOUNTBAL (@ACCOUNT, @DATE, @TYPE, @GROUPING)", Connection);
                Command.Parameters.AddWithValue("@ACCOUNT", Account);
                Command.Parameters.AddWithValue("@DATE", StartDate.Date);
                Command.Parameters.AddWithValue("@TYPE", "O");
                Command.Parameters.AddWithValue("@GROUPING", Settings.AccountGrouping);
                object Value = Command.ExecuteScalar();
                OpeningBalance = Value == null || Value == DBNull.Value ? 0m : (decimal)Value;

                Command = new SqlCommand("SELECT DATE, DEBIT, CREDIT FROM ONEX.ADBAL WHERE ACCOUNT = @ACCOUNT AND DATE >= @FROM AND DATE <= @TO ORDER BY DATE;", Connection);
                Command.Parameters.AddWithValue("@ACCOUNT", Account);
                Command.Parameters.AddWithValue("@FROM", StartDate.Date);
                Command.Parameters.AddWithValue("@TO", EndDate.Date);
                Movements = new DataTable();
                new SqlDataAdapter(Command).Fill(Movements);
                IsValid = true;
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Balances");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        /// <summary>One row for each day that has a movement.</summary>
        public List<BalanceRow> Daily()
        {
            List<Tuple<DateTime, DateTime>> Days = new();
            if (Movements != null)
                foreach (DataRow R in Movements.Rows)
                {
                    DateTime Day = ((DateTime)R["DATE"]).Date;
                    if (Days.Count == 0 || Days[Days.Count - 1].Item1 != Day)
                        Days.Add(new Tuple<DateTime, DateTime>(Day, Day));
                }
            return GetRows(Days);
        }

        /// <summary>One row for each week, month or quarter of the period.</summary>
        public List<BalanceRow> Periodical(Period Interval)
        {
            return GetRows(Utility.GetPeriods(StartDate, EndDate, Interval));
        }

        /// <summary>
        /// Sums the movements in each From..To range (both inclusive) and carries the balance
        /// from row to row, starting at OpeningBalance; movements before a range count in its
        /// opening.
        /// </summary>
        public List<BalanceRow> GetRows(List<Tuple<DateTime, DateTime>> Periods)
        {
            List<BalanceRow> Rows = new();
            decimal Balance = OpeningBalance;
            DateTime Last = DateTime.MinValue;
            foreach (Tuple<DateTime, DateTime> P in Periods)
            {
                BalanceRow Row = new BalanceRow { From = P.Item1, To = P.Item2 };
                if (Movements != null)
                    foreach (DataRow R in Movements.Rows)
                    {
                        DateTime Day = ((DateTime)R["DATE"]).Date;
                        decimal Net = (decimal)R["DEBIT"] - (decimal)R["CREDIT"];
                        if (Day > Last && Day < P.Item1)
                            Balance += Net;
                        else if (Day >= P.Item1 && Day <= P.Item2)
                        {
                            Row.Debit += (decimal)R["DEBIT"];
                            Row.Credit += (decimal)R["CREDIT"];
                        }
                    }
                Row.Opening = Math.Abs(Balance);
                Row.OSide = Balance < 0 ? "Cr" : "Dr";
                Balance += Row.Debit - Row.Credit;
                Row.Closing = Math.Abs(Balance);
                Row.CSide = Balance < 0 ? "Cr" : "Dr";
                Last = P.Item2;
                Rows.Add(Row);
            }
            return Rows;
        }
    }
}
