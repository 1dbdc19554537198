/*
 * Immutable message reporting a change to a collection's variants: which collection, what kind of
 * change, and whether it arose while applying a sync change.
 */
using System;
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class VariantsCollectionChangedMessage 
    {
        public VariantsCollectionChangedMessage(ICollection argCollection, System.Collections.Specialized.NotifyCollectionChangedAction argAction, bool argIsApplyingSyncChange)
        {
            Collection = argCollection;
            Action = argAction;
            IsApplyingSyncChange = argIsApplyingSyncChange;
        }

        public ICollection Collection { get; }
        public System.Collections.Specialized.NotifyCollectionChangedAction Action { get; }
        /// <summary>
        /// Lets handlers tell changes made while applying sync apart from other changes.
        /// </summary>
        public bool IsApplyingSyncChange { get; }
    }
}
