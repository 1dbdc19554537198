namespace ALLATO.Core.ModelEntities.Internals.Variants
{
    using System;
using GARTARO.ResharperAnnotations;


    /// <summary>
    /// Holds a reference to a single variant in the context of a given collection. Equality is defined for variants and collection.
    ///
    /// Every variant holds information of which stack it is stacked with, and in which collection. An image can be member of multiple
    /// collections, and depending on the context within a variant could exist more than once (in different collections), each with a
    /// different parent image.
    /// </summary>
    public class VariantInCollectionLink : IVariantInCollectionLink, IEquatable<IVariantInCollectionLink>
    {
        [NotNull] private readonly IVariant m_variant;
        [NotNull] private readonly ICollection m_collection;


        public VariantInCollectionLink(IVariant argVariant, ICollection argCollection)
        {
            m_variant = argVariant;
            m_collection = argCollection;
        }


        #region IVariantInCollectionLink Interface

        public IVariant Variant
        {
            get { return m_variant; }
        }

        public ICollection Collection
        {
            get { return m_collection; }
        }

        #endregion IVariantInCollectionLink Interface


        /// <summary>
        /// Combines the same two values that Equals compares, so equal links share a hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(m_variant, m_collection);
        public override bool Equals(object argOther)
        {
            // Any IVariantInCollectionLink implementation can compare equal, not only this class.
            IVariantInCollectionLink otherAsLink = argOther as IVariantInCollectionLink;
            if (otherAsLink == null)
            {
                return false;
            }

            return Equals(otherAsLink);
        }

        #region IEquatable<IVariantInCollectionLink> Implementation

        public bool Equals(IVariantInCollectionLink argOther)
        {
            // == on these interface types compares references. Two links are equal only when they
            // point to the very same variant and collection objects.
            return argOther.Variant == Variant && argOther.Collection == Collection;
        }

        #endregion IEquatable<IVariantInCollectionLink> Implementation
    }
}
