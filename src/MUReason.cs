/*
 * Reloads the given collection with every row of ONEX.MACHINEUSEREASON in ID order, each row
 * becoming a reason with its ID and NAME. A failure is shown through ExceptionMessage instead of
 * being thrown, and any rows already added stay in the list. The connection is passed to
 * CloseConnection in every case, even while it is still null.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public class MUReason
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public static void GetList(ObservableCollection<MUReason> list)
        {
            list.Clear();

            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command; DataSet ds; SqlDataAdapter da;

                Command = new SqlCommand("SELECT * FROM ONEX.MACHINEUSEREASON ORDER BY ID;", Connection);
                ds = new DataSet(); da = new SqlDataAdapter(Command);
                da.Fill(ds, "T");
                foreach (DataRow row in ds.Tables["T"].Rows)
                {
                    list.Add(new MUReason() { Id = (Int32)row["ID"], Name = (String)row["NAME"] });
                }
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Machine Use Reason");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }
    }
}
