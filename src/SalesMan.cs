/*
 * Loads salesmen from ONEX.SALESMAN, either all into a caller-supplied list over the caller's
 * connection or one at a time by ID through GetOne. GetSalesMan resolves an EntitySelectionBox
 * from GeneralLists.SalesMen first. On a miss, GetOne opens its own connection, caches the row in
 * that list, and throws DorlenoException when no single row matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class SalesMan
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int ShortAddress { get; set; }
        public decimal Commission { get; set; }

        public static void GetSalesMen(SqlConnection Connection, List<SalesMan> SalesMen)
        {
            // Cleared before the query, so a failed Fill leaves the list empty rather than holding
            // old entries.
            SalesMen.Clear();
            string mSQL = "SELECT * FROM ONEX.SALESMAN";
            SqlCommand mCommand = new SqlCommand(mSQL, Connection);
            DataSet mDataSet = new DataSet();
            SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                SalesMan mSalesMan = new SalesMan();
                ReadRow(R, mSalesMan);
                SalesMen.Add(mSalesMan);
            }
        }
        /// <summary>
        /// All four columns are cast directly, so a NULL in any of them throws
        /// InvalidCastException. COMMISSION must come back as a decimal or numeric SQL type, since
        /// unboxing any other numeric type to decimal throws.
        /// </summary>
        public static void ReadRow(DataRow R, SalesMan S)
        {
            S.ID = (int)R["ID"];
            S.Name = (string)R["NAME"];
            S.ShortAddress = (int)R["SHORTADDRESS"];
            S.Commission = (decimal)R["COMMISSION"];
        }
        /// <summary>
        /// Writes the found salesman and its name into E and returns the name; an ID with no row
        /// surfaces as DorlenoException.
        /// </summary>
        public static string GetSalesMan(EntitySelectionBox E)
        {
            foreach (SalesMan A in GeneralLists.SalesMen)
            {
                if (A.ID == E.ID)
                {
                    E.EntityName = A.Name;
                    E.Entity = A;
                    return A.Name;
                }
            }
            var Salesman = GetOne(E.ID);
            E.EntityName = Salesman.Name;
            E.Entity = Salesman;
            return Salesman.Name;
        }
        public static SalesMan GetOne(int ID)
        {
            SalesMan Salesman = null;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                string mSQL = "SELECT * FROM ONEX.SALESMAN WHERE ID = @ID;";
                SqlCommand mCommand = new SqlCommand(mSQL, mConnection);
                mCommand.Parameters.AddWithValue("@ID", ID);
                DataSet mDataSet = new DataSet();
                SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
                mAdapter.Fill(mDataSet, "T");
                // Exactly one row is accepted. Anything else leaves Salesman null and triggers the
                // throw below once the connection is closed.
                if (mDataSet.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = mDataSet.Tables["T"].Rows[0];
                    Salesman = new SalesMan();
                    ReadRow(R, Salesman);
                }
            }
            catch (Exception E)
            {
                ExceptionMessage.ShowError(E, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(mConnection);
            }

            // Caching the salesman here lets the next GetSalesMan call for this ID skip the
            // database.
            if (Salesman != null)
                GeneralLists.SalesMen.Add(Salesman);
            else
                throw new DorlenoException("Could not read data !");
            return Salesman;
        }
    }
}
