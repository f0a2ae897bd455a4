/*
 * Loads rows of ONEX.ROUTE into Area objects, either all at once into a caller-supplied list or
 * one at a time by ID. GetRoute resolves an EntitySelectionBox against GeneralLists.Routes and
 * falls back to GetOne. GetOne queries on its own connection, appends the row to
 * GeneralLists.Routes, and throws DorlenoException when it reads no single row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class Area
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public decimal Distance { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Uses the caller's connection as it is; the list is cleared before the query, so a failed
        /// Fill leaves it empty.
        /// </summary>
        public static void GetRoutes(SqlConnection Connection, List<Area> Routes)
        {
            Routes.Clear();
            string mSQL = "SELECT * FROM ONEX.ROUTE";
            SqlCommand mCommand = new SqlCommand(mSQL, Connection);
            DataSet mDataSet = new DataSet();
            SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
            mAdapter.Fill(mDataSet, "T");
            foreach (DataRow R in mDataSet.Tables["T"].Rows)
            {
                Area mRoute = new Area();
                ReadRow(R, mRoute);
                Routes.Add(mRoute);
            }
        }
        /// <summary>
        /// ID, NAME and DISTANCE are cast directly, so a NULL in any of them throws
        /// InvalidCastException; only DESCRIPTION tolerates NULL.
        /// </summary>
        public static void ReadRow(DataRow R, Area A)
        {
            A.ID = (int)R["ID"];
            A.Name = (string)R["NAME"];
            A.Distance = (decimal)R["DISTANCE"];
            // DESCRIPTION may be NULL in the database; it is then read as a null string.
            A.Description = R["DESCRIPTION"] as string;
        }
        /// <summary>
        /// Fills E.EntityName and E.Entity from the cached route with E.ID, or from GetOne on a
        /// miss, and returns the name; an ID with no row throws DorlenoException.
        /// </summary>
        public static string GetRoute(EntitySelectionBox E)
        {
            foreach (Area A in GeneralLists.Routes)
            {
                if (A.ID == E.ID)
                {
                    E.EntityName = A.Name;
                    E.Entity = A;
                    return A.Name;
                }
            }
            var Route = GetOne(E.ID);
            E.EntityName = Route.Name;
            E.Entity = Route;
            return Route.Name;
        }

        /// <summary>
        /// Exactly one matching row must come back. Otherwise Route stays null and the method
        /// throws after the connection has been closed in finally.
        /// </summary>
        public static Area GetOne(int ID)
        {
            Area Route = null;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                string mSQL = "SELECT * FROM ONEX.ROUTE WHERE ID = @ID;";
                SqlCommand mCommand = new SqlCommand(mSQL, mConnection);
                mCommand.Parameters.AddWithValue("@ID", ID);
                DataSet mDataSet = new DataSet();
                SqlDataAdapter mAdapter = new SqlDataAdapter(mCommand);
                mAdapter.Fill(mDataSet, "T");
                if (mDataSet.Tables["T"].Rows.Count == 1)
                {
                    DataRow R = mDataSet.Tables["T"].Rows[0];
                    Route = new Area();
                    ReadRow(R, Route);
                }
            }
            catch (Exception E)
            {
                // The error dialog replaces the original exception, which then surfaces as
                // DorlenoException.
                ExceptionMessage.ShowError(E, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(mConnection);
            }

            // A successful read is cached, so later GetRoute calls for this ID skip the database.
            if (Route != null)
                GeneralLists.Routes.Add(Route);
            else
                throw new DorlenoException("Could not read data !");
            return Route;
        }
    }
}
