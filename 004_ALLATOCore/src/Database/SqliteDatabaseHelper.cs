using System.Data;
using System.Data.SQLite;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.Database
{
    // Provides Sqlite implementations for database operation
    public static class SqliteDatabaseHelper
    {
        // Create a Sqlite specific connection.
        public static IDbConnection CreateSqlLiteConnection()
        {
            // The connection has no connection string and is not opened. The caller sets both.
            return new SQLiteConnection();
        }

        // Create a SQLite specific command
        public static IDbCommand CreateSqliteCommand(string sql, IDbConnection conn)
        {
            // Any connection that is not a SQLiteConnection yields null.
            var c = conn as SQLiteConnection;
            if (c != null)
                return SQLiteCommandFactory.create(sql, c);
            return null;
        }

        // Add a parameter to a SQLite specific command class
        public static void AddSqliteCommandParameter(IDbCommand command, string name, DbType type)
        {
            // Commands of other types are left unchanged without an error. The parameter is added
            // without a value, which SetParameterValue supplies later.
            var c = command as SQLiteCommand;
            if (c != null)
                c.Parameters.Add(name, type);
        }

        // set a value of parameter of SQLite specific command class
        public static void SetParameterValue(IDbCommand command, string name, object value)
        {
            // The name must match a parameter added earlier.
            var c = command as SQLiteCommand;
            if (c != null)
                c.Parameters[name].Value = value;
        }
    }
}
