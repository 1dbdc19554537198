/*
 * Opens a session, subscribes recording handlers to its observer bus and its own bus, then adds a
 * favourite folder and an album, moves the variant into and out of the album and deletes the
 * album, checking the messages these steps produced and their order. Meanwhile a
 * DocumentChangedRelay over a host-style provider follows the document and its selected
 * collection. A PrimaryVariantRelay, started by a DocumentAddedMessage on the global bus, hands on
 * a Rating change of the primary variant. Broadcasts through the default bus provider reach the
 * document's bus only while it is open.
 */
using System.ComponentModel;
using ALLATO.Core;
using ALLATO.Core.DocumentObserver.Messages;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Messaging;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.Messaging.Relays;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Utilities;
using ALLATO.Framework.Messaging;
using Xunit;

namespace ALLATO.Tests.Document;

/// <summary>
/// Changes to a session's collections and to the variants in them reach the document observer's bus as messages, and a message
/// broadcast through the program's bus provider reaches the document's own bus while the document is open.
/// </summary>
public class DocumentMessagesTests : DocumentHost
{
    /// <summary>
    /// Records every message it handles in arrival order, so assertions can check both content and
    /// sequence; each instance carries its own Id.
    /// </summary>
    private sealed class Handler<T> : IHandleMessage<T>
    {
        public Guid Id { get; } = Guid.NewGuid();
        public List<T> Received { get; } = new List<T>();
        public void Handle(T argMessage) => Received.Add(argMessage);
    }

    /// <summary>
    /// An empty message type used only to see whether a broadcast arrives at the document's bus.
    /// </summary>
    private sealed class Ping { }

    /// <summary>The host's document provider (the open document of the window).</summary>
    private sealed class DocumentProvider : IDocumentProvider
    {
        private IBriviVelDocument m_document;
        public event PropertyChangedEventHandler PropertyChanged;
        public IBriviVelDocument Document
        {
            get => m_document;
            // Raises PropertyChanged on every set, even when the value is unchanged; the relay
            // learns of the new document through this event, which gives the single
            // DocumentChanged entry checked after the assignment.
            set { m_document = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Document))); }
        }
    }

    [Fact]
    public void CollectionAndVariantChangesArePostedAndBroadcastsReachTheOpenDocument()
    {
        var document = CreateDocument(Path.Combine(m_folder, "Session.cosessiondb"), BriviVelDocumentType.Session);
        var inDocument = new Handler<CollectionInDocumentChangedMessage>();
        var variantsIn = new Handler<VariantInCollectionChangedMessage>();
        var variantChanges = new Handler<VariantChangedMessage>();
        var pings = new Handler<Ping>();
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            IMessageBus observerBus = document.DocumentObserver.MessageBus;
            observerBus.Subscribe(inDocument);
            observerBus.Subscribe(variantsIn);
            observerBus.Subscribe(variantChanges);
            document.MessageBus.Subscribe(pings);

            var favourite = AddFavouriteWithOneImage(document, "a");
            IVariant variant = favourite.GetAllVariants().Single();

            var album = document.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Album"));
            document.AddCollection(album);

            // The relay follows the provider's document and the document's primary collection.
            var provider = new DocumentProvider();
            using var relay = new DocumentChangedRelay(provider);
            var documents = new List<DocumentChangedEventArgs>();
            var primaries = new List<PrimaryCollectionChangedEventArgs>();
            relay.DocumentChanged += (s, e) => documents.Add(e);
            relay.ActiveCollectionChanged += (s, e) => primaries.Add(e);
            provider.Document = document;
            Assert.Same(document, Assert.Single(documents).NewDocument);
            // Setting the document may already have reported a primary collection, so the list is
            // emptied and Last then sees the change caused by selecting the album.
            primaries.Clear();
            document.SelectOnly(CollectionSelectionFactory.CreateCollectionSelection(album));
            Assert.Same(album, primaries.Last().NewPrimaryCollection);
            Assert.Same(album, relay.ActiveCollection);

            // The variant now sits in both the favourite and the album; this produces the Added
            // VariantInCollectionChangedMessage checked further down.
            album.AddVariants(new[] { variant });

            // The primary variant relay, told by the host that the document was added, hands on its
            // primary variant's changes.
            var primaryChanges = new Handler<PrimaryVariantPropertyChangedMessage>();
            document.MessageBus.Subscribe(primaryChanges);
            document.PrimarySelectedCollectionSelection.PrimaryVariant = variant;
            var primaryRelay = new PrimaryVariantRelay(MessageBusProvider.DefaultInstance);
            // The relay hands on the primary variant's changes only once this message has told it
            // of the document, so the rating change below reaches primaryChanges.
            MessageBusProvider.DefaultInstance.GlobalBus.Post(new DocumentAddedMessage(document));

            // Earlier messages are dropped so that only those caused by the rating change can meet
            // the MetadataRating check below.
            variantChanges.Received.Clear();
            variant.Rating = 3;
            Assert.Contains(primaryChanges.Received, m => m.Variant == variant && m.PropertyName == nameof(IVariant.Rating));
            MessageBusProvider.DefaultInstance.GlobalBus.Post(new DocumentRemovedMessage(document));
            // The relay is otherwise referenced only by this local, so KeepAlive keeps it
            // reachable until the removal message has been posted.
            GC.KeepAlive(primaryRelay);
            album.RemoveVariants(new[] { variant });
            document.DeleteCollection(album);

            // Expected order: the favourite added by AddFavouriteWithOneImage, then the album,
            // then the album removed by DeleteCollection.
            Assert.Equal(new[] { CollectionInDocumentChangeType.Added, CollectionInDocumentChangeType.Added, CollectionInDocumentChangeType.Removed },
                inDocument.Received.Select(m => m.argChangeType).ToArray());
            Assert.Equal(new Guid[] { favourite.UUID, album.UUID, album.UUID }, inDocument.Received.Select(m => m.argCollectionUuid).ToArray());
            Assert.Contains(new VariantInCollectionChangedMessage(album.UUID, variant.UUID, variant.Image.UUID, VariantInCollectionChangeType.Added), variantsIn.Received);
            // The removal message carries no image UUID, unlike the added one.
            Assert.Contains(new VariantInCollectionChangedMessage(album.UUID, variant.UUID, null, VariantInCollectionChangeType.Removed), variantsIn.Received);
            Assert.Contains(new VariantChangedMessage(variant.UUID, album.UUID, variant.Image.UUID, VariantChangeType.MetadataRating), variantChanges.Received);

            MessageBusProvider.DefaultInstance.Broadcast(new Ping());
            // One broadcast gives exactly one message on the open document's bus.
            Assert.Single(pings.Received);
        }
        finally
        {
            document.Dispose();
        }

        // A closed document's bus hears no more broadcasts.
        MessageBusProvider.DefaultInstance.Broadcast(new Ping());
        Assert.Single(pings.Received);
    }
}
