/*
 * Lists company databases on a SQL Server and derives values per company. GetCompanyData clears
 * and refills a shared collection with one CompanyData for each database whose name starts with
 * COREBA and whose ONEX.COMPANYDATA procedure reports a name, a positive ID and a positive
 * password. GetNextDatabase then scans that same collection for the first unused COREBA name.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Dorleno
{
	public class CompanyData
	{
		public string Database { get; set; }
		public string CompanyName { get; set; }
		public int ID { get; set; } = 0;
		public int Password { get; set; } = 0;
		public DateTime Date { get; set; }

		public static string GetNextDatabase(System.Collections.ObjectModel.ObservableCollection<CompanyData> Companies)
        {
            // Tries COREBA1 up to COREBA999 in order and returns the first name that no entry
            // uses, matching case-sensitively. With COREBA1 and COREBA3 taken it returns COREBA2;
            // with all 999 taken it returns an empty string.
            for(int db=1; db<1000; db++)
            {
                string name = "COREBA" + db.ToString();

                bool Database = false;
                foreach(CompanyData cd in Companies)
                {
                    if (cd.Database == name)
                    {
                        Database = true;
                        break;
                    }
                }

                if (!Database)
                    return name;

            }

            return "";
        }

        public int GetPassword(string P)
        {
            // The terms are summed as long so the cube of ID does not wrap as an int, then reduced
            // modulo 2^31 to fit an int. Because the date's day, month and year are added in, the
            // same password gives different results for different company dates.
            return (int)(((long)Utility.GetPasswordHash(P) + (long)ID * ID * ID + Date.Day + Date.Month + Date.Year + ((long)ID * 3687)) % 2147483648);
        }

        public static async Task<bool> GetCompanyData(SqlConnection Connection, System.Collections.ObjectModel.ObservableCollection<CompanyData> Companies)
        {
            Companies.Clear();

            SqlCommand Command = new SqlCommand("SELECT NAME FROM SYS.DATABASES WHERE NAME LIKE 'COREBA%' ORDER BY NAME;", Connection);
            // Zero means no time limit. This applies to the listing and to every procedure call,
            // because the same command object is reused for each database.
            Command.CommandTimeout = 0;

            SqlDataAdapter A = new SqlDataAdapter(Command);
            DataSet ds = new DataSet();
            A.Fill(ds, "T");

            DataTable Names = ds.Tables["T"];
            foreach (DataRow R in Names.Rows)
            {
                string Database = (string)R["NAME"];

                Command.Parameters.Clear();

                // The database name is placed in brackets with any ] doubled, so a name like a]b
                // becomes [a]]b].
                Command.CommandText = "EXEC [" + Database.Replace("]", "]]") + "].ONEX.COMPANYDATA @NAME OUTPUT, @ID OUTPUT, @PASSWORD OUTPUT, @DATE OUTPUT; ";

                Command.Parameters.Add("@NAME", SqlDbType.VarChar, 100);
                Command.Parameters["@NAME"].Direction = ParameterDirection.Output;

                Command.Parameters.Add("@ID", SqlDbType.Int);
                Command.Parameters["@ID"].Direction = ParameterDirection.Output;

                Command.Parameters.Add("@PASSWORD", SqlDbType.Int);
                Command.Parameters["@PASSWORD"].Direction = ParameterDirection.Output;

                Command.Parameters.Add("@DATE", SqlDbType.DateTime);
                Command.Parameters["@DATE"].Direction = ParameterDirection.Output;

                // A database whose procedure call fails is skipped silently, and the loop goes on
                // to the next name.
                bool Success = false;
                try
                {
                    await Command.ExecuteNonQueryAsync();
                    Success = true;
                }
                catch
                {
                    Success = false;
                }

                if (Success)
                {
                    string Name = (string)Command.Parameters["@NAME"].Value;
                    int ID = (int)Command.Parameters["@ID"].Value;
                    int Password = (int)Command.Parameters["@PASSWORD"].Value;
                    DateTime Date = (DateTime)Command.Parameters["@DATE"].Value;

                    if (!string.IsNullOrEmpty(Name) && ID > 0 && Password > 0)
                    {
                        Companies.Add(new CompanyData { CompanyName = Name, Database = Database, ID = ID, Password = Password, Date = Date });
                    }
                }
            }

            // The method returns true whenever it returns. Only exceptions outside the
            // per-database try, such as from the initial listing, reach the caller.
            return true;
        }


    }
}
