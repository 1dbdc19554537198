/*
 * Pairs a global range with an optional range for local adjustments, and compares and hashes by
 * both parts. The local part counts as absent when its IsEmpty is true, and LocalRange then
 * throws, so callers test HasLocalRange first.
 */
using System;
using System.IO;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Common.ImageCore
{
    public struct PropertyRange : IFormattable
    {
        private Range globalRange;
        private Range localRange;

        public PropertyRange(Range argGlobalRange, Range argLocalRange = default(Range))
        {
            globalRange = argGlobalRange;
            localRange = argLocalRange;
        }

        /// <summary>
        /// Sets only the global range; the local part is left as the default Range.
        /// </summary>
        public PropertyRange(float argStart, float argEnd)
        {
            globalRange = new Range(argStart, argEnd);
            localRange = default(Range);
        }

        /// <summary>
        /// No range at all: what a property without limits reports.
        /// </summary>
        public static readonly PropertyRange Empty = default(PropertyRange);

        /// <summary>
        /// A range that applies to local adjustment layers only; the global range is empty.
        /// </summary>
        public static PropertyRange CreateLocalRangeOnly(float argStart, float argEnd)
        {
            // The global part is the default Range, and only the local part carries the given
            // limits.
            return new PropertyRange(default(Range), new Range(argStart, argEnd));
        }

        public bool HasLocalRange() { return !localRange.IsEmpty; }

        public Range GlobalRange { get { return globalRange; } }
        public Range LocalRange
        {
            get
            {
                if (localRange.IsEmpty)
                    throw new InvalidDataException("Local range is emppty. Use HasLocalRange to test for this");
                return localRange;
            }
        }

        /// <summary>
        /// Both parts must match for equality, and != is its exact negation.
        /// </summary>
        public static bool operator !=(PropertyRange left, PropertyRange right) { return left.globalRange != right.globalRange || left.localRange != right.localRange; }
        public static bool operator ==(PropertyRange left, PropertyRange right) { return left.globalRange == right.globalRange && left.localRange == right.localRange; }

        public override bool Equals(object? obj)
        {
            // Null or an object of any other type compares unequal.
            if (!(obj is PropertyRange))
                return false;
            return this == (PropertyRange)obj;
        }

        /// <summary>
        /// XOR of both parts' hashes, so values equal under == hash equally.
        /// </summary>
        public override int GetHashCode() { return globalRange.GetHashCode() ^ localRange.GetHashCode(); }

        /// <summary>
        /// Concatenates both parts with no separator, and formats the local part even when it is
        /// empty.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider) { return globalRange.ToString(format, formatProvider) + localRange.ToString(format, formatProvider); }
    }
}
