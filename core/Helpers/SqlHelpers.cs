using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace Elvavex.Helpers
{
    public static class SqlHelpers
    {
        /// <summary>
        /// The connection string of a repository: the setting ConnectionStrings:{repositoryName}
        /// when present, else the SQLite file {Cms_Data}/Databases/{repositoryName}.db (its folder
        /// is created here).
        /// </summary>
        public static string GetConnectionString(string repositoryName)
        {
            var configured = Environment.GetService<IConfiguration>(null, false)?.GetConnectionString(repositoryName);
            if (!string.IsNullOrEmpty(configured))
                return configured;

            var folder = Path.Combine(Environment.Current.CmsDataPhysicalPath, "Databases");
            Directory.CreateDirectory(folder);
            return new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, repositoryName + ".db") }.ToString();
        }

        /// <summary>
        /// Runs the create scripts, in order, when the database has no table of that name. SQLite has
        /// no schemas, so schema is not part of the check.
        /// </summary>
        public static void CheckOrCreateTable(string connectionString, string table, string schema, string[] createScripts)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (var check = connection.CreateCommand())
                {
                    check.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $name";
                    check.Parameters.AddWithValue("$name", table);
                    if ((long)check.ExecuteScalar() > 0)
                        return;
                }
                foreach (var script in createScripts)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = script;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
