/*
 * Record announcing a named variant property change, keyed by the property name.
 */
using ALLATO.Framework.Messaging;
using System.Linq;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed record VariantPropertyChangedMessage(IVariant Variant, string PropertyName, bool IsApplyingSyncChange = false) : IKeyedMessage
    {
        /// <summary>
        /// Snapshot taken at construction; later cloud-collection changes do not update it.
        /// </summary>
        public bool HasCloudCollection { get; } = Variant.AssociatedCloudCollections.Any();
        object IKeyedMessage.Key => PropertyName;
    }
}
