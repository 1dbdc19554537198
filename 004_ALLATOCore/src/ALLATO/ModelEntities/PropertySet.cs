using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ALLATO.Core;

namespace ALLATO.ModelEntities
{
    /// <summary>
    /// A set of named values. Setting a value that differs from the current one, unsetting a key
    /// and clearing raise PropertyChanged and PropertyChangedOldNewVal for each key changed, after
    /// the change, outside the lock.
    /// </summary>
    [System.Serializable]
    public class PropertySet : IPropertySetWithOldNewChangeNotification
    {
        /// <summary>
        /// Stands for "not set" where a value must be given, as in <see cref="GetValues"/> for
        /// requested keys that are unset; <see cref="SetValues"/> unsets the keys holding it.
        /// </summary>
        public static readonly object NoValue = new object();

        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: System.NonSerialized]
        public event PropertyChangedEventHandlerWithOldValue PropertyChangedOldNewVal;

        /// <summary>
        /// The values of argDefaults, with those of argValues set over them.
        /// </summary>
        public static PropertySet CombineValues(IReadOnlyPropertySet argDefaults, IReadOnlyPropertySet argValues)
        {
            var combined = new PropertySet();
            if (argDefaults != null)
            {
                combined.SetValues(argDefaults);
            }

            if (argValues != null)
            {
                combined.SetValues(argValues);
            }

            return combined;
        }

        public bool IsEmpty
        {
            get
            {
                lock (m_values)
                {
                    return m_values.Count == 0;
                }
            }
        }

        public bool Contains(string argKey)
        {
            lock (m_values)
            {
                return m_values.ContainsKey(argKey);
            }
        }

        public ReadOnlyCollection<string> GetSetKeys()
        {
            lock (m_values)
            {
                return m_values.Keys.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// A copy of the values of argKeys (all set keys when none are given); an unset key that
        /// is asked for holds <see cref="NoValue"/>.
        /// </summary>
        public IReadOnlyPropertySet GetValues(params string[] argKeys)
        {
            var copy = new PropertySet();
            lock (m_values)
            {
                IEnumerable<string> keys = argKeys == null || argKeys.Length == 0 ? m_values.Keys.ToList() : argKeys;
                foreach (string key in keys)
                {
                    copy.m_values[key] = m_values.TryGetValue(key, out object value) ? value : NoValue;
                }
            }

            return copy;
        }

        public TValue GetValue<TValue>(string argKey)
        {
            return GetValue(argKey, default(TValue));
        }

        public TValue GetValue<TValue>(string argKey, TValue argDefault)
        {
            return TryGetValue(argKey, out TValue value) ? value : argDefault;
        }

        public object GetValueUntyped(string argKey)
        {
            return GetValueUntyped(argKey, null);
        }

        public object GetValueUntyped(string argKey, object argDefault)
        {
            return TryGetValue(argKey, out object value) ? value : argDefault;
        }

        /// <summary>
        /// False for an unset key and for a value of another type.
        /// </summary>
        public bool TryGetValue<TValue>(string argKey, out TValue argValue)
        {
            object value = null;
            bool found;
            lock (m_values)
            {
                found = argKey != null && m_values.TryGetValue(argKey, out value);
            }

            if (found && (value is TValue || (value == null && default(TValue) == null)))
            {
                argValue = value == null ? default : (TValue)value;
                return true;
            }

            argValue = default;
            return false;
        }

        public virtual void SetValue<TValue>(string argKey, TValue argValue)
        {
            object oldValue;
            lock (m_values)
            {
                bool existed = m_values.TryGetValue(argKey, out oldValue);
                if (existed && Equals(oldValue, argValue))
                {
                    return;
                }

                m_values[argKey] = argValue;
            }

            OnChanged(argKey, oldValue, argValue);
        }

        /// <summary>
        /// Sets every value of argValues; a key holding <see cref="NoValue"/> is unset.
        /// </summary>
        public virtual void SetValues(IReadOnlyPropertySet argValues)
        {
            foreach (string key in argValues.GetSetKeys())
            {
                object value = argValues.GetValueUntyped(key);
                if (value == NoValue)
                {
                    UnsetValue(key);
                }
                else
                {
                    SetValue(key, value);
                }
            }
        }

        public virtual void UnsetValue(string argKey)
        {
            object oldValue;
            lock (m_values)
            {
                if (!m_values.TryGetValue(argKey, out oldValue))
                {
                    return;
                }

                m_values.Remove(argKey);
            }

            OnChanged(argKey, oldValue, null);
        }

        public virtual void Clear()
        {
            KeyValuePair<string, object>[] removed;
            lock (m_values)
            {
                removed = m_values.ToArray();
                m_values.Clear();
            }

            foreach (KeyValuePair<string, object> entry in removed)
            {
                OnChanged(entry.Key, entry.Value, null);
            }
        }

        protected void OnChanged(string argKey, object argOldValue, object argNewValue)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argKey));
            PropertyChangedOldNewVal?.Invoke(this, argKey, argOldValue, argNewValue);
        }
    }
}
