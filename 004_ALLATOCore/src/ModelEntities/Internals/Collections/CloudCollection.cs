using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ALLATO.Core.Filters;
using ALLATO.Core.Messaging;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// A core Cloud Collection that works with images registered in Cloudbase server.
    /// </summary>
    internal class CloudCollection : VariantBasedCollectionBase, ICloudCollection
    {
        /// <summary>
        /// Cloud collections are named and can be given a fixed UUID, so a collection is still
        /// recognised after it is reloaded.
        /// </summary>
        public CloudCollection(string argName, IPersistentDocument argDocument, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine, Guid? argUUID = null)
        : base(argName, argDocument, true, argInitialSearch, argInitialFilter, argStatsEngine, argUUID)
        {
        }

        /// <summary>
        /// Rebuilds from stored data, reusing the stored name and UUID; the search and filter come
        /// from the persisted data.
        /// </summary>
        internal CloudCollection(IPersistencyCollectionData argCollectionData, IPersistentDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine)
            : this(argCollectionData.CollectionName, argDocument, null, null, argStatsEngine, argCollectionData.UUID)
        {
            SetCollectionPersistencyData(argCollectionData);
        }

        /// <summary>
        /// Updated to associate the variant with the Cloud Collection
        /// </summary>
        /// <param name="argVariant"></param>
        /// <param name="argHowVariantWasAdded"></param>
        protected override void OnVariantAdded(IVariant argVariant, HowVariantWasAddedEnum argHowVariantWasAdded)
        {
            base.OnVariantAdded(argVariant, argHowVariantWasAdded);
            // The variant's cloud link uses this collection's UUID string, so the UUID must not
            // change once variants are linked.
            argVariant.AssociateWithCloudCollection(UUID.ToString());

            // The message records whether the change came from the sync core, so listeners can
            // avoid sending a change back to where it came from.
            var isFromSyncCore = IDocument.IsSyncCoreApplyingChange();
            IDocument.MessageBus.Post(new VariantsCollectionChangedMessage(this, NotifyCollectionChangedAction.Add, isFromSyncCore));
        }

        /// <summary>
        /// Updated to disassociate the variant with the Cloud Collection
        /// </summary>
        /// <param name="argVariant"></param>
        protected override void OnVariantRemoved(IVariant argVariant)
        {
            base.OnVariantRemoved(argVariant);
            // The variant may be null here, so the disassociation is skipped, but the Remove
            // message is still posted.
            argVariant?.DisassociateFromCloudCollection(UUID.ToString());
            
            var isFromSyncCore = IDocument.IsSyncCoreApplyingChange();
            IDocument.MessageBus.Post(new VariantsCollectionChangedMessage(this, NotifyCollectionChangedAction.Remove, isFromSyncCore));
        }

        /// <summary>
        /// Updated to post a variants changed message
        /// </summary>
        /// <param name="argVariants"></param>
        /// <param name="argMessageHandler"></param>
        /// <param name="argHandlerToken"></param>
        /// <param name="argSilentMode"></param>
        /// <param name="argOnDeletionCompleted"></param>
        public override void DeleteVariants(IEnumerable<IVariant> argVariants, IVariantDeletionMessageHandler argMessageHandler, IDeletionProcessToken argHandlerToken, SilentModeOptions argSilentMode, Action<IEnumerable<string>, IEnumerable<KeyValuePair<ALLATO.FileSystem.IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted)
        {
            // A Remove message is posted after the base deletion, whatever the base call did.
            base.DeleteVariants(argVariants, argMessageHandler, argHandlerToken, argSilentMode, argOnDeletionCompleted);

            var isFromSyncCore = IDocument.IsSyncCoreApplyingChange();
            IDocument.MessageBus.Post(new VariantsCollectionChangedMessage(this, NotifyCollectionChangedAction.Remove, isFromSyncCore));
        }

        #region Sharing

        /// <summary>
        /// Updated to disable sharing over cloud collections. An upload should be done for such change via 
        /// <see cref="T:CloudSyncManager.ChangeEntityType()"/>
        /// </summary>
        public override bool CanShare => false;

        #endregion
    }
}
