/*
 * Loads invoice types from ONEX.INVOICETYPE into a caller-supplied list and resolves IDs to names
 * from GeneralLists.InvoiceTypes. GetOne fetches a single type on its own connection, appends it
 * to GeneralLists.InvoiceTypes and returns it. It throws when the row could not be read.
 */
using System;
using System.Collections.Generic;

using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno
{
    public class InvoiceType
    {
        public int ID { set; get; }
        public string Name { set; get; }
        public string ShortName { set; get; }
// Statics
        //--------------------------
        public static void GetInvoiceTypes(SqlConnection Connection,List<InvoiceType> InvTypes)
        {
            InvTypes.Clear();
            SqlCommand Cmd = new SqlCommand("SELECT * FROM ONEX.INVOICETYPE", Connection);
            DataSet Ds = new DataSet();
            SqlDataAdapter Dp = new SqlDataAdapter(Cmd);
            Dp.Fill(Ds, "T");
            foreach (DataRow r in Ds.Tables["T"].Rows)
            {
                InvoiceType it = new InvoiceType();
                ReadRow(r, it);
                InvTypes.Add(it);
            }
        }
//----------------------------
        public static void ReadRow(DataRow R,InvoiceType I)
        {
            I.ID = (int)R["ID"];
            I.Name = (string)R["NAME"];
            // SHORTNAME is read only when the result set has that column; otherwise ShortName
            // stays null.
            if (R.Table.Columns["SHORTNAME"] != null)
            {
                I.ShortName = (string)R["SHORTNAME"];
            }
        }
        //------------------------
        public static string GetInvoiceName(int ID)
        {
            foreach (InvoiceType it in GeneralLists.InvoiceTypes)
            {
                if (it.ID == ID) return it.Name;
            }
            return "";
        }
        //----------------
        public static InvoiceType GetOne(int ID)
        {
            SqlCommand Cmd;
            SqlConnection Connection = null;
            DataSet Ds;
            SqlDataAdapter Dp;
            //---------
            InvoiceType InvType = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                Cmd = new SqlCommand("SELECT * FROM ONEX.INVOICETYPE WHERE ID = " + ID.ToString() + ";", Connection);
                Ds = new DataSet();
                Dp = new SqlDataAdapter(Cmd);
                Dp.Fill(Ds, "T");
                // Anything but exactly one row leaves InvType null, which leads to the exception
                // below.
                if (Ds.Tables["T"].Rows.Count == 1)
                {
                    DataRow r = Ds.Tables["T"].Rows[0];
                    InvType = new InvoiceType();
                    ReadRow(r, InvType);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user here and swallowed. The connection is still closed
                // in finally, and a null InvType then raises the DorlenoException, so the caller
                // sees a failure either way.
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            if (InvType != null)
            {
                // Appending lets later GetInvoiceName calls find this ID. Calling GetOne for an ID
                // already in the list adds a second entry with that ID.
                GeneralLists.InvoiceTypes.Add(InvType);
            }
            else
            {
                throw new DorlenoException("Could not read data !");
            }
            return InvType;
        }
    }        
}
