/*
 * Carries variants whose thumbnails changed; the sequence is kept as passed, not copied or
 * materialised.
 */
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class VariantsThumbChangedMessage
    {
        public VariantsThumbChangedMessage(IEnumerable<IVariant> argVariants)
        {
            Variants = argVariants;
        }

        public IEnumerable<IVariant> Variants { get; }
    }
}
