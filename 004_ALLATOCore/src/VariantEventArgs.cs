using System;

using ALLATO.Core;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core
{
    /// <summary>
    /// Event argument for event with a variant as arguments.
    /// </summary>
    public class VariantEventArgs : EventArgs
    {
        private readonly IVariant m_variant;
        /// <summary>
        /// Constructs the instance with a specific variant
        /// </summary>
        /// <param name="argVariant">An instance of <see cref="IVariant"/></param>
        public VariantEventArgs(IVariant argVariant)
        {
            // Null is accepted and passed through as is.
            m_variant = argVariant;
        }
        /// <summary>
        /// Gets the variant
        /// </summary>
        public IVariant Variant {get { return m_variant; } }
    }

}
