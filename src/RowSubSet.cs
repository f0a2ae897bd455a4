/*
 * Collects distinct integer IDs and fetches the matching rows of a given type from the database
 * function ONEX.GETROWS. AddID gathers the IDs into a one-column table, which is sent as an
 * ONEX.IDTYPE table-valued parameter. GetRows or GetRowsAsync stores the result, ordered by NAME,
 * in Result, and CopyRows then appends its ID and NAME values to another table.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno
{
	public class RowSubSet
    {
        private string Type;
        private DataTable ID;
        public DataTable Result;

        public RowSubSet(string type)
        {
            Type = type;
            ID = new DataTable();
            DataColumn C = new DataColumn("ID", typeof(int));
            ID.Columns.Add(C);
        }

        //--------------------------------------------------------
        public bool AddID(int Id)
        {
            // Scans the added IDs linearly. When Id is already present it adds nothing and returns
            // false, so adding 5, 7 and then 5 again keeps two rows and the third call returns
            // false.
            bool Result = true;
            foreach (DataRow R in ID.Rows)
            {
                if ((int)R["ID"] == Id)
                {
                    Result = false;
                    break;
                }
            }

            if (Result)
            {
                DataRow d = ID.NewRow();
                d["ID"] = Id;
                ID.Rows.Add(d);
            }

            return Result;
        }

        //--------------------------------------------------------
        public bool GetRows(SqlConnection C)
        {
            bool Result = false;

            try
            {
                SqlCommand CM = new SqlCommand("SELECT * FROM ONEX.GETROWS(@TYPE, @ID) AS T ORDER BY T.NAME;", C);
                CM.Parameters.AddWithValue("@TYPE", Type);

                CM.Parameters.Add("@ID", SqlDbType.Structured);
                CM.Parameters["@ID"].TypeName = "ONEX.IDTYPE";
                CM.Parameters["@ID"].Value = ID;

                SqlDataAdapter A = new SqlDataAdapter(CM);
                DataSet S = new DataSet();
                A.Fill(S, "T");
                // The local Result shadows the field, so this.Result is needed to keep the fetched
                // table.
                this.Result = S.Tables["T"];
                Result = true;
            }
            catch (Exception N)
            {
                Result = false;
                ExceptionMessage.ShowError(N, "Error");
            }

            return Result;
        }

        public async Task<bool> GetRowsAsync(SqlConnection C)
        {
            bool Result = false;

            try
            {
                SqlCommand CM = new SqlCommand("SELECT * FROM ONEX.GETROWS(@TYPE, @ID) AS T ORDER BY T.NAME;", C);
                CM.Parameters.AddWithValue("@TYPE", Type);

                CM.Parameters.Add("@ID", SqlDbType.Structured);
                CM.Parameters["@ID"].TypeName = "ONEX.IDTYPE";
                CM.Parameters["@ID"].Value = ID;

                // Runs the same query as GetRows, but fills the table through AsyncSQL.GetTable.
                this.Result = await AsyncSQL.GetTable(new SqlDataAdapter(CM));
                Result = true;
            }
            catch (Exception N)
            {
                Result = false;
                ExceptionMessage.ShowError(N, "Error");
            }

            return Result;
        }

        //--------------------------------------------------------
        public void CopyRows(DataTable T)
        {
            // Result must already be filled by GetRows or GetRowsAsync, and T must have ID and
            // NAME columns. Rows are appended to T; nothing already in it is replaced.
            foreach (DataRow R in Result.Rows)
            {
                DataRow S = T.NewRow();
                S["ID"] = R["ID"];
                S["NAME"] = R["NAME"];
                T.Rows.Add(S);
            }
        }
    }
}
