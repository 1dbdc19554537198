/*
 * Wraps a Dictionary so that each read, write and removal runs inside a lock on the inner
 * dictionary, letting several threads share one instance. Enumeration copies the values under the
 * lock and then yields from the copy. The string-keyed subclass upper-cases keys with the
 * invariant culture before each call, so keys that differ only in case map to one entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ALLATO.Common.ColorProfiles
{
    public class ThreadSafeDictionary<TKey, TValue> : IEnumerable<TValue>
    {
        private Dictionary<TKey, TValue> mDict = new Dictionary<TKey, TValue>();

        public virtual void Add(TKey key, TValue value) {
            lock (mDict) {
                // Indexer assignment replaces the value for an existing key rather than throwing
                // as Dictionary.Add would.
                mDict[key] = value;
            }
        }

        public virtual bool AddIfNotThere(TKey key, TValue value) {
            lock (mDict) {
                // The check and the insert share one lock, so when two threads add the same key
                // only one of them gets true.
                if (!mDict.ContainsKey(key)) {
                    mDict[key] = value;
                    return true;
                }
            }
            return false;
        }

        public virtual bool TryGetValue(TKey key, out TValue value) {
            lock (mDict) {
                return mDict.TryGetValue(key, out value);
            }
        }

        public IEnumerator<TValue> GetEnumerator() {
            List<TValue> list;

            // The iterator is deferred, so this lock is taken on the first MoveNext; values are
            // copied and the lock is released before any value reaches the caller.
            lock (mDict) {
                list = new List<TValue>(mDict.Values);
            }
            foreach (var v in list) {
                yield return v;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            List<TValue> list;

            lock (mDict) {
                list = new List<TValue>(mDict.Values);
            }
            foreach (var v in list) {
                yield return v;
            }
        }

        public virtual bool Remove(TKey argKey) {
            // Dictionary.Remove throws on a null key, so null yields false instead.
            if (argKey == null) {
                return false;
            }

            lock (mDict) {
                return mDict.Remove(argKey);
            }
        }
    }

    /// <summary>Thread-safe Dictionary that converts all string keys to upper-case before storing and retrieving</summary>
    /// <typeparam name="TValue">The type of object that the dictionary holds</typeparam>
    public class StringKeyDictionary<TValue> : ThreadSafeDictionary<string, TValue>
    {
        public override void Add(string key, TValue value) {
            // Null or empty keys are skipped without error; for example, Add("", v) stores
            // nothing.
            if (!string.IsNullOrEmpty(key)) {
                base.Add(key.ToUpperInvariant(), value);
            }
        }

        public override bool AddIfNotThere(string key, TValue value) {
            if (!string.IsNullOrEmpty(key)) {
                return base.AddIfNotThere(key.ToUpperInvariant(), value);
            }
            return false;
        }

        public override bool TryGetValue(string key, out TValue value) {
            if (!string.IsNullOrEmpty(key)) {
                return base.TryGetValue(key.ToUpperInvariant(), out value);
            }
            // The out parameter must be assigned on every path, so a null or empty key gives
            // default(TValue).
            value = default(TValue);
            return false;
        }

        public override bool Remove(string argKey) {
            // Null and empty keys reach the base and return false, since Add here never stores
            // them.
            return base.Remove(argKey == null ? null : argKey.ToUpperInvariant());
        }
    }
}
