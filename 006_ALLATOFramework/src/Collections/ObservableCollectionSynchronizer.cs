/*
 * Keeps a read-only list of converted items in step with a source list that reports its changes,
 * and re-raises each change against the converted list. The constructor subscribes through
 * CollectionChangedEventManager, a weak event manager, then fills the list once; after that
 * OnSourceCollectionChanged applies each Add, Remove, Replace, Move or Reset to the destination
 * list at the same indices and raises CollectionChanged with the destination items. The instance
 * is bound to the thread that created it: the indexer, Count, enumeration and each sync step check
 * that thread's dispatcher and throw on any other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace ALLATO.Framework.Collections {

    /// <summary>
    /// This class takes an (observable)collection and syncs another collection from that,
    /// using a converter. Example: you want o sync a List with an observablecollection, that
    /// calls dispose on the element is its removed from the observable collection. 
    /// </summary>
    /// <typeparam name="TSourceListType">The observed source collection.</typeparam>
    /// <typeparam name="TSourceItemType">The item type of the source collection.</typeparam>
    /// <typeparam name="TDestItemType">The item type of the synchronized collection.</typeparam>
    public class ObservableCollectionSynchronizer<TSourceListType, TSourceItemType, TDestItemType> : IReadOnlyObservableCollection<TDestItemType>
        where TSourceListType : INotifyCollectionChanged, IReadOnlyList<TSourceItemType>
    {
        private readonly TSourceListType m_sourceList;
        private readonly List<TDestItemType> m_destList = new();
        private readonly System.Func<TSourceItemType, TDestItemType> m_convertFromSourceToDest;
        private readonly Dispatcher m_dispatcher;

        public ObservableCollectionSynchronizer(TSourceListType argSourceList, System.Func<TSourceItemType, TDestItemType> argConvertFromSourceToDest)
        {
            // CurrentDispatcher gives the dispatcher of the calling thread, creating one if that
            // thread has none, so the creating thread decides where the object may be used.
            m_dispatcher = Dispatcher.CurrentDispatcher;
            m_sourceList = argSourceList;
            m_convertFromSourceToDest = argConvertFromSourceToDest;

            CollectionChangedEventManager.AddHandler(m_sourceList, OnSourceCollectionChanged);

            // The converter runs once per source item here; later changes convert only the items
            // they bring.
            SyncAllItems();
        }

        private void SyncAllItems()
        {
            CheckAccess();

            m_destList.Clear();
            foreach (var sourceItem in m_sourceList)
            {
                m_destList.Add(m_convertFromSourceToDest(sourceItem));
            }
        }

        private void OnSourceCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CheckAccess();

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    var addItems = e.NewItems.Cast<TSourceItemType>().Select(m_convertFromSourceToDest).ToArray();
                    // Converted items go in at the source's start index; an index of -1 would be
                    // outside the range InsertRange accepts.
                    m_destList.InsertRange(e.NewStartingIndex, addItems);

                    CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, addItems, e.NewStartingIndex));
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    int removeCount = e.OldItems.Count;
                    // The removed destination items are returned and sent in the event, so
                    // subscribers get the converted objects; the converter is not called for
                    // removals.
                    var removedItems = RemoveRange(e.OldStartingIndex, removeCount);

                    CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, removedItems, e.OldStartingIndex));

                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    int replaceCount = e.OldItems.Count;
                    // The old destination items are copied before being overwritten so the Replace
                    // event can carry both sets; replacing one item at index 2 sends the old
                    // dest[2] and its converted replacement.
                    var oldItems = GetRange(e.OldStartingIndex, replaceCount);
                    var replaceItems = e.NewItems.Cast<TSourceItemType>().Select(m_convertFromSourceToDest).ToArray();

                    for (int i = 0; i < replaceItems.Length; i++)
                    {
                        m_destList[i + e.NewStartingIndex] = replaceItems[i];
                    }

                    CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, replaceItems, oldItems, e.NewStartingIndex));
                    break;
                case NotifyCollectionChangedAction.Move:
                    {
                        int moveCount = e.OldItems.Count;

                        var movedItems = RemoveRange(e.OldStartingIndex, moveCount);
                        // The new index applies after removal: for [a, b, c], moving index 0 to 2
                        // removes a to give [b, c], then inserts at 2 for [b, c, a].
                        m_destList.InsertRange(e.NewStartingIndex, movedItems);

                        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, movedItems, e.NewStartingIndex, e.OldStartingIndex));

                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // A reset rebuilds from scratch, calling the converter again for every source
                    // item and dropping the previous destination items.
                    SyncAllItems();
                    CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                    break;
            }
        }


        private TDestItemType[] GetRange(int argIndex, int argCount)
        {
            return m_destList.Skip(argIndex).Take(argCount).ToArray();
        }

        private TDestItemType[] RemoveRange(int argIndex, int argCount)
        {
            // The items are copied before the range is removed so the returned array keeps them.
            var removedItems = m_destList.Skip(argIndex).Take(argCount).ToArray();
            m_destList.RemoveRange(argIndex, argCount);

            return removedItems;
        }

        public TDestItemType this[int index]
        {
            get
            {
                CheckAccess();

                return m_destList[index];
            }
        }

        public int Count
        {
            get
            {
                CheckAccess();

                return m_destList.Count;
            }
        }

        public IEnumerator<TDestItemType> GetEnumerator()
        {
            CheckAccess();

            return m_destList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            CheckAccess();

            return m_destList.GetEnumerator();
        }

        private void CheckAccess()
        {
            // Dispatcher.CheckAccess is true only on the dispatcher's own thread.
            if ( !m_dispatcher.CheckAccess() )
                throw new Exception("ObservableCollectionSynchronizer cant be used from a different thread than it was created on (the code is not thread safe)");
        }

        public event NotifyCollectionChangedEventHandler? CollectionChanged;
    }
}
