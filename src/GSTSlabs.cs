/*
 * Loads tax slab rows from ONEX.TAXSLAB and turns each row with a positive TAXA into a GSTSlabs
 * holding a tiered list of GSTSlab entries, each with a starting amount and a tax value. The
 * static lookup helpers read Settings.TaxSlabs, not the list passed to GetGSTSlabs, and map
 * between a list position and a slab ID. The position equal to Count stands for the "(None)" entry
 * appended by GetSlabList.
 */
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
    public class GSTSlabs
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public List<GSTSlab> Slabs { get; set; } = new List<GSTSlab>();
        public static void GetGSTSlabs(SqlConnection Connection, List<GSTSlabs> Slabs)
        {
            // Clearing first makes a repeated load replace the list rather than append to it.
            Slabs.Clear();
            SqlCommand CMD = new SqlCommand("SELECT * FROM ONEX.TAXSLAB;", Connection);
            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(CMD);
            DA.Fill(DS, "T");

            foreach (DataRow DR in DS.Tables["T"].Rows)
            {
                // Rows whose TAXA is zero or negative are skipped entirely.
                if ((int)DR["TAXA"] > 0)
                {
                    GSTSlabs G = new GSTSlabs();
                    ReadRow(DR, G);
                    Slabs.Add(G);
                }
            }
        }
        public static void ReadRow(DataRow R, GSTSlabs G)
        {
            G.ID = (int)R["ID"];
            G.Name = (string)R["NAME"];
            // Tiers are chained: each later tier is read only if every earlier one was positive.
            // For example, TAXA 5, TAXB 12, STARTB 1000, TAXC 0 gives (0, 5) and (1000, 12), and
            // TAXD is ignored even if positive.
            G.Slabs.Add(new GSTSlab { Amount = 0, MainTax = (int)R["TAXA"] });
            if ((int)R["TAXB"] > 0)
            {
                G.Slabs.Add(new GSTSlab { Amount = (decimal)R["STARTB"], MainTax = (int)R["TAXB"] });
                if ((int)R["TAXC"] > 0)
                {
                    G.Slabs.Add(new GSTSlab { Amount = (decimal)R["STARTC"], MainTax = (int)R["TAXC"] });
                    if ((int)R["TAXD"] > 0)
                    {
                        G.Slabs.Add(new GSTSlab { Amount = (decimal)R["STARTD"], MainTax = (int)R["TAXD"] });
                    }
                }
            }
        }

        public static GSTSlabs? GetSlab(int Id)
        {
            foreach (GSTSlabs G in Settings.TaxSlabs)
            {
                if (G.ID == Id)
                {
                    return G;
                }
            }
            return null;
        }

        public static List<string> GetSlabList()
        {
            List<string> List = new List<string>();
            for (int i = 0; i < Settings.TaxSlabs.Count; ++i)
            {
                List.Add(Settings.TaxSlabs[i].Name);
            }
            // "(None)" lands at position Count, which GetTaxSlab maps to ID 0 and GetSlabIndex
            // returns when no ID matches.
            List.Add("(None)");
            return List;
        }

        public static int GetTaxSlab(int Index)
        {
            // A position at or past Count, including the "(None)" entry, yields 0.
            if (Index < Settings.TaxSlabs.Count)
            {
                return Settings.TaxSlabs[Index].ID;
            }
            return 0;
        }

        public static int GetSlabIndex(int TaxSlab)
        {
            for (int i = 0; i < Settings.TaxSlabs.Count; ++i)
            {
                if (Settings.TaxSlabs[i].ID == TaxSlab)
                {
                    return i;
                }
            }
            // An unmatched ID, such as 0, returns Count so that "(None)" is selected.
            return Settings.TaxSlabs.Count;
        }
    }
}
