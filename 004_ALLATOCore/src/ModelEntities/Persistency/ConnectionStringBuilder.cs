/*
 * Builds a database connection string: the path as data source, UTF-8 encoding on, and a read-only
 * flag when requested.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    public static class ConnectionStringBuilder
    {
        public static string BuildConnectionString(string argDatabasePath, bool argOpenAsReadonly)
        {
            string connectionString = "data source=" + GetCorrectedPath(argDatabasePath) + ";useutf8encoding=True;";
            if (argOpenAsReadonly)
            {
                connectionString += "Read Only=True;";
            }
            return connectionString;
        }
        private static string GetCorrectedPath(string argPath)
        {
            if (argPath == null)
            {
                return null;
            }
            // A path starting with one backslash gets two more in front, so \\server\share becomes
            // \\\\server\share. A null path leaves the data source empty.
            if (argPath.Length > 0 && argPath[0] == '\\') //we have a UNC path
            {
                return @"\\" + argPath;
            }
            return argPath;
        }
    }
}
