/*
 * Creates selection objects that pair a collection with an optional attribute string, and supplies
 * two shared equality comparers for them. Both comparers match collections through the
 * folder-location comparer in ComparersICollection. As a result, two folder collections over the
 * same folder in the same document count as the same selection. One comparer also requires
 * matching attributes, and the other ignores attributes.
 */
using System;
using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Utilities
{
    public static class CollectionSelectionFactory
    {
        /// <summary>
        /// Both comparers are created once and shared through the properties below. The constructor
        /// flag sets IgnoreAttributes.
        /// </summary>
        private static readonly IEqualityComparer<ISelectedCollection> SelectedCollectionComparerInstance = new ComparerISelectedCollections(false);
        private static readonly IEqualityComparer<ISelectedCollection> CollectionOnlyISelectedCollectionComparerInstance = new ComparerISelectedCollections(true);

        public static IEqualityComparer<ISelectedCollection> CollectionOnlyISelectedCollectionComparer =>
            CollectionOnlyISelectedCollectionComparerInstance;

        public static IEqualityComparer<ISelectedCollection> SelectedCollectionComparer => SelectedCollectionComparerInstance;

        /// <summary>
        /// A null collection yields null rather than a selection that wraps null, so callers must
        /// check the result.
        /// </summary>
        public static ISelectedCollection CreateCollectionSelection(ICollection collection, string attribute = null)
        {
            if (collection != null)
            {
                return new DefaultCollectionSelection(collection, attribute);
            }
            return null;
        }

        private class DefaultCollectionSelection : ISelectedCollection
        {
            private readonly ICollection m_collection;
            private readonly string m_attirbutes;

            public DefaultCollectionSelection(ICollection collection, string attributes)
            {
                m_collection = collection;
                m_attirbutes = attributes;
            }

            public ICollection Collection
            {
                get { return m_collection; }
            }

            public string Attributes
            {
                get { return m_attirbutes; }
            }

            /// <summary>
            /// Unlike the comparers, this compares collections with their own Equals and attributes
            /// with ordinal string equality. Here a null attribute and an empty one are therefore
            /// different.
            /// </summary>
            private bool Equals(DefaultCollectionSelection other)
            {
                return object.Equals(m_collection, other.m_collection) && string.Equals(m_attirbutes, other.m_attirbutes);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((DefaultCollectionSelection)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Inside unchecked the multiply by 397 wraps instead of throwing when checked
                    // arithmetic is enabled, and it mixes the two parts.
                    return ((m_collection != null ? m_collection.GetHashCode() : 0) * 397) ^
                           (m_attirbutes != null ? m_attirbutes.GetHashCode() : 0);
                }
            }
        }

        private class ComparerISelectedCollections : IEqualityComparer<ISelectedCollection>
        {
            public ComparerISelectedCollections(bool ignoreAttributes)
            {
                IgnoreAttributes = ignoreAttributes;
            }

            public bool IgnoreAttributes { get; private set; }

            public bool Equals(ISelectedCollection x, ISelectedCollection y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                if (!ComparersICollection.EqualityComparerFolderCollectionLocationComparison.Equals(x.Collection, y.Collection))
                    return false;
                if (!IgnoreAttributes)
                {
                    // Blank attributes (null, empty or whitespace) on both sides count as equal.
                    // For example, null against "  " is equal, but "  " against "a" compares the
                    // raw strings and is unequal.
                    if (!string.IsNullOrWhiteSpace(x.Attributes) || !string.IsNullOrWhiteSpace(y.Attributes))
                        return x.Attributes == y.Attributes;
                }
                return true;
            }

            public int GetHashCode(ISelectedCollection obj)
            {
                if (obj != null)
                {
                    var collHash = obj.Collection != null ? obj.Collection.GetHashCode() : 0;
                    if (IgnoreAttributes)
                        return collHash;
                    // Blank attributes hash to 0, which keeps the attribute part of the hash
                    // consistent with the equality rule that treats all blank values alike.
                    var attHash = string.IsNullOrWhiteSpace(obj.Attributes) ? 0 : obj.Attributes.GetHashCode();
                    return collHash ^ attHash;
                }
                return 0;
            }
        }
    }
}
