/*
 * Holds a many-to-many relation between TFirst and TSecond items as two dictionaries of lists.
 * Each pair is recorded in the list under its first item and in the list under its second item.
 * Add writes both sides, the getters read one side, and Remove and Clear keep both sides in step.
 * Enumeration and Count cover only the first-to-second side. The static Concatenate builds a new
 * lookup from two such enumerations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{

    public class BidirectionalLookup<TFirst, TSecond> : IEnumerable<KeyValuePair<TFirst, List<TSecond>>>
    {
        /// <summary>
        /// Returned for missing lookups by GetByFirst and GetBySecond. There is one list per closed
        /// generic type, shared by every instance.
        /// </summary>
        private static readonly List<TFirst> s_emptyFirstList = new List<TFirst>();
        private static readonly List<TSecond> s_emptySecondList = new List<TSecond>();

        private readonly IDictionary<TFirst, List<TSecond>> m_key2Value = new Dictionary<TFirst, List<TSecond>>();
        private readonly IDictionary<TSecond, List<TFirst>> m_value2Key = new Dictionary<TSecond, List<TFirst>>();

        /// <summary>
        /// A null on either side throws before anything changes. Each call appends, so adding the
        /// same pair twice stores it twice in both lists.
        /// </summary>
        public void Add(TFirst argFirst, TSecond argSecond)
        {
            if (argFirst == null)
            {
                throw new ArgumentNullException("argFirst");
            }
            if (argSecond == null)
            {
                throw new ArgumentNullException("argSecond");
            }

            List<TSecond> tSecondList;
            if (m_key2Value.TryGetValue(argFirst, out tSecondList) == false)
            {
                tSecondList = new List<TSecond>();
                m_key2Value[argFirst] = tSecondList;
            }

            List<TFirst> tFirstList;
            if (m_value2Key.TryGetValue(argSecond, out tFirstList) == false)
            {
                tFirstList = new List<TFirst>();
                m_value2Key[argSecond] = tFirstList;
            }

            tSecondList.Add(argSecond);
            tFirstList.Add(argFirst);
        }

        public void Add(TFirst argFirst, params TSecond[] argSecond)
        {
            if (argSecond == null)
            {
                throw new ArgumentNullException("argSecond");
            }

            foreach (TSecond tSecond in argSecond)
            {
                Add(argFirst, tSecond);
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changing it alters this side only and
        /// leaves the reverse map as it was.
        /// </summary>
        public List<TSecond> GetByFirst([NotNull] TFirst argFirst)
        {
            if (m_key2Value.ContainsKey(argFirst) == false)
            {
                return s_emptySecondList;
            }
            return m_key2Value[argFirst];
        }

        public List<TFirst> GetBySecond([NotNull] TSecond argSecond)
        {
            if (m_value2Key.ContainsKey(argSecond) == false)
            {
                return s_emptyFirstList;
            }
            return m_value2Key[argSecond];
        }

        /// <summary>
        /// Both arguments must already be present, or the indexers throw. It drops every pair that
        /// involves argFirst or argSecond, not only the one pair, and deletes lists left empty.
        /// Example: with (a,x), (a,y) and (b,x), Remove(a,x) first drops a's list [x,y]. That takes
        /// a out of x's list and y's list, and y's list becomes empty and is deleted. It then drops
        /// x's list [b], which empties and deletes b's list, so the lookup ends up empty.
        /// </summary>
        public void Remove(TFirst argFirst, TSecond argSecond)
        {
            List<TSecond> tSecondList = m_key2Value[argFirst];
            List<TFirst> tFirstList = m_value2Key[argSecond];

            m_key2Value.Remove(argFirst);
            foreach (TSecond second in tSecondList)
            {
                m_value2Key[second].Remove(argFirst);
                if (m_value2Key[second].Count == 0)
                {
                    m_value2Key.Remove(second);
                }
            }

            m_value2Key.Remove(argSecond);
            foreach (TFirst first in tFirstList)
            {
                m_key2Value[first].Remove(argSecond);
                if (m_key2Value[first].Count == 0)
                {
                    m_key2Value.Remove(first);
                }
            }
        }

        #region Collection Members
        /// <summary>
        /// Counts distinct first items, not pairs.
        /// </summary>
        public int Count
        {
            get { return m_key2Value.Count; }
        }

        public void Clear()
        {
            m_key2Value.Clear();
            m_value2Key.Clear();
        }
        #endregion

        #region IEnumerator Members

        IEnumerator<KeyValuePair<TFirst, List<TSecond>>> IEnumerable<KeyValuePair<TFirst, List<TSecond>>>.GetEnumerator()
        {
            return m_key2Value.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return m_key2Value.GetEnumerator();
        }
        #endregion

    }

    public static class BidirectionalLookup
    {
        /// <summary>
        /// Copies each list with ToArray before adding, so the result shares no lists with its
        /// sources. A pair found in both inputs is stored twice, and a null element throws from
        /// Add.
        /// </summary>
        public static BidirectionalLookup<TFirst, TSecond> Concatenate<TFirst, TSecond>(
            this IEnumerable<KeyValuePair<TFirst, List<TSecond>>> argFirst, IEnumerable<KeyValuePair<TFirst, List<TSecond>>> argSecond)
        {
            BidirectionalLookup<TFirst, TSecond> resultLookup = new BidirectionalLookup<TFirst, TSecond>();
            foreach (KeyValuePair<TFirst, List<TSecond>> keyValuePair in argFirst)
            {
                resultLookup.Add(keyValuePair.Key, keyValuePair.Value.ToArray());
            }

            foreach (KeyValuePair<TFirst, List<TSecond>> keyValuePair in argSecond)
            {
                resultLookup.Add(keyValuePair.Key, keyValuePair.Value.ToArray());
            }

            return resultLookup;
        }
    }
}
