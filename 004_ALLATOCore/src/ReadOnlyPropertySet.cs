/*
 * A read-only view over another IPropertySet: reads are forwarded to the wrapped set, and its
 * change notifications are raised again with this wrapper as sender. The mutating IPropertySet
 * members are implemented explicitly and throw NotSupportedException, so they can be reached only
 * through an IPropertySet reference and never change the wrapped set. Changes made directly to the
 * wrapped set show through immediately.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ALLATO.Core
{
    public class ReadOnlyPropertySet : IPropertySet, INotifyPropertyChanged, INotifyPropertyChanging
    {
        private IPropertySet properties;

        /// <summary>
        /// Subscribes to the wrapped set's events and never unsubscribes, so the wrapped set keeps
        /// this wrapper reachable for as long as the wrapped set lives.
        /// </summary>
        public ReadOnlyPropertySet(IPropertySet properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }

            this.properties = properties;
            this.properties.PropertyChanging += properties_PropertyChanging;
            this.properties.PropertyChanged += properties_PropertyChanged;
        }

        public event PropertyChangingEventHandler PropertyChanging;

        private void properties_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Copying the delegate to a local means that a handler removed on another thread
            // between the check and the call cannot cause a null invocation.
            var handler = PropertyChanging;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void properties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public TValue GetValue<TValue>(string key)
        {
            return this.properties.GetValue<TValue>(key);
        }

        public object GetValueUntyped(string key)
        {
            return this.properties.GetValueUntyped(key);
        }

        /// <summary>
        /// Gets a mutable set of values for a given set of keys.
        /// </summary>
        /// <param name="keys">Keys of the values to return.</param>
        /// <returns>The requested values.</returns>
        /// <remarks>
        /// Request the mutable set of values available on this set, given a set of keys.
        /// Modifying the resulting set of values has no effect on the set.
        /// </remarks>
        public PropertySet.Storage GetValues(params string[] keys)
        {
            return this.properties.GetValues(keys);
        }

        /// <summary>
        /// The explicit implementation hides the setter from the class's public members; calling it
        /// through the interface throws.
        /// </summary>
        void IPropertySet.SetValue<TValue>(string key, TValue value)
        {
            throw new NotSupportedException();
        }

        void IPropertySet.SetValue<TValue>(string key, TValue? value)
        {
            throw new NotSupportedException();
        }

        void IPropertySet.SetValues(PropertySet.Storage values)
        {
            throw new NotSupportedException();
        }

        public bool TryGetValue<TValue>(string key, out TValue value)
        {
            return this.properties.TryGetValue<TValue>(key, out value);
        }

        bool IPropertySet.UnsetValue(string key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reflects the wrapped set's current count, not a snapshot.
        /// </summary>
        public int Count
        {
            get
            {
                return this.properties.Count;
            }
        }

        void IPropertySet.Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(string key)
        {
            return this.properties.Contains(key);
        }

        /// <summary>
        /// The keys come from the wrapped set at the time of the call.
        /// </summary>
        public ReadOnlyCollection<string> GetSetKeys()
        {
            return this.properties.GetSetKeys();
        }
    }
}
