/*
 * Compares core variants with InnerVariantEquals, treating two nulls as equal and a single null as
 * unequal; every variant hashes to 0, which leaves hashed collections to rely on Equals alone.
 */
using System.Collections.Generic;
using ALLATO.Core.Extensions;

namespace ALLATO.Core.Utilities
{
    internal class InnerCoreVariantComparer : IEqualityComparer<ICoreVariant>
    {
        public bool Equals(ICoreVariant x, ICoreVariant y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            return x.InnerVariantEquals(y);
        }

        public int GetHashCode(ICoreVariant obj)
        {
            return 0;
        }
    }
}
