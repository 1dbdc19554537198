/*
 * Watches one property on every item of an observable collection and reports its changes through
 * ItemPropertyChangedEvent. It also forwards the collection's own change notifications through
 * CollectionChanged. Setting CollectionToMonitor moves the collection subscription and
 * resynchronizes the item subscriptions, and every later collection change resynchronizes again
 * before it is forwarded. Subscriptions go through the WPF weak event managers, and
 * m_monitoredItems records which items currently have a handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    /// <summary>
    /// Listens to item property changes of a collection
    /// </summary>
    public class CollectionItemPropertyChangedMonitor<TCollection, TItem> :
        INotifyCollectionChanged
        where TCollection : System.Collections.Generic.IEnumerable<TItem>, System.Collections.Specialized.INotifyCollectionChanged where TItem : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// Passed to PropertyChangedEventManager with every item subscription, so handlers are
        /// registered for this property name.
        /// </summary>
        private readonly string m_itemPropertyNameToListenFor;

        [CanBeNull]
        private TCollection m_collectionToMonitor;

        public event EventHandler<ItemPropertyChangedEventArgs<TItem>> ItemPropertyChangedEvent;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        [NotNull]
        private readonly List<TItem> m_monitoredItems = new List<TItem>();

        public CollectionItemPropertyChangedMonitor(string argItemPropertyNameToListenFor)
        {
            m_itemPropertyNameToListenFor = argItemPropertyNameToListenFor;
        }
        #endregion

        #region Properties
        [CanBeNull]
        public TCollection CollectionToMonitor
        {
            get { return m_collectionToMonitor; }
            set
            {
                // Assigning the same collection again does nothing, which avoids a second
                // collection handler. Assigning null unsubscribes the old collection and, through
                // the sync, every item.
                if (Object.Equals(m_collectionToMonitor, value))
                {
                    return;
                }
                if (m_collectionToMonitor != null)
                {
                    System.Collections.Specialized.CollectionChangedEventManager.RemoveHandler(m_collectionToMonitor, OnCollectionItemsChanged);
                }

                m_collectionToMonitor = value;
                if (m_collectionToMonitor != null)
                {
                    System.Collections.Specialized.CollectionChangedEventManager.AddHandler(m_collectionToMonitor, OnCollectionItemsChanged);
                }
                SyncItemsToMonitoredCollection();
            }
        }
        #endregion

        #region Callbacks
        private void OnCollectionItemsChanged(object argSender, NotifyCollectionChangedEventArgs argE)
        {
            // Syncing first means CollectionChanged listeners run after handlers are already
            // attached to added items. The collection, as the original sender, is passed on
            // instead of this monitor.
            SyncItemsToMonitoredCollection();
            if (CollectionChanged != null)
            {
                CollectionChanged(argSender, argE);
            }
        }
        #endregion

        #region Internal methods
        private void SyncItemsToMonitoredCollection()
        {
            IEnumerable<TItem> monitoredCollection = (IEnumerable<TItem>)CollectionToMonitor ?? new TItem[0];
            // Except yields distinct items, so an item present twice gets one handler. It buffers
            // m_monitoredItems before yielding anything, so adding to that list inside the loop is
            // allowed.
            IEnumerable<TItem> itemsToMonitor = monitoredCollection.Except(m_monitoredItems);
            foreach (TItem itemToMonitor in itemsToMonitor)
            {
                System.ComponentModel.PropertyChangedEventManager.AddHandler(itemToMonitor, OnItemPropertyChanged, m_itemPropertyNameToListenFor);
                m_monitoredItems.Add(itemToMonitor);
            }

            // ToArray is needed here because Except enumerates m_monitoredItems lazily, and the
            // loop removes items from that same list.
            IEnumerable<TItem> itemsToRemove = m_monitoredItems.Except(monitoredCollection).ToArray();
            foreach (TItem itemToRemove in itemsToRemove)
            {
                System.ComponentModel.PropertyChangedEventManager.RemoveHandler(itemToRemove, OnItemPropertyChanged, m_itemPropertyNameToListenFor);
                m_monitoredItems.Remove(itemToRemove);

            }
        }

        private void OnItemPropertyChanged(object argSender, PropertyChangedEventArgs argE)
        {
            if (ItemPropertyChangedEvent != null)
            {
                // The sender is cast to TItem, and this monitor becomes the event's sender.
                ItemPropertyChangedEvent(this, new ItemPropertyChangedEventArgs<TItem>((TItem) argSender, argE.PropertyName));
            }
        }
        #endregion
    }
}
