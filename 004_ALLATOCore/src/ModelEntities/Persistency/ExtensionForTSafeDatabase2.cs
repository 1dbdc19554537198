/*
 * Runs SQLite work so that a disk-full error surfaces as DiskFullWhenPersistingException, while
 * other SQLite errors pass through unchanged.
 */
using System;
using System.Data.SQLite;

namespace ALLATO.Core.ModelEntities.Persistency;

public static class ExtensionForTSafeDatabase2
{
    public static SQLiteDataReader CO_ExecuteReader(this SQLiteCommand argCmd)
    {
        // Serializes reader creation among callers that lock the same connection object; the lock
        // is released as soon as ExecuteReader returns.
        lock (argCmd.Connection)
        {
            return ExecuteSomething(argCmd.ExecuteReader);
        }
    }

    //throws DiskFullWhenPersistingException
    public static T ExecuteSomething<T>(Func<T> argSomething)
    {
        try
        {
            return argSomething();
        }
        catch (SQLiteException ex)
        {
            if (ex.ResultCode == SQLiteErrorCode.Full)
            {
                throw new DiskFullWhenPersistingException(ex);
            }

            // Rethrowing keeps the original exception and stack trace for errors other than a full
            // disk.
            throw;
        }
    }
}
