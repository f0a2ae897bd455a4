/*
 * Keeps the process-wide SQL connection settings in static fields and hands out opened
 * SqlConnection objects. Each Get call opens a new connection. When a database name applies, it
 * issues a USE with the name bracket-quoted, and a failed USE disposes the connection before
 * rethrowing. Callers therefore get either an open connection, switched to that database when the
 * USE runs, or an exception, and they own what they receive. Document connections use the
 * Base64-decoded Settings.DOCCon when it is set; otherwise they use the main connection string
 * with the catalog from GetDocDatabase.
 */
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dorleno
{
    public static class ConnectionString
    {
        public static string Database = "";
        public static string SQLConnectionString = "";
        public static bool IsCloud = false;
        public static string FileName = "SERVER.CNS";

        public static string GetConnectionString()
        {
            return SQLConnectionString;
        }

        /// <summary>
        /// FileName is left unchanged by Reset.
        /// </summary>
        public static void Reset()
        {
            Database = "";
            SQLConnectionString = "";
            IsCloud = false;
        }

        private static string QuoteName(string Name)
        {
            // Closing brackets are doubled so the name stays one identifier, e.g. a]b becomes
            // [a]]b].
            return "[" + Name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Switches the opened connection to the named database; if that fails, the connection is
        /// disposed and the error is rethrown.
        /// </summary>
        private static void UseDatabase(SqlConnection Connection, string Name)
        {
            SqlCommand Command = new SqlCommand("USE " + QuoteName(Name), Connection);
            try
            {
                Command.ExecuteNonQuery();
            }
            catch
            {
                Connection.Dispose();
                throw;
            }
        }

        public static SqlConnection GetConnection()
        {
            SqlConnection Connection = new SqlConnection(GetConnectionString());
            Connection.Open();

            // With an empty Database, the connection stays on the catalog named in the connection
            // string.
            if (!string.IsNullOrEmpty(Database))
            {
                UseDatabase(Connection, Database);
            }

            return Connection;
        }

        public static async Task<SqlConnection> GetConnectionAsync()
        {
            SqlConnection Connection = new SqlConnection(GetConnectionString());
            await Connection.OpenAsync();

            if (!string.IsNullOrEmpty(Database))
            {
                // Same steps as UseDatabase, but awaited instead of blocking.
                SqlCommand Command = new SqlCommand("USE " + QuoteName(Database), Connection);
                try
                {
                    await Command.ExecuteNonQueryAsync();
                }
                catch
                {
                    Connection.Dispose();
                    throw;
                }
            }

            return Connection;
        }

        public static void CloseConnection(this SqlConnection Connection)
        {
            if (Connection != null)
            {            
                Connection.Close();
                Connection = null;
            }
        }

        public static string GetDocDatabase()
        {
            // Replaces the first six characters of Database with DOCS, e.g. ABCDEFXY gives DOCSXY.
            // A Database shorter than six characters makes Substring throw.
            return "DOCS" + Database.Substring(6);
        }

        public static SqlConnection GetDocConnection(bool WithCatalog = true)
        {
            SqlConnection Connection = new SqlConnection(string.IsNullOrEmpty(Settings.DOCCon) ? GetConnectionString() : Utility.Base64StringToString(Settings.DOCCon));
            Connection.Open();

            // A DOCCon string is used as given, with no USE. Otherwise, WithCatalog false leaves
            // the connection on the main string's catalog.
            if (string.IsNullOrEmpty(Settings.DOCCon))
            {
                if (WithCatalog)
                {
                    UseDatabase(Connection, GetDocDatabase());
                }
            }

            return Connection;
        }

        public static async Task<SqlConnection> GetDocConnectionAsync(bool WithCatalog = true)
        {
            SqlConnection Connection = new SqlConnection(string.IsNullOrEmpty(Settings.DOCCon) ? GetConnectionString() : Utility.Base64StringToString(Settings.DOCCon));
            await Connection.OpenAsync();

            if (string.IsNullOrEmpty(Settings.DOCCon))
            {
                if (WithCatalog)
                {
                    // The USE runs synchronously here, after the awaited open.
                    UseDatabase(Connection, GetDocDatabase());
                }
            }

            return Connection;
        }
    }
}
