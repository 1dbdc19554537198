/*
 * Extension methods that run SQLiteCommand calls while locked on the command's connection, so
 * calls sharing that connection execute one at a time. The non-query and scalar wrappers also
 * track transaction state on the owning PersistencyLayerCommandsBase by scanning the command text,
 * and on the first write-like command outside a transaction they call UpdateVersionIfNeeded.
 * UpdateVersionAlreadyTried is set before that call, so later commands skip all of this scanning,
 * including the transaction tracking.
 */
#region Using Directives

using System;
using System.Data.SQLite;

#endregion

namespace ALLATO.Core.ModelEntities.Persistency
{
    internal static class ExtensionForTSafeDatabase
    {
        /// <summary>
        /// Wrapper around ExecuteNonQuery that handles threading locks correctly.
        /// </summary>
        /// <param name="argCmd">The SQLiteCommand</param>
        /// <param name="argDbCommands">The database commands instance that owns the command</param>
        public static int CO_ExecuteNonQuery(this SQLiteCommand argCmd, PersistencyLayerCommandsBase argDbCommands)
        {
            // Any other code that locks on this same connection object is serialized with these
            // calls.
            lock (argCmd.Connection)
            {
                int toReturn = argCmd.ExecuteNonQuery();

                // Once the version update has been tried, the text checks are skipped, so these
                // wrappers stop updating IsTransactionRunning.
                if (argDbCommands.UpdateVersionAlreadyTried)
                    return toReturn;

                // Matching is a case-insensitive substring search anywhere in the text, so a word
                // inside a string literal or identifier also counts.
                if (argCmd.CommandText.IndexOf("BEGIN TRANSACTION", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    argDbCommands.IsTransactionRunning = true;
                }

                // Checked after BEGIN, so a text holding both BEGIN TRANSACTION and COMMIT ends
                // with no transaction running.
                if (argCmd.CommandText.IndexOf("COMMIT", StringComparison.InvariantCultureIgnoreCase) >= 0 || 
                    argCmd.CommandText.IndexOf("ROLLBACK", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    argDbCommands.IsTransactionRunning = false;
                }
                
                if (!argDbCommands.IsTransactionRunning)
                {
                    // A COMMIT reaches here because the flag was just cleared, so committing
                    // triggers the version check; writes inside a transaction wait until the
                    // commit.
                    if (argCmd.CommandText.IndexOf("COMMIT", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                        argCmd.CommandText.IndexOf("UPDATE", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                        argCmd.CommandText.IndexOf("INSERT", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                        argCmd.CommandText.IndexOf("DELETE", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        // Set before the call so the update runs at most once per instance, even
                        // if UpdateVersionIfNeeded runs commands through these wrappers on the
                        // same thread (the lock is reentrant) or throws.
                        argDbCommands.UpdateVersionAlreadyTried = true;
                        argDbCommands.UpdateVersionIfNeeded();
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Wrapper around ExecuteReader that handles threading locks correctly.
        /// </summary>
        /// <param name="argCmd">The SQLiteCommand</param>
        public static SQLiteDataReader CO_ExecuteReader(this SQLiteCommand argCmd)
        {
            lock (argCmd.Connection)
            {
                // The lock covers only starting the reader; rows read later from the returned
                // reader are outside it.
                return argCmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Wrapper around ExecuteScalar that handles threading locks correctly.
        /// </summary>
        /// <param name="argCmd">The SQLiteCommand</param>
        /// <param name="argDbCommands">The database commands instance that owns the command</param>
        public static object CO_ExecuteScalar(this SQLiteCommand argCmd, PersistencyLayerCommandsBase argDbCommands)
        {
            lock (argCmd.Connection)
            {
                object toReturn = argCmd.ExecuteScalar();

                // Same transaction tracking and one-time version check as CO_ExecuteNonQuery,
                // applied after the scalar result has been fetched.
                if (argDbCommands.UpdateVersionAlreadyTried)
                    return toReturn;

                if (argCmd.CommandText.IndexOf("BEGIN TRANSACTION", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    argDbCommands.IsTransactionRunning = true;
                }
                
                if (argCmd.CommandText.IndexOf("COMMIT", StringComparison.InvariantCultureIgnoreCase) >= 0 || 
                    argCmd.CommandText.IndexOf("ROLLBACK", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    argDbCommands.IsTransactionRunning = false;
                }
                
                if (!argDbCommands.IsTransactionRunning)
                {
                    if (argCmd.CommandText.IndexOf("COMMIT", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                        argCmd.CommandText.IndexOf("UPDATE", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                        argCmd.CommandText.IndexOf("INSERT", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                        argCmd.CommandText.IndexOf("DELETE", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        argDbCommands.UpdateVersionAlreadyTried = true;
                        argDbCommands.UpdateVersionIfNeeded();
                    }
                }

                return toReturn;
            }
        }
    }
}
