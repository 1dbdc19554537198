/*
 * Immutable message that carries a collection together with its previous and new primary variant,
 * either of which may be null.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
	public sealed class PrimaryVariantChangedMessage
    {
        public PrimaryVariantChangedMessage( ISimpleCollection argCollection, IVariant? argOldPrimary, IVariant? argNewPrimary )
        {
            Collection = argCollection;
            OldPrimary = argOldPrimary;
            NewPrimary = argNewPrimary;
        }
        public ISimpleCollection Collection { get; }
        public IVariant? OldPrimary { get; }
        public IVariant? NewPrimary { get; }
    }
}
