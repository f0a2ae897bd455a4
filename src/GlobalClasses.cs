using System;
using System.Data;
using TableData = System.Collections.ObjectModel.ObservableCollection<Dorleno.GeneralClass>;
using TableField = System.Collections.ObjectModel.ObservableCollection<Dorleno.PrintFieldItem>;

using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno
{
#if COPY_ELSEWHERE // this type is built from its own file
    public static class StickyBoard
    {
        public static string Name = "";
        public static string Company = "";

        public static string Ada = "";
        public static string Adb = "";
        public static string City = "";
        public static int State = Settings.StateId;
        public static string StateName = "";
        public static int Country = Settings.CountryId;

        public static string Pin = "";
        public static string Phone = "";
        public static string Mobile = "";
        public static string eMail = "";

        public static WorkOrderImport WOImport = new WorkOrderImport();

        public static DocGoodsExport DocGoodsExport = null;
    }
#endif

#if COPY_ELSEWHERE // this type is built from its own file
    public static class PINDistance
    {
        public static bool SaveDistance(int Location, string PIN, decimal Distance)
        {
            bool success = false;
            SqlConnection Connection = null;
            try
            {
                if (string.IsNullOrEmpty(PIN) || Distance <= 0)
                {
                    throw new DorlenoException("Invalid PIN or Distance !");
                }

                Connection = ConnectionString.GetConnection();
                SqlCommand command = new SqlCommand("EXEC ONEX.ADDDISTANCE @OPERATOR, @SESSION, @LOCATION, @PIN, @DISTANCE; ", Connection);
                command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                command.Parameters.AddWithValue("@SESSION", Settings.Session);
                command.Parameters.AddWithValue("@LOCATION", Location);
                command.Parameters.AddWithValue("@PIN", PIN);
                command.Parameters.AddWithValue("@DISTANCE", Distance);
                command.ExecuteNonQuery();
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return success;
        }

        public static decimal GetDistance(int Location, string PIN)
        {
            decimal distance = 0;
            SqlConnection Connection = null;
            try
            {
                if (string.IsNullOrEmpty(PIN))
                {
                    throw new DorlenoException("Invalid PIN !");
                }

                Connection = ConnectionString.GetConnection();
                SqlCommand command = new SqlCommand("SELECT DISTANCE FROM ONEX.PINDIS WHERE LOCATION = @LOCATION AND PIN = @PIN; ", Connection);
                command.Parameters.AddWithValue("@LOCATION", Location);
                command.Parameters.AddWithValue("@PIN", PIN.Trim());
                object ret = command.ExecuteScalar();
                if (ret != null)
                {
                    distance = (decimal)ret;
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return distance;
        }
    }
#endif

#if COPY_ELSEWHERE // this type is built from its own file
    public class RowSubSet
    {
        string Type = "";
        DataTable ID;
        public DataTable Result;

        public RowSubSet(string type)
        {
            Type = type;

            ID = new DataTable();
            DataColumn dt = new DataColumn("ID", typeof(Int32));
            ID.Columns.Add(dt);
        }

        public bool AddID(int Id)
        {
            bool ok = true;
            foreach (DataRow dr in ID.Rows)
            {
                if ((int)dr["ID"] == Id)
                {
                    ok = false;
                    break;
                }
            }
            if (ok)
            {
                DataRow dr = ID.NewRow();
                dr["ID"] = Id;
                ID.Rows.Add(dr);
            }
            return ok;
        }

        public bool GetRows(SqlConnection C)
        {
            bool success = false;
            try
            {
                SqlCommand command = new SqlCommand("SELECT * FROM ONEX.GETROWS(@TYPE, @ID) AS T ORDER BY T.NAME;", C);
                command.Parameters.AddWithValue("@TYPE", Type);

                command.Parameters.Add("@ID", SqlDbType.Structured);
                command.Parameters["@ID"].TypeName = "ONEX.IDTYPE";
                command.Parameters["@ID"].Value = ID;

                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();
                dataAdapter.Fill(ds, "T");
                Result = ds.Tables["T"];
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            return success;
        }

        public async Task<bool> GetRowsAsync(SqlConnection C)
        {
            bool success = false;
            try
            {
                SqlCommand command = new SqlCommand("SELECT * FROM ONEX.GETROWS(@TYPE, @ID) AS T ORDER BY T.NAME;", C);
                command.Parameters.AddWithValue("@TYPE", Type);

                command.Parameters.Add("@ID", SqlDbType.Structured);
                command.Parameters["@ID"].TypeName = "ONEX.IDTYPE";
                command.Parameters["@ID"].Value = ID;

                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                DataTable dt = await AsyncSQL.GetTable(dataAdapter);
                Result = dt;

                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                ExceptionMessage.ShowError(ex, "Error");
            }
            return success;
        }

        public void CopyRows(DataTable T)
        {
            foreach (DataRow dr in Result.Rows)
            {
                DataRow d = T.NewRow();
                d["ID"] = dr["ID"];
                d["NAME"] = dr["NAME"];
                T.Rows.Add(d);
            }
        }
    }
#endif

    public class DocumentCount
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public int RegularCount { get; set; }
        public decimal RegularAmount { get; set; }

        public int DraftCount { get; set; }
        public decimal DraftAmount { get; set; }

        public int TemplateCount { get; set; }
        public decimal TemplateAmount { get; set; }

        public int DeletedCount { get; set; }
        public decimal DeletedAmount { get; set; }

        public int PendingCount { get; set; }
        public decimal PendingAmount { get; set; }

        public DocumentCount()
        {
        }
    }

#if COPY_ELSEWHERE // this type is built from its own file
    public class GeneralClass
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public string Code { get; set; } = "";
        public string Unit { get; set; } = "";
        public int Count { get; set; }
        public decimal Quantity { get; set; }
        public decimal Sales { get; set; }
        public decimal Cost { get; set; }
        public decimal Margin { get; set; }
        public decimal Percent { get; set; }
        public int Document { get; set; }
        public string Description { get; set; } = "";

        public static TableData GetApplist(string appstring)
        {
            TableData A = new TableData();
            if (!string.IsNullOrEmpty(appstring))
            {
                string[] L = appstring.Split("##");
                foreach (string xe in L)
                {
                    string[] x = xe.Split("#");
                    if (x.Length == 2)
                    {
                        bool found = false;
                        foreach (GeneralClass y in A)
                        {
                            if (y.Extension.ToLower() == x[0].ToLower())
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            A.Add(
                                new GeneralClass()
                                {
                                    Extension = x[0].ToLower(),
                                    Application = x[1].ToLower(),
                                }
                            );
                        }
                    }
                }
            }
            return A;
        }

        public string Extension { get; set; } = "";         //extension of files
        public int GeneralId { get; set; }
        public string Date { get; set; } = "";
        public string Size { get; set; } = "";
        public string Application { get; set; } = "";
        public string Counted { get; set; } = "N";
    }
#endif

#if COPY_ELSEWHERE // this type is built from its own file
    public class PrintFieldItem
    {
        public string Field { get; set; }
        public string Description { get; set; } = "Invalid Print Field";
    }
#endif

#if COPY_ELSEWHERE // this type is built from its own file
    public class StoresLedgerParams
    {
        public int Goods = 0;
        public string Name = "";
        public string Code = "";
        public int Location = 0;
        public string Unit = "";
        public int Inventory = 0;
        public decimal Conversion = 0;
        public string Batch = "";
        public DateTime Begin = Settings.StartDate.Value;
        public DateTime End = Settings.EndDate.Value;
        public decimal OStock = 0;
        public decimal OValue = 0;
    }
#endif

#if COPY_ELSEWHERE // this type is built from its own file
    public class CompanyData
    {
        public string Database { get; set; }
        public string CompanyName { get; set; }
        public int ID { get; set; }
        public int Password { get; set; }
        public DateTime Date { get; set; }

        public static string GetNextDatabase(System.Collections.ObjectModel.ObservableCollection<CompanyData> Companies)
        {
            for(int i = 1; i < 1000; i++)
            {
                string db = "COREBA" + (i.ToString());
                bool found = false;
                foreach(CompanyData x in Companies)
                {
                    if(x.Database == db)
                    {
                        found = true;
                        break;
                    }
                }
                if(!found)
                {
                    return db;
                }
            }

            return "";
        }

        public int GetPassword(string P)
        {
            return (Utility.GetPasswordHash(P) + (ID * ID * ID) + Date.Day + Date.Month + Date.Year + (ID * 3687));
        }

        public static async Task<bool> GetCompanyData(SqlConnection Connection, System.Collections.ObjectModel.ObservableCollection<CompanyData> Companies)
        {
            Companies.Clear();
            SqlCommand Command = new SqlCommand("SELECT NAME FROM SYS.DATABASES WHERE NAME LIKE 'COREBA%' ORDER BY NAME;", Connection);
            Command.CommandTimeout = 0;
            SqlDataAdapter dataAdapter = new SqlDataAdapter(Command);
            DataSet ds = new DataSet();
            dataAdapter.Fill(ds, "T");
            DataTable dt = ds.Tables["T"];
            foreach (DataRow dr in dt.Rows)
            {
                string Database = (string)dr["NAME"];
                Command.Parameters.Clear();
                Command.CommandText = "EXEC [" + Database.Replace("]", "]]") + "].ONEX.COMPANYDATA @NAME OUTPUT, @ID OUTPUT, @PASSWORD OUTPUT, @DATE OUTPUT; ";
                Command.Parameters.Add("@NAME", SqlDbType.VarChar, 100);
                Command.Parameters["@NAME"].Direction = ParameterDirection.Output;

                Command.Parameters.Add("@ID", SqlDbType.Int);
                Command.Parameters["@ID"].Direction = ParameterDirection.Output;

                Command.Parameters.Add("@PASSWORD", SqlDbType.Int);
                Command.Parameters["@PASSWORD"].Direction = ParameterDirection.Output;

                Command.Parameters.Add("@DATE", SqlDbType.DateTime);
                Command.Parameters["@DATE"].Direction = ParameterDirection.Output;

                bool Ok = false;
                try
                {
                    await Command.ExecuteNonQueryAsync();
                    Ok = true;
                }
                catch
                {
                    Ok = false;
                }

                if (Ok)
                {
                    string Name = (string)Command.Parameters["@NAME"].Value;
                    int ID = (int)Command.Parameters["@ID"].Value;
                    int Password = (int)Command.Parameters["@PASSWORD"].Value;
                    DateTime Date = (DateTime)Command.Parameters["@DATE"].Value;
                    if (!string.IsNullOrEmpty(Name) && ID > 0 && Password > 0)
                    {
                        Companies.Add(new CompanyData()
                        {
                            CompanyName = Name,
                            Database = Database,
                            ID = ID,
                            Password = Password,
                            Date = Date,
                        });
                    }
                }
            }
            return true;
        }
    }
#endif
}
