/*
 * Reads the current row of a SQLite reader into a property set, guided by a list of metadata field
 * descriptions. Each field's column is stored under its info-block key and, when the field has a
 * model property, again under its model-property key. OrdinalsProvider caches
 * column-name-to-ordinal lookups, so repeated rows skip GetOrdinal.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ALLATO.Core.ModelEntities.Persistency {
    internal class DatabaseImageMetadataData : ALLATO.ModelEntities.PropertySet {
        /// <summary>
        /// The reader must already be positioned on a row. A field with a model property reads its
        /// column twice, once per key choice.
        /// </summary>
        public DatabaseImageMetadataData(SQLiteDataReader argReader, IReadOnlyList<MetadataFieldInfo> argMetadataFields, OrdinalsProvider argOrdinals) {
            foreach (var mfi in argMetadataFields) {
                try {
                    GetValueFromSourceAndSetToPropertySet(argReader, mfi, MetadataFieldInfo.KeyChoice.InfoBlockKey, argOrdinals);
                    if (mfi.HasModelProperty) {
                        // In that event this database column corresponds to a property on the ImageEntry model,
                        // so place the metadata field in the dictionary with ModelPropertyString as the key.
                        GetValueFromSourceAndSetToPropertySet(argReader, mfi, MetadataFieldInfo.KeyChoice.ModelPropertyString, argOrdinals);
                    }
                } catch(Exception e1) {
                    throw e1;
                }
            }
        }

        private void GetValueFromSourceAndSetToPropertySet(SQLiteDataReader argReader, MetadataFieldInfo argMfi, MetadataFieldInfo.KeyChoice argKeyChoice, OrdinalsProvider argOrdinals) {
            var returnedValue = argReader.GetValue(argOrdinals.Get(argMfi.DatabaseKey));
            // DBNull columns are skipped, so that key stays absent from the property set instead
            // of holding null.
            if (returnedValue is DBNull) {
                return;
            }
            argMfi.LoadMetadataIntoPropertySet(this, returnedValue, argKeyChoice);
        }
    }

    internal class OrdinalsProvider {
        private readonly SQLiteDataReader m_reader;
        private readonly Dictionary<string, int> m_ordinalsCache = new Dictionary<string, int>();

        public OrdinalsProvider(SQLiteDataReader argReader) {
            m_reader = argReader;
        }

        /// <summary>
        /// The lock guards the cache. The first lookup of a name asks the reader for the ordinal,
        /// and later lookups reuse the stored value.
        /// </summary>
        internal int Get(string argColumnName) {
            lock (m_ordinalsCache) {
                if (!m_ordinalsCache.TryGetValue(argColumnName, out var result)) {
                    result = m_reader.GetOrdinal(argColumnName);
                    m_ordinalsCache[argColumnName] = result;
                }
                return result;
            }
        }
    }
}
