using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
namespace ALLATO.Common
{
    /// <summary>
    /// Adds List-style bulk operations that work on the backing list directly. This skips the
    /// per-item Insert and Remove overrides.
    /// </summary>
    public class ObservableCollectionList<T> : ObservableCollection<T>
    {
        List<T> innerList
        {
            // The cast holds because the parameterless constructor backs the collection with a
            // List<T>.
            get { return (List<T>)this.Items; }
        }

        public T Find(Predicate<T> match)
        {
            return innerList.Find(match);
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return innerList.FindAll(match);
        }

        public int RemoveAll(Predicate<T> match)
        {
            int removed = innerList.RemoveAll(match);
            if (removed > 0)
            {
                // Raised after the items are already gone, as Count and Item[] changes and one
                // Reset event.
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Reset ));
            }
            return removed;
        }

        public void AddRange(IEnumerable<T> collection)
        {
            // AddRange throws on null before the null check below is reached. Count and Item[]
            // changes and one Reset event are raised for the whole batch.
            innerList.AddRange(collection);
            if (collection != null)
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Reset ));
            }
        }

        public T[] ToArray()
        {
            return innerList.ToArray();
        }

    }
}
