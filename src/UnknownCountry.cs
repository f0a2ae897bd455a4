/*
 * Inserts a fixed placeholder state row through a caller-supplied command.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static class UnknownCountry
    {
        /// <summary>
        /// Reuses the caller's command by overwriting its CommandText. It returns true after the
        /// insert, and database errors propagate to the caller.
        /// </summary>
        public static async Task<bool> CreateTableRowsAsync(SqlCommand Command, bool IsTerritory, string CountryId)
        {
            Command.CommandText = StateRows();
            await Command.ExecuteNonQueryAsync();

            return true;
        }
        public static string StateRows()
        {
            return "INSERT INTO ONEX.STATE (NAME, CODE, SHORTNAME) VALUES ('State Name', '01', 'SN'); ";
        }
    }
}
