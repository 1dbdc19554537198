/*
 * Presents a native layer dictionary (IMcDictionary) as a string-keyed property set. Keys found in
 * the subclass's CrossPlatformProperties table are read and written through their McProperty
 * adapter into the native layer, and all other keys live in a private managed dictionary. Every
 * write goes through ModifyValues, which takes the setter lock and then the getter lock. It
 * snapshots old values, applies each change inside a bulk operation on the native layer, and only
 * after releasing the getter lock raises PropertyChanged and PropertyChangedOldNewVal once per
 * key. Reads take only the getter lock, and subclasses supply both lookup tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CrossPlatformWrapping
{
    /// <summary>
    /// Subclasses must return non-null tables from CrossPlatformProperties and
    /// McPlatformEnumToCoPropertyString, because every read, write, Contains and GetSetKeys call
    /// consults them.
    /// </summary>
    public abstract class McLayerBase : IPropertySetWithOldNewChangeNotification
    {
        /// <summary>
        /// The native layer is kept as given, and all cross-platform reads and writes act on that
        /// instance. The managed dictionary for other keys starts empty.
        /// </summary>
        protected McLayerBase([NotNull] IMcDictionary argMcLayer)
        {
            McLayer = argMcLayer;
        }

        internal IMcDictionary McLayer;

        #region IPropertySet realization

        #region Setters

        /// <summary>
        /// A single key is wrapped as a one-element batch, so it gets the same locking, old-value
        /// capture and notifications as SetValues. Passing PropertySet.NoValue as the value resets
        /// or removes the key instead of storing it.
        /// </summary>
        public void SetValue<TValue>(string argKey, TValue argValue)
        {
            ModifyValues( new[] {new KeyValuePair<string, object>(argKey, argValue)},
                          SetValueInternal );
        }

        /// <summary>
        /// Takes a snapshot of the source through GetValues, then turns every set key into a pair.
        /// Keys the source reports as NoValue are therefore removed or reset here rather than
        /// stored. The array is materialized because ModifyValues enumerates the items twice.
        /// </summary>
        public virtual void SetValues(IReadOnlyPropertySet argValues)
        {
            var copy = argValues.GetValues();
            var values = copy.GetSetKeys().Select( k => new KeyValuePair<string, object>(k, copy.GetValueUntyped(k)) )
                              .ToArray();
            ModifyValues( values, SetValueInternal );
        }

        #endregion

        #region Modifying Values

        /// <summary>
        /// Serializes whole write batches, including the event raising done after the getter lock
        /// is released, so notifications from two writers do not interleave.
        /// </summary>
        [NotNull] private readonly object m_setterLock = new object();

        /// <summary>
        /// Shared write path for SetValue, SetValues and UnsetValue. The argItemAction decides what
        /// applying one item means: storing the value, or resetting the key.
        /// </summary>
        private void ModifyValues(IEnumerable<KeyValuePair<string, object>> argItems, Action<KeyValuePair<string, object>> argItemAction)
        {
            lock (m_setterLock)
            {
                OldAndNewValues[] postReplacementAction;
                lock (m_getterLock)
                {
                    McLayer.BeginBulkOperation();
                    // Old values are all read before any item is applied, so each record holds the
                    // value from before this batch. NewVal is the requested value, which is null
                    // for UnsetValue and NoValue for a reset through SetValue.
                    postReplacementAction = argItems.Select(x => new OldAndNewValues(x.Key, GetValueUntyped(x.Key), x.Value)).ToArray();
                    foreach (var item in argItems)
                    {
                        argItemAction(item);
                    }
                    McLayer.EndBulkOperation();
                }
                // Events are raised outside the getter lock, so handlers can read values back, but
                // still inside the setter lock. One event pair fires per requested key, even when
                // the new value equals the old one.
                foreach( var x in postReplacementAction )
                {
                    PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(x.Key));
                    PropertyChangedOldNewVal?.Invoke(this, x.Key, x.OldVal, x.NewVal);
                }
            }
        }

        /// <summary>
        /// Routes one write. A key with a cross-platform adapter is reset for NoValue and set
        /// otherwise. Any other key is removed from, or stored in, the managed dictionary. NoValue
        /// is detected by reference comparison against the sentinel.
        /// </summary>
        private void SetValueInternal( KeyValuePair<string,object> item )
        {
            if( CrossPlatformProperties.TryGetValue(item.Key, out var mcProperty) )
            {
                if( item.Value == (object)PropertySet.NoValue )
                {
                    mcProperty.ResetProperty(McLayer, m_propertySet);
                }
                else
                {
                    mcProperty.SetValue(McLayer, m_propertySet, item.Value);
                }
            }
            else
            {
                if( item.Value == (object)PropertySet.NoValue )
                {
                    m_propertySet.Remove(item.Key);
                    return;
                }

                // Indexer assignment adds or overwrites, so setting the same key twice keeps the
                // last value.
                m_propertySet[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Used by UnsetValue. The item's value is ignored; only the key matters.
        /// </summary>
        private void ClearValueInternal( KeyValuePair<string, object> item )
        {
            if( CrossPlatformProperties.TryGetValue(item.Key, out var mcProperty) )
            {
                mcProperty.ResetProperty(McLayer, m_propertySet);
            }
            else
            {
                m_propertySet.Remove(item.Key);
            }
        }

        #endregion

        #region Unset Value

        /// <summary>
        /// The null value is never read by ClearValueInternal; it only appears as NewVal in the
        /// change notification.
        /// </summary>
        public virtual void UnsetValue(string argKey)
        {
            ModifyValues( new[] { new KeyValuePair<string, object>(argKey, null) },
                          ClearValueInternal );
        }

        /// <summary>
        /// Captures every currently set key with its old value, then clears both the native layer
        /// and the managed dictionary. Afterwards it raises one event pair per captured key, with a
        /// null new value. GetSetKeys takes the getter lock itself, and because C# locks are
        /// reentrant on the same thread, nesting it with the lock below does not deadlock.
        /// </summary>
        public virtual void Clear()
        {
            lock( m_setterLock )
            {
                var keys = GetSetKeys();
                OldAndNewValues[] oldNewVals;
                lock( m_getterLock )
                {
                    oldNewVals = keys.Select( k => new OldAndNewValues(k, GetValueUntyped(k), null) ).ToArray();
                    McLayer.Clear();
                    m_propertySet.Clear();
                }
                foreach( var x in oldNewVals )
                {
                    PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(x.Key));
                    PropertyChangedOldNewVal?.Invoke(this, x.Key, x.OldVal, x.NewVal);
                }
            }
        }
        /// <summary>
        /// Snapshot of one key's change, carried from inside the getter lock to the event raising
        /// that happens outside it.
        /// </summary>
        private class OldAndNewValues
        {
            public readonly string Key;
            public readonly object OldVal;
            public readonly object NewVal;

            public OldAndNewValues(string argKey, object argOldVal, object argNewVal)
            {
                Key = argKey;
                OldVal = argOldVal;
                NewVal = argNewVal;
            }
        }

        #endregion

        #region Is Empty

        /// <summary>
        /// Builds the full merged key list through GetSetKeys, so its cost grows with the number of
        /// set keys.
        /// </summary>
        public bool IsEmpty => !GetSetKeys().Any();

        #endregion

        #region Contains

        /// <summary>
        /// A cross-platform key counts as set only when its adapter says so; by default this means
        /// all of its native enum keys are set. Any other key is checked in the managed dictionary.
        /// </summary>
        public virtual bool Contains(string argKey)
        {
            if( CrossPlatformProperties.TryGetValue(argKey, out var mcProperty) )
            {
                return mcProperty.IsPropertySet(McLayer, m_propertySet);
            }

            return m_propertySet.ContainsKey(argKey);
        }

        #endregion

        #region Get Set Key

        /// <summary>
        /// Merges two sources into a de-duplicated list. Each native key set on the layer is mapped
        /// back to every string key that uses it, and then every managed-dictionary key is added.
        /// For example, if two string keys share one native key, both are listed. The order follows
        /// the HashSet and is not guaranteed.
        /// </summary>
        [NotNull] public virtual ReadOnlyCollection<string> GetSetKeys()
        {
            lock( m_getterLock )
            {
                var hashSet = new HashSet<string>();
                foreach( int enumName in McLayer.GetSetKeys() )
                {
                    if( McPlatformEnumToCoPropertyString.TryGetValue(enumName, out var mlStringProperties) )
                    {
                        foreach( string mlStringProperty in mlStringProperties )
                        {
                            hashSet.Add(mlStringProperty);
                        }
                    }
                    else
                    {
                        // A native key with no string mapping is logged as a failure, except the
                        // value 229, which is skipped without logging.
                        if( enumName != 229 )
                        {
                            Log.LogLineAndDebugFail(Log.TraceLevel.Fail, Log.TraceTag.Engine,
                                                    $"The MC key {enumName}has no correspondance in the enum of {GetType()}");
                        }
                    }
                }
                foreach( string key in m_propertySet.Keys )
                {
                    hashSet.Add(key);
                }
                // Copied into a new list, so the returned collection holds no reference to the
                // working set.
                return new ReadOnlyCollection<string>(new List<string>(hashSet));
            }
        }

        #endregion

        #region Get Values
        
        /// <summary>
        /// With null or no keys, all currently set keys are copied; otherwise exactly the requested
        /// keys are copied. A key that cannot be read is stored as NoValue, so the result always
        /// contains every requested key. The returned PropertySet is a new object, and later
        /// changes to this layer do not alter it.
        /// </summary>
        public virtual IReadOnlyPropertySet GetValues(params string[] argKeys)
        {
            IEnumerable<string> keys = ( argKeys == null || argKeys.Length == 0 )
                           ? GetSetKeys()
                           : argKeys;
            var retVal = new PropertySet();
            lock( m_getterLock )
            {
                foreach( string key in keys )
                {
                    if( TryGetValue(key, out object item) )
                    {
                        retVal.SetValue(key, item);
                    }
                    else
                    {
                        retVal.SetValue(key, PropertySet.NoValue);
                    }
                }
            }
            return retVal;
        }


        public virtual TValue GetValue<TValue>(string argKey)
        {
            // Returns default(TValue) both when the key is missing and when the stored value
            // cannot be cast to TValue.
            return this.GetValue(argKey, default(TValue));
        }

        public TValue GetValue<TValue>(string argKey, TValue argDefault)
        {
            return TryGetValue(argKey, out TValue val)
                       ? val
                       : argDefault;
        }

        public object GetValueUntyped(string argKey)
        {
            return this.GetValueUntyped(argKey, null);
        }

        public object GetValueUntyped(string argKey, object argDefault)
        {
            return this.TryGetValue<object>(argKey, out object val)
                       ? val
                       : argDefault;
        }

        /// <summary>
        /// Reads under the getter lock, then casts outside it. A failed cast is logged and reported
        /// as failure with default output, so callers see it like a missing key. For example, a key
        /// holding a boxed float read as int fails the unboxing cast, and the method returns false.
        /// </summary>
        public virtual bool TryGetValue<TValue>(string argKey, out TValue argValue)
        {
            object obj = null;
            bool success;
            lock (m_getterLock)
            {
                if( CrossPlatformProperties.TryGetValue(argKey, out var cpProp) )
                {
                    success = cpProp.TryGetValue(McLayer, m_propertySet, out obj);
                }
                else
                {
                    success = m_propertySet.TryGetValue(argKey, out obj);
                }
            }
            if( success )
            {
                try
                {
                    argValue = (TValue)obj;
                }
                catch( Exception ex )
                {
                    Log.LogLineAndDebugFail($"Can't get (or typecast) value from dictionary: {ex.Message}");
                    argValue = default;
                    success = false;
                }
            }
            else
            {
                argValue = default;
            }

            return success;
        }

        #endregion


        #region Event PropertyChanged
        /// <summary>
        /// Raised once per key after each write batch or Clear, outside the getter lock.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised right after PropertyChanged for the same key, carrying the old value captured
        /// before the batch and the requested new value.
        /// </summary>
        public event PropertyChangedEventHandlerWithOldValue PropertyChangedOldNewVal;
        #endregion

        #endregion

        #region Cross Platform Property Building
        /// <summary>
        /// Lock for accessing properties that are stored in the cross-platform layer
        /// </summary>
        [NotNull] private readonly object m_getterLock = new object();

        /// <summary>
        /// Holds every key that has no cross-platform adapter. Adapters also receive this
        /// dictionary as argNotCrossPlatformLayer on every call.
        /// </summary>
        [NotNull] private readonly Dictionary<string, object> m_propertySet = new Dictionary<string, object>();

        /// <summary>
        /// Maps string keys to adapters. This class never looks up a key found here in the managed
        /// dictionary.
        /// </summary>
        [NotNull] protected abstract Dictionary<string, McProperty> CrossPlatformProperties { get; }
        /// <summary>
        /// Reverse map from native enum key to string keys, used only by GetSetKeys to turn set
        /// native keys back into names.
        /// </summary>
        [NotNull] protected abstract Dictionary<int, List<string>> McPlatformEnumToCoPropertyString { get;}

        /// <summary>
        /// Inverts a string-to-adapter table: each native enum key of each adapter gets the list of
        /// all string keys that name it. For example, if "A" uses keys 1 and 2 and "B" uses key 2,
        /// the result is 1 → [A] and 2 → [A, B], with list order following the input dictionary's
        /// enumeration.
        /// </summary>
        protected static Dictionary<int, List<string>> BuildPlatformEnumToCoPropertyStringDict([NotNull] Dictionary<string, McProperty> argInputDict)
        {
            var dict = new Dictionary<int, List<string>>();
            foreach( var kvp in argInputDict )
            {
                foreach( int mpName in kvp.Value.PropertyEnumNames )
                {
                    if( !dict.TryGetValue(mpName, out var stringList) )
                    {
                        stringList = new List<string>();
                    }
                    stringList.Add(kvp.Key);
                    // Storing the list back is needed for a newly created list; for an existing
                    // one it reassigns the same reference.
                    dict[mpName] = stringList;
                }
            }
            return dict;
        }
        #endregion
    }
}
