using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// A list value of the model's settings (spots, corresponding points): it never changes once
    /// made, so a setting holding it can be compared and undone by reference.
    /// </summary>
    public sealed class ImmutableList<T> : IReadOnlyList<T>
    {
        public static readonly ImmutableList<T> Empty = new ImmutableList<T>(new T[0]);

        private readonly T[] m_items;

        private ImmutableList(T[] argItems)
        {
            m_items = argItems;
        }

        public static ImmutableList<T> Create(IEnumerable<T> argItems)
        {
            return new ImmutableList<T>(argItems?.ToArray() ?? new T[0]);
        }

        public int Count => m_items.Length;

        /// <summary>
        /// A new list without the item at argIndex; this one stays as it is.
        /// </summary>
        public ImmutableList<T> RemoveAtInNew(int argIndex)
        {
            return Create(m_items.Take(argIndex).Concat(m_items.Skip(argIndex + 1)));
        }

        public T this[int argIndex] => m_items[argIndex];

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)m_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
