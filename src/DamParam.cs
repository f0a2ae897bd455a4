/*
 * Builds and runs one of four goods queries for damaged items, chosen by Id, IsSummary and
 * Account, and stores the result in T. The same branch also sets Title and Caption for display.
 * ImportItemsAsync then reads T and expects GOODS, BATCH, QUANTITY and CF columns. Only the
 * account-summary branch with GenBox set produces all four. So GetGoodsAsync must first succeed
 * with Id not positive, IsSummary true, Account above zero and GenBox assigned.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Dorleno.Documents;

namespace Dorleno
{
    public class DamParam
    {
        /// <summary>
        /// A positive Id selects single-transaction mode, which takes precedence over every other
        /// setting.
        /// </summary>
        public int Id { get; set; } = 0;
        /// <summary>
        /// Account, Salesman, Route and Consultant act as filters only when above zero; zero leaves
        /// that condition out.
        /// </summary>
        public int Account { get; set; } = 0;
        public int Salesman { get; set; } = 0;
        public int Route { get; set; } = 0;
        public int Consultant { get; set; } = 0;
        public bool Done { get; set; } = false;
        public DateTime Date { get; set; }
        public DateTime Start { get; set; }
        public DateTime Stop { get; set; }
        /// <summary>
        /// Filled by GetGoodsAsync; its columns depend on which query branch ran.
        /// </summary>
        public DataTable T { get; set; }

        public string Number { get; set; } = "";
        public string AccountName { get; set; } = "";
        public string SalesmanName { get; set; } = "";
        public string RouteName { get; set; } = "";
        public string ConsultantName { get; set; } = "";
        public string Caption { get; set; } = "";
        public string Title { get; set; } = "";
        public string GoodsName { get; set; } = "";
        /// <summary>
        /// When Id is not positive, true switches from date-range transactions to stored totals.
        /// </summary>
        public bool IsSummary { get; set; } = false;
        /// <summary>
        /// In the account-summary branch, a non-null GenBox swaps in a query that adds batch and
        /// conversion columns for ImportItemsAsync.
        /// </summary>
        public GenBox GenBox { get; set; } = null;
        public bool IsImported { get; set; } = false;

        public async Task<bool> GetGoodsAsync()
        {
            // Reset first so that an exception leaves the result false.
            Done = false;
            SqlConnection Connection = null;
            try
            {
                string Sql = "";
                if (Id > 0)
                {
                    Title = "Transaction";
                    Caption = "Date : " + Date.ToString(Settings.Global.DateFormatString);
                    Caption += "\nNumber : " + Number;
                    Caption += "\nAccount : " + AccountName;
                    // Returns every detail row of the one transaction, plus a NAME column from
                    // ONEX.GETGOODSNAME.
                    Sql = "SELECT *, ONEX.GETGOODSNAME(GOODS) AS NAME FROM ONEX.DAMDETAIL WHERE DAMHEAD = " + Id.ToString();
                }
                else if (!IsSummary)
                {
                    Title = "All Transactions";
                    Caption = "Period : " + Start.ToString(Settings.Global.DateFormatString)
                            + " to " + Stop.ToString(Settings.Global.DateFormatString);
                    Caption += "\nLocation : " + Settings.Global.LocationName;
                    // Sums quantity per goods across the Start to Stop range, both ends inclusive;
                    // @FROM and @TO are bound after the connection opens.
                    Sql = "SELECT ONEX.GETGOODSNAME(D.GOODS) AS NAME, SUM(D.QUANTITY) AS QUANTITY FROM ONEX.DAMDETAIL AS D"
                        + " INNER JOIN ONEX.DAMHEAD AS H ON D.DAMHEAD = H.ID WHERE DATE >= @FROM AND DATE <= @TO AND LOCATION = "
                        + Settings.Location.ToString();
                    // Each positive filter appends one AND condition and one caption line. For
                    // example, Account 5 and Route 0 adds only "AND ACCOUNT = 5".
                    if (Account > 0)
                    {
                        Sql += " AND ACCOUNT = " + Account.ToString();
                        Caption += "\nAccount : " + AccountName;
                    }
                    if (Salesman > 0)
                    {
                        Sql += " AND SALESMAN = " + Salesman.ToString();
                        Caption += "\nSalesman : " + SalesmanName;
                    }
                    if (Route > 0)
                    {
                        Sql += " AND ROUTE = " + Route.ToString();
                        Caption += "\nRoute or Area : " + RouteName;
                    }
                    if (Consultant > 0)
                    {
                        Sql += " AND CONSULTANT = " + Consultant.ToString();
                        Caption += "\n" + Settings.Global.Delivery + " : " + ConsultantName;
                    }
                    // Appended after all filters so that every WHERE condition comes before the
                    // GROUP BY.
                    Sql += " GROUP BY D.GOODS;";
                }
                else if (Account > 0)
                {
                    Title = "Damaged Item Totals";
                    Caption = "Account : " + AccountName;
                    Caption += "\nLocation : " + Settings.Global.LocationName;
                    Sql = "SELECT GOODS, ONEX.GETGOODSNAME(GOODS) AS NAME, QUANTITY FROM ONEX.DAMCUSTOMER WHERE QUANTITY > 0 AND ACCOUNT = " 
                         + Account.ToString() + " AND LOCATION = " + Settings.Location.ToString() + ";";

                    if (GenBox != null)
                    {
                        // Replaces the simpler query. BATCH falls back to 0 when the goods has no
                        // default batch, and CF falls back to 1 when the unit conversion is not
                        // positive.
                        Sql = "SELECT D.GOODS, IIF(B.ID IS NOT NULL, B.ID, 0) AS BATCH, G.NAME AS NAME, G.BATCH AS ISBATCH, " 
                                             + "IIF(B.NAME IS NOT NULL, B.NAME, '') AS BNAME, D.QUANTITY, IIF(U.CONVERSION > 0, U.CONVERSION, 1) AS CF FROM ONEX.DAMCUSTOMER AS D INNER JOIN ONEX.GOODS AS G ON D.GOODS = G.ID "
                                             + "INNER JOiN ONEX.UNIT AS U ON G.UNIT = U.ID LEFT OUTER JOIN ONEX.BATCH AS B ON G.DEFBATCH = B.ID WHERE D.QUANTITY > 0 AND D.ACCOUNT = "
                                             + Account.ToString() + " AND D.LOCATION = " + Settings.Location.ToString()+ ";";
                    }
                }
                else
                {
                    Title = "Damaged Item Totals";
                    Caption = "Location : " + Settings.Global.LocationName;
                    // Reached when IsSummary is true and Account is zero: positive supplier-side
                    // totals for the current location.
                    Sql = "SELECT ONEX.GETGOODSNAME(GOODS) AS NAME, QUANTITY FROM ONEX.DAMSUPPLIER WHERE QUANTITY > 0 AND LOCATION = " 
                        + Settings.Location.ToString() + ";";
                }

                Connection = await ConnectionString.GetConnectionAsync();
                SqlCommand c = new(Sql, Connection);
                // Only the date-range branch contains @FROM and @TO, so parameters are added only
                // in that case.
                if (Id == 0 && !IsSummary)
                {
                    c.Parameters.AddWithValue("@FROM", Start);
                    c.Parameters.AddWithValue("@TO", Stop);
                }
                T = await AsyncSQL.GetTable(new SqlDataAdapter(c));
                Done = true;

            }
            catch (Exception ex)
            {
                Done = false;
                // The error is shown to the user and the method returns false.
                ExceptionMessage.ShowError(ex, "Error");
            }
            finally { ConnectionString.CloseConnection(Connection); }
            return Done;
        }
        public async Task<bool> ImportItemsAsync()
        {
            // This local shadows the Done property, so importing leaves the property unchanged.
            bool Done = false;
            try
            {                
                GenBoxImport GoodsList = new GenBoxImport(GenBox, false, false);
                foreach (DataRow Row in T.Rows)
                {
                    // Quantity is scaled by CF; for example, 3 with CF 12 gives 36.
                    GoodsList.AddItem((int)Row["GOODS"], (int)Row["BATCH"], (decimal)Row["QUANTITY"] * (decimal)Row["CF"], 0, "Y", "N", 0, 0, 0,"");
                }
                Done = await GoodsList.ImportAsync(false, 0, false, false);
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
            return Done;
        }
    }
}
