using System;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Base of the reasons a collection gives for a variant leaving it.
    /// </summary>
    internal class VariantRemovedEventArgs : EventArgs
    {
    }
}
