/*
 * Loads every ONEX.ACCOUNT row whose TYPE is not 'O' and finds the first loaded account of a given
 * type. The type is given either as a one-letter code or through SpecialAccountType. Lookups read
 * GeneralLists.SpecialAccounts only and return null on a miss, so nothing here queries the
 * database on demand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class SpecialAccount
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }

        public static void GetSpecialAccounts(SqlConnection Connection, List<SpecialAccount> SpecialAccounts)
        {
            SpecialAccounts.Clear();
            // Rows with a NULL TYPE are left out as well, since the SQL != comparison is never
            // true for NULL.
            string mSQL = "SELECT * FROM ONEX.ACCOUNT WHERE TYPE != 'O';";
            SqlCommand mCommand = new SqlCommand(mSQL, Connection);
            DataSet mDataSet = new DataSet();
            SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                SpecialAccount A = new SpecialAccount();
                A.ID = (int)R["ID"];
                A.Name = (string)R["NAME"];
                A.Type = (string)R["TYPE"];
                SpecialAccounts.Add(A);
            }
        }
        /// <summary>
        /// Searches linearly with an exact, case-sensitive comparison. If several accounts share a
        /// type the first match wins, and null means none was loaded.
        /// </summary>
        public static SpecialAccount GetSpecialAccount(string T)
        {
            foreach (SpecialAccount A in GeneralLists.SpecialAccounts)
            {
                if (A.Type == T)
                {
                    return A;
                }
            }
            return null;
        }
        public static SpecialAccount GetSpecialAccount(SpecialAccountType specialAccountType)
        {
            // Each enum member maps to one letter code, for example SpecialAccountType.Cash to
            // "C"; the result is whatever the string overload finds for that code.
            switch (specialAccountType)
            {
                case SpecialAccountType.Cash:
                    return GetSpecialAccount("C");

                case SpecialAccountType.Purchase:
                    return GetSpecialAccount("P");

                case SpecialAccountType.DiscountReceived:
                    return GetSpecialAccount("V");

                case SpecialAccountType.Sale:
                    return GetSpecialAccount("S");

                case SpecialAccountType.DiscountAllowed:
                    return GetSpecialAccount("D");

                case SpecialAccountType.Stock:
                    return GetSpecialAccount("I");

                case SpecialAccountType.RoundOff:
                    return GetSpecialAccount("R");

                case SpecialAccountType.PandLAccount:
                    return GetSpecialAccount("A");

                // Any value not listed above looks up type "O"; a list filled by
                // GetSpecialAccounts holds no such rows, so this returns null.
                default:
                    return GetSpecialAccount("O");

            }
        }
    }
}
