/*
 * Checks collection types of the framework: a dictionary searchable by key and by value, two
 * bounded most-recently-used lists, a thread-safe observable collection that stays sorted when
 * given a SortOrder, and a list whose bulk changes raise a property change for Count.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ALLATO.Framework.Collections;
using Xunit;

namespace ALLATO.Tests.Framework
{
    public class CollectionsTests
    {
        private sealed class Item
        {
            public Item(int argValue) => Value = argValue;
            public int Value { get; }
        }

        [Fact]
        public void ABidirectionalDictionaryFindsAndRemovesBothWays()
        {
            var dictionary = new BidirectionalDictionary<int, string> { { 1, "one" }, { 2, "two" } };

            Assert.Equal("two", dictionary[2]);
            // The same indexer also takes a value and returns its key, here "one" to 1.
            Assert.Equal(1, dictionary["one"]);
            Assert.True(dictionary.RemoveByKey(1));
            // Removing by key also removes the value side.
            Assert.False(dictionary.TryGetByValue("one", out _));
        }

        [Fact]
        public void AnMruListKeepsTheLastUsedOnTopWithinItsSize()
        {
            var mru = new MRUList(2);
            mru.Use("a");
            mru.Use("b");
            mru.Use("a");
            mru.Use("c");

            // Traced with a size of 2: a gives [a], b gives [b, a], a again moves to the top as
            // [a, b], and c pushes b out, leaving [c, a].
            Assert.Equal(new[] { "c", "a" }, mru.AsEnumerable().ToArray());
        }

        [Fact]
        public void AMostRecentlyUsedCollectionOfNumbersMovesOnlyAMatchToTheFront()
        {
            var mru = new MostRecentlyUsedCollection<int>(2);
            mru.Add(1);
            mru.Add(2);

            // No match returns 0, the default for int, and leaves the order as added, newest
            // first.
            Assert.Equal(0, mru.TryGet(x => x == 5));
            Assert.Equal(new[] { 2, 1 }, mru.GetValues());
            Assert.Equal(1, mru.TryGet(x => x == 1));
            Assert.Equal(new[] { 1, 2 }, mru.GetValues());
        }

        [Fact]
        public void AThreadSafeObservableCollectionWithASortOrderInsertsSortedAndOnce()
        {
            var collection = new ThreadSafeObservableCollection<Item>
            {
                SortOrder = Comparer<Item>.Create((a, b) => a.Value.CompareTo(b.Value))
            };
            var two = new Item(2);
            var raised = 0;
            collection.CollectionChanged += (s, e) => raised++;

            collection.Add(two);
            collection.Add(new Item(1));
            // Adding the same instance again neither inserts it nor raises an event, so three adds
            // give two events.
            collection.Add(two);

            Assert.Equal(new[] { 1, 2 }, collection.Select(i => i.Value).ToArray());
            Assert.Equal(2, raised);
        }

        [Fact]
        public void AnItemSetIntoASortedCollectionLandsInOrderAndOnce()
        {
            var collection = new ThreadSafeObservableCollection<Item>
            {
                SortOrder = Comparer<Item>.Create((a, b) => a.Value.CompareTo(b.Value))
            };
            var five = new Item(5);
            collection.Add(new Item(1));
            collection.Add(new Item(3));
            collection.Add(five);

            // Setting index 0, which holds 1, to a 4 replaces it, and the 4 moves into place: [3,
            // 4, 5].
            collection[0] = new Item(4);
            // Index 0 now holds 3; setting it to the instance already in the list changes nothing,
            // so 3 stays.
            collection[0] = five;

            Assert.Equal(new[] { 3, 4, 5 }, collection.Select(i => i.Value).ToArray());
        }

        [Fact]
        public void ABulkAddOrRemoveTellsListenersTheCountChanged()
        {
            var collection = new ObservableCollectionList<int>();
            var changed = new List<string>();
            ((INotifyPropertyChanged)collection).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            collection.AddRange(new[] { 1, 2, 3 });
            Assert.Contains("Count", changed);

            changed.Clear();
            collection.RemoveAll(i => i > 1);
            Assert.Contains("Count", changed);
        }
    }
}
