/*
 * Turns change notifications from a document, its collections, their variants and the variants'
 * images into typed messages posted on a message bus. The constructor subscribes at once. It walks
 * the document's session-folder, folder, album and smart collections, flattened, and every variant
 * in each. Add and remove events on the document's collection list, and on each collection's
 * variants, then extend or trim those subscriptions as items come and go. Per-variant handlers are
 * closures over a collection UUID, kept in three dictionaries so the same delegates can be
 * detached later. Dispose clears the bus, then unsubscribes.
 */
using ALLATO.Core.DocumentObserver.Messages;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ALLATO.Core.DocumentObserver
{
  public class DocumentObserver : IDocumentObserver
  {
    /// <summary>
    /// Exposed so consumers can subscribe to the messages this observer posts.
    /// </summary>
    public IMessageBus MessageBus => m_messageBus;

    private readonly IBriviVelDocument m_document;
    private readonly IMessageBus m_messageBus;
    /// <summary>
    /// Keyed by the collection UUID string followed by the variant UUID string, so one variant seen
    /// in two collections gets two entries and two handler sets.
    /// </summary>
    private readonly Dictionary<string, PropertyChangedEventHandler> m_variantUpdatedHandlers;
    private readonly Dictionary<string, PropertyChangedEventHandler> m_variantMetadataUpdatedHandlers;
    private readonly Dictionary<string, PropertyChangedEventHandler> m_imageUpdatedHandlers;

    /// <summary>
    /// Convenience overload that posts to a newly created StandardMessageBus.
    /// </summary>
    public DocumentObserver(IBriviVelDocument argDocument) : this(new StandardMessageBus(), argDocument)
    {

    }

    public DocumentObserver(IMessageBus argMessageBus, IBriviVelDocument argDocument)
    {
      m_messageBus = argMessageBus;
      m_document = argDocument;
      m_variantUpdatedHandlers = [];
      m_variantMetadataUpdatedHandlers = [];
      m_imageUpdatedHandlers = [];

      // Subscribing runs last because ObserveVariantChanges writes into the three dictionaries,
      // which must already exist.
      ObserveDocumentChanges();
    }

    private void ObserveDocumentChanges()
    {
      (m_document as INotifyPropertyChanged).PropertyChanged += OnDocumentPropertyChanged;
      (m_document.Collections as INotifyCollectionChangedExt)!.CollectionChanged += OnCollectionsChanged;
      // The type filter applies to the document's direct collections before FlattenAllCollections
      // expands them.
      foreach (ICollection collection in m_document.Collections.Where(x =>
        x is ISessionFolderCollection ||
        x is IFolderCollection ||
        x is IAlbumCollection ||
        x is ISmartCollection).FlattenAllCollections())
      {
        ObserveCollectionChanges(collection);
      }
    }

    /// <summary>
    /// Listens for the collection's own property changes and its variant membership changes, then
    /// hooks every variant already in it under this collection's UUID.
    /// </summary>
    private void ObserveCollectionChanges(ICollection argCollection)
    {
      (argCollection as INotifyPropertyChanged).PropertyChanged += OnCollectionPropertyChanged;
      argCollection.VariantsInCollectionChanged += OnVariantsInCollectionChanged;
      foreach (IVariant variant in argCollection.GetAllVariants())
      {
        ObserveVariantChanges(variant, argCollection.UUID);
      }
    }

    private void ObserveVariantChanges(IVariant argVariant, Guid argCollectionUuid)
    {
      // Each call builds new delegates capturing the collection UUID, so posted messages name the
      // collection the variant was reached through.
      PropertyChangedEventHandler variantPropertyChangedListener = VariantPropertyChangedListener(argCollectionUuid);
      PropertyChangedEventHandler variantMetadataPropertyChangedListener = VariantMetadataPropertyChangedListener(argCollectionUuid);
      PropertyChangedEventHandler variantImagePropertyChangedListener = VariantImagePropertyChangedListener(argCollectionUuid);
      string variantUniqueId = argCollectionUuid.ToString() + argVariant.UUID.ToString();
      // The exact delegate instances are stored because unsubscribing needs the same instance; a
      // freshly built lambda would not match the attached one.
      m_variantUpdatedHandlers[variantUniqueId] = variantPropertyChangedListener;
      m_variantMetadataUpdatedHandlers[variantUniqueId] = variantMetadataPropertyChangedListener;
      m_imageUpdatedHandlers[variantUniqueId] = variantImagePropertyChangedListener;
      argVariant.UIPropertyChanged += variantPropertyChangedListener;
      argVariant.MetadataPropertyChanged += variantMetadataPropertyChangedListener;
      // The image is observed through its own PropertyChanged event, separately from the variant's
      // UI and metadata events.
      argVariant.Image.PropertyChanged += variantImagePropertyChangedListener;
    }

    /// <summary>
    /// Mirrors ObserveDocumentChanges, using the same type filter and flattening to find the
    /// collections to detach from.
    /// </summary>
    private void UnsubscribeFromDocumentChanges()
    {
      (m_document as INotifyPropertyChanged).PropertyChanged -= OnDocumentPropertyChanged;
      (m_document.Collections as INotifyCollectionChangedExt)!.CollectionChanged -= OnCollectionsChanged;
      foreach (ICollection collection in m_document.Collections.Where(x =>
        x is ISessionFolderCollection ||
        x is IFolderCollection ||
        x is IAlbumCollection ||
        x is ISmartCollection).FlattenAllCollections())
      {
        UnsubscribeFromCollectionChanges(collection);
      }
    }

    private void UnsubscribeFromCollectionChanges(ICollection argCollection)
    {
      (argCollection as INotifyPropertyChanged).PropertyChanged -= OnCollectionPropertyChanged;
      argCollection.VariantsInCollectionChanged -= OnVariantsInCollectionChanged;
      foreach (IVariant variant in argCollection.GetAllVariants())
      {
        UnsubscribeFromVariantChanges(variant, argCollection.UUID);
      }
    }

    /// <summary>
    /// The key is rebuilt from the same two UUIDs. Each handler is detached and forgotten only when
    /// found, so a variant that was never observed is a no-op.
    /// </summary>
    private void UnsubscribeFromVariantChanges(IVariant argVariant, Guid argCollectionUuid)
    {
      string variantUniqueId = argCollectionUuid.ToString() + argVariant.UUID.ToString();
      if (m_variantUpdatedHandlers.TryGetValue(variantUniqueId, out PropertyChangedEventHandler? variantEH))
      {
        argVariant.UIPropertyChanged -= variantEH;
        m_variantUpdatedHandlers.Remove(variantUniqueId);
      }
      if (m_variantMetadataUpdatedHandlers.TryGetValue(variantUniqueId, out PropertyChangedEventHandler? variantMetadataEH))
      {
        argVariant.MetadataPropertyChanged -= variantMetadataEH;
        m_variantMetadataUpdatedHandlers.Remove(variantUniqueId);
      }
      if (m_imageUpdatedHandlers.TryGetValue(variantUniqueId, out PropertyChangedEventHandler? imageEH))
      {
        ((INotifyPropertyChanged)argVariant.Image).PropertyChanged -= imageEH;
        m_imageUpdatedHandlers.Remove(variantUniqueId);
      }
    }

    #region eventListeners
    /// <summary>
    /// Maps a few document property names to DocumentChangeType messages. A sender matching
    /// ISessionDocument takes the first branch even if it also implements ICatalogDocument. Other
    /// property names and other sender types post nothing.
    /// </summary>
    private void OnDocumentPropertyChanged(object? argSender, PropertyChangedEventArgs argEventArgs)
    {
      switch (argSender)
      {
        case ISessionDocument sessionDocument:
          switch (argEventArgs.PropertyName)
          {
            case nameof(ISessionDocument.Name):
              m_messageBus.Post(new DocumentChangedMessage(DocumentChangeType.Name));
              break;
            case nameof(ISessionDocument.CaptureFolderCollection):
              m_messageBus.Post(new DocumentChangedMessage(DocumentChangeType.CaptureFolderChanged));
              break;
            case nameof(ISessionDocument.SelectsFolderCollection):
              m_messageBus.Post(new DocumentChangedMessage(DocumentChangeType.SelectsFolderChanged));
              break;
            case nameof(ISessionDocument.OutputFolderCollection):
              m_messageBus.Post(new DocumentChangedMessage(DocumentChangeType.OutputFolderChanged));
              break;
          }
          break;
        case ICatalogDocument catalogDocument:
          switch (argEventArgs.PropertyName)
          {
            // nameof yields "Name" here, the same string the session branch matches.
            case nameof(IBriviVelDocument.Name):
              m_messageBus.Post(new DocumentChangedMessage(DocumentChangeType.Name));
              break;
            // A catalog's CaptureCollection reports the same CaptureFolderChanged type as a
            // session's CaptureFolderCollection.
            case nameof(ICatalogDocument.CaptureCollection):
              m_messageBus.Post(new DocumentChangedMessage(DocumentChangeType.CaptureFolderChanged));
              break;
          }
          break;
      }
    }

    /// <summary>
    /// Only Add and Remove are handled; Replace, Move and Reset post nothing and leave
    /// subscriptions unchanged.
    /// </summary>
    private void OnCollectionsChanged(object? sender, NotifyCollectionChangedEventArgs argEventArgs)
    {
      switch (argEventArgs.Action)
      {
        case NotifyCollectionChangedAction.Add:
          // A null NewItems leaves early. Enumerable.Cast throws InvalidCastException if an item
          // is not an ICollection.
          if (argEventArgs.NewItems?.Cast<ICollection>().ToList() is not List<ICollection> newCollections) return;
          newCollections.ForEach((ICollection collection) =>
          {
            // For each added collection, the message is posted before its subscriptions are made.
            m_messageBus.Post(new CollectionInDocumentChangedMessage(collection.UUID, CollectionInDocumentChangeType.Added));
            ObserveCollectionChanges(collection);
          });
          break;
        case NotifyCollectionChangedAction.Remove:
          if (argEventArgs.OldItems?.Cast<ICollection>().ToList() is not List<ICollection> oldCollections) return;
          oldCollections.ForEach((ICollection collection) =>
          {
            // The removal message is posted first, then the collection and its variants are
            // detached.
            m_messageBus.Post(new CollectionInDocumentChangedMessage(collection.UUID, CollectionInDocumentChangeType.Removed));
            UnsubscribeFromCollectionChanges(collection);
          });
          break;
      }
    }

    private void OnCollectionPropertyChanged(object? argSender, PropertyChangedEventArgs argEventArgs)
    {
      // A null sender is ignored, while a non-null sender that is not an ICollection makes this
      // cast throw.
      ICollection? collection = (ICollection?)argSender;
      if (collection is null) return;
      switch (argEventArgs.PropertyName)
      {
        // Only the "Name" and "SmartCriteria" property names produce messages; any other name is
        // ignored.
        case nameof(ICatalogCollection.Name):
          m_messageBus.Post(new CollectionChangedMessage(collection.UUID, CollectionChangeType.Name));
          break;
        case nameof(ISmartCollection.SmartCriteria):
          m_messageBus.Post(new CollectionChangedMessage(collection.UUID, CollectionChangeType.SmartCriteria));
          break;
      }
    }

    /// <summary>
    /// Keeps per-variant subscriptions in step with a collection's membership and reports each
    /// added or removed variant.
    /// </summary>
    private void OnVariantsInCollectionChanged(object? argSender, NotifyCollectionChangedEventArgs argEventArgs)
    {
      ICollection? collection = (ICollection?)argSender;
      if (collection is null) return;
      switch (argEventArgs.Action)
      {
        case NotifyCollectionChangedAction.Add:
          if (argEventArgs.NewItems?.Cast<IVariant>().ToList() is not List<IVariant> newVariants) return;
          newVariants.ForEach((IVariant variant) =>
          {
            // Added variants report their image UUID, read from variant.Image at the time of the
            // event.
            m_messageBus.Post(new VariantInCollectionChangedMessage(collection.UUID, variant.UUID, variant.Image.UUID, VariantInCollectionChangeType.Added));
            ObserveVariantChanges(variant, collection.UUID);
          });
          break;
        case NotifyCollectionChangedAction.Remove:
          if (argEventArgs.OldItems?.Cast<IVariant>().ToList() is not List<IVariant> oldVariants) return;
          oldVariants.ForEach((IVariant variant) =>
          {
            // Removed variants carry null in place of the image UUID.
            m_messageBus.Post(new VariantInCollectionChangedMessage(collection.UUID, variant.UUID, null, VariantInCollectionChangeType.Removed));
            UnsubscribeFromVariantChanges(variant, collection.UUID);
          });
          break;
        default:
          break;
      }
    }
    #endregion

    #region eventPostMethods
    /// <summary>
    /// Every UI property change posts VariantChangeType.UIProperty, whatever the property name.
    /// </summary>
    private PropertyChangedEventHandler VariantPropertyChangedListener(Guid argCollectionUuid)
      => new((object? argSender, PropertyChangedEventArgs argEventArgs) =>
      {
        IVariant? variant = (IVariant?)argSender;
        if (variant is null) return;
        m_messageBus.Post(new VariantChangedMessage(variant.UUID, argCollectionUuid, variant.Image.UUID, VariantChangeType.UIProperty));
      });

    /// <summary>
    /// Rating and ColorTagId get their own change types. Any other name, including a null
    /// PropertyName, falls to MetadataOther.
    /// </summary>
    private PropertyChangedEventHandler VariantMetadataPropertyChangedListener(Guid argCollectionUuid)
      => new((object? argSender, PropertyChangedEventArgs argEventArgs) =>
      {
        IVariant? variant = (IVariant?)argSender;
        if (variant is null) return;
        switch (argEventArgs.PropertyName)
        {
          case nameof(IVariant.Rating):
            m_messageBus.Post(new VariantChangedMessage(variant.UUID, argCollectionUuid, variant.Image.UUID, VariantChangeType.MetadataRating));
            break;
          case nameof(IVariant.ColorTagId):
            m_messageBus.Post(new VariantChangedMessage(variant.UUID, argCollectionUuid, variant.Image.UUID, VariantChangeType.MetadataColorTag));
            break;
          default:
            m_messageBus.Post(new VariantChangedMessage(variant.UUID, argCollectionUuid, variant.Image.UUID, VariantChangeType.MetadataOther));
            break;
        }
      });

    /// <summary>
    /// A FileNameWithoutExtension change is reported as a Name change, and any other image property
    /// as Other, tagged with the captured collection UUID.
    /// </summary>
    private PropertyChangedEventHandler VariantImagePropertyChangedListener(Guid argCollectionUuid)
    => new((object? argSender, PropertyChangedEventArgs argEventArgs) =>
    {
      IImage? image = (IImage?)argSender;
      if (image is null) return;
      if (argEventArgs.PropertyName == nameof(IImage.FileNameWithoutExtension))
      {
        m_messageBus.Post(new ImageChangedMessage(image.UUID, argCollectionUuid, ImageChangeType.Name));
      }
      else
      {
        m_messageBus.Post(new ImageChangedMessage(image.UUID, argCollectionUuid, ImageChangeType.Other));
      }
    });

    #endregion

    /// <summary>
    /// ClearAll runs on the bus first, then all subscriptions reached from the document are
    /// removed.
    /// </summary>
    public void Dispose()
    {
      m_messageBus.ClearAll();
      UnsubscribeFromDocumentChanges();
    }
  }
}
