using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ImgCore;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ALLATO.Core;
using ALLATO.Core.Components.Library;
using ALLATO.Core.Filters;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Persistency;
using ALLATO.Core.Messaging;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document.ImportExport;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using ALLATO.Core.Selection;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Utilities;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Iterating;
using ALLATO.Framework.Threading;
using ALLATO.Framework.UserAnalytics;
using ALLATO.Framework.Windows;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;
using ALLATO.ImageCoreWrapper;
using ALLATO.FileSystem;
using ALLATO.Common.ImageCore;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    using File = System.IO.File;
    using Directory = System.IO.Directory;

   internal sealed partial class Session : ProjectBasedDocument<SessionRootProjectCollection>, IPersistentSession
   {
      #region Private fields

      /// <summary>
      /// Recently visited folder collections, oldest first. AddToRecentCollectionsList trims the
      /// list to ten entries, so the initial capacity of 20 is never reached. Every read and write
      /// locks on the list object itself, and RecentCollections holds that lock for its whole
      /// enumeration.
      /// </summary>
      private readonly List<ICollection> mRecentCollectionsList = new List<ICollection>(20);

      /// <summary>
      /// Fixed persistency indexes returned by GetCollectionIndex: root 0, capture 1, output 2,
      /// selects 3, trash 4. Top-level collections get mReservedPersistencyIndexMin plus their
      /// position in Collections, so the collection at position 3 gets 5 + 3 = 8.
      /// </summary>
      private readonly long mRootCollectionPersistencyIndex = 0;
      private readonly long mCaptureCollectionPersistencyIndex = 1;
      private readonly long mOutputCollectionPersistencyIndex = 2;
      private readonly long mSelectsCollectionPersistencyIndex = 3;
      private readonly long mTrashCollectionPersistencyIndex = 4;
      private readonly long mReservedPersistencyIndexMin = 5;

      /// <summary>
      /// Started at the end of the constructor; runs SaveDirtyImagesThreadFunc for the whole life
      /// of the session and only ends once the queue below is marked complete, which happens in
      /// ReleaseManagedResources or in WaitForDirtyImageSaving when asked.
      /// </summary>
      private readonly Thread mSaveImagesThread;
      /// <summary>
      /// Producer/consumer queue of image batches: SaveDirtyImages adds one array per call, and the
      /// worker thread takes them in order. After CompleteAdding, Add throws, which SaveDirtyImages
      /// catches and logs.
      /// </summary>
      private readonly BlockingCollection<IEnumerable<IImage>> mImagesToSaveBlockingCollection = new BlockingCollection<IEnumerable<IImage>>();

      private ISessionFoldersAppSettingsBridge m_appSettingsBridge;

      /// <summary>
      /// All availability, offline, processable and writable checks in the verification region
      /// delegate to this checker; IsImageEditable only adds a trash test before delegating.
      /// </summary>
      [NotNull]
      private readonly SessionImageAvailabilityChecker m_imageAvailabilityChecker;

      #endregion Private fields

      #region Constructors

      /// <summary>
      /// Construction order matters: the property set and its handler are set up before
      /// InitializeRootProjectProperties, which writes into it, and the save thread starts last so
      /// every field it uses already exists. The database is not opened here; that is left to
      /// InitializeDatabase.
      /// </summary>
      public Session(string argPath, DocumentPersistency argPersistence, IFileSystem argFileSystem,
               IImageFileSystemOperationsProvider argOperationsProvider, IAppSettingsProvider argAppSettingsProvider,
               IMessageBusRegistry argMessageBusRegistry, IImageMetadataHandler argMetadataHandler, AuthorInfo argAuthor,
               CreateVariantParameters argCreateVariantParameters, IProgressUpdate argTrashingActivity,
               Func<IBriviVelDocument, ISyncCoreDocumentManager> argSyncCoreDocumentManagerFactory, RetrySettings argSaveImagesBeforeMoveRetrySettings,
               ISessionFoldersAppSettingsBridge  argAppSettingsBridge)
            : base(System.IO.Path.GetFileNameWithoutExtension(argPath), argFileSystem, argOperationsProvider, argAppSettingsProvider,
               argMessageBusRegistry, argMetadataHandler, argAuthor, argCreateVariantParameters, argTrashingActivity, argSyncCoreDocumentManagerFactory)
      {
         // Created unconditionally, so the verification methods can use it without a null check.
         m_imageAvailabilityChecker = new SessionImageAvailabilityChecker();

         // The session folders manager exists only if the setting is on at construction time; it
         // gets the session's folder and the callbacks that create all session folder collections
         // under a path and rename them. When the setting is off the field stays null.
         if (argAppSettingsBridge.SessionFoldersEnabled)
         {
            m_sessionFoldersManager = new SessionFoldersManager(System.IO.Path.GetDirectoryName(argPath), CreateAllSessionFolderCollections, RenameSessionFolderCollection);
         }

         // Must exist before InitializeRootProjectProperties runs below, because the root project
         // handler stores the special folder collections in it. Its PropertyChanged is forwarded
         // to OnPropertyChanged, so each change also marks the session dirty.
         this.PropertySet = new PropertySet();
         PropertySet.PropertyChanged += OnPropertySetPropertyChanged;

         ((INotifyCollectionChangedExt)Collections).CollectionChanged += OnCollectionsCollectionChanged;

         this.documentPersistency = argPersistence;

         m_saveImagesBeforeMoveRetrySettings = argSaveImagesBeforeMoveRetrySettings;

         m_appSettingsBridge = argAppSettingsBridge;

         // The document name given to the base class is the file name without extension and
         // FolderPath is the containing directory; for "S/Job.ext" the name is "Job" and the
         // folder "S".
         this.Path = argPath;
         this.FolderPath = System.IO.Path.GetDirectoryName(argPath);

         // Subscribing first keeps the four special folder properties in step with later location
         // changes; InitializeRootProjectProperties then replays the handler once per location so
         // the values already present are picked up now.
         this.RootProject.PropertyChanged += OnRootProjectCollectionPropertyChanged;
         InitializeRootProjectProperties();

         // A collection removed from persistence gets DatabaseID -1, the value
         // AddInternalLoadedCollection treats as having no database row.
         this.documentPersistency.CollectionRemovedSuccess += InvalidateDataBaseIDForRemovedCollection;
         // The thread name includes the session name for diagnostics; the thread blocks on the
         // empty queue until the first batch arrives.
         mSaveImagesThread = new Thread(SaveDirtyImagesThreadFunc) { Name = "[Saving images in session : \"" + this.Name + "\"]" };
         mSaveImagesThread.Start();
      }

      /// <summary>
      /// Base initialization finishes before the collection filling thread is started.
      /// </summary>
      public override void Initialize()
      {
         base.Initialize();
         StartCollectionFillingThread();
      }

      /// <summary>
      /// The first call opens an existing database without the create flag. Only DatabaseNotFound
      /// triggers a second call with create set, and only a database created that way gets the
      /// default smart albums and naming counters of 1. Any final code other than Ok, including a
      /// failed creation, throws DocumentCreationException with the path and the code.
      /// </summary>
      internal void InitializeDatabase(bool argSkipValidation, DocumentMigrationExtraData argDocumentMigrationExtraData)
      {
         var retCode = this.documentPersistency.OpenDatabase(this.Path, false, argDocumentMigrationExtraData, argSkipValidation);
         if (retCode == ModelEntitiesErrors.DbResult.DatabaseNotFound)
         {
            retCode = this.documentPersistency.OpenDatabase(this.Path, true, argDocumentMigrationExtraData, argSkipValidation);
            if (retCode == ModelEntitiesErrors.DbResult.Ok)
            {
               AddCollectionsForNewDocument();

               this.CaptureNamingCounterIncrement = 1;
               this.ImportNamingCounterIncrement = 1;
               this.OutputCounterIncrement = 1;
            }
         }

         if (retCode != ModelEntitiesErrors.DbResult.Ok)
         {
            throw new DocumentCreationException(this.Path, retCode);
         }

         // Path locations are fetched only after the database opened successfully, and before the
         // keyword library is read from the same path.
         this.documentPersistency.FetchPathLocations();

         // The library is opened read-only when the document is read-only; any later update of it
         // marks the session dirty through OnKeyworkLibraryUpdated.
         this.KeywordLibrary = KeywordLibraryFactory.LoadDocumentLibraryFromDatabase(this.Path, Name, I18N.KEYWORD_LIBRARY_NAME_SESSION, IsReadonly);
         this.KeywordLibrary.Updated += OnKeyworkLibraryUpdated;
      }

      /// <summary>
      /// A null argument is ignored; otherwise -1 records that the collection no longer has a
      /// database row.
      /// </summary>
      private void InvalidateDataBaseIDForRemovedCollection([CanBeNull] Collection argRemovedCollection)
      {
         if (argRemovedCollection != null)
         {
            argRemovedCollection.DatabaseID = -1;
         }
      }

      private void OnKeyworkLibraryUpdated(object argSender)
      {
         IsDirty = true;
      }

      #endregion

      #region ICoreDocument

      /// <summary>
      /// Walks every variant of every collection so that each is loaded; the loop body is empty
      /// because GetNext itself loads the variant. Flattened, trash-excluding collections come from
      /// GetAllCollections, and an empty Collections list returns at once.
      /// </summary>
      public override void LoadAllVariants()
      {
         if (Collections.Count == 0)
         {
            return;
         }

         foreach (ICollection collection in GetAllCollections(false, true))
         {
            using (var variantsEnumerator = new FullICollectionVariantEnumerator(collection))
            {
               IVariant variant;
               while (variantsEnumerator.GetNext(out variant))
               {
               }
            }
         }
      }

      /// <summary>
      /// Same walk as LoadAllVariants, but the predicate is polled after every variant; returning
      /// early disposes the current enumerator through the using block, and variants already loaded
      /// stay loaded.
      /// </summary>
      public override void LoadAllVariantsCancellable(Func<bool> argIsCancellationPending)
      {
         if (Collections.Count == 0)
         {
            return;
         }

         foreach (ICollection collection in GetAllCollections(false, true))
         {
            using (var variantsEnumerator = new FullICollectionVariantEnumerator(collection))
            {
               IVariant variant;
               while (variantsEnumerator.GetNext(out variant))
               {
                  if (argIsCancellationPending())
                  {
                     return;
                  }
               }
            }
         }
      }

      #endregion

      #region ICoreCatalog

      public override void LoadAllVariantsWithKeywords(IEnumerable<string> argKeywords)
      {
         LoadAllVariants();
      }

      public override IKeywordLibrary KeywordLibrary { get; protected set; }

      /// <summary>
      /// A null or empty keyword list returns NoneModified with a null builder without visiting any
      /// variant. A variant is skipped when none of its keywords equals one of the given paths or
      /// lies below it; lying below means starting with the path plus "|", so "A" matches "A" and
      /// "A|B" but not "AB".
      /// </summary>
      public override Tuple<BulkOperationResult, StringBuilder> RemoveKeywordsFromAllLoadedVariants(
         IEnumerable<string> argKeywords, [NotNull] Func<IVariant, bool> argIsVariantEditable)
      {
         if (argKeywords == null || !argKeywords.Any())
         {
            return new Tuple<BulkOperationResult, StringBuilder>(BulkOperationResult.NoneModified, null);
         }

         return BulkOperation(v => ExtensionMethodsForKeyword.RemoveKeywordsAndDescendants(v, argKeywords),
            v => v.Keywords == null || !v.Keywords.Any(k => argKeywords.Any(l => k.Equals(l) || k.StartsWith(l + "|"))),
            argIsVariantEditable);
      }

      /// <summary>
      /// Either path null or empty returns NoneModified at once. The skip test uses the same prefix
      /// rule for the single old path: renaming "A" touches variants tagged "A" or "A|x" only.
      /// </summary>
      public override Tuple<BulkOperationResult, StringBuilder> RenameKeywordInAllLoadedVariants(string argOldPath,
         string argNewPath, [NotNull] Func<IVariant, bool> argIsVariantEditable)
      {
         if (string.IsNullOrEmpty(argOldPath) || string.IsNullOrEmpty(argNewPath))
         {
            return new Tuple<BulkOperationResult, StringBuilder>(BulkOperationResult.NoneModified, null);
         }

         return BulkOperation(v => ExtensionMethodsForKeyword.RenameKeywordAndDescendants(v, argOldPath, argNewPath),
            v => v.Keywords == null || !v.Keywords.Any(k => k.Equals(argOldPath) || k.StartsWith(argOldPath + "|")),
            argIsVariantEditable);
      }

      /// <summary>
      /// Same guard and skip rule as RemoveKeywordsFromAllLoadedVariants; argNewParentPath is
      /// passed through to the move without any check here.
      /// </summary>
      public override Tuple<BulkOperationResult, StringBuilder> MoveKeywordsInAllLoadedVariants(
         IEnumerable<string> argKeywords, string argNewParentPath, [NotNull] Func<IVariant, bool> argIsVariantEditable)
      {
         if (argKeywords == null || !argKeywords.Any())
         {
            return new Tuple<BulkOperationResult, StringBuilder>(BulkOperationResult.NoneModified, null);
         }

         return BulkOperation(v => ExtensionMethodsForKeyword.MoveKeywordsAndDescendants(v, argKeywords, argNewParentPath),
            v => v.Keywords == null || !v.Keywords.Any(k => argKeywords.Any(l => k.Equals(l) || k.StartsWith(l + "|"))),
            argIsVariantEditable);
      }

      /// <summary>
      /// Runs argOperation on every distinct, non-skipped variant of all flattened collections
      /// except trash, counting successes and failures, and returns AllModified, SomeModified or
      /// NoneModified with a comma-separated list of the image names that failed.
      /// </summary>
      private Tuple<BulkOperationResult, StringBuilder> BulkOperation(Func<IVariant, bool> argOperation, Func<IVariant, bool> argSkipVariant, Func<IVariant, bool> argIsVariantEditable)
      {
         // With no collections the result is AllModified with a null builder, while every later
         // return carries a builder, possibly empty; callers must accept both.
         if (Collections.Count == 0)
         {
            return new Tuple<BulkOperationResult, StringBuilder>(BulkOperationResult.AllModified, null);
         }

         var successfullyModified = 0;
         var failedBecauseNonEditable = 0;

         //Try keyword operations on all variants in document
         var nonEditableVariants = new StringBuilder();
         // GetAllCollections can reach the same variant through several collections, for example a
         // special folder and an album, so variants are processed once per PersistentId.
         var processedVariantIDs = new HashSet<long>();
         foreach (ICollection col in GetAllCollections(false, true))
         {
            foreach (IVariant v in col.GetAllVariants())
            {
               if (v == null)
               {
                  continue;
               }

               // The image is read once for the failure log and name list; a null image logs and
               // lists an empty name.
               var image = v.Image;

               var id = v.PersistentId;
               if (processedVariantIDs.Contains(id))
               {
                  continue;
               }

               processedVariantIDs.Add(id);

               // Skipped variants count neither as modified nor as failed, so a document in which
               // no variant carries the keyword yields AllModified.
               if (argSkipVariant(v))
               {
                  continue;
               }

               // A variant that is editable but whose operation returns false is counted and
               // listed exactly like a read-only one.
               if (argIsVariantEditable(v))
               {
                  if (argOperation(v))
                  {
                     successfullyModified++;
                  }
                  else
                  {
                     Log.LogLineApplication("Session.BulkOperation failed: " + image?.DisplayNameWithExtension);
                     nonEditableVariants.Append(image?.DisplayNameWithExtension).Append(", ");
                     failedBecauseNonEditable++;
                  }
               }
               else
               {
                  Log.LogLineApplication("Session.BulkOperation read only: " + image?.DisplayNameWithExtension);
                  nonEditableVariants.Append(image?.DisplayNameWithExtension).Append(", ");
                  failedBecauseNonEditable++;
               }
            }
         }

         // Removes the trailing separator: "a.jpg, b.jpg, " becomes "a.jpg, b.jpg". An empty
         // builder is left alone.
         if (nonEditableVariants.Length > 1)
         {
            nonEditableVariants.Length -= 2;
         }

         Log.LogLineApplication($"Session.BulkOperation: notModifiedCount={failedBecauseNonEditable} modifiedCount={successfullyModified}");
         // Worked cases: 4 modified and 0 failed gives AllModified, 0 modified and 2 failed gives
         // NoneModified, 3 modified and 1 failed gives SomeModified.
         if (failedBecauseNonEditable == 0)
         {
            return Tuple.Create(BulkOperationResult.AllModified, nonEditableVariants);
         }

         if (successfullyModified == 0)
         {
            return Tuple.Create(BulkOperationResult.NoneModified, nonEditableVariants);
         }

         return Tuple.Create(BulkOperationResult.SomeModified, nonEditableVariants);
      }

      #endregion

      #region ICollectionsCollection

      /// <summary>
      /// Keeps dependants in step with the top-level collection list: smart collections follow
      /// added and removed collections, and favorite folder changes are announced through
      /// SessionFavoritesChanged.
      /// </summary>
      private void OnCollectionsCollectionChanged(object argSender,
                                                  NotifyCollectionChangedEventArgs argNotifyCollectionChangedEventArgs)
      {
         // Every smart collection in the document is updated; only Add and Remove are handled, and
         // NewItems or OldItems are read only inside the matching case.
         foreach(var collection in Collections.OfType<SessionSmartCollection>())
         {
            switch (argNotifyCollectionChangedEventArgs.Action)
            {
               case NotifyCollectionChangedAction.Add:
                  collection.AddCollectionsToFollow(argNotifyCollectionChangedEventArgs.NewItems.OfType<Collection>());
                  break;
               case NotifyCollectionChangedAction.Remove:
                  collection.RemoveCollectionsToFollow(argNotifyCollectionChangedEventArgs.OldItems.OfType<Collection>());
                  break;
            }
         }

         // Added folder collections are subscribed for path changes and removed ones unsubscribed,
         // so a removed favorite no longer raises notifications; both kinds are reported as
         // affected paths.
         var affectedPaths = new List<IPathProvider>();
         if (argNotifyCollectionChangedEventArgs.NewItems != null)
         {
            foreach (var newItem in argNotifyCollectionChangedEventArgs.NewItems.OfType<FolderCollection>())
            {
               affectedPaths.Add(newItem);
               newItem.PropertyChanged += OnFavoriteFolderPropertyChanged;
            }
         }

         if (argNotifyCollectionChangedEventArgs.OldItems != null)
         {
            foreach (var oldItem in argNotifyCollectionChangedEventArgs.OldItems.OfType<FolderCollection>())
            {
               affectedPaths.Add(oldItem);
               oldItem.PropertyChanged -= OnFavoriteFolderPropertyChanged;
            }
         }

         // A change that involves no folder collection raises no favorites event.
         if (affectedPaths.Count == 0)
         {
            return;
         }

         NotifyFavoritesChanged(affectedPaths);
      }

      /// <summary>
      /// Only a change of AbsoluteFileSystemPath is reported, with the sender as the single
      /// affected path.
      /// </summary>
      private void OnFavoriteFolderPropertyChanged(object argSender, PropertyChangedEventArgs argE)
      {
         if (argE.PropertyName != nameof(IPathProvider.AbsoluteFileSystemPath))
         {
            return;
         }

         NotifyFavoritesChanged(new[] { (IPathProvider)argSender });
      }

      /// <summary>
      /// Exceptions thrown by subscribers are tracked and logged rather than rethrown, so the
      /// collection change or property change that triggered the notification carries on.
      /// </summary>
      private void NotifyFavoritesChanged(IEnumerable<IPathProvider> argAffectedPaths)
      {
         try
         {
            SessionFavoritesChanged.RaiseEvent(this, new SessionFavoritesChangedEventArgs(argAffectedPaths));
         }
         catch (Exception exception)
         {
            UserAnalyticsMonitor.TrackException(false, exception, "Session : Favorites : Notify Favorites Changed");
            Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE,
                        $"ERROR : Exception during favorites change notification : {exception} - {exception.Message}");
         }
      }

      #endregion

      #region ICollectionsProvider

      /// <summary>
      /// The precached thumbnail file is located from the image's directory, file name and the
      /// variant's UUID and deleted before the base removal; for a null variant or image only the
      /// base removal runs.
      /// </summary>
      public override void RemoveVariant(IPersistencyVariant briviVelVariant)
      {
         if (briviVelVariant != null)
         {
            var image = briviVelVariant.Image;
            if (image != null)
            {
               var path = SessionFileLocationsProvider.GetPrecachedThumbnailPath(image.PathToImageDirectory, image.FileName, briviVelVariant.UUID);
               ThumbnailCacheOnDisk.DeleteThumbnailFromDisk(path);
            }
         }

         base.RemoveVariant(briviVelVariant);
      }

      /// <summary>
      /// Runs only for a freshly created database. It adds two smart collections: one with empty
      /// criteria, SearchCriteria(false), titled as all images, and one from the rating preset with
      /// value 5; each is added only if CanAddCollection allows it, and the session is marked dirty
      /// so they get saved.
      /// </summary>
      private void AddCollectionsForNewDocument()
      {
         var autoAlbumAll = new SessionSmartCollection(I18N.SMART_ALBUM_ALL_IMAGES_TITLE, new SearchCriteria(false), this, null, null, SearchEngine);

         if (CanAddCollection(autoAlbumAll))
         {
            AddCollection(autoAlbumAll, null, true);
         }

         var criteria = SearchManager.CreateFromPreset(FiltersPresetsType.All_6_starsRating, 5);
         var _5stars = new SessionSmartCollection(I18N.SMART_ALBUM_RATED_FIVE_TITLE, criteria, this, null, null, SearchEngine);

         if (CanAddCollection(_5stars))
         {
            AddCollection(_5stars, null, true);
         }

         IsDirty = true;
      }

      #endregion

      #region Plumbers / Root project collection

      /// <summary>
      /// The names must match the case labels in OnRootProjectCollectionPropertyChanged exactly;
      /// each replayed event sets the matching folder collection property from the root project's
      /// current provider, or null when that provider is missing.
      /// </summary>
      private void InitializeRootProjectProperties()
      {
         var propertyNames = new[]
                             {
                                "CaptureLocationProvider", "OutputLocationProvider", "SelectsLocationProvider",
                                "TrashLocationProvider"
                             };
         foreach (var propertyName in propertyNames)
         {
            OnRootProjectCollectionPropertyChanged(RootProject,
                                                   new PropertyChangedEventArgs(propertyName));
         }
      }

      #endregion

      #region PropertySet

      /// <summary>
      /// Holds the four special folder collections by property name; setting a value raises
      /// PropertyChanged through OnPropertySetPropertyChanged.
      /// </summary>
      private IPropertySet PropertySet { get; }

      /// <summary>
      /// The private setters are used only while loading, in AddInternalLoadedCollection; otherwise
      /// the value is written by OnRootProjectCollectionPropertyChanged.
      /// </summary>
      public IFolderCollection CaptureFolderCollection
      {
         get { return PropertySet.GetValue<IFolderCollection>("CaptureFolderCollection"); }
         private set
         {
            PropertySet.SetValue("CaptureFolderCollection", value);
         }
      }

      public IFolderCollection OutputFolderCollection
      {
         get { return PropertySet.GetValue<IFolderCollection>("OutputFolderCollection"); }
         private set
         {
            PropertySet.SetValue("OutputFolderCollection", value);
         }
      }

      public IFolderCollection SelectsFolderCollection
      {
         get { return PropertySet.GetValue<IFolderCollection>("SelectsFolderCollection"); }
         private set
         {
            PropertySet.SetValue("SelectsFolderCollection", value);
         }
      }

      public IFolderCollection TrashFolderCollection
      {
         get { return PropertySet.GetValue<IFolderCollection>("TrashFolderCollection"); }
         private set
         {
            PropertySet.SetValue("TrashFolderCollection", value);
         }
      }

      /// <summary>
      /// Forwarding with argSetAsDirty true means each special folder change marks the session
      /// dirty and also goes through the recent-collection handling in OnPropertyChanged.
      /// </summary>
      private void OnPropertySetPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         OnPropertyChanged(e, true);
      }

      /// <summary>
      /// A null provider yields null, which clears the special folder property when a location is
      /// removed; otherwise the folder collection is taken from the cache by the provider's
      /// persistency data, with the same true flag that InsertLoadedCollection uses.
      /// </summary>
      private IFolderCollectionBase FolderCollectionFromLocationProvider(FolderLocation pathProvider)
      {
          if( pathProvider != null )
         {
             return FolderCollection.CreateOrGetExistingFromCache(pathProvider.PersistencyLocationDataProxy, this, SearchEngine, true);
         }

         return null;
      }

      #endregion

      #region Recents Collections

      /// <summary>
      /// Only folder collections on non-ejectable media are remembered. Remove followed by Add
      /// moves a known entry to the end: [A, B, C] visiting A gives [B, C, A]. With ten entries,
      /// adding an eleventh drops the oldest at index 0.
      /// </summary>
      public void AddToRecentCollectionsList(ICollection c)
      {
         var folderCollection = c as FolderCollection;
         if (folderCollection == null)
         {
            return;
         }

         var isEjectable = MediaEjector.IsEjectable(folderCollection.Folder?.FileSystemPath);
         if (isEjectable)
         {
            return;
         }

         lock (mRecentCollectionsList)
         {
            mRecentCollectionsList.Remove(c);
            mRecentCollectionsList.Add(c);

            while( mRecentCollectionsList.Count > 10)
            {
               mRecentCollectionsList.RemoveAt(0);
            }
         }
      }

      /// <summary>
      /// Entries stay in the list but are hidden when they are currently one of the special folders
      /// or already a top-level collection. Because this is an iterator, the lock is taken on the
      /// first MoveNext and held until enumeration ends or the enumerator is disposed.
      /// </summary>
      public IEnumerable<ICollection> RecentCollections
      {
         get
         {
            lock(mRecentCollectionsList)
            {
               foreach (var col in mRecentCollectionsList)
               {
                  if (SelectsLocationProvider != null && col == SelectsFolderCollection)
                  {
                     continue;
                  }

                  if (TrashLocationProvider != null && col == TrashFolderCollection)
                  {
                     continue;
                  }

                  if (OutputLocationProvider != null && col == OutputFolderCollection)
                  {
                     continue;
                  }

                  if (CaptureLocationProvider != null && col == CaptureFolderCollection)
                  {
                     continue;
                  }

                  if (Collections.Contains(col))
                  {
                     continue;
                  }
                  yield return col;
               }
            }
         }
      }

      /// <summary>
      /// Selecting or serving a non-null collection records it as recent before the base class
      /// handles the change; other properties go straight to the base.
      /// </summary>
      protected override void OnPropertyChanged(PropertyChangedEventArgs argE, bool argSetAsDirty = true)
      {
         switch (argE.PropertyName)
         {
            case nameof(PrimarySelectedCollection):
               if (PrimarySelectedCollection == null)
               {
                  break;
               }

               AddToRecentCollectionsList(PrimarySelectedCollection);
               break;

            case nameof(ServedCollection):
               if (ServedCollection != null)
               {
                  AddToRecentCollectionsList(ServedCollection);
               }
               break;
         }
         base.OnPropertyChanged(argE, argSetAsDirty);
      }

      #endregion
      /// <summary>
      /// When the folder collection cannot be created, or creation returns null, SelectOnly
      /// receives null.
      /// </summary>
      public void SelectFolder(IDirectoryInfo argFolder, int argCollectionSelectionOrigin = -1, object argSelector = null, bool argEnsureVisibility = false)
      {
         var creationParameters = CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(argFolder);
         ISelectedCollection selectedCollection = null;
         if (CanCreateCollection<IFolderCollection>(creationParameters))
         {
            var newCollection = CreateCollection<IFolderCollection>(creationParameters);
            if (newCollection != null)
            {
               selectedCollection = CollectionSelectionFactory.CreateCollectionSelection(newCollection);
            }
         }
         SelectOnly(selectedCollection);
      }

      /// <summary>
      /// A blank image directory returns null; otherwise a folder collection for that directory is
      /// requested through CreateCollection without a prior CanCreateCollection check.
      /// </summary>
      public override ICollection GetFolderCollectionForImage(IImage argImage)
      {
         var path = argImage.PathToImageDirectory;
         if (string.IsNullOrWhiteSpace(path))
         {
            return null;
         }

         var creationParameters = CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(path);

         return CreateCollection<IFolderCollection>(creationParameters);
      }

      #region Session Folders

      /// <summary>
      /// Used as the create callback for SessionFolderCollectionHelper. The new collection is added
      /// under its parent session folder collection, found by path, or under RootCollection; any
      /// exception is logged and not passed back to the helper.
      /// </summary>
      private void CreateSessionFolderCollection(string argPath)
      {
         try
         {
            var creationParameters = CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(argPath);
            var sessionFolderCollection = CreateCollection<ISessionFolderCollection>(creationParameters);
            var parentSessionFolderCollection = GetParentSessionFolderCollection(argPath);
            if (parentSessionFolderCollection.CanAddCollection(sessionFolderCollection))
            {
               parentSessionFolderCollection.AddCollection(sessionFolderCollection, null, true);
            }
         }
         catch (Exception exception)
         {
            Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.GENERIC, "Failed to create session folder collection for " + argPath + " because of " + exception.Message);
         }
      }

      /// <summary>
      /// Used as the can-create callback: with session folders off it is always false; otherwise it
      /// applies the ISessionFolderCollection rule in CanCreateCollectionInternal.
      /// </summary>
      private bool CanCreateSessionFolderCollection(string argPath)
      {
         if (!m_appSettingsBridge.SessionFoldersEnabled)
         {
            return false;
         }

         var creationParameters = CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(argPath);
         return CanCreateCollection<ISessionFolderCollection>(creationParameters);
      }

      /// <summary>
      /// Both creation entry points pass the same callbacks and the paths of all existing session
      /// folder collections, read at call time; they differ only in the second flag given to the
      /// helper.
      /// </summary>
      public void CreateAllSessionFolderCollections(string argParentPath)
      {
         SessionFolderCollectionHelper.CreateAllCollections(argParentPath, false, GetAllSessionFolderCollectionPaths(), CanCreateSessionFolderCollection, CreateSessionFolderCollection);
      }

      public void CreateAllChildrenSessionFolderCollections(string argParentPath)
      {
         SessionFolderCollectionHelper.CreateAllCollections(argParentPath, true, GetAllSessionFolderCollectionPaths(), CanCreateSessionFolderCollection, CreateSessionFolderCollection);
      }

      /// <summary>
      /// Deleting first means the path list computed for the creation step no longer contains the
      /// collections just removed.
      /// </summary>
      public void UpdateSessionFolderCollections(string argParentPath)
      {
         DeleteNotNeededSessionFolderCollections(argParentPath);
         SessionFolderCollectionHelper.CreateAllCollections(argParentPath, true, GetAllSessionFolderCollectionPaths(), CanCreateSessionFolderCollection, CreateSessionFolderCollection);
      }

      /// <summary>
      /// Nothing happens when there is no trash folder collection; otherwise the helper is given
      /// every nested session folder collection and the delete callback.
      /// </summary>
      public void DeleteTrashSessionFolderCollection()
      {
         if (TrashFolderCollection == null)
         {
            return;
         }

         SessionFolderCollectionHelper.DeleteTrashFolderCollection(Collections.OfType<ISessionFolderCollection>().FlattenAllCollections(), DeleteSessionFolderCollection, TrashFolderCollection);
      }

      /// <summary>
      /// Output hierarchy collections are removed only when an output location exists and the
      /// output hierarchy setting is off.
      /// </summary>
      public void DeleteOutputFoldersHierarchyFolderCollections()
      {
         if (OutputLocationProvider == null || m_appSettingsBridge.SessionOutputHierarchyEnabled)
         {
            return;
         }

         SessionFolderCollectionHelper.DeleteOutputFoldersHierarchyCollections(Collections.OfType<ISessionFolderCollection>().FlattenAllCollections(), DeleteSessionFolderCollection, OutputLocationProvider.AbsoluteFileSystemPath);
      }

      /// <summary>
      /// Collections under the old path are cleaned up before creation runs for the new path with
      /// the flag false, the same flag CreateAllSessionFolderCollections passes.
      /// </summary>
      public void RenameSessionFolderCollection(string argOldPath, string argNewPath)
      {
         DeleteNotNeededSessionFolderCollections(argOldPath);
         SessionFolderCollectionHelper.CreateAllCollections(argNewPath, false, GetAllSessionFolderCollectionPaths(), CanCreateSessionFolderCollection, CreateSessionFolderCollection);
      }

      /// <summary>
      /// Candidates are the given collection and all of its nested session folder collections. The
      /// output path is passed only when the output hierarchy setting is off, and null otherwise;
      /// the trash collection is always passed.
      /// </summary>
      public void DeleteNotNeededSessionFolderCollections(ISessionFolderCollection argParentCollection)
      {
         SessionFolderCollectionHelper.DeleteNotNeededCollections(argParentCollection.Collections.OfType<ISessionFolderCollection>().FlattenAllCollections().Concat(new[] { argParentCollection }), DeleteSessionFolderCollection, TrashFolderCollection,
                                                                  m_appSettingsBridge.SessionOutputHierarchyEnabled ? null : OutputLocationProvider?.AbsoluteFileSystemPath);
      }

      /// <summary>
      /// Considers every session folder collection in the document, with the same trash and output
      /// arguments as the overload above.
      /// </summary>
      public void DeleteNotNeededSessionFolderCollections(string argParentPath)
      {
         SessionFolderCollectionHelper.DeleteNotNeededCollections(Document.Collections.OfType<ISessionFolderCollection>().FlattenAllCollections(), DeleteSessionFolderCollection, TrashFolderCollection,
                                                                  m_appSettingsBridge.SessionOutputHierarchyEnabled ? null : OutputLocationProvider?.AbsoluteFileSystemPath);
      }

      /// <summary>
      /// An exception ends the loop, so later collections are not deleted; it is only logged.
      /// </summary>
      public void DeleteAllSessionFolderCollections()
      {
         try
         {
            foreach (var sessionFolderCollection in Collections.OfType<ISessionFolderCollection>().FlattenAllCollections())
            {
               DeleteSessionFolderCollection(sessionFolderCollection);
            }
         }
         catch (Exception exception)
         {
            Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.GENERIC, "Session folders: Failed to delete collection due to " + exception.Message);
         }
      }

      /// <summary>
      /// Variants are removed first when the collection allows it. The path is read before
      /// DeleteCollection so the cache entry can still be removed by it afterwards. A collection
      /// without a ParentCollection is deleted from the parent found by path, which is
      /// RootCollection when no session folder matches.
      /// </summary>
      private void DeleteSessionFolderCollection(ISessionFolderCollection argCollectionToDelete)
      {
         var allVariantsInCollectionToDelete = argCollectionToDelete.GetAllVariants().NoNulls();
         if (argCollectionToDelete.CanRemoveVariants(allVariantsInCollectionToDelete))
         {
            argCollectionToDelete.RemoveVariants(allVariantsInCollectionToDelete);
         }

         var absoluteFileSystemPath = argCollectionToDelete.AbsoluteFileSystemPath;

         var collectionParent = argCollectionToDelete.ParentCollection != null ? argCollectionToDelete.ParentCollection : GetParentSessionFolderCollection(argCollectionToDelete.AbsoluteFileSystemPath);
         collectionParent.DeleteCollection(argCollectionToDelete);
         ((IFolderCollectionBase)argCollectionToDelete).RemoveFromCache(absoluteFileSystemPath);
      }

      /// <summary>
      /// Paths of all nested session folder collections, used to build the helper's list of
      /// existing paths.
      /// </summary>
      private IEnumerable<string> GetAllSessionFolderCollectionPaths()
      {
         return Document.Collections.OfType<ISessionFolderCollection>().FlattenAllCollections().Select(c => c.AbsoluteFileSystemPath);
      }

      /// <summary>
      /// Empty path gives null. For "S/A/B" the parent directory is "S/A": its session folder
      /// collection is returned if one exists, otherwise RootCollection, which is also returned for
      /// a drive or filesystem root. SingleOrDefault throws if more than one nested collection
      /// matches the parent path.
      /// </summary>
      public ICollection GetParentSessionFolderCollection(string argChildCollectionPath)
      {
         if (argChildCollectionPath.IsNullOrEmpty())
         {
            return null;
         }

         var directoryInfo = new DirectoryInfo(argChildCollectionPath);
         var parentDirectoryInfo = directoryInfo.Parent;
         if (parentDirectoryInfo == null)
         {
            return RootCollection;
         }

         var parentFolderPathProvider = parentDirectoryInfo.FullName.ToIPathProvider(true);
         var parentFolderCollection = Collections.OfType<ISessionFolderCollection>().FlattenAllCollections().SingleOrDefault(collection => collection.ArePathsEqual(parentFolderPathProvider));
         if (parentFolderCollection == null)
         {
            return RootCollection;
         }

         return parentFolderCollection;
      }

      #endregion

      #region Favorite Folders

      /// <summary>
      /// False for read-only sessions and for null, invalid, unresolved or already present paths.
      /// </summary>
      public bool CanAddToSessionFolders(IPathProvider argPath)
      {
         if (IsReadonly)
         {
            return false;
         }

         return argPath != null && argPath.IsValidPath && argPath.IsPathResolved && !IsSessionFolder(argPath);
      }

      /// <summary>
      /// Searches nested session folder collections, whereas IsFavoriteFolder looks only at
      /// top-level folder collections.
      /// </summary>
      public bool IsSessionFolder(IPathProvider argPath)
      {
         if (argPath == null || !argPath.IsValidPath)
         {
            return false;
         }

         return Collections.OfType<ISessionFolderCollection>().FlattenAllCollections().Any(collection => collection.ArePathsEqual(argPath));
      }

      /// <summary>
      /// Throws InvalidOperationException when CanAddToSessionFolders fails; the collection is
      /// added at top level and its keywords are added to the library asynchronously.
      /// </summary>
      public void AddToSessionFolders(IPathProvider argPath)
      {
         if (!CanAddToSessionFolders(argPath))
         {
            throw new InvalidOperationException();
         }

         var creationParameters = CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(argPath.AbsoluteFileSystemPath);
         var sessionFolderCollection = CreateCollection<ISessionFolderCollection>(creationParameters);
         AddCollection(sessionFolderCollection, null, false);
         sessionFolderCollection.AddKeywordsToLibraryAsync();
      }

      public bool CanAddToFavoriteFolders(IPathProvider argPath)
      {
         if (IsReadonly)
         {
            return false;
         }

         // Same rules as CanAddToSessionFolders, but the duplicate test is IsFavoriteFolder.
         return argPath != null && argPath.IsValidPath && argPath.IsPathResolved && !IsFavoriteFolder(argPath);
      }

      public bool IsFavoriteFolder(IPathProvider argPath)
      {
         if (argPath == null || !argPath.IsValidPath)
         {
            return false;
         }
         return Collections.OfType<IFolderCollection>().Any(col => col.ArePathsEqual(argPath));
      }

      public void AddToFavoriteFolders(IPathProvider argPath)
      {
         AddToFavoriteFolders(argPath, null, false);
      }

      /// <summary>
      /// Throws InvalidOperationException when the path cannot be added; argReferenceCollection and
      /// argAddBeforeReferenceCollection decide where the new collection is inserted.
      /// </summary>
      public void AddToFavoriteFolders(IPathProvider argPath, [CanBeNull] ICollection argReferenceCollection, bool argAddBeforeReferenceCollection)
      {
         if (!CanAddToFavoriteFolders(argPath))
         {
            throw new InvalidOperationException();
         }

         var creationParameters = CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(argPath.AbsoluteFileSystemPath);
         var folderCollection = CreateCollection<IFolderCollection>(creationParameters);
         AddCollection(folderCollection, argReferenceCollection, argAddBeforeReferenceCollection);
         folderCollection.AddKeywordsToLibraryAsync();
      }

      /// <summary>
      /// Unlike the overloads above, this one does nothing, without throwing, when the collection
      /// cannot be created or added.
      /// </summary>
      public void AddToFavoriteFolders(string argPath)
      {
         var creationParameters = CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(argPath);
         if (CanCreateCollection<IFolderCollection>(creationParameters))
         {
            var col = CreateCollection<IFolderCollection>(creationParameters);
            if (CanAddCollection(col))
            {
               AddCollection(col, null, true);
            }
         }
      }

      /// <summary>
      /// Compared by reference against the four special folder properties.
      /// </summary>
      private bool IsSpecialSessionFolderCollection(ICollection argCollection)
      {
         return CaptureFolderCollection == argCollection || SelectsFolderCollection == argCollection || OutputFolderCollection == argCollection || TrashFolderCollection == argCollection;
      }

      /// <summary>
      /// Matching top-level folder collections that are special folders are only detached from the
      /// root project, since their properties still reference them; all others have keyword loading
      /// cancelled, are deleted and are removed from the cache by their saved path.
      /// </summary>
      public void RemoveFromFavoriteFolders(IPathProvider argPath)
      {
         if (argPath == null || !argPath.IsValidPath)
         {
            return;
         }

         var allCollectionsMatchingPath = Collections.OfType<IFolderCollection>().Where(col => col.ArePathsEqual(argPath)).ToArray();

         var collectionsToRemoveCompletely = allCollectionsMatchingPath.Where(col => !IsSpecialSessionFolderCollection(col)).ToArray();
         var collectionsToHide = allCollectionsMatchingPath.Except(collectionsToRemoveCompletely).ToArray();

         foreach (var collectionToRemoveCompletely in collectionsToRemoveCompletely)
         {
            var path = collectionToRemoveCompletely.AbsoluteFileSystemPath;
            collectionToRemoveCompletely.CancelAddKeywordsToLibrary();
            DeleteCollection(collectionToRemoveCompletely);
            ((IFolderCollectionBase) collectionToRemoveCompletely).RemoveFromCache(path);
         }

         foreach (var collectionToHide in collectionsToHide)
         {
            RootProject.RemoveCollection(collectionToHide as Collection);
         }
      }

      /// <summary>
      /// Raised by NotifyFavoritesChanged with the folder collections that were added, removed or
      /// moved on disk.
      /// </summary>
      public event EventHandler<SessionFavoritesChangedEventArgs> SessionFavoritesChanged;

      #endregion

      #region Image moves

      /// <summary>
      /// Does nothing without a selects location or when PrepareImagesForMove leaves no images;
      /// otherwise the images are moved into the selects folder path.
      /// </summary>
      public override void MoveImagesToSelectsCollection(IEnumerable<IImage> argImages)
      {
         if (SelectsLocationProvider == null)
         {
            return;
         }

         var images = PrepareImagesForMove(argImages.ToArray());

         if (!images.Any())
         {
            return;
         }

         OperationsProvider.MoveImages(this, images, SilentModeOptions.None, null, SelectsLocationProvider.AbsoluteFileSystemPath, false, true);
      }

      /// <summary>
      /// Skips the move when there is no selects path or when the selects folder is the primary
      /// selection, which would move images into their own folder. Distinct keeps one entry per
      /// image when several selected variants share it.
      /// </summary>
      public override void MoveSelectedImagesToSelectsCollection(bool argEditMultiple, Action argSelectNextCallback)
      {
         if (string.IsNullOrEmpty(SelectsLocationProvider?.AbsoluteFileSystemPath))
         {
            return;
         }

         if (PrimarySelectedCollection == SelectsFolderCollection)
         {
            return;
         }

         var exploredVariantCollection = SelectionHelper.GetAffectedVariants(this, argEditMultiple, false);
         var imagesAffected = exploredVariantCollection.Select(v => v.Image).Distinct();

         MoveImagesToSelectsCollection(imagesAffected);
      }

      #endregion

      #region Collections management

      public override void AddCollection(ICollection argCollection, ICollection argReferencePoint = null, bool argInsertBeforeReference = true)
      {
         base.AddCollection(argCollection, argReferencePoint, argInsertBeforeReference);
      }

      /// <summary>
      /// The special folder collections count as known even though they need not be in Collections.
      /// </summary>
      protected override bool IsKnownCollection(ICollection argCollection)
      {
         return base.IsKnownCollection(argCollection) || IsSpecialSessionFolderCollection(argCollection);
      }

      public override bool CanGetLocations(IImage argImage)
      {
         return SessionFileLocationsProviderFactory.DefaultInstance.CanGetLocations(argImage);
      }

      public override ALLATO.Core.IFileLocationInfo LocationsFromRawFile(IImage argImage)
      {
         return SessionFileLocationsProviderFactory.DefaultInstance.LocationsFromRawFile(argImage);
      }

      /// <summary>
      /// The root project is bound to this session and its search engine.
      /// </summary>
      protected override SessionRootProjectCollection CreateRootProject()
      {
         return new SessionRootProjectCollection(this, SearchEngine);
      }

      /// <summary>
      /// Maps each location provider change to the matching special folder property; other property
      /// names are ignored. A null provider stores null.
      /// </summary>
      private void OnRootProjectCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case "CaptureLocationProvider":
               var capture = FolderCollectionFromLocationProvider(RootProject.CaptureLocationProvider);
               PropertySet.SetValue("CaptureFolderCollection", capture);
               break;

            case "SelectsLocationProvider":
               var selects = FolderCollectionFromLocationProvider(RootProject.SelectsLocationProvider);
               PropertySet.SetValue("SelectsFolderCollection", selects);
               break;

            case "OutputLocationProvider":
               var output = FolderCollectionFromLocationProvider(RootProject.OutputLocationProvider);
               PropertySet.SetValue("OutputFolderCollection", output);
               break;

            case "TrashLocationProvider":
               var trash = FolderCollectionFromLocationProvider(RootProject.TrashLocationProvider);
               PropertySet.SetValue("TrashFolderCollection", trash);
               break;
         }
      }

      protected override void VerifyMandatoryCollections()
      {
      }

      #endregion

      public override BriviVelDocumentType DocumentType => BriviVelDocumentType.Session;

      #region Collection Creation

      /// <summary>
      /// Returns null when the parameters carry neither a path nor a folder; FolderPath wins over
      /// Folder. For a path, the session folder cache is tried first and the plain folder cache is
      /// the fallback; for a folder object, the session folder cache is tried only when session
      /// folders are enabled. The false flag matches the lookup use in
      /// CreateOrReplaceSpecialFolderCollection, where a non-null result means an existing entry.
      /// </summary>
      public IFolderCollectionBase GetFolderCollection(ICollectionCreationParameters arg)
      {
         if (arg.FolderPath == null && arg.Folder == null)
         {
            return null;
         }

         IFolderCollectionBase folderCollection = null;
         if (arg.FolderPath != null)
         {
            folderCollection = SessionFolderCollection.CreateOrGetExistingFromCache(arg.FolderPath, this, SearchEngine, m_appSettingsBridge.SessionFoldersEnabled, false);
            if (folderCollection == null)
            {
               folderCollection = FolderCollection.CreateOrGetExistingFromCache(arg.FolderPath, this, SearchEngine, false);
            }
         }
         else if (arg.Folder != null)
         {
            if (m_appSettingsBridge.SessionFoldersEnabled)
            {
               folderCollection = SessionFolderCollection.CreateOrGetExistingFromCache(arg.Folder, this, SearchEngine, m_appSettingsBridge.SessionFoldersEnabled, false);
            }
            if (folderCollection == null)
            {
               folderCollection = FolderCollection.CreateOrGetExistingFromCache(arg.Folder, this, SearchEngine, false);
            }
         }

         return folderCollection;
      }

      /// <summary>
      /// Smart collections need a non-empty name and folder collections a path or folder object; a
      /// folder request without either falls through to the base rule. Session folder collections
      /// are decided by the helper from the trash collection and, only when the output hierarchy
      /// setting is off, the output path.
      /// </summary>
      protected override bool CanCreateCollectionInternal(Type argRequestedType, ICollectionCreationParameters arg)
      {
         if (argRequestedType == typeof(ISmartCollection))
         {
            return arg != null && !string.IsNullOrEmpty(arg.Name);
         }

         if (argRequestedType == typeof(IFolderCollection))
         {
            if (arg != null && (arg.FolderPath != null || arg.Folder != null))
            {
               return true;
            }
         }

         if (argRequestedType == typeof(ISessionFolderCollection))
         {
            return SessionFolderCollectionHelper.CanCreateCollection(arg, TrashFolderCollection, m_appSettingsBridge.SessionOutputHierarchyEnabled ? null : OutputLocationProvider?.AbsoluteFileSystemPath);
         }

         return base.CanCreateCollectionInternal(argRequestedType, arg);
      }

      /// <summary>
      /// Folder and session folder collections come from their caches with the create flag true;
      /// only the path variants pass the UUID. A smart collection requires non-null arguments and a
      /// non-whitespace name, otherwise it throws. Any other type, or a folder request without path
      /// or folder, goes to the base.
      /// </summary>
      protected override ICollection CreateCollectionInternal(Type argRequestedType, ICollectionCreationParameters arg)
      {
         if (argRequestedType == typeof(IFolderCollection))
         {
            if (arg != null)
            {
               if (arg.FolderPath != null || arg.Folder != null)
               {
                  if (arg.FolderPath != null)
                  {
                     return FolderCollection.CreateOrGetExistingFromCache(arg.FolderPath, this, SearchEngine, true, arg.UUID);
                  }
                  if (arg.Folder != null)
                  {
                     return FolderCollection.CreateOrGetExistingFromCache(arg.Folder, this, SearchEngine, true);
                  }
               }
            }
         }

         if (argRequestedType == typeof(ISessionFolderCollection))
         {
            if (arg != null)
            {
               if (arg.FolderPath != null || arg.Folder != null)
               {
                  if (arg.FolderPath != null)
                  {
                     return SessionFolderCollection.CreateOrGetExistingFromCache(arg.FolderPath, this, SearchEngine, m_appSettingsBridge.SessionFoldersEnabled, true, arg.UUID);
                  }

                  if (arg.Folder != null)
                  {
                     return SessionFolderCollection.CreateOrGetExistingFromCache(arg.Folder, this, SearchEngine, m_appSettingsBridge.SessionFoldersEnabled, true);
                  }
               }
            }
         }

         if (argRequestedType == typeof(ISmartCollection))
         {
            if (arg == null)
            {
               throw new ArgumentNullException(nameof(arg));
            }
            if (string.IsNullOrWhiteSpace(arg.Name))
            {
               throw new ArgumentException("Name");
            }

            return new SessionSmartCollection(arg.Name, arg.SmartCriteria, this, arg.InitialSearchCriteria, arg.InitialFilterCriteria, SearchEngine, arg.UUID);
         }

         return base.CreateCollectionInternal(argRequestedType, arg);
      }

      #endregion

      #region Persistence

      public override bool SetDocumentPersistencyData(IPersistencyDocumentData data)
      {
         base.SetDocumentPersistencyData(data);
         return false;
      }

      public override IPersistencyDocumentData GetDocumentPersistencyData()
      {
         return base.GetDocumentPersistencyData();
      }

      /// <summary>
      /// Order: capture, output, trash and selects folders when set, then the recent collections,
      /// then every collection under RootCollection recursively. Recent collections are saved so
      /// that AddInternalLoadedCollection can put them back in the recent list on load.
      /// </summary>
      public override IEnumerable<ICollection> GetCollectionsToPersist()
      {
         var cols = new List<ICollection>();

         if (CaptureFolderCollection != null)
         {
            cols.Add(CaptureFolderCollection);
         }
         if (OutputFolderCollection != null)
         {
            cols.Add(OutputFolderCollection);
         }
         if (TrashFolderCollection != null)
         {
            cols.Add(TrashFolderCollection);
         }
         if (SelectsFolderCollection != null)
         {
            cols.Add(SelectsFolderCollection);
         }

         //Add recently visited collections
         cols.AddRange(RecentCollections);

         cols.AddRange(GetAllCollectionsWIthChildrenRecursive(RootCollection));

         return cols;
      }

      /// <summary>
      /// Depends only on the collection type, not on the stored data.
      /// </summary>
      protected override bool CanInsertLoadedCollection<T>(IPersistencyCollectionData collectionData)
      {
         return CanContainCollection(typeof(T));
      }

      /// <summary>
      /// Builds the collection type that matches T; folder and session folder collections come from
      /// their caches with the create flag true. A type with no branch yields null, which is
      /// neither added nor returned, and the result is cast back to T.
      /// </summary>
      protected override T InsertLoadedCollection<T>(IPersistencyCollectionData collectionData)
      {
         if (!CanInsertLoadedCollection<T>(collectionData))
         {
            throw new ArgumentException("Collection Type");
         }

         var t = typeof(T);
         ICollection newCollection = null;

         if (t == typeof(IAlbumCollection))
         {
            newCollection = new AlbumCollection(collectionData, this, SearchEngine);
         }

         if (t == typeof(ISmartCollection))
         {
            newCollection = new SessionSmartCollection(collectionData, this, SearchEngine);
         }

         if (t == typeof(IFolderCollection))
         {
            newCollection = FolderCollection.CreateOrGetExistingFromCache(collectionData, this, SearchEngine, true);
         }

         if (t == typeof(ICloudCollection))
         {
            newCollection = new CloudCollection(collectionData, this, SearchEngine);
         }

         if (t == typeof(ISessionFolderCollection))
         {
            newCollection = SessionFolderCollection.CreateOrGetExistingFromCache(collectionData, this, SearchEngine, m_appSettingsBridge.SessionFoldersEnabled, true);
         }

         if (newCollection != null)
         {
            AddInternalLoadedCollection(newCollection, collectionData);
         }

         return newCollection as T; //Will be insert only if it is the right type
      }

      /// <summary>
      /// The collection receives the loaded image before the base class handles it.
      /// </summary>
      public override void InsertLoadedImageIntoCollection(ICollection argCollectionToAddImageTo,
                                                           IPersistencyImage argImage, IStackDatabaseData argStack, ImageCollectionProperties argImageCollectionProperties)
      {
         argCollectionToAddImageTo.InsertLoadedImage(argImage, argStack, argImageCollectionProperties);
         base.InsertLoadedImageIntoCollection(argCollectionToAddImageTo, argImage, argStack, argImageCollectionProperties);
      }

      /// <summary>
      /// Only album collections request fast search statistics; for other collections nothing is
      /// requested.
      /// </summary>
      public override void GetSearchStatsAsync(ICollection argCollection)
      {
         if (argCollection is AlbumCollection)
         {
            SearchEngine.GetSearchStatsFastAsync(argCollection);
         }
      }

      #region Special caching
      /// <summary>
      /// Session images share core images and track their core file.
      /// </summary>
      protected override BriviVelImage.ImageConstructFlags ImageConstructFlags
      {
         get { return BriviVelImage.ImageConstructFlags.ShareCoreImages | BriviVelImage.ImageConstructFlags.TrackCoreFile; }
      }

      /// <summary>
      /// No image path counts as managed by the session document.
      /// </summary>
      protected override bool IsImageInPathDocumentManaged(string imageAbsoluteFileSystemPath)
      {
         return false;
      }
      #endregion

      /// <summary>
      /// Special folders get their fixed indexes first, top-level collections 5 plus their
      /// position, and nested collections their index within the parent plus the parent's own
      /// index, recursively: child 2 of the top-level collection at index 8 gets 10. A collection
      /// found nowhere gets long.MaxValue.
      /// </summary>
      internal override long GetCollectionIndex(Collection collection)
      {
         if (collection == RootCollection)
         {
            return mRootCollectionPersistencyIndex;
         }
         if (collection == CaptureFolderCollection)
         {
            return mCaptureCollectionPersistencyIndex;
         }
         if (collection == OutputFolderCollection)
         {
            return mOutputCollectionPersistencyIndex;
         }
         if (collection == SelectsFolderCollection)
         {
            return mSelectsCollectionPersistencyIndex;
         }
         if (collection == TrashFolderCollection)
         {
            return mTrashCollectionPersistencyIndex;
         }
         if (Collections.Contains(collection))
         {
            return mReservedPersistencyIndexMin + Collections.IndexOf(collection);
         }
         if (collection.ParentCollection != null)
         {
            return collection.ParentCollection.GetChildCollectionIndex(collection) +
                   GetCollectionIndex((Collection)collection.ParentCollection);
         }

         return long.MaxValue;
      }

      /// <summary>
      /// Places a collection read from the database: into the recent list, into a special folder
      /// property, or into the tree under its parent or the root. The order of the checks below
      /// decides which.
      /// </summary>
      private void AddInternalLoadedCollection(ICollection col, IPersistencyCollectionData collectionData)
      {
          // No document key and no parent key at all: the collection is not placed anywhere.
          if (!collectionData.CollectionDocumentPK.HasValue && !collectionData.ParentCollectionPK.HasValue)
         {
             return;
         }

         // Keys that are absent or -1 mark a collection saved only as a recent one; it is put back
         // into the recent list when its folder still exists and is never inserted into the tree.
         if ((!collectionData.CollectionDocumentPK.HasValue || collectionData.CollectionDocumentPK.Value == -1) &&
             (!collectionData.ParentCollectionPK.HasValue || collectionData.ParentCollectionPK.Value == -1))
         {
             if (col is FolderCollection && ((FolderCollection)col).Folder.Exist)
            {
               AddToRecentCollectionsList(col);
            }

            return;
         }

         // A collection the document refuses is not placed anywhere.
         if (!CanAddCollection(col))
         {
             return;
         }

         // Special folders are recognised only when the root project's loaded row is present and
         // the collection has a database row.
         var rootData = RootProject.LoadedData;
         if (rootData != null)
         {
            var persistencyCollection = col as IPersistencyCollection;
             if( persistencyCollection != null && persistencyCollection.DatabaseID != -1)
            {
               var found = false;
               StandardLocationType? location = null;

               // The root row's keys identify which loaded collection is the trash, selects,
               // output or capture folder; Process maps to Output.
               if (persistencyCollection.DatabaseID == rootData.TrashCollectionPK)
               {
                  found = true;
                  location = StandardLocationType.Trash;
               }
               else if (persistencyCollection.DatabaseID == rootData.SelectsCollectionPK)
               {
                  found = true;
                  location = StandardLocationType.Selects;
               }
               else if (persistencyCollection.DatabaseID == rootData.ProcessCollectionPK)
               {
                  found = true;
                  location = StandardLocationType.Output;
               }
               else if (persistencyCollection.DatabaseID == rootData.CaptureCollectionPK)
               {
                  found = true;
                  location = StandardLocationType.Capture;
               }

               // A session folder collection that matched stays in the tree below, while a plain
               // folder collection for the same folder becomes the special folder property and
               // gets the standard location; the session is marked dirty so the new assignment is
               // saved.
               if (found && location.HasValue)
               {
                  if (persistencyCollection is ISessionFolderCollection sessionFolderCollection)
                  {
                     var collectionFolder = sessionFolderCollection.Folder;
                     if (collectionFolder != null)
                     {
                        var folderCollection = FolderCollection.CreateOrGetExistingFromCache(collectionFolder, this, SearchEngine, true);
                        if (folderCollection != null)
                        {
                           // The location has a value whenever this branch runs; the switch maps
                           // Process, already translated to Output above, to the output property.
                           if (location.HasValue)
                           {
                              switch (location.Value)
                              {
                                 case StandardLocationType.Capture:
                                    CaptureFolderCollection = folderCollection;
                                    break;

                                 case StandardLocationType.Selects:
                                    SelectsFolderCollection = folderCollection;
                                    break;

                                 case StandardLocationType.Output:
                                    OutputFolderCollection = folderCollection;
                                    break;

                                 case StandardLocationType.Trash:
                                    TrashFolderCollection = folderCollection;
                                    break;
                              }
                           }

                           SetStandardLocation(folderCollection, location.Value);
                           IsDirty = true;
                        }
                     }
                  }
                  else
                  {
                     if (persistencyCollection is IFolderCollection)
                     {
                        // The folder is the location only, as in the session that saved it, not also a favourite.
                        SetStandardLocation((IFolderCollection)persistencyCollection, location.Value);
                        return;
                     }
                  }
               }
            }
         }
         // Reached by non-special collections and by special session folder collections: the
         // collection goes under its stored parent, or under RootCollection when it has none.
         if (collectionData.ParentCollection != null)
         {
            collectionData.ParentCollection.InsertLoadedCollection(col);
         }
         else
         {
            var persistencyCollection = RootCollection as IPersistencyCollection;
            persistencyCollection?.InsertLoadedCollection(col);
         }
      }

      #endregion

      #region IImage Construction

      /// <summary>
      /// The import time is the current UTC time and the image starts with empty settings.
      /// </summary>
      public override IImage CreateIImage(string argFilename, bool argIsCaptured)
      {
         var importTime = DateTime.UtcNow;

         return ((IBriviVelDocument)this).CreateImageForPath(argFilename, ImageSettings.CreateEmpty, argIsCaptured, importTime);
      }

      #endregion

      #region Image Saving

      /// <summary>
      /// Calls made while the session is disposing or disposed are logged and ignored. A null or
      /// empty sequence queues nothing; otherwise the images are queued as one array, copied unless
      /// an array was passed.
      /// </summary>
      public override void SaveDirtyImages(IEnumerable<IImage> images)
      {
         if (IsDisposing || IsDisposed)
         {
            Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "A call to SaveDirtyImages has been made on the session, while disposing the session, this call will be ignored");
            return;
         }

         var imagesArray = images as IImage[] ?? images?.ToArray();
         if (images == null || !imagesArray.Any())
         {
            return;
         }

         if (!IsDisposing && !IsDisposed)
         {
            try
            {
               mImagesToSaveBlockingCollection.Add(imagesArray);
            }
            catch (Exception ex)
            {
               Log.LogException(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, ex,
                  "Adding images to mImagesToSaveBlockingCollection threw an exception. This could be because we are closing and CompleteAdding() was already called.");
            }
         }
      }

      /// <summary>
      /// Consumes batches until CompleteAdding is called and the queue is empty. Null entries,
      /// images that are not IPersistencyImage and images without loaded settings or without the
      /// SettingsFileDirty bit are skipped.
      /// </summary>
      private void SaveDirtyImagesThreadFunc()
      {
         foreach (var images in mImagesToSaveBlockingCollection.GetConsumingEnumerable())
         {
            if (images == null || !images.Any())
            {
               continue;
            }

            foreach (var image in images)
            {
               if (image == null)
               {
                  continue;
               }

               if (!(image is IPersistencyImage))
               {
                  Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, $"WARNING : Can't save file to database {image}");
                  continue;
               }

               // The image-level SettingsFileDirty bit decides whether the image is saved at all.
               if (image == null || !image.SettingsLoaded || image.Settings == null ||
                   (image.IsDirty & ImageSettings.DirtyEnum.SettingsFileDirty) != ImageSettings.DirtyEnum.SettingsFileDirty)
               {
                  continue;
               }

               try
               {
                  // The settings-level bit is captured before it is cleared, because it alone
                  // decides whether the image file and the database row are written after the
                  // sidecar save.
                  var originalIsDirtyFlag = (image.Settings.IsDirty & ImageSettings.DirtyEnum.SettingsFileDirty) ==
                                            ImageSettings.DirtyEnum.SettingsFileDirty;

                  // Cleared before saving, so a change that sets the bit again during the save is
                  // kept for a later save.
                  image.Settings.IsDirty &= ~ImageSettings.DirtyEnum.SettingsFileDirty;

                  SideCarsPersistency.Save(image, true, false);
                  SyncImageMetadataIfNeeded(image);

                  // Sidecar saving and metadata sync run for every dirty image; writing the image
                  // file and persisting to the database follow only when the settings bit was set.
                  if (originalIsDirtyFlag)
                  {
                     ImagePersistency.WriteToFile(image, AuthorInfo.EngineeringName, null);
                     documentPersistency.PersistImage(image as IPersistencyImage);
                  }
               }
               catch (SideCarsPersistencyException ex)
               {
                  // Setting the bit again lets a later SaveDirtyImages call retry the image. A
                  // mask drawing in progress is logged as a warning; any other sidecar failure
                  // goes to the debug-fail log.
                  image.IsDirty |= ImageSettings.DirtyEnum.SettingsFileDirty;

                  if (ex.Error == SideCarsPersistencyException.ErrorType.DrawingInProgressWhileSavingMask)
                  {
                     Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "Warning: Can't save image settings for '" + image.FullpathFilename + "' due to mask path drawing is in progress. Wait and retry the save at a later point.");
                  }
                  else
                  {
                     Log.LogLineAndDebugFail(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "Can't save image settings for '" + image.FullpathFilename + "' due to sidecars persistency failure. Exception: " + ex.Message);
                  }
               }
               catch (Exception e)
               {
                  Log.LogLineAndDebugFail(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "Can't save image settings for '" + image.FullpathFilename + "'. Exception: " + e.Message);
               }
            }
         }
      }

      #endregion

      #region Delete Images

      /// <summary>
      /// Images of other documents get None. An offline image in an album can only be removed from
      /// the album. A session folder collection returns Trash alone, dropping earlier flags.
      /// Otherwise DeleteFromDisk is combined with RemoveFromCollectionOnly for albums and with
      /// Trash when the image lies outside a resolved trash folder: an available album image
      /// outside trash gets all three.
      /// </summary>
      public override ImageDeletionOptions GetDeletionOptions(IImage argImg, ICollection argCollection)
      {
         if (argImg == null || argImg.Document != this)
         {
            return ImageDeletionOptions.None;
         }

         if (!argImg.IsFileAvailable && argCollection is IAlbumCollection)
         {
            return ImageDeletionOptions.RemoveFromCollectionOnly;
         }

         var result = ImageDeletionOptions.DeleteFromDisk;

         if (argCollection is IAlbumCollection)
         {
            result |= ImageDeletionOptions.RemoveFromCollectionOnly;
         }

         if (argCollection is ISessionFolderCollection)
         {
            return ImageDeletionOptions.Trash;
         }

         var isImageOutsideTrashFolder = argImg.IsFileAvailable && TrashLocationProvider?.IsPathResolved == true &&
                                         !FileSystemUtilities.ArePathsEqual(argImg.PathToImageDirectory, TrashLocationProvider?.AbsoluteFileSystemPath);
         if (isImageOutsideTrashFolder)
         {
            result |= ImageDeletionOptions.Trash;
         }

         return result;
      }

      /// <summary>
      /// Does nothing, leaving the list untouched, when the trash location is missing or
      /// unresolved. The images are copied and the caller's list is cleared; each image is removed
      /// from all collections through an undoable action, and then all of them are moved to the
      /// trash folder in one call.
      /// </summary>
      protected override void TrashImages(List<BriviVelImage> argImages, bool argUnselectImages,
                                          SilentModeOptions argSilentModeOptions,
                                          [CanBeNull] Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>>
                                             argOnDeletionCompleted = null)
      {
         var trashLocation = TrashLocationProvider;
         if (trashLocation == null || !trashLocation.IsPathResolved)
         {
            return;
         }
         var images = argImages.ToArray();
         argImages.Clear();
         foreach (var image in images)
         {
            UndoManager.Do(new RemoveImageFromAllCollectionsAction(image));
         }

         MoveImages(images, trashLocation.AbsoluteFileSystemPath, argSilentModeOptions, true, argUnselectImages, argOnDeletionCompleted);
      }

      /// <summary>
      /// Polls once a second. While the thread is alive and the queue still holds batches, it logs
      /// that saving is slow; once the queue is empty it returns, and first calls CompleteAdding
      /// when asked, which lets the worker thread end.
      /// </summary>
      public override void WaitForDirtyImageSaving(bool argCompleteAddingOnBlockingCollection = false)
      {
         while (!mSaveImagesThread.Join(1000))
         {
            if (!mImagesToSaveBlockingCollection.Any())
            {
               if (argCompleteAddingOnBlockingCollection)
               {
                  mImagesToSaveBlockingCollection.CompleteAdding();
               }
               return;
            }
            Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE,
               "INFO : saving images in session is taking a long time... #1");
         }
      }

      #endregion

      #region Caching

      /// <summary>
      /// LCC handles are cached per sidecar ID with the SideCarLifeSpan lifetime; the ICC
      /// descriptor cache below uses the default lifetime. Both are disposed in
      /// ReleaseManagedResources.
      /// </summary>
      private readonly TimedCache<McSideCarID, SafeLCCSideCarHandle> m_lccHandlesCache = new TimedCache<McSideCarID, SafeLCCSideCarHandle>(SideCarLifeSpan);
      public override SafeLCCSideCarHandle GetLccHandle(ICoreVariant argVariant)
      {
         return GetLccHandle(argVariant, argVariant.Lccid, m_lccHandlesCache);
      }

      private readonly TimedCache<McSideCarID, Utf8Marshaled_IC_MAX_PATH> m_iccHandlesCache = new TimedCache<McSideCarID, Utf8Marshaled_IC_MAX_PATH>();
      public override Utf8Marshaled_IC_MAX_PATH GetIccDescriptor(ICoreVariant argVariant)
      {
         // The ICC descriptor is keyed by the variant's "ColorProfileForPersistency" value.
         return GetIccDescriptor(argVariant, argVariant.GetValue<McSideCarID>("ColorProfileForPersistency"),
            m_iccHandlesCache);
      }

      #endregion

      /// <summary>
      /// Order: capture, selects, output, then trash if requested, then top-level collections that
      /// are neither folder nor session folder collections (flattened on request), then top-level
      /// folder collections unflattened, then session folder collections (flattened on request).
      /// Missing special folders are dropped by NoNulls.
      /// </summary>
      public override IEnumerable<ICollection> GetAllCollections(bool argIncludeTrash, bool argFlattenCollections)
      {
         IEnumerable<Collection> cols = new
            Collection[]{CaptureFolderCollection as Collection,
               SelectsFolderCollection as Collection,
               OutputFolderCollection as Collection};

         if (argIncludeTrash)
         {
            cols = cols.Concat(new[] { TrashFolderCollection as Collection });
         }

         if (Collections != null)
         {
            cols = cols.Concat(argFlattenCollections
               ? Collections.Where(c => !(c is IFolderCollection || c is ISessionFolderCollection)).NoNulls().Flatten(c => c.Collections)
               : Collections.Where(c => !(c is IFolderCollection || c is ISessionFolderCollection)));
         }

         if (Collections != null)
         {
            cols = cols.Concat(Collections.Where(c => c is IFolderCollection));
         }

         if (Collections != null)
         {
            cols = cols.Concat(argFlattenCollections ? Collections.Where(c => c is ISessionFolderCollection).FlattenAllCollections() : Collections.Where(c => c is ISessionFolderCollection));
         }

         return cols.NoNulls();
      }

      /// <summary>
      /// Images of recent collections come first, followed by those the base class knows.
      /// </summary>
      protected override IEnumerable<IImage> GetImagesKnownToDocument()
      {
         var images = GetImagesFromRecentCollections();
         images.AddRange(base.GetImagesKnownToDocument());
         return images;
      }

      private List<IImage> GetImagesFromRecentCollections()
      {
         var images = new List<IImage>();

         if (RecentCollections != null)
         {
            foreach (ICollection col in RecentCollections.NoNulls())
            {
               images.AddRange(col.Images);
            }
         }

         return images;
      }

      #region Dispose

      /// <summary>
      /// Unsubscribes first, then disposes every special, recent and flattened collection, skipping
      /// nulls, then drains and stops the save thread, disposes both caches and the session folders
      /// manager, and releases the base last.
      /// </summary>
      protected override void ReleaseManagedResources()
      {
         documentPersistency.CollectionRemovedSuccess -= InvalidateDataBaseIDForRemovedCollection;

         KeywordLibrary.Updated -= OnKeyworkLibraryUpdated;

         var collections = new List<ICollection>(){
         CaptureFolderCollection,
         SelectsFolderCollection,
         OutputFolderCollection,
         TrashFolderCollection
      };
         collections.AddRange(RecentCollections);
         collections.AddRange(Collections.FlattenAllCollections());

         foreach (var col in collections)
         {
            col?.Dispose();
         }

         // Waits a second at a time; once the queue is empty CompleteAdding lets the worker thread
         // end, and Join then succeeds. Batches still queued are saved first, with a log line for
         // every slow second.
         while (!mSaveImagesThread.Join(1000))
         {
            if (mImagesToSaveBlockingCollection.Count == 0)
            {
               mImagesToSaveBlockingCollection.CompleteAdding();
            }
            Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE,
               "INFO : saving images in session is taking a long time... #2");
         }

         m_lccHandlesCache.Dispose();
         m_iccHandlesCache.Dispose();

         m_sessionFoldersManager?.Dispose();

         base.ReleaseManagedResources();
      }

      #endregion

      #region Verification

      /// <summary>
      /// True only when the image's parent folder equals the trash path; images in subfolders of
      /// trash do not count.
      /// </summary>
      public override bool IsImageTrashed(ICoreImage argImage)
      {
         if (PathHelper.PathEquals(TrashLocationProvider?.AbsoluteFileSystemPath, argImage?.ImageFileNode?.Parent?.FileSystemPath))
         {
            return true;
         }

         return false;
      }

      public override bool IsImageAvailable(ICoreImage argImage)
      {
         return m_imageAvailabilityChecker.IsImageAvailable(argImage);
      }

      public override bool IsImageOffline(ICoreImage argImage)
      {
         return m_imageAvailabilityChecker.IsImageOffline(argImage);
      }

      public override bool IsImagePackageProcessable(ICoreImage argImage)
      {
         return m_imageAvailabilityChecker.IsImagePackageProcessable(argImage);
      }

      /// <summary>
      /// Trashed images are never editable, whatever the checker says.
      /// </summary>
      public override bool IsImageEditable(ICoreImage argImage, FilteredFileTypes argFilter)
      {
         if (IsImageTrashed(argImage))
         {
            return false;
         }

         return m_imageAvailabilityChecker.IsImageEditable(argImage, argFilter);
      }

      public override bool IsImageProcessableToDisk(ICoreImage argImage, FilteredFileTypes argFilter, DeveloperQuality argRequiredQuality = DeveloperQuality.High)
      {
         return m_imageAvailabilityChecker.IsImageProcessableToDisk(argImage, argFilter, argRequiredQuality);
      }

      public override bool IsImageWritable(ICoreImage argImage)
      {
         return m_imageAvailabilityChecker.IsImageWritable(argImage);
      }

      #endregion

      #region Implementation notes

      /// <summary>
      /// Null unless session folders were enabled when the session was constructed.
      /// </summary>
      private readonly SessionFoldersManager m_sessionFoldersManager;

      #endregion

      #region Implementation notes

      private readonly RetrySettings m_saveImagesBeforeMoveRetrySettings;

      #endregion

      #region Session folders observation

      /// <summary>
      /// Needs the session folders manager, so it may be called only when session folders were
      /// enabled at construction; otherwise the field is null.
      /// </summary>
      public void StartObservingFileSystemForSessionFolders()
      {
         m_sessionFoldersManager.StartObservingChanges();
      }

      /// <summary>
      /// False for an empty path, when session folders are off, for the output folder and anything
      /// below it while the output hierarchy setting is off, and for the trash folder itself.
      /// Subfolders of trash stay eligible: with trash "S/Trash", "S/Trash" gives false and
      /// "S/Trash/Old" true.
      /// </summary>
      public bool ShouldPathBePartOfSessionFolders(string argPath)
      {
         if (string.IsNullOrEmpty(argPath))
         {
            return false;
         }

         if (!m_appSettingsBridge.SessionFoldersEnabled)
         {
            return false;
         }

         if (!m_appSettingsBridge.SessionOutputHierarchyEnabled && OutputLocationProvider != null &&
             !string.IsNullOrEmpty(OutputLocationProvider.AbsoluteFileSystemPath) &&
             PathHelper.IsEqualOrDescendantPath(OutputLocationProvider.AbsoluteFileSystemPath, argPath))
         {
            return false;
         }

         if (TrashLocationProvider != null && !string.IsNullOrEmpty(TrashLocationProvider.AbsoluteFileSystemPath) &&
             PathHelper.PathEquals(TrashLocationProvider.AbsoluteFileSystemPath, argPath))
         {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Throws for blank or invalid paths. The first cache call with false only checks whether a
      /// collection already exists; the second creates or gets it with the given UUID. Failure to
      /// create or to set the standard location logs and returns null.
      /// </summary>
      public IFolderCollection CreateOrReplaceSpecialFolderCollection(string argFolderPath, Guid argUuid, StandardLocationType argLocationType)
      {
         if (string.IsNullOrWhiteSpace(argFolderPath))
         {
            throw new ArgumentException("Folder path cannot be null or empty", nameof(argFolderPath));
         }

         var folderPath = new CrossPlatformPath(argFolderPath, false);
         if (!folderPath.IsValidPath)
         {
            throw new ArgumentException("Invalid folder path: " + argFolderPath, nameof(argFolderPath));
         }

         var wasAlreadyExisting = FolderCollection.CreateOrGetExistingFromCache(argFolderPath, this, SearchEngine, false) != null;
         var folderCollection = FolderCollection.CreateOrGetExistingFromCache(argFolderPath, this, SearchEngine, true, argUuid);
         if (folderCollection == null)
         {
            Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "CreateOrReplaceSpecialFolderCollection: Failed to create folder collection for: " + argFolderPath);
            return null;
         }

         if (!SetStandardLocation(folderPath, argLocationType))
         {
            Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "CreateOrReplaceSpecialFolderCollection: Failed to set standard location for: " + argFolderPath);
            return null;
         }

         // Only a collection created by this call goes through RemoveFromFavoriteFolders; once it
         // matches one of the four special properties it is only detached from the root project
         // there, and an ordinary matching favorite is deleted.
         if (!wasAlreadyExisting)
         {
            RemoveFromFavoriteFolders(folderPath);
         }

         return folderCollection;
      }

      #endregion

       #region Session Import
       /// <summary>
       /// Runs in stages: initialization, reading the source database, preprocessing folders and
       /// albums, importing albums and favorites, and a finalization stage that always runs.
       /// Cancellation is checked between steps and surfaces as OperationCanceledException.
       /// </summary>
       public override void ImportSession(DocumentMigrationExtraData argDocumentMigrationExtraData,
     string argSessionDatabasePath, IProjectCollection argDestinationProject = null,
     SessionImportLocalizer? argLocalizer = null, SessionImportFlags argFlags = SessionImportFlags.None,
     ISessionImportProgressSink argProgressSink = null, ISessionImportConflictResolver argConflictResolver = null,
     ISessionImportImageProcessor argImageProcessor = null, CancellationToken argCancellationToken = default)
       {
           var operationHandler =
           new SessionToSessionImportOperationHandler(this, argProgressSink, argConflictResolver, argImageProcessor,
                                                      argLocalizer, argCancellationToken);

           // Working files go to a fixed folder in the system temp path, deleted in the finally
           // block however the import ends.
           var tempDirPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BriviVel");

           try
           {
               var progressToken = operationHandler.StartStage(SessionImportStage.Initialization);

               var sessionContents = new SessionImportContents();

               // The destination path is given to the reader only when importing as a template;
               // otherwise null is passed.
               var destinationSessionFolderPath = argFlags.HasFlag(SessionImportFlags.ImportsAsTemplate)
                    ? Document.Path : null;

               using (var sessionReader = SessionContentsReader.InitializeSessionReader(argSessionDatabasePath,
                                                                                       progressToken, operationHandler.CancellationToken, tempDirPath,
                                                                                       documentPersistency.VersionContentProvider, argDocumentMigrationExtraData,
                                                                                       argDestinationDatabasePath: destinationSessionFolderPath))
               {
                   if (operationHandler.CancellationToken.IsCancellationRequested)
                   {
                       throw new OperationCanceledException();
                   }

                   progressToken = operationHandler.StartStage(SessionImportStage.DatabaseReadout);
                   // The readout stage is split into three sub-operation tokens with the byte
                   // values 50, 25 and 25: index 0 for reading, 1 for folders and 2 for albums.
                   progressToken.Initialize(new byte[] { 50, 25, 25 });

                   // Cancellation passes through unchanged; any other reader failure is tracked,
                   // logged and rethrown as a SessionImportFailedException of type DatabaseReadout
                   // with the original as inner exception.
                   try
                   {
                       sessionReader.ReadSessionContents(sessionContents, progressToken.GetSubOperationToken(0), operationHandler,
                          argDocumentMigrationExtraData);
                   }
                   catch (OperationCanceledException)
                   {
                       throw;
                   }
                   catch (Exception ex)
                   {
                       UserAnalyticsMonitor.TrackException(false, ex, "Session Importer : Database readout failed");
                       Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE,
                              $"ERROR : Exception in session reader reading : {ex} : {ex.Message}");
                       throw new SessionImportFailedException(SessionImportFailedException.FailReasonType.DatabaseReadout,
                                                              null, ex);
                   }
               }

               if (operationHandler.CancellationToken.IsCancellationRequested)
               {
                   throw new OperationCanceledException();
               }

               // Folders are resolved first, so their replacement paths are known when album
               // images are preprocessed.
               PreProcessFolders(progressToken.GetSubOperationToken(1), sessionContents, operationHandler, this.FolderPath);

               // Session folder collections are created for this session's folder and all its
               // children before the albums are processed.
               CreateAllChildrenSessionFolderCollections(this.FolderPath);

               PreProcessAlbums(progressToken.GetSubOperationToken(2), sessionContents, operationHandler, argFlags);

               progressToken = operationHandler.StartStage(SessionImportStage.ImportOfImages);
               progressToken.Initialize(new byte[] { 40, 30, 30 });

               // Only sub-token 1 of the image import stage is passed on here.
               ImportAlbumsIntoSession(sessionContents, operationHandler, progressToken.GetSubOperationToken(1), argFlags);

               // Favorites are added last, after the albums.
               ImportFavoritesIntoSession(sessionContents);

           }

       finally
           {
               // The finalization stage counts a single step: deleting the temp folder. A failed
               // delete is only logged, and the operation handler is terminated last.
               using (var pt = operationHandler.StartStage(SessionImportStage.Finalization))
               {
                   pt.Initialize();

                   pt.SetProgressInformation(0, 1);

                   try
                   {
                       if (Directory.Exists(tempDirPath))
                       {
                           Directory.Delete(tempDirPath, true);
                       }
                   }
                   catch (Exception ex)
                   {
                       Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, $"Session Importer : WARNING : Failed to delete TEMP working directory : {tempDirPath} ({ex} - {ex.Message})");
                   }

                   pt.IncrementFinishedSteps(1);
               }

               operationHandler.Terminate();
           }
       }

       /// <summary>
       /// Load all existing favorite folders collections from session database and detect collection and image paths not resolving to the file system.
       /// </summary>
       /// <param name="argProgressToken">Progress token for reporting progress</param>
       /// <param name="argSessionContents">Collection metadata from session</param>
       /// <param name="argOperationHandler">Operation handler (callbacks, cancellation flag, localizer etc.)</param>
       /// <param name="argCatalogFolderPath"></param>
       private static void PreProcessFolders(OperationProgressToken argProgressToken,
          SessionImportContents argSessionContents,
          SessionImportOperationHandler argOperationHandler, string argCatalogFolderPath)
       {
           // One progress step per folder, counted in the finally block, so skipped folders and
           // thrown exceptions still advance progress.
           using (argProgressToken)
           {
               argProgressToken.Initialize();

               var folders = argSessionContents.Folders;

               argProgressToken.SetProgressInformation(0, folders.Length);

               foreach (var folder in folders)
               {

                   try
                   {
                       if (argOperationHandler.CancellationToken.IsCancellationRequested)
                       {
                           throw new OperationCanceledException();
                       }

                       if (folder.Skip)
                       {
                           continue;
                       }

                       // An invalid or missing path marks the folder skipped without asking the
                       // user.
                       if ((folder.Path == null) || !folder.Path.IsValidPath)
                       {
                           Log.LogLineAndDebugFail("Session Import : ERROR : Favorite folder path is invalid. Ignoring.");
                           folder.Skip = true;
                           continue;
                       }
                       // For an unresolved or missing folder, ignored paths are skipped, and
                       // otherwise the first known replacement that resolves and exists on disk is
                       // applied.
                       if (!folder.Path.IsPathResolved || !Directory.Exists(folder.Path.AbsoluteFileSystemPath))
                       {
                           //If folder is known to be missing (ignored)
                           if (argSessionContents.IsPathIgnored(folder.Path))
                           {
                               folder.Skip = true;
                               continue;
                           }
                           //If folder has already been given a replacement (which happens when folder's parent has already a replacement) then use it
                           foreach (var knownReplacementPath in argSessionContents.GetFolderReplacementPathsSequence(folder.Path))
                           {
                               if (knownReplacementPath.IsPathResolved && Directory.Exists(knownReplacementPath.AbsoluteFileSystemPath))
                               {
                                   argSessionContents.ReplaceCollectionPath(folder, knownReplacementPath);
                                   break;
                               }
                           }
                       }

                       // A still unresolved path is asked about until the user ignores it, cancels
                       // or gives a valid replacement; an invalid or missing replacement is logged
                       // and the prompt repeats.
                       if (!folder.Path.IsPathResolved)
                       {
                           //If folder is known to be missing (ignored)
                           if (argSessionContents.IsPathIgnored(folder.Path))
                           {
                               folder.Skip = true;
                               continue;
                           }

                           //Prompt user for an action (unless paths are ignored)
                           var isResolved = false;

                           do
                           {
                               var conflictResolutionDecision = new SessionImportConflictDescriptor(
                                  SessionImportConflictDescriptor.ConflictResolutionValue.Ignore |
                                  SessionImportConflictDescriptor.ConflictResolutionValue.UseReplacementPath |
                                  SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport);

                               argOperationHandler.GetUnresolvedFolderPathResolution(folder.Path.DisplayPath, conflictResolutionDecision);

                               switch (conflictResolutionDecision.Resolution)
                               {
                                   case SessionImportConflictDescriptor.ConflictResolutionValue.Ignore:
                                       folder.Skip = true;
                                       isResolved = true;
                                       break;
                                   case SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport:
                                       throw new OperationCanceledException();
                                   case SessionImportConflictDescriptor.ConflictResolutionValue.UseReplacementPath:
                                       var replacementPath = new CrossPlatformPath(conflictResolutionDecision.ReplacementPath);
                                       if (!replacementPath.IsValidPath || !Directory.Exists(conflictResolutionDecision.ReplacementPath))
                                       {
                                           Log.LogLineAndDebugFail("Session Importer : WARNING : Provided replacement path is not valid : " + conflictResolutionDecision.ReplacementPath);
                                       }
                                       else
                                       {
                                           // A replacement for a relative path is made relative to
                                           // the catalog folder where possible, so the stored path
                                           // stays relative.
                                           if (folder.Path.IsRelative)
                                           {
                                               replacementPath.MakeRelativeIfPossible(argCatalogFolderPath);
                                           }
                                           argSessionContents.SetFolderReplacementPath(folder.Path, replacementPath);
                                           argSessionContents.ReplaceCollectionPath(folder, replacementPath);
                                           isResolved = true;
                                       }
                                       break;
                                   default:
                                       throw new ArgumentOutOfRangeException("Resolution is unsupported");
                               }
                           } while (!isResolved);
                       }

                       //Figure out if parent folder is marked as missing and skip collection
                       if (folder.Skip || argSessionContents.IsPathIgnored(folder.Path))
                       {
                           folder.Skip = true;
                           continue;
                       }

                       //Check if folder can be used
                       var folderExists = Directory.Exists(folder.Path.AbsoluteFileSystemPath);
                       // A resolved path whose folder is missing gets a wider prompt that also
                       // offers Retry and CreateMissingFolders; both only check the folder again,
                       // and the loop goes on until it exists, is replaced or is ignored.
                       while (!folderExists)
                       {
                           var conflictResolutionDecision = new SessionImportConflictDescriptor(
                              SessionImportConflictDescriptor.ConflictResolutionValue.Ignore |
                              SessionImportConflictDescriptor.ConflictResolutionValue.UseReplacementPath |
                              SessionImportConflictDescriptor.ConflictResolutionValue.Retry |
                              SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport |
                              SessionImportConflictDescriptor.ConflictResolutionValue.CreateMissingFolders);

                           argOperationHandler.GetMissingFolderResolution(folder.Path.AbsoluteFileSystemPath, conflictResolutionDecision);

                           switch (conflictResolutionDecision.Resolution)
                           {
                               case SessionImportConflictDescriptor.ConflictResolutionValue.Ignore:
                                   folder.Skip = true;
                                   folderExists = true;
                                   break;
                               case SessionImportConflictDescriptor.ConflictResolutionValue.Retry:
                               case SessionImportConflictDescriptor.ConflictResolutionValue.CreateMissingFolders:
                                   folderExists = Directory.Exists(folder.Path.AbsoluteFileSystemPath);
                                   break;
                               case SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport:
                                   throw new OperationCanceledException();
                               case SessionImportConflictDescriptor.ConflictResolutionValue.UseReplacementPath:
                                   var replacementPath = new CrossPlatformPath(conflictResolutionDecision.ReplacementPath);
                                   if (!replacementPath.IsValidPath || !Directory.Exists(conflictResolutionDecision.ReplacementPath))
                                   {
                                       Log.LogLineAndDebugFail("Session Importer : WARNING : Provided replacement path is not valid : " + conflictResolutionDecision.ReplacementPath);
                                   }
                                   else
                                   {
                                       if (folder.Path.IsRelative)
                                       {
                                           replacementPath.MakeRelativeIfPossible(argCatalogFolderPath);
                                       }
                                       argSessionContents.SetFolderReplacementPath(folder.Path, replacementPath);
                                       argSessionContents.ReplaceCollectionPath(folder, replacementPath);
                                       folderExists = true;
                                   }
                                   break;
                           }
                       }
                   }
                   finally
                   {
                       argProgressToken.IncrementFinishedSteps(1);
                   }
               }
           }
       }

       /// <summary>
       /// Load all existing albums collections from session database and detect collection and image paths not resolving to the file system.
       /// </summary>
       /// <param name="argProgressToken">Progress token for reporting progress</param>
       /// <param name="argSessionContents">Collection metadata from session</param>
       /// <param name="argOperationHandler">Operation handler (callbacks, cancellation flag, localizer etc.)</param>
       /// <param name="argFlags"></param>
       private static void PreProcessAlbums(OperationProgressToken argProgressToken,
                      SessionImportContents argSessionContents,
                      SessionToSessionImportOperationHandler argOperationHandler, SessionImportFlags argFlags)
       {
           using (argProgressToken)
           {
               var albums = argSessionContents.Albums;

               // One progress step per album, all with the value 1.
               var progressStepsPerCollection = new byte[albums.Length];

               for (var i = albums.Length - 1; i >= 0; i--)
               {
                   progressStepsPerCollection[i] = 1;
               }

               argProgressToken.Initialize(progressStepsPerCollection);

               for (var i = 0; i < albums.Length; i++)
               {
                   var album = albums[i];
                   if (argOperationHandler.CancellationToken.IsCancellationRequested)
                   {
                       throw new OperationCanceledException();
                   }

                   using (var albumProgressToken = argProgressToken.GetSubOperationToken(i))
                   {
                       // Smart albums hold no images of their own and are skipped; their sub-token
                       // is still disposed by the using block.
                       if (album.CollectionType == SessionImportContents.Collection.Type.SmartAlbum)
                       {
                           continue;
                       }
                       albumProgressToken.Initialize();

                       SessionImportContents.Image[] images;
                       // Template imports keep the album structure without images.
                       if (argFlags.HasFlag(SessionImportFlags.ImportsAsTemplate))
                       {
                           images = new SessionImportContents.Image[0];
                       }
                       else
                       {
                           images = argSessionContents.GetImagesInCollection(album);
                       }


                       albumProgressToken.SetProgressInformation(0, images.Length);

                       foreach (var image in images)
                       {
                           try
                           {
                               if (argOperationHandler.CancellationToken.IsCancellationRequested)
                               {
                                   throw new OperationCanceledException();
                               }

                               // An image shared by several albums is preprocessed once; later
                               // albums see PreProcessed and skip it.
                               if (image.Skip || image.PreProcessed)
                               {
                                   continue;
                               }

                               if ((image.Location == null) || !image.Location.IsValidPath)
                               {
                                   Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "Session Importer : Image with invalid path found, skiping " + image.FileName);
                                   image.Skip = true;
                                   continue;
                               }

                               if (image.Skip)
                               {
                                   continue;
                               }

                               // A missing image in an ignored folder is skipped; otherwise the
                               // folder's known replacements are tried, taking the first where the
                               // file exists and is a format ImageCoreImage can handle.
                               if (!image.Location.IsPathResolved || !File.Exists(System.IO.Path.Combine(image.Location.AbsoluteFileSystemPath, image.FileName)))
                               {
                                   //If image path is known to be missing (ignored)
                                   if (argSessionContents.AreImagesInPathIgnored(image.Location))
                                   {
                                       image.Skip = true;
                                       continue;
                                   }

                                   foreach (var replacementImagePath in argSessionContents.GetFolderReplacementPathsSequence(image.Location))
                                   {
                                       if (replacementImagePath.IsPathResolved)
                                       {
                                           var possibleNewImagePath = System.IO.Path.Combine(replacementImagePath.AbsoluteFileSystemPath, image.FileName);
                                           if (File.Exists(possibleNewImagePath) && ImageCoreImage.CanHandle(possibleNewImagePath))
                                           {
                                               argSessionContents.ReplaceImagePath(image, replacementImagePath, image.FileName);
                                               break;
                                           }
                                       }
                                   }
                               }

                               if (!image.Location.IsPathResolved)
                               {
                                   //If image path is known to be missing (ignored)
                                   if (argSessionContents.AreImagesInPathIgnored(image.Location))
                                   {
                                       image.Skip = true;
                                       continue;
                                   }
                                   //Prompt user for an action (unless paths are ignored)
                                   var isResolved = false;
                                   // Unresolved image paths are asked about until ignored,
                                   // cancelled or replaced by an existing, handleable file.
                                   // IgnorePath records the whole folder, so later images in it
                                   // are skipped without asking.
                                   do
                                   {
                                       var conflictResolutionDecision = new SessionImportConflictDescriptor(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore |
                                          SessionImportConflictDescriptor.ConflictResolutionValue.IgnorePath |
                                          SessionImportConflictDescriptor.ConflictResolutionValue.UseReplacementPath |
                                          SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport);

                                       argOperationHandler.GetUnresolvedImagePathResolution(new CrossPlatformPath(image.Location, image.FileName).DisplayPath,
                                          conflictResolutionDecision);

                                       switch (conflictResolutionDecision.Resolution)
                                       {
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.Ignore:
                                               image.Skip = true;
                                               isResolved = true;
                                               break;
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.IgnorePath:
                                               argSessionContents.IgnorePath(image.Location, true);
                                               image.Skip = true;
                                               isResolved = true;
                                               break;
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.UseReplacementPath:
                                               if (File.Exists(conflictResolutionDecision.ReplacementPath) && ImageCoreImage.CanHandle(conflictResolutionDecision.ReplacementPath))
                                               {
                                                   var newPath = new CrossPlatformPath(conflictResolutionDecision.ReplacementPath, true);
                                                   // A relative image location keeps relative form by
                                                   // making the replacement relative to the destination
                                                   // session's folder.
                                                   if (image.Location.IsRelative)
                                                   {
                                                       newPath.MakeRelativeIfPossible(argOperationHandler.Session.FolderPath);
                                                   }
                                                   argSessionContents.ReplaceImagePath(image, newPath.Parent, newPath.FileName);
                                                   isResolved = true;
                                               }
                                               else
                                               {
                                                   Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "Session Importer : ERROR : Given replacement path is not valid");
                                               }
                                               break;
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport:
                                               throw new OperationCanceledException();
                                           default:
                                               throw new ArgumentOutOfRangeException();
                                       }
                                   } while (!isResolved);
                               }

                               if (image.Skip)
                               {
                                   continue;
                               }

                               var imagePath = System.IO.Path.Combine(image.Location.AbsoluteFileSystemPath, image.FileName);
                               //Figure out if parent folder is marked as missing and skip collection
                               if (!File.Exists(imagePath))
                               {
                                   //Check if folder can be used
                                   if (argSessionContents.IsPathIgnored(image.Location))
                                   {
                                       image.Skip = true;
                                       continue;
                                   }

                                   // A resolved path whose file is missing gets a prompt that also
                                   // offers Retry, which only checks the file again. Here
                                   // IgnorePath is recorded with false, unlike the unresolved case
                                   // above.
                                   var fileExists = false;
                                   do
                                   {
                                       var conflictResolutionDecision = new SessionImportConflictDescriptor(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore |
                                          SessionImportConflictDescriptor.ConflictResolutionValue.IgnorePath |
                                          SessionImportConflictDescriptor.ConflictResolutionValue.UseReplacementPath |
                                          SessionImportConflictDescriptor.ConflictResolutionValue.Retry |
                                          SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport);

                                       argOperationHandler.GetMissingImageResolution(imagePath, conflictResolutionDecision);

                                       switch (conflictResolutionDecision.Resolution)
                                       {
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.Ignore:
                                               image.Skip = true;
                                               fileExists = true;
                                               break;
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.IgnorePath:
                                               argSessionContents.IgnorePath(image.Location, false);
                                               image.Skip = true;
                                               fileExists = true;
                                               break;
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.UseReplacementPath:
                                               if (File.Exists(conflictResolutionDecision.ReplacementPath) && ImageCoreImage.CanHandle(conflictResolutionDecision.ReplacementPath))
                                               {
                                                   var replacementPath = new CrossPlatformPath(conflictResolutionDecision.ReplacementPath, true);

                                                   if (image.Location.IsRelative)
                                                   {
                                                       replacementPath.MakeRelativeIfPossible(argOperationHandler.Session.FolderPath);
                                                   }

                                                   argSessionContents.ReplaceImagePath(image, replacementPath.Parent, replacementPath.FileName);
                                                   fileExists = true;
                                               }
                                               else
                                               {
                                                   Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "Session Importer : ERROR : Given replacement path is not valid");
                                               }
                                               break;
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.Retry:
                                               fileExists = File.Exists(imagePath);
                                               break;
                                           case SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport:
                                               throw new OperationCanceledException();
                                           default:
                                               throw new ArgumentOutOfRangeException();
                                       }
                                   } while (!fileExists);
                               }

                               if (image.Skip)
                               {
                                   continue;
                               }

                               // Recomputed because a replacement above may have changed the
                               // location or file name.
                               imagePath = System.IO.Path.Combine(image.Location.AbsoluteFileSystemPath, image.FileName);

                               //Figure out if image is already imported
                               var existingImageInCatalog = argOperationHandler.Session.GetExistingImageForPath(imagePath);
                               // An image already known to the destination is used directly;
                               // otherwise one is created from the file's data when that data can
                               // be read. Either way HandleImageDuplicate decides whether the
                               // imported entry is skipped.
                               if (existingImageInCatalog == null)
                               {
                                   var imgDataResult = argOperationHandler.Session.GetImageDataFromPath(image.Location.AbsoluteFileSystemPath, image.FileName);
                                   if (imgDataResult != null)
                                   {
                                       existingImageInCatalog = argOperationHandler.Session.GetOrCreateImage(imgDataResult);
                                   }
                               }
                               if (existingImageInCatalog != null)
                               {
                                   SessionImportOperationHandler.HandleImageDuplicate(image, existingImageInCatalog, argOperationHandler);
                                   if (image.Skip)
                                   {
                                       continue;
                                   }
                               }
                               // Only images reaching this point are used by
                               // ImportAlbumsIntoSession.
                               image.PreProcessed = true;
                           }
                           finally
                           {
                               albumProgressToken.IncrementFinishedSteps(1);
                           }
                       }
                   }
               }
           }
       }

       /// <summary>
       /// Import session folders into catalog destination collection tree.
       /// </summary>
       /// <param name="argDestination">Destination root collection</param>
       /// <param name="argSessionContents">Collection metadata from session database</param>
       /// <param name="argOperationHandler">Operation handler (callbacks, cancellation flag, localizer etc.)</param>
       /// <param name="argProgressToken">Progress token for reporting progress</param>
       /// <param name="argFlags">Flags for altering behavior</param>
       /// <param name="argFileSystem"></param>
       /// <param name="argCropAspectRatios"></param>
       private static void ImportSessionFolders(ICollectionsCollection argDestination,
          SessionImportContents argSessionContents,
          SessionToSessionImportOperationHandler argOperationHandler,
          OperationProgressToken argProgressToken, SessionImportFlags argFlags, IFileSystem argFileSystem, Dictionary<string, float> argCropAspectRatios)
       {
           // Builds the session folders group in the destination and imports capture, selects,
           // output and trash into it, each with its own sub-token out of four with the value 1.
           var sfCollectionTree = new SessionImportCollectionTree(argDestination, null)
           {
               GroupName = argOperationHandler.Localizer.SessionFoldersGroup
           };

           using (argProgressToken)
           {
               argProgressToken.Initialize(new byte[] { 1, 1, 1, 1 });

               //If smart folder is enabled, group section is needed even if there are no session folders to import
               //because the new destination folders need to go somewhere
               if ((argFlags & SessionImportFlags.DontCreateEmptyGroups) == 0)
               {
                   // Without DontCreateEmptyGroups the group is created even when no folder has
                   // images.
                   sfCollectionTree.CreateGroup();
               }

               // Capture uses the tree itself and the others a new album instance of it; every
               // call passes SkipEmptySessionFolders as the flag that suppresses empty albums.
               ImportFolder(argSessionContents.GetSpecialFolder(SessionImportContents.SessionFolderType.Capture), argSessionContents
       , argOperationHandler, argProgressToken.GetSubOperationToken(0), argFlags, sfCollectionTree
        , SessionImportFlags.SkipEmptySessionFolders, argFileSystem
       , argCropAspectRatios, argOperationHandler.Localizer.CaptureFolderName);

               ImportFolder(argSessionContents.GetSpecialFolder(SessionImportContents.SessionFolderType.Selects), argSessionContents
       , argOperationHandler, argProgressToken.GetSubOperationToken(1), argFlags, sfCollectionTree.NewAlbumInstance()
        , SessionImportFlags.SkipEmptySessionFolders, argFileSystem
       , argCropAspectRatios, argOperationHandler.Localizer.SelectsFolderName);

               // Output and trash are left out when their Dont flags are set.
               if ((argFlags & SessionImportFlags.DontImportOutputsFolder) == 0)
               {
                   ImportFolder(argSessionContents.GetSpecialFolder(SessionImportContents.SessionFolderType.Output), argSessionContents
          , argOperationHandler, argProgressToken.GetSubOperationToken(2), argFlags, sfCollectionTree.NewAlbumInstance()
             , SessionImportFlags.SkipEmptySessionFolders, argFileSystem
          , argCropAspectRatios, argOperationHandler.Localizer.OutputFolderName);
               }

               if ((argFlags & SessionImportFlags.DontImportTrashFolder) == 0)
               {
                   ImportFolder(argSessionContents.GetSpecialFolder(SessionImportContents.SessionFolderType.Trash), argSessionContents
          , argOperationHandler, argProgressToken.GetSubOperationToken(3), argFlags, sfCollectionTree.NewAlbumInstance()
             , SessionImportFlags.SkipEmptySessionFolders, argFileSystem
          , argCropAspectRatios, argOperationHandler.Localizer.TrashFolderName);
               }
           }
       }

       /// <summary>
       /// Favorites that cannot be added, such as duplicates, invalid paths or any in a read-only
       /// session, are skipped without error.
       /// </summary>
       private void ImportFavoritesIntoSession([NotNull] SessionImportContents argSessionContents)
       {
           foreach (var fav in argSessionContents.Favorites)
           {
               if (CanAddToFavoriteFolders(fav.Path))
               {
                   AddToFavoriteFolders(fav.Path);
               }
           }
       }
       /// <summary>
       /// Import session albums into catalog destination collection.
       /// </summary>
       /// <param name="argSessionContents">Collection metadata from session database</param>
       /// <param name="argOperationHandler">Operation handler (callbacks, cancellation flag, localizer etc.)</param>
       /// <param name="argProgressToken">Progress token for reporting progress</param>
       /// <param name="argFlags">Flags for altering behavior</param>
       private void ImportAlbumsIntoSession(SessionImportContents argSessionContents,
         SessionImportOperationHandler argOperationHandler,
         OperationProgressToken argProgressToken, SessionImportFlags argFlags)
       {
           using (argProgressToken)
           {
               //Albums
               var albums = argSessionContents.Albums;
               // With no albums to import, the existing albums are kept.
               if (albums.Length == 0)
               {
                   return;
               }

               var progressSteps = new byte[albums.Length];
               for (var i = 0; i < progressSteps.Length; i++)
               {
                   progressSteps[i] = 1;
               }

               argProgressToken.Initialize(progressSteps);

               //Delete all album collections.
               foreach (var collection in Collections.ToList().Where(col => col is IAlbumCollection || col is ISmartCollection))
               {
                   // All top-level album and smart collections are deleted before the imported
                   // ones are created; the ToList snapshot is needed because DeleteCollection
                   // changes Collections during the loop.
                   DeleteCollection(collection);
               }

               for (var i = 0; i < albums.Length; i++)
               {
                   if (argOperationHandler.CancellationToken.IsCancellationRequested)
                   {
                       throw new OperationCanceledException();
                   }

                   var album = albums[i];

                   if (album.Skip)
                   {
                       continue;
                   }
                   // Search and filter criteria are deserialized for every album; the filter call
                   // passes true as its second argument.
                   var searchCriteria = SearchManager.Deserialize(album.SearchCriteria);
                   var filterCriteria = SearchManager.Deserialize(album.FilterCriteria, true);
                   ICollection newAlbum = null;
                   // A non-blank SmartCriteria makes a smart collection; if it fails to
                   // deserialize, the empty SearchCriteria(false) is used instead. Otherwise a
                   // plain album is created.
                   if (!string.IsNullOrWhiteSpace(album.SmartCriteria))
                   {
                       var smartCriteria = SearchManager.Deserialize(album.SmartCriteria) ?? new SearchCriteria(false);
                       newAlbum = CreateCollection<ISmartCollection>(
                          CollectionCreationArgumentsFactory.GetParamsForISmartCollection(album.Name, smartCriteria, searchCriteria, filterCriteria));
                   }
                   else
                   {
                       newAlbum = CreateCollection<IAlbumCollection>(
                          CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection(album.Name, searchCriteria, filterCriteria));
                   }

                   if (CanAddCollection(newAlbum))
                   {
                       AddCollection(newAlbum, null, true);
                       // A plain album gets the images that the album preprocessing kept.
                       if (newAlbum is IAlbumCollection)
                       {
                           // Images come from the preprocessed, non-skipped entries, using the
                           // catalog image found earlier or one created from the file path with
                           // empty settings.
                           newAlbum.AddImages(argSessionContents.GetImagesInCollection(album).Where(image => image.PreProcessed && !image.Skip)
                              .Select(image => image.InCatalogImage ?? GetOrCreateImageForPath(System.IO.Path.Combine(image.Location.AbsoluteFileSystemPath, image.FileName), true, ImageSettings.CreateEmpty)).ToList());
                       }
                   }
               }
           }
       }

       /// <summary>
       /// Part of a recursive process for importing session collections and albums into Catalog.
       /// </summary>
       /// <param name="argFolder">Import folder to import</param>
       /// <param name="argSessionContents">Collection metadata from session database</param>
       /// <param name="argOperationHandler">Operation handler (callbacks, cancellation flag, localizer etc.)</param>
       /// <param name="argProgressToken">Progress token for reporting progress</param>
       /// <param name="argFlags">Flags for altering behavior</param>
       /// <param name="argCollectionTree">Helper for recursive collection/album creation (see <seealso cref="SessionImportCollectionTree"/>)</param>
       /// <param name="argDontCreateEmptyAlbumFlag"></param>
       /// <param name="argFileSystem"></param>
       /// <param name="argCropAspectRatios"></param>
       /// <param name="argForcedAlbumName">Allows forcing name of album, if informations in SessionImportContents doesn't suffice.</param>
       private static void ImportFolder(SessionImportContents.Collection argFolder,
         SessionImportContents argSessionContents,
         SessionToSessionImportOperationHandler argOperationHandler,
         OperationProgressToken argProgressToken, SessionImportFlags argFlags, SessionImportCollectionTree argCollectionTree, SessionImportFlags argDontCreateEmptyAlbumFlag, IFileSystem argFileSystem,
       Dictionary<string, float> argCropAspectRatios, string argForcedAlbumName = null)
       {
           // Imports one folder as an album in the collection tree, first scanning its files once
           // if not yet filled.
           using (argProgressToken)
           {
               if (argFolder == null)
               {
                   return;
               }

               if (argFolder.Skip)
               {
                   return;
               }

               // A replacement path recorded during preprocessing takes precedence over the stored
               // one.
               var path = argSessionContents.GetFolderReplacementPath(argFolder.Path) ?? argFolder.Path;

               if (argOperationHandler.CancellationToken.IsCancellationRequested)
               {
                   throw new OperationCanceledException();
               }

               // A forced name wins over the folder's display name.
               argCollectionTree.AlbumName = argForcedAlbumName ?? path.DisplayName;
               argCollectionTree.AlbumCollectionData = argFolder;

               //Create album even if there are no captures
               if ((argFlags & argDontCreateEmptyAlbumFlag) == 0)
               {
                   // The album is created up front unless the flags share a bit with
                   // argDontCreateEmptyAlbumFlag.
                   argCollectionTree.CreateAlbum();
               }

               var imgImportToken = argProgressToken;
               // On the first call the folder's files are scanned into the contents, taking the
               // first 20 of the token's weights for the scan and 80 for the import; a folder
               // already filled goes straight to the import with the whole token.
               if (!argFolder.HasBeenFilled)
               {
                   argProgressToken.Initialize(new byte[] { 20, 80 });
                   imgImportToken = argProgressToken.GetSubOperationToken(1);
                   //Prep capture section
                   using (var imagePrepToken = argProgressToken.GetSubOperationToken(0))
                   {
                       // If the directory cannot be read, the import of this folder ends here with
                       // a logged failure and no images are imported.
                       var captureFolder = argOperationHandler.Session.FileSystem.GetDir(path.AbsoluteFileSystemPath, argOperationHandler.Session.BoundWindowHandle, true);
                       if (captureFolder == null)
                       {
                           Log.LogLineAndDebugFail($"Session Importer : Error : Failed to get directory : {path.AbsoluteFileSystemPath} ({path.DisplayPath})");
                           return;
                       }
                       var captureFolderImports = captureFolder.GetFiles(argOperationHandler.Session.BoundWindowHandle).ToArray();
                       imagePrepToken.Initialize();

                       imagePrepToken.SetProgressInformation(0, captureFolderImports.Length);

                       foreach (var capturedFile in captureFolderImports)
                       {
                           if (argOperationHandler.CancellationToken.IsCancellationRequested)
                           {
                               throw new OperationCanceledException();
                           }

                           try
                           {
                               // Only files ImageCoreImage can handle are added to the contents;
                               // others still count as a progress step.
                               if (!ImageCoreImage.CanHandle(capturedFile.FileSystemPath))
                               {
                                   continue;
                               }

                               argSessionContents.AddImage(new CrossPlatformPath(captureFolder.FileSystemPath), capturedFile.FileName, argFolder);
                           }
                           finally
                           {
                               imagePrepToken.IncrementFinishedSteps(1);
                           }
                       }
                   }

                   // Marked filled so a later call does not add the same files again.
                   argFolder.HasBeenFilled = true;
               }

               //Image Import
               ImportCollectionImages(argFolder, argSessionContents, argOperationHandler, imgImportToken, argFlags, argCollectionTree, argFileSystem, argCropAspectRatios);
           }
       }

       /// <summary>
       /// Part of a recursive import process for importing session collections and albums into Catalog. Import the images into newly created collection.
       /// </summary>
       /// <param name="argCollection">Import folder to get images from</param>
       /// <param name="argSessionContents">Collection metadata from session database</param>
       /// <param name="argOperationHandler">Operation handler (callbacks, cancellation flag, localizer etc.)</param>
       /// <param name="argProgressToken">Progress token for reporting progress</param>
       /// <param name="argFlags">Flags for altering behavior</param>
       /// <param name="argCollectionTree">Helper for recursive collection/album creation (see <seealso cref="SessionImportCollectionTree"/>)</param>
       /// <param name="argFileSystem"> /</param>
       /// <param name="argCropAspectRatios"></param>
       private static void ImportCollectionImages(SessionImportContents.Collection argCollection,
         SessionImportContents argSessionContents,
         SessionToSessionImportOperationHandler argOperationHandler,
         OperationProgressToken argProgressToken, SessionImportFlags argFlags, SessionImportCollectionTree argCollectionTree, IFileSystem argFileSystem,
       Dictionary<string, float> argCropAspectRatios)
       {
           using (argProgressToken)
           {
               // One progress sub-token per image, all with the value 1; an empty collection
               // returns early and is not marked imported.
               var images = argSessionContents.GetImagesInCollection(argCollection);

               if (images.Length == 0)
               {
                   return;
               }

               var progressStepsPerCollection = new byte[images.Length];
               for (var i = progressStepsPerCollection.Length - 1; i >= 0; i--)
               {
                   progressStepsPerCollection[i] = 1;
               }

               argProgressToken.Initialize(progressStepsPerCollection);

               for (var i = 0; i < images.Length; i++)
               {
                   if (argOperationHandler.CancellationToken.IsCancellationRequested)
                   {
                       throw new OperationCanceledException();
                   }
                   ImportImage(images[i], argOperationHandler, argProgressToken.GetSubOperationToken(i), argFlags, argCollectionTree, argFileSystem, argCropAspectRatios);
               }

               argCollection.HasBeenImported = true;

           }
       }

       private static void ImportImage(SessionImportContents.Image argImage,
         SessionToSessionImportOperationHandler argOperationHandler, OperationProgressToken argProgressToken,
         SessionImportFlags argFlags, SessionImportCollectionTree argCollectionTree, IFileSystem argFileSystem, Dictionary<string, float> argCropAspectRatios)
       {
           // Imports a single image: finds or creates its catalog image, resolves duplicates,
           // post-processes it once, records new images in the recent imports collection and adds
           // its variants to the current album.
           using (argProgressToken)
           {
               if (argImage.Skip)
               {
                   return;
               }

               argProgressToken.Initialize();

               var path = System.IO.Path.Combine(argImage.Location.AbsoluteFileSystemPath, argImage.FileName);

               //Find image in C1 catalog
               if (argImage.InCatalogImage == null)
               {
                   // A known catalog image for the path is passed to HandleImageDuplicate, which
                   // may mark the entry skipped.
                   var existingImageInCatalog = argOperationHandler.Session.GetExistingImageForPath(path);
                   if (existingImageInCatalog != null)
                   {
                       SessionImportOperationHandler.HandleImageDuplicate(argImage, existingImageInCatalog, argOperationHandler);

                       if (argImage.Skip)
                       {
                           return;
                       }
                   }
                   else
                   {
                       // Without a known image, one is created from the file's data and passed
                       // through the same duplicate handling.
                       var imageToLoadData = argOperationHandler.Session.GetImageDataFromPath(argImage.Location.AbsoluteFileSystemPath, argImage.FileName);
                       if (imageToLoadData != null)
                       {
                           existingImageInCatalog = argOperationHandler.Session.GetOrCreateImage(imageToLoadData);
                           SessionImportOperationHandler.HandleImageDuplicate(argImage, existingImageInCatalog, argOperationHandler);
                           if (argImage.Skip)
                           {
                               return;
                           }
                       }
                   }

                   // No catalog image at all marks the entry skipped and logs the failure.
                   if (existingImageInCatalog == null)
                   {
                       Log.LogLine(Log.TraceLevel.DEBUG, Log.TraceTag.IMAGE_CORE, "Session Importer : ERROR : Import of image failed : " + path);
                       argImage.Skip = true;
                       return;
                   }

                   // A new entry whose catalog image has an ImportDate other than ProcessStartTime
                   // is treated as a duplicate of an earlier import; one created by this run, or
                   // an entry marked as already existing, becomes the entry's catalog image.
                   if (!argImage.WasAlreadyExisting && existingImageInCatalog.ImportDate != argOperationHandler.ProcessStartTime)
                   {
                       SessionImportOperationHandler.HandleImageDuplicate(argImage, existingImageInCatalog, argOperationHandler);
                       if (argImage.Skip)
                       {
                           return;
                       }
                   }
                   else
                   {
                       argImage.InCatalogImage = existingImageInCatalog;
                   }
               }

               // If neither Skip nor InCatalogImage has been set by this point, the image is
               // logged as in an invalid state and not imported.
               if (argImage.InCatalogImage == null)
               {
                   Log.LogLineAndDebugFail("Session Importer : Error : Invalid state for image " + path);
                   return;
               }

               // Post-processing runs once per image even when it is added to several albums.
               if (!argImage.PostProcessed)
               {
                   argOperationHandler.PostProcessImage(argImage.InCatalogImage, path, !argImage.WasAlreadyExisting, argImage.SettingsResolution, argFileSystem, argCropAspectRatios);
                   argImage.PostProcessed = true;
               }

               //Deal with Import - Catalog specific flags and actions
               if (!argImage.WasAlreadyExisting)
               {
                   if ((argFlags & SessionImportFlags.CreateRecentImportsCollection) != 0)
                   {
                       // The recent imports collection is created on first use and expanded in the
                       // tree; only images that did not already exist are added to it.
                       if (argOperationHandler.RecentImportCollection == null)
                       {
                           argOperationHandler.RecentImportCollection = argOperationHandler.Session.CreateCollection<IImportedCollection>(CollectionCreationArgumentsFactory.GetParamsForIImportedCollection());
                           SessionImportCollectionTree.ExpandCollectionTree(argOperationHandler.RecentImportCollection);
                       }
                       ((IImportedImageConsumerCollection)argOperationHandler.RecentImportCollection).AddImportedImage(argImage.InCatalogImage);
                   }
               }

               //Add to collection
               argCollectionTree.CreateAlbum().AddVariants(argImage.InCatalogImage.Variants);
               // The album comes from CreateAlbum, so it exists even when ImportFolder did not
               // create it up front for an empty folder.
               argImage.HasBeenImported = true;
           }
       }
       #endregion

   }
}
