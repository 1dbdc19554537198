using System;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.Import.Persistence;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Native;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal sealed class ImporterTemporaryCollection : Collection, IImporterTempCollection
	{
		#region Private data members.

		[NotNull]
		private readonly IImageProvider m_imageProvider;

		#endregion

		#region Constructor

        public ImporterTemporaryCollection([NotNull]IPersistentDocument argDocument, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter,
            IBriviVelDocumentSearchStatsEngine argStatsEngine, IImageProvider argImageProvider, MetadataProvider argMetadataProvider)
            : base(argDocument,false, argInitialSearch, argInitialFilter, argStatsEngine, new TemporaryImageRelatedDataProvider(), "[Collection]", null)
		{
			//Saying system that there is 0 images in the collection
			ChangeCounterBasedOnCollectionData(new EmptyCountData());
            m_imageProvider = argImageProvider;
			MetadataProvider = argMetadataProvider;
		}

        /// <summary>
        /// Count data that always reports zero and ignores writes.
        /// </summary>
        private class EmptyCountData : ICollectionCountData
        {
            #region Implementation of ICollectionCountData

            public long ImageCount
            {
                get { return 0; }
                set { }
            }

            public long VariantCount
            {
                get { return 0; }
                set { }
            }
            #endregion
        }
        #endregion property implementation

        /// <summary>
        /// Nested collections are never allowed in this collection.
        /// </summary>
        public override bool CanContainCollection(Type argCollectionType)
		{
			//Collections are protected in this type of collection.
			return false;
        }

        public bool AddFileIfCanHandle(string imageFileSystemPath, CoProcessingEngine engine, Action<ICoreVariant, IPropertySet> overrideDefaultsMethod, bool DisableDefaultLensCorrection, bool argCheckForDuplicates, IFileSystem argFileSystem)
		{
			// Returns null when the file cannot be handled, in which case nothing is added and the
			// counters stay unchanged.
			BriviVelImage newImage = m_imageProvider.CreateImage(
					//Master document
					IDocument,
					//Path of the image in the file system
					imageFileSystemPath,
					//Predicted date for the image
					DateTime.Now,
					//The coprocessing engine to use for forming ImageFormatMatrix of the image. (NOTE: it can be null)
					engine,
					//Action method that for overriding default settings provided to the Variant.
					overrideDefaultsMethod,
					//CaptureObject: Disable default lens correction on adding an image.
					DisableDefaultLensCorrection,
					//Check for duplicates and it will set the IsDuplicate flag on the image.
					argCheckForDuplicates);
			if (newImage == null)
			{
				return false;
            }

            //NOTE: The below code is going to make native calls, to get EXIF headers.
            if (argFileSystem != null)
            {
                // Opens a short-lived core image only to read the capture date; it uses a no-undo
                // manager so the read records no undo steps and is disposed right after.
                using (ICoreImage coreImage = Image.CreateTemporary(imageFileSystemPath, f => argFileSystem.GetFile(f, IntPtr.Zero, true, false, false), 0, "TemporaryImage", true, NoUndoManager.CreateForNoUndo(nameof(AddFileIfCanHandle))))
                {
                    // DateTaken is only available once settings are loaded.
                    if (!coreImage.SettingsLoaded)
                    {
                        coreImage.LoadSettings();
                    }
                    newImage.DateTaken = coreImage.DateTaken;
                }
            }
            // The flag and saved importer state are set before the image is added, so the
            // collection sees the final state.
            newImage.TempImageForTask = true;
            MetadataProvider.LoadImageState(newImage, ImporterViewModelStateSerializer.CreateImageIdString(newImage));

			AddImagesCore(new[] { newImage }, true);

			// Duplicate status can change after adding; the handler re-filters the image so the
			// view follows it. It is detached in ReleaseManagedResources.
			newImage.HasIsDuplicateStatusChanged += img_DuplicatePropertyChanged;

			// Adding one image also adds one predicted variant.
			IncrementTotalNumberOfImages();
			return true;
		}

		public void IncrementTotalNumberOfImages()
		{
			CounterObject.IncrementPredictedTotalNumberOfImages();
			CounterObject.IncrementPredictedTotalNumberOfVariants();
		}

		#region Dirty handling

		//Always false: It can't be dirty because it only lives in-memory
		public override bool IsDirty
		{
			// Lives only in memory, so it never reports unsaved changes and ignores writes.
			get { return false; }
			set { }
		}

		#endregion Dirty handling

		public override bool IsPersistable => false;

        public MetadataProvider MetadataProvider { get; }

        protected override IPersistencyCollectionData GetCollectionPersistencyData()
		{
			//This type of collection should not be saved anywhere
			WarnDeveloperSomethingIsWrong();
			return base.GetCollectionPersistencyData();
		}

		/// <summary>
		/// The stack database data is ignored because stacks here are never stored.
		/// </summary>
		protected override Stack CreateStackForImage(IInternalImage argImage,IStackDatabaseData argStackDatabaseData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties )
		{
			return new Stack(this, argImage, argImageCollectionProperties);
		}

        public override bool SetCollectionPersistencyData(IPersistencyCollectionData argData)
		{
			//This type of collection should not be loaded anywhere
			WarnDeveloperSomethingIsWrong();
			return base.SetCollectionPersistencyData(argData);
		}

		private static void WarnDeveloperSomethingIsWrong()
		{
		}

		protected override void ReleaseManagedResources()
		{
			// Images are gathered before the base release, because the stacks may no longer be
			// available afterwards.
			var allImages = GetAllImages().ToArray();

			base.ReleaseManagedResources();

			//When releasing managed resources we need to release images also. Otherwise we get memory leak
			var allBriviVelImages = allImages.Cast<BriviVelImage>();

			// The images are cast to BriviVelImage; any other image type throws here. Only
			// temporary images are unhooked and disposed.
			foreach (var img in allBriviVelImages)
			{
				//Sanity Null check added.
				if (img == null)
				{
					continue;
				}
				if (img.IsTemporaryImage)
				{
					img.HasIsDuplicateStatusChanged -= img_DuplicatePropertyChanged;

					img.Dispose();
				}
			}
		}

		private void img_DuplicatePropertyChanged(object argSender, EventArgs argEventArgs)
		{
			var img = (IImage)argSender;
			Filter(img);
		}

        public override bool IsTemporaryCollection => true;
	}
}
