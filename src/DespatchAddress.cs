/*
 * Builds the list of despatch addresses, reading ONEX.DESPATCH only when Settings.Major is 3 or
 * more. The list always ends with a "(None)" entry whose ID is 0. GetIndex maps an address ID to
 * its position in GeneralLists.DespatchAddresses, falling back to the final position when no ID
 * matches.
 */
using System.Collections.Generic;

using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class DespatchAddress
    {
        //--------------------
        public int ID { set; get; }
        public string Name { set; get; } = "";

        //--------------------
        public static void GetDespatchAddresses(SqlConnection Connection,List<DespatchAddress> addresses)
        {
            addresses.Clear();
            if (Settings.Major >= 3)
            {
                SqlCommand Cmd = new SqlCommand("SELECT ID, NAME FROM ONEX.DESPATCH", Connection);
                DataSet Ds = new DataSet();
                SqlDataAdapter Dp = new SqlDataAdapter(Cmd);
                Dp.Fill(Ds, "T");
                foreach (DataRow r in Ds.Tables["T"].Rows)
                {
                    DespatchAddress da = new DespatchAddress();
                    ReadRow(r, da);
                    addresses.Add(da);
                }
            }
            // This is appended after the query, so it is the last item even when the table is
            // skipped or empty, and the list is never empty.
            addresses.Add(new DespatchAddress { Name = "(None)" });
        }
        //----------------------------
        public static void ReadRow(DataRow R,DespatchAddress D)
        {
            D.ID = (int)R["ID"];
            D.Name = (string)R["NAME"];
        }
        //-------------------------
        public static int GetIndex(int ID)
        {
            // The default is the last index, which is the "(None)" entry when the list came from
            // GetDespatchAddresses. For example, IDs [4, 9, 0] give GetIndex(9) = 1 and
            // GetIndex(5) = 2; the break keeps the first match.
            int type = GeneralLists.DespatchAddresses.Count - 1;
            for (int i = 0; i < GeneralLists.DespatchAddresses.Count; i++)
            {
                if (ID == GeneralLists.DespatchAddresses[i].ID)
                {
                    type = i;
                    break;
                }
            }
            return type;
        }

    }    
}
