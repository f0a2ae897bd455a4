/*
 * Loads payment modes from ONEX.PAYMODE into a caller-supplied list, ordered by ID and skipping
 * rows with an empty NAME. GetPaymentMode resolves an ID to its name from
 * GeneralLists.PaymentModes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;

    
namespace Dorleno
{
//---------------------------------------------------
    public class PaymentMode
    {
// Properties
//-----------------------
        public int  ID {set;get;}
        public string Name {set;get;}
//------------------------
// Static Methods
//----------------
       public static void GetPaymentModes(SqlConnection Connection,List<PaymentMode> PaymentModes)
        {
      	     PaymentModes.Clear();
      	     SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.PAYMODE ORDER BY ID;",Connection);
      	     DataSet Ds = new DataSet();
      	     SqlDataAdapter Dp = new SqlDataAdapter(Cmd);
      	     Dp.Fill(Ds,"T");
             foreach (DataRow r in Ds.Tables["T"].Rows)
             {
                 // The NAME cast runs before the emptiness check, so a NULL NAME throws
                 // InvalidCastException. A name of only spaces passes here and is stored as an
                 // empty string once ReadRow trims it.
                 if (!string.IsNullOrEmpty((string)r["NAME"]))
                 {
                     PaymentMode pm = new PaymentMode();
                     ReadRow(r, pm);
                     PaymentModes.Add(pm);
                 }
             }
        }
       //------------------------------
       public static void ReadRow(DataRow R, PaymentMode P)
       {
           P.ID = (int)R["ID"];
           P.Name = ((string)R["NAME"]).Trim();
       }
       //------------------------------
       public static string GetPaymentMode(int ID)
       {
           foreach(PaymentMode m in GeneralLists.PaymentModes)
           {
               // The first match wins; an unknown ID gives an empty string.
               if(m.ID == ID) return m.Name;
           }
           return "";
       }
//-------------------------------
     }
}
