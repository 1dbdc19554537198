/*
 * Declares a key-to-value store whose value type is chosen per call, with single and bulk reads,
 * writes that copy selected keys from another store under a ContentCopyMode, clearing, and checks
 * for whether a key is set or valid.
 */
namespace ALLATO.Framework.Collections {
    using System.Collections.Generic;

    public interface IKeyBasedStorage<TKey> {
        TValue GetValue<TValue>(TKey key);
        /// <summary>
        /// Bulk reads return another storage rather than a collection, so the result can be passed
        /// straight to SetValues as its source.
        /// </summary>
        IKeyBasedStorage<TKey> GetValues(params TKey[] keys);
        IKeyBasedStorage<TKey> GetValues(IEnumerable<TKey> keys);
        bool TryGetValue<TValue>(TKey key, out TValue value);

        void SetValue<TValue>(TKey key, TValue value);
        void SetValues(IKeyBasedStorage<TKey> source, ContentCopyMode copyMode, params TKey[] keysToCopy);
        void SetValues(IKeyBasedStorage<TKey> source, ContentCopyMode copyMode, IEnumerable<TKey> keysToCopy);
        bool CanSetValuesFrom(IKeyBasedStorage<TKey> source);


        void Clear(params TKey[] keys);
        void Clear(IEnumerable<TKey> keys);
        void Clear(TKey key);
        bool IsValueSet(TKey key);

        bool IsValidKey(TKey key);
    }
}
