/*
 * Defines an image in a document. It joins the core image, white balance, undo, disposal, path,
 * cloud sync and change notification interfaces. It adds a database id, trash and load states,
 * variants, stacks, sidecar path, dirty state and dates. Variants are created, cloned and moved
 * here, and a read-write synchronization object for them is exposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Threading;
using ALLATO.ImageCoreWrapper;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	public interface IImage : ICoreImage, IWhiteBalanceConverter, IDisposableEx, IDisposable, INotifyPropertyChanged, IUndo,
							  IDisplayNameProvider, INotifyPropertyChangedWithOldNewChangeNotification, ICloudSyncCoreImage,
							  IDocumentProvider, IEditableObservablePathProvider, IEditablePathProvider, IPathProvider, IObservablePathProvider
	{
		long DataBaseId { get; set; }

		bool IsCapture { get; }

		bool IsSeenForTheFirstTime { get; }

		bool IsDocumentManaged { get; }

		bool IsSessionImageTrashed { get; }

		bool IsImageTrashed { get; }

		IP1ReadOnlyObservableCollection<IVariant> Variants { get; }

		void SetDisplayName(string displayName);

		/// <summary>
		/// May return null; the overrideVariantDefaults callback receives a core variant and a
		/// property set, and crop aspect ratios arrive as floats keyed by string.
		/// </summary>
		[CanBeNull]
		IVariant CreateVariant(CoProcessingEngine engine, Action<ICoreVariant, IPropertySet> overrideVariantDefaults, bool disableDefaultLensCorrection, Dictionary<string, float> argCropAspectRatios);

		/// <summary>
		/// Unlike CreateVariant, this takes a GUID chosen by the caller, takes no aspect ratio map,
		/// and has no may-be-null annotation.
		/// </summary>
		IVariant CreateVariantWithUUID(Guid argGuid, CoProcessingEngine engine, Action<ICoreVariant, IPropertySet> overrideVariantDefaults, bool disableDefaultLensCorrection);

		[CanBeNull]
		IVariant CloneVariant(ICoreVariant variantToClone, CoProcessingEngine engineToUse, bool disableDefaultLensCorrection);

		bool PartiallyLoaded { get; }

		bool FullyLoaded { get; }

		DateTime? ImportDate { get; }

		[NotNull]
		IP1ReadOnlyObservableCollection<IImagesStack> Stacks { get; }

		string SideCarPath { get; }

		ImageSettings.DirtyEnum IsDirty { get; set; }

		DateTime? ModifiedDate { get; }

		bool IsLocationWritable { get; }

		void SetForceSave();

		bool SyncMetadata(IVariant argVariant);

		/// <summary>
		/// Takes the same arguments as MoveVariants, with before also defaulting to false, so a
		/// move can be tested before it is made.
		/// </summary>
		bool CanMoveVariants(IEnumerable<IVariant> variants, IVariant referencePoint, bool before = false);

		void MoveVariants(IEnumerable<IVariant> variants, IVariant referencePoint, bool before = false);

		IReadWriteSynchronizationObject VariantsSynchronizationObject { get; }

		bool IsCloudOnly { get; }

		void ForceSettingsUpdate(bool argIsDimChanged);

		void ProxyFileDownloaded();

		void UpdateCachedProperties();
	}
}
