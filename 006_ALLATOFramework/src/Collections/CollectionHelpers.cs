/*
 * Compares two non-generic collections element by element in enumeration order. Two nulls count as
 * equal, and any difference in count makes them unequal.
 */
using System.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Collections
{
    public class CollectionHelpers
    {
        public static bool Equals([CanBeNull] ICollection argFirst, [CanBeNull] ICollection argSecond)
        {
            if (argFirst == null && argSecond == null)
            {
                return true;
            }

            if (argFirst == null || argSecond == null)
            {
                return false;
            }

            if (argFirst.Count != argSecond.Count)
            {
                return false;
            }

            IEnumerator firstEnumerator = argFirst.GetEnumerator();
            IEnumerator secondEnumerator = argSecond.GetEnumerator();
            // The counts are equal here, so both enumerators have an element at each step. Order
            // matters: [1,2] and [2,1] differ, and collections with no fixed order compare by
            // whatever order they enumerate in.
            for (int i = 0; i < argFirst.Count; ++i)
            {
                firstEnumerator.MoveNext();
                secondEnumerator.MoveNext();

                if (!ObjectEquals(firstEnumerator.Current, secondEnumerator.Current))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Two nulls are equal. Otherwise the first object's Equals decides, so a null first
        /// against a non-null second is unequal.
        /// </summary>
        private static bool ObjectEquals([CanBeNull] object argFirst, [CanBeNull] object argSecond)
        {
            if (argFirst == null && argSecond == null)
            {
                return true;
            } 
            if (argFirst != null && argFirst.Equals(argSecond))
            {
                return true;
            }
            return false;
        }
    }
}
