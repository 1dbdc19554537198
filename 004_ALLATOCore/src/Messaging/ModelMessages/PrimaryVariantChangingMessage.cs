/*
 * Value-type record carrying a collection and its primary variant before the change.
 */
using ALLATO.Core.ModelEntities;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public readonly record struct PrimaryVariantChangingMessage(ISimpleCollection Collection, IVariant OldPrimary);
}
