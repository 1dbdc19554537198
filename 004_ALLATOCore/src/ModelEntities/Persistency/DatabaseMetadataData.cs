/*
 * Loads one row of image or variant metadata from an SQLite reader into a property set, then
 * signals that loading has finished. A fill copies the row's column values into a reusable
 * per-thread array and finds each field's column ordinal, either from the image query info or from
 * a per-connection cache for variants. It skips database nulls and hands every other value to that
 * field's description. Once filled, the instance drops its field list, sets its loaded flags and
 * the event, and WaitUntilLoaded lets other threads block until that point, after which the event
 * is disposed.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System;
using System.Threading;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using ALLATO.ModelEntities;

namespace ALLATO.Core.ModelEntities.Persistency
{
    internal class DatabaseMetadataData : PropertySet
    {
        /// <summary>
        /// Set just before a fill and cleared to null at its end, so it holds the field list only
        /// while loading.
        /// </summary>
        internal IReadOnlyList<MetadataFieldInfo> MetadataFieldInfoCollection;

        private bool IgnoreInfoBlockPropertyNames;

        private ManualResetEvent fullyLoadedEvent = new ManualResetEvent(false);
        private readonly object releaseEventLock = new object();

        public enum MetadataSource
        {
            Image,
            Variant
        }

        /// <summary>
        /// Maps each connection to a column name to ordinal table for variant rows; all access
        /// happens under a lock on this dictionary.
        /// </summary>
        [NotNull]
        private static readonly Dictionary<SQLiteConnection, Dictionary<string, int>> s_ordinalsCachedPerConnection =
            new Dictionary<SQLiteConnection, Dictionary<string, int>>();

        /// <summary>
        /// Each thread gets its own buffer per source, sized by the field count of the first row it
        /// reads for that source, so later rows are read without allocating a new array.
        /// </summary>
        [ThreadStatic] 
        private static object[] s_preallocatedObjectArrayForImageRows;
        [ThreadStatic] 
        private static object[] s_preallocatedObjectArrayForVariantRows;

        public static DatabaseMetadataData FillVariantMetadata(
            SQLiteConnection conn, SQLiteDataReader metadataReader,
            IReadOnlyList<MetadataFieldInfo> metadataFieldInfoCollection,
            bool ignoreInfoBlockPropertyNames = false)
        {
            var res = new DatabaseMetadataData()
            {
                IgnoreInfoBlockPropertyNames = ignoreInfoBlockPropertyNames,
                MetadataFieldInfoCollection = metadataFieldInfoCollection
            };

            res.FillValuesFromDatabaseReader(conn, metadataReader, MetadataSource.Variant);
            return res;
        }

        private void FillValuesFromDatabaseReader(
            SQLiteConnection conn, SQLiteDataReader metadataReader, MetadataSource source)
        {
            // simple as that
            if (IsFullyLoaded) return;

            IEnumerable<MetadataFieldInfo> mfiCollection = null;

            mfiCollection = MetadataFieldInfoCollection;

            int fieldCount;
            fieldCount = metadataReader.FieldCount;

            object[] preallocatedValues = null;
            switch (source)
            {
                case MetadataSource.Image:
                    if (s_preallocatedObjectArrayForImageRows == null)
                        s_preallocatedObjectArrayForImageRows = new object[fieldCount];
                    preallocatedValues = s_preallocatedObjectArrayForImageRows;
                    break;
                case MetadataSource.Variant:
                    if (s_preallocatedObjectArrayForVariantRows == null)
                        s_preallocatedObjectArrayForVariantRows = new object[fieldCount];
                    preallocatedValues = s_preallocatedObjectArrayForVariantRows;
                    break;
            }

            // If a later reader on this thread has a different column count, the reused buffer
            // does not match, and the code only logs a profiling error before going on.
            if (preallocatedValues == null || preallocatedValues.Length != fieldCount)
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Profiling,
                    "Perf warning: Preallocated arrays in FillValuesFromDatabaseReader didn't fit data");

            metadataReader.GetValues(preallocatedValues);

            foreach (MetadataFieldInfo mfi in mfiCollection)
            {
                // A failure on one field is swallowed, so the remaining fields still load.
                try
                {
                    // A field that loads both keys stores the same column value twice: first under
                    // the info-block key, unless that key is ignored, then under the model
                    // property string.
                    if (!IgnoreInfoBlockPropertyNames && mfi.LoadBothModelAndInfoBlockKeys)
                        GetValueFromSourceAndSetToPropertySet(conn, metadataReader, preallocatedValues, mfi, source,
                            MetadataFieldInfo.KeyChoice.InfoBlockKey);
                    if (mfi.HasModelProperty)
                        GetValueFromSourceAndSetToPropertySet(conn, metadataReader, preallocatedValues, mfi, source,
                            MetadataFieldInfo.KeyChoice.ModelPropertyString);
                }
                catch (Exception)
                {
                }
            }

            // The field list is released once it has been used. The event is set so that threads
            // blocked in WaitUntilLoaded resume, and the flag then lets later callers skip
            // waiting.
            MetadataFieldInfoCollection = null;
            MetadataLoaded = true;
            fullyLoadedEvent.Set();
            IsFullyLoaded = true;
        }

        private void GetValueFromSourceAndSetToPropertySet(SQLiteConnection conn, SQLiteDataReader dataReader,
            object[] values, MetadataFieldInfo argMfi, MetadataSource source,
            MetadataFieldInfo.KeyChoice argKeyChoice)
        {
            int ordinal;

            switch (source)
            {
                case MetadataSource.Image:
                    ordinal = DatabaseImageData.FetchImageDataQueryInfo.GetOrdinalForColumnName(argMfi.DatabaseKey);
                    break;
                case MetadataSource.Variant:
                    // Variant ordinals are looked up once per connection and column name and then
                    // reused, so every variant reader on one connection needs the same column
                    // layout.
                    lock (s_ordinalsCachedPerConnection)
                    {
                        if (!s_ordinalsCachedPerConnection.TryGetValue(conn, out var dict))
                        {
                            dict = new Dictionary<string, int>();
                            s_ordinalsCachedPerConnection[conn] = dict;
                        }

                        if (dict.TryGetValue(argMfi.DatabaseKey, out int cachedOrdinal))
                        {
                            ordinal = cachedOrdinal;
                            // This break leaves the switch, not a loop, and the code goes on to
                            // read the value.
                            break;
                        }

                        ordinal = dataReader.GetOrdinal(argMfi.DatabaseKey);
                        dict[argMfi.DatabaseKey] = ordinal;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source));
            }

            object value;
            value = values[ordinal];
            // A database null leaves the property set untouched for this key.
            if (value is DBNull) return;

            argMfi.LoadMetadataIntoPropertySet(this, value, argKeyChoice);
        }

        public bool IsFullyLoaded {
            get => _isFullyLoaded;
            private set =>_isFullyLoaded = value;
        }

        private bool _isFullyLoaded;

        public bool MetadataLoaded { get; protected set; }

        /// <summary>
        /// Returns true once the fill has finished. If the instance is already loaded, it only
        /// releases the event. Otherwise it waits on the event while holding releaseEventLock, so
        /// other waiters queue on that lock. A null event means the event was already released.
        /// </summary>
        public bool WaitUntilLoaded()
        {
            if (this.IsFullyLoaded) {
                ReleaseFullyLoadedEvent();
                return true;
            }

            lock (releaseEventLock)
            {
                if (fullyLoadedEvent == null || fullyLoadedEvent.WaitOne())
                {
                    ReleaseFullyLoadedEvent();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Disposes the event and sets it to null at most once. The outer check avoids taking the
        /// lock after release, and the inner check covers two threads releasing at the same time.
        /// </summary>
        private void ReleaseFullyLoadedEvent()
        {
            if (fullyLoadedEvent == null)
                return;
            lock (releaseEventLock)
            {
                if (fullyLoadedEvent != null)
                {
                    fullyLoadedEvent.Dispose();
                    fullyLoadedEvent = null;
                }
            }
        }

        /// <summary>
        /// Fills an existing instance from an image row, whereas FillVariantMetadata builds a new
        /// instance.
        /// </summary>
        public void FillImageMetadata(SQLiteConnection conn, SQLiteDataReader imgReader,
            IReadOnlyList<MetadataFieldInfo> metadataFields, bool ignoreInfoBlockPropertyNames)
        {
            IgnoreInfoBlockPropertyNames = ignoreInfoBlockPropertyNames;
            MetadataFieldInfoCollection = metadataFields;
            FillValuesFromDatabaseReader(conn, imgReader, MetadataSource.Image);
        }
    }
}
