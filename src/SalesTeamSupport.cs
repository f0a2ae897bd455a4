/*
 * Formats one address record as display text, one line per non-empty field, with city and state
 * names taken through left joins where IIF turns a missing match into an empty string.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Dorleno
{
    public static class SalesTeamSupport
    {
        /// <summary>
        /// Loads the address whose ID equals Id and appends each non-empty field, with a label on
        /// every field except the two address lines. Any result other than exactly one row raises
        /// DorlenoException. That error, and any other such as a DBNull in a cast column, is shown
        /// through ExceptionMessage.ShowError and not rethrown. The connection is closed in
        /// finally, and whatever text was collected is returned, which is empty after an early
        /// failure.
        /// </summary>
        public static async Task<string> GetAddressAsync(int Id)
        {
            SqlConnection Connection = null;
            var sb = new StringBuilder();
            try
            {
                Connection = await ConnectionString.GetConnectionAsync();

                // CommandTimeout 0 lets the query run with no time limit.
                var da = new SqlDataAdapter(new SqlCommand("SELECT A.*, IIF(C.NAME IS NOT NULL, C.NAME, '') AS CITYNAME, IIF(S.NAME IS NOT NULL, S.NAME, '') AS STATENAME " +
                                                           "FROM ONEX.S_ADDRESS AS A LEFT OUTER JOIN ONEX.S_CITY AS C ON A.CITY = C.ID LEFT OUTER JOIN ONEX.STATE AS S ON C.STATE = S.ID " +
                                                           "WHERE A.ID = " + Id.ToString() + ";", Connection) { CommandTimeout = 0 });
                var dt = await AsyncSQL.GetTable(da);
                if (dt.Rows.Count == 1)
                {
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["ADA"])) sb.AppendLine((string)dt.Rows[0]["ADA"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["ADB"])) sb.AppendLine((string)dt.Rows[0]["ADB"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["CITYNAME"])) sb.AppendLine("City : " + (string)dt.Rows[0]["CITYNAME"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["STATENAME"])) sb.AppendLine("State or Province : " + (string)dt.Rows[0]["STATENAME"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["PIN"])) sb.AppendLine("PIN/ZIP : " + (string)dt.Rows[0]["PIN"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["MOBILE"])) sb.AppendLine("Mobile : " + (string)dt.Rows[0]["MOBILE"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["PHONE"])) sb.AppendLine("Phone : " + (string)dt.Rows[0]["PHONE"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["CONTACT"])) sb.AppendLine("Contact : " + (string)dt.Rows[0]["CONTACT"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["EMAIL"])) sb.AppendLine("Email : " + (string)dt.Rows[0]["EMAIL"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["TIN"])) sb.AppendLine("GSTIN/TIN : " + (string)dt.Rows[0]["TIN"]);
                    if (!string.IsNullOrEmpty((string)dt.Rows[0]["WEBSITE"])) sb.AppendLine("Website : " + (string)dt.Rows[0]["WEBSITE"]);
                }
                else throw new DorlenoException("Could not read address !");
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
            return sb.ToString();
        }
    }
}
