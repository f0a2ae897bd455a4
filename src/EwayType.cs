/*
 * Reads EwayType rows from ONEX.EWAYTYPE into a caller-supplied list via ReadRow. GetEwayTypeName
 * looks up a type's name by ID in GeneralLists.EwayTypes.
 */
using System.Collections.Generic;

using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno
{
    public class EwayType
    {
        public int ID { set; get; }
        public string Name { set; get; }
        // Statics
//----------------------
        public static void GetEwayTypes(SqlConnection Connection, List<EwayType> EwayTypes)
        {
            EwayTypes.Clear();
            // There is no ORDER BY, so list order is whatever the server returns. Fill opens and
            // closes the connection itself if it is closed.
            SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.EWAYTYPE", Connection);
            DataSet Ds = new DataSet();
            SqlDataAdapter Dp = new SqlDataAdapter(Cmd);
            Dp.Fill(Ds, "T");
            foreach (DataRow r in Ds.Tables["T"].Rows)
            {
                EwayType ewT = new EwayType();
                ReadRow(r, ewT);
                EwayTypes.Add(ewT);
            }
        }
//----------------------------
        public static void ReadRow(DataRow R,EwayType E)
        {
            E.ID = (int)R["ID"];
            E.Name = (string)R["NAME"];
        }
//------------------------
        public static string GetEwayTypeName(int ID)
        {
            // Returns the first matching name, or an empty string for an unknown ID.
            foreach (EwayType et in GeneralLists.EwayTypes)
            {
                if (et.ID == ID) return et.Name;
            }
            return "";
        }
   }
//------------------------------------
}
