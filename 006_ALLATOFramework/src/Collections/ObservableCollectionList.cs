/*
 * Adds List-style search, bulk add and bulk remove to an ObservableCollection by working on its
 * inner List<T> directly and then raising one Reset change instead of one event per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ALLATO.Framework.Collections {
    public class ObservableCollectionList<T> : ObservableCollection<T>
    {
        private List<T> innerList
        {
            // The implicit parameterless constructor leaves Items as the List<T> that
            // Collection<T> creates, so this cast holds.
            get { return (List<T>)Items; }
        }
        public T Find(Predicate<T> match)
        {
            // Find and FindAll only read; a miss from Find gives default(T).
            return innerList.Find(match);
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return innerList.FindAll(match);
        }

        public int RemoveAll(Predicate<T> match)
        {
            // Removes without per-item events, then raises Count and Item[] changes and one Reset event.
            int ret = innerList.RemoveAll(match);
            // When nothing matched, no events are raised.
            if (ret > 0)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            return ret;
        }

        public void AddRange(IEnumerable<T> collection)
        {
            // A null collection throws inside AddRange before the check. Count and Item[] changes and
            // one Reset event are raised.
            innerList.AddRange(collection);
            // An empty collection still raises all three notifications.
            if (collection != null)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public T[] ToArray()
        {
            // A copy, unaffected by later changes.
            return innerList.ToArray();
        }
    }
}
