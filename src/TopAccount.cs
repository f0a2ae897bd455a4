/*
 * Loads the ONEX.ACCOUNT rows with ID up to 8 over the caller's connection and looks them up by ID
 * in GeneralLists.TopAccounts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class TopAccount
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }

        public static void GetTopAccounts(SqlConnection Connection, List<TopAccount> TopAccounts)
        {
            TopAccounts.Clear();
            // Rows with an ID of 8 or less are loaded, whatever their TYPE.
            string mSQL = "SELECT * FROM ONEX.ACCOUNT WHERE ID <= 8;";
            SqlCommand mCommand = new SqlCommand(mSQL, Connection);
            DataSet mDataSet = new DataSet();
            SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                TopAccount A = new TopAccount();
                A.ID = (int)R["ID"];
                A.Name = (string)R["NAME"];
                A.Type = (string)R["TYPE"];
                TopAccounts.Add(A);
            }
        }
        /// <summary>
        /// Searches the cached list only and returns null for an ID it does not hold, for example
        /// one above 8.
        /// </summary>
        public static TopAccount GetTopAccount(int Id)
        {
            foreach (TopAccount A in GeneralLists.TopAccounts)
            {
                if (A.ID == Id)
                {
                    return A;
                }
            }
            return null;
        }

    }
}
