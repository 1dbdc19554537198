/*
 * Immutable message holding the previous and new primary selected collections, letting handlers
 * react to both sides of the switch.
 */
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class PrimarySelectedCollectionChangedMessage
    {
        public PrimarySelectedCollectionChangedMessage(ICollection argOldPrimary, ICollection argNewPrimary)
        {
            OldPrimary = argOldPrimary;
            NewPrimary = argNewPrimary;
        }

        public ICollection OldPrimary { get; }
        public ICollection NewPrimary { get; }
    }
}
