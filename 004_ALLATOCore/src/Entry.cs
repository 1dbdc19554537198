/*
 * Wraps one element of type T together with a WasUsed flag, which the constructor sets to true.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    internal class Entry<T>
    {
        // ReSharper disable once MemberCanBePrivate.Local
        public T Element { get; }
        public bool WasUsed { get; set; }
        public Entry([NotNull] T argEl)
        {
            Element = argEl;
            WasUsed = true;
        }

    }
}
