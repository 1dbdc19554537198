/*
 * Keeps a project's naming counters, naming strings, import destination options and four standard
 * folder locations (capture, selects, output, trash) in one property set. Each change to that set
 * is raised again as a property change of the collection. It also holds a list of output recipe
 * identifiers, guarded by a lock on the list and tracked by a dirty flag.
 * SetCollectionPersistencyData fills all of this from stored data, but only after the base class
 * accepts that data, and GetCollectionPersistencyData writes it back. Moving images to the selects
 * collection is handed to the document.
 */
using System;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using static ALLATO.Framework.Log;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Common ground for all project collections.
    /// </summary>
    internal abstract class ProjectCollectionBase : VirtualFolderCollectionBase, IProjectCollection
    {
        /// <summary>
        /// Backing store for every naming, destination and location property below, keyed by the
        /// property's name as a string. Its PropertyChanged event is subscribed in the constructor
        /// and unsubscribed in ReleaseManagedResources.
        /// </summary>
        private readonly IPropertySet m_nonUndoableProperties = new PropertySet();
        /// <summary>
        /// Copied from TrashCollectionPK in SetCollectionPersistencyData and stays null when the
        /// stored data has no value.
        /// </summary>
        protected long? trashCollectionDatabaseID;
        /// <summary>
        /// Copied from SelectsCollectionPK in SetCollectionPersistencyData and stays null when the
        /// stored data has no value.
        /// </summary>
        protected long? moveToCollectionDatabaseID;
        /// <summary>
        /// Every read and write locks on this collection itself. OutputRecipes hands out copies, so
        /// callers never hold a reference to this list.
        /// </summary>
        private readonly Collection<RecipeIdentifier> m_outputRecipes = new Collection<RecipeIdentifier>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectCollectionBase"/> class.
        /// </summary>
        /// <param name="argDocument">The document.</param>
        /// <param name="argInitialSearch">The initial search criteria.</param>
        /// <param name="argInitialFilter">The initial filter criteria.</param>
        /// <param name="argStatsEngine"></param>
        protected ProjectCollectionBase(
            IPersistentDocument argDocument,
            ISearchCriteria argInitialSearch,
            ISearchCriteria argInitialFilter,
            IBriviVelDocumentSearchStatsEngine argStatsEngine) :
            base(argDocument, false, argInitialSearch, argInitialFilter, argStatsEngine)
        {
            // Subscribing here means any change made through the property setters below also
            // reaches listeners of the collection.
            m_nonUndoableProperties.PropertyChanged += OnNonUndoablePropertiesPropertyChanged;
        }

        private void OnNonUndoablePropertiesPropertyChanged(object argSender, System.ComponentModel.PropertyChangedEventArgs argEventArgs)
        {
            // Passes the original event arguments through unchanged, with true as the second
            // argument, so listeners see the same property name that was set on the store.
            this.OnPropertyChanged(argEventArgs, true);
        }

        /// <see cref="IProjectCollection.CanContainCollection"/>
        public override bool CanContainCollection(Type argCollectionType)
        {
            // Only three families are accepted: smart, standard album and virtual folder
            // collection types. Any other type falls through to false.
            if (CollectionTypeValidations.IsSmartCollectionType(argCollectionType))
            {
                return true;
            }

            if (CollectionTypeValidations.IsStandardAlbumCollectionType(argCollectionType))
            {
                return true;
            }

            if (CollectionTypeValidations.IsVirtualFolderCollectionType(argCollectionType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The number that is used to automatically generate image names.
        /// </summary>
        public int CaptureNamingCounter
        {
            get
            {
                int returnVal;

                // When the store has no value under this key, the getter reports 1 instead of the
                // int default 0. The 1 is not written back, so the key stays unset until something
                // assigns the property.
                if (m_nonUndoableProperties.TryGetValue<int>("CaptureNamingCounter", out returnVal) == false)
                {
                    returnVal = 1;
                }

                return returnVal;
            }
            set { m_nonUndoableProperties.SetValue<int>("CaptureNamingCounter", value); }
        }

        /// <summary>
        /// The name that is used for automatically generated image names.
        /// </summary>
        public string CaptureNamingName
        {
            // Unlike the two counters, the string and increment getters apply no fallback of their
            // own and return whatever GetValue yields.
            get { return m_nonUndoableProperties.GetValue<string>("CaptureNamingName"); }
            set { m_nonUndoableProperties.SetValue<string>("CaptureNamingName", value); }
        }

        /// <summary>
        /// The naming format identifier that is used for automatically generated image names.
        /// </summary>
        public string CaptureNamingFormat
        {
            get { return m_nonUndoableProperties.GetValue<string>("CaptureNamingFormat"); }
            set { m_nonUndoableProperties.SetValue<string>("CaptureNamingFormat", value); }
        }

        /// <summary>
        /// The naming format that is used for automatically generated image names.
        /// </summary>
        public string CaptureNamingTokenBasedFormat
        {
            get { return m_nonUndoableProperties.GetValue<string>("CaptureNamingTokenBasedFormat"); }
            set { m_nonUndoableProperties.SetValue<string>("CaptureNamingTokenBasedFormat", value); }
        }

        /// <summary>
        /// The number that is added to the naming counter for each imported image.
        /// </summary>
        public int CaptureNamingCounterIncrement
        {
            // No fallback of 1 here, unlike the counters themselves.
            get { return m_nonUndoableProperties.GetValue<int>("CaptureNamingCounterIncrement"); }
            set { m_nonUndoableProperties.SetValue<int>("CaptureNamingCounterIncrement", value); }
        }

        /// <summary>
        /// Which collection the image should be imported to: Capture.
        /// </summary>
        public ImportToWhichAlbum CaptureDestinationCollectionOption
        {
            get { return m_nonUndoableProperties.GetValue<ImportToWhichAlbum>("CaptureDestinationCollectionOption"); }
            set { m_nonUndoableProperties.SetValue<ImportToWhichAlbum>("CaptureDestinationCollectionOption", value); }
        }

        /// <summary>
        /// The number that is used to automatically generate image names.
        /// </summary>
        public int ImportNamingCounter
        {
            get
            {
                int returnVal;

                // Same rule as CaptureNamingCounter: a counter that was never stored reads as 1
                // without being saved.
                if (m_nonUndoableProperties.TryGetValue<int>("ImportNamingCounter", out returnVal) == false)
                {
                    returnVal = 1;
                }

                return returnVal;
            }
            set { m_nonUndoableProperties.SetValue<int>("ImportNamingCounter", value); }
        }

        /// <summary>
        /// The number that is added to the naming counter for each imported image.
        /// </summary>
        public int ImportNamingCounterIncrement
        {
            get { return m_nonUndoableProperties.GetValue<int>("ImportNamingCounterIncrement"); }
            set { m_nonUndoableProperties.SetValue<int>("ImportNamingCounterIncrement", value); }
        }

        /// <summary>
        /// Which collection the image should be imported to: Output.
        /// </summary>
        public ImportToWhichAlbum OutputDestinationCollectionOption
        {
            get { return m_nonUndoableProperties.GetValue<ImportToWhichAlbum>("OutputDestinationCollectionOption"); }
            set { m_nonUndoableProperties.SetValue<ImportToWhichAlbum>("OutputDestinationCollectionOption", value); }
        }

        /// <summary>
        /// The four location setters are private, so only SetStandardLocation and
        /// SetCollectionPersistencyData can replace a location.
        /// </summary>
        internal FolderLocation TrashLocationProvider
        {
            get { return m_nonUndoableProperties.GetValue<FolderLocation>("TrashLocationProvider"); }
            private set { m_nonUndoableProperties.SetValue<FolderLocation>("TrashLocationProvider", value); }
        }

        internal FolderLocation SelectsLocationProvider
        {
            get { return m_nonUndoableProperties.GetValue<FolderLocation>("SelectsLocationProvider"); }
            private set { m_nonUndoableProperties.SetValue<FolderLocation>("SelectsLocationProvider", value); }
        }

        internal FolderLocation OutputLocationProvider
        {
            get { return m_nonUndoableProperties.GetValue<FolderLocation>("OutputLocationProvider"); }
            private set { m_nonUndoableProperties.SetValue<FolderLocation>("OutputLocationProvider", value); }
        }

        internal FolderLocation CaptureLocationProvider
        {
            get { return m_nonUndoableProperties.GetValue<FolderLocation>("CaptureLocationProvider"); }
            private set { m_nonUndoableProperties.SetValue<FolderLocation>("CaptureLocationProvider", value); }
        }

        /// <summary>
        /// The explicit interface members return the same stored FolderLocation instances, typed as
        /// IEditablePathProvider.
        /// </summary>
        IEditablePathProvider IStandardLocationsProvider.TrashLocationProvider
        {
            get { return TrashLocationProvider; }
        }

        IEditablePathProvider IStandardLocationsProvider.SelectsLocationProvider
        {
            get { return SelectsLocationProvider; }
        }

        IEditablePathProvider IStandardLocationsProvider.OutputLocationProvider
        {
            get { return OutputLocationProvider; }
        }

        IEditablePathProvider IStandardLocationsProvider.CaptureLocationProvider
        {
            get { return CaptureLocationProvider; }
        }

        /// <see cref="IStandardLocationsProvider.MoveImagesToSelectsCollection"/>
        public void MoveImagesToSelectsCollection(IEnumerable<IImage> argImages)
        {
            ((IStandardLocationsProvider)IDocument).MoveImagesToSelectsCollection(argImages);
        }

        /// <see cref="IStandardLocationsProvider.MoveSelectedImagesToSelectsCollection"/>
        public void MoveSelectedImagesToSelectsCollection(bool argEditMultiple, Action argSelectNextCallback)
        {
            ((IStandardLocationsProvider)IDocument).MoveSelectedImagesToSelectsCollection(argEditMultiple, argSelectNextCallback);
        }

        /// <summary>
        /// The document is asked for a location with the caller's path type first.
        /// </summary>
        private FolderLocation RetrieveFolderLocation(string argAbsolutePath, PathType argPathType)
        {
            var location = this.Document.GetOrCreateFolderLocation(argAbsolutePath, argPathType);

            // A catalog-relative path that yields nothing is tried once more with a null path
            // type. Every other path type gets just one attempt.
            if (location == null && argPathType == PathType.RelativeToCatalog)
            {
                location = this.Document.GetOrCreateFolderLocation(argAbsolutePath, null);
            }

            return location;
        }

        /// <see cref="IStandardLocationsProvider.SetStandardLocation"/>
        public bool SetStandardLocation(IPathProvider argNewLocation, StandardLocationType argLocation)
        {
            // Null stays only when the caller passes no provider. That clears a location, which is
            // allowed for the capture and output paths only.
            FolderLocation newLocation = null;

            if (argNewLocation != null)
            {
                // A provider whose path is invalid or unresolved is rejected before the document
                // is asked, and no location changes.
                if (!argNewLocation.IsValidPath || !argNewLocation.IsPathResolved)
                {
                    return false;
                }

                newLocation = RetrieveFolderLocation(argNewLocation.AbsoluteFileSystemPath, argNewLocation.PathType);

                if (newLocation == null)
                {
                    return false;
                }
            }
            else if (argLocation != StandardLocationType.CapturePath && argLocation != StandardLocationType.OutputPath)
            {
                // For example, a null provider with SelectsPath or TrashPath returns false here
                // and leaves the stored location as it was. An undefined enum value with a null
                // provider also returns false here instead of reaching the throw below.
                return false;
            }

            // Reached only with a resolved location, or with null for the capture and output
            // paths. An undefined value that does reach this point throws after all the checks
            // have passed.
            switch (argLocation)
            {
                case StandardLocationType.CapturePath:
                    CaptureLocationProvider = newLocation;
                    break;

                case StandardLocationType.SelectsPath:
                    SelectsLocationProvider = newLocation;
                    break;

                case StandardLocationType.OutputPath:
                    OutputLocationProvider = newLocation;
                    break;

                case StandardLocationType.TrashPath:
                    TrashLocationProvider = newLocation;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(argLocation));
            }

            return true;
        }

        /// <see cref="IStandardLocationsProvider.GetStandardLocation"/>
        public IEditablePathProvider GetStandardLocation(StandardLocationType argLocation)
        {
            // Reads the same stored value as the matching property. An undefined enum value throws
            // instead of returning null.
            switch (argLocation)
            {
                case StandardLocationType.CapturePath:
                    return CaptureLocationProvider;

                case StandardLocationType.SelectsPath:
                    return SelectsLocationProvider;

                case StandardLocationType.OutputPath:
                    return OutputLocationProvider;

                case StandardLocationType.TrashPath:
                    return TrashLocationProvider;

                default:
                    throw new ArgumentOutOfRangeException(nameof(argLocation));
            }
        }

        /// <see cref="IOutputRecipeProvider.ResetOutputRecipes"/>
        /// <param name="argRecipes"></param>
        public void ResetOutputRecipes(IEnumerable<RecipeIdentifier> argRecipes)
        {
            // Contents are replaced as a whole under the lock. Duplicates in argRecipes are kept,
            // unlike AddOutputRecipe, which skips them.
            lock (m_outputRecipes)
            {
                m_outputRecipes.Clear();

                foreach (var recipe in argRecipes)
                {
                    m_outputRecipes.Add(recipe);
                }
            }

            // The collection is always marked dirty and a change is always raised, even if the new
            // list equals the old one. Both happen after the lock is released.
            IsOutputRecipesDirty = true;

            this.OnPropertyChanged("OutputRecipes", true);
        }

        /// <see cref="IOutputRecipeProvider.OutputRecipes"/>
        public IReadOnlyList<RecipeIdentifier> OutputRecipes
        {
            get
            {
                lock (m_outputRecipes)
                {
                    // A fresh copy is made under the lock, so callers can enumerate it while other
                    // threads add or remove items.
                    return new List<RecipeIdentifier>(m_outputRecipes);
                }
            }
        }

        /// <see cref="IOutputRecipeProvider.IsOutputRecipesDirty"/>
        public bool IsOutputRecipesDirty { get; set; }

        /// <see cref="IOutputRecipeProvider.RemoveOutputRecipe"/>
        /// <param name="argRecipe"></param>
        public void RemoveOutputRecipe(RecipeIdentifier argRecipe)
        {
            bool exists;

            lock (m_outputRecipes)
            {
                // Removes only the first equal entry. When nothing matched, no notification is
                // raised and the dirty flag is left alone.
                exists = m_outputRecipes.Remove(argRecipe);
            }

            if (exists)
            {
                // Here the change is raised before the dirty flag is set, while ResetOutputRecipes
                // sets the flag first. A handler running now still sees the previous flag value.
                this.OnPropertyChanged("OutputRecipes", true);

                IsOutputRecipesDirty = true;
            }
        }

        /// <see cref="IOutputRecipeProvider.AddOutputRecipe"/>
        /// <param name="argRecipe"></param>
        public void AddOutputRecipe(RecipeIdentifier argRecipe)
        {
            bool addedRecipe = false;

            lock (m_outputRecipes)
            {
                // The check and the add happen inside one lock, so two concurrent calls cannot
                // both add the same recipe through this method.
                if (!m_outputRecipes.Contains(argRecipe))
                {
                    m_outputRecipes.Add(argRecipe);

                    addedRecipe = true;
                }
            }

            if (addedRecipe)
            {
                this.OnPropertyChanged("OutputRecipes", true);

                IsOutputRecipesDirty = true;
            }
        }

        /// <see cref="IDisposableEx.ReleaseManagedResources"/>
        protected override void ReleaseManagedResources()
        {
            // The base class releases its resources before the store's event handler is detached.
            base.ReleaseManagedResources();

            // Detaching stops the store from raising events on this collection once it has been
            // released.
            m_nonUndoableProperties.PropertyChanged -= OnNonUndoablePropertiesPropertyChanged;
        }

        /// <see cref="ISimpleCollection.SetCollectionPersistencyData"/>
        public override bool SetCollectionPersistencyData(IPersistencyCollectionData argData)
        {
            // Nothing here is applied unless the base class accepts the data. If it rejects the
            // data, this method returns false and leaves every value below unchanged.
            if (base.SetCollectionPersistencyData(argData))
            {
                Name = argData.CollectionName;

                // Nullable counters and increments are copied only when present. An absent counter
                // keeps its current value, or still reads as 1 if it was never set.
                if (argData.CaptureCounter.HasValue)
                {
                    CaptureNamingCounter = (int)argData.CaptureCounter;
                }

                if (argData.CaptureCounterIncrement.HasValue)
                {
                    CaptureNamingCounterIncrement = (int)argData.CaptureCounterIncrement;
                }

                // The naming strings are copied unconditionally, so null values in the data
                // overwrite the current ones.
                CaptureNamingName = argData.CaptureNamingName;
                CaptureNamingTokenBasedFormat = argData.CaptureNamingTokenBasedFormat;

                if (argData.ImportCounter.HasValue)
                {
                    ImportNamingCounter = (int)argData.ImportCounter;
                }

                if (argData.ImportCounterIncrement.HasValue)
                {
                    ImportNamingCounterIncrement = (int)argData.ImportCounterIncrement;
                }

                // A collection key is used only when there is no location data. For example,
                // OutputLocationData null with ProcessCollectionPK 42 looks up the location of
                // collection 42. In every other case, including both being absent, the location
                // data is passed to GetOrCreateFolderLocation.
                if (argData.OutputLocationData == null && argData.ProcessCollectionPK.HasValue)
                {
                    OutputLocationProvider = this.Document.GetFolderLocationFromCollectionId(argData.ProcessCollectionPK.Value);
                }
                else
                {
                    OutputLocationProvider = this.Document.GetOrCreateFolderLocation(argData.OutputLocationData);
                }

                // Same choice for capture: CaptureCollectionPK is used only when
                // CaptureLocationData is null.
                if (argData.CaptureLocationData == null && argData.CaptureCollectionPK.HasValue)
                {
                    CaptureLocationProvider = this.Document.GetFolderLocationFromCollectionId(argData.CaptureCollectionPK.Value);
                }
                else
                {
                    CaptureLocationProvider = this.Document.GetOrCreateFolderLocation(argData.CaptureLocationData);
                }

                // Same choice for selects, using SelectsCollectionPK.
                if (argData.SelectsLocationData == null && argData.SelectsCollectionPK.HasValue)
                {
                    SelectsLocationProvider = this.Document.GetFolderLocationFromCollectionId(argData.SelectsCollectionPK.Value);
                }
                else
                {
                    SelectsLocationProvider = this.Document.GetOrCreateFolderLocation(argData.SelectsLocationData);
                }

                // Same choice for trash, using TrashCollectionPK.
                if (argData.TrashLocationData == null && argData.TrashCollectionPK.HasValue)
                {
                    TrashLocationProvider = this.Document.GetFolderLocationFromCollectionId(argData.TrashCollectionPK.Value);
                }
                else
                {
                    TrashLocationProvider = this.Document.GetOrCreateFolderLocation(argData.TrashLocationData);
                }

                // The raw keys are stored whether or not the location lookups above used them.
                trashCollectionDatabaseID = argData.TrashCollectionPK;
                moveToCollectionDatabaseID = argData.SelectsCollectionPK;

                // The stored ints are turned into enum values. None is passed for output and
                // CaptureCollection for capture as the default arguments.
                OutputDestinationCollectionOption = EnumExtensions.Convert(argData.ProcessCollectionOptions, ImportToWhichAlbum.None);
                CaptureDestinationCollectionOption = EnumExtensions.Convert(argData.CaptureCollectionOptions, ImportToWhichAlbum.CaptureCollection);

                // The document's last captured image is replaced only when one was actually
                // restored, so missing data leaves the current value in place.
                var lastImage = RetriveLastCaptureImage(argData);

                if (lastImage != null)
                {
                    this.Document.LastCapturedImage = lastImage;
                }

                // Cleared after all the assignments above, so the freshly loaded collection
                // reports itself as unmodified.
                IsDirty = false;

                return true;
            }

            return false;
        }

        private IImage RetriveLastCaptureImage(IPersistencyCollectionData argData)
        {
            // A null key or -1 both mean no image was recorded. -1 is also the value written for
            // ProjectPK when there is no project.
            if (argData.LastCaptureImagePk == null || argData.LastCaptureImagePk == -1)
            {
                return null;
            }

            var pk = argData.LastCaptureImagePk;

            try
            {
                // Exceptions from the database lookup or the image creation are caught below,
                // logged and turned into null, so loading the collection goes on without a last
                // image.
                var imageData = this.Document.GetImageDataFromDb((long)pk);
                if (imageData == null)
                {
                    return null;
                }

                // The row is turned into an image object through the document, not built here.
                return Document.GetOrCreateImage(imageData);
            }
            catch (Exception e)
            {
                Log.LogException(TraceLevel.Error, TraceTag.Model, e, "Failed to restore the last capture image for a collection from document database. Collection Type: 7 , Collection Name: " + Name);

                return null;
            }
        }

        /// <see cref="ISimpleCollection.GetCollectionPersistencyData"/>
        protected override IPersistencyCollectionData GetCollectionPersistencyData()
        {
            // If the base class returns nothing, a new DatabaseCollectionData is used, so this
            // method never returns null.
            var returnValue = base.GetCollectionPersistencyData() ?? new DatabaseCollectionData();

            returnValue.CaptureCounter = CaptureNamingCounter;
            returnValue.CaptureCounterIncrement = CaptureNamingCounterIncrement;
            returnValue.CaptureNamingName = CaptureNamingName;
            returnValue.CaptureNamingTokenBasedFormat = CaptureNamingTokenBasedFormat;
            returnValue.CaptureCollectionOptions = (int)CaptureDestinationCollectionOption;
            returnValue.ImportCounter = ImportNamingCounter;
            returnValue.ImportCounterIncrement = ImportNamingCounterIncrement;
            returnValue.ProcessCollectionOptions = (int)OutputDestinationCollectionOption;
            // Written as -1 when the collection has no project.
            returnValue.ProjectPK = this.Project != null ? this.Project.DatabaseID : -1;

            if (this.Document.LastCapturedImage != null)
            {
                var lastCapturedImage = this.Document.LastCapturedImage as IImage;

                // The image key is persisted only when the object is an IImage that belongs to
                // this same document. Otherwise it is logged and LastCaptureImagePk keeps whatever
                // the returned object already held.
                if (lastCapturedImage != null && lastCapturedImage.Document == this.Document)
                {
                    returnValue.LastCaptureImagePk = lastCapturedImage.DataBaseId;
                }
                else
                {
                    Log.DebugLine(TraceLevel.Info, TraceTag.Framework, "Last Captured Image doesn't seem to be valid, cannot persist");
                }
            }

            // Each location is written only when set. A null provider leaves the matching field of
            // the returned object as it was.
            if (OutputLocationProvider != null)
            {
                returnValue.OutputLocationData = OutputLocationProvider.PersistencyLocationDataProxy;
            }

            if (CaptureLocationProvider != null)
            {
                returnValue.CaptureLocationData = CaptureLocationProvider.PersistencyLocationDataProxy;
            }

            if (TrashLocationProvider != null)
            {
                returnValue.TrashLocationData = TrashLocationProvider.PersistencyLocationDataProxy;
            }

            if (SelectsLocationProvider != null)
            {
                returnValue.SelectsLocationData = SelectsLocationProvider.PersistencyLocationDataProxy;
            }

            return returnValue;
        }

        /// <see cref="ICollectionsCollection.CreateStackForImage"/>
        protected sealed override Stack CreateStackForImage(IInternalImage argImage, IStackDatabaseData argStackDatabaseData, ImageCollectionProperties argImageCollectionProperties)
        {
            // Every stack this class or its subclasses create is a StackThatHidesTrashedImage
            // owned by this collection. The override is sealed, so subclasses cannot change that.
            return new StackThatHidesTrashedImage(this, argImage, argImageCollectionProperties);
        }

        internal void RemoveCollection(Collection argCollection)
        {
            // Shortcut for a non-permanent removal.
            RemoveCollection(argCollection, false);
        }

        /// <see cref="VirtualFolderCollectionBase.RemoveCollection"/>
        /// <param name="argCollection"></param>
        /// <param name="argPermanent"></param>
        protected override void RemoveCollection(Collection argCollection, bool argPermanent)
        {
            base.RemoveCollection(argCollection, argPermanent);

            // After the base class removes the child, the child's project link is cleared with
            // SetProject(null, false).
            argCollection.SetProject(null, false);
        }

        /// <summary>
        /// Empty hook that subclasses may override; nothing happens here.
        /// </summary>
        internal virtual void AddCollectionToProject(Collection argCollection, bool argIsLoadedFromSource)
        {
        }

        /// <summary>
        /// Empty hook that subclasses may override; nothing happens here.
        /// </summary>
        internal virtual void RemoveCollectionFromProject(Collection argCollection)
        {
        }
    }
}
