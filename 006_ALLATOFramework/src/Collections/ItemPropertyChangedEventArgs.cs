/*
 * Event data holding an item and the name of its changed property in public fields;
 * CollectionItemPropertyChangedMonitor raises it.
 */
using System;

namespace ALLATO.Framework.Collections
{
    public class ItemPropertyChangedEventArgs<T> : EventArgs
    {
        #region fields
        public T Item;
        public string PropertyName;
        #endregion

        #region Constructor
        public ItemPropertyChangedEventArgs(T argItem, string argPropertyName)
        {
            Item = argItem;
            PropertyName = argPropertyName;
        }
        #endregion
    }
}
