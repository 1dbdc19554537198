using System;
using System.Collections.Generic;

namespace ALLATO.Core.ModelEntities.Internals
{
    /// <summary>
    /// Internal method for omnibus support of variant link for undeleting and delinking objects.
    /// </summary>
    public interface IVariantInCollectionLink: IEquatable<IVariantInCollectionLink>
    {
        /// <summary>
        /// Gets the variant.
        /// </summary>
        /// <value>The variant.</value>
        IVariant Variant { get; }

        /// <summary>
        /// Gets the collection to which the variant is referenced.
        /// </summary>
        /// <value>The collection.</value>
        ICollection Collection { get; }
    }
}
