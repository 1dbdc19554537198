/*
 * Wraps the ZKEYWORDS table of the SQLite database behind the given layer commands and mirrors its
 * rows in an in-memory bag of KeywordEntry objects. Create prepares the commands on the layer's
 * connection and then loads every row into the bag, so FromID answers from memory without
 * querying. AddNewKeyword returns the row matching a name and parent or inserts one and adds it to
 * the bag; Remove deletes the row and rebuilds the bag without it. Dispose releases the commands
 * but does not close the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using ALLATO.Common;
using ALLATO.Framework;

namespace ALLATO.Core.ModelEntities.Persistency
{
    #region Keyword Data Store
    /// <summary>
    /// Keyword database wrapper class. This class provides access to the ZKeywords database and keeps the loaded keyword collection
    /// </summary>
    internal class DatabaseKeywordsDataStore : IDisposable
    {
        private readonly PersistencyLayerCommandsBase dbCommands;
        private readonly SQLiteConnection mConn;                            //A reference to the datastore SQLite connection. This will only be closed after all commands are disposed of.
        private SQLiteCommand mSelectKeywords;                              //Query keywords
        private SQLiteCommand mInsertKeyword;                               //Insert a new keyword into the DB
        private SQLiteCommand mUpdateKeyword;                               //Update an existing keyword
        private SQLiteCommand mDeleteKeyword;                               //Delete a keyword
        private SQLiteCommand mCountKeywordsReference;                      //Count the variant references to a keyword
        private SQLiteCommand mSelectKeyword;                               //Query a keyword that is inserted into the database

        /// <summary>
        /// Entity name resolved through GetEntityID to fill the Z_ENT column of each inserted row.
        /// </summary>
        private const string entityName = "Keyword";                        //The data stored in the database

        /// <summary>
        /// Filled by Create and by inserts; Remove replaces the whole bag, because ConcurrentBag
        /// has no way to take out one chosen item.
        /// </summary>
        private ConcurrentBag<KeywordEntry> mKeywords = new ConcurrentBag<KeywordEntry>();


        private DatabaseKeywordsDataStore(PersistencyLayerCommandsBase databaseCommands)
        {
            dbCommands = databaseCommands;
            mConn = databaseCommands.Connection;
            mSelectKeywords = new SQLiteCommand(@"SELECT Z_PK, ZNAME, ZPARENT FROM ZKEYWORDS", mConn);

            // Z_PK is given as NULL and the trailing SELECT returns last_insert_rowid(), so one
            // ExecuteScalar both inserts and yields the new row's id.
            mInsertKeyword = new SQLiteCommand(@"INSERT INTO ZKEYWORDS (Z_ENT, Z_PK, ZNAME, ZPARENT) VALUES(@Z_ENT, NULL, @ZNAME, @ZPARENT); SELECT last_insert_rowid() AS RecordID;",
                                               mConn);

            mInsertKeyword.Parameters.Add("Z_ENT", DbType.Int64);
            mInsertKeyword.Parameters.Add("ZNAME", DbType.String);
            mInsertKeyword.Parameters.Add("ZPARENT", DbType.Int64);

            mUpdateKeyword = new SQLiteCommand(@"UPDATE ZKEYWORDS SET ZNAME = @ZNAME, ZPARENT = @ZPARENT WHERE Z_PK = @Z_PK",
                                               mConn);
            mUpdateKeyword.Parameters.Add("Z_PK", DbType.Int64);
            mUpdateKeyword.Parameters.Add("ZNAME", DbType.String);
            mUpdateKeyword.Parameters.Add("ZPARENT", DbType.Int64);

            mDeleteKeyword = new SQLiteCommand(@"DELETE FROM ZKEYWORDS WHERE Z_PK = @Z_PK", mConn);
            mDeleteKeyword.Parameters.Add("Z_PK", DbType.Int64);

            // Counts how many ZVARIANTKEYWORDS rows point at one keyword; read by
            // NoReferencesLeft.
            mCountKeywordsReference = new SQLiteCommand(@"SELECT COUNT(ZKEYWORD) FROM  ZVARIANTKEYWORDS WHERE ZKEYWORD = @ZKEYWORD", mConn);
            mCountKeywordsReference.Parameters.Add("ZKEYWORD", DbType.Int64);

            // Finds an existing keyword with the same name under the same parent, so AddNewKeyword
            // can reuse it instead of inserting a duplicate.
            mSelectKeyword = new SQLiteCommand(@"SELECT Z_PK FROM ZKEYWORDS WHERE ZNAME = @ZNAME AND ZPARENT = @ZPARENT", mConn);
            mSelectKeyword.Parameters.Add("ZNAME", DbType.String);
            mSelectKeyword.Parameters.Add("ZPARENT", DbType.Int64);
        }

        public static DatabaseKeywordsDataStore Create(PersistencyLayerCommandsBase layerCommands)
        {
            DatabaseKeywordsDataStore ks = new DatabaseKeywordsDataStore(layerCommands);
            
            // Runs once before the store is returned, so the bag holds all rows present at
            // creation.
            using (var reader = ks.mSelectKeywords.ExecuteReader())
            {
                while (reader.Read())
                {
                    long id = PersistencyLayerCommandsBase.GetInt(reader["Z_PK"]);
                    string name = PersistencyLayerCommandsBase.GetString(reader["ZNAME"]);
                    long parent = PersistencyLayerCommandsBase.GetInt(reader["ZPARENT"]);
                    KeywordEntry entry = new KeywordEntry(id, name, parent);
                    ks.mKeywords.Add(entry);
                }
            }
            return ks;
        }

        public KeywordEntry FromID(long id)
        {
            // Linear scan of the bag; returns null when no loaded or inserted entry has this id.
            return mKeywords.FirstOrDefault(kw => kw.KeywordID == id);
        }

        /// <summary>
        /// Looks up an existing keyword by name and parent, or inserts it, and returns its entry.
        /// Returns null only when the lookup or the insert throws.
        /// </summary>
        public KeywordEntry AddNewKeyword(string keyword, long parentID)
        {
            try
            {
                // Each call works on a clone, so parameter values are set on a private copy rather
                // than on the shared prepared command.
                using (SQLiteCommand command = (SQLiteCommand) mSelectKeyword.Clone())
                {
                    command.Parameters["ZNAME"].Value = keyword;
                    command.Parameters["ZPARENT"].Value = parentID;
                    // ExecuteScalar gives the first column of the first row, or null when no
                    // keyword matches, which falls through to the insert.
                    object res = command.ExecuteScalar();
                    if (res != null)
                    {
                        // A row found in the database but missing from the bag yields a new entry
                        // that is not added to the bag.
                        return FromID(PersistencyLayerCommandsBase.GetInt(res)) ?? new KeywordEntry(PersistencyLayerCommandsBase.GetInt(res), keyword, parentID);
                    }
                }
                using (SQLiteCommand insert = (SQLiteCommand) mInsertKeyword.Clone())
                {
                    insert.Parameters["Z_ENT"].Value = dbCommands.GetEntityID(entityName);
                    insert.Parameters["ZNAME"].Value = keyword;
                    insert.Parameters["ZPARENT"].Value = parentID;
                    // The scalar here is the last_insert_rowid() value, which becomes the entry's
                    // id before the entry is added to the bag for FromID.
                    KeywordEntry entry = new KeywordEntry(PersistencyLayerCommandsBase.GetInt(insert.ExecuteScalar()), keyword, parentID);
                    mKeywords.Add(entry);
                    return entry;
                }
            }
            catch (Exception ex)
            {
                // Errors from the lookup, entity resolution or insert end here, and the method
                // then returns null.
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Keywords, "Error adding a new keyword to the data base. Message:  " + ex.Message);
            }
            return null;
        }

        public KeywordEntry AddNewKeyword(string keyword, KeywordEntry parentKeyword)
        {
            // parentKeyword must not be null, since its KeywordID is read directly.
            return AddNewKeyword(keyword, parentKeyword.KeywordID);
        }

        public bool NoReferencesLeft(KeywordEntry entry)
        {
            using (new StopwatchTimerWithLog("Counting keyword references", Log.TraceTag.Settings, Log.TraceLevel.Verbose))
            {
                mCountKeywordsReference.Parameters["ZKEYWORD"].Value = entry.KeywordID;
                var res = mCountKeywordsReference.ExecuteScalar();
                if (res != null)
                    return Convert.ToUInt64(res) <= 1;
                return false;
            }
        }

        public void Remove(long id)
        {
            try
            {
                mDeleteKeyword.Parameters["Z_PK"].Value = id;
                mDeleteKeyword.ExecuteNonQuery();
            }
            catch
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Keywords, "Error removing keyword from the data base. ID:  " + id);
            }
            // The bag is filtered whether or not the delete succeeded, because the catch only logs
            // and continues.
            KeywordEntry res = FromID(id);
            if (res != null)
            {
                // The rebuilt bag drops every entry with this id.
                mKeywords = new ConcurrentBag<KeywordEntry>(mKeywords.Where(kw => kw.KeywordID != id));
            }
        }

        /// <summary>
        /// Disposes the six prepared commands; the connection taken from the layer commands is left
        /// open.
        /// </summary>
        public void Dispose()
        {
            DisposeHelper.SafeDispose(ref mSelectKeywords);
            DisposeHelper.SafeDispose(ref mInsertKeyword);
            DisposeHelper.SafeDispose(ref mUpdateKeyword);
            DisposeHelper.SafeDispose(ref mDeleteKeyword);
            DisposeHelper.SafeDispose(ref mCountKeywordsReference);
            DisposeHelper.SafeDispose(ref mSelectKeyword);
        }
    }
    #endregion
}
