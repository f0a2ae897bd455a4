/*
 * Loads shipping methods from ONEX.SHIPMETHOD and resolves them by ID against
 * GeneralLists.ShipMethods. The EntitySelectionBox overload falls back to GetOne, which opens its
 * own connection, caches the row and throws DorlenoException if it reads none. The int overload
 * only searches the cache and returns an empty string on a miss.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class ShipMethod
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string DocName { get; set; }

        public static void GetShipMethods(SqlConnection Connection, List<ShipMethod> ShipMethods)
        {
            // The caller owns the connection; clearing first means a failed Fill leaves the list
            // empty.
            ShipMethods.Clear();
            string mSQL = "SELECT * FROM ONEX.SHIPMETHOD";
            SqlCommand mCommand = new SqlCommand(mSQL, Connection);
            DataSet mDataSet = new DataSet();
            SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                ShipMethod mShipMethod = new ShipMethod();
                ReadRow(R, mShipMethod);
                ShipMethods.Add(mShipMethod);
            }
        }
        /// <summary>
        /// A NULL in ID, NAME or DOCNAME throws InvalidCastException.
        /// </summary>
        public static void ReadRow(DataRow R, ShipMethod S)
        {
            S.ID = (int)R["ID"];
            S.Name = (string)R["NAME"];
            S.DocName = (string)R["DOCNAME"];
        }
        /// <summary>
        /// Sets E.EntityName and E.Entity and returns the name; unknown IDs throw DorlenoException
        /// from GetOne.
        /// </summary>
        public static string GetShipMethod(EntitySelectionBox E)
        {
            foreach (ShipMethod A in GeneralLists.ShipMethods)
            {
                if (A.ID == E.ID)
                {
                    E.EntityName = A.Name;
                    E.Entity = A;
                    return A.Name;
                }
            }
            var Method = GetOne(E.ID);
            E.EntityName = Method.Name;
            E.Entity = Method;
            return Method.Name;
        }
        public static ShipMethod GetOne(int ID)
        {
            ShipMethod Method = null;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                string mSQL = "SELECT * FROM ONEX.SHIPMETHOD WHERE ID = @ID;";
                SqlCommand mCommand = new SqlCommand(mSQL, mConnection);
                mCommand.Parameters.AddWithValue("@ID", ID);
                DataSet mDataSet = new DataSet();
                SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
                mAdapter.Fill(mDataSet, "T");
                // Only a single row counts. Zero or several rows leave Method null, and the method
                // throws after the connection is closed.
                if (mDataSet.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = mDataSet.Tables["T"].Rows[0];
                    Method = new ShipMethod();
                    ReadRow(R, Method);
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

            if (Method != null)
                GeneralLists.ShipMethods.Add(Method);
            else
                throw new DorlenoException("Could not read data !");
            return Method;
        }
        /// <summary>
        /// Unlike the EntitySelectionBox overload, this never queries the database. An ID missing
        /// from the cache, for example before GetShipMethods has filled it, returns an empty
        /// string.
        /// </summary>
        public static string GetShipMethod(int ID)
        {
            foreach (ShipMethod A in GeneralLists.ShipMethods)
            {
                if (A.ID == ID)
                {
                    return A.Name;
                }
            }
            return "";
        }
    }
}
