/*
 * Defines the catalog's fixed-name collection of all images, built on FixedNameCollection and
 * titled with the I18N all-images string. Its stacks hide trashed images, it accepts added images
 * only when every one of them carries the trashed flag, and it can never contain child
 * collections. Each fill resets LoadedFromDatabase before the base fill runs, while InjectImages
 * puts images in directly through AddImagesCore with its second argument set to true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ALLATO.Core;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using static ALLATO.Framework.Log;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	internal sealed class CatalogAllImagesCollection : FixedNameCollection, ICatalogAllImagesCollection, ICollection, IPropertySet, IReadOnlyPropertySet, INotifyPropertyChanged, IUndo, IDisposableEx, IDisposable, ICollectionsCollection, ICollectionsProvider, IDocumentProvider, IPopulatableSearchProvider, ISearchProvider, ISimpleCollection, IVariantsCollection, IImagesProvider, ICatalogCollection
	{
		public CatalogAllImagesCollection(BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine)
			: base(argDocument, I18N.CATALOG_COLLECTION_ALL_IMAGES, false, null, null, argStatsEngine)
		{
		}

		public CatalogAllImagesCollection(IPersistencyCollectionData argData, BriviVelDocument argDocument, IBriviVelDocumentSearchStatsEngine argStatsEngine)
			: this(argDocument, argStatsEngine)
		{
			SetCollectionPersistencyData(argData);
		}

		public ICatalogCollection MakeCloneForAnotherCatalog(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
		{
			// With argExactClone true no clone is made and null is returned. Otherwise the
			// destination gets an AlbumCollection with this collection's name and search and
			// filter criteria, bound to the destination's own search engine.
			if (argExactClone) {
				return null;
			}
			return new AlbumCollection(Name, (BriviVelDocument)argDestinationDocument, SearchCriteria, FiltersCriteria, ((BriviVelDocument)argDestinationDocument).SearchEngine, null);
		}

		public override bool CanContainCollection(Type argCollectionType)
		{
			return false;
		}

		public override bool CanModifyContents => true;

		public override bool ShouldPersistStacks => false;

		protected override Stack CreateStackForImage(IInternalImage argImage, IStackDatabaseData argStackDatabaseData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties)
		{
			return new StackThatHidesTrashedImage(this, argImage, argImageCollectionProperties);
		}

		protected override bool CanAddImagesCore(IEnumerable<IImage> argItem)
		{
			// All returns true for an empty sequence, so adding no images is allowed. Cast throws
			// InvalidCastException if any item is not a BriviVelImage.
			return argItem.Cast<BriviVelImage>().All((BriviVelImage i) => i.HasTrashedFlag);
		}

		protected override void FillCollectionImpl(CancellationToken argToken)
		{
			LoadedFromDatabase = false;
			base.FillCollectionImpl(argToken);
		}

		public void InjectImages(IEnumerable<BriviVelImage> argAddedImages)
		{
			AddImagesCore(argAddedImages, true);
		}

		protected override bool CanAlignImagesTrashedState(IInternalImage argImg)
		{
			return true;
		}
	}
}
