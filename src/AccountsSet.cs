/*
 * Loads account-set rows from ONEX.ACCOUNTSET and maps document type codes onto their accounts.
 * Each row holds six account IDs, and ONEX.GETACCOUNT resolves their names in SQL. GetAccountSets
 * fills a caller-supplied list over a caller-owned connection, while the lookup methods search
 * GeneralLists.AccountsSets first and fall back to GetOne. GetOne opens and closes its own
 * connection and appends any row it reads to GeneralLists.AccountsSets, so the next lookup is
 * served from memory. It throws DorlenoException when it reads nothing. ReadRow is the single
 * place where columns are mapped, shared by the bulk and single-row paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class AccountsSet
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The six ID properties SUI to CNO pair one-to-one with the six ...Name properties, and
        /// GetAccountID and GetAccountName must map each type code to the same pair.
        /// </summary>
        public int SUI { get; set; }
        public int DNI { get; set; }
        public int CNI { get; set; }
        public int SUO { get; set; }
        public int DNO { get; set; }
        public int CNO { get; set; }
        public string SUIName { get; set; }
        public string DNIName { get; set; }
        public string CNIName { get; set; }
        public string SUOName { get; set; }
        public string DNOName { get; set; }
        public string CNOName { get; set; }

        /// <summary>
        /// Uses the given connection without opening or closing it, so the caller owns its
        /// lifetime; any query or cast failure propagates to the caller.
        /// </summary>
        public static void GetAccountSets(SqlConnection Connection, List<AccountsSet> AccountSets)
        {
            // Clearing before the query means a failed Fill leaves the list empty rather than
            // stale, while a failure inside the loop leaves it partly filled.
            AccountSets.Clear();
            string mSQL = "SELECT ACCOUNTSET.*, ONEX.GETACCOUNT(SUI) AS SUINAME, ONEX.GETACCOUNT(DNI) AS DNINAME, ONEX.GETACCOUNT(CNI) AS CNINAME, ONEX.GETACCOUNT(SUO) AS SUONAME, ONEX.GETACCOUNT(DNO) AS DNONAME, ONEX.GETACCOUNT(CNO) AS CNONAME FROM ONEX.ACCOUNTSET";
            SqlCommand mCommand = new SqlCommand(mSQL, Connection);
            DataSet mDataSet = new DataSet();
            SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                AccountsSet mAccountSet = new AccountsSet();
                ReadRow(R, mAccountSet);
                AccountSets.Add(mAccountSet);
            }
        }
        /// <summary>
        /// The direct casts require every listed column to be non-NULL and of the matching type: a
        /// DBNull value throws InvalidCastException, and a missing column throws ArgumentException.
        /// </summary>
        public static void ReadRow(DataRow R, AccountsSet A)
        {
            A.ID = (int)R["ID"];
            A.Name = (string)R["NAME"];
            A.SUI = (int)R["SUI"];
            A.DNI = (int)R["DNI"];
            A.CNI = (int)R["CNI"];
            A.SUO = (int)R["SUO"];
            A.DNO = (int)R["DNO"];
            A.CNO = (int)R["CNO"];
            A.SUIName = (string)R["SUINAME"];
            A.DNIName = (string)R["DNINAME"];
            A.CNIName = (string)R["CNINAME"];
            A.SUOName = (string)R["SUONAME"];
            A.DNOName = (string)R["DNONAME"];
            A.CNOName = (string)R["CNONAME"];
        }
        /// <summary>
        /// Searches the cache linearly by ID. On a miss, GetOne queries the database, caches the
        /// result and throws DorlenoException if no single row matches, so this never returns null.
        /// </summary>
        public static AccountsSet GetAccountSet(int ID)
        {
            foreach (AccountsSet A in GeneralLists.AccountsSets)
            {
                if (A.ID == ID)
                {
                    return A;
                }
            }
            return GetOne(ID);
        }
        /// <summary>
        /// Does the same lookup as the int overload, but also writes the found set and its name
        /// into the selection box before returning the name. E.ID must already be set, and an
        /// unknown ID throws DorlenoException from GetOne.
        /// </summary>
        public static string GetAccountSet(EntitySelectionBox E)
        {
            foreach (AccountsSet A in GeneralLists.AccountsSets)
            {
                if (A.ID == E.ID)
                {
                    E.EntityName = A.Name;
                    E.Entity = A;
                    return A.Name;
                }
            }
            var AccountSet = AccountsSet.GetOne(E.ID);
            E.EntityName = AccountSet.Name;
            E.Entity = AccountSet;
            return AccountSet.Name;
        }
        /// <summary>
        /// Several document type codes share one account: for example "GRN" and "STI" both return
        /// SUI, and "DLN" returns SUO. Matching is exact and case-sensitive.
        /// </summary>
        public int GetAccountID(string DType)
        {
            switch (DType)
            {
                case "SUI":
                case "PUO":
                case "STI":
                case "GRN":
                    return SUI;

                case "DNI":
                    return DNI;

                case "CNI":
                    return CNI;

                case "SUO":
                case "STO":
                case "ETM":
                case "DLN":
                case "SAO":
                    return SUO;

                case "DNO":
                    return DNO;

                case "CNO":
                    return CNO;


            }
            // Unknown codes, including null, fall through to 0 rather than throwing.
            return 0;
        }
        /// <summary>
        /// Must stay in step with GetAccountID: each code here returns the name of the account that
        /// GetAccountID returns for it.
        /// </summary>
        public string GetAccountName(string DType)
        {
            switch (DType)
            {
                case "SUI":
                case "PUO":
                case "STI":
                case "GRN":
                    return SUIName;

                case "DNI":
                    return DNIName;

                case "CNI":
                    return CNIName;

                case "SUO":
                case "STO":
                case "ETM":
                case "DLN":
                case "SAO":
                    return SUOName;

                case "DNO":
                    return DNOName;

                case "CNO":
                    return CNOName;


            }
            // An unknown or null code yields an empty string.
            return "";
        }
        /// <summary>
        /// Runs the same SELECT as GetAccountSets, filtered by a parameterised ID, on a connection
        /// that this method opens and closes itself.
        /// </summary>
        public static AccountsSet GetOne(int ID)
        {
            AccountsSet AccountSet = null;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                string mSQL = "SELECT ACCOUNTSET.*, ONEX.GETACCOUNT(SUI) AS SUINAME, ONEX.GETACCOUNT(DNI) AS DNINAME, ONEX.GETACCOUNT(CNI) AS CNINAME, ONEX.GETACCOUNT(SUO) AS SUONAME, ONEX.GETACCOUNT(DNO) AS DNONAME, ONEX.GETACCOUNT(CNO) AS CNONAME FROM ONEX.ACCOUNTSET WHERE ID = @ID;";
                SqlCommand mCommand = new SqlCommand(mSQL, mConnection);
                mCommand.Parameters.AddWithValue("@ID", ID);
                DataSet mDataSet = new DataSet();
                SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
                mAdapter.Fill(mDataSet, "T");
                // Exactly one row is accepted. Zero rows, or several if ID were not unique, leave
                // AccountSet null and lead to the throw below.
                if (mDataSet.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = mDataSet.Tables["T"].Rows[0];
                    AccountSet = new AccountsSet();
                    ReadRow(R, AccountSet);
                }
            }
            catch (Exception E)
            {
                // The error is shown and swallowed; the caller still gets DorlenoException.
                ExceptionMessage.ShowError(E, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(mConnection);
            }

            // Adds to the shared cache without checking for an existing entry; the lookup methods
            // in this class call GetOne only after a cache miss.
            if (AccountSet != null)
                GeneralLists.AccountsSets.Add(AccountSet);
            else
                throw new DorlenoException("Could not read data !");
            return AccountSet;
        }
    }
}
