using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Framework.Collections
{
    /// <summary>
    /// This class is the base class for List and should not be used directly (it is abstract).
    /// We use this class for List because we want to control the calls of functions such as Resize(), Count, etc...
    /// This helps us a lot for debug purposes, since we need often to find problems with the collections.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ListBase<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Invariant: m_capacity == m_items.Length and 0 &lt;= m_used &lt;= m_capacity. Slots at
        /// m_used and above hold default values.
        /// </summary>
        protected T[] m_items;               // dynamic array of list items
        protected int m_capacity;           // current largest capacity (m_items.Length) is held in m_capacity
        protected int m_used;                   // number of items actually used in m_items (Count)
        /// <summary>
        /// One shared zero-length array for all empty lists, so an empty list allocates nothing.
        /// </summary>
        private static readonly T[] s_empty = new T[0];         // empty array

        /// <summary>
        /// Creates an empty list.
        /// </summary>
        protected ListBase()
        {
            m_items = s_empty;
        }

        /// <summary>
        /// Allocates memory for argCapacity elements in advance.
        /// </summary>
        /// <param name="argCapacity">The capacity of elements this list will initially hold.</param>
        protected ListBase(int argCapacity)
        {
            //allocate memory for argCapacity elements in advance
            m_items = new T[argCapacity];
            m_capacity = argCapacity;
        }

        /// <summary>
        /// Returns how many elements are actually used in this list.
        /// </summary>
        public int Count
        {
            get { return m_used; }
        }

        /// <summary>
        /// Indexer to get elements in this list using the indexer []
        /// </summary>
        /// <param name="argIdx">An index to the element in question.</param>
        /// <returns>The element at uiIdx</returns>
        public T this[int argIdx]
        {
            // Reads the backing array directly, so indexes from Count up to capacity-1 return
            // default values instead of throwing.
            get { return m_items[argIdx]; }
        }

        /// <summary>
        /// Add an item to this list at the end.
        /// </summary>
        /// <param name="argItem">The item to add.</param>
        /// <returns>An index to the item.</returns>
        public virtual int Add(T argItem)
        {
            if (m_used == m_capacity)
            {
                // Growth from capacity 0 goes 0 -> 2 -> 4 -> 8, because 0 is treated as 1 before
                // doubling.
                var newCapacity = Math.Max(m_capacity, 1); //Resize of 0 doesnt sound right.
                Resize(newCapacity * 2); //each time resize and double the capacity.

                System.Diagnostics.Debug.Assert(m_items.Length == m_capacity, "The size of the underlying array m_items and the capacity of the list are not the same.");
            }

            m_items[m_used++] = argItem;
            return m_used - 1;
        }

        public virtual void Insert(T argItem, int argIndex)
        {
            // argIndex == m_used is allowed and appends at the end.
            if ( argIndex < 0 || argIndex > m_used )
                throw new ArgumentOutOfRangeException();

            if ( m_used == m_capacity ) 
            {
                var newCapacity = Math.Max(m_capacity, 1); //Resize of 0 doesnt sound right.
                Resize(newCapacity*2); //each time resize and double the capacity.

                System.Diagnostics.Debug.Assert(m_items.Length == m_capacity, "The size of the underlying array m_items and the capacity of the list are not the same.");
            }

            if (argIndex < m_used)
            {
                //So when argIndex == 0, and uiUsed == 3 -> [Item][Item][Item]
                //We have capacity now for 4, and we need a free space where the Item is moved to.
                //wee need to:            [Item][Item][Item][Item] and insert at index 0
                //So the inserted item IS AT the index
                //Now [Item][Item][Item][Item*] -> copy to [  ][Item][Item][Item]
                //So here the item index 0 (Item) is moved one forward to 1 (new target index can be calculated by adding 1 to argindex 0 + 1)
                //and the old index will be covered with the inserted index, so we dont need to move anything.

                Array.Copy(m_items, argIndex, m_items, argIndex + 1, m_used - argIndex);
            }

            // The capacity check runs before the shift, so there is always a free slot at m_used
            // for Array.Copy to move into.
            m_items[argIndex] = argItem;
            m_used++;
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void Clear()
        {
            // Only the used slots are cleared, which releases references. Capacity is kept.
            Array.Clear(m_items, 0, m_used);
            m_used = 0;
        }

        /// <summary>
        /// Allocates or reallocs the list, to ensure argCapacity elements.
        /// </summary>
        /// <param name="argCapacity">The capacity to ensure.</param>
        public void EnsureCapacity(int argCapacity)
        {
            if ( m_capacity < argCapacity )
            {
                Resize(argCapacity);
            }
        }

        /// <summary>
        /// Checks for the existence of argItem in this list.
        /// </summary>
        /// <param name="argItem">The item to search for.</param>
        /// <returns>Whether argItem exists in this list.</returns>
        public bool Contains(T argItem)
        {
            // Searches backwards using the default equality comparer, so null items are compared safely.
            for ( var i = m_used - 1 ; i >= 0 ; --i )
                if ( EqualityComparer<T>.Default.Equals(m_items[i], argItem))
                    return true;
            return false;
        }

        /// <summary>
        /// Resizes this list.
        /// </summary>
        /// <param name="argNewCapacity">The new capacity this list should have.</param>
        private void Resize(int argNewCapacity)
        {
            m_capacity = argNewCapacity;
            var newArray = new T[m_capacity];
            // Copies the whole old array, not just m_used items. Shrinking below m_items.Length
            // would throw, and callers only grow.
            Array.Copy(m_items, 0, newArray, 0, m_items.Length);
            m_items = newArray;
        }

        //IEnumerable functions for PLinq

        #region IEnumerable functions

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            for ( int i = 0 ; i < m_used ; ++i )
            {
                yield return m_items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            for ( int i = 0 ; i < m_used ; ++i )
            {
                yield return m_items[i];
            }
        }

        #endregion
    }
}
