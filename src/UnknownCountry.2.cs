/*
 * Inserts one fixed sample row into ONEX.STATE through the caller's command, replacing its
 * CommandText.
 */
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace Dorleno;

public static class UnknownCountry
{
    public static async Task<bool> CreateTableRowsAsync(SqlCommand Command, bool IsTerritory, string CountryId)
    {
        Command.CommandText = StateRows();
        await Command.ExecuteNonQueryAsync();
        // Returns true whenever the insert completes, while a failure surfaces as an exception
        // from ExecuteNonQueryAsync.
        return true;
    }
    
    public static string StateRows()
    {
        return "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES " +
            "('State Name', '01', 'SN'); ";
    }
}
