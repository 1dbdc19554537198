using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Framework.Collections
{
    /// <summary>
    /// Defines a collection for items, which orders them by most recent usage and deletes the oldest items
    /// after MaxSize is reached by adding new items to the collection.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MostRecentlyUsedCollection<T>
    {
        public int MaxSize { get; private set; }

        private readonly List<T> m_list = new List<T>();

        public MostRecentlyUsedCollection(int argMaxSize)
        {
            MaxSize = argMaxSize;
        }

        public void Add(T argItem)
        {
            // The maximum is read once, so the trim below uses one value.
            int maxSize = MaxSize; //to prevent changes while in the function

            // Only the first equal occurrence is removed before moving the item to the front, so
            // entries stay unique.
            m_list.Remove(argItem);
            m_list.Insert(0, argItem);

            // A max size of 0 or less empties the list, new item included: RemoveRange(0, n) with
            // 0; a negative value throws.
            if (m_list.Count > maxSize)
                m_list.RemoveRange(maxSize, m_list.Count - maxSize);
        }
        
        /// <summary>
        /// Finds an item in this list and returns it. 
        /// </summary>
        /// <param name="argSelectionCallback"></param>
        /// <returns></returns>
        public T? TryGet( Func<T, bool> argSelectionCallback)
        {

            // Not found gives default(T), and nothing is moved or added.
            int index = m_list.FindIndex(x => argSelectionCallback(x));
            if (index < 0)
                return default;

            T item = m_list[index];
            m_list.RemoveAt(index);
            m_list.Insert(0, item);

            return item;
        }   

        public T[] GetValues()
        {
            return m_list.ToArray();
        }
    }
}
