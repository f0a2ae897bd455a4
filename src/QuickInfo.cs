/*
 * Shows a person's postal address in a popup. PeopleAddress looks up the address ID stored on the
 * person and loads that address row. It then builds a label-to-value dictionary and, only after
 * the connection is closed, opens a PairShow dialog with it. Errors are shown under the title
 * "Address" and no dialog opens.
 */
using Microsoft.Data.SqlClient;
using Dorleno.Miscellaneous;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Dorleno
{
    public static class QuickInfo
    {
        /// <summary>
        /// A People value of zero or less does nothing: no query runs, no message appears and no
        /// dialog opens.
        /// </summary>
        public static void PeopleAddress(int People, Window w)
        {
            bool Cont = false;
            Dictionary<string, string> DS = new Dictionary<string, string>();
            SqlConnection C = null;

            try
            {
                if (People > 0)
                {
                    int Address = 0;

                    C = ConnectionString.GetConnection();
                    SqlCommand Q = new SqlCommand("SELECT POSADDRESS FROM ONEX.PEOPLE WHERE ID = @ID", C);
                    Q.Parameters.AddWithValue("@ID", People);
                    var R = Q.ExecuteScalar();

                    if (R != null)
                    {
                        // A NULL POSADDRESS comes back as DBNull, so this cast throws and is
                        // reported through the catch. No matching person row gives null and leaves
                        // Address at 0, which leads to "Address not found".
                        Address = (int)R;
                    }

                    if (Address > 0)
                    {
                        Q.CommandText = "SELECT P.*, ONEX.GETSTATE(P.STATE) AS PROVINCE FROM ONEX.POSADDRESS AS P WHERE P.ID = @ADDRESS";
                        // The same command is reused, so the old @ID parameter must be cleared
                        // before the new query is bound.
                        Q.Parameters.Clear();
                        Q.Parameters.AddWithValue("@ADDRESS", Address);
                        DataSet DT = new DataSet();
                        SqlDataAdapter A = new SqlDataAdapter(Q);
                        A.Fill(DT, "T");
                        DataTable T = DT.Tables["T"];

                        if (T.Rows.Count == 1)
                        {
                            DataRow D = T.Rows[0];
                            // A NULL column is shown as an empty string.
                            DS.Add("Name", Convert.ToString(D["NAME"]));
                            DS.Add("Address", Convert.ToString(D["ADDRESSA"]));
                            // The second address line uses a single space as its key, so it
                            // appears without a label under "Address".
                            DS.Add(" ", Convert.ToString(D["ADDRESSB"]));
                            DS.Add("City", Convert.ToString(D["CITY"]));
                            // The state and tax-ID labels come from Settings. If either equals
                            // another key, Add throws and the error is shown instead of the
                            // dialog.
                            DS.Add(Settings.Global.StateType, Convert.ToString(D["PROVINCE"]));
                            DS.Add("PIN", Convert.ToString(D["PIN"]));
                            DS.Add("Phone", Convert.ToString(D["PHONE"]));
                            DS.Add("Mobile", Convert.ToString(D["MOBILE"]));
                            DS.Add("eMail", Convert.ToString(D["EMAIL"]));
                            DS.Add(Settings.Global.TINName, Convert.ToString(D["TIN"]));
                            Cont = true;
                        }
                        else
                        {
                            throw new DorlenoException("Address not found !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Address not found !");
                    }
                }
            }
            catch (Exception ex)
            {
                Cont = false;
                ExceptionMessage.ShowError(ex, "Address");
            }
            finally
            {
                ConnectionString.CloseConnection(C);
            }

            if (Cont)
            {
                // The dialog gets its own try so that a display failure is reported separately
                // from a lookup failure.
                try
                {
                    PairShow P = new PairShow() { Title = "Address", PropertySet = DS, Owner = w };
                    P.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, "Address");
                }
            }
        }
    }
}
