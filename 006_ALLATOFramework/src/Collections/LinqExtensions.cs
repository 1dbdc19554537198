using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GARTARO.ResharperAnnotations;
using NotNullAttribute = GARTARO.ResharperAnnotations.NotNullAttribute;

namespace ALLATO.Framework.Collections
{

    /// <summary>
    /// Extension helpers over sequences and lists. Unless a method says otherwise, a null source
    /// throws ArgumentNullException.
    /// </summary>
    public static class LinqExtensions
    {
        public static bool IsNullOrEmpty([NotNullWhen(false)] this IEnumerable? argSource)
        {
            if (argSource == null)
                return true;

            // The non-generic enumerator is only advanced once, so at most one element is read. A
            // lazy source may still run side effects to produce it.
            var enumerator = argSource.GetEnumerator();
            return !enumerator.MoveNext();
        }

        public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T>? argSource)
        {
            return argSource == null
                || !argSource.Any();
        }

        /// <summary>
        /// Runs the action on each item, in order.
        /// </summary>
        public static void ForEach<T>([NotNull] this IEnumerable<T> argSource, [NotNull] Action<T> argAction)
        {
            foreach (var item in argSource)
            {
                argAction(item);
            }
        }

        /// <summary>
        /// The index of the first item that matches, or -1 when none does.
        /// </summary>
        public static int IndexOfFirst<T>([NotNull] this IEnumerable<T> argSource, [NotNull] Func<T, bool> argPredicate)
        {
            var index = 0;
            foreach (var item in argSource)
            {
                if (argPredicate(item))
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// The items that are not null, in order.
        /// </summary>
        public static IEnumerable<T> NoNulls<T>([NotNull] this IEnumerable<T> argSource) where T : class
        {
            return argSource.Where(item => item != null);
        }

        /// <summary>
        /// Depth-first pre-order: each item is yielded before its descendants. A null source yields
        /// nothing, and so does a null child sequence, through the same check on the recursive
        /// call.
        /// </summary>
        [NotNull]
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> source, [NotNull] Func<T, IEnumerable<T>> childrenSelector)
        {
            //this function makes a flat enumeration from an ienumeration of items. childrenselections is a selector on how to select the children
            //of an item. 

            if (source == null)
            {
                yield break;
            }

            //loop the enumeration of items
            foreach (T item in source)
            {
                yield return item;

                //this is recursive call, till reaches deepest children of a item
                var children = childrenSelector(item).Flatten(childrenSelector);
                // Flatten is an iterator, so the result is never null here; the null source case
                // is handled inside the recursive call.
                if (children != null)
                {
                    foreach (T child in children)
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Running fold: each output is argIntegrator(previous output, next input). With addition,
        /// 2, 5, 1 gives 2, 7, 8. The checks only run on the first MoveNext, because this is an
        /// iterator.
        /// </summary>
        public static IEnumerable<T> Integrate<T>(this IEnumerable<T> argSource, Func<T, T, T> argIntegrator)
        {
            //this function takes a list of items, and adds all the items on top of each others and returns a IEnumerable of all the values.
            //Example: 1, 2, 3, 4, 5 => 1, 3, 6, 10, 15
            //Example 2: 3, 1, 4, 7 => 3, 4, 8, 15

            //source check
            if (argSource == null)
                throw new ArgumentNullException(nameof(argSource));

            if (argIntegrator == null)
                throw new ArgumentNullException(nameof(argIntegrator));

            // Any() plus ToArray() enumerates the source twice, so the source must be safe to
            // enumerate more than once.
            if (!argSource.Any())
                throw new InvalidOperationException("argSource contains no elements");

            var arraySource = argSource.ToArray();
            T oldItem = default;

            T newItem = arraySource[0];
            for (int i = 0; i < arraySource.Length; i++)
            {
                if (i == 0)
                {
                    oldItem = arraySource[0];
                    yield return oldItem;
                }
                else
                {
                    //send only the incominig and previous element to the aggregator
                    newItem = argIntegrator(oldItem, arraySource[i]);

                    oldItem = newItem;
                    yield return newItem;
                }
            }
        }

        /// <summary>
        /// Checks if an IEnumerable is sorted.
        /// </summary>
        /// <typeparam name="T">The type of the item.</typeparam>
        /// <param name="argSource">The source.</param>
        /// <param name="argComparer">The comparer used to compare the items with each other.</param>
        /// <param name="argAllowDuplicates">if set to <c>true</c> then the method allows duplicates. (returns sorted=true)</param>
        /// <returns>true is the list is sorted</returns>
        public static bool IsSorted<T>(this IEnumerable<T> argSource, [NotNull] IComparer<T> argComparer, bool argAllowDuplicates = false)
        {
            //source check
            if (argSource == null)
                throw new ArgumentNullException(nameof(argSource));

            // isFirst is true once the first element has been seen; it stays false only until
            // then.
            bool isFirst = false;
            T prev = default;

            foreach (var item in argSource)
            {
                // The first element has nothing to compare with, so it only seeds prev. Empty and
                // single-element sources therefore count as sorted.
                if (!isFirst)
                {
                    prev = item;
                    isFirst = true;
                    continue;
                }

                var compareResult = argComparer.Compare(prev, item);
                if (compareResult > 0 )
                    return false;

                // Without argAllowDuplicates the order must be strictly increasing, so 1, 2, 2
                // fails.
                if (compareResult == 0 && !argAllowDuplicates)
                    return false;

                prev = item;

            }

            return true;
        }

        /// <summary>
        /// Finds the first item that agrees with argMatch.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="argSource"></param>
        /// <param name="argMatch"></param>
        /// <returns>null if the list is empty or nothing matches argMatch.</returns>
        public static T? Find<T>(this IReadOnlyList<T> argSource, Predicate<T> argMatch)
        {
            //source check
            if (argSource == null)
                throw new ArgumentNullException(nameof(argSource));

            if (argMatch == null)
                throw new ArgumentNullException(nameof(argMatch));

            for (int i = 0; i < argSource.Count; i++)
            {
                if (argMatch(argSource[i]))
                    return argSource[i];

            }

            // For non-nullable value types this returns default(T), for example 0, and that cannot
            // be told apart from a matching 0.
            return default; //nothing found
        }


        /// <summary>
        /// Returns the index of the given item in the IReadOnlyList. If the list does not contain the given object,
        /// it WILL return -1 and WILL NOT throw an excaption.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="argSource"></param>
        /// <param name="argItem"></param>
        /// <returns>Index of the item, or -1 if item is not found.</returns>
        public static int IndexOf<T>(this IReadOnlyList<T> argSource, T argItem)
        {
            //source check
            if (argSource == null)
                throw new ArgumentNullException(nameof(argSource));

            for (int i = 0; i < argSource.Count; i++)
            {
                // Uses the item's own Equals, so a null element in the list throws
                // NullReferenceException.
                if (argSource[i].Equals(argItem))
                    return i;

            }

            return -1; //item not found
        }


        /// <summary>
        /// Searches for an object in a sorted list. Returns the index of the object, or -1 if the list does not contain it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="argSource">The source list to search.</param>
        /// <param name="argItem">The object to find.</param>
        /// <returns>Index of the object, or -1 if the list does not contain it.</returns>
        public static int IndexOfSorted<T>(this List<T> argSource, T argItem)
        {
            return IndexOfSorted(argSource, argItem, Comparer<T>.Default);
        }

        /// <summary>
        /// Searches for an object using the IComparer class in a sorted list. Returns the index of the object, or -1 if the list does not contain it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="argSource">The source list to search.</param>
        /// <param name="argItem">The object to find.</param>
        /// <param name="argComparer">The IComparer class to compare the values with.</param>
        /// <returns>Index of the object, or -1 if the list does not contain it.</returns>
        public static int IndexOfSorted<T>(this List<T> argSource, T argItem, IComparer<T> argComparer)
        {
            //source check
            if (argSource == null)
                throw new ArgumentNullException(nameof(argSource));

            if (argComparer == null)
                throw new ArgumentNullException(nameof(argComparer));

            // BinarySearch needs the list sorted with the same comparer. On a miss it returns the
            // complement of the insertion point, and that is collapsed to -1. With duplicates, any
            // matching index may be returned.
            var index = argSource.BinarySearch(argItem, argComparer);
            if (index < 0)
                return -1;
            else
                return index;
        }
        /// <summary>
        /// Searches for an object in a sorted list. Returns the index of the object, or -1 if the list does not contain it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="argSource">The source list to search.</param>
        /// <param name="argItem">The object to find.</param>
        /// <returns>Index of the object, or -1 if the list does not contain it.</returns>
        public static int IndexOfSorted<T>(this T[] argSource, T argItem)
        {
            return IndexOfSorted(argSource, argItem, Comparer<T>.Default);
        }

        /// <summary>
        /// Searches for an object using the IComparer class in a sorted list. Returns the index of the object, or -1 if the list does not contain it.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="argSource">The source list to search.</param>
        /// <param name="argItem">The object to find.</param>
        /// <param name="argComparer">The IComparer class to compare the values with.</param>
        /// <returns>Index of the object, or -1 if the list does not contain it.</returns>
        public static int IndexOfSorted<T>(this T[] argSource, T argItem, IComparer<T> argComparer)
        {
            //source check
            if (argSource == null)
                throw new ArgumentNullException(nameof(argSource));

            if (argComparer == null)
                throw new ArgumentNullException(nameof(argComparer));

            // Same contract as the List overload: the array must be sorted with argComparer.
            var index = Array.BinarySearch(argSource, argItem, argComparer);
            if (index < 0)
                return -1;
            else
                return index;
        }

        public static TSource? FirstOrDefault<TSource>(this IP1ReadOnlyObservableCollection<TSource> argSource) where TSource : class
        {
            if (argSource == null)
                throw new ArgumentNullException(nameof(argSource));

            // ThreadSafeObservableCollection has its own FirstOrDefault, which is used instead of
            // enumerating it directly.
            return
                argSource is ThreadSafeObservableCollection<TSource> threadSafeObservableCollection
                ? threadSafeObservableCollection.FirstOrDefault()
                : Enumerable.FirstOrDefault((IEnumerable<TSource>)argSource);
        }

        /// <summary>
        /// If either input is a HashSet, union by probing that set. The larger set is preferred
        /// when both are sets. The set is yielded first, then the other sequence's items that are
        /// not in it.
        /// </summary>
        public static IEnumerable<T> UnionHashSet<T>(this IEnumerable<T> argFirst, IEnumerable<T> argSecond)
        {
            if (argFirst == null)
                throw new ArgumentNullException(nameof(argFirst));

            if (argSecond == null)
                throw new ArgumentNullException(nameof(argSecond));

            var firstHashSet = argFirst as HashSet<T>;
            var secondHashSet = argSecond as HashSet<T>;

            if (firstHashSet != null && secondHashSet != null)
            {
                if (firstHashSet.Count < secondHashSet.Count)
                {
                    return UnionHashSetImpl(secondHashSet, argFirst); ;
                }
                else
                {
                    return UnionHashSetImpl(firstHashSet, argSecond); ;
                }
            }
            else if (firstHashSet != null)
            {
                return UnionHashSetImpl(firstHashSet, argSecond); ;
            }
            else if (secondHashSet != null)
            {
                return UnionHashSetImpl(secondHashSet, argFirst); ;
            }

            //none of the were hashsets -> fallback to normal implementation
            return argFirst.Union(argSecond);
        }

        /// <summary>
        /// Duplicates inside argSecond are not removed: 3, 3 against {1} yields 1, 3, 3.
        /// Enumerable.Union would remove them. The set's own comparer decides membership.
        /// </summary>
        private static IEnumerable<T> UnionHashSetImpl<T>(this HashSet<T> argFirstHashset, IEnumerable<T> argSecond)
        {
            foreach (var item in argFirstHashset)
                yield return item;

            foreach (var item in argSecond)
            {
                if (argFirstHashset.Contains(item))
                    continue;

                yield return item;
            }
        }

        /// <summary>
        /// Can be used to remove item in a list, that is in another list (the second may be hashset)
        /// EXAMPLE: List<23,42> a;
        ///          HashSet<23,24,25,30,42> b;
        ///          a.ExceptHashSet(b); //result: empty
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="argFirst"></param>
        /// <param name="argSecond"></param>
        /// <returns></returns>
        public static IEnumerable<T> ExceptHashSet<T>(this IEnumerable<T> argFirst, IEnumerable<T> argSecond)
        {
            if (argFirst == null)
                throw new ArgumentNullException(nameof(argFirst));

            if (argSecond == null)
                throw new ArgumentNullException(nameof(argSecond));

            // Only a HashSet as argSecond takes the fast path. Unlike Except, this keeps
            // duplicates and keeps the order of argFirst.
            if (argSecond is HashSet<T> hashSet)
                return argFirst.ExceptHashSetImpl(hashSet);

            return argFirst.Except(argSecond);
        }

        private static IEnumerable<T> ExceptHashSetImpl<T>(this IEnumerable<T> argSource, HashSet<T> argHashSet)
        {
            // Lazy: membership is checked during enumeration, so later changes to the set affect
            // the result.
            return argSource.Where(i => !argHashSet.Contains(i));
        }

        public static T Max<T>([NotNull] this IEnumerable<T> argList, [NotNull] Comparison<T> argCompare)
        {
            // An empty list returns default(T) with no exception. The list is enumerated twice,
            // once here and once through Skip. On ties the first maximum is kept, because a strict
            // comparison is used.
            T max = argList.FirstOrDefault()!;
            foreach(T t in argList.Skip(1)) {
                if (argCompare(t, max) > 0) {
                    max = t;
                }
            }
            return max;
        }

        public static T Min<T>([NotNull] this IEnumerable<T> argList, [NotNull] Comparison<T> argCompare)
        {
            // An empty list returns default(T). On ties the first minimum is kept.
            T min = argList.FirstOrDefault()!; 
            foreach(T t in argList.Skip(1)) {
                if (argCompare(t, min) < 0) {
                    min = t;
                }
            }
            return min;
        }
    }
}
