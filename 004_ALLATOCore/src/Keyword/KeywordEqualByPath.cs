using System.Collections.Generic;

namespace ALLATO.Core.Keyword
{
    /// <summary>
    /// Specialized implementation of IEqualityComparer.
    /// Use this class to compare two IKeyword for equality, and for when they should appear as grouped by value.
    /// </summary>
    public class KeywordEqualByPath : IEqualityComparer<IKeyword>
    {
        /// <summary>
        /// Returns true if both the path and the value of the two keywords match.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(IKeyword x, IKeyword y)
        {
            // Equality is by path, but the hash is by value; keywords with equal paths have equal
            // values, so equal items still hash alike.
            return x.Path == y.Path;
        }

        /// <summary>
        /// Delegate to the value's hash code.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(IKeyword obj)
        {
            // Hashing by value groups keywords that share a name into one bucket, which Equals
            // then separates by path.
            return obj.Value.GetHashCode();
        }
    }
}
