using System.Collections.Generic;

namespace ALLATO.Core.Keyword
{
    /// <summary>
    /// Specialized implementation of IEqualityComparer.
    /// Use this class to compare two IKeyword for equality based on their value only.
    /// </summary>
    public class KeywordEqualByValue : IEqualityComparer<IKeyword>
    {
        /// <summary>
        /// Returns true only if the value of the keywords match.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(IKeyword x, IKeyword y)
        {
            // Path is ignored, so the same name under different parents counts as one keyword.
            return x.Value == y.Value;
        }

        /// <summary>
        /// Delegate to the value's hash code.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(IKeyword obj)
        {
            // Throws if Value is null; keywords are expected to always carry a value.
            return obj.Value.GetHashCode();
        }
    }
}
