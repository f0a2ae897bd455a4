/*
 * Loads cancel reasons from the ONEX.EWAYCANCELREASON table into a caller-supplied list, mapping
 * each row through ReadRow. GetCancelReasonName resolves a reason ID to its name by scanning
 * GeneralLists.Reasons.
 */
using System.Collections.Generic;

using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno
{
    public class CancelReason
    {
        public int ID { set; get; }
        public string Name { set; get; }
        // Statics
        //---------------------------
        public static void GetReasons(SqlConnection Connection, List<CancelReason> Reasons)
        {
            // The list is cleared first, so afterwards it holds exactly the rows read, sorted by
            // ID; an empty table leaves it empty.
            Reasons.Clear();
            SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.EWAYCANCELREASON ORDER BY ID", Connection);
            DataSet Ds = new DataSet();
            SqlDataAdapter Dp = new SqlDataAdapter(Cmd);
            Dp.Fill(Ds, "T");
            foreach (DataRow r in Ds.Tables["T"].Rows)
            {
                CancelReason cr = new CancelReason();
                ReadRow(r, cr);
                Reasons.Add(cr);
            }
        }
//---------------------------
        public static void ReadRow(DataRow R,CancelReason C)
        {
            C.ID = (int)R["ID"];
            C.Name = (string)R["NAME"];
        }
 //------------------------------
        public static string GetCancelReasonName(int ID)
        {
            // The first entry with a matching ID wins; an unknown ID yields an empty string rather
            // than null.
            foreach (CancelReason cr in GeneralLists.Reasons)
            {
                if (cr.ID == ID) return cr.Name;
            }
            return "";
        }

    }
}
