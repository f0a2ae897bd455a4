/*
 * Fills a DataTable from a SqlDataAdapter, either synchronously or as a thread-pool task.
 */
using System.Data;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static class AsyncSQL
    {
        public static Task<DataTable> GetTable(this SqlDataAdapter DA)
        {
            return Task.Run(() =>
            {
                return FillTable(DA);
            });
        }

        public static DataTable FillTable(SqlDataAdapter DA)
        {
            // A timeout of zero lets a long query run without a time limit.
            DA.SelectCommand.CommandTimeout = 0;

            DataSet ds = new DataSet();
            DA.Fill(ds, "T");

            return ds.Tables["T"];
        }
    }
}
